// Stand-in for the outside library AjaxControlToolkit (tab controls): a container whose TabPanel children are
// written directly inside it; only the panel at ActiveTabIndex is shown, the others render hidden.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    [ParseChildren(false), PersistChildren(true)]
    public class TabContainer : WebControl
    {
        public int ActiveTabIndex { get { return (int)(ViewState["ActiveTabIndex"] ?? 0); } set { ViewState["ActiveTabIndex"] = value; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        internal bool IsActive(TabPanel panel)
        {
            int i = 0;
            foreach (Control c in Controls)
            {
                if (c == panel) return i == ActiveTabIndex;
                if (c is TabPanel) i++;
            }
            return false;
        }
    }

    [ParseChildren(false), PersistChildren(true)]
    public class TabPanel : WebControl
    {
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            var owner = Parent as TabContainer;
            if (owner != null && !owner.IsActive(this)) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            base.AddAttributesToRender(writer);
        }
    }
}
