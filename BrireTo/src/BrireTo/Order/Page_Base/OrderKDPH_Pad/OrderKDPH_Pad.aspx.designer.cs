namespace BrireTo.Order.Page_Base.OrderKDPH_Pad
{
    public partial class OrderKDPH_Pad
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
