namespace BrireTo.Order.Page_Base.OrderKdChange
{
    public partial class OrderKdChange
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
