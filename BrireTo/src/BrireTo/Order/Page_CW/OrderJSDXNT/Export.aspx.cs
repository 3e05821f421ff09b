/*
 * Exports a queried table as a spreadsheet download. With op=excel, ExcelExport reads filter and
 * paging parameters and fetches GetJsdWshTable or GetJsdYshTable depending on lx. ChangeTable then
 * keeps only the listed columns and renames them to their captions. DataTableToExcel renders the
 * result through a GridView as HTML under an .xls file name, and dgExport_RowDataBound formats
 * each rendered row. DataTableToXML writes a table as an XML attachment instead.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace BrireTo.Order.Page_CW.OrderJSDXNT
{
    public partial class Export : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any op other than "excel" leaves the page to render normally without an export.
            string op = WebRequest.GetRequestParam("op");
            if (op == "excel")
            {
                ExcelExport();
            }
        }
        public void ExcelExport()
        {
            // lx "0" selects GetJsdWshTable. Every other value, empty included, selects
            // GetJsdYshTable, which additionally takes ytdm.
            string _lx = WebRequest.GetRequestParam("lx");
            string jsdbh = WebRequest.GetRequestParam("jsdbh");
            string YTDM = WebRequest.GetRequestParam("ytdm");
            string _mdid = WebRequest.GetRequestParam("mdid");
            string bmdm = WebRequest.GetRequestParam("bmdm");
            string wldw = WebRequest.GetRequestParam("wldw");
            string ksrq = WebRequest.GetRequestParam("ksrq");
            string jsrq = WebRequest.GetRequestParam("jsrq");

            string _columns = WebRequest.GetRequestParam("columns");

            string _page = WebRequest.GetRequestParam("page");
            string _rows = WebRequest.GetRequestParam("rows");

            // A missing page or rows becomes -1; page=3, rows=50 gives index 2, size 50. int.Parse
            // throws on non-numeric input here, before the try block.
            int pageIndex = string.IsNullOrEmpty(_page) ? -1 : int.Parse(_page) - 1;
            int pageSize = string.IsNullOrEmpty(_rows) ? -1 : int.Parse(_rows);
            // columns arrives HTML-encoded and is decoded before ChangeTable splits it on ";" and
            // ":".
            _columns = HttpUtility.HtmlDecode(_columns);
            //返回结果
            DataTable dt = null;
            try
            {
                OrderJsdBLL _Export_OrderBLL = new OrderJsdBLL();
                if (_lx == "0")
                {
                
                    dt = _Export_OrderBLL.GetJsdWshTable(pageIndex, pageSize, jsdbh, _mdid, bmdm, wldw, ksrq, jsrq);
                }
                else
                {
                
                    dt = _Export_OrderBLL.GetJsdYshTable(pageIndex, pageSize, jsdbh, YTDM, _mdid, bmdm, wldw, ksrq, jsrq);
                }

                // A null or empty result writes a text message instead of a file.
                if (dt == null || dt.Rows.Count == 0)
                {
                    HttpContext.Current.Response.Write("暂无数据");
                    return;
                }
                dt =  ChangeTable(dt, _columns);

                // The download is named with a fresh GUID, so names never repeat between exports.
                string FileName = Guid.NewGuid().ToString();
               
                DataTableToExcel(dt, FileName);
            }
            catch (Exception ex)
            {
                // Failures are logged and the response gets a short text message instead of a
                // file.
                Log.Error("OrderJSDXNT_h.ExcelExport 异常", ex);
                HttpContext.Current.Response.Write("文件生成失败");
            }


        }
        /// <summary>
        /// column has the form "FIELD:Caption;FIELD2:Caption2". For "CODE:Code;AMT:Amount" on a
        /// table holding both fields, the result has CODE then AMT, renamed Code and Amount. A
        /// trailing ";" yields an empty entry, which isExistsColumn rejects. A matching entry
        /// without ":" throws at index 1.
        /// </summary>
        private DataTable ChangeTable(DataTable dt, string column)
        {
            //列名对应关系
            string[] columnsTemp = column.Split(';');
            List<string> showColumns = new List<string>();
            List<string> captionColumns = new List<string>();
            string[] columnarray = null;
            foreach (string s in columnsTemp)
            {
                columnarray = s.Split(':');
                // The match ignores case and surrounding spaces, while ToTable below receives the
                // names exactly as listed.
                if (isExistsColumn(columnarray[0], dt.Columns))
                {
                    showColumns.Add(columnarray[0]);
                    captionColumns.Add(columnarray[1]);
                }
            }

            // ToTable(false, ...) keeps every row, duplicates included, and orders the columns as
            // listed.
            dt = dt.AsDataView().ToTable(false, showColumns.ToArray());

            // Caption returns the column name when no separate caption is set, which is how each
            // column is paired with its listed field. "<br/>" is removed from the new header.
            foreach (DataColumn dc in dt.Columns)
            {
                for (int i = 0; i < captionColumns.Count; i++)
                {
                    if (dc.Caption.Equals(showColumns[i]))
                        dc.ColumnName = captionColumns[i].Replace("<br/>", "");
                }
            }
            return dt;
        }
        /// <summary>
        /// Returns false for a null or empty collection and for an empty name. Otherwise it
        /// compares names upper-cased and trimmed.
        /// </summary>
        private bool isExistsColumn(string columnName, DataColumnCollection dtColumns)
        {
            bool result = false;
            if (dtColumns == null || dtColumns.Count == 0 || string.IsNullOrEmpty(columnName))
            {
                return result;
            }
            columnName = columnName.ToUpper().Trim();

            foreach (DataColumn col in dtColumns)
            {
                if (col.ColumnName.ToUpper().Trim() == columnName)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// DataTable生成Excel
        /// </summary>
        /// <param name="dtData">数据集</param>
        #region  导出文件
        private void DataTableToExcel(DataTable dtData, string fileName)
        {
            // GridView renders the table as HTML; the browser receives that markup under an .xls
            // name and a spreadsheet content type.
            GridView gvExport = null;

            StringWriter strWriter = null;
            HtmlTextWriter htmlWriter = null;

            if (dtData != null)
            {
                //从服务器下载的文件名称
                HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8);
                // The file name is the URL-encoded GUID plus ".xls", sent as an attachment.
                Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8) + ".xls");
                Response.ContentType = "application nd.ms-excel";
                Response.ContentEncoding = System.Text.Encoding.UTF8;
                Response.Charset = "UTF-8";

                /*
                * 需明确输出的流全部为String
                * StringWriter 可以将流读取为string
                */
                strWriter = new StringWriter();

                //htmlwriter来输出
                htmlWriter = new HtmlTextWriter(strWriter);

                gvExport = new GridView();
                // The handler is attached before DataBind, so every row passes through
                // dgExport_RowDataBound.
                gvExport.RowDataBound += new GridViewRowEventHandler(dgExport_RowDataBound);
                gvExport.DataSource = dtData.DefaultView;
                // Paging is off, so every row of the table is rendered.
                gvExport.AllowPaging = false;
                gvExport.DataBind();

                gvExport.RenderControl(htmlWriter);
                // The rendered table is written into this page's response.
                Response.Write(strWriter.ToString());

            }
        }
        #endregion
        #region DataTable转为XML
        /// <summary>
        /// Appends ".xml" when the name lacks it; the check ignores case.
        /// </summary>
        public void DataTableToXML(DataTable dt, string FileName)
        {
            if (FileName.ToLower().LastIndexOf(".xml") < 0)
            {
                FileName = FileName + ".xml";
            }

            string strXML = "";
            if (dt != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode))
                    {
                        DataSet myds = new DataSet("MyDataSet");
                        // DataSet.Tables.Add throws when the table already belongs to another
                        // DataSet.
                        myds.Tables.Add(dt);

                        dt.WriteXml(writer);

                        // The XML is written as UTF-16 into memory; the whole stream is then read
                        // back into a byte array.
                        int count = (int)stream.Length;
                        byte[] arr = new byte[count];
                        stream.Seek(0, SeekOrigin.Begin);
                        stream.Read(arr, 0, count);
                        // Decoded with UnicodeEncoding to match the UTF-16 writer.
                        UnicodeEncoding utf = new UnicodeEncoding();
                        strXML = utf.GetString(arr).Trim();
                    }
                }

                // Existing headers are cleared before the attachment header is set.
                Response.ClearHeaders();
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(FileName, System.Text.Encoding.UTF8).ToString());
                Response.ContentType = "text/csv";
                Response.Write(strXML.ToString());
            }
        }
        #endregion
        protected void dgExport_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            for (int i = 0; i < e.Row.Cells.Count; i++)
            {
                //设置列类型为文本型如果是导出到csv格式的话那么此语句无效
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Marks each data cell as text, so long digit strings and leading zeros keep
                    // their form when the file is opened.
                    e.Row.Cells[i].Attributes.Add("style", "vnd.ms-excel.numberformat:@");
                }
                else if (e.Row.RowType == DataControlRowType.Header)
                {
                    // Header text is HTML-encoded before rendering.
                    e.Row.Cells[i].Text = HttpUtility.HtmlEncode(e.Row.Cells[i].Text);
                }
            }
        }

    }
}
