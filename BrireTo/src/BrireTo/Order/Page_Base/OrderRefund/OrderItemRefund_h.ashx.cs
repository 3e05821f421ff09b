/*
 * Handles refund-application requests, choosing an operation from the op parameter. show loads an
 * order's return header, item rows and voucher rows. thsq builds a refund from posted JSON and
 * saves it. sd locks or unlocks an order for the current user, and getczy returns the current
 * user. Page_Load must copy dataspxx and datatgq into fields before dispatching, because Thsq
 * reads the JSON from those fields and not from the request. Each branch returns a ResultClass
 * with SuccFlag 0 on success, and an unknown op yields ResultType.Requesterror.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.BLL;
using Newtonsoft.Json;
using BrireTo.Order.Model;
using System.Data.SqlClient;
using Aspose.Cells;

namespace BrireTo.Order.Page_Base.OrderRefund
{
    public class OrderItemRefund_h : BasePage_h
    {
        /// <summary>
        /// Per-request state set in Page_Load. The dispatcher and Thsq read these fields, so they
        /// only hold valid values after Page_Load has run.
        /// </summary>
        string opType = "";
        string dataspxx = "";
        string datatgq = "";
        /// <summary>
        /// Read from HttpContext.Current when the handler instance is constructed, which is before
        /// Page_Load runs. It falls back to an empty string when param is absent.
        /// </summary>
        string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
        public override object Page_Load(HttpContext context)
        {
            this.dataspxx = context.Request.Params["dataspxx"];
            this.datatgq = context.Request.Params["datatgq"];
            // A missing op becomes an empty string, which matches no branch and ends in the
            // Requesterror result.
            this.opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        bool isXuNiTuanOrder = false;
        /// <summary>
        /// Branches on the opType field, which holds the same value as op because Page_Load passes
        /// it straight through.
        /// </summary>
        private object ReturnInfoStr(string op)
        {
            if (opType == "show")
            {
                return ShowOrder();
            }
            else if (opType == "thsq")
            {
                return Thsq();
            }
            else if (opType == "sd")
            {
                // issd defaults to false when absent. bool.Parse accepts only true or false, in
                // any letter case, and throws on any other text.
                bool issd = bool.Parse(HttpContext.Current.Request.Params["issd"] == null ? "false" : HttpContext.Current.Request.Params["issd"].ToString());
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return SD(issd, jlbh);
            }
            else if (opType == "getczy")
            {
                return Getczy();
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        /// <summary>
        /// Turns the posted item and voucher selections into a refund order. Item JSON that is
        /// missing, null or an empty array is rejected with SuccFlag -1 before an order number is
        /// fetched. Otherwise the save result maps to SuccFlag 0 or 2, and errMsg is passed back in
        /// both cases.
        /// </summary>
        public ResultClass Thsq()
        {
            ResultClass rc = new ResultClass();
            AOrderBLL OrderBLL = new AOrderBLL();

            string jlbh = WebRequest.GetRequestParam("jlbh");
            string dhr = WebRequest.GetRequestParam("dhr");
            string thtj = WebRequest.GetRequestParam("thtj");
            string thyy = WebRequest.GetRequestParam("thyy");
            string thfs = WebRequest.GetRequestParam("thfs");

            List<Appl_ReturnSpxxInfo> listSpxx = JsonConvert.DeserializeObject<List<Appl_ReturnSpxxInfo>>(dataspxx);
            List<Appl_ReturnTgqInfo> listTgq = JsonConvert.DeserializeObject<List<Appl_ReturnTgqInfo>>(datatgq);
            string errMsg = "";
            if (listSpxx == null || listSpxx.Count <= 0)
            {
                rc.SuccFlag = -1;
                rc.ErrorMsg = "请选择要退货的商品";
                return rc;
            }

            

            // The number is fetched only after validation passes. It goes to SaveRefundOrder as a
            // string in the first argument.
            int sum = OrderBLL.GetOrderNumber();
            List<RefundOrderProductInfo> list = new List<RefundOrderProductInfo>();
            foreach (Appl_ReturnSpxxInfo spxx in listSpxx)
            {
                // Creates one RefundOrderProductInfo per selected row, keeping its INX, SUBINX and
                // XSMSP_ID. A null or empty THSL is replaced with a zero string.
                list.Add(new RefundOrderProductInfo
                {
                    dhditemInx =spxx.INX,
                    dhditemSubinx =spxx.SUBINX,
                    THSL = string.IsNullOrEmpty(spxx.THSL) ? "0 " : spxx.THSL,
                    xsmsp_id = spxx.XSMSP_ID
                });
            }
            List<RefundOrderProductVoucherInfo> listTgqS = new List<RefundOrderProductVoucherInfo>();
            foreach (Appl_ReturnTgqInfo tgq in listTgq)
            {
                // Only IDENTNO is carried over from each voucher row; VoucherNo is always sent
                // empty.
                listTgqS.Add(new RefundOrderProductVoucherInfo
                {
                    IDENTNO = tgq.IDENTNO,
                    VoucherNo = ""
                });
            }



            // Operator id and name come from CurrentUsr and the company from CompanyCode. errMsg
            // is filled by reference and returned whether the save succeeds or fails.
            if (OrderBLL.SaveRefundOrder(sum.ToString(), jlbh, thfs, thtj, thyy, true, false, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME,
                    list, listTgqS, CompanyCode, ref errMsg))
            {
                rc.SuccFlag = 0;
                rc.ErrorMsg = errMsg;
            }
            else
            {
                rc.SuccFlag = 2;
                rc.ErrorMsg = errMsg;
            }
            return rc;
        }
        /// <summary>
        /// 锁定
        /// </summary>
        public ResultClass SD(bool issd, string jlbh)
        {
            AOrderBLL orderBLL = new AOrderBLL();
            // Only JLBH and the four lock fields are set on the model that UpdateB2C_DHD receives.
            BrireTo.Order.EntifyModel.B2C_DHDInfo model = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            model.JLBH = jlbh;
            ///解除
            if (issd)
            {
                // issd true means the caller is unlocking. SD is set to 0 and the locker id, name
                // and time are cleared.
                model.SD = "0";
                model.SDR = "";
                model.SDRMC = "";
                model.SDRQ = "";
            }
            else///锁定
            {
                // Locking stamps the current user and DateTime.Now formatted by ToString, so the
                // stored text follows the server culture.
                model.SD = "1";
                model.SDR = CurrentUsr.PERSON_ID;
                model.SDRMC = CurrentUsr.PERSON_NAME;
                model.SDRQ = DateTime.Now.ToString();
            }
            if (orderBLL.UpdateB2C_DHD(model))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            else
            {
                // The message matches the requested action: unlock when issd is true, lock
                // otherwise.
                return new ResultClass { SuccFlag = -1, ErrorMsg = issd ? "解锁失败" : "锁定失败" };
            }
        }

        /// <summary>
        /// 操作员信息
        /// </summary>
        /// <returns></returns>
        public ResultClass Getczy()
        {
            // Sends the CurrentUsr object as BackObject so the client can read the operator
            // details.
            return new ResultClass { SuccFlag = 0, BackObject = CurrentUsr };
        }

        /// <summary>
        /// 订货单号查询
        /// </summary>
        /// <returns></returns>
        public ResultClass ShowOrder()
        {
            try
            {
                // All three lookups key on the same jlbh. Any exception from them becomes SuccFlag
                // -1 carrying the exception message.
                string jlbh = WebRequest.GetRequestParam("jlbh");
                AOrderBLL orderBLL = new AOrderBLL();
                Appl_ReturnOrderInfo main = orderBLL.GetApplicationReturnOrderInfo(jlbh);
                DataTable detail = orderBLL.GetApplicationReturnOrderItemInfo(jlbh);
                DataTable dtTgq = orderBLL.GetApplicationReturnTgqInfo(jlbh);
                return new ResultClass { BackObject = new ar<Appl_ReturnOrderInfo, DataTable, DataTable>(main, detail, dtTgq), SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }

        public bool IsReusable
        {
            get
            {
                // Always false. The fields of this class hold a single request's values.
                return false;
            }
        }
    }
}
