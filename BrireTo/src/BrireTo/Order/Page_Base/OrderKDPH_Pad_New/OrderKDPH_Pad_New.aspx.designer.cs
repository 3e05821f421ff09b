namespace BrireTo.Order.Page_Base.OrderKDPH_Pad_New
{
    public partial class OrderKDPH_Pad_New
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
