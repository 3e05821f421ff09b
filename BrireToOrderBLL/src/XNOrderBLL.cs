/*
 * Places virtual group-buy orders and issues their voucher codes. OrderSubmit resolves the user's
 * promotion and turns its CXFS into a ddly value. Inside one OrderDAL transaction it gets a
 * temporary order number, builds the order and, for ddly "11" or "12", charges points or 微花
 * through CrmBLL. After the commit it can charge 星联卡 cards and refresh the payment state.
 * TGQProcess later creates per-unit verification codes for qualifying orders with GetSendSmsPwd,
 * then SendMsgTGQ delivers them by WeChat template and SMS, and the order STATUS is set to "4".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using BrireTo.Order.Model;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.EntifyModel.View;
using BrireTo.Order.DAL;
using Newtonsoft.Json;
using BrireTo.XLlib;
using System.Data;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Every data call goes through the one baseDAL instance, so BeginTransaction,
    /// CommitTransaction and AbortTransaction act on whatever that instance currently has open.
    /// </summary>
    public class XNOrderBLL:BaseBLL
    {

        /// <summary>
        /// Inside OrderSubmit the out parameter of the same name hides this field, so messages
        /// written there reach the caller and not this field.
        /// </summary>
        protected string _rMsg;
        /// <summary>
        /// Only written through SetShopCartProductInfo, and in this class only read as extra
        /// payload for error logs.
        /// </summary>
        protected ShopCartProductInfo _shopCartProductInfo;

        OrderDAL baseDAL;
        ShopCartBLL _shopCartBLL;

        /// <summary>
        /// The same dhfs value configures the DAL and the cart logic, and is kept in SXBJ so that
        /// MakeDHD receives it as V_DHFS.
        /// </summary>
        public XNOrderBLL(string dhfs) {
            SXBJ = dhfs;
            baseDAL = new OrderDAL(dhfs);
            _shopCartBLL = new ShopCartBLL(dhfs);
        }

        public ShopCartProductInfo SetShopCartProductInfo { set { _shopCartProductInfo = value; } }

        /// <summary>
        /// Returns 1 on success and -1 on failure, with a message in _rMsg. jlbh carries the
        /// generated order number and is reset to "" on most failure paths.
        /// </summary>
        public int OrderSubmit(string userId, string cxdbh, string mphone, string wldwfdinx,PaymentInfo paymentInfo, string bz,  out string jlbh,out string _rMsg)
        {
            _rMsg = "";
            jlbh = "";

            try {
                var tProductBLL = new ProductBLL();
                // The lookup must yield exactly one promotion record; none or several ends the
                // call with a generic message before any order number is generated.
                var lResultInfo = tProductBLL.GetSpxsmTgCxInfo(userId, cxdbh);

                if (lResultInfo == null || lResultInfo.Count() != 1)
                {
                    _rMsg = "服务器走神了...";
                    return -1;
                }
                var cxsm = lResultInfo[0];

                var CXFS = cxsm.CXFS;
                string ddly = "1";
                // The promotion type picks the order source and, later, the payment branch. For
                // example, CXFS "18" gives ddly "11" (points) and "19" gives "12" (微花), while "16"
                // and any unknown value give "1".
                switch (CXFS)
                {
                    case "16":
                        ddly = "1";
                        break;
                    case "17":
                        ddly = "6";
                        break;
                    case "18":
                        ddly = "11";
                        break;
                    case "19":
                        ddly = "12";
                        break;
                    default:
                        ddly = "1";
                        break;
                }
                // jlbh was set to "" just above, so GenTmpOrder always runs here and fills jlbh by
                // ref. A false result returns -1 before any transaction is opened.
                if (string.IsNullOrEmpty(jlbh))
                {
                    if (!baseDAL.GenTmpOrder(userId, ddly, ref jlbh))
                    {
                        return -1;
                    }
                }

                // From here on, each early return aborts the transaction before leaving.
                baseDAL.BeginTransaction();
                // 加入订单
                Proc_B2CMAKEDHDBASEInfo pMakeDhd = new Proc_B2CMAKEDHDBASEInfo
                {
                    V_HYID = userId,
                    V_DISTRICT = "",
                    V_YHMSG = "",
                    V_ERRORMSG = "",
                    V_PSFS = "0",//配送方式
                    V_PSGS = "-1",//配送公司
                    V_DHDBH = jlbh,
                    V_DHFS = SXBJ,
                    V_DDLY = ddly
                };
                // A non-empty out message from the B2CMakeDHDBASE procedure counts as failure: the
                // transaction is rolled back and the user's whole cart is cleared
                // (DeleteShopCartProduct with null).
                pMakeDhd = baseDAL.MakeDHD(pMakeDhd, "B2CMakeDHDBASE", out _rMsg);
                if (_rMsg != "")
                {
                    jlbh = "";
                    _log.Error("B2CMakeDHDBASE", new[] { _rMsg });
                    baseDAL.AbortTransaction();
                    _shopCartBLL.DeleteShopCartProduct(userId, null);
                    return -1;
                }
                // V_YHMSG holds a user-facing rejection from the procedure. After trimming, an
                // empty value or the literal text "null" (any case) counts as no message.
                if (!string.IsNullOrEmpty(pMakeDhd.V_YHMSG.Trim()) && pMakeDhd.V_YHMSG.Trim().ToLower() != "null")
                {
                    jlbh = "";
                    _rMsg = pMakeDhd.V_YHMSG.Trim();
                    _log.Error("B2CMakeDHDBASE", new[] { _rMsg });
                    baseDAL.AbortTransaction();
                    _shopCartBLL.DeleteShopCartProduct(userId, null);
                    return -1;
                }
                if (pMakeDhd.V_YHMSG.Contains("active_over"))
                {
                    jlbh = "";
                    _rMsg = "活动已结束";
                    _log.Error("B2CMakeDHDBASE", new[] { _rMsg });
                    baseDAL.AbortTransaction();
                    _shopCartBLL.DeleteShopCartProduct(userId, null);
                    return -1;
                }


                // FKFS is fixed to "1", and FKQK is recomputed by the DAL from the new order
                // number rather than taken from the input.
                var b2c_dhd = new B2C_DHDInfo();
                b2c_dhd.JLBH = jlbh;
                b2c_dhd.FKFS = "1";
                b2c_dhd.FKQK = baseDAL.GetB2C_DHDFKQK(jlbh);
                b2c_dhd.SHRMPHONE = mphone;
                b2c_dhd.WLDW = wldwfdinx;
                b2c_dhd.BZ = bz;
                if (!baseDAL.UpdateB2C_DHD(b2c_dhd))
                {
                    _log.Error("UpdateXNOrderInfo", new[] { jlbh ,"失败"});
                    jlbh = "";
                    _rMsg ="提交订单失败";
                    baseDAL.AbortTransaction();
                    return -1;
                }

                //积分支付
                if(ddly == "11")
                {
                    // One serial from the B2C_HYJFBDD sequence serves both as the CRM transaction
                    // reference and as the JLBH of the ledger row inserted below.
                    int bdjyhzlbxh = 0;
                    CrmBLL crmBLL = new CrmBLL();
                    float points = 0;
                    bdjyhzlbxh = baseDAL.GetBHZT("B2C_HYJFBDD");
                    // The boolean result of GetUserCent is not checked; only the points value it
                    // fills is compared below.
                    var ret = crmBLL.GetUserCent(userId, ref points, ref _rMsg);
                    var dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
                    // XSJE must parse as a whole number; a value such as "10.50" throws and ends
                    // in the catch block. For example, XSJE "100" with 80 points gives 100 > 80,
                    // so the order is rolled back with 积分不足.
                    if (int.Parse(dhdinfo.XSJE) > points)
                    {
                        baseDAL.AbortTransaction();
                        _rMsg = "积分不足";
                        _log.Error("虚拟团购订单提交失败", new object[] { "积分不够", _shopCartProductInfo });
                        return -1;
                    }
                    var dhrinfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { CRMHYID = dhdinfo.DHR });
                    ret = crmBLL.PayCwCent(userId, bdjyhzlbxh.ToString(), int.Parse(dhdinfo.XSJE), jlbh, "团购资格-扣积分", ref _rMsg);
                    // Only when PayCwCent succeeds is the order marked paid (FKQK "1"), method 107
                    // 积分 recorded and a ledger row with DJLX "0" added. If it fails, none of these
                    // rows are written and the transaction still commits below.
                    if (ret)
                    {
                        baseDAL.UpdateObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh, FKQK = "1", FKRQ = DateTime.Now.ToString() });
                        baseDAL.UpdateObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { FKFS = "107", FKFSNAME = "积分", FKJE = dhdinfo.XSJE, FKRQ = DateTime.Now.ToString(), JLBH = jlbh });
                        // The if has no braces, so it guards only the ledger insert; the row is
                        // skipped when no member matches CRMHYID = DHR.
                        if (dhrinfo != null)
                        baseDAL.InsertObject<B2C_HYJFBDDInfo>(new B2C_HYJFBDDInfo()
                        {
                            JLBH = bdjyhzlbxh.ToString(), BDR = dhrinfo.ID, BDRMC = dhrinfo.NAME,
                            BDSJ = DateTime.Now.ToString("yyyy-MM-dd"), BDYY = "团购资格-扣积分", DJLX = "0", HYID = dhrinfo.ID, JE = dhdinfo.XSJE, YDJH = dhdinfo.JLBH, YHQID = "-1"
                        });
                    }
                }
                //微花支付
                if (ddly == "12")
                {
                    // Mirrors the points branch using the flower balance (an int), payment method
                    // 106 微花 and ledger type DJLX "3". Here the CRM call does not receive jlbh.
                    int bdjyhzlbxh = 0;
                    CrmBLL crmBLL = new CrmBLL();
                    int points = 0;
                    bdjyhzlbxh = baseDAL.GetBHZT("B2C_HYJFBDD");
                    var ret = crmBLL.GetCwFlower(userId, ref points, ref _rMsg);
                    var dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
                    if (int.Parse(dhdinfo.XSJE) > points)
                    {
                        baseDAL.AbortTransaction();
                        _rMsg = "微花数量不足";
                        _log.Error("虚拟团购订单提交失败", new object[] { "微花数量不够", _shopCartProductInfo });
                        return -1;
                    }
                    var dhrinfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { CRMHYID = dhdinfo.DHR });
                    ret = crmBLL.PayCwFlower(userId, bdjyhzlbxh.ToString(), int.Parse(dhdinfo.XSJE), "团购资格-扣微花", ref _rMsg);
                    if (ret)
                    {
                        baseDAL.UpdateObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh, FKQK = "1", FKRQ = DateTime.Now.ToString() });
                        baseDAL.UpdateObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { FKFS = "106", FKFSNAME = "微花", FKJE = dhdinfo.XSJE, FKRQ = DateTime.Now.ToString(), JLBH = jlbh });
                        if (dhrinfo != null)
                        baseDAL.InsertObject<B2C_HYJFBDDInfo>(new B2C_HYJFBDDInfo()
                        {
                            JLBH = bdjyhzlbxh.ToString(), BDR = dhrinfo.ID,
                            BDRMC = dhrinfo.NAME, BDSJ = DateTime.Now.ToString("yyyy-MM-dd"), BDYY = "团购资格-扣微花", DJLX = "3", HYID = dhrinfo.ID,
                            JE = dhdinfo.XSJE, YDJH = dhdinfo.JLBH, YHQID = "-1"
                        });
                    }
                }
                baseDAL.CommitTransaction();
            }
            catch (Exception ex) {
                baseDAL.AbortTransaction();
                _shopCartBLL.DeleteShopCartProduct(userId, null);
                _log.Error("虚拟团购订单提交失败", ex, new[] { _shopCartProductInfo });
                return -1;
            }
            // Card payment runs after the commit, so a card failure cannot undo the order rows
            // already saved.
            if (paymentInfo != null && paymentInfo.xlInflList != null && paymentInfo.xlInflList.Count > 0)
            {
                XLCardBLL xlCardBLL = new XLCardBLL();
                List<CardPaymentInfo> refundInfoList = null;
                List<CardPaymentInfo> reqcardPaymentInfoList = new List<CardPaymentInfo>();
                foreach (XLInfo xlInfo in paymentInfo.xlInflList)
                {
                    reqcardPaymentInfoList.Add(new CardPaymentInfo() { CardNo = xlInfo.cardNo, CardPwd = xlInfo.cardPwd, PayMoney = xlInfo.cardAmount });
                }

                DataTable dt = baseDAL.GetOrderMdTable(jlbh);
                // The SKTNO of the first row of the order's table is used as the till number, or
                // an empty string when there are no rows.
                string skt_no = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0]["SKTNO"].ToString() : string.Empty;
                bool payflag = xlCardBLL.XLCardPay(jlbh, skt_no, reqcardPaymentInfoList, out refundInfoList, out _rMsg);
                // A failed card payment is only logged together with the refund list, and
                // processing goes on to the payment-state refresh.
                if (payflag == false)
                {
                    _log.Error("星联卡支付失败", new object[] { jlbh, reqcardPaymentInfoList, refundInfoList, _rMsg });
                }

                var b2c_dhdtemp = new B2C_DHDInfo();
                b2c_dhdtemp.JLBH = jlbh;
                // FKQK is re-read so that it reflects whatever the card payment changed. If this
                // update fails, -1 is returned even though the order is already committed.
                b2c_dhdtemp.FKQK = baseDAL.GetB2C_DHDFKQK(jlbh);
                if (!baseDAL.UpdateB2C_DHD(b2c_dhdtemp))
                {
                    _log.Error("UpdateXNOrderfkqk", new[] { jlbh, "星联卡支付更新付款失败" });
                    jlbh = "";
                    _rMsg = "星联卡支付更新付款失败";
                    return -1;
                }
            }

            return 1;

        }

        /// <summary>
        /// Returns true without doing anything when the order has no TGJLBH or its product's ZCSP
        /// is not "3". It returns false when code generation throws, when no codes are available to
        /// send, or when the final status update changes no rows.
        /// </summary>
        public bool TGQProcess(string jlbh) {
            var b2c_dhd = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
            if (!string.IsNullOrEmpty(b2c_dhd.TGJLBH))
            {
                var dhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
                // Only the SP_ID of the single item fetched here is used, so the codes, site code
                // and product name all come from that one product.
                var dhdItem = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });
                string spId = dhdItem.SP_ID;
                var spInfo = baseDAL.GetObject<B2C_SPXSMInfo>(new B2C_SPXSMInfo() { XSMSP_ID = spId});
                string wldwcode = baseDAL.GetSpWldwCode(spId);
                string spzcsp = "";
                // With no matching product, spzcsp stays "" and the method returns true at the
                // end.
                if (spInfo != null)//如果是我厂微团
                {
                    spzcsp = spInfo.ZCSP;
                }

                if (spzcsp == "3")
                {
                    var cxInfo = baseDAL.GetObject<B2C_CXDInfo>(new B2C_CXDInfo() { JLBH = b2c_dhd.TGJLBH });
                    var cxspInfo = baseDAL.GetObject<B2C_CXDSPInfo>(new B2C_CXDSPInfo() { JLBH = b2c_dhd.TGJLBH, XSMSP_ID = spId });
                    string wxyy = "";
                    if (cxInfo.WXYDBJ == "1")
                    {
                        wxyy = "无需预约";
                    }
                    List<string> pwd = new List<string>();
                    // Codes already stored for the order are reused, so a repeat call re-sends the
                    // same codes instead of creating new ones.
                    DataTable dt = baseDAL.selectTIFYbyJlbh(jlbh);
                    if (dt.Rows.Count > 0)//已经生成
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            pwd.Add(dt.Rows[i]["pwd"].ToString());
                        }
                    }
                    else
                    {
                        //生成密码
                        List<int> lst_int = new List<int>();
                        // One sequence id is drawn per ordered unit before the transaction opens;
                        // for example, DHSL "3" takes three B2C_TUANVERIFY ids.
                        for (int i = 0; i < int.Parse(b2c_dhd.DHSL); i++)
                        {
                            lst_int.Add(baseDAL.GetBHZT("B2C_TUANVERIFY"));
                        }
                        //插入数据库
                        try
                        {
                            // A STEP "99" status row marks that generation already happened. When
                            // it exists nothing is inserted, pwd stays empty and the method
                            // returns false.
                            var b2c_dhdzt = baseDAL.GetObject<B2C_DHDZTInfo>(new B2C_DHDZTInfo() { JLBH = jlbh, STEP = "99" });
                            if (b2c_dhdzt == null)//防止多个线程重复
                            {
                                baseDAL.BeginTransaction();
                                baseDAL.InsertObject<B2C_DHDZTInfo>(new B2C_DHDZTInfo() { BZ = "团购券发放", JLBH = jlbh, FLAG = "1", STEP = "99", CZR = "-1", CZRMC = "系统发券", CZRQ = DateTime.Now.ToString() }); 
                                int sum = 0;
                                for (int i = 0; i < lst_int.Count; i++)
                                {
                                    var temp = new B2C_TUANVERIFYInfo();
                                    temp.ID = lst_int[i].ToString();
                                    // For example, jlbh "123" and i = 0 give IDENTNO "00012301".
                                    temp.IDENTNO = "000" + jlbh + "0" + (i + 1).ToString();
                                    temp.WLDWINX = b2c_dhd.WLDW;
                                    temp.KSRQ = cxInfo.KSRQ;
                                    temp.JSRQ = cxInfo.JSRQ;
                                    temp.STATUS = "0";
                                    temp.DHDBH = jlbh;
                                    temp.WLDW = wldwcode;
                                    string tempInt = "";
                                    // Codes are drawn again until HasTUANVERIFY reports the value
                                    // as unused. The site code is the prefix and the item index is
                                    // the numeric offset.
                                    do
                                        tempInt = GetSendSmsPwd(12, temp.WLDW, i.ToString());
                                    while (baseDAL.HasTUANVERIFY(tempInt));
                                    pwd.Add(tempInt);
                                    temp.VERIFY = tempInt;
                                    // The count of codes already stored for the order is checked
                                    // against DHSL before each insert, and the loop stops once the
                                    // count is greater.
                                    sum = baseDAL.GetTUANVERIFYNum(jlbh);
                                    if (sum > int.Parse(b2c_dhd.DHSL))
                                    {
                                        break;
                                    }
                                    baseDAL.InsertTUANVERIFY(temp);
                                }
                                baseDAL.CommitTransaction();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            baseDAL.AbortTransaction();
                            _log.Error("团购生成验证码", ex);
                            return false;
                        }
                    }

                    //发送信息
                    if (pwd.Count > 0)
                    {
                        DateTime ksyxq;
                        DateTime jsyxq;
                        // A date that fails to parse is left as DateTime.MinValue and appears that
                        // way in the message.
                        DateTime.TryParse(cxInfo.KSRQ, out ksyxq);
                        DateTime.TryParse(cxInfo.JSRQ, out jsyxq);
                        bool flag = SendMsgTGQ(wldwcode, b2c_dhd.WLDW, b2c_dhd.DHR, spInfo.NAME, pwd, ksyxq, jsyxq, b2c_dhd.DHSL, wxyy, b2c_dhd.SHRMPHONE, b2c_dhd.JLBH, cxInfo.TITLE, b2c_dhd.DDLY);
                        var tempb2c_dhd = new B2C_DHDInfo();
                        tempb2c_dhd.JLBH = jlbh;
                        // Status "4" is written after the messages are sent, and the method
                        // reports success only if this update affected at least one row.
                        tempb2c_dhd.STATUS = "4";
                        var eccount = baseDAL.UpdateObject<B2C_DHDInfo>(tempb2c_dhd);
                        if (eccount > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Reads the stored codes for an order without generating any; returns an empty list when
        /// none exist.
        /// </summary>
        public List<string> GetTgqCodeList(string jlbh) {
            List<string> pwd = new List<string>();
            DataTable dt = baseDAL.selectTIFYbyJlbh(jlbh);
            if (dt.Rows.Count > 0)//已经生成
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    pwd.Add(dt.Rows[i]["pwd"].ToString());
                }
            }
            return pwd;
        }

         /// <summary>
         /// Sends codes ten per message, each shown as XXXX-XXXX-XXXX, so every code needs at least
         /// 12 characters. For example, 23 codes give loop passes i = 0, 1, 2 with 10, 10 and 3
         /// codes; 20 codes also give three passes, and the empty third group is skipped.
         /// </summary>
         private bool SendMsgTGQ(string wldw, string wldwinx, string userId, string name, List<string> pwd, DateTime ksyxq, DateTime jsyxq, string dhsl, string wxyy,string shrphone, string jlbh,string cxztName,string ddly)
        {

             // The site record is looked up by code and index. Its address, with ",电话:" and the
             // phone appended when present, and its name are placed in both messages.
             var wldwInfo = baseDAL.GetObject<B2C_WLDWSITEInfo>(new B2C_WLDWSITEInfo() { CODE = wldw,INX = wldwinx });
             NoteBLL noteBLL = new NoteBLL();
             WeiXinBLL weiXinBLL = new WeiXinBLL(1);
            string pwdlist = "";
            bool flag = true;
            int len = 10;//10个是一组
            for (int i = 0; i <= pwd.Count/len; i++)
            {
                pwdlist = "";
                for (int j = 0; j < len; j++)
                {
                    if (pwd.Count <= i*len + j)
                    {
                        break;
                    }
                    string temp = pwd[i*len + j];
                    pwdlist += temp.Substring(0, 4) + "-" + temp.Substring(4, 4) + "-" + temp.Substring(8, 4) + "，";
                }
                if (!string.IsNullOrEmpty(pwdlist))
                {
                    //修改短信 地址 电话
                    string address = "";
                    string wldwname = "";
                    if (wldwInfo != null)
                    {
                        address = wldwInfo.ADDRESS ?? "";
                        if (!string.IsNullOrEmpty(wldwInfo.PHONE))
                        {
                            address = address + ",电话:" + wldwInfo.PHONE;
                        }
                        wldwname = wldwInfo.NAME;
                    }
                    // Removes the full-width comma left after the last code.
                    pwdlist = pwdlist.Remove(pwdlist.Length - 1);
                    var tempInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = userId });
                    var dhdinfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });
                    // The WeChat template "13" goes to the member's OPENID and uses item name,
                    // quantity and amount from the order's item row.
                    weiXinBLL.CWSendWeiXinTemplate("13",tempInfo.OPENID,jlbh, tempInfo.NAME, pwdlist,dhdinfo.SPNAME,dhdinfo.SPSL,dhdinfo.XSJE, address, ddly);
                    // The SMS key jlbh_i differs for each group of ten. The validity period is
                    // written as start 至 end in yyyy年MM月dd日 form.
                    noteBLL.send(shrphone, jlbh + "_" + i, 12, new string[] { shrphone, jlbh, pwdlist, ksyxq.ToString("yyyy年MM月dd日")+"至"+jsyxq.ToString("yyyy年MM月dd日"), wldwname, address, cxztName });
                }
            }
            return flag; 
        }

         /// <summary>
         /// Builds a numeric code of cnt digits. The integer value of fstr is the prefix (0 if it
         /// is not numeric), random digits fill the rest, and the integer value of estr is then
         /// added. For example, fstr "105", estr "2" and random digits "123456789" give
         /// 105123456789 + 2 = "105123456791".
         /// </summary>
         private string GetSendSmsPwd(int cnt, string fstr, string estr)
         {
             string pwd = string.Empty;
             int fi;
             int ei = 0;
             int.TryParse(estr, out ei);
             int.TryParse(fstr, out fi);
             pwd += fi.ToString();
             // When the prefix already has cnt or more digits, len is zero or negative and no
             // random digits are added.
             int len = cnt - fi.ToString().Length;

             char[] radlist = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
             string ri = "";
             using (var rng = RandomNumberGenerator.Create())
             {
                 byte[] buf = new byte[1];
                 for (int i = 0; i < len; i++)
                 {
                     do
                         rng.GetBytes(buf);
                     while (buf[0] >= 250);
                     ri += radlist[buf[0] % radlist.Length].ToString();
                 }
             }
             pwd += ri;
             long lpwd;
             if (long.TryParse(pwd, out lpwd))
             {
                 // The value fits in a long; the addition can carry into an extra digit
                 // (999999999999 + 1), which the length check below cuts back.
                 pwd = (lpwd + ei).ToString();
             }

             if (pwd.Length < cnt)
             {
                 // Padding with '0' on the right covers a shorter result, such as a code built
                 // from a negative prefix and offset.
                 pwd = pwd.PadRight(cnt, '0');
             }
             else if (pwd.Length > cnt)
             {
                 pwd = pwd.Substring(0, 12);
             }
             return pwd;
         }
    }
}
