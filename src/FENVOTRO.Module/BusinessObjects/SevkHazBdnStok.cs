/*
 * Extends the read-only stock row with two size values and a position computed on every read from
 * the BedenOrders setting through Helper.GetBdnSno; a size not listed there gives -1.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;

namespace FENVOTRO.Module.BusinessObjects
{
    [DomainComponent]
    [NavigationItem(false)]
    [XafDisplayName("Beden Detay")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowEdit", "false")]
    [ModelDefault("AllowDelete", "false")]
    public class SevkHazBdnStok : SevkHazStok
    {
        [XafDisplayName("BNo")]
        public int BdnNo
        {
            get { return Helper.GetBdnSno(this.BdnYat); }
        }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Beden")]
        public string BdnYat { get; set; }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Boy")]

        public string BdnDik { get; set; }
    }
}
