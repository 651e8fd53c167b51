/*
 * Builds read-only, non-persistent views of one SevkHaz: each SevkHazStok row holds totals for one
 * stock item, and its detail list is rebuilt from the SevkHaz on every read. The rebuild walks
 * every SevkHazOzet and its SevkHazDetay rows, keeps those for this row's stock, and sums
 * quantities per box number.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FENVOTRO.Module.BusinessObjects
{
    [DomainComponent]
    [NavigationItem(false)]
    [XafDisplayName("Stok Detay")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowEdit", "false")]
    [ModelDefault("AllowDelete", "false")]
    public class SevkHazStok : NonPersistentBaseObject
    {
        /// <summary>
        /// Serves as the key and is the source every detail rebuild reads from.
        /// </summary>
        [MemberDesignTimeVisibility(false)]
        [Key(true)]
        public SevkHaz SevkHazId { get; set; }

        [XafDisplayName("Stok Kodu")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public Stoklar StkIdent { get; set; }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Sip.Miktar")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double SipMiktar { get; set; }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Hazır Miktar")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double SvhMiktar { get; set; }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Fark")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double SvhFark { get; set; }
        /// <summary>
        /// The same BindingList instance is kept and refilled, so a bound view keeps its reference
        /// across rebuilds.
        /// </summary>
        private BindingList<SevkHazStokDetay> _SevkHazStokDetayList;
        [XafDisplayName("Detay")]
        public BindingList<SevkHazStokDetay> SevkHazStokDetayList
        {
            get
            {
                UpdateSevkHazStokDetayList();
                return _SevkHazStokDetayList;
            }
        }


        /// <summary>
        /// Gathers matching detail quantities with the box number of their summary, then groups by
        /// box and stock and adds the sums in box order; e.g. box 2 with 5 and 3 and box 1 with 4
        /// give (1, 4) then (2, 8).
        /// </summary>
        void UpdateSevkHazStokDetayList()
        {
            // While the SevkHaz is loading, the previous contents, or null before the first build,
            // are returned unchanged.
            if (SevkHazId.IsLoading) return;
            if (_SevkHazStokDetayList == null)
            {
                _SevkHazStokDetayList = new BindingList<SevkHazStokDetay>();
            }
            else
            {
                _SevkHazStokDetayList.Clear();
            }
            List<SevkHazStokDetay> s = new List<SevkHazStokDetay>();
            foreach(SevkHazOzet o in SevkHazId.SevkHazOzetler)
            {
                foreach (SevkHazDetay d in o.SevkHazDetaylar.Where(x => x.SvhStkIdent == this.StkIdent))
                {
                    s.Add(new SevkHazStokDetay() { KoliNo = o.SvoKoliNo, StkIdent = d.SvhStkIdent, SvhMiktar = d.SvhMiktar }); 
                }
            }
            // Summaries that share an SvoKoliNo are merged here into one row for that box.
            var a = from n in s
                    group n by new { n.KoliNo , n.StkIdent } into g
                    select new SevkHazStokDetay
                    {
                        KoliNo = g.Key.KoliNo,
                        StkIdent = g.Key.StkIdent,
                        SvhMiktar = g.Sum(x => x.SvhMiktar)
                    };

            foreach (SevkHazStokDetay s2 in a.OrderBy(x => x.KoliNo))
            {
                this._SevkHazStokDetayList.Add(s2);
            }
        }
    }
    [DomainComponent]
    [NavigationItem(false)]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowEdit", "false")]
    [ModelDefault("AllowDelete", "false")]
    public class SevkHazStokDetay : NonPersistentBaseObject
    {
        [XafDisplayName("Stok Kodu")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        [Key(true)]
        public Stoklar StkIdent { get; set; }
        [XafDisplayName("Koli")]
        public int KoliNo { get; set; }
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("Miktar")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double SvhMiktar { get; set; }
    }
}
