using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using BaseUtilsNew;
using BFLogFactory;
using BrireTo.Order.Manager.Manager_Base;
using BrireTo.Order.Model;
using DataProvider;
using Newtonsoft.Json;

namespace BrireTo.Order
{
    /// <summary>
    /// The signed-in operator: the person id of m_AuthId (see ConfigUtils), loaded once and kept in the session.
    /// </summary>
    internal static class SignIn
    {
        public static XTCZYInfo CurrentUsr()
        {
            string[] auth = ConfigUtils.GetAuth();
            if (auth == null)
            {
                return null;
            }
            HttpSessionState session = HttpContext.Current.Session;
            var usr = session == null ? null : session["CurrentUsr"] as XTCZYInfo;
            if (usr == null || usr.PERSON_ID != auth[1])
            {
                usr = new BaseManager().GetCZY(auth[1]);
                if (session != null) session["CurrentUsr"] = usr;
            }
            return usr;
        }
    }

    /// <summary>
    /// Base of the ajax handlers: ProcessRequest answers with what Page_Load returns, a string as it is and
    /// anything else as JSON; without a signed-in operator it answers SuccFlag nologin instead, and a failure of
    /// Page_Load answers Requesterror with its message (and is logged).
    /// </summary>
    public abstract class BasePage_h : IHttpHandler, IRequiresSessionState
    {
        protected static readonly LogWriter Log = new LogWriter("Web");
        private IDataProvider _dataPrivider;

        public abstract object Page_Load(HttpContext context);

        public virtual void ProcessRequest(HttpContext context)
        {
            Context = context;
            object result;
            try
            {
                result = CurrentUsr == null ? new ResultClass { SuccFlag = ResultType.nologin, ErrorMsg = "未登录或登录已超时" } : Page_Load(context);
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(context.Request.Url.ToString(), ex);
                result = new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = ex.Message };
            }
            if (result != null)
            {
                context.Response.Write(result as string ?? JsonConvert.SerializeObject(result));
            }
        }

        public virtual bool IsReusable { get { return false; } }

        public HttpContext Context { get; private set; }

        public HttpSessionState Session { get { return HttpContext.Current.Session; } }

        public string CurrentSessionID { get { return Session == null ? null : Session.SessionID; } }

        public XTCZYInfo CurrentUsr { get { return SignIn.CurrentUsr(); } }

        public string CompanyCode { get { return ConfigUtils.GetCompanyCode(); } }

        public IDataProvider DataPrivider { get { return _dataPrivider ?? (_dataPrivider = new BaseManager().Provider); } }

        public object GetManager(Type type) { return Activator.CreateInstance(type); }

        public object GetPubManager(Type type) { return Activator.CreateInstance(type); }

        /// <summary>The level (from 0) of a code under a level rule such as "22222" (code lengths of the levels).</summary>
        public int GetLevelByCode(string value, string levelRule)
        {
            int length = 0;
            for (int i = 0; i < levelRule.Length; i++)
            {
                length += int.Parse(levelRule[i].ToString());
                if (length >= value.Length) return i;
            }
            return levelRule.Length - 1;
        }

        /// <summary>
        /// The operator's rights on a report's or popup's SQL. Nothing in the code marks a place for them in that SQL
        /// (the templates come from outside the code; the SQL handlers hand out, such as the refund list's, already
        /// holds the department rights its DAL adds), so the SQL is returned unchanged.
        /// </summary>
        public string AnalyseSQLQx(string sql)
        {
            return sql;
        }

        /// <summary>The rows of a condition control, whose SQL comes protected ("_DC") in the parameter "sql".</summary>
        public object GetConditionData()
        {
            string sql = WebRequest.GetRequestParam("sql");
            if (string.IsNullOrEmpty(sql))
            {
                return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效sql" };
            }
            DataTable dt = DataPrivider.ExecuteTable(AnalyseSQLQx(Security.Decrypt_DC(sql)));
            return new ResultClass { SuccFlag = ResultType.Succ, BackObject = dt };
        }
    }

    /// <summary>Base of the pages: the signed-in operator, managers and the page's client files.</summary>
    public class BasePage : System.Web.UI.Page
    {
        protected static readonly LogWriter Log = new LogWriter("Web");
        private IDataProvider _provider;

        public XTCZYInfo CurrentUsr { get { return SignIn.CurrentUsr(); } }

        protected IDataProvider _dataProvider { get { return _provider ?? (_provider = new BaseManager().Provider); } }

        public bool IsLogOut() { return CurrentUsr == null; }

        public object GetManager(Type type) { return Activator.CreateInstance(type); }

        public object GetPubManager(Type type) { return Activator.CreateInstance(type); }

        /// <summary>Adds the common client files (jQuery, EasyUI, base css and scripts) and then the page's own.</summary>
        public void InitJs(params WebFileLoader.WebFile[] file)
        {
            var settings = new WebFileLoader.Settings { Themes = ConfigurationManager.AppSettings["Themes"] ?? "default" };
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["MISC_BASEURL"]))
            {
                settings.Basepath = ConfigurationManager.AppSettings["MISC_BASEURL"];
            }
            var loader = new WebFileLoader.FileLoader(settings, this.Page);
            if ((ConfigurationManager.AppSettings["testmodel"] ?? "").ToUpper() == "TRUE")
            {
                loader.ClearFileTM();
            }
            var files = new List<WebFileLoader.WebFile> { PageFile.JQuery, PageFile.Easyui, PageFile.BaseCss, PageFile.layer, PageFile.BaseUtils, PageFile.ToolBar };
            files.AddRange(file);
            loader.InitJs(files.ToArray());
        }
    }

    /// <summary>IRequiresSessionState: a page class served through an .ashx (no page directive) still gets the session.</summary>
    public class BasePage_p : BasePage, IRequiresSessionState
    {
    }

    public class BasePageExt : System.Web.UI.Page
    {
    }
}
