/*
 * Represents one stock line of an Evrak as an XPO persistent object whose setters trigger further
 * updates. Choosing a stock loads price, currency rate, KDV rate, Asorti choices and per-size
 * BedenHareket rows; the stock can be chosen through SthStok, its non-persistent mirror StokNam,
 * or a scanned Barkod. Edits to quantity, price, rate or discount recompute the stored
 * SthYrlNetTut, and the read-only amount properties are derived from it. Most setters run these
 * updates only when the object is not being saved, loaded or deleted, so values read from the
 * database are not recalculated on load. Deletion is deferred: OnDeleting zeroes the amounts and
 * sets status 'X', and saving or deleting asks the parent Evrak to update its totals.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    [DeferredDeletion(true)]
    [DefaultClassOptions()]
    [Appearance("APR-StokHareket.AstMiktar", AppearanceItemType = "ViewItem", TargetItems = "AstMiktar", Enabled = false, Criteria = "AstIdent is null")]
    [Appearance("APR-StokHareket.HideItem", AppearanceItemType = "ViewItem", TargetItems = "Barkod,BarTaskTip", Visibility = ViewItemVisibility.Hide, Criteria = "IsNew != true")]
    [Appearance("APR-StokHareket.Miktar", AppearanceItemType = "ViewItem", TargetItems = "SthMiktar", Enabled = false, Criteria = "BedenDetList.Count > 0")]
    [Appearance("APR-StokHareket.Null", AppearanceItemType = "ViewItem", TargetItems = "*,SthStok,StokNam,Barkod", Enabled = false, Criteria = "SthStok is null")]
    [Appearance("APR-StokHareket.ShsStok", AppearanceItemType = "ViewItem", TargetItems = "SthStok,StokNam", Enabled = false, Criteria = "IsBarkodsuzSip != true")]
    [Appearance("APR-StokHareket.AstIdent", AppearanceItemType = "ViewItem", TargetItems = "AstIdent", Enabled = false, Criteria = "AstBarVar != false")]
    [NavigationItem(false)]
    [XafDisplayName(@"Evrak Detayları")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public partial class StokHareket : XPCustomObject
    {
        /// <summary>
        /// Read only by UpdateBedenDetList: while true, an AstMiktar of 0 leaves the BdnMiktar of
        /// existing size rows as they are instead of resetting them to 0.
        /// </summary>
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public bool UpdBdnMiktar { get; set; }

        /// <summary>
        /// Set to true by GetSthStokData when the scanned barcode belongs to an Asorti stock. While
        /// true, UpdateAsortiList does not reload the Asorti list from the database, and the
        /// AstIdent appearance rule keeps AstIdent read-only.
        /// </summary>
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        bool AstBarVar { get; set; }


        [MemberDesignTimeVisibility(false)]
        [NonPersistent]
        [ImmediatePostData]
        public bool IsNew
        {
            // True until the session has saved this object. The HideItem appearance rule uses it
            // to hide Barkod and BarTaskTip once the line is stored, and the Barkod setter
            // resolves barcodes only while it is true.
            get { return Session.IsNewObject(this); }
        }

        [MemberDesignTimeVisibility(false)]
        [NonPersistent]
        [ImmediatePostData]
        public bool IsBarkodsuzSip
        {
            get
            {
                // False when no user settings are cached. When false, the ShsStok appearance rule
                // disables SthStok and StokNam, which leaves the barcode as the way to choose the
                // stock.
                return UserPar != null && UserPar.BarkodsuzSipAl;
            }
        }

        /// <summary>
        /// Hold per-size warehouse stock from FENVOTRO_GetSatStok and per-size Asorti ratios from
        /// FENVOTRO_GetAsrDet. Both live only in memory, and UpdateBedenDetList merges them into
        /// BedenDetList.
        /// </summary>
        private List<BedenStok> BedenStokList;
        private List<AsortiDet> AsortiDetList;

        private AppUserPar _UserPar;
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public AppUserPar UserPar
        {
            get { return _UserPar; }
            set { SetPropertyValue(nameof(UserPar), ref _UserPar, value); }
        }

        /// <summary>
        /// Primary key; AfterConstruction fills it from Helper.GetNewIdent.
        /// </summary>
        private int _SthIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int SthIdent
        {
            get { return _SthIdent; }
            set { SetPropertyValue(nameof(SthIdent), ref _SthIdent, value); }
        }

        private Evrak _SthEvrIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Association(@"Evrak-StokHareket")]
        public Evrak SthEvrIdent
        {
            get { return _SthEvrIdent; }
            set
            {
                // Attaching the line to an Evrak copies the header's type, date, warehouse and
                // customer through UpdateEvrData. The guard keeps stored values untouched while
                // XPO loads the object.
                if (SetPropertyValue<Evrak>(nameof(SthEvrIdent), ref _SthEvrIdent, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        UpdateEvrData(SthEvrIdent);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the parent captured in OnDeleting. OnDeleted and OnSaving fall back to it when
        /// SthEvrIdent is null after deletion, so the parent's totals can still be updated.
        /// </summary>
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public Evrak DelEvrIdent { get; set; }

        /// <summary>
        /// Starts as Ekle. When it is Cikar at save time, OnSaving calls CustomDeleteObjects, which
        /// subtracts this line's size quantities from other lines of the same stock instead of
        /// adding them.
        /// </summary>
        E_BarTaskTip _BarTaskTip;
        [NonPersistent]
        [ImmediatePostData]
        [VisibleInListView(false)]
        [VisibleInLookupListView(false)]
        [XafDisplayName("Mod")]
        public E_BarTaskTip BarTaskTip
        {
            get { return _BarTaskTip; }
            set { SetPropertyValue(nameof(BarTaskTip), ref _BarTaskTip, value); }
        }

        private string _Barkod;
        [NonPersistent]
        [XafDisplayName("Barkod")]
        [ImmediatePostData]
        [MemberDesignTimeVisibility(false)]
        public string Barkod
        {
            get { return _Barkod; }
            set
            {
                // Works as a one-shot input. A non-empty code on a new line is looked up through
                // GetSthStokData, and the outcome goes to Helper.IsBarcodeOK, with an error
                // message on failure. The field is then reset to null so the same code can be
                // scanned again.
                if (SetPropertyValue(nameof(Barkod), ref _Barkod, value))
                {
                    if (!string.IsNullOrEmpty(Barkod) && IsNew)
                    {
                        string msg;
                        if (!GetSthStokData(_Barkod, out msg))
                        {
                            Helper.IsBarcodeOK = false;
                            Helper.Message(InformationType.Error, msg);
                        }
                        else
                        {
                            Helper.IsBarcodeOK = true;
                        }

                        // Re-entering the setter with null stops at the IsNullOrEmpty check, so
                        // this reset does not recurse.
                        Barkod = null;
                    }
                }
            }
        }

        private Stoklar _SthStok;
        [DataSourceCriteria(@"StokTip = 1")]
        [XafDisplayName("Stok Kodu")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public Stoklar SthStok
        {
            get { return _SthStok; }
            set
            {
                if (SetPropertyValue<Stoklar>(nameof(SthStok), ref _SthStok, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        if (SthStok != null)
                        {
                            // SthStok and StokNam mirror each other; the inequality checks in both
                            // setters stop them from calling each other without end.
                            if (StokNam != SthStok)
                            {
                                StokNam = SthStok;
                            }

                            // A new stock starts from one Asorti set and drops the cached size
                            // stock and all existing size rows, because those belonged to the
                            // previous stock.
                            AstMiktar = 1;
                            BedenStokList = null;

                            // The rows are copied first because removing items from BedenDetList
                            // while enumerating it would break the enumeration.
                            List<BedenHareket> bdnHarekets = new List<BedenHareket>();
                            bdnHarekets.AddRange(BedenDetList);
                            foreach (BedenHareket item in bdnHarekets)
                            {
                                BedenDetList.Remove(item);
                            }

                            // Price comes first because GetStokFiyat also sets the currency and
                            // its rate. UpdateAsortiList may then choose AstIdent and rebuild the
                            // size rows, and the KDV rate is set last from the customer or the
                            // stock.
                            GetStokFiyat(SthStok);
                            UpdateAsortiList();
                            UpdateBedenStokList();
                            UpdateKdvOran();
                        }
                        else
                        {
                            StokNam = null;
                        }
                    }
                }
            }
        }

        private Stoklar _StokNam;
        [NonPersistent]
        [DataSourceCriteria(@"StokTip = 1")]
        [XafDisplayName("Stok İz.")]
        public Stoklar StokNam
        {
            get
            {
                // StokNam is not persistent, so it is empty after loading and the getter falls
                // back to the stored SthStok.
                if (_StokNam == null && SthStok != null)
                {
                    _StokNam = SthStok;
                }

                return _StokNam;
            }
            set
            {
                if (SetPropertyValue<Stoklar>(nameof(StokNam), ref _StokNam, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        if (StokNam != SthStok)
                        {
                            SthStok = StokNam;
                        }
                    }
                }
            }
        }

        private Stoklar _AstIdent;
        [DataSourcePropertyAttribute("GetAsortiList")]
        [XafDisplayName("Asorti")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public Stoklar AstIdent
        {
            get { return _AstIdent; }
            set
            {
                // The old value is kept to detect a real change before reloading Asorti ratios and
                // size rows.
                Stoklar val = _AstIdent;
                if (SetPropertyValue<Stoklar>(nameof(AstIdent), ref _AstIdent, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        if (val != _AstIdent)
                        {
                            // Clearing the Asorti sets AstMiktar to 0, and that setter resets the
                            // quantities of existing size rows to 0.
                            if (_AstIdent == null)
                            {
                                AstMiktar = 0;
                            }
                            UpdateAsortiDetList();
                            UpdateBedenDetList();
                        }
                    }
                }
            }
        }

        private double _SthMiktar;
        /// <summary>
        /// Saving fails when the quantity is not above 0 on an active line (SthStatu 'A'); lines
        /// marked 'X' are not checked.
        /// </summary>
        [XafDisplayName("Miktar")]
        [RuleValueComparison("RVC-StokHareket.Miktar", DefaultContexts.Save, ValueComparisonType.GreaterThan, 0, SkipNullOrEmptyValues = false, CustomMessageTemplate = "Miktar 0 (Sıfır) olamaz!", ResultType = ValidationResultType.Error, TargetCriteria = @"SthStatu == 'A'")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [ImmediatePostData]
        public double SthMiktar
        {
            get { return _SthMiktar; }
            set
            {
                double val = _SthMiktar;
                // The net amount is recomputed on every assignment, even while loading. The parent
                // totals are refreshed only on a real change outside save, load and delete.
                SetPropertyValue<double>(nameof(SthMiktar), ref _SthMiktar, value);
                UpdateYrlNetTut();

                if (!IsSaving && !IsLoading && !IsDeleted)
                {
                    if (val != _SthMiktar)
                    {
                        SthEvrIdent.UpdateTotal(true);
                    }
                }

            }
        }

        /// <summary>
        /// Filled by UpdateBedenDetList with the number of whole Asorti sets still available after
        /// AstMiktar; it is shown only and cannot be edited.
        /// </summary>
        private double _SatStkMiktar;
        [NonPersistent]
        [ToolTip("Sat.Asorti")]
        [XafDisplayName("Sat.Asorti")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        [ModelDefault("AllowEdit", "false")]
        public double SatStkMiktar
        {
            get { return _SatStkMiktar; }
            set
            {
                SetPropertyValue(nameof(SatStkMiktar), ref _SatStkMiktar, value);
            }
        }

        /// <summary>
        /// Number of Asorti sets on the line. A change to a non-zero value makes UpdateBedenDetList
        /// set each size row's BdnMiktar to ratio times AstMiktar (ratio 2 with AstMiktar 3 gives
        /// 6). A change to 0 or null passes updAstMiktar0, which resets those quantities to 0.
        /// </summary>
        private double? _AstMiktar;
        [NonPersistent]
        [XafDisplayName("Ast.Miktar")]
        [ImmediatePostData]
        [ModelDefault("DisplayFormat", "{0:##0}")]
        [ModelDefault("EditMask", "##0")]
        public double? AstMiktar
        {
            get { return _AstMiktar; }
            set
            {
                double? val = _AstMiktar;
                if (SetPropertyValue(nameof(AstMiktar), ref _AstMiktar, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        if (val != _AstMiktar)
                        {
                            if (_AstMiktar != null && _AstMiktar != 0)
                            {
                                UpdateBedenDetList(false, false);
                            }
                            else
                            {
                                UpdateBedenDetList(false, true);
                            }
                        }
                    }
                }
            }
        }

        private double _SthDvzFiyat;
        [XafDisplayName("Fiyat")]
        [ImmediatePostData]
        [ModelDefault("DisplayFormat", "{0:###,##0.##}")]
        [ModelDefault("EditMask", "###,##0.##")]
        public double SthDvzFiyat
        {
            get { return _SthDvzFiyat; }
            set
            {
                if (SetPropertyValue(nameof(SthDvzFiyat), ref _SthDvzFiyat, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        UpdateYrlNetTut();
                    }
                }
            }
        }

        private Dovizler _SthDvzId;
        [ImmediatePostData]
        [XafDisplayName("Dvz.Tip")]
        [ModelDefault("AllowNew", "false")]
        [ModelDefault("AllowDelete", "false")]
        public Dovizler SthDvzId
        {
            get { return _SthDvzId; }
            set
            {
                if (SetPropertyValue(nameof(SthDvzId), ref _SthDvzId, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        // A new currency fetches a fresh exchange rate through UpdateDvzKur, and
                        // the rate setter in turn recomputes the net amount.
                        UpdateDvzKur(SthDvzId);
                    }
                }
            }
        }

        /// <summary>
        /// Set by GetStokFiyat, either from the price procedure or from the user's price code
        /// number.
        /// </summary>
        private short _SthFytTip;
        [DbType("tinyint")]
        [MemberDesignTimeVisibility(false)]
        public short SthFytTip
        {
            get { return _SthFytTip; }
            set { SetPropertyValue(nameof(SthFytTip), ref _SthFytTip, value); }
        }

        private double _SthDvzKur;
        [ImmediatePostData]
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public double SthDvzKur
        {
            get { return _SthDvzKur; }
            set
            {
                if (SetPropertyValue<double>(nameof(SthDvzKur), ref _SthDvzKur, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        UpdateYrlNetTut();
                    }
                }
            }
        }

        /// <summary>
        /// Converts the local-currency gross back to the line's currency by dividing by SthDvzKur.
        /// For quantity 10, price 5 and rate 30, SthYrlBrtTut is 1500 and this returns 50. A zero
        /// gross returns 0 without dividing.
        /// </summary>
        [XafDisplayName("Brüt Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthBrtTut
        {
            get
            {
                if (SthYrlBrtTut == 0)
                {
                    return 0d;
                }
                return SthYrlBrtTut / SthDvzKur;
            }
        }

        /// <summary>
        /// Recomputed on every read from quantity, price and rate; no value is cached.
        /// </summary>
        [XafDisplayName("YP.Brüt Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthYrlBrtTut
        {
            get
            {
                return SthMiktar * SthDvzFiyat * SthDvzKur;
            }
        }

        private double? _SthIskOran;
        [XafDisplayName("İsk.")]
        [ModelDefault("DisplayFormat", "% {0:##0.#}")]
        [ModelDefault("EditMask", "##0.#")]
        [ImmediatePostData]
        public double? SthIskOran
        {
            get { return _SthIskOran; }
            set
            {
                if (SetPropertyValue(nameof(SthIskOran), ref _SthIskOran, value))
                {
                    if (!IsSaving && !IsLoading && !IsDeleted)
                    {
                        UpdateYrlNetTut();
                    }
                }
            }
        }

        [XafDisplayName("İsk.Tut.")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthIskTut
        {
            get
            {
                if (SthYrlIskTut == 0d)
                {
                    return 0d;
                }
                return SthYrlIskTut / SthDvzKur;
            }
        }

        /// <summary>
        /// Discount in local currency as a percentage of the gross: a gross of 1500 with SthIskOran
        /// 10 gives 150, and a null rate gives 0.
        /// </summary>
        [XafDisplayName("YP.İsk.Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthYrlIskTut
        {
            get
            {
                if (SthIskOran != null)
                {
                    return SthYrlBrtTut * (SthIskOran.Value / 100);
                }
                else
                {
                    return 0d;
                }
            }
        }

        /// <summary>
        /// Stored rather than derived on read. UpdateYrlNetTut writes it whenever quantity, price,
        /// rate or discount changes (1500 − 150 = 1350), and OnDeleting sets it to 0.
        /// </summary>
        private double _SthYrlNetTut;
        [MemberDesignTimeVisibility(false)]
        public double SthYrlNetTut
        {
            get { return _SthYrlNetTut; }
            set { SetPropertyValue(nameof(SthYrlNetTut), ref _SthYrlNetTut, value); }
        }

        /// <summary>
        /// This line's share of the document-level discount, taken from the ratio of the parent's
        /// net to its gross. With a document gross of 10000 and net of 9000 the ratio is 0.9, so a
        /// line net of 1350 gets 1350 − 1215 = 135. Returns 0 while saving, loading or deleted, or
        /// without a parent. Also returns 0 when the two discounts do not sum to more than 0 (a
        /// null one makes the sum null and the test false), or if anything throws.
        /// </summary>
        [ModelDefault("AllowEdit", "false")]
        [XafDisplayName("YP.Eİsk.Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthYrlEvrIndTut
        {
            get
            {
                double res = 0;
                try
                {
                    if (!IsSaving && !IsLoading && !IsDeleted && SthEvrIdent != null)
                    {
                        double? indTop = SthEvrIdent.EvrIskTop1 + SthEvrIdent.EvrIskTop2;
                        if (indTop > 0 && SthEvrIdent.EvrYrlNetTut > 0 && SthEvrIdent.EvrYrlBrtTut > 0)
                        {
                            var res1 = SthEvrIdent.EvrYrlNetTut / SthEvrIdent.EvrYrlBrtTut;
                            res = SthYrlNetTut - (SthYrlNetTut * res1);
                        }
                    }
                    return res;
                }
                catch (Exception)
                {
                    return res;
                }
            }
        }

        [XafDisplayName("Evr.İsk.Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthEvrIndTut
        {
            get
            {
                if (SthYrlEvrIndTut == 0)
                {
                    return 0d;
                }
                return SthYrlEvrIndTut / SthDvzKur;
            }
        }

        [XafDisplayName("KDV Mat.")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthKdvMatrah
        {
            get
            {
                if (SthYrlKdvMatrah == 0)
                {
                    return 0d;
                }
                return SthYrlKdvMatrah / SthDvzKur;
            }
        }

        /// <summary>
        /// Tax base in local currency: the net minus the document discount share, e.g. 1350 − 135 =
        /// 1215.
        /// </summary>
        [XafDisplayName("YP.Kdv Mat")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthYrlKdvMatrah
        {
            get
            {
                return SthYrlNetTut - SthYrlEvrIndTut;
            }
        }

        private double _SthKdvOran;
        [XafDisplayName("Kdv Oranı")]
        [ModelDefault("DisplayFormat", "% {0:##0.##}")]
        [ModelDefault("EditMask", "##0.##")]
        [ModelDefault("AllowEdit", "false")]
        public double SthKdvOran
        {
            get { return _SthKdvOran; }
            set
            {
                SetPropertyValue(nameof(SthKdvOran), ref _SthKdvOran, value);
            }
        }

        /// <summary>
        /// Both KDV amounts are 0 when the user's settings have KdvUygula off, whatever SthKdvOran
        /// holds.
        /// </summary>
        [XafDisplayName("Kdv Tut.")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthKdvTut
        {
            get
            {
                if (!GetUserPar().KdvUygula)
                {
                    return 0d;
                }
                if (SthYrlKdvTut == 0)
                {
                    return 0d;
                }
                return SthYrlKdvTut / SthDvzKur;
            }
        }

        [XafDisplayName("YP.Kdv Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthYrlKdvTut
        {
            get
            {
                if (!GetUserPar().KdvUygula)
                {
                    return 0d;
                }
                if (SthYrlKdvMatrah == 0)
                {
                    return 0d;
                }
                // Base times rate as a percentage: 1215 at a rate of 18 gives 218.7.
                return (SthYrlKdvMatrah * SthKdvOran) / 100d;
            }
        }

        [XafDisplayName("Net Tut.")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        public double SthGnlTut
        {
            get
            {
                if (SthYrlGnlTut == 0d)
                {
                    return 0d;
                }
                return SthYrlGnlTut / SthDvzKur;
            }
        }

        /// <summary>
        /// Adds KDV only when the line's customer has CariKdvIdn 0, e.g. 1215 + 218.7 = 1433.7. In
        /// every other case it returns the tax base, which is the net minus the document discount
        /// share.
        /// </summary>
        [XafDisplayName("YP.Net Tut")]
        [ModelDefault("DisplayFormat", "{0:n4}")]
        [ModelDefault("EditMask", "n4")]
        [ImmediatePostData]
        public double SthYrlGnlTut
        {
            get
            {
                if (SthCari != null)
                {
                    if (SthCari.CariKdvIdn == 0)
                    {
                        return SthYrlKdvMatrah + SthYrlKdvTut;
                    }
                }

                if (SthYrlKdvMatrah == 0)
                {
                    return SthYrlNetTut - SthYrlEvrIndTut;
                }
                return SthYrlKdvMatrah;
            }
        }

        /// <summary>
        /// 'A' marks an active line and 'X' a deleted one. Only 'A' lines count for row numbers,
        /// save validation and the offsetting in CustomDeleteObjects.
        /// </summary>
        private char _SthStatu;
        [MemberDesignTimeVisibility(false)]
        [Size(1)]
        public char SthStatu
        {
            get { return _SthStatu; }
            set { SetPropertyValue(nameof(SthStatu), ref _SthStatu, value); }
        }

        /// <summary>
        /// Set for new lines by UpdateEvrData from the document type. UpdateKdvOran picks KdvOrn
        /// when it is '-' and KdvOrnAls otherwise.
        /// </summary>
        private char _SthIslem;
        [Size(1)]
        [MemberDesignTimeVisibility(false)]
        public char SthIslem
        {
            get { return _SthIslem; }
            set { SetPropertyValue(nameof(SthIslem), ref _SthIslem, value); }
        }

        private char _SthMirror;
        [Size(1)]
        [MemberDesignTimeVisibility(false)]
        public char SthMirror
        {
            get { return _SthMirror; }
            set { SetPropertyValue(nameof(SthMirror), ref _SthMirror, value); }
        }

        /// <summary>
        /// Row number within the document, assigned once by UpdateEvrData for new lines that have
        /// none yet.
        /// </summary>
        private int _SthSatirNo;
        [MemberDesignTimeVisibility(false)]
        public int SthSatirNo
        {
            get { return _SthSatirNo; }
            set { SetPropertyValue(nameof(SthSatirNo), ref _SthSatirNo, value); }
        }

        /// <summary>
        /// Type, date, warehouse and customer are copied from the parent Evrak by UpdateEvrData
        /// rather than edited on the line.
        /// </summary>
        private E_EvrTip _SthTip;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public E_EvrTip SthTip
        {
            get { return _SthTip; }
            set { SetPropertyValue(nameof(SthTip), ref _SthTip, value); }
        }

        private DateTime _SthTarih;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public DateTime SthTarih
        {
            get { return _SthTarih; }
            set { SetPropertyValue(nameof(SthTarih), ref _SthTarih, value); }
        }

        private Cariler _SthDepo;
        [MemberDesignTimeVisibility(false)]
        public Cariler SthDepo
        {
            get { return _SthDepo; }
            set { SetPropertyValue(nameof(SthDepo), ref _SthDepo, value); }
        }

        private Cariler _SthCari;
        [MemberDesignTimeVisibility(false)]
        public Cariler SthCari
        {
            get { return _SthCari; }
            set { SetPropertyValue(nameof(SthCari), ref _SthCari, value); }
        }

        /// <summary>
        /// Audit stamps, each filled with Helper.GetPrxUser. Insert and modify fields are written
        /// in OnSaving; delete fields are written in OnDeleting and OnSaving.
        /// </summary>
        private DateTime _SthInsTim;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public DateTime SthInsTim
        {
            get { return _SthInsTim; }
            set { SetPropertyValue(nameof(SthInsTim), ref _SthInsTim, value); }
        }

        private string _SthInsUsr;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public string SthInsUsr
        {
            get { return _SthInsUsr; }
            set { SetPropertyValue(nameof(SthInsUsr), ref _SthInsUsr, value); }
        }

        private DateTime _SthModTim;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public DateTime SthModTim
        {
            get { return _SthModTim; }
            set { SetPropertyValue(nameof(SthModTim), ref _SthModTim, value); }
        }

        private string _SthModUsr;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public string SthModUsr
        {
            get { return _SthModUsr; }
            set { SetPropertyValue(nameof(SthModUsr), ref _SthModUsr, value); }
        }

        private DateTime _SthDelTim;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public DateTime SthDelTim
        {
            get { return _SthDelTim; }
            set { SetPropertyValue(nameof(SthDelTim), ref _SthDelTim, value); }
        }

        private string _SthDelUsr;
        [NonCloneable]
        [MemberDesignTimeVisibility(false)]
        public string SthDelUsr
        {
            get { return _SthDelUsr; }
            set { SetPropertyValue(nameof(SthDelUsr), ref _SthDelUsr, value); }
        }

        /// <summary>
        /// Per-size rows, deleted together with the line because the association is aggregated.
        /// UpdateTotal sums the active rows into SthMiktar, and the Miktar appearance rule locks
        /// SthMiktar once any row exists.
        /// </summary>
        [Association(@"StokHareket-BedenHareket", typeof(BedenHareket)), Aggregated, XafDisplayName("Beden Detayları")]
        public XPCollection<BedenHareket> BedenDetList
        {
            get { return GetCollection<BedenHareket>(nameof(BedenDetList)); }
        }

        List<Stoklar> AsortiList;
        [MemberDesignTimeVisibility(false)]
        public List<Stoklar> GetAsortiList
        {
            get
            {
                // Data source of the AstIdent lookup. Each read rebuilds the list, which can also
                // reload Asorti ratios and size rows, and it stays null until a stock is chosen.
                UpdateAsortiList();
                return AsortiList;
            }
        }

        public StokHareket(Session session) : base(session) { }

        /// <summary>
        /// UserPar is resolved before the other defaults. SthEvrIdent is not set yet, so GetUserPar
        /// falls back to the current user's settings. Setting AstMiktar to 1 runs
        /// UpdateBedenDetList, which has no size data yet and changes nothing.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            SthIdent = Helper.GetNewIdent();
            SthStatu = 'A';
            SthMirror = 'A';
            UserPar = GetUserPar();
            BarTaskTip = E_BarTaskTip.Ekle;
            AstMiktar = 1;
        }

        /// <summary>
        /// Before XPO marks the line deleted, the parent is remembered and quantity and net are
        /// zeroed, so the parent's recomputed totals no longer include this line.
        /// </summary>
        protected override void OnDeleting()
        {
            DelEvrIdent = SthEvrIdent;
            SthMiktar = 0;
            SthYrlNetTut = 0;
            SthStatu = 'X';
            SthDelTim = DateTime.Now;
            SthDelUsr = Helper.GetPrxUser(Session);
            base.OnDeleting();
        }

        /// <summary>
        /// After deletion the parent's totals are refreshed, using the remembered parent when the
        /// reference has been cleared.
        /// </summary>
        protected override void OnDeleted()
        {
            base.OnDeleted();
            if (SthEvrIdent == null)
            {
                SthEvrIdent = DelEvrIdent;
            }
            SthEvrIdent.UpdateTotal(true);
        }

        protected override void OnSaving()
        {
            // A missing discount is stored as 0.
            if (SthIskOran == null)
            {
                SthIskOran = 0;
            }

            // Removal mode offsets quantities against other lines and reports when nothing
            // matches; a zero quantity runs the same offset without a message.
            if (BarTaskTip == E_BarTaskTip.Cikar)
            {
                CustomDeleteObjects();
            }
            else if (SthMiktar == 0)
            {
                CustomDeleteObjects(false);
            }

            // Deleted lines only get their status and delete stamp. Live lines refresh the
            // parent's totals and get an insert or modify stamp, depending on whether they are
            // new.
            if (IsDeleted)
            {
                if (SthEvrIdent == null)
                {
                    SthEvrIdent = DelEvrIdent;
                }
                SthStatu = 'X';

                SthDelTim = DateTime.Now;
                SthDelUsr = Helper.GetPrxUser(Session);
            }
            else
            {
                SthEvrIdent.UpdateTotal(true);

                if (Session.IsNewObject(this))
                {
                    SthInsTim = DateTime.Now;
                    SthInsUsr = Helper.GetPrxUser(Session);
                }
                else
                {
                    SthModTim = DateTime.Now;
                    SthModUsr = Helper.GetPrxUser(Session);
                }
            }
            base.OnSaving();
        }

        /// <summary>
        /// Resolves settings in this order: the cached value, the parent's settings, the AppUserPar
        /// whose UserId is the current user, and finally a new AppUserPar in this session. Callers
        /// therefore never receive null.
        /// </summary>
        AppUserPar GetUserPar()
        {
            if (UserPar == null)
            {
                if (SthEvrIdent != null && SthEvrIdent.UserPar != null)
                {
                    UserPar = SthEvrIdent.UserPar;
                }
                else
                {
                    UserPar = Session.FindObject<AppUserPar>(CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));
                }
                if (UserPar == null)
                {
                    UserPar = new AppUserPar(Session);
                }
            }
            return UserPar;
        }

    }
}
