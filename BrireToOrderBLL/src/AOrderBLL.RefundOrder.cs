/*
 * Creates a refund order against an existing order and pushes it through the connected CRM, ERP
 * and card systems. It first checks, outside any transaction, that the original order exists, that
 * the caller may refund it, the group-buy vouchers, the gift rule for partial refunds, and that
 * CRM and ERP have finished with the original. In one transaction it then writes the refund header
 * and negative item lines scaled from the original lines, copies the CRM and ERP discount rows,
 * writes refunded quantities back to the original and marks vouchers. External refund calls
 * follow; if any of them fails, ClearThDhd undoes the committed refund in a fresh transaction. A
 * final transaction runs the refund procedure and sets the status of the refund order and, when
 * isZzOrder is set, of the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data.Common;
using System.Data;
using System.Data.SqlTypes; 
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using AbroadBuyLib;
using System.Security.Cryptography;
using System.Web.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL : BaseBLL
    {
        /// <summary>
        /// Writes refund order thdbh for original order oldJlbh. It returns true only when every
        /// stage succeeds. On failure rMsg holds the reason, which comes either from a literal here
        /// or from whichever call failed. isHtRequest selects the back-office permission check and
        /// the original's final status; isZzOrder changes the PSJE copy and the status handling at
        /// the end.
        /// </summary>
        public bool SaveRefundOrder(string thdbh,string oldJlbh, string thfs,string psfs, string thyy, bool isHtRequest, bool isZzOrder, string userId, string userName, List<RefundOrderProductInfo> orderItem, List<RefundOrderProductVoucherInfo> orderItemVoucherList, string companyCode, ref  string rMsg)
        {
            // Later steps treat a non-empty rMsg as failure, so it starts empty; several calls
            // below also overwrite it through ref or out.
            rMsg = "";
            // gqcksl is the quantity still refundable on one original line and thsl the quantity
            // requested for it. The decimal totals and thsl_total add up across lines and are
            // written to the header after the loop.
            float gqcksl = 0, thsl = 0;
            decimal thjexsje = 0, thjehwgsj = 0, thjegsje = 0, thjexfsje = 0,thjezzsje=0;
            float thsl_total = 0;

            B2C_DHDInfo thb2cdhdinfo = new B2C_DHDInfo();
            B2C_DHDInfo old_b2cdhdinfo = new B2C_DHDInfo();
            B2C_DHDITEMInfo thb2cdhditeminfo = new B2C_DHDITEMInfo();
            B2C_DHDITEMInfo old_b2cdhditeminfo = new B2C_DHDITEMInfo();

            //CRM积分部分用到的变量
            List<B2C_DHDITEM_CRMInfo> old_b2cdhditemcrminfolist = new List<B2C_DHDITEM_CRMInfo>();
            // Loaded once for the whole original order; inside the item loop the rows are filtered
            // by INX, so each original line's CRM discount rows are copied onto its refund line.
            old_b2cdhditemcrminfolist = baseDAL.GetObjectList<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo() { JLBH = oldJlbh });

            //ERP促销部分用到的变量
            List<B2C_DHDITEM_ERPInfo> old_b2cdhditemerpinfolist = new List<B2C_DHDITEM_ERPInfo>();
            old_b2cdhditemerpinfolist = baseDAL.GetObjectList<B2C_DHDITEM_ERPInfo>(new B2C_DHDITEM_ERPInfo() { JLBH = oldJlbh });

            old_b2cdhdinfo.JLBH = oldJlbh;
            // Replaces the object assigned just above with the stored header; a null result means
            // oldJlbh does not exist.
            old_b2cdhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = oldJlbh });
            if (old_b2cdhdinfo == null)
            {
                rMsg = "未找到原订单";
                return false;
            }

            // Requests not from the back office may only refund orders whose DHR equals userId;
            // back-office requests are checked through IsOrderQx.
            if (!isHtRequest && old_b2cdhdinfo.DHR != userId)
            {
                rMsg = "您没有申请此单退货的权限";
                return false;
            }

            if (isHtRequest && !baseDal.IsOrderQx(userId, oldJlbh))
            {
                rMsg = "您没有申请此单退货的权限";
                return false;
            }
            
            // Verify rows linked to the original order. When any exist, each refunded unit must be
            // matched by exactly one voucher. For example, lines with THSL "1" and "2" need three
            // distinct IDENTNO values.
            List<B2C_TUANVERIFYInfo> tuanVerifyList = baseDAL.GetObjectList<B2C_TUANVERIFYInfo>(new B2C_TUANVERIFYInfo() { DHDBH = oldJlbh });
            if (tuanVerifyList != null && tuanVerifyList.Count > 0)
            {
                if (orderItemVoucherList == null || orderItemVoucherList.Count() <= 0)
                {
                    rMsg = "请选择要退的券";
                    return false;
                }

                // ParseThsl counts an empty or non-numeric THSL as 0 here, so such a line adds no
                // units to the total compared with the voucher count.
                if (orderItemVoucherList.Count() != orderItem.Sum(s => ParseThsl(s.THSL)))
                {
                    rMsg = "要退的商品数量和券数量不相等";
                    return false;
                }

                B2C_TUANVERIFYInfo model = null;
                foreach (RefundOrderProductVoucherInfo item in orderItemVoucherList)
                {
                    // SingleOrDefault throws if two verify rows share an IDENTNO; this sits
                    // outside the try block, so the exception reaches the caller.
                    model = tuanVerifyList.SingleOrDefault(s => s.IDENTNO == item.IDENTNO);
                    if (model == null)
                    {
                        rMsg = "您要退的券不存在";
                        return false;
                    }

                    // Only vouchers in status "0" can be refunded.
                    if (model.STATUS != "0")
                    {
                        rMsg = "您要退的券已消费或已退款,不能申请退款";
                        return false;
                    }

                    if (orderItemVoucherList.Count(v => v.IDENTNO == item.IDENTNO) > 1)
                    {
                        rMsg = "您要退的券重复";
                        return false;
                    }

                    // Keeps the verify row's ID on the request item so the vouchers can be marked
                    // with the refund number and status "4" after the lines are written.
                    item.ID = model.ID;
                }                
            }


            // When the requested total differs from the original header's DHSL, the refund is
            // partial. A partial refund is refused if any original line has ZPBJ "1", so those
            // lines only leave together with a whole-order refund.
            if (orderItem.Sum(s => ParseThsl(s.THSL)) != float.Parse(old_b2cdhdinfo.DHSL))//检查是否是整单退货
            {
                //非整单退货
                List<B2C_DHDITEMInfo> dddhWithoutFilter = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = oldJlbh });
                if (dddhWithoutFilter.Where(o => o.ZPBJ == "1").Count() > 0)
                {
                    rMsg = "此订单包含赠品,赠品只允许一起退货!";
                    baseDAL.AbortTransaction();
                    return false;
                }
            }

            CrmBLL crmBll = new CrmBLL();
            // CRM must report the original as processed; when GetOrderDHFS returns "7", that check
            // is bypassed.
            bool isSentCrm = crmBll.IsRefundCrmOrder(oldJlbh, ref rMsg);//已推crm订单
            string refundFs = baseDAL.GetOrderDHFS(oldJlbh);
            if (refundFs == "7")
            {
                isSentCrm = true;
            }
            if (!isSentCrm)
            {
                rMsg = "crm系统未处理完订单,不能申请退货";
                return false;
            }

            IErpBLL isErpPosbll = new SuperMarkErpPosBLL();
            // The out parameter replaces any message left by the CRM check.
            bool isSentErp = isErpPosbll.IsRefundErpOrder(oldJlbh, out rMsg);
            if (!isSentErp)
            {
                rMsg = "erp系统未处理完订单,不能申请退货";
                return false;
            }

            // Orders from channel code 200006 are not turned into a refund order. The cancel
            // request goes to that channel, and the original is moved to status "5" through
            // OrderHandle, whose result is returned.
            if (old_b2cdhdinfo.CHANNEL_CODE == "200006")
            {
                if (!bfplatLib.bfplatUtil.CanDaoOrderCancel(new bfplatLib.CandDaoOrderCancelRequest() { orderId = old_b2cdhdinfo.CHANNEL_JLBH }, companyCode, ref rMsg))
                {
                    return false;
                }

                //更新订单状态
                B2C_DHDZTInfo zOldOrder = new B2C_DHDZTInfo();
                zOldOrder.JLBH = old_b2cdhdinfo.JLBH;
                zOldOrder.CZR = userId;
                zOldOrder.CZRMC = userName;
                zOldOrder.STEP = "-1";
                zOldOrder.FLAG = "1";
                zOldOrder.BZ = rMsg;
                zOldOrder.STATUS = "5";

                return new AOrderBLL().OrderHandle(zOldOrder, ref rMsg, "5");
            }

            // The refund header copies the customer, delivery, store and channel fields from the
            // original. DHDBH links it back to oldJlbh, and DDLX "1" with STATUS "0" marks a new
            // refund.
            thb2cdhdinfo.JLBH = thdbh;
            thb2cdhdinfo.DHR = old_b2cdhdinfo.DHR;
            thb2cdhdinfo.DHRQ = DateTime.Now.ToString();
            thb2cdhdinfo.DEPTID = old_b2cdhdinfo.DEPTID;
            thb2cdhdinfo.DHDBH = oldJlbh;
            thb2cdhdinfo.BZ = thyy;
            thb2cdhdinfo.DDLX = "1";
            thb2cdhdinfo.STATUS = "0";           
            thb2cdhdinfo.SD = "0";
            thb2cdhdinfo.SHRMC =  old_b2cdhdinfo.SHRMC;
            thb2cdhdinfo.SHRMPHONE = old_b2cdhdinfo.SHRMPHONE;
            thb2cdhdinfo.SHRPHONE = old_b2cdhdinfo.SHRPHONE;
            thb2cdhdinfo.SHRADDRESS = old_b2cdhdinfo.SHRADDRESS;
            thb2cdhdinfo.PSQYDM = old_b2cdhdinfo.PSQYDM;
            thb2cdhdinfo.PSQYMC = old_b2cdhdinfo.PSQYMC;
            thb2cdhdinfo.CWSHBJ = old_b2cdhdinfo.CWSHBJ;
            thb2cdhdinfo.DDLY = old_b2cdhdinfo.DDLY;
            thb2cdhdinfo.FDBH = old_b2cdhdinfo.FDBH;
            thb2cdhdinfo.TGJLBH = old_b2cdhdinfo.TGJLBH;

            thb2cdhdinfo.FKFS = old_b2cdhdinfo.FKFS;
            // Caller-chosen delivery and refund methods win when non-empty; otherwise the
            // original's values are kept.
            thb2cdhdinfo.PSFS = string.IsNullOrEmpty(psfs) ? old_b2cdhdinfo.PSFS : psfs;
            //修改为用户选择的退货方式
            thb2cdhdinfo.DHFS = string.IsNullOrEmpty(thfs) ? old_b2cdhdinfo.DHFS : thfs;
            thb2cdhdinfo.CHANNEL_APPID = old_b2cdhdinfo.CHANNEL_APPID;
            thb2cdhdinfo.CHANNEL_CODE = old_b2cdhdinfo.CHANNEL_CODE;
            thb2cdhdinfo.CHANNEL_JLBH = old_b2cdhdinfo.CHANNEL_JLBH;

            // Only isZzOrder refunds carry the original's PSJE onto the refund header.
            if (isZzOrder)
            {
                thb2cdhdinfo.PSJE = old_b2cdhdinfo.PSJE;
                if (!string.IsNullOrEmpty(old_b2cdhdinfo.PSJE))
                {
                    decimal.Parse(old_b2cdhdinfo.PSJE);
                }
            }
            try
            {
                // First transaction. The header goes in before its lines, and its quantity and
                // amount totals are only filled in by UpdateB2C_DHD after the loop.
                baseDAL.BeginTransaction();
                baseDAL.InsertObject(thb2cdhdinfo);

                //根据每项退货数量添加退货表体信息
                foreach (RefundOrderProductInfo model in orderItem)
                {
                    // Each requested item points at an original line by dhditemInx; an unknown
                    // index aborts the whole refund.
                    old_b2cdhditeminfo = GetOrderItem(oldJlbh, model.dhditemInx);
                    if (old_b2cdhditeminfo == null)
                    {
                        rMsg = "未找到原始订单";
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    thsl = ParseThsl(model.THSL);
                    // Refundable quantity is ordered quantity minus quantity already refunded,
                    // with an empty THSL taken as 0. For example, SPSL "5" with THSL "2" leaves 3.
                    gqcksl = float.Parse(old_b2cdhditeminfo.SPSL) - float.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.THSL) ? "0" : old_b2cdhditeminfo.THSL);
                    thsl_total += thsl;

                    // Checks run in this order: empty input, non-positive quantity, nothing left
                    // to refund, then more requested than remains. Any failure rolls back
                    // everything inserted so far, including the header.
                    if (model.THSL == "")
                    {
                        rMsg = "请录入商品<" + old_b2cdhditeminfo.SPNAME + ">退货数量";
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    if (thsl <= 0)
                    {
                        rMsg = "商品<" + old_b2cdhditeminfo.SPNAME + ">退货数量不允许为0";
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    if (gqcksl <= 0)
                    {
                        rMsg = "商品<" + old_b2cdhditeminfo.SPNAME + ">无可退数量";
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    if (gqcksl < thsl)//退货数量大于可退数量
                    {
                        rMsg = "商品<" + old_b2cdhditeminfo.SPNAME + ">退货数量大于可退数量";
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    // One item object is reused for every line. Each pass reassigns its fields
                    // from the current original line before InsertB2C_DHDItem writes it.
                    thb2cdhditeminfo.CHANNEL_APPID = old_b2cdhditeminfo.CHANNEL_APPID;
                    thb2cdhditeminfo.CHANNEL_JLBH = old_b2cdhditeminfo.CHANNEL_JLBH;
                    thb2cdhditeminfo.JLBH = thdbh;
                    thb2cdhditeminfo.INX = old_b2cdhditeminfo.INX;
                    thb2cdhditeminfo.SP_ID = old_b2cdhditeminfo.SP_ID;
                    // Refund quantities are stored negative, and the amounts below follow from
                    // that sign.
                    thb2cdhditeminfo.SPSL = (-1 * System.Math.Abs(thsl)).ToString(); //退货取负数
                    thb2cdhditeminfo.LSDJ = old_b2cdhditeminfo.LSDJ;
                    thb2cdhditeminfo.CJJ = old_b2cdhditeminfo.CJJ;
                    // Each amount is the original amount times the refunded share of the quantity,
                    // rounded to two places. For example, SPSL "-2" against an original SPSL "3"
                    // with XSJE "90.00" gives -2 * 90 / 3 = "-60.00".
                    thb2cdhditeminfo.XSJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(old_b2cdhditeminfo.XSJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    // YHJE, ZKJE, MJZKJE, HTZKJE and MJJE use the same proportional formula, and
                    // an empty original value counts as 0.
                    thb2cdhditeminfo.YHJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.YHJE) ? "0" : old_b2cdhditeminfo.YHJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.ZKJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.ZKJE) ? "0" : old_b2cdhditeminfo.ZKJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.MJZKJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.MJZKJE) ? "0" : old_b2cdhditeminfo.MJZKJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.HTZKJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.HTZKJE) ? "0" : old_b2cdhditeminfo.HTZKJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.DEPTID = old_b2cdhditeminfo.DEPTID;
                    thb2cdhditeminfo.ZPBJ = old_b2cdhditeminfo.ZPBJ;
                    thb2cdhditeminfo.SHDM = old_b2cdhditeminfo.SHDM;
                    thb2cdhditeminfo.ZKDBH = old_b2cdhditeminfo.ZKDBH;
                    thb2cdhditeminfo.MJDBH = old_b2cdhditeminfo.MJDBH;
                    thb2cdhditeminfo.MJJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.MJJE) ? "0" : old_b2cdhditeminfo.MJJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.BMDM = old_b2cdhditeminfo.BMDM;
                    thb2cdhditeminfo.SUBINX = old_b2cdhditeminfo.SUBINX;
                    thb2cdhditeminfo.FDBH = old_b2cdhditeminfo.FDBH;
                    thb2cdhditeminfo.SPNAME = old_b2cdhditeminfo.SPNAME;
                    thb2cdhditeminfo.ERPBMDM = old_b2cdhditeminfo.ERPBMDM;
                    thb2cdhditeminfo.CRMBMDM = old_b2cdhditeminfo.CRMBMDM;


                    // HWGSJ, GSJE, XFSJE and ZZSJE are scaled the same way and then added to the
                    // header totals.
                    thb2cdhditeminfo.HWGSJ = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.HWGSJ) ? "0" : old_b2cdhditeminfo.HWGSJ) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.GSJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.GSJE) ? "0" : old_b2cdhditeminfo.GSJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.XFSJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.XFSJE) ? "0" : old_b2cdhditeminfo.XFSJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");
                    thb2cdhditeminfo.ZZSJE = (decimal.Parse(thb2cdhditeminfo.SPSL) * decimal.Parse(string.IsNullOrEmpty(old_b2cdhditeminfo.ZZSJE) ? "0" : old_b2cdhditeminfo.ZZSJE) / decimal.Parse(old_b2cdhditeminfo.SPSL)).ToString("F2");

                    // The totals are built from the already rounded strings, so the header equals
                    // the sum of its written lines.
                    thjehwgsj += decimal.Parse(thb2cdhditeminfo.HWGSJ);
                    thjegsje += decimal.Parse(thb2cdhditeminfo.GSJE);
                    thjexfsje += decimal.Parse(thb2cdhditeminfo.XFSJE);
                    thjezzsje += decimal.Parse(thb2cdhditeminfo.ZZSJE);
                    thjexsje += decimal.Parse(thb2cdhditeminfo.XSJE);

                    InsertB2C_DHDItem(thb2cdhditeminfo);

                    //同时更新crm积分部分的退货信息

                    if (old_b2cdhditemcrminfolist != null && old_b2cdhditemcrminfolist.Count > 0)
                    {
                        // Every CRM row of the matching original line is copied under the refund
                        // number with JF "0". ZKJE_VIP is scaled by the ratio of refund XSJE to
                        // original XSJE. For example, 9.00 * -60.00 / 90.00 gives "-6.00".
                        List<B2C_DHDITEM_CRMInfo> crmlist = old_b2cdhditemcrminfolist.FindAll(o => o.INX == old_b2cdhditeminfo.INX);
                        if (crmlist != null)
                        {
                            foreach (B2C_DHDITEM_CRMInfo item in crmlist)
                            {
                                baseDAL.InsertObject(new B2C_DHDITEM_CRMInfo()
                                {
                                    JLBH = thb2cdhditeminfo.JLBH,
                                    SUBINX = thb2cdhditeminfo.SUBINX,
                                    INX = thb2cdhditeminfo.INX,
                                    SHDM = thb2cdhditeminfo.SHDM,
                                    FDBH = thb2cdhditeminfo.FDBH,
                                    BMDM = thb2cdhditeminfo.BMDM,
                                    JF = "0",//退货时,将此商品返还的积分记为0
                                    ZKJE_VIP = (decimal.Parse(item.ZKJE_VIP) * decimal.Parse(thb2cdhditeminfo.XSJE) / decimal.Parse(old_b2cdhditeminfo.XSJE)).ToString("F2"),
                                    SJJHSL = thb2cdhditeminfo.SJJHSL,
                                    ZKDBH_VIP = item.ZKDBH_VIP,
                                    ZKL_VIP = item.ZKL_VIP,
                                    ZKJD_VIP = item.ZKJD_VIP,
                                    ZKTYPE_VIP = item.ZKTYPE_VIP,
                                    XFJE_QQKZK = "0"
                                });
                            }
                        }
                    }

                    //同时更新erp促销部分的退货信息

                    if (old_b2cdhditemerpinfolist != null && old_b2cdhditemerpinfolist.Count > 0)
                    {
                        // ERP promotion rows are copied the same way. ZKJE uses the same XSJE
                        // ratio, ERPBMDM takes the line's BMDM, and ZKDBH, ZKL, ZKJD, ZKTYPE,
                        // JSLBFAID, FDINX and REFNO come over unchanged.
                        List<B2C_DHDITEM_ERPInfo> erplist = old_b2cdhditemerpinfolist.FindAll(o => o.INX == old_b2cdhditeminfo.INX);
                        if (erplist != null)
                        {
                            foreach (var item in erplist)
                            {
                                baseDAL.InsertObject(new B2C_DHDITEM_ERPInfo()
                                {
                                    JLBH = thb2cdhditeminfo.JLBH,
                                    SUBINX = thb2cdhditeminfo.SUBINX,
                                    INX = thb2cdhditeminfo.INX,
                                    SHDM = thb2cdhditeminfo.SHDM,
                                    FDBH = thb2cdhditeminfo.FDBH,
                                    ERPBMDM = thb2cdhditeminfo.BMDM,
                                    ZKJE = (decimal.Parse(item.ZKJE) * decimal.Parse(thb2cdhditeminfo.XSJE) / decimal.Parse(old_b2cdhditeminfo.XSJE)).ToString("F2"),
                                    ZKDBH = item.ZKDBH,
                                    ZKL = item.ZKL,
                                    ZKJD = item.ZKJD,
                                    ZKTYPE = item.ZKTYPE,
                                    JSLBFAID = item.JSLBFAID,
                                    FDINX = item.FDINX,
                                    REFNO = item.REFNO
                                });
                            }
                        }
                    }
                }

                // The header quantity is the negated sum of the line quantities, matching the sign
                // of the lines.
                thb2cdhdinfo.DHSL = (-1 * System.Math.Abs(thsl_total)).ToString();//退货数量取负
                thb2cdhdinfo.XSJE = thjexsje.ToString("F2");
                thb2cdhdinfo.HWGSJ = thjehwgsj.ToString("F2");
                thb2cdhdinfo.GSJE = thjegsje.ToString("F2");
                thb2cdhdinfo.ZZSJE = thjezzsje.ToString("F2");
                thb2cdhdinfo.XFSJE = thjexfsje.ToString("F2");
                thb2cdhdinfo.PSJESJ = "";//用于实收运费

                UpdateB2C_DHD(thb2cdhdinfo);

                // Records the new refunded quantities on the original order, so a later refund
                // sees the reduced refundable amount.
                UpdateOldThsl(oldJlbh, thdbh);//将退货后可退货信息维护到源订单中

                // UpdateThdItemZkje and Proc_B2CProcCxdTH report failure only through a non-empty
                // rMsg, and either failure rolls back the whole first transaction.
                UpdateThdItemZkje(thdbh, out rMsg);
                if (rMsg != "")
                {
                    baseDAL.AbortTransaction();
                    return false;
                }
                Proc_B2CProcCxdTH(thdbh, out rMsg);
                if (rMsg != "")
                {
                    baseDAL.AbortTransaction();
                    return false;
                }
                // Vouchers validated earlier are bound to the refund number and set to status "4"
                // in the same transaction as the lines.
                if (orderItemVoucherList != null)
                {
                    foreach (var item in orderItemVoucherList)
                    {
                        baseDal.UpdateObject(new B2C_TUANVERIFYInfo() { ID = item.ID, THDBH = thdbh, STATUS = "4" });
                    }
                }

                // After this commit the refund order exists. Any later external failure has to
                // undo it explicitly with ClearThDhd, because there is no open transaction left to
                // abort.
                baseDAL.CommitTransaction();
            }
            catch (Exception e)
            {
                // Any exception in the first stage, including a parse failure, discards all rows
                // written in that stage.
                baseDAL.AbortTransaction();
                rMsg = e.Message;
                _log.Error("b2c申请退货失败", e);
                return false;
            }

            //退货去crm恢复已返还的卡券
            decimal RefundQuanjine = 0;

            // When ERP POS promotion is not used, the refund goes to CRM, and CRM returns the
            // voucher amount RefundQuanjine that the final procedure uses.
            if (!IsUserErpPosPromotion)
            {
                // Member data is looked up by the original order's DHR so CRM receives the CRMHYID
                // and card number.
                B2C_HYXXInfo hyxxinfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = old_b2cdhdinfo.DHR });
                bool refundFlag = crmBll.CrmOrderRefund(thdbh, oldJlbh, hyxxinfo.CRMHYID, hyxxinfo.CRMHYK_NO, ref rMsg, out RefundQuanjine);
                if (!refundFlag)
                {
                    // Undoes the committed refund in its own transaction. ClearThDhd receives the
                    // original's STATUS and FKQK as read before this method changed anything. A
                    // failure here is only logged, and the method still returns false with the CRM
                    // message.
                    try
                    {
                        baseDAL.BeginTransaction();
                        baseDAL.ClearThDhd(old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh);
                        baseDAL.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        baseDAL.AbortTransaction();
                        _log.Error("恢复原单数据失败-", old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh, ex);
                    }
                    return false;
                }

                // The kjg app setting selects extra site-specific handling; when it is missing,
                // the value is empty and the step is skipped.
                string kjgId = System.Configuration.ConfigurationSettings.AppSettings["kjg"] == null ? "" : System.Configuration.ConfigurationSettings.AppSettings["kjg"].ToString();
                if (kjgId != "")
                {

                    // With kjg "szml", an original that IsHwgStatus accepts and that is not yet
                    // closed gets closed through Hwg_Order_close. A close failure undoes the
                    // refund, and a successful close records state "2" through InsertB2C_DHDKJZT.
                    if (kjgId == "szml")
                    {
                        //判断是否是海外购订单，且未关闭
                        if (IsHwgStatus(oldJlbh) && !IsHwgClose(oldJlbh))
                        {
                            if (!Hwg_Order_close(oldJlbh, ref rMsg))
                            {
                                try
                                {
                                    baseDAL.BeginTransaction();
                                    baseDAL.ClearThDhd(old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh);
                                    baseDAL.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    baseDAL.AbortTransaction();
                                    _log.Error("恢复原单数据失败-", old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh, ex);
                                }
                                return false;
                            }
                            //插入订单关闭状态
                            InsertB2C_DHDKJZT(oldJlbh, "2", false, "-1", "系统", "海外购订单关闭");
                        }
                    }

                }
                //星联卡退售订单退单
                if (old_b2cdhdinfo.DDLY == "8" && (old_b2cdhdinfo.STATUS == "3" || old_b2cdhdinfo.STATUS == "4"))
                {
                    // Originals with DDLY "8" in status "3" or "4" are also refunded through
                    // XLCardBLL; a failure undoes the refund order like the CRM case.
                    XLCardBLL bll = new XLCardBLL();
                    if (!bll.XLCardOrderRefund(thdbh, oldJlbh, out rMsg))
                    {
                        try
                        {
                            baseDAL.BeginTransaction();
                            baseDAL.ClearThDhd(old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh);
                            baseDAL.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            baseDAL.AbortTransaction();
                            _log.Error("恢复原单数据失败-", old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh, ex);
                        }
                        return false;
                    }
                    else
                    {
                        // A successful card refund may still leave a message; it is logged and
                        // cleared so the empty-rMsg checks below do not treat it as an error.
                        if (rMsg != "")
                        {
                            _log.Info("星联卡退售退单=" + thdbh + " ;原单=" + oldJlbh, rMsg);
                            rMsg = "";
                        }
                    }
                }
            }

            // With ERP POS promotion, the ERP submission replaces the CRM refund, and its failure
            // undoes the refund order the same way.
            if (IsUserErpPosPromotion)
            {
                if (!isErpPosbll.ErpRefundOrderSubmit(thdbh, userId, userName, out rMsg))
                {
                    try
                    {
                        baseDAL.BeginTransaction();
                        baseDAL.ClearThDhd(old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh);
                        baseDAL.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        baseDAL.AbortTransaction();
                        _log.Error("恢复原单数据失败-", old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh, ex);
                    }

                    return false;
                }
            }

            try
            {
                // Final transaction. It settles the refund order's money and sets the statuses of
                // the refund and original orders.
                baseDAL.BeginTransaction();

                bool isxntg = baseDAL.isxntg(oldJlbh);

                //退单有支付时，将退单的支付金额退回到账户余额和积分返回到账户
                B2C_DHDZTInfo b2cdhdzt_new = new B2C_DHDZTInfo();
                b2cdhdzt_new.JLBH = thdbh;
                b2cdhdzt_new.CZR = userId;
                b2cdhdzt_new.CZRMC = userName;
                // The refund order's status stays "0" unless the original is an isxntg order, or
                // an isZzOrder original in status "0", "1", "2" or "8"; those cases use "4". All
                // three branches pass RefundQuanjine to Proc_B2CProcTHDHD formatted to two
                // decimals.
                string b2cnewdhdstatus = "0";
                b2cdhdzt_new.STATUS = "0";
                if (isxntg)//退虚拟团购订单不退款,当堂购券变为已使用状态
                {
                    Proc_B2CProcTHDHD(thdbh, RefundQuanjine.ToString("F2"), out rMsg);
                    //退虚拟团购订单不退款
                    b2cdhdzt_new.STATUS = "4";
                    b2cnewdhdstatus = b2cdhdzt_new.STATUS;
                }
                else if (isZzOrder && (old_b2cdhdinfo.STATUS == "0" || old_b2cdhdinfo.STATUS == "1" || old_b2cdhdinfo.STATUS == "2" || old_b2cdhdinfo.STATUS == "8"))
                {
                    Proc_B2CProcTHDHD(thdbh, RefundQuanjine.ToString("F2"), out rMsg);
                    b2cdhdzt_new.STATUS = "4";
                    b2cnewdhdstatus = b2cdhdzt_new.STATUS;
                }
                else
                {
                    Proc_B2CProcTHDHD(thdbh, RefundQuanjine.ToString("F2"), out rMsg);
                }
                // Proc_B2CProcTHDHD reports failure through rMsg, and that rolls back this last
                // transaction only, leaving the earlier stages committed.
                if (rMsg != "")
                {
                    baseDAL.AbortTransaction();
                    return false;
                }

                // For isZzOrder refunds the original order moves to status "5" for back-office
                // requests and "7" otherwise.
                if (isZzOrder)
                {
                    //更新原订单状态
                    B2C_DHDZTInfo z_old_b2cdhdzt = new B2C_DHDZTInfo();
                    z_old_b2cdhdzt.JLBH = oldJlbh;
                    z_old_b2cdhdzt.CZR = userId;
                    z_old_b2cdhdzt.CZRMC = userName;
                    string newStatus = "11";
                    if (isHtRequest)
                    {
                        newStatus = "5";
                    }
                    else
                    {
                        newStatus = "7";
                    }
                    z_old_b2cdhdzt.STATUS = newStatus;
                    // A failed status update on the original or the refund is only logged; it does
                    // not stop the commit or change the return value.
                    if (!OrderHandle(z_old_b2cdhdzt, ref rMsg, newStatus))
                    {
                        _log.Error("更新原订单状态失败", z_old_b2cdhdzt, rMsg, "4");
                    }
                }
                if (!(OrderHandle(b2cdhdzt_new, ref rMsg, b2cnewdhdstatus)))
                {
                    _log.Error("更新退单状态失败", b2cdhdzt_new, rMsg, "4");
                }

                baseDAL.CommitTransaction();
            }
            catch (Exception e)
            {
                baseDAL.AbortTransaction();
                _log.Error("更改订单状态失败-", old_b2cdhdinfo.JLBH, old_b2cdhdinfo.STATUS, old_b2cdhdinfo.FKQK, thdbh, e);
                rMsg = e.Message;
                return false;
            }
            //交易成功
            return true;
        }

        /// <summary>
        /// Turns a requested quantity into a float, returning 0 for null, empty or non-numeric
        /// text. For example, "2.5" gives 2.5 and "abc" gives 0, and a 0 quantity is then rejected
        /// by the item checks.
        /// </summary>
        private static float ParseThsl(string thsl)
        {
            float value;
            return float.TryParse(thsl, out value) ? value : 0;
        }
    }
}
