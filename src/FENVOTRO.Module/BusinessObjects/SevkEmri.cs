/*
 * Declares an Evrak subclass in its own table, hidden from navigation and barred from creation and
 * deletion in the UI. Any instance built in code sets EvrTip to SevkEmri before calling GetEvrNum,
 * and Helper.GetSthIslem maps that type to '-'.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [XafDisplayName("Sevk Emirleri")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false)]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [EvrTipName("Sevk Emri")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowDelete", "false")]
    [NavigationItem(false)]

    public class SevkEmri : Evrak
    {
        public SevkEmri(Session session) : base(session)
        {

        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            EvrTip = E_EvrTip.SevkEmri;
            GetEvrNum();
        }

    }
}
