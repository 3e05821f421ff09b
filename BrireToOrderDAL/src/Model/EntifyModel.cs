// Entity classes of the order database: class XxxInfo is a row of table XXX (the data provider maps by property name).
namespace BrireTo.Order.EntifyModel
{
    /// <summary>Row of table B2C_CART.</summary>
    public class B2C_CARTInfo
    {
        /// <summary>
        /// Every property of the row classes here is a string, so numeric, date and flag columns
        /// travel as text and callers must convert them themselves.
        /// </summary>
        public string CXDBH { get; set; }
        public string DDLY { get; set; }
        public string DJSJ { get; set; }
        public string FDBH { get; set; }
        public string ID { get; set; }
        public string INX { get; set; }
        public string LSDJ { get; set; }
        public string SELBJ { get; set; }
        public string SP_ID { get; set; }
        public string TJBJ { get; set; }
        public string XSSL { get; set; }
        public string YXZKJE { get; set; }
        public string YYYDM { get; set; }
    }

    /// <summary>Row of table B2C_CARRYCOMPANY.</summary>
    public class B2C_CARRYCOMPANYInfo
    {
        public string ID { get; set; }
        public string CARRYID { get; set; }
        public string KDJKDM { get; set; }
        public string MC { get; set; }
        public string YXBJ { get; set; }
    }

    /// <summary>Row of table B2C_CARRYGZD (freight rule sheet).</summary>
    public class B2C_CARRYGZDInfo
    {
        public string JLBH { get; set; }
        public string TITLE { get; set; }
        public string STATUS { get; set; }
        public string CARRYID { get; set; }
        public string HYGPID { get; set; }
        public string DQGRPID { get; set; }
        public string KSRQ { get; set; }
        public string JSRQ { get; set; }
        public string DJR { get; set; }
        public string DJRMC { get; set; }
        public string DJSJ { get; set; }
        public string ZXR { get; set; }
        public string ZXRMC { get; set; }
        public string ZXSJ { get; set; }
        public string QDR { get; set; }
        public string QDRMC { get; set; }
        public string QDSJ { get; set; }
        public string ZZR { get; set; }
        public string ZZRMC { get; set; }
        public string ZZSJ { get; set; }
    }

    /// <summary>Row of table B2C_CARRYGZDITEM.</summary>
    public class B2C_CARRYGZDITEMInfo
    {
        public string JLBH { get; set; }
        public string INX { get; set; }
        public string SPGPID { get; set; }
        public string JEXX { get; set; }
        public string ZLXX { get; set; }
    }

    /// <summary>Row of table B2C_ZTDDDEF (pickup point).</summary>
    public class B2C_ZTDDDEFInfo
    {
        public string ID { get; set; }
        public string MC { get; set; }
        public string ADDRESS { get; set; }
        public string PHONE { get; set; }
        public string DQDM { get; set; }
        public string STATUS { get; set; }
        public string SHDM { get; set; }
    }

    /// <summary>Row of table B2C_CZYBM.</summary>
    public class B2C_CZYBMInfo
    {
        public string DEPTID { get; set; }
        public string RYID { get; set; }
    }

    /// <summary>Row of table B2C_CZY.</summary>
    public class B2C_CZYInfo
    {
        public string LOGNAME { get; set; }
        public string NAME { get; set; }
        public string PASSWORD { get; set; }
        public string PERSON_ID { get; set; }
        public string RYID { get; set; }
        public string TYPE { get; set; }
    }

    /// <summary>Row of table B2C_CZYMENU.</summary>
    public class B2C_CZYMENUInfo
    {
        public string MENUID { get; set; }
        public string RYID { get; set; }
    }

    /// <summary>Row of table B2C_CZYSBQX.</summary>
    public class B2C_CZYSBQXInfo
    {
        public string RYID { get; set; }
        public string SBID { get; set; }
    }

    /// <summary>Row of table B2C_CZYWLDWFD.</summary>
    public class B2C_CZYWLDWFDInfo
    {
        /// <summary>
        /// The parameterless constructor leaves every property null.
        /// </summary>
        public B2C_CZYWLDWFDInfo() { }
        /// <summary>
        /// The parameters come in the order ryid, wldwcode, inx, which differs from the property
        /// declaration order. Any property not passed in stays null.
        /// </summary>
        public B2C_CZYWLDWFDInfo(string ryid, string wldwcode, string inx) { RYID = ryid; WLDWCODE = wldwcode; INX = inx; }
        public string WLDWCODE { get; set; }
        public string INX { get; set; }
        public string RYID { get; set; }
    }

