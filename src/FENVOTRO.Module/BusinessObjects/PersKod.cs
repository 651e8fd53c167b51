/*
 * Defines a persisted record keyed by a random integer from Helper.GetNewIdent, with a code, name,
 * type and one-character status. The UI cannot create or delete these records, and only PerTip
 * stays editable, since the other visible fields are marked read-only. FunctionGETPERSID reaches
 * PerIdent through AppUserPar to identify the current user's record.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Personel Kodları")]
    [DefaultProperty("ToStr")]
    [ModelDefault("AllowNew","false")]
    [ModelDefault("AllowDelete", "false")]
    public class PersKod : XPCustomObject
    {
        public PersKod(Session session)
            : base(session)
        {

        }
        private int _PerIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int PerIdent
        {
            get => _PerIdent;
            set => SetPropertyValue(nameof(PerIdent), ref _PerIdent, value);
        }
        private string _PerKod;
        [XafDisplayName("Personel Kod")]
        [ModelDefault("AllowEdit", "false")]
        [Size(15)]
        public string PerKod
        {
            get => _PerKod?.Trim();
            set => SetPropertyValue(nameof(PerKod), ref _PerKod, value);
        }
        private string _PerNam;
        [XafDisplayName("İsim")]
        [ModelDefault("AllowEdit", "false")]
        [Size(60)]
        public string PerNam
        {
            get => _PerNam?.Trim();
            set => SetPropertyValue(nameof(PerNam), ref _PerNam, value);
        }
        private E_PerTip _PerTip;
        [XafDisplayName("Personel Tipi")]
        public E_PerTip PerTip
        {
            get => _PerTip;
            set => SetPropertyValue(nameof(PerTip), ref _PerTip, value);
        }
        /// <summary>
        /// Unlike PerKod and PerNam, this value is returned untrimmed, and its size is a single
        /// character.
        /// </summary>
        private string _PerStatu;
        [XafDisplayName("Statü")]
        [ModelDefault("AllowEdit", "false")]
        [Size(1)]
        public string PerStatu
        {
            get => _PerStatu;
            set => SetPropertyValue(nameof(PerStatu), ref _PerStatu, value);
        }

        /// <summary>
        /// The alias lets criteria and sorting use the same "PerKod-&gt;PerNam" text the getter
        /// formats in memory, e.g. "P01-&gt;Ayse".
        /// </summary>
        [PersistentAlias("PerKod + '->' + PerNam")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public string ToStr
        {
            get { return ObjectFormatter.Format("{PerKod}->{PerNam}", this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty); }
        }
        /// <summary>
        /// Runs only for new objects, so existing records keep the PerIdent they were stored with.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.PerIdent = Helper.GetNewIdent();
        }
    }
}
