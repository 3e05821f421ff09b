namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderList_XNK
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
