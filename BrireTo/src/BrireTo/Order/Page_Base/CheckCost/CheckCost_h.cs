/*
 * Answers a paged cost list request for the current user. Page_Load reads op, and ReturnInfoStr
 * parses the paging values and a URL-encoded JSON filter. GetCheckCostList then asks AOrderBLL for
 * a count and one page, both scoped by CurrentUsr, and returns them as { total, rows }.
 */
using System;
using BrireTo.Order.BLL;
using BrireTo.Order.Model;
using BaseUtilsNew;
using Newtonsoft.Json;
using System.Data;
using System.Web;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.Page_Base.CheckCost
{
    public class CheckCost_h : BasePage_h
    {
        #region 常量
        /// <summary>
        /// Fallbacks used only when a caller passes a paging value below -1.
        /// </summary>
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        #endregion

        string opType = "";

        public override object Page_Load(HttpContext context)
        {
            // A missing op becomes "" and falls to the default branch.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();

            return ReturnInfoStr(opType);
        }

        private  object ReturnInfoStr(string opType)
        {
            switch (opType)
            {
                // The op match is exact and case-sensitive.
                case "GetCheckCostlist":
                     string page = WebRequest.GetRequestParam("page");
                     string rows = WebRequest.GetRequestParam("rows");
                     string param = WebRequest.GetRequestParam("param");                   
                     int PageIndex = 1;
                     int PageSize = 10;

                     // The page number is 1-based from the client, so page "2" becomes index 1;
                     // the defaults are page 1 and 10 rows. A non-numeric value throws
                     // FormatException here, outside any try.
                     PageIndex = Convert.ToInt32(string.IsNullOrEmpty(page) ? "1" : page);
                     PageSize = Convert.ToInt32(string.IsNullOrEmpty(rows) ? "10" : rows);
                     PageIndex--;

                     param = HttpUtility.UrlDecode(param);

                    return GetCheckCostList( PageSize, PageIndex, param);

                default:
                    return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效TYPE" };
            }
        }

        /// <summary>
        /// 获取结算成本
        /// </summary>
        public object GetCheckCostList( int pageSize, int pageIndex, string param)
        {
            try
            {
                // Only values below -1 are replaced: -5 becomes 0, but -1 (from page "0") passes
                // through unchanged.
                pageIndex = pageIndex < -1 ? _pageIndex : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;

                // An empty filter gives an empty OrderSrchInfo, with no criteria set.
                OrderSrchInfo param_info = string.IsNullOrEmpty(param) ? new OrderSrchInfo() : JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;

                AOrderBLL tObjBLL = new AOrderBLL();
                int total = tObjBLL.GetCheckCostCount(param_info, CurrentUsr);
                DataTable dt = tObjBLL.GetCheckCostList(pageSize, pageIndex, param_info, CurrentUsr);
                Object ojb = new
                {
                    total = total,
                    rows = dt
                }; 
                return ojb;
            }
            catch (Exception ex)
            {
                // Any exception yields total 0 and an empty table, the same shape as a normal
                // result, and the message is dropped.
                return new
                {
                    total = 0,
                    rows = new DataTable()
                }; 
            }
        }

        /// <summary>
        /// Always false.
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
