// Stand-in for the outside library Erplib: the data classes of the supermarket ERP web service
// (order submit/payment/shipping, product, discount, stock and sales-code queries).
using System.Collections.Generic;

namespace Erplib
{
    /// <summary>
    /// Plain data holders with only auto-properties and no logic: each request or result is a flat
    /// bag of strings and decimals, and larger messages nest smaller ones through lists, as an
    /// order submit carries its item lines, a payment carries six lists of sale, discount, payment,
    /// salesperson and carriage rows, and a product carries its own sub-products. Several result
    /// classes declare no members at all.
    /// </summary>
    public class ErpOrderSubmintInfo
    {
        public string jlbh { get; set; }
        public string merchantCode { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string vipId { get; set; }
        public string vipType { get; set; }
        public string vipCardNo { get; set; }
        public string orderTarget { get; set; }
        public string saler { get; set; }
        public string oldJLBH { get; set; }
        public string oldErpJLBH { get; set; }
        public List<ErpOrderItemSubmitInfo> erpOrderItemSubmitInfoList { get; set; }
    }

    public class ErpOrderItemSubmitInfo
    {
        public int productInx { get; set; }
        public string productId { get; set; }
        public string productRootId { get; set; }
        public string productCode { get; set; }
        public string productName { get; set; }
        public string deptCode { get; set; }
        public decimal productNum { get; set; }
        public decimal productAmount { get; set; }
        public decimal frontDiscount { get; set; }
        public decimal backDiscount { get; set; }
    }

    public class ErpOrderItemSubmitResultInfo
    {
        public string erpjlbh { get; set; }
    }

    public class ErpPaymentInfo
    {
        public string B2C_JLBH { get; set; }
        public string TYPE { get; set; }
        public string SHDM { get; set; }
        public string SKTNO { get; set; }
        public string JZRQ { get; set; }
        public string JYSJ { get; set; }
        public string XFJLID { get; set; }
        public string WRITEXSJL { get; set; }
        public string HYK_NO { get; set; }
        public string VIPID { get; set; }
        public string VIPTYPE { get; set; }
        public string SYY { get; set; }
        public string OLDSKTNO { get; set; }
        public string OLDSKTJLBH { get; set; }
        public List<XsjlcInfo> Xsjlclist { get; set; }
        public List<xsjlc_zkInfo> XSJLC_ZKlist { get; set; }
        public List<GTSP_ZK_GXlist> GTSP_ZK_GXlist { get; set; }
        public List<XsjlmInfo> Xsjlmlist { get; set; }
        public List<XsjltInfo> Xsjltlist { get; set; }
        public List<carriageInfo> CARRIAGElist { get; set; }
    }

    public class XsjlcInfo
    {
        public string INX { get; set; }
        public string FDBH { get; set; }
        public string BMDM { get; set; }
        public string SP_ID { get; set; }
        public string SPCODE { get; set; }
        public decimal LSDJ { get; set; }
        public decimal XSSL { get; set; }
        public decimal XSJE { get; set; }
        public decimal YHJE { get; set; }
        public decimal ZKJE { get; set; }
        public decimal MBYH { get; set; }
        public decimal MBZKJE { get; set; }
        public string BJ_MBJ { get; set; }
        public string BJ_ZSZ { get; set; }
        public string DBSPBJ { get; set; }
        public string TICKINX { get; set; }
    }

    public class xsjlc_zkInfo
    {
        public string INX { get; set; }
        public decimal ZKJE { get; set; }
        public decimal ZKL { get; set; }
        public string ZKLX { get; set; }
        public string JSLBFAID { get; set; }
        public string REFNO { get; set; }
        public string ZKDBH { get; set; }
        public string ZKDINX { get; set; }
    }

    public class GTSP_ZK_GXlist
    {
        public string BMDM { get; set; }
        public string INX { get; set; }
        public string SP_ID { get; set; }
        public string YZKSL { get; set; }
    }

    public class XsjlmInfo
    {
        public string SKFS { get; set; }
        public decimal SKJE { get; set; }
        public decimal YYJE { get; set; }
    }

    public class XsjltInfo
    {
        public string BMDM { get; set; }
        public string INX { get; set; }
        public string YYY { get; set; }
    }

    public class carriageInfo
    {
        public string TYPE { get; set; }
        public string BMDM { get; set; }
        public string DPKJLBH { get; set; }
        public string GSBH { get; set; }
        public string GSNAME { get; set; }
        public string HSMSP_ID { get; set; }
        public decimal JE { get; set; }
    }

