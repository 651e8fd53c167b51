/*
 * Holds the XPO persistent list of currencies that DovizKur records point to, each with a code, a
 * description, a local-currency flag and a base value. The code and description are required on
 * save and are read back trimmed. New objects get their key from Helper.GetNewIdent in
 * AfterConstruction.
 */
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Persistent.Validation;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;
namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// DefaultProperty makes lookups and captions show DvzKod, and the two ModelDefault settings
    /// stop the generated views from creating or deleting entries, while code still can.
    /// </summary>
    [DefaultClassOptions]
    [NavigationItem(false)]
    [XafDisplayName("Döviz Listesi")]
    [DefaultProperty("DvzKod")]
    [ModelDefault("AllowNew", "false")]
    [ModelDefault("AllowDelete", "false")]
    public class Dovizler : XPBaseObject
    {
        public Dovizler(Session session) : base(session) { }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [Key(true)]
        public int DvzIdent
        {
            get => _DvzIdent;
            set => SetPropertyValue(nameof(DvzIdent), ref _DvzIdent, value);
        }
        int _DvzIdent;

        /// <summary>
        /// Size(6) limits the column to six characters, and the getter trims, so a stored "USD   "
        /// reads back as "USD" and null stays null.
        /// </summary>
        [XafDisplayName("Döviz Kod")]
        [RuleRequiredField(DefaultContexts.Save)]
        [Size(6)]
        public string DvzKod
        {
            get => _DvzKod?.Trim();
            set => SetPropertyValue(nameof(DvzKod), ref _DvzKod, value);
        }
        string _DvzKod;
        [XafDisplayName("Döviz İzahat")]
        [RuleRequiredField(DefaultContexts.Save)]
        [Size(40)]
        public string DvzNam
        {
            get => _DvzNam?.Trim();
            set => SetPropertyValue(nameof(DvzNam), ref _DvzNam, value);
        }
        string _DvzNam;
        [XafDisplayName("Yerel Döviz")]
        public bool DvzYerel
        {
            get => _DvzYerel;
            set => SetPropertyValue(nameof(DvzYerel), ref _DvzYerel, value);
        }
        bool _DvzYerel;
        [XafDisplayName("Döviz Taban")]
        public double DvzTaban
        {
            get => _DvzTaban;
            set => SetPropertyValue(nameof(DvzTaban), ref _DvzTaban, value);
        }
        double _DvzTaban;

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            DvzIdent = Helper.GetNewIdent();
        }
    }
}
