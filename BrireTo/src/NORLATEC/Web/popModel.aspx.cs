/*
 * Builds a pop-up page around a copy of an .htm template. Page_Load copies the PopModelType and
 * PopModelMaxCount app settings into hidden fields, registers the pop-up scripts and calls
 * InitPage. On the first load with a page parameter, InitPage picks a source template. When no
 * copy exists yet in the dir's pophtml_show folder, it writes one in which the sql="..." value is
 * replaced by its Security.Encrypt_DC form, and, under a non-root application path, script and
 * link URLs are prefixed with that path. Later loads reuse the copy. hid_pageurl gets the copy's
 * URL, hf_Sql the encrypted text, and hf_flag 1 on first load or 0 on postback.
 */
using System;
using BaseUtilsNew;
using NORLATEC.Web;
using BrireTo.Order;
using Microsoft.JScript;

namespace NORLATEC.Web
{
    public class popModel : BasePage_p
    {
        private string _single;
        /// <summary>
        /// Starts as the requested template name and is later rewritten to a bare file name or a
        /// full source path.
        /// </summary>
        private string _page;
        private string _dir;

        protected System.Web.UI.HtmlControls.HtmlTitle title;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.HiddenField hf_flag;
        protected System.Web.UI.WebControls.HiddenField hf_Sql;
        protected System.Web.UI.WebControls.HiddenField hf_Col;
        protected System.Web.UI.WebControls.HiddenField hf_ReturnField;
        protected System.Web.UI.WebControls.HiddenField hf_CheckState;
        protected System.Web.UI.WebControls.HiddenField hf_DataSourceKey;
        protected System.Web.UI.WebControls.HiddenField hf_params;
        protected System.Web.UI.WebControls.HiddenField hid_pageurl;
        protected System.Web.UI.WebControls.HiddenField hf_selectAllModel;
        protected System.Web.UI.WebControls.HiddenField hf_selectAllCountModel;

        protected void Page_Load(object sender, EventArgs e)
        {
            // AppSettings gives null for a missing key, so the defaults "0" and "1000" apply then.
            hf_selectAllModel.Value = System.Configuration.ConfigurationManager.AppSettings["PopModelType"] == null ? "0" : System.Configuration.ConfigurationManager.AppSettings["PopModelType"].ToString();
            hf_selectAllCountModel.Value = System.Configuration.ConfigurationManager.AppSettings["PopModelMaxCount"] == null ? "1000" : System.Configuration.ConfigurationManager.AppSettings["PopModelMaxCount"].ToString();

            InitJs(PageFile.PopModel, PageFile.jquery_plugin_pop);
            InitPage();
        }

