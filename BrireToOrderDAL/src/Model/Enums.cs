// Codes the layers store as numbers ((int)value) in the order tables.
namespace BrireTo.Order.Model
{
    /// <summary>Order status (B2C_DHD.STATUS) set by order steps.</summary>
    public enum DHDZT
    {
        拣货完成 = 3,
        配送完成 = 4
    }

    /// <summary>Whether an order wants an invoice (B2C_DHD.FP_STATUS).</summary>
    public enum InvoiceFlag
    {
        No = 0,
        Yes = 1
    }

    /// <summary>Invoice kind (B2C_DHDFPJL.FPLX: 0 plain, 2 VAT special).</summary>
    public enum InvoiceType
    {
        DZFP = 0,
        ZYFP = 2
    }
}
