/*
 * Serves point-of-sale tills: it finds unpaid orders for a till, records till payments, and
 * creates or rewrites orders sent from a till. Every write path opens a transaction on the single
 * baseDAL, moves the order on through OrderHandle, updates the order row, and commits before
 * handing off to payment or ERP code that runs after that commit. Till identifiers travel as
 * strings joined with "[#]". MPOSBH on the ERP row holds bill id and store number, and the
 * status-log BZ holds a label, bill id, store number and till number. GetPosOrder splits both back
 * apart.
 */
using System;
using System.Collections.Generic;
using System.Data;

//CRM业务类
using BrireTo.Order.EntifyModel;
using BrireTo.Order.DAL;
using BrireTo.Order.Model;
using AbroadBuyLib;

//ERP交互

using Newtonsoft.Json;
using BrireTo.Order.BLL;
using System.Linq;


namespace BrireTo.Order.BLL
{
    /// <summary>
    /// SXBJ and _log used below are inherited from BaseBLL; every method here works through the one
    /// baseDAL, including for BeginTransaction, CommitTransaction and AbortTransaction.
    /// </summary>
    public class PosOrderBLL : BaseBLL
    {
        /// <summary>
        /// Created once in the constructor and reused by every method, so each method's transaction
        /// control goes through this one object.
        /// </summary>
        private PosOrderDAL baseDAL=null;

        public PosOrderBLL()
        {
            baseDAL = new PosOrderDAL();
        }

        /// <summary>
        /// 通过小票号或手机号或会员卡号查询PS订单信息
        /// </summary>
        /// <param name="valueFlag">查询的值标识 1：小票号、2：手机、3：会员卡</param>
        /// <param name="value">相应的值</param>

        /// <param name="isRefund">是否退货单 1:退货单</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns></returns>
        public object GetPosOrder(string valueFlag, string value, string isRefund, ref string rMsg)
        {
            // Filled only when valueFlag is "3", where it turns a card number into the member ID
            // that the order query needs.
            B2C_HYXXInfo hyxxObj = null;
            // A valueFlag other than "1", "2" or "3" leaves this null, so the call ends with the
            // not-found message below.
            List<BrireTo.Order.EntifyModel.B2C_DHDInfo> objList = null;
            // All three lookups filter on the same FKFS, FKQK and STATUS values ("4", "0", "0");
            // the branches differ only in the key field they match.
            if (valueFlag == "1")//小票号
            {
                objList = this.baseDAL.GetObjectList<BrireTo.Order.EntifyModel.B2C_DHDInfo>(
                    new BrireTo.Order.EntifyModel.B2C_DHDInfo()
                    {
                        JLBH = value,
                        FKFS = "4",
                        FKQK = "0",
                        STATUS = "0"
                    });
            }
            if (valueFlag == "2")//用户手机
            {
                objList = this.baseDAL.GetObjectList<BrireTo.Order.EntifyModel.B2C_DHDInfo>(
                        new BrireTo.Order.EntifyModel.B2C_DHDInfo()
                        {
                            SHRMPHONE = value,
                            FKFS = "4",
                            FKQK = "0",
                            STATUS = "0"
                        });
            }
            if (valueFlag == "3")//会员卡
            {
                // Card lookups take two queries: the member row by card number, then the orders
                // whose DHR equals that member's ID.
                hyxxObj = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.B2C_HYXXInfo>(
                   new BrireTo.Order.EntifyModel.B2C_HYXXInfo() { CRMHYK_NO = value });
                if (hyxxObj == null)
                {
                    rMsg = "未找到相应会员";
                    return null;
                }
                objList = baseDAL.GetObjectList<BrireTo.Order.EntifyModel.B2C_DHDInfo>(
                       new BrireTo.Order.EntifyModel.B2C_DHDInfo()
                       {
                           DHR = hyxxObj.ID,
                           FKFS = "4",
                           FKQK = "0",
                           STATUS = "0"
                       });
            }
            if (objList == null || objList.Count <= 0)
            {
                rMsg = "未找到相应订单";
                return null;
            }

