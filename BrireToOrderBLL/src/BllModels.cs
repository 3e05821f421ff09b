// Data passed between the pages and the business layer (order submit, order detail, cards, POS orders, carts).
using System.Collections.Generic;
using System.Data;
using BrireTo.SysParam;

namespace BrireTo.Order.Model
{
    /// <summary>An order as the order-entry page submits it.</summary>
    public class OrderSubmitInfo
    {
        /// <summary>
        /// All members are auto-properties with no checks: unset strings stay null, and unset
        /// numbers and enums stay at their 0 value.
        /// </summary>
        public string orderJlbh { get; set; }
        public string dhr { get; set; }
        public string dhrMc { get; set; }
        public string BZ { get; set; }
        /// <summary>
        /// enumDdlx is a plain int while enumDdly and enumDhfs are enum-typed, so no enum member
        /// list limits the value it can hold.
        /// </summary>
        public int enumDdlx { get; set; }
        public EnumOrderDdly enumDdly { get; set; }
        public EnumOrderDhfs enumDhfs { get; set; }
        /// <summary>
        /// The nested info objects are null until assigned, so readers must check, for example,
        /// userInfo before reading userInfo.UserId.
        /// </summary>
        public UserInfo userInfo { get; set; }
        public ConsigneeInfo consigneeInfo { get; set; }
        public DeliveryInfo deliveryInfo { get; set; }
        public PaymentInfo paymentInfo { get; set; }
        public InvoiceInfo invoiceInfo { get; set; }
        /// <summary>
        /// Holds null, not an empty list, when no discounts were given.
        /// </summary>
        public List<ProductDiscount> productDiscountList { get; set; }
    }

    public class UserInfo
    {
        /// <summary>
        /// Every member is a string, including the ids, so any numeric use needs parsing.
        /// </summary>
        public string UserId { get; set; }
        public string CRMHyid { get; set; }
        public string Hyk_No { get; set; }
        public string VipType { get; set; }
        public string Mphone { get; set; }
        public string Send_name { get; set; }
    }

    public class ConsigneeInfo
    {
        /// <summary>
        /// The same ConsigneeInfo shape is used by OrderSubmitInfo and OrderItemInfo, so changing
        /// it affects both submit and detail.
        /// </summary>
        public string consigneeName { get; set; }
        public string consigneeAddress { get; set; }
        public string consigneeRegion { get; set; }
        public string consigneeRegionName { get; set; }
        public string consigneePost { get; set; }
        public string consigneePhone { get; set; }
        public string consigneeMPhone { get; set; }
        public string consigneeEMail { get; set; }
        public string consigneeSfzhm { get; set; }
    }

    /// <summary>Delivery choice (JSON keys of the order-entry page).</summary>
    public class DeliveryInfo
    {
        /// <summary>
        /// The property names are the keys matched on binding, so renaming one, such as
        /// expressComany, stops that value from being filled. deliveryMode falls back to its 0
        /// member when absent.
        /// </summary>
        public DeliveryMode deliveryMode { get; set; }
        public int receiveTime { get; set; }
        public string expressComany { get; set; }
        public string peiSongZiTiMenDian { get; set; }
    }

    public class PaymentInfo
    {
        /// <summary>
        /// czkFkfs and yhfFkfsList are typed object, so consumers must inspect their runtime type
        /// before use; the other payment members are typed.
        /// </summary>
        public PayMethod paymentMode { get; set; }
        public string wishPaymentMode { get; set; }
        public string paymentBillNo { get; set; }
        public string myqCode { get; set; }
        public JfFkfs jfFkfs { get; set; }
        public object czkFkfs { get; set; }
        public List<DzQFkfs> dzqFkfsList { get; set; }
        public object yhfFkfsList { get; set; }
        public OtherFkfs otherFkfs { get; set; }
        /// <summary>
        /// A list of XLInfo; it is null when the page sends no cards.
        /// </summary>
        public List<XLInfo> xlInflList { get; set; }
    }

    /// <summary>Points payment: points to deduct and the CRM store.</summary>
    public class JfFkfs
    {
        /// <summary>
        /// Points are an int, so only whole points can be deducted.
        /// </summary>
        public int jf { get; set; }
        public string mdid { get; set; }
    }

