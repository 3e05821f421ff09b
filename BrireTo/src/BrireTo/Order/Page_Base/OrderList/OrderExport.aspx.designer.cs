namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderExport
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
