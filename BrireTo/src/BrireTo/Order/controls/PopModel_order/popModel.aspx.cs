/*
 * Drives a popup lookup dialog with a query tab and a result tab. The page supplies encrypted,
 * escaped SQL in hf_Sql, a display column spec in hf_Col and '$'-separated return fields in
 * hf_ReturnField. ShowData decrypts the SQL, fetches one page through ControlerBLL, caches it in
 * ViewState, counts all matching rows for the pager and binds a renamed column set to GridView1.
 * As each row binds, GridView1_RowDataBound writes a checkbox or radio button whose value joins
 * that row's return fields with '$', depending on the single query value. The search button and
 * the pager both go through ShowData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BrireTo.Order.BLL;
using System.Text;
using System.Data.SqlClient;
using Microsoft.JScript;

namespace BrireTo.Order.controls.PopModel_order
{
    public partial class popModel : BasePageExt
    {
       
        /// <summary>
        /// Text of the single query value, "true" when absent; Convert.ToBoolean parses it on every
        /// row bind, so any other text throws there.
        /// </summary>
        string _single;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitPage();
        }

        protected void InitPage()
        {
            string title = Request["title"] == null ? "" : Request["title"].ToString();
            // The title arrives URI-encoded and is HTML-encoded before it is shown.
            title = GlobalObject.decodeURIComponent(title);

            this.title.Text = HttpUtility.HtmlEncode(title);
            _single = Request.QueryString["single"] == null ? "true" : Request.QueryString["single"].ToString();
            if (!IsPostBack)
            {

                hf_flag.Value = "1";
                this.tabCon.ActiveTabIndex = 0;
            }
            else
            { 
                hf_flag.Value = "0"; }
        }

        protected void btn_query_Click(object sender, EventArgs e)
        {

            int count = 0;//总记录数
            // A new search always starts at page 0 and clears the saved check state before
            // switching to the result tab; when ShowData fails, the query tab stays active.
            if (ShowData(0, ref count))
            {
                hf_CheckState.Value = "";
                this.tabCon.ActiveTabIndex = 1;
            }
            
            
        }

        private DataTable GetShowColumnTable(DataTable dt, string column)
        { //column格式ID:ID,TYPE_NO:型号ID,  GRID:报检单号
            // ShowData passes the spec with spaces removed and upper-cased, so captions arrive
            // upper-case. Columns are projected in list order and renamed by position only when
            // the counts match. A pair without ':' throws, as does a name missing from the table.
            DataView dv = dt.AsDataView();
            string[] cols = column.Split(',');
            List<string> listchecol = new List<string>();
            List<string> listshow = new List<string>();
            foreach (string col in cols)
            {
                listchecol.Add(col.Split(':')[0]);
                listshow.Add(col.Split(':')[1]);
            }
            DataTable newdt = dv.ToTable(false, listchecol.ToArray());
            if (newdt.Columns.Count == listshow.Count)
            {
                for (int i = 0; i < newdt.Columns.Count; i++)
                {
                    newdt.Columns[i].ColumnName = listshow[i];
                }
            }
            return newdt;
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            this.tabCon.ActiveTabIndex = 0;
        }
        protected void Pager1_PageIndexChanging(object sender, MyControlsNew.PageEventArgs e)
        {
            int count = 0;
            // count starts at 0 and ShowData fills it only on success, so a failed page load sets
            // the pager's item count to 0.
            ShowData(e.NewPageIndex, ref count);
            Pager1.ItemCount = count;
        }

        private bool ShowData(int pageindex, ref int count)
        {
            try
            {

                string sqlwhere = this.hf_Sql.Value;


                // The hidden value is unescaped and checked for emptiness before decryption; an
                // empty value returns false and leaves the grid untouched.
                sqlwhere = GlobalObject.unescape(sqlwhere).Trim();

                string showcol = this.hf_Col.Value.Replace(" ", "").ToUpper();

                if (sqlwhere.Trim().Length == 0)
                {
                    return false;
                }
                sqlwhere = BaseUtilsNew.Security.Decrypt_DC(sqlwhere);
                ControlerBLL logic = new ControlerBLL();

                #region 执行SQL
                DataTable dtResult = logic.ExecuteSqlToTable(10, pageindex, sqlwhere, null);
                // Cached in ViewState because GetReturnValue reads this table by row index while
                // GridView1 binds, including on later postbacks.
                ViewState["dt_onlyyou"] = dtResult;
                // hf_ReturnList must read "true" or "false". When true, the full unpaged result,
                // cut down to the '$'-separated return fields, goes into the session as dtAllData;
                // Button1_Click removes it.
                bool allSel = System.Convert.ToBoolean(this.hf_ReturnList.Value);
                if (allSel)
                {//如果返回选中全部记录
                    string returnstr = hf_ReturnField.Value.Replace(" ", "");
                    DataView dv = new DataView(logic.ExecuteSqlToTable(-1, -1, sqlwhere, null));
                    this.Session["dtAllData"] = dv.ToTable(false, returnstr.Split('$'));

                }
                #endregion
                #region 计算总数
                // The count query reuses everything after the outer from: for "select a,b from t
                // where x=1" the index is 15, giving "select count(1) from  t where x=1".
                string countSql = "select count(1) from " + sqlwhere.Substring(getSqlcondition(sqlwhere, 0));
                // A blank first cell counts as 0; non-numeric text makes int.Parse throw into the
                // catch below.
                string retCount = logic.ExecuteSqlToTable(-1, -1, countSql, null).Rows[0][0].ToString();
                if (string.IsNullOrEmpty(retCount.Trim()))
                {
                    count = 0;
                }
                else
                {
                    count = int.Parse(retCount);
                }
                Pager1.PageIndex = pageindex;

                Pager1.ItemCount = count;

                GridView1.DataSource = GetShowColumnTable(dtResult, showcol);
                GridView1.DataBind();
                #endregion
                return true;
            }
            catch (Exception e)
            {
                // The message is HTML-encoded before being written, and false tells callers not to
                // switch tabs.
                Response.Write("<span style='color:red'>" + HttpUtility.HtmlEncode(e.Message) + "</span>");
                return false;
            }
        }

        /// <summary>
        /// Decodes %XX sequences through Uri.HexUnescape, which moves i past each one; other
        /// characters, '%' in a %uXXXX form included, are copied unchanged.
        /// </summary>
        public string UnEscape(string str)
        {
            if (str == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            int len = str.Length;
            for (int i = 0; i != len; )
            {
                if (Uri.IsHexEncoding(str, i))
                    sb.Append(Uri.HexUnescape(str, ref i));
                else
                    sb.Append(str[i++]);
            }
            return (sb.ToString());
        }

        /// <summary>
        /// Keeps letters, digits and - _ / \ . and turns any other character into %XX, so a space
        /// becomes %20; Uri.HexEscape throws for characters above U+00FF that are not letters or
        /// digits.
        /// </summary>
        public string Escape(string str)
        {
            if (str == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            int len = str.Length;
            for (int i = 0; i != len; ++i)
            {
                char c = str[i];
                if (Char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '/' || c == '\\' || c == '.')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(Uri.HexEscape(c));
                }
            }
            return (sb.ToString());
        }

        /// <summary>
        /// Writes each UTF-16 code unit as %uXXXX. Encoding.Unicode is little-endian, so the high
        /// byte at i+1 is written first: '中' (U+4E2D) gives bytes 2D 4E and the text %u4E2D.
        /// </summary>
        private string Escape_HZ(string s) {
            StringBuilder result = new StringBuilder();
            byte[] bArr;
            bArr = System.Text.Encoding.Unicode.GetBytes(s);
            for (int i = 0; i < bArr.Length; i += 2)
            {
                result.Append("%u");
                result.Append(String.Format("{0:X2}", bArr[i + 1]));
                result.Append(String.Format("{0:X2}", bArr[i]));
            }
            return result.ToString();
        }
        /// <summary>
        /// Reverses Escape_HZ by dropping the leading "%u", splitting on the rest and rebuilding
        /// each little-endian byte pair, so "%u4E2D" yields bt[0]=0x2D, bt[1]=0x4E. An empty string
        /// makes Remove throw, groups shorter than four hex digits make Substring throw, and
        /// characters after the fourth are ignored.
        /// </summary>
        private string UnEscape_HZ(string s)
        {
            string str = s.Remove(0, 2);
            String[] strArray = str.Split(new string[] { "%u" }, StringSplitOptions.None);
            byte[] bt = new byte[strArray.Length * 2];
            int j = 0, k = 0;
            while (j < strArray.Length)
            {
                bt[k + 1] = System.Convert.ToByte(strArray[j].Substring(0, 2), 16);
                bt[k] = System.Convert.ToByte(strArray[j].Substring(2, 2), 16);
                j++;
                k += 2;
            }
            str = System.Text.Encoding.Unicode.GetString(bt);
            return str;
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            Literal lb = e.Row.Cells[0].FindControl("lit_HtmlControl") as Literal;
            // The header row has RowIndex -1, for which GetReturnValue returns the empty string.
            string returnValue = GetReturnValue(e.Row.RowIndex);
            bool single = System.Convert.ToBoolean(_single);
            // The key is the first '$' field. When that field is empty the '$' sits at index 0, so
            // the whole value is used as the key.
            string returnKey = returnValue.IndexOf("$") > 0 ? returnValue.Split('$')[0] : returnValue;
            if (lb != null)
            {

                if (!single)
                    lb.Text = "<input id='check_" + HttpUtility.HtmlEncode(returnKey) + "' type=\"checkbox\" name=\"check_onlyyou\" value=\"" + HttpUtility.HtmlEncode(returnValue) + "\"  onclick='SaveCheckState(this)'/>";
                else
                    lb.Text = "<input id='radio_" + HttpUtility.HtmlEncode(returnKey) + "' type=\"radio\" name=\"radio_onlyyou\" value=\"" + HttpUtility.HtmlEncode(returnValue) + "\" onclick='SaveCheckState(this)'/>";
            }
        }
        /// <summary>
        /// Joins the row's values for each '$'-separated return field with '$': fields "ID$NAME" on
        /// a row holding 5 and Pen give "5$Pen". A field that is not a column name is read by the
        /// segment after its first '.', so "t.ID" reads column ID; such a field without a '.'
        /// throws.
        /// </summary>
        private string GetReturnValue(int rowdinex)
        {
            if (rowdinex < 0)
            {
                return "";
            }
            string s = "";
            DataTable dtdata = this.ViewState["dt_onlyyou"] as DataTable;
            string[] returnfileds = hf_ReturnField.Value.Replace(" ", "").Split('$');
            for (int i = 0; i < returnfileds.Length; i++)
            {
                if (dtdata.Columns.Contains(returnfileds[i]))
                {
                    s = s + dtdata.Rows[rowdinex][returnfileds[i]].ToString() + "$";
                }
                else 
                { s = s + dtdata.Rows[rowdinex][returnfileds[i].Split('.')[1]].ToString() + "$"; }
            }

            // Removes the separator added after the last field.
            if (s.EndsWith("$"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }





        protected void Button1_Click(object sender, EventArgs e)
        {
            Session.Remove("dtAllData");
        }

        /// <summary>
        /// Turns a '$' list into a comma list: "A$B" builds "A ,B ," and the trailing comma is cut,
        /// leaving "A ,B ". Without a '$' after the first character, the original text is returned
        /// with its spaces.
        /// </summary>
        private string GetSelectColStr(string col)
        {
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
        /// Replaces the select list between the first "select" and the first "from" with selcol:
        /// for "select a from t" and "b", start is 7 and end is 8, giving "select b from t". The
        /// search is case-sensitive, so both keywords must be lower-case.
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



        #region 判断from是用于查询还是wm_concat时的分割
        /// <returns>from所在索引</returns>
        private int getSqlcondition(string sql, int startindex)
        {
            // Takes the text up to the next "from". If it has as many "select" as "from"
            // occurrences, that from is the outer one and the index just past it is returned;
            // otherwise the search repeats after it. For "select (select x from u) y from t" the
            // first try fails (3 vs 2 parts) and the second returns 31. With no further from,
            // IndexOf gives -1 and the result is 3.
            string s = sql.Trim().ToLower();

            int end = s.IndexOf("from", startindex) + 4;
            string[] strary = s.Substring(0, end).Split(new string[] { "select" }, StringSplitOptions.None);
            string[] strstr = s.Substring(0, end).Split(new string[] { "from" }, StringSplitOptions.None);
            if (strary.Length == strstr.Length)
            {

                return end;

            }
            else
            {
                return getSqlcondition(s, end);
            }
        }
        #endregion
    }
}
