/*
 * Reads the "main" and "sql" request parameters, URL-decodes sql where possible, decrypts it, and
 * runs it through Report_ExportBLL. It drops any column named "N" and writes the rows as an array
 * literal with single-quoted keys and values. Any exception along the way is caught, and its
 * message becomes the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using BrireTo.Order.BLL;
using Microsoft.JScript;



namespace BrireTo.Order.controls.print
{
    public class printAjax : BasePageExt, IHttpHandler
    {
        
        public override void ProcessRequest(HttpContext context) {
            try
            {
                string main = HttpContext.Current.Request["main"].ToString();// 返回数据库表的数据必须要传此参数 
                string sql = HttpContext.Current.Request["sql"].ToString();
                try
                {
                    // If decoding fails, the raw parameter value is decrypted as it stands.
                    sql = GlobalObject.decodeURIComponent(sql);
                }
                catch { }
                sql = BaseUtilsNew.Security.Decrypt_DC(sql);
                Report_ExportBLL bll = new Report_ExportBLL();
                DataTable dt = bll.Getdata(sql);
                // RemoveColumn changes and returns the same table instance rather than a copy.
                dt = RemoveColumn(dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    // Only the exact value "ture" gives an empty response for an empty table; with
                    // any other value a table with no rows is written as "[]".
                    if(main=="ture")
                    {
                        HttpContext.Current.Response.Write(""); //没有数据返回空          
                        return;
                    }

                }
                HttpContext.Current.Response.Write(Json_Transform(dt));   //返回带数据的字符串


            }
            catch (Exception ex)
            {
                // The message is written in place of data with no marker, so the caller receives
                // it as the response body.
                HttpContext.Current.Response.Write(ex.Message);
            }
        }


        /// <summary>
        /// Strips spaces and joins '$'-separated names with " ,", for example "A$B" gives "A ,B ".
        /// When there is no '$', or it is only the first character, the input is returned
        /// unchanged, spaces included.
        /// </summary>
        private string GetSelectColStr(string col)
        {//"FORMULA_ID$FORMULA_NO" 
            string[] cols;
            string strCol = col.Replace(" ", "");
            if (strCol.IndexOf("$") > 0)
            {
                cols = strCol.Split('$');
            }

            else
            {
                return col;
            }
            string retCol = "";
            for (int i = 0; i < cols.Length; i++)
            {
                retCol = retCol + cols[i] + " ,";

            }
            if (retCol.EndsWith(","))
            {
                retCol = retCol.Substring(0, retCol.Length - 1);
            }
            return retCol;

        }

        /// <summary>
        /// Replaces the text between the first "select" and the first "from" (both matched
        /// case-sensitively) with selcol. For example, "select a,b from t" with X gives start 7 and
        /// end 10, and so "select X from t".
        /// </summary>
        private string GetSql(string sql, string selcol)
        {
            string str = sql;
            string addcol = "";
            int start = str.IndexOf("select") + ("select").Length + 1;
            int end = str.IndexOf("from") - 1;
            addcol = str.Substring(0, start) + selcol + str.Substring(end);
            return addcol;
        }

        /// <summary>
        /// Joins the values of the only row with '$', for example 1 and x give "1$x". A table with
        /// zero rows or more than one row yields an empty string.
        /// </summary>
        private string GetJson(DataTable dt)
        {
            string s = "";
            int colcount = dt.Columns.Count;

            if (dt.Rows.Count == 1)//只允许选择一条数据
            {
                foreach (DataRow r in dt.Rows)
                {
                    for (int i = 0; i < colcount; i++)
                    {
                        s = s + r[i].ToString() + "$";
                    }

                }
            }

            if (s.EndsWith("$"))
            {
                s = s.Substring(0, s.Length - 1);
            }




            return s;
        }

        private DataTable RemoveColumn(DataTable dt)
        {
            DataTable newdt = dt;
            if (newdt.Columns.Contains("N"))
            {
                newdt.Columns.Remove("N");
            }
            return newdt;
        }
        private string Json_Transform(DataTable dt) {
            if (dt == null) { return ""; }
            string jsonstr = "";
            jsonstr += "[";
            string fmt = "";
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i == dt.Columns.Count - 1)
                    fmt = fmt + "'" + EscapeJs(dt.Columns[i].Caption).Replace("{", "{{").Replace("}", "}}") + "':'{" + i.ToString() + "}'";
                else
                    fmt = fmt + "'" + EscapeJs(dt.Columns[i].Caption).Replace("{", "{{").Replace("}", "}}") + "':" + "'{" + i.ToString() + "}'" + ",";
            }
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (j == dt.Rows.Count - 1)
                    jsonstr = jsonstr + "{" + string.Format(fmt, dt.Rows[j].ItemArray.Select(v => (object)EscapeJs(string.Format("{0}", v))).ToArray()) + "}";
                else
                    jsonstr = jsonstr + "{" + string.Format(fmt, dt.Rows[j].ItemArray.Select(v => (object)EscapeJs(string.Format("{0}", v))).ToArray()) + "}" + ",";

            }

            jsonstr += "]";
            return jsonstr;
        }

        private static string EscapeJs(string s)
        {
            // Line breaks are also escaped so that each value stays on one line of the literal; a
            // null argument would throw at the first Replace.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
