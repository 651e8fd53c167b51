/*
 * Defines the persisted stock card entity, a model-extension interface and the enumerations used
 * as stored codes across the module. Stoklar is an XPO object: its key is assigned once, in
 * AfterConstruction, when a new instance is built. Its code and name getters trim stored padding.
 * Its ToStr property, the default display property, picks between those two trimmed values by
 * stock type. The enums mostly carry explicit byte values and display names, so their numbers are
 * what the database keeps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp.Validation;
using System.Dynamic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Application-model node extension adding a ShowDetailView setting, which defaults to true
    /// when the model does not set it.
    /// </summary>
    public interface IModelListViewEx : IModelNode
    {
        [Category("Behavior"), DefaultValue(true)]
        bool ShowDetailView { get; set; }
    }

    /// <summary>
    /// Model defaults turn off creating and deleting records from the UI, and the class is kept out
    /// of the navigation menu.
    /// </summary>
    [DefaultClassOptions]
    [DefaultProperty("ToStr")]
    [XafDisplayName("Stok Kartları"),ModelDefault("AllowNew","false"), ModelDefault("AllowDelete", "false")]
    [NavigationItem(false)]
    
    public class Stoklar : XPCustomObject
    {
        /// <summary>
        /// XPO requires this session constructor to load and create persistent instances.
        /// </summary>
        public Stoklar(Session session) : base(session) { }
        private int _StokIdent;
        /// <summary>
        /// Primary key, hidden from both list and detail views. On new objects it is filled from
        /// Helper.GetNewIdent in AfterConstruction.
        /// </summary>
        [VisibleInListView(false),VisibleInDetailView(false)]
        [Key(true)]
        public int StokIdent
        {
            get => _StokIdent;
            set => SetPropertyValue(nameof(StokIdent), ref _StokIdent, value);
        }
        private string _StokKod;
        /// <summary>
        /// Save validation requires a value, and the column holds at most 22 characters. The getter
        /// returns the trimmed value, and null stays null.
        /// </summary>
        [XafDisplayName("Stok Kod"), RuleRequiredField(DefaultContexts.Save), Size(22)]
        public string StokKod
        {
            get => _StokKod?.Trim();
            set => SetPropertyValue(nameof(StokKod), ref _StokKod, value);
        }
        private string _StokNam;
        [XafDisplayName("Stok İzahat"), RuleRequiredField(DefaultContexts.Save), Size(60)]
        public string StokNam
        {
            get => _StokNam?.Trim();
            set => SetPropertyValue(nameof(StokNam), ref _StokNam, value);
        }
        private int _StokKdvIdn;
        [XafDisplayName("Kdv Kodu")]
        public int StokKdvIdn
        {
            get => _StokKdvIdn;
            set => SetPropertyValue(nameof(StokKdvIdn), ref _StokKdvIdn, value);
        }
        private E_StokTip _StokTip;
        [XafDisplayName("Stok Tip")]
        public E_StokTip StokTip
        {
            get => _StokTip;
            set => SetPropertyValue(nameof(StokTip), ref _StokTip, value);
        }

        /// <summary>
        /// An Asorti stock shows its name; every other type, including an unset 0, shows its code.
        /// For example, a Ticari stock with code "A1" displays "A1".
        /// </summary>
        [VisibleInListView(false),VisibleInDetailView(false)]
        [XafDisplayName("Stok No")]
        public string ToStr =>
            StokTip != E_StokTip.Asorti ?
            ObjectFormatter.Format("{StokKod}",this , EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty) :
            ObjectFormatter.Format("{StokNam}",this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty);
        
        
        /// <summary>
        /// This runs only for newly created objects, not for ones loaded from the database, so an
        /// existing key is never overwritten.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            StokIdent = Helper.GetNewIdent();
        }
    }
    /// <summary>
    /// Tanimsiz is implicitly 0, and the other members have fixed explicit values that must not be
    /// renumbered.
    /// </summary>
    public enum E_PerTip : byte
    {
        [XafDisplayName("Tanımsız")]
        Tanimsiz,
        [XafDisplayName("Plasiyer")]
        Plasiyer=1,
        [XafDisplayName("Mğz.Satıs")]
        MgzSatis=3,
        [XafDisplayName("Sevkiyat")]
        Sevkiyat=5,
    }
    public enum E_EvrTip : byte
    {
        [XafDisplayName("Satış Ön Sipariş")]
        SatOnSip=1,
        [XafDisplayName("Satış Siparişi")]
        SatSip=2,
        [XafDisplayName("Sevk Emri")]
        SevkEmri=3,
        [XafDisplayName("Sevk İrsaliyesi")]
        SevkIrs=4,
        [XafDisplayName("Satış Faturası")]
        SatFat=5,
    }
    public enum E_CariTip:byte
    {
        [XafDisplayName("Müşteri")]
        Alici=1,
        [XafDisplayName("Satıcı")]
        Satici=2,
        [XafDisplayName("Depol")]
        Depo=3,
        [XafDisplayName("Mağaza")]
        Magaza=4,
    }
    public enum E_IskTip : byte
    {
        Oran = 0,
        Tutar = 1,
    }
    public enum E_BarTaskTip : byte
    {
        [ImageName("ExpandSubordinates"),XafDisplayName("Ekle")]
        Ekle = 0,

        [ImageName("CollapseSubordinates"),XafDisplayName("Çıkar")]
        Cikar = 1,

        
    }
    /// <summary>
    /// No member has the value 0, so a freshly constructed Stoklar holds a type outside these
    /// names.
    /// </summary>
    public enum E_StokTip :  byte
    {
        Ticari=1,
        Asorti =2,
        Hizmet = 3,
    }
    
    /// <summary>
    /// No explicit values are set, so the numbers follow declaration order from 0. Reordering
    /// members changes any stored values.
    /// </summary>
    public enum E_BarcodeType
    {
        [XafDisplayName("CODE 39")]
        CODE_39,
        [XafDisplayName("CODE 128")]
        CODE_128,
        [XafDisplayName("EAN 8")]
        EAN_8,
        [XafDisplayName("EAN 13")]
        EAN_13,
        [XafDisplayName("QR CODE")]
        QR_CODE,
    }
}