    /// <summary>Row of table B2C_DEFINE.</summary>
    public class B2C_DEFINEInfo
    {
        public string ID { get; set; }
        public string MC { get; set; }
        public string TYPE { get; set; }
    }

    /// <summary>Row of table B2C_DHDERPZT.</summary>
    public class B2C_DHDERPZTInfo
    {
        /// <summary>
        /// These properties have the same names as those of B2C_DHDXLKZTInfo, and B2C_DHDZTInfo
        /// adds APINAME and STATUS to the same set.
        /// </summary>
        public string BZ { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZRQ { get; set; }
        public string FLAG { get; set; }
        public string JLBH { get; set; }
        public string STEP { get; set; }
    }

    /// <summary>Row of table B2C_DHDFKFS.</summary>
    public class B2C_DHDFKFSInfo
    {
        /// <summary>
        /// The parameterless constructor leaves every property null, including the two columns the
        /// other constructor fills.
        /// </summary>
        public B2C_DHDFKFSInfo() { }
        /// <summary>
        /// Only JLBH and FKFS are set here; all amount and date properties stay null until
        /// assigned.
        /// </summary>
        public B2C_DHDFKFSInfo(string jlbh, string fkfs) { JLBH = jlbh; FKFS = fkfs; }
        public string FKFS { get; set; }
        public string FKFSNAME { get; set; }
        public string FKJE { get; set; }
        public string FKRQ { get; set; }
        public string GKTHFY { get; set; }
        public string JLBH { get; set; }
        public string YFJE { get; set; }
        public string YHQID { get; set; }
        public string YYJE { get; set; }
    }

    /// <summary>Row of table B2C_DHDFKFS_BANK.</summary>
    public class B2C_DHDFKFS_BANKInfo
    {
        public B2C_DHDFKFS_BANKInfo() { }
        /// <summary>
        /// Only DHDBH and BANKID are set here; every other property stays null.
        /// </summary>
        public B2C_DHDFKFS_BANKInfo(string dhdbh, string bankid) { DHDBH = dhdbh; BANKID = bankid; }
        public string ADD_STR { get; set; }
        public string BANKID { get; set; }
        public string DHDBH { get; set; }
        public string IP { get; set; }
        public string JE { get; set; }
        public string ORDERTIME { get; set; }
        public string REQ_STR { get; set; }
        public string STATUS { get; set; }
        public string ZFDBH { get; set; }
    }

    /// <summary>Row of table B2C_DHDFKFS_XLK.</summary>
    public class B2C_DHDFKFS_XLKInfo
    {
        public string CARDNO { get; set; }
        public string CKH { get; set; }
        public string FKJE { get; set; }
        public string JLBH { get; set; }
        public string LSH { get; set; }
        public string PCH { get; set; }
    }

    /// <summary>Row of table B2C_DHDFPJL.</summary>
    public class B2C_DHDFPJLInfo
    {
        public string BZ { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZRQ { get; set; }
        public string FPLX { get; set; }
        public string FPNR { get; set; }
        public string FPTT { get; set; }
        public string FPTYPE { get; set; }
        public string JLBH { get; set; }
        public string STATUS { get; set; }
        public string Z_KHYH { get; set; }
        public string Z_NSRSBH { get; set; }
        public string Z_YHZH { get; set; }
        public string Z_ZCDC { get; set; }
        public string Z_ZCDH { get; set; }
    }

    /// <summary>Row of table B2C_DHDITEM.</summary>
    public class B2C_DHDITEMInfo
    {
        public string BMDM { get; set; }
        public string CHANNEL_APPID { get; set; }
        public string CHANNEL_JLBH { get; set; }
        public string CJJ { get; set; }
        public string CRMBMDM { get; set; }
        public string DBSP_ID { get; set; }
        public string DEPTID { get; set; }
        public string ERPBMDM { get; set; }
        public string ERPJLBH { get; set; }
        public string FDBH { get; set; }
        public string GSJE { get; set; }
        public string HTZKJE { get; set; }
        public string HWGSJ { get; set; }
        public string INX { get; set; }
        public string JLBH { get; set; }
        public string LSDJ { get; set; }
        public string MJDBH { get; set; }
        public string MJJE { get; set; }
        public string MJZKJE { get; set; }
        public string SHDM { get; set; }
        public string SJJHSL { get; set; }
        public string SP_ID { get; set; }
        public string SPNAME { get; set; }
        public string SPSL { get; set; }
        public string SUBINX { get; set; }
        public string THSL { get; set; }
        public string TJBJ { get; set; }
        public string XFSJE { get; set; }
        public string XSJE { get; set; }
        public string YHJE { get; set; }
        public string YZM { get; set; }
        public string ZKDBH { get; set; }
        public string ZKJE { get; set; }
        public string ZPBJ { get; set; }
        public string ZZSJE { get; set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Because every field is a string and strings cannot
        /// be changed in place, setting a property on the copy never alters the original row.
        /// </summary>
        public B2C_DHDITEMInfo CloneObjInfo() { return (B2C_DHDITEMInfo)MemberwiseClone(); }
    }

