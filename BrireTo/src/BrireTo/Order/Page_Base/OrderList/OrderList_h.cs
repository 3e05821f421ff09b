
/*
 * Answers data requests chosen by op. There are three lookup tables wrapped as { list }, a paged
 * order grid filtered by JSON search terms plus XSJE_B and XSJE_E, and the GetHyBmQx table for the
 * current user. Page_Load stores op and passes it to the switch in ReturnInfoStr, and unknown ops
 * get a Requesterror result. The grid path turns the one-based page into a zero-based index and
 * returns the total and the rows together.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using BaseUtilsNew;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;

namespace BrireTo.Order.Page_Base.OrderList
{
    /// <summary>
    /// OrderList_h 的摘要说明
    /// </summary>
    public class OrderList_h : BasePage_h
    {
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        private string opType = "";

        public override object Page_Load(HttpContext context)
        {
            this.opType = context.Request.Params["op"] == null ? string.Empty : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string opType)
        {
            switch (opType)
            {
                //页面加载就获取
                case "getshdm":
                    return getshdm();
                case "getghsmc":
                    return getghsmc();
                case "getspsb":
                    return getspsb();
                //表格数据
                case "getlist":
                    string pageNumber = BaseUtilsNew.WebRequest.GetRequestParam("page");
                    string pageRows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
                    string XSJE_B = BaseUtilsNew.WebRequest.GetRequestParam("XSJE_B");
                    string XSJE_E = BaseUtilsNew.WebRequest.GetRequestParam("XSJE_E");
                    string param = BaseUtilsNew.WebRequest.GetRequestParam("param");  //搜索条件
                    int pageIndex = 1;
                    int pageSize = 10;
                    // page and rows must be integer strings when present, or Convert.ToInt32
                    // throws here, outside GetOrderList's try block. Missing values default to
                    // page 1 and 10 rows.
                    pageIndex = Convert.ToInt32(string.IsNullOrEmpty(pageNumber) ? "1" : pageNumber);
                    pageSize = Convert.ToInt32(string.IsNullOrEmpty(pageRows) ? "10" : pageRows);

                    //从0开始不是从1开始
                    pageIndex -= 1;
                    // param arrives URL-encoded and is decoded once before it is parsed as JSON.
                    param = System.Web.HttpUtility.UrlDecode(param);
                    return GetOrderList(pageSize, pageIndex, param, XSJE_B, XSJE_E);
                case "getMDList":
                    return GetB2CMDList();
                default:
                    return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }
        }

        /// <summary>
        /// Each of the three lookup methods wraps its DataTable as { list = table } for the client.
        /// </summary>
        public object getshdm()
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            DataTable dataTable = aOrderBLL.getshdm();
            return new
            {
                list = dataTable
            };
        }
        public object getghsmc()
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            DataTable dataTable = aOrderBLL.getghsmc();
            return new
            {
                list = dataTable
            };
        }
        public object getspsb()
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            DataTable dataTable = aOrderBLL.getspsb();
            return new
            {
                list = dataTable
            };
        }

        public ResultClass GetB2CMDList()
        {
            ResultClass result = new ResultClass();
            ProductBLL productBLL = new ProductBLL();
            DataTable dtResult = null;

            // GetHyBmQx gets -1 for its first two arguments and empty strings for the next two.
            // The result is returned with SuccFlag 0 even when it is null or empty.
            dtResult = productBLL.GetHyBmQx(-1, -1, "", "", CurrentUsr);
            result.SuccFlag = 0;
            result.BackObject = dtResult;
            return result;

        }
        /// <summary>
        /// Clamps index values below -1 to 0 and sizes below -1 to _pageSize (20), so -1 passes
        /// through for both. An empty param searches with a blank OrderSrchInfo. The count and the
        /// page rows use the same filters. Any exception, including malformed JSON, returns total 0
        /// with an empty table.
        /// </summary>
        public object GetOrderList(int pageSize, int pageIndex, string param, string xsje_b, string xsje_e)
        {
            try
            {
                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;
                OrderSrchInfo srch = string.IsNullOrEmpty(param) ? new OrderSrchInfo() : JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
                AOrderBLL dhdBLL = new AOrderBLL();
                int totalCount = dhdBLL.GetOrderCount(srch, this.CurrentUsr, xsje_b, xsje_e);
                DataTable dhdList = dhdBLL.GetOrderList(pageSize, pageIndex, srch, this.CurrentUsr, xsje_b, xsje_e);
                return new { total = totalCount, rows = dhdList };
            }
            catch (Exception)
            {
                return new { total = 0, rows = new DataTable() };
            }
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
