using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Evrak Satırı Beden Detayları
    /// </summary>
    [NavigationItem(false)]
    [XafDisplayName("Beden Detayları")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.None)]
    public class BedenHareket : XPObject
    {
        /// <summary>
        /// Size-level row under a StokHareket. Quantity edits here propagate to the parent line's
        /// totals.
        /// </summary>
        public BedenHareket(Session session) : base(session) { }

        private StokHareket _BdnIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Association("StokHareket-BedenHareket")]
        public StokHareket BdnIdent
        {
            get { return _BdnIdent; }
            set { SetPropertyValue(nameof(BdnIdent), ref _BdnIdent, value); }
        }

        private E_EvrTip _BdnSthTip;
        [MemberDesignTimeVisibility(false)]
        public E_EvrTip BdnSthTip
        {
            get { return _BdnSthTip; }
            set { SetPropertyValue(nameof(BdnSthTip), ref _BdnSthTip, value); }
        }

        /// <summary>
        /// Computed from BdnYat on every read; it has no stored column.
        /// </summary>
        [XafDisplayName("BNo")]
        public int BdnNo
        {
            get { return Helper.GetBdnSno(BdnYat); }
        }

        private string _BdnYat;
        [XafDisplayName("Beden")]
        [ModelDefault("AllowEdit", "false")]
        [Size(8)]
        public string BdnYat
        {
            get { return _BdnYat; }
            set { SetPropertyValue(nameof(BdnYat), ref _BdnYat, value); }
        }

        private string _BdnDik;
        [XafDisplayName("Boy")]
        [ModelDefault("AllowEdit", "false")]
        [Size(8)]
        public string BdnDik
        {
            get { return _BdnDik; }
            set { SetPropertyValue(nameof(BdnDik), ref _BdnDik, value); }
        }

        /// <summary>
        /// ImmediatePostData posts each edit at once, so the parent totals refresh while the user
        /// is still editing.
        /// </summary>
        private double _BdnMiktar;
        [XafDisplayName("Miktar")]
        [ImmediatePostData]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        [ModelDefault("EditMask", "n0")]
        public double BdnMiktar
        {
            get { return _BdnMiktar; }
            set
            {
                // Parent totals are recomputed only for edits outside load, save and delete, and
                // only when a parent is attached. UpdateTotal runs before UpdateYrlNetTut.
                if (SetPropertyValue(nameof(BdnMiktar), ref _BdnMiktar, value) && !IsLoading && !IsSaving && !IsDeleted && BdnIdent != null)
                {
                    BdnIdent.UpdateTotal(true);
                    BdnIdent.UpdateYrlNetTut();
                }
            }
        }

        /// <summary>
        /// The non-persistent quantities below are not stored. After a reload they are 0 until code
        /// sets them again.
        /// </summary>
        private double _StkMiktar;
        [NonPersistent]
        [XafDisplayName("Stok")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        public double StkMiktar
        {
            get { return _StkMiktar; }
            set { SetPropertyValue(nameof(StkMiktar), ref _StkMiktar, value); }
        }

        private double _AstMiktar;
        [NonPersistent]
        [XafDisplayName("Sat.Asorti")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        public double AstMiktar
        {
            get { return _AstMiktar; }
            set { SetPropertyValue(nameof(AstMiktar), ref _AstMiktar, value); }
        }

        private double _KirikMiktar;
        [NonPersistent]
        [XafDisplayName("Kırık")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        public double KirikMiktar
        {
            get { return _KirikMiktar; }
            set { SetPropertyValue(nameof(KirikMiktar), ref _KirikMiktar, value); }
        }

        private double _Asorti;
        [NonPersistent]
        [XafDisplayName("Asorti")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "{0:n0}")]
        public double Asorti
        {
            get { return _Asorti; }
            set { SetPropertyValue(nameof(Asorti), ref _Asorti, value); }
        }

        private char _BdnStatu;
        [MemberDesignTimeVisibility(false)]
        [Size(1)]
        public char BdnStatu
        {
            get { return _BdnStatu; }
            set { SetPropertyValue(nameof(BdnStatu), ref _BdnStatu, value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // AfterConstruction runs only for new objects, so loaded rows keep their stored
            // status.
            BdnStatu = 'A';
        }
    }
}
