/*
 * Serves the pop-up grid's data requests, chosen by the op parameter: Query returns a page of
 * rows, condition goes to GetConditionData, and any other value gets a Requesterror result. A
 * query runs through fixed steps. The sql parameter is decoded and passed through Decrypt_DC, then
 * filled with posted conditions by ControlerBLL.AnalyseSQL and passed through AnalyseSQLQx. An
 * ORDER BY is optionally appended, the final text is recorded in session, and then it is counted
 * and paged. Failures are logged and answered with an empty DataTable.
 */
using BFLogFactory;
using NORLATEC.Web;
using System;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using BaseUtilsNew;
using MyControlsNew;
using Microsoft.JScript;
using BrireTo.Order;
using BrireTo.Order.BLL;
using WebFileLoader;

namespace NORLATEC.Web.controls.PopModel
{
    /// <summary>
    /// popModel_h 的摘要说明
    /// </summary>
    public partial class popModel_h : BasePage_h, IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// 处理页面请求
        /// </summary>
        /// <param name="context">页面对象</param>
        /// <returns>页面请求处理结果</returns>
        public override object Page_Load(HttpContext context)
        {
            string op = WebRequest.GetRequestParam("op");

            switch (op)
            {
                case "Query":
                    return QueryData();

                case "condition":
                    return GetConditionData();

                default:
                    return new ResultClass()
                    {
                        SuccFlag = BaseUtilsNew.ResultType.Requesterror,
                        ErrorMsg = "无效type",
                    };
            }
        }

        /// <summary>
        /// 查询数据记录
        /// QueryData方法实现PopModel.htm文件中点击查询查询数据返回
        /// 通过解析SQL语句以及条件解析等操作,在PopTable表单上的数据
        /// </summary>
        /// <returns>查询出来的结果集</returns>
        private object QueryData()
        {
            try
            {
                string intPage = WebRequest.GetRequestParam("page");
                string rows = WebRequest.GetRequestParam("rows");
                string sql = WebRequest.GetRequestParam("sql");
                string p_sortname = WebRequest.GetRequestParam("sort");
                string p_sortorder = WebRequest.GetRequestParam("order");
                string postParams = WebRequest.GetRequestParam("params");
                string selectallresult = WebRequest.GetRequestParam("selectallresult");


                // Page arrives 1-based and becomes zero-based, defaulting to 0; rows defaults to
                // 20. Non-numeric input throws FormatException, which the catch below turns into
                // an empty table.
                int intpage = string.IsNullOrEmpty(intPage) ? 0 : System.Convert.ToInt32(intPage) - 1;
                int introw = string.IsNullOrEmpty(rows) ? 20 : System.Convert.ToInt32(rows);
                // A missing sql yields an empty DataTable rather than a count and page.
                if (string.IsNullOrEmpty(sql))
                {
                    Log.Info("ReportModel.Report_h-QueryData无法获取sql");
                    return new DataTable();
                }

                // "%20" becomes "+", which UrlDecode then turns into a space. After decoding, a
                // remaining lowercase "%2b" (as left from "%252b") becomes a literal "+" before
                // Decrypt_DC.
                sql = sql.Replace("%20", "+");
                sql = HttpUtility.UrlDecode(sql);
                sql = sql.Replace("%2b", "+");
                sql = BaseUtilsNew.Security.Decrypt_DC(sql);

                postParams = HttpUtility.UrlDecode(postParams);

                ControlerBLL bll = new ControlerBLL();
                //查询条件全部在前台整理好,若有条件直接传到这里
                sql = bll.AnalyseSQL(sql, postParams);

                //权限条件
                sql = AnalyseSQLQx(sql);

                // 对列表进行排序
                // 查询方式
                if (!string.IsNullOrEmpty(p_sortname) && !string.IsNullOrEmpty(p_sortorder) && IsSafeSort(p_sortname, p_sortorder))
                {
                    string[] sortnames = p_sortname.Split(',');
                    string[] sortorders = p_sortorder.Split(',');
                    string orderby = "";
                    if (sortnames.Length > 0)
                    {
                        // With sort A,B and order asc,desc, the text becomes select * from (q)
                        // where 1=1  order  by A asc,B desc. The Substring below removes the
                        // trailing comma.
                        sql = "select * from (" + sql + ") where 1=1 ";
                        orderby = " order  by ";
                        for (int i = 0; i < sortnames.Length; i++)
                        {
                            string sColcode = sortnames[i].Substring(sortnames[i].Length - 2, 2);

                            orderby += sortnames[i] + " " + sortorders[i] + ",";
                        }
                        orderby = orderby.Substring(0, orderby.Length - 1);
                    }
                    if (string.IsNullOrEmpty(orderby))
                    {
                        orderby = ") ";
                    }
                    sql += orderby;
                }

                string vTableType = HttpContext.Current.Request["table"];
                object vSqlType = HttpContext.Current.Request[vTableType];

                string queryKey = HttpContext.Current.Request["DS_KEY"];
                System.Collections.Generic.Dictionary<string, string> dicSql = new System.Collections.Generic.Dictionary<string, string>();
                // Each Query replaces the whole session dictionary, so only the latest DS_KEY and
                // its final text are kept. A missing DS_KEY makes Add throw ArgumentNullException,
                // which is caught below.
                dicSql.Add(queryKey, sql);
                //将每次查询的sql放进session中,以ds_key为key,以sql为value,目的是防止用户绕过弹窗获取信息
                HttpContext.Current.Session["dt_onlyyou_sql"] = dicSql;
                // Count and page both use the final text with its ordering, so the count matches
                // the rows being paged.
                string count = bll.GetDataCount(sql);
                DataTable pageDataTable = null;
                DataTable resultDt = bll.GetData(vTableType, vSqlType, sql, intpage, introw, false, ref pageDataTable);
                if (selectallresult == "1")
                {
                    // ROWID is the MD5 of all of a row's values concatenated, so rows with
                    // identical values get identical ROWIDs. A newly added ROWID column is still
                    // empty when each hash is taken, while a preexisting one's value becomes part
                    // of the input.
                    if (!resultDt.Columns.Contains("ROWID"))
                        resultDt.Columns.Add("ROWID");
                    foreach (DataRow row in resultDt.Rows)
                    {
                        row["ROWID"] = BaseUtilsNew.Security.GetMD5(string.Concat(row.ItemArray), "utf-8");
                    }
                }
                // The count string and the page table are passed to d's constructor in that order.
                d<string, DataTable> obj = new d<string, DataTable>(count, resultDt);

                return obj;

            }
            catch (Exception e)
            {
                // Callers get the same empty DataTable as for a missing sql, so an error and an
                // absent query look alike.
                Log.Fatal(e.Message, e);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Same test as the Report handler's: each name must be only word characters or dots, and
        /// each trimmed, lowercased order must be asc or desc.
        /// </summary>
        private static bool IsSafeSort(string sortName, string sortOrder)
        {
            foreach (string name in sortName.Split(','))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(name, @"^[\w\.]+$"))
                {
                    return false;
                }
            }
            foreach (string order in sortOrder.Split(','))
            {
                string o = order.Trim().ToLower();
                if (o != "asc" && o != "desc")
                {
                    return false;
                }
            }
            return true;
        }
    }

}
