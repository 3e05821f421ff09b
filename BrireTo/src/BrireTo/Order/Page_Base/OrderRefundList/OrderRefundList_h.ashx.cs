/*
 * Handles requests for the refund order list, chosen by the op parameter. Only gettksql is
 * dispatched: it builds a query string from the JSON search criteria in param for the current user
 * and returns it after passing it through Security.Encrypt_DC. GetTkOrderList offers a paged
 * variant that returns a total count along with one page of rows.
 */
using System;
using System.Web;
using System.Data;
using BaseUtilsNew;
using Newtonsoft.Json;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using bfplatLib;
namespace BrireTo.Order.Page_Base.OrderRefundList
{
    public class OrderRefundList_h : BasePage_h
    {
        string opType = "";
        /// <summary>
        /// Defaults that GetTkOrderList uses when a caller passes a value below -1.
        /// </summary>
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        public override object Page_Load(HttpContext context)
        {
            this.opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {
            if (opType == "gettksql")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return GetTkOrderSql(param);
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        /// <summary>
        /// 获得单号列表
        /// </summary>
        /// <returns></returns>
        public ResultClass GetTkOrderList(int pageSize, int pageIndex, string param)
        {
            try
            {
                // Only values below -1 are replaced, so -1 and 0 pass through unchanged. A
                // pageIndex of -5 becomes 0, and a pageSize of -3 becomes 20.
                pageIndex = pageIndex < -1 ? _pageIndex : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;
                OrderThSrchInfo orderparam = JsonConvert.DeserializeObject(param, typeof(OrderThSrchInfo)) as OrderThSrchInfo;
                AOrderBLL orderBLL = new AOrderBLL();
                // The count and the page query use the same deserialized criteria and CurrentUsr.
                // Any exception is returned as SuccFlag -1 with its message.
                int sumcount = orderBLL.GetThOrderCount(orderparam, CurrentUsr);
                DataTable listResult = orderBLL.GetThOrderList(pageSize, pageIndex, orderparam, CurrentUsr);
                return new ResultClass { BackObject = new d<int, DataTable>(sumcount, listResult), SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }

        public ResultClass GetTkOrderSql(string param)
        {
            OrderThSrchInfo orderparam = JsonConvert.DeserializeObject(param, typeof(OrderThSrchInfo)) as OrderThSrchInfo;
            AOrderBLL orderBLL = new AOrderBLL();
            // Uses the GetThOrderList overload without paging, which returns a string. Exceptions
            // here are not caught in this method.
            string listResult = orderBLL.GetThOrderList(orderparam, CurrentUsr);
            return new ResultClass { SuccFlag = 0, BackObject = Security.Encrypt_DC(listResult) };

        }
     
    }
}