            // isRefund "1" keeps only DDLX "1" orders; any other value, including null or empty,
            // keeps DDLX "0" orders.
            if (isRefund == "1")
            {
                objList = objList.FindAll((o) => { return o.DDLX == "1"; });
            }
            else
            {
                objList = objList.FindAll((o) => { return o.DDLX == "0"; });
            }


            // Checked again because the DDLX filter can empty a list that was non-empty before it.
            if (objList == null || objList.Count <= 0)
            {
                rMsg = "未找到相应订单";
                return null;
            }

            // These working variables are declared once outside the loop; the till fields are
            // reset at the top of each iteration.
            List<object> proList;
            object posOrder;
            List<BrireTo.Order.EntifyModel.B2C_DHDITEMInfo> itemList = null;
            string branchCode = "";
            string yyycode = "";
            DataTable dt = null;
            List<object> posOrderList = new List<object>();
            BrireTo.Order.EntifyModel.B2C_DHD_ERPInfo erpInfo = null;
            BrireTo.Order.EntifyModel.B2C_DHDZTInfo ztInfo = null;
            string posFDBH = "";
            string posBillID = "";
            string srcPosBillID = "";
            string sktNo = "";
            string[] parts = null;
            foreach (var a in objList)
            {
                // Reset so that an order whose status or ERP row lacks "[#]" data reports empty
                // strings instead of the previous order's values.
                posFDBH = "";
                posBillID = "";
                srcPosBillID = "";
                sktNo = "";
                proList = new List<object>();
                itemList = this.baseDAL.GetObjectList<BrireTo.Order.EntifyModel.B2C_DHDITEMInfo>(
                       new BrireTo.Order.EntifyModel.B2C_DHDITEMInfo()
                       {
                           JLBH = a.JLBH
                       });
                // Orders with no items are left out of the result.
                if (itemList.Count > 0)
                {
                    foreach (var item in itemList)
                    {
                        // Only the first row of the product query is read. An SP_ID with no
                        // product row makes Rows[0] throw out of GetPosOrder.
                        dt = this.baseDAL.GetProductSpxxInfo(item.SP_ID);
                        // Overwritten for each item, so BMCODE carries the department code of the
                        // last item in the order.
                        branchCode = item.ERPBMDM;
                        proList.Add(new
                        {
                            SP_ID = item.SP_ID,
                            SPSL = item.SPSL,
                            ERPSP_ID = dt.Rows[0]["erpsp_id"].ToString()
                        });
                    }
                    // Orders with no YYYDM value are skipped, even when they have items.
                    yyycode = this.baseDAL.GetYYYDM(a.JLBH);
                    if (!String.IsNullOrEmpty(yyycode))
                    {
                        if (a.DDLX == "1")
                        {
                            //退货单取原单的付款记录
                            ztInfo = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.B2C_DHDZTInfo>(
                                new BrireTo.Order.EntifyModel.B2C_DHDZTInfo() { JLBH = a.DHDBH });
                            // BZ has the layout written by the payment methods:
                            // label[#]bill[#]store[#]till. For example "大POS付款[#]B1[#]S2[#]T3"
                            // gives YPOSBILLID "B1", FDBH "S2" and SKTNO "T3". The length check
                            // leaves SKTNO empty when BZ has only three parts.
                            if (ztInfo != null && ztInfo.BZ.Contains("[#]"))
                            {
                                parts = ztInfo.BZ.Split(new string[] { "[#]" }, StringSplitOptions.None);
                                srcPosBillID = parts[1];
                                posFDBH = parts[2];
                                sktNo = parts.Length > 3 ? parts[3] : "";
                            }
                        }
                        else
                        {
                            // Sales read MPOSBH from their own ERP row, in the bill[#]store layout
                            // written by PosOrderPayment and PosSubmitOrder.
                            erpInfo = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.B2C_DHD_ERPInfo>(
                                new BrireTo.Order.EntifyModel.B2C_DHD_ERPInfo() { JLBH = a.JLBH });
                            // For example MPOSBH "P9[#]F1" gives POSBILLID "P9" and FDBH "F1".
                            if (erpInfo != null && erpInfo.MPOSBH.Contains("[#]"))
                            {
                                parts = erpInfo.MPOSBH.Split(new string[] { "[#]" }, StringSplitOptions.None);
                                posBillID = parts[0];
                                posFDBH = parts[1];
                            }
                        }
                        // Return rows fill YPOSBILLID and SKTNO and leave POSBILLID empty. Sales
                        // rows fill POSBILLID and leave the other two empty.
                        posOrder = new
                        {
                            JLBH = a.JLBH,
                            YYYDM = yyycode,
                            BMCODE = branchCode,
                            YPOSBILLID = srcPosBillID,
                            POSBILLID = posBillID,
                            SKTNO = sktNo,
                            FDBH = posFDBH,
                            XSMSPList = proList
                        };
                        posOrderList.Add(posOrder);
                    }
                }
            }

