/*
 * Sends the order list as an Excel download when the request carries a non-empty op. Page_Load
 * reads the paging values and a URL-encoded JSON OrderSrchInfo from the request, then asks
 * AOrderBLL for the rows visible to the current user. When there is at least one row, it passes
 * the table to DataTableToExcel and writes the bytes as data.xls. Errors are logged and answered
 * with a short text message.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BrireTo.Order.BLL;
using BaseUtilsNew;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using System.Data;
using Aspose.Cells;
using System.IO;


namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderExport : BasePage_p
    {
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            string opType = HttpContext.Current.Request.Params["op"] == null ? string.Empty : HttpContext.Current.Request.Params["op"].ToString();
            // Without op the method returns at once, and nothing is exported.
            if (opType == "")
            {
                return;
            }
            try
            {
                string pageNumber = BaseUtilsNew.WebRequest.GetRequestParam("page");
                string pageRows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
                string param = BaseUtilsNew.WebRequest.GetRequestParam("param");

                int pageIndex = 1;
                int pageSize = 10;
                pageIndex = Convert.ToInt32(string.IsNullOrEmpty(pageNumber) ? "1" : pageNumber);
                pageSize = Convert.ToInt32(string.IsNullOrEmpty(pageRows) ? "10" : pageRows);
                //从0开始不是从1开始
                pageIndex -= 1;
                param = System.Web.HttpUtility.UrlDecode(param);
                // The page number is made zero-based, then clamped. Page '3' becomes index 2, and
                // a missing page becomes 0. Only values below -1 are reset to 0, so page '0' is
                // passed on as -1. A rows value below -1 falls back to _pageSize (20), while -1
                // itself is kept.
                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;
                OrderSrchInfo result = string.IsNullOrEmpty(param) ? new OrderSrchInfo() : JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
                AOrderBLL service = new AOrderBLL();
                service.GetOrderCount(result, this.CurrentUsr);
                DataTable dt = service.GetOrderList(pageSize, pageIndex, result, this.CurrentUsr, "", "");
                // With no rows, no file is sent and the page produces its usual output.
                if (dt.Rows.Count > 0)
                {
                    // Clearing first keeps buffered page output out of the file, and Response.End
                    // stops the page so no markup follows the workbook bytes.
                    Response.Clear();
                    Response.Buffer = true;
                    Response.AddHeader("content-disposition", "attachment;filename=" + HttpUtility.UrlEncode("data", System.Text.Encoding.UTF8) + ".xls");
                    Response.ContentType = "application/ms-excel";
                    Response.ContentEncoding = System.Text.Encoding.UTF8;
                    Response.Charset = "GB2312";
                    byte[] bt = DataTableToExcel(dt).ToArray();
                    Response.BinaryWrite(bt);
                    Response.End();
                }
            }
            catch (Exception ex)
            {
                Log.Error("导出程序错误", ex);
                Response.Write("错误.");
            }
        }

        /// <summary>
        /// Writes the column names into row 0 of the first worksheet and each data row below it,
        /// converting every value with ToString. It returns the workbook saved to a MemoryStream,
        /// or null for a null table. For a table with 2 columns and 3 rows, it fills rows 0 to 3 in
        /// columns 0 and 1.
        /// </summary>
        public MemoryStream DataTableToExcel(DataTable dtData)
        {
            if (dtData != null)
            {
                Workbook workbook = new Workbook();
                Worksheet sheet = workbook.Worksheets[0];
                int rowIndex = 0;//定义行索引
                int colIndex = 0;//定义列索引
                //写入DataTable的列名
                foreach (DataColumn col in dtData.Columns)
                {
                    //写入列名
                    sheet.Cells[rowIndex, colIndex].Value = col.ColumnName.ToString();
                    colIndex++;
                }
                rowIndex = 1;
                foreach (DataRow row in dtData.Rows)
                {
                    colIndex = 0;
                    foreach (DataColumn col in dtData.Columns)
                    {
                        sheet.Cells[rowIndex, colIndex].Value = row[col.ColumnName].ToString();
                        colIndex++;
                    }
                    rowIndex++;
                }

                MemoryStream ms = workbook.SaveToStream();
                return ms;
            }
            return null;
        }

    }
}
