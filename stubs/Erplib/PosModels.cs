// Stand-in for the outside library Erplib: the data classes and codes of the supermarket POS web
// service (goods/price queries, prepared orders, payments, coupon commit/cancel). Money is in cents.
using System.Collections.Generic;

namespace Erplib
{
    /// <summary>Step rows of an order in B2C_DHDERPZT (same numbering as the ERP steps: 1 submit, 2 pay).</summary>
    public enum OrderStepStatus { has_order_main = 1, has_pay = 2 }

    /// <summary>ERPBJ of B2C_DHD_ERP (1 submitted, 2 paid).</summary>
    public enum OrderERPSate { new_order = 1, paied = 2 }

    /// <summary>B2C_FKFS.ZFTYPE of a payment row.</summary>
    public enum OrderPayType { bank_card_pay = 1, bank_card_pay_laster = 2, jifen_deduct = 3, xjq_deduct = 4, yhq_deduct = 5 }

    public enum EnumPosPayType { otherBandCard = 1, weixin = 2 }

    public enum OrderTransactionType { wake_sale = 1, weixin = 2, mobile = 3 }

    public class P_PosGetGoods_VipInfo
    {
        public string id { get; set; }
        public string number { get; set; }
        public int typeId { get; set; }
        public int preferentialMode { get; set; }
    }

    public class P_PosGetGoodsListVipInfo
    {
        public string id { get; set; }
        public string number { get; set; }
        public int typeId { get; set; }
        public int preferentialMode { get; set; }
    }

    public class P_PosGetGoodsListItemInfo
    {
        public string code { get; set; }
        public string barCode { get; set; }
        public string deptCode { get; set; }
        public string name { get; set; }
        public int price { get; set; }
        public int discount { get; set; }
        public double saleCount { get; set; }
        public int saleMoney { get; set; }
        public int goodsType { get; set; }
    }

    /// <summary>A goods line of a prepared order (same fields as a goods-list query line).</summary>
    public class P_PosPreparePayGoodsInfo : P_PosGetGoodsListItemInfo { }

    /// <summary>A goods line as the POS answers it.</summary>
    public class R_PosGoodsInfo
    {
        public string code { get; set; }
        public int price { get; set; }
        public int discount { get; set; }
        public double saleCount { get; set; }
        public int saleMoney { get; set; }
    }

    public class R_PosGetGoodsInfo
    {
        public string price { get; set; }
        public string discount { get; set; }
    }

    public class R_PosGetGoodsListInfo
    {
        public int count { get; set; }
        public List<R_PosGoodsInfo> goodsList { get; set; }
    }

    public class R_PosPreparePayInfo
    {
        public string jlbh { get; set; }
        public List<R_PosGoodsInfo> goodsList { get; set; }
    }

    public class P_PosPaymentsInfo
    {
        public string jlbh { get; set; }
        public string fdbh { get; set; }
        public string sktno { get; set; }
        public string skydm { get; set; }
        public int id { get; set; }
        public int payMoney { get; set; }
        public string payNumber { get; set; }
        public string passWord { get; set; }
        public string verifyCode { get; set; }
        public string terminalNo { get; set; }
        public string terminal_params { get; set; }
        public string payType_online { get; set; }
        public string outTradeno { get; set; }
        public int PointCreditId { get; set; }
        public int PointCreditMoney { get; set; }
        public int codeCouponId { get; set; }
        public int couponpayMoney { get; set; }
        public int YHQId { get; set; }
        public int YHQMoney { get; set; }
    }

    public class R_PosPaymentsInfo { }

    public class P_PosCouponCommitInfo
    {
        public int couponType { get; set; }
        public decimal balanceField { get; set; }
    }

    public class P_PosCouponCommit
    {
        public string jlbh { get; set; }
        public string fdbh { get; set; }
        public string sktno { get; set; }
        public string skydm { get; set; }
        public List<P_PosCouponCommitInfo> couponPayments { get; set; }
    }

    public class R_PosCouponCommit
    {
        public int transId { get; set; }
        public int serverBillId { get; set; }
    }

    public class P_PosCouponCancel
    {
        public string fdbh { get; set; }
        public string sktno { get; set; }
        public int transId { get; set; }
        public int serverBillId { get; set; }
        public double transMoney { get; set; }
    }

    public class R_PosCouponCancel { }
}
