/*
 * Season lookup record keyed by an ident from Helper.GetNewIdent, with code and name texts
 * returned trimmed and a combined ToStr label used as the default property.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Sezon
    /// </summary>
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Sezonlar")]
    [DefaultProperty("ToStr")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowDelete", "false")]

    public class Sezonlar : XPCustomObject
    {
        public Sezonlar(Session session) : base(session) { }

        private int _SznIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int SznIdent
        {
            get { return _SznIdent; }
            set { SetPropertyValue(nameof(SznIdent), ref _SznIdent, value); }
        }

        private string _SznKod;
        [XafDisplayName("Sezon Kod")]
        [Size(15)]
        public string SznKod
        {
            // Returned trimmed so trailing spaces in the stored value do not show; a null stays
            // null.
            get { return _SznKod?.Trim(); }
            set
            {
                SetPropertyValue(nameof(SznKod), ref _SznKod, value);
            }
        }

        private string _SznNam;
        [XafDisplayName("Sezon İzahat")]
        [Size(60)]
        public string SznNam
        {
            get { return _SznNam?.Trim(); }
            set { SetPropertyValue(nameof(SznNam), ref _SznNam, value); }
        }

        /// <summary>
        /// The alias lets queries and sorting use the combined text on the server. The getter
        /// builds it in memory and drops the arrow when either part is empty.
        /// </summary>
        [PersistentAlias("SznKod + '->' + SznNam")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public string ToStr
        {
            get { return ObjectFormatter.Format("{SznKod}->{SznNam}", this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // The key is taken from Helper.GetNewIdent at creation.
            SznIdent = Helper.GetNewIdent();
        }
    }
}
