/*
 * Handles front-end bank payment for order documents: it configures payment gateways, starts
 * payments, checks payment status and applies confirmed payments. GetPayBaseInfo turns gateway
 * configuration rows into a PayBaseInfo for PayLib. Pay, WxPayApp1 and WxPayApp2 start a gateway
 * request and keep one attempt record per order and bank in the bank payment table. SchPay and
 * checkbankpay ask the gateway about those records. HasPay and SchPay pass a successful result to
 * GetCall, which records the payment through odal and then runs Payment (card issuing, CRM or
 * ERP/POS, sales-record procedure, TGQProcess). The shared odal instance carries the transactions
 * that Payment opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using PaymentLib;
using PaymentLib.Wx;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 前端银行支付接口
    /// </summary>
    public class FrontPaymentBLL: BaseBLL
    {
        /// <summary>
        /// Used for generic get, insert, update and delete of the payment tables, such as the
        /// configuration, payment-method and bank-attempt records.
        /// </summary>
        private FrontPaymentDAL baseDal;
        /// <summary>
        /// Read once when the object is built and passed to MakeBankTable for the bank list.
        /// </summary>
        private string imgwebip = ImageManager.ImageInfo.ImgWebIp;
        /// <summary>
        /// Shared OrderDAL bound to SXBJ. CheckFkInfo, GetCall and Payment use it, and Payment's
        /// BeginTransaction, CommitTransaction and AbortTransaction calls all act on this one
        /// instance.
        /// </summary>
        private OrderDAL odal;
        /// <summary>
        /// 构造函数
        /// </summary>
        public FrontPaymentBLL(string sxbj)
        {
            // SXBJ must be assigned before odal is created, because the OrderDAL constructor takes
            // it.
            this.SXBJ = sxbj;
            this.baseDal = new FrontPaymentDAL();
            odal = new OrderDAL(SXBJ);
        }
        /// <summary>
        /// 返回订单单品详情
        /// </summary>
        /// <returns>订单单品详情</returns>
        public string GetDHD_SPNAME(string jlbh, string userid)
        {
            OrderDAL bobal = new OrderDAL(SXBJ);
            string str = bobal.GetDHD_SPNAME(jlbh, userid);
            return str;
        }
        /// <summary>
        /// 查询订货单付款方式信息
        /// </summary>
        /// <param name="jlbh">记录编号</param>
        /// <param name="fkfs">付款方式</param>
        /// <returns>订货单付款方式</returns>
        public DataTable GetPayDHDFKFSInfo(string jlbh, string fkfs)
        {
            OrderDAL obal = new OrderDAL(SXBJ);
            return obal.GetPayDHDFKFSInfo(jlbh, fkfs);
        }
        /// <summary>
        /// 添加订货单付款方式BANK表
        /// </summary>
        /// <param name="info">订货单付款方式BANK信息</param>
        /// <returns>添加成功返回</returns>
        public int InsertDHDFKFS_BANK(B2C_DHDFKFS_BANKInfo info)
        {
            return this.baseDal.InsertObject<B2C_DHDFKFS_BANKInfo>(info);
        }
        /// <summary>
        /// 删除订货单付款方式BANK表
        /// </summary>
        /// <param name="info">订货单付款方式BANK信息</param>
        /// <returns>删除成功返回</returns>
        public int DeleteDHDFKFS_BANK(B2C_DHDFKFS_BANKInfo info)
        {
            // Only DHDBH and BANKID are copied into the key object, so the delete matches on that
            // pair and ignores every other field. Pay and the WeChat methods delete and then
            // insert, which replaces an earlier attempt for the same order and bank.
            return this.baseDal.DeleteObject<B2C_DHDFKFS_BANKInfo>(new B2C_DHDFKFS_BANKInfo(info.DHDBH, info.BANKID));
        }
        /// <summary>
        /// 更新易付方式限量卡金额
        /// </summary>
        /// <param name="jlbh">记录单编号</param>
        /// <param name="psje">实付金额</param>
        /// <returns></returns>
        public bool UpdateDhdFkfsXlkPsje(string jlbh, string psje)
        {
            bool res = false;
            B2C_DHDFKFSInfo dfInfo = null;
            // Reads the configuration row with JLBH "840". Its CUR_VAL holds a JSON list of
            // XlkFkfsDzInfo, and the PayType values in that list are the payment-method codes,
            // tried in list order.
            B2C_BFCONFIGInfo bfInfo = baseDal.GetObject<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo() { JLBH = "840" });
            List<XlkFkfsDzInfo> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<XlkFkfsDzInfo>>(bfInfo.CUR_VAL);
            foreach (XlkFkfsDzInfo ot in list)
            {
                dfInfo = baseDal.GetObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { JLBH = jlbh, FKFS = ot.PayType });
                //判断是含有限量卡支付
                if (dfInfo != null && decimal.Parse(psje) >= 0)
                {
                    // Spreads the paid amount across methods in list order. Example: psje
                    // "150.00", first method FKJE 100, second FKJE 80. The first gets YFJE 100 and
                    // psje becomes "50.00". The second has 80 < 50 false, so it gets YFJE "50.00"
                    // and psje becomes "0", and any later method gets "0".
                    if (decimal.Parse(dfInfo.FKJE) < decimal.Parse(psje))
                    {
                        baseDal.UpdateObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { FKFS = dfInfo.FKFS, JLBH = jlbh, YFJE = dfInfo.FKJE });
                        psje = (decimal.Parse(psje) - decimal.Parse(dfInfo.FKJE)).ToString("F2");
                    }
                    else
                    {
                        baseDal.UpdateObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo() { FKFS = dfInfo.FKFS, JLBH = jlbh, YFJE = psje });
                        psje = "0";
                    }
                }
                // Set on every iteration whether or not a record matched, so the result is false
                // only when the configured list is empty.
                res = true;
            }

            return res;
        }

        /// <summary>
        /// 对象类型转换器
        /// </summary>
        /// <param name="value">对象值</param>
        /// <param name="t">转换为的类型</param>
        /// <returns></returns>
        private object ChangeType(object value, Type t)
        {
            // An empty string becomes a default value for DateTime, int and bool. Any other target
            // type falls through to the conversions below with the empty string.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                if (t == typeof(DateTime))
                {
                    return DateTime.MinValue;
                }
                else if (t == typeof(int))
                {
                    return 0;
                }
                else if (t == typeof(bool))
                {
                    return false;
                }
            }

            // Enum properties are parsed from the stored text, which may be a member name or a
            // numeric string.
            if (t.BaseType == typeof(Enum))
            {
                return Enum.Parse(t, value.ToString());
            }

            // Encoding properties are resolved by encoding name through Encoding.GetEncoding.
            if (t == typeof(Encoding))
            {
                return Encoding.GetEncoding(value.ToString());
            }
            // Convert.ChangeType uses the current culture, so decimal and date text must match the
            // server's format.
            object o = Convert.ChangeType(value, t);
            return o;
        }
        /// <summary>
        /// 校验付款方式
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="fkfsid"></param>
        /// <param name="hyid"></param>
        /// <param name="yhje"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public decimal CheckFkInfo(string jlbh, string fkfsid, string hyid, decimal yhje, ref string rMsg)
        {
            // Result: order amount DHDJE, minus the promotion CXJE for this payment method, minus
            // the session member discounts. Example: DHDJE 200, yhje 200, CXJE 20, session
            // decMoney "5" and "3", giving 200 - 20 - 8 = 172.
            decimal rValue = 0.0M;
            rMsg = "";
            DataTable cxInfo = odal.GetFkfsCxInfo(jlbh, fkfsid);
            decimal cxje = 0.0M;
            if (cxInfo != null && cxInfo.Rows.Count > 0)
            {
                DataRow dr = cxInfo.Rows[0];
                cxje = decimal.Parse(dr["CXJE"].ToString());
            }
            DataTable dhdTable = odal.GetDHDFkqkinfo(jlbh, hyid);
            if (dhdTable != null && dhdTable.Rows.Count > 0)
            {
                DataRow dr = dhdTable.Rows[0];
                rValue = decimal.Parse(dr["DHDJE"].ToString());
                //需要判断金额是否正确
                if (rValue != yhje)
                {
                    rMsg = "金额不正确";
                }
                else
                {
                    rValue = rValue - cxje;
                }
            }

            // Needs a live HTTP request with session state. When no order row was found, rValue is
            // 0 here, so subtracting the discounts can produce a negative value.
            List<ProductMemberDec> PMInfos = System.Web.HttpContext.Current.Session["__ProductMemberDecInfoList__"] as List<ProductMemberDec>;
            if (PMInfos != null && PMInfos.Count > 0)
            {
                rValue = rValue - PMInfos.Sum(o => decimal.Parse(o.decMoney));
            }
            return rValue;
        }


        /// <summary>
        /// 限量卡支付
        /// </summary>
        /// <param name="jlbh">记录编号</param>
        /// <param name="xlList">限量卡集合</param>
        /// <returns>成功，返回true</returns>
        public bool XlPayment(string jlbh, List<XLInfo> xlList, ref string rMsg)
        {
            // Delegates to AOrderBLL.XlkPayment; a fresh AOrderBLL is created on each call.
            AOrderBLL baseBLL = new AOrderBLL();
            return baseBLL.XlkPayment(jlbh, xlList, ref rMsg);
        }
        /// <summary>
        /// 创建银行表
        /// </summary>
        /// <param name="ishwg">是否海外购</param>
        /// <returns></returns>
        public System.Data.DataTable MakeBankTable(bool ishwg)
        {
            return baseDal.MakeBankTable(ishwg, imgwebip, SXBJ);
        }

        /// <summary>
        /// 返回订单的付款状态是否是已付款 (是true,否false)
        /// </summary>
        public bool IsOrderPaymentStatus(string jlbh)
        {
            OrderDAL bodal = new OrderDAL(SXBJ);
            return bodal.IsOrderPaymentStatus(jlbh); ;
        }
        /// <summary>
        /// 订货单付款情况（第二次付款时显示金额与付款时一致）
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="dhdbh">订单编号</param>
        /// <returns>订货单付款情况</returns>
        public System.Data.DataTable GetDHDFkqkinfo(string userId, string dhdbh)
        {
            OrderDAL odal = new OrderDAL(SXBJ);
            return odal.GetDHDFkqkinfo(dhdbh, userId);
        }
        /// <summary>
        /// 查询付款基本信息
        /// </summary>
        /// <param name="BankId">银行标识</param>
        /// <returns></returns>
        public PaymentLib.PayBaseInfo GetPayBaseInfo(string BankId)
        {
            // Callers pass this result straight into the PayLib constructor, so an empty bankid
            // reaches PayLib as null.
            if (string.IsNullOrEmpty(BankId))
            {
                return null;
            }
            FkfsDAL fdal = new FkfsDAL();
            DataTable dc = fdal.GetB2C_FKFSITEMDt(BankId);
            PaymentLib.PayBaseInfo pinfo = new PaymentLib.PayBaseInfo();
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            //循环
            foreach (DataRow dr in dc.Rows)
            {
                PropertyInfo[] propertyInfos = typeof(PayBaseInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                var value = dr["value"].ToString();
                if (dr["JMBJ"].ToString() == "1")
                {
                    value = Decrypt(value);
                }
                if (dr["APPBJ"].ToString() == "1")
                {
                    // Rows with APPBJ "1" go into a SortedDictionary. Add throws ArgumentException
                    // if two such rows share a name, because keys are compared exactly.
                    dic.Add(dr["name"].ToString(), value);
                }

                foreach (PropertyInfo p in propertyInfos)
                {
                    // Property names are matched case-insensitively, and the text is converted to
                    // the property type through ChangeType.
                    if (p.Name.ToUpper() == dr["name"].ToString().ToUpper())
                    {
                        object pvalue = ChangeType(value, p.PropertyType);
                        p.SetValue(pinfo, pvalue, null);
                    }
                }
            }
            // Replaces AppPram with the rows collected above, kept sorted by key.
            pinfo.AppPram = dic;
            _log.Debug("取得银行基本信息", BankId);
            return pinfo;
        }

        /// <summary>
        /// 查询相关支付记录是否已经支付
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns>
        /// 0 已支付
        /// 1、2 未支付，异常
        /// （支付异常，怎么后续操作，只是在接口调用时，进行判断的）
        /// </returns>
        public int SchPay(string jlbh)
        {
            // Return codes, as listed below: 0 means paid, 2 means no order number, no attempt
            // record, or a gateway failure, and 1 means any other gateway answer.
            if (string.IsNullOrEmpty(jlbh))
            {
                return 2;
            }
            //查询相关支付记录
            FkfsDAL fdal = new FkfsDAL();
            var dhd = fdal.GetB2CDHDFKFSBank(jlbh);
            int schRt = 1;
            if (dhd.Rows.Count <= 0)
            {
                schRt = 2;
            }
            else
            {
                // Each saved attempt for the order is queried in turn. The first Success runs
                // GetCall and returns 0 at once, whatever GetCall returns. Otherwise the last row
                // decides the result: Failure then other gives 1, and other then Failure gives 2.
                foreach (DataRow dr in dhd.Rows)
                {
                    DateTime dt;
                    // An unparsable ordertime leaves dt at DateTime.MinValue rather than throwing.
                    DateTime.TryParse(dr["ordertime"].ToString(), out dt);
                    SchInfo info = new SchInfo()
                    {
                        OrderNumber = jlbh,
                        Qid = dr["zfdbh"].ToString(),
                        OrderTime = dt,
                    };
                    // Each row's own bankid selects the gateway configuration, so attempts made
                    // through different banks are each checked with the right settings.
                    PayLib pl = new PayLib(GetPayBaseInfo(dr["bankid"].ToString()));
                    CallBackInfo call = pl.Sch(info);
                    switch (call.Type)
                    {
                        case SuccessType.Success:
                            GetCall(call, dr["bankid"].ToString());
                            return 0;
                        case SuccessType.Failure:
                            schRt = 2;
                            break;
                        default:
                            schRt = 1;
                            break;
                    }
                }
            }

            return schRt;
        }

        /// <summary>
        /// 后台查询支付记录
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int checkbankpay(string jlbh, out string msg)
        {
            // A missing jlbh gives 2 with a message. Otherwise only FKQK "" or "0" leads to a
            // gateway query through SchPay; null and any other FKQK value return 0 without asking
            // the bank.
            if (string.IsNullOrEmpty(jlbh))
            {
                msg = "没有jlbh";
                return 2;
            }
            msg = "";
            var dhdfkqk = this.checkdhdfkqk(jlbh);
            if (dhdfkqk == null)
            {
                return 0;
            }
            else if (dhdfkqk == "" || dhdfkqk == "0")
            {
                return SchPay(jlbh);
            }
            return 0;
        }
        /// <summary>
        /// 检查订货单付款情况
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string checkdhdfkqk(string jlbh)
        {
            // Returns the order's FKQK value as read by OrderDAL.GetB2CDHDFkqk; checkbankpay
            // treats null, empty and "0" differently.
            return odal.GetB2CDHDFkqk(jlbh);
        }

        /// <summary>
        /// 退款请求
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public PaymentLib.CallBackInfo Refund(PaymentLib.RefundInfo info, string bankid)
        {
            // Builds PayLib from the refund bank's configuration and returns the gateway's
            // CallBackInfo unchanged; no record is written here.
            PaymentLib.PayLib pl = new PaymentLib.PayLib(GetPayBaseInfo(bankid));
            return pl.Refund(info);
        }
        /// <summary>
        /// 发起支付请求并保存
        /// </summary>
        /// <param name="info"></param>
        /// <param name="bankid"></param>
        /// <returns></returns>
        public string Pay(PaymentLib.PayInfo info, string bankid)
        {
            // A second FrontPaymentBLL with the same SXBJ performs the delete and insert.
            FrontPaymentBLL fron = new FrontPaymentBLL(SXBJ);
            PaymentLib.PayLib pl = new PaymentLib.PayLib(GetPayBaseInfo(bankid));
            string zfdbh;
            // The gateway supplies the payment document number through zfdbh. It is saved as
            // ZFDBH, which GetCall later uses to find this record again.
            string payStr = pl.Pay(info, out zfdbh);
            B2C_DHDFKFS_BANKInfo po = new B2C_DHDFKFS_BANKInfo()
            {
                BANKID = bankid,
                DHDBH = info.OrderNumber,
                STATUS = "0",
                ORDERTIME = info.OrderTime.ToString(),
                IP = info.Ip,
                JE = info.Je.ToString(),
                ZFDBH = zfdbh,
            };
            // Deleting first means the insert does not add a second record for the same order and
            // bank. The record is saved with STATUS "0" even before any callback arrives.
            fron.DeleteDHDFKFS_BANK(po);
            fron.InsertDHDFKFS_BANK(po);
            return payStr;
        }
        /// <summary>
        /// 发起微信二维码请求并保存
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool WxPayApp1(PaymentLib.PayInfo info, string bankid, out string prepayStr, out string rMsg)
        {
            prepayStr = "";
            rMsg = "";
            var nonceStr = CommonUtil.CreateNoncestr();
            var hostname = Dns.GetHostName();
            var Ip = info.Ip;
            PaymentLib.PayLib pl = new PaymentLib.PayLib(GetPayBaseInfo(bankid));
            var ewminfo = new EwmInfo();
            // AppPram keys are passed to PayLib.GetEwm as written. Trade_type is fixed to "APP2",
            // and the nonce is kept in ADD_STR of the saved record.
            var dic = new SortedDictionary<string, string>();
            dic.Add("Body", info.SpName);
            dic.Add("Nonce_str", nonceStr);
            dic.Add("Out_trade_no", info.OrderNumber);
            dic.Add("Spbill_create_ip", Ip);
            dic.Add("Total_fee", info.Je.ToString());
            dic.Add("Trade_type", "APP2");
            ewminfo.AppPram = dic;
            var call = new CallBackInfo();
            call = pl.GetEwm(ewminfo);
            if (call.Type == SuccessType.Success)
            {
                FrontPaymentBLL fron = new FrontPaymentBLL(SXBJ);
                // Here ZFDBH is the order number itself, unlike Pay, where the gateway supplies
                // it.
                var zfdbh = info.OrderNumber;
                B2C_DHDFKFS_BANKInfo info2 = new B2C_DHDFKFS_BANKInfo()
                {
                    BANKID = bankid,
                    DHDBH = info.OrderNumber,
                    STATUS = "0",
                    ORDERTIME = info.OrderTime.ToString(),
                    IP = info.Ip,
                    JE = info.Je.ToString(),
                    ZFDBH = zfdbh,
                    ADD_STR = nonceStr,
                    REQ_STR = call.CupReserved2,
                };
                fron.DeleteDHDFKFS_BANK(info2);
                fron.InsertDHDFKFS_BANK(info2);
                // CupReserved2 from the gateway answer is both returned to the caller and stored
                // as REQ_STR. On failure nothing is written, and only the gateway message is
                // returned.
                prepayStr = call.CupReserved2;
            }
            else
            {
                rMsg = call.Msg;
                return false;
            }
            return true;
        }


        /// <summary>
        /// 微信JSAPI支付
        /// </summary>
        /// <param name="info"></param>
        /// <param name="bankid"></param>
        /// <param name="openid"></param>
        /// <param name="prepayStr"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool WxPayApp2(PaymentLib.PayInfo info, string bankid, string openid, out string prepayStr, out string rMsg)
        {
            prepayStr = "";
            rMsg = "";
            // JSAPI payment needs the payer's openid; without it the method stops before
            // contacting the gateway.
            if (string.IsNullOrEmpty(openid))
            {
                rMsg = "微信未绑定,不能付款";
                return false;
            }
            var nonceStr = CommonUtil.CreateNoncestr();
            var hostname = Dns.GetHostName();
            var Ip = info.Ip;
            PaymentLib.PayLib pl = new PaymentLib.PayLib(GetPayBaseInfo(bankid));
            var ewminfo = new PaymentLib.EwmInfo();
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            dic.Add("Body", info.SpName);
            dic.Add("Nonce_str", nonceStr);
            dic.Add("Out_trade_no", info.OrderNumber);
            dic.Add("Spbill_create_ip", Ip);
            dic.Add("Total_fee", info.Je.ToString());
            dic.Add("CompleteJsFunc", "CompleteJsFunc");
            dic.Add("CancelJsFunc", "CancelJsFunc");
            dic.Add("Openid", openid); 
//商城
            int meiibleesid = 1; 

            WeiXinBLL wxb = new WeiXinBLL(meiibleesid);
            dic.Add("Access_token", wxb.Access_Token);
            dic.Add("Jsapi_ticket", wxb.Jsapi_Ticket);
            ewminfo.AppPram = dic;
            PaymentLib.CallBackInfo call = new PaymentLib.CallBackInfo();
            // As in WxPayApp1, the attempt record (ZFDBH = order number, ADD_STR = nonce, REQ_STR
            // = CupReserved2) is written only after a Success answer.
            call = pl.GetEwm(ewminfo);
            if (call.Type == PaymentLib.SuccessType.Success)
            {
                FrontPaymentBLL fron = new FrontPaymentBLL(SXBJ);
                var zfdbh = info.OrderNumber;
                var po = new B2C_DHDFKFS_BANKInfo()
                {
                    BANKID = bankid,
                    DHDBH = info.OrderNumber,
                    STATUS = "0",
                    ORDERTIME = info.OrderTime.ToString(),
                    IP = info.Ip,
                    JE = info.Je.ToString(),
                    ZFDBH = zfdbh,
                    ADD_STR = nonceStr,
                    REQ_STR = call.CupReserved2,
                };
                fron.DeleteDHDFKFS_BANK(po);
                fron.InsertDHDFKFS_BANK(po);
                prepayStr = call.CupReserved2;
            }
            else
            {
                rMsg = call.Msg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// app支付
        /// </summary>
        /// <param name="context"></param>
        /// <param name="bankid"></param>
        /// <returns></returns>
        public string HasPay(HttpContext context, string bankid)
        {
            // Parses the callback with the BankType from the bank's configuration and returns the
            // order number whether or not GetCall succeeded. Unlike the stream overload, it sends
            // no processing result back to the bank.
            var pInfo = GetPayBaseInfo(bankid);
            PaymentLib.PayLib pl = new PaymentLib.PayLib(pInfo);
            CallBackInfo call = pl.GetPost(context, pInfo.BankType);
            GetCall(call, bankid);
            return call.OrderNumber;
        }

        /// <summary>
        /// web支付
        /// </summary>
        /// <param name="s"></param>
        public string HasPay(System.IO.Stream s, string bankid)
        {
            var pInfo = GetPayBaseInfo(bankid);
            PaymentLib.PayLib pl = new PaymentLib.PayLib(pInfo);
            // The stream overload always parses as WebPost. It acknowledges the bank with success
            // only when GetCall returned 0.
            CallBackInfo call = pl.GetPost(s, PaymentLib.BankType.WebPost);
            var rt = GetCall(call, bankid);
            pl.NotifyBankProcessResult(rt == 0, "");
            return call.OrderNumber;
        }

        /// <summary>
        /// Call操作
        /// </summary>
        /// <param name="call"></param>
        public int GetCall(CallBackInfo call, string bankid)
        {
            // Only Success and Valuecard answers are applied. The result is 0 only when both
            // OrderPayment and Payment succeed, and -1 in every other case.
            if (call.Type == SuccessType.Success || call.Type == SuccessType.Valuecard)
            {
                //保存订单
                BanksPayResultRecord bank = new BanksPayResultRecord();
                //1、订货单编号获取
                bank.ZFDBH = call.OrderNumber;
                //2、接口交易返回时间(订单完成时间)
                bank.JYSJ = call.RespTime;
                //3、存储到BanksPayResultRecord
                bank.KH = "";
                bank.BZ = "支付";
                // The gateway amount is divided by 100 before storage, for example OrderAmount
                // "12345" is stored as "123.45".
                bank.XFJE = ((Convert.ToDecimal(call.OrderAmount)) / 100).ToString();
                bank.JYLX = "0";
                bank.YHPCH = call.Qid;
                // The gateway order number is stored both as ZFDBH and as SHPCH.
                bank.SHPCH = call.OrderNumber;
                bank.JYJG = "1";
                bank.YHID = bankid;

                // Records the bank payment against the order. When it returns false, GetCall
                // returns -1 without writing the message queue log.
                var rt = odal.OrderPayment(bank.ZFDBH, bank.YHID, bank.XFJE, bank.YHPCH,
                    call.RespTime, bank.BZ, bank.JYLX, bank.SHPCH, bank.JYJG);
                if (rt)
                {
                    string rMsg = "";
                    //订单付款处理如果出错，发起消息队列
                    B2C_DHDFKFS_BANKInfo dhdInfo = new B2C_DHDFKFS_BANKInfo();
                    // Reloads the attempt record by ZFDBH to get the order number DHDBH that
                    // Payment needs.
                    dhdInfo = odal.GetObject<B2C_DHDFKFS_BANKInfo>(new B2C_DHDFKFS_BANKInfo() { ZFDBH = bank.ZFDBH });
                    rt = this.Payment(dhdInfo, ref rMsg);
                    if (!rt)//如果出现失败
                    {
                        _log.Info("银行支付成功之后，订单处理出错，写队列", bank.ZFDBH);
                        // Logs the attempt record with the MSMQORDERPAYMENT type and the error
                        // text for later processing. The method returns -1 whether or not that
                        // write succeeds.
                        bool res = B2CMSMQBLL.InsertMsmqLog(dhdInfo, B2CMSMQType.MSMQORDERPAYMENT, rMsg);
                        if (!res)
                        {
                            _log.Info("银行支付成功之后，订单处理出错，写队列失败", dhdInfo);
                        }
                        return -1;
                    }
                    return 0;
                }
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// 付款处理
        /// </summary>
        /// <returns></returns>
        public bool Payment(B2C_DHDFKFS_BANKInfo dhdObj, ref string rMsg)
        {
            // Only DHDBH of the attempt record is used.
            return this.Payment(dhdObj.DHDBH, ref rMsg);
        }
        /// <summary>
        /// 付款处理
        /// </summary>
        /// <returns></returns>
        public bool Payment(string dhdbh, ref string rMsg)
        {
            bool res = true;
            try
            {
                //获取订货单信息
                B2C_DHDInfo nDhdInfo = odal.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = dhdbh });
                // An order whose FKQK is still empty or "0" is treated as unpaid, so processing
                // stops here and rMsg is left as it was.
                if (nDhdInfo.FKQK == "" || nDhdInfo.FKQK == "0")
                {
                    return false;
                }
                if (nDhdInfo.DDLY == "8")
                {
                    rMsg = "";
                    //是实体卡订单，调用接口进行售卡
                    XLCardBLL xlbll = new XLCardBLL();
                    // On failure the message from XLBuildCard is replaced with a fixed text.
                    res = xlbll.XLBuildCard(dhdbh, out rMsg);
                    if (!res)
                    {
                        rMsg = "实体卡售卡失败";
                        return false;
                    }
                }

                //如果网站参数IsUserErpPosPromotion(是否调用erp/pos/促销接口)是1，调用erp/pos；如果设定为0，则不调用erp/pos，而调用crm
                if (!IsUserErpPosPromotion)
                {
                    CrmBLL bll = new CrmBLL();
                    res = bll.CrmOrderPayment(nDhdInfo.JLBH, ref rMsg);
                    if (!res)
                    {
                        return res;
                    }
                }
                else
                {
                    //调用erp/pos/促销接口
                    IErpBLL baseBLL = new SuperMarkErpPosBLL();
                    // When the order has child order numbers, each child is handled separately.
                    // Otherwise the order itself goes through the same steps in the else branch.
                    List<string> childJlbhs = baseBLL.GetChildJlbhs(dhdbh);
                    if (childJlbhs != null && childJlbhs.Count > 0)
                    {
                        foreach (var item in childJlbhs)
                        {
                            // nDhdInfo is reassigned to each child, so the ERP call below receives
                            // that child's DHR and SHRMC.
                            nDhdInfo = odal.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = item });
                            // Children with DDLY "6", "11" or "12", DHFS "7", or JZBJ "1" skip the
                            // split insert and the sales-record procedure but still go to the ERP
                            // call. The single-order branch does not test DHFS.
                            if ((nDhdInfo.DDLY != "6" && nDhdInfo.DDLY != "11" && nDhdInfo.DDLY != "12" && nDhdInfo.DHFS != "7" && nDhdInfo.JZBJ != "1") && res)
                            {
                                // The split insert and the sales-record procedure share one
                                // transaction on odal. Any non-empty rMsg from the procedure
                                // aborts it and returns false, even if the procedure itself
                                // returned true.
                                odal.BeginTransaction();

                                odal.insertsplitdhd(item, dhdbh);
                                Proc_B2CMAKEXSJLInfo xsProc = new Proc_B2CMAKEXSJLInfo();
                                xsProc.V_DHDBH = nDhdInfo.JLBH;
                                xsProc.V_YHMSG = "";
                                xsProc.V_ERRORMSG = "";
                                res = odal.Proc_B2cMakexsjl(xsProc, out rMsg);
                                if (rMsg != "")
                                {
                                    res = false;
                                    odal.AbortTransaction();
                                    return res;
                                }
                                odal.CommitTransaction();
                            }
                            //3、添加ERP接口
                            res = baseBLL.ErpOrderPayment(item, nDhdInfo.DHR, nDhdInfo.SHRMC, out rMsg);
                            if (!res)
                            {
                                // The loop stops at the first ERP failure. Children processed
                                // before it keep their committed changes.
                                break;
                            }
                        }
                        if (!res)
                        { return false; }
                    }
                    else
                    {
                        if (nDhdInfo.DDLY != "6" && nDhdInfo.DDLY != "11" && nDhdInfo.DDLY != "12" && nDhdInfo.JZBJ != "1" && res)
                        {
                            odal.BeginTransaction();
                            Proc_B2CMAKEXSJLInfo xsProc = new Proc_B2CMAKEXSJLInfo();
                            xsProc.V_DHDBH = nDhdInfo.JLBH;
                            xsProc.V_YHMSG = "";
                            xsProc.V_ERRORMSG = "";
                            res = odal.Proc_B2cMakexsjl(xsProc, out rMsg);
                            if (rMsg != "")
                            {
                                res = false;
                                odal.AbortTransaction();
                                return res;
                            }
                            odal.CommitTransaction();
                        }
                        // The ERP call is made for the order itself even when the sales-record
                        // step above was skipped.
                        res = baseBLL.ErpOrderPayment(dhdbh, nDhdInfo.DHR, nDhdInfo.SHRMC, out rMsg);
                        if (!res)
                        {
                            return false;
                        }
                    }
                }
                XNOrderBLL xns = new XNOrderBLL(SXBJ);

                // TGQProcess is the last step, and its result becomes the method's result.
                res = xns.TGQProcess(dhdbh);
                return res;
            }
            catch (Exception ex)
            {
                // Any exception becomes the returned message, and AbortTransaction is called on
                // odal whether or not a transaction was open.
                rMsg = ex.Message;
                odal.AbortTransaction();
                return false;
            }
        }

    }
}
