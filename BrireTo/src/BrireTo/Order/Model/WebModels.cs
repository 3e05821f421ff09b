// Codes and request models used only by the web handlers. The order status codes are those of
// B2C_DHD.STATUS (B2C_DEFINE TYPE 100).
namespace BrireTo.Order.Model
{
    /// <summary>Order status along picking and shipping (B2C_DHD.STATUS).</summary>
    public enum OrderStatus
    {
        YSH = 1,
        CanPh = 1,
        YPL = 2,
        Ph = 2,
        YPH = 8,
        PhCheck = 8,
        CFH = 3,
        SentGoods = 3
    }

    /// <summary>Status and step of an order at the pickup check: handed out (shipped, 3), or back to reviewed (8)
    /// when the receipt can't be confirmed, as the other copy of the pickup screen does.</summary>
    public enum DHD_Status
    {
        POSCancel = 8,
        POSOutbound = 3
    }

    /// <summary>Step of an order row (B2C_DHDZT.STEP) that records the logistics state.</summary>
    public enum ENUM_STEP
    {
        YWLZT = 18
    }

    /// <summary>Logistics state of an order (B2C_DHD.STATUS): out of the warehouse.</summary>
    public enum ENUM_WULI
    {
        WL_YCK = 18
    }

    /// <summary>SMS templates (B2C_NOTEDEF.JLBH) of the picking pages.</summary>
    public enum SendType
    {
        OrderReady = 2
    }

    /// <summary>SMS templates (B2C_NOTEDEF.JLBH) of the picking pages.</summary>
    public enum SmsType
    {
        OrderDBOver = 3
    }

    /// <summary>A line of a courier's tracking.</summary>
    public class kdjl
    {
        public string content { get; set; }
        public string time { get; set; }
        public string updateTime { get; set; }
    }

    /// <summary>A product line chosen for return on the refund page.</summary>
    public class Appl_ReturnSpxxInfo
    {
        public string INX { get; set; }
        public string SUBINX { get; set; }
        public string THSL { get; set; }
        public string XSMSP_ID { get; set; }
    }

    /// <summary>A group-buying voucher chosen for return on the refund page.</summary>
    public class Appl_ReturnTgqInfo
    {
        public string IDENTNO { get; set; }
    }
}