            // Returns an empty list, not null, when orders matched but every one was skipped for
            // having no items or no YYYDM.
            return posOrderList;
        }

        /// <summary>
        /// 小票订单付款
        /// </summary>
        /// <param name="orderObjectList">付款信息列表</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>是否完成流程成功</returns>
        public bool PosOrderPaymentList(List<PosOrderPaymentInfo> orderObjectList, ref string rMsg)
        {
            // Stops at the first failure, and rMsg holds that order's message. Orders paid before
            // it stay paid, because each PosOrderPayment commits on its own. An empty list returns
            // true.
            foreach (var posOrderPaymentInfo in orderObjectList)
            {
                if (!this.PosOrderPayment(posOrderPaymentInfo, ref rMsg))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// 小票订单付款
        /// </summary>
        /// <param name="posOrderPaymentInfo">付款信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>是否完成流程成功</returns>
        private bool PosOrderPayment(PosOrderPaymentInfo posOrderPaymentInfo, ref string rMsg)
        {
            #region 涉及操作数据库
            // Sums the raw XSJE values. The item update divides each value by 100, while the bank
            // record and callback use this undivided total. For example, XSJE "1250" and "750"
            // update the items with 12.5 and 7.5, and give JE "2000.00" and OrderAmount 2000.
            float totalPayMonny = 0;
            try
            {
                // Rejected before any transaction is opened, so nothing has been written.
                if (posOrderPaymentInfo.FKQK != "1")
                {
                    rMsg = "订单未付款";
                    return false;
                }
                
               
                //开始事务
                baseDAL.BeginTransaction();

                
                // A null XSJlIST or a non-numeric XSJE or ZKJE throws. The catch turns this into
                // an abort, with the exception message in rMsg.
                foreach (var entity in posOrderPaymentInfo.XSJLlIST)
                {
                    totalPayMonny = totalPayMonny + float.Parse(entity.XSJE);
                    //修改订单状态
                    baseDAL.UpdatePosOrderItem(posOrderPaymentInfo.JLBH, entity.XSMSP_ID, float.Parse(entity.XSJE) / 100, float.Parse(entity.ZKJE) / 100);
                }

                //修改单子实付金额
                baseDAL.UpdatePosOrder(posOrderPaymentInfo.JLBH);

                //处理订单
                B2C_DHDZTInfo b2CDHDZTInfo = new B2C_DHDZTInfo()
                {
                    JLBH = posOrderPaymentInfo.JLBH,
                    CZR = posOrderPaymentInfo.SKYDM,
                    CZRMC = posOrderPaymentInfo.SKYDM,
                    STEP = "0",
                    FLAG = "1",
                    STATUS = "1",
                    BZ = "大POS付款[#]" + posOrderPaymentInfo.POSBILLID + "[#]" + posOrderPaymentInfo.FDBH + "[#]" + posOrderPaymentInfo.SKTNO
                };


                // Stores bill[#]store in MPOSBH, the layout that GetPosOrder splits for sales and
                // that PosOrderPayment2 searches by.
                baseDAL.UpdateObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo() { JLBH=posOrderPaymentInfo.JLBH, MPOSBH= posOrderPaymentInfo.POSBILLID + "[#]" + posOrderPaymentInfo.FDBH });
                // A false result aborts everything written since BeginTransaction, including the
                // item and ERP updates, and rMsg keeps OrderHandle's message.
                if (!baseDAL.OrderHandle(b2CDHDZTInfo, ref rMsg, b2CDHDZTInfo.STATUS))
                {
                    baseDAL.AbortTransaction();
                    return false;
                }
                //更改订单为已支付 (the callback's payment record leaves an order past STATUS 0 as it is)
                baseDAL.UpdateObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = posOrderPaymentInfo.JLBH, FKQK = "1", YHJZBJ = "1", FKRQ = posOrderPaymentInfo.FKRQ });
                // Committed before the bank record and callback. A failure after this point
                // returns false with the order already stored as paid.
                baseDAL.CommitTransaction();

           
                //生成并保存付款记录
                FrontPaymentBLL frontPaymentBLL = new FrontPaymentBLL(SXBJ);
                // The same bank id goes into the stored record and into GetCall, so both refer to
                // one bank entry.
                string bankid = "1";
                B2C_DHDFKFS_BANKInfo b2CDHDFKFS = new B2C_DHDFKFS_BANKInfo()
                {
                    BANKID = bankid,
                    DHDBH = posOrderPaymentInfo.JLBH,
                    STATUS = "0",
                    ORDERTIME = posOrderPaymentInfo.FKRQ,
                    IP = GetWebClientIp(),
                    JE = totalPayMonny.ToString("F2"),
                    ZFDBH = posOrderPaymentInfo.JLBH,
                    ADD_STR = "",
                    REQ_STR = ""
                };
                frontPaymentBLL.DeleteDHDFKFS_BANK(b2CDHDFKFS);
                frontPaymentBLL.InsertDHDFKFS_BANK(b2CDHDFKFS);

                #region 回调操作
                // The (int) cast truncates toward zero, so a total of 1999.7 becomes 1999.
                // DateTime.Parse throws on an unparsable FKRQ, which ends in the catch.
                PaymentLib.CallBackInfo callBackInfo = new PaymentLib.CallBackInfo()
                {
                    Type = PaymentLib.SuccessType.Valuecard,
                    OrderAmount = (int)totalPayMonny,
                    OrderNumber = posOrderPaymentInfo.JLBH,
                    RespTime = DateTime.Parse(posOrderPaymentInfo.FKRQ),
                    Qid = posOrderPaymentInfo.JLBH
                };
                // Success only when GetCall returns 0. Any other value returns false and leaves
                // rMsg as it was.
                return frontPaymentBLL.GetCall(callBackInfo, bankid) == 0;
                #endregion
            }
            catch (Exception ex)
            {
                // The caller gets the raw exception text; the exception itself is not logged here.
                rMsg = ex.Message;
                baseDAL.AbortTransaction();              
                return false;
            }
#endregion
        }

