/*
 * Refreshes data linked to a BedenHareket whenever its detail view opens. On activation it casts
 * the view's current object to BedenHareket and calls UpdateBedenDetList(true, false) on its
 * BdnIdent reference. Deactivation only calls the base class.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Controllers
{
    // For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
    public partial class BedenHareketController : ViewController<DetailView>
    {
        public BedenHareketController()
        {
            InitializeComponent();
            RegisterActions(components);
            // TargetObjectType limits activation to BedenHareket detail views, which is what makes
            // the cast in OnActivated valid.
            TargetObjectType = typeof(BedenHareket);
        }
        protected override void OnActivated()
        {
            // The base activation runs first, then the refresh runs each time the view is
            // activated.
            base.OnActivated();
           ((BedenHareket)View.CurrentObject).BdnIdent.UpdateBedenDetList(true, false);
        }
        protected override void OnDeactivated()
        {
            
            base.OnDeactivated();
        }
    }
}