        protected void InitPage()
        {
            string urltitle = Request["title"] == null ? "" : Request["title"].ToString();

            // The title is URI-decoded first and then HtmlEncoded below, so the decoded text is
            // shown as literal text rather than markup.
            urltitle = GlobalObject.decodeURIComponent(urltitle);

            title.Text = System.Web.HttpUtility.HtmlEncode(urltitle);

            _single = Request.QueryString["single"] == null ? "true" : Request.QueryString["single"];

            if (!IsPostBack)
            {
                _page = Request.QueryString["page"] == null ? "" : Request["page"].ToString();
                _dir = Request.QueryString["dir"] == null ? "" : Request["dir"].ToString();
                if (!string.IsNullOrEmpty(_page))
                {
                    // ".htm" is added only when it appears nowhere in the name: "user" becomes
                    // "user.htm", while "a.html" is left as is.
                    if (_page.IndexOf(".htm") < 0)
                    {
                        _page += ".htm";
                    }

                    if (string.IsNullOrEmpty(_dir))
                    {
                        _dir = "Page_Base";
                    }

                    // DownloadString is given physical file paths below, so it reads local files,
                    // decoded as UTF-8.
                    System.Net.WebClient wc = new System.Net.WebClient();
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string dirpath;
                    string destpath;
                    //单表弹窗
                    if (_page.IndexOf("/") >= 0)
                    {
                        // A page with a slash names its source folder relative to the application
                        // root. With page Order/pop/user and no dir, the source is
                        // <root>Order/pop/user.htm and the copy is
                        // <root>Page_Base/pophtml_show/user.htm, served at
                        // <appPath>/Page_Base/pophtml_show/user.htm.
                        dirpath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _page.Substring(0, _page.LastIndexOf("/") + 1);
                        destpath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/pophtml_show/";
                        // The source folder, the copy folder and the copy file must resolve under
                        // the application root or the copy folder, or the request ends with HTTP
                        // 400 before anything is created.
                        if (!IsUnder(dirpath, System.Web.HttpContext.Current.Request.PhysicalApplicationPath) || !IsUnder(destpath, System.Web.HttpContext.Current.Request.PhysicalApplicationPath) || !IsUnder(destpath + _page.Substring(_page.LastIndexOf("/") + 1), destpath))
                        {
                            throw new System.Web.HttpException(400, "Bad Request");
                        }

                        if (!System.IO.Directory.Exists(destpath))
                        {
                            System.IO.Directory.CreateDirectory(destpath);
                        }
                        string destSinglePath = destpath + _page.Substring(_page.LastIndexOf("/") + 1);
                        _page = _page.Substring(_page.LastIndexOf("/") + 1);
                        string urlpath = System.Web.HttpContext.Current.Request.ApplicationPath + "/" + _dir + "/pophtml_show/" + _page;
                        // Collapsing "//" handles a root application path of "/", which would
                        // otherwise give "//Page_Base/...".
                        urlpath = urlpath.Replace("//", "/");
                        string filecontent = "";
                        // An existing copy is reused as is. Its sql attribute was already replaced
                        // when it was written, so hf_Sql gets the encrypted text. The regex takes
                        // everything after the first sql=" up to the next quote.
                        if (System.IO.File.Exists(destSinglePath))
                        {
                            hid_pageurl.Value = urlpath;
                            filecontent = wc.DownloadString(destpath + _page);

                            hf_Sql.Value = System.Text.RegularExpressions.Regex.Match(filecontent, "(?<=sql=\")[^\"]+").ToString();
                        }
                        else
                        {
                            _page = dirpath + _page;
                            filecontent = wc.DownloadString(_page);

                            string sql = System.Text.RegularExpressions.Regex.Match(filecontent, "(?<=sql=\")[^\"]+").ToString();
                            if (!string.IsNullOrEmpty(sql))
                            {
                                // Replace swaps every occurrence of the sql text in the file, not
                                // only the one inside the attribute.
                                string enSql = BaseUtilsNew.Security.Encrypt_DC(sql);
                                hf_Sql.Value = enSql;

                                filecontent = filecontent.Replace(sql, enSql);
                            }
                            else
                            {
                                hf_Sql.Value = string.Empty;
                            }


                            // Under an application path such as /app, each script src such as
                            // /js/a.js becomes /app/js/a.js, with any doubled slash collapsed.
                            // Each value is replaced everywhere it occurs in the file, and link
                            // hrefs are handled the same way below.
                            if (System.Web.HttpContext.Current.Request.ApplicationPath != "/")
                            {
                                System.Text.RegularExpressions.MatchCollection collection = System.Text.RegularExpressions.Regex.Matches(filecontent, "(?<=script .*?src=\")[^\"]+");
                                foreach (System.Text.RegularExpressions.Match item in collection)
                                {

                                    filecontent = filecontent.Replace(item.Value, (System.Web.HttpContext.Current.Request.ApplicationPath + item.Value).Replace("//", "/"));

                                }

                                System.Text.RegularExpressions.MatchCollection collection2 = System.Text.RegularExpressions.Regex.Matches(filecontent, "(?<=link .*?href=\")[^\"]+");
                                foreach (System.Text.RegularExpressions.Match item in collection2)
                                {

                                    filecontent = filecontent.Replace(item.Value, (System.Web.HttpContext.Current.Request.ApplicationPath + item.Value).Replace("//", "/"));

                                }
                            }

                            // This runs only when the copy did not exist at the check above, so
                            // OpenOrCreate writes a new file. Closing the writer also closes the
                            // FileStream, and Encoding.UTF8 writes a byte-order mark first.
                            System.IO.FileStream fs = new System.IO.FileStream(destSinglePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);

                            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
                            //开始写入
                            sw.WriteLine(filecontent);
                            //关闭流
                            sw.Close();


                            hid_pageurl.Value = urlpath;
                        }

                    }
                    else
                    {
                        // A bare page name is read from the dir's pophtml folder: page user with
                        // no dir copies <root>Page_Base/pophtml/user.htm to
                        // <root>Page_Base/pophtml_show/user.htm.
                        dirpath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/pophtml/";
                        destpath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/pophtml_show/";
                        // The copy folder must resolve under the application root and the copy
                        // file under the copy folder, or the request ends with HTTP 400.
                        if (!IsUnder(destpath, System.Web.HttpContext.Current.Request.PhysicalApplicationPath) || !IsUnder(destpath + _page, destpath))
                        {
                            throw new System.Web.HttpException(400, "Bad Request");
                        }

                        if (!System.IO.Directory.Exists(destpath))
                        {
                            System.IO.Directory.CreateDirectory(destpath);
                        }

                        string destPageFullName = destpath + _page;

                        string urlpath = System.Web.HttpContext.Current.Request.ApplicationPath + "/" + _dir + "/pophtml_show/" + _page;
                        urlpath = urlpath.Replace("//", "/");
                        if (System.IO.File.Exists(destPageFullName))
                        {
                            hid_pageurl.Value = urlpath;

                            // As in the slash branch, the cached copy already holds the encrypted
                            // sql.
                            string filecontent = wc.DownloadString(destpath + _page);

                            hf_Sql.Value = System.Text.RegularExpressions.Regex.Match(filecontent, "(?<=sql=\")[^\"]+").ToString();
                        }
                        else
                        {
                            _page = dirpath + _page;
                            string filecontent = wc.DownloadString(_page);


                            string sql = System.Text.RegularExpressions.Regex.Match(filecontent, "(?<=sql=\")[^\"]+").ToString();
                            if (!string.IsNullOrEmpty(sql))
                            {
                                string enSql = BaseUtilsNew.Security.Encrypt_DC(sql);

                                hf_Sql.Value = enSql;
                                filecontent = filecontent.Replace(sql, enSql);
                            }
                            else
                            {
                                hf_Sql.Value = string.Empty;
                            }

                            if (System.Web.HttpContext.Current.Request.ApplicationPath != "/")
                            {
                                System.Text.RegularExpressions.MatchCollection collection = System.Text.RegularExpressions.Regex.Matches(filecontent, "(?<=script .*?src=\")[^\"]+");
                                // Unlike the slash branch, script URLs that contain :// or start
                                // with // are left alone. Matches are edited by their stored Index
                                // from last to first, so each splice lengthens only text after the
                                // earlier matches and their positions stay valid.
                                for (int i = collection.Count - 1; i >= 0; i--)
                                {
                                    System.Text.RegularExpressions.Match item = collection[i];
                                    if (item.Value.Contains("://") || item.Value.StartsWith("//")) continue;
                                    // With appPath /app and src /js/a.js at index 40, the text
                                    // from index 40 becomes /app/js/a.js and everything after it
                                    // moves 4 characters right.
                                    filecontent = filecontent.Substring(0, item.Index) + (System.Web.HttpContext.Current.Request.ApplicationPath + item.Value).Replace("//", "/") + filecontent.Substring(item.Index + item.Length);

                                }

                                System.Text.RegularExpressions.MatchCollection collection2 = System.Text.RegularExpressions.Regex.Matches(filecontent, "(?<=link .*?href=\")[^\"]+");
                                // Link hrefs here are still replaced by value everywhere in the
                                // file, with no check for absolute URLs.
                                foreach (System.Text.RegularExpressions.Match item in collection2)
                                {

                                    filecontent = filecontent.Replace(item.Value, (System.Web.HttpContext.Current.Request.ApplicationPath + item.Value).Replace("//", "/"));

                                }
                            }

                            System.IO.FileStream fs = new System.IO.FileStream(destPageFullName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
                            //开始写入
                            sw.WriteLine(filecontent);
                            //关闭流
                            sw.Close();


                            hid_pageurl.Value = urlpath;
                        }
                    }
                }

                // The return skips the line below, so hf_flag reads 1 on every first load, whether
                // or not a page was given.
                hf_flag.Value = "1";
                return;
            }

            // Postbacks skip all template work and only set the flag.
            hf_flag.Value = "0";
        }

        /// <summary>
        /// Both paths go through GetFullPath, so .. segments are resolved before a case-insensitive
        /// prefix comparison. With root D:\web\, the path D:\web\Page_Base\..\..\x resolves to D:\x
        /// and is refused.
        /// </summary>
        private static bool IsUnder(string path, string root)
        {
            string fullRoot = System.IO.Path.GetFullPath(root);
            return System.IO.Path.GetFullPath(path).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }

    }
}
