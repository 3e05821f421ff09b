/*
 * Repricing of unpaid orders, post-submit order updates, and return, cancel and refund helpers for
 * a partial order business class. SaveDpOrderWebDis applies front discounts to chosen lines,
 * recalculates promotions in a transaction for two channels, then submits the order to CRM and
 * ERP. A failed submit is queued through B2CMSMQBLL. UpdateDHDInfo writes payment, invoice,
 * consignee and delivery fields, then reads FKQK and DEPTID back in a second update.
 * Set_DHD_ZPZ-style termination in Set_DHD_ZZ picks cancellation or a full refund
 * (RefundOrderAllProducts to SaveRefundOrder) by FKQK, while most other members pass straight
 * through to baseDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using System.Data;
using BrireTo.SysParam;
using BrireTo.Order.Model;
using BrireTo.Order.Model.Enum;

namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL:BaseBLL
    {
        #region 订单管理
        /// <summary>
        /// 修改价格
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="qOrderItemInfoList"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SaveDpOrderWebDis(string jlbh,
                    List<QOrderItemInfo> qOrderItemInfoList, ref string rMsg)
        {
            //订单行对象
            B2C_DHDITEMInfo dhdiInfo = null;

            // rMsg is reset here, and only the early rejections and the ERP-discount failure set
            // it again. The CRM and ERP submit messages go to the _rMsg field instead, so a
            // successful call leaves rMsg empty.
            rMsg = "";
            B2C_DHDInfo orderInfo = this.baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
            // Only an existing order with STATUS "0" and FKQK "0" may be repriced; a missing order
            // gets the same rejection message, and nothing is written.
            if (orderInfo == null || orderInfo.STATUS != "0"
                || orderInfo.FKQK != "0")
            {
                rMsg = "改订单不能修改价格";
                return false;
            }
            // This member record, looked up by the order's DHR, supplies ID and VIPTYPE to the
            // promotion engine and the CRM identifiers for the submit below.
            B2C_HYXXInfo uInfo = this.baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = orderInfo.DHR });
            // All lines of the order are loaded once. The loop below finds each requested line by
            // INX in this list and changes the found objects in place, so both sublists share
            // these instances.
            List<B2C_DHDITEMInfo> iOrderInfoList = this.baseDal.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });

            //特价商品
            List<B2C_DHDITEMInfo> iTJOrderInfoList = new List<B2C_DHDITEMInfo>();
            //非特价
            List<B2C_DHDITEMInfo> iFTJOrderInfoList = new List<B2C_DHDITEMInfo>();

            // Each requested line is sorted by QTZKJE. A value above zero becomes the line's ZKJE,
            // HTZKJE is reset to "0", and the line goes to iFTJOrderInfoList. Zero or below leaves
            // the line unchanged in iTJOrderInfoList. Example: QTZKJE "12.5" gives ZKJE "12.5" and
            // HTZKJE "0"; QTZKJE "0" changes nothing. Order lines not named in qOrderItemInfoList
            // land in neither list.
            foreach (QOrderItemInfo qOrderItemInfo in qOrderItemInfoList)
            {
                //总订单里查找到对应的价格
                dhdiInfo = iOrderInfoList.Find(o => o.INX == qOrderItemInfo.INX);
                // One unknown INX aborts the whole call before any database write.
                if (dhdiInfo == null)
                {
                    rMsg = "未找到相关商品";
                    return false;
                }
                // float.Parse uses the current culture and throws on a null or non-numeric QTZKJE;
                // that exception is not caught in this method.
                if (float.Parse(qOrderItemInfo.QTZKJE) > 0f)
                {
                    dhdiInfo.ZKJE = qOrderItemInfo.QTZKJE;
                    dhdiInfo.HTZKJE = "0";
                    iFTJOrderInfoList.Add(dhdiInfo);
                }
                else
                {
                    iTJOrderInfoList.Add(dhdiInfo);
                }
            }

            // ppInfoList gathers only the member-level promotion results for CRM. It stays empty
            // when the channel test below fails, and CRM then receives an empty list.
            List<ProductDiscount> ppInfoList = new List<ProductDiscount>();

            // Promotion recalculation and the ERP discount rows run only when DDLY is the text of
            // the BF or B2C channel value; other channels go straight to the CRM and ERP submits.
            if (orderInfo.DDLY == ((int)PosChannel.PosChannel_BF).ToString() ||
                orderInfo.DDLY == ((int)PosChannel.PosChannel_B2C).ToString())
            {
                // Each line becomes a promotion input with productAmount = SPSL × LSDJ and no
                // front discount. Example: SPSL "2" and LSDJ "30" give productNum 2, productPrice
                // 30 and productAmount 60.
                List<PromotionProductInfo> Pint = new List<PromotionProductInfo>();
                foreach (B2C_DHDITEMInfo item in iTJOrderInfoList)
                {
                    Pint.Add(new PromotionProductInfo()
                    {
                        orderSubinx = item.SUBINX,
                        productAmount = Decimal.Parse(item.SPSL) * Decimal.Parse(item.LSDJ),
                        productFrontDiscount = 0,
                        productFrontDiscountBillId = "-1",
                        productId = item.SP_ID,
                        productInx = item.INX,
                        productNum = Decimal.Parse(item.SPSL),
                        productPrice = Decimal.Parse(item.LSDJ),
                        SHDM = item.SHDM
                    });

                }
                // Unlike the loop above, these lines pass their new ZKJE as productFrontDiscount
                // and also carry FDBH, so the engine starts from the manual discount.
                foreach (B2C_DHDITEMInfo item in iFTJOrderInfoList)
                {
                    Pint.Add(new PromotionProductInfo()
                    {
                        orderSubinx = item.SUBINX,
                        productAmount = Decimal.Parse(item.SPSL) * Decimal.Parse(item.LSDJ),
                        productFrontDiscount = Decimal.Parse(item.ZKJE),
                        productFrontDiscountBillId = "-1",
                        fdbh = item.FDBH,
                        productId = item.SP_ID,
                        productInx = item.INX,
                        productNum = Decimal.Parse(item.SPSL),
                        productPrice = Decimal.Parse(item.LSDJ),
                        SHDM = item.SHDM
                    });
                }
                // The engine is built from the combined inputs and the member's ID and VIPTYPE.
                // CalcProm must run before GetPromotionReultInfoList reads the results.
                IPromotionBLL pBLL = new PromotionBLL(Pint, uInfo.ID, uInfo.VIPTYPE);
                pBLL.CalcProm();

                List<PromotionResultInfo> PRInfoList = pBLL.GetPromotionReultInfoList();
                // ERP discount rows are deleted and rebuilt inside one transaction; on any failure
                // it is rolled back and the method returns false before the member and ERP submits.
                try
                {
                    baseDAL.BeginTransaction();
                    // The order's existing discount rows are cleared first, so the inserts below
                    // replace earlier results instead of adding to them.
                    baseDAL.del_b2c_dhditem_dis(jlbh);
                    // The manual discounts chosen above are written to their lines by JLBH and INX
                    // inside the same transaction.
                    foreach (B2C_DHDITEMInfo item in iFTJOrderInfoList)
                    {
                        baseDAL.update_b2c_dhditem_qtzk(item.JLBH, item.INX, item.ZKJE);//更新订单行折扣
                    }
                    foreach (PromotionResultInfo pinfo in PRInfoList)
                    {
                        // Discount_PromotionForthRight results are not stored locally. They are
                        // only collected into ppInfoList for the CRM submit.
                        if (pinfo.zkType == EnumDiscountType.Discount_PromotionForthRight)
                        {
                            //商品折扣金额
                            ppInfoList.Add(new ProductDiscount()
                            {
                                amount_discount = pinfo.productDec,
                                dhditemInx = pinfo.productInx,
                                dhditemSubinx = pinfo.orderSubInx,
                                discount_bill_id = pinfo.cxJLBH,
                                rate_discount = pinfo.disRate,
                                zkjd = pinfo.zkjd,
                                zkType = EnumDiscountType.Discount_PromotionForthRight
                            });
                        }

                        // Only these three discount types produce an ERP row and update the line's
                        // ERP discount; results of any other type are skipped here.
                        if (pinfo.zkType == EnumDiscountType.Discount_CustomerBefore
                            || pinfo.zkType == EnumDiscountType.Discount_PromotionWashOutFirst
                            || pinfo.zkType == EnumDiscountType.Discount_PromotionWashOutSecond)
                        {
                            //ERP折扣
                            baseDAL.InsertObject<B2C_DHDITEM_ERPInfo>(new B2C_DHDITEM_ERPInfo()
                            {
                                JLBH = jlbh,
                                INX = pinfo.productInx,
                                SUBINX = pinfo.orderSubInx,
                                ZKDBH = pinfo.cxJLBH,
                                ZKJD = pinfo.zkjd,
                                ZKJE = pinfo.productDec,
                                ZKL = pinfo.disRate,
                                REFNO = pinfo.erp_REFNO,
                                JSLBFAID = pinfo.erp_JSLBFAID,
                                ZKTYPE = ((int)pinfo.zkType).ToString(),
                                FDINX = pinfo.FDINX,
                                ZKSL = pinfo.CANZKSL
                            });

                            // productDec is text parsed with float.Parse. A parse failure throws
                            // into the catch below, which rolls back every write of this
                            // transaction.
                            baseDAL.UpdateOrderItemErpDiscount(jlbh, pinfo.productInx, float.Parse(pinfo.productDec));
                        }
                    }
                    // This runs after all line updates, so the order-level amount is taken from
                    // the rows just written.
                    baseDAL.UpdateOrderErpDiscount(jlbh);//更新订单ERP折扣金额==同步erp折扣金额
                    baseDAL.CommitTransaction();
                }
                catch (Exception ex)
                {
                    _log.Error("处理erp折扣失败", ex);
                    baseDAL.AbortTransaction();
                    rMsg = "处理erp折扣失败";
                    return false;
                }
            }
            //--------------------
            //判断配送方式方式是否可以在线支付
            bool isPaymentOnline = true;

            // Only FKFS "0" clears the online flag; any other value, including null, keeps it
            // true.
            if (orderInfo.FKFS == "0")
            {
                isPaymentOnline = false;
            }

            CrmBLL cB = new CrmBLL();
            CrmOrderSubmitInfo crmOrderSubmitInfo = new CrmOrderSubmitInfo()
            {
                userId = uInfo.ID,
                crmHyid = uInfo.CRMHYID,
                crmHykNo = uInfo.CRMHYK_NO,
                jlbh = jlbh,
                IsPaymentOnLine = isPaymentOnline,
                qwFKfs = "1",
                productMemberDiscountList = ppInfoList
            };
            // A failed CRM submit does not stop the method. The payload is queued as
            // MSMQCRMORDERSUBMIT, and a failed enqueue is only logged.
            bool ret = cB.CrmOrderSubmit(crmOrderSubmitInfo, ref _rMsg);
            if (!ret)
            {
                _log.Info("crm提交订单，写队列", crmOrderSubmitInfo);
                bool insertMsmq = B2CMSMQBLL.InsertMsmqLog(crmOrderSubmitInfo,
                                        B2CMSMQType.MSMQCRMORDERSUBMIT, _rMsg);
                if (!insertMsmq)
                {
                    _log.Info("crm提交订单，写队列失败", crmOrderSubmitInfo);
                }
            }

            ErpBLL eB = new ErpBLL();
            // ret is overwritten here, so the return value reflects only the ERP submit; a CRM
            // failure alone still returns true. On failure JLBH is queued as MSMQERPORDERSUBMIT,
            // and false is returned even when queuing succeeds.
            ret = eB.ErpOrderSubmit(jlbh, true, out _rMsg);
            if (!ret)
            {
                _log.Info("erp提交订单，写队列", jlbh, _rMsg);
                bool insertMsmq = B2CMSMQBLL.InsertMsmqLog(jlbh,
                                    B2CMSMQType.MSMQERPORDERSUBMIT, _rMsg);
                if (!insertMsmq)
                {
                    _log.Info("Erp提交订单，写队列失败", jlbh);
                }
            }

            return ret;
        }
        /// <summary>
        /// 订单提交后信息更新:支付方式，发票，收货人，配送方式，备注,部门id以及付款情况
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="orderSubmInfo"></param>
        /// <returns></returns>
        public bool UpdateDHDInfo(string jlbh, OrderSubmitInfo orderSubmInfo, ref string fkqk)
        {
            // Rejected input returns false before any write and leaves fkqk untouched.
            if (string.IsNullOrEmpty(jlbh) || orderSubmInfo == null)
            {
                return false;
            }
            _log.Info("更新b2c_dhd:支付方式，发票，收货人，配送方式，备注,部门id以及付款情况--UpdateDHDInfo", jlbh);
            // dhdInfo starts with only JLBH set. Each section below fills its fields only when its
            // part of orderSubmInfo is present.
            bool ret = true;
            //支付-发票-配送方式-送货人-备注
            B2C_DHDInfo dhdInfo = new B2C_DHDInfo()
            {
                JLBH = jlbh
            };
            //支票保存
            B2C_DHD_ZPInfo dhd_zp_info = null;
            //发票
            B2C_DHDFPJLInfo dhdfpjlInfo = null;
            //支付信息
            if (orderSubmInfo.paymentInfo != null)
            {
                // paymentMode is stored as its integer text. The cheque record exists only with
                // payment info; otherwise dhd_zp_info stays null and is still handed to
                // SaveB2C_DHD_PZInfo later.
                dhdInfo.FKFS = ((int)orderSubmInfo.paymentInfo.paymentMode).ToString();
                dhdInfo.HDFKFS = orderSubmInfo.paymentInfo.wishPaymentMode;
                dhd_zp_info = new B2C_DHD_ZPInfo();
                dhd_zp_info.JLBH = jlbh;
                dhd_zp_info.PJBH = orderSubmInfo.paymentInfo.paymentBillNo;
            }
            //发票信息
            if (orderSubmInfo.invoiceInfo != null
                && ((int)(orderSubmInfo.invoiceInfo.invoiceFlag)).ToString() == "1")
            {
                // An invoice record is built only when invoiceFlag's integer value is 1. Otherwise
                // FP_STATUS becomes "0" and dhdfpjlInfo stays null for the later save.
                dhdInfo.FP_STATUS = "1";
                dhdfpjlInfo = new B2C_DHDFPJLInfo();
                dhdfpjlInfo.JLBH = jlbh;
                dhdfpjlInfo.FPTYPE = ((int)orderSubmInfo.invoiceInfo.
                    invoiceType).ToString();
                dhdfpjlInfo.FPLX = ((int)orderSubmInfo.
                    invoiceInfo.invoiceLx).ToString();
                dhdfpjlInfo.FPTT = orderSubmInfo.invoiceInfo.invoiceTitle;
                dhdfpjlInfo.FPNR = orderSubmInfo.invoiceInfo.invoiceContent;

                dhdfpjlInfo.Z_NSRSBH = orderSubmInfo.invoiceInfo.invoice_nsrsbh;
                dhdfpjlInfo.Z_KHYH = orderSubmInfo.invoiceInfo.invoice_khyh;
                dhdfpjlInfo.Z_YHZH = orderSubmInfo.invoiceInfo.invoice_yhzh;
                dhdfpjlInfo.Z_ZCDC = orderSubmInfo.invoiceInfo.invoice_zcdc;
                dhdfpjlInfo.Z_ZCDH = orderSubmInfo.invoiceInfo.invoice_zcdh;
                //默认发票信息为有效
                dhdfpjlInfo.STATUS = "0";
            }
            else
            {
                dhdInfo.FP_STATUS = "0";
            }
            //收货人
            if (orderSubmInfo.consigneeInfo != null)
            {
                // deliveryInfo is read here whenever consigneeInfo exists. For non-Express
                // delivery, name and mobile come from userInfo and no address is set. For Express,
                // all consignee fields come from consigneeInfo. The ID number always comes from
                // consigneeInfo.
                if (orderSubmInfo.deliveryInfo.deliveryMode != SysParam.DeliveryMode.Express)
                {
                    dhdInfo.SHRMPHONE = orderSubmInfo.userInfo.Mphone;
                    dhdInfo.SHRMC = orderSubmInfo.userInfo.Send_name;
                    dhdInfo.SFZHM = orderSubmInfo.consigneeInfo.consigneeSfzhm;//保存收货人身份证信息
                }
                else
                {
                    dhdInfo.SHRMC = orderSubmInfo.consigneeInfo.consigneeName;
                    dhdInfo.SHRMPHONE = orderSubmInfo.consigneeInfo.consigneeMPhone;
                    dhdInfo.SHRADDRESS = orderSubmInfo.consigneeInfo.consigneeAddress;
                    dhdInfo.SHRPOST = orderSubmInfo.consigneeInfo.consigneePost;
                    dhdInfo.SHRPHONE = orderSubmInfo.consigneeInfo.consigneePhone;
                    dhdInfo.SFZHM = orderSubmInfo.consigneeInfo.consigneeSfzhm;//保存收货人身份证信息
                }

            }
            //送货时间标志
            if (orderSubmInfo.deliveryInfo != null)
            {
                // receiveTime is stored as its integer text. PSGS gets expressComany only for
                // Express delivery and "-1" for every other mode.
                dhdInfo.XWSHRQ = ((int)orderSubmInfo.deliveryInfo.receiveTime).ToString();
                dhdInfo.PSGS = orderSubmInfo.deliveryInfo.deliveryMode == SysParam.DeliveryMode.Express
                                ? orderSubmInfo.deliveryInfo.expressComany : "-1";

                dhdInfo.ZTDD = orderSubmInfo.deliveryInfo.peiSongZiTiMenDian;
            }
            // BZ is assigned even when it is null.
            dhdInfo.BZ = orderSubmInfo.BZ;
            try
            {
                // Any exception from the updates or saves below is logged and swallowed. ret keeps
                // its last value, so a throw after a successful first update still returns true.
                ret = baseDAL.UpdateB2C_DHD(dhdInfo);

                if (ret)
                {
                    // A second record carries only DEPTID and FKQK read back from the database.
                    // fkqk is handed out to the caller, and FKRQ is stamped with local time as
                    // text only when FKQK is "1". If the first update fails, none of this runs and
                    // fkqk keeps its incoming value.
                    B2C_DHDInfo dInfo = new B2C_DHDInfo();
                    dInfo.JLBH = jlbh;
                    dInfo.DEPTID = baseDAL.GetB2C_DHDDeptId(jlbh);
                    dInfo.FKQK = baseDAL.GetB2C_DHDFKQK(jlbh);//更新完主单后，才可以取
                    fkqk = dInfo.FKQK;
                    if (fkqk == "1")
                    {
                        dInfo.FKRQ = DateTime.Now.ToString();
                    }
                    // ret now reflects this second update. The cheque and invoice saves run
                    // whatever it returns, and their results only decide what is logged.
                    ret = baseDAL.UpdateB2C_DHD(dInfo);
                    //支票保存
                    if (baseDAL.SaveB2C_DHD_PZInfo(dhd_zp_info))
                    {
                        _log.Info("订单支票保存成功--UpdateDHDInfo");
                    }
                    //发票保存
                    if (baseDAL.SaveB2C_DHDFPJLInfo(dhdfpjlInfo, true))
                    {
                        _log.Info("订单发票保存成功--UpdateDHDInfo");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("订单提交后信息更新--UpdateDHDInfo", jlbh, ex);
            }

            return ret;

        }

        /// <summary>
        /// 保存退货凭证
        /// </summary>
        /// <param name="thpzlist">凭证列表</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Save_THPZ(List<B2C_DHD_THPZInfo> thpzlist, ref string rMsg)
        {
            // On an exception the message goes to rMsg and false is returned; otherwise the data
            // layer's result passes through.
            rMsg = "";
            try
            {
                return baseDAL.Save_THPZ(thpzlist);
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Every character must satisfy Char.IsDigit, which accepts any Unicode decimal digit, not
        /// just ASCII. An empty string returns true, and a null string throws.
        /// </summary>
        private bool CheckNumber(string num)
        {
            int j;
            for (j = 0; j < num.Length; j++)
            {
                if (!Char.IsDigit(num[j]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 获取退单申请单信息(查找特定的主单信息)
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public Appl_ReturnOrderInfo GetApplicationReturnOrderInfo(string jlbh)
        {
            // Only the first row is read, and a table with no rows throws at Rows[0]. Every column
            // is copied as text, so a DBNull value becomes an empty string.
            Appl_ReturnOrderInfo ret = new Appl_ReturnOrderInfo();
            DataTable dtDhd = baseDAL.Get_dhd(jlbh);
            ret.JLBH = dtDhd.Rows[0]["JLBH"].ToString();
            ret.DHR = dtDhd.Rows[0]["DHR"].ToString();
            ret.DHRMC = dtDhd.Rows[0]["DHRMC"].ToString();
            ret.DHRQ = dtDhd.Rows[0]["DHRQ"].ToString();
            ret.DHSL = dtDhd.Rows[0]["DHSL"].ToString();
            ret.FKFS = dtDhd.Rows[0]["FKFS"].ToString();
            ret.SHRADDRESS = dtDhd.Rows[0]["SHRADDRESS"].ToString();
            ret.SHRMC = dtDhd.Rows[0]["SHRMC"].ToString();
            ret.SHRMPHONE = dtDhd.Rows[0]["SHRMPHONE"].ToString();
            ret.SHRPHONE = dtDhd.Rows[0]["SHRPHONE"].ToString();
            ret.SHRPOST = dtDhd.Rows[0]["SHRPOST"].ToString();
            ret.STATUS = dtDhd.Rows[0]["STATUS"].ToString();
            return ret;
        }
        /// <summary>
        /// 查询主单下的所有团券订单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetApplicationReturnTgqInfo(string jlbh)
        {
            DataTable ret = baseDAL.Get_Appl_ReturnAllTuanQuan(jlbh);
            return ret;
        }

        public void UpdateOldThsl(string oldjlbh, string jlbh)
        {
            baseDAL.UpdateOldThsl(oldjlbh, jlbh);
        }

        public int insertB2C_DHD(B2C_DHDInfo info)
        {
            return baseDAL.InsertB2C_DHD(info);
        }

        public int InsertB2C_DHDItem(B2C_DHDITEMInfo info)
        {
            return baseDAL.InsertB2C_DHDItem(info);
        }
        /// <summary>
        /// 保存订单明细到crm
        /// </summary>
        /// <param name="info"></param>
        public int InsertB2C_DHDItem_CRM(B2C_DHDITEM_CRMInfo info)
        {
            // A null or empty JLBH returns 0 without inserting; a null info throws here.
            if (!string.IsNullOrEmpty(info.JLBH))
            {
                return baseDAL.InsertB2C_DHDItem_CRM(info);
            }
            return 0;
        }
        public B2C_DHDITEMInfo GetOrderItem(string jlbh, string inx)
        {
            return baseDAL.GetOrderItem(jlbh, inx);
        }

        /// <summary>
        /// 单据终止,调用过程进行订单行折扣总额更新
        /// </summary>
        /// <param name="thdbh"></param>
        /// <param name="rMsg"></param>
        public void UpdateThdItemZkje(string thdbh, out string rMsg)
        {
            // rMsg is the only output the caller receives. It is cleared first, then set by the
            // data-layer call that runs the procedure for thdbh.
            Proc_B2CUPDATETHDITEMZKJEInfo p = new Proc_B2CUPDATETHDITEMZKJEInfo();
            p.V_THDBH = thdbh;
            p.V_YHMSG = "";
            p.V_ERRORMSG = "";
            rMsg = "";
            //调用过程
            p = baseDAL.UpdateThdItemZkje(p, out rMsg);
        }

        /// <summary>
        /// 退款：调用过程进行退货单信息计算
        /// </summary>
        /// <param name="thdbh"></param>
        public void Proc_B2CProcTHDHD(string thdbh,string qmqje,out string rMsg)
        {
            // qmqje is passed to the procedure unchanged as text in V_QMQJE, alongside the return
            // number in V_JLBH.
            Proc_B2CPROCTHDHDInfo entity = new Proc_B2CPROCTHDHDInfo();
            entity.V_JLBH = thdbh;
            entity.V_QMQJE = qmqje;
            entity.V_YHMSG = "";
            entity.V_ERRORMSG = "";
            rMsg = "";
            entity = baseDAL.Proc_B2CProcTHDHD(entity, out rMsg);
        }
        /// <summary>
        /// 退款：调用过程进行退货单信息计算
        /// </summary>
        /// <param name="thdbh"></param>

        public void Proc_B2CProcCxdTH(string thdbh, out string rMsg)
        {
            // Same pattern as Proc_B2CProcTHDHD but without an amount; only rMsg reaches the
            // caller.
            Proc_B2CPROCCXD_THInfo entity = new Proc_B2CPROCCXD_THInfo();
            entity.V_JLBH = thdbh;
            entity.V_YHMSG = "";
            entity.V_ERRORMSG = "";
            rMsg = "";
            entity = baseDAL.Proc_B2CProcCXDTH(entity, out rMsg);
        }
        /// <summary>
        /// 团券部分取消,更新团单的销售数量
        /// </summary>
        /// <param name="dhdInfo"></param>
        /// <param name="tgjlbh"></param>
        /// <returns></returns>
        public int Set_TgDDXSSL(B2C_DHDInfo dhdInfo, string tgjlbh)
        {
            return baseDAL.Set_TgDDXSSL(dhdInfo, tgjlbh);
        }
        /// <summary>
        /// 得到退货凭证
        /// </summary>
        /// <param name="jlbh">退货单编号</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public List<B2C_DHD_THPZInfo> Get_THPZ(string jlbh, ref string rMsg)
        {
            // On an exception this returns null, not an empty list, with the message in rMsg.
            rMsg = "";
            try
            {
                return baseDAL.Get_THPZ(jlbh);
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 退货判断接口，确认能否退货
        /// </summary>
        /// <param name="dhdbh">订单编号</param>
        /// <returns></returns>
        public bool CanReturn(string dhdbh, ref string msg)
        {
            // The result and side effects are identical to CanCancel, including the ZFJQ call.
            return CanCancel(dhdbh, ref msg);
        }
        /// <summary>
        /// 判断能否终止订单
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CanCancel(string dhdbh, ref string msg)
        {
            // An empty number counts as cancellable and returns true with no lookup and no ZFJQ
            // call.
            if (string.IsNullOrEmpty(dhdbh))
            {
                return true;
            }
            // If the order found by this JLBH has a non-empty DHDBH, that number replaces the
            // input, and both the check and ZFJQ act on it. SelectB2C_DHD is queried up to three
            // times.
            string newDhdbh = dhdbh;
            B2C_DHDInfo d = new B2C_DHDInfo();
            d.JLBH = dhdbh;
            if (SelectB2C_DHD(d).Length > 0 && !String.IsNullOrEmpty(SelectB2C_DHD(d)[0].DHDBH))
            {
                newDhdbh = SelectB2C_DHD(d)[0].DHDBH;
            }
            // newDhdbh is never empty at this point, and CanReturnOrderByJQ rejects only empty
            // input, so ret is true and ZFJQ runs. ZFJQ's own result is not checked; it can only
            // change msg.
            bool ret = CanReturnOrderByJQ(newDhdbh, ref msg);
            if (ret)
            {
                //拆分单终止总单的时候也终止交单
                ZFJQ(newDhdbh, ref msg);
            }
            return ret;

        }
        /// <summary>
        /// 检查订单能否退换货
        /// </summary>
        /// <param name="dhdbh">订单编号</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CanReturnOrderByJQ(string dhdbh, ref string msg)
        {
            // msg is always cleared. The only rejection is an empty number, and every other value
            // returns true.
            msg = "";
            bool ret = true;
            if (string.IsNullOrEmpty(dhdbh))
            {
                return false;
            }

            return ret;
        }

        /// <summary>
        /// 检查退货数量  --一个总单最多两次退货，也就是说一个总单会有最多两个退货单
        /// </summary>
        public DataTable Get_DHDkthsl(string Jlbh, Dictionary<string, string> inxList)
        {
            return baseDAL.Get_DHDkthsl(Jlbh, inxList);
        }

        /// <summary>
        /// 得到退货确认信息
        /// </summary>
        /// <param name="Jlbh">订单编号</param>
        /// <param name="SelSp">商品inx，sub对儿</param>
        public DataTable Get_DHDTkqr(string Jlbh, string[] SelSp)
        {
            return baseDAL.Get_DHDTkqr(Jlbh, SelSp);
        }

        public bool Set_DHD_ZZ(string jlbh, BrireTo.Order.Model.XTCZYInfo CurrentUsr, bool  isht, string companyCode,ref string msg)
        {
            //终止条件
            B2C_DHDInfo d = new B2C_DHDInfo(); d.JLBH = jlbh;
            // Indexing the first match throws when no order has this jlbh.
            d = SelectB2C_DHD(d)[0];
            // QHBJ "2" blocks termination before FKQK is examined.
            if (d.QHBJ == "2")
            {
                msg = "已产生退单的订单只能退货";
                return false;
            }
            // FKQK "0" cancels the order and, on success, falls through to the checks below, which
            // cannot match, so it returns true. FKQK "1" returns the full-refund result directly.
            // "2" or "3" is rejected, and any other value returns true with no action.
            if (d.FKQK == "0")
            {
                if (!cancledhd(jlbh, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, isht, ref msg))
                {
                    return false;
                }
            }
            else if (d.FKQK == "1")
            {
                // The full refund uses SXBJ as thfs and empty psfs and thyy; rMsg is the shared
                // msg.
                if (RefundOrderAllProducts(jlbh, SXBJ, "", "", isht, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, companyCode, ref msg))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (d.FKQK == "2" || d.FKQK == "3")
            {
                msg = "此订单已产生退单,不允许终止";
                _log.Error("订单终止", jlbh, CurrentUsr, isht, msg, "此订单已产生退单,不允许终止fkqk = (2,3)");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 退订单里所有物品().
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="thfs"></param>
        /// <param name="psfs"></param>
        /// <param name="thyy"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool RefundOrderAllProducts(string jlbh, string thfs, string psfs, string thyy, bool isHtRequest, string userId, string userName, string companyCode, ref string rMsg)
        {
            // The refund number is drawn from the sequence before the lines are checked, so it is
            // consumed even when the method returns early.
            string tuihId = GetOrderNumber().ToString();//从sequence生成订单流水号
            List<RefundOrderProductInfo> rlist = new List<RefundOrderProductInfo>();
            List<B2C_DHDITEMInfo> l = this.baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo()
            {
                JLBH = jlbh
            });
            if (l == null || l.Count <= 0)
            {
                rMsg = "未找到原单商品";
                return false;
            }
            // Every line is refunded in full: THSL is the line's SPSL, so a line with INX 1 and
            // SPSL "3" becomes a refund of 3 for INX 1.
            foreach (B2C_DHDITEMInfo info in l)
            {
                rlist.Add(new RefundOrderProductInfo()
                {
                    dhditemInx = info.INX,
                    dhditemSubinx = info.SUBINX,
                    THSL = info.SPSL,
                    xsmsp_id = info.SP_ID
                });
            }

            // The refund is saved under tuihId with the fixed true and null arguments shown; its
            // result and rMsg pass straight through to the caller.
            if (SaveRefundOrder(tuihId, jlbh, thfs, psfs, thyy, isHtRequest, true, userId,
                userName, rlist, null, companyCode, ref rMsg))
            {
                return true;
            }
            return false;
        }

        private bool IsOrderQx(string ryid, string jlbh)
        { 
            // This passes straight through to the data layer with the same ryid and jlbh.
            return baseDal.IsOrderQx(ryid,jlbh);
        } 
        #endregion
    }
}
