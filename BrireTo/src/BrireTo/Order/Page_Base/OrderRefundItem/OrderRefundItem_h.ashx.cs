/*
 * Handles the processing steps of a return order, chosen by the op parameter. The steps are
 * fetching, approving, cancelling, confirming receipt, confirming refund, terminating, and saving
 * or listing attached voucher files. Each status step first loads the return order by JLBH through
 * SelectB2C_DHD and answers SuccFlag -1 when nothing is found. The gates differ per step: approval
 * needs STATUS 0, receipt needs 1, and refund confirmation needs 4. Outside the channel branches,
 * cancel needs the original order (reached through DHDBH) at 4 and the return order at 0 or 1,
 * while termination checks only the original order. Orders with CHANNEL_CODE 200006 or 100002 go
 * to a bfplatUtil call either instead of or before the local update.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using BaseUtilsNew;
using bfplatLib;

namespace BrireTo.Order.Page_Base.OrderRefundItem
{
    public class OrderRefundItem_h : BasePage_h
    {
        string opType = "";
        public override object Page_Load(System.Web.HttpContext context)
        {
            // A missing op becomes an empty string and falls through to the Requesterror result.
            this.opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {
            if (opType == "getthOrder")
            {
                // Every branch reads its parameters from HttpContext.Current and turns an absent
                // parameter into an empty string before calling the step method.
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return ShowthOrder(jlbh);
            }
            else if (opType == "ok")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string scbz = HttpContext.Current.Request.Params["scbz"] == null ? "" : HttpContext.Current.Request.Params["scbz"].ToString();
                return CheckthOrder(jlbh, scbz);
            }
            else if (opType == "cancel")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string scbz = HttpContext.Current.Request.Params["scbz"] == null ? "" : HttpContext.Current.Request.Params["scbz"].ToString();
                return CancelthOrder(jlbh, scbz);
            }
            else if (opType == "sure")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string sSCCDYF = HttpContext.Current.Request.Params["sSCCDYF"] == null ? "" : HttpContext.Current.Request.Params["sSCCDYF"].ToString();
                string sGKCDYF = HttpContext.Current.Request.Params["sGKCDYF"] == null ? "" : HttpContext.Current.Request.Params["sGKCDYF"].ToString();
                string psje = HttpContext.Current.Request.Params["psje"] == null ? "" : HttpContext.Current.Request.Params["psje"].ToString();
                return SurethOrder(jlbh, sSCCDYF, sGKCDYF, psje);
            }
            else if (opType == "tksure")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string tkbz = HttpContext.Current.Request.Params["tkbz"] == null ? "" : HttpContext.Current.Request.Params["tkbz"].ToString();
                // Only the refund confirmation step receives CompanyCode as an argument. Approval
                // and cancel read CompanyCode themselves for the channel calls.
                return TkSurethOrder(jlbh, tkbz, CompanyCode);
            }
            else if (opType == "zz")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return ZZthOrder(jlbh);
            }
            else if (opType == "uploadtp")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string files = HttpContext.Current.Request.Params["files"] == null ? "" : HttpContext.Current.Request.Params["files"].ToString();
                return UploadTHPZ(jlbh, files);
            }
            else if (opType == "showtp")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return ShowTHPZ(jlbh);
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        //获得订货单
        public ResultClass ShowthOrder(string jlbh)
        {
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            try
            {
                // GetThOrderItem's result is returned unchanged as BackObject. Any exception
                // becomes SuccFlag -1 with its message.
                return new ResultClass { SuccFlag = 0, BackObject = OrderBLL.GetThOrderItem(jlbh) };
            }
            catch (Exception ex)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = ex.Message };
            }
        }
        /// <summary>
        /// 审核订单
        /// </summary>
        /// <returns></returns>
        public ResultClass CheckthOrder(string jlbh, string scbz)
        {
            //退款信息
            string fkfsdt = HttpContext.Current.Request.Params["fkfsdt"];
            // fkfsdt carries the refund payment rows as URL-encoded JSON. It is decoded, then
            // deserialized into a DataTable whose columns come from the JSON.
            fkfsdt = HttpUtility.UrlDecode(fkfsdt);
            DataTable fkfs = JsonConvert.DeserializeObject(fkfsdt, typeof(DataTable)) as DataTable;
            // 获得订货单主信息 
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            DHDMODEL.JLBH = jlbh;
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            string errMsg = "";
            // SelectB2C_DHD receives a model holding only JLBH. Its first returned element
            // replaces the model, or null when the array is empty; the other steps load the order
            // the same way.
            DHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODEL)[0] : null;
            if (DHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "不存在该订单信息" };
            }
            // For CHANNEL_CODE 200006, approval is sent to the external refund call with status 3.
            // The method returns right after that call and skips the type and status checks and
            // Set_THdShenHe.
            if (DHDMODEL.CHANNEL_CODE == "200006")
            {
                CandDaoRefundAgreeOrRejectRequest request = new CandDaoRefundAgreeOrRejectRequest();
                request.orderId = DHDMODEL.CHANNEL_JLBH;
                request.status = 3;
                if (!bfplatUtil.CanDaoRefundAgreeOrReject(request, CompanyCode, out errMsg))
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
                }
                return new ResultClass { SuccFlag = 0 };
            }

            //退货单只能是1正常单据0未处理的才能处理
            if (DHDMODEL.DDLX == "6" || DHDMODEL.STATUS != "0")
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "订单类型或状态错误" };
            }

            #region 更新状态，生成退货单退货配置
            // The approver falls back to an empty id and name when CurrentUsr is null. DHDBH, the
            // remark scbz and the payment table are passed along, and Set_THdShenHe fills errMsg
            // on failure.
            if (OrderBLL.Set_THdShenHe(jlbh, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, DHDMODEL.DHDBH, scbz, fkfs, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
            #endregion
        }
        //取消退单提交
        public ResultClass CancelthOrder(string jlbh, string scbz)
        {
            #region  验证
            // 获得订货单主信息 
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            DHDMODEL.JLBH = jlbh;
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            string errMsg = "";
            DHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODEL)[0] : null;

            if (DHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "不存在该订单信息" };
            }
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODELSEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            // The return order's DHDBH is used as the JLBH of the original order. Cancellation
            // stops with SuccFlag -1 if that order is not found, even for the channel branches
            // below.
            DHDMODELSEL.JLBH = DHDMODEL.DHDBH;
            BrireTo.Order.EntifyModel.B2C_DHDInfo DSHDHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODELSEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODELSEL)[0] : null;

            if (DSHDHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "未找到原始订单数据" };
            }
            #endregion
            if (DHDMODEL.CHANNEL_CODE == "200006")
            {
                CandDaoRefundAgreeOrRejectRequest request = new CandDaoRefundAgreeOrRejectRequest();
                request.orderId = DHDMODEL.CHANNEL_JLBH;
                // Rejection uses status 4. The reason is BZ, or a default text when BZ is an empty
                // string; a null BZ passes through as null.
                request.status = 4;
                request.refuseReason = DHDMODEL.BZ == "" ? "商家拒绝退款，请电联" : DHDMODEL.BZ;

                if (!bfplatUtil.CanDaoRefundAgreeOrReject(request, CompanyCode, out errMsg))
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
                }
                return new ResultClass { SuccFlag = 0 };
            }
            //pos退款
            if (DHDMODEL.CHANNEL_CODE == "100002")//PosOrderRefund
            {
                PosOrderRefundResponseInfo RetailDHDModel = null;

                // Amounts are sent in hundredths. XSJE and PSJE are parsed, multiplied by 100,
                // rounded with Math.Round's default to-even rule, cast to int and made positive.
                // For example, XSJE "-0.125" gives -12.5, rounds to -12 and is sent as 12.
                // double.Parse and long.Parse throw if XSJE, PSJE or JLBH is not numeric.
                PosOrderRefundRequestInfo request = new PosOrderRefundRequestInfo
                {
                    amount = Math.Abs((int)Math.Round(double.Parse(DHDMODEL.XSJE) * 100)),
                    cashierNo = null,
                    isTradeNo = 1,
                    orderNum = long.Parse(DHDMODEL.JLBH),
                    msg = scbz,
                    status = 1,
                    storeId = DHDMODEL.FDBH,
                    transportFee = Math.Abs((int)Math.Round(double.Parse(DHDMODEL.PSJE) * 100))
                };
                // The return order moves on with Set_THd_DaiChuLi only if the POS refund call
                // succeeds. This branch skips the DDLX and status checks that follow.
                if ( !bfplatUtil.PosOrderRefund(request, CompanyCode, out errMsg,out RetailDHDModel))
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
                }             
                if (OrderBLL.Set_THd_DaiChuLi(jlbh, DHDMODEL.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, scbz, ref errMsg))
                {
                    return new ResultClass { SuccFlag = 0 };
                }
                return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
            }


            // Outside the channel branches, the original order must be at STATUS 4 and the return
            // order must not be DDLX 6.
            if (DHDMODEL.DDLX == "6" || DSHDHDMODEL.STATUS != "4")
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "订单类型或状态错误" };
            }
            //退货单等待收货或者待撤销时可以取消
            if (!(DHDMODEL.STATUS == "0" || DHDMODEL.STATUS == "1"))
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "订单类型或状态错误1" };
            }
            #region 更新状态
            // Same state update as the POS branch, with the operator falling back to empty strings
            // when CurrentUsr is null.
            if (OrderBLL.Set_THd_DaiChuLi(jlbh, DHDMODEL.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, scbz, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
            #endregion
        }

        //退单确认收货
        public ResultClass SurethOrder(string jlbh, string sSCCDYF, string sGKCDYF, string psje)
        {

            #region 验证
            // 获得订货单主信息 
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            DHDMODEL.JLBH = jlbh;
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            string errMsg = "";
            DHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODEL)[0] : null;
            if (DHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "不存在该订单信息" };
            }
            //退货单只能是1正常单据1待收货才能处理
            if (DHDMODEL.DDLX == "6" || DHDMODEL.STATUS != "1")
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "订单类型或状态错误" };
            }
            #endregion

            // The three amount strings sSCCDYF, sGKCDYF and psje go to Set_ThdQueRenShouHuo
            // unparsed. Problems come back through errMsg.
            if (OrderBLL.Set_ThdQueRenShouHuo(jlbh, DHDMODEL.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, sSCCDYF, sGKCDYF, psje, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
        }
        //结束退货
        public ResultClass TkSurethOrder(string jlbh, string tkbz, string companyCode)
        {
            #region 验证
            // 获得订货单主信息 
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            DHDMODEL.JLBH = jlbh;
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            string errMsg = "";
            DHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODEL)[0] : null;
            if (DHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "不存在该订单信息" };
            }
            //只能处理状态为4的单据
            if (DHDMODEL.DDLX == "6" || DHDMODEL.STATUS != "4")
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "订单类型或状态错误" };
            }
            #endregion
            // Unlike receipt confirmation, this step requires the return order itself at STATUS 4.
            // It passes the company code through to Set_ThdTuiKuanQueRen.
            if (OrderBLL.Set_ThdTuiKuanQueRen(jlbh, DHDMODEL.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, tkbz, companyCode, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
        }

        //终止退单
        public ResultClass ZZthOrder(string jlbh)
        {
            #region 验证
            // 获得订货单主信息 
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODELMAIN = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            BrireTo.Order.EntifyModel.B2C_DHDInfo DHDMODEL = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            DHDMODEL.JLBH = jlbh;

            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            string errMsg = "";
            //获取退单信息
            DHDMODEL = OrderBLL.SelectB2C_DHD(DHDMODEL).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODEL)[0] : null;
            if (DHDMODEL == null)
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "不存在该订单信息" };
            }
            //获取原始订单信息
            DHDMODELMAIN.JLBH = DHDMODEL.DHDBH;
            // The original order is loaded through DHDBH. The gate below reads its STATUS, not the
            // return order's, and no DDLX check is made here.
            DHDMODELMAIN = OrderBLL.SelectB2C_DHD(DHDMODELMAIN).Length > 0 ? OrderBLL.SelectB2C_DHD(DHDMODELMAIN)[0] : null;
            //只能处理状态为4的单据
            if (DHDMODELMAIN.STATUS != "4")
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "此类型退单不能终止退货(取消或终止的退单)" };
            }
            #endregion

            #region 更新状态
            // Only jlbh, DHDBH and the operator are passed; termination takes no remark parameter.
            if (OrderBLL.Set_ThdZZ(jlbh, DHDMODEL.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
            #endregion
        }
        //上传附件文件信息
        public ResultClass UploadTHPZ(string jlbh, string files)
        {
            // files is a JSON array deserialized into a DataTable, and each row must have a
            // FILEPATH column.
            DataTable fjb = JsonConvert.DeserializeObject(files, typeof(DataTable)) as DataTable;
            string errMsg = "";
            List<BrireTo.Order.EntifyModel.B2C_DHD_THPZInfo> pzlist = new List<BrireTo.Order.EntifyModel.B2C_DHD_THPZInfo>();
            for (int i = 0; i < fjb.Rows.Count; i++)
            {
                BrireTo.Order.EntifyModel.B2C_DHD_THPZInfo modle = new BrireTo.Order.EntifyModel.B2C_DHD_THPZInfo();
                modle.JLBH = jlbh;
                // INX is the zero-based row position as text, so three posted rows get 0, 1 and 2
                // in their posted order.
                modle.INX = (i + 0).ToString();
                modle.THPZPATH = fjb.Rows[i]["FILEPATH"].ToString();
                 pzlist.Add(modle);
            }
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            // All rows go to Save_THPZ in one call, and errMsg comes back on failure.
            if (OrderBLL.Save_THPZ(pzlist, ref errMsg))
            {
                return new ResultClass { SuccFlag = 0 };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
        }
        //查询附件文件信息
        public ResultClass ShowTHPZ(string jlbh)
        {
            string errMsg = "";
            BrireTo.Order.BLL.AOrderBLL OrderBLL = new BLL.AOrderBLL();
            // Success is judged by errMsg staying empty, not by the list, so an empty list with no
            // error is still SuccFlag 0.
            List<BrireTo.Order.EntifyModel.B2C_DHD_THPZInfo> list = OrderBLL.Get_THPZ(jlbh, ref  errMsg);
            if (errMsg == "")
            {
                return new ResultClass { SuccFlag = 0, BackObject = list };
            }
            return new ResultClass { SuccFlag = -1, ErrorMsg = errMsg };
        }
    }
}
