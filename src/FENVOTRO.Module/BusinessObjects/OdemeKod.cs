/*
 * Defines a persisted record keyed by a random integer from Helper.GetNewIdent, with a code and a
 * text, both trimmed only when read. The UI hides the key, and ToStr joins code and text for
 * display and criteria.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Ödemeler")]
    [DefaultProperty("ToStr")]

    public class OdemeKod : XPCustomObject
    {
        public OdemeKod(Session session)
            : base(session)
        {

        }
        private int _OdeIdent;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int OdeIdent
        {
            get => _OdeIdent;
            set => SetPropertyValue(nameof(OdeIdent), ref _OdeIdent, value);
        }
        private string _OdeKod;
        [XafDisplayName("Ödeme Kod")]
        [Size(15)]
        public string OdeKod
        {
            get => _OdeKod?.Trim();
            set => SetPropertyValue(nameof(OdeKod), ref _OdeKod, value);
        }
        private string _OdeNam;
        [XafDisplayName("Ödeme İzahat")]
        [Size(60)]
        public string OdeNam
        {
            get => _OdeNam?.Trim();
            set => SetPropertyValue(nameof(OdeNam), ref _OdeNam, value);
        }

        /// <summary>
        /// The alias gives criteria and sorting the same concatenation the getter formats in
        /// memory; e.g. "A1" and "Cash" give "A1-&gt;Cash", and the '-&gt;' next to an empty part
        /// is dropped.
        /// </summary>
        [PersistentAlias("OdeKod + '->' + OdeNam")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public string ToStr
        {
            get { return ObjectFormatter.Format("{OdeKod}->{OdeNam}", this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty); }
        }
        /// <summary>
        /// Runs only for new objects, so the key is set once, before the first save.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.OdeIdent = Helper.GetNewIdent();
        }
    }
}
