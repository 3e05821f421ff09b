namespace BrireTo.Order.Page_Base.OrderFP
{
    public partial class OrderFP
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