        /// <summary>
        /// 小票订单付款2
        /// </summary>
        /// <param name="posOrderPaymentInfo2">付款信息2</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>是否完成流程成功</returns>
        public bool PosOrderPayment2(PosOrderPaymentInfo2 posOrderPaymentInfo2, ref string rMsg)
        {
            try
            {
                if (posOrderPaymentInfo2.FKQK != "1")
                {
                    rMsg = "订单未付款";
                    return false;
                }
                // Both checks run before the transaction, so a rejected request writes nothing.
                if (posOrderPaymentInfo2.FKFSLIST == null || posOrderPaymentInfo2.FKFSLIST.Count <= 0)
                {
                    rMsg = "没有收款方式";
                    return false;
                }

                // Without JLBH, the order is found through its ERP row, whose MPOSBH must equal
                // POSBILLID[#]FDBH exactly. For example, "P9" and "F1" look up "P9[#]F1".
                if (string.IsNullOrEmpty(posOrderPaymentInfo2.JLBH))
                {
                    // The guard passes when only one of the two is given. The lookup key then has
                    // an empty side, such as "P9[#]".
                    if (string.IsNullOrEmpty(posOrderPaymentInfo2.POSBILLID) && string.IsNullOrEmpty(posOrderPaymentInfo2.FDBH))
                    {
                        rMsg = "网站单号（JLBH）与 POSBILLID+FDBH 不能同时为空";
                        return false;
                    }

                    B2C_DHD_ERPInfo b2cdhderp = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.B2C_DHD_ERPInfo>(
                        new B2C_DHD_ERPInfo() { MPOSBH = posOrderPaymentInfo2.POSBILLID + "[#]" + posOrderPaymentInfo2.FDBH });
                    if (b2cdhderp == null)
                    {
                        rMsg = "未能找到POSBILLID=" + posOrderPaymentInfo2.POSBILLID+"+FDBH=" + posOrderPaymentInfo2.FDBH + "的订单";
                        return false;
                    }
                    // Writes the found order number back into the caller's object, so every later
                    // step and the caller see it.
                    posOrderPaymentInfo2.JLBH = b2cdhderp.JLBH;
                }
                //开始事务
                baseDAL.BeginTransaction();
                //删除原先的付款方式
                baseDAL.DeleteObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { JLBH = posOrderPaymentInfo2.JLBH});
                //添加付款方式
                foreach (var entity in posOrderPaymentInfo2.FKFSLIST)
                {
                    // Together with the delete above, a resubmitted payment leaves only this
                    // request's payment rows for the order.
                    baseDAL.InsertObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo()
                    {
                        FKFS = entity.ERPFKFS,
                        FKFSNAME = entity.FKFSNAME,
                        FKJE = entity.FKJE,
                        YHQID = entity.YHQID,
                        JLBH = posOrderPaymentInfo2.JLBH
                    });
                }
                //处理订单

