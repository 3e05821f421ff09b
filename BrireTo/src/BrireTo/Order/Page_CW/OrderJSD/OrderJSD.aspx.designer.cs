namespace BrireTo.Order.Page_CW.OrderJSD
{
    public partial class OrderJSD
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_qr;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_sh;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_dy;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_dy_zb;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_cx;
    }
}
