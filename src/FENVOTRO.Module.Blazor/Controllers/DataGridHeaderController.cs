using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Blazor.Editors;
using FENVOTRO.Module.Blazor.RazorComponents;

namespace FENVOTRO.Module.Blazor.Controllers
{
    public class DataGridHeaderController : ViewController<ListView>
    {
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            // Only the DevExpress Blazor grid editor takes a header template; views using any
            // other list editor are left unchanged.
            if (View.Editor is DxGridListEditor gridListEditor)
            {
                gridListEditor.HeaderTemplate = DataGridHeader.Create();
            }
        }
    }
}