    /// <summary>Row of table B2C_DHDITEM_CRM.</summary>
    public class B2C_DHDITEM_CRMInfo
    {
        public B2C_DHDITEM_CRMInfo() { }
        /// <summary>
        /// The arguments are jlbh, subinx, inx, so SUBINX comes before INX here. A caller that
        /// swaps them fills the wrong columns without any error.
        /// </summary>
        public B2C_DHDITEM_CRMInfo(string jlbh, string subinx, string inx) { JLBH = jlbh; SUBINX = subinx; INX = inx; }
        public string BMDM { get; set; }
        public string FDBH { get; set; }
        public string INX { get; set; }
        public string JF { get; set; }
        public string JLBH { get; set; }
        public string SHDM { get; set; }
        public string SJJHSL { get; set; }
        public string SUBINX { get; set; }
        public string XFJE_QQKZK { get; set; }
        public string ZKDBH_VIP { get; set; }
        public string ZKJD_VIP { get; set; }
        public string ZKJE_VIP { get; set; }
        public string ZKL_VIP { get; set; }
        public string ZKTYPE_VIP { get; set; }
    }

    /// <summary>Row of table B2C_DHD.</summary>
    public class B2C_DHDInfo
    {
        public B2C_DHDInfo() { }
        /// <summary>
        /// Only JLBH is set; every other header property stays null until assigned.
        /// </summary>
        public B2C_DHDInfo(string jlbh) { JLBH = jlbh; }
        public string BZ { get; set; }
        public string CHANNEL_APPID { get; set; }
        public string CHANNEL_CODE { get; set; }
        public string CHANNEL_JLBH { get; set; }
        public string CWSHBJ { get; set; }
        public string DDLX { get; set; }
        public string DDLY { get; set; }
        public string DDZL { get; set; }
        public string DEPTID { get; set; }
        public string DHDBH { get; set; }
        public string DHFS { get; set; }
        public string DHR { get; set; }
        public string DHRQ { get; set; }
        public string DHSL { get; set; }
        public string FDBH { get; set; }
        public string FKFS { get; set; }
        public string FKQK { get; set; }
        public string FKRQ { get; set; }
        public string FP_STATUS { get; set; }
        public string GSJE { get; set; }
        public string HDFKFS { get; set; }
        public string HWGSJ { get; set; }
        public string JLBH { get; set; }
        public string JZBJ { get; set; }
        public string KDJLBH { get; set; }
        public string PSFS { get; set; }
        public string PSGS { get; set; }
        public string PSGSSJ { get; set; }
        public string PSJE { get; set; }
        public string PSJESJ { get; set; }
        public string PSQYDM { get; set; }
        public string PSQYMC { get; set; }
        public string QHBJ { get; set; }
        public string SCBZ { get; set; }
        public string SD { get; set; }
        public string SDR { get; set; }
        public string SDRMC { get; set; }
        public string SDRQ { get; set; }
        public string SFZHM { get; set; }
        public string SHRADDRESS { get; set; }
        public string SHRMC { get; set; }
        public string SHRMPHONE { get; set; }
        public string SHRPHONE { get; set; }
        public string SHRPOST { get; set; }
        public string STATUS { get; set; }
        public string TERMINAL { get; set; }
        public string TGJLBH { get; set; }
        public string WLDW { get; set; }
        public string XFSJE { get; set; }
        public string XSJE { get; set; }
        public string XWSHRQ { get; set; }
        public string YHJZBJ { get; set; }
        public string ZTDD { get; set; }
        public string ZZSJE { get; set; }
    }

    /// <summary>Row of table B2C_DHDKJZTITEM.</summary>
    public class B2C_DHDKJZTITEMInfo
    {
        public string ALI_LSH { get; set; }
        public string ALI_ZFDBH { get; set; }
        public string INX { get; set; }
        public string JLBH { get; set; }
        public string MS { get; set; }
        public string PSDJH { get; set; }
        public string SBDH { get; set; }
        public string STATUS { get; set; }
    }

