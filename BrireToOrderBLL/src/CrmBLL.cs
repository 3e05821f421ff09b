/*
 * Connects web orders to an external CRM through CrmLib and records each CRM outcome through
 * CrmOrderDAL. The constructor reads the CRM switch and connection settings from config rows once.
 * After that, each method turns order rows into CRM item and payment lists, calls the CRM, and
 * writes back bill ids, status steps, payment splits and discount rows. A sale normally runs in
 * this order: CrmOrderSubmit places the order and stores CRMJZBJ "0", then CrmOrderPayment pays
 * and confirms it and stores "1"; IsCancelCrmOrder and CrmOrderCheck read the status rows that
 * those two write. A return runs CrmOrderRefund first, to create the return bill, and then
 * CrmOrderRefundPament to settle it. isZZSystem and the store, company and terminal fields are
 * instance state that most methods overwrite from the order being handled, so later calls on the
 * same object see those values.
 */
using BFLogFactory;
using CrmLib;
using CrmLib.Result;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.SysParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Business layer for every CRM call of the order service; BaseBLL supplies the DDLY order
    /// source and the _log writer used throughout, and ICrmBLL is the contract callers use.
    /// </summary>
    public class CrmBLL : BaseBLL, ICrmBLL
    {
        /// <summary>
        /// Set once in GetCrmConfig from config row 903 and never changed afterwards; nearly every
        /// public method returns early, or reports that no CRM is used, when it is false.
        /// </summary>
        private bool isUsedCrm = false;  //标识是否使用了CRM
        /// <summary>
        /// True when the order being handled comes from the 殡葬服务 source; in that case ERP payment
        /// ids (ERPFKFS) and the ZZ-prefixed store, company and terminal columns are used instead
        /// of the plain ones. Most methods reset it from their own order before reading it.
        /// </summary>
        private bool isZZSystem = false;   //是否 55系统
        #region Member
        /// <summary>
        /// Filled from config row 801 and copied into the CrmConfig IP; empty when that row is
        /// absent.
        /// </summary>
        private string CRMIP = "";
        /// <summary>
        /// Keeps 6000 unless config row 802 is present, in which case the parsed row value replaces
        /// it.
        /// </summary>
        private int CRMPORT = 6000;
        private string CRMPOSTYPE = "";
        /// <summary>
        /// Starts from config row 804, but GetSubmitCrmProductInfoList overwrites it with the
        /// terminal of the last multi-item sub-order it builds, and CrmUpdateVipCent sends whatever
        /// value it holds at that moment as posid.
        /// </summary>
        private string CRMPOSNO = "";
        /// <summary>
        /// Config row 805 supplies the CRM login company. GetSubmitCrmProductInfoList later
        /// overwrites this field per item, but that does not reach _crmConfigInfo, because the
        /// string was copied into login.company when the config was built.
        /// </summary>
        private string CRMSHDM = "";
        /// <summary>
        /// Starts from config row 806 and is overwritten with each item's store id in
        /// GetSubmitCrmProductInfoList; it is the default store code passed by the short
        /// CrmUpdateVipCent and UpdateVipCoupon overloads, so those depend on the last submit run
        /// on this instance.
        /// </summary>
        private string CRMMDDM = "";
        /// <summary>
        /// Not read from config; always sent as updateType in CrmUpdateVipCent.
        /// </summary>
        private int CRMJFTYPE = 20;
        private string CRM_LOCALTION_CODE = "";
        private string CRMHYKTYPE = "";

        private string CRM_BFCRM_USER = "";
        private string CRM_PASSWORD = "";
        /// <summary>
        /// One CrmConfig shared by every client built in this class; CalcMemberDiscount with a
        /// product list changes its login.company, and flower and point calls made afterwards use
        /// that changed company.
        /// </summary>
        private CrmLib.CrmConfig _crmConfigInfo = null;
        private string B2CVIPTYPE = "";
        private string cashier = "";
        private string webService = "";
        private string CRMInterfaceType = "";
        /// <summary>
        /// All CRM bookkeeping (status steps, payment rows, discount rows) goes through this DAL
        /// instance, which also owns the transactions opened below.
        /// </summary>
        private BrireTo.Order.DAL.CrmOrderDAL baseDAL = null;

        /// <summary>
        /// Written by CrmOrderSubmit from the CRM result and saved as CRMBILLID; an empty value
        /// after the CRM call makes the submit return false before any status row is written.
        /// </summary>
        public string server_bill_id = "";   //CRM订单号

        /// <summary>
        /// CRM transaction id from CrmOrderSubmit; saved as CRMJYID and also passed to
        /// CrmCancelOrder when a submit has to be rolled back.
        /// </summary>
        public string server_transaction_id = "";   //CRM交易ID

        /// <summary>
        /// Stored-value card transaction id from the same CRM result, saved as CRMCZKJYID next to
        /// the bill id.
        /// </summary>
        public string crm_server_transaction_id_czk = "";   //CRM 储值卡交易ID

        #endregion

        /// <summary>
        /// The DAL must exist before GetCrmConfig runs, because that method reads the config rows
        /// through baseDAL; reversing these two steps would throw on construction.
        /// </summary>
        public CrmBLL()
        {
            // The flag starts from the base order source; each method below sets it again from the
            // order's own DDLY.
            isZZSystem = (DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            baseDAL = new CrmOrderDAL();

            // _log is reached through the BaseBLL class name, so this assignment replaces the
            // logger for every user of BaseBLL, not only this instance.
            BaseBLL._log = new LogWriter("CrmOrder");
            // Reads config once per instance; when CRM use is switched off this is null, and every
            // public method checks isUsedCrm before building a CRM client from it.
            _crmConfigInfo = GetCrmConfig();
        }
        #region 预先加载CRM内配参数

        /// <summary>
        /// Returns the client settings, or null when CRM is off. As a side effect it fills the
        /// connection fields above and isUsedCrm, which every public method depends on.
        /// </summary>
        private CrmLib.CrmConfig GetCrmConfig()
        {
            // LIBID 8 holds the CRM connection rows keyed by JLBH 801–815; JLBH 903 is the on/off
            // switch, and only the value "1" turns CRM on.
            List<B2C_BFCONFIGInfo> bconlist = baseDAL.GetObjectList<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo { LIBID = "8" });
            var B2C_BFCONFIGInfotemp = baseDAL.GetObject<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo { JLBH = "903" });
            // A missing row 903 means CRM is off; any value other than exactly "1", such as "true"
            // or " 1", also counts as off.
            isUsedCrm = (B2C_BFCONFIGInfotemp == null ? false : B2C_BFCONFIGInfotemp.CUR_VAL == "1");
            // With CRM off, the connection rows are never parsed, so a malformed port or interface
            // type does not stop construction.
            if (!isUsedCrm)
            {
                return null;
            }
            // Rows are applied in list order; an unknown JLBH is ignored, and when a JLBH appears
            // twice the later row's value wins.
            foreach (B2C_BFCONFIGInfo bi in bconlist)
            {
                switch (bi.JLBH)
                {
                    case "801":
                        CRMIP = bi.CUR_VAL;
                        break;
                    case "802":
                        // int.Parse throws on a non-numeric port, and that failure surfaces from
                        // the constructor.
                        CRMPORT = int.Parse(bi.CUR_VAL);
                        break;
                    case "803":
                        CRMPOSTYPE = bi.CUR_VAL;
                        break;
                    case "804":
                        CRMPOSNO = bi.CUR_VAL;
                        break;
                    case "805":
                        CRMSHDM = bi.CUR_VAL;
                        break;
                    case "806":
                        CRMMDDM = bi.CUR_VAL;
                        break;
                    case "807":
                        CRM_LOCALTION_CODE = bi.CUR_VAL;
                        break;
                    case "808":
                        CRMHYKTYPE = bi.CUR_VAL;
                        break;
                    case "809":
                        CRM_BFCRM_USER = bi.CUR_VAL;
                        break;
                    case "810":
                        CRM_PASSWORD = bi.CUR_VAL;
                        break;
                    case "811":
                        B2CVIPTYPE = bi.CUR_VAL;
                        break;
                    case "812":
                        cashier = bi.CUR_VAL;
                        break;
                    case "814":
                        webService = bi.CUR_VAL;
                        break;
                    case "815":
                        // The text here is parsed into CrmLib.ModelType below, so it must name a
                        // member of that enum.
                        CRMInterfaceType = bi.CUR_VAL;
                        break;
                }

            }
            // Enum.Parse ignores case, but it throws when row 815 is missing (empty string) or
            // names no ModelType member; with CRM on, that failure surfaces from the constructor.
            CrmLib.CrmConfig bfc = new CrmLib.CrmConfig()
            {
                IP = CRMIP,
                port = CRMPORT,
                WebServiceUrl = webService,
                ModelType = (CrmLib.ModelType)Enum.Parse(typeof(CrmLib.ModelType), CRMInterfaceType, true),
                login = new CrmLib.Model04._0000.bfcrm_req()
                {
                    bfcrm_user = CRM_BFCRM_USER,
                    company = CRMSHDM,
                    password = CRM_PASSWORD,
                    session_id = CrmLib.CrmBusiness.GetCurrentSessionID(),
                }
            };
            return bfc;
        }
        #endregion
        #region Crm订单整理

        /// <summary>
        /// 检查crm订单是否提交完成 是否可以退单 供派送服务使用
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool IsCancelCrmOrder(string jlbh, ref string rMsg)
        {
            // rMsg is cleared first, so the cancellable path returns an empty message and each
            // false path sets its own.
            rMsg = "";
            try
            {
                // false asks about the final order tables, not the temporary order, because
                // cancelling applies only to placed orders.
                bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(jlbh, false);
                // Orders that do not use the CRM, or any order while CRM is off, can always be
                // cancelled.
                if (!isUsedCrm || !isCrmOrder) return true;
                /*crm退单*/
                ////首先要判断crm单据是否提交成功 
                B2C_DHDInfo b2cdhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });//crm订单上传完成才退单
                // The status rows are keyed by DHDBH when it is set and by JLBH otherwise.
                List<B2C_DHDCRMZTInfo> crmzt = baseDAL.GetObjectList<B2C_DHDCRMZTInfo>(new B2C_DHDCRMZTInfo { JLBH = string.IsNullOrEmpty(b2cdhdinfo.DHDBH) ? jlbh : b2cdhdinfo.DHDBH });
                // Cancelling is allowed only once a STEP "0" (submitted) status row exists.
                // SingleOrDefault throws if there are two such rows, which ends up in the catch
                // and counts as not cancellable.
                if (b2cdhdinfo == null || crmzt == null || crmzt.Count <= 0 || (crmzt.SingleOrDefault(o => o.STEP == "0")) == null)
                {
                    rMsg = "crm订单未提交,单号" + jlbh;                    
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                // The catch covers lookup failures and the duplicate-STEP case; the caller gets a
                // short message and the exception goes to the log.
                rMsg = "crm订单,单号" + jlbh;                
                _log.Error("crm订单", jlbh, ex);
                return false;
            }
        }
        /// <summary>
        /// 检查crm订单状态 是否可以退款 供派送服务使用
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool IsRefundCrmOrder(string jlbh, ref string rMsg)
        {
            // Refund checks for the delivery service and for the order service use the same rules,
            // so this only forwards to CrmOrderCheck.
            return CrmOrderCheck(jlbh,ref rMsg);
        }

        /// <summary>
        /// 检查crm订单状态 是否可以退款 供订单服务使用
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CrmOrderCheck(string jlbh, ref string rMsg)
        {
            rMsg = "";
            try
            {
                // Same gate as IsCancelCrmOrder: non-CRM orders, or any order while the switch is
                // off, pass the check.
                bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(jlbh, false);
                if (!isUsedCrm || !isCrmOrder) return true;
                /*crm退单*/
                ////首先要判断crm单据是否提交成功，如果不成功，暂时不能退单，退款
                B2C_DHDInfo b2cdhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });//crm订单上传完成才退单
                // The status rows are looked up by DHDBH when the order has one and by JLBH
                // otherwise, matching where the submit wrote them.
                List<B2C_DHDCRMZTInfo> crmzt = baseDAL.GetObjectList<B2C_DHDCRMZTInfo>(new B2C_DHDCRMZTInfo { JLBH = string.IsNullOrEmpty(b2cdhdinfo.DHDBH) ? jlbh : b2cdhdinfo.DHDBH });//crm订单上传完成才退单
                if (b2cdhdinfo == null || crmzt == null || crmzt.Count <= 0 || (crmzt.SingleOrDefault(o => o.STEP == "0")) == null)
                {
                    rMsg = "网站订单数据或crm订单未提交,单号" + jlbh;                    
                    return false;
                }
                // Payment type "1" also needs the STEP "1" (paid) row before a refund; type "0"
                // only needs the submitted row, which the check above already required.
                if (b2cdhdinfo.FKFS == "1")
                {
                    // SingleOrDefault throws if two STEP "1" rows exist; the catch then turns that
                    // into false.
                    if (crmzt == null || crmzt.Count <= 0 || (crmzt.SingleOrDefault(o => o.STEP == "1")) == null)
                    {
                        rMsg = "crm订单未支付,单号" + jlbh;                        
                        return false;
                    }
                }
                if (b2cdhdinfo.FKFS == "0")
                {
                    if (crmzt == null || crmzt.Count <= 0 || (crmzt.SingleOrDefault(o => o.STEP == "0")) == null)
                    {
                        rMsg = "crm订单未提交,单号" + jlbh;                        
                        return false;
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                // Every exception, including a missing order row, ends here as not refundable.
                rMsg = "crm订单,单号" + jlbh;                
                _log.Error("crm订单", jlbh, ex);
                return false;
            }
        }
        /// <summary>
        /// crm订单上传
        /// </summary>
        /// <param name="crmOrderSubmitInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CrmOrderSubmit(CrmOrderSubmitInfo crmOrderSubmitInfo, ref string rMsg)
        {
            // Passed to the CRM-usage check and the item builder as their isTmpOrder argument
            // while still false, so this method reads the final order tables.
            bool bResult = false;
            CrmLib.CrmBusiness b = null;
            List<CrmLib.Param.SpInfo> spList = null;

            // bResult is still false here, so this asks about the final order, not the temporary
            // one.
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(crmOrderSubmitInfo.jlbh, bResult);
            if (!isUsedCrm || !isCrmOrder) return true;
            // The client is built only after both gates pass, because _crmConfigInfo is null when
            // CRM is off.
            b = new CrmLib.CrmBusiness(_crmConfigInfo);
            /*获得商品信息*/
            bResult = GetSubmitCrmProductInfoList(crmOrderSubmitInfo.jlbh, bResult, false, crmOrderSubmitInfo.productMemberDiscountList, ref spList, ref rMsg);
            // Without items to send, the order is not submitted to the CRM.
            if (!bResult || spList == null || spList.Count <= 0) return false;

            #region 处理储值卡及优惠券
            /*先处理储值卡,在处理优惠券*/
            if (crmOrderSubmitInfo.orderPaymentInfo != null && crmOrderSubmitInfo.orderPaymentInfo.otherFkfs != null)
            {
                /*处理电子券,储值卡收款信息入库 为打印使用*/
                OtherFkfs otherFkfs = crmOrderSubmitInfo.orderPaymentInfo.otherFkfs;
                // The payment type id must exist in B2C_FKFS, because its NAME is copied into the
                // payment row; this lookup runs outside the try blocks below, so its failure
                // leaves the method.
                var fkfsobj = baseDAL.GetObject<B2C_FKFSInfo>(new B2C_FKFSInfo { ID = otherFkfs.fkfsid });
                // The stored-value card payment is recorded outside any transaction, and before
                // the CRM call, so it stays even if the CRM submit later fails.
                baseDAL.InsertObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo
                {
                    JLBH = crmOrderSubmitInfo.jlbh,
                    FKFS = otherFkfs.fkfsid,
                    YHQID = "",
                    FKJE = otherFkfs.fkje.ToString("F2"),
                    FKRQ = DateTime.Now.ToString(),
                    GKTHFY = "0",
                    YFJE = "0",
                    YYJE = "0",
                    FKFSNAME = fkfsobj.NAME
                });
            }
            /*处理券*/
            List<CrmLib.Param.DzQFkfs> dzqFkfsNewList = new List<CrmLib.Param.DzQFkfs>();
            /*电子券*/
            if (crmOrderSubmitInfo.orderPaymentInfo != null && crmOrderSubmitInfo.orderPaymentInfo.dzqFkfsList != null)
            {
                // Each site voucher payment is copied into the CrmLib type; fkje is cast to
                // decimal here, and the ids stay site ids until the 殡葬服务 mapping below rewrites
                // them.
                foreach (BrireTo.Order.Model.DzQFkfs dzqf in crmOrderSubmitInfo.orderPaymentInfo.dzqFkfsList)
                {
                    dzqFkfsNewList.Add(new CrmLib.Param.DzQFkfs { fkfsId = dzqf.fkfsId, fkje = (decimal)dzqf.fkje, yhqId = dzqf.yhqId, haoMa = dzqf.haoMa, isTransCrmMianE = dzqf.isTransCrmMianE, MianE = dzqf.MianE });
                }
            }
            /*处理优惠券入一 记录电子券付款方式*/

            if (dzqFkfsNewList.Count > 0)
            {
                try
                {
                    // INX numbers the voucher rows of this order from 0 in list order.
                    var num = 0;
                    baseDAL.BeginTransaction();
                    // Vouchers are stored twice: one CRM row per voucher with a running INX, and
                    // one summed payment row per payment type that takes the largest voucher id of
                    // the group. Example: two vouchers of 10 and 15 under the same type give one
                    // 25.00 row.
                    var groupByRes = from g in dzqFkfsNewList
                                     group g by g.fkfsId into g
                                     select new
                                     {
                                         // The query is lazy: Count() and the foreach below each
                                         // run the grouping again over the same in-memory list,
                                         // which gives the same groups.
                                         fkfsid = g.Key,
                                         yhqid = g.Max(item => item.yhqId),
                                         sumje = g.Sum(item => item.fkje),
                                     };
                    // One CRM voucher row per voucher, written inside the transaction together
                    // with the grouped payment rows, so the two sets commit or roll back together.
                    foreach (CrmLib.Param.DzQFkfs dzf in dzqFkfsNewList)
                    {
                        baseDAL.InsertObject<B2C_DHDFKFS_CRMInfo>(new B2C_DHDFKFS_CRMInfo
                        {
                            JLBH = crmOrderSubmitInfo.jlbh,
                            INX = (num++).ToString(),
                            HYID = crmOrderSubmitInfo.crmHyid,
                            YHQID = dzf.yhqId,
                            CARDNO = dzf.haoMa,
                            FKJE = dzf.fkje.ToString(),
                            FKFS = dzf.fkfsId,
                        });
                    }
                    // A LINQ query result is never null; Count() here is what skips the loop when
                    // there are no vouchers.
                    if (groupByRes != null && groupByRes.Count() > 0)
                    {
                        B2C_FKFSInfo fkfsInfo = null;
                        foreach (var gp in groupByRes)
                        {
                            // The grouped payment type must have a B2C_FKFS row; a missing one
                            // makes fkfsInfo.NAME throw, and the whole voucher transaction is
                            // aborted.
                            fkfsInfo = baseDAL.GetObject<B2C_FKFSInfo>(new B2C_FKFSInfo { ID = gp.fkfsid });
                            baseDAL.InsertObject<B2C_DHDFKFSInfo>(new B2C_DHDFKFSInfo
                            {
                                JLBH = crmOrderSubmitInfo.jlbh,
                                FKFS = gp.fkfsid,
                                YHQID = gp.yhqid,
                                FKJE = gp.sumje.ToString("F2"),
                                FKRQ = DateTime.Now.ToString(),
                                GKTHFY = "0",
                                YFJE = "0",
                                YYJE = "0",
                                FKFSNAME = fkfsInfo.NAME
                            });
                        }
                    }
                    baseDAL.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; the CRM submit still goes on.
                    baseDAL.AbortTransaction();
                    _log.Error("插入crm电子券付款方式失败", dzqFkfsNewList, ex);
                }

            }
            #endregion
            /*开始crm订单处理*/
            bool aliPayResult = false;     //支付状态
            // The web payment type sent as the order's main payment; it may be rewritten to an ERP
            // id just below.
            string qwFkfs = crmOrderSubmitInfo.qwFKfs;    //为下单而转换的付款方式 nb线的时候

            // Stays empty outside the 殡葬服务 source; it is also used after the CRM call to map
            // returned payment types back to site ids.
            List<B2C_FKFSDZInfo> fkfsdzinfo = new List<B2C_FKFSDZInfo>();
            if (isZZSystem)
            {
                //付款方式104之类的，抢完红包付款方式变成了-1,传到crm 实际上还是104，这样没有对应的付款方式，crm会报错，此时直接使用104
                var dhdfkfsinfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = crmOrderSubmitInfo.jlbh });
                // The payment-type mapping is chosen by the store code of the first order item, so
                // all items are assumed to share one store mapping.
                fkfsdzinfo = baseDAL.GetObjectList<B2C_FKFSDZInfo>(new B2C_FKFSDZInfo { SHDM = dhdfkfsinfo[0].SHDM });

                B2C_FKFSDZInfo newfkfsid = null;
                foreach (var item in dzqFkfsNewList)
                {
                    // SingleOrDefault throws when two mapping rows share a B2CFKFS; a missing
                    // mapping instead stops the submit before any CRM call.
                    newfkfsid = fkfsdzinfo.SingleOrDefault(o => o.B2CFKFS == item.fkfsId);
                    if (newfkfsid == null)
                    {
                        rMsg = "收款方式对应有问题-crm";
                        return false;
                    }
                    // This changes the list sent to the CRM in place; the voucher rows already
                    // written above keep the site ids.
                    item.fkfsId = newfkfsid.ERPFKFS;
                }
                // Payment type "1" is sent as is; every other type needs a mapping.
                if (qwFkfs != "1")
                {
                    newfkfsid = fkfsdzinfo.SingleOrDefault(o => o.B2CFKFS == qwFkfs);
                    if (newfkfsid == null)
                    {
                        rMsg = "收款方式对应有问题-crm";
                        return false;
                    }
                    // Example: a web type with mapping row B2CFKFS = qwFkfs and ERPFKFS = x is
                    // sent to the CRM as x.
                    qwFkfs = newfkfsid.ERPFKFS;
                }

                // This flag stays false on every path and is passed as the payment status of the
                // CRM call.
                aliPayResult = false;
            }

            List<ProductDecMoney> productDecMoneyList = null;
            // A null result signals failure, and rMsg then carries the CRM error;
            // productDecMoneyList is filled with per-item red-packet deductions when the CRM
            // returns any.
            var crmOrderResult = b.CrmOrder(crmOrderSubmitInfo.crmHyid, crmOrderSubmitInfo.crmHykNo, crmOrderSubmitInfo.jlbh, crmOrderSubmitInfo.IsPaymentOnLine, spList, null, dzqFkfsNewList, null, null, "", "", qwFkfs, aliPayResult, ref productDecMoneyList, ref rMsg);
            if (crmOrderResult != null)
            {
                // These three ids are copied into the public fields, which are persisted at the
                // end and reused by the rollback cancel below.
                server_bill_id = crmOrderResult.ret_server_bill_id;
                server_transaction_id = crmOrderResult.ret_server_transaction_id;
                crm_server_transaction_id_czk = crmOrderResult.ret_crm_server_transaction_id_czk;
                /*处理返回的优惠券编号对应付款方式 */
                if (isZZSystem && crmOrderResult.pay_article_list != null)//不空的 是crm的付款方式，要转成网站的付款方式
                {
                    B2C_FKFSDZInfo newfkfsid = null;
                    foreach (var xx in crmOrderResult.pay_article_list)
                    {
                        // CRM payment types that have no mapping row keep the CRM value.
                        newfkfsid = fkfsdzinfo.SingleOrDefault(o => o.ERPFKFS == xx.pay_type);
                        if (newfkfsid != null) xx.pay_type = newfkfsid.B2CFKFS;
                    }
                }
                // true clears the existing split rows for this order before the returned payment
                // lines are saved. The out parameter replaces rMsg, so any CRM text is lost here.
                bResult = CrmBackUpdate(crmOrderSubmitInfo.jlbh, crmOrderResult, true, out rMsg);
                if (!bResult)
                {
                    rMsg = "处理分摊出错-" + rMsg;
                    string cancelerr = "";
                    // If the split cannot be saved, the CRM order is cancelled for the total of
                    // the returned payments, so the CRM does not keep an order the site never
                    // recorded.
                    if (crmOrderResult.pay_article_list != null && crmOrderResult.pay_article_list.Count() > 0)
                    {
                        // Example: returned amounts "30.00" and "20.50" give a cancel total of
                        // 50.50; a non-numeric amount throws out of the method.
                        decimal sum = crmOrderResult.pay_article_list.Sum(o => decimal.Parse(o.amount));
                        // No payment list is sent with the cancel, only the total, the transaction
                        // id and the bill id.
                        b.CrmCancelOrder(sum, server_transaction_id, null, server_bill_id, ref cancelerr);
                        rMsg += "-" + cancelerr;
                    }
                }
            }
            else
            {
                //只有会出错的情况下
                if (!string.IsNullOrEmpty(rMsg))
                {
                    // Reached only when the CRM returned nothing and reported an error text. When
                    // both the result and the text are empty, bResult keeps its earlier value and
                    // the bill-id check below decides.
                    try
                    {
                        baseDAL.BeginTransaction();
                        // The per-voucher CRM rows and the voucher payment rows written before the
                        // call are removed together in one transaction.
                        baseDAL.DeleteObject<B2C_DHDFKFS_CRMInfo>(new B2C_DHDFKFS_CRMInfo { JLBH = crmOrderSubmitInfo.jlbh });
                        baseDAL.DeleteYhqFkfs(crmOrderSubmitInfo.jlbh);
                        baseDAL.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        baseDAL.AbortTransaction();
                        _log.Error("删除crm电子券付款方式失败", dzqFkfsNewList, ex);
                    }
                    // The voucher rows written before the call are removed so a retry does not
                    // insert them twice.
                    bResult = false;
                    // bResult is cleared before logging, so the bill-id check below returns false.
                    _log.Error("crm提交商品", crmOrderResult, rMsg);
                }
            }

            // Nothing later runs unless the CRM returned a bill id.
            if (!bResult || string.IsNullOrEmpty(server_bill_id))
            {
                return false;
            }
            /*处理会员折扣*/
            if (crmOrderSubmitInfo.productMemberDiscountList != null)
            {
                try
                {
                    baseDAL.BeginTransaction();
                    // pd.dhditemSubinx was filled by GetSubmitCrmProductInfoList earlier in this
                    // call, on these same objects, so each discount row gets its sub-order index.
                    foreach (ProductDiscount pd in crmOrderSubmitInfo.productMemberDiscountList)
                    {
                        baseDAL.InsertObject<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo
                        {
                            JLBH = crmOrderSubmitInfo.jlbh,
                            INX = pd.dhditemInx,
                            JF = "0",
                            BMDM = "",
                            FDBH = "",
                            SHDM = "",
                            SJJHSL = "0",
                            SUBINX = pd.dhditemSubinx,
                            XFJE_QQKZK = "0",
                            ZKDBH_VIP = pd.discount_bill_id,
                            ZKJD_VIP = pd.zkjd,
                            ZKJE_VIP = pd.amount_discount,
                            ZKL_VIP = pd.rate_discount,
                            ZKTYPE_VIP = ((int)pd.zkType).ToString()
                        });
                        //更新订单折扣后价格
                        baseDAL.UpdateOrderItemMemberDiscount(crmOrderSubmitInfo.jlbh, pd.dhditemInx, float.Parse(pd.amount_discount));
                    }
                    //会员折扣发生变化
                    baseDAL.UpdateOrderMemberDiscount(crmOrderSubmitInfo.jlbh);
                    // The discount rows, the item price updates and the order total update commit
                    // together; any failure rolls all of them back.
                    baseDAL.CommitTransaction();
                }
                catch (Exception ex)
                {
                    baseDAL.AbortTransaction();
                    _log.Error("crm订单提交 处理会员折扣", crmOrderSubmitInfo.jlbh, crmOrderSubmitInfo.productMemberDiscountList, ex);
                    // A discount write failure cancels the CRM order, as a failed split does, and is
                    // returned as false.
                    string cancelerr = "";
                    // Only the discount transaction is rolled back. The voucher rows and split
                    // rows from earlier steps stay, and the CRM order is cancelled.
                    if (crmOrderResult.pay_article_list != null && crmOrderResult.pay_article_list.Count() > 0)
                        b.CrmCancelOrder(crmOrderResult.pay_article_list.Sum(o => decimal.Parse(o.amount)), server_transaction_id, null, server_bill_id, ref cancelerr);
                    rMsg = "处理会员折扣出错-" + cancelerr;
                    return false;
                }

            }
            // Per-item red-packet deductions returned by the CRM call are stored as discount rows;
            // these writes run outside any transaction.
            if (productDecMoneyList != null && productDecMoneyList.Count > 0)
            {
                var orderitems = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = crmOrderSubmitInfo.jlbh });
                B2C_DHDITEMInfo itemInfo = null;
                // Existing red-packet rows are deleted first so repeated submits do not pile up
                // deductions. The item lookup assumes every returned index exists on the order.
                baseDAL.DeleteObject<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo { JLBH = crmOrderSubmitInfo.jlbh, ZKTYPE_VIP = ((int)EnumDiscountType.微信红包).ToString() });

                foreach (var o in productDecMoneyList)
                {
                    // If a returned index has no matching order item, itemInfo is null and reading
                    // SUBINX throws out of the method.
                    itemInfo = orderitems.Find(oo => oo.INX == o.productInx);
                    baseDAL.InsertObject<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo
                    {
                        JLBH = crmOrderSubmitInfo.jlbh,
                        INX = o.productInx,
                        JF = "0",
                        BMDM = "",
                        FDBH = "",
                        SHDM = "",
                        SJJHSL = "0",
                        SUBINX = itemInfo.SUBINX,
                        XFJE_QQKZK = "0",
                        ZKDBH_VIP = "-1",
                        ZKJD_VIP = "0",
                        ZKJE_VIP = o.productDecMoney,
                        ZKL_VIP = "1",
                        ZKTYPE_VIP = ((int)EnumDiscountType.微信红包).ToString()
                    });
                }
            }
            // The status step is written only after the CRM order and all its local rows exist.
            try
            {
                // The STEP 下单 status row is what IsCancelCrmOrder and CrmOrderCheck look for
                // before allowing cancel or refund.
                bResult = baseDAL.CrmOrderHandle(new B2C_DHDCRMZTInfo
                {
                    JLBH = crmOrderSubmitInfo.jlbh,
                    STEP = ((int)EnumCrmOrderStep.下单).ToString(),
                    BZ = "下单",
                    FLAG = "1",
                    CZRQ = DateTime.Now.ToString(),
                    CZR = crmOrderSubmitInfo.crmHyid,
                    CZRMC = crmOrderSubmitInfo.crmHykNo
                }, ref rMsg);
            }
            catch (Exception ex)
            {
                _log.Error("crm订单提交 锁定", crmOrderSubmitInfo.jlbh, ex);
                bResult = false;
            }
            // A failed status write returns before the CRM ids are saved, so no B2C_DHD_CRM row
            // exists for this order.
            if (!bResult)
            {
                return bResult;
            }
            if (bResult)
            {
                // The bill and transaction ids are saved with CRMJZBJ "0", so CrmOrderPayment
                // later knows the order is placed but not yet paid in the CRM.
                bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { CRMBILLID = server_bill_id, CRMCZKJYID = crm_server_transaction_id_czk, CRMJYID = server_transaction_id, JLBH = crmOrderSubmitInfo.jlbh, CRMJZBJ = "0" });
            }
            // The result of the final CrmOrderInfo save decides the return value.
            return bResult;
        }

        #region crm根据付款方式进行付款
        /// <summary>
        /// ERP付款 不包括储值卡和优惠券付款
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CrmOrderPayment(string jlbh, ref string rMsg)
        {
            // The order row is read first because both the early exit below and isZZSystem depend
            // on its DDLY and FKFS.
            B2C_DHDInfo b2cdhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });//crm订单上传完成才退单

            /*如果支付方式为微信已经付款 则不需要走这个*/
            if (b2cdhdinfo.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString() && b2cdhdinfo.FKFS == "4")
            {
                // A 殡葬服务 order with payment type "4" counts as already paid outside the CRM, so
                // this step reports success at once.
                return true;
            }
            //有生活卡系统的使用CRM的付款方式,但是付款时要改变参数
            isZZSystem = (b2cdhdinfo.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());

            bool bResult = false;
            /*crm支付*/
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(jlbh, false);
            // When the CRM is not involved, the method's result comes from the local split
            // procedure.
            if (!isUsedCrm || !isCrmOrder)
            {
                ////如果不是使用crm的话 付款工作中处理
                    _log.Info("执行ExecB2CSplitSPSKFS-Start-------------");
                    // Non-CRM orders only run the local payment-split procedure.
                    if (!baseDAL.Proc_SplitSKSFInfo(new Proc_B2CSPLITSPSKFSInfo
                    {
                        V_DHDBH = jlbh,
                    }, ref rMsg))
                    {
                        // rMsg holds the procedure's error text for the caller.
                        _log.Error("执行ExecB2CSplitSPSKFS出错--------------", rMsg);
                        bResult = false;
                    }
                    else
                    {
                        bResult = true;
                    }
                    _log.Info("执行ExecB2CSplitSPSKFS-end-------------");
            }
            else
            {
                // The CRM row written by CrmOrderSubmit must exist and hold a bill id before any
                // payment is sent.
                B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = jlbh });//crm订单上传完成才退单
                if (b2cdhd_crminfo == null || string.IsNullOrEmpty(b2cdhd_crminfo.CRMBILLID))
                {
                    rMsg = "crm未下单成功";
                    return false;
                }
                // This table supplies the FKJE, FKFS, ERPFKFS and yhqid columns used for the
                // payment lines and for mapping CRM types back.
                DataTable fkfsDt = baseDAL.GetDhdFkfs(jlbh);
                
                //crm支付
                if (b2cdhd_crminfo.CRMJZBJ != "1")//没有进行过crm支付
                {//
                    _log.Info("检查CRMJZBJ,并判断是否执行CRM确认-Start-------------");
                    
                    // A CRM client is built only when this order still needs CRM payment.
                    CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
                    List<CrmLib.Param.pay> payList = new List<CrmLib.Param.pay>();
                    if (payList != null)
                    {
                        foreach (DataRow dr in fkfsDt.Rows)
                        {
                            // Zero amounts are skipped here and removed again below, so the CRM
                            // never receives a zero payment line.
                            if (decimal.Parse(dr["FKJE"].ToString()) == 0) continue;
                            // 殡葬服务 orders send the ERP payment id and other orders send the site
                            // id; the voucher id travels in yhqid.
                            payList.Add(new CrmLib.Param.pay { type = isZZSystem ? dr["ERPFKFS"].ToString() : dr["FKFS"].ToString(), amount = dr["FKJE"].ToString(), yhqid = dr["yhqid"].ToString() });
                        }
                    }
                    string code = "";
                    payList.RemoveAll(o => decimal.Parse(o.amount) == 0);
                    // A non-empty rMsg, not the return value, is the error signal from this CRM
                    // call.
                    var crmRes = b.DealOrderProcessPrepare(b2cdhd_crminfo.CRMBILLID, payList, true, code, ref rMsg);
                    // Set only when the split save succeeds and the confirm call runs; it stays
                    // null on every other path, and the check below then fails.
                    CrmLib.Result.OrderInfo CrmConfirmResut = null;
                    if (rMsg != "")
                    {
                        _log.Error("crm支付出错: ", crmRes, payList, rMsg);
                        bResult = false;
                    }
                    else
                    {
                        //付款返回的储值卡编号和余额
                        if (isZZSystem && crmRes.pay_article_list != null)//不空的 是crm的付收款型，要转成大B的付款方式
                        {
                            DataRow[] cl_rows = null;
                            foreach (CrmLib.Result.item cl in crmRes.pay_article_list)
                            {
                                // Each CRM payment type must match one ERPFKFS row of this order,
                                // or indexing the first match throws.
                                cl_rows = fkfsDt.Select("ERPFKFS=" + cl.pay_type);
                                // The Select filter puts the CRM type unquoted into the
                                // expression, so it must be a valid literal for the ERPFKFS
                                // column; unmatched types keep the CRM value.
                                if (cl_rows.Length > 0) cl.pay_type = cl_rows[0]["FKFS"].ToString();
                            }
                        }
                        //付款处理会员折扣以及付款信息
                        if (CrmBackUpdate(jlbh, crmRes, true, out rMsg))
                        {
                            // Confirm is called only after the returned split is saved locally.
                            // CrmBackUpdate has already reset rMsg through its out parameter, so
                            // rMsg now reflects only the confirm.
                            CrmConfirmResut = b.DealOrderProcessConfirm(b2cdhd_crminfo.CRMBILLID, ref rMsg);
                        }
                        else
                        {
                            _log.Error("crm支付出错: ", crmRes, b2cdhd_crminfo, payList, rMsg);
                            bResult = false;
                        }
                    }
                    // Both conditions are needed: an empty rMsg alone does not show that confirm
                    // ran.
                    if (string.IsNullOrEmpty(rMsg) && CrmConfirmResut != null)
                    {
                        try
                        {
                            // CZR "-1" and the fixed operator name mark this paid step as written
                            // by the system, not by a member.
                            bResult = baseDAL.CrmOrderHandle(new B2C_DHDCRMZTInfo
                            {
                                JLBH = jlbh,
                                STEP = ((int)EnumCrmOrderStep.付款).ToString(),
                                BZ = "付款",
                                FLAG = "1",
                                CZRQ = DateTime.Now.ToString(),
                                CZR = "-1",
                                CZRMC = "系统"
                            }, ref rMsg);
                        }
                        catch (Exception ex)
                        {
                            _log.Error("crm订单付款 锁定", jlbh, ex);
                            bResult = false;
                        }
                        if (!bResult)
                        {
                            // With no paid status row, CRMJZBJ stays unset and a later call runs
                            // the CRM payment again.
                            return bResult;
                        }
                        /*修改crm模式标志位*/
                        try
                        {
                            // CRMJZBJ is set only after the paid status row is written; if that
                            // write fails, the next call pays again.
                            bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { JLBH = jlbh, CRMJZBJ = "1" });
                        }
                        catch (Exception ex)
                        {
                            _log.Error("更新crmjzbj出错:", ex);
                            bResult = false;
                        }
                    }
                    else
                    {
                        _log.Error("crm支付出错", rMsg);
                        bResult = false;
                    }
                }
                else
                {
                    // CRMJZBJ "1" means the CRM payment already finished, so a repeated call
                    // succeeds without contacting the CRM.
                    bResult = true;
                }
                // Marks the end of the CRM branch in the log.
                _log.Info("检查CRMJZBJ-End");
            }
            return bResult;
        }
        #endregion
        /// <summary>
        /// Short overload for the temporary order: it passes isTmpOrder = true.
        /// </summary>
        public CrmLib.Result.YHQInfo QueryCrmValidVoucher(string jlbh, string userId,string crmHykNo, List<ProductDiscount> productMemberDiscountList, ref string server_bill_id, ref decimal desMoney, ref string rMsg)
        {
            return QueryCrmValidVoucher(jlbh, userId, crmHykNo, true, productMemberDiscountList, ref server_bill_id, ref desMoney, ref rMsg);
        }
        /// <summary>
        /// server_bill_id here is the ref parameter, which hides the instance field, so this query
        /// never changes the field CrmOrderSubmit sets.
        /// </summary>
        public CrmLib.Result.YHQInfo QueryCrmValidVoucher(string jlbh, string userId, string crmHykNo, bool isTmpOrder, List<ProductDiscount> productMemberDiscountList, ref string server_bill_id, ref decimal desMoney, ref string rMsg)
        {
            // desMoney is reset first, so every early return reports no deduction.
            desMoney = 0;
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(jlbh, isTmpOrder);
            if (!isUsedCrm || !isCrmOrder)
            {
                // The returned null comes with this text, so callers can tell "CRM not used" from
                // a CRM error.
                rMsg = "此单不调用crm";
                return null;
            }
            CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
            // An empty list is passed, so GetSubmitCrmProductInfoList fills it instead of creating
            // its own.
            List<CrmLib.Param.SpInfo> spList = new List<CrmLib.Param.SpInfo>();
            bool bResult = false;
            /*获得商品信息*/
            bResult = GetSubmitCrmProductInfoList(jlbh, isTmpOrder, false, productMemberDiscountList, ref spList, ref rMsg);
            // With no items there is nothing to price, and the same null is returned as for a CRM
            // error.
            if (!bResult || spList == null || spList.Count <= 0) return null;

            List<CrmLib.Result.ProductDecMoney> productDecMoneyList = null;
            // The CRM fills server_bill_id and the per-item deductions; a non-empty rMsg signals
            // an error.
            CrmLib.Result.YHQInfo yhq = b.QueryYHQ(jlbh, userId,crmHykNo, spList, null, ref server_bill_id, ref productDecMoneyList, ref rMsg);
            if (string.IsNullOrEmpty(rMsg) && productDecMoneyList != null && productDecMoneyList.Count > 0)
            {
                // The deduction is the sum of the per-item amounts the CRM returns, and stays 0
                // when there is an error or no lines.
                desMoney = productDecMoneyList.Sum(o => decimal.Parse(o.productDecMoney));
            }

            // The voucher information is returned even when rMsg reports an error, so callers must
            // check rMsg.
            return yhq;
        }
        /// <summary>
        /// 获得有效productid对应crmid 加vipid 加dtcode
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="isTmpOrder"></param> 
        /// <param name="isThd"></param>
        /// <returns></returns>
        #endregion
        private bool GetSubmitCrmProductInfoList(string jlbh, bool isTmpOrder,
            bool isThd, List<ProductDiscount> productMemberDiscountList,
            ref List<CrmLib.Param.SpInfo> spList, ref string rMsg)
        {
            // i is declared outside the loop, but only the for statement uses it.
            int i = 0;
            List<CrmLib.Param.sp> spcode = null;
            // Callers pass null or an empty list; rows are appended, so a list that already holds
            // entries keeps them in front.
            if (spList == null)
            {
                spList = new List<CrmLib.Param.SpInfo>();
            }
            // The item query covers the temporary or the final order tables depending on
            // isTmpOrder.
            DataTable dt = baseDAL.GetCrmOrderItem(jlbh, isTmpOrder);
            if (dt == null || dt.Rows.Count == 0)
            {
                // An order without items fails here, and each caller then returns without
                // contacting the CRM.
                rMsg = "没有获取到要上传到CRM的商品";
                return false;
            }
            DataView dv = dt.AsDataView();
            // Sorting by SUBINX groups the items of each sub-order together; the loop below starts
            // a new SpInfo whenever SUBINX changes from the previous row.
            dv.Sort = "SUBINX";
            // The sorted copy is what the loop reads; dt itself keeps its original order.
            DataTable dtt = dv.ToTable();
            // checkinx starts empty, so the first row always starts a new sub-order; no_cent is
            // sent as "N" for every item.
            string FDBH = "", checkinx = "", subinx = "", no_cent = "N";
            // amount_discount is reread from ZKJE on every row; amount_discount_member is set only
            // when a member discount matches.
            decimal amount_discount_member = 0, amount_discount = 0;
            // Reread per row; on returns it decides whether the red-packet amount is taken off.
            bool isLargeGroup = false;

            // The order source of the first row decides for the whole order which column set is
            // read (ZZ columns versus plain CRM columns), and this also overwrites the instance
            // flag used by later calls on this object.
            isZZSystem = (dtt.Rows[0]["DDLY"].ToString() == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            if (isZZSystem)
            {
                // A temporary order in this system already has its member discount applied when it
                // is saved, so the list is dropped here to avoid subtracting the discount a second
                // time.
                if (isTmpOrder)
                {
                    /*临时单 保存数据时就已经做了处理*/
                    productMemberDiscountList = null;
                }
            }
            // pdt is assigned on every row when a discount list exists, and stays null when there
            // is none, so a match from one row never carries over to the next.
            ProductDiscount pdt = null;
            ProductDiscount productDiscount = null;
            bool isJuniorNeedAttr = false;

            for (i = 0; i < dtt.Rows.Count; i++)
            {

                // ZKJE is the item's existing discount, sent as amount_discount before any member
                // discount is added.
                amount_discount = decimal.Parse(dtt.Rows[i]["ZKJE"].ToString());
                // This store id becomes fdbh of the sub-order and also overwrites CRMMDDM below.
                FDBH = isZZSystem ? dtt.Rows[i]["ZZCRMMDID"].ToString() : dtt.Rows[i]["CRMMDID"].ToString();
                // For CsShList stores in the 殡葬服务 source, bmdm is taken from ERPMDID padded to
                // four digits instead of BMDM.
                isJuniorNeedAttr = CsShInfo.CsShList.Contains(dtt.Rows[i]["SHDM"].ToString());    //判断是否是专柜还是百米持根据95还是55字段不一样
                // This flag is fetched from the database for every row, so large orders make one
                // call per item.
                isLargeGroup = baseDAL.GetMJYHFlag(dtt.Rows[i]["SHDM"].ToString());
                //根据订单带过来的商场值赋值
                CRMMDDM = FDBH;
                // Overwrites the company field per item; the value left behind comes from the last
                // row.
                CRMSHDM = isZZSystem ? dtt.Rows[i]["ZZCRMSHDM"].ToString() : dtt.Rows[i]["CRMSHDM"].ToString();

                // subinx is read before the return skip below, but checkinx changes only for rows
                // that are kept.
                subinx = dtt.Rows[i]["SUBINX"].ToString();

                // On a return, zero-amount items are not sent to the CRM.
                if (isThd && decimal.Parse(dtt.Rows[i]["XSJE"].ToString()) == 0) continue;
                if (productMemberDiscountList != null)
                {
                    // Only the member-type discount for this item index is matched; two such
                    // entries for one index make SingleOrDefault throw.
                    pdt = productMemberDiscountList.SingleOrDefault(o => o.dhditemInx == dtt.Rows[i]["INX"].ToString()
                        && o.zkType == EnumDiscountType.会员);
                }
                // First row of a new sub-order: start a fresh sp list and a new SpInfo for it.
                if (subinx != checkinx)//分单的第一条
                {
                    // Example: SUBINX values 1,1,2 give one SpInfo for sub-order 1 with two items
                    // and one for sub-order 2.
                    checkinx = subinx;//给checkinx赋新值
                    spcode = new List<CrmLib.Param.sp>();
                    CrmLib.Param.sp sp = new CrmLib.Param.sp();
                    // The first sp built above is replaced at once; only this initializer's values
                    // are used.
                    sp = new CrmLib.Param.sp
                    {
                        bmdm = isJuniorNeedAttr && isZZSystem ? dtt.Rows[i]["ERPMDID"].ToString().PadLeft(4, '0') : dtt.Rows[i]["BMDM"].ToString(),
                        inx = dtt.Rows[i]["INX"].ToString(),
                        spcode = isZZSystem ? dtt.Rows[i]["ERPHSMSPCODE"].ToString() : dtt.Rows[i]["XSMSPCODE"].ToString(),
                        xsje = dtt.Rows[i]["XSJE"].ToString(),
                        xssl = dtt.Rows[i]["XSSL"].ToString(),
                        rate_discount = "1",
                        discount_bill_id = "0",
                        no_cent = no_cent
                    };
                    // Always formatted with two decimals, so "5" becomes "5.00".
                    sp.amount_discount = amount_discount.ToString("F2");
                    if (pdt != null)
                    {
                        // Storing the sub-order index on the shared discount object lets
                        // CrmOrderSubmit write SUBINX for each member discount row.
                        pdt.dhditemSubinx = subinx;
                        sp.discount_bill_id = "0";
                        sp.rate_discount = "1";//折扣
                        amount_discount_member = decimal.Parse(pdt.amount_discount);
                        // The member discount is also sent on its own, whether the item is sold or
                        // returned.
                        sp.amount_discount_member = amount_discount_member.ToString("F2");
                        if (!isThd)
                        {
                            // For a sale the member discount is moved out of the sale amount into
                            // the discount amount. Example: XSJE 100.00, ZKJE 5.00, member
                            // discount 8.00 gives amount_discount 13.00 and xsje 92.00.
                            sp.amount_discount = (decimal.Parse(sp.amount_discount) + amount_discount_member).ToString("F2");
                            sp.xsje = (decimal.Parse(dtt.Rows[i]["XSJE"].ToString()) - amount_discount_member).ToString("F2");

                        }
                    }
                    //退货交易专用
                    if (isThd)
                    {
                        ///发送交易对应的原交易项次
                        sp.inx_old = dtt.Rows[i]["INX"].ToString();
                        if (productMemberDiscountList != null)
                        {
                            // The red-packet entry for this item comes from the list that
                            // CrmOrderRefund rebuilds from stored discount rows.
                            productDiscount = productMemberDiscountList.SingleOrDefault(o => o.dhditemInx == dtt.Rows[i]["INX"].ToString() && o.zkType == EnumDiscountType.微信红包);
                            if (productDiscount != null)
                            {
                                // The red-packet deduction is taken off the return amount only for
                                // stores flagged by GetMJYHFlag.
                                if (isLargeGroup)
                                {
                                    sp.xsje = (float.Parse(sp.xsje) - float.Parse(productDiscount.amount_discount)).ToString("F2");
                                }
                            }
                        }
                    }
                    // spcode holds the items of the current sub-order and keeps growing while
                    // SUBINX stays the same.
                    spcode.Add(sp);
                    // The terminal number comes from ZZSKTNO or sktno, chosen by the same source
                    // flag as the other columns.
                    spList.Add(new CrmLib.Param.SpInfo { sktno = isZZSystem ? dtt.Rows[i]["ZZSKTNO"].ToString() : dtt.Rows[i]["sktno"].ToString(), fdbh = FDBH, subinx = subinx, sparray = spcode.ToArray() });
                }
                else
                {
                    // Continuation rows build their sp the same way as the first row of a
                    // sub-order.
                    CrmLib.Param.sp sp = new CrmLib.Param.sp();
                    sp = new CrmLib.Param.sp
                    {
                        bmdm = isJuniorNeedAttr && isZZSystem ? dtt.Rows[i]["ERPMDID"].ToString().PadLeft(4, '0') : dtt.Rows[i]["BMDM"].ToString(),
                        inx = dtt.Rows[i]["INX"].ToString(),
                        spcode = isZZSystem ? dtt.Rows[i]["ERPHSMSPCODE"].ToString() : dtt.Rows[i]["XSMSPCODE"].ToString(),
                        xsje = dtt.Rows[i]["XSJE"].ToString(),
                        xssl = dtt.Rows[i]["XSSL"].ToString(),
                        rate_discount = "1",
                        discount_bill_id = "0",
                        no_cent = no_cent
                    };
                    sp.amount_discount = amount_discount.ToString("F2");
                    if (pdt != null)
                    {
                        // Set for every item that has a member discount, not only for the first
                        // item of a sub-order.
                        pdt.dhditemSubinx = subinx;
                        sp.discount_bill_id = "0";//crm上25为nothing 无需折扣单id
                        sp.rate_discount = "1";
                        amount_discount_member = decimal.Parse(pdt.amount_discount);
                        sp.amount_discount_member = amount_discount_member.ToString("F2");
                        if (!isThd)
                        {
                            sp.amount_discount = (decimal.Parse(sp.amount_discount) + amount_discount_member).ToString("F2");
                            sp.xsje = (decimal.Parse(dtt.Rows[i]["XSJE"].ToString()) - amount_discount_member).ToString("F2");

                        }
                    }
                    //退货交易专用
                    if (isThd)
                    {
                        ///发送交易对应的原交易项次
                        sp.inx_old = dtt.Rows[i]["INX"].ToString();
                        if (productMemberDiscountList != null)
                        {
                            productDiscount = productMemberDiscountList.SingleOrDefault(o => o.dhditemInx == dtt.Rows[i]["INX"].ToString() && o.zkType == EnumDiscountType.微信红包);
                            if (productDiscount != null)
                            {
                                if (isLargeGroup)
                                {
                                    // Here decimal is used for the same subtraction that the
                                    // first-row branch does with float; both round the text to two
                                    // decimals.
                                    sp.xsje = (decimal.Parse(sp.xsje) - decimal.Parse(productDiscount.amount_discount)).ToString("F2");
                                }
                            }
                        }
                    }
                    spcode.Add(sp);
                    // Each item of the same SUBINX rebuilds the group: the previous SpInfo is
                    // removed and re-added with the grown sp array, so spList always holds one
                    // SpInfo per sub-order with every item so far. This relies on rows being
                    // sorted by SUBINX, or a sub-order would be split into several SpInfo entries.
                    spList.RemoveAt(spList.Count() - 1);
                    // The terminal number of the latest continuation row also ends up in CRMPOSNO,
                    // which CrmUpdateVipCent later sends.
                    CRMPOSNO = isZZSystem ? dtt.Rows[i]["ZZSKTNO"].ToString() : dtt.Rows[i]["sktno"].ToString();
                    // The rebuilt SpInfo carries every item of the sub-order read so far.
                    spList.Add(new CrmLib.Param.SpInfo { sktno = CRMPOSNO, fdbh = FDBH, subinx = subinx, sparray = spcode.ToArray() });
                }
            }//end for i
            // Returns true even when every row was skipped as a zero-amount return; callers then
            // find spList empty and stop.
            return true;
        }
        /// <summary>
        /// 计算折扣 分单
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="crmHyid"></param>
        /// <param name="crmhykType"></param>
        /// <param name="rMsg"></param>
        /// <returns>返回折扣信息, 如果返回空，则rMsg!=""</returns>
        public List<ProductDiscount> CalcMemberDiscount(string jlbh, string crmHyid, string crmhykType, ref string rMsg)
        {
            //提交完订单时进入
            bool isTmpOrder = true;
            // Stays null on every early return; the caller reads rMsg to learn why.
            List<ProductDiscount> retDiscountList = null;

            // The discount is computed on the temporary order, because isTmpOrder is fixed to
            // true.
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(jlbh, isTmpOrder);
            if (!isUsedCrm || !isCrmOrder) { rMsg = "此单不调用crm"; return null; }
            // The member client is built before the items are read, so it exists even when the
            // order turns out to have no items.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);
            /*获得商品信息*/
            List<CrmLib.Param.SpInfo> spList = new List<CrmLib.Param.SpInfo>();

            List<CrmLib.Param.sp> spInfoList = new List<CrmLib.Param.sp>();
            // Items come from the temporary order tables, which match the isTmpOrder check above.
            DataTable dt = baseDAL.GetCrmOrderItem(jlbh, isTmpOrder);

            if (dt == null || dt.Rows.Count == 0)
            {
                rMsg = "没有获取到要上传到CRM的商品";
                return null;
            }
            // The source flag comes from the first item and is then used for every item, and it
            // stays set for later calls on this instance.
            isZZSystem = (dt.Rows[0]["DDLY"].ToString() == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            DataView dv = dt.AsDataView();
            // Rows are sorted by INX here, unlike the submit path, because the discount query
            // sends one flat item list.
            dv.Sort = "INX";
            DataTable dtt = dv.ToTable();
            bool isJuniorNeedAttr = false;

            for (int i = 0; i < dtt.Rows.Count; i++)
            {
                isJuniorNeedAttr = CsShInfo.CsShList.Contains(dtt.Rows[i]["SHDM"].ToString());    //判断是否是专柜还是百米持根据95还是55字段不一样
                // Unlike the submit path, the padded ERPMDID is used for any CsShList store here,
                // without checking the source flag.
                spInfoList.Add(new CrmLib.Param.sp
                {
                    bmdm = isJuniorNeedAttr ? dtt.Rows[i]["ERPMDID"].ToString().PadLeft(4, '0') : dtt.Rows[i]["BMDM"].ToString(),
                    inx = dtt.Rows[i]["INX"].ToString(),
                    spcode = isZZSystem ? dtt.Rows[i]["ERPHSMSPCODE"].ToString() : dtt.Rows[i]["XSMSPCODE"].ToString(),
                    xsje = dtt.Rows[i]["XSJE"].ToString(),
                    xssl = dtt.Rows[i]["XSSL"].ToString(),
                    crmmdcode = isZZSystem ? dtt.Rows[i]["ZZCRMMDID"].ToString() : dtt.Rows[i]["CRMMDID"].ToString()
                });
            }
            // crmHyid and crmhykType must be integer strings, or int.Parse throws out of the
            // method.
            CrmLib.Result.MemberDiscount memberDiscount = crmhy.MemberDiscount(int.Parse(crmHyid), int.Parse(crmhykType), spInfoList.ToArray(), ref rMsg);
            // Any CRM error text returns null and drops the discount result.
            if (!string.IsNullOrEmpty(rMsg)) return null;

            DataRow[] drs = null;
            decimal orderJe = 0;
            decimal amount_discount = 0;
            retDiscountList = new List<ProductDiscount>();
            // Each CRM article is one order item priced with the member's rate.
            foreach (var item in memberDiscount.article)
            {
                //没使用折扣 => 不管
                if (decimal.Parse(item.rate_discount) >= 1 && decimal.Parse(item.rate_discount) >= 1) continue;

                // CRM lines whose index is not on the order are skipped.
                drs = dtt.Select("inx=" + item.inx);
                if (drs != null && drs.Length > 0)
                {
                    // The discount is applied to the order's own XSJE, not to an amount returned
                    // by the CRM.
                    orderJe = decimal.Parse(drs[0]["XSJE"].ToString());
                }
                else
                {
                    continue;
                }
                // Each entry is typed as a member discount; CrmOrderSubmit later stores it with
                // its index and rate.
                ProductDiscount epd = new ProductDiscount();
                epd.dhditemInx = item.inx;
                epd.zkType = EnumDiscountType.会员;
                epd.discount_bill_id = item.discount_bill_id;
                epd.rate_discount = item.rate_discount;
                epd.zkjd = item.zkjd;
                // Discount = sale amount × (1 − rate), rounded half away from zero. Example: 99.99
                // at rate 0.88 gives 11.9988, which becomes 12.00.
                amount_discount = orderJe * (1 - decimal.Parse(item.rate_discount));
                //修正小数点
                amount_discount = Math.Round(amount_discount, 2, MidpointRounding.AwayFromZero);
                // The entry keeps the text form with two decimals, which CrmOrderSubmit parses
                // back with float.Parse.
                epd.amount_discount = amount_discount.ToString("F2");
                retDiscountList.Add(epd);
            }
            return retDiscountList;
        }
        /// <summary>
        /// 根据购物清单+优惠活动获取促销后的产品信息
        /// </summary>
        /// <param name="crmProductInfoList">订单商品信息list</param>
        /// <param name="crmHyid"></param>
        /// <param name="crmhykType"></param>
        /// <param name="rMsg"></param>
        /// <returns>返回折扣信息, 如果返回空，则rMsg!=""</returns>
        public List<ProductDiscount> CalcMemberDiscount(List<CrmProductInfo> crmProductInfoList, string crmHyid, string crmhykType, ref string rMsg)
        {

            // This overload checks only the global switch and not whether an order uses the CRM,
            // because there is no order yet.
            if (!isUsedCrm) { rMsg = "此单不调用crm"; return null; }
            List<ProductDiscount> retDiscountList = null;
            /*获得商品信息*/
            List<CrmLib.Param.SpInfo> spList = new List<CrmLib.Param.SpInfo>();

            /*2012-03-05增加会员折扣分摊*/
            List<CrmLib.Param.sp> spInfoList = new List<CrmLib.Param.sp>();
            // The product rows are fetched in one query for all requested product ids.
            DataTable dt = baseDAL.GetCrmProductInfoList(crmProductInfoList.Select(o => o.productId).ToList());
            if (dt == null || dt.Rows.Count == 0)
            {
                rMsg = "没有获取到要上传到CRM的商品";
                return null;
            }
            dt.Columns.Add("INX");
            dt.Columns.Add("XSJE");
            dt.Columns.Add("XSSL");
            dt.Columns.Add("SUBINX");
            DataRow[] drs = null;
            // dtt is the same table as dt, not a copy.
            DataTable dtt = dt;
            bool isJuniorNeedAttr = false;
            // Products with no matching row for their id and store are skipped and are not priced.
            foreach (CrmProductInfo pi in crmProductInfoList)
            {
                // Filter values are built into the expression without quotes, so ids are expected
                // to be numeric.
                drs = dtt.Select("XSMSP_ID=" + pi.productId + " and FDBH=" + pi.productFdbh);
                if (drs != null && drs.Length > 0)
                {
                    isJuniorNeedAttr = CsShInfo.CsShList.Contains(drs[0]["SHDM"].ToString()); //判断是否是专柜还是百米持根据95还是55字段不一样
                    // Amount, quantity and index come from the caller, not from the database row.
                    spInfoList.Add(new CrmLib.Param.sp
                    {
                        bmdm = isJuniorNeedAttr ? drs[0]["ERPMDID"].ToString().PadLeft(4, '0') : drs[0]["BMDM"].ToString(),
                        inx = pi.productInx,
                        spcode = isZZSystem ? drs[0]["ERPHSMSPCODE"].ToString() : drs[0]["XSMSPCODE"].ToString(),
                        xsje = pi.productAmount,
                        xssl = pi.productNum,
                        crmmdcode = isZZSystem ? drs[0]["ZZCRMMDID"].ToString() : drs[0]["CRMMDID"].ToString(),
                    });
                    //临时的这里做后面的CRM
                    _crmConfigInfo.login.company = isZZSystem ? drs[0]["ZZCRMSHDM"].ToString() : drs[0]["CRMSHDM"].ToString();
                }
            }
            // The client is built after the loop, so it uses the company of the last matched
            // product.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);
            // The same integer parsing and error rule apply as in the order-based overload.
            CrmLib.Result.MemberDiscount memberDiscount = crmhy.MemberDiscount(int.Parse(crmHyid), int.Parse(crmhykType), spInfoList.ToArray(), ref rMsg);
            if (!string.IsNullOrEmpty(rMsg)) return null;


            CrmProductInfo crmProductInfo = null;
            decimal orderJe = 0;
            decimal amount_discount = 0;
            retDiscountList = new List<ProductDiscount>();
            foreach (var item in memberDiscount.article)
            {
                //没使用折扣 => 不管
                if (decimal.Parse(item.rate_discount) >= 1 && decimal.Parse(item.rate_discount) >= 1) continue;

                // Throws if the CRM returns an index that is not in the input list, or that
                // appears twice.
                crmProductInfo = crmProductInfoList.SingleOrDefault(o => o.productInx == item.inx);
                // A null match makes this line throw, which the comment above covers;
                // productAmount must parse as a decimal.
                orderJe = decimal.Parse(crmProductInfo.productAmount);

                ProductDiscount epd = new ProductDiscount();
                epd.dhditemInx = item.inx;
                // The sub-order index comes from the caller's product, since there is no order row
                // to read it from.
                epd.dhditemSubinx = crmProductInfo.orderSubInx;
                epd.zkType = EnumDiscountType.会员;
                epd.discount_bill_id = item.discount_bill_id;
                epd.rate_discount = item.rate_discount;
                epd.zkjd = item.zkjd;
                // Example: productAmount 200 at rate 0.95 gives 10.00.
                amount_discount = orderJe * (1 - decimal.Parse(item.rate_discount));
                //修正小数点
                amount_discount = Math.Round(amount_discount, 2, MidpointRounding.AwayFromZero);
                epd.amount_discount = amount_discount.ToString("F2");
                // rate_discount_mul is copied only in this overload.
                epd.rate_discount_mul = item.rate_discount_mul;
                retDiscountList.Add(epd);
            }
            return retDiscountList;
        }
        /// <summary>
        /// Works on a placed order: it maps the payment types, then asks the CRM for the member
        /// deduction of the stored bill.
        /// </summary>
        public List<ProductMemberDec> CalcMemberDec(string jlbh, List<orderFkfs> orderFkfsList, ref string rMsg)
        {
            // An empty payment list fails before any lookup.
            if (orderFkfsList == null || orderFkfsList.Count == 0)
            {
                rMsg = "付款方式不能为空";
                return null;
            }
            List<B2C_DHDITEMInfo> dhdfkfsinfo = null;
            List<B2C_FKFSDZInfo> fkfsdzinfo = null; B2C_FKFSDZInfo newfkfsid = null;
            // The order row must exist, because DDLY is read from it directly.
            var dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
            isZZSystem = (dhdinfo.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            if (isZZSystem)
            {
                dhdfkfsinfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                // The mapping rows are selected by the store code of the first order item.
                fkfsdzinfo = baseDAL.GetObjectList<B2C_FKFSDZInfo>(new B2C_FKFSDZInfo { SHDM = dhdfkfsinfo[0].SHDM });
            }
            List<CrmLib.Param.pay> payList = new List<CrmLib.Param.pay>();
            foreach (var o in orderFkfsList)
            {

                if (isZZSystem)
                {
                    // A payment type with no mapping stops the whole calculation with null.
                    newfkfsid = fkfsdzinfo.SingleOrDefault(oo => oo.B2CFKFS == o.fkfsId);
                    if (newfkfsid == null)
                    {
                        rMsg = "收款方式对应有问题-crm";
                        return null;
                    }
                    // Amounts are sent with two decimals, so 12.5 becomes "12.50".
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = newfkfsid.ERPFKFS });
                }
                else
                {
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = o.fkfsId });
                }

            }
            // The private overload with CRM payment lines does the query and stores the
            // deductions.
            return CalcMemberDec(jlbh, payList, ref rMsg);
        }


        /*不带rmb*/
        private List<ProductMemberDec> CalcMemberDec(string jlbh, List<CrmLib.Param.pay> payList, ref string rMsg)
        {
            // The client is built before the CRM row check, so it is created even when the order
            // has no CRM row.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);

            List<ProductMemberDec> productMemberDecList = null;

            // The total comes back through the CRM call but is not returned; callers get only the
            // per-item list.
            string decMoney = "0";
            // Without the saved CRM bill id there is nothing to query.
            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = jlbh });//crm订单上传完成才退单
            if (b2cdhd_crminfo == null)
            {
                rMsg = "crm数据错误";
                return null;
            }

            // The query runs against the bill id saved by CrmOrderSubmit.
            List<ProductDecMoney> productDecMoneyList = crmhy.QueryMemberDecMoney(b2cdhd_crminfo.CRMBILLID, payList, ref decMoney, ref rMsg);
            // A null list counts as failure even when rMsg is empty.
            if (!string.IsNullOrEmpty(rMsg) || productDecMoneyList == null) return null;

            var orderitems = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
            B2C_DHDITEMInfo itemInfo = null;

            productMemberDecList = new List<ProductMemberDec>();
            // Old red-packet rows are replaced; this delete and the inserts below run without a
            // transaction.
            baseDAL.DeleteObject<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo { JLBH = jlbh, ZKTYPE_VIP = ((int)EnumDiscountType.微信红包).ToString() });
            foreach (CrmLib.Result.ProductDecMoney o in productDecMoneyList)
            {
                // The returned list pairs each item index with its deduction text.
                productMemberDecList.Add(new ProductMemberDec { decMoney = o.productDecMoney, dhditemInx = o.productInx });
                // As in CrmOrderSubmit, each returned index must match an order item, or reading
                // SUBINX throws.
                itemInfo = orderitems.Find(oo => oo.INX == o.productInx);
                baseDAL.InsertObject<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo
                {
                    JLBH = jlbh,
                    INX = o.productInx,
                    JF = "0",
                    BMDM = "",
                    FDBH = "",
                    SHDM = "",
                    SJJHSL = "0",
                    SUBINX = itemInfo.SUBINX,
                    XFJE_QQKZK = "0",
                    ZKDBH_VIP = "-1",
                    ZKJD_VIP = "0",
                    ZKJE_VIP = o.productDecMoney,
                    ZKL_VIP = "1",
                    ZKTYPE_VIP = ((int)EnumDiscountType.微信红包).ToString()
                });
            }
            // The same deductions are also saved as red-packet discount rows.
            return productMemberDecList;
        }

        /*tmporder提交时 -20120119*/
        public bool CalcTmpdhdMemberDec(string jlbh, string crmbillid, List<orderFkfs> orderFkfsList, ref string decMoney, ref string rMsg)
        {
            // The temporary item row supplies both the source flag and the store code used for
            // mapping.
            B2C_TMPDHDITEM2Info tp2Info = baseDAL.GetObject<B2C_TMPDHDITEM2Info>(new B2C_TMPDHDITEM2Info { JLBH = jlbh });
            rMsg = "";
            decMoney = "0";
            // With no temporary item row there is nothing to deduct; success with a deduction of
            // "0" is returned.
            if (tp2Info == null) return true;
            List<B2C_FKFSDZInfo> fkfsdzinfo = null; B2C_FKFSDZInfo newfkfsid = null;
            // The source flag comes from the temporary item row, not from the order header.
            isZZSystem = (tp2Info.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            if (isZZSystem)
            {
                // The mapping rows are selected by the temporary item's store code.
                fkfsdzinfo = baseDAL.GetObjectList<B2C_FKFSDZInfo>(new B2C_FKFSDZInfo { SHDM = tp2Info.SHDM });
            }
            List<CrmLib.Param.pay> payList = new List<CrmLib.Param.pay>();
            foreach (var o in orderFkfsList)
            {
                /*把大B的付款方式转换成由crm处理的付款方式*/
                if (isZZSystem)
                {
                    newfkfsid = fkfsdzinfo.SingleOrDefault(oo => oo.B2CFKFS == o.fkfsId);
                    if (newfkfsid == null)
                    {
                        rMsg = "收款方式对应有问题-crm";
                        return false;
                    }
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = newfkfsid.ERPFKFS });
                }
                else
                {
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = o.fkfsId });
                }
            }
            // The client is created only after every payment type has been mapped.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);
            // decMoney is returned to the caller as text; the per-item list is only checked for
            // null and is not stored.
            List<ProductDecMoney> productDecMoneyList = crmhy.QueryMemberDecMoney(crmbillid, payList, ref decMoney, ref rMsg);
            if (!string.IsNullOrEmpty(rMsg) || productDecMoneyList == null) return false;

            return true;
        }

        /// <summary>
        /// 计算门店优惠券抵扣多少钱,产品会员折扣情况，供创建dhd使用
        /// </summary>
        /// <param name="crmbillid">crmbillid单据流水</param>
        /// <param name="isZZSystem"></param>
        /// <param name="shdm"></param>
        /// <param name="orderFkfsList">订单付款方式列表</param>
        /// <param name="decMoney">会员折扣门店优惠券抵扣的金额</param>
        /// <param name="rMsg">信息</param>
        /// <returns></returns>
        public bool CalcMemberDec1(string crmbillid, bool isZZSystem, string shdm, List<orderFkfs> orderFkfsList, ref decimal decMoney, ref string rMsg)
        {
            // The client is built before the payment list is validated.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);

            decMoney = 0;
            if (orderFkfsList == null || orderFkfsList.Count == 0)
            {
                rMsg = "付款方式不能为空";
                return false;
            }
            List<B2C_FKFSDZInfo> fkfsdzinfo = null; B2C_FKFSDZInfo newfkfsid = null;
            // The mapping rows are loaded for either source, but only used when the isZZSystem
            // parameter is true; that parameter hides the field of the same name.
            fkfsdzinfo = baseDAL.GetObjectList<B2C_FKFSDZInfo>(new B2C_FKFSDZInfo { SHDM = shdm });

            List<CrmLib.Param.pay> payList = new List<CrmLib.Param.pay>();
            foreach (var o in orderFkfsList)
            {
                /*把大B的付款方式转换成由crm处理的付款方式*/
                if (isZZSystem)
                {
                    newfkfsid = fkfsdzinfo.SingleOrDefault(oo => oo.B2CFKFS == o.fkfsId);
                    if (newfkfsid == null)
                    {
                        rMsg = "收款方式对应有问题-crm";
                        return false;
                    }
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = newfkfsid.ERPFKFS });
                }
                else
                {
                    payList.Add(new CrmLib.Param.pay { amount = (o.fkje).ToString("F2"), type = o.fkfsId });
                }
            }

            // code starts as "0" and receives the CRM's deduction total.
            string code = "0";
            List<ProductDecMoney> productDecMoneyList = crmhy.QueryMemberDecMoney(crmbillid, payList, ref code, ref rMsg);
            if (!string.IsNullOrEmpty(rMsg) || productDecMoneyList == null) return false;
            // The total deduction comes back through the ref string and is parsed as a decimal.
            decMoney = decimal.Parse(code);

            return true;
        }
        /// <summary>
        /// 订单支付失败，取消crm
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CrmCancelOrderPOS(string dhdbh, ref string rMsg)
        {
            // The CRM row is looked up by the order number passed in as dhdbh.
            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = dhdbh });//crm订单上传完成才退单
            if (b2cdhd_crminfo == null)
            {//crm未下单成功
                // An order never placed in the CRM has nothing to cancel, which counts as success.
                return true;
            }
            B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = dhdbh });//crm订单上传完成才退单
            List<B2C_DHDITEMInfo> dhdItemInfo = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = dhdbh });
            // The order row must exist, because DDLY is read from it without a null check.
            isZZSystem = (dhdinfo.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());

            // Example: rows of 20.00 cash and 30.00 voucher give transMoney 50.00 and one voucher
            // line.
            decimal transMoney = 0;
            /*获取电子券系列付款方式 lbp_posfkfs eCouponNo */
            List<CrmLib.Param.pay> pays = new List<CrmLib.Param.pay>();
            // The payment rows supply the amounts and voucher ids used below.
            DataTable dt = baseDAL.GetDhdFkfs(dhdbh);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Only rows with a real voucher id are sent, but every row's amount counts
                    // toward the total, so cash lines still raise transMoney.
                    if (dr["yhqid"].ToString() != "" && dr["yhqid"].ToString() != "-1")
                    {
                        // A zero voucher row is skipped before it is added to the total, which
                        // leaves the total unchanged.
                        if (decimal.Parse(dr["FKJE"].ToString()) == 0) continue;
                        pays.Add(new CrmLib.Param.pay { type = isZZSystem ? dr["ERPFKFS"].ToString() : dr["FKFS"].ToString(), amount = dr["FKJE"].ToString(), yhqid = dr["yhqid"].ToString() });
                    }
                    transMoney = transMoney + decimal.Parse(dr["FKJE"].ToString());
                }
            }


            /*然后取消券*/
            if (pays.Count() > 0 && transMoney > 0)
            {
                /*获取电子券系列付款方式 lbp_posfkfs eCouponNo */
                if (dhdinfo != null && dhdItemInfo != null)
                {

                    // The POS terminal comes from the store of the first item.
                    B2C_MDDYInfo mddyinfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = dhdItemInfo[0].FDBH, SHDM = dhdItemInfo[0].SHDM });
                    // The terminal number of the first item's store goes to the POS cancel; a
                    // missing MDDY row makes this throw.
                    string sktno = mddyinfo.SKTNO;
                    string rtnMsg = "";
                    // This cancel goes through the POS service, not the CRM client; the pays list
                    // only decides whether the call is made and is not sent.
                    IErpBLL BLL = new SuperMarkErpPosBLL();

                    Erplib.R_PosCouponCancel item = null;
                    Erplib.P_PosCouponCancel ItemParam = new Erplib.P_PosCouponCancel();
                    /*POS上的抵金券数据*/
                    ItemParam.fdbh = dhdItemInfo[0].FDBH;
                    ItemParam.sktno = sktno;
                    // The decimal total goes through its text form to become a double.
                    ItemParam.transMoney = double.Parse(transMoney.ToString());
                    // The stored CRM transaction id must parse as an int, or this throws.
                    ItemParam.transId = int.Parse(b2cdhd_crminfo.CRMJYID);
                    // serverBillId is sent as 0; the saved CRMBILLID is not passed.
                    ItemParam.serverBillId = 0;
                    bool isSucc = BLL.PosCouponCancel(ItemParam, out item, out rtnMsg);
                    if (!isSucc)
                    {
                        _log.Error("b.CrmCancelOrder(" + transMoney + ", " + b2cdhd_crminfo.CRMJYID + "," + pays + ", " + b2cdhd_crminfo.CRMBILLID + ", ref " + rMsg + ")\r" + rMsg);
                        // The caller receives the POS service's message, and the failure goes to
                        // the log.
                        rMsg = rtnMsg;
                        return false;
                    }
                }
            }
            // Success also covers orders with no voucher lines or a zero total.
            return true;

        }
        /// <summary>
        /// 订单退款取消crm
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CRMCancelOrder(string dhdbh, ref string rMsg)
        {
            // As in the POS variant, no CRM row means success with nothing to cancel.
            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = dhdbh });//crm订单上传完成才退单
            if (b2cdhd_crminfo == null)
            {//crm未下单成功
                return true;
            }

            B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = dhdbh });//crm订单上传完成才退单
            // The source flag decides whether ERP or site payment ids go into the cancel lines.
            isZZSystem = (dhdinfo.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            decimal transMoney = 0;
            /*获取电子券系列付款方式 lbp_posfkfs eCouponNo */
            List<CrmLib.Param.pay> pays = new List<CrmLib.Param.pay>();
            DataTable dt = baseDAL.GetDhdFkfs(dhdbh);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["yhqid"].ToString() != "" && dr["yhqid"].ToString() != "-1")
                    {
                        if (decimal.Parse(dr["FKJE"].ToString()) == 0) continue;
                        pays.Add(new CrmLib.Param.pay { type = isZZSystem ? dr["ERPFKFS"].ToString() : dr["FKFS"].ToString(), amount = dr["FKJE"].ToString(), yhqid = dr["yhqid"].ToString() });
                    }
                    transMoney = transMoney + decimal.Parse(dr["FKJE"].ToString());
                }
            }

            /*然后取消券*/
            if (pays.Count() > 0 && transMoney > 0)
            {
                // Here the CRM is called directly, with the voucher lines, the total of all rows
                // and both saved CRM ids.
                CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
                b.CrmCancelOrder(transMoney, b2cdhd_crminfo.CRMJYID, pays, b2cdhd_crminfo.CRMBILLID, ref rMsg);
                // A non-empty rMsg means the CRM cancel failed; the detail is logged and the user
                // sees a generic message.
                if (!string.IsNullOrEmpty(rMsg))
                {
                    _log.Error("b.CrmCancelOrder(" + transMoney + ", " + b2cdhd_crminfo.CRMJYID + "," + pays + ", " + b2cdhd_crminfo.CRMBILLID + ", ref " + rMsg + ")\r" + rMsg);
                    // The caller receives this fixed message; the CRM text stays only in the log.
                    rMsg = "出错啦,请稍后重试或联系客服";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 账号退款，订单状态位没变,生成退单
        /// </summary>
        /// <param name="thdbh"></param>
        /// <param name="dhdbh"></param>
        /// <param name="crmHyid"></param>
        /// <param name="crmHykNo"></param>
        /// <param name="rMsg"></param>
        /// <param name="qmqje"></param>
        /// <returns></returns>
        public bool CrmOrderRefund(string thdbh, string dhdbh, string crmHyid, string crmHykNo, ref string rMsg, out decimal qmqje)
        {
            // qmqje is zero on every early return and carries the CRM's coupon amount after a
            // successful return.
            qmqje = 0;
            bool isTmpOrder = false;
            // The CRM-usage check runs on the return order thdbh, while the CRM row below is read
            // from the original order dhdbh.
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(thdbh, isTmpOrder);
            if (!isUsedCrm || !isCrmOrder) return true;

            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = dhdbh });//crm订单上传完成才退单
            // With no CRM order on the original, there is nothing to return in the CRM.
            if (b2cdhd_crminfo == null) return true;//没有下过单

            bool bResult = true;

            /*获得商品信息*/
            List<CrmLib.Param.SpInfo> spList = null;
            List<ProductDiscount> productMemberDiscountList = null;
            // The return's stored discount rows are turned back into ProductDiscount objects, so
            // member and red-packet amounts can be applied to the return lines.
            List<BrireTo.Order.EntifyModel.B2C_DHDITEM_CRMInfo> orderItemCrmList = baseDAL.GetObjectList<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo { JLBH = thdbh });
            if (orderItemCrmList != null && orderItemCrmList.Count > 0)
            {
                productMemberDiscountList = new List<ProductDiscount>();
                foreach (var o in orderItemCrmList)
                {
                    // ZKTYPE_VIP holds the numeric enum value as text; Enum.Parse turns it back
                    // into EnumDiscountType and throws on a bad value.
                    productMemberDiscountList.Add(new ProductDiscount
                    {
                        amount_discount = o.ZKJE_VIP,
                        dhditemInx = o.INX,
                        discount_bill_id = o.ZKDBH_VIP,
                        rate_discount = o.ZKL_VIP,
                        zkType = (EnumDiscountType)Enum.Parse(typeof(EnumDiscountType), o.ZKTYPE_VIP),
                        zkjd = o.ZKJD_VIP
                    });
                }
            }
            // isThd = true skips zero-amount items and applies the return-only red-packet rule.
            bResult = GetSubmitCrmProductInfoList(thdbh, isTmpOrder, true, productMemberDiscountList, ref spList, ref rMsg);
            // A return with no items to send stops here with false.
            if (!bResult || spList == null || spList.Count <= 0) return false;
            //需要将商品按项次升序排列,以此来保持会员折扣和商品的吻合
            spList[0].sparray = spList[0].sparray.OrderBy(o => int.Parse(o.inx)).ToArray();

            /*调用crm退货*/
            B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = dhdbh });//crm订单上传完成才退单

            // backmsg receives the CRM's return bill id, which is saved below as CRMBILLID.
            string backmsg = "";
            try
            {
                CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
                // The original order is identified by DHDBH, or by JLBH when DHDBH is empty.
                b.CrmOrderTuiHuo(crmHyid, crmHykNo, thdbh, dhdinfo.DHDBH == "" ? dhdinfo.JLBH : dhdinfo.DHDBH, spList, ref backmsg, ref qmqje, ref rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    // The CRM text is logged and replaced by a fixed message for the caller.
                    _log.Error(rMsg);
                    rMsg = "出错啦,请稍后重试或联系客服";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the client or calling the CRM are caught here and
                // treated like a CRM error.
                _log.Error(ex);
                rMsg = "出错啦,请稍后重试或联系客服";
                return false;
            }
            // The return bill id from the CRM is saved with CRMJZBJ cleared, so
            // CrmOrderRefundPament still treats the return as unpaid and runs the payment step.
            if (bResult) bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { CRMBILLID = backmsg, JLBH = thdbh, CRMJZBJ = "" });//先置空，上面先走完了，好确定退款金额等信息
            // This overwrites the result of the CrmOrderInfo call above, so only the status insert
            // decides the return value.
            bResult = baseDAL.CrmOrderHandle(new B2C_DHDCRMZTInfo
            {
                JLBH = thdbh,
                STEP = ((int)EnumCrmOrderStep.下单).ToString(),
                BZ = "生成退单",
                FLAG = "1",
                CZRQ = DateTime.Now.ToString(),
                CZR = crmHyid,
                CZRMC = crmHykNo
            }, ref rMsg);
            if (!bResult)
            {
                return bResult;
            }
            // Both branches return bResult.
            return bResult;
        }
        /// <summary>
        /// 账号退款，订单状态位没变,生成退单,供定时任务使用
        /// </summary>
        /// <param name="thdbh"></param>
        /// <param name="dhdbh"></param>
        /// <param name="crmHyid"></param>
        /// <param name="crmHykNo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CrmOrderRefund(string thdbh, string dhdbh, string crmHyid, string crmHykNo, ref string rMsg)
        {
            // Same flow as the other overload, for callers that do not need the coupon amount.
            bool isTmpOrder = false;
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(thdbh, isTmpOrder);
            if (!isUsedCrm || !isCrmOrder) return true;

            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = dhdbh });//crm订单上传完成才退单
            if (b2cdhd_crminfo == null) return true;//没有下过单

            bool bResult = true;

            /*获得商品信息*/
            List<CrmLib.Param.SpInfo> spList = null;
            List<ProductDiscount> productMemberDiscountList = null;
            List<BrireTo.Order.EntifyModel.B2C_DHDITEM_CRMInfo> orderItemCrmList = baseDAL.GetObjectList<B2C_DHDITEM_CRMInfo>(new B2C_DHDITEM_CRMInfo { JLBH = thdbh });
            if (orderItemCrmList != null && orderItemCrmList.Count > 0)
            {
                productMemberDiscountList = new List<ProductDiscount>();
                foreach (var o in orderItemCrmList)
                {
                    productMemberDiscountList.Add(new ProductDiscount
                    {
                        amount_discount = o.ZKJE_VIP,
                        dhditemInx = o.INX,
                        discount_bill_id = o.ZKDBH_VIP,
                        rate_discount = o.ZKL_VIP,
                        zkType = (EnumDiscountType)Enum.Parse(typeof(EnumDiscountType), o.ZKTYPE_VIP),
                        zkjd = o.ZKJD_VIP
                    });
                }
            }
            // Same item building as the other overload, with isThd set to true.
            bResult = GetSubmitCrmProductInfoList(thdbh, isTmpOrder, true, productMemberDiscountList, ref spList, ref rMsg);
            if (!bResult || spList == null || spList.Count <= 0) return false;
            //需要将商品按项次升序排列,以此来保持会员折扣和商品的吻合
            spList[0].sparray = spList[0].sparray.OrderBy(o => int.Parse(o.inx)).ToArray();
            /*调用crm退货*/
            B2C_DHDInfo dhdinfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = dhdbh });//crm订单上传完成才退单

            // This overload discards the returned coupon amount that the other overload passes
            // out.
            decimal qmqje = 0;
            string backmsg = "";
            try
            {
                CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
                // The call and its error handling are the same as in the overload with qmqje.
                b.CrmOrderTuiHuo(crmHyid, crmHykNo, thdbh, dhdinfo.DHDBH == "" ? dhdinfo.JLBH : dhdinfo.DHDBH, spList, ref backmsg, ref qmqje, ref rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    _log.Error(rMsg);
                    rMsg = "出错啦,请稍后重试或联系客服";
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                rMsg = "出错啦,请稍后重试或联系客服";
                return false;
            }
            if (bResult) bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { CRMBILLID = backmsg, JLBH = thdbh, CRMJZBJ = "" });//先置空，上面先走完了，好确定退款金额等信息
            bResult = baseDAL.CrmOrderHandle(new B2C_DHDCRMZTInfo
            {
                JLBH = thdbh,
                STEP = ((int)EnumCrmOrderStep.下单).ToString(),
                BZ = "生成退单",
                FLAG = "1",
                CZRQ = DateTime.Now.ToString(),
                CZR = crmHyid,
                CZRMC = crmHykNo
            }, ref rMsg);
            if (!bResult)
            {
                return bResult;
            }
            return bResult;
        }
        /// <summary>
        /// Settles a return bill created by CrmOrderRefund and saves the CRM payment split for it.
        /// </summary>
        public bool CrmOrderRefundPament(string thdbh, string dhdbh, string crmHyid, string crmHykNo, ref string rMsg)
        {
            /*如果支付方式为微信已经付款 则不需要走这个*/
            var dhdCrmInfoTemp = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = thdbh });
            // For this order source, FKFS "0" on the return means it was already paid outside the
            // CRM, so nothing is sent.
            if (dhdCrmInfoTemp.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString() && dhdCrmInfoTemp.FKFS == "0") return true;
            //有生活卡系统的使用CRM的付款方式,但是付款时要改变参数
            isZZSystem = (dhdCrmInfoTemp.DDLY == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());

            // The settle step reads the final return tables, not the temporary ones.
            bool isTmpOrder = false;
            bool isCrmOrder = baseDAL.OrderProductIsUserdCrm(thdbh, isTmpOrder);
            if (!isUsedCrm || !isCrmOrder) return true;

            B2C_DHD_CRMInfo b2cdhd_crminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = dhdbh });//crm订单上传完成才退单
            if (b2cdhd_crminfo == null) return true;//没有下过单

            bool bResult = false;
            // The return's own CRM row, written by CrmOrderRefund with the return bill id, must
            // exist before settling.
            B2C_DHD_CRMInfo b2cdhdcrminfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = thdbh });
            if (b2cdhdcrminfo == null || string.IsNullOrEmpty(b2cdhdcrminfo.CRMBILLID))
            {
                rMsg = "crm没有生成退单";
                return false;
            }
            // CRMJZBJ "1" marks the return as already settled in the CRM, so repeating the call
            // does nothing.
            if (b2cdhdcrminfo.CRMJZBJ == "1") return true;
            // The client is built only when the return is still unsettled.
            CrmLib.CrmBusiness b = new CrmLib.CrmBusiness(_crmConfigInfo);
            // The object created here is replaced or filled through the ref argument of the CRM
            // call.
            CrmLib.Result.OrderInfo info = new CrmLib.Result.OrderInfo();
            // No coupon number is sent with the return payment.
            string crmCouponNo = "";
            List<CrmLib.Param.pay> pays = new List<CrmLib.Param.pay>();
            // The return's own payment rows give the refund lines; zero amounts are skipped.
            DataTable dt = baseDAL.GetDhdFkfs(thdbh);
            if (pays != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (decimal.Parse(dr["FKJE"].ToString()) == 0) continue;
                    pays.Add(new CrmLib.Param.pay { type = isZZSystem ? dr["ERPFKFS"].ToString() : dr["FKFS"].ToString(), amount = dr["FKJE"].ToString(), yhqid = dr["yhqid"].ToString() });
                }
            }
            // crmHyid must be an integer string; the CRM fills info and reports errors through
            // rMsg.
            b.CrmOrderTuiHuoPayment(b2cdhdcrminfo.CRMBILLID, int.Parse(crmHyid), null, pays, crmCouponNo, ref info, ref rMsg);
            // The CRM asks for points to be paid back when the returned goods earned points the
            // member no longer has; the message takes the support phone from config 404.
            if (info != null && info.bRequire_buy_jf == "Y")
            {
                //需要消费积分付款
                /*取404 的客服电话*/
                B2C_BFCONFIGInfo bconfig = baseDAL.GetObject<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo { JLBH = "404" });
                // With no row 404 the phone part of the message stays empty.
                string telephone = "";
                if (bconfig != null)
                {
                    telephone = BaseUtilsNew.StringExt.StrNoHtml(bconfig.CUR_VAL);
                }

                // Setting rMsg sends the flow to the else branch below, so the return stays
                // unsettled.
                rMsg = "您要退货的商品赠送了积分，积分余额不足(" + info.cent_gain + ")，请联系客服处理，电话：" + telephone + "。给您带来的不便，敬请谅解！";
            }
            // The payment mapping and the local saves run only when neither the CRM nor the points
            // check reported a problem.
            if (string.IsNullOrEmpty(rMsg))
            {
                /*转换crm付款方式为大B*/
                if (isZZSystem && info.pay_article_list != null)//不空的 是crm的付收款型，要转成大B的付款方式
                {

                    DataRow[] cl_rows = null;
                    foreach (CrmLib.Result.item cl in info.pay_article_list)
                    {
                        // As in CrmOrderPayment, the CRM type goes unquoted into the filter, and
                        // unmatched types keep the CRM value.
                        cl_rows = dt.Select("ERPFKFS=" + cl.pay_type);
                        if (cl_rows.Length > 0) cl.pay_type = cl_rows[0]["FKFS"].ToString();
                    }
                }
                /*退单支付数据转换-退单方式需要永久记录*/
                bResult = CrmBackUpdate(thdbh, info, true, out rMsg);
                // A failed split save returns before CRMJZBJ is set, so the settle step can run
                // again.
                if (!string.IsNullOrEmpty(rMsg))
                {
                    bResult = false;
                    return bResult;
                }
                // Settled flag first, then the status step; the method returns only the result of
                // the status insert.
                bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { JLBH = thdbh, CRMJZBJ = "1" });

                // Writes the paid step for the return; its result replaces the CRMJZBJ save
                // result.
                bResult = baseDAL.CrmOrderHandle(new B2C_DHDCRMZTInfo
                {
                    JLBH = thdbh,
                    STEP = ((int)EnumCrmOrderStep.付款).ToString(),
                    BZ = "退单付款",
                    FLAG = "1",
                    CZRQ = DateTime.Now.ToString(),
                    CZR = crmHyid,
                    CZRMC = crmHykNo
                }, ref rMsg);
            }
            else
            {
                // When the CRM call fails, the settled flag is cleared so the payment can be
                // retried later.
                bResult = baseDAL.CrmOrderInfo(new B2C_DHD_CRMInfo { JLBH = thdbh, CRMJZBJ = "" });
                // The flag-clearing result is overwritten, so this branch always returns false.
                bResult = false;
            }
            return bResult;
        }
        public bool CrmUpdateVipCent(int crmHyid, int billId, int updateCent, string remark, ref string rMsg)
        {
            // The store code defaults to CRMMDDM, which holds the last store set by a submit on
            // this instance or else config row 806.
            return CrmUpdateVipCent(crmHyid, billId, updateCent, remark, ref rMsg, CRMMDDM);
        }
        public bool CrmUpdateVipCent(int crmHyid, int billId, int updateCent, string remark, ref string rMsg, string mddm)
        {
            // The member client is built from the shared config, including any company change made
            // earlier on this instance.
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);
            // The terminal number is CRMPOSNO, and the point change type is the fixed CRMJFTYPE.
            CrmLib.Result.UpdateVipCentResult cr = crmhy.UpdateVipCent(new CrmLib.Param.UpdateVipCent
            {
                billId = billId,
                posid = CRMPOSNO,
                remark = remark,
                storeCode = mddm,
                updateCent = updateCent,
                updateType = CRMJFTYPE,
                vipId = crmHyid
            }, ref rMsg);
            // The CRM result message replaces rMsg, so any message set during the call is lost.
            rMsg = cr.msg;
            // cr is read without a null check, so a null result throws.
            return cr.SuccFlag;
        }

        /// <summary>
        /// 修改会员信息,会员类型修改
        /// </summary>
        /// <param name="crmHyid"></param>
        /// <param name="couponId"></param>
        /// <param name="couponMoney"></param>
        /// <param name="CanUseEndDate"></param>
        /// <param name="billId"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool UpdateVipCoupon(string crmHyid, string couponId, double couponMoney, string CanUseEndDate, int billId, ref string rMsg)
        {
            // Passes CRMMDDM as the store code, the same default that CrmUpdateVipCent uses.
            return UpdateVipCoupon(crmHyid, couponId, couponMoney, CanUseEndDate, billId, ref rMsg, CRMMDDM);
        }
        public bool UpdateVipCoupon(string crmhyid, string couponId, double couponMoney, string CanUseEndDate, int billId, ref string rMsg, string mddm)
        {
            bool success = false;
            CrmLib.ICrmHY crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);

            return success;
        }

        /// <summary>
        /// 对CRM付款数据的进行调整
        /// 1、会员折扣 
        /// 2、实际的付款方式和付款金额
        /// info 为 crm的付款返回值集合
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool CrmBackUpdate(string JLBH, CrmLib.Result.OrderInfo info, bool isClearExistRecord, out string rMsg)
        {
            // rMsg starts empty, so a caller reading it after this method sees only the DAL's
            // message.
            rMsg = "";
            /**CRM退回的付款方式**/
            List<BrireTo.Order.EntifyModel.CrmSpFkfsItem> spfkfsList = new List<BrireTo.Order.EntifyModel.CrmSpFkfsItem>();
            // A null result or an empty payment list still reaches the DAL with an empty list,
            // which then only clears rows when isClearExistRecord is true.
            if (info != null && info.pay_article_list != null && info.pay_article_list.Length > 0)
            {
                foreach (CrmLib.Result.item article in info.pay_article_list)
                {
                    // The CRM's code field is saved as the voucher id of the split line.
                    spfkfsList.Add(new BrireTo.Order.EntifyModel.CrmSpFkfsItem
                    {
                        amount = article.amount,
                        article_inx = article.article_inx,
                        pay_type = article.pay_type,
                        yhqid = article.code
                    });
                }
            }
            // The DAL replaces the existing split rows when isClearExistRecord is true.
            return baseDAL.CrmBackUpdate(JLBH, spfkfsList, isClearExistRecord, ref rMsg);
        }
        /// <summary>
        /// Overload for hdfkitem results: the lines carry no voucher id, so yhqid stays unset.
        /// </summary>
        private bool CrmBackUpdate(string JLBH, CrmLib.Result.hdfkitem[] hdfkitem, bool isClearExistRecord, out string rMsg)
        {
            rMsg = "";
            /**CRM退回的付款方式**/
            List<BrireTo.Order.EntifyModel.CrmSpFkfsItem> spfkfsList = new List<BrireTo.Order.EntifyModel.CrmSpFkfsItem>();
            // A null or empty array sends an empty list to the DAL.
            if (hdfkitem != null && hdfkitem.Length > 0)
            {
                foreach (CrmLib.Result.hdfkitem article in hdfkitem)
                {
                    spfkfsList.Add(new BrireTo.Order.EntifyModel.CrmSpFkfsItem
                    {
                        article_inx = article.article_inx,
                        amount = article.amount,
                        pay_type = article.pay_type,
                    });
                }
            }
            return baseDAL.CrmBackUpdate(JLBH, spfkfsList, isClearExistRecord, ref rMsg);
        }
        #region 鲜花相关
        /// <summary>
        /// 从crm中扣除鲜花数
        /// </summary>
        /// <param name="userId">当前会员ID</param>
        /// <param name="billid">订单编号</param>
        /// <param name="flowerNum">扣减的鲜花数</param>
        /// <param name="bz">备注</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns></returns>
        public bool PayCwFlower(string userId, string billid, int flowerNum, string bz, ref string rMsg)
        {
            // Unlike GetCwFlower, this returns false when CRM is off, so a deduction is never
            // reported as done.
            if (!isUsedCrm)
            {
                rMsg = "不调用crm";
                return false;
            }
            // A new flower client is built for each call from the shared config.
            CrmLib.ICrm_Cw crmcw = CrmLib.CrmObj.GetCrmCWObj(_crmConfigInfo);

            // Flowers are charged under the login company, which CalcMemberDiscount may have
            // changed earlier on this instance.
            return crmcw.ReduceFlower(int.Parse(userId), _crmConfigInfo.login.company, int.Parse(billid), flowerNum, bz, ref rMsg);
        }
        /// <summary>
        /// 向crm中增加鲜花数
        /// </summary>
        /// <param name="userId">当前会员ID</param>
        /// <param name="billid">订单编号</param>
        /// <param name="flowerNum">增加的鲜花数</param>
        /// <param name="bz">备注</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns></returns>
        public bool AddCwFlower(string userId, string billid, int flowerNum, string bz, ref string rMsg)
        {
            // Returns false with a fixed message when CRM is off, the same as PayCwFlower.
            if (!isUsedCrm)
            {
                rMsg = "不调用crm";
                return false;
            }
            // Like PayCwFlower, the member id and bill id must be integer strings.
            CrmLib.ICrm_Cw crmcw = CrmLib.CrmObj.GetCrmCWObj(_crmConfigInfo);

            return crmcw.AddFlower(int.Parse(userId), _crmConfigInfo.login.company, int.Parse(billid), flowerNum, bz, ref rMsg);
        }
        /// <summary>
        /// 得到crm单鲜花数目
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="flowerNum"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetCwFlower(string userId, ref int flowerNum, ref string rMsg)
        {
            // With CRM off, a zero flower count is reported as a success.
            if (!isUsedCrm)
            {
                rMsg = "";
                flowerNum = 0;
                return true;
            }
            CrmLib.ICrm_Cw crmcw = CrmLib.CrmObj.GetCrmCWObj(_crmConfigInfo);
            // userId must parse as an int; the count and any error come back through the ref
            // arguments.
            return crmcw.GetUserInfoFlower(int.Parse(userId), ref flowerNum, ref rMsg);

        }
        #endregion
        #region 积分相关
        /// <summary>
        /// 得到会员可用积分
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="centNum"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetUserCent(string userId, ref float centNum, ref string rMsg)
        {
            // With CRM off, zero points are returned as success.
            if (!isUsedCrm) { centNum = 0; return true; }

            var crmhy = CrmLib.CrmObj.GetHYCrmObj(_crmConfigInfo);
            CrmLib.Param.VipCardInfo param = new CrmLib.Param.VipCardInfo();
            CrmLib.Result.VipCardInfoResult resp = null;

            // condType 1 looks the member up by the id passed in condValue; no card code or verify
            // code is sent.
            param.condType = 1;
            param.condValue = userId;
            param.cardCodeToCheck = "";
            param.verifyCode = "";

            // The card lookup reports errors through rMsg, which decides below whether ValidCent
            // is read.
            resp = crmhy.GetVipCard(param, ref rMsg);

            // Any CRM error is reported as zero points and still returns true, so callers cannot
            // tell an error from an empty balance.
            if (rMsg == "") centNum = (float)resp.ValidCent;
            else centNum = 0;
            return true;
        }
        /// <summary>
        /// ERP积分抵扣调用CRM积分抵扣
        /// </summary>
        /// <param name="userId">当前会员id</param>
        /// <param name="billid">订单编号</param>
        /// <param name="centNum">扣减的积分数</param>
        /// <param name="jlbh">订单号</param>
        /// <param name="bz">备注</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns></returns>
        public bool PayCwCent(string userId, string billid, int centNum, string jlbh, string bz, ref string rMsg)
        {
            // Point deduction needs CRM on; otherwise it fails with a fixed message.
            if (!isUsedCrm) { rMsg = "不调用crm"; return false; }
            CrmLib.ICrm_Cw crmcw = CrmLib.CrmObj.GetCrmCWObj(_crmConfigInfo);
            // Reads the temporary order items, because points are deducted before the order is
            // finalised.
            DataTable dtitem = baseDAL.GetCrmOrderItem(jlbh, true);
            if (dtitem == null || dtitem.Rows.Count <= 0)
            {
                rMsg = "crm订单数据错误-款台";
                return false;
            }
            // Resets the instance source flag from the first temporary item.
            isZZSystem = (dtitem.Rows[0]["DDLY"].ToString() == Convert.ToInt32(EnumOrderCity.殡葬服务).ToString());
            // The terminal number comes from the first item of the temporary order, and an empty
            // one stops the deduction.
            string posno = isZZSystem ? dtitem.Rows[0]["ZZSKTNO"].ToString() : dtitem.Rows[0]["sktno"].ToString();
            if (string.IsNullOrEmpty(posno))
            {
                rMsg = "crm订单数据错误-款台";
                return false;
            }

            string sktno = posno;

            // The company used is the shared login company; the member id and bill id must be
            // integer strings.
            return crmcw.ReduceCent(int.Parse(userId), _crmConfigInfo.login.company, sktno, int.Parse(billid), centNum, bz, ref rMsg);
        }
        #endregion
        #region 获得crm单促销信息
        public bool SearchArticlePromRule(int userId, int vipType, string storeCode, string fdbh, string deptCode
            , string xsmsp_id, out string msg, out List<CrmLib.Result.CrmPromBillItemDesc> promBillItemList)
        {
            // With CRM off, success is returned with no rules and an empty message.
            if (!isUsedCrm) { msg = ""; promBillItemList = null; return true; }
            bool success = false;
            try
            {
                CrmLib.ICrm_Cw crmcw = CrmLib.CrmObj.GetCrmCWObj(_crmConfigInfo);
                // The product is looked up by id, store code and FDBH to find its CRM code and CRM
                // store id.
                DataTable dtProductInfo = baseDAL.GetCrmProductInfo(xsmsp_id, storeCode, fdbh);
                string xsmspCode = "";
                if (dtProductInfo != null && dtProductInfo.Rows.Count > 0)
                {
                    // When the product is not found, xsmspCode stays empty and the caller's store
                    // code is sent unchanged.
                    xsmspCode = dtProductInfo.Rows[0]["XSMSPCODE"].ToString();
                    // When the product is found, the caller's store code is replaced with the
                    // item's CRM store id before the query.
                    storeCode = dtProductInfo.Rows[0]["CRMMDID"].ToString();
                }
                // fdbh is used only for the lookup above and is not sent to the CRM.
                success = crmcw.SearchArticlePromRule(userId, vipType, storeCode, deptCode, xsmspCode, out msg, out promBillItemList);
            }
            catch (Exception ex) { msg = "获取会员促销规则，引发异常"; promBillItemList = null; _log.Error("SearchArticlePromRule", userId, vipType, storeCode, deptCode, xsmsp_id, ex); }
            // After an exception success is still false, and msg and the rule list have been set
            // in the catch.
            return success;

        }
        #endregion

    }
}
