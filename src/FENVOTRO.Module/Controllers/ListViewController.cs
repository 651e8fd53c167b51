/*
 * Narrows list views by object type and mirrors a model setting onto the action that opens detail
 * views. Lists of types derived from Evrak show only records whose EvrStatu is 'A', narrowed
 * further to the matching EvrTip for OnSiparis, SatisSiparis and SevkEmri. StokHareket lists hide
 * records with SthStatu 'X'. SevkHaz lists apply the same status and document-type rule through
 * their SevkHazIdn reference.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using FENVOTRO.Module.BusinessObjects;

namespace FENVOTRO.Module.Controllers {
    public partial class ListViewController : ViewController<ListView> {
        /// <summary>
        /// Key under which this controller sets and removes its vote in the action's Enabled list,
        /// keeping it separate from other controllers' votes.
        /// </summary>
        public const string EnabledKeyShowDetailView = "ShowDetailViewFromListViewController";
        public ListViewController() {
            InitializeComponent();
        }
        protected override void OnActivated() {
            base.OnActivated();
            if (View.ObjectTypeInfo.Type.IsSubclassOf(typeof(Evrak))) {
                CriteriaOperator criteria =  new BinaryOperator("EvrStatu", 'A', BinaryOperatorType.Equal);
                if (View.ObjectTypeInfo.Type == typeof(OnSiparis)) {
                    criteria = CriteriaOperator.And(criteria, new BinaryOperator("EvrTip", E_EvrTip.SatOnSip, BinaryOperatorType.Equal));
                }
                else if (View.ObjectTypeInfo.Type == typeof(SatisSiparis)) {
                    criteria = CriteriaOperator.And(criteria, new BinaryOperator("EvrTip", E_EvrTip.SatSip, BinaryOperatorType.Equal));
                }
                else if (View.ObjectTypeInfo.Type == typeof(SevkEmri)) {
                    criteria = CriteriaOperator.And(criteria, new BinaryOperator("EvrTip", E_EvrTip.SevkEmri, BinaryOperatorType.Equal));
                }
                // The filter is stored under the key "ListFilter" among the collection source's
                // criteria.
                View.CollectionSource.Criteria.Add("ListFilter", criteria);
            }else if (View.ObjectTypeInfo.Type == typeof(StokHareket)) {
                CriteriaOperator criteria = new BinaryOperator("SthStatu", 'X', BinaryOperatorType.NotEqual);
                View.CollectionSource.Criteria.Add("ListFilter", criteria);
            }else if (View.ObjectTypeInfo.Type == typeof(SevkHaz)) {
                CriteriaOperator criteria = new BinaryOperator("SevkHazIdn.EvrStatu", 'A', BinaryOperatorType.Equal) & new BinaryOperator("SevkHazIdn.EvrTip", E_EvrTip.SevkEmri, BinaryOperatorType.Equal);
                View.CollectionSource.Criteria.Add("ListFilter", criteria);
            }
            var controller =  Frame.GetController<ListViewProcessCurrentObjectController>();
            if (controller != null) {
                // The list view model's ShowDetailView value decides whether opening the current
                // object is enabled.
                controller.ProcessCurrentObjectAction.Enabled[EnabledKeyShowDetailView] = ((IModelListViewEx)View.Model).ShowDetailView;
            }
        }
        protected override void OnDeactivated() {
            var controller = Frame.GetController<ListViewProcessCurrentObjectController>();
            if (controller != null) {
                // Removing the key on deactivation withdraws this view's vote from the shared
                // action.
                controller.ProcessCurrentObjectAction.Enabled.RemoveItem(EnabledKeyShowDetailView);
            }
            base.OnDeactivated();
        }
    }
}
