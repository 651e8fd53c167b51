/*
 * Covers the hosting side of the application. It checks database setup with users, roles, stored
 * procedures and triggers, and logon with and without a configured admin password. It also checks
 * that the list view's ShowDetailView option persists in the user model across restarts, and the
 * GETPERSID criteria function. Most tests use TestApp.Start. The model test builds two application
 * instances through Program.CreateApplication on one shared in-memory database.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo.DB;
using FENVOTRO.Example;
using FENVOTRO.Module.BusinessObjects;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace FENVOTRO.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Every procedure and trigger listed by the Updater must exist after startup. Running
        /// UpdateDatabase again must not fail and must still leave exactly two users and two roles.
        /// Admin must be administrative, and User must be in Default with one login record.
        /// </summary>
        [Fact]
        public void VeritabaniGuncellemesiKullanicilariRolleriProsedurleriKurarVeTekrarCalisir()
        {
            XafApplication application = TestApp.Start();
            var db = (SqliteDataLayer)application.DataLayer;
            foreach (string name in Module.DatabaseUpdate.Updater.GetStoredProcedures().Keys) Assert.True(db.IsCreated(name, "IsProcedure"), name);
            foreach (string name in Module.DatabaseUpdate.Updater.GetTriggers().Keys) Assert.True(db.IsCreated(name, "IsTrigger"), name);

            application.UpdateDatabase();

            IObjectSpace os = application.CreateObjectSpace();
            Assert.Equal(new[] { "Admin", "User" }, os.GetObjects<ApplicationUser>().Select(u => u.UserName).OrderBy(n => n));
            Assert.Equal(new[] { "Administrators", "Default" }, os.GetObjects<PermissionPolicyRole>().Select(r => r.Name).OrderBy(n => n));
            Assert.True(os.GetObjects<ApplicationUser>().Single(u => u.UserName == "Admin").Roles.Single().IsAdministrative);
            Assert.Equal("Default", os.GetObjects<ApplicationUser>().Single(u => u.UserName == "User").Roles.Single().Name);
            Assert.Single(os.GetObjects<ApplicationUser>().Single(u => u.UserName == "User").LoginInfo);
        }

        [Fact]
        public void OturumDogruParolaylaAcilirYanlisParolaReddedilir()
        {
            // User logs on with an empty password, and a wrong Admin password throws. Once
            // AdminPassword is configured, an empty Admin password is refused and the configured
            // one is accepted.
            XafApplication application = TestApp.Start("User", "");
            Assert.Equal("User", SecuritySystem.CurrentUserName);

            Assert.Throws<AuthenticationException>(() => application.Logon("Admin", "yanlis"));

            var settings = new Dictionary<string, string> { ["AdminPassword"] = "Gizli1" };
            Assert.Throws<AuthenticationException>(() => TestApp.Start("Admin", "", settings));
            TestApp.Start("Admin", "Gizli1", settings);
            Assert.Equal("Admin", SecuritySystem.CurrentUserName);
        }

        [Fact]
        public void ShowDetailViewKapaliListeSatirAcmazVeKullaniciModelindeSaklanir()
        {
            // A random name with mode=memory and cache=shared gives this test its own in-memory
            // SQLite database, which both application instances reach through the same connection
            // string.
            string connection = $"Data Source=file:{Guid.NewGuid():N}?mode=memory&cache=shared";
            // Builds a new application on that database, logs on as Admin and shows the main
            // window; calling it a second time acts as a restart.
            BlazorApplication Start()
            {
                var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json")
                    .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ConnectionString"] = connection }).Build();
                BlazorApplication app = Program.CreateApplication(configuration);
                app.Logon("Admin", "");
                app.ShowMainWindow();
                return app;
            }
            ListView Open(XafApplication app)
            {
                ListView view = app.CreateListView(app.CreateObjectSpace(), typeof(SevkHaz), true);
                app.MainWindow.SetView(view);
                // The first SevkHaz row becomes current so the process action has an object to
                // open.
                view.CurrentObject = view.CollectionSource.List[0];
                return view;
            }

            BlazorApplication application = Start();
            ListView listView = Open(application);
            var process = application.MainWindow.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction;
            Assert.True(process.DoExecute());
            Assert.IsType<DetailView>(application.MainWindow.View);

            ((IModelListViewEx)listView.Model).ShowDetailView = false;
            // Saving the model before the second Start is what carries the ShowDetailView setting
            // into the new instance.
            application.SaveModelChanges();
            application = Start();
            listView = Open(application);

            process = application.MainWindow.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction;
            // With ShowDetailView off, the action is expected to do nothing and leave the list
            // view in place.
            Assert.False(process.DoExecute());
            Assert.Same(listView, application.MainWindow.View);

            // Once a detail view is shown, the action is expected to be enabled again.
            application.MainWindow.SetView(application.CreateDetailView(listView.ObjectSpace, listView.CurrentObject));
            Assert.True(process.Enabled);
        }

        [Fact]
        public void GetPersIdOturumKullanicisininPersoneliDegilseEksiBir()
        {
            XafApplication application = TestApp.Start();
            // GETPERSID returns -1 while the logged-on user has no personnel record, so the
            // criteria matches nothing. After AddUserPar links P01 it matches that record, and the
            // formatted form of the function is the literal 1.
            CriteriaOperator criteria = CriteriaOperator.Parse("PerIdent = GETPERSID()");
            Assert.Empty(application.CreateObjectSpace().GetObjects<PersKod>(criteria));
            Assert.Equal(-1, FunctionGETPERSID.GETPERSID());

            TestApp.AddUserPar(application);

            Assert.Equal("P01", Assert.Single(application.CreateObjectSpace().GetObjects<PersKod>(criteria)).PerKod);
            Assert.Equal("1", ((ICustomFunctionOperatorFormattable)new FunctionGETPERSID()).Format(typeof(object)));
        }
    }
}
