/*
 * Serves HTTP requests for settlement records by reading the "op" request parameter and sending
 * each request to one handler method. Each method reads its own request parameters, calls
 * OrderJsdBLL and returns a paging object, a DataTable or a ResultClass to Page_Load's caller. The
 * list methods count matching rows first and fetch a page only when the count is nonzero. The
 * detail methods add a totals row to the table they fetch. The write operations check the current
 * user's permission through EnableMsgItem, then check the required parameters, and report success
 * as SuccFlag 0.
 */
using System;
using System.Web.SessionState;
using System.Web;
using BaseUtilsNew;
using Newtonsoft.Json;
using System.Data;
using BrireTo.Order.BLL;
using WebFileLoader;
using System.Linq;

namespace BrireTo.Order.Page_CW.OrderJSDXNT
{
    public class OrderJSDXNT_h : BasePage_h
    {

        /// <summary>
        /// The op value is compared exactly and case-sensitively. A missing or unrecognised op
        /// returns null, so the response carries no handler result.
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            // The content type is set before dispatch, so every branch, including the null result,
            // answers as plain text.
            context.Response.ContentType = "text/plain";
            string op = BaseUtilsNew.WebRequest.GetRequestParam("op");

            if (op == "jsdwshlist")
            {
                return this.JsdWshList();
            }
            else if (op == "jsdyshlist")
            {
                return this.JsdYshList();
            }
            else if (op == "jsditemmx")
            {
                return this.GetJsdItemTable();
            }
            else if (op == "jsdfkfsmmx")
            {
                return this.GetJsdFkfsItem();
            }
            else if (op == "querenitem")
            {
                return this.QueRenJsdItem();
            }
            else if (op == "check")
            {
                return this.JsdXntCheck();
            }
            else if (op == "makejsd")
            {
                return this.JsdMakeManual();
            }
            else if (op == "sjlist")
            {
                return this.GetTgyzWldw();
            }
            else if (op == "fdlist")
            {
                return this.GetTgyzFd();
            }
            else if (op == "bmlist")
            {
                return this.GetTgyzBm();
            }
            return null;
        }
        // 未审列表
        public object JsdWshList()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string ksrq = BaseUtilsNew.WebRequest.GetRequestParam("ksrq");
            string jsrq = BaseUtilsNew.WebRequest.GetRequestParam("jsrq");
            string page = BaseUtilsNew.WebRequest.GetRequestParam("page");
            string rows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
            // "page" is 1-based from the client and "rows" is the page size, defaulting to 1 and
            // 10 when empty. Convert.ToInt32 throws FormatException on non-numeric input.
            int offset = 1, limit = 10;
            offset = System.Convert.ToInt32(String.IsNullOrEmpty(page) ? "1" : page);
            // The value passed to the BLL is the page number minus one, not a row offset. For
            // example page=3 with rows=20 gives offset 2 and limit 20.
            offset--;
            limit = System.Convert.ToInt32(String.IsNullOrEmpty(rows) ? "10" : rows);
            object data = null;
            int rowCount = 0;
            DataTable dt = null;

            OrderJsdBLL bll = new OrderJsdBLL();
            // Counting first avoids the page query when nothing matches. In that case an empty
            // DataTable is used, so "rows" is never null.
            rowCount = bll.GetJsdWshCount(jsdbh, mdid, bmdm, wldw, ksrq, jsrq);
            if (rowCount != 0)
            {
                dt = bll.GetJsdWshTable(offset, limit, jsdbh, mdid, bmdm, wldw, ksrq, jsrq);
            }
            else
            {
                dt = new DataTable();
            }

            // The response shape is { total, rows }. Total is the full match count, not the number
            // of rows on this page.
            data = new
            {
                total = rowCount,
                rows = dt
            };

