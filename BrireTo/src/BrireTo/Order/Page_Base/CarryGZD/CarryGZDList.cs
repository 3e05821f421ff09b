/*
 * Serves carry records (B2C_CARRYGZDInfo) as JSON-ready objects, with the action chosen by the
 * "op" request parameter. CarryGZDList1 reads op in Page_Load, and ReturnInfoStr sends it either
 * to a filtered, paged list query or to the full carry table. Each branch works through its own
 * new CarryBLL. A failure inside a branch comes back as a ResultClass with SuccFlag -1 and the
 * exception text. CarryGZDList is the page itself and only registers its script file.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;


namespace BrireTo.Order.Page_Base.CarryGZD
{
    public class CarryGZDList1 : BasePage_h
    {
        /// <summary>
        /// Set on every Page_Load before dispatch; ReturnInfoStr reads its own parameter of the
        /// same name, which hides this field.
        /// </summary>
        string opType = "";

        public override object Page_Load(HttpContext context)
        {   
            opType = WebRequest.GetRequestParam("op");

          return ReturnInfoStr(opType);
        }

        private object ReturnInfoStr(string opType)
        {
            object ret = null;

            // Matching is exact and case-sensitive; any other op, a missing one included, gets a
            // Requesterror result.
            if (opType == "getcarrygzdlist")
            {
                ret = GetCarryGzdList();
            }
            else if (opType == "getcarrytable")
            {
                ret = GetCarryTable();
            }
            else
            {
                ret = new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "未知请求" };
            }

            return ret;
        }

        /// <summary>
        /// Builds a filtered page of records as an anonymous { total, rows } object rather than a
        /// ResultClass.
        /// </summary>
        public object GetCarryGzdList()
        {
            object ret = null;
            string jlbh = WebRequest.GetRequestParam("jlbh");
            string title = WebRequest.GetRequestParam("title");
            string status = WebRequest.GetRequestParam("status");
            string carryid = WebRequest.GetRequestParam("carryid");
            string hygpid = WebRequest.GetRequestParam("hygpid");
            string dqgrpid = WebRequest.GetRequestParam("dqgrpid");
            // The "...s" date values are copied onto the filter object below, while the matching
            // "...e" values travel as separate arguments to both BLL calls.
            string ksrqs = WebRequest.GetRequestParam("ksrqs");
            string ksrqe = WebRequest.GetRequestParam("ksrqe");
            string jsrqs = WebRequest.GetRequestParam("jsrqs");
            string jsrqe = WebRequest.GetRequestParam("jsrqe");
            string p = WebRequest.GetRequestParam("page");
            string rows = WebRequest.GetRequestParam("rows");

            int pageindex = 1;
            int pagesize = 15;

            // The client sends a 1-based page, made 0-based here: page "3" becomes index 2, and
            // missing page/rows default to page 1 and 15 rows. These conversions run before the
            // try, so a non-numeric value throws FormatException out of the method instead of
            // becoming a ResultClass.
            pageindex = Convert.ToInt32(string.IsNullOrEmpty(p) ? "1" : p);
            pageindex--;
            pagesize = Convert.ToInt32(string.IsNullOrEmpty(rows) ? "15" : rows);

            CarryBLL cb = new CarryBLL();
            try
            {
                int total = 0;
                DataTable dt = null;

                B2C_CARRYGZDInfo info = new B2C_CARRYGZDInfo();
                info.JLBH = jlbh;
                info.TITLE = title;
                info.STATUS = status;
                info.CARRYID = carryid;
                info.HYGPID = hygpid;
                info.DQGRPID = dqgrpid;
                info.KSRQ = ksrqs;
                info.JSRQ = jsrqs;

                // Counting first lets an empty result skip the page query; rows is then an empty
                // DataTable, so the reply keeps the { total, rows } shape.
                total = cb.GetCarryGzdCnt(info, ksrqe, jsrqe);

                if (total == 0)
                {
                    dt = new DataTable();
                }
                else
                {
                    dt = cb.GetCarrayGzTable(pagesize, pageindex, info, ksrqe, jsrqe);
                }

                ret = new { total = total, rows = dt };
            }
            catch (Exception ex)
            {
                ret = new ResultClass { SuccFlag = -1,ErrorMsg = ex.Message };
            }

            return ret;
        }

        /// <summary>
        /// Returns the whole carry table with both filters null; when it is null or has no rows,
        /// ret stays null, and an exception becomes SuccFlag -1.
        /// </summary>
        public object GetCarryTable()
        {
            object ret = null;
            CarryBLL cb = new CarryBLL();
            try
            {
                DataTable dt = cb.GetCarryTable(null, null);

                if (dt != null && dt.Rows.Count != 0)
                {
                    ret = dt;
                }

            }
            catch (Exception ex)
            {
                ret = new ResultClass { SuccFlag = -1,ErrorMsg =ex.Message };
            }
            return ret;
        }

       

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Page shell whose only work on load is registering its script files.
    /// </summary>
    public class CarryGZDList : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.OpenPage, "Page_Base/CarryGZD/CarryGZDList_j.js");
        }
    }
}
