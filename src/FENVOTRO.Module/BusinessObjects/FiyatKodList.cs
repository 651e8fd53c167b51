/*
 * Defines a persisted record, keyed by the XPObject integer Oid, that pairs a short number and a
 * name with a Dovizler reference. ToStr combines the three for display. FytNam is trimmed only
 * when read, so any padding in the stored field never reaches the UI.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;

namespace FENVOTRO.Module.BusinessObjects
{
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Fiyat Tanım Listesi")]
    [DefaultProperty("ToStr")]

    public class FiyatKodList : XPObject
    {
        public FiyatKodList(Session session)
            : base(session)
        {

        }
        private short _FytNo;
        public short FytNo
        {
            get => _FytNo;
            set => SetPropertyValue(nameof(FytNo), ref _FytNo, value);
        }
        private string _FytNam;
        [XafDisplayName("Fiyat Ad")]
        [Size(20)]
        public string FytNam
        {
            get => _FytNam?.Trim();
            set => SetPropertyValue(nameof(FytNam), ref _FytNam, value);
        }

        private Dovizler _FytDvzId;
        [XafDisplayName("Döviz")]
        public Dovizler FytDvzId
        {
            get => _FytDvzId;
            set => SetPropertyValue(nameof(FytDvzId), ref _FytDvzId, value);
        }



        /// <summary>
        /// The alias lets criteria and sorting build the same text on the data side, while the
        /// getter formats it in memory; e.g. FytNo 3, FytNam "Liste" and DvzKod "EUR" give
        /// "3-&gt;Liste (EUR)".
        /// </summary>
        [PersistentAlias("FytNo + '->' + FytNam+ ' ('+FytDvzId.DvzKod+')'")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public string ToStr
        {
            get { return ObjectFormatter.Format("{FytNo}->{FytNam} ({FytDvzId.DvzKod})", this, EmptyEntriesMode.RemoveDelimiterWhenEntryIsEmpty); }
        }


    }
}
