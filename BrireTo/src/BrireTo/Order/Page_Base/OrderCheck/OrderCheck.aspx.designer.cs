namespace BrireTo.Order.Page_Base.OrderCheck
{
    public partial class OrderCheck
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
