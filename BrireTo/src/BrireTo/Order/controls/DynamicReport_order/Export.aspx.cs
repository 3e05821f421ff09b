/*
 * Exports report data in two requests that share state through the session. A POST with op=Export
 * decrypts the posted "sql" value and stores it in the session with the column spec, the file type
 * and a new GUID, then answers with JSON carrying that GUID. A later request without op but with a
 * matching uid query value reads those entries back, runs the query through Report_ExportBLL
 * (paged when both page and rows are given), keeps and renames the listed columns with
 * ChangeTable, and streams the table as an .xls HTML grid or as XML. Errors in either step are
 * written to the response instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using Newtonsoft.Json;
using Microsoft.JScript;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.controls.DynamicReport_order
{
    public class Export : BasePageExt
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A non-empty op form field selects the prepare step; without it the request is
            // treated as the download step.
            string op = Request.Form["op"];

            if (!string.IsNullOrEmpty(op))
            {
                try
                {
                    switch (op)
                    {
                        case "Export":
                            {
                                // The value is URL-decoded, then decrypted, and the result is kept
                                // only in the session; the download step takes its query from
                                // there, not from its own URL.
                                Session["__ExecuteSql"] = BaseUtilsNew.Security.Decrypt_DC(HttpUtility.UrlDecode(Request["sql"].ToString()));
                                // Stored still encoded; the download step URL-decodes and
                                // unescapes it. If it is missing, Session["__Column"].ToString()
                                // later throws and the catch writes the message.
                                Session["__Column"] = Request["column"];

                                string fileType = Request.Form["ft"];

                                Guid uid = Guid.NewGuid();

                                // Only "XML" and "EXCEL" produce a file later; any other ft value
                                // leaves the download response empty.
                                Session["download"] = fileType;
                                Session["uid"] = uid.ToString();

                                // The client must send this uid back in the query string; a later
                                // Export call in the same session overwrites it, so only the
                                // newest uid is accepted.
                                var jsonData = new { success = true, uid = uid.ToString(), errorMsg = "" };
                                Response.Write(JsonConvert.SerializeObject(jsonData));
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    var jsonData = new { success = false, uid = "", errorMsg = ex.Message };
                    Response.Write(JsonConvert.SerializeObject(jsonData));
                }
            }

            else
            {
                try
                {
                    // Missing uid, file type or SQL in the session, or a missing uid in the query,
                    // means nothing is written and the response is empty.
                    if (Request.QueryString["uid"] != null &&
                            Session["uid"] != null &&
                            Session["download"] != null
                            && Session["__ExecuteSql"] != null)
                    {
                        string uid = Request.QueryString["uid"];
                        string uidSession = Session["uid"].ToString();
                        string filename = Guid.NewGuid().ToString();
                        string page = Request.QueryString["page"];
                        string rows = Request.QueryString["rows"];
                        // page is 1-based in the query and 0-based here: page=3 with rows=20 gives
                        // iPage 2 and iRows 20. A non-numeric value makes int.Parse throw, and the
                        // catch writes the message.
                        int iRows = string.IsNullOrEmpty(rows) ? -1 : int.Parse(rows);
                        int iPage = string.IsNullOrEmpty(page) ? -1 : int.Parse(page) - 1;
                        if (!string.IsNullOrEmpty(uid) &&
                                uidSession == uid)
                        {
                            string downlType = Session["download"].ToString();
                            string strWhere = Session["__ExecuteSql"].ToString();
                            // JScript unescape also turns %XX and %uXXXX sequences in the stored
                            // SQL and in the decoded column spec back into characters.
                            strWhere = GlobalObject.unescape(strWhere);
                            string hColumn = HttpUtility.UrlDecode(Session["__Column"].ToString());
                            hColumn = GlobalObject.unescape(hColumn);

                            Report_ExportBLL bll = new Report_ExportBLL();
                            DataTable dt = null;
                            // Unless both paging values are present, the whole result set is
                            // fetched.
                            if (string.IsNullOrEmpty(page) || string.IsNullOrEmpty(rows))
                            {
                                dt = bll.Getdata(strWhere);
                            }
                            else
                            {
                                dt = bll.Getdata(iRows, iPage, strWhere);
                            }

                            dt = ChangeTable(dt, hColumn);
                            switch (downlType)
                            {
                                case "XML":
                                    DataTableToXML(dt, filename);
                                    break;

                                case "EXCEL":
                                    DataTableToExcel(dt, filename);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Response.Write(ex.Message);
                }
            }
        }

        private DataTable ChangeTable(DataTable dt, string column)
        {
            // column is a ';'-separated list of name:caption pairs, e.g. "NAME:Name<br/>;AGE:Age".
            // Empty items, such as one after a trailing ';', are skipped by isExistsColumn. An
            // item without ':' whose name matches a column throws IndexOutOfRangeException at
            // str[1].
            string[] arr = column.Split(';');
            List<string> dcArr = new List<string>();
            List<string> dcCaptionArr = new List<string>();
            string[] str = null;
            foreach (string s in arr)
            {
                str = s.Split(':');
                if (isExistsColumn(str[0], dt.Columns))
                {
                    dcArr.Add(str[0]);
                    dcCaptionArr.Add(str[1]);
                }

            }

            // Projects to the kept names in list order, dropping every other column; false keeps
            // duplicate rows.
            dt = dt.AsDataView().ToTable(false, dcArr.ToArray());

            foreach (DataColumn dc in dt.Columns)
            {
                for (int i = 0; i < dcCaptionArr.Count; i++)
                {
                    // Caption holds the original name unless one was set, so it identifies which
                    // requested entry this column came from; its caption is then used as the new
                    // name without "<br/>".
                    if (dc.Caption.Equals(dcArr[i]))
                    {
                        dc.ColumnName = dcCaptionArr[i].Replace("<br/>", "");
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns false for a null or empty collection or an empty name; otherwise it compares
        /// upper-cased, trimmed names and stops at the first match.
        /// </summary>
        private bool isExistsColumn(string columnName, DataColumnCollection dtColumns)
        {
            bool result = false;
            if (dtColumns == null || dtColumns.Count == 0 || string.IsNullOrEmpty(columnName))
            {
                return result;
            }
            columnName = columnName.ToUpper().Trim();
            foreach (DataColumn dc in dtColumns)
            {
                if (dc.ColumnName.ToUpper().Trim() == columnName)
                {
                    result = true;
                    break;
                }
            }

            return result;

        }

        /// <summary>
        /// Renders the table into HTML through a GridView and sends it with an Excel content type
        /// and an .xls name, so Excel opens the HTML table; dgExport_RowDataBound runs for each row
        /// during DataBind. Nothing is written when dtData is null.
        /// </summary>
        private void DataTableToExcel(DataTable dtData, string fileName)
        {
            GridView dgExport = null;

            StringWriter strWriter = null;

            HtmlTextWriter htmlWriter = null;

            if (dtData != null)
            {
                // The file name is the random GUID made in Page_Load, URL-encoded for the header.
                Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, Encoding.UTF8) + ".xls");

                Response.ContentType = "application/vnd.ms-excel";

                Response.ContentEncoding = Encoding.UTF8;

                Response.Charset = "UTF-8";

                strWriter = new StringWriter();

                htmlWriter = new HtmlTextWriter(strWriter);

                dgExport = new GridView();

                dgExport.RowDataBound += dgExport_RowDataBound;

                dgExport.DataSource = dtData.DefaultView;

                dgExport.AllowPaging = false;

                dgExport.DataBind();

                dgExport.RenderControl(htmlWriter);

                Response.Write(strWriter.ToString());
            }
        }

        public void DataTableToXML(DataTable dt, string FileName)
        {
            // .xml is appended unless the name already contains ".xml" anywhere, in any case.
            if (FileName.ToLower().LastIndexOf(".xml") < 0)
            {
                FileName = FileName + ".xml";
            }
            string strXml = "";

            if (dt != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.Unicode))
                    {
                        // Putting dt into a DataSet makes WriteXml use "MyDataSet" as the root
                        // element; Add throws if dt already belongs to another DataSet.
                        DataSet ds = new DataSet("MyDataSet");
                        ds.Tables.Add(dt);
                        dt.WriteXml(xmlWriter);
                        // The stream is read back whole and decoded as UTF-16, the same encoding
                        // the writer used; Trim removes whitespace at both ends.
                        int count = (int)ms.Length;
                        byte[] temp = new byte[count];
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.Read(temp, 0, count);

                        UnicodeEncoding ut = new UnicodeEncoding();
                        strXml = ut.GetString(temp).Trim();
                    }
                }

                Response.ClearHeaders();
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(FileName, System.Text.Encoding.UTF8));
                Response.ContentType = "text/csv";
                Response.Write(strXml.ToString());
            }
        }

        protected void dgExport_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            //for循环中的if条件是通用设置,将datagrid列都设置采用文本格式,特别适合同意要导出一大堆身份证的列,呵呵
            for (int i = 0; i < e.Row.Cells.Count; i++)
            {
                // Only data rows get the text format; header and footer cells keep Excel's default
                // handling.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The mso number format @ makes Excel keep the cell as text, so long digit
                    // strings keep every digit and any leading zeros.
                    e.Row.Cells[i].Attributes.Add("style", "vnd.ms-excel.numberformat:@");
                }
            }
        }
    }
}
