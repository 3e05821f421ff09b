/*
 * Runs a lookup query for a popup: Page_Load decrypts a SQL statement from the "sql" query-string
 * value, splices the "condition" value into its WHERE clause, and runs it through ExecuteSql. It
 * then drops any "N" column with RemoveColumn and writes the single row's values, joined by "$",
 * through GetJson. On any exception it registers an alert script and writes the message to the
 * response instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrireTo.Order.BLL;
using System.Data;

namespace BrireTo.Order.controls.PopModel_order
{
    public class popAjax : BasePageExt
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string sql = BaseUtilsNew.Security.Decrypt_DC(Request.QueryString["sql"].ToString());


                string condition = Request.QueryString["condition"].ToString();


                string lower = sql.ToLower();
                // The test strips spaces, but the insert point comes from the unstripped
                // lowercased text, so the condition lands right after the first "where" in any
                // letter case. For example, "select a from t where x=1" with "y=2" becomes "select
                // a from t where y=2 and  x=1".
                if (lower.Replace(" ", "").IndexOf("where") > 0)
                {
                    int index = lower.IndexOf("where") + "where".Length;
                    sql = sql.Substring(0, index) + " " + condition + " and " + sql.Substring(index);
                }
                else
                {
                    // With no "where" found past position 0, the condition becomes the whole WHERE
                    // clause.
                    sql = sql + " where " + condition;
                }

                DataTable dt = ExecuteSql(sql);
                dt = RemoveColumn(dt);
                Response.Write(GetJson(dt));
            }
            catch (Exception err)
            {
                // The message is JavaScript-encoded for the alert and HTML-encoded for the written
                // body.
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "error", "alert('" + HttpUtility.JavaScriptStringEncode(err.Message) + "')", true);
                Response.Write(HttpUtility.HtmlEncode(err.Message));
            }
        }

        /// <summary>
        /// Spaces are removed and "$" separators become commas, so "a $ b" gives "a ,b ". If there
        /// is no "$", or it is only at position 0, the input is returned unchanged.
        /// </summary>
        private string GetSelectColStr(string col)
        {
            string[] arrCol;
            string col2 = col.Replace(" ", "");
            if (col2.IndexOf("$") > 0)
            {
                arrCol = col2.Split('$');
            }
            else
            {
                return col;
            }
            string selectCol = "";
            for (int i = 0; i < arrCol.Length; i++)
            {
                selectCol = selectCol + arrCol[i] + " ,";
            }
            if (selectCol.EndsWith(","))
            {
                selectCol = selectCol.Substring(0, selectCol.Length - 1);
            }
            return selectCol;
        }

        /// <summary>
        /// 重组SQL语句,Select t.handle from t where,替换掉Select t.handle里面的t.handle
        /// </summary>
        private string GetSql(string sql, string selcol)
        {
            string sql2 = sql;
            string sql3 = "";

            //replace select xxxxx from

            int firstpos = sql2.IndexOf("select") + "select".Length + 1;

            int secondpos = sql2.IndexOf("from") - 1;

            // The search for "select" and "from" is case-sensitive. The text keeps "select" plus
            // one character, then resumes one character before "from", so "select t.handle from t"
            // becomes "select " + selcol + " from t".
            sql3 = sql2.Substring(0, firstpos) + selcol + sql2.Substring(secondpos);

            return sql3;
        }

        /// <summary>
        /// 将Datatable中唯一一行的各列值以$连接成字符串
        /// </summary>
        private string GetJson(DataTable dt)
        {
            string resultString = "";

            int columnCount = dt.Columns.Count;

            // Any row count other than one yields an empty string. A row (1, "x") yields "1$x".
            if (dt.Rows.Count == 1)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < columnCount; i++)
                    {
                        resultString = resultString + dr[i].ToString() + "$";

                    }
                }
            }
            if (resultString.EndsWith("$"))
            {
                resultString = resultString.Substring(0, resultString.Length - 1);
            }

            return resultString;

        }

        /// <summary>
        /// 去除datatable中的N列
        /// </summary>
        private DataTable RemoveColumn(DataTable dt)
        {
            DataTable result = dt;

            // The column is removed from the passed table itself, and that same table is returned.
            if (result.Columns.Contains("N"))
            {
                result.Columns.Remove("N");
            }
            return result;
        }

        /// <summary>
        /// 执行SQL语句 
        /// </summary>
        private DataTable ExecuteSql(string sql)
        {
            ControlerBLL BLL = new ControlerBLL();

            DataTable Dt = BLL.ExecuteSqlToTable(-1, -1, sql, null);

            return Dt;

        }
    }
}
