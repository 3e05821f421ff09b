// Stand-in for the report library's Stimulsoft.Report.Web: a viewer control that shows the plain document of
// its report (rendered when needed) at the given zoom, with a print button when asked for.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stimulsoft.Report.Web
{
    public class StiWebViewer : WebControl
    {
        public StiWebViewer() { Zoom = 100; }

        public StiReport Report { get; set; }
        public bool ShowParametersButton { get; set; }
        public bool ShowPrintButton { get; set; }
        public bool ShowSaveButton { get; set; }
        public int Zoom { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Report == null) return;
            if (!Report.IsRendered) Report.Render();
            if (ShowPrintButton) writer.Write("<div><input type=\"button\" value=\"打印\" onclick=\"window.print()\" /></div>");
            writer.Write("<div style=\"zoom:" + Zoom + "%\">" + Report.Html() + "</div>");
        }
    }
}
