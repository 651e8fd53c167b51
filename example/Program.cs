// The start: does the XAF host's part and no more. Reads appsettings.json, sets Helper.Configuration, creates the
// application with FENVOTROBlazorModule (and so FENVOTROModule), opens the database of the connection string
// (a new one gets the older ERP's seed), runs the database update, logs on (user name and password from the
// command line; Admin with an empty password by default), opens the main window and prints its navigation items
// with the number of objects each list view shows.
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor;
using DevExpress.ExpressApp.Security;
using FENVOTRO.Module.Blazor;
using FENVOTRO.Module.BusinessObjects;
using Microsoft.Extensions.Configuration;

namespace FENVOTRO.Example
{
    public static class Program
    {
        public static BlazorApplication CreateApplication(IConfiguration configuration)
        {
            Helper.Configuration = configuration;
            var application = new BlazorApplication { ConnectionString = configuration.GetConnectionString("ConnectionString") };
            application.AddModule(new FENVOTROBlazorModule());
            application.Setup();
            application.UpdateDatabase();
            return application;
        }

        public static int Main(string[] args)
        {
            IConfiguration configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            BlazorApplication application = CreateApplication(configuration);
            try
            {
                application.Logon(args.Length > 0 ? args[0] : "Admin", args.Length > 1 ? args[1] : "");
            }
            catch (AuthenticationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Window mainWindow = application.ShowMainWindow();
            Console.WriteLine($"{application.Title}: {SecuritySystem.CurrentUserName}");
            foreach (NavigationItemInfo item in application.NavigationItems)
            {
                ListView listView = application.CreateListView(application.CreateObjectSpace(), item.ObjectType, true);
                mainWindow.SetView(listView);
                Console.WriteLine($"  {item.Caption}: {listView.CollectionSource.List.Count}");
            }
            application.SaveModelChanges();
            return 0;
        }
    }
}