    public class ErpFhInfo
    {
        public string B2C_JLBH { get; set; }
        public List<carriageInfo> CARRIAGElist { get; set; }
    }

    public class StockProductInfo
    {
        public string merchantCode { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string productId { get; set; }
    }

    public class StockProductResultInfo
    {
        public string productId { get; set; }
    }

    public class ConProductInfo
    {
        public string merchantCode { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string productId { get; set; }
        public string barCode { get; set; }
    }

    public class ProductInfo
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        public string Code { get; set; }
        public int Status { get; set; }
        public decimal Price { get; set; }
        public decimal DmPrice { get; set; }
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
        public int DiscountBillId { get; set; }
        public int DmBillId { get; set; }
        public double SaleCount { get; set; }
        public bool Packaged { get; set; }
        public List<ProductInfo> subProductInfoList { get; set; }
    }

    public class ProductDisInfo
    {
        public string merchantCode { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string productId { get; set; }
        public decimal productPrice { get; set; }
    }

    public class ProductDisResultInfo
    {
        public string productId { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string productPrice { get; set; }
        public string discountAmount { get; set; }
        public string rateDiscount { get; set; }
        public string beginTime { get; set; }
        public string endTime { get; set; }
        public string BJ_CJ { get; set; }
        public string JLBH { get; set; }
        public string REFNO { get; set; }
        public string CANZKSL { get; set; }
        public string XLZKLX { get; set; }
        public string FDINX { get; set; }
    }

    public class ProductDis2ResultInfo
    {
        public string productId { get; set; }
        public string hsmProductId { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string beginTime { get; set; }
        public string endTime { get; set; }
        public string BJ_CJ { get; set; }
        public string JLBH { get; set; }
        public string REFNO { get; set; }
        public string promRulesId { get; set; }
        public List<PromRulesInfo> promRulesInfoList { get; set; }
    }

    public class PromRulesInfo
    {
        public string promRulesId { get; set; }
        public string productNum { get; set; }
        public string maxCount { get; set; }
        public string rateDiscount { get; set; }
        public string discountPrice { get; set; }
        public string EvenDiscountRate { get; set; }
        public string OddDiscountRate { get; set; }
        public string FDINX { get; set; }
    }

    public class ProductDisAndDisInfo
    {
        public string merchantCode { get; set; }
        public string shopId { get; set; }
        public string deptCode { get; set; }
        public string productId { get; set; }
        public string VipType { get; set; }
    }

    public class ProductDisAndDisResultInfo
    {
        public string productId { get; set; }
    }

    public class ChangeSPLSDJInfo
    {
        public string MCID { get; set; }
        public string XSMSP_ID { get; set; }
        public string LSDJ { get; set; }
    }

    public class SingleKSMInfo
    {
        public string SHDM { get; set; }
        public string ShopId { get; set; }
        public string SBID { get; set; }
        public string BMDM { get; set; }
        public string SPCODE { get; set; }
    }

    public class SingleXSMInfo
    {
        public string SHDM { get; set; }
        public string ShopId { get; set; }
        public string SBID { get; set; }
        public string BMDM { get; set; }
        public string SPCODE { get; set; }
    }

    public class SingleKSMResultInfo { }

    public class SingleSPSXResultInfo { }

    public class SingleXSMResultInfo
    {
        public string XSMSP_ID { get; set; }
        public string KSMSP_ID { get; set; }
        public string HSMSP_ID { get; set; }
        public string DEPTID { get; set; }
        public string NAME { get; set; }
        public string LSDJ { get; set; }
        public string KCSL { get; set; }
        public string SX1 { get; set; }
        public string SX2 { get; set; }
    }

    /// <summary>A sales code distributed to a store: its id, barcode and retail price.</summary>
    public class SPXSMInfo
    {
        public string XSMSP_ID { get; set; }
        public string BARCODE { get; set; }
        public string LSDJ { get; set; }
    }

    public class SaveSPXSMInfo
    {
        public string SHDM { get; set; }
        public string FDBH { get; set; }
        public string KSMSP_ID { get; set; }
        public string BMDM { get; set; }
        public List<SPXSMInfo> ListSPXSM { get; set; }
    }

    public class DPOrderInfo
    {
        public string SHDM { get; set; }
        public string ShopId { get; set; }
        public string JLBH { get; set; }
    }

    public class DPOrderResultInfo { }

    public class SrchDPOrder_XSMInfo
    {
        public string SHDM { get; set; }
        public string ShopId { get; set; }
        public string SPCODE { get; set; }
    }

    public class SrchDPOrder_XSMResultInfo { }
}
