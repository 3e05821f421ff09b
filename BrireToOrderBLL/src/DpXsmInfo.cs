namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Holds one record in public string fields with no logic, so each field starts null and
    /// callers must validate and convert values themselves.
    /// </summary>
    public class DpXsmInfo
    {
        public string XSMSP_ID;
        public string NAME;
        public string DEPTID;
        public string SX1;
        public string SX2;
        public string LSDJ;
        public string KCSL;
        public string KSMSP_ID;
        public string HSMSP_ID;
    }
}
