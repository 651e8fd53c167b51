/*
 * Hooks into activation, control creation and deactivation for all views, but only passes each
 * call on to the base controller, so it adds no behaviour of its own.
 */
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Controllers {
    public partial class UserLicenseController : ViewController {
        public UserLicenseController() {
            InitializeComponent();
        }
        protected override void OnActivated() {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }
    }
}
