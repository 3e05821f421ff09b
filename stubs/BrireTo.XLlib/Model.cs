// Stand-in for the outside library BrireTo.XLlib, namespace BrireTo.XLlib.Model: the request and
// reply models of the stored-value-card client. Amounts are strings like "50.00".
namespace BrireTo.XLlib.Model
{
    public class RyxxInfo
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string IdNumber { get; set; }
        public string FP { get; set; }
    }

    public class SaleCardInfo
    {
        public string CardType { get; set; }
        public string JE { get; set; }
        public string CardCount { get; set; }
    }

    public class PayCardInfo
    {
        public string CardNo { get; set; }
        public string CardPwd { get; set; }
        public string ConsumptionJE { get; set; }
    }

    public class PayResultCardInfo
    {
        public string CardNo { get; set; }
        public string JE { get; set; }
        public string PCH { get; set; }
        public string LSH { get; set; }
        public string CKH { get; set; }
    }
}
