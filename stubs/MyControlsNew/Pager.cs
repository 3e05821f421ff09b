// Stand-in for the outside control library MyControlsNew: a pager that renders page links (0-based pages)
// and raises PageIndexChanging on the postback of a link.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MyControlsNew
{
    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(int newPageIndex) { NewPageIndex = newPageIndex; }
        public int NewPageIndex { get; private set; }
    }

    public class Pager : WebControl, IPostBackEventHandler
    {
        public event EventHandler<PageEventArgs> PageIndexChanging;

        public int ItemCount { get { return (int)(ViewState["ItemCount"] ?? 0); } set { ViewState["ItemCount"] = value; } }
        public int PageIndex { get { return (int)(ViewState["PageIndex"] ?? 0); } set { ViewState["PageIndex"] = value; } }
        public int PageSize { get { return (int)(ViewState["PageSize"] ?? 10); } set { ViewState["PageSize"] = value; } }

        public void RaisePostBackEvent(string eventArgument)
        {
            int index;
            if (int.TryParse(eventArgument, out index) && PageIndexChanging != null)
                PageIndexChanging(this, new PageEventArgs(index));
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int pages = Math.Max(1, (ItemCount + PageSize - 1) / PageSize);
            writer.Write(string.Format("共 {0} 条 第 {1}/{2} 页 ", ItemCount, PageIndex + 1, pages));
            Link(writer, "首页", 0, pages);
            Link(writer, "上一页", PageIndex - 1, pages);
            Link(writer, "下一页", PageIndex + 1, pages);
            Link(writer, "末页", pages - 1, pages);
        }

        private void Link(HtmlTextWriter writer, string text, int index, int pages)
        {
            if (index < 0 || index >= pages || index == PageIndex) { writer.Write(text + " "); return; }
            writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, index.ToString()));
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(text);
            writer.RenderEndTag();
            writer.Write(" ");
        }
    }
}
