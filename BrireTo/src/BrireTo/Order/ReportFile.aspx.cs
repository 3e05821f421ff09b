/*
 * Serves the server side of a report grid: it answers posted actions with JSON and streams an
 * Excel download. A post with op=Print rebuilds the query from request parameters, runs it and
 * returns an HTML table. A post with op=Export only prepares the query, stores it in Session under
 * a key derived from the column layout, and returns that key. A later request that carries the key
 * as uid reruns the stored query and writes an Aspose.Cells workbook as an attachment. The column
 * layout arrives as JSON header rows of ColumnInfo, which MakeColData flattens into the data
 * columns that both outputs use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Data;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using BrireTo.Order.BLL;


namespace BrireTo.Order
{
    /// <summary>
    /// 查询展示表的后台输出文件,包括：展示数据，生成导出文件，生成打印页面
    /// </summary>
    public partial class ReportFile : BasePage_p
    {
        /// <summary>
        /// Dispatches on the posted op value; when no op is posted, the request is treated as the
        /// second step of an export and must carry the uid returned by the Export action.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Logged-out callers are redirected before any parameter is read, so they get neither
            // a JSON answer nor a file.
            if (IsLogOut())
            {
                Response.Redirect("~/index.html");
                return;
            }
            string op = Request.Form["op"];
            if (!string.IsNullOrEmpty(op))//动作处理 op:动作名称
            {
                try
                {
                    // An op value other than Export or Print matches no case, so nothing is
                    // written; because Render is emptied, the response body stays empty.
                    switch (op)
                    {
                        // Export does not query data; it only saves the rebuilt query in Session
                        // and returns its key in BackObject for the follow-up download request.
                        case "Export":
                            {
                                BaseUtilsNew.ResultClass rc = this.GenExcelFile();
                                Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(rc));
                            }
                            break;
                        case "Print":
                            {
                                string rMsg = "", strHtml = "";
                                int nRet = 0;
                                // GenPrintHtml reports 0 on success, 1 when more than 100 rows
                                // came back without all=1, and -1 when it caught an exception; the
                                // flag is passed to the client unchanged.
                                nRet = GenPrintHtml(ref strHtml, ref rMsg);
                                BaseUtilsNew.ResultClass rc = new BaseUtilsNew.ResultClass();
                                if (nRet == 0)
                                {
                                    rc.SuccFlag = 0;
                                    rc.BackObject = strHtml;
                                }
                                else
                                {
                                    // On a nonzero flag strHtml was never filled, so BackObject
                                    // carries the initial empty string and ErrorMsg carries either
                                    // the confirmation prompt or the exception message.
                                    rc.SuccFlag = nRet;
                                    rc.BackObject = strHtml;
                                    rc.ErrorMsg = rMsg;
                                }
                                Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(rc));
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the action, including parameter parsing or decryption
                    // failures in GetParamInfo, is returned as SuccFlag -1 with the exception
                    // message.
                    BaseUtilsNew.ResultClass rc = new BaseUtilsNew.ResultClass();
                    rc.SuccFlag = -1;
                    rc.ErrorMsg = ex.Message;
                    Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(rc));
                }
            }
            else//生成导出的excel文件,会传入uid参数
            {
                try
                {
                    // Without a uid, or without a stored export in Session, the request ends with
                    // an empty response.
                    if (Request.QueryString["uid"] == null)
                        return;
                    if (Session["__reportmodel_sqlparam__"] == null)
                        return;
                    // This is the object GenExcelFile stored under this key; the key is fixed, so
                    // each session holds one export and a newer Export call replaces an older one.
                    ReportParamInfo reportParamInfo = Session["__reportmodel_sqlparam__"] as ReportParamInfo;
                    string gridtitle = BaseUtilsNew.WebRequest.GetRequestParam("gridtitle");
                    
                    string requestUid = Request.QueryString["uid"];
                    string sessionUid = reportParamInfo.GUID;
                    // The download runs only when uid equals the stored GUID, which is the MD5 of
                    // the column JSON, so the client must send back the key returned by Export.
                    if (!string.IsNullOrEmpty(requestUid) && sessionUid == requestUid)
                    {
                        BrireTo.Order.BLL.ControlerBLL cBll = new BrireTo.Order.BLL.ControlerBLL();
                        System.Data.DataTable rdata = null;
                        // Uses the paging stored with the query; pageIndex and pageSize are -1
                        // when the Export post had no page or rows values.
                        rdata = cBll.Getdata(reportParamInfo.pageSize, reportParamInfo.pageIndex, reportParamInfo.SQL);
                        // gridtitle from this download request, not from the Export post, becomes
                        // the file name.
                        DataTableToExcel(rdata, gridtitle, reportParamInfo);
                    }

                }
                catch (Exception ex)
                {
                    // Errors here are written as plain text, not as the JSON result class used by
                    // the op actions.
                    Response.Write(ex.Message);
                }

                
            }
        }

        /// <summary>
        /// Overriding Render without calling the base class suppresses the page's own markup, so
        /// the response holds only what Response.Write and BinaryWrite put there.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            
        }

        /// <summary>
        /// Builds a ReportParamInfo from request parameters: it decodes and decrypts the sql value,
        /// expands it through ControlerBLL and Report_h, appends column filters, and decodes the
        /// column layout and the sum list. GUID is left empty for the caller to fill.
        /// </summary>
        private ReportParamInfo GetParamInfo()
        { 
            //参数列表：
            string page = BaseUtilsNew.WebRequest.GetRequestParam("page");
            string rows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
            string sql = BaseUtilsNew.WebRequest.GetRequestParam("sql");
            string sort = BaseUtilsNew.WebRequest.GetRequestParam("sort");
            string order = BaseUtilsNew.WebRequest.GetRequestParam("order");
            string param = BaseUtilsNew.WebRequest.GetRequestParam("params");
            string col_filter_params = BaseUtilsNew.WebRequest.GetRequestParam("col_filter_params");
            string column = BaseUtilsNew.WebRequest.GetRequestParam("column");
            string sumcolumn = BaseUtilsNew.WebRequest.GetRequestParam("sumcolumn");
            string gridtitle = BaseUtilsNew.WebRequest.GetRequestParam("gridtitle");
           
            // The client sends page 1-based and it is stored 0-based, so page=3 gives pageIndex 2;
            // a missing page or rows value gives -1, and non-numeric values throw FormatException.
            int pageIndex = string.IsNullOrEmpty(page) ? -1 : (Convert.ToInt32(page) - 1);
            int pageSize = string.IsNullOrEmpty(rows) ? -1 : Convert.ToInt32(rows);
            // Order matters here: %20 becomes + first, UrlDecode then turns + into a space and
            // decodes the other escapes, and any %2b still present afterwards becomes a literal +.
            sql = sql.Replace("%20", "+");
           
            sql = HttpUtility.UrlDecode(sql);
            sql = sql.Replace("%2b", "+");
            // The match is case-insensitive, so any occurrence of SELECT or WHERE in the decoded
            // value rejects it. Only text without those words goes to Decrypt_DC, and plain SQL
            // ends in the sql参数无效 exception.
            Regex reg = new Regex("(SELECT)|(WHERE)|(select)|(where)", RegexOptions.IgnoreCase);
            if (!reg.IsMatch(sql))
            {
                sql = BaseUtilsNew.Security.Decrypt_DC(sql, null);
            }
            else
            {
                throw new Exception("sql参数无效");
            }
            param = HttpUtility.UrlDecode(param);
            col_filter_params = HttpUtility.UrlDecode(col_filter_params);
            ControlerBLL cBll = new ControlerBLL();
            NORLATEC.Web.controls.ReportModel.Report_h rh = new NORLATEC.Web.controls.ReportModel.Report_h();
            // The decrypted query is first expanded with the URL-decoded params value and then
            // passed through AnalyseSQLQx; each step returns the query text used from here on.
            sql = cBll.AnalyseSQL(sql, param);
            sql = rh.AnalyseSQLQx(sql);
            if (!string.IsNullOrEmpty(col_filter_params))
            {
                // Column filters wrap the query as a subquery so each filter can be appended with
                // and; two filters give select * from (q) where 1=1 and f1 and f2, with each
                // clause built by MakeSQLParamValue.
                sql = "select * from (" + sql + ") where 1=1";
                List<ColumnFilterParam> columnFilterList = new List<ColumnFilterParam>();
                // A JSON null yields a null list, which the check below skips, leaving the where
                // 1=1 wrapper with no extra conditions.
                columnFilterList = JsonConvert.DeserializeObject<List<ColumnFilterParam>>(col_filter_params);
                if (columnFilterList != null && columnFilterList.Count > 0)
                {
                    foreach (ColumnFilterParam filterParam in columnFilterList)
                    {
                        sql = sql + " and " + cBll.MakeSQLParamValue(filterParam);
                    }
                }
            }
            column = HttpUtility.UrlDecode(column);
            sumcolumn = HttpUtility.UrlDecode(sumcolumn);
            // column and sumcolumn are URL-decoded and then JavaScript-unescaped, so values
            // escaped twice on the client arrive as plain JSON text.
            string col = Microsoft.JScript.GlobalObject.unescape(column);
            // Double quotes are stripped from the sum list, so "AMT","QTY" becomes AMT,QTY, the
            // comma-separated form that the totals code splits.
            string sumCol = Microsoft.JScript.GlobalObject.unescape(sumcolumn).Replace("\"", "");

            // GUID stays empty here; only GenExcelFile sets it.
            ReportParamInfo reportParamInfo = new ReportParamInfo { SQL = sql, column = col, sumcolumn = sumCol, GUID = "",pageIndex=pageIndex,pageSize=pageSize };
            return reportParamInfo;
        }

        /// <summary>
        /// 生成导出的excel文件
        /// </summary> 
        private BaseUtilsNew.ResultClass GenExcelFile()
        {
            // Prepares an export without running the query. The key is the MD5 of the column
            // layout JSON, so two exports with the same layout get the same key, and each call
            // overwrites the Session slot. The key goes back in BackObject for the client to send
            // as uid.
            BrireTo.Order.BLL.ControlerBLL cBll = new BrireTo.Order.BLL.ControlerBLL();
            ReportParamInfo reportParamInfo = GetParamInfo();
           
            string guid = BaseUtilsNew.Security.GetMD5(reportParamInfo.column, "UTF-8");
            reportParamInfo.GUID = guid;
            Session["__reportmodel_sqlparam__"] = reportParamInfo;
            BaseUtilsNew.ResultClass rc = new BaseUtilsNew.ResultClass { SuccFlag = 0, BackObject = guid };
            return rc;
        }

        /// <summary>
        /// Writes dtData to the first worksheet in three parts: up to three header rows from the
        /// column layout, one row per data row, and an optional totals row. It then streams the
        /// workbook as an .xls attachment and ends the response; a null table writes nothing.
        /// </summary>
        private void DataTableToExcel(DataTable dtData, string fileName, ReportParamInfo reportParamInfo)
        {
            if (dtData != null)
            {
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook();
                Aspose.Cells.Worksheet sheet1 = workbook.Worksheets[0];
                int rowPos = 0;
                int headerCount = 0;
                int qsp = 1;//col span
                int hsp = 1;//row span
                // The layout needs at least one header row, because columns[0] is read without a
                // check; the second and third rows are optional and are reached only through
                // subfieldsInx2 and subfieldsInx3 indices.
                List<List<ColumnInfo>> columns = JsonConvert.DeserializeObject<List<List<ColumnInfo>>>(reportParamInfo.column);
                rowPos = 0;
                List<ColumnInfo> firstHeaderArr = columns[0];
                List<ColumnInfo> secondHeaderArr = columns.Count > 1 ? columns[1] : null;
                List<ColumnInfo> thirdHeaderArr = columns.Count > 2 ? columns[2] : null;
                if (firstHeaderArr != null && firstHeaderArr.Count > 0)//firstHeader header
                {
                    int colPos = 0;
                    headerCount = 1;
                    // Each visible top-level caption is merged over rowspan rows and colspan
                    // columns from its position, and the next caption starts colspan columns to
                    // the right: captions with colspan 2 and 1 land at columns 0 and 2.
                    foreach (ColumnInfo colInfo in firstHeaderArr)
                    {
                        if (colInfo.hidden)
                            continue;
                        qsp = 1;
                        hsp = 1;
                        if (!string.IsNullOrEmpty(colInfo.colspan))
                            qsp = int.Parse(colInfo.colspan);
                        if (!string.IsNullOrEmpty(colInfo.rowspan))
                            hsp = int.Parse(colInfo.rowspan);
                        Aspose.Cells.Cell cell = sheet1.Cells[rowPos, colPos];
                        cell.Value = colInfo.caption;
                        cell.SetStyle(new Aspose.Cells.Style() { HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center });//居中
                        sheet1.Cells.Merge(rowPos, colPos, hsp, qsp);
                        // subfieldsInx2 lists indices into the second header row. Those captions
                        // are written side by side in row 1, starting under the parent's column,
                        // so 0,1 puts the first two second-row captions at colPos and colPos+1.
                        if (!string.IsNullOrEmpty(colInfo.subfieldsInx2))
                        {
                            string[] subIndex = colInfo.subfieldsInx2.Split(',');
                            if (subIndex.Length > 0)//second header
                            {
                                // headerCount records how many header rows were written, so the
                                // data rows start right below them.
                                headerCount = 2;
                                int subColPos = colPos;
                                foreach (string strI in subIndex)
                                {
                                    ColumnInfo subcols = secondHeaderArr[int.Parse(strI)];
                                    if (subcols == null)
                                        continue;
                                    sheet1.Cells[rowPos + 1, subColPos].Value = subcols.caption;
                                    sheet1.Cells[rowPos + 1, subColPos].SetStyle(new Aspose.Cells.Style() { HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center });//居中
                                    subColPos += 1;
                                }

                            }

                        }
                        // Third-level captions follow the same scheme using subfieldsInx3 indices
                        // into the third header row, written in row 2.
                        if (!string.IsNullOrEmpty(colInfo.subfieldsInx3))
                        {
                            string[] subIndex3 = colInfo.subfieldsInx3.Split(',');
                            if (subIndex3.Length > 0)//third header
                            {
                                headerCount = 3;
                                int subColPos = colPos;
                                foreach (string strI3 in subIndex3)
                                {
                                    ColumnInfo subcols = thirdHeaderArr[int.Parse(strI3)];
                                    if (subcols == null)
                                        continue;
                                    sheet1.Cells[rowPos + 2, subColPos].Value = subcols.caption;
                                    sheet1.Cells[rowPos + 2, subColPos].SetStyle(new Aspose.Cells.Style() { HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center });//居中
                                    subColPos += 1;
                                }

                            }

                        }
                        colPos = colPos + qsp;
                    }
                }

                rowPos = headerCount;

                int colPosData = 0;

                //fetch data
                List<ColumnInfo> dataColumns = MakeColData(columns);
                // The data columns come from MakeColData, so their left-to-right order is the
                // flattened header order. Each cell takes the DataRow value of the column's field,
                // and a field that is not in the table throws.
                foreach (DataRow row in dtData.Rows)
                {
                    colPosData = 0;
                    foreach (ColumnInfo colInfo in dataColumns)
                    {

                        sheet1.Cells[rowPos, colPosData].Value = row[colInfo.field];
                        if (!string.IsNullOrEmpty(colInfo.width))
                        {
                            // The column width is set in pixels from the layout and reapplied with
                            // the same value on every row.
                            sheet1.Cells.SetColumnWidthPixel(colPosData, int.Parse(colInfo.width));
                        }

                        Aspose.Cells.Style tempStyle = new Aspose.Cells.Style();
                        // align is compared case-insensitively and a null align keeps the default
                        // alignment; cells of fieldType M also get built-in number format 2.
                        if ((colInfo.align ?? "").ToUpper() == "CENTER")
                            tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                        if ((colInfo.align ?? "").ToUpper() == "LEFT")
                            tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Left;
                        if ((colInfo.align ?? "").ToUpper() == "RIGHT")
                            tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Right;
                        if (colInfo.fieldType == "M")
                        {
                            tempStyle.Number = 2;
                        }
                        sheet1.Cells[rowPos, colPosData].SetStyle(tempStyle);
                        colPosData += 1;
                    }
                    rowPos += 1;
                }
                // The totals row follows the last data row. A data column whose field appears in
                // sumcolumn (compared case-insensitively) gets the DataTable sum of that field;
                // the first column not in the list gets the 总合计： label, and later ones stay empty.
                if (!string.IsNullOrEmpty(reportParamInfo.sumcolumn))
                {
                    string sumColInfo = "";
                    int hasFetchIndex = 0;//是否已输出总合计标题
                    colPosData = 0;
                    string[] sumColArr = reportParamInfo.sumcolumn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (ColumnInfo collInfo in dataColumns)
                    {
                        // SingleOrDefault throws InvalidOperationException if the same field is
                        // listed twice in sumcolumn.
                        sumColInfo = sumColArr.SingleOrDefault(o => o.ToLower() == collInfo.field.ToLower());
                        if (string.IsNullOrEmpty(sumColInfo))
                        {
                            if (hasFetchIndex == 0)
                            {
                                sheet1.Cells[rowPos, colPosData].Value = "总合计：";
                                Aspose.Cells.Style tempStyle = new Aspose.Cells.Style();
                                if ((collInfo.align ?? "").ToUpper() == "CENTER")
                                    tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                                if ((collInfo.align ?? "").ToUpper() == "LEFT")
                                    tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Left;
                                if ((collInfo.align ?? "").ToUpper() == "RIGHT")
                                    tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Right;
                                sheet1.Cells[rowPos, colPosData].SetStyle(tempStyle);
                                hasFetchIndex = 1;
                            }
                        }
                        else
                        {
                            // DataTable.Compute returns DBNull when the column has no non-null
                            // values, so an empty table writes an empty total.
                            object sumObj = dtData.Compute("sum(" + sumColInfo + ")", "");
                            sheet1.Cells[rowPos, colPosData].Value = sumObj;

                            Aspose.Cells.Style tempStyle = new Aspose.Cells.Style();
                            if ((collInfo.align ?? "").ToUpper() == "CENTER")
                                tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                            if ((collInfo.align ?? "").ToUpper() == "LEFT")
                                tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Left;
                            if ((collInfo.align ?? "").ToUpper() == "RIGHT")
                                tempStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Right;
                            tempStyle.Number = 2;
                            sheet1.Cells[rowPos, colPosData].SetStyle(tempStyle);
                        }
                        colPosData += 1;
                    }
                }
                string tempFileName = HttpUtility.UrlEncode(fileName, Encoding.UTF8);
                // The file name is URL-encoded as UTF-8 so non-ASCII titles survive the header,
                // and .xls is appended; Response.End stops the page once the bytes are written.
                Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, Encoding.UTF8) + ".xls");
                Response.ContentType = "application/ms-excel";
                Response.ContentEncoding = System.Text.Encoding.UTF8;
                Response.Charset = "GB2312";
                Response.BinaryWrite(workbook.SaveToStream().ToArray());
                Response.End();
            }
        }

        /// <summary>
        /// Builds an HTML table for printing from the same rebuilt query: a thead with every header
        /// row, a tbody with one row per data row, and an optional totals row. It returns 0 with
        /// strHtml set, 1 with a prompt when more than 100 rows came back and all is not 1, or -1
        /// after logging a caught exception.
        /// </summary>
        private int GenPrintHtml(ref string strHtml, ref string rMsg)
        {
            try
            {
                string all = BaseUtilsNew.WebRequest.GetRequestParam("all");
                BrireTo.Order.BLL.ControlerBLL cBll = new BrireTo.Order.BLL.ControlerBLL();
                
                ReportParamInfo reportParamInfo = GetParamInfo();

                System.Data.DataTable rdata = null;
                rdata = cBll.Getdata(reportParamInfo.pageSize, reportParamInfo.pageIndex, reportParamInfo.SQL);
                // The 100-row limit asks for confirmation rather than capping the output: the
                // client can repeat the request with all=1 to print every row.
                if (rdata != null && rdata.Rows.Count > 100 && all!="1")//视图打印限制
                {
                    rMsg = "打印条数过多,是否继续?";
                    return 1;
                }
                List<List<ColumnInfo>> columns = JsonConvert.DeserializeObject<List<List<ColumnInfo>>>(reportParamInfo.column);
                
                StringBuilder t_html = new StringBuilder();
                int tableWidth = 0;
                //求出列的总宽度
                foreach (List<ColumnInfo> colInfo in columns)
                {
                    // Table width is the sum of the visible widths across all header rows, with
                    // empty widths counting as 0: top-row widths 100 and 200 plus a second-row
                    // width 50 give 350px.
                    tableWidth += colInfo.Where(o => !o.hidden).Sum(o => int.Parse(string.IsNullOrEmpty(o.width) ? "0" : o.width));
                }

                t_html.Append("<table cellspacing=\"0\" rules=\"all\" border=\"1\" classid = 'divForLoadUrl_autoloadtable' style=\"border-collapse:collapse;width:" + tableWidth + "px;\">");
                int qsp = 1;
                int hsp = 1;

                //生成列头部
                {
                    t_html.Append("<thead>");
                    // Each non-empty header row becomes one tr. colspan and rowspan come straight
                    // from the layout, so the browser places the cells, unlike the Excel path,
                    // which computes positions itself.
                    foreach (List<ColumnInfo> clist in columns)
                    {
                        if (clist == null || clist.Count == 0)
                            continue;
                        t_html.Append("<tr>");
                        foreach (ColumnInfo c in clist)
                        {
                            if (c.hidden)
                                continue;
                            qsp = 1;
                            hsp = 1;
                            if (!string.IsNullOrEmpty(c.colspan))
                                qsp = int.Parse(c.colspan);
                            if (!string.IsNullOrEmpty(c.rowspan))
                                hsp = int.Parse(c.rowspan);
                            t_html.Append("<td colspan='" + qsp + "' rowspan='" + hsp + "' style='text-align:" + HttpUtility.HtmlEncode(c.align) + ";width:" + HttpUtility.HtmlEncode(c.width) + "px'>" + HttpUtility.HtmlEncode(c.caption) + "</td>");
                            
                        }
                        t_html.Append("</tr>");
                    }
                    t_html.Append("</thead>");
                }

                //生成数据部分
                {
                    // The body and totals use the flattened data columns, keeping the column order
                    // of the Excel export. A null table from Getdata fails in this loop and is
                    // reported as -1 by the catch.
                    List<ColumnInfo> collists = MakeColData(columns);
                    t_html.Append("<tbody>");
                    foreach (DataRow drow in rdata.Rows)
                    {   
                        t_html.Append("<tr>");
                        foreach (ColumnInfo c in collists)
                        {
                            // Cell values and the align and width fragments are HTML-encoded
                            // before they go into the markup.
                            t_html.Append("<td style='text-align:" + HttpUtility.HtmlEncode(c.align) + ";width:" + HttpUtility.HtmlEncode(c.width) + "px'>" + HttpUtility.HtmlEncode(drow[c.field].ToString()) + "</td>");
                        }
                        t_html.Append("</tr>");
                    }
                    t_html.Append("</tbody>");

                    //生成数据表尾部
                    if (!string.IsNullOrEmpty(reportParamInfo.sumcolumn))
                    {
                        // The totals row is appended after tbody and follows the same label and
                        // sum rule as DataTableToExcel, but columns after the label that are not
                        // summed get an empty td so the row stays aligned.
                        t_html.Append("<tr>");
                        string sumColInfo = "";
                        int hasFetchIndex = 0;//是否已输出总合计标题
                        string[] sumColArr = reportParamInfo.sumcolumn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (ColumnInfo collInfo in collists)
                        {
                            sumColInfo = sumColArr.SingleOrDefault(o => o.ToLower() == collInfo.field.ToLower());
                            if (string.IsNullOrEmpty(sumColInfo))
                            {
                                if (hasFetchIndex == 0)
                                {
                                    t_html.Append("<td style='text-align:" + HttpUtility.HtmlEncode(collInfo.align) + ";width:" + HttpUtility.HtmlEncode(collInfo.width) + "px'>总合计：</td>");
                                    hasFetchIndex = 1;
                                }
                                else
                                {
                                    t_html.Append("<td></td>");
                                }
                            }
                            else
                            {
                                // Sums are written in their default string form, with no number
                                // formatting.
                                object totalobj = rdata.Compute("sum(" + sumColInfo + ")", "");
                                t_html.Append("<td style='text-align:" + HttpUtility.HtmlEncode(collInfo.align) + ";width:" + HttpUtility.HtmlEncode(collInfo.width) + "px'>" + totalobj + "</td>");
                            }
                        }
                        t_html.Append("</tr>");
                    }
                    t_html.Append("</table>");
                }
                strHtml = t_html.ToString();
                return 0;
            }
            catch (Exception e) 
            {
                // The exception is logged and its message goes back to Page_Load through rMsg.
                Log.Error("查询打印",e);
                rMsg = e.Message; 
                return -1;
            }
        }

        /// <summary>
        /// Flattens the header layout into leaf data columns in display order. For each visible
        /// top-level column it adds the column itself if it has a field, then its second-row
        /// children by subfieldsInx2 index, then its third-row children by subfieldsInx3 index.
        /// Children are added when they have a field, whatever their own hidden flag. Example: a
        /// top column with no field and subfieldsInx2 0,1 over second-row fields A and B yields A,
        /// B.
        /// </summary>
        private List<ColumnInfo> MakeColData(List<List<ColumnInfo>> objListList)
        {
            List<ColumnInfo> returnColInfo = new List<ColumnInfo>();
            foreach (ColumnInfo col in objListList[0])
            {
                if (!string.IsNullOrEmpty(col.field) && (!col.hidden))
                {
                    returnColInfo.Add(col);
                }
                if (!string.IsNullOrEmpty(col.subfieldsInx2) && objListList.Count > 1 && (!col.hidden))
                {
                    string[] subFieldsArr2 = col.subfieldsInx2.Split(',');
                    // The index list is used only when it has no more entries than the referenced
                    // header row has columns.
                    if (subFieldsArr2 != null && subFieldsArr2.Length <= objListList[1].Count)
                    {
                        foreach (string s in subFieldsArr2)
                        {
                            ColumnInfo tempCol = objListList[1][int.Parse(s)];
                            if (!string.IsNullOrEmpty(tempCol.field))
                                returnColInfo.Add(tempCol);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(col.subfieldsInx3) && objListList.Count > 2 && (!col.hidden))
                {
                    string[] subFieldsArr2 = col.subfieldsInx3.Split(',');
                    if (subFieldsArr2 != null && subFieldsArr2.Length <= objListList[2].Count)
                    {
                        foreach (string s in subFieldsArr2)
                        {
                            ColumnInfo tempCol = objListList[2][int.Parse(s)];
                            if (!string.IsNullOrEmpty(tempCol.field))
                                returnColInfo.Add(tempCol);
                        }
                    }
                }
            }

            return returnColInfo;
        }
    }

    /// <summary>
    /// One node of the client's column layout, deserialized from the column JSON. Numeric settings
    /// such as width, colspan and rowspan are strings that are parsed with int.Parse where they are
    /// used, so non-numeric values throw.
    /// </summary>
    [Serializable]
    public class ColumnInfo
    {
        /// <summary>
        /// 对应后台的字段名
        /// </summary>

        public string field;
        public string width;//显示的宽度
        public string caption;//列显示的标题
        public string sortable;//是否可以排序
        public string halign;//table head 的对齐方式
        public string align;//table 显示的对为方式
        public string colspan;//第一列列头合并列数
        public string rowspan;//第一列列头合并行数
        /// <summary>
        /// Hidden top-level columns are skipped in the headers and data, and hidden columns in any
        /// row are left out of the print width sum.
        /// </summary>
        public bool hidden;//是否隐藏
        /// <summary>
        /// Comma-separated indices into the second header row that name this column's children.
        /// </summary>
        public string subfieldsInx2;//子表头的信息2
        public string subfieldsInx3;//子表头的信息3
        /// <summary>
        /// M marks a column whose Excel cells get number format 2.
        /// </summary>
        public string fieldType;//列的字段类型
    }

    /// <summary>
    /// Carries one rebuilt query between requests: GenExcelFile stores it in Session and the uid
    /// download reads it back.
    /// </summary>
    [Serializable]
    public class ReportParamInfo
    {
        public string SQL;//sql
        /// <summary>
        /// -1 when the request had no page value.
        /// </summary>
        public int pageIndex;//当前页码 从0开始
        public int pageSize;//每页的记录数

        /// <summary>
        /// Holds the MD5 of column, which is compared with the uid of the download request.
        /// </summary>
        public string GUID;//存放session 中的Key

        public string column;//显示的列
        /// <summary>
        /// Comma-separated field names, with quotes removed, whose totals appear in the footer row.
        /// </summary>
        public string sumcolumn;//求和的列集合
    }
}
