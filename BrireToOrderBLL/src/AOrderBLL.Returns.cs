/*
 * Handles the after-sales return side of orders. xfyh turns the unpicked remainder of an order
 * that is being picked into a return order with negative quantities and writes it. It then
 * reverses that order in CRM and on the POS platform, and only after that marks the original order
 * as picked up and runs the return procedures. GetThOrderItem builds a return order's header,
 * refund methods, goods and discounts from DAL tables. Set_THdShenHe and Set_ThdZZ move a return
 * order through review and cancellation inside a baseDAL transaction, and each aborts it when a
 * checked step fails. The remaining methods pass their arguments straight to baseDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using System.Data;
using System.Web.Services.Protocols;
using BrireTo.SysParam;
using BrireTo.Order.DAL;
namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL : BaseBLL
    {
        /// <summary>
        /// 小票有货退部分未取货
        /// </summary>
        /// <param name="jlbh">小票提单号</param>
        public bool xfyh(string jlbh, string CompanyCode, ref string msg)
        {
            // Returns true only when the return order is written and both CRM and POS accept it;
            // every refusal sets msg and returns false. Steps before the try block are not caught,
            // so an exception there reaches the caller.
            B2C_DHDInfo orderinfo = new B2C_DHDInfo();

            //订单状态过滤：订单状态1-备货中和2-分拣完成可操作
            orderinfo.JLBH = jlbh;
            // Reads element [0] without a length check, so an order with this jlbh must exist.
            orderinfo = SelectB2C_DHD(orderinfo)[0];
            // Only orders with QHBJ "1" and STATUS "1" or "2" may be split this way.
            if (orderinfo.QHBJ != "1")
            {
                msg = "不能先发有货！";
                return false;
            }
            if (orderinfo.STATUS != "1" && orderinfo.STATUS != "2")
            {
                msg = "订单状态:" + orderinfo.STATUS + ",不能保存实际捡货数量";
                return false;
            }
            B2C_DHDITEMInfo[] orderitemsinfo = SelectB2C_DHDITEM(new B2C_DHDITEMInfo() { JLBH = jlbh });
            // Keeps lines where ordered SPSL minus already returned THSL still exceeds picked
            // SJJHSL, with an empty THSL or SJJHSL counted as 0. Example: SPSL 5, THSL 1, SJJHSL 2
            // gives 4 > 2, so the line is kept with 2 units to return.
            B2C_DHDITEMInfo[] thorderItems = orderitemsinfo.Where(o => int.Parse(o.SPSL) - int.Parse(string.IsNullOrEmpty(o.THSL) ? "0" : o.THSL) > int.Parse(string.IsNullOrEmpty(o.SJJHSL) ? "0" : o.SJJHSL)).ToArray();

            if (thorderItems == null || thorderItems.Length <= 0)
            {
                msg = "无可退商品！";
                return false;
            }
            // If nothing on the order was picked, splitting would return everything, so a picked
            // total of 0 is refused and the user is told to stop the order instead.
            decimal sjjhslsum = orderitemsinfo.Sum(o => decimal.Parse(string.IsNullOrEmpty(o.SJJHSL) ? "0" : o.SJJHSL));
            if (sjjhslsum == 0)
            {
                msg = "此订单无实际捡货数量，请直接终止订单！";
                return false;
            }
            IEnumerable<B2C_DHDITEMInfo> orderitemszp = null;
            string jlbhnew = "";
            string _outErr = "";
            // CanReturn is checked before a new order number is drawn, and its message is passed
            // back as msg.
            if (!CanReturn(orderinfo.JLBH, ref _outErr))
            {
                msg = _outErr;
                return false;
            }
            // The new number serves as JLBH and CHANNEL_JLBH of the return header and of every
            // return line.
            jlbhnew = GetOrderNumber().ToString();
            // Checks all lines, not just thorderItems, so any line with ZPBJ "1" blocks the whole
            // split.
            orderitemszp = orderitemsinfo.Where(o => o.ZPBJ == "1");
            if (orderitemszp != null && orderitemszp.Count() > 0)
            {
                msg = "此订单包含赠品,只允许一起退货！";
                return false;
            }
            try
            {
                // dec is the current line's prorated sales amount and decTotal their sum for the
                // header XSJE. intDhsl is the current line's return quantity and intThsl their sum
                // for the header DHSL.
                decimal dec = 0, decTotal = 0;
                int intDhsl = 0, intThsl = 0;

                // The return header copies customer, delivery, channel and payment fields from the
                // original, and DHDBH points back to it.
                B2C_DHDInfo info = new B2C_DHDInfo();
                info.JLBH = jlbhnew;
                info.DHR = orderinfo.DHR;
                info.DHRQ = DateTime.Now.ToString();
                info.DHDBH = jlbh;
                info.DDLX = "1";
                info.STATUS = "4";
                info.SD = "0";
                info.BZ = "缺货，部分退货";
                info.CHANNEL_CODE = orderinfo.CHANNEL_CODE;
                info.CHANNEL_JLBH = jlbhnew;
                info.CHANNEL_APPID = orderinfo.CHANNEL_APPID;
                info.SHRMC = orderinfo.SHRMC;
                info.SHRMPHONE = orderinfo.SHRMPHONE;
                info.SHRPHONE = orderinfo.SHRPHONE;
                info.SHRADDRESS = orderinfo.SHRADDRESS;
                info.PSQYDM = orderinfo.PSQYDM;
                info.PSQYMC = orderinfo.PSQYMC;
                info.FDBH = orderinfo.FDBH;
                info.DDLY = orderinfo.DDLY;
                info.TGJLBH = orderinfo.TGJLBH;
                info.DHFS = orderinfo.DHFS;
                info.FKFS = orderinfo.FKFS;
                info.PSFS = orderinfo.PSFS;
                List<B2C_DHDITEMInfo> b2c_dhditeminfolist = new List<B2C_DHDITEMInfo>();
                B2C_DHDITEMInfo b2c_dhditeminfo = null;
                B2C_DHDITEM_CRMInfo b2c_dhditem_crm = new B2C_DHDITEM_CRMInfo();
                List<B2C_DHDITEM_CRMInfo> b2c_dhditem_crmlist = new List<B2C_DHDITEM_CRMInfo>();
                B2C_DHDITEM_CRMInfo orderItemcrminfo = null;
                int count = 0;
                decimal vipjine = 0;
                // Builds one negative line for each returnable line. A CRM line is added as well
                // when the original line has CRM rows, and only the first of those rows is used.
                foreach (B2C_DHDITEMInfo oi in thorderItems)
                {
                    B2C_DHDITEM_CRMInfo[] b2ccrmInfo = SelectB2C_DHDITEM_CRM(new B2C_DHDITEM_CRMInfo(oi.JLBH, oi.SUBINX, oi.INX));
                    orderItemcrminfo = null;
                    if (b2ccrmInfo != null && b2ccrmInfo.Length > 0)
                    {
                        orderItemcrminfo = b2ccrmInfo[0];
                    }
                    b2c_dhditeminfo = new B2C_DHDITEMInfo();
                    b2c_dhditeminfo.JLBH = jlbhnew;
                    b2c_dhditeminfo.INX = oi.INX;
                    b2c_dhditeminfo.SP_ID = oi.SP_ID;
                    //订单数量-已退数量-实际捡货数量
                    intDhsl = int.Parse(oi.SPSL) - int.Parse(string.IsNullOrEmpty(oi.THSL) ? "0" : oi.THSL) - int.Parse(string.IsNullOrEmpty(oi.SJJHSL) ? "0" : oi.SJJHSL);
                    // The filter above guarantees intDhsl > 0, so the "-" prefix always gives text
                    // such as "-2", which later decimal.Parse and int.Parse calls read back as
                    // negative.
                    b2c_dhditeminfo.SPSL = "-" + intDhsl;
                    intThsl += intDhsl;
                    b2c_dhditeminfo.LSDJ = oi.LSDJ;
                    b2c_dhditeminfo.CJJ = oi.CJJ;
                    // Prorates the original sales amount by the returned share, rounded to cents
                    // away from zero. Example: SPSL "-2", XSJE 30.00 and original SPSL 3 give -2 ×
                    // 30 / 3 = -20.00.
                    dec = Math.Round(decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.XSJE) ? "0" : oi.XSJE) / decimal.Parse(oi.SPSL), 2, MidpointRounding.AwayFromZero);
                    decTotal += dec;
                    b2c_dhditeminfo.XSJE = dec.ToString("F2");
                    b2c_dhditeminfo.DEPTID = oi.DEPTID;
                    b2c_dhditeminfo.CHANNEL_APPID = oi.CHANNEL_APPID;
                    b2c_dhditeminfo.CHANNEL_JLBH = jlbhnew;
                    // The coupon, discount and related amounts below use the same share, but they
                    // are rounded only by the "F2" formatting, not by Math.Round.
                    b2c_dhditeminfo.YHJE = (decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.YHJE) ? "0" : oi.YHJE) / decimal.Parse(oi.SPSL)).ToString("F2");
                    b2c_dhditeminfo.ZKJE = (decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.ZKJE) ? "0" : oi.ZKJE) / decimal.Parse(oi.SPSL)).ToString("F2");
                    b2c_dhditeminfo.HTZKJE = (decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.HTZKJE) ? "0" : oi.HTZKJE) / decimal.Parse(oi.SPSL)).ToString("F2");
                    b2c_dhditeminfo.MJZKJE = (decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.MJZKJE) ? "0" : oi.MJZKJE) / decimal.Parse(oi.SPSL)).ToString("F2");
                    b2c_dhditeminfo.ZKDBH = oi.ZKDBH;
                    b2c_dhditeminfo.MJDBH = oi.MJDBH;
                    b2c_dhditeminfo.TJBJ = oi.TJBJ;
                    b2c_dhditeminfo.ZPBJ = oi.ZPBJ;
                    b2c_dhditeminfo.BMDM = oi.BMDM;
                    b2c_dhditeminfo.ERPJLBH = oi.ERPJLBH;
                    b2c_dhditeminfo.SUBINX = oi.SUBINX;
                    b2c_dhditeminfo.FDBH = oi.FDBH;
                    b2c_dhditeminfo.SHDM = oi.SHDM;
                    b2c_dhditeminfo.CRMBMDM = oi.CRMBMDM;
                    b2c_dhditeminfo.ERPBMDM = oi.ERPBMDM;
                    b2c_dhditeminfo.MJJE = (decimal.Parse(b2c_dhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(oi.MJJE) ? "0" : oi.MJJE) / decimal.Parse(oi.SPSL)).ToString("F2");

                    // VIP discount amounts are prorated only when the original CRM row has a
                    // ZKL_VIP. Otherwise ZKJE_VIP and XFJE_QQKZK stay unset, while the other VIP
                    // fields are still copied.
                    if (orderItemcrminfo != null)
                    {
                        b2c_dhditem_crm = new B2C_DHDITEM_CRMInfo(jlbhnew, oi.SUBINX, oi.INX);
                        if (!string.IsNullOrEmpty(orderItemcrminfo.ZKL_VIP))
                        {
                            // ZKJD_VIP picks the precision: "0" gives 2 decimals, "1" gives whole
                            // units and "2" gives 1 decimal; any other value leaves the value
                            // unrounded before "F2". Example: ZKJE_VIP 10, SPSL 3, new SPSL -2
                            // gives -6.666…, which becomes "-7.00" under "1".
                            vipjine = decimal.Parse(orderItemcrminfo.ZKJE_VIP) / int.Parse(oi.SPSL) * int.Parse(b2c_dhditeminfo.SPSL);
                            if (orderItemcrminfo.ZKJD_VIP == "0")
                            {
                                vipjine = Math.Round(vipjine, 2, MidpointRounding.AwayFromZero);
                            }
                            if (orderItemcrminfo.ZKJD_VIP == "1")
                            {
                                vipjine = Math.Round(vipjine, 0, MidpointRounding.AwayFromZero);
                            }
                            if (orderItemcrminfo.ZKJD_VIP == "2")
                            {
                                vipjine = Math.Round(vipjine, 1, MidpointRounding.AwayFromZero);
                            }
                            b2c_dhditem_crm.ZKJE_VIP = vipjine.ToString("F2");
                            b2c_dhditem_crm.XFJE_QQKZK = (decimal.Parse(orderItemcrminfo.XFJE_QQKZK) / int.Parse(oi.SPSL) * int.Parse(b2c_dhditeminfo.SPSL)).ToString("F2");
                        }
                        b2c_dhditem_crm.ZKJD_VIP = orderItemcrminfo.ZKJD_VIP;
                        b2c_dhditem_crm.ZKTYPE_VIP = orderItemcrminfo.ZKTYPE_VIP;
                        b2c_dhditem_crm.ZKL_VIP = orderItemcrminfo.ZKL_VIP;
                        b2c_dhditem_crm.ZKDBH_VIP = orderItemcrminfo.ZKDBH_VIP;
                        b2c_dhditem_crmlist.Add(b2c_dhditem_crm);
                    }
                    count++;
                    b2c_dhditeminfolist.Add(b2c_dhditeminfo);
                }
                // Uses default decimal formatting of the sum of the per-line amounts, each already
                // rounded to cents. Example: -20.00 + -5.50 gives "-25.50".
                info.XSJE = decTotal.ToString();
                info.DHSL = "-" + intThsl;

                // dhdflag is kept and checked only after CRM and POS have succeeded, where it
                // decides whether the follow-up updates run.
                int dhdflag = insertB2C_DHD(info);
                // Lines are inserted after the header and one by one. No transaction is opened in
                // this method, so rows written before a later early return stay in place; a CRM or
                // POS failure voids the return order (status 10).
                foreach (B2C_DHDITEMInfo o in b2c_dhditeminfolist)
                {
                    InsertB2C_DHDItem(o);
                }
                foreach (B2C_DHDITEM_CRMInfo c in b2c_dhditem_crmlist)
                {
                    InsertB2C_DHDItem_CRM(c);
                }
                CrmBLL bll = new CrmBLL();
                // The member is looked up by the original DHR. Without a member record the CRM
                // refund is skipped and the flow goes on to POS.
                B2C_HYXXInfo b2chy = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = orderinfo.DHR });
                if (b2chy != null && !bll.CrmOrderRefund(jlbhnew, orderinfo.JLBH, b2chy.CRMHYID, b2chy.CRMHYK_NO, ref msg))
                {
                    baseDAL.ClearThDhd(orderinfo.JLBH, orderinfo.STATUS, orderinfo.FKQK, jlbhnew);
                    return false;
                }

                //向pos发送订单撤销
                string _mg = "";
                // The fixed "0" is passed on to Proc_B2CProcTHDHD.
                string elmsg = "0"; //记录是否是易联的交易退单：易联的自动退单 POS不处理
                // The POS request is keyed by the original order number as orderNum and the new
                // return number as tradeNo, with one goods entry for each return line.
                bfplatLib.PosOrderReturnRequestInfo request = new bfplatLib.PosOrderReturnRequestInfo()
                {
                    orderNum = info.DHDBH,
                    tradeNo = info.JLBH,
                    isTradeNo = 1,
                    ddly = "13",
                    returnFlag = "1",
                    storeId = info.FDBH,
                    goodsList = new List<bfplatLib.PosOrderReturnGood>()
                };
                foreach (var item in b2c_dhditeminfolist)
                {
                    // Quantities and amounts are the negative line values. totalAmount adds sales
                    // and discount amounts, so -20.00 and -2.00 give "-22.00".
                    request.goodsList.Add(new bfplatLib.PosOrderReturnGood()
                       {
                           id = item.SP_ID,
                           name = item.SPNAME,
                           inx = item.INX,
                           price = item.LSDJ,
                           count = item.SPSL,
                           amount = item.XSJE,
                           discount = item.ZKJE,
                           deptId = item.DEPTID,
                           totalAmount = (decimal.Parse(item.XSJE) + decimal.Parse(item.ZKJE)).ToString("F2")
                       });
                }
                bfplatLib.PosOrderReturnResponseInfo response = null;
                // A POS failure returns its message. The return order is voided (status 10), as on a
                // CRM failure, so a rerun starts afresh; the CRM reversal already made is kept.
                bool bPosReturn = bfplatLib.bfplatUtil.PosOrderReturn(request, CompanyCode, ref _mg, ref response);
                if (!bPosReturn)
                {
                    baseDAL.ClearThDhd(orderinfo.JLBH, orderinfo.STATUS, orderinfo.FKQK, jlbhnew);
                    msg = _mg;
                    return false;
                }
                // When the header insert did not report 1, the method returns false with the POS
                // message, although the CRM and POS reversals have already been made.
                if (dhdflag == 1)
                {
                    //处理完成则更改成已取货
                    UpdateB2C_DHD(new B2C_DHDInfo() { JLBH = jlbh, QHBJ = "2" });
                    baseDal.UpdateOldThsl(jlbh, jlbhnew);
                    UpdateThdItemZkje(jlbhnew, out _mg);
                    if (!string.IsNullOrEmpty(_mg))
                    {
                        msg = _mg;
                        return false;
                    }

                    Proc_B2CProcTHDHD(jlbhnew, elmsg, out _mg);
                    if (!string.IsNullOrEmpty(_mg))
                    {
                        msg = _mg;
                        return false;
                    }
                }
                else
                {
                    msg = _mg;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, such as a failed parse of a quantity or amount,
                // becomes msg. Unlike the CRM and POS branches, this path does not call
                // ClearThDhd.
                msg = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 客代排货票称
        /// </summary>
        public DataTable kdph_Getdhd_CSPHHZD(int pageSize, int pageIndex, B2C_DHDInfo dhdinfo, string jlbhbegin, string jlbhend, string dbegin, string dend, string skje, string ydhstart, string ydhend, string pch, string b2cshdm, string RYID, string psfs)
        {
            // Paging, ranges and filters are all handled by baseDAL; this method adds no logic.
            return baseDAL.kdph_Getdhd_CSPHHZD(pageSize, pageIndex, dhdinfo, jlbhbegin, jlbhend, dbegin, dend, skje, ydhstart, ydhend, pch, b2cshdm, RYID, psfs);
        }


        /// <summary>
        /// 得到客代排货票称总验证码
        /// </summary>
        public string Get_CSPHHZD_YZM(string jlbh)
        {
            // Passes straight to baseDAL.
            return baseDAL.Get_CSPHHZD_YZM(jlbh);
        }
        /// <summary>
        /// 售后-获取所有零售人员信息
        /// </summary>
        public DataTable GetRyxx(string person_id)
        {
            // Passes straight to baseDAL.
            return baseDAL.GetRyxx(person_id);
        }
        /// <summary>
        /// 售后-获得退货单（JSON格式）
        /// </summary>
        public string GetThOrderList(OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            // Returns the string built by baseDAL for this filter and user unchanged.
            return baseDAL.GetThOrderList(oB2cDhdInfo, CurrentUsr);
        }
        /// <summary>
        /// 售后-根据小票号查询出退货单详细信息
        /// </summary>
        public OrderRefundItemInfo GetThOrderItem(string jlbh)
        {
            // Get_thdhd must return at least one row, because only row 0 is read and it is read
            // without a count check.
            OrderRefundItemInfo orderrefiteminfo = new OrderRefundItemInfo();
            //退货单基本信息设定
            orderrefiteminfo.refundbaseinfo = new RefundBaseInfo();
            DataTable thdinfo = baseDAL.Get_thdhd(jlbh);
            orderrefiteminfo.refundbaseinfo.JLBH = thdinfo.Rows[0]["JLBH"].ToString();
            orderrefiteminfo.refundbaseinfo.CRMHYK_NO = thdinfo.Rows[0]["CRMHYK_NO"].ToString();
            orderrefiteminfo.refundbaseinfo.CRMHYID = thdinfo.Rows[0]["CRMHYID"].ToString();
            orderrefiteminfo.refundbaseinfo.DHRPHONE = thdinfo.Rows[0]["DHRPHONE"].ToString();
            orderrefiteminfo.refundbaseinfo.TKRQ = thdinfo.Rows[0]["TKRQ"].ToString();
            orderrefiteminfo.refundbaseinfo.DDLX = thdinfo.Rows[0]["DDLX_CN"].ToString();
            orderrefiteminfo.refundbaseinfo.QRRQ = thdinfo.Rows[0]["QRRQ"].ToString();
            orderrefiteminfo.refundbaseinfo.QRR = thdinfo.Rows[0]["QRRMC"].ToString();
            orderrefiteminfo.refundbaseinfo.SQRQ = thdinfo.Rows[0]["DHRQ"].ToString();
            orderrefiteminfo.refundbaseinfo.SQR = thdinfo.Rows[0]["SQRMC"].ToString();
            orderrefiteminfo.refundbaseinfo.THJE = thdinfo.Rows[0]["THJE"].ToString();
            orderrefiteminfo.refundbaseinfo.THR = thdinfo.Rows[0]["THRMC"].ToString();
            orderrefiteminfo.refundbaseinfo.THYY = thdinfo.Rows[0]["BZ"].ToString();
            orderrefiteminfo.refundbaseinfo.STATUSMC = thdinfo.Rows[0]["ZT"].ToString();
            orderrefiteminfo.refundbaseinfo.STATUS = thdinfo.Rows[0]["STATUS"].ToString();
            orderrefiteminfo.refundbaseinfo.YDDH = thdinfo.Rows[0]["DHDBH"].ToString();
            orderrefiteminfo.refundbaseinfo.ZDDH = thdinfo.Rows[0]["ZDDH"].ToString();
            orderrefiteminfo.refundbaseinfo.SCCDYF = thdinfo.Rows[0]["SCCDYF"].ToString();
            orderrefiteminfo.refundbaseinfo.GKCDYF = thdinfo.Rows[0]["GKCDYF"].ToString();
            orderrefiteminfo.refundbaseinfo.YDFKRQ = thdinfo.Rows[0]["YDFKRQ"].ToString();
            orderrefiteminfo.refundbaseinfo.TDLX = thdinfo.Rows[0]["YDDQZT"].ToString();
            orderrefiteminfo.refundbaseinfo.SCBZ = thdinfo.Rows[0]["SCBZ"].ToString();
            orderrefiteminfo.refundbaseinfo.TKBZ = thdinfo.Rows[0]["TKBZ"].ToString();
            orderrefiteminfo.refundbaseinfo.YFJE = thdinfo.Rows[0]["YFJE"].ToString();
            orderrefiteminfo.refundbaseinfo.YDYFJE = thdinfo.Rows[0]["YDYFJE"].ToString();
            // Shown with its sign flipped, so a stored QMQJE of -5 is displayed as "5".
            orderrefiteminfo.refundbaseinfo.QMQJE = (-1 * decimal.Parse(thdinfo.Rows[0]["QMQJE"].ToString())).ToString();
            orderrefiteminfo.refundbaseinfo.SPJE = thdinfo.Rows[0]["SPJE"].ToString();
            orderrefiteminfo.refundbaseinfo.DHFS = thdinfo.Rows[0]["DHFS"].ToString();
            // The actual refund is SPJE (empty counts as 0) + YFJE + raw QMQJE - HWGSJ - GKCDYF.
            // Example: 100 + 10 + (-5) - 3 - 2 = 100. The other columns must parse as decimals.
            orderrefiteminfo.refundbaseinfo.SJTHJE = (decimal.Parse(thdinfo.Rows[0]["SPJE"].ToString() == "" ? "0" : thdinfo.Rows[0]["SPJE"].ToString()) + decimal.Parse(thdinfo.Rows[0]["YFJE"].ToString()) + decimal.Parse(thdinfo.Rows[0]["QMQJE"].ToString()) - decimal.Parse(thdinfo.Rows[0]["HWGSJ"].ToString()) - decimal.Parse(thdinfo.Rows[0]["GKCDYF"].ToString())).ToString();
            orderrefiteminfo.refundbaseinfo.HWGSJ = thdinfo.Rows[0]["HWGSJ"].ToString();

            //退款方式
            orderrefiteminfo.paymentinfo = new OrderPaymentInfo();
            DataTable dt_fkfs = baseDAL.Get_THD_FKFS(jlbh);
            // For a return still in status "0", zero-amount rows are added for refund method "3",
            // and for "2" when no "2" row exists yet, so those methods appear in the table.
            if (orderrefiteminfo.refundbaseinfo.STATUS == "0")
            {
                DataRow drFK = dt_fkfs.NewRow();
                drFK["FKFS"] = "3";
                drFK["NAME"] = "平退满减现金";
                drFK["FKJE"] = "0.00";
                dt_fkfs.Rows.Add(drFK);
                if (dt_fkfs.Select("FKFS='2'").Length <= 0)
                {
                    DataRow drYHQ = dt_fkfs.NewRow();
                    drYHQ["FKFS"] = "2";
                    drYHQ["NAME"] = "扣减券";
                    drYHQ["FKJE"] = "0.00";
                    dt_fkfs.Rows.Add(drYHQ);
                }
            }
            orderrefiteminfo.paymentinfo.dt_fkfs = dt_fkfs;
            //退货单商品信息
            DataTable dt_sp = baseDAL.Get_THD_SP(jlbh);
            // spxxinfo is left null when the return order has no goods rows.
            if (dt_sp.Rows.Count > 0)
            {
                orderrefiteminfo.spxxinfo = new SpxxInfo[dt_sp.Rows.Count];
                for (int i = 0; i < dt_sp.Rows.Count; i++)
                {
                    orderrefiteminfo.spxxinfo[i] = new SpxxInfo();
                    orderrefiteminfo.spxxinfo[i].sp_id = dt_sp.Rows[i]["SP_ID"].ToString();
                    orderrefiteminfo.spxxinfo[i].spcode = dt_sp.Rows[i]["XSMSPCODE"].ToString();
                    orderrefiteminfo.spxxinfo[i].spname = dt_sp.Rows[i]["SPNAME"].ToString();
                    orderrefiteminfo.spxxinfo[i].spsl = dt_sp.Rows[i]["SPSL"].ToString();
                    orderrefiteminfo.spxxinfo[i].cjj = dt_sp.Rows[i]["CJJ"].ToString();
                    orderrefiteminfo.spxxinfo[i].xsje = dt_sp.Rows[i]["XSJE"].ToString();
                }
            }

            //退货单优惠券信息
            DataTable dt_yhqzkxx = baseDal.GetZkxx(jlbh);
            // TYPEMC is filled with the EnumDiscountType member name for each row's numeric
            // ZKTYPE. dhdcxxxinfo is assigned only when there are rows.
            dt_yhqzkxx.Columns.Add("TYPEMC");
            if (dt_yhqzkxx != null && dt_yhqzkxx.Rows.Count > 0)
            {
                foreach (DataRow dr in dt_yhqzkxx.Rows)
                {
                    string typemc = Enum.GetName(typeof(SysParam.EnumDiscountType), int.Parse(dr["ZKTYPE"].ToString()));
                    dr["TYPEMC"] = typemc;
                }
                orderrefiteminfo.dhdcxxxinfo = dt_yhqzkxx;
            }

            return orderrefiteminfo;
        }

        public bool Set_ThdZZ(string jlbh, string dhdbh, string iZxrId, string sZxrMc, ref string rMsg)
        {
            // The ERP cancellation runs first and outside the DAL transaction; on failure its
            // result and the rMsg it set are returned unchanged.
            rMsg = "";

            ErpBLL erpbll = new ErpBLL();
            bool result = erpbll.ErpRefundOrderCancel(jlbh, iZxrId, sZxrMc, out rMsg);
            if (result == true)
            {
                // isxntg is read before the transaction begins and decides later whether voucher
                // data is restored.
                bool XnFlag = baseDAL.isxntg(dhdbh);
                baseDAL.BeginTransaction();
                B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                info.JLBH = jlbh;
                info.CZR = iZxrId.ToString();
                info.CZRMC = sZxrMc;
                info.FLAG = "1";
                // Records step "10" with status OrderProcessStatus.Other through OrderHandle,
                // which uses the same status as its third argument.
                info.STEP = "10";
                info.STATUS = ((int)OrderProcessStatus.Other).ToString();
                if (baseDAL.OrderHandle(info, ref rMsg, ((int)OrderProcessStatus.Other).ToString()))
                {
                    // Only -1 from Set_THd_DaiChuLi counts as failure; any other value goes on.
                    int rs = baseDAL.Set_THd_DaiChuLi(jlbh);
                    if (rs == -1)
                    {
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }
                else
                {
                    baseDAL.AbortTransaction();
                    return false;
                }

                if (XnFlag)
                {
                    // When voucher recovery fails, the order-state change above is aborted as well
                    // and rMsg explains why.
                    if (!baseDAL.RecoverVoucherStatus(jlbh))
                    {
                        rMsg = "恢复券数据失败";
                        baseDAL.AbortTransaction();
                        return false;
                    }
                }
                // Commits only after the state change, the Set_THd_DaiChuLi update and any voucher
                // recovery have all succeeded.
                baseDAL.CommitTransaction();
                return true;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// 售后-获得退货单申请中的商品信息
        /// </summary>
        public DataTable GetApplicationReturnOrderItemInfo(string jlbh)
        {
            // Passes straight to baseDAL.
            DataTable dtSpxx = baseDAL.Get_Appl_ReturnDhdItem(jlbh);
            return dtSpxx;
        }

        /// <summary>
        /// 售后-获得退货单申请中的商品信息（含图片地址）
        /// </summary>
        public DataTable GetApplicationReturnOrderItemInfo(string jlbh, string tpgg)
        {
            // Adds the class's imgwebip and the given tpgg so the DAL can build image addresses
            // for each item.
            DataTable dtSpxx = baseDAL.Get_Appl_ReturnDhdItem_QD(jlbh, imgwebip, tpgg);
            return dtSpxx;
        }

        /// <summary>
        /// 售后-获得退货单满足条件的总记录数
        /// </summary>
        public int GetThOrderCount(OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            // Takes the same filter and user as the paged GetThOrderList, so a caller can pair the
            // total count with one page.
            return baseDAL.GetThOrderCount(oB2cDhdInfo, CurrentUsr);
        }

        public DataTable GetThOrderList(int pageSize, int pageIndex, OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            // Passes straight to baseDAL.
            return baseDAL.GetThOrderList(pageSize, pageIndex, oB2cDhdInfo, CurrentUsr);
        }
        /// <summary>
        /// 售后-退单审核
        /// </summary>
        public bool Set_THdShenHe(string jlbh, string iZxrId, string sZxrMc, string dhdbh, string scbz, DataTable fkfsdt, ref string rMsg)
        {
            rMsg = "";
            B2C_DHDInfo _thdinfo = new B2C_DHDInfo() { JLBH = jlbh };
            // SelectB2C_DHD runs twice here; a missing return order gives "订单不存在". Only a return
            // in status "0" can be reviewed.
            _thdinfo = SelectB2C_DHD(_thdinfo).Length > 0 ? SelectB2C_DHD(_thdinfo)[0] : null;
            if (_thdinfo == null)
            {
                rMsg = "订单不存在";
                return false;
            }
            if (_thdinfo.STATUS != "0")
            {
                rMsg = "订单状态不对，不能审核";
                return false;
            }



            try
            {
                double newPsje = 0;
                string channelfkfs = string.Empty;
                // Everything from here on runs in one transaction, which the catch block aborts on
                // any exception.
                baseDAL.BeginTransaction();

                // For channel "100002", the original order's delivery fee is moved onto the return
                // order and the original is set to STATUS "5". This happens only while the
                // original is in status 0, 1, 2 or 8. Otherwise newPsje stays 0 and channelfkfs
                // stays empty.
                if (_thdinfo.CHANNEL_CODE == "100002")
                {
                    //获取原订单
                    var dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = _thdinfo.DHDBH });
                    if (dhdinfo.STATUS == "0" || dhdinfo.STATUS == "1" || dhdinfo.STATUS == "2" || dhdinfo.STATUS == "8")
                    {
                        //退单-关西回收商品金额
                        var ordermode = baseDAL.GetObjectList<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { JLBH = (dhdinfo.JLBH) });

                        // The first payment row of the original with YFJE > 0 sets which refund
                        // method carries the delivery fee.
                        var p = ordermode.Find(o => double.Parse(o.YFJE) > 0);
                        if (p != null)
                        {
                            //获取原订单退款方式
                            channelfkfs = p.FKFS;
                        }
                        // Example: an original PSJE of 8 gives newPsje -8, written to the return
                        // order as "-8.00".
                        newPsje = (0 - double.Parse(string.IsNullOrEmpty(dhdinfo.PSJE) ? "0" : dhdinfo.PSJE));
                        _thdinfo.PSJE = newPsje.ToString("F2");
                        baseDAL.UpdateObject<B2C_DHDInfo>(_thdinfo);
                        baseDAL.UpdateObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = dhdinfo.JLBH, STATUS = "5" });
                    }

                }

                //退款方式设定
                if (fkfsdt != null && fkfsdt.Rows.Count > 0)
                {
                    foreach (DataRow drFKFS in fkfsdt.Rows)
                    {
                        B2C_DHDFKFSInfo fkfsinfo = new B2C_DHDFKFSInfo();
                        fkfsinfo.JLBH = jlbh;
                        fkfsinfo.FKFS = drFKFS["FKFS"].ToString();
                        // The method that carries the delivery fee also gets it in its refund
                        // amount. Example: FKJE 50 with newPsje -8 gives |50 - (-8)| = 58, stored
                        // as FKJE "-58.00" and YFJE "-8.00".
                        if (channelfkfs == fkfsinfo.FKFS)
                        {
                            fkfsinfo.YFJE = (newPsje).ToString("F2");
                            fkfsinfo.FKJE = (0 - Math.Abs(double.Parse(drFKFS["FKJE"].ToString()) - newPsje)).ToString("F2");
                        }
                        else
                        {
                            // Other methods are stored as the negative of the absolute amount, so
                            // both 20 and -20 become "-20.00".
                            fkfsinfo.FKJE = (0 - Math.Abs(double.Parse(drFKFS["FKJE"].ToString()))).ToString("F2");
                        }

                        fkfsinfo.FKFSNAME = drFKFS["NAME"].ToString();
                        baseDAL.UpdateDHDFKFS(fkfsinfo);
                    }
                }

                // The two branches differ only in STEP ("7" when isxntg is true, "1" otherwise).
                // Each records Modify, updates SCBZ and requires ThdUpdateOldDhdYhStatus to change
                // at least one row before it commits.
                bool XnFlag = baseDAL.isxntg(dhdbh);
                if (XnFlag == true)
                {
                    B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                    info.JLBH = jlbh;
                    info.CZR = iZxrId;
                    info.CZRMC = sZxrMc;
                    info.STEP = "7";
                    info.FLAG = "1";
                    info.STATUS = ((int)OrderProcessStatus.Modify).ToString();
                    if (baseDAL.OrderHandle(info, ref rMsg, ((int)OrderProcessStatus.Modify).ToString()))
                    {
                        if (!baseDAL.UpdateSCBZ(jlbh, scbz))
                        {
                            rMsg = "更新b2c_dhd.scbz失败";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        // A result of 0 or less counts as failure and aborts the whole review,
                        // including the refund method updates above.
                        if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                        {
                            rMsg = "更新原订单用户状态失败";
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
                else
                {
                    B2C_DHDZTInfo info = new B2C_DHDZTInfo();
                    info.JLBH = jlbh;
                    info.CZR = iZxrId.ToString();
                    info.CZRMC = sZxrMc;
                    info.STEP = "1";
                    info.FLAG = "1";
                    info.STATUS = ((int)OrderProcessStatus.Modify).ToString();
                    if (baseDAL.OrderHandle(info, ref rMsg, ((int)OrderProcessStatus.Modify).ToString()))
                    {
                        if (!baseDAL.UpdateSCBZ(jlbh, scbz))
                        {
                            rMsg = "更新b2c_dhd.scbz失败";
                            baseDAL.AbortTransaction();
                            return false;
                        }
                        if (baseDAL.ThdUpdateOldDhdYhStatus(jlbh) <= 0)
                        {
                            rMsg = "更新原订单用户状态失败";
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
            }
            catch (Exception ex)
            {
                // Logged under the original order number. rMsg is left as it was, so the caller
                // may get false with an empty message.
                _log.Error("退单审核-" + dhdbh, ex);
                baseDAL.AbortTransaction();
                return false;
            }
        }
    }
}