    /// <summary>Row of table B2C_DHDXLKZT.</summary>
    public class B2C_DHDXLKZTInfo
    {
        public string BZ { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZRQ { get; set; }
        public string FLAG { get; set; }
        public string JLBH { get; set; }
        public string STEP { get; set; }
    }

    /// <summary>Row of table B2C_DHDZT.</summary>
    public class B2C_DHDZTInfo
    {
        /// <summary>
        /// This class has the same property names as B2C_DHDERPZTInfo, plus APINAME and STATUS.
        /// </summary>
        public string APINAME { get; set; }
        public string BZ { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZRQ { get; set; }
        public string FLAG { get; set; }
        public string JLBH { get; set; }
        public string STATUS { get; set; }
        public string STEP { get; set; }
    }

    /// <summary>Row of table B2C_DHD_ERP.</summary>
    public class B2C_DHD_ERPInfo
    {
        public string ERPBH { get; set; }
        public string ERPBJ { get; set; }
        public string JLBH { get; set; }
        public string MPOSBH { get; set; }
    }

    /// <summary>Row of table B2C_DHD_THPZ.</summary>
    public class B2C_DHD_THPZInfo
    {
        public string INX { get; set; }
        public string JLBH { get; set; }
        public string THPZPATH { get; set; }
    }

    /// <summary>Row of table B2C_DHD_XLK.</summary>
    public class B2C_DHD_XLKInfo
    {
        public string BILLID { get; set; }
        public string JLBH { get; set; }
        public string JZBJ { get; set; }
    }

    /// <summary>Row of table B2C_DHD_ZP.</summary>
    public class B2C_DHD_ZPInfo
    {
        public string JLBH { get; set; }
        public string PJBH { get; set; }
    }

    /// <summary>Row of table B2C_FKFSDZ.</summary>
    public class B2C_FKFSDZInfo
    {
        public string B2CFKFS { get; set; }
        public string ERPFKFS { get; set; }
        public string ERPNAME { get; set; }
        public string SHDM { get; set; }
    }

    /// <summary>Row of table B2C_FKFSITEM.</summary>
    public class B2C_FKFSITEMInfo
    {
        public string ID { get; set; }
        public string NAME { get; set; }
        public string VALUE { get; set; }
    }

    /// <summary>Row of table B2C_FKFS.</summary>
    public class B2C_FKFSInfo
    {
        public string ID { get; set; }
        public string ISSHOW { get; set; }
        public string ISYHQ { get; set; }
        public string JYQBJ { get; set; }
        public string MJBJ { get; set; }
        public string NAME { get; set; }
        public string SXFBL { get; set; }
        public string TYPE { get; set; }
        public string YHQID { get; set; }
        public string YHQLX { get; set; }
        public string ZLBJ { get; set; }
    }

    /// <summary>Row of table B2C_HYJFBDD.</summary>
    public class B2C_HYJFBDDInfo
    {
        public string BDR { get; set; }
        public string BDRMC { get; set; }
        public string BDSJ { get; set; }
        public string BDYY { get; set; }
        public string DJLX { get; set; }
        public string HYID { get; set; }
        public string JE { get; set; }
        public string JLBH { get; set; }
        public string YDJH { get; set; }
        public string YHQID { get; set; }
    }

    /// <summary>Row of table B2C_HYXX.</summary>
    public class B2C_HYXXInfo
    {
        public string CDNR { get; set; }
        public string CRMHYID { get; set; }
        public string CRMHYK_NO { get; set; }
        public string DRSJ { get; set; }
        public string EMAIL { get; set; }
        public string ID { get; set; }
        public string JF { get; set; }
        public string MPHONE { get; set; }
        public string NAME { get; set; }
        public string OPENID { get; set; }
        public string PHONE { get; set; }
        public string PWDRQ { get; set; }
        public string SEX { get; set; }
        public string SFZHM { get; set; }
        public string TMPBJ { get; set; }
        public string VIPTYPE { get; set; }
        public string WOOL_NAME { get; set; }
        public string ZCBJ { get; set; }
    }

    /// <summary>Row of table B2C_MDDY.</summary>
    public class B2C_MDDYInfo
    {
        public string ERPAPIINFO { get; set; }
        public string ERPMDID { get; set; }
        public string SHDM { get; set; }
        public string SKTNO { get; set; }
        public string SKY { get; set; }
        public string ZZSKY { get; set; }
    }