    /// <summary>Electronic voucher payment.</summary>
    public class DzQFkfs
    {
        public string fkfsId { get; set; }
        /// <summary>
        /// fkje is decimal while MianE and isTransCrmMianE are strings that must be parsed or
        /// compared as text.
        /// </summary>
        public decimal fkje { get; set; }
        public string haoMa { get; set; }
        public string yhqId { get; set; }
        public string isTransCrmMianE { get; set; }
        public string MianE { get; set; }
    }

    public class OtherFkfs
    {
        /// <summary>
        /// Same members as orderFkfs except the casing of fkfsid versus fkfsId, so code reading
        /// them by name must use each class's own spelling.
        /// </summary>
        public string fkfsid { get; set; }
        public decimal fkje { get; set; }
    }

    public class orderFkfs
    {
        public string fkfsId { get; set; }
        public decimal fkje { get; set; }
    }

    /// <summary>Card (XLK) payment of an order.</summary>
    public class XLInfo
    {
        /// <summary>
        /// cardAmount is a string, unlike the decimal fkje of the other payment kinds, and must be
        /// parsed before any arithmetic.
        /// </summary>
        public string cardNo { get; set; }
        public string cardPwd { get; set; }
        public string cardAmount { get; set; }
    }

    /// <summary>Discount of one order line.</summary>
    public class ProductDiscount
    {
        public string dhditemInx { get; set; }
        public string dhditemSubinx { get; set; }
        /// <summary>
        /// Nullable, so a missing type reads as null and stays distinct from the enum's 0 member.
        /// </summary>
        public EnumDiscountType? zkType { get; set; }
        /// <summary>
        /// The amount and the two rates are all strings; which one applies and how it is parsed is
        /// up to the consumer.
        /// </summary>
        public string amount_discount { get; set; }
        public string rate_discount { get; set; }
        public string rate_discount_mul { get; set; }
        public string discount_bill_id { get; set; }
        public string zkjd { get; set; }
    }

    public class ProductMemberDec
    {
        /// <summary>
        /// decMoney is a string; dhditemInx has the same name and type as the key in
        /// ProductDiscount.
        /// </summary>
        public string dhditemInx { get; set; }
        public string decMoney { get; set; }
    }

    /// <summary>An order as the detail page shows it.</summary>
    public class OrderItemInfo
    {
        /// <summary>
        /// Typed sections sit beside a DataTable, dyxxinfo, whose columns depend on whoever fills
        /// it.
        /// </summary>
        public BaseInfo baseinfo { get; set; }
        public ConsigneeInfo consigneeinfo { get; set; }
        public CarryInfo carryinfo { get; set; }
        public OrderPaymentInfo paymentinfo { get; set; }
        /// <summary>
        /// An array, so its length is fixed once assigned; add lines by building a new array.
        /// </summary>
        public SpxxInfo[] spxxinfo { get; set; }
        public InvoiceInfo fpxxinfo { get; set; }
        public DataTable dyxxinfo { get; set; }
    }

    public class BaseInfo
    {
        /// <summary>
        /// Amounts, quantities and dates are all strings, so any formatting is done by the producer
        /// and comparisons need parsing.
        /// </summary>
        public string jlbh { get; set; }
        public string yjlbh { get; set; }
        public string otherjlbh { get; set; }
        public string status { get; set; }
        public string statusname { get; set; }
        public string dhrq { get; set; }
        public string dhrmc { get; set; }
        public string dhsl { get; set; }
        public string je { get; set; }
        public string psje { get; set; }
        public string mealfee { get; set; }
        public string total_je { get; set; }
        public string fkfs { get; set; }
        public string fkqk { get; set; }
        public string fkrq { get; set; }
        public string ddzl { get; set; }
        public string gkbz { get; set; }
        public string scbz { get; set; }
        public string sd { get; set; }
        public string sdr { get; set; }
        public string sdrq { get; set; }
        public string terminal { get; set; }
        public string zzyy { get; set; }
    }

    public class CarryInfo
    {
        /// <summary>
        /// Code and name members come in pairs (psfs/psfsname, psqydm/psqymc) that the filler must
        /// keep in step.
        /// </summary>
        public string psfs { get; set; }
        public string psfsname { get; set; }
        public string psgs { get; set; }
        public string psgssj { get; set; }
        public string psqydm { get; set; }
        public string psqymc { get; set; }
        public string psrmc { get; set; }
        public string psrdh { get; set; }
        public string ydh { get; set; }
        public string ztdd { get; set; }
    }

