/*
 * Declares an Evrak subclass in its own table, labelled through EvrTipName; each new instance sets
 * EvrTip to SatSip before GetEvrNum runs, and Helper.GetSthIslem maps that type to '-'.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [XafDisplayName("Satış Siparişleri")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false)]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [EvrTipName("Satış Siparişi")]

    public class SatisSiparis : Evrak
    {   
        public SatisSiparis(Session session) : base(session)
        {

        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            EvrTip = E_EvrTip.SatSip;
            GetEvrNum();
        }
    }
}
