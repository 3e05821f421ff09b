namespace BrireTo.Order.Page_Base.OrderItem
{
    public partial class OrderItem_SWK
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlInputText lblJf;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_YHQ;

        protected global::System.Web.UI.HtmlControls.HtmlInputText tb_pjh;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_Content;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_tip;
    }
}
