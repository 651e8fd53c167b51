/*
 * Maps a shipment-preparation record onto the "EvrakEk" table and shares its key with the SevkEmri
 * whose order lines it is prepared against. It counts its SevkHazOzet boxes and totals their
 * quantities, updating these figures when that collection reports a changed or deleted item. The
 * non-persistent box fields form an editing buffer: choosing a box number fills them from the
 * matching box, and UpdateKoliData copies a buffer back into a box. The two detail lists are
 * rebuilt on every read by setting ordered quantities from the order's active stock movements
 * against quantities already packed into boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using System.Linq.Expressions;
using FENVOTRO.Module.BusinessObjects;
using DevExpress.Xpo.DB;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// The appearance rule greys out the box buffer fields while EvrKoli is 0, so they can only be
    /// edited once boxes have been counted.
    /// </summary>
    [DeferredDeletion(false), DefaultClassOptions, NavigationItem(true),
    XafDisplayName("Sevkiyat Hazırlık"), DefaultProperty("EvrIdent"),
    DefaultListViewOptions(MasterDetailMode.ListViewOnly, false, NewItemRowPosition.None),
    Persistent("EvrakEk"),
    ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false"),
    Appearance("APR-SevkHaz.Null", AppearanceItemType = "ViewItem", TargetItems = "SvoKoliEn,SvkKoliBoy,SvkKoliDik,SvkKoliBrut,SvkKoliNet,SvkKoliDara,SvoKoliNo", Enabled = false, Criteria = "EvrKoli == 0")
    ]
    public class SevkHaz : XPCustomObject
    {
        /// <summary>
        /// Holds the same key value as the related SevkEmri; the SevkHazIdn getter uses it to find
        /// that order.
        /// </summary>
        private int _EvrIdent;
        private SevkEmri _SevkHazIdn;
        [NonCloneable, ModelDefault("AllowEdit", "false"), XafDisplayName("Koli"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        public int EvrKoli
        {
            get { return _EvrKoli; }
            set { SetPropertyValue<int>(nameof(EvrKoli), ref _EvrKoli, value); }
        }
        private int _EvrKoli;
        [NonCloneable, ModelDefault("AllowEdit", "false"), XafDisplayName("Hazır Mik"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        public double EvrMiktarH
        {
            get { return _EvrMiktarH; }
            set
            {
                // EvrParca follows EvrMiktarH only when the value actually changes;
                // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                if (SetPropertyValue(nameof(EvrMiktarH), ref _EvrMiktarH, value))
                    EvrParca = Convert.ToInt32(EvrMiktarH);
            }
        }
        private double _EvrMiktarH;
        [MemberDesignTimeVisibility(false)]
        public int EvrParca
        {
            get { return _EvrParca; }
            set { SetPropertyValue<int>(nameof(EvrParca), ref _EvrParca, value); }
        }
        private int _EvrParca;
        [MemberDesignTimeVisibility(false)]
        public int EvrEtiket
        {
            get { return _EvrEtiket; }
            set { SetPropertyValue<int>(nameof(EvrEtiket), ref _EvrEtiket, value); }
        }
        private int _EvrEtiket;
        /// <summary>
        /// The lookup offers only persons with PerTip 5 and PerStatu 'A'; the same filter applies
        /// to the packer below.
        /// </summary>
        [DataSourceCriteria("PerTip = 5 AND PerStatu = 'A'"), XafDisplayName("Hazırlayan"),
         ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        public PersKod EvrHazPerId
        {
            get { return _EvrHazPerId; }
            set { SetPropertyValue<PersKod>(nameof(EvrHazPerId), ref _EvrHazPerId, value); }
        }
        private PersKod _EvrHazPerId;
        [DataSourceCriteria("PerTip = 5 AND PerStatu = 'A'"), XafDisplayName("Paketleyen"),
         ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        public PersKod EvrKolPerId
        {
            get { return _EvrKolPerId; }
            set { SetPropertyValue<PersKod>(nameof(EvrKolPerId), ref _EvrKolPerId, value); }
        }
        private PersKod _EvrKolPerId;
        /// <summary>
        /// These non-persistent fields hold the box picked by SvoKoliNo; they are not saved with
        /// this record and reach a box only through UpdateKoliData.
        /// </summary>
        [NonPersistent, XafDisplayName("Koli En"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        public int? SvoKoliEn
        {
            get { return _SvoKoliEn; }
            set { SetPropertyValue<int?>(nameof(SvoKoliEn), ref _SvoKoliEn, value); }
        }
        private int? _SvoKoliEn;
        [NonPersistent, XafDisplayName("Koli Boy"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        public int? SvkKoliBoy
        {
            get { return _SvkKoliBoy; }
            set { SetPropertyValue<int?>(nameof(SvkKoliBoy), ref _SvkKoliBoy, value); }
        }
        private int? _SvkKoliBoy;
        [NonPersistent, XafDisplayName("Koli Yük"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        public int? SvkKoliDik
        {
            get { return _SvkKoliDik; }
            set { SetPropertyValue<int?>(nameof(SvkKoliDik), ref _SvkKoliDik, value); }
        }
        private int? _SvkKoliDik;
        [NonPersistent, XafDisplayName("Dara")]
        public double? SvkKoliDara
        {
            get { return _SvkKoliDara; }
            set
            {
                // Net is recomputed as Brut minus Dara after either changes; if either is null the
                // lifted subtraction makes Net null. For example, Brut 12.5 and Dara 0.5 give Net
                // 12.0.
                if (SetPropertyValue<double?>(nameof(SvkKoliDara), ref _SvkKoliDara, value))
                {
                    SvkKoliNet = SvkKoliBrut - SvkKoliDara;
                }
            }
        }
        private double? _SvkKoliDara;
        [NonPersistent, XafDisplayName("Brüt")]
        public double? SvkKoliBrut
        {
            get { return _SvkKoliBrut; }
            set
            {
                if (SetPropertyValue<double?>(nameof(SvkKoliBrut), ref _SvkKoliBrut, value))
                {
                    SvkKoliNet = SvkKoliBrut - SvkKoliDara;
                }
            }
        }
        private double? _SvkKoliBrut;
        [NonPersistent, XafDisplayName("Net")]
        public double? SvkKoliNet
        {
            get { return _SvkKoliNet; }
            set { SetPropertyValue<double?>(nameof(SvkKoliNet), ref _SvkKoliNet, value); }
        }       
        private double? _SvkKoliNet;
        [VisibleInListView(true), VisibleInLookupListView(true), XafDisplayName("Koli No"), NonPersistent]
        public int SvoKoliNo
        {
            get { return _SvoKoliNo; }
            set
            {
                // SetPropertyValue returns true only on a real change, so entering the same number
                // again does not reload. The flags keep the box lookup and its messages out of
                // loading, saving and deleting.
                if (SetPropertyValue(nameof(SvoKoliNo), ref _SvoKoliNo, value) && !IsSaving && !IsLoading && !IsDeleted)
                {
                    GetKoliData();
                }
            }
        }
        private int _SvoKoliNo;
        /// <summary>
        /// Aggregated makes the boxes part of this record, so they are saved and deleted along with
        /// it.
        /// </summary>
        [Association("SevkHaz-SevkHazOzet", typeof(SevkHazOzet)), XafDisplayName("Detaylar"), Aggregated]
        public XPCollection<SevkHazOzet> SevkHazOzetler
        {
            get { return GetCollection<SevkHazOzet>(nameof(SevkHazOzetler)); }
        }
        [XafDisplayName("Stok Detay")]
        public BindingList<SevkHazStok> SevkHazStokList
        {
            // Each read rebuilds the list, clearing and refilling one BindingList instance so
            // bound views keep the same object. During load or save the previous contents, or null
            // on first use, are returned unchanged.
            get
            {
                UpdateSevkHazStokList();
                return _SevkHazStokList;
            }
        }
        private BindingList<SevkHazStok> _SevkHazStokList;


        [XafDisplayName("Beden Detay")]
        public BindingList<SevkHazBdnStok> SevkHazBdnStokList
        {
            get
            {
                UpdateSevkHazBdnStokList();
                return _SevkHazBdnStokList;
            }
        }
        private BindingList<SevkHazBdnStok> _SevkHazBdnStokList;
        public SevkHaz(Session session) : base(session) { }
        /// <summary>
        /// The key is generated by the database on insert; SevkHazIdn looks up the order by this
        /// same value.
        /// </summary>
        [XafDisplayName("Sevk Emri"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false"), MemberDesignTimeVisibility(false), Key(autoGenerate: true)]
        public int EvrIdent
        {
            get { return _EvrIdent; }
            set { SetPropertyValue<int>(nameof(EvrIdent), ref _EvrIdent, value); }
        }

        [XafDisplayName("Sevk Emri"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false"), ModelDefault("AllowEdit", "false")]
        public SevkEmri SevkHazIdn
        {
            get
            {
                // The order is looked up lazily by EvrIdent and cached; while no match exists,
                // each read queries the session again.
                if (_SevkHazIdn == null)
                    _SevkHazIdn = Session.GetObjectByKey<SevkEmri>(EvrIdent);
                return _SevkHazIdn;
            }
            set { SetPropertyValue<SevkEmri>(nameof(SevkHazIdn), ref _SevkHazIdn, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // The preparer defaults to the person stored for the current user; with no such
            // record, a new AppUserPar is created in this session and its PerIdent is used.
            var appUserPar = Session.FindObject<AppUserPar>(CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));
            if (appUserPar == null) appUserPar = new AppUserPar(Session);
            EvrHazPerId = appUserPar.PerIdent;
            // Setting box 1 on a new object runs GetKoliData, which does nothing yet because there
            // are no boxes.
            SvoKoliNo = 1;
            EvrEtiket = 1;
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Removing the handler before adding it keeps repeated OnLoaded calls from subscribing
            // twice.
            SevkHazOzetler.ListChanged -= SevkHazOzetler_ListChanged;
            SevkHazOzetler.ListChanged += SevkHazOzetler_ListChanged;
            // A loaded record whose box number is still 0 starts at box 1; the setter's flags
            // decide whether box data is fetched at this point.
            if (SvoKoliNo == 0) SvoKoliNo = 1;
        }
        private void SevkHazOzetler_ListChanged(object sender, ListChangedEventArgs e)
        {
            // A changed item updates the count and totals only outside load and save, while a
            // deletion always does. Other change types, such as additions, leave EvrKoli and the
            // totals as they are.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (!IsLoading && !IsSaving)
                {
                    EvrKoli = SevkHazOzetler.Count;
                    // The label count is kept equal to the box count.
                    EvrEtiket = EvrKoli;
                    UpdateTotal(true);
                }
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                EvrKoli = SevkHazOzetler.Count;
                EvrEtiket = EvrKoli;
                UpdateTotal(true);
            }
        }
        public void UpdateSevkHazStokList()
        {
            // Skipping during load or save leaves the previous contents in place rather than
            // reading related objects mid-operation.
            if (IsLoading || IsSaving) return;
            if (this._SevkHazStokList == null)
                this._SevkHazStokList = new BindingList<SevkHazStok>();
            else
                this._SevkHazStokList.Clear();

            var list = new List<SevkHazStok>();
            // Ordered side: one row per active (SthStatu 'A') movement with SvhMiktar 0. The loop
            // below adds the packed side, one row per box detail with SipMiktar 0.
            if (SevkHazIdn.StokHareketler.Count > 0)
                foreach (var detail in SevkHazIdn.StokHareketler.Where(x => x.SthStatu == 'A'))
                    list.Add(new SevkHazStok()
                    {
                        SevkHazId = this,
                        StkIdent = detail.SthStok,
                        SipMiktar = detail.SthMiktar,
                        SvhMiktar = 0
                    });
            foreach (SevkHazOzet det in SevkHazOzetler)
                foreach (SevkHazDetay detail in det.SevkHazDetaylar)
                    list.Add(new SevkHazStok()
                    {
                        SevkHazId = this,
                        StkIdent = detail.SvhStkIdent,
                        SipMiktar = 0,
                        SvhMiktar = detail.SvhMiktar
                    });

            // Rows are merged per stock item and ordered by stock code. For example, order lines
            // of 10 and 5 plus packed details of 4 for one item give SipMiktar 15, SvhMiktar 4 and
            // SvhFark 11.
            foreach (var sevkHazStok in list.GroupBy(a => new { a.StkIdent }).Select(g => new SevkHazStok()
            {
                SevkHazId = this,
                StkIdent = g.Key.StkIdent,
                SipMiktar = g.Sum(x => x.SipMiktar),
                SvhMiktar = g.Sum(x => x.SvhMiktar),
                SvhFark = g.Sum(x => x.SipMiktar) -g.Sum(x => x.SvhMiktar),
            }).OrderBy(x => x.StkIdent.StokKod))

                this._SevkHazStokList.Add(sevkHazStok);
        }
        public void UpdateSevkHazBdnStokList()
        {
            if (IsLoading || IsSaving) return;
            if (this._SevkHazBdnStokList == null)
                this._SevkHazBdnStokList = new BindingList<SevkHazBdnStok>();
            else
                this._SevkHazBdnStokList.Clear();

            var list = new List<SevkHazBdnStok>();
            // The size version reads active size rows (BdnStatu 'A') of active movements, taking
            // the stock item from each row's parent movement.
            if (SevkHazIdn.StokHareketler.Count > 0)
                foreach (var stokHareket in SevkHazIdn.StokHareketler.Where(x => x.SthStatu == 'A'))
                    foreach (var detail in stokHareket.BedenDetList.Where(x => x.BdnStatu == 'A'))
                        list.Add(new SevkHazBdnStok()
                        {
                            SevkHazId = this,
                            StkIdent = detail.BdnIdent.SthStok,
                            BdnYat = detail.BdnYat.Trim(),
                            BdnDik = detail.BdnDik.Trim(),
                            SipMiktar = detail.BdnMiktar,
                            SvhMiktar = 0
                        });
            foreach (SevkHazOzet det in SevkHazOzetler)
                foreach (SevkHazDetay detail in det.SevkHazDetaylar)
                    list.Add(new SevkHazBdnStok()
                    {
                        SevkHazId = this,
                        StkIdent = detail.SvhStkIdent,
                        BdnYat = detail.SvhStkYat.Trim(),
                        BdnDik = detail.SvhStkDik.Trim(),
                        SipMiktar = 0,
                        SvhMiktar = detail.SvhMiktar
                    });

            // The group key adds the two size codes to the stock item, giving one row per item and
            // size combination with the same ordered-minus-packed difference.
            foreach (var sevkHazStok in list.GroupBy(a => new { a.StkIdent, a.BdnYat, a.BdnDik }).Select(g => new SevkHazBdnStok()
            {
                SevkHazId = this,
                StkIdent = g.Key.StkIdent,
                BdnYat = g.Key.BdnYat.Trim(),
                BdnDik = g.Key.BdnDik.Trim(),
                SipMiktar = g.Sum(x => x.SipMiktar),
                SvhMiktar = g.Sum(x => x.SvhMiktar),
                SvhFark = g.Sum(x => x.SipMiktar) - g.Sum(x => x.SvhMiktar),
            }).OrderBy(x => x.StkIdent.StokKod))

                this._SevkHazBdnStokList.Add(sevkHazStok);
        }
        /// <summary>
        /// The totals are written straight to the backing fields so the EvrMiktarH setter does not
        /// run. Change notifications are raised, and both detail lists rebuilt, only when
        /// forceChangeEvents is true. Example: boxes of 3.0 and 4.5 give EvrMiktarH 7.5 and
        /// EvrParca 8.
        /// </summary>
        public void UpdateTotal(bool forceChangeEvents)
        {
            var oldMiktar = _EvrMiktarH;

            double newMiktar = 0;
            foreach (var detail in SevkHazOzetler)
            {
                newMiktar += detail.SvoMiktar;
            }

            _EvrMiktarH = newMiktar;
            _EvrParca = Convert.ToInt32(newMiktar);
            if (forceChangeEvents)
            {
                OnChanged("EvrMiktarH", oldMiktar, _EvrMiktarH);
                // The old piece count is rounded from the old quantity in the same way as the new
                // one, so both notification values are comparable.
                OnChanged("EvrParca", Convert.ToInt32(oldMiktar), _EvrParca);
                UpdateSevkHazStokList();
                UpdateSevkHazBdnStokList();
            }
        }

        private void GetKoliData()
        {
            // With no boxes the buffer is left as it is and no message is shown.
            if (SevkHazOzetler.Count > 0)
            {
                SevkHazOzet sevkHazOzet = SevkHazOzetler.FirstOrDefault(x => x.SvoKoliNo == SvoKoliNo);
                if (sevkHazOzet != null)
                {
                    // Dara and Brut each recompute Net through their setters; Net is then
                    // overwritten with the box's stored value, so the box's own net wins.
                    SvkKoliDara = sevkHazOzet.SvkKoliDara;
                    SvkKoliBrut = sevkHazOzet.SvkKoliBrut;
                    SvkKoliNet = sevkHazOzet.SvkKoliNet;
                    SvoKoliEn = sevkHazOzet.SvoKoliEn;
                    SvkKoliBoy = sevkHazOzet.SvkKoliBoy;
                    SvkKoliDik = sevkHazOzet.SvkKoliDik;
                }
                else
                {
                    // An unknown box number empties the buffer and shows a localized error
                    // containing that number.
                    SvkKoliDara = null;
                    SvkKoliBrut = null;
                    SvkKoliNet = null;
                    SvoKoliEn = null;
                    SvkKoliBoy = null;
                    SvkKoliDik = null;
                    string text = Helper.GetLocalized("BarkodBulunamadi", SvoKoliNo.ToString());
                    Helper.Message(InformationType.Error, text);
                }
            }
        }
        /// <summary>
        /// Finds the box in this record's collection by the given object's SvoKoliNo and copies its
        /// buffer values into that box, reporting success or a not-found error. Nothing is
        /// committed here; the changes go out with the next session save.
        /// </summary>
        public void UpdateKoliData(SevkHaz sevkHaz)
        {
            SevkHazOzet sevkHazOzet = SevkHazOzetler.FirstOrDefault(x => x.SvoKoliNo == sevkHaz.SvoKoliNo);
            if (sevkHazOzet != null)
            {
                sevkHazOzet.SvkKoliDara = sevkHaz.SvkKoliDara;
                sevkHazOzet.SvkKoliBrut = sevkHaz.SvkKoliBrut;
                sevkHazOzet.SvkKoliNet = sevkHaz.SvkKoliNet;
                sevkHazOzet.SvoKoliEn = sevkHaz.SvoKoliEn;
                sevkHazOzet.SvkKoliBoy = sevkHaz.SvkKoliBoy;
                sevkHazOzet.SvkKoliDik = sevkHaz.SvkKoliDik;
                string text = Helper.GetLocalized("KoliGuncellendi", sevkHaz.SvoKoliNo.ToString());
                Helper.Message(InformationType.Success, text);
            }
            else
            {
                string text = Helper.GetLocalized("KoliBulunamadi", sevkHaz.SvoKoliNo.ToString());
                Helper.Message(InformationType.Error, text);
            }
        }
    }

}
