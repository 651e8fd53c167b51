using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using FENVOTRO.Example;
using FENVOTRO.Module.BusinessObjects;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENVOTRO.Tests
{
    /// <summary>The application as the start builds it, on a new in-memory database (so with the older ERP's seed).</summary>
    static class TestApp
    {
        public static BlazorApplication Start(string userName = "Admin", string password = "", Dictionary<string, string> settings = null)
        {
            // A new GUID name gives each call its own database, so tests never share data.
            // SecuritySystem and Helper.Configuration are process-wide, so tests run one after
            // another.
            IConfiguration configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json")
                .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:ConnectionString"] = $"Data Source=file:{Guid.NewGuid():N}?mode=memory&cache=shared" })
                .AddInMemoryCollection(settings ?? new Dictionary<string, string>())
                .Build();
            BlazorApplication application = Program.CreateApplication(configuration);
            // A wrong password throws AuthenticationException here, before the main window is
            // shown.
            application.Logon(userName, password);
            application.ShowMainWindow();
            return application;
        }

        /// <summary>The logged-on user's parameters: customer M001, depot D01, staff P01, currency TL, VAT applied, price code 2.</summary>
        public static void AddUserPar(XafApplication application)
        {
            IObjectSpace os = application.CreateObjectSpace();
            AppUserPar par = os.CreateObject<AppUserPar>();
            // This needs a logged-on user, so the application must come from Start.
            par.UserId = (Guid)SecuritySystem.CurrentUserId;
            par.EvrCari = os.GetObjectByKey<Cariler>(101);
            par.CariIdent = os.GetObjectByKey<Cariler>(201);
            par.PerIdent = os.GetObjectByKey<PersKod>(1);
            par.DvzIdent = os.GetObjectByKey<Dovizler>(1);
            // The price code is looked up by its number, not by its key.
            par.FytKodId = os.FindObject<FiyatKodList>(DevExpress.Data.Filtering.CriteriaOperator.Parse("FytNo = 2"));
            par.KdvUygula = true;
            os.CommitChanges();
        }

        /// <summary>A new sales order of 1 December 2026 with the user's defaults, in a detail view of the main window.</summary>
        public static (XafApplication, DetailView, SatisSiparis) SiparisGorunumu()
        {
            XafApplication application = Start();
            AddUserPar(application);
            IObjectSpace os = application.CreateObjectSpace();
            SatisSiparis evrak = os.CreateObject<SatisSiparis>();
            evrak.EvrTarih = new DateTime(2026, 12, 1);
            DetailView view = application.CreateDetailView(os, evrak);
            application.MainWindow.SetView(view);
            return (application, view, evrak);
        }
    }
}
