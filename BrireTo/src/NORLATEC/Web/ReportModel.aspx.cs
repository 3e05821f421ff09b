/*
 * Renders a stored HTML report template inside this page. It resolves the template from the page
 * and dir query values under the dir's reporthtml folder, and serves a copy kept in a parallel
 * reporthtml_show folder. The first request for a template takes its sql="..." value, replaces
 * that text with its Encrypt_DC form and writes the result as the copy; later requests read the
 * copy directly. The template body goes into pageframe, and its title becomes the page title. Head
 * link and script tags not already in the header are appended, and hidden fields pass the SQL,
 * page URL, linked menu data and a postback flag to the client.
 */
using BrireTo.Order;
using BrireTo.Order.Manager;
using BrireTo.Order.Manager.Manager_Base;
using BrireTo.Order.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace NORLATEC.Web
{
    public partial class ReportModel : BrireTo.Order.BasePage
    {

        /// <summary>
        /// Holds the "page" query value. After InitPage it is the bare file name with ".htm" added,
        /// or the full source path when the show copy was just created.
        /// </summary>
        private string _page;

        /// <summary>
        /// Folder under the application root that holds reporthtml and reporthtml_show; an empty
        /// value becomes "Page_Base".
        /// </summary>
        private string _dir;

        /// <summary>
        /// When non-empty, this menu id's URL and caption are looked up and sent to the client as
        /// JSON.
        /// </summary>
        private string _linkMenuId;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Files are registered before InitPage, so the header may already list them when
            // InitPage compares the template's head tags against existing src and href values.
            this.InitJs(PageFile.JQuery, (WebFileLoader.WebFile)"/controls/jquery/linq.js", (WebFileLoader.WebFile)"/controls/Echarts/echarts.min.js",
                  PageFile.Easyui, PageFile.BaseCss, PageFile.layer, PageFile.BaseUtils,
                  PageFile.EasyuiExtension, PageFile.Print,
                  PageFile.ToolBar, PageFile.ReportModel, PageFile.FusionChart, (WebFileLoader.WebFile)"/controls/jquery/jquery.md5.js");
            // Logged-out users are sent to the site index before any template is read.
            if (this.IsLogOut())
            {
                Response.Redirect("~/index.html");
                return;
            }

            InitPage();
        }

        protected void InitPage()
        {
            // The menuname value is URI-decoded, then HTML-encoded when it becomes the title text;
            // an empty value leaves the markup title.
            string strPageName = Request["menuname"] == null ? "" : Request["menuname"].ToString();
            strPageName = Microsoft.JScript.GlobalObject.decodeURIComponent(strPageName);
            if (!string.IsNullOrEmpty(strPageName))
            {
                this.title.Text = HttpUtility.HtmlEncode(strPageName);
            }
            // A value with no slash is wrapped, so "app" becomes "/app/"; a value that already
            // contains a slash is kept as is.
            string projectName = ConfigurationManager.AppSettings["projectName"] == null ? "" : ConfigurationManager.AppSettings["projectName"].ToString();
            if (!string.IsNullOrEmpty(projectName) && projectName.Contains("/") == false)
            {
                projectName = "/" + projectName + "/";
            }
            // Template handling runs only on the first request; postbacks only set hf_flag to "0".
            if (!this.IsPostBack)
            {
                _page = Request.QueryString["page"] == null ? "" : Request["page"].ToString();
                _dir = Request.QueryString["dir"] == null ? "" : Request["dir"].ToString();
                _linkMenuId = Request.QueryString["linkMenuId"] == null ? "" : Request["linkMenuId"].ToString();
                if (!string.IsNullOrEmpty(_page))
                {
                    if (string.IsNullOrEmpty(_dir))
                    {
                        _dir = "Page_Base";
                    }
                    bool hasDir = false;
                    string strNewDir = string.Empty;
                    string _NewDir = string.Empty;
                    // Example: page "../sales/month" gives lastindex 8, _NewDir "sales" once "../"
                    // is removed, strNewDir "sales_show" and _page "month". A lone leading slash
                    // gives lastindex 0, so "/month" counts as having no folder.
                    var lastindex = this._page.LastIndexOf("/");
                    if (lastindex > 0)
                    {
                        hasDir = true;
                        _NewDir = this._page.Substring(0, lastindex);
                        _NewDir = _NewDir.Replace("../", "");
                        strNewDir = _NewDir + "_show";
                        this._page = this._page.Substring(lastindex + 1);
                    }
                    // Any name already containing ".htm", including ".html", is kept; "month"
                    // becomes "month.htm".
                    if (this._page.IndexOf(".htm") < 0) { this._page += ".htm"; }

                    string path = string.Empty;
                    string dirPath = string.Empty;
                    string paramUrlPath = string.Empty;
                    string pageUrl = string.Empty;
                    WebClient client = new WebClient();
                    client.Encoding = System.Text.Encoding.UTF8;
                    if (hasDir)
                    {
                        // With the example above, path is the app root plus
                        // "Page_Base/reporthtml/sales/" and dirPath is the app root plus
                        // "Page_Base/reporthtml_show/sales_show/".
                        path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/reporthtml/" + _NewDir + "/";
                        dirPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/reporthtml_show/" + strNewDir + "/";
                        // Throws a 404 HttpException unless both roots resolve inside the
                        // application root and each file resolves inside its own root. This check
                        // runs before any directory is created or file read.
                        EnsureReportPaths(System.Web.HttpContext.Current.Request.PhysicalApplicationPath, _dir, path + this._page, dirPath + this._page);
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }
                        paramUrlPath = dirPath + this._page;
                        pageUrl = "reporthtml_show/" + strNewDir + "/" + this._page;
                    }
                    else
                    {
                        path = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/reporthtml/";
                        dirPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + _dir + "/reporthtml_show/";
                        EnsureReportPaths(System.Web.HttpContext.Current.Request.PhysicalApplicationPath, _dir, path + this._page, dirPath + this._page);
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }
                        paramUrlPath = dirPath + this._page;
                        pageUrl = "reporthtml_show/" + this._page;
                    }
                    string consText = "";

                    // An existing show copy is used as it stands. Copies written by the branch
                    // below already hold the encrypted value, so the captured sql text is not
                    // encrypted again.
                    if (File.Exists(paramUrlPath))
                    {
                        this.hid_pageurl.Value = pageUrl;
                        consText = client.DownloadString(dirPath + this._page);
                        // The lookbehind captures the text after the first sql=" up to the next
                        // double quote; with no match, ToString yields an empty string.
                        hf_Sql.Value = Regex.Match(consText, @"(?<=sql="")[^""]+").ToString();
                    }
                    else
                    {
                        this._page = path + this._page;
                        consText = client.DownloadString(this._page);
                        string sqlStr = Regex.Match(consText, @"(?<=sql="")[^""]+").ToString();
                        if (!string.IsNullOrEmpty(sqlStr))
                        {
                            // Replace swaps every occurrence of the SQL text in the template, not
                            // only the attribute value, before the copy is saved.
                            string encodeStr = BaseUtilsNew.Security.Encrypt_DC(sqlStr);

                            hf_Sql.Value = encodeStr;

                            consText = consText.Replace(sqlStr, encodeStr);

                        }
                        else
                        {
                            hf_Sql.Value = string.Empty;
                        }

                        // Writes the altered template to the show path, so the next request for
                        // this page takes the branch above.
                        FileStream fs1 = new FileStream(paramUrlPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                        //获取文件操作对象
                        StreamWriter sw = new StreamWriter(fs1, System.Text.Encoding.UTF8);
                        //以行的形式写入信息
                        sw.WriteLine(consText);
                        //关闭对象
                        sw.Close();

                        this.hid_pageurl.Value = pageUrl;
                    }

                    // Only the first returned row's URL and CAPTION are used; a null or empty
                    // table leaves hf_LinkMenuInfo unset.
                    if (!string.IsNullOrEmpty(this._linkMenuId))
                    {
                        BFPUBManager bFPUBManager = (BFPUBManager)this.GetPubManager(typeof(BFPUBManager));
                        DataTable urlDT = bFPUBManager.GetMenuData(this._linkMenuId);
                        if (urlDT != null && urlDT.Rows.Count > 0)
                        {
                            var sysmenu = new
                            {
                                Path = this._linkMenuId,
                                Url = urlDT.Rows[0]["URL"].ToString(),
                                Caption = urlDT.Rows[0]["CAPTION"].ToString()
                            };
                            hf_LinkMenuInfo.Value = Newtonsoft.Json.JsonConvert.SerializeObject(sysmenu);
                        }
                    }
                    HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
                    htmlDoc.LoadHtml(consText);
                    HtmlAgilityPack.HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("html/body");

                    // The whole body markup, including any inline scripts in it, becomes the
                    // content of pageframe.
                    pageframe.InnerHtml = body.InnerHtml;

                    //处理title 
                    var titles = htmlDoc.DocumentNode.SelectNodes("html/head/title");

                    // An empty template title keeps the header title already in place.
                    if (titles != null && titles.Count > 0)
                    {
                        string title = titles[0].InnerText;
                        //等于空的话显示默认内容
                        if (!string.IsNullOrEmpty(title))
                        {
                            this.Page.Header.Title = title;
                        }
                    }

                    //处理css和js js重复的不引用
                    var links = htmlDoc.DocumentNode.SelectNodes("html/head/link");

                    // Collects the lowercased href and src values of header children that are
                    // HtmlGenericControl link or script tags; other control types, such as
                    // Literals, are not examined.
                    var exsitControls = this.Page.Header.Controls;
                    List<string> existFiles = new List<string>();
                    if (exsitControls != null && exsitControls.Count > 0)
                    {
                        foreach (var control in exsitControls)
                        {
                            var head = control as HtmlGenericControl;
                            if (head != null)
                            {

                                if (head.TagName.ToLower() == "link")
                                {
                                    if (!string.IsNullOrEmpty(head.Attributes["href"]))
                                    {
                                        existFiles.Add(head.Attributes["href"].ToLower());
                                    }
                                }
                                if (head.TagName.ToLower() == "script")
                                {
                                    if (!string.IsNullOrEmpty(head.Attributes["src"]))
                                    {
                                        existFiles.Add(head.Attributes["src"].ToLower());
                                    }
                                }
                            }
                        }
                    }
                    if (links != null && links.Count > 0)
                    {
                        foreach (var link in links)
                        {
                            System.Web.UI.WebControls.Literal literal = new System.Web.UI.WebControls.Literal();
                            if (link.Attributes["href"] != null && !string.IsNullOrEmpty(link.Attributes["href"].Value))
                            {
                                if (link.Attributes["href"] != null && !string.IsNullOrEmpty(link.Attributes["href"].Value))
                                {
                                    // A template href is skipped when any collected path contains
                                    // it as a substring, ignoring case; for example "css/a.css"
                                    // matches "/app/css/a.css".
                                    if (!string.IsNullOrEmpty(existFiles.Find(o => o.IndexOf(link.Attributes["href"].Value.ToLower()) >= 0)))
                                    {
                                        continue;
                                    }
                                    // Other hrefs are lowercased and prefixed with the application
                                    // path, then doubled slashes collapse. With ApplicationPath
                                    // "/" and href "/css/A.css", the joined "//css/a.css" becomes
                                    // "/css/a.css".
                                    link.Attributes["href"].Value = (HttpContext.Current.Request.ApplicationPath + link.Attributes["href"].Value.ToLower()).Replace("////", "/").Replace("//", "/");
                                }
                            }
                            // Link tags without an href are still added, unchanged.
                            literal.Text = link.OuterHtml;
                            this.Page.Header.Controls.Add(literal);
                        }
                    }

                    //处理js
                    var scripts = htmlDoc.DocumentNode.SelectNodes("html/head/script");
                    {
                        if (scripts != null && scripts.Count > 0)
                        {
                            foreach (var script in scripts)
                            {
                                if (script.Attributes["src"] != null && !string.IsNullOrEmpty(script.Attributes["src"].Value))
                                {
                                    // Scripts get the same substring check and path rewrite as
                                    // links. Inline scripts without a src are added unchanged.
                                    if (!string.IsNullOrEmpty(existFiles.Find(o => o.IndexOf(script.Attributes["src"].Value.ToLower()) >= 0)))
                                    {
                                        continue;
                                    }
                                    script.Attributes["src"].Value = (HttpContext.Current.Request.ApplicationPath + script.Attributes["src"].Value.ToLower()).Replace("////", "/").Replace("//", "/");
                                }

                                System.Web.UI.WebControls.Literal literal = new System.Web.UI.WebControls.Literal();
                                literal.Text = script.OuterHtml;
                                this.Page.Header.Controls.Add(literal);
                            }
                        }
                    }
                }

                // Set to "1" on every first load, even when no page value was given.
                this.hf_flag.Value = "1";
            }
            else
            {
                this.hf_flag.Value = "0";
            }

        }

        /// <summary>
        /// Builds the two report roots from the same appRoot and dir that the caller used. All four
        /// containment checks must pass, so a dir or page value containing ".." cannot reach files
        /// outside these folders.
        /// </summary>
        private static void EnsureReportPaths(string appRoot, string dir, string sourceFile, string showFile)
        {
            string reportRoot = appRoot + dir + "/reporthtml/";
            string showRoot = appRoot + dir + "/reporthtml_show/";
            if (!IsUnder(appRoot, reportRoot) || !IsUnder(appRoot, showRoot)
                || !IsUnder(reportRoot, sourceFile) || !IsUnder(showRoot, showFile))
            {
                throw new HttpException(404, "Not Found");
            }
        }

        private static bool IsUnder(string baseDir, string candidate)
        {
            // GetFullPath resolves ".." segments. The base gets exactly one trailing separator, so
            // a sibling such as "reporthtml_show" does not count as being under "reporthtml", and
            // the comparison ignores case.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public void InitJs(params WebFileLoader.WebFile[] file)
        {
            // Themes falls back to "default" when the setting is absent. MISC_BASEURL replaces the
            // loader's base path only when non-empty.
            var settings = new WebFileLoader.Settings
            {
                Themes = (ConfigurationManager.AppSettings["Themes"] == null ? "default" : ConfigurationManager.AppSettings["Themes"].ToString())
            };
            string IncludeBasePath = ConfigurationManager.AppSettings["MISC_BASEURL"] == null ? "" : ConfigurationManager.AppSettings["MISC_BASEURL"].ToString();
            if (!string.IsNullOrEmpty(IncludeBasePath))
            {
                settings.Basepath = IncludeBasePath;
            }
            WebFileLoader.FileLoader base_ = new WebFileLoader.FileLoader(settings, this.Page);
            // When testmodel equals "TRUE" in any letter case, ClearFileTM runs before the files
            // are registered.
            if (ConfigurationManager.AppSettings["testmodel"].ToUpper() == "TRUE")
            {
                base_.ClearFileTM();
            }
            base_.InitJs(file);
        }
        /// <summary>
        /// hf_Sql carries the sql value from the show copy, hid_pageurl the copy's relative URL,
        /// hf_LinkMenuInfo the menu JSON, and pageframe receives the template body.
        /// </summary>
        protected HtmlTitle title;
        protected HtmlForm form2;
        protected HiddenField hf_flag;
        protected HiddenField hf_Sql;
        protected HiddenField hf_Col;
        protected HiddenField hf_LinkMenuInfo;
        protected HiddenField hf_ReturnField;
        protected HiddenField hf_CheckState;
        protected HiddenField hf_ReturnList;
        protected HiddenField hf_DataSourceKey;
        protected HiddenField hf_params;
        protected HiddenField hid_pageurl;
        protected HtmlGenericControl pageframe;
    }
}
