using System;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Kullanıcı Parametreleri
    /// </summary>
    [DefaultClassOptions]
    [XafDisplayName("Kullanıcı Parametreleri")]
    public class AppUserPar : XPObject
    {
        /// <summary>
        /// Per-user settings row. It is tied to a user only through the UserId value, not through
        /// an association.
        /// </summary>
        public AppUserPar(Session session) : base(session) { }

        /// <summary>
        /// This is a plain Guid, not a reference. Nothing here links it to a user record or checks
        /// that such a user exists.
        /// </summary>
        private Guid _UserId;
        [XafDisplayName("Kullanıcı")]
        public Guid UserId
        {
            get { return _UserId; }
            set { SetPropertyValue(nameof(UserId), ref _UserId, value); }
        }

        private PersKod _PerIdent;
        [XafDisplayName("Personel")]
        public PersKod PerIdent
        {
            get { return _PerIdent; }
            set { SetPropertyValue(nameof(PerIdent), ref _PerIdent, value); }
        }

        /// <summary>
        /// The lookup offers only Cariler with CariTip 3 or 4. The criteria filters the editor list
        /// only; values assigned in code are not checked against it.
        /// </summary>
        private Cariler _CariIdent;
        [XafDisplayName("Depo")]
        [DataSourceCriteria("CariTip IN (3,4)")]
        public Cariler CariIdent
        {
            get { return _CariIdent; }
            set { SetPropertyValue(nameof(CariIdent), ref _CariIdent, value); }
        }

        /// <summary>
        /// This is the same Cariler type as CariIdent, but the lookup is limited to CariTip 1.
        /// </summary>
        private Cariler _EvrCari;
        [XafDisplayName("Cari")]
        [DataSourceCriteria("CariTip = 1")]
        public Cariler EvrCari
        {
            get { return _EvrCari; }
            set { SetPropertyValue(nameof(EvrCari), ref _EvrCari, value); }
        }

        private Dovizler _DvzIdent;
        [XafDisplayName("Döviz")]
        public Dovizler DvzIdent
        {
            get { return _DvzIdent; }
            set { SetPropertyValue(nameof(DvzIdent), ref _DvzIdent, value); }
        }

        private FiyatKodList _FytKodId;
        [XafDisplayName("Fiyat Kodu")]
        public FiyatKodList FytKodId
        {
            get { return _FytKodId; }
            set { SetPropertyValue(nameof(FytKodId), ref _FytKodId, value); }
        }

        private E_BarcodeType _BarcodeType;
        [XafDisplayName("Barkod Tipi")]
        public E_BarcodeType BarcodeType
        {
            get { return _BarcodeType; }
            set { SetPropertyValue(nameof(BarcodeType), ref _BarcodeType, value); }
        }

        /// <summary>
        /// It is not editable in views by default, so the value has to be written by code.
        /// </summary>
        private string _DeviceID;
        [XafDisplayName("Kamera")]
        [ModelDefault("AllowEdit", "false")]
        public string DeviceID
        {
            get { return _DeviceID; }
            set { SetPropertyValue(nameof(DeviceID), ref _DeviceID, value); }
        }

        private bool _BarkodsuzSipAl;
        [XafDisplayName("Barkodsuz Sipariş")]
        public bool BarkodsuzSipAl
        {
            get { return _BarkodsuzSipAl; }
            set { SetPropertyValue(nameof(BarkodsuzSipAl), ref _BarkodsuzSipAl, value); }
        }

        private bool _KdvUygula;
        [XafDisplayName("Kdv Uygula")]
        public bool KdvUygula
        {
            get { return _KdvUygula; }
            set { SetPropertyValue(nameof(KdvUygula), ref _KdvUygula, value); }
        }

        private bool _TumDepolar;
        [XafDisplayName("Tüm Depolar")]
        public bool TumDepolar
        {
            get { return _TumDepolar; }
            set { SetPropertyValue(nameof(TumDepolar), ref _TumDepolar, value); }
        }
    }
}
