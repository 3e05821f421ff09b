namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderList
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
