namespace BrireTo.Order.Page_Base.FKFS
{
    public partial class Define_FKFS
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