    /// <summary>Row of table B2C_MSMQLOG.</summary>
    public class B2C_MSMQLOGInfo
    {
        public string BZ { get; set; }
        public string CZBZ { get; set; }
        public string CZR { get; set; }
        public string CZRMC { get; set; }
        public string CZSJ { get; set; }
        public string DJSJ { get; set; }
        public string IP { get; set; }
        public string JLBH { get; set; }
        public string STATUS { get; set; }
        public string TYPE { get; set; }
        public string VALUE { get; set; }
    }

    /// <summary>Row of table B2C_NOTELOG.</summary>
    public class B2C_NOTELOGInfo
    {
        public B2C_NOTELOGInfo() { }
        /// <summary>
        /// Only JLBH is set; every other property stays null until assigned.
        /// </summary>
        public B2C_NOTELOGInfo(string jlbh) { JLBH = jlbh; }
        public string BZ { get; set; }
        public string CSCS { get; set; }
        public string FSSJ { get; set; }
        public string JLBH { get; set; }
        public string KEYWORD { get; set; }
        public string MBJLBH { get; set; }
        public string NR { get; set; }
        public string PHONE { get; set; }
        public string STATUS { get; set; }
    }

    /// <summary>Row of table B2C_OTHERLOG.</summary>
    public class B2C_OTHERLOGInfo
    {
        public string OPENID { get; set; }
        public string TYPE { get; set; }
    }

    /// <summary>Row of table B2C_PRINT.</summary>
    public class B2C_PRINTInfo
    {
        public string DJLX { get; set; }
        public string DYR { get; set; }
        public string DYRMC { get; set; }
        public string DYSJ { get; set; }
        public string JLBH { get; set; }
    }

    /// <summary>Row of table B2C_SPXSM.</summary>
    public class B2C_SPXSMInfo
    {
        public string FDBH { get; set; }
        public string LSDJ { get; set; }
        public string NAME { get; set; }
        public string SPCODE { get; set; }
        public string XJ { get; set; }
        public string XSMSP_ID { get; set; }
        public string ZCSP { get; set; }
    }

    /// <summary>Row of table B2C_TUANVERIFY.</summary>
    public class B2C_TUANVERIFYInfo
    {
        public string DHDBH { get; set; }
        public string ID { get; set; }
        public string IDENTNO { get; set; }
        public string JSRQ { get; set; }
        public string KSRQ { get; set; }
        public string STATUS { get; set; }
        public string THDBH { get; set; }
        public string VERIFY { get; set; }
        public string WLDW { get; set; }
        public string WLDWINX { get; set; }
    }

    /// <summary>Row of table B2C_USERADDRESS.</summary>
    public class B2C_USERADDRESSInfo
    {
        public string HYID { get; set; }
        public string INX { get; set; }
        public string MRSHRBJ { get; set; }
        public string SHRADDRESS { get; set; }
        public string SHRMC { get; set; }
        public string SHRMPHONE { get; set; }
        public string SHRPHONE { get; set; }
        public string SHRPOST { get; set; }
        public string SHRSF { get; set; }
    }

    /// <summary>Row of table B2C_XYKJL.</summary>
    public class B2C_XYKJLInfo
    {
        public string BZ { get; set; }
        public string JYJG { get; set; }
        public string JYLX { get; set; }
        public string JYSJ { get; set; }
        public string KH { get; set; }
        public string SHPCH { get; set; }
        public string SXFJE { get; set; }
        public string XFJE { get; set; }
        public string YHID { get; set; }
        public string YHKLX { get; set; }
        public string YHPCH { get; set; }
        public string ZFDBH { get; set; }
    }

    /// <summary>An order being submitted: its header and the member it is for.</summary>
    public class OrderInfo
    {
        /// <summary>
        /// This holds a reference to the header object, not a copy, so a change made through it is
        /// seen by every other holder of the same B2C_DHDInfo.
        /// </summary>
        public B2C_DHDInfo B2CDhdInfo { get; set; }
        /// <summary>
        /// Unlike the row classes, these properties are camel- and Pascal-cased, so they do not
        /// share names with any column property in this file.
        /// </summary>
        public string crmHyid { get; set; }
        public string crmHykNo { get; set; }
        public string MftNo { get; set; }
        public string OrderNo { get; set; }
    }

    /// <summary>Row of table YHQDEF (coupon definitions).</summary>
    public class YHQDEFInfo
    {
    }
}
