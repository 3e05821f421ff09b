/*
 * Drives a store POS through PosManager for online orders. PrepareErpOrderSubmit,
 * ErpOrderSubmit(jlbh) and ErpRefundOrderSubmit reprice an order, ErpOrderPayment and
 * ErpRefundOrderPayment book payments, and PosCouponCommit and PosCouponCancel handle coupon use.
 * Each of those submits builds a goods list in hundredths from the order lines and sends it to
 * PrepareMakeOrder. It then writes the POS prices back to the lines and header, together with a
 * has_order_main step row, inside one baseDAL transaction, and saves the POS order number as ERPBH
 * with the new_order flag. The payment methods read that ERPBH and MPOSBH, fold the order's
 * payment rows into one SavePayments call, and then record a has_pay step and the paid flag, so
 * submit must run before payment. The check, submit, payment and coupon methods catch exceptions,
 * log them and return false.
 */
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using Erplib;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 实体超市ERP接口
    /// </summary>
    public class SuperMarkErpPosBLL : SuperMarketErpBLL, IErpBLL
    {
        /// <summary>
        /// 基础DAL
        /// </summary>
        private ErpOrderDAL baseDAL;

        /// <summary>
        /// posManager is created once per instance for coupon and prepare calls. Payments build
        /// their own PosManager.
        /// </summary>
        public SuperMarkErpPosBLL()
        {
            // All reads and writes in this class go through this one DAL object, including the
            // BeginTransaction, CommitTransaction and AbortTransaction calls of the submit paths,
            // so a transaction opened by one submit belongs to this instance. Only
            // GetProductSpxxInfo at the end uses a separate DAL.
            baseDAL = new ErpOrderDAL();
            posManager = new PosManager();
        }

        //是否启用ERP
        private bool isUsedErp;

        /// <summary>
        /// Because this field is protected, a derived class may replace it after the constructor
        /// runs. Coupon commit, coupon cancel and the three PrepareMakeOrder calls would then use
        /// the replacement, while SavePayments in both payment methods still goes through a newly
        /// built PosManager.
        /// </summary>
        protected PosManager posManager;

        /// <summary>
        /// This value is sent to PrepareMakeOrder together with the member's phone.
        /// </summary>
        private string _certifyType = "3";

        /// <summary>
        /// 从POS机查出库存
        /// </summary>
        /// <param name="jlbh">商品签点单号</param>
        /// <param name="rMsg">pos返回消息</param>
        /// <returns>成功返回<c>true</c>;反之，返回<c>false</c></returns>
        public bool ErpGetStock(string jlbh, out string rMsg)
        {
            // This always reports success with an empty message and reads no stock.
            rMsg = "";
            return true;
        }

        /// <summary>
        /// erp订单检查
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCheck(string jlbh, out string rMsg)
        {
            // rMsg stays empty on every path that returns true, so a caller can read a non-empty
            // message as the reason for a false result.
            rMsg = "";
            try
            {
                // The product lookup runs before the isUsedErp test, so an exception from it is
                // caught below and reported as failure even when ERP is switched off.
                bool b = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // The check passes at once when ERP is off or the order's products are not ERP
                // products.
                if (!isUsedErp || !b)
                {
                    return true;
                }
                // Header and step rows are both read by JLBH. Each step row stores its
                // OrderStepStatus as the enum's integer written as a string, which is why every
                // filter compares STEP against ((int)value).ToString() and not against the enum
                // itself.
                B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                List<B2C_DHDERPZTInfo> dhderpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo { JLBH = jlbh });
                // SingleOrDefault throws when more than one has_order_main row exists. The catch
                // below then reports failure.
                if (dhdinfo == null || dhderpztList == null || dhderpztList.Count <= 0 || dhderpztList.Where(o => o.STEP == ((int)OrderStepStatus.has_order_main).ToString()).SingleOrDefault() == null)
                {
                    rMsg = "网站订单数据或erp订单未提交,单号" + jlbh;
                    return false;
                }
                // With FKFS "1", a has_pay step must also be present. With FKFS "0", the submit
                // step is enough.
                if (dhdinfo.FKFS == "1")
                {
                    // The null and count tests repeat ones that already passed above, so the only
                    // new condition is a single has_pay row. Two or more has_pay rows throw in
                    // SingleOrDefault and end in the catch as a failure.
                    if (dhderpztList == null || dhderpztList.Count <= 0 || dhderpztList.Where(o => o.STEP == ((int)OrderStepStatus.has_pay).ToString()).SingleOrDefault() == null)
                    {
                        rMsg = "erp订单未支付,单号" + jlbh;
                        return false;
                    }
                }
                // This repeats the has_order_main test made above, so it passes whenever it is
                // reached. An FKFS other than "0" or "1", null included, skips both branches, and
                // the order passes on the submit step alone.
                if (dhdinfo.FKFS == "0")
                {
                    if (dhderpztList == null || dhderpztList.Count <= 0 || dhderpztList.Where(o => o.STEP == ((int)OrderStepStatus.has_order_main).ToString()).SingleOrDefault() == null)
                    {
                        rMsg = "erp订单未提交,单号" + jlbh;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The message names only the order, and the exception itself goes to the log, so a
                // caller cannot tell a DAL failure from a duplicate step row.
                rMsg = "erp订单,单号" + jlbh;
                _log.Error(rMsg, jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// 订单付款
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderPayment(string jlbh, string czrId, string czrName, out string rMsg)
        {
            // result starts false and is set true only after the POS booking succeeds, so each
            // early "return result" below reports a failure.
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // The header supplies DDLX and FKQK for the eligibility test and XSJE for the
                // amount check further down. A missing header stops before any step lookup or POS
                // call.
                B2C_DHDInfo dhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                if (dhdInfo == null)
                {
                    rMsg = "订单不存在";
                    return false;
                }
                // Only DDLX "0" orders with FKQK set and not "0" may be paid here.
                if (dhdInfo.DDLX != "0" || String.IsNullOrEmpty(dhdInfo.FKQK) || dhdInfo.FKQK == "0")
                {
                    rMsg = "订单不符合erp付款条件";
                    return false;
                }
                List<B2C_DHDERPZTInfo> dhderpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo { JLBH = jlbh });
                // A null step list, or one without a has_order_main row, skips the whole payment
                // block and ends at the "erp没有生成订单" message. Payment therefore needs a prior
                // successful submit from one of the submit methods.
                if (dhderpztList != null)
                {
                    if (dhderpztList.Count(o => o.STEP == ((int)OrderStepStatus.has_order_main).ToString()) > 0)
                    {
                        // A has_pay step row means payment was already booked, so this returns
                        // success without calling the POS again. Repeated calls therefore do not
                        // book twice.
                        if (dhderpztList.Count(o => o.STEP == ((int)OrderStepStatus.has_pay).ToString()) > 0)
                        {
                            return true;
                        }
                        #region 支付
                        // This record is written by the submit methods through ErpOrderInfo. Its
                        // ERPBH, the number the POS returned at submit, and its MPOSBH, the SKTNO
                        // saved at submit, address the payment to the same POS order.
                        B2C_DHD_ERPInfo dhdErpInfo = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                        if (dhdErpInfo == null || string.IsNullOrEmpty(dhdErpInfo.ERPBH))
                        {
                            rMsg = "erp订单缺失";
                            return false;
                        }
                        // This is a second guard against booking twice: the ERP record already
                        // carries the paid flag.
                        if (dhdErpInfo.ERPBJ == ((int)OrderERPSate.paied).ToString())
                        {
                            return true;
                        }
                        // Each row is one payment line of the order. ERPFKFS feeds an id field of
                        // the POS payload and FKJE the matching money field. ZFTYPE, compared
                        // against OrderPayType values, picks which pair the row fills.
                        DataTable dt = baseDAL.GetDhdErpFkfsTable(jlbh);
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            rMsg = "不存在ERP付款方式对照";
                            return result;
                        }
                        // All ids and amounts start at zero, so a payment kind with no row is sent
                        // as id 0 and amount 0. payType_online stays "0" unless a bank row sets
                        // it.
                        int id = 0;
                        int payMoney = 0;
                        string payType_online = "0";
                        string outTradeno = string.Empty;
                        int codeCouponId = 0;
                        int codeCouponMoney = 0;
                        int YHQId = 0;
                        int yhqMoney = 0;
                        int scoreCreditId = 0;
                        int scoreCreditMoney = 0;
                        int amountMoney = 0;
                        string iszfType = string.Empty;

                        foreach (DataRow dr in dt.Rows)
                        {
                            // A non-integer ERPFKFS or a non-numeric FKJE throws here. The outer
                            // catch turns that into "erp订单付款异常" before anything is sent to the
                            // POS.
                            int erpfkfsId = int.Parse(dr["ERPFKFS"].ToString());
                            // FKJE is turned into whole hundredths, so 12.34 becomes 1234. Every
                            // later amount comparison and the POS payload use this integer form.
                            int curPayMoney = int.Parse((double.Parse(dr["FKJE"].ToString()) * 100).ToString("F0"));
                            // ZFTYPE is trimmed before comparison, so a value with surrounding
                            // spaces still matches the enum string. An empty value matches none of
                            // the kinds and falls to the final else.
                            iszfType = dr["ZFTYPE"].ToString().Trim();
                            amountMoney += curPayMoney;
                            // Bank card and the final else branch write the same id/payMoney slot.
                            // When several such rows exist, only the last row read is sent,
                            // although every row still counts toward amountMoney.
                            if (iszfType == ((int)OrderPayType.bank_card_pay).ToString() || iszfType == ((int)OrderPayType.bank_card_pay_laster).ToString())
                            {
                                id = erpfkfsId;
                                payMoney = curPayMoney;
                                // The POS pay type is set only in this branch: bank_card_pay sends
                                // otherBandCard and bank_card_pay_laster sends weixin. A row
                                // reaching the final else keeps the pay type from an earlier bank
                                // row, or "0".
                                if (iszfType == ((int)OrderPayType.bank_card_pay).ToString())
                                {
                                    payType_online = ((int)EnumPosPayType.otherBandCard).ToString();
                                }
                                else if (iszfType == ((int)OrderPayType.bank_card_pay_laster).ToString())
                                {
                                    payType_online = ((int)EnumPosPayType.weixin).ToString();
                                }
                                // The bank table is queried again for every bank row, and each
                                // time only its first row is read, so two bank rows end with the
                                // same SHPCH.
                                DataTable paydt = baseDAL.GetDhsYhfkTable(jlbh);
                                if (paydt == null || paydt.Rows.Count == 0)
                                {
                                    rMsg = "erp付款缺失银行付款信息";
                                    return false;
                                }
                                // The merchant batch number comes from the first bank payment row
                                // only. A missing row aborts before the POS is called.
                                outTradeno = paydt.Rows[0]["SHPCH"].ToString();

                            }
                            #region 积分抵现
                            else if (iszfType == ((int)OrderPayType.jifen_deduct).ToString())
                            {
                                // As with the main payment, only one row per deduction kind
                                // reaches the payload. A second jifen_deduct row replaces the id
                                // and amount of the first, while both amounts still count toward
                                // amountMoney.
                                scoreCreditId = erpfkfsId;
                                scoreCreditMoney = curPayMoney;
                            }
                            #endregion
                            #region  现金券抵扣
                            else if (iszfType == ((int)OrderPayType.xjq_deduct).ToString())
                            {
                                // The same replace rule applies to cash coupon rows, and
                                // codeCouponMoney is sent as couponpayMoney.
                                codeCouponId = erpfkfsId;
                                codeCouponMoney = curPayMoney;
                            }
                            #endregion
                            #region 优惠券抵扣
                            else if (iszfType == ((int)OrderPayType.yhq_deduct).ToString())
                            {
                                // The same replace rule applies to discount coupon rows, which are
                                // sent as YHQId and YHQMoney.
                                YHQId = erpfkfsId;
                                yhqMoney = curPayMoney;
                            }
                            #endregion
                            else
                            {
                                // Any ZFTYPE not matched above lands here and becomes the main id
                                // and amount, without changing payType_online.
                                id = erpfkfsId;
                                payMoney = curPayMoney;
                            }
                        }
                        // The rows' total must equal the order's XSJE in the same hundredths form.
                        // For example, XSJE 100.00 with rows 80.00 and 20.00 gives 10000 on both
                        // sides. Any mismatch stops before the POS is called.
                        if (int.Parse((double.Parse(dhdInfo.XSJE) * 100).ToString("F0")) != amountMoney)
                        {
                            rMsg = "erp付款金额与订单金额不一致";
                            return result;
                        }
                        // The first item line found by JLBH gives FDBH and SHDM, which select the
                        // store mapping whose SKY becomes skydm. A missing item line or mapping
                        // throws on the property read and ends in the outer catch.
                        B2C_DHDITEMInfo dhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = dhdErpInfo.JLBH });
                        string jlzh = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemInfo.FDBH, SHDM = dhdItemInfo.SHDM }).SKY;
                        //生成ERP付款
                        P_PosPaymentsInfo pPosPaymentInfo = new P_PosPaymentsInfo();
                        // The payment is addressed by the POS number and SKTNO saved at submit,
                        // not by the local jlbh. fdbh comes from the order header here, but from
                        // the item line in ErpRefundOrderPayment.
                        pPosPaymentInfo.jlbh = dhdErpInfo.ERPBH;
                        pPosPaymentInfo.sktno = dhdErpInfo.MPOSBH;
                        pPosPaymentInfo.fdbh = dhdInfo.FDBH;
                        pPosPaymentInfo.skydm = jlzh;
                        pPosPaymentInfo.id = id;
                        pPosPaymentInfo.payMoney = payMoney;
                        // payNumber, passWord, verifyCode and both terminal fields are always sent
                        // empty from this class. Only the ids, amounts, pay type and outside trade
                        // number vary between calls.
                        pPosPaymentInfo.payNumber = string.Empty;
                        pPosPaymentInfo.passWord = string.Empty;
                        pPosPaymentInfo.verifyCode = string.Empty;
                        pPosPaymentInfo.terminal_params = string.Empty;
                        pPosPaymentInfo.terminalNo = string.Empty;
                        pPosPaymentInfo.payType_online = payType_online;
                        pPosPaymentInfo.outTradeno = outTradeno;
                        pPosPaymentInfo.PointCreditId = scoreCreditId;
                        pPosPaymentInfo.PointCreditMoney = scoreCreditMoney;
                        pPosPaymentInfo.codeCouponId = codeCouponId;
                        pPosPaymentInfo.couponpayMoney = codeCouponMoney;
                        pPosPaymentInfo.YHQId = YHQId;
                        pPosPaymentInfo.YHQMoney = yhqMoney;
                        // rMsg is still empty when passed by ref, since every earlier path that
                        // set it returned. Any text in it afterwards came from SavePayments.
                        R_PosPaymentsInfo retPosPayment = new PosManager().SavePayments(pPosPaymentInfo, ref rMsg);
                        // A non-empty rMsg from the POS counts as failure even when a result
                        // object comes back.
                        if (!string.IsNullOrEmpty(rMsg) || retPosPayment == null)
                        {
                            // The POS text is replaced by the fixed message before logging, so
                            // both the caller and the log see only the fixed text.
                            rMsg = "erp订单付款失败";
                            _log.Info("Erp付款失败", jlbh, rMsg);
                            return false;
                        }
                        _log.Info("Erp付款完成", jlbh, rMsg);
                        // From here the POS has booked the payment. If the writes below fail, the
                        // method returns false, and a repeat call skips SavePayments only when one
                        // of the two records was written.
                        result = true;
                        try
                        {
                            // These two writes are not in one transaction, and result reflects
                            // only the second. A failed step record can still end with the paid
                            // flag set.
                            result = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo { JLBH = jlbh, STEP = ((int)OrderStepStatus.has_pay).ToString(), BZ = "付款", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrId, CZRMC = czrName }, ref rMsg);
                            // UpdateObject returns a row count, and only a count above zero counts
                            // as success. The update object carries just JLBH and ERPBJ.
                            result = baseDAL.UpdateObject<EntifyModel.B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh, ERPBJ = ((int)OrderERPSate.paied).ToString() }) > 0;
                        }
                        catch (Exception ex)
                        {
                            rMsg = "erp订单付款数据更新异常";
                            _log.Error("erp订单付款数据更新异常", jlbh, ex);
                            result = false;
                        }
                        return result;
                        #endregion
                    }
                }
                rMsg = "erp没有生成订单";
                return result;
            }
            catch (Exception ex)
            {
                // An exception before or during SavePayments ends here with nothing written
                // locally. An exception in the final two writes is caught by the inner handler
                // instead.
                rMsg = "erp订单付款异常";
                _log.Error("erp订单付款异常", jlbh, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 券消费提交
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="couponPayments">券消费信息集</param>
        /// <param name="retPosCouponCommit">POS返回结果</param>
        /// <param name="rMsg">券消费结果提示</param>
        /// <returns>是否提交成功</returns>
        public bool PosCouponCommit(string jlbh, List<P_PosCouponCommitInfo> couponPayments, out R_PosCouponCommit retPosCouponCommit, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            rMsg = "";
            retPosCouponCommit = null;
            try
            {
                #region 订单检查
                // Header and lines are read fresh by jlbh. The caller's coupon list is passed to
                // the POS unchanged, and this method does not rewrite the order.
                B2C_DHDInfo orderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                List<B2C_DHDITEMInfo> orderItemListInfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                if (orderInfo != null && orderItemListInfo != null)
                {
                    // The header quantity DHSL must equal the sum of the line SPSL values.
                    // Otherwise the call ends with the generic coupon error.
                    if (decimal.Parse(orderInfo.DHSL) == orderItemListInfo.Sum(o => decimal.Parse(o.SPSL)))
                    {
                        // The member is looked up by the header's DHR as ID. Its record is only
                        // checked for existence here, and no member field goes into the coupon
                        // payload.
                        B2C_HYXXInfo memInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = orderInfo.DHR });
                        // Store and merchant come from the first line, so all lines are taken to
                        // share one store. An empty line list throws here and is caught as
                        // failure.
                        B2C_MDDYInfo mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = orderItemListInfo[0].FDBH, SHDM = orderItemListInfo[0].SHDM });
                        // DHR "-1" with no member record gets a placeholder member of "-1" values,
                        // so the order can still go through.
                        if (memInfo == null && orderInfo.DHR == "-1")
                        {
                            memInfo = new B2C_HYXXInfo { ID = "-1", VIPTYPE = "-1", CRMHYK_NO = "-1", NAME = "" };
                        }
                        if (memInfo == null)
                        {
                            rMsg = "未找到相关会员";
                            return false;
                        }
                        if (mddyInfo == null)
                        {
                            rMsg = "没有找到相关商户信息或门店信息";
                            return false;
                        }
                        #endregion
                        #region 头部信息
                        bool result1 = true;

                        string jylx = GetErpJylx(DDLY);
                        string jlzh = mddyInfo.SKY;
                        string sktno = mddyInfo.SKTNO;

                        P_PosCouponCommit pPosCouponCommit = new P_PosCouponCommit();
                        R_PosCouponCommit retPosCouponCommitInfo = null;
                        #endregion
                        #region 商品
                        if (result1)
                        {
                            // The payload carries the local jlbh, not the ERPBH from submit. It
                            // takes fdbh from the first line and SKTNO and SKY from the store
                            // mapping.
                            pPosCouponCommit.jlbh = jlbh;
                            pPosCouponCommit.fdbh = orderItemListInfo[0].FDBH;
                            pPosCouponCommit.sktno = sktno;
                            pPosCouponCommit.skydm = jlzh;
                            pPosCouponCommit.couponPayments = couponPayments;
                            // A non-empty rMsg from the POS is treated as failure and prefixed.
                            // Only a non-null result with an empty message succeeds.
                            retPosCouponCommitInfo = posManager.PosCouponCommit(pPosCouponCommit, ref rMsg);
                            if (!string.IsNullOrEmpty(rMsg))
                            {
                                rMsg = "券消费提交失败：" + rMsg;
                                return result;
                            }
                            if (retPosCouponCommitInfo == null)
                            {
                                rMsg = "券消费提交失败：无返回结果";
                                return result;
                            }
                            retPosCouponCommit = retPosCouponCommitInfo;
                            result = true;
                        }
                        #endregion
                        return result;
                    }
                }
                // A null header, a null line list and a DHSL mismatch all end here with the same
                // message.
                rMsg = "券消费错误";
                return false;
            }
            catch (Exception ex)
            {
                // The catch logs without setting rMsg. A parse failure on DHSL or SPSL, or an
                // empty line list, therefore returns false with rMsg as it was, normally empty.
                _log.Error("券消费错误", ex);
                return false;
            }
        }
        /// <summary>
        /// 券消费撤销提交
        /// </summary>
        /// <param name="posCouponCancel">券消费撤销信息</param>
        /// <param name="retPosCouponCommit">POS返回结果</param>
        /// <param name="rMsg">券撤销结果提示</param>
        /// <returns>是否撤消提交成功</returns>
        public bool PosCouponCancel(P_PosCouponCancel posCouponCancel, out R_PosCouponCancel retPosCouponCommit, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            rMsg = "";
            retPosCouponCommit = null;
            try
            {
                R_PosCouponCancel retPosCouponCancel = null;
                // Same rule as commit: a POS message means failure, whatever object is returned.
                retPosCouponCancel = posManager.PosCouponCancel(posCouponCancel, ref rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    rMsg = "券取消提交失败：" + rMsg;
                    return result;
                }
                if (retPosCouponCancel == null)
                {
                    rMsg = "券取消提交失败：无返回结果";
                    return result;
                }
                // The cancel result is handed out through the parameter named retPosCouponCommit.
                // It stays null on every failure path, including the catch.
                retPosCouponCommit = retPosCouponCancel;
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                // The log text is the one used for coupon commit, and rMsg keeps whatever the POS
                // call had set before the exception.
                _log.Error("券消费错误", ex);
                return false;
            }
        }
        /// <summary>
        /// erp准备预下单
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="retPosPrepareInfo">准备预下单成功后返回，Erp单号,价格信息</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool PrepareErpOrderSubmit(OrderInfo orderInfo, out R_PosPreparePayInfo retPosPrepareInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            rMsg = "";
            retPosPrepareInfo = null;
            #region 订单检查
            try
            {
                // The header is taken from the caller's OrderInfo, not reloaded, so DHR and JLBH
                // are as the caller built them, while the lines come from the temporary table.
                B2C_DHDInfo dhdinfo = orderInfo.B2CDhdInfo;
                // Lines are read from the temporary item table, not the saved item list. No DHSL
                // quantity check is made on this path.
                DataTable dtDhdItem = baseDAL.GetTmpDHDItem(orderInfo.B2CDhdInfo.JLBH);
                // If the converted list is empty, dhdItemList[0] just below throws and the outer
                // catch returns false with no message.
                List<B2C_DHDITEMInfo> dhdItemList = ConvertToModel<B2C_DHDITEMInfo>(dtDhdItem);

                if (dhdinfo != null && dhdItemList != null)
                {
                    // The member is found by DHR as ID, and the store mapping by the first line's
                    // FDBH and SHDM. The member's MPHONE and NAME are used later, as are the
                    // mapping's SKY and SKTNO.
                    B2C_HYXXInfo memInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = dhdinfo.DHR });
                    B2C_MDDYInfo mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemList[0].FDBH, SHDM = dhdItemList[0].SHDM });
                    #region 协助购买 找不到的商品，协助人也会员，取协助人会员
                    if (memInfo == null && dhdinfo.DHR == "-1")
                    {
                        memInfo = new B2C_HYXXInfo { ID = "-1", VIPTYPE = "-1", CRMHYK_NO = "-1", NAME = "" };
                    }
                    #endregion
                    if (memInfo == null)
                    {
                        rMsg = "未找到相关会员";
                        return false;
                    }
                    if (mddyInfo == null)
                    {
                        rMsg = "没有找到相关商户信息或门店信息";
                        return false;
                    }
                    #endregion
                    #region 头部信息
                    bool result1 = true;

                    DataTable dtSpxxInfo = null;
                    // The transaction type sent to PrepareMakeOrder comes from DDLY through
                    // GetErpJylx, not from any field of this order.
                    string jylx = GetErpJylx(DDLY);
                    string jlzh = mddyInfo.SKY;
                    string sktno = mddyInfo.SKTNO;
                    List<P_PosPreparePayGoodsInfo> pGoodsList = null;
                    R_PosPreparePayInfo retPosPayInfo = null;
                    #endregion
                    #region 商品
                    if (result1)
                    {
                        pGoodsList = new List<P_PosPreparePayGoodsInfo>();
                        // Each line costs one product query here and another in the write-back
                        // loop. A line with no product row stops the submit before the POS is
                        // called, so nothing is written.
                        foreach (var dhdItem in dhdItemList)
                        {
                            dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                            if (dtSpxxInfo == null || dtSpxxInfo.Rows.Count <= 0)
                            {
                                rMsg = "没有找到相关核算商品信息";
                                return false;
                            }
                            // Amounts go to the POS in hundredths: LSDJ 12.5 becomes price 1250,
                            // and XSJE 25.00 becomes saleMoney 2500. discount and goodsType are
                            // sent as 0, and saleCount keeps fractions as a double. A value that
                            // does not parse throws into the outer catch.
                            pGoodsList.Add(new P_PosPreparePayGoodsInfo
                            {
                                code = dtSpxxInfo.Rows[0]["SPCODE"].ToString(),
                                barCode = dtSpxxInfo.Rows[0]["BARCODE"].ToString(),
                                deptCode = dtSpxxInfo.Rows[0]["ERPBMDM"].ToString(),
                                name = dhdItem.SPNAME,
                                price = int.Parse((decimal.Parse(dhdItem.LSDJ) * new decimal(100)).ToString("F0")),
                                discount = 0,
                                saleCount = double.Parse(dhdItem.SPSL),
                                saleMoney = int.Parse((decimal.Parse(dhdItem.XSJE) * new decimal(100)).ToString("F0")),
                                goodsType = 0
                            }); ;
                        }
                        // -1 and null mean no original order. The refund submit passes the
                        // original order number and till instead.
                        retPosPayInfo = posManager.PrepareMakeOrder(memInfo.MPHONE, _certifyType, jlzh, sktno, dhdItemList[0].FDBH, jylx, dhdinfo.JLBH, pGoodsList, -1, null, ref rMsg);
                        // rMsg was reset at entry and not set since, so any text here came from
                        // PrepareMakeOrder. It is returned with a prefix, and nothing is written.
                        if (!string.IsNullOrEmpty(rMsg))
                        {
                            rMsg = "Pos订单预提交失败：" + rMsg;
                            return result;
                        }
                        if (retPosPayInfo == null)
                        {
                            rMsg = "Pos订单预提交失败：无返回结果";
                            return result;
                        }
                        // The POS must return positive money, price and count on every line. One
                        // zero or negative line rejects the whole submit.
                        if (retPosPayInfo.goodsList.Any(o => o.saleMoney <= 0 || o.price <= 0 || o.saleCount <= 0))
                        {
                            rMsg = "Pos订单预提交：返回商品的金额/零售价/数量，存在小于0";
                            return result;
                        }
                        // The out value is set before any write, so a caller can receive the POS
                        // result even when the method later returns false.
                        retPosPrepareInfo = retPosPayInfo;
                        #region 更新订单
                        foreach (var dhdItem in dhdItemList)
                        {
                            // This query runs outside the transaction. An exception here returns
                            // false through the outer catch, with nothing written.
                            dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                            // Each order line takes the sum of every returned line with the same
                            // SPCODE. This covers the POS splitting one item into several lines.
                            var list = retPosPayInfo.goodsList.Where(o => o.code == dtSpxxInfo.Rows[0]["SPCODE"].ToString());
                            // The sums run over every matched returned line, so two returned lines
                            // with saleMoney 900 each give the order line a saleMoney of 1800.
                            var discount = list.Sum(o => o.discount);
                            var saleMoney = list.Sum(o => o.saleMoney);
                            var saleCount = list.Sum(o => o.saleCount);
                            // POS amounts are in hundredths. A discount of 200 is stored as
                            // "2.00".
                            dhdItem.HTZKJE = (discount / 100d).ToString("F2");
                            dhdItem.ZKJE = dhdItem.HTZKJE;//更新折扣 折后
                            // The list price is rebuilt as (saleMoney + discount) / saleCount. For
                            // example, saleMoney 1800, discount 200 and count 2 give 10.00.
                            dhdItem.LSDJ = ((saleMoney + discount) / saleCount / 100d).ToString("F2");
                            dhdItem.XSJE = (saleMoney / 100d).ToString("F2");
                            // SPSL is rounded to three places first, and CJJ divides by that
                            // rounded value. With saleMoney 1800 and count 2, CJJ is 9.00.
                            dhdItem.SPSL = saleCount.ToString("F3");
                            dhdItem.CJJ = (double.Parse(saleMoney.ToString()) / double.Parse(dhdItem.SPSL) / 100d).ToString("F2");
                        }
                        // result is set here, but the method returns result2 below, so success now
                        // depends on the database writes.
                        result = true;
                        #endregion
                        #region 保存订单
                        bool result2 = false;

                        try
                        {
                            // Item updates, the header total and the submit step commit or roll
                            // back together. The ERP number record is written after the commit,
                            // outside the transaction.
                            baseDAL.BeginTransaction();
                            foreach (var dhdItem in dhdItemList)
                            {
                                // The return values of these updates are discarded; only an
                                // exception aborts the transaction.
                                baseDAL.UpdateObject<B2C_DHDITEMInfo>(dhdItem);
                            }
                            B2C_DHDInfo dhdTemp = new B2C_DHDInfo();
                            dhdTemp.JLBH = orderInfo.B2CDhdInfo.JLBH;
                            // The header total is summed from the already rounded line XSJE
                            // strings.
                            dhdTemp.XSJE = dhdItemList.Sum(o => double.Parse(o.XSJE)).ToString("F2");
                            baseDAL.UpdateObject<B2C_DHDInfo>(dhdTemp);
                            // A false result here still commits the transaction, but the method
                            // then returns false and no ERP record is written.
                            result2 = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo { JLBH = orderInfo.B2CDhdInfo.JLBH, STEP = ((int)OrderStepStatus.has_order_main).ToString(), BZ = "下单", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = dhdinfo.DHR, CZRMC = memInfo.NAME }, ref rMsg);
                            baseDAL.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // The POS pricing call has already happened, and the abort rolls back
                            // only the local line and header writes.
                            baseDAL.AbortTransaction();
                            _log.Error("erp订单提交 锁定", ex, orderInfo.B2CDhdInfo.JLBH);
                            return false;
                        }
                        if (!result2)
                        {
                            return result2;
                        }
                        // ErpOrderInfo's result becomes the method's result. If it fails, the new
                        // prices and step row stay committed but no ERPBH is stored, and a later
                        // ErpOrderPayment stops with "erp订单缺失".
                        if (result2)
                        {
                            // The POS order number is kept as ERPBH with the new_order flag.
                            // Payment later reads ERPBH and MPOSBH from this record.
                            result2 = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo { ERPBH = retPosPayInfo.jlbh, JLBH = orderInfo.B2CDhdInfo.JLBH, MPOSBH = mddyInfo.SKTNO, ERPBJ = ((int)OrderERPSate.new_order).ToString() });
                        }
                        return result2;
                        #endregion
                    }
                    #endregion
                    return result;
                }
                // This is reached only when the caller's header or the converted line list is
                // null, since this path has no quantity check.
                rMsg = "订单数据或订单详单错误";
                return false;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单预提交", ex);
                return false;
            }
        }

        /// <summary>
        /// erp 订单提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            rMsg = "";
            #region 订单检查
            try
            {
                // Unlike PrepareErpOrderSubmit, this path reloads both the header and the saved
                // lines by jlbh. The header's DHSL must also equal the sum of the line SPSL values
                // before any further lookup.
                B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                List<B2C_DHDITEMInfo> dhdItemListInfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                if (dhdinfo != null && dhdItemListInfo != null)
                {
                    if (decimal.Parse(dhdinfo.DHSL) == dhdItemListInfo.Sum(o => decimal.Parse(o.SPSL)))
                    {
                        B2C_HYXXInfo memInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = dhdinfo.DHR });
                        B2C_MDDYInfo mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemListInfo[0].FDBH, SHDM = dhdItemListInfo[0].SHDM });
                        #region 协助购买 找不到的商品，协助人也会员，取协助人会员
                        if (memInfo == null && dhdinfo.DHR == "-1")
                        {
                            memInfo = new B2C_HYXXInfo { ID = "-1", VIPTYPE = "-1", CRMHYK_NO = "-1", NAME = "" };
                        }
                        #endregion
                        if (memInfo == null)
                        {
                            rMsg = "未找到相关会员";
                            return false;
                        }
                        if (mddyInfo == null)
                        {
                            rMsg = "没有找到相关商户信息或门店信息";
                            return false;
                        }
                        #endregion
                        #region 头部信息
                        bool result1 = true;

                        DataTable dtSpxxInfo = null;
                        string jylx = GetErpJylx(DDLY);
                        string jlzh = mddyInfo.SKY;
                        string sktno = mddyInfo.SKTNO;
                        List<P_PosPreparePayGoodsInfo> pGoodsList = null;
                        R_PosPreparePayInfo retPosPayInfo = null;
                        #endregion
                        #region 商品
                        if (result1)
                        {
                            pGoodsList = new List<P_PosPreparePayGoodsInfo>();
                            foreach (var dhdItem in dhdItemListInfo)
                            {
                                dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                                if (dtSpxxInfo == null || dtSpxxInfo.Rows.Count <= 0)
                                {
                                    rMsg = "没有找到相关核算商品信息";
                                    return false;
                                }
                                pGoodsList.Add(new P_PosPreparePayGoodsInfo
                                {
                                    code = dtSpxxInfo.Rows[0]["SPCODE"].ToString(),
                                    barCode = dtSpxxInfo.Rows[0]["BARCODE"].ToString(),
                                    deptCode = dtSpxxInfo.Rows[0]["ERPBMDM"].ToString(),
                                    name = dhdItem.SPNAME,
                                    price = int.Parse((decimal.Parse(dhdItem.LSDJ) * new decimal(100)).ToString("F0")),
                                    discount = 0,
                                    saleCount = double.Parse(dhdItem.SPSL),
                                    saleMoney = int.Parse((decimal.Parse(dhdItem.XSJE) * new decimal(100)).ToString("F0")),
                                    goodsType = 0
                                }); ;
                            }
                            // This path reprices through the POS exactly like the prepare path,
                            // but reads the saved item lines.
                            retPosPayInfo = posManager.PrepareMakeOrder(memInfo.MPHONE, _certifyType, jlzh, sktno, dhdItemListInfo[0].FDBH, jylx, dhdinfo.JLBH, pGoodsList, -1, null, ref rMsg);
                            if (!string.IsNullOrEmpty(rMsg))
                            {
                                rMsg = "Pos订单预提交失败：" + rMsg;
                                return result;
                            }
                            if (retPosPayInfo == null)
                            {
                                rMsg = "Pos订单预提交失败：无返回结果";
                                return result;
                            }
                            // This overload does not hand back the POS result. The caller sees
                            // only the stored prices and the stored ERPBH.
                            if (retPosPayInfo.goodsList.Any(o => o.saleMoney <= 0 || o.price <= 0 || o.saleCount <= 0))
                            {
                                rMsg = "Pos订单预提交：返回商品的金额/零售价/数量，存在小于0";
                                return result;
                            }
                            #region 更新订单
                            // The write-back matches the prepare path: summed POS values rebuild
                            // HTZKJE, ZKJE, LSDJ, XSJE, SPSL and CJJ on each saved line before the
                            // transaction opens.
                            foreach (var dhdItem in dhdItemListInfo)
                            {
                                dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                                var list = retPosPayInfo.goodsList.Where(o => o.code == dtSpxxInfo.Rows[0]["SPCODE"].ToString());
                                var discount = list.Sum(o => o.discount);
                                var saleMoney = list.Sum(o => o.saleMoney);
                                var saleCount = list.Sum(o => o.saleCount);
                                dhdItem.HTZKJE = (discount / 100d).ToString("F2");
                                dhdItem.ZKJE = dhdItem.HTZKJE;//更新折扣 折后
                                dhdItem.LSDJ = ((saleMoney + discount) / saleCount / 100d).ToString("F2");
                                dhdItem.XSJE = (saleMoney / 100d).ToString("F2");
                                dhdItem.SPSL = saleCount.ToString("F3");
                                dhdItem.CJJ = (double.Parse(saleMoney.ToString()) / double.Parse(dhdItem.SPSL) / 100d).ToString("F2");
                            }
                            result = true;
                            #endregion
                            #region 保存订单
                            bool result2 = false;

                            try
                            {
                                baseDAL.BeginTransaction();
                                foreach (var dhdItem in dhdItemListInfo)
                                {
                                    baseDAL.UpdateObject<B2C_DHDITEMInfo>(dhdItem);
                                }
                                B2C_DHDInfo dhdTemp = new B2C_DHDInfo();
                                dhdTemp.JLBH = jlbh;
                                // XSJE is summed from the rounded line strings, so three lines of
                                // 3.33 store 9.99 on the header.
                                dhdTemp.XSJE = dhdItemListInfo.Sum(o => double.Parse(o.XSJE)).ToString("F2");
                                baseDAL.UpdateObject<B2C_DHDInfo>(dhdTemp);
                                // The step row names the order's DHR and the member NAME as
                                // operator, and that NAME is empty for the "-1" placeholder. The
                                // payment methods take the operator from their arguments instead.
                                result2 = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo { JLBH = jlbh, STEP = ((int)OrderStepStatus.has_order_main).ToString(), BZ = "下单", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = dhdinfo.DHR, CZRMC = memInfo.NAME }, ref rMsg);
                                baseDAL.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                baseDAL.AbortTransaction();
                                _log.Error("erp订单提交 锁定", ex, jlbh);
                                return false;
                            }
                            if (!result2)
                            {
                                return result2;
                            }
                            if (result2)
                            {
                                // The ERPBH stored here is what ErpOrderPayment later sends to the
                                // POS as jlbh.
                                result2 = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo { ERPBH = retPosPayInfo.jlbh, JLBH = jlbh, MPOSBH = mddyInfo.SKTNO, ERPBJ = ((int)OrderERPSate.new_order).ToString() });
                            }
                            return result2;
                            #endregion
                        }
                        #endregion
                        return result;
                    }
                }
                rMsg = "订单数据或订单详单错误";
                return false;
            }
            catch (Exception ex)
            {
                // Parse failures on DHSL, SPSL, LSDJ or XSJE and an empty line list all end here,
                // with rMsg as last set.
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp订单提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="isUpdate"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, bool isUpdate, out string rMsg)
        {
            rMsg = string.Empty;
            return false;
        }

        /// <summary>
        /// 退款erp付款
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderPayment(string jlbh, string czrid, string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                var dhdCrm = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = jlbh });
                // Only the ERP record from the refund submit is required. Unlike ErpOrderPayment,
                // no DDLX, FKQK or step check is made here.
                var dhdErp = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                if (dhdErp == null)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }
                // A refund already flagged as paid returns success without calling the POS.
                if (dhdErp.ERPBJ == ((int)OrderERPSate.paied).ToString())
                {
                    return true;
                }
                // Payment rows are read by the refund's own jlbh, so they must exist for the
                // refund order itself.
                DataTable dt = baseDAL.GetDhdErpFkfsTable(jlbh);
                if (dt == null || dt.Rows.Count == 0)
                {
                    rMsg = "不存在ERP付款方式对照";
                    return false;
                }
                int id = 0;
                int payMoney = 0;
                string payType_online = "0";
                string outTradeno = string.Empty;
                int scoreCreditId = 0;
                int scoreCreditMoney = 0;
                int codeCouponId = 0;
                int codeCouponMoney = 0;
                int YHQId = 0;
                int yhqMoney = 0;
                int amountMoney = 0;
                string iszfType = string.Empty;

                // Rows fold into the payload exactly as in ErpOrderPayment. amountMoney is summed,
                // but no comparison with XSJE follows the loop.
                foreach (DataRow dr in dt.Rows)
                {
                    int erpfkfsId = int.Parse(dr["ERPFKFS"].ToString());
                    // FKJE is converted to hundredths as for a sale, so 5.5 becomes 550.
                    int curPayMoney = int.Parse((double.Parse(dr["FKJE"].ToString()) * 100).ToString("F0"));
                    iszfType = dr["ZFTYPE"].ToString().Trim();
                    amountMoney += curPayMoney;
                    if (iszfType == ((int)OrderPayType.bank_card_pay).ToString() || iszfType == ((int)OrderPayType.bank_card_pay_laster).ToString())
                    {
                        id = erpfkfsId;
                        payMoney = curPayMoney;
                        if (iszfType == ((int)OrderPayType.bank_card_pay).ToString())
                        {
                            payType_online = ((int)EnumPosPayType.otherBandCard).ToString();
                        }
                        else if (iszfType == ((int)OrderPayType.bank_card_pay_laster).ToString())
                        {
                            payType_online = ((int)EnumPosPayType.weixin).ToString();
                        }
                        // For refunds, the order number itself is sent as the outside trade number
                        // instead of a bank batch number.
                        outTradeno = jlbh;
                    }
                    #region 积分抵现
                    else if (iszfType == ((int)OrderPayType.jifen_deduct).ToString())
                    {
                        scoreCreditId = erpfkfsId;
                        scoreCreditMoney = curPayMoney;
                    }
                    #endregion
                    #region 现金券抵扣
                    else if (iszfType == ((int)OrderPayType.xjq_deduct).ToString())
                    {
                        codeCouponId = erpfkfsId;
                        codeCouponMoney = curPayMoney;
                    }
                    #endregion
                    #region 优惠券抵扣
                    else if (iszfType == ((int)OrderPayType.yhq_deduct).ToString())
                    {
                        YHQId = erpfkfsId;
                        yhqMoney = curPayMoney;
                    }
                    #endregion
                    else
                    {
                        id = erpfkfsId;
                        payMoney = curPayMoney;
                    }
                }
                // Store and cashier come from the first item line of the order.
                B2C_DHDITEMInfo dhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = dhdErp.JLBH });
                // A missing item line or store mapping throws on the property read and ends in the
                // outer catch.
                string jlzh = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemInfo.FDBH, SHDM = dhdItemInfo.SHDM }).SKY;
                //生成ERP付款
                P_PosPaymentsInfo pPosPaymentInfo = new P_PosPaymentsInfo();
                pPosPaymentInfo.jlbh = dhdErp.ERPBH;
                pPosPaymentInfo.sktno = dhdErp.MPOSBH;
                // fdbh comes from the item line here, not from the order header.
                pPosPaymentInfo.fdbh = dhdItemInfo.FDBH;
                pPosPaymentInfo.skydm = jlzh;
                pPosPaymentInfo.id = id;
                pPosPaymentInfo.payMoney = payMoney;
                pPosPaymentInfo.payNumber = string.Empty;
                pPosPaymentInfo.passWord = string.Empty;
                pPosPaymentInfo.verifyCode = string.Empty;
                pPosPaymentInfo.terminal_params = string.Empty;
                pPosPaymentInfo.terminalNo = string.Empty;
                pPosPaymentInfo.payType_online = payType_online;
                pPosPaymentInfo.outTradeno = outTradeno;
                pPosPaymentInfo.PointCreditId = scoreCreditId;
                pPosPaymentInfo.PointCreditMoney = scoreCreditMoney;
                pPosPaymentInfo.codeCouponId = codeCouponId;
                pPosPaymentInfo.couponpayMoney = codeCouponMoney;
                pPosPaymentInfo.YHQId = YHQId;
                pPosPaymentInfo.YHQMoney = yhqMoney;
                // rMsg is still empty here, so any text after this call came from SavePayments and
                // counts as failure.
                R_PosPaymentsInfo retPosPayment = new PosManager().SavePayments(pPosPaymentInfo, ref rMsg);
                if (!string.IsNullOrEmpty(rMsg) || retPosPayment == null)
                {
                    rMsg = "erp订单付款失败";
                    _log.Info("Erp付款失败", jlbh, rMsg);
                    return false;
                }
                _log.Info("Erp付款完成", jlbh, rMsg);
                bool result = false;
                try
                {
                    // The step row uses the "退款付款" note and the caller's operator id and name,
                    // with the same has_pay step as a sale payment.
                    result = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo { JLBH = jlbh, STEP = ((int)OrderStepStatus.has_pay).ToString(), BZ = "退款付款", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrid, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    // This catch covers only the step write. rMsg keeps what ErpOrderHandle set,
                    // and the POS booking stands.
                    _log.Error("erp订单付款 锁定", jlbh, ex);
                    result = false;
                }
                if (!result)
                {
                    return result;
                }
                if (result)
                {
                    // This is reached only after the step record succeeded, and it sets the paid
                    // flag on the ERP record.
                    result = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo { JLBH = jlbh, ERPBJ = ((int)OrderERPSate.paied).ToString() });
                }
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("erp退单付款", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp退单提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderSubmit(string jlbh, string czrid, string czrName, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            rMsg = "";
            #region 订单检查
            try
            {
                // The loading and checks match the sale submit. The refund differs only in the
                // original-order arguments to PrepareMakeOrder and in the sign rule on returned
                // lines.
                B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                List<B2C_DHDITEMInfo> dhdItemListInfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                if (dhdinfo != null && dhdItemListInfo != null)
                {
                    if (decimal.Parse(dhdinfo.DHSL) == dhdItemListInfo.Sum(o => decimal.Parse(o.SPSL)))
                    {
                        B2C_HYXXInfo memInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = dhdinfo.DHR });
                        B2C_MDDYInfo mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemListInfo[0].FDBH, SHDM = dhdItemListInfo[0].SHDM });
                        #region 协助购买 找不到的商品，协助人也会员，取协助人会员
                        if (memInfo == null && dhdinfo.DHR == "-1")
                        {
                            memInfo = new B2C_HYXXInfo { ID = "-1", VIPTYPE = "-1", CRMHYK_NO = "-1", NAME = "" };
                        }
                        #endregion
                        if (memInfo == null)
                        {
                            rMsg = "未找到相关会员";
                            return false;
                        }
                        if (mddyInfo == null)
                        {
                            rMsg = "没有找到相关商户信息或门店信息";
                            return false;
                        }
                        #endregion
                        #region 头部信息
                        bool result1 = true;

                        DataTable dtSpxxInfo = null;
                        string jylx = GetErpJylx(DDLY);
                        string jlzh = mddyInfo.SKY;
                        string sktno = mddyInfo.SKTNO;
                        List<P_PosPreparePayGoodsInfo> pGoodsList = null;
                        R_PosPreparePayInfo retPosPayInfo = null;
                        #endregion
                        #region 商品
                        if (result1)
                        {
                            pGoodsList = new List<P_PosPreparePayGoodsInfo>();
                            foreach (var dhdItem in dhdItemListInfo)
                            {
                                dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                                if (dtSpxxInfo == null || dtSpxxInfo.Rows.Count <= 0)
                                {
                                    rMsg = "没有找到相关核算商品信息";
                                    return false;
                                }
                                pGoodsList.Add(new P_PosPreparePayGoodsInfo
                                {
                                    code = dtSpxxInfo.Rows[0]["SPCODE"].ToString(),
                                    barCode = dtSpxxInfo.Rows[0]["BARCODE"].ToString(),
                                    deptCode = dtSpxxInfo.Rows[0]["ERPBMDM"].ToString(),
                                    name = dhdItem.SPNAME,
                                    price = int.Parse((decimal.Parse(dhdItem.LSDJ) * new decimal(100)).ToString("F0")),
                                    discount = 0,
                                    saleCount = double.Parse(dhdItem.SPSL),
                                    saleMoney = int.Parse((decimal.Parse(dhdItem.XSJE) * new decimal(100)).ToString("F0")),
                                    goodsType = 0
                                }); ;
                            }

                            // The original sale's ERP record is found by DHDBH, which must parse
                            // as an integer for the POS call.
                            var dhd_erp = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = dhdinfo.DHDBH });
                            // A missing ERP record for the original order leaves dhd_erp null, and
                            // the MPOSBH read throws into the outer catch before the POS is
                            // called.
                            retPosPayInfo = posManager.PrepareMakeOrder(memInfo.MPHONE, _certifyType, jlzh, sktno, dhdItemListInfo[0].FDBH, jylx, dhdinfo.JLBH, pGoodsList, int.Parse(dhdinfo.DHDBH), dhd_erp.MPOSBH, ref rMsg);
                            if (!string.IsNullOrEmpty(rMsg))
                            {
                                rMsg = "Pos订单预提交失败：" + rMsg;
                                return result;
                            }
                            if (retPosPayInfo == null)
                            {
                                rMsg = "Pos订单预提交失败：无返回结果";
                                return result;
                            }
                            // A null or empty DHDBH has already thrown at int.Parse above, so
                            // every refund that reaches this test meets its condition.
                            if (!string.IsNullOrEmpty(dhdinfo.DHDBH))
                            {
                                // For a refund, every returned line must have negative money and
                                // count. A single zero or positive value rejects the submit.
                                if (retPosPayInfo.goodsList.Any(o => o.saleMoney >= 0 || o.saleCount >= 0))
                                {
                                    rMsg = "Pos订单预提交：返回商品的金额/零售价/数量，存在大于0";
                                    return result;
                                }
                            }
                            #region 更新订单
                            // The same formulas run on negative POS values. For example, saleMoney
                            // -1800, discount -200 and count -2 give LSDJ 10.00, XSJE -18.00, SPSL
                            // -2.000 and CJJ 9.00.
                            foreach (var dhdItem in dhdItemListInfo)
                            {
                                dtSpxxInfo = baseDAL.GetProductSpxxInfo(dhdItem.SP_ID, dhdItem.FDBH);
                                var list = retPosPayInfo.goodsList.Where(o => o.code == dtSpxxInfo.Rows[0]["SPCODE"].ToString());
                                var discount = list.Sum(o => o.discount);
                                var saleMoney = list.Sum(o => o.saleMoney);
                                var saleCount = list.Sum(o => o.saleCount);
                                dhdItem.HTZKJE = (discount / 100d).ToString("F2");
                                dhdItem.ZKJE = dhdItem.HTZKJE;//更新折扣 折后
                                dhdItem.LSDJ = ((saleMoney + discount) / saleCount / 100d).ToString("F2");
                                dhdItem.XSJE = (saleMoney / 100d).ToString("F2");
                                dhdItem.SPSL = saleCount.ToString("F3");
                                dhdItem.CJJ = (double.Parse(saleMoney.ToString()) / double.Parse(dhdItem.SPSL) / 100d).ToString("F2");
                            }
                            result = true;
                            #endregion
                            #region 保存订单
                            bool result2 = false;

                            try
                            {
                                baseDAL.BeginTransaction();
                                foreach (var dhdItem in dhdItemListInfo)
                                {
                                    baseDAL.UpdateObject<B2C_DHDITEMInfo>(dhdItem);
                                }
                                B2C_DHDInfo dhdTemp = new B2C_DHDInfo();
                                dhdTemp.JLBH = jlbh;
                                // The header total becomes the sum of the rewritten line amounts,
                                // which the sign rule keeps negative for every line the POS
                                // returned.
                                dhdTemp.XSJE = dhdItemListInfo.Sum(o => double.Parse(o.XSJE)).ToString("F2");
                                baseDAL.UpdateObject<B2C_DHDInfo>(dhdTemp);
                                // The refund is recorded with the same submit step and "下单" note
                                // as a sale.
                                result2 = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo { JLBH = jlbh, STEP = ((int)OrderStepStatus.has_order_main).ToString(), BZ = "下单", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = dhdinfo.DHR, CZRMC = memInfo.NAME }, ref rMsg);
                                baseDAL.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                baseDAL.AbortTransaction();
                                _log.Error("erp订单提交 锁定", ex, jlbh);
                                return false;
                            }
                            if (!result2)
                            {
                                return result2;
                            }
                            if (result2)
                            {
                                // The refund's own POS number is saved under the refund jlbh with
                                // the new_order flag, and this is the record ErpRefundOrderPayment
                                // reads.
                                result2 = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo { ERPBH = retPosPayInfo.jlbh, JLBH = jlbh, MPOSBH = mddyInfo.SKTNO, ERPBJ = ((int)OrderERPSate.new_order).ToString() });
                            }
                            return result2;
                            #endregion
                        }
                        #endregion
                        return result;
                    }
                }
                rMsg = "订单数据或订单详单错误";
                return false;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the JLBH column of each row that getjlbhs gives for this order; an empty table
        /// gives an empty list.
        /// </summary>
        public List<string> GetChildJlbhs(string jlbh)
        {
            // One entry is returned per row, in the order the query gives them.
            DataTable dt = baseDAL.getjlbhs(jlbh);
            List<string> listJlbhs = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                listJlbhs.Add(dr["JLBH"].ToString());
            }
            return listJlbhs;
        }

        /// <summary>
        /// 检查是否可退
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool IsRefundErpOrder(string jlbh, out string rMsg)
        {
            // Refundability uses exactly the same rules as the order check.
            return this.ErpOrderCheck(jlbh, out rMsg);
        }

        /// <summary>
        /// 获取订单交易类型
        /// </summary>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public string GetErpJylx(string ddly)
        {
            // Any source other than "13" or "14", including null, maps to the same type as web
            // orders.
            string jylx = string.Empty;
            if (ddly == "0")//WEB订单
            {
                jylx = ((int)OrderTransactionType.wake_sale).ToString();
            }
            else if (ddly == "13")//微信订单
            {
                jylx = ((int)OrderTransactionType.weixin).ToString();
            }
            else if (ddly == "14")//手机订单
            {
                jylx = ((int)OrderTransactionType.mobile).ToString();
            }
            else
            {
                jylx = ((int)OrderTransactionType.wake_sale).ToString();
            }
            return jylx;
        }

        /// <summary>
        /// 通过个性化选择面产品ID，查询明细产品信息
        /// </summary>
        public DataTable GetProductSpxxInfo(string xsmsp_id)
        {
            // This query goes through a new PosOrderDAL, not baseDAL, and takes only the one id.
            // The submit paths instead call baseDAL.GetProductSpxxInfo with both SP_ID and FDBH.
            return new PosOrderDAL().GetProductSpxxInfo(xsmsp_id);
        }
    }
}
