// Stand-in for the request/response classes of the outside CRM client library CrmLib (CrmLib.Param,
// CrmLib.Result, CrmLib.Model04._0000) and its configuration types: plain data holders with the members the
// order code uses.
using System.Collections.Generic;

namespace CrmLib
{
    /// <summary>CRM protocol variant; the config row holds one of these names.</summary>
    public enum ModelType { Socket, WebService }

    public class CrmConfig
    {
        public string IP { get; set; }
        public int port { get; set; }
        public string WebServiceUrl { get; set; }
        public ModelType ModelType { get; set; }
        public Model04._0000.bfcrm_req login { get; set; }
    }
}

namespace CrmLib.Model04._0000
{
    public class bfcrm_req
    {
        public string bfcrm_user { get; set; }
        public string company { get; set; }
        public string password { get; set; }
        public string session_id { get; set; }
    }
}

namespace CrmLib.Param
{
    public class sp
    {
        public string amount_discount { get; set; }
        public string amount_discount_member { get; set; }
        public string bmdm { get; set; }
        public string crmmdcode { get; set; }
        public string discount_bill_id { get; set; }
        public string inx { get; set; }
        public string inx_old { get; set; }
        public string no_cent { get; set; }
        public string rate_discount { get; set; }
        public string spcode { get; set; }
        public string xsje { get; set; }
        public string xssl { get; set; }
    }

    public class SpInfo
    {
        public string fdbh { get; set; }
        public string sktno { get; set; }
        public string subinx { get; set; }
        public sp[] sparray { get; set; }
    }

    public class pay
    {
        public string amount { get; set; }
        public string type { get; set; }
        public string yhqid { get; set; }
    }

    public class DzQFkfs
    {
        public string fkfsId { get; set; }
        public decimal fkje { get; set; }
        public string haoMa { get; set; }
        public string yhqId { get; set; }
        public string isTransCrmMianE { get; set; }
        public string MianE { get; set; }
    }

    public class UpdateVipCent
    {
        public int billId { get; set; }
        public string posid { get; set; }
        public string remark { get; set; }
        public string storeCode { get; set; }
        public int updateCent { get; set; }
        public int updateType { get; set; }
        public int vipId { get; set; }
    }

    public class VipCardInfo
    {
        public string cardCodeToCheck { get; set; }
        public int condType { get; set; }
        public string condValue { get; set; }
        public string verifyCode { get; set; }
    }
}

namespace CrmLib.Result
{
    public class item
    {
        public string amount { get; set; }
        public string article_inx { get; set; }
        public string code { get; set; }
        public string pay_type { get; set; }
    }

    public class hdfkitem
    {
        public string amount { get; set; }
        public string article_inx { get; set; }
        public string pay_type { get; set; }
    }

    public class OrderInfo
    {
        public string bRequire_buy_jf { get; set; }
        public string cent_gain { get; set; }
        public item[] pay_article_list { get; set; }
        public string ret_crm_server_transaction_id_czk { get; set; }
        public string ret_server_bill_id { get; set; }
        public string ret_server_transaction_id { get; set; }
    }

    public class ProductDecMoney
    {
        public string productDecMoney { get; set; }
        public string productInx { get; set; }
    }

    public class DiscountArticle
    {
        public string discount_bill_id { get; set; }
        public string inx { get; set; }
        public string rate_discount { get; set; }
        public string rate_discount_mul { get; set; }
        public string zkjd { get; set; }
    }

    public class MemberDiscount
    {
        public DiscountArticle[] article { get; set; }
    }

    public class UpdateVipCentResult
    {
        public bool SuccFlag { get; set; }
        public string msg { get; set; }
    }

    public class VipCardInfoResult
    {
        public float ValidCent { get; set; }
    }

    public class YHQInfo { }

    public class CrmPromBillItemDesc { }
}
