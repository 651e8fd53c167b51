/*
 * Declares an Evrak subclass in its own table, labelled through EvrTipName; each new instance sets
 * EvrTip to SatOnSip before calling GetEvrNum, so that call runs with the type already set.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [XafDisplayName("Ön Siparişler")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false)]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [EvrTipName("Satış Ön Sipariş")]

    public class OnSiparis : Evrak
    {   
        public OnSiparis(Session session) : base(session)
        {

        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            EvrTip = E_EvrTip.SatOnSip;
            GetEvrNum();
        }

    }
}
