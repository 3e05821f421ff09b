/*
 * Submits a customer order. It checks ERP stock, writes the order header through OrderDAL, then
 * applies an optional free-shipping coupon and records the opening status. When
 * IsUserErpPosPromotion is false it runs the in-house promotion engine on the saved rows, rewrites
 * them and their discount records, handles card and points payment, and sends the order to CRM.
 * When it is true it skips all of that and submits the ERP split orders or commits coupons through
 * the same ERP object instead. _orderSubmitInfo must be filled before the call, and each stage
 * reads and updates that shared object.
 */
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.SysParam;
using Erplib;
using PaymentLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BrireTo.XLlib;
using b2cVip = BrireTo.Order.Model;
using System.Configuration;
using System.Data;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 订单处理BLL层
    /// </summary>
    public partial class AOrderBLL:BaseBLL
    {
        /// <summary>
        /// 订单提交
        /// </summary>
        /// <param name="jlbh">订单号</param>
        /// <param name="_rMsg">返回信息</param>
        /// <returns>操作结果</returns>
        public virtual int OrderSubmit(ref string jlbh, out string _rMsg)
        {
            // _rMsg starts empty so a caller sees an empty message when nothing sets it. Each
            // failing check below puts its reason in _rMsg and returns -1.
            _rMsg = "";
            // _orderSubmitInfo is a field of the class, so the caller must fill it before calling.
            // Without it there is no user, consignee or payment data, so the method clears jlbh
            // and stops here.
            if (_orderSubmitInfo == null)
            {
                _rMsg = "OrderSubmitInfo为空";
                jlbh = "";
                return -1;
            }
            // The number passed in may be empty. In that case orderJlbh stays empty until the DAL
            // creates the order number, and it is filled after that.
            _orderSubmitInfo.orderJlbh = jlbh;
            // This one ERP object serves the stock check here and, in the ERP branch near the end,
            // the split-order submit and the coupon commit.
            IErpBLL erpBLL = new SuperMarkErpPosBLL();

            // The ERP stock check must pass before anything is written. If it fails, _rMsg carries
            // its message, jlbh is cleared, and no order rows exist yet.
            if (!erpBLL.ErpGetStock(_orderSubmitInfo.orderJlbh,out _rMsg))
            {
                jlbh = "";
                return -1;
            }

            // The DAL takes the SXBJ value from the base class, and B2COrderSubmit uses it below
            // to create the order.
            OrderDAL orderDAL = new OrderDAL(SXBJ);
            var orderInfo = new OrderInfo();
            orderInfo.crmHyid = _orderSubmitInfo.userInfo.CRMHyid;
            orderInfo.crmHykNo = _orderSubmitInfo.userInfo.Hyk_No;
            orderInfo.B2CDhdInfo = new B2C_DHDInfo();
            orderInfo.B2CDhdInfo.JLBH = _orderSubmitInfo.orderJlbh;
            orderInfo.B2CDhdInfo.BZ = _orderSubmitInfo.BZ;
            // Enum members are stored as their integer value written as text. For example, an enum
            // value of 2 becomes "2" in DDLX, DDLY or DHFS.
            orderInfo.B2CDhdInfo.DDLX = ((int)_orderSubmitInfo.enumDdlx).ToString();
            orderInfo.B2CDhdInfo.DDLY = ((int)_orderSubmitInfo.enumDdly).ToString();
            orderInfo.B2CDhdInfo.DHFS = ((int)_orderSubmitInfo.enumDhfs).ToString();
            orderInfo.B2CDhdInfo.DHR = _orderSubmitInfo.userInfo.UserId;
            
            //收货人地址信息
            if (_orderSubmitInfo.consigneeInfo != null)
            {
                orderInfo.B2CDhdInfo.PSQYDM = _orderSubmitInfo.consigneeInfo.consigneeRegion;//所在地区 如520100
                orderInfo.B2CDhdInfo.SHRADDRESS = _orderSubmitInfo.consigneeInfo.consigneeAddress;
            }
            //处理配送信息
            if (_orderSubmitInfo.deliveryInfo != null)
            {
                // The delivery mode is stored as its integer as text. The "0" check below depends
                // on this conversion.
                orderInfo.B2CDhdInfo.PSFS = ((int)_orderSubmitInfo.deliveryInfo.deliveryMode).ToString();
                orderInfo.B2CDhdInfo.PSGS = _orderSubmitInfo.deliveryInfo.expressComany;
            }
            //处理支付信息
            if (_orderSubmitInfo.paymentInfo != null)
            {
                // FKFS is only set when payment info exists. The CRM step later treats FKFS "0" as
                // not paid online.
                orderInfo.B2CDhdInfo.FKFS = ((int)_orderSubmitInfo.paymentInfo.paymentMode).ToString();
            }
            // The header starts with FKQK "0". In the ERP coupon branch near the end, FKQK is read
            // back from the database and written again.
            orderInfo.B2CDhdInfo.FKQK = "0";

            // Delivery mode "0" needs a full region code and an address. A six-character code such
            // as 520100 passes the length test, while a shorter code or an empty address stops the
            // order with -1.
            if (orderInfo.B2CDhdInfo.PSFS == "0")
            {
                if (orderInfo.B2CDhdInfo.PSQYDM.Length < 6 || String.IsNullOrEmpty(orderInfo.B2CDhdInfo.SHRADDRESS))
                {
                    _rMsg = "请输入配送地址";
                    jlbh = "";
                    return -1;
                }
            }
            bool flg = false;
            // B2COrderSubmit writes the order and sets jlbh through its out parameter. From here
            // on jlbh holds the stored order number, whatever the caller passed in.
            flg = orderDAL.B2COrderSubmit(orderInfo, out jlbh);

            if (!flg)
            {
                // On this failure jlbh is not cleared as in the earlier checks. It keeps whatever
                // the DAL wrote to it, and _rMsg takes the DAL's ErrorMsg.
                _log.Info("订单生成失败", orderInfo);
                _rMsg = orderDAL.ErrorMsg;
                return -1;
            }
            else    //订单生成成功
            {
                // When no number was supplied, orderJlbh takes the new one. Later steps use
                // orderJlbh and jlbh in turn, so both must name the same order.
                if (string.IsNullOrEmpty(_orderSubmitInfo.orderJlbh))
                {
                    _orderSubmitInfo.orderJlbh = jlbh;
                }

                #region 使用免邮券
                // The coupon check and the shipping-fee update run in one transaction on baseDAL,
                // so either both are stored or neither is.
                if (_orderSubmitInfo.paymentInfo != null && !string.IsNullOrEmpty(_orderSubmitInfo.paymentInfo.myqCode))
                {
                    try
                    {
                        this.baseDAL.BeginTransaction();
                        MTgVerifyBLL myqBLL = new MTgVerifyBLL();
                        // A failed coupon check rolls back and returns -1 with the check's message
                        // in _rMsg. The order header written above stays in the database.
                        if (!myqBLL.TuanMyqVerify(_orderSubmitInfo.paymentInfo.myqCode, ref _rMsg))
                        {
                            this.baseDAL.AbortTransaction();
                            return -1;
                        }
                        string strMemo = "使用免邮券,券号(" + _orderSubmitInfo.paymentInfo.myqCode + ")";
                        // The update is keyed by orderJlbh and gets a memo that holds the coupon
                        // code. It runs only after TuanMyqVerify has accepted the code.
                        baseDAL.UpdateB2C_DHD_PSJE_MYQ(_orderSubmitInfo.orderJlbh, strMemo);
                        this.baseDAL.CommitTransaction();
                    }
                    catch (Exception ee)
                    {
                        // If an exception happens, the transaction is rolled back and logged, and
                        // submission goes on without the coupon. Only a rejected code returns -1.
                        this.baseDAL.AbortTransaction();
                        _log.Error("使用免邮券失败", ee);
                    }
                }
                #endregion

                #region 插入订单状态表
                // Opening status row: STEP "0", FLAG "1", status OrderStart. OrderHandle receives
                // the WaitDeliver action code as text. It may also write into _rMsg, which is not
                // checked here.
                B2C_DHDZTInfo b2CDhdzt = new B2C_DHDZTInfo();
                b2CDhdzt.JLBH = jlbh;
                b2CDhdzt.CZR = _orderSubmitInfo.dhr;
                b2CDhdzt.CZRMC = _orderSubmitInfo.dhrMc;
                b2CDhdzt.STEP = "0";
                b2CDhdzt.FLAG = "1";
                b2CDhdzt.STATUS = ((int)BllEnumDef.EnumOrderStatus.OrderStart).ToString();
                this.baseDAL.OrderHandle(b2CDhdzt, ref _rMsg, ((int)BllEnumDef.EnumOrderAction.WaitDeliver).ToString());
                #endregion
                
                _log.Info("订单生成成功", jlbh);

                #region 〔处理erp折扣〕

                // When IsUserErpPosPromotion is false, this in-house promotion, payment and CRM
                // block runs. When it is true, the ERP submit block further down runs instead. The
                // two paths exclude each other.
                if (!IsUserErpPosPromotion)
                {
                    #region 〔自建积分，处理erp折扣〕
                    // The promotion rewrite of the rows runs only for orders whose source is
                    // EnumOrderDdly.积分订单 or 微信. Other sources go straight on to card payment and
                    // CRM.
                    if (_orderSubmitInfo.enumDdly == EnumOrderDdly.积分订单 || _orderSubmitInfo.enumDdly == EnumOrderDdly.微信)
                    {
                        List<PromotionProductInfo> productList = new List<PromotionProductInfo>();
                        // Reloads, by order number, the rows that B2COrderSubmit just wrote. They
                        // are both the input to the promotion engine and the rows that get
                        // rewritten.
                        List<B2C_DHDITEMInfo> dhdItemList = this.baseDal.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });

                        //促销处理过程参数对象
                        foreach (var dhdItem in dhdItemList)
                        {
                            // Each row becomes one promotion input. The front discount is ZKJE
                            // minus HTZKJE, so ZKJE 5.00 with HTZKJE 2.00 passes 3.00.
                            // decimal.Parse throws on a row value that is not numeric.
                            productList.Add(new PromotionProductInfo
                            {
                                orderSubinx = dhdItem.SUBINX,//行号
                                productAmount = decimal.Parse(dhdItem.XSJE), //商品金额
                                productFrontDiscount = decimal.Parse(dhdItem.ZKJE) - decimal.Parse(dhdItem.HTZKJE),//商品前折扣
                                productFrontDiscountBillId = "-1", //非促销时无票据号，给默认值
                                fdbh = dhdItem.FDBH,//分店代号
                                productId = dhdItem.SP_ID,//商品代码
                                productInx = dhdItem.INX,//订单内行号
                                productNum = decimal.Parse(dhdItem.SPSL),//商品数量
                                productPrice = decimal.Parse(dhdItem.LSDJ),//商品零售价
                                SHDM = dhdItem.SHDM,//送货代码  0是正常销售 1是赠品
                            });
                        }
                        //执行促销
                        IPromotionBLL erpPromotionBLL = new PromotionBLL(productList, _orderSubmitInfo.userInfo.UserId, _orderSubmitInfo.userInfo.VipType);
                        // CalcProm must run before GetPromotionReultInfoList, because the result
                        // list is read from the calculated state.
                        erpPromotionBLL.CalcProm();//处理完的促销信息
                        var promResultInfoList = erpPromotionBLL.GetPromotionReultInfoList();
                        #region 〔更新订单项目折扣信息 〕
                        //清空历史折扣记录
                        if (_orderSubmitInfo.productDiscountList != null)
                        {
                            // The discount list is emptied so that only the entries built in this
                            // pass are later handed to CRM.
                            _orderSubmitInfo.productDiscountList.Clear();
                        }
                        #endregion
                        try
                        {
                            // num is the quantity not yet split off a row, dje is the discount
                            // summed for the current row, dSum2 is scratch, and dprice is the
                            // single-item discount per unit. inx is a temporary row id: it starts
                            // at -1, goes down by one for each row emitted, and is shared by all
                            // rows.
                            decimal num = 0;
                            decimal dje = 0;
                            decimal dSum2 = 0;
                            decimal dprice = 0;
                            int inx = -1;
                            bool isHandle = false;

                            #region 〔处理折扣信息〕
                            // These three buffers hold the rewritten rows, their ERP discount
                            // records and the parent rows of gift splits. Nothing is stored until
                            // the transaction further down.
                            List<B2C_DHDITEMInfo> dhdItemList_new = new List<B2C_DHDITEMInfo>();
                            List<B2C_DHDITEM_ERPInfo> dhdItemErpList = new List<B2C_DHDITEM_ERPInfo>();
                            List<B2C_DHDITEM_ERP_SPInfo> dhdItemErpSpList = new List<B2C_DHDITEM_ERP_SPInfo>();
                            foreach (var dhdItem in dhdItemList)
                            {
                                // dje, dprice and isHandle are reset for each row, so one row's
                                // discounts never carry into the next. inx is not reset, so
                                // temporary ids stay unique across the order.
                                isHandle = false;
                                dje = 0;
                                dprice = 0;
                                ProductDiscount discountInfo = null;
                                //处理单品折扣
                                var ppInfo = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.单品折扣 && o.productInx == dhdItem.INX);
                                if (ppInfo != null)
                                {
                                    // dprice is the single-item discount per unit. For example,
                                    // productDec 6.00 over promProductNum 3 gives 2.00, and the
                                    // nth-item and even/odd logic below compare against it.
                                    dprice = decimal.Parse(ppInfo.productDec) / decimal.Parse(ppInfo.promProductNum);
                                    // dhditemInx takes the current temporary inx. That is the id
                                    // the next row emitted for this item will get, so the
                                    // renumbering loop can find this entry again.
                                    discountInfo = new ProductDiscount
                                    {
                                        amount_discount = ppInfo.productDec, //折扣金额
                                        dhditemInx = inx.ToString(), //订单项目Inx
                                        dhditemSubinx = ppInfo.orderSubInx, //订单项目subinx
                                        discount_bill_id = ppInfo.cxJLBH, //折扣单号
                                        rate_discount = ppInfo.disRate, //折扣率
                                        zkjd = ppInfo.zkjd, //折扣节点
                                        zkType = EnumDiscountType.单品折扣 //折扣类型
                                    };
                                    //加价购折扣（包括默认的）
                                    if (CsShInfo.CsShList.Contains(dhdItem.SHDM))
                                    {
                                        // For SHDM codes in CsShList, the amount is recomputed as
                                        // quantity times the rounded per-unit cut. For example,
                                        // SPSL 2, LSDJ 9.99 and disRate 0.8 give round(1.998, 2) =
                                        // 2.00 per unit, so 4.00.
                                        discountInfo.amount_discount = (decimal.Parse(dhdItem.SPSL) * Math.Round((decimal.Parse(dhdItem.LSDJ) * (1 - decimal.Parse(ppInfo.disRate))), 2, MidpointRounding.AwayFromZero)).ToString("F2");
                                    }
                                    _orderSubmitInfo.productDiscountList.Add(discountInfo);
                                }

                                #region 〔处理ERP总折扣+会员折扣〕
                                var erpPpInfo = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.ERP总折扣 && o.productInx == dhdItem.INX);
                                if (erpPpInfo != null)
                                {
                                    // The ERP record carries the current temporary inx. It is
                                    // later attached to whichever emitted row takes that inx,
                                    // which is the first split row or the whole row.
                                    var feInfo = new B2C_DHDITEM_ERPInfo()
                                   {
                                       JLBH = jlbh,
                                       INX = inx.ToString(),
                                       SHDM = dhdItem.SHDM,
                                       FDBH = dhdItem.FDBH,
                                       ERPBMDM = dhdItem.ERPBMDM,
                                       SUBINX = erpPpInfo.orderSubInx,
                                       ZKDBH = erpPpInfo.cxJLBH,
                                       ZKJD = erpPpInfo.zkjd,
                                       ZKJE = erpPpInfo.productDec,
                                       ZKL = erpPpInfo.disRate,
                                       ZKTYPE = ((int)erpPpInfo.zkType).ToString(),
                                       REFNO = erpPpInfo.erp_REFNO,
                                       JSLBFAID = erpPpInfo.erp_JSLBFAID,
                                       FDINX = erpPpInfo.FDINX,
                                       ZKSL = erpPpInfo.CANZKSL
                                   };

                                    dhdItemErpList.Add(feInfo);

                                    // Each matched ERP-side discount adds to dje, and HTZKJE and
                                    // ZKJE are both set to the running total. For example, an ERP
                                    // total of 1.50 and a member discount of 0.80 leave both at
                                    // 2.30.
                                    dje += decimal.Parse(erpPpInfo.productDec);
                                    dhdItem.HTZKJE = dje.ToString("F2");
                                    dhdItem.ZKJE = dhdItem.HTZKJE;
                                }
                                var huiPpInfo = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.会员折扣 && o.productInx == dhdItem.INX);
                                if (huiPpInfo != null)
                                {
                                    var feInfo = new B2C_DHDITEM_ERPInfo()
                                    {
                                        JLBH = jlbh,
                                        INX = inx.ToString(),
                                        SUBINX = huiPpInfo.orderSubInx,
                                        SHDM = dhdItem.SHDM,
                                        FDBH = dhdItem.FDBH,
                                        ERPBMDM = dhdItem.ERPBMDM,
                                        ZKDBH = huiPpInfo.cxJLBH,
                                        ZKJD = huiPpInfo.zkjd,
                                        ZKJE = huiPpInfo.productDec,
                                        ZKL = huiPpInfo.disRate,
                                        ZKTYPE = ((int)huiPpInfo.zkType).ToString(),
                                        REFNO = huiPpInfo.erp_REFNO,
                                        JSLBFAID = huiPpInfo.erp_JSLBFAID,
                                        FDINX = huiPpInfo.FDINX,
                                        ZKSL = huiPpInfo.CANZKSL
                                    };

                                    dhdItemErpList.Add(feInfo);

                                    dje += decimal.Parse(huiPpInfo.productDec);
                                    dhdItem.HTZKJE = dje.ToString("F2");
                                    dhdItem.ZKJE = dhdItem.HTZKJE;
                                }
                                #endregion

                                // SHDM codes in BHShList get only a single nth-item record added
                                // to the row's discount. The row is not split by quantity.
                                if (BhShInfo.BHShList.Contains(dhdItem.SHDM))
                                {
                                    var bhPpInfo = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.第N件远低于折扣 && o.productInx == dhdItem.INX);
                                    if (bhPpInfo != null)
                                    {
                                        var feInfo = new B2C_DHDITEM_ERPInfo()
                                        {
                                            JLBH = jlbh,
                                            INX = inx.ToString(),
                                            SUBINX = bhPpInfo.orderSubInx,
                                            ZKDBH = bhPpInfo.cxJLBH,
                                            SHDM = dhdItem.SHDM,
                                            FDBH = dhdItem.FDBH,
                                            ERPBMDM = dhdItem.ERPBMDM,
                                            ZKJD = bhPpInfo.zkjd,
                                            ZKJE = bhPpInfo.productDec,
                                            ZKL = bhPpInfo.disRate,
                                            ZKTYPE = ((int)bhPpInfo.zkType).ToString(),
                                            REFNO = bhPpInfo.erp_REFNO,
                                            JSLBFAID = bhPpInfo.erp_JSLBFAID,
                                            FDINX = bhPpInfo.FDINX,
                                            ZKSL = bhPpInfo.CANZKSL
                                        };
                                        dhdItemErpList.Add(feInfo);
                                        dje += decimal.Parse(bhPpInfo.productDec);
                                        dhdItem.HTZKJE = dje.ToString("F2");
                                        dhdItem.ZKJE = dhdItem.HTZKJE;
                                    }
                                }

                                // SHDM codes in CsShList can have their quantity split into
                                // several rows. The nth-item and even/odd promotions below then
                                // clone the row.
                                if (CsShInfo.CsShList.Contains(dhdItem.SHDM))
                                {
                                    var spqppInfoWLJ = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.指定商品零计 && o.productInx == dhdItem.INX);
                                    if (spqppInfoWLJ != null)
                                    {
                                        var feInfo = new B2C_DHDITEM_ERPInfo()
                                        {
                                            JLBH = jlbh,
                                            INX = inx.ToString(),
                                            SUBINX = spqppInfoWLJ.orderSubInx,
                                            ZKDBH = spqppInfoWLJ.cxJLBH,
                                            SHDM = dhdItem.SHDM,
                                            FDBH = dhdItem.FDBH,
                                            ERPBMDM = dhdItem.ERPBMDM,
                                            ZKJD = spqppInfoWLJ.zkjd,
                                            ZKJE = spqppInfoWLJ.productDec,
                                            ZKL = spqppInfoWLJ.disRate,
                                            ZKTYPE = ((int)spqppInfoWLJ.zkType).ToString(),
                                            REFNO = spqppInfoWLJ.erp_REFNO,
                                            JSLBFAID = spqppInfoWLJ.erp_JSLBFAID,
                                            FDINX = spqppInfoWLJ.FDINX,
                                            ZKSL = spqppInfoWLJ.CANZKSL
                                        };
                                        dhdItemErpList.Add(feInfo);
                                        dje += decimal.Parse(spqppInfoWLJ.productDec);
                                        dhdItem.HTZKJE = dje.ToString("F2");
                                        dhdItem.ZKJE = dhdItem.HTZKJE;
                                    }

                                    //处理第N件远低于折扣
                                    var ppInfoList = promResultInfoList.Where(o => o.zkType == SysParam.EnumDiscountType.第N件远低于折扣 && o.productInx == dhdItem.INX);
                                    // Where never returns null, so the Count test alone decides.
                                    // With no nth-item results the row keeps its full quantity.
                                    if (ppInfoList != null && ppInfoList.Count() > 0)
                                    {
                                        // num starts at the row's full quantity, and each
                                        // split-off part is subtracted from it.
                                        num = decimal.Parse(dhdItem.SPSL);
                                        foreach (var ppInfo0 in ppInfoList)
                                        {
                                            // dSum2 is the single-item discount the promoted
                                            // quantity would get. For example, dprice 2.00 and
                                            // promProductNum 2 give 4.00. Round after Floor
                                            // changes nothing, since the value is already whole.
                                            dSum2 = dprice * Math.Round(Math.Floor(decimal.Parse(ppInfo0.promProductNum)), 0, MidpointRounding.AwayFromZero);
                                            // The nth-item discount is used when it is positive
                                            // and at least as large as the single-item
                                            // alternative. For example, productDec 5.00 against
                                            // dSum2 4.00 takes this branch.
                                            if (decimal.Parse(ppInfo0.productDec) > 0 && decimal.Parse(ppInfo0.productDec) >= dSum2)
                                            {
                                                num -= decimal.Parse(ppInfo0.promProductNum);
                                                // The clone becomes a new row, so changing its
                                                // quantity and amounts leaves the original row free
                                                // to hold the rest.
                                                B2C_DHDITEMInfo item_n = dhdItem.CloneObjInfo();
                                                item_n.HTZKJE = (dje + decimal.Parse(ppInfo0.productDec)).ToString("F2");
                                                item_n.SPSL = Math.Round(Math.Floor(decimal.Parse(ppInfo0.promProductNum)), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                                // The net amount is list amount minus discount, and
                                                // the unit price becomes net over quantity. For
                                                // example, CJJ 10, SPSL 2 and HTZKJE 4.00 give XSJE
                                                // 16.00 and CJJ 8.00.
                                                item_n.XSJE = (decimal.Parse(item_n.CJJ) * decimal.Parse(item_n.SPSL) - decimal.Parse(item_n.HTZKJE)).ToString("F2");
                                                item_n.ZKJE = item_n.HTZKJE;
                                                item_n.CJJ = Math.Round(decimal.Parse(item_n.XSJE) / decimal.Parse(item_n.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item_n.INX = inx.ToString();
                                                dhdItemList_new.Add(item_n);

                                                var item_n_erp = new B2C_DHDITEM_ERPInfo()
                                                {
                                                    JLBH = jlbh,
                                                    INX = inx.ToString(),
                                                    SUBINX = ppInfo0.orderSubInx,
                                                    SHDM = item_n.SHDM,
                                                    FDBH = item_n.FDBH,
                                                    ERPBMDM = item_n.ERPBMDM,
                                                    ZKDBH = ppInfo0.cxJLBH,
                                                    ZKJD = ppInfo0.zkjd,
                                                    ZKJE = ppInfo0.productDec,
                                                    ZKL = ppInfo0.disRate,
                                                    ZKTYPE = ((int)ppInfo0.zkType).ToString(),
                                                    REFNO = ppInfo0.erp_REFNO,
                                                    JSLBFAID = ppInfo0.erp_JSLBFAID,
                                                    FDINX = ppInfo0.FDINX,
                                                    ZKSL = ppInfo0.CANZKSL
                                                };
                                                dhdItemErpList.Add(item_n_erp);
                                                // inx moves down after each emitted row, so the next
                                                // row and the records made for it get a new
                                                // temporary id.
                                                inx--;
                                            }
                                            else if (dSum2 > 0)
                                            {
                                                // In this branch the single-item discount is larger.
                                                // The split row keeps only dje, and the single-item
                                                // entry below carries dSum2.
                                                num -= decimal.Parse(ppInfo0.promProductNum);
                                                B2C_DHDITEMInfo item_d = dhdItem.CloneObjInfo();
                                                item_d.HTZKJE = dje.ToString("F2");
                                                item_d.SPSL = Math.Round(Math.Floor(decimal.Parse(ppInfo0.promProductNum)), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                                item_d.XSJE = (decimal.Parse(item_d.CJJ) * decimal.Parse(item_d.SPSL) - decimal.Parse(item_d.HTZKJE)).ToString("F2");
                                                item_d.ZKJE = item_d.HTZKJE;
                                                item_d.CJJ = Math.Round(decimal.Parse(item_d.XSJE) / decimal.Parse(item_d.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item_d.INX = inx.ToString();
                                                dhdItemList_new.Add(item_d);

                                                // The original single-item entry is replaced by one
                                                // sized to this split part. List.Remove does nothing
                                                // when that entry is null or already gone.
                                                _orderSubmitInfo.productDiscountList.Remove(discountInfo);
                                                _orderSubmitInfo.productDiscountList.Add(new ProductDiscount
                                                {
                                                    amount_discount = dSum2.ToString("F2"),
                                                    dhditemInx = item_d.INX,
                                                    dhditemSubinx = item_d.SUBINX,
                                                    discount_bill_id = ppInfo.cxJLBH,
                                                    rate_discount = ppInfo.disRate,
                                                    zkjd = ppInfo.zkjd,
                                                    zkType = SysParam.EnumDiscountType.单品折扣
                                                });
                                                inx--;
                                            }
                                        }
                                        //剩余数量
                                        if (num > 0)
                                        {
                                            // The remaining quantity is floored. For example, 5
                                            // units minus one split of 2 leave 3.0000 on the
                                            // original row.
                                            dhdItem.SPSL = Math.Round(Math.Floor(num), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                            dSum2 = dprice * decimal.Parse(dhdItem.SPSL);
                                            if (dSum2 > 0)
                                            {
                                                // The rest is priced at full CJJ with no discount on
                                                // the row. When dSum2 is positive, the single-item
                                                // cut is recorded separately as a discount entry
                                                // sized to the remaining quantity.
                                                dhdItem.XSJE = (decimal.Parse(dhdItem.CJJ) * decimal.Parse(dhdItem.SPSL)).ToString("F2");
                                                dhdItem.ZKJE = "0";
                                                dhdItem.HTZKJE = "0";
                                                dhdItem.INX = inx.ToString();
                                                _orderSubmitInfo.productDiscountList.Remove(discountInfo);
                                                _orderSubmitInfo.productDiscountList.Add(new ProductDiscount
                                                {
                                                    amount_discount = dSum2.ToString("F2"),
                                                    dhditemInx = dhdItem.INX,
                                                    dhditemSubinx = dhdItem.SUBINX,
                                                    discount_bill_id = ppInfo.cxJLBH,
                                                    rate_discount = ppInfo.disRate,
                                                    zkjd = ppInfo.zkjd,
                                                    zkType = SysParam.EnumDiscountType.单品折扣
                                                });
                                            }
                                            else
                                            {
                                                dhdItem.XSJE = (decimal.Parse(dhdItem.CJJ) * decimal.Parse(dhdItem.SPSL)).ToString("F2");
                                                dhdItem.ZKJE = "0";
                                                dhdItem.HTZKJE = "0";
                                            }
                                        }
                                        else
                                        {
                                            // When no quantity is left, all of it went to split
                                            // rows. isHandle then stops the original row from
                                            // being added again.
                                            isHandle = true;
                                        }
                                    }

                                    #region 〔一买二买二折 折上折处理〕
                                    var q_ppInfo = promResultInfoList.SingleOrDefault(o => o.zkType == SysParam.EnumDiscountType.偶数件折扣 && o.productInx == dhdItem.INX);
                                    if (q_ppInfo != null)
                                    {
                                        //偶数件，折前金额处理
                                        B2C_DHDITEMInfo item_even = dhdItem.CloneObjInfo();
                                        // The even half is floor(quantity / 2) units at the even
                                        // rate. For example, SPSL 5, EvenDiscountRate 0.8 and CJJ
                                        // 10 give 2 × 0.2 × 10 = 4.00.
                                        var evenAmount = Math.Floor(decimal.Parse(item_even.SPSL) / 2) * (1 - decimal.Parse(q_ppInfo.EvenDiscountRate)) * decimal.Parse(item_even.CJJ);

                                        #region 偶数件处理
                                        if (evenAmount > 0)
                                        {
                                            item_even.SPSL = Math.Round(Math.Floor(decimal.Parse(item_even.SPSL) / 2), 0, MidpointRounding.AwayFromZero).ToString("F4");
                                            // If the single-item discount on the even units is
                                            // larger, it is used and recorded as a single-item
                                            // entry. Otherwise the even discount is added to the
                                            // row along with an ERP record.
                                            if (dprice * decimal.Parse(item_even.SPSL) > evenAmount)
                                            {
                                                evenAmount = dprice * decimal.Parse(item_even.SPSL);
                                                item_even.XSJE = (decimal.Parse(item_even.CJJ) * decimal.Parse(item_even.SPSL) - dje).ToString("F2"); //更新销售金额
                                                item_even.HTZKJE = dje.ToString("F2");
                                                item_even.ZKJE = item_even.HTZKJE;

                                                item_even.CJJ = Math.Round(decimal.Parse(item_even.XSJE) / decimal.Parse(item_even.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item_even.INX = inx.ToString();
                                                dhdItemList_new.Add(item_even);

                                                _orderSubmitInfo.productDiscountList.Remove(discountInfo);
                                                _orderSubmitInfo.productDiscountList.Add(new ProductDiscount
                                                {
                                                    amount_discount = evenAmount.ToString("F2"),
                                                    dhditemInx = item_even.INX,
                                                    dhditemSubinx = item_even.SUBINX,
                                                    discount_bill_id = ppInfo.cxJLBH,
                                                    rate_discount = ppInfo.disRate,
                                                    zkjd = ppInfo.zkjd,
                                                    zkType = SysParam.EnumDiscountType.单品折扣
                                                });

                                                --inx;
                                            }
                                            else
                                            {
                                                // The even discount comes off on top of dje. For
                                                // example, CJJ 10, SPSL 2, dje 0 and evenAmount 4.00
                                                // give XSJE 16.00, HTZKJE 4.00 and CJJ 8.00.
                                                item_even.XSJE = (decimal.Parse(item_even.CJJ) * decimal.Parse(item_even.SPSL) - dje - evenAmount).ToString("F2");
                                                item_even.HTZKJE = (dje + evenAmount).ToString("F2");
                                                item_even.ZKJE = item_even.HTZKJE;
                                                item_even.CJJ = Math.Round(decimal.Parse(item_even.XSJE) / decimal.Parse(item_even.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                                item_even.INX = inx.ToString();
                                                dhdItemList_new.Add(item_even);

                                                var item_even_erp = new B2C_DHDITEM_ERPInfo()
                                               {
                                                   JLBH = jlbh,
                                                   INX = inx.ToString(),
                                                   SUBINX = q_ppInfo.orderSubInx,
                                                   SHDM = item_even.SHDM,
                                                   FDBH = item_even.FDBH,
                                                   ERPBMDM = item_even.ERPBMDM,
                                                   ZKDBH = q_ppInfo.cxJLBH,
                                                   ZKJD = q_ppInfo.zkjd,
                                                   ZKJE = q_ppInfo.productDec,
                                                   ZKL = q_ppInfo.disRate,
                                                   ZKTYPE = ((int)q_ppInfo.zkType).ToString(),
                                                   REFNO = q_ppInfo.erp_REFNO,
                                                   JSLBFAID = q_ppInfo.erp_JSLBFAID,
                                                   FDINX = q_ppInfo.FDINX,
                                                   ZKSL = q_ppInfo.CANZKSL
                                               };

                                                dhdItemErpList.Add(item_even_erp);

                                                --inx;
                                            }
                                        }
                                        #endregion

                                        #region 第三件计算
                                        //第三件计算
                                        decimal thirdAmount = Math.Round(Math.Ceiling(decimal.Parse(dhdItem.SPSL) / 2) * (1 - decimal.Parse(q_ppInfo.OddDiscountRate)), 2, MidpointRounding.AwayFromZero) * decimal.Parse(dhdItem.CJJ);
                                        // The original row keeps the odd half, 3 of 5 in the
                                        // example above, while the clone holds the even half.
                                        dhdItem.SPSL = Math.Ceiling(decimal.Parse(dhdItem.SPSL) / 2).ToString("F4");
                                        if (dprice * decimal.Parse(dhdItem.SPSL) > thirdAmount)
                                        {
                                            thirdAmount = dprice * decimal.Parse(dhdItem.SPSL);
                                            dhdItem.XSJE = (decimal.Parse(dhdItem.CJJ) * decimal.Parse(dhdItem.SPSL)).ToString("F2"); //更新销售金额
                                            // The single-item discount wins here. The row keeps
                                            // only dje, and its discount entry is replaced by
                                            // thirdAmount, which now holds dprice times the odd
                                            // quantity.
                                            dhdItem.HTZKJE = dje.ToString("F2");
                                            dhdItem.ZKJE = dhdItem.HTZKJE;
                                            dhdItem.INX = inx.ToString();
                                            _orderSubmitInfo.productDiscountList.Remove(discountInfo);
                                            _orderSubmitInfo.productDiscountList.Add(new ProductDiscount
                                            {
                                                amount_discount = thirdAmount.ToString("F2"),
                                                dhditemInx = dhdItem.INX,
                                                dhditemSubinx = dhdItem.SUBINX,
                                                discount_bill_id = ppInfo.cxJLBH,
                                                rate_discount = ppInfo.disRate,
                                                zkjd = ppInfo.zkjd,
                                                zkType = SysParam.EnumDiscountType.单品折扣
                                            });
                                        }
                                        else
                                        {
                                            dhdItem.XSJE = (decimal.Parse(dhdItem.CJJ) * decimal.Parse(dhdItem.SPSL)).ToString("F2"); //更新销售金额
                                            // The odd-half discount adds to dje. XSJE is reset to
                                            // the full CJJ times quantity, and the default block
                                            // below subtracts ZKJE from it.
                                            dhdItem.HTZKJE = (dje + thirdAmount).ToString("F2");
                                            dhdItem.ZKJE = dhdItem.HTZKJE;
                                            dhdItem.INX = inx.ToString();
                                            // An ERP record for the odd half is written only when
                                            // its discount is positive.
                                            if (thirdAmount > 0)
                                            {
                                                var thirdAmount_erp = new B2C_DHDITEM_ERPInfo()
                                               {
                                                   JLBH = jlbh,
                                                   INX = inx.ToString(),
                                                   SUBINX = q_ppInfo.orderSubInx,
                                                   ZKDBH = q_ppInfo.cxJLBH,
                                                   SHDM = dhdItem.SHDM,
                                                   FDBH = dhdItem.FDBH,
                                                   ERPBMDM = dhdItem.ERPBMDM,
                                                   ZKJD = q_ppInfo.zkjd,
                                                   ZKJE = q_ppInfo.productDec,
                                                   ZKL = q_ppInfo.disRate,
                                                   ZKTYPE = ((int)q_ppInfo.zkType).ToString(),
                                                   REFNO = q_ppInfo.erp_REFNO,
                                                   JSLBFAID = q_ppInfo.erp_JSLBFAID,
                                                   FDINX = q_ppInfo.FDINX,
                                                   ZKSL = q_ppInfo.CANZKSL
                                               };
                                                dhdItemErpList.Add(thirdAmount_erp);
                                            }
                                        }
                                        #endregion
                                    }
                                    #endregion

                                    // 〔处理指定类商品赠送，非赠送商品不分拆
                                    var p_ppInfo = promResultInfoList.SingleOrDefault(o => o.promType == BllEnumDef.EnumPromType.指定商品赠送 && o.productInx == dhdItem.INX);
                                    if (p_ppInfo != null)
                                    {
                                        B2C_DHDITEM_ERP_SPInfo erpSpInfo = new B2C_DHDITEM_ERP_SPInfo {
                                            CJJ = dhdItem.CJJ,
                                            JLBH = dhdItem.JLBH,
                                            LSDJ = dhdItem.LSDJ,
                                            SPSL=dhdItem.SPSL,
                                            SP_ID=dhdItem.SP_ID,
                                            SUBINX=dhdItem.SUBINX,
                                            XSJE=dhdItem.XSJE
                                        };
                                        // The parent row's price, quantity and amount go to the
                                        // ERP_SP buffer. The parent itself is not kept as an item
                                        // row.
                                        dhdItemErpSpList.Add(erpSpInfo);

                                        foreach (ProductInfo info in p_ppInfo.subProductInfoList)
                                        {
                                            B2C_DHDITEMInfo itemzx = dhdItem.CloneObjInfo();
                                            itemzx.INX = inx.ToString();
                                            --inx;
                                            itemzx.SP_ID = info.Id.ToString();
                                            // Sub-row quantity is the parent quantity times
                                            // SaleCount. For example, SPSL 2, SaleCount 1, Price 5
                                            // and Discount 1 give SPSL 2.0000, XSJE 8.00 and ZKJE
                                            // 2.00.
                                            itemzx.SPSL = (decimal.Parse(dhdItem.SPSL) * (decimal)info.SaleCount).ToString("F4");
                                            itemzx.LSDJ = info.Price.ToString("F2");
                                            itemzx.XSJE = (decimal.Parse(dhdItem.SPSL) * (decimal)info.SaleCount * (info.Price - info.Discount)).ToString("F2");
                                            // DBSP_ID links each sub-row to the parent item's
                                            // SP_ID.
                                            itemzx.DBSP_ID = dhdItem.SP_ID;
                                            itemzx.ZKJE = (decimal.Parse(dhdItem.SPSL) * (decimal)info.SaleCount * info.Discount).ToString("F2");
                                            dhdItemList_new.Add(itemzx);
                                            // Only discounted sub-products get an ERP record. Its
                                            // ZKJE is the sub-row's own computed discount rather
                                            // than the promotion result's amount.
                                            if (info.Discount > 0)
                                            {
                                                var itemzxErp = new B2C_DHDITEM_ERPInfo()
                                               {
                                                   JLBH = jlbh,
                                                   INX = itemzx.INX,
                                                   SUBINX = p_ppInfo.orderSubInx,
                                                   ZKDBH = p_ppInfo.cxJLBH,
                                                   SHDM = itemzx.SHDM,
                                                   FDBH = itemzx.FDBH,
                                                   ERPBMDM = itemzx.ERPBMDM,
                                                   ZKJD = p_ppInfo.zkjd,
                                                   ZKJE = itemzx.ZKJE,
                                                   ZKL = p_ppInfo.disRate,
                                                   ZKTYPE = "0",
                                                   REFNO = p_ppInfo.erp_REFNO,
                                                   JSLBFAID = p_ppInfo.erp_JSLBFAID,
                                                   FDINX = p_ppInfo.FDINX,
                                                   ZKSL = p_ppInfo.CANZKSL
                                               };
                                                dhdItemErpList.Add(itemzxErp);
                                            }
                                        }
                                        // Marking the row handled stops the parent from being
                                        // added to the new item list.
                                        isHandle = true;
                                    }
                                }

                                // Lines not consumed by a gift split or wholly split off by nth-item
                                // entries keep their own row. The accumulated discount comes off XSJE,
                                // and the unit price becomes net over quantity. Example: XSJE 30.00,
                                // ZKJE 7.50, SPSL 3 gives 22.50 and CJJ 7.50. A zero quantity throws.
                                if (!isHandle)
                                {
                                    dhdItem.INX = inx.ToString();
                                    dhdItem.XSJE = (decimal.Parse(dhdItem.XSJE) - decimal.Parse(dhdItem.ZKJE)).ToString("F2");
                                    dhdItem.CJJ = Math.Round(decimal.Parse(dhdItem.XSJE) / decimal.Parse(dhdItem.SPSL), 2, MidpointRounding.AwayFromZero).ToString("F2");
                                    dhdItemList_new.Add(dhdItem);
                                    // Moving inx down keeps the next row's temporary id distinct.
                                    inx--;
                                }
                            }

                            #region 遗漏折扣处理
                            // The sort sets the final row order: by SP_ID, then by net amount from
                            // largest to smallest. The final INX values follow this order.
                            dhdItemList_new = dhdItemList_new.OrderBy(o => o.SP_ID).ThenByDescending(o => decimal.Parse(o.XSJE)).ToList();
                            #endregion
                            #endregion

                            #region 〔更新折扣信息〕

                            // Deleting the order's rows and inserting them again share one
                            // transaction, so a failure leaves the earlier rows in place.
                            this.baseDAL.BeginTransaction();

                            // All item, ERP discount and ERP_SP rows for the order are removed,
                            // then rebuilt from the buffers.
                            this.baseDAL.DeleteObject(new B2C_DHDITEMInfo { JLBH = jlbh });
                            this.baseDAL.DeleteObject(new B2C_DHDITEM_ERPInfo { JLBH = jlbh });
                            this.baseDAL.DeleteObject(new B2C_DHDITEM_ERP_SPInfo { JLBH = jlbh });
                            // idCount gives the final INX values 0, 1, 2 and so on, in sorted
                            // order.
                            int idCount = 0;
                            foreach (var item in dhdItemList_new)
                            {
                                //先处理erp折扣
                                if (dhdItemErpList != null)
                                {
                                    // ERP records are matched to their row by order number, SUBINX
                                    // and temporary INX, then given the final id. Temporary ids
                                    // are at most -1 and final ones at least 0, so a renumbered
                                    // record cannot match a later row.
                                    var temps = dhdItemErpList.FindAll(o => o.JLBH == item.JLBH && o.SUBINX == item.SUBINX && o.INX == item.INX);
                                    if (temps != null && temps.Count > 0)
                                    {
                                        foreach (var temp in temps)
                                        {
                                            temp.INX = idCount.ToString();
                                            this.baseDAL.InsertObject(temp);
                                        }
                                    }
                                }

                                #region 更新折扣表〔idInx〕
                                if (_orderSubmitInfo.productDiscountList != null && _orderSubmitInfo.productDiscountList.Count > 0)
                                {
                                    // Discount entries are matched the same way and get the final
                                    // id. These are the entries handed to CRM below.
                                    var discountInfoList = _orderSubmitInfo.productDiscountList.FindAll(o => o.dhditemSubinx == item.SUBINX && o.dhditemInx == item.INX);
                                    if (discountInfoList != null && discountInfoList.Count > 0)
                                    {
                                        foreach (var p in discountInfoList)
                                        {
                                            p.dhditemInx = idCount.ToString();
                                        }
                                    }
                                }
                                #endregion

                                item.INX = idCount.ToString();
                                this.baseDAL.InsertObject(item);
                                idCount++;
                            }
                            // Parent rows of gift splits are inserted as they are, keyed by order
                            // number and SUBINX.
                            foreach (var item in dhdItemErpSpList)
                            {
                                this.baseDAL.InsertObject(item);
                            }

                            //处理表体折扣整单折扣
                            this.baseDAL.UpdateOrderErpDiscount(jlbh);
                            this.baseDAL.CommitTransaction();

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // A failure rolls back and is logged. The method does not return; card
                            // payment, points and CRM still run on whatever rows the order has.
                            _log.Error("处理erp折扣失败", ex);
                            this.baseDAL.AbortTransaction();
                        }
                    }
                    #endregion

                    #region 〔处理卡支付〕
                    // Card payment runs only when the payment info has a non-empty xlInflList.
                    if (_orderSubmitInfo.paymentInfo != null && _orderSubmitInfo.paymentInfo.xlInflList != null && _orderSubmitInfo.paymentInfo.xlInflList.Count > 0)
                    {
                        XlkPayment(_orderSubmitInfo.orderJlbh, _orderSubmitInfo.paymentInfo.xlInflList, ref _rMsg);
                    }
                    #endregion

                    #region 〔处理积分换购成功之后更新订单之前付款方式表〕

                    // The header is reloaded from the database to read the stored DDLY.
                    var dhdInfo_jf = baseDal.GetObject<B2C_DHDInfo>(new B2C_DHDInfo(jlbh));

                    if (dhdInfo_jf.DDLY == "7")
                    {
                        // For orders whose stored DDLY is "7", UpdateDhdxsje_jf runs and the
                        // header is read again to get the XSJE it leaves.
                        baseDal.UpdateDhdxsje_jf(jlbh);

                        dhdInfo_jf = baseDal.GetObject<B2C_DHDInfo>(new B2C_DHDInfo(jlbh));
                        //积分兑换只能是整数
                        int xsje = 0;
                        // A value that int.TryParse cannot read as a whole number, such as
                        // "100.00", leaves xsje at 0. That value is then rejected below.
                        int.TryParse(dhdInfo_jf.XSJE, out xsje);

                        if (xsje <= 0)
                        {
                            _rMsg = "扣除积分必须大于0";
                            // This return leaves the order and its rewritten rows in the database,
                            // with _rMsg explaining the rejection.
                            return -1;
                        }

                        //处理积分支付
                        var jfInfo = _orderSubmitInfo.paymentInfo.jfFkfs;
                        // The point amount to deduct is taken from the order's XSJE and replaces
                        // whatever jf the caller sent.
                        jfInfo.jf = xsje;
                        CrmBLL crmBLL = new CrmBLL();
                        // The CRM points change is the negated absolute value, so jf 100 is sent
                        // as -100. int.Parse throws if the stored CRM member id is not numeric.
                        if (crmBLL.CrmUpdateVipCent(int.Parse(orderInfo.crmHyid), 0, -1 * Math.Abs(jfInfo.jf), _orderSubmitInfo.orderJlbh, ref _rMsg, jfInfo.mdid))
                        {
                            // After points are deducted, the order's existing payment rows are
                            // replaced by a single points row.
                            baseDal.DeleteObject(new B2C_DHDFKFSInfo { JLBH = jlbh });

                            //处理积分支付
                            string yhqid = System.Configuration.ConfigurationManager.AppSettings["fkfs_jf"] == null ? "-1" : System.Configuration.ConfigurationManager.AppSettings["fkfs_jf"].ToString();
                            var item2 = baseDal.GetDHDITEMList(jlbh);

                            if (item2.Rows.Count > 0)
                            {
                                B2C_JFDHJLInfo info = new B2C_JFDHJLInfo();
                                info.DHDBH = jlbh;
                                info.CRMMDID = _orderSubmitInfo.paymentInfo.jfFkfs.mdid;
                                info.DHSJ = DateTime.Now.ToString();
                                // The exchange record names only the first item row's sp_id, and
                                // it is skipped when the order has no item rows.
                                info.XSMSP_ID = item2.Rows[0]["sp_id"].ToString();
                                info.JF = jfInfo.jf.ToString();
                                info.STATUS = "0";
                                baseDal.InsertObject(info);
                            }

                            baseDal.InsertObject(new B2C_DHDFKFSInfo(jlbh, yhqid) { FKFSNAME = "积分", FKJE = jfInfo.jf.ToString() });
                            //更新订单状态
                            baseDal.UpdateObject(new B2C_DHDInfo() { JLBH = _orderSubmitInfo.orderJlbh, STATUS = "3", JZBJ = "1" });
                        }
                        else
                        {
                            // When the points deduction fails, the method returns -1 with CRM's
                            // message in _rMsg. The order rows stay in the database.
                            return -1;
                        }
                    }
                    #endregion

                    #region 〔CRM相关处理,必须放到ERP折扣处理流程之后〕

                    // FKFS "0" counts as not paid online, and any other value, including unset,
                    // counts as online.
                    bool IsPaymentOnLine = true;
                    if (orderInfo.B2CDhdInfo.FKFS == "0")
                    {
                        IsPaymentOnLine = false;
                    }
                    CrmBLL crmBll = new CrmBLL();
                    // CRM receives the discount entries renumbered above together with the full
                    // payment info.
                    CrmOrderSubmitInfo crmOrderSubmitInfo = new CrmOrderSubmitInfo
                    {
                        userId = orderInfo.B2CDhdInfo.DHR,
                        crmHyid = orderInfo.crmHyid,
                        crmHykNo = orderInfo.crmHykNo,
                        jlbh = jlbh,
                        IsPaymentOnLine = IsPaymentOnLine,
                        qwFKfs = "1",
                        productMemberDiscountList = _orderSubmitInfo.productDiscountList,
                        orderPaymentInfo = _orderSubmitInfo.paymentInfo
                    };
                    // When the CRM submit fails, the order is not failed. The request is queued to
                    // be sent again.
                    var submitOrderFlg = crmBll.CrmOrderSubmit(crmOrderSubmitInfo, ref _rMsg);
                    if (!submitOrderFlg)
                    {
                        _log.Info("crm提交订单，写队列", crmOrderSubmitInfo);
                        // The queued copy drops the discount entries and the card, coupon and
                        // other payment lists before it is written to the queue.
                        crmOrderSubmitInfo.productMemberDiscountList = null;
                        if (crmOrderSubmitInfo.orderPaymentInfo != null)
                        {
                            crmOrderSubmitInfo.orderPaymentInfo.czkFkfs = null;
                            crmOrderSubmitInfo.orderPaymentInfo.dzqFkfsList = null;
                            crmOrderSubmitInfo.orderPaymentInfo.yhfFkfsList = null;
                        }
                        var isMsmqInslog = B2CMSMQBLL.InsertMsmqLog(crmOrderSubmitInfo, B2CMSMQType.MSMQCRMORDERSUBMIT, _rMsg);
                        if (!isMsmqInslog)
                        {
                            _log.Info("crm提交订单，写队列失败", crmOrderSubmitInfo);
                        }
                    }

                    #endregion
                }
                #endregion
                // These values are shared by the split step and the ERP branch. strFkqk can be set
                // through UpdateDHDInfo.
                string splitErpJlbhs = "";
                string strFkqk = "";
                bool issubMitErp = false;
                #region 〔更新订单信息，折扣金额，赠品更新到订单，赠品处理比较复杂，这里处理订单分拆〕
                // This runs on both paths. It updates the header's discounts and gifts and may set
                // strFkqk.
                UpdateDHDInfo(jlbh, _orderSubmitInfo, ref strFkqk);
                // The split procedure returns the ERP order numbers as one comma-separated string,
                // or an empty or "null" value when there are none.
                orderDAL.Proc_B2cSplitDhd(new Proc_B2CSPLITDHDInfo() { V_JLBH = jlbh }, out splitErpJlbhs, out _rMsg);

                #endregion

                #region 处理ERP提交订单流程
                if (IsUserErpPosPromotion)
                {
                    // Split order numbers exist only when the value is neither "null" nor empty.
                    // Otherwise coupons are committed against the original order.
                    if (!splitErpJlbhs.Equals("null") && splitErpJlbhs != null && !splitErpJlbhs.Equals(""))
                    {
                        #region 〔erp销售单提交，erp提交折扣信息〕
                        foreach (var splitjlbh in splitErpJlbhs.Split(','))
                        {
                            // Each split order is submitted to ERP separately. A failure is queued
                            // for retry and the loop goes on to the next number.
                            issubMitErp = erpBLL.ErpOrderSubmit(splitjlbh,out _rMsg);

                            if (!issubMitErp)
                            {
                                _log.Info("erp提交订单，写队列", splitjlbh, _rMsg);
                                var isMsmqInsLog = B2CMSMQBLL.InsertMsmqLog(splitjlbh, B2CMSMQType.MSMQERPORDERSUBMIT, _rMsg);
                                if (!isMsmqInsLog)
                                {
                                    _log.Info("Erp提交订单，写队列失败", splitjlbh);
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // With no split numbers, only electronic coupons are committed. No coupon
                        // list means no commit, but the FKQK refresh below still runs.
                        List<DzQFkfs> dzqInfos = _orderSubmitInfo.paymentInfo == null ? null : _orderSubmitInfo.paymentInfo.dzqFkfsList;
                        List<P_PosCouponCommitInfo> couponList = new List<P_PosCouponCommitInfo>();
                        if (dzqInfos != null)
                        {
                            foreach (var c in dzqInfos)
                            {
                                P_PosCouponCommitInfo couponInfo = new P_PosCouponCommitInfo();
                                // int.Parse throws if a coupon's yhqId is not numeric.
                                couponInfo.couponType = int.Parse(c.yhqId);
                                couponInfo.balanceField = c.fkje;
                                couponList.Add(couponInfo);
                            }

                            R_PosCouponCommit t = null;
                            // The commit returns the CRM transaction and bill ids through t. These
                            // are read only when the commit succeeds.
                            issubMitErp = erpBLL.PosCouponCommit(jlbh, couponList, out t, out _rMsg);

                            // A failed commit is queued for retry. In that case no CRM ids or
                            // coupon payment rows are written.
                            if (!issubMitErp)
                            {
                                _log.Info("券提交失败，写队列", jlbh, _rMsg);
                                bool isMsmqInsLog = B2CMSMQBLL.InsertMsmqLog(jlbh, B2CMSMQType.MSMQCOUPONCOMMIT, _rMsg);
                                if (!isMsmqInsLog)
                                {
                                    _log.Info("券提交失败，写队列失败", jlbh);
                                }
                            }
                            else
                            {
                                #region 更新订单crm平台交易信息
                                B2C_DHD_CRMInfo dhdCrm = new B2C_DHD_CRMInfo();
                                dhdCrm.JLBH = jlbh;
                                // The CRM transaction id and bill id from the commit are stored
                                // against the order.
                                dhdCrm.CRMJYID = t.transId.ToString();
                                dhdCrm.CRMBILLID = t.serverBillId.ToString();
                                baseDal.InsertObject(dhdCrm);
                                #endregion

                                #region 〔更新电子券方式1,电子零或者其他〕
                                if (dzqInfos.Count > 0)
                                {
                                    try
                                    {
                                        // Coupon payment rows are numbered 0, 1, 2 and so on in
                                        // list order, because the post-increment uses the value
                                        // before adding one.
                                        int inx = 0;
                                        baseDAL.BeginTransaction();
                                        foreach (var item in dzqInfos)
                                        {
                                            baseDAL.InsertObject(new B2C_DHDFKFS_CRMInfo
                                            {
                                                JLBH = _orderSubmitInfo.orderJlbh,
                                                INX = (inx++).ToString(),
                                                HYID = _orderSubmitInfo.userInfo.CRMHyid,
                                                YHQID = item.yhqId,
                                                CARDNO = item.haoMa,
                                                FKJE = item.fkje.ToString(),
                                                FKFS = item.fkfsId
                                            });
                                        }
                                        // Coupons are grouped by payment method. Each group gets
                                        // its summed amount and the largest yhqId. For example,
                                        // two coupons on method 5 worth 10 and 20 give one row
                                        // with FKJE 30.00.
                                        var iGroup = dzqInfos.GroupBy(o => o.fkfsId).Select(g => new { fkfsid = g.Key, yhqid = g.Max(item => item.yhqId), sumJe = g.Sum(item => item.fkje) });
                                        if (iGroup != null && iGroup.Count() > 0)
                                        {
                                            B2C_FKFSInfo fkfsInfo = null;
                                            foreach (var item in iGroup)
                                            {
                                                // The payment method's NAME is read from the payment
                                                // method table and stored as FKFSNAME.
                                                fkfsInfo = this.baseDAL.GetObject<B2C_FKFSInfo>(new B2C_FKFSInfo { ID = item.fkfsid });
                                                baseDAL.InsertObject(new B2C_DHDFKFSInfo()
                                                {
                                                    JLBH = _orderSubmitInfo.orderJlbh,
                                                    FKFS = item.fkfsid,
                                                    YHQID = item.yhqid,
                                                    FKJE = item.sumJe.ToString("F2"),
                                                    FKRQ = DateTime.Now.ToString(),
                                                    GKTHFY = "0",
                                                    YFJE = "0",
                                                    YYJE = "0",
                                                    FKFSNAME = fkfsInfo.NAME
                                                }
                                                );

                                            }
                                        }
                                        baseDAL.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure rolls back both the per-coupon rows and the
                                        // grouped rows, and is logged. The method still goes on.
                                        baseDAL.AbortTransaction();
                                        _log.Error("插入crm电子券付款方式失败", dzqInfos, ex);
                                    }
                                }
                                #endregion
                            }
                        }

                        B2C_DHDInfo dhInfo = new B2C_DHDInfo { JLBH = jlbh };
                        // The payment status is read back from the database. When it is "1", the
                        // payment time is set to now.
                        dhInfo.FKQK = baseDAL.GetB2C_DHDFKQK(jlbh);
                        strFkqk = dhInfo.FKQK;
                        if (strFkqk == "1")
                        {
                            dhInfo.FKRQ = DateTime.Now.ToString();
                        }
                        // FKQK, and FKRQ when it was set, are written to the header. strFkqk keeps
                        // the same value.
                        issubMitErp = baseDAL.UpdateB2C_DHD(dhInfo);
                    }
                }

                #endregion
            } 
            // Reaching the end returns 1, even when a discount, coupon, CRM or ERP step above
            // failed and was logged or queued.
            return 1;
        }

    }
}
