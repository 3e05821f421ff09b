// Entity classes the business layer reads and writes through the DAL's generic object methods:
// class XxxInfo is a row of table XXX (the data provider maps by property name).
namespace BrireTo.Order.EntifyModel
{
    /// <summary>Row of table B2C_BFCONFIG (configuration key/value).</summary>
    public class B2C_BFCONFIGInfo
    {
        public string JLBH { get; set; }
        public string CUR_VAL { get; set; }
        public string LIBID { get; set; }
    }

    /// <summary>Row of table B2C_CXD (promotion).</summary>
    public class B2C_CXDInfo
    {
        public string JLBH { get; set; }
        public string TITLE { get; set; }
        public string WXYDBJ { get; set; }
        public string KSRQ { get; set; }
        public string JSRQ { get; set; }
    }

    /// <summary>Row of table B2C_CXDSP (promotion product).</summary>
    public class B2C_CXDSPInfo
    {
        public string JLBH { get; set; }
        public string XSMSP_ID { get; set; }
        public string NEWLSDJ { get; set; }
    }

    /// <summary>Row of table B2C_DHD_CRM (CRM sync of an order).</summary>
    public class B2C_DHD_CRMInfo
    {
        public string JLBH { get; set; }
        public string CRMBILLID { get; set; }
        public string CRMJYID { get; set; }
        public string CRMCZKJYID { get; set; }
        public string CRMJZBJ { get; set; }
    }

    /// <summary>Row of table B2C_DHDCRMZT (CRM step log).</summary>
    public class B2C_DHDCRMZTInfo
    {
        public string JLBH { get; set; }
        public string STEP { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZRQ { get; set; }
        public string FLAG { get; set; }
        public string BZ { get; set; }
    }

    /// <summary>Row of table B2C_DHDFKFS_CRM (CRM coupon/card payment).</summary>
    public class B2C_DHDFKFS_CRMInfo
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string HYID { get; set; }
        public string YHQID { get; set; }
        public string CARDNO { get; set; }
        public string FKJE { get; set; }
        public string FKFS { get; set; }
    }

    /// <summary>Row of table B2C_DHDITEM_ERP (ERP discount of an order line).</summary>
    public class B2C_DHDITEM_ERPInfo
    {
        public string JLBH { get; set; }
        public string SUBINX { get; set; }
        public string INX { get; set; }
        public string SHDM { get; set; }
        public string FDBH { get; set; }
        public string ERPBMDM { get; set; }
        public string ZKJE { get; set; }
        public string ZKDBH { get; set; }
        public string ZKL { get; set; }
        public string ZKJD { get; set; }
        public string ZKTYPE { get; set; }
        public string REFNO { get; set; }
        public string JSLBFAID { get; set; }
        public string ZKSL { get; set; }
        public string FDINX { get; set; }
    }

    /// <summary>Row of table B2C_DHDITEM_ERP_SP (gift sub-product of an order line).</summary>
    public class B2C_DHDITEM_ERP_SPInfo
    {
        public string JLBH { get; set; }
        public string SP_ID { get; set; }
        public string SUBINX { get; set; }
        public string CJJ { get; set; }
        public string LSDJ { get; set; }
        public string SPSL { get; set; }
        public string XSJE { get; set; }
    }

    /// <summary>Row of table B2C_JFDHJL (points redemption).</summary>
    public class B2C_JFDHJLInfo
    {
        public string DHDBH { get; set; }
        public string CRMMDID { get; set; }
        public string JF { get; set; }
        public string XSMSP_ID { get; set; }
        public string DHSJ { get; set; }
        public string STATUS { get; set; }
    }

    /// <summary>Row of table B2C_NOTEDEF (SMS template, looked up by JLBH; TYPE 0 off, 1 sent at once, 2 queued).</summary>
    public class B2C_NOTEDEFInfo
    {
        public B2C_NOTEDEFInfo() { }
        public B2C_NOTEDEFInfo(string jlbh) { JLBH = jlbh; }
        public string JLBH { get; set; }
        public string TYPE { get; set; }
        public string CONTENT { get; set; }
        public string CSCS { get; set; }
        public string CSSL { get; set; }
        public string JKJLBH { get; set; }
    }

