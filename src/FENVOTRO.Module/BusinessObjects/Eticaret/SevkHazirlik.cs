/*
 * Models shipment preparation: each SevkHazOzet belongs to a SevkHaz, carries a Koli No and
 * packaging measures, and groups SevkHazDetay lines of stock, two size texts and a quantity.
 * Entering a barcode into the non-persistent Barkod property runs AddStokData. That method looks
 * the code up through the FENVOTRO_GetBarData stored procedure, checks every returned row against
 * the parent's SevkHazBdnStokList, then adds or subtracts detail quantities according to
 * BarTaskTip. Quantity changes flow upward: a detail's SvhMiktar setter refreshes its summary
 * total and the parent's total, and a summary's SvoMiktar setter refreshes the parent. Attaching a
 * summary to a parent numbers a new one or fills packaging defaults on a stored one.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Sevkiyat Beden Detay Data
    /// </summary>
    [NavigationItem(false)]
    [DeferredDeletion(false)]
    [DefaultClassOptions]
    [XafDisplayName("Sevkiyat Beden Detayları")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public class SevkHazDetay : XPCustomObject
    {
        public SevkHazDetay(Session session) : base(session) 
        {
        }

        /// <summary>
        /// Key value, filled in AfterConstruction rather than by the caller.
        /// </summary>
        private int _SvhIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int SvhIdent
        {
            get { return _SvhIdent; }
            set { SetPropertyValue(nameof(SvhIdent), ref _SvhIdent, value); }
        }

        /// <summary>
        /// Direct link to the parent SevkHaz with no association or foreign key; AddStokData sets
        /// it to the summary's own SvoEvrIdent, so both links point to the same parent.
        /// </summary>
        private SevkHaz _SvhEvrIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [NoForeignKey]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public SevkHaz SvhEvrIdent
        {
            get { return _SvhEvrIdent; }
            set { SetPropertyValue(nameof(SvhEvrIdent), ref _SvhEvrIdent, value); }
        }


        /// <summary>
        /// The SvhMiktar setter dereferences this and its SvoEvrIdent, so both must be set before
        /// the quantity changes outside loading or saving.
        /// </summary>
        private SevkHazOzet _SvhSvoIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Association("SevkHazOzet-SevkHazDetay")]
        public SevkHazOzet SvhSvoIdent
        {
            get { return _SvhSvoIdent; }
            set { SetPropertyValue(nameof(SvhSvoIdent), ref _SvhSvoIdent, value); }
        }

        private Stoklar _SvhStkIdent;
        [XafDisplayName("Stok Kodu")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public Stoklar SvhStkIdent
        {
            get { return _SvhStkIdent; }
            set { SetPropertyValue(nameof(SvhStkIdent), ref _SvhStkIdent, value); }
        }

        private double _SvhMiktar;
        [XafDisplayName("Miktar")]
        [ModelDefault("DisplayFormat", "{0:###,###,###,##0}")]
        [ModelDefault("EditMask", "###,###,###,##0")]
        [ImmediatePostData]
        public double SvhMiktar
        {
            get { return _SvhMiktar; }
            set
            {
                double oldValue = _SvhMiktar;

                bool modified = SetPropertyValue(nameof(SvhMiktar), ref _SvhMiktar, value);
                if (modified && !IsSaving && !IsLoading)
                {
                    if (oldValue != _SvhMiktar)
                    {
                        // SvhParca follows the quantity rounded to the nearest integer
                        // (Convert.ToInt32 rounds halves to even, so 2.5 gives 2). The summary and
                        // parent totals are then refreshed with change events raised.
                        SvhParca = Convert.ToInt32(SvhMiktar);
                        SvhSvoIdent.UpdateTotal(true);
                        SvhSvoIdent.SvoEvrIdent.UpdateTotal(true);
                    }
                }
            }
        }

        /// <summary>
        /// Integer copy of SvhMiktar, kept in step by its setter and hidden from the model.
        /// </summary>
        private int _SvhParca;
        [MemberDesignTimeVisibility(false)]
        public int SvhParca
        {
            get { return _SvhParca; }
            set { SetPropertyValue(nameof(SvhParca), ref _SvhParca, value); }
        }


        [XafDisplayName("BNo")]
        public int BdnNo
        {
            // Computed on every read from SvhStkYat through Helper.GetBdnSno; having no setter, it
            // is not stored.
            get { return Helper.GetBdnSno(SvhStkYat); }
        }

        /// <summary>
        /// AddStokData compares this with BdnYat after trimming both sides, so trailing spaces do
        /// not stop a match.
        /// </summary>
        private string _SvhStkYat;
        [ModelDefault("AllowEdit", "false")]
        [Size(8)]
        [XafDisplayName("Beden")]
        public string SvhStkYat
        {
            get { return _SvhStkYat; }
            set { SetPropertyValue(nameof(SvhStkYat), ref _SvhStkYat, value); }
        }

        private string _SvhStkDik;
        [ModelDefault("AllowEdit", "false")]
        [Size(8)]
        [XafDisplayName("Boy")]
        public string SvhStkDik
        {
            get { return _SvhStkDik; }
            set { SetPropertyValue(nameof(SvhStkDik), ref _SvhStkDik, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            int svhIdent;
            // Draws random non-negative ints until GetObjectByKey finds no SevkHazDetay with that
            // key in this session, then takes it as the key.
            do svhIdent = Random.Shared.Next(); while (Session.GetObjectByKey<SevkHazDetay>(svhIdent) != null);
            SvhIdent = svhIdent;
        }
    }

    /// <summary>
    /// Sevkiyat Depo Özet Data
    /// </summary>
    [NavigationItem(false)]
    [DeferredDeletion(false)]
    [DefaultClassOptions]
    [XafDisplayName("Sevkiyat Hazırlık Özet")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false, NewItemRowPosition.None)]
    [DefaultProperty(nameof(Barkod))]
    public class SevkHazOzet : XPCustomObject
    {
        public SevkHazOzet(Session session) : base(session)
        {
        }

        private int _SvoIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int SvoIdent
        {
            get { return _SvoIdent; }
            set { SetPropertyValue(nameof(SvoIdent), ref _SvoIdent, value); }
        }

        private SevkHaz _SvoEvrIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Association("SevkHaz-SevkHazOzet")]
        [NoForeignKey]
        public SevkHaz SvoEvrIdent
        {
            get { return _SvoEvrIdent; }
            set
            {
                // Changing the parent outside loading, saving or deletion calls UpdateKoliData,
                // which numbers a new summary or fills packaging defaults on a stored one.
                if (SetPropertyValue(nameof(SvoEvrIdent), ref _SvoEvrIdent, value) && !IsSaving && !IsLoading && !IsDeleted)
                {
                    UpdateKoliData(SvoEvrIdent);
                }
            }
        }

        private string _Barkod;
        [XafDisplayName("Barkod")]
        [NonPersistent]
        [ImmediatePostData]
        [MemberDesignTimeVisibility(false)]
        public string Barkod
        {
            get
            {
                return _Barkod;
            }
            set
            {
                
                // A non-empty scan runs AddStokData with the current BarTaskTip, records the
                // outcome in Helper.IsBarcodeOK and shows the message on failure. The value is
                // then set back to null; that re-enters this setter but stops at the IsNullOrEmpty
                // check, leaving the field empty for the next scan.
                if (SetPropertyValue(nameof(Barkod), ref _Barkod, value) && !string.IsNullOrEmpty(Barkod))
                {
                    string msg;
                    if (!AddStokData(Barkod, BarTaskTip, out msg))
                    {
                        Helper.IsBarcodeOK = false;

                        Helper.Message(InformationType.Error, msg);
                    }
                    else
                        Helper.IsBarcodeOK = true;

                    Barkod = null;
                }
            }
        }

        /// <summary>
        /// Mode read by the Barkod setter: Ekle adds scanned quantities, Cikar removes them, and
        /// any other value only checks that every row is on the order, changing nothing.
        /// </summary>
        private E_BarTaskTip _BarTaskTip;
        [VisibleInListView(false)]
        [VisibleInLookupListView(false)]
        [XafDisplayName("Mod")]
        [NonPersistent]
        [ImmediatePostData]
        public E_BarTaskTip BarTaskTip
        {
            get { return _BarTaskTip; }
            set
            {
                SetPropertyValue(nameof(BarTaskTip), ref _BarTaskTip, value);
            }
        }

        /// <summary>
        /// Assigned once in UpdateKoliData for a new summary and copied to the parent's EvrKoli;
        /// not editable in the UI.
        /// </summary>
        private int _SvoKoliNo;
        [XafDisplayName("Koli No")]
        [NonCloneable]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [ModelDefault("AllowEdit", "false")]
        public int SvoKoliNo { 
            get { return _SvoKoliNo; } 
            set { SetPropertyValue(nameof(SvoKoliNo), ref _SvoKoliNo, value); }             
        }
                
        private double _SvoMiktar;
        [NonCloneable]
        [ImmediatePostData]
        [XafDisplayName("Koli Miktar")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double SvoMiktar
        {
            get { return _SvoMiktar; }
            set
            {
                var oldValue = _SvoMiktar;
                // Only real changes made outside loading and saving refresh the parent total.
                // UpdateTotal writes the field directly, so recomputing the sum does not re-enter
                // this cascade.
                if (SetPropertyValue(nameof(SvoMiktar), ref _SvoMiktar, value) && !IsSaving && !IsLoading)
                {
                    if (oldValue != _SvoMiktar)
                        SvoEvrIdent.UpdateTotal(true);
                }
            }
        }

        private int? _SvoKoliEn;
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [XafDisplayName("En")]
        public int? SvoKoliEn
        {
            get { return _SvoKoliEn; }
            set { SetPropertyValue(nameof(SvoKoliEn), ref _SvoKoliEn, value); }
        }

        private int? _SvkKoliBoy;
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [XafDisplayName("Boy")]
        public int? SvkKoliBoy
        {
            get { return _SvkKoliBoy; }
            set { SetPropertyValue(nameof(SvkKoliBoy), ref _SvkKoliBoy, value); }
        }

        private int? _SvkKoliDik;
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [XafDisplayName("Yükseklik")]
        public int? SvkKoliDik
        {
            get { return _SvkKoliDik; }
            set { SetPropertyValue(nameof(SvkKoliDik), ref _SvkKoliDik, value); }
        }

        private double? _SvkKoliDara;
        [XafDisplayName("Dara")]
        public double? SvkKoliDara
        {
            get { return _SvkKoliDara; }
            set
            {
                // Net is recalculated whenever Dara or Brut changes; nullable arithmetic makes Net
                // null if either is null, e.g. Brut 12.5 and Dara 0.5 give Net 12.
                if (SetPropertyValue(nameof(SvkKoliDara), ref _SvkKoliDara, value))
                {
                    SvkKoliNet = SvkKoliBrut - SvkKoliDara;
                }
            }
        }

        private double? _SvkKoliBrut;
        [XafDisplayName("Brüt")]
        public double? SvkKoliBrut
        {
            get { return _SvkKoliBrut; }
            set
            {
                if (SetPropertyValue(nameof(SvkKoliBrut), ref _SvkKoliBrut, value))
                {
                    SvkKoliNet = SvkKoliBrut - SvkKoliDara;
                }
            }
        }

        private double? _SvkKoliNet;
        [XafDisplayName("Net")]
        public double? SvkKoliNet
        {
            get { return _SvkKoliNet; }
            set
            {
                SetPropertyValue(nameof(SvkKoliNet), ref _SvkKoliNet, value);
            }
        }

        /// <summary>
        /// Set to true on construction and on every save of a non-deleted summary.
        /// </summary>
        private bool _SvoEtiket;
        [MemberDesignTimeVisibility(false)]
        public bool SvoEtiket
        {
            get { return _SvoEtiket; }
            set { SetPropertyValue(nameof(SvoEtiket), ref _SvoEtiket, value); }
        }

        private int _SvoParca;
        [MemberDesignTimeVisibility(false)]
        public int SvoParca
        {
            get { return _SvoParca; }
            set { SetPropertyValue(nameof(SvoParca), ref _SvoParca, value); }
        }

        /// <summary>
        /// Aggregated, so the details belong to this summary; UpdateTotal sums their SvhMiktar.
        /// </summary>
        [Association("SevkHazOzet-SevkHazDetay", typeof(SevkHazDetay))]
        [Aggregated]
        [XafDisplayName("Detay")]
        public XPCollection<SevkHazDetay> SevkHazDetaylar
        {
            get
            {
                return GetCollection<SevkHazDetay>(nameof(SevkHazDetaylar));
            }
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            SvoIdent = Helper.GetNewIdent();
            SvoEtiket = true;
        }
        protected override void OnSaving()
        {
            if (!IsDeleted)
                SvoEtiket = true;

            // A zero-quantity summary deletes itself on save, but only when it is the single
            // summary under its parent.
            if (!IsDeleted && SvoMiktar == 0 && SvoEvrIdent.SevkHazOzetler.Count == 1)
            {
                Delete();
            }

            base.OnSaving();
        }
        /// <summary>
        /// Returns true when the scan was applied. On false, msg holds a localized reason, and a
        /// rejection in the checking pass leaves every detail unchanged.
        /// </summary>
        public bool AddStokData(string barkod, E_BarTaskTip barTaskTip, out string msg)
        {
            msg = string.Empty;

            if (!string.IsNullOrEmpty(barkod))
            {
                // A nonzero configured length cuts longer scans, e.g. length 13 and a 15-character
                // scan keep the first 13; shorter scans pass unchanged.
                int barLength = Helper.GetBarLength(Session, null);
                if (barLength != 0 && barkod.Length >= barLength)
                {
                    barkod = barkod.Substring(0, barLength);
                }

                // Each result row is read by position as a Stoklar key, the two size texts and a
                // quantity; an empty result set means the barcode is unknown.
                SelectedData sprocData = Session.ExecuteSproc("FENVOTRO_GetBarData", new OperandParameter("@BarCode", barkod));

                if (sprocData.ResultSet[0].Rows.Count() == 0)
                {
                    msg = Helper.GetLocalized("BarkodBulunamadi", barkod);
                    return false;
                }
                else
                {
                    List<SevkHazBdnStok> barList = new List<SevkHazBdnStok>();
                    foreach (SelectStatementResultRow row in sprocData.ResultSet[0].Rows)
                    {
                        SevkHazBdnStok data = new SevkHazBdnStok();
                        data.StkIdent = Session.GetObjectByKey<Stoklar>(Convert.ToInt32(row.Values[0]));
                        data.BdnYat = row.Values[1].ToString();
                        data.BdnDik = row.Values[2].ToString();
                        data.SipMiktar = Convert.ToDouble(row.Values[3]);

                        barList.Add(data);
                    }

                    // Checking pass: every row must match a SevkHazBdnStokList line by stock and
                    // trimmed size texts. Ekle also needs that line's SvhFark to cover the row
                    // quantity. Cikar needs an existing detail holding at least that much, e.g.
                    // detail 3 and scan 4 is rejected.
                    foreach (SevkHazBdnStok item in barList)
                    {
                        msg = string.Empty;
                        SevkHazBdnStok find = SvoEvrIdent.SevkHazBdnStokList.FirstOrDefault(x => x.StkIdent == item.StkIdent && x.BdnYat.Trim() == item.BdnYat.Trim() && x.BdnDik.Trim() == item.BdnDik.Trim());

                        if (find == null)
                        {
                            msg = Helper.GetLocalized("SevkEmrindeYok", barkod);
                            return false;
                        }

                        if (barTaskTip == E_BarTaskTip.Ekle)
                        {
                            if (find.SvhFark < item.SipMiktar)
                            {
                                msg = Helper.GetLocalized("SevkEmrindenFazla", barkod);
                                return false;
                            }
                        }
                        else if (barTaskTip == E_BarTaskTip.Cikar)
                        {
                            SevkHazDetay findDetail = SevkHazDetaylar.FirstOrDefault(x => x.SvhStkIdent == item.StkIdent && x.SvhStkYat.Trim() == item.BdnYat.Trim() && x.SvhStkDik.Trim() == item.BdnDik.Trim());

                            if (findDetail != null)
                            {
                                if (findDetail.SvhMiktar - item.SipMiktar < 0)
                                {
                                    msg = Helper.GetLocalized("SevkEmrindenFazla", barkod);
                                    return false;
                                }
                            }
                            else
                            {
                                msg = Helper.GetLocalized("SevkHazYok", barkod);
                                return false;
                            }
                        }
                    }

                    // Applying pass, reached only when every row passed the checks; it repeats the
                    // lookups and applies each row in turn.
                    foreach (SevkHazBdnStok item in barList)
                    {
                        msg = string.Empty;
                        SevkHazBdnStok find = SvoEvrIdent.SevkHazBdnStokList.FirstOrDefault(x => x.StkIdent == item.StkIdent && x.BdnYat.Trim() == item.BdnYat.Trim() && x.BdnDik.Trim() == item.BdnDik.Trim());

                        if (find != null)
                        {
                            if (barTaskTip == E_BarTaskTip.Ekle)
                            {
                                if (find.SvhFark >= item.SipMiktar)
                                {
                                    SevkHazDetay detail = SevkHazDetaylar.FirstOrDefault(x => x.SvhStkIdent == item.StkIdent && x.SvhStkYat.Trim() == item.BdnYat.Trim() && x.SvhStkDik.Trim() == item.BdnDik.Trim());

                                    // Ekle adds to the detail with the same stock and size texts,
                                    // or creates one. The initializer sets SvhSvoIdent before
                                    // SvhMiktar so the quantity setter can reach this summary and
                                    // its parent.
                                    if (detail != null)
                                    {
                                        detail.SvhMiktar += item.SipMiktar;
                                    }
                                    else
                                    {
                                        detail = new SevkHazDetay(Session)
                                        {
                                            SvhEvrIdent = SvoEvrIdent,
                                            SvhSvoIdent = this,
                                            SvhStkIdent = item.StkIdent,
                                            SvhStkYat = item.BdnYat,
                                            SvhStkDik = item.BdnDik,
                                            SvhMiktar = item.SipMiktar,
                                        };
                                        SevkHazDetaylar.Add(detail);
                                    }
                                }
                                else
                                {
                                    msg = Helper.GetLocalized("SevkEmrindenFazla", barkod);
                                    return false;
                                }
                            }
                            else if (barTaskTip == E_BarTaskTip.Cikar)
                            {
                                SevkHazDetay findDetail = SevkHazDetaylar.FirstOrDefault(x => x.SvhStkIdent == item.StkIdent && x.SvhStkYat.Trim() == item.BdnYat.Trim() && x.SvhStkDik.Trim() == item.BdnDik.Trim());

                                if (findDetail != null)
                                {
                                    // Cikar subtracts while something remains, e.g. 5 minus 2
                                    // leaves 3. Reaching zero deletes the detail and removes it
                                    // from the collection; UpdateTotal is called here because no
                                    // SvhMiktar change fires for that line.
                                    if (findDetail.SvhMiktar - item.SipMiktar > 0)
                                    {
                                        findDetail.SvhMiktar -= item.SipMiktar;
                                    }
                                    else
                                    {
                                        findDetail.Delete();
                                        SevkHazDetaylar.Remove(findDetail);
                                        UpdateTotal(true);
                                    }
                                }
                                else
                                {
                                    msg = Helper.GetLocalized("SevkHazYok", barkod);
                                    return false;
                                }
                            }


                        }
                    }
                }

                return true;
            }

            // Reached only for a null or empty barcode.
            msg = Helper.GetLocalized("GecersizBarkod", barkod);
            return false;
        }
        /// <summary>
        /// Recomputes the quantity as the sum of the details' SvhMiktar, and SvoParca as that sum
        /// rounded to int, writing the fields directly. With forceChangeEvents, OnChanged is raised
        /// for both so bindings notice; e.g. details of 2 and 3 give 5 and 5.
        /// </summary>
        public void UpdateTotal(bool forceChangeEvents)
        {
            double oldTotalMiktar = _SvoMiktar;
            _SvoMiktar = SevkHazDetaylar.Select(s => s.SvhMiktar).Sum();
            _SvoParca = Convert.ToInt32(_SvoMiktar);

            if (forceChangeEvents)
            {
                OnChanged(nameof(SvoMiktar), oldTotalMiktar, _SvoMiktar);
                OnChanged(nameof(SvoParca), Convert.ToInt32(oldTotalMiktar), _SvoParca);
            }
        }
        public void UpdateKoliData(SevkHaz svoEvrIdent)
        {
            if (!Session.IsNewObject(this))
            {
                // Stored summaries replace each zero or null packaging value with the Helper
                // default. Dara and Brut go first, and their setters recompute Net, so the Net
                // default applies only if that result is still zero or null.
                SvkKoliDara = (SvkKoliDara ?? 0) == 0 ? Helper.SvkKoliDara : SvkKoliDara;
                SvkKoliBrut = (SvkKoliBrut ?? 0) == 0 ? Helper.SvkKoliBrut : SvkKoliBrut;
                SvkKoliNet = (SvkKoliNet ?? 0) == 0 ? Helper.SvkKoliNet : SvkKoliNet;
                SvoKoliEn = (SvoKoliEn ?? 0) == 0 ? Helper.SvoKoliEn : SvoKoliEn;
                SvkKoliBoy = (SvkKoliBoy ?? 0) == 0 ? Helper.SvkKoliBoy : SvkKoliBoy;
                SvkKoliDik = (SvkKoliDik ?? 0) == 0 ? Helper.SvkKoliDik : SvkKoliDik;
            }
            else if (SvoKoliNo == 0)
            {
                // A new summary without a number takes one more than the parent's current summary
                // count, e.g. 2 gives 3, and the parent's EvrKoli follows it.
                SvoKoliNo = svoEvrIdent.SevkHazOzetler.Count + 1;

                svoEvrIdent.EvrKoli = SvoKoliNo;
            }
        }
    }
}