                B2C_DHDZTInfo b2CDHDZTInfo = new B2C_DHDZTInfo()
                {
                    JLBH = posOrderPaymentInfo2.JLBH,
                    CZR = posOrderPaymentInfo2.SKYDM,
                    CZRMC = posOrderPaymentInfo2.SKYDM,
                    STEP = "0",
                    FLAG = "1",
                    STATUS = "1",
                    BZ = "小POS付款[#]" + posOrderPaymentInfo2.POSBILLID + "[#]" + posOrderPaymentInfo2.FDBH + "[#]" + posOrderPaymentInfo2.SKTNO
                };

               
                // The STEP "0" entry logs the payment with the till data in BZ. The STEP "3" entry
                // is written later, only after Payment succeeds.
                if (!baseDAL.OrderHandle(b2CDHDZTInfo, ref rMsg, b2CDHDZTInfo.STATUS))
                {
                    baseDAL.AbortTransaction();
                    return false;
                }

                //更改订单为已支付
                baseDAL.UpdateObject<B2C_DHDInfo>(
                    new B2C_DHDInfo() { 
                        JLBH= posOrderPaymentInfo2.JLBH, 
                        FKQK= "1",
                        YHJZBJ="1",
                        FKRQ=posOrderPaymentInfo2.FKRQ
                    });

