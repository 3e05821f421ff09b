// Stand-in for the request/response classes of the outside middle-platform client bfplatLib (POS receipts,
// CanDao delivery platform, cloud printers, DingTalk, Deppon tracking, sales records): plain data holders with
// the members the order code uses. Amounts of POS receipts are in hundredths, as the platform sends them.
using System.Collections.Generic;

namespace bfplatLib
{
    public class PosOrderRequestInfo
    {
        public string FDBH { get; set; }
        public string JLBH { get; set; }
        public string SKTNO { get; set; }
    }

    public class PosOrderGoods
    {
        public decimal amount { get; set; }
        public decimal discount { get; set; }
        public decimal preferentialAmount { get; set; }
        public decimal price { get; set; }
    }

    public class PosOrderPay
    {
        public decimal extraMoney { get; set; }
        public decimal money { get; set; }
    }

    public class PosOrderInfo
    {
        public int flowNo { get; set; }
        public decimal totalMoney { get; set; }
        public List<PosOrderGoods> goodsList { get; set; }
        public List<PosOrderPay> payList { get; set; }
    }

    public class PosOrderRefundRequestInfo
    {
        public int amount { get; set; }
        public string cashierNo { get; set; }
        public int isTradeNo { get; set; }
        public string msg { get; set; }
        public long orderNum { get; set; }
        public int status { get; set; }
        public string storeId { get; set; }
        public int transportFee { get; set; }
    }

    public class PosOrderRefundResponseInfo { }

    public class PosOrderReturnGood
    {
        public string amount { get; set; }
        public string count { get; set; }
        public string deptId { get; set; }
        public string discount { get; set; }
        public string id { get; set; }
        public string inx { get; set; }
        public string name { get; set; }
        public string price { get; set; }
        public string totalAmount { get; set; }
    }

    public class PosOrderReturnRequestInfo
    {
        public string ddly { get; set; }
        public List<PosOrderReturnGood> goodsList { get; set; }
        public int isTradeNo { get; set; }
        public string orderNum { get; set; }
        public string returnFlag { get; set; }
        public string storeId { get; set; }
        public string tradeNo { get; set; }
    }

    public class PosOrderReturnResponseInfo { }

    public class PosOrderStatusSendRequestInfo
    {
        public int isTradeNo { get; set; }
        public string orderNum { get; set; }
        public int status { get; set; }
        public string storeId { get; set; }
    }

    public class XsjlToErpRequest
    {
        public string content { get; set; }
        public long jlbh { get; set; }
        public string sktno { get; set; }
        public int status { get; set; }
    }

    public class CandDaoOrderCancelRequest { public string orderId { get; set; } }

    public class CandDaoOrderCheckRequest { public string orderId { get; set; } }

    public class CandDaoRefundAgreeOrRejectRequest
    {
        public string orderId { get; set; }
        public string refuseReason { get; set; }
        public int status { get; set; }
    }

    public class CarryCompany
    {
        public string code { get; set; }
        public string name { get; set; }
    }

    public class CloudPrintRequest
    {
        public string content { get; set; }
        public string deviceid { get; set; }
        public string order_id { get; set; }
    }

    public class YiLianMsgRequest
    {
        public string access_token { get; set; }
        public string content { get; set; }
        public string machine_code { get; set; }
        public string origin_id { get; set; }
    }

    public class dingdingMsgItemRequest { public string content { get; set; } }

    public class dingdingMsgRequest
    {
        public string msgtype { get; set; }
        public dingdingMsgItemRequest text { get; set; }
    }

    public class dingdingRequest
    {
        public long agent_id { get; set; }
        public string company_code { get; set; }
        public string dept_id_list { get; set; }
        public dingdingMsgRequest msg { get; set; }
        public string to_all_user { get; set; }
        public string userid_list { get; set; }
    }

    public class depponQueryResponseItem { public string status { get; set; } }
}
