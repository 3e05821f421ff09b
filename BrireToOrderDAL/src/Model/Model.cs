// Search filters, the signed-in operator and other data passed between the layers.
namespace BrireTo.Order.Model
{
    /// <summary>Filters of the order lists (every one optional) and the page asked for.</summary>
    public class OrderSrchInfo
    {
        /// <summary>
        /// Like every filter here this is a string, even where it holds a date or a number. It
        /// stays null until set, and the class applies no format of its own.
        /// </summary>
        public string B2CSHDM { get; set; }
        public string CHANNEL { get; set; }
        public string CHANNEL_JLBH { get; set; }
        public string DDLX { get; set; }
        public string DDLY { get; set; }
        public string DHFS { get; set; }
        public string DHRMC { get; set; }
        public string DHRMPHONE { get; set; }
        public string DHRQ_E { get; set; }
        public string DHRQ_S { get; set; }
        public string FHRQ_E { get; set; }
        public string FHRQ_S { get; set; }
        public string FKFS { get; set; }
        public string FKQK { get; set; }
        public string FKRQ_E { get; set; }
        public string FKRQ_S { get; set; }
        public string FP_YKSTATUS { get; set; }
        public string JLBH { get; set; }
        public string JLBH_E { get; set; }
        public string JLBH_S { get; set; }
        public string KDDH { get; set; }
        public string MDID { get; set; }
        public string MPHONE { get; set; }
        /// <summary>
        /// PAGE and ROWS are the only int members here, so they cannot be left empty. When unset
        /// they read 0.
        /// </summary>
        public int PAGE { get; set; }
        public string PCH { get; set; }
        public string PHRQ_E { get; set; }
        public string PHRQ_S { get; set; }
        public string PSFS { get; set; }
        public string PSGS { get; set; }
        public string QHBJ { get; set; }
        public string QRRQ_E { get; set; }
        public string QRRQ_S { get; set; }
        public int ROWS { get; set; }
        public string SHRADDRESS { get; set; }
        public string SPNAME { get; set; }
        public string STATUS { get; set; }
        public string YDH { get; set; }
        public string YDH_E { get; set; }
        public string YDH_S { get; set; }
        public string ZFFS { get; set; }
        public string ZXRMC { get; set; }
        public string ZXRQ_E { get; set; }
        public string ZXRQ_S { get; set; }
    }

    /// <summary>Filters of the return-order list.</summary>
    public class OrderThSrchInfo
    {
        /// <summary>
        /// Unlike OrderSrchInfo this class has no PAGE or ROWS members, so it carries filters only.
        /// </summary>
        public string DDLX { get; set; }
        public string DHDBH { get; set; }
        public string DHFS { get; set; }
        public string DHRQ_E { get; set; }
        public string DHRQ_S { get; set; }
        public string JLBH { get; set; }
        public string OPTYPE { get; set; }
        public string QRRQ_E { get; set; }
        public string QRRQ_S { get; set; }
        public string STATUS { get; set; }
        public string TDLX { get; set; }
        public string TKR { get; set; }
        public string TKRQ_E { get; set; }
        public string TKRQ_S { get; set; }
        public string WOOL_NAME { get; set; }
        public string ZXR { get; set; }
        public string ZXRQ_E { get; set; }
        public string ZXRQ_S { get; set; }
    }

    /// <summary>The signed-in operator.</summary>
    public class XTCZYInfo
    {
        /// <summary>
        /// Each id of the operator is held as text.
        /// </summary>
        public string B2CRYID { get; set; }
        public string PERSON_ID { get; set; }
        public string PERSON_NAME { get; set; }
        /// <summary>
        /// Being nullable, type reads null when never set, which is distinct from 0.
        /// </summary>
        public int? type { get; set; }
    }

    /// <summary>Invoice data of an order.</summary>
    public class InvoiceInfo
    {
        public string bz { get; set; }
        public string czr { get; set; }
        public string czrmc { get; set; }
        /// <summary>
        /// The operation date is held as text, not as a DateTime.
        /// </summary>
        public string czrq { get; set; }
        public string invoice_dwmc { get; set; }
        public string invoice_khyh { get; set; }
        public string invoice_nsrsbh { get; set; }
        /// <summary>
        /// invoice_status is a free string beside the typed invoiceFlag; nothing in this class
        /// keeps the two in step.
        /// </summary>
        public string invoice_status { get; set; }
        public string invoice_yhzh { get; set; }
        public string invoice_zcdc { get; set; }
        public string invoice_zcdh { get; set; }
        public string invoiceContent { get; set; }
        /// <summary>
        /// When unset this reads InvoiceFlag.No, because No is the enum's 0 member.
        /// </summary>
        public InvoiceFlag invoiceFlag { get; set; }
        /// <summary>
        /// invoiceLx and invoiceType both default to DZFP (0) when unset. No InvoiceType member has
        /// the value 1, so a stored 1 cast to the enum names nothing.
        /// </summary>
        public InvoiceType invoiceLx { get; set; }
        public string invoiceTitle { get; set; }
        public InvoiceType invoiceType { get; set; }
        public string jlbh { get; set; }
    }
}
