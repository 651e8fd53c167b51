/*
 * Defines an abstract XPO persistent header, Evrak, whose totals are derived from its aggregated
 * StokHareketler lines and whose side effects run through property setters and XPO lifecycle
 * hooks. Choosing EvrCari fills the currency, the first discount rate and the KDV rate. Changing
 * EvrTarih or EvrDvzId refreshes EvrDvzKur through a cached DovizEvr, and changing any discount
 * field or any line reruns UpdateIndirim. Several getters (EvrMiktar, EvrKdv, EvrYrlBrtTut)
 * recompute from the lines on read, and EvrKdv also writes EvrYrlTutar and EvrTutar. OnSaving
 * stamps the number and audit fields, while PrxSaved and PrxDeleted push derived rows and deletion
 * data to stored procedures through the Session.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using System;
using System.Linq;
using System.ComponentModel;
using System.Data;
using DevExpress.Data.Filtering;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// DeferredDeletion makes XPO mark deleted objects instead of removing their rows, so a deleted
    /// header still passes through OnSaving, where it gets status 'X'. The Appearance rule disables
    /// the second discount pair whenever EvrIskTop1 is 0, matching UpdateIndirim, which clears tier
    /// two in that case.
    /// </summary>
    [DeferredDeletion(true)]
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("BO-Evrak")]
    [DefaultProperty("EvrNum")]
    [DefaultListViewOptions(DevExpress.ExpressApp.MasterDetailMode.ListViewOnly, false, NewItemRowPosition.None)]
    [Appearance("APR-Evrak.Indirim", TargetItems = "EvrIskOrn2,EvrIskTop2", Enabled = false, Criteria = "EvrIskTop1 = 0")]
    public abstract class Evrak : XPCustomObject
    {
        public Evrak(Session session) : base(session) { }

        /// <summary>
        /// Backing fields for the properties that go through SetPropertyValue; writing a field
        /// directly, as UpdateTotal does with _EvrMiktar, skips change notification and OnChanged.
        /// </summary>
        int _EvrIdent;
        char _EvrStatu;
        string _EvrNum;
        DateTime _EvrTarih;
        Cariler _EvrCari;
        Cariler _EvrDepo;
        PersKod _EvrPersId;
        Sezonlar _EvrSeznId;
        OdemeKod _EvrOdemId;
        Dovizler _EvrDvzId;
        DovizEvr _DovizEvr;
        double _EvrDvzKur;
        double _EvrMiktar;
        E_IskTip _EvrIskTip1;
        E_IskTip _EvrIskTip2;
        double? _EvrIskOrn1;
        double? _EvrIskTop1;
        double? _EvrIskOrn2;
        double? _EvrIskTop2;
        double _EvrKdvOrn;
        double _EvrKdv;
        double _EvrYrlTutar;
        double _EvrTutar;

        /// <summary>
        /// Set by PrxSaved when the same stock item appears on more than one line.
        /// </summary>
        [NonPersistent, MemberDesignTimeVisibility(false)]
        public bool IsJoin { get; set; }

        /// <summary>
        /// The value is assigned in AfterConstruction from Helper.GetNewIdent and is then used as
        /// the identifier passed to every stored procedure and SQL statement below.
        /// </summary>
        [Key(true), VisibleInDetailView(false), VisibleInListView(false)]
        public int EvrIdent { get => _EvrIdent; set => SetPropertyValue(nameof(EvrIdent), ref _EvrIdent, value); }
        /// <summary>
        /// 'A' is set on construction and 'X' when a deleted object is saved; line filters in this
        /// class use the same 'A' value on SthStatu.
        /// </summary>
        [MemberDesignTimeVisibility(false)]
        public char EvrStatu { get => _EvrStatu; set => SetPropertyValue(nameof(EvrStatu), ref _EvrStatu, value); }
        /// <summary>
        /// NonCloneable, so a copy starts without a number; GetEvrNum fills it in OnSaving for new
        /// objects.
        /// </summary>
        [XafDisplayName("Evr.No"), NonCloneable, Size(10)]
        public string EvrNum { get => _EvrNum; set => SetPropertyValue(nameof(EvrNum), ref _EvrNum, value); }
        /// <summary>
        /// Plain auto property, so setting it raises no OnChanged; PrxSaved relies on the declared
        /// order of E_EvrTip members when it tests a range of values.
        /// </summary>
        [XafDisplayName("Evr.Tip"), MemberDesignTimeVisibility(false), NonCloneable]
        public E_EvrTip EvrTip { get; set; }
        /// <summary>
        /// Not editable in the UI; assignments still reach OnChanged, which refreshes EvrDvzKur for
        /// the new date.
        /// </summary>
        [XafDisplayName("Evr.Tarihi"), NonCloneable, ModelDefault("AllowEdit", "false")]
        public DateTime EvrTarih { get => _EvrTarih; set => SetPropertyValue(nameof(EvrTarih), ref _EvrTarih, value); }
        [XafDisplayName("Cari"), DataSourceCriteria("CariTip = 1"), ImmediatePostData, ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        [RuleRequiredField(DefaultContexts.Save)]
        public Cariler EvrCari
        {
            get => _EvrCari;
            set
            {
                // SetPropertyValue returns true only when the value actually changed, so
                // reselecting the same customer does not reset currency, discount or KDV rate.
                if (SetPropertyValue(nameof(EvrCari), ref _EvrCari, value))
                {
                    // The code copy is kept in step even while loading, so it always mirrors the
                    // reference.
                    EvrCariKod = EvrCari?.CariKod;
                    // Skipped during load, save and delete so that stored currency, discount and
                    // KDV values are not overwritten by customer defaults.
                    if (!IsLoading && !IsSaving && !IsDeleted)
                    {
                        // Setting EvrDvzId raises OnChanged and recomputes the rate, and setting
                        // EvrIskOrn1 in GetCariIskonto raises OnChanged and runs UpdateIndirim, so
                        // this one assignment cascades into rate and discount updates.
                        UpdateEvrDvzId();
                        GetCariIskonto();
                        // A CariKdvIdn of 0 means no KDV record, giving a rate of 0; a nonzero id
                        // is expected to resolve, because the loaded Kdvler object is dereferenced
                        // directly.
                        if (EvrCari != null && EvrCari.CariKdvIdn != 0)
                        {
                            EvrKdvOrn = Session.GetObjectByKey<Kdvler>(EvrCari.CariKdvIdn).KdvOrn;
                        }
                        else EvrKdvOrn = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Plain string mirrors like this one and EvrDepoKod, EvrPers, EvrSezn, EvrOdeme and
        /// EvrDvzKod are written only by their reference property's setter and store the referenced
        /// code next to the reference.
        /// </summary>
        [MemberDesignTimeVisibility(false), XafDisplayName("Cari İz.")]
        public string EvrCariKod { get; set; }
        /// <summary>
        /// The list offers only records with CariTip 3 or 4, while EvrCari offers CariTip 1.
        /// </summary>
        [XafDisplayName("Depo"), DataSourceCriteria("CariTip IN (3,4)"), RuleRequiredField(DefaultContexts.Save), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        public Cariler EvrDepo
        {
            get => _EvrDepo;
            set
            {
                if (SetPropertyValue(nameof(EvrDepo), ref _EvrDepo, value))
                {
                    EvrDepoKod = EvrDepo?.CariKod;
                }
            }
        }
        [MemberDesignTimeVisibility(false), XafDisplayName("Depo")]
        public string EvrDepoKod { get; set; }
        /// <summary>
        /// The list is limited to active records with PerTip 1 or 3.
        /// </summary>
        [XafDisplayName("Personel"), DataSourceCriteria("(PerTip = 1 OR PerTip = 3) AND PerStatu = 'A'"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        [RuleRequiredField(DefaultContexts.Save)]
        public PersKod EvrPersId
        {
            get => _EvrPersId;
            set
            {
                if (SetPropertyValue(nameof(EvrPersId), ref _EvrPersId, value))
                {
                    EvrPers = EvrPersId?.PerKod;
                }
            }
        }
        [MemberDesignTimeVisibility(false), XafDisplayName("Personel")]
        public string EvrPers { get; set; }
        [XafDisplayName("Sezon"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        public Sezonlar EvrSeznId
        {
            get => _EvrSeznId;
            set
            {
                if (SetPropertyValue(nameof(EvrSeznId), ref _EvrSeznId, value))
                {
                    EvrSezn = EvrSeznId?.SznKod;
                }
            }
        }
        [MemberDesignTimeVisibility(false), XafDisplayName("Sezon")]
        public string EvrSezn { get; set; }
        [XafDisplayName("Ödeme"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        public OdemeKod EvrOdemId
        {
            get => _EvrOdemId;
            set
            {
                if (SetPropertyValue(nameof(EvrOdemId), ref _EvrOdemId, value))
                {
                    EvrOdeme = EvrOdemId?.OdeKod;
                }
            }
        }
        [MemberDesignTimeVisibility(false), XafDisplayName("Ödeme")]
        public string EvrOdeme { get; set; }
        /// <summary>
        /// Records with DvzKod '*' are hidden from the choice; any change here raises OnChanged and
        /// recomputes EvrDvzKur.
        /// </summary>
        [XafDisplayName("Evr.Döviz"), DataSourceCriteria("DvzKod != '*'"), ModelDefault("AllowNew", "false"), ModelDefault("AllowDelete", "false")]
        [RuleRequiredField(DefaultContexts.Save)]
        public Dovizler EvrDvzId
        {
            get => _EvrDvzId;
            set
            {
                if (SetPropertyValue(nameof(EvrDvzId), ref _EvrDvzId, value))
                {
                    EvrDvzKod = EvrDvzId?.DvzKod;
                }
            }
        }
        [MemberDesignTimeVisibility(false), XafDisplayName("Evr.Döviz")]
        public string EvrDvzKod { get; set; }
        /// <summary>
        /// Non-persistent cache of the rate set for one date, loaded by Helper.GetDovizKur;
        /// UpdateEvrDvzKur drops and reloads it when EvrTarih moves to a date it does not hold.
        /// </summary>
        [NonPersistent, MemberDesignTimeVisibility(false), NonCloneable, XafDisplayName("Döviz List")]
        public DovizEvr DovizEvr { get => _DovizEvr; set => SetPropertyValue(nameof(DovizEvr), ref _DovizEvr, value); }
        /// <summary>
        /// Holds 1 for a local currency, the looked-up rate otherwise, and 0 after the cache is
        /// reset for a new date and before a rate is found.
        /// </summary>
        [XafDisplayName("Dvz.Kuru"), NonCloneable, ModelDefault("DisplayFormat", "{0:###,##0.####}"), ModelDefault("EditMask", "###,##0.####")]
        public double EvrDvzKur { get => _EvrDvzKur; set => SetPropertyValue(nameof(EvrDvzKur), ref _EvrDvzKur, value); }
        [XafDisplayName("Miktar"), ImmediatePostData, ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "{0:n0}"), ModelDefault("EditMask", "n0")]
        [RuleValueComparison("RVC-Evrak.Miktar", DefaultContexts.Save, ValueComparisonType.NotEquals, 0, SkipNullOrEmptyValues = false, ResultType = ValidationResultType.Error, CustomMessageTemplate = "Miktar 0 (Sıfır) olamaz!")]
        public double EvrMiktar
        {
            get
            {
                // A zero stored quantity is treated as not yet computed: outside load and save the
                // first read sums the lines through UpdateTotal(false), which writes the field
                // without raising change events from inside a getter.
                if (!IsLoading && !IsSaving && _EvrMiktar == 0)
                {
                    UpdateTotal(false);
                }
                return _EvrMiktar;
            }
            set
            {
                SetPropertyValue(nameof(EvrMiktar), ref _EvrMiktar, value);
            }
        }

        /// <summary>
        /// The Yrl gross divided by the rate, with either operand 0 giving 0 instead of dividing by
        /// zero; for example 1000 with a rate of 25 gives 40.
        /// </summary>
        [XafDisplayName("Tutar"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrBrtTut { get => (EvrYrlBrtTut == 0 || EvrDvzKur == 0) ? 0 : (EvrYrlBrtTut / EvrDvzKur); }
        [XafDisplayName("YP.Tutar"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlBrtTut
        {
            get
            {
                // Has no setter, so it is recalculated on every read from active lines that are
                // not deleted.
                return StokHareketler.Where(s => s.SthStatu == 'A' && !s.IsDeleted).Select(s => s.SthYrlNetTut).Sum();
            }
        }
        /// <summary>
        /// Non-persistent mode switches for the two discount tiers, Oran meaning the rate drives
        /// the amount and Tutar meaning the amount is entered; AfterConstruction starts both as
        /// Oran and UpdateIndirim flips them.
        /// </summary>
        [NonPersistent, MemberDesignTimeVisibility(false), ImmediatePostData]
        public E_IskTip EvrIskTip1 { get => _EvrIskTip1; set => SetPropertyValue(nameof(EvrIskTip1), ref _EvrIskTip1, value); }
        [NonPersistent, MemberDesignTimeVisibility(false), ImmediatePostData]
        public E_IskTip EvrIskTip2 { get => _EvrIskTip2; set => SetPropertyValue(nameof(EvrIskTip2), ref _EvrIskTip2, value); }
        [XafDisplayName("İsk.Orn1"), ImmediatePostData, ModelDefault("DisplayFormat", "% {0:##0.##}"), ModelDefault("EditMask", "##0.##")]
        public double? EvrIskOrn1 { get => _EvrIskOrn1; set => SetPropertyValue(nameof(EvrIskOrn1), ref _EvrIskOrn1, value); }
        /// <summary>
        /// Discount amounts are in the document currency; the Yrl versions below multiply by
        /// EvrDvzKur.
        /// </summary>
        [XafDisplayName("İsk.Tut1"), ImmediatePostData, ModelDefault("DisplayFormat", "{0:###,###,###,##0.##}"), ModelDefault("EditMask", "###,###,###,##0.##")]
        public double? EvrIskTop1 { get => _EvrIskTop1; set => SetPropertyValue(nameof(EvrIskTop1), ref _EvrIskTop1, value); }
        /// <summary>
        /// A null amount counts as 0; for example an amount of 4 at a rate of 25 gives 100.
        /// </summary>
        [XafDisplayName("YP.İsk.Tut1"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlIskTop1 { get => EvrIskTop1 != null ? ((double)EvrIskTop1) * EvrDvzKur : 0; }
        [XafDisplayName("İsk.Orn2"), ImmediatePostData, ModelDefault("DisplayFormat", "% {0:##0.##}"), ModelDefault("EditMask", "##0.##")]
        public double? EvrIskOrn2 { get => _EvrIskOrn2; set => SetPropertyValue(nameof(EvrIskOrn2), ref _EvrIskOrn2, value); }
        [XafDisplayName("İsk.Tut2"), ImmediatePostData, ModelDefault("DisplayFormat", "{0:###,###,###,##0.##}"), ModelDefault("EditMask", "###,###,###,##0.##")]
        public double? EvrIskTop2 { get => _EvrIskTop2; set => SetPropertyValue(nameof(EvrIskTop2), ref _EvrIskTop2, value); }
        [XafDisplayName("YP.İsk.Tut2"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlIskTop2 { get => EvrIskTop2 != null ? ((double)EvrIskTop2) * EvrDvzKur : 0; }
        [XafDisplayName("KDV Mat."), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrNetTut { get => (EvrYrlNetTut == 0 || EvrDvzKur == 0) ? 0 : (EvrYrlNetTut / EvrDvzKur); }
        /// <summary>
        /// Gross minus both Yrl discounts; for example 1000 - (100 + 45) = 855. Reading it re-runs
        /// the line sum of EvrYrlBrtTut.
        /// </summary>
        [XafDisplayName("YP.Kdv Mat"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlNetTut { get => (EvrYrlBrtTut - (EvrYrlIskTop1 + EvrYrlIskTop2)); }
        /// <summary>
        /// Filled from the customer's Kdvler record when EvrCari changes and not editable in the
        /// UI.
        /// </summary>
        [XafDisplayName("Kdv Oranı"), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "% {0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrKdvOrn { get => _EvrKdvOrn; set => SetPropertyValue(nameof(EvrKdvOrn), ref _EvrKdvOrn, value); }
        /// <summary>
        /// Reading EvrKdv here runs its getter, which may recompute the KDV and rewrite both grand
        /// totals.
        /// </summary>
        [XafDisplayName("YP.Kdv.Tut"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlKdv { get => EvrKdv * EvrDvzKur; }
        [XafDisplayName("Kdv Tutar"), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrKdv
        {
            get
            {
                // Outside load, save and delete, every read resums SthKdvTut over lines with
                // status 'A', so the stored field reflects the lines rather than the last
                // assignment.
                if (!IsLoading && !IsSaving && !IsDeleted)
                {
                    _EvrKdv = StokHareketler.Where(s => (s.SthStatu == 'A')).Select(s => s.SthKdvTut).Sum();
                    // Grand total in Yrl terms: net plus KDV times rate, rounded to 2 places; for
                    // example 855 + 6 × 25 = 1005.
                    EvrYrlTutar = Math.Round((EvrYrlNetTut + (_EvrKdv * EvrDvzKur)), 2);
                    // A zero total leaves EvrTutar unchanged; otherwise it is the total over the
                    // rate, for example 1005 / 25 = 40.2, or 0 when the total is negative or the
                    // rate is 0.
                    if (EvrYrlTutar != 0)
                    {
                        EvrTutar = EvrYrlTutar > 0 && EvrDvzKur != 0 ? Math.Round(EvrYrlTutar / EvrDvzKur, 2) : 0;
                    }
                }
                return _EvrKdv;
            }
            set
            {
                // Outside load and save, EvrYrlKdv reads the getter above, which resums the lines,
                // so the summed value replaces the assigned one before the grand totals are
                // rebuilt.
                if (SetPropertyValue(nameof(EvrKdv), ref _EvrKdv, value))
                {
                    if (!IsLoading && !IsSaving && !IsDeleted)
                    {
                        EvrYrlTutar = Math.Round((EvrYrlNetTut + EvrYrlKdv), 2);
                        if (EvrYrlTutar != 0)
                        {
                            EvrTutar = EvrYrlTutar > 0 && EvrDvzKur != 0 ? Math.Round(EvrYrlTutar / EvrDvzKur, 2) : 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Written only by EvrKdv and UpdateTotal, never computed on read, so it is current only
        /// after one of them has run.
        /// </summary>
        [XafDisplayName("YP.Gnl Tut"), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrYrlTutar { get => _EvrYrlTutar; set => SetPropertyValue(nameof(EvrYrlTutar), ref _EvrYrlTutar, value); }
        [XafDisplayName("Genel Tut."), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "{0:n2}"), ModelDefault("EditMask", "n2")]
        public double EvrTutar { get => _EvrTutar; set => SetPropertyValue(nameof(EvrTutar), ref _EvrTutar, value); }

        /// <summary>
        /// Audit stamps set in OnSaving, one pair for insert, one for change and one for deletion,
        /// each using Helper.GetPrxUser for the user name.
        /// </summary>
        [MemberDesignTimeVisibility(false), NonCloneable]
        public DateTime EvrInsTim { get; set; }
        [MemberDesignTimeVisibility(false), NonCloneable]
        public string EvrInsUsr { get; set; }
        [MemberDesignTimeVisibility(false), NonCloneable]
        public DateTime EvrModTim { get; set; }
        [MemberDesignTimeVisibility(false), NonCloneable]
        public string EvrModUsr { get; set; }
        [MemberDesignTimeVisibility(false), NonCloneable]
        public DateTime EvrDelTim { get; set; }
        [MemberDesignTimeVisibility(false), NonCloneable]
        public string EvrDelUsr { get; set; }

        /// <summary>
        /// Non-persistent cache of the current user's AppUserPar, looked up by
        /// SecuritySystem.CurrentUserId; it supplies defaults for depot, customer, staff and
        /// currency.
        /// </summary>
        [NonPersistent, MemberDesignTimeVisibility(false)]
        public AppUserPar UserPar { get; set; }

        /// <summary>
        /// Aggregated, so the lines are owned by this header and are deleted with it; the totals,
        /// quantity and KDV sums all read this collection.
        /// </summary>
        [Association("Evrak-StokHareket", typeof(StokHareket)), Aggregated]
        public XPCollection<StokHareket> StokHareketler { get { return GetCollection<StokHareket>(nameof(StokHareketler)); } }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Date or currency changes refresh the rate, and discount field changes rerun
            // UpdateIndirim; because UpdateIndirim assigns discount fields itself, it re-enters
            // here, and the nesting ends once SetPropertyValue sees values that no longer change.
            if (!IsLoading && !IsSaving && !IsDeleted && oldValue != newValue && (propertyName == nameof(EvrTarih) || propertyName == nameof(EvrDvzId)))
            {
                UpdateEvrDvzKur();
            }
            else if (!IsLoading && !IsSaving && !IsDeleted && oldValue != newValue && (propertyName == nameof(EvrIskOrn1) || propertyName == nameof(EvrIskTop1) || propertyName == nameof(EvrIskOrn2) || propertyName == nameof(EvrIskTop2)))
            {
                UpdateIndirim();
            }
        }
        /// <summary>
        /// Keeps the two discount tiers consistent with EvrBrtTut: tier one applies to the gross
        /// and tier two to what remains after tier one.
        /// </summary>
        public void UpdateIndirim()
        {
            // With no positive gross, the tier one amount and all of tier two are cleared, while
            // the tier one rate is kept so that it applies once lines exist.
            if (EvrBrtTut > 0)
            {
                // A nonzero rate switches a tier to rate mode, and a zero rate with a nonzero
                // amount switches it to amount mode; the two tiers are decided separately.
                if (EvrIskTip1 == E_IskTip.Tutar && EvrIskOrn1 != 0)
                {
                    EvrIskTip1 = E_IskTip.Oran;
                }
                else if (EvrIskTip1 == E_IskTip.Oran && EvrIskOrn1 == 0 && EvrIskTop1 != 0)
                {
                    EvrIskTip1 = E_IskTip.Tutar;
                }
                if (EvrIskTip2 == E_IskTip.Tutar && EvrIskOrn2 != 0)
                {
                    EvrIskTip2 = E_IskTip.Oran;
                }
                else if (EvrIskTip2 == E_IskTip.Oran && EvrIskOrn2 == 0 && EvrIskTop2 != 0)
                {
                    EvrIskTip2 = E_IskTip.Tutar;
                }
                // An entered amount of 0, or one above the gross, voids the whole discount, both
                // tiers included.
                if (EvrIskTip1 == E_IskTip.Tutar && (EvrIskTop1 == 0 || EvrIskTop1 > EvrBrtTut))
                {
                    EvrIskOrn1 = 0;
                    EvrIskTop1 = 0;
                    EvrIskOrn2 = 0;
                    EvrIskTop2 = 0;
                }
                else if (EvrIskTip1 == E_IskTip.Tutar)
                {
                    EvrIskOrn1 = 0;
                }
                else if (EvrIskTip1 == E_IskTip.Oran)
                {
                    // Rate mode derives the amount; for example a gross of 40 at 10 percent gives
                    // 4. A result of 0 clears tier two, in line with the Appearance rule.
                    EvrIskTop1 = (EvrBrtTut * EvrIskOrn1) / 100;
                    if (EvrIskTop1 == 0)
                    {
                        EvrIskTop2 = 0;
                        EvrIskOrn2 = 0;
                    }
                }
                // A tier two amount may not exceed the gross left after tier one; for example with
                // a gross of 40 and a tier one amount of 4, anything above 36 is cleared.
                if (EvrIskTip2 == E_IskTip.Tutar && (EvrIskTop2 == 0 || EvrIskTop2 > EvrBrtTut - EvrIskTop1))
                {
                    EvrIskTop2 = 0;
                    EvrIskOrn2 = 0;
                    return;
                }
                else if (EvrIskTip2 == E_IskTip.Tutar)
                {
                    EvrIskOrn2 = 0;
                    return;
                }
                else if (EvrIskTip2 == E_IskTip.Oran)
                {
                    // For example (40 - 4) × 5 / 100 = 1.8.
                    EvrIskTop2 = ((EvrBrtTut - EvrIskTop1) * EvrIskOrn2) / 100;
                    return;
                }
            }
            else
            {
                EvrIskTop1 = 0;
                EvrIskOrn2 = 0;
                EvrIskTop2 = 0;
            }
        }
        /// <summary>
        /// Called from OnSaving for new objects; passes the type and current number and takes the
        /// new number from row 0, column 1 of the second result set, so the call throws if the
        /// procedure returns less than that.
        /// </summary>
        public void GetEvrNum()
        {
            SelectedData sd = Session.ExecuteSproc("FENVOTRO_GetEvrNum",
                new OperandParameter("@Tip", EvrTip),
                new OperandParameter("@Rslt", EvrNum));
            EvrNum = sd.ResultSet[1].Rows[0].Values[1].ToString();
        }
        /// <summary>
        /// Assigning EvrIskOrn1 raises OnChanged, so the customer's rate is applied to the discount
        /// amounts straight away.
        /// </summary>
        private void GetCariIskonto()
        {
            if (EvrCari != null)
            {
                SelectedData sd = Session.ExecuteSproc("I_CariIsk",
                    new OperandParameter("@CariId", EvrCari.CariIdent),
                    new OperandParameter("@CariIsk", null));
                EvrIskOrn1 = Convert.ToDouble(sd.ResultSet[1].Rows[0].Values[1]);
            }
        }
        private void UpdateEvrDvzId()
        {
            // Loads the user parameters if AfterConstruction has not, so the fallback currency is
            // available.
            if (UserPar == null) UserPar = Session.FindObject<AppUserPar>(CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));
            if (EvrCari != null)
            {
                // The customer's default currency key from CariDefaults wins; if no row is found,
                // the user's default currency is used, and likewise when there is no customer.
                object cr = Session.ExecuteScalar("SELECT CdfDoviz FROM CariDefaults WHERE CdfIdent=@p0",
                    new QueryParameterCollection(new OperandValue(EvrCari.CariIdent)));
                if (cr != null)
                {
                    EvrDvzId = Session.GetObjectByKey<Dovizler>(cr);
                }
                else EvrDvzId = UserPar?.DvzIdent;
            }
            else EvrDvzId = UserPar?.DvzIdent;
        }
        private void UpdateEvrDvzKur()
        {
            // A local currency always has rate 1 and needs no rate lookup.
            if (EvrDvzId != null && EvrDvzId.DvzYerel)
            {
                EvrDvzKur = 1.0;
                return;
            }
            else
            {
                // With no cache, rates for EvrTarih are fetched and the method calls itself once
                // to read from them; if nothing is found, EvrDvzKur keeps its current value.
                if (DovizEvr == null)
                {
                    DovizEvr = Helper.GetDovizKur(Session, EvrTarih);
                    if (DovizEvr != null)
                    {
                        UpdateEvrDvzKur();
                        return;
                    }
                }
                else
                {
                    // The cache is usable only if it holds rates for EvrTarih's date; when it does
                    // but lacks the currency, the rate is left unchanged.
                    if (DovizEvr.DovizKurlar.Any(x => x.KurTarih == EvrTarih.Date))
                    {
                        if (DovizEvr.DovizKurlar.Any(x => x.KurDvzId == EvrDvzId))
                        {
                            EvrDvzKur = DovizEvr.DovizKurlar.FirstOrDefault(x => x.KurDvzId == EvrDvzId).KurDeger;
                            return;
                        }
                    }
                    else
                    {
                        // The cache belongs to another date, so the rate is zeroed and the cache
                        // dropped before calling again to fetch rates for the new date.
                        EvrDvzKur = 0.0;
                        DovizEvr = null;
                        UpdateEvrDvzKur();
                        return;
                    }
                }
            }
        }
        public void UpdateTotal(bool forceChangeEvents)
        {
            double oldEvrMiktar = _EvrMiktar;
            // Sums SthMiktar of active, non-deleted lines straight into the field, so no change
            // event is raised unless forceChangeEvents asks for one.
            _EvrMiktar = StokHareketler.Where(s => (s.SthStatu == 'A') && !s.IsDeleted).Select(s => s.SthMiktar).Sum();
            // An empty quantity also zeroes both grand totals, because EvrKdv keeps EvrTutar
            // unchanged when the total is 0.
            if (_EvrMiktar == 0)
            {
                EvrYrlTutar = 0.0;
                EvrTutar = 0.0;
            }
            if (forceChangeEvents)
            {
                // Raises the change manually with the old and new sums, so views and OnChanged see
                // the new quantity.
                OnChanged(nameof(EvrMiktar), oldEvrMiktar, _EvrMiktar);
            }
        }
        public void PrxSaved()
        {
            // Does nothing for a new object, because every statement below addresses rows keyed by
            // EvrIdent that must already be stored.
            if (!Session.IsNewObject(this))
            {
                /* Evrak Toplamları Kdv Tipi Advanced Olanlar */
                Session.ExecuteNonQuery($"DELETE FROM EvrakKdv WHERE EvrIdent = {EvrIdent}");
                // KDV rows are rebuilt from scratch: the old EvrakKdv rows are deleted first, then
                // one I_KdvIns call per active line passes its KDV rate and its Yrl KDV amount as
                // both @Calc and @Tutr.
                foreach (StokHareket StH in StokHareketler.Where(s => s.SthStatu == 'A'))
                {
                    Session.ExecuteSproc("I_KdvIns",
                        new OperandParameter("@EvrId", EvrIdent),
                        new OperandParameter("@Oran", StH.SthKdvOran),
                        new OperandParameter("@Calc", StH.SthYrlKdvTut),
                        new OperandParameter("@Tutr", StH.SthYrlKdvTut),
                        new OperandParameter("@Modf", 0));
                }

                string KdvLocKod = string.Empty, KdvPriKod = string.Empty;
                // The class-level EvrTipNameAttribute supplies one code; types in the range
                // SatOnSip to SatFat, by enum order, also get the fixed "Satış Genel" code.
                EvrTipNameAttribute evrTipName = (EvrTipNameAttribute)ClassInfo.GetAttributeInfo(typeof(EvrTipNameAttribute));
                if (evrTipName != null)
                {
                    KdvPriKod = evrTipName.EvrTipName;
                    if (EvrTip >= E_EvrTip.SatOnSip && EvrTip <= E_EvrTip.SatFat)
                    {
                        KdvLocKod = "Satış Genel";
                    }
                }
                /* END - Evrak Toplamları Kdv Tipi Advanced Olanlar */

                /* Stok Ekstra Name */
                Session.ExecuteNonQuery($"exec I_EvrEkUpd @Idn={EvrIdent},@Num=N'',@Ilk=NULL,@Son=NULL,@Onc=0,@Blk=0,@EDI=0,@Web=NULL,@Ido={EvrIdent}");
                // Both procedures are called with fixed zero or empty values for everything except
                // the identifier.
                Session.ExecuteNonQuery($"exec I_EvrSumUpd @Idn={EvrIdent},@Sigorta=0,@Nakliye=0,@NakKdvKod=N'*',@NakKdv=0,@NakKdvOrn=0,@MsrTop=0," +
                    $"@MsrTopKdv=0,@MsrCar=0,@MsrCarKdv=0,@MsrMal=0,@MsrMalKdv=0,@Ido={EvrIdent}");

                /* Stok Name */
                if (!string.IsNullOrEmpty(KdvLocKod))
                {
                    // Each StokNameDet row is inserted only if a matching one does not already
                    // exist, so repeated calls do not duplicate it.
                    if (Session.ExecuteScalar($"Select TheIdent from StokNameDet where TheIdent={EvrIdent} and TheTip=2 and TheGenel=1") == null)
                    {
                        Session.ExecuteNonQuery($"exec D_NamDetIns @TheSira=1,@StokKodIz1=NULL,@StokKodIz2=NULL,@StokKodIz3=NULL,@StokKodIz4=NULL," +
                        $"@StokKodIz5=NULL,@StokKodIz6=NULL,@StokKodIz7=NULL,@StokKodIz8=NULL,@StokKodIz9=NULL,@StokKodIz10=NULL,@StokKodIz11=NULL," +
                        $"@StokKodIz12=NULL,@TheId={EvrIdent},@TheTip=2,@TheKod=N'{KdvLocKod}',@TheGenel=1");
                    }
                }
                if (!string.IsNullOrEmpty(KdvPriKod))
                {
                    if (Session.ExecuteScalar($"Select TheIdent from StokNameDet where TheIdent={EvrIdent} and TheTip=2 and TheSira={(byte)EvrTip} and TheGenel=0") == null)
                    {
                        Session.ExecuteNonQuery($"exec D_NamDetIns @TheSira={(byte)EvrTip},@StokKodIz1=NULL,@StokKodIz2=NULL,@StokKodIz3=NULL,@StokKodIz4=NULL," +
                        $"@StokKodIz5=NULL,@StokKodIz6=NULL,@StokKodIz7=NULL,@StokKodIz8=NULL,@StokKodIz9=NULL,@StokKodIz10=NULL,@StokKodIz11=NULL," +
                        $"@StokKodIz12=NULL,@TheId={EvrIdent},@TheTip=2,@TheKod=N'{KdvPriKod}',@TheGenel=0");
                    }
                }
                /* END - Stok Ekstra Name */

                var StokListGroup = from l in StokHareketler
                                    group l by l.SthStok into g
                                    select new { StokID = g.Key, Count = g.Count() };
                // Grouping counts every line, whatever its status; any stock item seen more than
                // once sets IsJoin and triggers the join procedure.
                IsJoin = StokListGroup.Any(x => x.Count > 1);
                if (IsJoin)
                {
                    Session.ExecuteSproc("FENVOTRO_JoinEvrSatir", new OperandParameter("@EvrIdent", EvrIdent));
                }
            }
        }
        public void PrxDeleted()
        {
            // Runs the XPO deleting hook first, then sends data to the delete procedure only for a
            // stored object.
            OnDeleting();
            if (!Session.IsNewObject(this))
            {
                string user = Helper.GetPrxUser(Session);
                string sebp = string.Empty;
                // Uses the first active SebpKod with SbpTip 0, trimmed, or an empty string if
                // there is none.
                object so = Session.ExecuteScalar("SELECT Top 1 SbpKod FROM SebpKod WHERE SbpTip = 0 And SbpStatu = 'A'");
                if (so != null)
                    sebp = so.ToString().Trim();
                // EvrCari is dereferenced, so a customer must be set; the save rule on EvrCari
                // requires one for stored objects. @EvrOldBrut is always passed as 0.
                Session.ExecuteSproc("FENVOTRO_EvrDel", new OperandParameter("@EvrIdent", EvrIdent),
                       new OperandParameter("@Sebp", sebp),
                       new OperandParameter("@User", user),
                       new OperandParameter("@EvrOldCarId", EvrCari.CariIdent),
                       new OperandParameter("@EvrOldSezn", EvrSezn),
                       new OperandParameter("@EvrOldDoviz", EvrDvzKod),
                       new OperandParameter("@EvrOldBrut", 0),
                       new OperandParameter("@EvrOldOde", EvrOdeme),
                       new OperandParameter("@EvrOldKur", EvrDvzKur),
                       new OperandParameter("@EvrOldTarih", EvrTarih),
                       new OperandParameter("@EvrDelUsr", user));
            }
        }

        protected override void OnSaving()
        {
            // The three branches are exclusive: a deleted object gets status 'X' and deletion
            // stamps, a new one gets its number and insert stamps, and any other gets change
            // stamps, all before base.OnSaving writes the object.
            if (IsDeleted)
            {
                EvrStatu = 'X';
                EvrDelTim = DateTime.Now;
                EvrDelUsr = Helper.GetPrxUser(Session);
            }
            else if (Session.IsNewObject(this))
            {
                GetEvrNum();
                EvrInsTim = DateTime.Now;
                EvrInsUsr = Helper.GetPrxUser(Session);
            }
            else
            {
                EvrModTim = DateTime.Now;
                EvrModUsr = Helper.GetPrxUser(Session);
            }
            base.OnSaving();
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Runs only for objects created in code or the UI, not for loaded ones, so IsLoading
            // is false and the setters below run their side effects.
            EvrIdent = Helper.GetNewIdent();
            // The date is set first, so that the rate lookup triggered by the later currency
            // assignment uses today's date.
            EvrTarih = DateTime.Now.Date;
            // UserPar must be loaded before EvrCari is set, because the customer setter's currency
            // lookup falls back to it.
            UserPar = Session.FindObject<AppUserPar>(CriteriaOperator.Parse("UserId = ?", SecuritySystem.CurrentUserId));
            EvrDepo = UserPar?.CariIdent;
            EvrCari = UserPar?.EvrCari;
            EvrPersId = UserPar?.PerIdent;
            // Without a customer, the setter above assigned no currency, so the user's default is
            // applied here.
            if (EvrCari == null) EvrDvzId = UserPar?.DvzIdent;
            EvrStatu = 'A';
            EvrIskTip1 = E_IskTip.Oran;
            EvrIskTip2 = E_IskTip.Oran;
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Removing before adding keeps a single subscription even if OnLoaded runs again for
            // the same object.
            StokHareketler.ListChanged -= StokHareketler_ListChanged;
            StokHareketler.ListChanged += StokHareketler_ListChanged;
        }
        private void StokHareketler_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only a change inside an existing line reruns the discounts, outside load and save;
            // adding or removing lines does not trigger it.
            if (e.ListChangedType == ListChangedType.ItemChanged && !IsLoading && !IsSaving)
            {
                UpdateIndirim();
            }
        }
    }
}