                // The first transaction commits before Payment runs. If Payment fails, the order
                // stays marked paid with its payment methods stored, and rMsg carries Payment's
                // message.
                baseDAL.CommitTransaction();
            }
            catch (Exception lex)
            {
                rMsg = lex.Message;
                baseDAL.AbortTransaction();
                return false;
            }

            //生成并保存付款记录
            FrontPaymentBLL frontPaymentBLL = new FrontPaymentBLL(SXBJ);
            bool isSucc = frontPaymentBLL.Payment(posOrderPaymentInfo2.JLBH, ref rMsg);
            if (isSucc)
            {
                // A second, separate transaction records the STEP "3" entry, using CZYID and CZYMC
                // as operator instead of SKYDM.
                try
                {
                    //开始事务
                    baseDAL.BeginTransaction();
                    //处理订单
                    B2C_DHDZTInfo b2CDHDZTInfo = new B2C_DHDZTInfo()
                    {
                        JLBH = posOrderPaymentInfo2.JLBH,
                        CZR = posOrderPaymentInfo2.CZYID,
                        CZRMC = posOrderPaymentInfo2.CZYMC,
                        STEP = "3",
                        FLAG = "1",
                        STATUS = "1",
                        BZ = "小POS付款并收货"
                    };
                    if (!baseDAL.OrderHandle(b2CDHDZTInfo, ref rMsg, b2CDHDZTInfo.STATUS))
                    {
                        baseDAL.AbortTransaction();
                        return false;
                    }

                    baseDAL.CommitTransaction();
                    return true;
                }
                catch (Exception lex)
                {
                    rMsg = lex.Message;
                    baseDAL.AbortTransaction();
                    return false;
                }
            }
            else
            {
                // rMsg here is whatever Payment set.
                return false;
            }
        }

        /// <summary>
        /// 下单（小POS下单带出商品可以不设置会员，只有结算时才设置会员）
        /// </summary>
        /// <param name="posOrderInfo">PS后台下单信息</param>
        /// <param name="jlbh">返回订单号</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>操作是否成功</returns>
        public bool PosSubmitOrder(PosOrderInfo posOrderInfo, ref string jlbh, ref string rMsg)
        {
            try
            {
                // Only the first item's ERPBMDM is required, because that item alone picks the
                // store number used in the till key.
                if (posOrderInfo == null || posOrderInfo.SPLIST == null || posOrderInfo.SPLIST.Count <= 0||string.IsNullOrEmpty(posOrderInfo.SPLIST[0].ERPBMDM))
                {
                    rMsg = "没有商品数据";
                    return false;
                }
                //通过埃尔个防店代码查找防店编号
                string fdbh = "-1";
                string posbillid = "";

                // A department code that is not found leaves fdbh at "-1", so the key becomes, for
                // example, "P9[#]-1".
                BMInfo bmInfo = baseDAL.GetObject<BrireTo.Order.EntifyModel.BMInfo>(
                    new BMInfo()
                    {
                        BMDM = posOrderInfo.SPLIST[0].ERPBMDM
                    });
                if (bmInfo != null)
                {
                    fdbh = bmInfo.FDBH;
                }
                posbillid = posOrderInfo.POSBILLID + "[#]" + fdbh;

                // An ERP row with this key means the same bill and store were submitted before.
                // Its order number is then reused.
                B2C_DHD_ERPInfo b2cdhderp = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.B2C_DHD_ERPInfo>(
                    new B2C_DHD_ERPInfo() { MPOSBH = posOrderInfo.POSBILLID + "[#]" + fdbh });
                
                //判断是添加还是修改
                string nJLBH = "";//网站单号
                bool isAdd = false;//是否插入
                // isAdd is true when that row exists, and then selects UpdateObject for the header
                // and items. When it is false, a new number comes from GetBHZT and the rows are
                // inserted.
                if (b2cdhderp != null)
                {
                    nJLBH = b2cdhderp.JLBH;
                    isAdd = true;
                }
                else
                {
                    nJLBH = baseDAL.GetBHZT("B2C_DHD").ToString();
                }

                if (posOrderInfo.SPLIST==null||posOrderInfo.SPLIST.Count<=0)
                {
                    rMsg = "没有商品";
                    return false;
                }


                //开始事务
                baseDAL.BeginTransaction();

                //订单汇总计算
                float totalNum = 0, totalJE = 0;
                //订单信息表
                B2C_DHDInfo b2CDHDInfo = new B2C_DHDInfo()
                {
                    BZ = posOrderInfo.BZ,
                    DDLX = "0",
                    DDLY = "13",
                    DDZL = "0",
                    DHFS = "7",
                    DHRQ = DateTime.Now.ToString(),
                    DHR = posOrderInfo.HYID,
                    DHSL = totalNum.ToString(),
                    DHDBH = "",
                    FKFS = "4",
                    FKQK = "0",
                    JLBH = nJLBH,
                    PSFS = "3",
                    SHRADDRESS = posOrderInfo.SHRADDRESS,
                    SHRMC = posOrderInfo.SHRMC,
                    SHRMPHONE = posOrderInfo.SHRMPHONE,
                    STATUS = "0",
                    XSJE = totalJE.ToString("F2"),
                    FDBH = fdbh
                };

                // The header is written first with zero quantity and amount. The totals are known
                // only after the item loop and are saved by the update below.
                if (isAdd)
                {
                    baseDAL.UpdateObject<B2C_DHDInfo>(b2CDHDInfo);
                }
                else
                {
                    baseDAL.InsertObject<B2C_DHDInfo>(b2CDHDInfo);
                }
                bmInfo = null;
                B2C_DHDITEMInfo b2CDHDITEMInfo = null;
                //下单循环：循环保存订单明细，并写入信息为空的表
                foreach (var entity in posOrderInfo.SPLIST)
                {
                    // An empty or non-numeric SPSL or XSJE throws, which aborts the transaction
                    // and returns "开单失败". CJJ is XSJE divided by SPSL, rounded to two places: 10
                    // over 3 gives "3.33". Because float division does not throw, an SPSL of "0"
                    // gives a non-finite value instead of an exception.
                    totalNum = totalNum + float.Parse(entity.SPSL);
                    totalJE = totalJE + float.Parse(entity.XSJE);
                    b2CDHDITEMInfo = null;
                    bmInfo = this.baseDAL.GetObject<BrireTo.Order.EntifyModel.BMInfo>(
                        new BMInfo()
                        {
                            BMDM = entity.ERPBMDM
                        });

                    // Items whose department is unknown get DEPTID "-1" and FDBH "-1".
                    b2CDHDITEMInfo = new B2C_DHDITEMInfo()
                    {
                        DEPTID = bmInfo == null ? "-1" : bmInfo.DEPTID,
                        BMDM = entity.ERPBMDM,
                        LSDJ = entity.LSDJ,
                        XSJE = entity.XSJE,
                        CRMBMDM = entity.ERPBMDM,
                        ERPBMDM = entity.ERPBMDM,
                        HTZKJE = entity.HTZKJE,
                        INX = entity.INX,
                        JLBH = nJLBH,
                        MJJE = entity.MJJE,
                        ZKJE = entity.ZKJE,
                        SPNAME = entity.SPNAME,
                        SUBINX = "1",
                        YHJE = entity.YHJE,
                        SPSL = entity.SPSL,
                        SP_ID = entity.XSMSP_ID,
                        CJJ = Math.Round((float.Parse(entity.XSJE) / float.Parse(entity.SPSL)), 2).ToString("F2"),
                        FDBH = bmInfo == null ? "-1" : bmInfo.FDBH,//当时考虑问题不周全导致
                        SHDM = entity.SHDM
                    };
                    // Items follow the same update-or-insert choice as the header.
                    if (isAdd)
                    {
                        baseDAL.UpdateObject<B2C_DHDITEMInfo>(b2CDHDITEMInfo);
                    }
                    else
                    {
                        baseDAL.InsertObject<B2C_DHDITEMInfo>(b2CDHDITEMInfo);
                    }

                }//完成下单

                //保存更新订单汇总数值
                baseDAL.UpdateObject<B2C_DHDInfo>(
                    new B2C_DHDInfo()
                    {
                        JLBH = nJLBH,
                        XSJE = totalJE.ToString("F2"),
                        DHSL = totalNum.ToString("F2")
                    });
                
                // The ERP row is inserted only for a new order; for an existing order it is the
                // row found by the key above. ERPBJ starts at "0".
                if (!isAdd)
                {
                    baseDAL.InsertObject<B2C_DHD_ERPInfo>(
                        new B2C_DHD_ERPInfo() { MPOSBH = posbillid, ERPBJ = "0", JLBH = nJLBH });
                }



                //处理订单
                B2C_DHDZTInfo b2CDHDZTInfo = new B2C_DHDZTInfo()
                {
                    JLBH = nJLBH,
                    CZR = posOrderInfo.CZYID,
                    CZRMC = posOrderInfo.CZYMC,
                    STATUS = "1",
                    FLAG = "1",
                    STEP = "2",
                    BZ = "小POS下单"
                };

                // A false result aborts the header, items and ERP row written since
                // BeginTransaction, and rMsg keeps OrderHandle's message.
                if (!baseDAL.OrderHandle(b2CDHDZTInfo, ref rMsg, b2CDHDZTInfo.STATUS))
                {
                    baseDAL.AbortTransaction();
                    return false;
                }

                baseDAL.CommitTransaction();
                // jlbh is set only after the commit, so a call that aborts never hands back an
                // order number.
                jlbh = nJLBH;


                ErpBLL erpbll = new ErpBLL();


                //小POS下单也需要拆单，以实现快速和送货及时将指定商品生成单据，具体拆单规则参照大POS抛单时候的拆单规则

                string rMsg2 = "";
                // ERP submission runs in its own try after the commit. Any failure or exception
                // there is only logged, and the method still returns true.
                try
                {
                    OrderDAL orderDAL = new OrderDAL(SXBJ);
                    //订单拆分,对所有订单进行拆分
                    bool isSucc = false;
                    string lstnewdjbh = "";
                    // rMsg is the procedure's out parameter, so it is overwritten even on success.
                    // The returned list is comma-separated: "1001,1002" submits 1001 and 1002
                    // separately. An empty result or "null" submits the original jlbh instead.
                    orderDAL.Proc_B2cSplitDhd(new Proc_B2CSPLITDHDInfo() { V_JLBH = jlbh }, out lstnewdjbh, out rMsg);
                    if (!lstnewdjbh.Equals("null") && lstnewdjbh != null && !lstnewdjbh.Equals(""))
                    {
                        string[] arr = lstnewdjbh.Split(',');
                        foreach (string str in arr)
                        {
                            // Each failed submission is queued through InsertMsmqLog with its
                            // failure message. A failed queue write is only logged.
                            isSucc = erpbll.ErpOrderSubmit(str, out rMsg2);
                            if (!isSucc)
                            {
                                _log.Info("erp提交订单，写队列", str, rMsg2);
                                bool bRel1 = B2CMSMQBLL.InsertMsmqLog(str, B2CMSMQType.MSMQERPORDERSUBMIT, rMsg2);
                                if (!bRel1)
                                {
                                    _log.Info("Erp提交订单，写队列失败", str);
                                }
                            }

                        }

                    }
                    else
                    {
                        isSucc = erpbll.ErpOrderSubmit(jlbh, out rMsg2);
                        if (!isSucc)
                        {
                            _log.Info("erp提交订单，写队列", jlbh, rMsg2);
                            bool bRel1 = B2CMSMQBLL.InsertMsmqLog(jlbh, B2CMSMQType.MSMQERPORDERSUBMIT, rMsg2);
                            if (!bRel1)
                            {
                                _log.Info("Erp提交订单，写队列失败", jlbh);
                            }
                        }


                    }
                    // After a split, this reflects only the last submission attempt.
                    if (!isSucc)
                    {
                        _log.Error("erp提交订单失败！", jlbh, rMsg2);
                    }
                }
                catch (Exception e)
                {
                    BaseBLL._log.Error("erp提交订单失败！", e);
                }
            }
            catch (Exception lex)
            {
                // rMsg is replaced with a fixed message, and the exception detail goes only to the
                // log.
                _log.Error("小pos开单", lex);
                baseDAL.AbortTransaction();
                rMsg = "开单失败";
                return false;
            }
            return true;
        }


        private static string GetWebClientIp()
        {
            string result = "127.0.0.1";
            try
            {
                if (System.Web.HttpContext.Current == null
                    || System.Web.HttpContext.Current.Request == null
                    || System.Web.HttpContext.Current.Request.ServerVariables == null)
                    return "";

                string CustomerIP = "";

                //CDN获取CLIENTIP
                CustomerIP = System.Web.HttpContext.Current.Request.Headers["Cdn-Src-Ip"];
                if (!string.IsNullOrEmpty(CustomerIP))
                {
                    return CustomerIP;
                }

                //代理获取CLIENTIP

                CustomerIP = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if (!string.IsNullOrEmpty(CustomerIP))
                    return CustomerIP;

                if (System.Web.HttpContext.Current.Request.ServerVariables["HTTP_VIA"] != null)
                {
                    CustomerIP = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                    if (CustomerIP == null)
                        CustomerIP
                              = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                }
                else
                {
                    CustomerIP = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                }

                // string.Compare with ignoreCase true, so "Unknown" and "UNKNOWN" also match.
                if (string.Compare(CustomerIP, "unknown", true) == 0)
                    return System.Web.HttpContext.Current.Request.UserHostAddress;
                return CustomerIP;
            }
            catch { }

            return result;
        }

    }
}
