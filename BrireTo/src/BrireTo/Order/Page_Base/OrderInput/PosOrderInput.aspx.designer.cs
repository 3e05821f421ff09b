namespace BrireTo.Order.Page_Base.OrderInput
{
    public partial class PosOrderInput
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
