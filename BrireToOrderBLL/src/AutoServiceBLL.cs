/*
 * Runs the scheduled order jobs: each public static entry point builds a new AutoServiceBLL, runs
 * one private job, and reports back through a bool and a ref message. A job reads pending work
 * from AutoServiceDAL or from a B2CMSMQBLL queue. It then calls another system for each order,
 * such as customs, CRM, ERP, payment, POS, cloud printers, messaging or courier tracing. The
 * outcome is recorded in a status column, a queue update or an order step written by
 * AOrderBLL.OrderHandle. The ERP, CRM and POS pushes share a step protocol: GetHandleOrder names
 * the step, GetCrmXsjlMsgInfo lists its records, and CanHandle decides per order.
 */
using AbroadBuyLib;
using AbroadBuyLib.OrderModel;
using BaseUtilsNew;
using BFLogFactory;
using CrmLib;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using Erplib;
using PaymentLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Services;
using bfplatLib;
using BrireTo.Order.Model;
using BrireTo.SysParam;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Every static entry point creates a fresh instance, so the baseDal transaction state and
    /// hwg_baseinfo last for one run only. The two loggers are static and shared by every instance.
    /// </summary>
    public class AutoServiceBLL : BaseBLL
    {
        #region 全局属性
        public AutoServiceBLL()
        {
            // Every job reads or writes through baseDal, so it must be set before any job method
            // runs. The field has no initializer of its own.
            baseDal = new AutoServiceDAL();
        }

        /// <summary>
        /// Also carries transaction state: the sales-record and template jobs call BeginTransaction
        /// on it, then CommitTransaction or AbortTransaction, once per row.
        /// </summary>
        private AutoServiceDAL baseDal;
        /// <summary>
        /// log_Hwg receives the cross-border query trace, and log_Order the cancellation, receipt,
        /// sales-record and push jobs. The queue jobs log through BaseBLL._log instead.
        /// </summary>
        protected static BFLogFactory.LogWriter log_Hwg = new BFLogFactory.LogWriter("Hwg");
        protected static BFLogFactory.LogWriter log_Order = new BFLogFactory.LogWriter("Order");

        /// <summary>
        /// Created once per instance and never reset, so each interface branch in AutoSrchHwg
        /// overwrites only the fields it uses before passing it to OrderSrch.
        /// </summary>
        private AbroadBuyLib.OrderModel.BaseInfo hwg_baseinfo = new AbroadBuyLib.OrderModel.BaseInfo();
        #endregion 全局属性

        #region 海外购订单查询(包括宁波跨境保税和正品直购)
        /// <summary>
        /// Entry point for the scheduler. Any exception is turned into rmsg and a false result
        /// rather than being thrown.
        /// </summary>
        public static bool S_AutoSrchHwg(ref string rmsg)
        {
            try
            {
                AutoServiceBLL autoBll = new AutoServiceBLL();
                return autoBll.AutoSrchHwg(ref rmsg);
            }
            catch (Exception ex)
            {
                // Only exceptions reach here. Rows after the failing one are not polled until the
                // next scheduler call, and rmsg then holds just the exception text.
                rmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Polls each pending cross-border order. On success it records the courier number and
        /// per-manifest customs status, and cancels the order when the first status is a rejection
        /// code. It always returns true, and per-order errors are only logged.
        /// </summary>
        private bool AutoSrchHwg(ref string rmsg)
        {
            // Each known branch sets this from configuration before OrderSrch is called, so the
            // initial empty value is never sent.
            string status = "";
            // GetConfig results are indexed at row 0 without a count check, so each configuration
            // key a branch reads must exist for that branch to complete.
            BFCONFIGBLL configbll = new BFCONFIGBLL();
            AOrderBLL aorderbll = new AOrderBLL();
            // Rows must carry JKMC, SBDH, JLBH, ALI_ZFDBH and ALI_LSH. A null or empty table skips
            // the loop, and the method still returns true.
            DataTable hwgsrch = baseDal.SelectHwgSrch();
            log_Hwg.Info("海外购订单查询开始", hwgsrch);
            if (hwgsrch != null && hwgsrch.Rows.Count > 0)
            {
                for (int i = 0; i < hwgsrch.Rows.Count; i++)
                {
                    // New request and result objects are made for each row, so one row's manifest
                    // or order number cannot reach the next row's query.
                    AbroadBuyLib.OrderModel.OrderInfo info = new AbroadBuyLib.OrderModel.OrderInfo();
                    AbroadBuyLib.OrderModel.ReturnObj returnobj = new ReturnObj();
                    // JKMC selects the cross-border interface. Each branch fills the shared login
                    // info and query status from its own configuration keys before calling
                    // OrderSrch.
                    switch (hwgsrch.Rows[i]["JKMC"].ToString())
                    {
                        case "NINGBOGUOJIWULIU": // 宁波跨境保税订单查询
                            // The credentials are reloaded from configuration for every row.
                            // hwg_baseinfo is a shared instance field, so values set by one
                            // interface branch stay in place when another branch runs.
                            hwg_baseinfo.UserName = configbll.GetConfig("5002").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.Password = configbll.GetConfig("5003").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.Customs = configbll.GetConfig("5004").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.CustomsCode = configbll.GetConfig("5001").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.OrgName = configbll.GetConfig("5005").Rows[0]["CUR_VAL"].ToString();
                            // The CompanyEnum value is passed to the Baselib constructor below, so
                            // it must be set before kjlib is built.
                            hwg_baseinfo.type = CompanyEnum.DingDone;
                            status = configbll.GetConfig("5006").Rows[0]["CUR_VAL"].ToString();
                            // This interface is queried by the row's SBDH value. The second
                            // interface uses JLBH instead.
                            info.MftNo = hwgsrch.Rows[i]["SBDH"].ToString();
                            // Rows without a manifest number are skipped before any remote query
                            // is made.
                            if (info.MftNo == "")
                            {
                                continue;
                            }
                            AbroadBuyLib.Baselib kjlib = new Baselib(hwg_baseinfo.type);
                            log_Hwg.Info("海外购订单" + hwgsrch.Rows[i]["JLBH"].ToString(), hwg_baseinfo, info);
                            // rmsg is passed by reference, so a message from one row's query can
                            // still be present while later rows run and when the method returns.
                            returnobj = kjlib.OrderSrch(info, hwg_baseinfo, status, ref rmsg);
                            break;
                        case "ZHENGZHENG":    //正式海外直邮正品直购订单查询
                            // This branch puts the order number JLBH on info instead of MftNo.
                            // Unlike the first branch, it queries even when that value is empty.
                            hwg_baseinfo.ShopCode = configbll.GetConfig("5012").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.Password = configbll.GetConfig("5011").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.UserName = configbll.GetConfig("5010").Rows[0]["CUR_VAL"].ToString();
                            hwg_baseinfo.type = CompanyEnum.ZhengPin;
                            status = configbll.GetConfig("5013").Rows[0]["CUR_VAL"].ToString();
                            info.OrderNo = hwgsrch.Rows[i]["JLBH"].ToString();
                            Baselib zpzglib = new Baselib(hwg_baseinfo.type);
                            returnobj = zpzglib.OrderSrch(info, hwg_baseinfo, status, ref rmsg);
                            break;
                        // Rows from any other interface are skipped. The result checks below run
                        // only for the two known interfaces.
                        default:
                            continue;
                    }
                    // Reached only by the two known interfaces. The result flag is logged before
                    // it decides whether any data changes.
                    log_Hwg.Info("海外购订单查询返回标记", returnobj.Returnhead.Result);
                    // "T" marks a successful query. Any other result is only logged and no order
                    // data is changed.
                    if (returnobj.Returnhead.Result == "T")
                    {
                        // When LogisticsNo is empty, no express record is attempted, but the
                        // manifest status items below are still written.
                        if (returnobj.ReturnBody.LogisticsNo != "")
                        {
                            B2C_DHDInfo info1 = new B2C_DHDInfo();
                            // Only JLBH is set on the filter, so SelectB2C_DHD looks the order up
                            // by its number. The first match replaces info1, including its KDJLBH.
                            info1.JLBH = hwgsrch.Rows[i]["JLBH"].ToString();
                            // Assumes the order exists. SelectB2C_DHD returning no rows makes [0]
                            // throw, and the exception escapes to S_AutoSrchHwg.
                            info1 = aorderbll.SelectB2C_DHD(info1)[0];//添加物流单编号
                            log_Hwg.Info("订单快递编号", info1.KDJLBH);
                            // A courier record is created only when the order has no express
                            // number yet. Repeated runs therefore do not add another express
                            // record for the same order.
                            if (info1.KDJLBH == "")
                            {
                                // GetBHZT supplies the next number for the B2C_EXPRESS sequence.
                                // It must be taken before Hwg_express inserts the record that uses
                                // it.
                                int l = baseDal.GetBHZT("B2C_EXPRESS");
                                // The new express record ties the order to the returned courier
                                // number under sequence value l, which is passed in its string
                                // form.
                                baseDal.Hwg_express(info1.JLBH, returnobj.ReturnBody.LogisticsNo, l.ToString());
                            }
                        }
                        log_Hwg.Info("海外购订单查询结果", returnobj.ReturnBody);
                        // One status item is written per manifest entry, and INX is the entry's
                        // position starting at 0. An empty MftInfos array still calls
                        // UpdateHwgztitem with no items, and the check below is then skipped.
                        B2C_DHDKJZTITEMInfo[] kjztitem = new B2C_DHDKJZTITEMInfo[returnobj.ReturnBody.MftInfos.Length];
                        for (int j = 0; j < returnobj.ReturnBody.MftInfos.Length; j++)
                        {
                            // For example, two manifest entries produce items with INX "0" and
                            // "1". Both repeat the row's JLBH, ALI_ZFDBH and ALI_LSH and the
                            // body's LogisticsNo and MftNo, and they differ only in INX, MS and
                            // STATUS.
                            kjztitem[j] = new B2C_DHDKJZTITEMInfo();
                            kjztitem[j].JLBH = hwgsrch.Rows[i]["JLBH"].ToString();
                            kjztitem[j].INX = j.ToString();
                            kjztitem[j].ALI_ZFDBH = hwgsrch.Rows[i]["ALI_ZFDBH"].ToString();
                            kjztitem[j].ALI_LSH = hwgsrch.Rows[i]["ALI_LSH"].ToString();
                            kjztitem[j].MS = returnobj.ReturnBody.MftInfos[j].Result;
                            kjztitem[j].PSDJH = returnobj.ReturnBody.LogisticsNo;
                            kjztitem[j].SBDH = returnobj.ReturnBody.MftNo;
                            kjztitem[j].STATUS = returnobj.ReturnBody.MftInfos[j].Status;
                        }
                        // The update reports only through rmsg. The cancellation check that
                        // follows runs whatever the update reported.
                        baseDal.UpdateHwgztitem(hwgsrch.Rows[i]["JLBH"].ToString(), kjztitem, ref rmsg);

                        // Only the first manifest entry's status, if there is one, decides
                        // cancellation. The status codes "13", "23" and "01" trigger a full refund
                        // of every product on the order.
                        if (returnobj.ReturnBody.MftInfos.Length > 0 && (returnobj.ReturnBody.MftInfos[0].Status == "13" || returnobj.ReturnBody.MftInfos[0].Status == "23" || returnobj.ReturnBody.MftInfos[0].Status == "01"))
                        {//国检审核未过或者海关单证审核未过，则库存不足
                            //取消订单
                            aorderbll.RefundOrderAllProducts(hwgsrch.Rows[i]["JLBH"].ToString(), "", "", "国检审核未过或者海关单证审核未过或者库存不足", false, "-1", "系统", GetAutoServiceParamCompanyCode(), ref rmsg);
                        }
                    }
                    else
                    {
                        // Non-"T" results are logged with ResultMsg. The row is polled again on a
                        // later run if SelectHwgSrch still returns it.
                        log_Hwg.Info("海外购订单" + hwgsrch.Rows[i]["JLBH"].ToString() + "查询返回错误", returnobj.Returnhead.ResultMsg);
                    }
                }
            }
            // The true result does not reflect per-row failures. Callers learn of a failure only
            // when an exception is turned into false by S_AutoSrchHwg.
            return true;
        }
        #endregion 海外购订单查询

        #region 自动取消订单
        /// <summary>
        /// 自动取消服务
        /// </summary>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        ///
        private bool AutoCancleOrder(ref string rmsg)
        {
            // Cancellation has two sources. GetDQXOrder rows need only the recheck, while
            // GetDQXOrder_ZZ rows must also fall outside delivery hours.
            DataTable dqxOrder = this.baseDal.GetDQXOrder();
            string jlbh;
            // A null first table only skips that source. The second source is still queried and
            // processed.
            if (dqxOrder != null)
            {
                foreach (DataRow dr in dqxOrder.Rows)
                {
                    jlbh = dr["jlbh"].ToString();

                    // CanAutoCancleOrder is checked again for each order, so rows already paid or
                    // changed since the query are not cancelled.
                    if (baseDal.CanAutoCancleOrder(jlbh))
                    {
                        // This calls the public overload, which runs the payment check before
                        // cancelling and rewrites rmsg, so the logged message belongs to this
                        // order.
                        if (!this.AutoCancleOrder(ref rmsg, jlbh))
                        {
                            log_Order.Error("订单取消-单号:" + jlbh + "-" + rmsg);
                        }
                    }
                }
            }
            dqxOrder = this.baseDal.GetDQXOrder_ZZ();
            if (dqxOrder != null)
            {
                // Created only for the second source, where StoreHours is needed for each row.
                AOrderBLL aorderbll = new AOrderBLL();
                foreach (DataRow dr in dqxOrder.Rows)
                {
                    jlbh = dr["jlbh"].ToString();
                    //需要判断是否在配送时间内 如果在配送时间内则无需取消
                    bool isCancle = false;
                    // An order from the second source is cancelled only when StoreHours returns
                    // false for OpenTime_NoDeliveryTime, that is, when it falls outside delivery
                    // time.
                    if (!aorderbll.StoreHours(jlbh, StoreHoursType.OpenTime_NoDeliveryTime, ref rmsg))
                    {
                        isCancle = true;
                    }
                    // Because && short-circuits, CanAutoCancleOrder is queried only for orders
                    // that StoreHours has already placed outside delivery time. StoreHours itself
                    // runs for every row.
                    if (isCancle && baseDal.CanAutoCancleOrder(jlbh))
                    {
                        if (!this.AutoCancleOrder(ref rmsg, jlbh))
                        {
                            log_Order.Error("订单取消-单号:" + jlbh + "-" + rmsg);
                        }
                    }
                }
            }
            // Returns true even when individual cancellations fail. Those failures are only
            // logged, and exceptions go to S_AutoCancleOrder.
            return true;
        }

        /// <summary>
        /// Cancels one order after a payment check. checkbankpay's out parameter overwrites rMsg
        /// first, so any incoming message is lost. cancledhd runs with operator "-1" named 系统 and
        /// true as its fourth argument, and only its success makes the result true.
        /// </summary>
        public bool AutoCancleOrder(ref string rMsg, string jlbh)
        {
            bool result = false;
            int ifpay = this.checkbankpay(jlbh, out rMsg);
            // Cancellation happens only when the payment check returns 2. checkbankpay also
            // returns 2 for an empty jlbh, so the jlbh != "" test is what stops that case.
            if (ifpay == 2 && jlbh != "")
            {
                AOrderBLL bll = new AOrderBLL();
                if (bll.cancledhd(jlbh, "-1", "系统", true, ref rMsg))
                {
                    result = true;
                }
            }
            // Every attempt is logged, whether the order was cancelled, skipped by the payment
            // check or failed in cancledhd.
            log_Order.Info("自动取消订单", jlbh, rMsg);
            return result;
        }

        /// <summary>
        /// 检查订单付款情况
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int checkbankpay(string jlbh, out string msg)
        {
            // Returns 2 for a missing order number, and 0 when FKQK holds any value other than
            // null, empty or "0". Otherwise it returns SchPay's result for the order. The
            // FrontPaymentBLL is built with SXBJ before the empty check, so it is created even for
            // the early return.
            FrontPaymentBLL paymentBll = new FrontPaymentBLL(SXBJ);
            if (string.IsNullOrEmpty(jlbh))
            {
                msg = "没有jlbh";
                return 2;
            }
            msg = "";
            string fkqk = new B2C_DHDInfo() { JLBH = jlbh }.FKQK;
            if (fkqk == null || fkqk == "" || fkqk == "0")
            {
                // SchPay's integer is passed through unchanged, so only a 2 from it lets
                // AutoCancleOrder cancel an order that has no recorded payment.
                return paymentBll.SchPay(jlbh);
            }
            return 0;
        }
        #endregion 自动取消
        
        #region 自动收货

        /// <summary>
        /// 自动收货（系统扫描）
        /// </summary>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool AutoOrderSH(ref string rMsg)
        {
            // result never becomes false, so this returns true unless an exception escapes to
            // S_AutoOrderSH. Per-order failures are only logged.
            bool result = true;
            AOrderBLL aorderbll = new AOrderBLL();
            // B2CDHD_DSH lists the orders due for receipt. A null table means there is nothing to
            // do.
            DataTable orderSH = aorderbll.B2CDHD_DSH();
            if (orderSH != null)
            {
                // One operator record, "-1" named 自动服务, is built once and shared by every
                // confirmation in the run.
                XTCZYInfo caozuorinfo = new XTCZYInfo();
                caozuorinfo.PERSON_ID = "-1";
                caozuorinfo.PERSON_NAME = "自动服务";
                foreach (DataRow row in orderSH.Rows)
                {
                    //收货
                    string jlbh = row["JLBH"].ToString();
                    // The order item is loaded only for its payment-method table.
                    OrderItemInfo itemInfo = aorderbll.GetOrderItem(jlbh);
                    DataTable dt_fkfs = itemInfo.paymentinfo.dt_fkfs;
                    // The order's own payment-method table is passed along so receipt can be
                    // confirmed against the recorded payment methods.
                    bool iSuccess = aorderbll.Set_DHD_QRSH(jlbh, caozuorinfo, dt_fkfs, ref rMsg);
                    // rMsg is shared across rows, so each log line carries the message
                    // Set_DHD_QRSH left for that order.
                    if (!iSuccess)
                    {
                        log_Order.Error("订单收货失败", jlbh, rMsg);
                    }
                    else
                    {
                        log_Order.Info("订单自动收货", jlbh, rMsg);
                    }
                }
            }
            return result;
        }

        #endregion 自动收货

        #region 自动付款

        /// <summary>
        /// Scheduler entry for cancellation. The private job always returns true, so false here
        /// means only that an exception escaped, with its text in rmsg.
        /// </summary>
        public static bool S_AutoCancleOrder(ref string rmsg)
        {
            try
            {
                AutoServiceBLL autobll = new AutoServiceBLL();
                return autobll.AutoCancleOrder(ref rmsg);
            }
            catch (Exception ex)
            {
                rmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Scheduler entry for automatic receipt. An exception becomes false, with its message in
        /// rMsg.
        /// </summary>
        public static bool S_AutoOrderSH(ref string rMsg)
        {
            try
            {
                return new AutoServiceBLL().AutoOrderSH(ref rMsg);
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                return false;
            }
        }
        #endregion 自动付款

        #region Crm提交订单接口
        /// <summary>
        /// Drains the CRM order-submit queue. Each entry's VALUE is JSON for a CrmOrderSubmitInfo
        /// that is passed to CrmBLL.CrmOrderSubmit, and UpdateMsmqLog with operator "-1" marks each
        /// submitted entry.
        /// </summary>
        public static bool S_AutoCrmOrderSubmit(ref string rMsg)
        {
            rMsg = "";
            bool bResult = true;

            // The queue is listed before the try, so an error while reading it propagates to the
            // caller instead of being logged.
            List<B2C_MSMQLOGInfo> listMsmqLog = B2CMSMQBLL.GetMSMQLogList(B2CMSMQType.MSMQCRMORDERSUBMIT);
            CrmBLL crmBll = new CrmBLL();
            try
            {
                foreach (B2C_MSMQLOGInfo mlinfo in listMsmqLog)
                {
                    // A queue entry is marked done only after a successful submit. Failed entries
                    // stay queued and are retried on the next run. An exception stops the rest of
                    // the batch, but the method still returns true.
                    CrmOrderSubmitInfo crmOrder = Newtonsoft.Json.JsonConvert.DeserializeObject<CrmOrderSubmitInfo>(mlinfo.VALUE);
                    // rMsg is passed by reference and shared, so after the loop it holds the
                    // message from the last entry attempted.
                    if (crmBll.CrmOrderSubmit(crmOrder, ref rMsg))
                    {
                        //crm提交订单成功，删除log记录
                        B2CMSMQBLL.UpdateMsmqLog(mlinfo.JLBH,"-1","自动服务","自动服务");
                    }
                    else
                    { 
                        //记录错误日志
                        BaseBLL._log.Error("crm提交订单失败",crmOrder.jlbh,rMsg);
                    }
                }
            } catch (Exception ex)
            {
                BaseBLL._log.Error("crm提交订单失败", ex);
            }

            // bResult is never changed, so the return value is always true.
            return bResult;
        }

        #endregion Crm提交订单接口

        #region Erp提交订单接口
        
        /// <summary>
        /// Same queue pattern as the CRM submit, but for ErpBLL.ErpOrderSubmit, whose out parameter
        /// replaces rMsg on every entry.
        /// </summary>
        public static bool S_AutoErpOrderSubmit(ref string rMsg)
        {
            rMsg = "";
            bool bResult = true;

            List<B2C_MSMQLOGInfo> listMsmqLog = B2CMSMQBLL.GetMSMQLogList(B2CMSMQType.MSMQERPORDERSUBMIT);
            ErpBLL erpBll = new ErpBLL();
            try
            {
                // Declared outside the loop so the failure log can name the order being processed.
                string jlbh = "";
                foreach (B2C_MSMQLOGInfo mlinfo in listMsmqLog)
                {
                    // VALUE holds the order number as a JSON string, so it must be deserialized
                    // rather than read directly.
                    jlbh = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(mlinfo.VALUE);
                    if (erpBll.ErpOrderSubmit(jlbh, out rMsg))
                    {
                        //erp提交订单成功，删除log记录
                        B2CMSMQBLL.UpdateMsmqLog(mlinfo.JLBH, "-1", "自动服务", "自动服务");
                    }
                    else
                    {
                        //记录错误日志
                        BaseBLL._log.Error("erp提交订单失败", jlbh, rMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseBLL._log.Error("erp提交订单失败", ex);
            }
            return bResult;
        }

        #endregion Erp提交订单接口

        #region 订单付款处理接口
        /// <summary>
        /// Processes queued payments. Each VALUE is JSON for a B2C_DHDFKFS_BANKInfo handed to
        /// FrontPaymentBLL.Payment. Success marks the entry done, and failure logs DHDBH and leaves
        /// the entry queued for the next run.
        /// </summary>
        public static bool S_AutoOrderPayment(ref string rMsg)
        {
            rMsg = "";
            //暂时使用直接代收款确认
            string ifCashPay = "1";
            
            bool bResult = true;

            List<B2C_MSMQLOGInfo> listMsmqLog = B2CMSMQBLL.GetMSMQLogList(B2CMSMQType.MSMQORDERPAYMENT);
            // Built with the fixed flag "1" from ifCashPay, while checkbankpay builds its
            // FrontPaymentBLL with SXBJ.
            FrontPaymentBLL paymentBll = new FrontPaymentBLL(ifCashPay);
            try
            {
                // Declared outside the loop so the failure branch can log the current entry's
                // DHDBH.
                B2C_DHDFKFS_BANKInfo bankinfo = null;
                foreach (B2C_MSMQLOGInfo mlinfo in listMsmqLog)
                {
                    bankinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<B2C_DHDFKFS_BANKInfo>(mlinfo.VALUE);
                    if (paymentBll.Payment(bankinfo, ref rMsg))
                    {
                        //订单付款处理成功，删除log记录
                        B2CMSMQBLL.UpdateMsmqLog(mlinfo.JLBH,"-1","自动服务","自动服务");
                    }
                    else
                    { 
                        //记录错误日志
                        BaseBLL._log.Error("订单付款处理失败",bankinfo.DHDBH,rMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseBLL._log.Error("订单付款处理失败", ex);
            }

            return bResult;
        }
        #endregion 订单付款处理接口


        #region 物流单自取推送微信消息
        /// <summary>
        /// Sends pickup notices. For each queued order it reads the recipient OPENID, store name
        /// MDMC and time CZRQ from getZTWXinfo, then sends them through WeiXinBLL.
        /// </summary>
        public static bool S_AutoZTWeiXin(ref string rMsg)
        {
            rMsg = "";
            bool bResult = true;
            // Listed outside the try, as in the other queue jobs, so a read error reaches the
            // caller.
            List<B2C_MSMQLOGInfo> listMsmqLog = B2CMSMQBLL.GetMSMQLogList(B2CMSMQType.B2C_ZTQHINFO);
            WeiXinBLL weibll = new WeiXinBLL(1);
            try
            {
                foreach (B2C_MSMQLOGInfo mlinfo in listMsmqLog)
                {
                    // A new AOrderBLL is created for every queue entry.
                    AOrderBLL bll = new AOrderBLL();
                    // Quote characters are stripped from the queued value, and the remaining text
                    // is used as the order number both for the lookup and for the message.
                    mlinfo.VALUE = mlinfo.VALUE.Replace("\"", "");
                    // VALUE is changed in place. For example, a JSON string "1001" with its quotes
                    // becomes 1001, so the lookup, the template and the failure log all use the
                    // stripped number.
                    DataTable dt = bll.getZTWXinfo(mlinfo.VALUE);
                    // Assumes getZTWXinfo returns at least one row. An empty table throws and ends
                    // the loop for all remaining queue entries.
                    string openid = dt.Rows[0]["OPENID"].ToString();
                    string fdmc = dt.Rows[0]["MDMC"].ToString();
                    string czrq = dt.Rows[0]["CZRQ"].ToString();
                    // "14" selects the WeChat template used for the pickup notice.
                    if (weibll.CWZTWeiXinTemplate("14",openid,mlinfo.VALUE, fdmc, czrq))
                    {
                        // Only a successful send marks the entry done. A failed send keeps it
                        // queued for the next run.
                        B2CMSMQBLL.UpdateMsmqLog(mlinfo.JLBH, "-1", "自动服务", "自动服务");
                    }
                    else
                    {
                        BaseBLL._log.Error("微信发送失败", mlinfo.VALUE, rMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseBLL._log.Error("微信发送失败", ex);
            }

            // Always true. Exceptions from the lookup or the send are logged once and end the
            // loop.
            return bResult;
        }
        #endregion 物流单自取推送微信消息

        #region 达购自动审核,发货

        /// <summary>
        /// 达购自动审核,发货
        /// </summary>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        public static bool AutoRunDGZT(ref string rmsg)
        {
            // Review runs before shipping within the same call, on one instance. Neither result is
            // checked, and exceptions are not caught here, so they reach the scheduler.
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoCheckDGZT(ref rmsg);
            bll._AutoFHDGZT(ref rmsg);
            return true;
        }

        private bool _AutoFHDGZT(ref string rmsg)
        {
            // getdgzt_dfh lists the orders to ship. A failed ERP shipment is logged and skipped,
            // and a shipped order is then confirmed.
            DataTable dt = baseDal.getdgzt_dfh();
            OrderDAL orderDal = new OrderDAL("");
            ErpBLL erpbll = new ErpBLL();
            foreach (DataRow dr in dt.Rows)
            {
                // ERP shipping runs for every row; an order whose shipping fails is skipped and
                // not confirmed.
                if (!erpbll.ErpOrderFaHuo(dr["JLBH"].ToString(), "-1", "系统自动", out rmsg))
                {
                    _log.Error("erp订单发货失败", rmsg);
                    continue;
                }
                // DhdQueRen confirms as operator "-1" named 系统自动, with null and "1" as its third
                // and fourth arguments. Its result and out message are not checked before the next
                // row.
                orderDal.DhdQueRen(dr["JLBH"].ToString(), new XTCZYInfo(){ PERSON_ID="-1", PERSON_NAME="系统自动"}, null, "1", out rmsg);
            }
            return true;
        }

        private bool _AutoCheckDGZT(ref string rmsg)
        {
            // Each order awaiting review goes through CRM review, then ERP review, then status
            // WMS_ZD_SHTG at step 3. A customer SMS follows when OrderHandle left rmsg empty, and
            // then the express-order procedure runs.
            DataTable dt = baseDal.getdgzt_dsh();
            foreach (DataRow dr in dt.Rows)
            {
                AOrderBLL bll = new AOrderBLL();
                B2C_DHDInfo orderinfo = new B2C_DHDInfo();
                orderinfo.JLBH = dr["JLBH"].ToString();
                // Throws when no order matches, and nothing in this job catches it, so the
                // remaining rows are not reviewed.
                orderinfo = bll.SelectB2C_DHD(orderinfo)[0];
                //Crm审核
                CrmBLL crmbll = new CrmBLL();
                // The CRM review must pass before the ERP review. A failure at either step skips
                // the order, so it is not marked approved and no express order is made for it.
                if (crmbll.CrmOrderCheck(dr["JLBH"].ToString(), ref rmsg) == false)
                {
                    _log.Error("crm订单审核失败", rmsg);
                    continue;
                }
                //Erp审核
                ErpBLL erpbll = new ErpBLL();
                if (erpbll.ErpOrderCheck(dr["JLBH"].ToString(), out rmsg) == false)
                {
                    _log.Error("erp订单审核失败", rmsg);
                    continue;
                }
                //电商订单状态
                B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                info.JLBH = dr["JLBH"].ToString();
                info.CZR = "-1";
                info.CZRMC = "自动处理";
                // Step 3 with FLAG "1" records a successful automatic review by operator "-1"
                // named 自动处理.
                info.STEP = "3";
                info.FLAG = "1";
                info.STATUS = ((int)AOrderState.WMS_ZD_SHTG).ToString();
                AOrderBLL abll = new AOrderBLL();
                // The bool result is not used. rmsg, set last by ErpOrderCheck's out parameter and
                // then by this call, decides whether the SMS goes out.
                abll.OrderHandle(info, ref rmsg, ((int)AOrderState.WMS_ZD_SHTG).ToString());
                // The customer SMS is sent only when OrderHandle leaves rmsg empty. Its parameters
                // are the order number, a verification code and an optional pickup location, which
                // is empty when no location row exists.
                if (string.IsNullOrEmpty(rmsg))
                {
                    //用户短信
                    NoteBLL nbll = new NoteBLL();
                    // GetBMLocation is queried by order number, and only the location column of
                    // its first row is used.
                    DataTable xipkinfo = this.baseDal.GetBMLocation(dr["JLBH"].ToString());
                    string xipklocation = "";
                    if (xipkinfo.Rows.Count > 0)
                    {
                        xipklocation = xipkinfo.Rows[0]["location"].ToString();
                    }
                    // The phone number comes from the source row's SHRMPHONE column, and the
                    // message kind is BankSMS.UserGetOrder.
                    nbll.send(dr["SHRMPHONE"].ToString(), (int)BankSMS.UserGetOrder, new string[] { dr["JLBH"].ToString(), baseDal.GetYZM(dr["JLBH"].ToString()), xipklocation });
                }
                //自动做物流单(VMI除外)
                CarryBLL carrybll = new CarryBLL();
                Proc_B2CAUTOMAKEEXPRESSInfo loguse = new Proc_B2CAUTOMAKEEXPRESSInfo();
                BFCONFIGBLL bfconfbll = new BFCONFIGBLL();
                B2C_BFCONFIGInfo bfconfigInfo = new B2C_BFCONFIGInfo();
                // A local message kept apart from rmsg, so the express procedure's outcome does
                // not reach the caller or the next order's checks.
                string rMsg = "";
                //然后自动做物流单
                loguse.V_KDJLBH = "";//配送编号
                //获取最大上限
                bfconfigInfo.JLBH = "1501";  //-1501 自动物流的最大可上限数
                // Configuration 1501 is the upper limit for automatic express orders.
                // Configuration 1502 supplies the limit number passed alongside it.
                loguse.V_MAXNUMBER = bfconfbll.GetConfigList(bfconfigInfo)[0].CUR_VAL;
                bfconfigInfo.JLBH = "1502";
                loguse.V_LIMITNUM = bfconfbll.GetConfigList(bfconfigInfo)[0].CUR_VAL;
                loguse.V_MSG = "";
                // Runs for every order that passed both reviews, whether or not the SMS was sent.
                // The returned object is not read afterwards.
                loguse = carrybll.Proc_makekdd(loguse, ref rMsg);
            }
            return true;
        }
        #endregion 达购自动审核,发货

        #region 取消微信未完成的预约单

        /// <summary>
        /// 取消微信未完成的预约单
        /// </summary>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        private bool _AutoRunXcxOrderShenHe(ref string rmsg)
        {
            // result starts true and is replaced by each OrderHandle call. The last call's result
            // is the return value, which the static wrapper discards.
            bool result = true;
            DataTable dt = baseDal.GetWeiShenHePosOrderInfo();
            AOrderBLL bll = new AOrderBLL();
            // Each row's psgs value chooses its branch, and all three branches write the same
            // automatic-cancel status at step 2. FLAG reflects whether the previous order's
            // OrderHandle succeeded, starting from true.
            foreach (DataRow dr in dt.Rows)
            {
                // Rows whose psgs is none of 200006, 11073 or 999999 are left untouched. The three
                // values are distinct, so at most one branch runs per row.
                if (dr["psgs"].ToString() == "200006")
                {//电商宝线下门店配送且有收货要求
                    B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                    info.JLBH = dr["JLBH"].ToString();
                    info.CZR = "0";
                    info.CZRMC = "自动服务";
                    // BZ carries rmsg as the previous OrderHandle left it. The first row therefore
                    // records the caller's incoming message, and each later row records its
                    // predecessor's.
                    info.BZ = rmsg;
                    info.STEP = "2";
                    info.FLAG = result ? "1" : "0";
                    // DateTime.Now.ToString() uses the current culture's format, unlike the fixed
                    // yyyy-MM-dd HH:mm:ss text that other jobs write.
                    info.CZRQ = DateTime.Now.ToString();
                    info.STATUS = ((int)AOrderState.ORDER_ZD_CANCLE).ToString();
                    // The cancel status code goes both into the record and into the third
                    // argument.
                    result = bll.OrderHandle(info, ref rmsg, ((int)AOrderState.ORDER_ZD_CANCLE).ToString());
                }
                if (dr["psgs"].ToString() == "11073")
                {//app预约订单
                    B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                    info.JLBH = dr["JLBH"].ToString();
                    info.CZR = "0";
                    info.CZRMC = "自动服务";
                    info.BZ = rmsg;
                    info.STEP = "2";
                    info.STATUS = ((int)AOrderState.ORDER_ZD_CANCLE).ToString();
                    info.FLAG = result ? "1" : "0";
                    info.CZRQ = DateTime.Now.ToString();
                    // Builds the same record as the 200006 branch; only the order of the property
                    // assignments differs.
                    result = bll.OrderHandle(info, ref rmsg, ((int)AOrderState.ORDER_ZD_CANCLE).ToString());
                }
                if (dr["psgs"].ToString() == "999999")
                {//商家自提订单
                    B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                    info.JLBH = dr["JLBH"].ToString();
                    info.CZR = "0";
                    info.CZRMC = "自动服务";
                    info.BZ = rmsg;
                    info.STEP = "2";
                    info.STATUS = ((int)AOrderState.ORDER_ZD_CANCLE).ToString();
                    info.FLAG = result ? "1" : "0";
                    info.CZRQ = DateTime.Now.ToString();
                    result = bll.OrderHandle(info, ref rmsg, ((int)AOrderState.ORDER_ZD_CANCLE).ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Scheduler entry for cancelling unfinished bookings. It always returns true, and
        /// exceptions from the job are not caught here.
        /// </summary>
        public static bool AutoRunXcxOrderShenHe(ref string rmsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoRunXcxOrderShenHe(ref rmsg);
            return true;
        }
        #endregion 取消微信未完成的预约单

        #region 生成销售记录

        /// <summary>
        /// 生成销售记录
        /// </summary>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        private bool _AutoRunMakeXsjl(ref string rMsg)
        {
            // Builds a sales record for each order from GetB2CComplateOrder through
            // Proc_B2cMakexsjl, one transaction per order.
            bool result = true;
            DataTable dt = baseDal.GetB2CComplateOrder();
            foreach (DataRow dr in dt.Rows)
            {
                //执行销售记录的录入
                Proc_B2CMAKEXSJLInfo info = new Proc_B2CMAKEXSJLInfo();
                // V_DHDBH carries the order number. V_YHMSG and V_ERRORMSG start empty for the
                // procedure to fill.
                info.V_DHDBH = dr["JLBH"].ToString();
                info.V_YHMSG = "";
                info.V_ERRORMSG = "";
                try
                {
                    // The transaction starts inside the try, so an exception from the procedure
                    // reaches the catch, which rolls it back.
                    baseDal.BeginTransaction();
                    result = baseDal.Proc_B2cMakexsjl(info, out rMsg);
                    // rMsg is shared across iterations. Once any message is set, later orders are
                    // also treated as failed unless the procedure clears it.
                    if (rMsg != "" || !result)
                    {
                        baseDal.AbortTransaction();
                        continue;
                    }
                    else
                    {
                        // Committed only when the procedure returned true and left rMsg empty.
                        baseDal.CommitTransaction();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the transaction rolled back, and the loop moves
                    // on to the next order.
                    log_Order.Error("生成销售记录", ex);
                    baseDal.AbortTransaction();
                }
            }
            // Returns true whatever the per-order results; result plays no part in the return.
            return true;
        }

        public static bool AutoRunMakeXsjl(ref string rmsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoRunMakeXsjl(ref rmsg);
            return true;
        }
        #endregion 生成销售记录

        #region 自动生成产道POS对象数据
        private bool _AutoRunCanDaoSavePosXsjl(ref string rMsg)
        {
            // rMsg is cleared once, then written in turn by SavePosSaleInfo, OrderHandle and the
            // sales-record procedure.
            rMsg = string.Empty;
            bool result = true;
            //获取产道的订单信息
            DataTable dt = baseDal.GetCandaoOrderInfo();

            AOrderBLL aorderbll = new AOrderBLL();
            //生成POS存储信息
            foreach (DataRow dr in dt.Rows)
            {
                // Only channel 200006 orders are stored in POS. The outcome is logged as step 31,
                // and a sales record is made only when the POS save succeeded.
                if (dr["channel_code"].ToString() == "200006")
                {
                    
                    // Called for each order with the company code. Its result sets FLAG on the
                    // step-31 record.
                    result = bfplatUtil.SavePosSaleInfo(dr["JLBH"].ToString(), GetAutoServiceParamCompanyCode(), ref rMsg);
                    B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                    info1.JLBH = dr["JLBH"].ToString();
                    info1.CZR = "0";
                    info1.CZRMC = "自动服务";
                    // BZ holds the POS save's message, captured before OrderHandle can overwrite
                    // rMsg.
                    info1.BZ = rMsg;
                    info1.STEP = "31";
                    info1.APINAME = "BFPLAT.POS.SAVE.ORDER";
                    info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    info1.FLAG = result ? "1" : "0";
                    // STATUS is PaymentState.WaitSend, and OrderHandle gets null as its third
                    // argument.
                    info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                    aorderbll.OrderHandle(info1, ref rMsg, null);
                    //如果生成POS对象数据成功，则生成对应的销售记录
                    if (result)
                    {
                        // Uses the same sales-record procedure and transaction handling as
                        // _AutoRunMakeXsjl, but only after a successful POS save.
                        Proc_B2CMAKEXSJLInfo info = new Proc_B2CMAKEXSJLInfo();
                        info.V_DHDBH = dr["JLBH"].ToString();
                        info.V_YHMSG = "";
                        info.V_ERRORMSG = "";
                        try
                        {
                            baseDal.BeginTransaction();
                            result = baseDal.Proc_B2cMakexsjl(info, out rMsg);
                            if (rMsg != "" || !result)
                            {
                                baseDal.AbortTransaction();
                                // continue skips nothing further here, but it leaves the
                                // transaction already rolled back before the next order.
                                continue;
                            }
                            else
                            {
                                baseDal.CommitTransaction();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and the transaction rolled back, and the
                            // loop continues with the next order.
                            log_Order.Error("生成销售记录", ex);
                            baseDal.AbortTransaction();
                        }
                    }
                }
            }
            return true;
        }

        public static bool AutoRunCanDaoSavePosXsjl(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoRunCanDaoSavePosXsjl(ref rMsg);
            return true;
        }
        #endregion 生成产道POS对象数据


        #region 推送订单状态给POS
        private bool _AutoSendOrderStatusToPos(ref string rMsg)
        {
            // Collects status rows for channel 100002 and pushes them to POS in one call. It then
            // writes a step -100 record for every pushed order, with FLAG taken from isTradeNo.
            rMsg = string.Empty;
            List<string> successList = new List<string>();//成功列表
            string retJlbh = "";
            // The row loop below runs outside the try, so a status value that int.Parse cannot
            // read propagates out of this job and its wrapper.
            DataTable dt = baseDal.GetPosOrderStatusInfo();

            AOrderBLL aorderbll = new AOrderBLL();
            List<PosOrderStatusSendRequestInfo> infoList = new List<PosOrderStatusSendRequestInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                // Rows from other channels are neither pushed nor logged.
                if (dr["channel_code"].ToString() == "100002")
                {
                    // Every entry starts with isTradeNo = 1. The value is rewritten after the POS
                    // call and then reused as the FLAG of the status record.
                    infoList.Add(new PosOrderStatusSendRequestInfo()
                    {
                        isTradeNo = 1,
                        orderNum = dr["jlbh"].ToString(),
                        status = int.Parse(dr["status"].ToString()),
                        storeId = dr["fdbh"].ToString()
                    });
                }
            }

            if (infoList.Count > 0)//推送过滤后的订单状态
            {
                try
                {
                    // One call covers the whole batch, and retJlbh and rMsg come back by
                    // reference.
                    bfplatUtil.SendOrderStatusToPos(infoList, GetAutoServiceParamCompanyCode(), ref retJlbh, ref rMsg);

                    if (retJlbh != "")
                    {
                        // For example, retJlbh "1001,1003" becomes ["1001","1003"]. Entries are
                        // matched against orderNum as exact strings, so padding or spaces will not
                        // match.
                        successList = retJlbh.Split(',').ToList();//成功列表
                    }

                    //记录日志
                    if (infoList.Count > 0)
                    {
                        // With an empty return list, every order in the batch keeps isTradeNo = 1.
                        // The same value is then written as FLAG for each status row.
                        if (retJlbh == "")
                        {
                            foreach (PosOrderStatusSendRequestInfo item in infoList)
                            {
                                item.isTradeNo = 1;
                            }
                        }
                        else
                        {
                            foreach (PosOrderStatusSendRequestInfo item in infoList)
                            {
                                // An order is flagged 0 only when its number appears in the
                                // comma-separated list the POS call returned. Every other order in
                                // the batch keeps flag 1.
                                item.isTradeNo = successList.Exists(it => it == item.orderNum) ? 0 : 1;
                            }
                        }

                        // One record is written per pushed order, whether or not POS listed it. BZ
                        // takes rMsg, which after the first record holds OrderHandle's message
                        // rather than the push's.
                        foreach (PosOrderStatusSendRequestInfo info in infoList)
                        {
                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = info.orderNum;
                            info1.CZR = "0";
                            info1.CZRMC = "自动服务";
                            info1.BZ = rMsg;
                            info1.STEP = "-100";
                            info1.APINAME = "BFPLAT.POS.SAVE.ORDERSTATUS";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.FLAG = info.isTradeNo.ToString();
                            info1.STATUS = info.status.ToString();
                            aorderbll.OrderHandle(info1, ref rMsg, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the push or from any OrderHandle call ends the job,
                    // leaving the remaining orders without a record.
                    log_Order.Error("推送订单状态给pos失败", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Scheduler entry for the POS status push. It returns true and does not catch exceptions
        /// from the row loop.
        /// </summary>
        public static bool AutoSendOrderStatusToPos(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendOrderStatusToPos(ref rMsg);
            return true;
        }

        #endregion 推送订单状态给POS

        #region 推送云打印数据

        /// <summary>
        /// Scheduler entry for cloud printing. It always returns true, and send errors are logged
        /// inside the job.
        /// </summary>
        public static bool AutoSendPrintMsgToCloud(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendPrintMsgToCloud(ref rMsg);
            return true;
        }


        private bool _AutoSendPrintMsgToCloud(ref string rMsg)
        {
            // Builds all print requests first, then sends each one with the company code and
            // records the status per order and device.
            rMsg = string.Empty;
            bool result = true;
            // GetPrintMsgInfo also feeds the second cloud-print job, which additionally reads the
            // ACCESSTOKEN column from the same rows.
            DataTable dt = baseDal.GetPrintMsgInfo();//获取云打印数据
            List<CloudPrintRequest> infoList = new List<CloudPrintRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new CloudPrintRequest()
                {
                    order_id = dr["ORDER_ID"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    deviceid = dr["DEVICEID"].ToString()
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (CloudPrintRequest item in infoList)//逐个推送
                    {
                        // result is replaced for every job, so each status update reflects its own
                        // send.
                        result = bfplatUtil.SendPrintMsgToCloud(item, GetAutoServiceParamCompanyCode(), ref rMsg);
                        // Status 1 marks a sent print job and 2 a failed one, per order and
                        // device. An exception stops the remaining jobs without updating their
                        // status.
                        baseDal.updateCloudPrintStatus(item.order_id, item.deviceid, result ? 1 : 2);//更新发送状态
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送云打印数据失败", ex);
                }
            }

            return true;
        }

        #endregion 推送云打印数据

        #region 推送销售记录到ERP

        public static bool AutoSendXsjlToErp(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendXsjlToErp(ref rMsg);
            return true;
        }


        private bool _AutoSendXsjlToErp(ref string rMsg)
        {
            // Pushes sales records to ERP under the step protocol for API
            // BFPLAT.ERP.SAVE.XSJL.GET, then updates each record's status and writes an order
            // step.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            bool result = true;
            // GetHandleOrder fills apiStep for this API name. The same step is used both to select
            // the pending records and to mark them.
            baseDal.GetHandleOrder("BFPLAT.ERP.SAVE.XSJL.GET", ref rMsg, out apiStep, out stepDesc);
            // Each row must supply SKTNO, CONTENT, JLBH and STATUS. The numeric conversions run
            // before the try, so a null or non-numeric JLBH or STATUS throws out of the job.
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        // CanHandle is checked per order and may update apiStep. An order is sent
                        // only when its step allows it now.
                        if (baseDal.CanHandle("BFPLAT.ERP.SAVE.XSJL.GET", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            // The stored CONTENT text is sent as it is, with the company code from
                            // the app setting.
                            result = bfplatUtil.SendXsjlToErp(item.content, GetAutoServiceParamCompanyCode(), ref rMsg);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.CZR = "-1";
                            info1.CZRMC = "自动处理";
                            info1.APINAME = "BFPLAT.ERP.SAVE.XSJL.GET";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            // FLAG repeats the send result as "1" or "0", while STATUS is fixed at
                            // PaymentState.WaitSend.
                            info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                            AOrderBLL aorderbll = new AOrderBLL();
                            // A new AOrderBLL is created per order. An empty string is passed as
                            // the third argument, where the POS-status job passes null.
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送销售记录给erp失败", ex);
                }
            }

            return true;
        }

        #endregion 推送销售记录到ERP

        #region 推送钉钉消息

        /// <summary>
        /// Scheduler entry for DingTalk messages. Send errors are logged inside the job, so it
        /// returns true.
        /// </summary>
        public static bool AutoSendDingDingMsg(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendDingDingMsg(ref rMsg);
            return true;
        }

        private bool _AutoSendDingDingMsg(ref string rMsg)
        {
            // Turns each DingTalk message row into a request, then sends the requests one at a
            // time and updates each row's status after its send.
            rMsg = string.Empty;
            bool result = true;
            DataTable dt = baseDal.GetDIngDingInfo();
            List<dingdingRequest> infoList = new List<dingdingRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                // Nulls get defaults: agent_id becomes 0, and the lists and company code become
                // empty. to_all_user is "true" for any non-null ISALLUSER value, including 0, and
                // "false" only for a database null.
                infoList.Add(new dingdingRequest()
                {
                    agent_id = dr["AGENT_ID"] == DBNull.Value ? 0 : Convert.ToInt64(dr["AGENT_ID"]),
                    userid_list = dr["USERLIST"] == DBNull.Value ? "" : dr["USERLIST"].ToString(),
                    dept_id_list = dr["DEPTIDLIST"] == DBNull.Value ? "" : dr["DEPTIDLIST"].ToString(),
                    to_all_user = dr["ISALLUSER"] == DBNull.Value ? "false" : "true",
                    company_code = dr["COMPANY_CODE"] == DBNull.Value ? "" : dr["COMPANY_CODE"].ToString(),
                    msg = new dingdingMsgRequest()
                    {
                        msgtype = dr["DATATYPE"].ToString(),
                        text = new dingdingMsgItemRequest()
                        {
                            content = dr["MESSAGE"].ToString()
                        }
                    }
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (dingdingRequest item in infoList)//逐个推送
                    {
                        // SendDingDingMsg takes no company code argument, unlike the print and
                        // push jobs; the request carries its own company_code.
                        result = bfplatUtil.SendDingDingMsg(item, ref rMsg);
                        // Status is updated by company code and message text, so each message
                        // row gets the result of its own send.
                        baseDal.updateDingDingMessageStatus(item.company_code, item.msg.text.content, result ? 1 : 2);//更新发送状态
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送钉钉数据失败", ex);
                }
            }
            return true;

        }

        #endregion 推送钉钉消息

        #region 推送易联云打印数据

        #region 获取易联云Token

        public static bool AutoGetYiLianToken(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoGetYiLianToken(ref rMsg);
            return true;
        }

        private bool _AutoGetYiLianToken(ref string rMsg)
        {
            // Fetches a token for each printer cloud key and stores it against that key.
            rMsg = string.Empty;
            string accessToken = string.Empty;
            // GetPrintTokenInfo rows are read by position, and only the first column is used.
            DataTable dt = baseDal.GetPrintTokenInfo();//获取云打印数据
            List<string> infoList = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // The first column of each row is the printer cloud key. The token fetched for it
                // is written back under that key.
                infoList.Add(dr[0].ToString());
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (string cloud_key in infoList)//逐个推送
                    {
                        // accessToken carries over between iterations. A call that leaves it
                        // unchanged stores the previous key's token.
                        bfplatUtil.GetYiLianToken(cloud_key, GetAutoServiceParamCompanyCode(), ref accessToken, ref rMsg);
                        // The token is stored without checking the fetch's outcome, which is
                        // reported only through rMsg.
                        baseDal.updateCloudPrintAccessToken(accessToken, cloud_key);
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送云打印数据失败", ex);
                }
            }

            return true;
        }
        #endregion 获取易联云Token

        #region 发送易联云打印数据

        /// <summary>
        /// Scheduler entry for the second cloud-print job. It always returns true.
        /// </summary>
        public static bool AutoSendYiLianPrintMsgToCloud(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendYiLianPrintMsgToCloud(ref rMsg);
            return true;
        }


        private bool _AutoSendYiLianPrintMsgToCloud(ref string rMsg)
        {
            // Sends the same print rows as _AutoSendPrintMsgToCloud through a second printer
            // cloud, passing the token stored in each row's ACCESSTOKEN column. This job does not
            // fetch tokens itself.
            rMsg = string.Empty;
            bool result = true;
            DataTable dt = baseDal.GetPrintMsgInfo();//获取云打印数据
            List<YiLianMsgRequest> infoList = new List<YiLianMsgRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                // ORDER_ID maps to origin_id and DEVICEID to machine_code, and these are the keys
                // used again in the status update.
                infoList.Add(new YiLianMsgRequest()
                {
                    access_token = dr["ACCESSTOKEN"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    machine_code = dr["DEVICEID"].ToString(),
                    origin_id = dr["ORDER_ID"].ToString()
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (YiLianMsgRequest item in infoList)//逐个推送
                    {
                        result = bfplatUtil.SendPrintMsgToYiLianCloud(item, GetAutoServiceParamCompanyCode(), ref rMsg);
                        // YiLian sends share the print table and status codes with the generic
                        // cloud printer: 1 for sent, 2 for failed.
                        baseDal.updateCloudPrintStatus(item.origin_id, item.machine_code, result ? 1 : 2);//更新发送状态
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送云打印数据失败", ex);
                }
            }

            return true;
        }

        #endregion 发送易联云打印数据

        #endregion 推送易联云打印数据


        #region 推送Crm会员消费
        /// <summary>
        /// Scheduler entry for the CRM member-consumption push. It always returns true.
        /// </summary>
        public static bool AutoSendCrmItems(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendCrmItems(ref rMsg);
            return true;
        }


        private bool _AutoSendCrmItems(ref string rMsg)
        {
            // response is declared once and shared across orders, so an order whose call leaves it
            // unchanged logs the previous order's response in BZ.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            string response = string.Empty;
            bool result = true;
            // Follows the same pattern as the ERP push: step lookup, CanHandle check per order,
            // status update, then an order log entry whose BZ holds the CRM response.
            baseDal.GetHandleOrder("BFPLAT.CRM.VIP.SAVERSALEBILLARTICLES", ref rMsg, out apiStep, out stepDesc);
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        if (baseDal.CanHandle("BFPLAT.CRM.VIP.SAVERSALEBILLARTICLES", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            // SendXsjlToCrm returns a message in rMsg and, separately, the
                            // response body that becomes BZ.
                            result = bfplatUtil.SendXsjlToCrm(item.content, GetAutoServiceParamCompanyCode(), ref rMsg, ref response);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.CZR = "-1";
                            info1.APINAME = "BFPLAT.CRM.VIP.SAVERSALEBILLARTICLES";
                            info1.CZRMC = "自动处理";
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                            info1.BZ = response;
                            AOrderBLL aorderbll = new AOrderBLL();
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送销售记录给crm失败", ex);
                }
            }

            return true;
        }
        #endregion 推送Crm会员消费


        #region 推送Crm准备结帐接口

        /// <summary>
        /// Scheduler entry for the CRM pre-checkout push. It always returns true.
        /// </summary>
        public static bool AutoSendCrmPreChckOutBillItems(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendCrmPreChckOutBillItems(ref rMsg);
            return true;
        }


        private bool _AutoSendCrmPreChckOutBillItems(ref string rMsg)
        {
            // Same step protocol for API BFPLAT.CRM.VIP.PRECHECKOUTBILL. The CRM call returns no
            // response text, so the order step has no BZ.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            bool result = true;
            baseDal.GetHandleOrder("BFPLAT.CRM.VIP.PRECHECKOUTBILL", ref rMsg, out apiStep, out stepDesc);
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        if (baseDal.CanHandle("BFPLAT.CRM.VIP.PRECHECKOUTBILL", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            result = bfplatUtil.SendPreCheckToCrm(item.content, GetAutoServiceParamCompanyCode(), ref rMsg);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.APINAME = "BFPLAT.CRM.VIP.PRECHECKOUTBILL";
                            info1.CZR = "-1";
                            info1.CZRMC = "自动处理";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                            AOrderBLL aorderbll = new AOrderBLL();
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送准备结账记录给crm失败", ex);
                }
            }

            return true;
        }

        #endregion 推送Crm准备结帐接口

        #region 推送Crm订单结帐后确认接口

        /// <summary>
        /// Scheduler entry for the CRM checkout-confirmation push. It always returns true.
        /// </summary>
        public static bool AutoSendCrmConfirmChckOutBillItems(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSendCrmConfirmChckOutBillItems(ref rMsg);
            return true;
        }


        private bool _AutoSendCrmConfirmChckOutBillItems(ref string rMsg)
        {
            // Same step protocol for API BFPLAT.CRM.VIP.CONFIRMCHECKOUTBILL, using
            // SendConfirmCheckToCrm. No BZ is recorded.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            bool result = true;
            baseDal.GetHandleOrder("BFPLAT.CRM.VIP.CONFIRMCHECKOUTBILL", ref rMsg, out apiStep, out stepDesc);
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        if (baseDal.CanHandle("BFPLAT.CRM.VIP.CONFIRMCHECKOUTBILL", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            result = bfplatUtil.SendConfirmCheckToCrm(item.content, GetAutoServiceParamCompanyCode(), ref rMsg);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.APINAME = "BFPLAT.CRM.VIP.CONFIRMCHECKOUTBILL";
                            info1.CZR = "-1";
                            info1.CZRMC = "自动处理";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                            AOrderBLL aorderbll = new AOrderBLL();
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("推送准备结账记录给crm失败", ex);
                }
            }

            return true;
        }

        #endregion 推送Crm订单结帐后确认接口

        #region 推送Crm销售记录算积分

        /// <summary>
        /// Scheduler entry for CRM point calculation. It always returns true.
        /// </summary>
        public static bool AutoCalCrSaleBillCent(ref string rMsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoCalCrSaleBillCent(ref rMsg);
            return true;
        }


        private bool _AutoCalCrSaleBillCent(ref string rMsg)
        {
            // Same step protocol for API BFPLAT.CRM.VIP.CALCRSALEBILLCENT. CalCrmBillCent fills
            // response, which becomes BZ as in the member-consumption push.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            string response = string.Empty;
            bool result = true;
            baseDal.GetHandleOrder("BFPLAT.CRM.VIP.CALCRSALEBILLCENT", ref rMsg, out apiStep, out stepDesc);
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        if (baseDal.CanHandle("BFPLAT.CRM.VIP.CALCRSALEBILLCENT", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            result = bfplatUtil.CalCrmBillCent(item.content, GetAutoServiceParamCompanyCode(), ref rMsg, ref response);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.CZR = "-1";
                            info1.APINAME = "BFPLAT.CRM.VIP.CALCRSALEBILLCENT";
                            info1.CZRMC = "自动处理";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            info1.STATUS = ((int)PaymentState.WaitSend).ToString();
                            info1.BZ = response;
                            AOrderBLL aorderbll = new AOrderBLL();
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("计算CRM积分失败", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Scheduler entry for the POS sales push below. It always returns true.
        /// </summary>
        public static bool AutoSavePosXsjl(ref string rMsg)
        {

            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoSavePosXsjl(ref rMsg);
            return true;
        }
        #endregion 推送Crm销售记录算积分
        

        private bool _AutoSavePosXsjl(ref string rMsg)
        {
            // Pushes sales records to POS under API BFPLAT.POS.SAVE.ORDER, the same API name that
            // the channel-200006 job writes in its step-31 records.
            rMsg = string.Empty;
            string apiStep = string.Empty;
            string stepDesc = string.Empty;
            string response = string.Empty;
            bool result = true;
            baseDal.GetHandleOrder("BFPLAT.POS.SAVE.ORDER", ref rMsg, out apiStep, out stepDesc);
            DataTable dt = baseDal.GetCrmXsjlMsgInfo(apiStep);//获取销售记录数据
            List<XsjlToErpRequest> infoList = new List<XsjlToErpRequest>();
            foreach (DataRow dr in dt.Rows)
            {
                infoList.Add(new XsjlToErpRequest()
                {
                    sktno = dr["SKTNO"].ToString(),
                    content = dr["CONTENT"].ToString(),
                    jlbh = Convert.ToInt64(dr["JLBH"]),
                    status = Convert.ToInt32(dr["STATUS"])
                });
            }

            if (infoList.Count > 0)
            {
                try
                {
                    foreach (XsjlToErpRequest item in infoList)//逐个推送
                    {
                        if (baseDal.CanHandle("BFPLAT.POS.SAVE.ORDER", item.jlbh.ToString(), ref rMsg, out apiStep))
                        {
                            // SavePosXsjl fills response, but the order step records rMsg instead.
                            result = bfplatUtil.SavePosXsjl(item.content, GetAutoServiceParamCompanyCode(), ref rMsg, ref response);
                            //更新发送状态
                            baseDal.updateCrm2JsonStatus(item.sktno, item.jlbh, result ? 1 : 2, steps: apiStep);

                            B2C_DHDZTInfo info1 = new B2C_DHDZTInfo();
                            info1.JLBH = item.jlbh.ToString();
                            info1.CZR = "-1";
                            info1.APINAME = "BFPLAT.POS.SAVE.ORDER";
                            info1.CZRMC = "自动处理";
                            info1.CZRQ = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            info1.STEP = apiStep;
                            info1.FLAG = result ? "1" : "0";
                            // Unlike the other pushes, the log STATUS is the API step itself, and
                            // BZ holds rMsg rather than the response.
                            info1.STATUS = apiStep;
                            info1.BZ = rMsg;
                            AOrderBLL aorderbll = new AOrderBLL();
                            aorderbll.OrderHandle(info1, ref rMsg, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log_Order.Error("调用pos记销售失败", ex);
                }
            }

            return true;
        }

        #region 取模板类数据

        /// <summary>
        /// Scheduler entry for template data. It always returns true.
        /// </summary>
        public static bool AutoRunModelData(ref string rmsg)
        {
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoRunModelData(ref rmsg);
            return true;
        }

        private bool _AutoRunModelData(ref string rMsg)
        {
            // Runs Proc_B2cMakeModelData once for each API-name and step pair from
            // GetCustomApiStepsConfig, each in its own transaction.
            bool result = true;
            DataTable dt = baseDal.GetCustomApiStepsConfig();
            foreach (DataRow dr in dt.Rows)
            {
                //执行取模板类数据
                Proc_B2CMAKEMODELDATAInfo info = new Proc_B2CMAKEMODELDATAInfo();
                // APINAME and STEPS come straight from the configuration row, and V_YHMSG and
                // V_ERRORMSG start empty.
                info.V_APINAME = dr["APINAME"].ToString();
                info.V_STEPS = dr["STEPS"].ToString();
                info.V_YHMSG = "";
                info.V_ERRORMSG = "";
                try
                {
                    baseDal.BeginTransaction();
                    result = baseDal.Proc_B2cMakeModelData(info, out rMsg);
                    // Each template configuration row runs in its own transaction, which is rolled
                    // back when rMsg is non-empty or the procedure fails.
                    if (rMsg != "" || !result)
                    {
                        baseDal.AbortTransaction();
                        continue;
                    }
                    else
                    {
                        baseDal.CommitTransaction();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the transaction rolled back, and later
                    // configuration rows still run.
                    log_Order.Error("生成数据模板", ex);
                    baseDal.AbortTransaction();
                }
            }
            return true;
        }

        #endregion 取模板类数据



        /// <summary>
        /// 主动调用德邦物流接口取物流状态
        /// </summary>
        /// <param name="rMsg"></param>
        public static bool AutoGetDepponOrderTrace(ref string rMsg)
        {
            // Scheduler entry for courier tracing. It always returns true.
            AutoServiceBLL bll = new AutoServiceBLL();
            bll._AutoGetDepponOrderTrace(ref rMsg);
            return true;
        }
        private bool _AutoGetDepponOrderTrace(ref string rMsg)
        {
            // For each unreceived order, queries the courier trace by PSDJH and confirms receipt
            // as operator "-1" named 系统自动 once a SIGNED entry appears.
            rMsg = string.Empty;
            OrderDAL dal = new OrderDAL("");
            // Declared once and passed by reference, so a query that does not replace it leaves
            // the previous order's trace list in place for the next check.
            List<depponQueryResponseItem> result = null;
            // Lists orders not yet received that have a courier number (PSDJH) to trace.
            DataTable dt = baseDal.GetAutoReceiveOrderNo();//获取未收货订单
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    bfplatUtil.GetDepponOrderTrace(dr["PSDJH"].ToString(), GetAutoServiceParamCompanyCode(), ref result, ref rMsg);
                    // Assumes result is set by the query. The order is confirmed received once any
                    // trace entry reports SIGNED.
                    if (result.Count > 0)
                    {
                        if (result.Exists(o => o.status == "SIGNED"))
                        {
                            // Uses the same confirmation call and arguments as _AutoFHDGZT, and
                            // its result is not checked.
                            dal.DhdQueRen(dr["JLBH"].ToString(), new XTCZYInfo() { PERSON_ID = "-1", PERSON_NAME = "系统自动" }, null, "1", out rMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A single try covers the whole loop, so an exception for one order stops tracing
                // for all the rest.
                log_Order.Error("推送德邦查询接口失败", ex);
            }
            return true;
        }

        /// <summary>
        /// Reads the company code from the "AutoService:m_AuthId" app setting. If the setting is
        /// missing or blank, this returns an empty string and decryption is never attempted.
        /// </summary>
        private static string GetAutoServiceParamCompanyCode()
        {
            string companyCode = string.Empty;
            // Because of Trim, a setting that holds only spaces counts as missing and yields an
            // empty company code.
            string M_AuthId = System.Configuration.ConfigurationManager.AppSettings["AutoService:m_AuthId"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["AutoService:m_AuthId"].Trim();
            if (!string.IsNullOrEmpty(M_AuthId))
            {
                try
                {
                    Security security = new Security();
                    // The decrypted value may hold several parts joined by '#'. Only the part
                    // before the first '#' is the company code, and any '#' in the stored setting
                    // is stripped before decryption.
                    companyCode = BaseUtilsNew.DES.DesDecrypt(M_AuthId.Replace("#", ""), "DES_KEY_PLACEHOLDER").Split('#')[0];
                }
                catch
                {
                    // If decryption or splitting throws, the fixed code "-9999999" is returned
                    // instead of an empty string. Downstream calls therefore still get a non-empty
                    // company code.
                    companyCode = "-9999999";
                }
            }
            // The result is an empty string, the decrypted first part, or "-9999999".
            return companyCode;
        }
    }
}
