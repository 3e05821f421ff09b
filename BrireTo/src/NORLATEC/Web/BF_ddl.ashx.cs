/*
 * Answers lookup requests for shared pickers and drop-downs. Page_Load maps the type parameter to
 * one of five methods. Each method reads its own request parameters, asks a BLL or manager object
 * that it creates per call, and returns either a ResultClass or, for the staff list, a bare object
 * with total and rows. The store list is limited to CurrentUsr.PERSON_ID. The generic SQL path
 * URL-decodes and decrypts the sql parameter, turns marker characters back into quotes and angle
 * brackets, and runs the resulting text. No state is kept between requests.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BaseUtilsNew;
using NORLATEC.Web;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order;
using System.Text.RegularExpressions;
using BrireTo.Order.Manager.Manager_Base;

namespace NORLATEC.Web
{
    /// <summary>
    /// ddl 的摘要说明
    /// </summary>
    public class BF_ddl : BasePage_h, IHttpHandler, IRequiresSessionState
    {
        public override object Page_Load(HttpContext context)
        {
            // A missing type becomes an empty string, so it reaches the Requesterror result
            // instead of failing in the switch.
            string type = WebRequest.GetRequestParam("type") == null ? "" : WebRequest.GetRequestParam("type");
            switch (type)
            {
                case "getfd": return getfd(); //获取分店
                case "getryxx": return getryxx();//获取人员信息
                case "getsqldata": return GetSqlData(); //通用SQL执行语句
                case "getcompany": return getcompany();//获取物流公司信息
                case "getphcompany": return getphcompany();
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        //获取配送方式
        public object getcompany()
        {
            string yxbj = WebRequest.GetRequestParam("yxbj");
            B2C_CARRYCOMPANYInfo info = new B2C_CARRYCOMPANYInfo();
            info.YXBJ = yxbj;
            CarryBLL bill = new CarryBLL();
            List<B2C_CARRYCOMPANYInfo> list = bill.GetCarryCompanyList(info);
            ResultClass rt = new ResultClass();
            try
            {
                if (list.Count > 0)
                {
                    rt.SuccFlag = 0;
                    rt.BackObject = list;
                }
                else
                {
                    rt.SuccFlag = -1;
                    rt.ErrorMsg = "未获取到信息";
                }
            }
            catch (Exception ex)
            {
                rt.SuccFlag = -1;
                rt.ErrorMsg = ex.Message;
            }
            return rt;
        }

        public object getryxx()
        {
            // Paging defaults to page 1 with 10 rows. Text that is not numeric in page or rows
            // makes the int.Parse calls below throw.
            string page = String.IsNullOrEmpty(WebRequest.GetRequestParam("page")) ? "1" : WebRequest.GetRequestParam("page");
            string rows = String.IsNullOrEmpty(WebRequest.GetRequestParam("rows")) ? "10" : WebRequest.GetRequestParam("rows");
            string key = String.IsNullOrEmpty(WebRequest.GetRequestParam("key")) ? "" : WebRequest.GetRequestParam("key");
            string bm = String.IsNullOrEmpty(WebRequest.GetRequestParam("bm")) ? "" : WebRequest.GetRequestParam("bm");
            string id = String.IsNullOrEmpty(WebRequest.GetRequestParam("id")) ? "" : WebRequest.GetRequestParam("id");
            string rydm = String.IsNullOrEmpty(WebRequest.GetRequestParam("rydm")) ? "" : WebRequest.GetRequestParam("rydm");
            string work_type = String.IsNullOrEmpty(WebRequest.GetRequestParam("work_type")) ? "" : WebRequest.GetRequestParam("work_type");
            // The key is URL-decoded again here, on top of any decoding that happened when the
            // parameter was read.
            key = Convert.ToString(HttpUtility.UrlDecode(key));
            //检测是否为会员ID
            jxcManager objManager = (jxcManager)GetManager(typeof(jxcManager));
            int count = 0;
            DataTable dt = null;
            // An all-digit key such as 1024 goes into the fourth argument with id and rydm
            // blanked. Any other key, such as a name, goes into the fifth argument, with id and
            // rydm passed as given. An empty key fails the pattern, because + needs at least one
            // digit.
            Regex reg = new Regex("^[0-9]+$");
            Match MyMatch = reg.Match(key);
            if (MyMatch.Success)
            {
                // The page number becomes a zero-based index, so page 1 is passed as 0.
                dt = objManager.GET_RYXX(int.Parse(rows), int.Parse(page) - 1, "", key, "", "", work_type, bm, out count);
            }
            else
            {
                dt = objManager.GET_RYXX(int.Parse(rows), int.Parse(page) - 1, id, rydm, key, "", work_type, bm, out count);
            }
            // This reply is not a ResultClass. It is an object with the total count from the out
            // parameter and the DataTable as rows.
            return new { total = count, rows = dt };
        }
        public object getphcompany()
        {
            string ptype = WebRequest.GetRequestParam("ptype");
            CarryBLL bll = new CarryBLL();
            ResultClass rt = new ResultClass();
            // Only a non-empty table sets SuccFlag and BackObject. With zero rows the newly built
            // ResultClass is returned unchanged, and a null table throws.
            DataTable dt = bll.getphcompany(ptype);
            if (dt.Rows.Count > 0)
            {
                rt.SuccFlag = 0;
                rt.BackObject = dt;
            }
            return rt;
        }
        //获取分店
        public object getfd()
        {
            JXCGLManager objJXCMag = (JXCGLManager)this.GetManager(typeof(JXCGLManager));
            DataTable dtFD = new DataTable();
            // The store list is limited to the logged-in user's ID. The empty table created on the
            // line above is simply replaced.
            dtFD = objJXCMag.Get_FDList(CurrentUsr.PERSON_ID);
            return new ResultClass { SuccFlag = 0, BackObject = dtFD };
        }

        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <returns></returns>
        public object GetSqlData()
        {
            string sql = string.IsNullOrEmpty(WebRequest.GetRequestParam("sql")) ? "" : WebRequest.GetRequestParam("sql");
            WYlibManager objManagerLib = (WYlibManager)GetManager(typeof(WYlibManager));
            DataTable dt = null;
            //前台传过来的sql东西EasyUI库会对其转码，我们再转换回来
            sql = HttpContext.Current.Server.UrlDecode(sql);
            sql = BaseUtilsNew.Security.Decrypt_DC(sql);
            //后台处理完后再为其加上单引号
            sql = sql.Replace("@", "'");
            // Only the entities for <, > and the apostrophe are turned back. Other entities such
            // as &amp; stay as they are.
            sql = sql.Replace("&lt;", "<");
            sql = sql.Replace("&gt;", ">");
            sql = sql.Replace("&#39;", "'");
            dt = objManagerLib.GetSqlData(sql);
            return new ResultClass { SuccFlag = 0, BackObject = dt };
        }

        public void ReturnJson(ResultClass result)
        {
            // Writes the serialized result straight to the current response. Page_Load does not
            // use this method and returns its objects instead.
            HttpContext.Current.Response.Write(JsonConvert.SerializeObject(result));
        }

    }
}
