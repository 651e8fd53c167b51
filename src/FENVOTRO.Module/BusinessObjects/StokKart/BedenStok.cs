namespace FENVOTRO.Module.BusinessObjects
{
    /// <summary>
    /// Plain in-memory row of per-size stock figures. It has no Session and is not an XPO object.
    /// </summary>
    public class BedenStok
    {
        public string BdnYat { get; set; }

        public string BdnDik { get; set; }

        public double StkMiktar { get; set; }

        public double Asorti { get; set; }

        public double AstMiktar { get; set; }
    }
}
