/*
 * Prepares an order for submission in three ways: checking ERP stock and building an order header,
 * paying with a list of cards, and creating a temporary order whose lines are rewritten from
 * promotion results. The stock-checking methods read instance state in _orderSubmitInfo, which
 * must be set before they are called, and they write the order number back into it. GenTmpOrder
 * has the DAL create the temporary order and its lines. It then reads promotion results from the
 * web session, splits or adjusts each line, and replaces all stored lines inside one transaction.
 * It finishes by writing a discount list back to the session under "productDiscountList".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using System.Data;
using Erplib;
using CrmLib;
using System.Web;
using BrireTo.SysParam;
using BFnote;

namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL:BaseBLL
    {
        /// <summary>
        /// pos领券
        /// </summary>
        /// <param name="jlbh">订单号</param>
        /// <param name="couponPayments">领券信息</param>
        /// <param name="retPosCouponCommit">领券返回</param>
        /// <param name="_rMsg">错误信息</param>
        /// <returns></returns>
        public virtual int PosCouponCommit(string jlbh, List<P_PosCouponCommitInfo> couponPayments, out R_PosCouponCommit retPosCouponCommit, out string _rMsg)
        {
            // Both out parameters are assigned before any early return, so every exit leaves them
            // set: an empty message and a fresh result object.
            _rMsg = "";
            retPosCouponCommit = new R_PosCouponCommit();

            // _orderSubmitInfo is shared instance state filled before this call; without it the
            // method fails with -1 and a message instead of dereferencing null.
            if (_orderSubmitInfo == null)
            {
                _rMsg = "OrderSubmitInfo为空";
                jlbh = "";
                return -1;
            }

            // The caller's order number is stored in the shared submit state and stays there after
            // the method returns, so later reads of orderJlbh see this value.
            _orderSubmitInfo.orderJlbh = jlbh;

            IErpBLL erpBLL = new SuperMarkErpPosBLL();
            // The ERP layer fills _rMsg itself, so a failed stock check returns -1 with the ERP's
            // own message.
            if (erpBLL.ErpGetStock(_orderSubmitInfo.orderJlbh, out _rMsg) == false)
            {                
                jlbh = "";
                return -1;
            }

            OrderDAL orderDAL = new OrderDAL(SXBJ);

            // Enum fields are stored as the text of their integer value; for example, an enum
            // member with value 2 becomes "2". userInfo is read without a null check, so it must
            // be present.
            OrderInfo orderInfo = new OrderInfo();
            orderInfo.crmHyid = _orderSubmitInfo.userInfo.CRMHyid;
            orderInfo.crmHykNo = _orderSubmitInfo.userInfo.Hyk_No;
            orderInfo.B2CDhdInfo = new B2C_DHDInfo();
            orderInfo.B2CDhdInfo.JLBH = _orderSubmitInfo.orderJlbh;
            orderInfo.B2CDhdInfo.BZ = _orderSubmitInfo.BZ;
            orderInfo.B2CDhdInfo.DDLX = ((int)_orderSubmitInfo.enumDdlx).ToString();
            orderInfo.B2CDhdInfo.DDLY = ((int)_orderSubmitInfo.enumDdly).ToString();
            orderInfo.B2CDhdInfo.DHFS = ((int)_orderSubmitInfo.enumDhfs).ToString();
            orderInfo.B2CDhdInfo.DHR = _orderSubmitInfo.userInfo.UserId;
            // Consignee, delivery and payment sections are optional; when one is null, its header
            // fields stay at their defaults.
            if (_orderSubmitInfo.consigneeInfo != null)
            {
                orderInfo.B2CDhdInfo.PSQYDM = _orderSubmitInfo.consigneeInfo.consigneeRegion;
                orderInfo.B2CDhdInfo.SHRADDRESS = _orderSubmitInfo.consigneeInfo.consigneeAddress;
            }
            if (_orderSubmitInfo.deliveryInfo != null)
            {
                orderInfo.B2CDhdInfo.PSFS = ((int)_orderSubmitInfo.deliveryInfo.deliveryMode).ToString();
                orderInfo.B2CDhdInfo.PSGS = _orderSubmitInfo.deliveryInfo.expressComany;
            }
            if (_orderSubmitInfo.paymentInfo != null)
            {
                orderInfo.B2CDhdInfo.FKFS = ((int)_orderSubmitInfo.paymentInfo.paymentMode).ToString();
            }
            // FKQK is set to "0" whatever payment mode was chosen.
            orderInfo.B2CDhdInfo.FKQK = "0";
            bool erpFlag = this.IsUserErpPosPromotion; 
            // Returns 1 once the stock check passes and -1 on either early failure.
            return 1;
        }
        
        /// <summary>
        /// 预提交订单
        /// </summary>
        /// <param name="jlbh">临时订单号</param>
        /// <param name="rPosPreparePyaInfo">预提交返回信息</param>
        /// <param name="_rMsg">错误信息</param>
        public virtual int PrepareOrderSubmit(ref String jlbh, ref R_PosPreparePayInfo rPosPreparePyaInfo, out String _rMsg)
        {
            // rPosPreparePyaInfo is passed by ref and is only overwritten on the ERP path below;
            // otherwise the caller's value comes back unchanged.
            _rMsg = "";
            
            if (_orderSubmitInfo == null)
            {
                _rMsg = "OrderSubmitInfo为空";
                // Because jlbh is passed by ref here, every failure clears the caller's order
                // number as well as returning -1.
                jlbh = "";
                return -1;
            }

            // The order number is written into the shared submit state before the stock check,
            // which reads it from there.
            _orderSubmitInfo.orderJlbh = jlbh;

            IErpBLL erpBLL = new SuperMarkErpPosBLL();
            // A new ERP object is created per call; a false stock result ends the method with the
            // ERP message in _rMsg.
            if (erpBLL.ErpGetStock(_orderSubmitInfo.orderJlbh, out _rMsg) == false)
            {
                jlbh = "";
                return -1;
            }
            OrderDAL orderDAL = new OrderDAL(SXBJ);

            OrderInfo orderInfo = new OrderInfo();
            // The header is built the same way as in PosCouponCommit, with enum values stored as
            // integer text and optional sections skipped when null.
            orderInfo.crmHyid = _orderSubmitInfo.userInfo.CRMHyid;
            orderInfo.crmHykNo = _orderSubmitInfo.userInfo.Hyk_No;
            orderInfo.B2CDhdInfo = new B2C_DHDInfo();
            orderInfo.B2CDhdInfo.JLBH = _orderSubmitInfo.orderJlbh;
            orderInfo.B2CDhdInfo.BZ = _orderSubmitInfo.BZ;
            orderInfo.B2CDhdInfo.DDLX = ((int)_orderSubmitInfo.enumDdlx).ToString();
            orderInfo.B2CDhdInfo.DDLY = ((int)_orderSubmitInfo.enumDdly).ToString();
            orderInfo.B2CDhdInfo.DHFS = ((int)_orderSubmitInfo.enumDhfs).ToString();
            orderInfo.B2CDhdInfo.DHR = _orderSubmitInfo.userInfo.UserId;
            if (_orderSubmitInfo.consigneeInfo != null)
            {
                orderInfo.B2CDhdInfo.PSQYDM = _orderSubmitInfo.consigneeInfo.consigneeRegion;
                orderInfo.B2CDhdInfo.SHRADDRESS = _orderSubmitInfo.consigneeInfo.consigneeAddress;
            }
            if (_orderSubmitInfo.deliveryInfo != null)
            {
                orderInfo.B2CDhdInfo.PSFS = ((int)_orderSubmitInfo.deliveryInfo.deliveryMode).ToString();
                orderInfo.B2CDhdInfo.PSGS = _orderSubmitInfo.deliveryInfo.expressComany;
            }
            if (_orderSubmitInfo.paymentInfo != null)
            {
                orderInfo.B2CDhdInfo.FKFS = ((int)_orderSubmitInfo.paymentInfo.paymentMode).ToString();
            }
            orderInfo.B2CDhdInfo.FKQK = "0";
            bool erpFlag = false;

            //最终由当前订单是否含有erp单来进行erp和非erp的处理
            if (this.IsUserErpPosPromotion)
            {
                // On the ERP path the header goes to the ERP pre-submit, which fills both the
                // returned pay info and _rMsg.
                erpFlag = erpBLL.PrepareErpOrderSubmit(orderInfo, out rPosPreparePyaInfo, out _rMsg);
                if (!erpFlag)
                {
                    // When ERP pre-submit fails, the order and message are written to the
                    // message-queue log under MSMQERPPrepareOrderSubmit, so the failure is
                    // recorded outside this call.
                    _log.Info("erp预提交订单，写队列", new object[] { orderInfo, _rMsg });
                    bool flag5 = B2CMSMQBLL.InsertMsmqLog(orderInfo, B2CMSMQType.MSMQERPPrepareOrderSubmit, _rMsg);
                    if (!flag5)
                    {
                        // A failed queue write is only logged; it does not change the return
                        // value.
                        _log.Info("Erp预提交订单，写队列失败", new object[] { orderInfo });
                    }
                }
            }
            // Returns 1 whenever the stock check passed, even if the ERP pre-submit or the queue
            // write failed; the caller must inspect _rMsg and the pay info to tell these cases
            // apart.
            return 1;
        }

        public bool XlkPayment(string jlbh, List<XLInfo> xlInfoList,ref string rMsg)
        {
            // A null or empty card list is rejected before any DAL or card call is made.
            if (xlInfoList == null || xlInfoList.Count <= 0)
            {
                rMsg = "支付卡列表不能为空";
                return false;
            }
            XLCardBLL xlCardBLL = new XLCardBLL(); 
            List<CardPaymentInfo> xlkRtnList= null;
            List<CardPaymentInfo> xlkList = new List<CardPaymentInfo>();
            // Each XLInfo becomes one CardPaymentInfo carrying card number, password and amount,
            // in the same order as the input.
            foreach (XLInfo xlInfo in xlInfoList)
            {
                xlkList.Add(new CardPaymentInfo() { CardNo=xlInfo.cardNo,CardPwd=xlInfo.cardPwd, PayMoney=xlInfo.cardAmount});
            }
            DataTable orderTable2 = baseDAL.GetOrderMdTable(jlbh);

            // The shop id is taken from the SKTNO column of the first row of the order's store
            // table. If there is no table or no row, an empty string is passed instead.
            string shopId = orderTable2 != null && orderTable2.Rows.Count > 0 ? orderTable2.Rows[0]["SKTNO"].ToString() : string.Empty;
            
            // rMsg is overwritten by the card service through its out parameter, on success as
            // well as failure.
            bool bRet = xlCardBLL.XLCardPay(jlbh,shopId, xlkList, out xlkRtnList, out rMsg);
            if (!bRet)
            {
                // The logged copies keep only CardNo and PayMoney, so the card passwords in
                // xlkList are left out of the error log; the reply list may be null and is then
                // logged as null.
                _log.Error("星联卡支付失败", jlbh,
                    xlkList.Select(o => new CardPaymentInfo() { CardNo = o.CardNo, PayMoney = o.PayMoney }).ToList(),
                    xlkRtnList == null ? null : xlkRtnList.Select(o => new CardPaymentInfo() { CardNo = o.CardNo, PayMoney = o.PayMoney }).ToList(),
                    rMsg);
            }
            // The result is the card service's result unchanged; nothing is retried or rolled back
            // here.
            return bRet;
        }

        public bool GenTmpOrder(string userId, string crmHyid, string crmHykNo, string crmhykType, string ddly, out string jlbh, out string rMsg)
        {
            jlbh = "";
            bool bRet = false;

            #region 生成临时订单号

            // The DAL creates the temporary order and fills jlbh by ref; rMsg takes the DAL's
            // ErrorMsg even when the call succeeds.
            bRet = baseDAL.GenTmpOrder(userId, ddly, ref jlbh);
            rMsg = baseDAL.ErrorMsg;

            #endregion
            
            // Discount handling runs only after a temporary order was created; otherwise false is
            // returned with the DAL message.
            if (bRet)
            {
                // ddly is compared as text, so only exactly "13" or "0" takes the promotion path;
                // any other value, including a padded one such as "013", goes to the CRM
                // member-discount branch.
                if (ddly == 13.ToString() || ddly == 0.ToString())     //0为电视购物的单据
                {
                    List<ProductDiscount> productDiscountList = new List<ProductDiscount>();
                    // Loads the lines that were just stored for the new temporary order; these are
                    // the lines rewritten below.
                    List<B2C_TMPDHDITEM2Info> hitemInfoList = baseDAL.GetObjectList<B2C_TMPDHDITEM2Info>(new B2C_TMPDHDITEM2Info() { JLBH=jlbh});
                    // Promotion results come from the current web session, so HttpContext.Current
                    // must exist. When the list is missing or empty, the lines stay as stored and
                    // an empty discount list is still written to the session.
                    List<PromotionResultInfo> promotionResultInfoList = HttpContext.Current.Session["__promotionReultInfoList__"] as List<PromotionResultInfo>;

                    if (promotionResultInfoList != null && promotionResultInfoList.Count() > 0)
                    {
                        try
                        {
                            
                            // totalDiscountMoney and tmpDec are reset for every line;
                            // discardProductNumDec is reused as scratch space within a line.
                            decimal totalDiscountMoney = 0;
                            decimal tmpDec = 0;//每个品的折扣总金额
                            decimal discardProductNumDec = 0;//舍去的商品的金额

                            //插入临时订单
                            int inx = 0;
                            // When lineReplaced is true, the original line is not added at the end
                            // of the loop because split or sub-product lines have replaced it.
                            bool lineReplaced = false;
                            List<B2C_TMPDHDITEM2Info> hitemInfoList2 = new List<B2C_TMPDHDITEM2Info>(); ;
                            foreach (B2C_TMPDHDITEM2Info item in hitemInfoList)
                            {
                                lineReplaced = false;
                                totalDiscountMoney =0;
                                tmpDec = 0;

                                #region 处理erp折扣
                                // ERP01 results match on the line index (productInx against INX),
                                // while the POS results below match on product id. SingleOrDefault
                                // throws when two results match, which lands in the catch block.
                                PromotionResultInfo promotionResultInfo = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.ERP01 && o.productInx == item.INX);
                                if (promotionResultInfo != null)
                                {
                                    // Only ERP01 results go into productDiscountList, which later
                                    // becomes the session's discount list.
                                    productDiscountList.Add(new ProductDiscount() { dhditemInx = promotionResultInfo.productInx, zkType = EnumDiscountType.ERP01, discount_bill_id = promotionResultInfo.cxJLBH, rate_discount = promotionResultInfo.disRate, zkjd = promotionResultInfo.zkjd, amount_discount = promotionResultInfo.productDec });

                                    // tmpDec is the ERP discount per unit; for example, productDec
                                    // 10 over promProductNum 4 gives 2.5. A zero unit count throws
                                    // and aborts the whole rewrite.
                                    tmpDec = decimal.Parse(promotionResultInfo.productDec) / decimal.Parse(promotionResultInfo.promProductNum);
                                }

                                #endregion

                                #region pos原价折扣

                                PromotionResultInfo promotionResultInfo3 = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.POS99 && o.productId == item.SP_ID);
                                if (promotionResultInfo3 != null)
                                {
                                    // POS99 and POS01 discounts add to a running total. HTZKJE and
                                    // ZKJE are set from it with two decimals, so 3 then 1.5 gives
                                    // "4.50".
                                    totalDiscountMoney += decimal.Parse(promotionResultInfo3.productDec);
                                    item.HTZKJE = totalDiscountMoney.ToString("F2");
                                    item.ZKJE = item.HTZKJE;
                                }

                                PromotionResultInfo promotionResultInfo4 = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.POS01 && o.productId == item.SP_ID);
                                if (promotionResultInfo4 != null)
                                {
                                    totalDiscountMoney += decimal.Parse(promotionResultInfo4.productDec);
                                    item.HTZKJE = totalDiscountMoney.ToString("F2");
                                    item.ZKJE = item.HTZKJE;
                                }

                                // POS02 is added to the running total here only for lines whose
                                // SHDM is in BhShInfo.BHShList.
                                if (BhShInfo.BHShList.Contains(item.SHDM))
                                {
                                    PromotionResultInfo promotionResultInfo2 = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.POS02 && o.productId == item.SP_ID);
                                    if (promotionResultInfo2 != null)
                                    {
                                        totalDiscountMoney += decimal.Parse(promotionResultInfo2.productDec);
                                        item.HTZKJE = totalDiscountMoney.ToString("F2");
                                        item.ZKJE = item.HTZKJE;
                                    }
                                }
                                #endregion

                                #region pos促销活动

                                // Lines whose SHDM is in CsShInfo.CsShList go through the activity
                                // rules below, which can split one line into several output lines.
                                if (CsShInfo.CsShList.Contains(item.SHDM))
                                {
                                    PromotionResultInfo promotionResultInfo5 = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.POS03 && o.productId == item.SP_ID);
                                    if (promotionResultInfo5 != null)
                                    {
                                        // POS03 adds to the same running total as the POS99 and
                                        // POS01 discounts.
                                        totalDiscountMoney += decimal.Parse(promotionResultInfo5.productDec);
                                        item.HTZKJE = totalDiscountMoney.ToString("F2");
                                        item.ZKJE = item.HTZKJE;
                                    }

                                    #region 满减活动
                                    // Several POS02 results may match here; each one that
                                    // qualifies splits off its own line.
                                    IEnumerable<PromotionResultInfo> promotionResultInfoList1 = promotionResultInfoList.Where(o => o.zkType == EnumDiscountType.POS02 && o.productId == item.SP_ID);
                                    if (promotionResultInfoList1 != null && promotionResultInfoList1.Count() > 0)
                                    {
                                        // sllDec tracks how much of the line's quantity is still
                                        // unassigned as the POS02 results carve parts off.
                                        decimal sllDec = decimal.Parse(item.SPSL);//每个商品拆分出来数量的临时数量
                                        foreach (PromotionResultInfo pro in promotionResultInfoList1)
                                        {
                                            // discardProductNumDec is the ERP share for this part:
                                            // the per-unit ERP discount times the part's
                                            // whole-unit quantity. For example, 2.5 × floor(3) =
                                            // 7.5.
                                            discardProductNumDec = tmpDec * Math.Round(Math.Floor(decimal.Parse(pro.promProductNum)), 0, MidpointRounding.AwayFromZero);
                                            // When the POS02 discount is positive and at least the
                                            // ERP share, the split line uses the POS02 discount.
                                            // Otherwise, if the ERP share is positive, the line
                                            // uses the ERP share. If neither case applies, no line
                                            // is split off and the quantity is not reduced.
                                            if (decimal.Parse(pro.productDec) > 0 && decimal.Parse(pro.productDec) >= discardProductNumDec)
                                            {
                                                sllDec -= decimal.Parse(pro.promProductNum);

                                                B2C_TMPDHDITEM2Info item1 = item.CloneObjInfo();

                                                // Example: CJJ 20, quantity 3, running total 0 and
                                                // productDec 12 give XSJE 60 − 12 = 48. CJJ is then
                                                // reset to 48 / 3 = 16.00. XSJE must be computed
                                                // before CJJ is overwritten, because it uses the
                                                // original unit price.
                                                item1.HTZKJE = (totalDiscountMoney + decimal.Parse(pro.productDec)).ToString("F2");
                                                item1.SPSL = Math.Round(Math.Floor(decimal.Parse(pro.promProductNum)), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                                item1.XSJE = (decimal.Parse(item1.CJJ) * decimal.Parse(item1.SPSL) - decimal.Parse(item1.HTZKJE)).ToString("F2");
                                                item1.ZKJE = item1.HTZKJE;
                                                item1.CJJ = Math.Round(decimal.Parse(item1.XSJE) / decimal.Parse(item1.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item1.INX = inx.ToString();
                                                inx++;
                                                hitemInfoList2.Add(item1);
                                            }
                                            else if (discardProductNumDec > 0)
                                            {
                                                sllDec -= decimal.Parse(pro.promProductNum);
                                                //有舍去金额，需要拆分商品，分运算
                                                B2C_TMPDHDITEM2Info item1 = item.CloneObjInfo();
                                                // Here the ERP share takes the place of the POS02
                                                // discount; the split line is then priced the same
                                                // way as above.
                                                item1.HTZKJE = (totalDiscountMoney + discardProductNumDec).ToString("F2");
                                                item1.SPSL = Math.Round(Math.Floor(decimal.Parse(pro.promProductNum)), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                                item1.XSJE = (decimal.Parse(item1.CJJ) * decimal.Parse(item1.SPSL) - decimal.Parse(item1.HTZKJE)).ToString("F2");
                                                item1.ZKJE = item1.HTZKJE;
                                                item1.CJJ = Math.Round(decimal.Parse(item1.XSJE) / decimal.Parse(item1.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item1.INX = inx.ToString();
                                                inx++;
                                                hitemInfoList2.Add(item1);
                                            }
                                        }

                                        // Leftover quantity stays on the original line. The ERP
                                        // share uses the whole units, but SPSL is then set back to
                                        // the unfloored remainder. For example, 2.5 left gives an
                                        // ERP share of tmpDec × 2 and SPSL "2.5000".
                                        if (sllDec > 0)
                                        {
                                            item.SPSL = Math.Round(Math.Floor(sllDec), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                            discardProductNumDec = tmpDec * decimal.Parse(item.SPSL);
                                            if (discardProductNumDec > 0)
                                            {
                                                //有舍去金额，需要拆分商品，分运算
                                                item.XSJE = (decimal.Parse(item.CJJ) * decimal.Parse(item.SPSL)).ToString("F2");
                                                item.HTZKJE = discardProductNumDec.ToString("F2");
                                                item.ZKJE = discardProductNumDec.ToString("F2");
                                                item.SPSL = sllDec.ToString("F4");

                                            }
                                            else
                                            {
                                                item.XSJE = (decimal.Parse(item.CJJ) * decimal.Parse(item.SPSL)).ToString("F2");
                                                item.HTZKJE = "0";
                                                item.ZKJE = item.HTZKJE;
                                                item.SPSL = sllDec.ToString("F4");
                                            }
                                        }
                                        else
                                        {
                                            // Every unit went to split lines, so the original line
                                            // is not added at the end.
                                            lineReplaced = true;
                                        }
                                    }

                                    #endregion

                                    #region 一免一
                                    // One-free-one splits the line in two. The clone takes
                                    // floor(quantity / 2) units priced with EvenDiscountRate, and
                                    // the original keeps the ceiling half priced with
                                    // OddDiscountRate. For example, a quantity of 5 gives 2 and 3
                                    // units.
                                    PromotionResultInfo promotionResultInfo6 = promotionResultInfoList.SingleOrDefault(o => o.zkType == EnumDiscountType.POS04 && o.productId == item.SP_ID);
                                    if (promotionResultInfo6 != null)
                                    {
                                        B2C_TMPDHDITEM2Info tmpitem1 = item.CloneObjInfo();

                                        // The discount on the clone is units × (1 − rate) × price;
                                        // for example, 2 × (1 − 0.5) × 10 = 10. It is replaced by
                                        // the ERP share of those units when that share is larger.
                                        decimal discardDisPosit = (Math.Floor(decimal.Parse(tmpitem1.SPSL) / 2)) * (1 - decimal.Parse(promotionResultInfo6.EvenDiscountRate)) * decimal.Parse(tmpitem1.CJJ);

                                        #region 处理不是双数
                                        tmpitem1.SPSL = Math.Round(Math.Floor(decimal.Parse(tmpitem1.SPSL) / 2), 0, MidpointRounding.AwayFromZero).ToString("F4");

                                        //处理不是双数
                                        if ((tmpDec) * decimal.Parse(tmpitem1.SPSL) > discardDisPosit)
                                        {
                                            discardDisPosit = (tmpDec) * decimal.Parse(tmpitem1.SPSL);
                                        }
                                        #endregion
                                        // The clone's XSJE is net of both the running total and
                                        // the even-half discount, and its CJJ becomes the net
                                        // price per unit.
                                        tmpitem1.XSJE = (decimal.Parse(tmpitem1.CJJ) * decimal.Parse(tmpitem1.SPSL) - totalDiscountMoney - discardDisPosit).ToString("F2");
                                        tmpitem1.HTZKJE = (totalDiscountMoney + discardDisPosit).ToString("F2");
                                        tmpitem1.ZKJE = tmpitem1.HTZKJE;
                                        tmpitem1.CJJ = Math.Round(decimal.Parse(tmpitem1.XSJE) / decimal.Parse(tmpitem1.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                        tmpitem1.INX = inx.ToString();
                                        inx++;
                                        hitemInfoList2.Add(tmpitem1);

                                        // For the odd half, units × (1 − OddDiscountRate) is
                                        // rounded to two decimals before it is multiplied by the
                                        // unit price.
                                        discardDisPosit = Math.Round(Math.Ceiling(decimal.Parse(item.SPSL) / 2) * (1 - decimal.Parse(promotionResultInfo6.OddDiscountRate)), 2, MidpointRounding.AwayFromZero) * decimal.Parse(item.CJJ);

                                        #region 处理不是双数
                                        item.SPSL = Math.Ceiling(decimal.Parse(item.SPSL) / 2).ToString("F4");
                                        if ((tmpDec) * decimal.Parse(item.SPSL) > discardDisPosit)
                                        {
                                            discardDisPosit = (tmpDec) * decimal.Parse(item.SPSL);
                                        }
                                        #endregion
                                        // The original line keeps a gross XSJE; its net unit price
                                        // is computed from XSJE minus ZKJE.
                                        item.XSJE = (decimal.Parse(item.CJJ) * decimal.Parse(item.SPSL)).ToString("F2");
                                        item.HTZKJE = (totalDiscountMoney + discardDisPosit).ToString("F2");
                                        item.ZKJE = item.HTZKJE;
                                        item.CJJ = Math.Round((decimal.Parse(item.XSJE) - decimal.Parse(item.ZKJE)) / decimal.Parse(item.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                        item.INX = inx.ToString();
                                    }
                                    #endregion

                                    // When promotion type 1013 matches, the line is swapped for
                                    // one line per sub-product and the original line is left out
                                    // of the results.
                                    PromotionResultInfo promotionResultInfo1013 = promotionResultInfoList.SingleOrDefault(o => (int)o.promType == 1013 && o.productId == item.SP_ID);
                                    if (promotionResultInfo1013 != null)
                                    {
                                        decimal sellMoneyDec = 0;
                                        foreach (ProductInfo productInfotmp in promotionResultInfo1013.subProductInfoList)
                                        {
                                            // For a 1013 match, each sub-product becomes its own
                                            // cloned line that points back to the original product
                                            // through DBSP_ID.
                                            sellMoneyDec += (decimal)productInfotmp.SaleCount * productInfotmp.Price;
                                            B2C_TMPDHDITEM2Info itemdb2 = item.CloneObjInfo();
                                            itemdb2.INX = inx.ToString();
                                            inx++;
                                            itemdb2.SP_ID = productInfotmp.Id.ToString();
                                            // The sub-line quantity is the parent quantity times
                                            // the sub-product's SaleCount; for example, 2 × 3 = 6.
                                            // ZKJE and XSJE then come from that quantity with
                                            // Discount and with Price − Discount.
                                            itemdb2.SPSL = (decimal.Parse(item.SPSL) * (decimal)productInfotmp.SaleCount).ToString("F4");
                                            itemdb2.LSDJ = productInfotmp.Price.ToString("F2");
                                            itemdb2.ZKJE = (decimal.Parse(item.SPSL) * (decimal)productInfotmp.SaleCount * productInfotmp.Discount).ToString("F2");
                                            itemdb2.XSJE = (decimal.Parse(item.SPSL) * (decimal)productInfotmp.SaleCount * (productInfotmp.Price - productInfotmp.Discount)).ToString("F2");
                                            itemdb2.DBSP_ID = item.SP_ID;
                                            hitemInfoList2.Add(itemdb2);
                                        }
                                        lineReplaced = true;
                                    }
                                }
                                #endregion

                                if (!lineReplaced)
                                {
                                    // A line that was not replaced is kept. XSJE is reduced by the
                                    // ZKJE set above, and then HTZKJE and ZKJE are recomputed as
                                    // the running total plus the ERP share. For example, 4.50 +
                                    // 2.5 × 2 = "9.50".
                                    item.INX = inx.ToString();
                                    item.XSJE = (decimal.Parse(item.XSJE) - decimal.Parse(item.ZKJE)).ToString("F2");
                                    item.HTZKJE = (totalDiscountMoney + tmpDec * decimal.Parse(item.SPSL)).ToString("F2");
                                    item.ZKJE = item.HTZKJE;
                                    hitemInfoList2.Add(item);
                                    inx++;
                                }
                            }

                            // Output lines are sorted by product id and then by sales amount,
                            // largest first. A bad XSJE string throws here and is caught below.
                            hitemInfoList2 = hitemInfoList2.OrderBy(o => o.SP_ID).ThenByDescending(o => decimal.Parse(o.XSJE)).ToList();

                            // All stored lines for the order are deleted and the rewritten set is
                            // inserted inside one transaction, so the stored lines change as a
                            // whole or not at all.
                            baseDAL.BeginTransaction();

                            baseDAL.DeleteObject<B2C_TMPDHDITEM2Info>(new B2C_TMPDHDITEM2Info() { JLBH = jlbh });
                            inx = 0;
                            foreach (B2C_TMPDHDITEM2Info hitemInfo in hitemInfoList2)
                            {
                                // INX is renumbered from 0 in the sorted order, so the numbers
                                // stored in the database follow the sort rather than the order in
                                // which lines were built.
                                hitemInfo.INX = inx.ToString();
                                baseDAL.InsertObject<B2C_TMPDHDITEM2Info>(hitemInfo);
                                inx++;
                            }

                            //处理单据折扣金额,根据最终插入的商品数据来处理，不能在生成促销前的订单的基础上累加
                            baseDAL.UpdateOrderErpDiscount(jlbh);

                            // If anything in the try block throws, including decimal.Parse on a
                            // bad string or SingleOrDefault finding duplicates, the lines stay as
                            // they were and the method fails before the discount list goes into
                            // the session.
                            baseDAL.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Any failure is logged, the transaction is rolled back, and false is
                            // returned with a fixed message in place of the DAL's message.
                            _log.Error("处理erp折扣失败", ex);
                            baseDAL.AbortTransaction();
                            rMsg = "处理erp折扣失败";
                            return false;
                        }
                    }

                    // The discount list replaces any earlier session value, even when it is empty.
                    HttpContext.Current.Session["productDiscountList"] = productDiscountList;
                }
                else  //处理非电视购物的会员折扣
                {
                    CrmBLL crmBLL = new CrmBLL();
                    // Outside the promotion path, the CRM layer computes the member discounts and
                    // can overwrite rMsg through its ref parameter.
                    List<ProductDiscount> productDiscountList = crmBLL.CalcMemberDiscount(jlbh, crmHyid, crmhykType, ref rMsg);
                    HttpContext.Current.Session["productDiscountList"] = productDiscountList;
                }
            }

            // The result is the outcome of creating the temporary order; the later discount steps
            // only change it through the early false return in the catch block.
            return bRet;
        }
    }
}