    /// <summary>Row of table B2C_NOTEJKDEF (SMS gateway setting).</summary>
    public class B2C_NOTEJKDEFInfo
    {
        public string JLBH { get; set; }
        public string NAME { get; set; }
        public string VALUE { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJL (POS sale head).</summary>
    public class B2C_SKTXSJLInfo
    {
        public string JLBH { get; set; }
        public string SHDM { get; set; }
        public string SKTNO { get; set; }
        public string JZRQ { get; set; }
        public string VIPID { get; set; }
        public string VIPTYPE { get; set; }
        public string SKY { get; set; }
        public string ERPFDBH { get; set; }
        public string SKTNO_OLD { get; set; }
        public string JLBH_OLD { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLC (POS sale line).</summary>
    public class B2C_SKTXSJLCInfo
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string SP_ID { get; set; }
        public string XSMSP_ID { get; set; }
        public string BMDM { get; set; }
        public string LSDJ { get; set; }
        public string BARCODE { get; set; }
        public string XSJE { get; set; }
        public string XSSL { get; set; }
        public string YHJE { get; set; }
        public string ZKJE { get; set; }
        public string MBYH { get; set; }
        public string ZKJE_MB { get; set; }
        public string TCKT_INX { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLC_DBSP (POS bundle line).</summary>
    public class B2C_SKTXSJLC_DBSPInfo
    {
        public string JLBH { get; set; }
        public string SP_ID { get; set; }
        public string LSDJ { get; set; }
        public string XSSL { get; set; }
        public string XSJE { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLC_ZK (POS line discount).</summary>
    public class B2C_SKTXSJLC_ZKInfo
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string ZKDINX { get; set; }
        public string ZKJE { get; set; }
        public string ZKL { get; set; }
        public string ZKLX { get; set; }
        public string JSLBFAID { get; set; }
        public string REFNO { get; set; }
        public string ZKDBH { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLC_ZK_GX (POS discount relation).</summary>
    public class B2C_SKTXSJLC_ZK_GXInfo
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string BMDM { get; set; }
        public string SP_ID { get; set; }
        public string YZKSL { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLM (POS sale payment).</summary>
    public class B2C_SKTXSJLMInfo
    {
        public string JLBH { get; set; }
        public string ERPSKFS { get; set; }
        public string SKJE { get; set; }
        public string YYJE { get; set; }
    }

    /// <summary>Row of table B2C_SKTXSJLT (POS sale staff).</summary>
    public class B2C_SKTXSJLTInfo
    {
        public string JLBH { get; set; }
        public string TCKT_INX { get; set; }
        public string BMDM { get; set; }
        public string YYY { get; set; }
    }

    /// <summary>Row of table B2C_TMPDHDITEM2 (temporary order line).</summary>
    public class B2C_TMPDHDITEM2Info
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string SP_ID { get; set; }
        public string DBSP_ID { get; set; }
        public string SHDM { get; set; }
        public string FDBH { get; set; }
        public string DDLY { get; set; }
        public string SPSL { get; set; }
        public string LSDJ { get; set; }
        public string CJJ { get; set; }
        public string XSJE { get; set; }
        public string ZKJE { get; set; }
        public string HTZKJE { get; set; }

        public B2C_TMPDHDITEM2Info CloneObjInfo()
        {
            return (B2C_TMPDHDITEM2Info)MemberwiseClone();
        }
    }

    /// <summary>Row of table B2C_WLDWSITE (supplier site).</summary>
    public class B2C_WLDWSITEInfo
    {
        public string CODE { get; set; }
        public string INX { get; set; }
        public string NAME { get; set; }
        public string ADDRESS { get; set; }
        public string PHONE { get; set; }
    }

    /// <summary>Row of table BM (department).</summary>
    public class BMInfo
    {
        public string DEPTID { get; set; }
        public string BMDM { get; set; }
        public string FDBH { get; set; }
    }

    /// <summary>Row of table ERP_DHDCARRIGE (ERP freight of an order).</summary>
    public class ERP_DHDCARRIGEInfo
    {
        public string JLBH { get; set; }
        public string TYPE { get; set; }
        public string BMDM { get; set; }
        public string ERPJLBH { get; set; }
        public string GSBH { get; set; }
        public string GSNAME { get; set; }
        public string HSMSP_ID { get; set; }
        public string JE { get; set; }
    }

    /// <summary>A CRM payment split of an order line (CrmOrderDAL.CrmBackUpdate).</summary>
    public class CrmSpFkfsItem
    {
        public string article_inx { get; set; }
        public string pay_type { get; set; }
        public string amount { get; set; }
        public string yhqid { get; set; }
    }
}

namespace BrireTo.Order.EntifyModel.Auto
{
    /// <summary>Row of table B2C_DHDYFDRD (freight import batch).</summary>
    public class B2C_DHDYFDRDInfo
    {
        public string JLBH { get; set; }
        public string NAME { get; set; }
        public string DJR { get; set; }
        public string DJRMC { get; set; }
        public string DJSJ { get; set; }
        public string GXR { get; set; }
        public string GXRMC { get; set; }
        public string GXSJ { get; set; }
        public string STATUS { get; set; }
    }

    /// <summary>Row of table B2C_DHDYFDRDITEM (freight of one waybill).</summary>
    public class B2C_DHDYFDRDITEMInfo
    {
        public string JLBH { get; set; }
        public string PSDJH { get; set; }
        public string PSJESJ { get; set; }
    }
}
