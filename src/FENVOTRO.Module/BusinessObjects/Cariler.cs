using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Read-only reference list: views allow neither new nor delete, and records are shown through
    /// ToStr.
    /// </summary>
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Cariler")]
    [DefaultProperty("ToStr")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowDelete", "false")]
    public class Cariler : XPCustomObject
    {
        public Cariler(Session session)
            : base(session)
        {

        }
        private int _CariIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int CariIdent
        {
            get => _CariIdent;
            set => SetPropertyValue(nameof(CariIdent), ref _CariIdent, value);
        }
        private string _CariKod;
        [XafDisplayName("Cari Kod")]
        [Size(22)]
        public string CariKod
        {
            // The getters trim, so column padding never reaches the UI or comparisons. For
            // example, 'C001   ' reads as 'C001'. The stored value is not changed.
            get => _CariKod?.Trim();
            set => SetPropertyValue(nameof(CariKod), ref _CariKod, value);
        }
        private string _CariNam;
        [XafDisplayName("Cari İzahat")]
        [Size(60)]
        public string CariNam
        {
            get => _CariNam?.Trim();
            set => SetPropertyValue(nameof(CariNam), ref _CariNam, value);
        }
        private E_CariTip _CariTip;
        [XafDisplayName("Cari Tip")]
        public E_CariTip CariTip
        {
            get => _CariTip;
            set => SetPropertyValue(nameof(CariTip), ref _CariTip, value);
        }
        private int _CariKdvIdn;
        [XafDisplayName("Kdv Kodu")]
        public int CariKdvIdn
        {
            get => _CariKdvIdn;
            set => SetPropertyValue(nameof(CariKdvIdn), ref _CariKdvIdn, value);
        }

        /// <summary>
        /// The alias lets queries and sorting use the concatenation on the server. The getter
        /// formats in memory and drops the '-&gt;' when an entry is empty.
        /// </summary>
        [PersistentAlias("CariKod + '->' + CariNam")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public string ToStr
        {
            get { return ObjectFormatter.Format("{CariKod}->{CariNam}", this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty); }
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.CariIdent = Helper.GetNewIdent();
        }
    }
}
