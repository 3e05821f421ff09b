/*
 * Moves a return order through approval, rejection, receipt of goods and refund confirmation, and
 * passes print, invoice and delivery queries straight to the data layer. Each state change fills a
 * B2C_DHDZTInfo with STATUS, STEP and FLAG and hands it to OrderHandle. It then updates flags such
 * as SCBZ or TKBZ and calls ThdUpdateOldDhdYhStatus, inside a transaction on the shared baseDAL
 * that is aborted at the first failure and committed at the end. The rejection and receipt steps
 * call ErpBLL before the local transaction begins. isxntg on the order number chooses between a
 * stored-procedure path and a plain path. The workflow methods clear rMsg at the start and report
 * failure by returning false, usually with a text in rMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.SysParam;

namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL : BaseBLL
    {
        /// <summary>
        /// Approves a return by loading it through jlbh and going on only when STATUS is "0", so a
        /// record that has already moved on is refused before any transaction starts. Both branches
        /// then run OrderHandle with STATUS "1", then UpdateSCBZ, then ThdUpdateOldDhdYhStatus, in
        /// that order. The virtual-refund branch first runs Proc_B2CProcTHDHD and records STEP "7";
        /// the other branch records STEP "3". True is returned only after the commit.
        /// </summary>
        public bool Set_THdShenHe(string jlbh, string iZxrId, string sZxrMc, string dhdbh, string scbz, ref string rMsg)
        {
            rMsg = "";
            BrireTo.Order.EntifyModel.B2C_DHDInfo dhd = new BrireTo.Order.EntifyModel.B2C_DHDInfo();
            dhd.JLBH = jlbh;
            // An empty lookup result leaves dhd null, which the next check turns into a not-found
            // message.
            dhd = SelectB2C_DHD(dhd).Length>0? SelectB2C_DHD(dhd)[0] : null;


            if (dhd == null)
            {
                rMsg = "订单不存在";
                return false;
            }

            if (dhd.STATUS != "0")
            {
                rMsg = "订单状态不对，不能审核";
                return false;
            }

            try
            {
                baseDAL.BeginTransaction();

                // The flag is read with dhdbh, while every update below is keyed by jlbh.
                bool isxntg = baseDAL.isxntg(dhdbh);    // 是否虚拟退款(现金退款、不验证单号)
                if (isxntg)
                {
                    Proc_B2CPROCTHDHDInfo dhdh = new Proc_B2CPROCTHDHDInfo();
                    dhdh.V_JLBH = jlbh;
                    dhdh.V_QMQJE = "";
                    dhdh.V_YHMSG = "";
                    dhdh.V_ERRORMSG = "";
                    // rMsg is filled from the procedure's out parameter, but on a reported error
                    // it is replaced below with V_YHMSG.
                    dhdh = baseDAL.Proc_B2CProcTHDHD(dhdh, out rMsg);

                    // An error is signalled by V_ERRORMSG being non-empty after trimming and not
                    // the text "null" in any letter case; for example " NULL " counts as success,
                    // while any other non-blank text aborts.
                    if (!string.IsNullOrEmpty(dhdh.V_ERRORMSG.Trim()) && dhdh.V_ERRORMSG.Trim().ToLower() != "null")
                    {
                        rMsg = dhdh.V_YHMSG.Trim();
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
                    cldh.JLBH = jlbh;
                    cldh.CZR = iZxrId;
                    cldh.CZRMC = sZxrMc;
                    cldh.STATUS = "1";
                    cldh.FLAG = "1";
                    cldh.STEP = "7";

                    // OrderHandle receives rMsg by reference, so its failure branch aborts with
                    // whatever text OrderHandle left there.
                    if (baseDAL.OrderHandle(cldh, ref rMsg, "1"))
                    {
                        if (baseDAL.UpdateSCBZ(jlbh, scbz))//更新生成标志
                        {
                            //设置原订单用户退单状态为已生成退单
                            if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                            {
                                // Zero counts as failure as well as a negative result, so the
                                // whole approval rolls back when no row was updated.
                                rMsg = "更新原订单用户状态失败";
                                baseDAL.AbortTransaction();
                                return false;
                            }
                        }
                        else
                        {
                            rMsg = "更新b2c_dhd.scbz失败";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                    }
                    else
                    {
                        baseDAL.AbortTransaction();
                        return false;
                    }

                }
                else
                {
                    // Same sequence as the virtual branch without the stored procedure, recording
                    // STEP "3" instead of "7".
                    B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
                    cldh.JLBH = jlbh;
                    cldh.CZR = iZxrId.ToString();
                    cldh.CZRMC = sZxrMc;
                    cldh.STATUS = "1";
                    cldh.FLAG = "1";
                    cldh.STEP = "3";

                    if (baseDAL.OrderHandle(cldh, ref rMsg, "1"))
                    {
                        if (baseDAL.UpdateSCBZ(jlbh, scbz))
                        {
                            //设置原订单用户退单状态为已生成退单 更新原订单的用户状态为已生成退单
                            if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                            {
                                rMsg = "更新原订单用户状态失败";
                                baseDAL.AbortTransaction();
                                return false;
                            }
                        }
                        else
                        {
                            rMsg = "更新b2c_dhd.scbz失败";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                    }
                    else
                    {
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }

                // Reached only when every step above succeeded; any exception is logged with dhdbh
                // and rolled back, leaving rMsg as it was.
                baseDAL.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("退单审核-" + dhdbh, ex);
                baseDAL.AbortTransaction();
                return false;
            }
        }

        /// <summary>
        /// 退单不同意处理
        /// </summary>
        /// <returns></returns>
        public bool Set_THd_DaiChuLi(string jlbh, string dhdbh, string iZxrId, string sZxrMc, string scbz, ref string rMsg)
        {
            // When IsSaasVersion is false, the ERP cancellation runs first and its false result
            // and rMsg are returned unchanged. Inside the transaction, virtual refunds get their
            // vouchers restored. Then OrderHandle records STATUS "10" and STEP "10", followed by
            // the data-layer Set_THd_DaiChuLi and UpdateSCBZ.
            rMsg = "";

            //ERP取消生成的退单
            if (!IsSaasVersion)
            {
                ErpBLL erp = new ErpBLL();
                // The ERP call runs before and outside the local transaction, so a later local
                // rollback does not undo it.
                bool erpResult = erp.ErpRefundOrderCancel(jlbh, iZxrId, sZxrMc, out rMsg);
                if (!erpResult)
                {
                    return erpResult;
                }
            }


            // Read before the transaction begins; here it only decides whether vouchers are
            // restored.
            bool isxntg = baseDAL.isxntg(dhdbh);    // 是否虚拟退款(现金退款、不验证单号)

            try
            {
                baseDAL.BeginTransaction();

                if (isxntg)
                {
                    //恢复券
                    if (!baseDAL.RecoverVoucherStatus(jlbh))
                    {
                        rMsg = "恢复券数据失败";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }

                B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
                cldh.JLBH = jlbh;
                cldh.CZR = iZxrId.ToString();
                cldh.CZRMC = sZxrMc;
                cldh.STATUS = "10";
                cldh.FLAG = "1";
                cldh.STEP = "10";

                if (baseDAL.OrderHandle(cldh, ref rMsg, "10"))
                {
                    // A -1 from the data-layer call and a false UpdateSCBZ give the same message;
                    // because || short-circuits, UpdateSCBZ is skipped once -1 is returned, and
                    // any other value, including 0, counts as success.
                    if (baseDAL.Set_THd_DaiChuLi(jlbh) == -1 || !baseDAL.UpdateSCBZ(jlbh, scbz))
                    {
                        rMsg = "更新b2c_dhd.scbz失败";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }
                else
                {
                    baseDAL.AbortTransaction();
                    return false;
                }

                baseDAL.CommitTransaction();
            }
            catch (Exception ex)
            {
                // The record number and the exception are logged together as one object array.
                BaseBLL._log.Error("退单不同意退货", new object[] { jlbh, ex });
                baseDal.AbortTransaction();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Confirms that the goods of a return have arrived. When IsSaasVersion is false it asks
        /// ERP first. In one transaction it stores the negated psje, records STATUS "4" and STEP
        /// "4", and updates the CDYF values. If the return is already paid, it also closes the
        /// return at STATUS "9" with STEP "-2". An unpaid return is committed at STATUS "4".
        /// </summary>
        public bool Set_ThdQueRenShouHuo(string jlbh, string dhdbh, string iZxrId, string sZxrMc, string sSCCDYF, string sGKCDYF, string psje, ref string rMsg)
        {
            rMsg = "";

            //ERP确认生成的采退订单
            if (!IsSaasVersion)
            {
                ErpBLL erp = new ErpBLL();
                bool erpResult = erp.ErpRefundOrderShouHuo(jlbh, iZxrId, sZxrMc, out rMsg);
                if (!erpResult)
                {
                    return erpResult;
                }
            }


            bool isxntg = baseDAL.isxntg(dhdbh);    // 是否虚拟退款(现金退款、不验证单号)
            baseDAL.BeginTransaction();
            try
            {

            B2C_DHDInfo b2c_dhdinfo = new B2C_DHDInfo();
            b2c_dhdinfo.JLBH = jlbh;
            // Stored negated with two decimals, e.g. psje "12.5" becomes "-12.50"; float.Parse
            // uses the current culture and throws on unparsable text, which lands in the catch
            // with the exception text in rMsg.
            b2c_dhdinfo.PSJE = (0 - float.Parse(psje)).ToString("F2");
            UpdateB2C_DHD(b2c_dhdinfo);

            B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
            cldh.JLBH = jlbh;
            cldh.CZR = iZxrId.ToString();
            cldh.CZRMC = sZxrMc;
            cldh.STATUS = "4";
            cldh.FLAG = "1";
            cldh.STEP = "4";

            if (OrderHandle(cldh, ref rMsg, "4"))
            {
                if (baseDAL.UpdateCdyf(jlbh, sGKCDYF, sSCCDYF))
                {
                    B2C_DHDInfo olddhd = new B2C_DHDInfo();
                    B2C_DHDInfo newdhd = new B2C_DHDInfo();
                    olddhd.JLBH = jlbh;
                    // Reloads the return by jlbh; its DHDBH field then gives the key for loading
                    // the original order.
                    B2C_DHDInfo[] dhdarr = SelectB2C_DHD(olddhd);
                    if (dhdarr == null || dhdarr.Length <= 0)
                    {
                        rMsg = "单号错误";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                    else
                    {
                        olddhd = dhdarr[0];
                    }
                    newdhd.JLBH = olddhd.DHDBH;
                    // An empty result throws at the index, which ends in the catch with the
                    // exception text in rMsg.
                    newdhd = SelectB2C_DHD(newdhd)[0];
                    //原单已结算，原单退货付款
                    if (olddhd.FKQK == "1" && olddhd.FKRQ != "")
                    {
                        var fkfs = baseDAL.Get_THD_FKFS(olddhd.JLBH);
                        B2C_HYXXInfo b2c_hyxxinfo = new B2C_HYXXInfo();
                        // Original-order statuses "0" to "3" block the close-out; any other value,
                        // including empty, lets it continue.
                        if (newdhd.STATUS == "0" ||
                            newdhd.STATUS == "1" ||
                            newdhd.STATUS == "2" ||
                            newdhd.STATUS == "3")
                        {
                            rMsg = "原单还没有确认!";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        // Any text left in rMsg by the ERP call or OrderHandle, even though both
                        // reported success, aborts the close-out.
                        if (!string.IsNullOrEmpty(rMsg))
                        {
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        // The same cldh object is reused for the second state change.
                        cldh.JLBH = jlbh;
                        cldh.CZR = iZxrId.ToString();
                        cldh.CZRMC = sZxrMc;
                        cldh.STATUS = "9";
                        cldh.FLAG = "1";
                        cldh.STEP = "-2";
                        if (baseDAL.OrderHandle(cldh, ref rMsg, "9"))
                        {
                            // TKBZ is reset to an empty string here, whereas the refund
                            // confirmation writes the caller's tkbz.
                            if (baseDAL.UpdateTKBZ(jlbh, ""))
                            {
                                //退货完成设置原订单用户退单状态为已退货完成
                                if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                                {
                                    rMsg = "更新原订单用户状态失败";
                                    baseDAL.AbortTransaction();
                                    return false;
                                }
                            }
                            else
                            {
                                rMsg = "更新b2c_dhd.tkbz失败";
                                baseDAL.AbortTransaction();
                                return false;
                            }
                        }
                        else
                        {
                            baseDAL.AbortTransaction();
                            return false;
                        }
                    }

                }
                else
                {
                    rMsg = "更新b2c_dhd.scbz失败";
                    baseDAL.AbortTransaction();
                    return false;
                }
            }
            else
            {
                baseDAL.AbortTransaction();
                return false;
            }

            baseDAL.CommitTransaction();
            return true;
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                _log.Error("确认收货-" + dhdbh, ex);
                baseDAL.AbortTransaction();
                return false;
            }
        }

        /// <summary>
        /// Overload without a delivery amount. It calls ERP whatever IsSaasVersion is and writes no
        /// PSJE. It records STATUS "4" with STEP "7", and runs Proc_B2CProcTHDHD after UpdateCdyf.
        /// It closes paid returns with STEP "-3".
        /// </summary>
        public bool Set_ThdQueRenShouHuo(string jlbh, string dhdbh, string iZxrId, string sZxrMc, string sSCCDYF, string sGKCDYF, ref string rMsg)
        {
            rMsg = "";

            //ERP确认生成的采退订单
            ErpBLL erp = new ErpBLL();
            bool erpResult = erp.ErpRefundOrderShouHuo(jlbh, iZxrId, sZxrMc, out rMsg);
            if (!erpResult)
            {
                return erpResult;
            }

            bool isxntg = baseDAL.isxntg(dhdbh);    // 是否虚拟退款(现金退款、不验证单号)

            baseDAL.BeginTransaction();
            try
            {

            B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
            cldh.JLBH = jlbh;
            cldh.CZR = iZxrId.ToString();
            cldh.CZRMC = sZxrMc;
            cldh.STATUS = "4";
            cldh.FLAG = "1";
            cldh.STEP = "7";

            if (OrderHandle(cldh, ref rMsg, "4"))
            {
                if (baseDAL.UpdateCdyf(jlbh, sGKCDYF, sSCCDYF))
                {
                    //退单审核完成生成积分
                    Proc_B2CPROCTHDHDInfo dhdh = new Proc_B2CPROCTHDHDInfo();
                    dhdh.V_JLBH = jlbh;
                    dhdh.V_QMQJE = "";
                    dhdh.V_YHMSG = "";
                    dhdh.V_ERRORMSG = "";
                    // Runs inside the same transaction after the STATUS "4" change, so a procedure
                    // error rolls that change back too.
                    dhdh = baseDAL.Proc_B2CProcTHDHD(dhdh, out rMsg);

                    if (!string.IsNullOrEmpty(dhdh.V_ERRORMSG.Trim()) && dhdh.V_ERRORMSG.Trim().ToLower() != "null")
                    {
                        rMsg = dhdh.V_YHMSG.Trim();
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    B2C_DHDInfo olddhd = new B2C_DHDInfo();
                    B2C_DHDInfo newdhd = new B2C_DHDInfo();
                    olddhd.JLBH = jlbh;
                    B2C_DHDInfo[] dhdarr = SelectB2C_DHD(olddhd);
                    if (dhdarr == null || dhdarr.Length <= 0)
                    {
                        rMsg = "单号错误";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                    else
                    {
                        olddhd = dhdarr[0];
                    }
                    newdhd.JLBH = olddhd.DHDBH;
                    newdhd = SelectB2C_DHD(newdhd)[0];
                    //原单已结算，原单退货付款
                    if (olddhd.FKQK == "1" && olddhd.FKRQ != "")
                    {
                        var fkfs = baseDAL.Get_THD_FKFS(olddhd.JLBH);
                        B2C_HYXXInfo b2c_hyxxinfo = new B2C_HYXXInfo();
                        if (newdhd.STATUS == "0" ||
                            newdhd.STATUS == "1" ||
                            newdhd.STATUS == "2" ||
                            newdhd.STATUS == "3")
                        {
                            rMsg = "原单还没有确认!";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        // rMsg can also hold text from the procedure's out parameter, so a
                        // procedure message without an error still aborts paid returns.
                        if (!string.IsNullOrEmpty(rMsg))
                        {
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        cldh.JLBH = jlbh;
                        cldh.CZR = iZxrId.ToString();
                        cldh.CZRMC = sZxrMc;
                        cldh.STATUS = "9";
                        cldh.FLAG = "1";
                        // STEP "-3" tells this close-out apart from the "-2" of the overload that
                        // takes psje.
                        cldh.STEP = "-3";
                        if (baseDAL.OrderHandle(cldh, ref rMsg, "9"))
                        {
                            if (baseDAL.UpdateTKBZ(jlbh, ""))
                            {
                                //退货完成设置原订单用户退单状态为已退货完成
                                if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                                {
                                    rMsg = "更新原订单用户状态失败";
                                    baseDAL.AbortTransaction();
                                    return false;
                                }
                            }
                            else
                            {
                                rMsg = "更新b2c_dhd.tkbz失败";
                                baseDAL.AbortTransaction();
                                return false;
                            }
                        }
                        else
                        {
                            baseDAL.AbortTransaction();
                            return false;
                        }
                    }
                }
                else
                {
                    rMsg = "更新b2c_dhd.scbz失败";
                    baseDAL.AbortTransaction();
                    return false;
                }
            }
            else
            {
                baseDAL.AbortTransaction();
                return false;
            }

            baseDAL.CommitTransaction();
            return true;
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                _log.Error("确认收货-" + dhdbh, ex);
                baseDAL.AbortTransaction();
                return false;
            }
        }

        /// <summary>
        /// Confirms a refund in three phases that each stand on their own. First comes an optional
        /// bank refund with its flags, then a sales-record procedure in its own transaction, then a
        /// transaction that sets STATUS "9" and STEP "9", stores tkbz and updates the original
        /// order's user status. A failure in a later phase does not undo an earlier one.
        /// </summary>
        public bool Set_ThdTuiKuanQueRen(string jlbh, string dhdbh, string iZxrId, string sZxrMc, string tkbz, string companyCode, ref string rMsg)
        {
            rMsg = "";

            // The flags tested below, YHJZBJ, FKQK and JZBJ, come from this read, taken before
            // this method changes any of them.
            B2C_DHDInfo b2c_dhdInfo_yh = ((BaseDAL)baseDAL).GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
            B2C_HYXXInfo b2c_HYXXInfo_yh = ((BaseDAL)baseDAL).GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = b2c_dhdInfo_yh.DHR });

            // 如果已经做过账，不能重复处理
            if (b2c_dhdInfo_yh.YHJZBJ != "1")
            {
                // The bank refund runs only when YHJZBJ is not "1" and FKQK is empty or "0";
                // otherwise rMsg stays empty and the method goes straight on to the payment-date
                // update.
                if (b2c_dhdInfo_yh.FKQK == "" || b2c_dhdInfo_yh.FKQK == "0")
                {
                    //银行退款

                    // 记录退款支付方式
                    Hashtable ht = new Hashtable();
                    List<B2C_DHDFKFSInfo> arr = ((BaseDAL)baseDAL).GetObjectList<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { JLBH = jlbh });   // 获取单据支付方式
                    if (arr != null)
                    {
                        foreach (var item in arr)
                        {
                            // Hashtable.Add throws ArgumentException on a repeated key, so each
                            // FKFS may appear only once per record.
                            ht.Add(item.FKFS, item.FKJE);    // 支付方式, 支付金额
                        }
                    }


                    // 银行退款
                    string result = string.Empty;
                    // Both outputs decide success: only an empty rMsg together with an empty
                    // result lets the bank flags be written.
                    YHTkqr(jlbh, ht, companyCode, tkbz, out rMsg, out result);

                    if (rMsg == "" && string.IsNullOrEmpty(result))
                    {
                        try
                        {
                            B2C_DHDInfo b2c_dhdInfo = new B2C_DHDInfo();
                            b2c_dhdInfo.JLBH = jlbh;
                            b2c_dhdInfo.YHJZBJ = "1";
                            b2c_dhdInfo.FKQK = "1";
                            b2c_dhdInfo.FKRQ = DateTime.Now.ToString();
                            // Setting YHJZBJ to "1" makes a repeated call skip the bank refund; an
                            // exception here becomes rMsg, which stops the method just below.
                            baseDAL.UpdateObject(b2c_dhdInfo);
                        }
                        catch (Exception ex)
                        {
                            rMsg = "银行退款更新异常:" + ex.Message;
                            _log.Error("银行退款更新异常", new object[] { jlbh, dhdbh, iZxrId, ex });
                        }
                    }
                }
            }

            if (rMsg != "")
            {
                return false;
            }

            // Written outside any transaction on both the bank path and the skipped path, so FKQK
            // and FKRQ change even if a later phase fails; FKRQ takes DateTime.Now in the current
            // culture's format.
            baseDal.UpdateObject(new B2C_DHDInfo() { JLBH = jlbh, FKQK = "1", FKRQ = DateTime.Now.ToString() });

            // The sales-record procedure runs only while JZBJ was not "1" at the start, and its
            // commit stands even if the status change below fails.
            if (b2c_dhdInfo_yh.JZBJ != "1")
            {
                Proc_B2CMAKEXSJLInfo dhdh = new Proc_B2CMAKEXSJLInfo();
                dhdh.V_DHDBH = jlbh;
                dhdh.V_YHMSG = "";
                dhdh.V_ERRORMSG = "";
                try
                {
                    baseDAL.BeginTransaction();
                    // A false result and any text in rMsg both count as failure.
                    bool b = baseDAL.Proc_B2cMakexsjl(dhdh, out rMsg);
                    if (rMsg != "" || !b)
                    {
                        baseDAL.AbortTransaction();
                        return false;
                    }
                    baseDAL.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Logs the exception, sets rMsg, aborts the sales-record transaction and ends
                    // the method.
                    rMsg = ex.Message;
                    _log.Error("退款确认" + jlbh, ex);
                    baseDAL.AbortTransaction();
                    return false;
                }
            }

            baseDAL.isxntg(dhdbh);    // 是否虚拟退款(现金退款、不验证单号)

            try
            {
                // Final transaction: the status change, then TKBZ with the caller's tkbz, then the
                // original-order user status, where zero rows updated also aborts.
                baseDAL.BeginTransaction();

                //设置退单状态为已退款
                B2C_DHDZTInfo cldh = new B2C_DHDZTInfo();
                cldh.JLBH = jlbh;
                cldh.CZR = iZxrId.ToString();
                cldh.CZRMC = sZxrMc;
                cldh.STATUS = "9";
                cldh.STEP = "9";
                cldh.FLAG = "1";
                if (baseDAL.OrderHandle(cldh, ref rMsg, "9"))
                {
                    if (baseDAL.UpdateTKBZ(jlbh, tkbz))
                    {
                        //退单退款成功更新原订单用户状态为已退货完成
                        if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                        {
                            rMsg = "更新原订单用户状态失败";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                    }
                    else
                    {
                        rMsg = "更新b2c_dhd.scbz失败";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }
                else
                {
                    baseDAL.AbortTransaction();
                    return false;
                }
                baseDAL.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("退款确认" + jlbh, ex);
                baseDAL.AbortTransaction();
                return false;
            }
        }

        public DataTable Get_print(string djtype)
        {
            // Passes djtype to the data layer and returns its table unchanged.
            return baseDAL.get_print(djtype);
        }

        public DataTable Get_printrecord(string djlx, string jlbhs)
        {
            // Passes the type and the jlbhs text through unchanged; any splitting of jlbhs happens
            // in the data layer.
            return baseDAL.Get_printrecord(djlx, jlbhs);
        }

        public int SavePrint(B2C_PRINTInfo pinfo)
        {
            // Returns the data layer's integer result for saving the print record.
            return baseDAL.SavePrint(pinfo);
        }
        public DataTable getWHFDD(string ryid, string status, string psfs)
        {
            // Straight pass-through of the three filters.
            return baseDal.getWHFDD(ryid, status, psfs);
        }

        /// <summary>
        /// 获取配送部的配送信息
        /// </summary>
        public DataTable getPDB(string ryid)
        {
            // Straight pass-through keyed by ryid.
            return baseDal.getPDB(ryid);
        }

        public int GetFPList_C(OrderSrchInfo dhdInfo, XTCZYInfo user)
        {
            // Count counterpart of GetFPList, with the same search object and user passed through.
            return baseDAL.GetFPList_C(dhdInfo, user);
        }

        public DataTable GetFPList(OrderSrchInfo dhdInfo, XTCZYInfo user)
        {
            // Returns the invoice list table for the same filters as GetFPList_C.
            return baseDAL.GetFPList(dhdInfo, user);
        }

        public DataTable GetDHDInfo(B2C_DHDInfo info)
        {
            // Straight pass-through of the order filter object.
            return baseDAL.GetDHDInfo(info);
        }

        public DataTable GetDHDItemInfo(B2C_DHDITEMInfo iteminfo)
        {
            // Straight pass-through of the item filter object.
            return baseDAL.GetDHDItemInfo(iteminfo);
        }

        public int UpdateFP(InvoiceInfo info)
        {
            // Returns the data layer's integer result for the invoice update.
            return baseDAL.UpdateFP(info);
        }

        /// <summary>
        /// Upsert keyed by JLBH. An existing record is only updated, and that update's count is
        /// returned. A new record is inserted and its STATUS is copied into the order's FP_STATUS,
        /// with both counts summed, e.g. 1 + 1 = 2, so FP_STATUS is set only on the first save.
        /// </summary>
        public int SaveFPInfo(B2C_DHDFPJLInfo info)
        {
            int i = 0;
            bool e = baseDal.IsExistObject<B2C_DHDFPJLInfo>(new B2C_DHDFPJLInfo() { JLBH = info.JLBH });
            if (e)
            {
                i = baseDal.UpdateObject<B2C_DHDFPJLInfo>(info);
            }
            else
            {
                i = baseDal.InsertObject<B2C_DHDFPJLInfo>(info);
                i += baseDal.UpdateObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = info.JLBH, FP_STATUS = info.STATUS });
            }

            return i;
        }

        public int UpdateMeituanSP(string jlbh, DataTable dt)
        {
            // Passes the record number and the table through unchanged and returns the data
            // layer's integer result.
            return baseDAL.UpdateMeiTuanSP(jlbh, dt);
        }
    }
}
