namespace BrireTo.Order.Page_Base.OrderPrint
{
    public partial class PrintModel
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
