/*
 * Plain data holder pairing the texts BdnYat and BdnDik with a double Asorti value; it has no
 * persistence or logic.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace FENVOTRO.Module.BusinessObjects
{
    public class AsortiDet
    {
        public string BdnYat { get; set; }

        public string BdnDik { get; set; }

        public double Asorti { get; set; }
    }
}
