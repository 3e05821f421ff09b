// Row types of queries over several tables.
namespace BrireTo.Order.EntifyModel.View
{
    /// <summary>A cart line joined with its product and stock (rows of ProductDAL's cart queries).</summary>
    public class VIEW_B2C_CART_SPInfo
    {
        public string FDBH { get; set; }
        public string LSDJ { get; set; }
        public string NAME { get; set; }
        public string SHDM { get; set; }
        public string SPCODE { get; set; }
        public string SPTYPE { get; set; }
        public string TJ { get; set; }
        public string TJBJ { get; set; }
        public string XJ { get; set; }
        public string XSMSP_ID { get; set; }
    }
}