    public class OrderPaymentInfo
    {
        /// <summary>
        /// Shared by OrderItemInfo and OrderRefundItemInfo, so a change here affects both detail
        /// pages.
        /// </summary>
        public DataTable dt_fkfs { get; set; }
        public DataTable dt_yhq { get; set; }
        public string jf { get; set; }
        public string pjh { get; set; }
        public string qje { get; set; }
        public string yhqje { get; set; }
        public string zqno { get; set; }
    }

    public class SpxxInfo
    {
        /// <summary>
        /// Also shared by the order and return detail classes; ktsl and ytsl are strings like the
        /// other quantities.
        /// </summary>
        public string sp_id { get; set; }
        public string spcode { get; set; }
        public string spname { get; set; }
        public string spsl { get; set; }
        public string lsdj { get; set; }
        public string cjj { get; set; }
        public string xsje { get; set; }
        public string yhje { get; set; }
        public string zkje { get; set; }
        public string fkje { get; set; }
        public string ktsl { get; set; }
        public string ytsl { get; set; }
        public string bz { get; set; }
    }

    /// <summary>A return order as its detail page shows it.</summary>
    public class OrderRefundItemInfo
    {
        /// <summary>
        /// Reuses OrderPaymentInfo and SpxxInfo from the order detail, adding its own head and a
        /// DataTable.
        /// </summary>
        public RefundBaseInfo refundbaseinfo { get; set; }
        public OrderPaymentInfo paymentinfo { get; set; }
        public SpxxInfo[] spxxinfo { get; set; }
        public DataTable dhdcxxxinfo { get; set; }
    }

    public class RefundBaseInfo
    {
        /// <summary>
        /// If filled from a DataTable by BaseBLL.ConvertToModel, the upper-case names still match
        /// because the column lookup ignores case; DBNull columns leave null, and columns without a
        /// property are dropped.
        /// </summary>
        public string JLBH { get; set; }
        public string ZDDH { get; set; }
        public string YDDH { get; set; }
        public string STATUS { get; set; }
        public string STATUSMC { get; set; }
        public string DDLX { get; set; }
        public string DHFS { get; set; }
        public string TDLX { get; set; }
        public string CRMHYID { get; set; }
        public string CRMHYK_NO { get; set; }
        public string DHRPHONE { get; set; }
        public string SQR { get; set; }
        public string SQRQ { get; set; }
        public string QRR { get; set; }
        public string QRRQ { get; set; }
        public string THR { get; set; }
        public string THYY { get; set; }
        public string THJE { get; set; }
        public string SJTHJE { get; set; }
        public string SPJE { get; set; }
        public string YFJE { get; set; }
        public string YDYFJE { get; set; }
        public string YDFKRQ { get; set; }
        public string QMQJE { get; set; }
        public string HWGSJ { get; set; }
        public string SCCDYF { get; set; }
        public string GKCDYF { get; set; }
        public string SCBZ { get; set; }
        public string TKBZ { get; set; }
        public string TKRQ { get; set; }
    }

    /// <summary>Head of a return request (refund page).</summary>
    public class Appl_ReturnOrderInfo
    {
        /// <summary>
        /// Same all-string, upper-case layout as RefundBaseInfo, so ConvertToModel converts each
        /// column value with Convert.ChangeType to string.
        /// </summary>
        public string JLBH { get; set; }
        public string STATUS { get; set; }
        public string DHR { get; set; }
        public string DHRMC { get; set; }
        public string DHRQ { get; set; }
        public string DHSL { get; set; }
        public string FKFS { get; set; }
        public string SHRMC { get; set; }
        public string SHRADDRESS { get; set; }
        public string SHRPOST { get; set; }
        public string SHRPHONE { get; set; }
        public string SHRMPHONE { get; set; }
    }

    public class RefundOrderProductInfo
    {
        /// <summary>
        /// THSL is a string quantity; the two index strings use the same names as ProductDiscount.
        /// </summary>
        public string dhditemInx { get; set; }
        public string dhditemSubinx { get; set; }
        public string xsmsp_id { get; set; }
        public string THSL { get; set; }
    }

    public class RefundOrderProductVoucherInfo
    {
        /// <summary>
        /// Three string members with no defaults.
        /// </summary>
        public string ID { get; set; }
        public string IDENTNO { get; set; }
        public string VoucherNo { get; set; }
    }

