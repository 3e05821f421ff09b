/*
 * Returns one page of grid rows as JSON when op is Query, and writes nothing for any other op. The
 * query text comes from the sql parameter, URL-decoded and passed through Security.Decrypt_DC.
 * When sort and order pass IsSafeSort, an ORDER BY is appended to it. That same text then feeds
 * Report_ExportBLL for the total count, the page and the footer sums. Total, Rows and Footer go
 * out as indented JSON, with dates written as yyyy-MM-dd HH:mm:ss.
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
using Microsoft.JScript;
using BrireTo.Order.BLL;
using MyControlsNew;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using Aspose.Cells;
using Newtonsoft.Json;
using Stimulsoft.Report.Export;
using Newtonsoft.Json.Converters;

namespace BrireTo.Order.controls.DynamicReport_order
{
    /// <summary>
    /// Report 的摘要说明
    /// </summary>
    public class Report : BasePageExt, IHttpHandler, IRequiresSessionState
    {
        private const int ROWCOUNT = 2000;

        public void ProcessRequest(HttpContext context)
        {
            String op = context.Request["op"];
            if (op == "Query")
            {
                // The client sends a 1-based page number, which becomes zero-based when GetData is
                // called; a missing value converts to 0.
                int iPage = System.Convert.ToInt32(context.Request["page"]);
                int iRows = System.Convert.ToInt32(context.Request["rows"]);
                string sortName = context.Request["sort"];
                string sortOrder = context.Request["order"];
                // A missing sql parameter makes ToString throw here.
                string strWhere = BaseUtilsNew.Security.Decrypt_DC(HttpUtility.UrlDecode(context.Request["sql"].ToString()));

                if (!string.IsNullOrEmpty(sortName) && !string.IsNullOrEmpty(sortOrder) && IsSafeSort(sortName, sortOrder))
                {
                    // Only a lowercase union found after the first character takes this branch:
                    // the text from it onward is cut off and " ) order by " is appended. Any other
                    // text is wrapped as a derived table instead.
                    int index = strWhere.IndexOf("union");
                    if (index > 0)
                    {
                        strWhere = strWhere.Substring(0, index);
                        strWhere += " ) order by ";
                    }
                    else
                    {
                        strWhere = "SELECT * FROM (" + strWhere + ") order by ";
                        index = 0;
                    }
                    string[] arrSortName = sortName.Split(',');

                    // Names and orders are paired by position, so fewer orders than names throws
                    // IndexOutOfRangeException inside the loop.
                    string[] arrSortOrder = sortOrder.Split(',');

                    for (int i = 0; i < arrSortName.Length; i++)
                    {
                        // A one-character sort name makes this Substring throw.
                        string sColcode = arrSortName[i].Substring(arrSortName[i].Length - 2, 2);
                        // index is never negative here, because the no-union branch sets it to 0,
                        // so only the first key is written without a leading comma.
                        if (index >= 0 && i == 0)
                        {
                        }
                        else
                        {
                            strWhere += ",";
                        }
                        // Keys ending in MC, SJ, RQ or XT sort as stored, and all others sort
                        // numerically. For example, sort NAMEMC,AMT with order asc,desc and no
                        // union gives SELECT * FROM (q) order by NAMEMC asc,to_number(AMT) desc.
                        if (sColcode != "MC" && sColcode != "SJ" && sColcode != "RQ" && sColcode != "XT")
                        {
                            strWhere += "to_number(" + arrSortName[i] + ") " + arrSortOrder[i];
                        }
                        else
                        {
                            strWhere += arrSortName[i] + " " + arrSortOrder[i];
                        }
                    }
                }

                string vTableType = HttpContext.Current.Request["table"];
                object vSqlType = HttpContext.Current.Request[vTableType];

                Report_ExportBLL bll = new Report_ExportBLL();

                string count = bll.GetDataCount(strWhere);

                DataTable dt = null;

                DataTable resultDt = bll.GetData(vTableType, vSqlType, strWhere, iPage - 1, iRows, false, ref dt);

                string firstColumn = context.Request["firstColumn"];
                string sumColumn = context.Request["sumColumn"];
                DataTable dtsum = new DataTable();
                Report_ExportBLL _ExportBLL = new Report_ExportBLL();
                if (!string.IsNullOrEmpty(sumColumn))
                {
                    string[] arr = sumColumn.Split(',');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        dtsum.Columns.Add(arr[i]);
                    }
                    dtsum.Rows.Add(dtsum.NewRow());
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // With sumColumn NAME,AMT,QTY and firstColumn NAME, the footer row gets
                        // NAME = 合计: and GetSum totals for AMT and QTY. If firstColumn is not
                        // listed first, every column is summed.
                        if (dtsum.Columns[0].ColumnName.Equals(arr[i]) && arr[i].Equals(firstColumn))
                        {

                            dtsum.Rows[0][arr[i]] = "合计:";
                        }
                        else
                        {
                            dtsum.Rows[0][arr[i]] = _ExportBLL.GetSum(strWhere, arr[i]);
                        }
                    }
                }

                var jsonData = new { Total = count, Rows = resultDt, Footer = dtsum };

                IsoDateTimeConverter timeConverter = new IsoDateTimeConverter();

                timeConverter.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";


                string json = JsonConvert.SerializeObject(jsonData, Newtonsoft.Json.Formatting.Indented, timeConverter);
                context.Response.Write(json);
            }

        }

        /// <summary>
        /// Every comma-separated name must be only letters, digits, underscores or dots, and every
        /// order, trimmed and lowercased, must be asc or desc. Names are not trimmed, so "A, B" is
        /// refused while "asc, DESC" passes.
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


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

    }
}
