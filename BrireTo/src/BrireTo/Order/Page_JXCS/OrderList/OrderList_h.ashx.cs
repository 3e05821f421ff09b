/*
 * Answers AJAX requests for the order list page by dispatching on the op parameter. Three ops
 * return lookup tables from AOrderBLL passed to ao. The getlist op reads paging, amount bounds and
 * a URL-encoded JSON search object, and saves them in Session for OrderExport. It then returns the
 * matching count together with one page of orders, while an unknown op yields a ResultClass
 * flagged Requesterror.
 */
using System;
using BrireTo.Order;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using System.Data;
using BaseUtilsNew;
using Newtonsoft.Json;

namespace BrireTo.Order.Page_JXCS.OrderList
{
    public class OrderList_h : BasePage_h
    {
        private string opType = "";
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        public override object Page_Load(System.Web.HttpContext context)
        {
            // A missing op becomes the empty string, which falls through to the default branch.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// 处理接收到的信息，返回值用来响应前台
        /// </summary>
        /// <param name="opType"></param>
        /// <returns></returns>
        private object ReturnInfoStr(string opType)
        {
            switch (opType)
            {
                case "getshdm":
                    return getshdm();
                case "getghsmc":
                    return getghsmc();
                case "getspsb":
                    return getspsb();
                case "getlist":
                    var reqPageIndex = WebRequest.GetRequestParam("page");
                    var reqPageSize = WebRequest.GetRequestParam("rows");
                    var xsje_b = WebRequest.GetRequestParam("XSJE_B");
                    var xsje_e = WebRequest.GetRequestParam("XSJE_E");
                    var reqParam = WebRequest.GetRequestParam("param");

                    int pageIndex = 1;
                    int pageSize = 10;

                    // Paging defaults to page 1 with 10 rows; Convert.ToInt32 throws on
                    // non-numeric text, and this call sits outside the try block in GetOrderList.
                    pageIndex = Convert.ToInt32(string.IsNullOrEmpty(reqPageIndex) ? "1" : reqPageIndex);
                    pageSize = Convert.ToInt32(string.IsNullOrEmpty(reqPageSize) ? "10" : reqPageSize);
                    // The client page number is 1-based while the BLL index is 0-based, so page=3
                    // becomes index 2.
                    pageIndex--;
                    reqParam = System.Web.HttpUtility.UrlDecode(reqParam);
                    //记录查询条件
                    Session["OrderListParam"] = reqParam;
                    // The amount bounds are stored as received, next to the decoded search JSON;
                    // OrderExport reads all three keys to rebuild this query.
                    Session["OrderListXSJE_B"] = xsje_b;
                    Session["OrderListXSJE_E"] = xsje_e;
                    return GetOrderList(pageSize, pageIndex, reqParam, xsje_b, xsje_e);
                default:
                    return new ResultClass()
                    {
                        SuccFlag = ResultType.Requesterror,
                        ErrorMsg = "无效type"
                    };
            }
        }

        public object getshdm()
        {
            AOrderBLL ab = new AOrderBLL();
            DataTable dt = ab.getshdm();
            return new ao<DataTable>(dt);
        }

        public object getghsmc()
        {
            AOrderBLL ab = new AOrderBLL();
            DataTable dt = ab.getghsmc();
            return new ao<DataTable>(dt);
        }

        public object getspsb()
        {
            AOrderBLL ab = new AOrderBLL();
            DataTable dt = ab.getspsb();
            return new ao<DataTable>(dt);
        }

        #region 工具方法

        public object GetOrderList(int pageSize, int pageIndex, string param, string xsje_b, string xsje_e)
        {
            try
            {
                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? OrderList_h._pageSize : pageSize;
                // An empty param gives a default OrderSrchInfo, so the query runs without
                // client-side filters.
                OrderSrchInfo srchInfo = string.IsNullOrEmpty(param) ? new OrderSrchInfo() : JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;

                AOrderBLL aOrderBLL = new AOrderBLL();
                // The count covers all matches regardless of paging, which lets the grid show the
                // total next to the single page fetched below.
                var totalCount = aOrderBLL.GetOrderCount(srchInfo, CurrentUsr, xsje_b, xsje_e);
                DataTable dt = aOrderBLL.GetOrderList(pageSize, pageIndex, srchInfo, CurrentUsr, xsje_b, xsje_e);
                return new d<int, DataTable>(totalCount, dt);
            }
            catch (Exception ex)
            {
                // Any failure is answered as a count of 0 with an empty table, so the client sees
                // an empty grid instead of an error.
                return new d<int, DataTable>(0, new DataTable());
            }
        }
        #endregion

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
