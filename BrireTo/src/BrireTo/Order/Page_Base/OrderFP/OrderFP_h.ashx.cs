/*
 * Handles invoice-related AJAX requests. Page_Load reads the op parameter into opType.
 * ReturnInfoStr picks a branch, reads that branch's own request parameter and calls one public
 * method. Each public method calls AOrderBLL and wraps the outcome in a ResultClass. Invoice
 * search returns a total count plus a page of rows, two lookups return order header and item
 * tables by JLBH, and the last two update or save invoice records. Exceptions inside these methods
 * become CustomError results carrying only the exception message, and an unrecognised op yields
 * Requesterror.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;

namespace BrireTo.Order.Page_Base.OrderFP
{
    /// <summary>
    /// OrderFP_h 的摘要说明
    /// </summary>
    public class OrderFP_h : BasePage_h
    {
        private const int _pageSize = 10;
        private const int _pageIndex = 0;
        private string opType = "";
        /// <summary>
        /// A missing op becomes an empty string, which matches no branch and so ends in the
        /// Requesterror result.
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// 根据不同类型返回不同数据信息
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private object ReturnInfoStr(string op)
        {
            // The branches test the opType field set by Page_Load, not the op argument; on this
            // path both hold the same value. Each branch defaults its missing parameter to an
            // empty string.
            if (opType == "srchFP")//查询发票
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return FP_Srch(param);
            }
            if (opType == "ordersh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return Order_Srch(jlbh);
            }
            else if (opType == "splistsh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return OrderItem(jlbh);
            }
            else if (opType == "update")
            {
                string jlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                return UpdateFP(jlbhs);
            }
            else if (opType == "savefpinfo")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return FP_Save(param);
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// Expects param to be JSON for OrderSrchInfo; the same model and the current user feed
        /// both BLL calls, and the answer is shaped as { totalCount, rows }.
        /// </summary>
        public ResultClass FP_Srch(string param)
        {
            OrderSrchInfo searchModel;
            AOrderBLL bll;
            int pageTotalCount;
            DataTable dt;
            try
            {
               searchModel= JsonConvert.DeserializeObject(param,typeof(OrderSrchInfo)) as OrderSrchInfo;
               bll = new AOrderBLL();
              
               // The count and the rows come from two separate queries, so both must apply the
               // same filter for totalCount to agree with rows.
               pageTotalCount = bll.GetFPList_C(searchModel, CurrentUsr);
               dt = bll.GetFPList(searchModel, CurrentUsr);

               return new ResultClass
               {
                   BackObject = new { totalCount = pageTotalCount, rows = dt },
                   SuccFlag= ResultType.Succ
               };
            }
            catch (Exception ex)
            {
                // Bad JSON or any BLL failure ends here, and only ex.Message reaches the client.
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
            
        }

       
        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public ResultClass Order_Srch(string jlbh)
        {
            try
            {
                // Only JLBH is set on a fresh entity before it is handed to GetDHDInfo.
                B2C_DHDInfo info = new B2C_DHDInfo();
                info.JLBH = jlbh;

                AOrderBLL bll = new AOrderBLL();
                DataTable dt = bll.GetDHDInfo(info);

                return new ResultClass
                {
                    BackObject = dt,
                    SuccFlag = ResultType.Succ
                };

            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        public ResultClass OrderItem(string jlbh)
        {
            try
            {
                // As in Order_Srch, only JLBH is set, here on the item entity passed to
                // GetDHDItemInfo.
                B2C_DHDITEMInfo info = new B2C_DHDITEMInfo();
                info.JLBH = jlbh;

                AOrderBLL bll = new AOrderBLL();
                DataTable dt = bll.GetDHDItemInfo(info);

                return new ResultClass
                {
                    BackObject = dt,
                    SuccFlag = ResultType.Succ
                };

            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        public ResultClass UpdateFP(string jlbhs)
        {
            try
            {
                InvoiceInfo info = new InvoiceInfo();
                // jlbhs is not split here; the whole posted string goes into InvoiceInfo.jlbh.
                info.jlbh = jlbhs;
                // Operator id and name fall back to empty strings when CurrentUsr is null, so the
                // update still runs without a session user.
                info.czr = CurrentUsr ==null ?"":CurrentUsr.PERSON_ID;
                info.czrmc = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                // The timestamp is DateTime.Now.ToString(), so its text format follows the
                // server's current culture.
                info.czrq = DateTime.Now.ToString();

                AOrderBLL bll = new AOrderBLL();
                int iStatus = bll.UpdateFP(info);  
                
                // Only a return of exactly 1 counts as success; 0 or 2, for example, both give
                // CustomError with no message.
                if (iStatus == 1)
                    return new ResultClass {  SuccFlag = ResultType.Succ };

                else
                    return new ResultClass {  SuccFlag = ResultType.CustomError };
               
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        public ResultClass FP_Save(string param)
        {
            try
            {
                
                B2C_DHDFPJLInfo info = JsonConvert.DeserializeObject(param, typeof(B2C_DHDFPJLInfo)) as B2C_DHDFPJLInfo;
                // STATUS is forced to "0" whatever the posted JSON held.
                info.STATUS = "0";

                AOrderBLL bll = new AOrderBLL();
                int iStatus=    bll.SaveFPInfo(info);


                // The BLL's integer is returned as Result under a Succ flag, so the caller has to
                // read Result to learn how the save went.
                return new ResultClass
                {
                    BackObject = new { Result = iStatus },
                    SuccFlag = ResultType.Succ
                };
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }
        
    }
}
