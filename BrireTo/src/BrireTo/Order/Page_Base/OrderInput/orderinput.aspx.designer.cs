namespace BrireTo.Order.Page_Base.OrderInput
{
    public partial class OrderInput
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Label1;
    }
}
