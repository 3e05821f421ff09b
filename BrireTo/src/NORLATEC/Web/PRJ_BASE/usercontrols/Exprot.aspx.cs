/*
 * Delivers a spreadsheet that other code has placed in the session under "fileExport". With
 * op=exp, Page_Load marks the response as non-cacheable, and fileExport sends the stored
 * MemoryStream as an .xls attachment. The session entry is then cleared, so each stored file can
 * be downloaded once.
 */
using BaseUtilsNew;
using System;
using System.Web;

namespace NORLATEC.Web.PRJ_BASE.usercontrols
{
    public partial class Exprot : BrireTo.Order.BasePage_p
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            lock (this)
            {
                string opParam = Request.QueryString["op"] == null ? "" : Request.QueryString["op"].ToString();

                string title = Request.QueryString["title"] == null ? "" : Request.QueryString["title"].ToString();

                Response.BufferOutput = true;
                Response.Cache.SetExpires(DateTime.Now.AddMilliseconds(-1));
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.AppendHeader("Pragma", "No-Cache");

                if (opParam == "exp")
                {
                    fileExport(title);
                }
            }
        }

        public void fileExport(string title)
        {
            // When no stream is stored, nothing is written and the page renders normally.
            System.IO.MemoryStream stream = HttpContext.Current.Session["fileExport"] as System.IO.MemoryStream;
            if (stream == null)
            {
                return;
            }

            Response.Clear();
            Response.Buffer = true;
            Response.Charset = "utf-8";
            if (!string.IsNullOrEmpty(title))
            {
                // The name is the title plus ".xls", UTF-8 bytes URL-encoded; an empty title falls
                // back to a fixed default name.
                Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(title + ".xls")));
            }
            else
            {
                Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes("导出模板.xls")));
            }

            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/ms-excel";//设置输出文件类型为excel文件。
            Response.BinaryWrite(stream.ToArray());
            // Clearing the entry means a repeated request finds no stream and returns without a
            // download.
            HttpContext.Current.Session["fileExport"] = null;
            // Response.End stops page processing, so only the file bytes are sent; in ASP.NET it
            // raises ThreadAbortException to do so.
            Response.End();
        }
    }
}
