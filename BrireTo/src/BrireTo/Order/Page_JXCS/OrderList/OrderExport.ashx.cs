/*
 * Exports the order list last queried in the current session as an .xls download. Page_Load reads
 * the search conditions and amount bounds that the list handler saved in Session. It counts the
 * matching orders, fetches them all as a single page, and turns the resulting DataTable into an
 * Aspose.Cells workbook stream that becomes the response body. An exception on this path is logged
 * and answered with a short error text instead of a file.
 */
using BrireTo.Order.BLL;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace BrireTo.Order.Page_JXCS.OrderList
{
    public class OrderExport : BasePage_p
    {
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing op parameter becomes the empty string and ends the request with no output;
            // any other value leads to the export, since its content is not otherwise checked.
            string  opType = HttpContext.Current.Request.Params["op"] == null ? "" : HttpContext.Current.Request.Params["op"].ToString();
            if (opType == "")
                return;
            try
            {
                var reqPageIndex = "";
                var reqPageSize = "";
                var reqParam = "";

                int pageIndex = 1;
                int pageSize = 10;

                pageIndex = Convert.ToInt32(string.IsNullOrEmpty(reqPageIndex) ? "1" : reqPageIndex);
                pageSize = Convert.ToInt32(string.IsNullOrEmpty(reqPageSize) ? "10" : reqPageSize);
                pageIndex--;
                // These Session keys are set by the getlist branch of OrderList_h, so the export
                // repeats that handler's most recent filter and amount range.
                reqParam = Session["OrderListParam"].ToString();

                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? OrderExport._pageSize : pageSize;
                OrderSrchInfo srchInfo = string.IsNullOrEmpty(reqParam) ? new OrderSrchInfo() : JsonConvert.DeserializeObject(reqParam, typeof(OrderSrchInfo)) as OrderSrchInfo;

                AOrderBLL aOrderBLL = new AOrderBLL();
                string xsje_b = Session["OrderListXSJE_B"] as string, xsje_e = Session["OrderListXSJE_E"] as string;
                var totalCount = aOrderBLL.GetOrderCount(srchInfo, CurrentUsr, xsje_b, xsje_e);
                // Raising the page size to the total count lets page 0 cover every match; with 137
                // matching orders and a size of 10, one page of 137 is requested.
                pageSize = Math.Max(Convert.ToInt32(totalCount), pageSize);
                pageIndex = 0;
                DataTable dt = aOrderBLL.GetOrderList(pageSize, pageIndex, srchInfo, CurrentUsr, xsje_b, xsje_e);
                // With zero rows nothing is written, so the client gets an empty response rather
                // than a file.
                if (dt.Rows.Count > 0)
                {
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.Buffer = true;
                    HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode("data", System.Text.Encoding.UTF8) + ".xls");
                    HttpContext.Current.Response.ContentType = "application/ms-excel";
                    HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                    HttpContext.Current.Response.Charset = "GB2312";
                    // The workbook stream is copied to a byte array because BinaryWrite takes
                    // bytes, not a stream.
                    var b = DataTableToExcel(dt).ToArray();
                    HttpContext.Current.Response.BinaryWrite(b);
                    HttpContext.Current.Response.End();
                }
            }
            catch (Exception ex)
            {
                Log.Error("导出程序错误", ex);
                HttpContext.Current.Response.Write("错误.");
                return;
            }
        }

        /// <summary>
        /// 将表格数据导出为Excel
        /// </summary>
        /// <param name="dtData"></param>
        /// <returns></returns>
        public MemoryStream DataTableToExcel(DataTable dtData)
        {
            // Fills the first worksheet with the column names in row 0 and each DataRow in the
            // rows below, storing every value as a string; for 3 columns and 2 rows, cells 0 to 2
            // of rows 0, 1 and 2 are set. A null table gives null instead of a stream.
            if (dtData != null)
            {
                MemoryStream ms;
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook();
                var sheet = workbook.Worksheets[0];
                int i = 0, j = 0;
                foreach (DataColumn dtc in dtData.Columns)
                {
                    sheet.Cells[i, j].Value = dtc.ColumnName.ToString();
                    j++;
                }

                // Data rows start directly below the header row.
                i = 1;

                foreach (DataRow dtr in dtData.Rows)
                {
                    j = 0;
                    foreach (DataColumn dtc in dtData.Columns)
                    {
                        sheet.Cells[i, j].Value = dtr[dtc.ColumnName].ToString();
                        j++;
                    }
                    i++;
                }

                ms = workbook.SaveToStream();

                return ms;
            }
            else
            {
                return null;
            }
        }
    }
}
