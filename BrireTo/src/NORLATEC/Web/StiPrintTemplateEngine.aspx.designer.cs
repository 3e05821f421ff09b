namespace NORLATEC.Web
{
    public partial class StiPrintTemplateEngine
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Stimulsoft.Report.Web.StiWebViewer StiWebViewer1;
    }
}
