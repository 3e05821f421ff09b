namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderList_SWK
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
