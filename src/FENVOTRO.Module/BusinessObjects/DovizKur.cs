/*
 * Stores an XPO persistent record that ties a Dovizler currency and a parent DovizEvr record to a
 * date, a rate value and a base value. Each setter goes through SetPropertyValue so the session
 * tracks changes, and new records get their key in AfterConstruction.
 */
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Persistent.Validation;
namespace FENVOTRO.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem(false)]
[XafDisplayName("Döviz Kur Detayları")]
public class DovizKur : XPBaseObject
{
    public DovizKur(Session session) : base(session) { }
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [Key(true)]
    public int KurIdent
    {
        get => _KurIdent;
        set => SetPropertyValue(nameof(KurIdent), ref _KurIdent, value);
    }
    int _KurIdent;

    /// <summary>
    /// Many side of the DovizEvr-DovizKur association, so the DovizEvr class must declare a
    /// collection with the same association name for XPO to pair them.
    /// </summary>
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [Association("DovizEvr-DovizKur")]
    public DovizEvr KurEvrId
    {
        get => _KurEvrId;
        set => SetPropertyValue(nameof(KurEvrId), ref _KurEvrId, value);
    }
    DovizEvr _KurEvrId;
    [XafDisplayName("Döviz Kuru")]
    public Dovizler KurDvzId
    {
        get => _KurDvzId;
        set => SetPropertyValue(nameof(KurDvzId), ref _KurDvzId, value);
    }
    Dovizler _KurDvzId;
    [XafDisplayName("Kur Tarihi")]
    public DateTime KurTarih
    {
        get => _KurTarih;
        set => SetPropertyValue(nameof(KurTarih), ref _KurTarih, value);
    }
    DateTime _KurTarih;

    /// <summary>
    /// Hidden from list, detail and lookup views, and nothing in this class assigns it.
    /// </summary>
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    [XafDisplayName("Kur Değişim Tarihi")]
    public DateTime KurUpdate
    {
        get => _KurUpdate;
        set => SetPropertyValue(nameof(KurUpdate), ref _KurUpdate, value);
    }
    DateTime _KurUpdate;
    /// <summary>
    /// With invariant separators, 1234.56789 displays as 1,234.5679: grouping is added, at most
    /// four decimals are shown and trailing zeros are dropped.
    /// </summary>
    [XafDisplayName("Kur")]
    [ModelDefault("DisplayFormat", "{0:###,##0.####}")]
    [ModelDefault("EditMask", "###,##0.####")]
    public double KurDeger
    {
        get => _KurDeger;
        set => SetPropertyValue(nameof(KurDeger), ref _KurDeger, value);
    }
    double _KurDeger;
    [XafDisplayName("Kur Taban")]
    public double KurTaban
    {
        get => _KurTaban;
        set => SetPropertyValue(nameof(KurTaban), ref _KurTaban, value);
    }
    double _KurTaban;

    /// <summary>
    /// XPO calls this only for newly created objects, not for ones loaded from the database, so
    /// stored keys are not overwritten.
    /// </summary>
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        KurIdent = Helper.GetNewIdent();
    }
}