            return data;
        }
        /// <summary>
        /// Mirrors JsdWshList, including its paging rules and empty-table fallback, with an extra
        /// ytdm filter passed to both the count and the page query.
        /// </summary>
        public object JsdYshList()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string ytdm = BaseUtilsNew.WebRequest.GetRequestParam("ytdm");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string ksrq = BaseUtilsNew.WebRequest.GetRequestParam("ksrq");
            string jsrq = BaseUtilsNew.WebRequest.GetRequestParam("jsrq");
            string page = BaseUtilsNew.WebRequest.GetRequestParam("page");
            string rows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
            int offset = 1, limit = 10;
            offset = System.Convert.ToInt32(String.IsNullOrEmpty(page) ? "1" : page);
            offset--;
            limit = System.Convert.ToInt32(String.IsNullOrEmpty(rows) ? "10" : rows);
            object data = null;
            int rowCount = 0;
            DataTable dt = null;

            OrderJsdBLL bll = new OrderJsdBLL();
            rowCount = bll.GetJsdYshCount(jsdbh, ytdm, mdid, bmdm, wldw, ksrq, jsrq);
            if (rowCount != 0)
            {
                dt = bll.GetJsdYshTable(offset, limit, jsdbh, ytdm, mdid, bmdm, wldw, ksrq, jsrq);
            }
            else
            {
                dt = new DataTable();
            }

            data = new
            {
                total = rowCount,
                rows = dt
            };

            return data;
        }
        /// <summary>
        /// Returns null when jsdbh is empty. Otherwise it returns the detail rows, plus a totals
        /// row whenever at least one row came back.
        /// </summary>
        public DataTable GetJsdItemTable()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string jzdbh = BaseUtilsNew.WebRequest.GetRequestParam("jzdbh");
            string ksrq = BaseUtilsNew.WebRequest.GetRequestParam("ksrq");
            string jsrq = BaseUtilsNew.WebRequest.GetRequestParam("jsrq");

            DataTable dt = null;
            if (!string.IsNullOrEmpty(jsdbh))
            {
                OrderJsdBLL bll = new OrderJsdBLL();
                dt = bll.GetJsdItemTable(jsdbh, mdid, bmdm, wldw, jzdbh, ksrq, jsrq);
                if (dt != null && dt.Rows.Count != 0)
                {
                    // Each cell is converted to text and then parsed with double.Parse, so an
                    // empty or DBNull cell throws FormatException. Parsing follows the current
                    // culture.
                    double ddje = dt.AsEnumerable().Sum(r => double.Parse(r["DDJE"].ToString()));
                    double pssr = dt.AsEnumerable().Sum(r => double.Parse(r["PSJE_JS"].ToString()));
                    double jsje = dt.AsEnumerable().Sum(r => double.Parse(r["JSJE"].ToString()));

                    // The sums are computed before the totals row is added, so the new row is not
                    // counted in itself. Only the three summed columns are set on it. Example:
                    // DDJE values 10.5 and 2.25 give a last row with DDJE "12.75".
                    DataRow newr = dt.NewRow();
                    newr["DDJE"] = ddje.ToString("f2");
                    newr["PSJE_JS"] = pssr.ToString("f2");
                    newr["JSJE"] = jsje.ToString("f2");
                    dt.Rows.Add(newr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Same pattern as GetJsdItemTable. It returns null when jsdbh is empty, and otherwise
        /// appends a row holding the FKJE and SXF column sums, each formatted to two decimals.
        /// </summary>
        public DataTable GetJsdFkfsItem()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string jzdbh = BaseUtilsNew.WebRequest.GetRequestParam("jzdbh");
            string ksrq = BaseUtilsNew.WebRequest.GetRequestParam("ksrq");
            string jsrq = BaseUtilsNew.WebRequest.GetRequestParam("jsrq");

            DataTable dt = null;
            if (!string.IsNullOrEmpty(jsdbh))
            {
                OrderJsdBLL bll = new OrderJsdBLL();
                dt = bll.GetJsdFkfsItem(jsdbh, mdid, bmdm, wldw, jzdbh, ksrq, jsrq);
                if (dt != null && dt.Rows.Count != 0)
                {
                    double fkje = dt.AsEnumerable().Sum(r => double.Parse(r["FKJE"].ToString()));
                    double sxf = dt.AsEnumerable().Sum(r => double.Parse(r["SXF"].ToString()));

                    DataRow newr = dt.NewRow();
                    newr["FKJE"] = fkje.ToString("f2");
                    newr["SXF"] = sxf.ToString("f2");
                    dt.Rows.Add(newr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Marks the items listed in jzdbhs as confirmed under one settlement. The result starts as
        /// failure (SuccFlag -1) and becomes 0 only when the BLL call returns true.
        /// </summary>
        public ResultClass QueRenJsdItem()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string jzdbhs = BaseUtilsNew.WebRequest.GetRequestParam("jzdbhs");

            ResultClass result = new ResultClass();
            result.SuccFlag = -1;
            #region check
            // The permission check runs before any parameter check. After it, the required
            // parameters are checked in order and the first empty one sets the message and
            // returns.
            if (!EnableMsgItem(4201003))
            {
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            if (string.IsNullOrEmpty(jsdbh))
            {
                result.ErrorMsg = "无结算单数据";
                return result;
            }
            if (string.IsNullOrEmpty(mdid))
            {
                result.ErrorMsg = "无分店数据";
                return result;
            }
            if (string.IsNullOrEmpty(bmdm))
            {
                result.ErrorMsg = "无部门数据";
                return result;
            }
            if (string.IsNullOrEmpty(wldw))
            {
                result.ErrorMsg = "无商家数据";
                return result;
            }
            #endregion
            // jzdbhs is a comma-separated list and empty entries are dropped. For example "A,,B,"
            // becomes ["A","B"].
            string[] jzdbhArr = jzdbhs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            OrderJsdBLL bll = new OrderJsdBLL();
            bool flag = bll.QueRenJsdItem(jsdbh, mdid, bmdm, wldw, jzdbhArr);
            if (flag)
            {
                result.SuccFlag = 0;
            }
            else
            {
                // A false return from the BLL gives only a fixed message; no detail comes back
                // from this call.
                result.ErrorMsg = "确认操作失败";
            }
            return result;
        }
        /// <summary>
        /// Uses permission 4201004 and requires the same four parameters as QueRenJsdItem.
        /// </summary>
        public ResultClass JsdXntCheck()
        {
            string jsdbh = BaseUtilsNew.WebRequest.GetRequestParam("jsdbh");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string userId = "";

            ResultClass result = new ResultClass();
            result.SuccFlag = -1;
            #region check
            if (!EnableMsgItem(4201004))
            {
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            if (string.IsNullOrEmpty(jsdbh))
            {
                result.ErrorMsg = "无结算单数据";
                return result;
            }
            if (string.IsNullOrEmpty(mdid))
            {
                result.ErrorMsg = "无分店数据";
                return result;
            }
            if (string.IsNullOrEmpty(bmdm))
            {
                result.ErrorMsg = "无部门数据";
                return result;
            }
            if (string.IsNullOrEmpty(wldw))
            {
                result.ErrorMsg = "无商家数据";
                return result;
            }

            // userId stays an empty string when there is no current user, and that empty value is
            // passed to the BLL.
            if (CurrentUsr != null)
            {
                userId = CurrentUsr.PERSON_ID;
            }
            #endregion

            OrderJsdBLL bll = new OrderJsdBLL();
            string errorMsgTmp = "";
            // The BLL explains a failure through its out parameter, and that text is copied into
            // ErrorMsg unchanged.
            bool flag = bll.JsdXntCheck(jsdbh, mdid, bmdm, wldw, userId, out errorMsgTmp);
            if (flag)
            {
                result.SuccFlag = 0;
            }
            else
            {
                result.ErrorMsg = errorMsgTmp;
            }
            return result;
        }

        /// <summary>
        /// Shares permission 4201004 with JsdXntCheck, but only ytdm is required. The mdid, bmdm
        /// and wldw values are passed through even when empty, leaving any defaulting to the BLL.
        /// </summary>
        public ResultClass JsdMakeManual()
        {
            string ytdm = BaseUtilsNew.WebRequest.GetRequestParam("ytdm");
            string mdid = BaseUtilsNew.WebRequest.GetRequestParam("mdid");
            string bmdm = BaseUtilsNew.WebRequest.GetRequestParam("bmdm");
            string wldw = BaseUtilsNew.WebRequest.GetRequestParam("wldw");
            string userId = "";

            ResultClass result = new ResultClass();
            result.SuccFlag = -1;
            #region check
            if (!EnableMsgItem(4201004))
            {
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            if (string.IsNullOrEmpty(ytdm))
            {
                result.ErrorMsg = "无结算数据";
                return result;
            }
            if (CurrentUsr != null)
            {
                userId = CurrentUsr.PERSON_ID;
            }
            #endregion

            OrderJsdBLL bll = new OrderJsdBLL();
            string errorMsgTmp = "";
            bool flag = bll.JsdMakeManual(ytdm, mdid, bmdm, wldw, userId, out errorMsgTmp);
            if (flag)
            {
                result.SuccFlag = 0;
            }
            else
            {
                result.ErrorMsg = errorMsgTmp;
            }
            return result;
        }
        /// <summary>
        /// Takes no request parameters and returns the BLL's lookup table as it stands. GetTgyzFd
        /// and GetTgyzBm below follow the same pattern.
        /// </summary>
        public DataTable GetTgyzWldw()
        {
            OrderJsdBLL bll = new OrderJsdBLL();
            DataTable dt = bll.GetTgyzWldw();
            return dt;
        }
        public DataTable GetTgyzFd()
        {
            OrderJsdBLL bll = new OrderJsdBLL();
            DataTable dt = bll.GetTgyzFd();
            return dt;
        }
        public DataTable GetTgyzBm()
        {
            OrderJsdBLL bll = new OrderJsdBLL();
            DataTable dt = bll.GetTgyzBm();
            return dt;
        }

        /// <summary>
        /// Parses the current user's PERSON_ID as an integer and asks QxBLL whether that user may
        /// use the given message id. int.Parse throws if PERSON_ID is not numeric.
        /// </summary>
        public bool EnableMsgItem(int msg_id)
        {
            QxBLL pBLL = new QxBLL();
            return pBLL.EnableMsgItem(int.Parse(CurrentUsr.PERSON_ID), msg_id);
        }
        /// <summary>
        /// Always reports false, so no instance declares itself reusable across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
