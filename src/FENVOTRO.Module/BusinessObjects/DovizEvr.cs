using System;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
namespace FENVOTRO.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem(false)]
[XafDisplayName("Döviz Kurları")]
public class DovizEvr : XPBaseObject
{
    /// <summary>
    /// Header of one set of rates. Its DovizKurlar are aggregated, so they are deleted along with
    /// it.
    /// </summary>
    public DovizEvr(Session session) : base(session) { }
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [Key(true)]
    public int EvrIdent
    {
        get => _EvrIdent;
        set => SetPropertyValue(nameof(EvrIdent), ref _EvrIdent, value);
    }
    int _EvrIdent;
    [XafDisplayName("Kur Tarihi")]
    public DateTime EvrTarih
    {
        get => _EvrTarih;
        set => SetPropertyValue(nameof(EvrTarih), ref _EvrTarih, value);
    }
    DateTime _EvrTarih;
    [XafDisplayName("Kur Değişim Tarihi")]
    public DateTime EvrUpdate
    {
        get => _EvrUpdate;
        set => SetPropertyValue(nameof(EvrUpdate), ref _EvrUpdate, value);
    }
    DateTime _EvrUpdate;

    [Association("DovizEvr-DovizKur", typeof(DovizKur)), Aggregated]
    public XPCollection<DovizKur> DovizKurlar { get { return GetCollection<DovizKur>(nameof(DovizKurlar)); } }

    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // The key is assigned only for new objects; loaded objects keep their stored key.
        EvrIdent = Helper.GetNewIdent();
    }
}
