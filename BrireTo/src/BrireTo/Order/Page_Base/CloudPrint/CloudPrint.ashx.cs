/*
 * Serves JSON for a cloud-print page. Page_Load reads the "op" request parameter into opType, and
 * ReturnInfoStr dispatches on it. For "getlist", the 1-based page and rows parameters become a
 * 0-based index and a size; GetOrderList then reads five filter parameters and asks PrintBLL for a
 * total count and one page of rows. For "UpdatePrintSTATUS", a JSON table of selected records is
 * deserialized and PrintBLL is called once per row. Any other op yields a request-error
 * ResultClass.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.Model;
using Stimulsoft.Base.Json;
using System;
using System.Data;
using System.Web;

namespace BrireTo.Order.Page_Base.CloudPrint
{
    /// <summary>
    /// CloudPrint 的摘要说明
    /// </summary>
    public class CloudPrint_h : BasePage_h
    {
        /// <summary>
        /// Fallback size that GetOrderList uses when the requested size is below -1.
        /// </summary>
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        private string opType = "";

        /// <summary>
        /// 动态处理数据
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);

        }

        /// <summary>
        /// 返回json
        /// </summary>
        /// <returns></returns>
        private object ReturnInfoStr(string opType)
        {
            switch (opType)
            {
                case "getlist":
                    string page = WebRequest.GetRequestParam("page");
                    string pageSize1 = WebRequest.GetRequestParam("rows");
                    int pageIndex = 1;
                    int pageSize = 10;

                    // A missing page or rows falls back to 1 or 10. A non-numeric value makes
                    // Convert.ToInt32 throw a FormatException.
                    pageIndex = Convert.ToInt32(string.IsNullOrEmpty(page) ? "1" : page);
                    pageSize = Convert.ToInt32(string.IsNullOrEmpty(pageSize1) ? "10" : pageSize1);
                    // The grid counts pages from 1 and the data layer from 0, so page=3, rows=10
                    // reaches GetOrderList as index 2, size 10.
                    pageIndex--;
                    return GetOrderList(pageSize, pageIndex);
                case "UpdatePrintSTATUS":
                    return UpdateSTATUS(this.Context);
                default:
                    return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }
        }

        public object GetOrderList(int pageSize, int pageIndex)
        {
            try
            {
                // Only values below -1 are replaced: the index becomes 0 and the size becomes
                // _pageSize (20). A value of -1 or higher passes through unchanged.
                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;
                string JLBH = WebRequest.GetRequestParam("JLBH");
                string STATUS = WebRequest.GetRequestParam("STATUS");
                string FDBH = WebRequest.GetRequestParam("FDBH");
                string DHSJ_S = WebRequest.GetRequestParam("DHSJ_S");
                string DHSJ_E = WebRequest.GetRequestParam("DHSJ_E");

                PrintBLL printBll = new PrintBLL();
                // The count and the page use the same five filters, so the total describes the
                // same result set as the rows.
                int count = printBll.GetCloudPintCount(JLBH, STATUS, FDBH, DHSJ_S,DHSJ_E);
                DataTable dt = printBll.GetCloudPint(pageSize, pageIndex, JLBH, STATUS, FDBH, DHSJ_S, DHSJ_E);
                // Returned bare as a total/rows object, not wrapped in a ResultClass.
                return new { total = count, rows = dt };
            }
            catch (Exception ex)
            {
                // Any failure, in the count or in the page query, gives an empty result with total
                // 0 and no error text.
                return new { total = 0, rows = new DataTable() };
            }
        }
        public ResultClass UpdateSTATUS(HttpContext context)
        {
            string printlist = WebRequest.GetRequestParam("printlist",FormatType.Text);

            // printlist is read as plain text and parsed with Stimulsoft's bundled Json.NET into a
            // DataTable. Each row must carry ORDER_ID and TERMINALID columns.
            DataTable printtb = Stimulsoft.Base.Json.JsonConvert.DeserializeObject(printlist, typeof(DataTable)) as DataTable;
            if (printtb.Rows.Count > 0)
            {
                PrintBLL printBll = new PrintBLL();
                foreach (DataRow dr in printtb.Rows)
                {
                    // Every selected row gets its own call, each passing the status value "0".
                    printBll.updateCloudPrintStatus(dr["ORDER_ID"].ToString(), dr["TERMINALID"].ToString(), "0");
                }
                // SuccFlag 0 marks success here and 1 marks an empty selection.
                return new ResultClass() { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass() { SuccFlag = 1, ErrorMsg = "请选择打印记录再进行更新" };
            }

        }


        /// <summary>
        /// Returns false; opType is instance state set per request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
