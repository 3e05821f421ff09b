namespace BrireTo.Order.Page_Base.FKFS
{
    public partial class Srch_B2C_FKFS
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