    public class QOrderItemInfo
    {
        /// <summary>
        /// QTZKJE is a string amount keyed by INX.
        /// </summary>
        public string INX { get; set; }
        public string QTZKJE { get; set; }
    }

    public class ReturnCuihuaInfo
    {
        public string DHDJLBH { get; set; }
        /// <summary>
        /// The promotion data is carried as a DataTable rather than as typed rows.
        /// </summary>
        public DataTable CXDSPINFO { get; set; }
    }

    /// <summary>One card of a card payment (XLCardBLL).</summary>
    public class CardPaymentInfo
    {
        /// <summary>
        /// The same class serves as the request cards (PayCardList) and the result cards
        /// (ResultCardList); which members a call fills depends on the caller.
        /// </summary>
        public string CardNo { get; set; }
        public string CardPwd { get; set; }
        public string PayMoney { get; set; }
        public string CKH { get; set; }
        public string LSH { get; set; }
        public string PCH { get; set; }
    }

    public class CardPayParamInfo
    {
        /// <summary>
        /// PayCardList is null until assigned.
        /// </summary>
        public string PosId { get; set; }
        public string OrderBillId { get; set; }
        public List<CardPaymentInfo> PayCardList { get; set; }
    }

    public class CardPayResultInfo
    {
        public string TransId { get; set; }
        public string Msg { get; set; }
        public List<CardPaymentInfo> ResultCardList { get; set; }
    }

    public class CardPayRefundParamInfo
    {
        /// <summary>
        /// A refund carries both the old and the new bill id alongside the cards.
        /// </summary>
        public string PosId { get; set; }
        public string OldOrderBillId { get; set; }
        public string NewOrderBillId { get; set; }
        public List<CardPaymentInfo> PayCardList { get; set; }
    }

