/*
 * Answers a request in one of three ways chosen by the "type" parameter. "print" writes the
 * current user's name and today's date as "name|yyyy-MM-dd". "person" writes the user's id and
 * name followed by three empty fields, all separated by '|'. Any other value, or no type at all,
 * falls through: the "sql" query-string value is decrypted, run through ControlerBLL, and the
 * resulting rows are written as an array literal with single-quoted keys and values.
 */
using System;
using System.Web;
using System.Data;
using BrireTo.Order.BLL;

namespace BrireTo.Order.controls.PopModel_order
{
    /// <summary>
    /// 查询用来获取查询结果类，查询获取的结果集符合json格式,如果需要就重写
    /// </summary>
    public class reportAjax : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string type = Request["type"];
            if (type != null)
                if (type.ToString() == "print")
                {
                    //打印字段
                    Response.Write(CurrentUsr.PERSON_NAME + "|" + DateTime.Now.ToString("yyyy-MM-dd"));
                    return;
                }
                else if (type.ToString() == "person")
                { //跨厂查询用

                    string Depart_id = "";
                    string Contract_id = "";
                    string Port_id = "";

                    Response.Write(this.CurrentUsr.PERSON_ID + "|" + CurrentUsr.PERSON_NAME + "|" + Depart_id + "|" + Contract_id + "|" + Port_id);
                    return;

                }
            // A missing "sql" query-string value makes ToString throw here, because only the
            // "type" branches return earlier.
            string sql = BaseUtilsNew.Security.Decrypt_DC(Request.QueryString["sql"].ToString());

            string jsonstr = GetJsonStr(sql);
            Response.Write(jsonstr);
        }

        private DataTable ExecuteSql(string sql)
        {
            ControlerBLL ctrbll = new ControlerBLL();
            DataTable dt = ctrbll.ExecuteSqlToTable(-1, -1, sql, null);

            return dt;
        }

        private string GetJsonStr(string sql)
        {
            DataTable dt = ExecuteSql(sql);
            return Json_Transform(dt);
        }
        private string Json_Transform(DataTable dt)
        {
            // A null table yields an empty response, while a table with no rows yields "[]".
            if (dt == null) { return ""; }
            string jsonstr = "";
            jsonstr += "[";
            string fmt = "";
            // Builds one format string from the column captions, for example captions A and B give
            // "'A':'{0}','B':'{1}'", which is then filled once per row.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i == dt.Columns.Count - 1)
                    fmt = fmt + "'" + EscapeCaption(dt.Columns[i].Caption) + "':'{" + i.ToString() + "}'";
                else
                    fmt = fmt + "'" + EscapeCaption(dt.Columns[i].Caption) + "':" + "'{" + i.ToString() + "}'" + ",";
            }
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                // With that format, a row holding 1 and x'y becomes {'A':'1','B':'x\'y'}, and
                // every row but the last is followed by a comma.
                if (j == dt.Rows.Count - 1)
                    jsonstr = jsonstr + "{" + string.Format(fmt, EscapeRow(dt.Rows[j])) + "}";
                else
                    jsonstr = jsonstr + "{" + string.Format(fmt, EscapeRow(dt.Rows[j])) + "}" + ",";

            }

            jsonstr += "]";
            return jsonstr;
        }

        private static string EscapeJs(string s)
        {
            // Null becomes empty, and backslashes are doubled before quotes are escaped so that
            // the added backslashes are not doubled again.
            return (s ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private static string EscapeCaption(string s)
        {
            // Only captions need doubled braces because they become part of the format string,
            // while row values are passed as its arguments.
            return EscapeJs(s).Replace("{", "{{").Replace("}", "}}");
        }

        private static object[] EscapeRow(DataRow row)
        {
            object[] items = row.ItemArray;
            object[] vals = new object[items.Length];
            for (int k = 0; k < items.Length; k++)
                vals[k] = EscapeJs(Convert.ToString(items[k]));
            return vals;
        }


    }
}