    public class CardPayRefundResultInfo
    {
        public string TransId { get; set; }
        /// <summary>
        /// Balance is text like the other results; parse it before any arithmetic.
        /// </summary>
        public string Balance { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>An order sent by a till (PosOrderBLL.PosSubmitOrder).</summary>
    public class PosOrderInfo
    {
        /// <summary>
        /// Every header member is a string; SPLIST holds the lines.
        /// </summary>
        public string POSBILLID { get; set; }
        public string HYID { get; set; }
        public string CZYID { get; set; }
        public string CZYMC { get; set; }
        public string SHRMC { get; set; }
        public string SHRMPHONE { get; set; }
        public string SHRADDRESS { get; set; }
        public string BZ { get; set; }
        /// <summary>
        /// Null when the till sends no lines.
        /// </summary>
        public List<PosOrderSpInfo> SPLIST { get; set; }
    }

    public class PosOrderSpInfo
    {
        /// <summary>
        /// Prices and amounts are strings, so totals across lines need parsing each member.
        /// </summary>
        public string INX { get; set; }
        public string XSMSP_ID { get; set; }
        public string SPNAME { get; set; }
        public string SHDM { get; set; }
        public string ERPBMDM { get; set; }
        public string SPSL { get; set; }
        public string LSDJ { get; set; }
        public string XSJE { get; set; }
        public string ZKJE { get; set; }
        public string HTZKJE { get; set; }
        public string MJJE { get; set; }
        public string YHJE { get; set; }
    }

    /// <summary>A till's payment of an order: sale lines in cents.</summary>
    public class PosOrderPaymentInfo
    {
        public string JLBH { get; set; }
        public string POSBILLID { get; set; }
        public string FDBH { get; set; }
        public string SKTNO { get; set; }
        public string SKYDM { get; set; }
        public string FKQK { get; set; }
        public string FKRQ { get; set; }
        /// <summary>
        /// The member name is spelled XLlIST, with a lower-case l before IST, and binding by name
        /// must match that spelling.
        /// </summary>
        public List<PosOrderXsjlInfo> XSJLlIST { get; set; }
    }

    public class PosOrderXsjlInfo
    {
        public string XSMSP_ID { get; set; }
        public string XSJE { get; set; }
        public string ZKJE { get; set; }
    }

    /// <summary>A till's payment of an order: payment methods.</summary>
    public class PosOrderPaymentInfo2
    {
        /// <summary>
        /// Shares its first five members with PosOrderPaymentInfo, adds CZYID and CZYMC, and
        /// carries payment methods instead of sale lines.
        /// </summary>
        public string JLBH { get; set; }
        public string POSBILLID { get; set; }
        public string FDBH { get; set; }
        public string SKTNO { get; set; }
        public string SKYDM { get; set; }
        public string CZYID { get; set; }
        public string CZYMC { get; set; }
        public string FKQK { get; set; }
        public string FKRQ { get; set; }
        public List<PosOrderFkfsInfo> FKFSLIST { get; set; }
    }

    public class PosOrderFkfsInfo
    {
        /// <summary>
        /// FKJE is a string amount; YHQID stays null for methods without one.
        /// </summary>
        public string ERPFKFS { get; set; }
        public string FKFSNAME { get; set; }
        public string FKJE { get; set; }
        public string YHQID { get; set; }
    }

    /// <summary>A cart line.</summary>
    public class ShopCartProductInfo
    {
        public string productId { get; set; }
        public string productInx { get; set; }
        /// <summary>
        /// productNum is a float and productPrice a decimal, whereas ShopCartProductInfoOutData
        /// uses int and float, so copying needs explicit conversion; casting 1.5f to int gives 1.
        /// </summary>
        public int productType { get; set; }
        public float productNum { get; set; }
        public decimal productPrice { get; set; }
        public string productFrontDis { get; set; }
        /// <summary>
        /// An int flag with no enum behind it.
        /// </summary>
        public int selFlag { get; set; }
        /// <summary>The store; "1" (as AddDbProductToShopCart puts it) when the caller names none, like the phone-order page.</summary>
        public string fdbh { get; set; } = "1";
        public string yyydm { get; set; }
        public string CxJLBH { get; set; }
    }

    public class ShopCartProductInfoOutData
    {
        public string productId { get; set; }
        public string productcode { get; set; }
        public string productName { get; set; }
        public string productImgUrl { get; set; }
        public int productType { get; set; }
        public int productNum { get; set; }
        public float productPrice { get; set; }
        public int selFlag { get; set; }
    }

    /// <summary>Promotion price shown for a product.</summary>
    public class CxBjInfo
    {
        /// <summary>
        /// NEWJG is a string price.
        /// </summary>
        public string CXDBH { get; set; }
        public string NEWJG { get; set; }
        public string TOPIC { get; set; }
        public string TOPIMGURL { get; set; }
        public string WTRMRKURL { get; set; }
        public string WXYDBJ { get; set; }
    }

    /// <summary>A promotion a product takes part in (rows of ProductDAL's promotion queries).</summary>
    public class CxResultInfo
    {
        /// <summary>
        /// Counts and limits such as BUYNUM, MAX_NUM and EACHNUM are strings, so any limit
        /// comparison must parse them first; if ConvertToModel fills it, DBNull leaves them null.
        /// </summary>
        public string CXDBH { get; set; }
        public string CXNAME { get; set; }
        public string CXFS { get; set; }
        public string CXJG { get; set; }
        public string CONT { get; set; }
        public string FDBH { get; set; }
        public string BUYRS { get; set; }
        public string RSLIMIT { get; set; }
        public string START_NUM { get; set; }
        public string MAX_NUM { get; set; }
        public string EACHNUM { get; set; }
        public string EACHBUYNUM { get; set; }
        public string BUYNUM { get; set; }
        public string TOTALNUM { get; set; }
    }

    /// <summary>A supplier site of a group-buy product.</summary>
    public class TgSpFdInfo
    {
        /// <summary>
        /// All string members; none is required.
        /// </summary>
        public string CODE { get; set; }
        public string WLDWNAME { get; set; }
        public string INX { get; set; }
        public string FDNAME { get; set; }
        public string FDADDRESS { get; set; }
        public string SQMC { get; set; }
    }

    /// <summary>A supplier of the operator.</summary>
    public class WldwInfo
    {
        /// <summary>
        /// Two string members.
        /// </summary>
        public string RYID { get; set; }
        public string NAME { get; set; }
    }

    /// <summary>A bank payment result as recorded for an order (B2C_XYKJL).</summary>
    public class BanksPayResultRecord
    {
        public string ZFDBH { get; set; }
        public string YHID { get; set; }
        /// <summary>
        /// JYSJ is the only non-nullable non-string member; if the row is read with ConvertToModel,
        /// a DBNull there leaves DateTime.MinValue.
        /// </summary>
        public System.DateTime JYSJ { get; set; }
        public string XFJE { get; set; }
        public string JYLX { get; set; }
        public string JYJG { get; set; }
        public string YHPCH { get; set; }
        public string SHPCH { get; set; }
        public string KH { get; set; }
        public string BZ { get; set; }
    }

    /// <summary>A payment kind of the card-payment order list (JSON of config 840).</summary>
    public class XlkFkfsDzInfo
    {
        /// <summary>
        /// The single member PayType is a string.
        /// </summary>
        public string PayType { get; set; }
    }

    /// <summary>Card kinds a card payment goes to.</summary>
    public enum CardType
    {
        /// <summary>
        /// Explicit values 0 and 1; Enum.Parse, as used by ConvertToModel, accepts either the
        /// member name or the numeric text.
        /// </summary>
        星联卡 = 0,
        营销卡 = 1
    }

    /// <summary>SMS template kinds (B2C_NOTEDEF.TYPE).</summary>
    public enum NoteType
    {
    }

    /// <summary>SMS templates (B2C_NOTEDEF.JLBH) of the auto service.</summary>
    public enum BankSMS
    {
        /// <summary>
        /// There is no 0 member, so default(BankSMS) is not a named value.
        /// </summary>
        UserGetOrder = 1
    }

    /// <summary>Which time a store's opening hours are checked against.</summary>
    public enum StoreHoursType
    {
        /// <summary>
        /// Values 0 to 2 are explicit, so reordering the members keeps the stored codes.
        /// </summary>
        OrderDhdTime = 0,
        HopedCylddsj = 1,
        OpenTime_NoDeliveryTime = 2
    }

    /// <summary>Order status codes (B2C_DEFINE TYPE 100) set by the auto service.</summary>
    public enum AOrderState
    {
        /// <summary>
        /// Values 1 and 11 are explicit and not contiguous; casting any other code gives an unnamed
        /// value.
        /// </summary>
        WMS_ZD_SHTG = 1,
        ORDER_ZD_CANCLE = 11
    }

    /// <summary>Order status codes (B2C_DEFINE TYPE 100) compared by receipt confirmation.</summary>
    public enum B2C_DHD_STATUS
    {
        /// <summary>
        /// Only codes 3 and 6 are named.
        /// </summary>
        DaiQueRenShouHuo = 3,
        MT_DaoDianFuKuan = 6
    }

    /// <summary>Order status codes (B2C_DEFINE TYPE 100) set on return orders.</summary>
    public enum OrderProcessStatus
    {
        /// <summary>
        /// Codes 1 and 10 are explicit.
        /// </summary>
        Modify = 1,
        Other = 10
    }

    /// <summary>Status of a step row (B2C_DHDZT.STATUS) of the POS hand-over.</summary>
    public enum PaymentState
    {
        /// <summary>
        /// There is no 0 member; default(PaymentState) is unnamed.
        /// </summary>
        WaitSend = 1
    }

    /// <summary>Status codes of the order steps.</summary>
    public static class BllEnumDef
    {
        /// <summary>
        /// Nested, so it is referenced as BllEnumDef.EnumOrderStatus.
        /// </summary>
        public enum EnumOrderStatus { OrderStart = 0 }

        /// <summary>
        /// Nested in the same way as BllEnumDef.EnumOrderAction.
        /// </summary>
        public enum EnumOrderAction { WaitDeliver = 0 }

        /// <summary>Promotion kinds of PromotionResultInfo.promType.</summary>
        public static class EnumPromType { public const CxType 指定商品赠送 = (CxType)1013; }
    }
}

namespace BrireTo.Order.Model.Enum
{
    public enum SVCRETURN
    {
        /// <summary>
        /// SUCCESS is 0, so default(SVCRETURN), for example an unset field, reads as success.
        /// </summary>
        FAIL = -1,
        SUCCESS = 0
    }

    public enum PRODUCTTYPE
    {
        /// <summary>
        /// Only one member, with the value 13.
        /// </summary>
        PRODUCT_TYPE_13 = 13
    }

    /// <summary>Till channels (order source DDLY).</summary>
    public enum PosChannel
    {
        /// <summary>
        /// PosChannel_B2C is 0, so an unset PosChannel is PosChannel_B2C even though PosChannel_BF
        /// is declared first.
        /// </summary>
        PosChannel_BF = 1,
        PosChannel_B2C = 0
    }
}
