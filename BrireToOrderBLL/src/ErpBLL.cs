/*
 * Connects the B2C order tables to a per-store ERP web service. The constructor reads on/off
 * switches and fills a static map from a "merchant_store" key to a service address. Each
 * ERP-facing method looks up an address in that map, builds a request from database rows or
 * arguments, and calls BaseErp or SuperMarketErp; ErpCxdBLL serves some product queries. The order
 * lifecycle methods share one pattern: return true early when ERP use is off or the order's stores
 * are not all ERP-linked, then check B2C_DHDERPZT for the prerequisite step and for a step already
 * done. After that they call the ERP and, on success, write the new step row and then the ERP
 * status record. The guards read those same step rows, so submit (step 1) must come before payment
 * (step 2) and payment before shipping (step 4); refunds also need step 1 before they are paid,
 * cancelled or received. The address fields and client fields on the instance are overwritten by
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.SysParam;
using System.Data;
using Erplib;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Business-layer class for ERP traffic. The _log logger used in the catch blocks is not
    /// declared here, so it is inherited from BaseBLL or one of its ancestors.
    /// </summary>
    public class ErpBLL : BaseBLL
    {
        /// <summary>
        /// Created in the constructor. Every database read, step-row insert and ERP status update
        /// in this class goes through this one object.
        /// </summary>
        private ErpOrderDAL baseDAL;
        /// <summary>
        /// Master switch for ERP traffic. It stays false unless a matching config row sets it, so a
        /// database with no such row leaves every lifecycle method and product query returning true
        /// without contacting an ERP.
        /// </summary>
        bool isUsedErp;
        bool isCsUsedErp;
        //Erp基础url
        private string webServiceUrl = "";
        /// <summary>
        /// Holds the address last used for a SuperMarketErp client. Like webServiceUrl, it is
        /// reassigned by each call that takes the supermarket route and keeps no meaning between
        /// calls.
        /// </summary>
        private string cswebServiceUrl = "";
        /// <summary>
        /// A fresh BaseErp is built from webServiceUrl inside each method before it is used, so no
        /// client object carries over from one call to the next.
        /// </summary>
        BaseErp baseErp;
        /// <summary>
        /// Same pattern as baseErp, for merchants whose code appears in CsShInfo.CsShList.
        /// </summary>
        SuperMarketErp csBaseErp;
        /// <summary>
        /// Shared by every ErpBLL instance in the process. Each key is the merchant code, an
        /// underscore and the ERP store id; each value is the service address handed to the client
        /// constructor. For example, merchant "A1" with store "01" is looked up under "A1_01".
        /// </summary>
        static Dictionary<string, string> erpApiInfoDic;


        /// <summary>
        /// Each construction queries the config table, so creating an ErpBLL always costs at least
        /// one database round trip, even when the static address map is already loaded.
        /// </summary>
        public ErpBLL()
        {
            // Must be assigned before GetErpConfig runs, because GetErpConfig reads through this
            // object.
            baseDAL = new ErpOrderDAL();

            GetErpConfig();


        }
        /// <summary>
        /// 获取erp配置
        /// </summary>
        void GetErpConfig()
        {
            // Passes a template object with only LIBID filled in; the returned rows are the
            // switches examined in the loop. A null list would throw in the foreach and abort
            // construction.
            List<B2C_BFCONFIGInfo> bfConfigList = baseDAL.GetObjectList<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo() { LIBID = "9" });

            //1使用erp
            foreach (B2C_BFCONFIGInfo t in bfConfigList)
            {
                // Only rows with LIBID "9" are read. JLBH "904" turns on ERP for ordinary shops
                // and "906" sets isCsUsedErp. Any CUR_VAL other than "1" means off.
                switch (t.JLBH)
                {
                    case ("904"):
                        // Plain assignment, so if several 904 rows come back, the last one in list
                        // order decides the value.
                        isUsedErp = t.CUR_VAL == "1";
                        break;
                    case ("906"):
                        // As with 904, the last 906 row in the list wins; a value such as "0" or
                        // "" sets the flag to false.
                        isCsUsedErp= t.CUR_VAL == "1";
                        break;
                    default:
                        break;
                }
            }

            // The API address map is static and loaded only once per process, by the first
            // instance that finds it empty. Store rows added later are not picked up until
            // restart.
            if (erpApiInfoDic == null || erpApiInfoDic.Count <= 0)
            {
                // Also runs when the map exists but is empty, so an empty store table makes every
                // new instance query the table again.
                erpApiInfoDic = new Dictionary<string, string>();
                // An empty template object asks for every store-mapping row, not a filtered
                // subset.
                List<B2C_MDDYInfo> list = baseDAL.GetObjectList<B2C_MDDYInfo>(new B2C_MDDYInfo());
                foreach (B2C_MDDYInfo t1 in list)
                {
                    
                    // The key is SHDM + "_" + ERPMDID. Add throws on a duplicate pair, which
                    // aborts the constructor. Every lookup below indexes this map directly, so a
                    // missing key throws KeyNotFoundException instead of reaching the
                    // empty-address message.
                    erpApiInfoDic.Add(t1.SHDM + "_" + t1.ERPMDID, t1.ERPAPIINFO);
                    
                }
            }
        }

        /// <summary>
        /// 获取下属机构
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public List<string> GetChildJlbhs(string jlbh)
        {
            // Each row that getjlbhs returns contributes its JLBH column in row order. Duplicate
            // values are kept and nothing is filtered or sorted.
            DataTable dt = baseDAL.getjlbhs(jlbh);
            List<string> lists = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                // Calling ToString on a DBNull cell gives an empty string, so a null JLBH becomes
                // an empty entry rather than an exception.
                lists.Add(row["JLBH"].ToString());
            }
            return lists;
        }


        #region 与erp交互公共处理 

        /// <summary>
        /// Passes the literal table key B2C_DHD to the DAL and returns its number unchanged. No ERP
        /// switch or web call is involved.
        /// </summary>
        public int GetErpOrderNumber()
        {
            return baseDAL.GetBHZT("B2C_DHD");
        }


        /// <summary>
        /// 查询款式码
        /// </summary>
        /// <param name="spcode"></param>
        /// <param name="bmdm"></param>
        /// <param name="sbid"></param>
        /// <param name="shopid"></param>
        /// <param name="shdm"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetKSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            // Both out values are set first, so every return, including the catch path, leaves o
            // null and rMsg assigned.
            o = null;
            rMsg = "";
            try
            {

                SingleKSMInfo kSMInfo = new SingleKSMInfo();
                List<SingleKSMResultInfo> kSMInfoList = new List<SingleKSMResultInfo>();
                // SHDM and ShopId are also the two halves of the address-map key built below, so
                // the query always goes to the endpoint of the same merchant and store it asks
                // about.
                kSMInfo = new SingleKSMInfo()
                {
                    SPCODE = spcode,
                    ShopId = shopid,
                    SBID = sbid,
                    SHDM = shdm,
                    BMDM = bmdm
                };


                // The shared fields webServiceUrl and baseErp are overwritten on every call, so
                // one instance should not be used from several threads at once.
                webServiceUrl = erpApiInfoDic[kSMInfo.SHDM + "_" + kSMInfo.ShopId];
                // Handles a key that is present but maps to a null or empty address. rMsg then
                // names the key, for example 未指定erp服务地址-A1_01 for merchant A1 and store 01.
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + kSMInfo.SHDM + "_" + kSMInfo.ShopId;
                    return false;
                }
                // The client is rebuilt for this call so that it points at the store's own
                // address.
                baseErp = new BaseErp(webServiceUrl);

                // The client writes rMsg, so when the result is nonzero the caller receives the
                // ERP's own message text.
                int result = baseErp.GetKSMInfos(kSMInfo, out kSMInfoList, out rMsg);

                // Zero is the only success code. Any other value returns false and leaves the ERP
                // message in rMsg.
                if (result != 0)
                {
                    return false;
                }
                // An empty list is reported as failure with a fixed not-found message, even though
                // the ERP call itself succeeded.
                if (kSMInfoList == null || kSMInfoList.Count <= 0)
                {
                    rMsg = "查无此款式码-erp";
                    return false;
                }

                // The list is returned typed as object, so a caller has to cast it to
                // List<SingleKSMResultInfo> to read it.
                o = kSMInfoList;
                return true;
            }
            catch (Exception ex)
            {
                // Only spcode is logged. The catch does not set rMsg, so false may arrive with an
                // empty message or with text from an ERP call that completed before the exception.
                _log.Error("查询款式码", ex, new object[] { spcode });
                return false;
            }
        }

        /// <summary>
        /// 查询销售明细码
        /// </summary>
        /// <param name="spcode"></param>
        /// <param name="bmdm"></param>
        /// <param name="sbid"></param>
        /// <param name="shopid"></param>
        /// <param name="shdm"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetXSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            try
            {

                // The request has the same shape as the style-code lookup; only the ERP method
                // called below differs.
                SingleKSMInfo kSMInfo = new SingleKSMInfo();
                List<SingleXSMResultInfo> xSMInfoList = new List<SingleXSMResultInfo>();
                kSMInfo = new SingleKSMInfo()
                {
                    SPCODE = spcode,
                    ShopId = shopid,
                    SBID = sbid,
                    SHDM = shdm,
                    BMDM = bmdm
                };


                webServiceUrl = erpApiInfoDic[kSMInfo.SHDM + "_" + kSMInfo.ShopId];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + kSMInfo.SHDM + "_" + kSMInfo.ShopId;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // Sales-code detail results come back as SingleXSMResultInfo items.
                int result = baseErp.GetXSMInfos(kSMInfo, out xSMInfoList, out rMsg);

                if (result != 0)
                {
                    return false;
                }
                if (xSMInfoList == null || xSMInfoList.Count <= 0)
                {
                    // The not-found text is identical to the one in GetKSMInfos, so rMsg alone
                    // does not show which lookup came back empty.
                    rMsg = "查无此款式码-erp";
                    return false;
                }

                // A caller has to cast o to List<SingleXSMResultInfo> to read it.
                o = xSMInfoList;
                return true;
            }
            catch (Exception ex)
            {
                // Logged under the same label as GetKSMInfos, with spcode as the only data.
                _log.Error("查询款式码", ex, new object[] { spcode });
                return false;
            }
        }

        /// <summary>
        /// 查询销售码
        /// </summary>
        /// <param name="spcode"></param>
        /// <param name="bmdm"></param>
        /// <param name="sbid"></param>
        /// <param name="shopid"></param>
        /// <param name="shdm"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetXSMInfoList(string spcode, string bmdm, string sbid, string shopid, string shdm, out List<DpXsmInfo> o, out string rMsg)
        {
            // Unlike the other lookups, o here is typed as List<DpXsmInfo> rather than object.
            o = null;
            rMsg = "";
            try
            {

                // Uses SingleXSMInfo as the request type, whereas GetXSMInfos sends a
                // SingleKSMInfo for a similar query.
                SingleXSMInfo kSMInfo = new SingleXSMInfo();
                List<SingleXSMResultInfo> xSMInfoList = new List<SingleXSMResultInfo>();
                kSMInfo = new SingleXSMInfo()
                {
                    SPCODE = spcode,
                    ShopId = shopid,
                    SBID = sbid,
                    SHDM = shdm,
                    BMDM = bmdm
                };


                webServiceUrl = erpApiInfoDic[kSMInfo.SHDM + "_" + kSMInfo.ShopId];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + kSMInfo.SHDM + "_" + kSMInfo.ShopId;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // If the ERP returns zero with a null list, the foreach below throws, and the
                // catch turns that into false.
                int result = baseErp.GetXSMInfoList(kSMInfo, out xSMInfoList, out rMsg);

                if (result != 0)
                {
                    return false;
                }

                // Unlike the other lookups, an empty ERP result still returns true here, with an
                // empty list.
                o = new List<DpXsmInfo>();
                // Copies each ERP item field by field into a DpXsmInfo. Exactly nine fields carry
                // over, so a value the ERP adds to its result type does not reach the caller
                // unless it is added here.
                foreach (var item in xSMInfoList)
                {
                    o.Add(new DpXsmInfo()
                    {
                        DEPTID = item.DEPTID,
                        HSMSP_ID = item.HSMSP_ID,
                        KCSL = item.KCSL,
                        KSMSP_ID = item.KSMSP_ID,
                        LSDJ = item.LSDJ,
                        NAME = item.NAME,
                        SX1 = item.SX1,
                        SX2 = item.SX2,
                        XSMSP_ID = item.XSMSP_ID
                    });
                }

                // Reached with o holding one DpXsmInfo per ERP item, in the ERP's order.
                return true;
            }
            catch (Exception ex)
            {
                // o was assigned before the loop, so after an exception inside the loop the caller
                // can see a partly filled list alongside the false result.
                _log.Error("查询销售码", ex, new object[] { spcode });
                return false;
            }
        }

        /// <summary>
        /// 查询商品属性
        /// </summary>
        /// <param name="spcode"></param>
        /// <param name="bmdm"></param>
        /// <param name="sbid"></param>
        /// <param name="shopid"></param>
        /// <param name="shdm"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetSPSXInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            try
            {

                // Attribute queries reuse the style-code request type with the same five fields.
                SingleKSMInfo kSMInfo = new SingleKSMInfo();
                List<SingleSPSXResultInfo> sPSXInfoList = new List<SingleSPSXResultInfo>();
                kSMInfo = new SingleKSMInfo()
                {
                    SPCODE = spcode,
                    ShopId = shopid,
                    SBID = sbid,
                    SHDM = shdm,
                    BMDM = bmdm
                };


                webServiceUrl = erpApiInfoDic[kSMInfo.SHDM + "_" + kSMInfo.ShopId];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + kSMInfo.SHDM + "_" + kSMInfo.ShopId;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // Product-attribute results come back as SingleSPSXResultInfo items.
                int result = baseErp.GetSPSXInfos(kSMInfo, out sPSXInfoList, out rMsg);

                if (result != 0)
                {
                    return false;
                }
                if (sPSXInfoList == null || sPSXInfoList.Count <= 0)
                {
                    // Reports an empty attribute result with the style-code not-found text.
                    rMsg = "查无此款式码-erp";
                    return false;
                }

                // A caller has to cast o to List<SingleSPSXResultInfo>.
                o = sPSXInfoList;
                return true;
            }
            catch (Exception ex)
            {
                // Logged under the style-code label with spcode.
                _log.Error("查询款式码", ex, new object[] { spcode });
                return false;
            }
        }

        /// <summary>
        /// 调价
        /// </summary>
        /// <param name="changeLsdjList"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ChangeSPLSDJ(List<ChangeSPLSDJInfo> changeLsdjList,string MCID, out string rMsg)
        {
            // Only rMsg is an out value; the price changes themselves are not returned or stored
            // locally.
            rMsg = "";
            try
            {
                // Price changes always go to the "_01" store of the given MCID.
                webServiceUrl = erpApiInfoDic[MCID+"_01"];
                // Covers an empty address under the "_01" key; the message repeats that key so the
                // missing entry can be found.
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + MCID + "_01";
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // A new list is built instead of forwarding the caller's items. The MCID argument
                // therefore replaces any MCID on them, and only LSDJ, MCID and XSMSP_ID are sent.
                List<ChangeSPLSDJInfo> list = new List<ChangeSPLSDJInfo>();
                // A null changeLsdjList throws here and ends in the catch as false; an empty list
                // sends an empty change request to the ERP.
                foreach (var item in changeLsdjList)
                {
                    list.Add(new ChangeSPLSDJInfo()
                    {
                        LSDJ = item.LSDJ,
                        MCID = MCID,
                        XSMSP_ID = item.XSMSP_ID
                    });
                }

                // The whole batch goes in one call, so the ERP result covers all price changes
                // together.
                int result = baseErp.ChangeSPLSDJ(list, out rMsg);

                // Success depends only on the ERP return code. No local price or status row is
                // written here.
                if (result != 0)
                {
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                // The log entry carries an empty string as its only data, so it cannot be traced
                // to an MCID or product.
                _log.Error("价格调整", ex, new object[] { "" });
                return false;
            }
        }


        /// <summary>
        /// 配销
        /// </summary>
        /// <param name="SHDM"></param>
        /// <param name="FDBH"></param>
        /// <param name="KSMSP_ID"></param>
        /// <param name="BMDM"></param>
        /// <param name="xsmInfoList"></param>
        /// <returns></returns>
        public bool SaveSPXSM(string SHDM,string FDBH,string KSMSP_ID,string BMDM, List<SPXSMInfo> xsmInfoList, out string rMsg)
        {
            rMsg = "";
            try
            {
                // The key is built from SHDM and FDBH, so FDBH plays the role of the ERP store id
                // in the address map.
                webServiceUrl = erpApiInfoDic[SHDM + "_" + FDBH];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + SHDM + "_" + FDBH;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // The request fields mirror the arguments one to one. KSMSP_ID identifies the
                // style, and the list carries the sales-code entries to save.
                SaveSPXSMInfo saveSPXSM = new SaveSPXSMInfo();
                saveSPXSM.SHDM=SHDM;
                saveSPXSM.FDBH = FDBH;
                saveSPXSM.KSMSP_ID = KSMSP_ID;
                saveSPXSM.BMDM= BMDM;
                saveSPXSM.ListSPXSM = xsmInfoList;


                // The ERP's message ends up in rMsg whether the call succeeds or fails.
                int result = baseErp.SaveSPXSM(saveSPXSM, out rMsg);

                if (result != 0)
                {
                    return false;
                }
                // No step or status row is written for this operation; the ERP result alone
                // decides the outcome.
                return true;

            }
            catch (Exception ex)
            {
                // Logged under the price-change label with no identifying data.
                _log.Error("价格调整", ex, new object[] { "" });
                return false;
            }
        }


        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="OrderInfo"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SrchDPOrder(DPOrderInfo OrderInfo, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            try
            {
                List<DPOrderResultInfo> orderInfoList = new List<DPOrderResultInfo>();

                // The endpoint is taken from the request's own SHDM and ShopId, so the caller
                // decides which store's ERP is queried.
                webServiceUrl = erpApiInfoDic[OrderInfo.SHDM + "_" + OrderInfo.ShopId];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + OrderInfo.SHDM + "_" + OrderInfo.ShopId;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // OrderInfo is passed to the ERP unchanged. The result rows come back as
                // DPOrderResultInfo.
                int result = baseErp.SrchDPOrder(OrderInfo, out orderInfoList, out rMsg);

                if (result != 0)
                {
                    return false;
                }
                if (orderInfoList == null || orderInfoList.Count <= 0)
                {
                    // An empty result is treated as an unknown order, even though the ERP answered
                    // successfully.
                    rMsg = "查无此订单-erp";
                    return false;
                }

                // A caller has to cast o to List<DPOrderResultInfo>.
                o = orderInfoList;
                return true;
            }
            catch (Exception ex)
            {
                // Logs the JLBH from the request.
                _log.Error("查询订单", ex, new object[] { OrderInfo.JLBH });
                return false;
            }
        }

        /// <summary>
        /// 查询订单(销售明细码)
        /// </summary>
        /// <param name="OrderInfo"></param>
        /// <param name="o"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SrchDPOrder_XSM(SrchDPOrder_XSMInfo OrderInfo, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            try
            {
                // Results for this lookup are SrchDPOrder_XSMResultInfo rows rather than
                // DPOrderResultInfo.
                List<SrchDPOrder_XSMResultInfo> orderInfoList = new List<SrchDPOrder_XSMResultInfo>();

                webServiceUrl = erpApiInfoDic[OrderInfo.SHDM + "_" + OrderInfo.ShopId];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + OrderInfo.SHDM + "_" + OrderInfo.ShopId;
                    return false;
                }
                baseErp = new BaseErp(webServiceUrl);

                // Same routing and checks as SrchDPOrder; only the request type and the ERP method
                // differ.
                int result = baseErp.SrchDPOrder_XSM(OrderInfo, out orderInfoList, out rMsg);

                if (result != 0)
                {
                    return false;
                }
                if (orderInfoList == null || orderInfoList.Count <= 0)
                {
                    // Uses the same order not-found text as SrchDPOrder.
                    rMsg = "查无此订单-erp";
                    return false;
                }

                // A caller has to cast o to List<SrchDPOrder_XSMResultInfo>.
                o = orderInfoList;
                return true;
            }
            catch (Exception ex)
            {
                // Logs the request's SPCODE instead of a JLBH.
                _log.Error("查询订单", ex, new object[] { OrderInfo.SPCODE });
                return false;
            }
        }


        /// <summary>
        /// 判断是否可以取消订单 - 是否生成订单 是否 详见注释
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>返回True.则允许，false则拒绝</returns>
        public bool IsCancelErpOrder(string jlbh, out string rMsg)
        {
            //调用 订单erp状态及处理 方法
            rMsg = "";
            // Every exception below, including a missing order header and a duplicate step-1 row,
            // is turned into false by the catch at the end.
            try
            {
                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // When ERP is switched off (config 904) or not every product store in the order is
                // ERP-linked, cancelling is allowed without checking ERP state.
                if (!isUsedErp || !flag)
                {
                    // Orders that skip the ERP need no ERP state to be cancelled, so true is
                    // returned before the order header is loaded.
                    return true;
                }


                // The header is loaded only after the ERP gate, so an order that bypasses the ERP
                // never reaches this read.
                B2C_DHDInfo b2cDhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });


                // STATUS "12" marks a split parent. Its child orders, found by DHDBH with DDLY
                // "0", must each have a step-1 row. The first child without one blocks the cancel.
                // A parent with no children at all is allowed.
                if (b2cDhdInfo.STATUS == "12")//该订单被拆分过，直接获取拆分订单的
                {
                    List<B2C_DHDInfo> b2cDhdInfo2List = baseDAL.GetObjectList<B2C_DHDInfo>(new B2C_DHDInfo() { DHDBH = jlbh, DDLX = "0"/*拆分出来的*/ });
                    // Declared outside the loop and reloaded for each child, so each pass checks
                    // only the current child's step rows.
                    List<B2C_DHDERPZTInfo> b2cDhdErpztList = null;
                    foreach (B2C_DHDInfo b2cDhdInfo2 in b2cDhdInfo2List)
                    {
                        // Step rows are keyed by each child's own JLBH, not by the parent number.
                        b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = b2cDhdInfo2.JLBH });
                        if (b2cDhdErpztList != null && b2cDhdErpztList.Count > 0)//该拆分订单 可能是ERP订单
                        {
                            // SingleOrDefault throws if two step-1 rows exist for the same JLBH.
                            // The outer catch then turns that into a false.
                            if (b2cDhdErpztList.SingleOrDefault(o => o.STEP == 1.ToString()) != null)
                            {
                                // Moves on to the next child. When every child passes, the loop
                                // ends and control falls through to return true.
                                continue;//该订单是ERP订单
                            }
                        }
                        // The message names the parent jlbh, not the child that failed, so with
                        // several children it does not say which one blocked the cancel.
                        rMsg = "erp订单未提交,不能取消订单,单号" + jlbh;
                        return false;//这个拆分订单不是ERP订单(?可能拆分订单不是ERP，而拆分出来的订单可能有ERP订单)
                        //下单时 是订单表 DHDBH为 订单编号DHD
                        //下单时 是订单表 JLBH为新生成的编号
                    }
                    //如果都 没返回。那么就是ERP订单

                }
                else//该订单没拆分过
                {
                    // An unsplit order is checked against its own step rows.
                    List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });
                    // A null b2cDhdInfo is only tested on this branch. On the split branch,
                    // reading STATUS from a null order has already thrown into the catch.
                    if (b2cDhdInfo == null || b2cDhdErpztList == null || b2cDhdErpztList.Count <= 0 || b2cDhdErpztList.SingleOrDefault(o => o.STEP == 1.ToString()) == null)
                    {
                        rMsg = "erp订单未提交,不能取消订单,单号" + jlbh;
                        return false;//可能是非ERP订单。不过上述已判断了。
                    }
                }
                // Reached when every child of a split order has a step-1 row, or when an unsplit
                // order has exactly one.
                return true;//订单中有存在ERP订单中的商品。（不在上述返回false中，则为真）
            }
            catch (Exception ex)
            {
                // Only the exception is logged. rMsg stays empty on this path, so false with an
                // empty message here means an exception occurred.
                _log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 判断是否可以退款 - 是否生成订单 是否 详见注释
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>返回True.则允许，false则拒绝</returns>
        public bool IsRefundErpOrder(string jlbh, out string rMsg)
        {
            // A refund is allowed under exactly the ErpOrderCheck rule: a step-1 row is required,
            // plus a step-2 row when FKFS is "1".
            return ErpOrderCheck(jlbh, out rMsg);
        }


        /// <summary>
        /// 判断某订单是否能执行接下来的指定步骤 --- 正向下单：    发货之前。必须已经支付；   取消订单之前。必须已经下单；    发货不用管。
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCheck(string jlbh, out string rMsg)
        {
            //调用 订单erp状态及处理 方法
            rMsg = "";
            try
            {
                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // The same gate as the lifecycle methods. With ERP off, or any product store not
                // ERP-linked, the check passes without reading any state.
                if (!isUsedErp || !flag)
                {
                    return true;
                }


                // The header and the step rows are read once here and shared by all three checks
                // below.
                B2C_DHDInfo b2cDhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });

                // Every check first needs a step-1 row. The FKFS "1" (online payment) branch
                // additionally needs step 2 (paid). The FKFS "0" branch repeats the step-1 test,
                // so it adds no new condition.
                if (b2cDhdInfo == null || b2cDhdErpztList == null 
                    || b2cDhdErpztList.Count <= 0 
                    || b2cDhdErpztList.SingleOrDefault(o => o.STEP == 1.ToString()) == null)
                {
                    rMsg = "网站订单数据或erp订单未提交,单号" + jlbh;
                    return false;
                }
                // Step 2 is the row that ErpOrderPayment writes after a successful ERP payment.
                // For example, FKFS "1" with rows for steps 1 and 2 passes; with only step 1 it
                // fails with the not-paid message.
                if (b2cDhdInfo.FKFS == "1")//在线支付
                {
                    if (b2cDhdErpztList == null || b2cDhdErpztList.Count <= 0 || b2cDhdErpztList.SingleOrDefault(o => o.STEP == 2.ToString()) == null)
                    {
                        rMsg = "erp订单未支付,单号" + jlbh;
                        return false;
                    }
                }
                if (b2cDhdInfo.FKFS == "0")//货到付款（门店付款）
                {//该部分验证只进行提交验证
                    if (b2cDhdErpztList == null || b2cDhdErpztList.Count <= 0 || b2cDhdErpztList.SingleOrDefault(o => o.STEP == 1.ToString()) == null)
                    {
                        rMsg = "erp订单未提交,单号" + jlbh;
                        return false;
                    }
                }


                // Any FKFS value other than "1" needs only the step-1 row checked above.
                return true;
            }
            catch (Exception ex)
            {
                // Unlike most methods here, this catch sets rMsg to a message naming the order
                // before logging, so the caller always gets some text.
                rMsg = "erp订单,单号" + jlbh;
                _log.Error(rMsg, jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// 发货之前，检查库存  - 不管了。无接口。 该功能在换仓之前已经做过了... ... 
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpGetStock(string jlbh, out string rMsg)
        {
            rMsg = "";
            return true;
        }

        /// <summary>
        /// 获取商品发送详情
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public DataTable GetProductSpxxInfo(string xsmsp_id, string fdbh)
        {
            //传进去有可能为10个字节，先不处理，数据库索引会另里操作的。
            return baseDAL.GetProductSpxxInfo(xsmsp_id, fdbh);
        }


        /// <summary>
        /// 正向订单 erp提交 - 注意事件只允许 添加订单 或 修改后再次提交 所以可能只让修改与添加访问
        /// 只用订单编号。
        /// </summary>
        /// <param name="jlbh">DHDBH</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, bool isUpdate/*是否是重新提交*/, out string rMsg)
        {
            // isUpdate is forwarded to the ERP client unchanged; it does not change the checks or
            // writes in this method.
            rMsg = "";
            // Declared outside the try and set once the merchant code is known; it picks between
            // the two ERP clients.
            bool isNordevanCSMerchant=false;
            try
            {
                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // When the gate returns true, no step row or ERP number is written, so later
                // lifecycle calls for this order also pass through their own gates.
                if (!isUsedErp || !flag)
                {
                    return true;
                }
                //获取订单及订单详情。判断是否存在该
                B2C_DHDInfo b2cDhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });
                // Every order line is loaded. Their SPSL values are summed for the quantity check,
                // and each line later becomes one ERP item.
                List<B2C_DHDITEMInfo> b2cDhdItemList = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                // Requires the header quantity DHSL to equal the sum of the line quantities SPSL.
                // For example, lines of 2 and 3 must match a DHSL of 5, or the submit is refused
                // before any ERP call. decimal.Parse throws on an empty or non-numeric quantity,
                // and that exception lands in the outer catch.
                if (b2cDhdInfo == null || b2cDhdItemList == null || decimal.Parse(b2cDhdInfo.DHSL) != b2cDhdItemList.Sum(o => decimal.Parse(o.SPSL)))
                {
                    // The same text covers a missing header, a null line list and a quantity
                    // mismatch, so rMsg does not say which one failed.
                    rMsg = "订单数据或订单详单错误";
                    return false;
                }
                //获取会员信息
                B2C_HYXXInfo b2cHyxxInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = b2cDhdInfo.DHR });

                // A DHR of "-1" with no member row is treated as a guest order. It gets a
                // placeholder member whose ID, VIPTYPE and CRMHYK_NO are all "-1", so the member
                // check below does not reject it.
                if (b2cHyxxInfo == null && b2cDhdInfo.DHR=="-1")
                {
                    // The placeholder NAME is empty, so the step-1 row written later for a guest
                    // order has an empty CZRMC.
                    b2cHyxxInfo = new B2C_HYXXInfo() { ID="-1",VIPTYPE="-1",CRMHYK_NO="-1",NAME="" };
                }

                // The store record is looked up only from the first order line. This assumes every
                // line of the order belongs to the same SHDM and FDBH, and an order with no lines
                // throws here.
                B2C_MDDYInfo b2cMDDYInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo() { ERPMDID=b2cDhdItemList[0].FDBH, SHDM=b2cDhdItemList[0].SHDM});

                // Runs after the guest substitution, so only a member id other than "-1" with no
                // member row fails here.
                if (b2cHyxxInfo == null )
                {
                    rMsg = "未找到相关会员";
                    return false;
                }
                if (b2cMDDYInfo == null)
                {
                    rMsg = "没有找到相关商户信息或门店信息";
                    return false;
                }
                ErpOrderSubmintInfo erpOrderSubmintInfo = new ErpOrderSubmintInfo()
                {
                    deptCode = b2cDhdItemList[0].ERPBMDM,
                    jlbh = jlbh,
                    merchantCode = b2cDhdItemList[0].SHDM,
                    vipId = b2cDhdInfo.DHR,
                    orderTarget = b2cDhdInfo.DHFS,
                    shopId = b2cDhdItemList[0].FDBH,
                    vipCardNo = b2cHyxxInfo.CRMHYK_NO,
                    vipType = b2cHyxxInfo.VIPTYPE,
                    saler  = b2cDhdInfo.DDLY == SourceType.ShouJi_IPhone.ToInt().ToString() ? b2cMDDYInfo.ZZSKY /*掌择使用指定的导购(填写的导购)*/ : b2cMDDYInfo.SKY/*线上使用门店收款员*/
                };

                // Membership of the merchant code in CsShInfo.CsShList routes the call to
                // SuperMarketErp. Otherwise it goes to BaseErp, and every ERP call below picks its
                // client the same way.
                isNordevanCSMerchant = CsShInfo.CsShList.Contains(erpOrderSubmintInfo.merchantCode);

                // Filled with one entry per order line, in the order the DAL returned the lines.
                erpOrderSubmintInfo.erpOrderItemSubmitInfoList = new List<ErpOrderItemSubmitInfo>();

                DataTable dt = null;
                foreach (B2C_DHDITEMInfo b2cDhdItemInfo in b2cDhdItemList)
                {
                    // The ERP ids come from the first row of the product mapping for this line's
                    // SP_ID and FDBH.
                    dt = baseDAL.GetProductSpxxInfo(b2cDhdItemInfo.SP_ID, b2cDhdItemInfo.FDBH);
                    // A single line without a mapping aborts the whole submit before any ERP call,
                    // so the ERP never receives a partial order.
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        rMsg = "没有找到相关核算商品信息";
                        return false;
                    }
                    // Worked example: ZKJE 30 and HTZKJE 10 give backDiscount 10 and frontDiscount
                    // 20. LSDJ and SPSL are sent as parsed decimals, and INX must parse as an int
                    // or the catch returns false.
                    erpOrderSubmintInfo.erpOrderItemSubmitInfoList.Add(new ErpOrderItemSubmitInfo()
                    {
                        deptCode = b2cDhdItemInfo.ERPBMDM,//部门
                        productAmount = decimal.Parse(b2cDhdItemInfo.LSDJ),//销售金额（指定零售单价格 再算折扣）=指定零售单价*数量
                        productNum = decimal.Parse(b2cDhdItemInfo.SPSL),//商品数量
                        productId /*销售明细Id*/= dt.Rows[0]["erpxsmsp_id"].ToString(),
                        productName = b2cDhdItemInfo.SPNAME,//商品名
                        productCode /*款式码*/= dt.Rows[0]["erpspcode"].ToString(),
                        productRootId/*商品Id*/ = dt.Rows[0]["erpsp_id"].ToString(),
                        backDiscount/*后台折扣*/ = decimal.Parse(b2cDhdItemInfo.HTZKJE),//后台折扣 = 商品的折扣金额 
                        frontDiscount/*前台折扣*/ = decimal.Parse(b2cDhdItemInfo.ZKJE) - decimal.Parse(b2cDhdItemInfo.HTZKJE),//前台折扣 = 商品的折扣金额 - 后台折扣
                        productInx = int.Parse(b2cDhdItemInfo.INX)//itemNo 明细行号
                    });
                }


                // Replaced by the client's out value. Its erpjlbh is the ERP order number stored
                // after the step row is written.
                ErpOrderItemSubmitResultInfo erpOrderSubmintResultInfo = new ErpOrderItemSubmitResultInfo();

                // -1 is only a starting value; each branch below that reaches the ERP replaces it
                // with the client's return code.
                int result = -1;

                if (isNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // On a resubmission isUpdate reaches the ERP as true; the local writes that
                    // follow are the same as for a first submit.
                    result = csBaseErp.ErpOrderSubmit(erpOrderSubmintInfo, isUpdate, out erpOrderSubmintResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    // Same call shape as the supermarket branch, against the ordinary BaseErp
                    // client.
                    result = baseErp.ErpOrderSubmit(erpOrderSubmintInfo, isUpdate, out erpOrderSubmintResultInfo, out rMsg);
                }


                // A nonzero ERP result returns false with the ERP's own rMsg. No step row is
                // written, so the order stays unsubmitted on this side.
                if (result != 0)
                {
                    return false;
                }

                //更新订单的 erpbh
                bool success = false;
                // The step write has its own try so that a failed insert can be logged under a
                // separate label and reported as false.
                try
                {
                    // Step rows in B2C_DHDERPZT record progress. Step 1 is submit, 2 is pay, 3 is
                    // cancel and 4 is ship, or receive for refunds. The checks elsewhere read
                    // these rows, so the STEP values and this write order must stay consistent.
                    success = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo(){JLBH = jlbh,STEP = 1.ToString(),BZ = "下单",FLAG = "1",CZRQ = DateTime.Now.ToString(),CZR = erpOrderSubmintInfo.vipId,CZRMC = b2cHyxxInfo.NAME}, ref rMsg);
                }
                catch (Exception ex)
                {
                    // Logged with jlbh. The ERP side is not rolled back here.
                    _log.Error("erp订单提交 锁定", ex, new object[] { jlbh});
                    success = false;
                }



                // If the step row fails to save, the ERP already holds the order while this side
                // shows no step 1. A retry would then submit again.
                if (!success)
                {
                    return success;
                }
                //订单中订单号，erp生成的订单号
                if (success)
                {
                    // Stores the ERP-side order number with ERPBJ "1" only after step 1 has been
                    // written.
                    success = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo()
                    {
                        ERPBH = erpOrderSubmintResultInfo.erpjlbh,//erp订单编号
                        JLBH = jlbh,
                        ERPBJ = "1"
                    });
                }
                 // True only when the ERP call, the step-1 insert and the ERP-number update all
                 // succeeded.
                 return success;
            }
            catch (Exception ex)
            {
                // The catch does not set rMsg, so it may be empty or hold text from an ERP call
                // that completed before the exception.
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp订单提交（通过一个构造好的erpOrderSubmintInfo提交）
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="erpOrderSubmintInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, ErpOrderSubmintInfo erpOrderSubmintInfo, out string rMsg)
        {
            // This overload takes a caller-built request and does no database reads before calling
            // the ERP.
            rMsg = "";
            try
            {
                // Receives the client's result, but erpjlbh is not stored anywhere by this
                // overload.
                ErpOrderItemSubmitResultInfo erpOrderSubmintResultInfo = new ErpOrderItemSubmitResultInfo();

                int result = -1;

                // Routing uses the request's merchantCode, so the caller's object decides both the
                // client type and the endpoint key.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(erpOrderSubmintInfo.merchantCode);
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // isUpdate is fixed to false, so this path always submits as a first
                    // submission.
                    result = csBaseErp.ErpOrderSubmit(erpOrderSubmintInfo, false, out erpOrderSubmintResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + erpOrderSubmintInfo.merchantCode + "_" + erpOrderSubmintInfo.shopId;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    // Same fixed false flag on the BaseErp path.
                    result = baseErp.ErpOrderSubmit(erpOrderSubmintInfo, false, out erpOrderSubmintResultInfo, out rMsg);
                }



                if (result != 0)
                {
                    return false;
                }
                // Unlike the jlbh-only overload, this one checks neither isUsedErp nor step rows,
                // and records nothing locally on success.
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// 订单提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, out string rMsg)
        {
            // Submits as a first submission, with isUpdate false.
            return ErpOrderSubmit(jlbh, false, out rMsg);
        }

        /// <summary>
        /// 取消订单   -- - 确认
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCancel(string jlbh, out string rMsg)
        {
            rMsg = "";
            try
            {
                // The ERP cancel call takes a list of order numbers; this always sends one.
                List<string> list = new List<string>();
                list.Add(jlbh);

                // Unlike the four-argument overload, this one runs no ERP gate or step check first
                // and records no step 3 on success. The order line is read only to choose the
                // endpoint.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                // Throws into the catch if no order line exists for jlbh.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cDhdItemInfo.SHDM);
                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // The ERP's message arrives in rMsg whatever the result.
                    result = csBaseErp.ErpOrderCancel(list, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpOrderCancel(list, out rMsg);
                }




                if (result != 0)
                {
                    return false;
                }
                // Success here leaves B2C_DHDERPZT and the ERP status record unchanged.
                return true;
            }
            catch (Exception ex)
            {
                // Logged with jlbh; rMsg is left as it was.
                _log.Error("erp订单取消", jlbh, ex);
                return false;
            }
        }


        /// <summary>
        /// 取消订单   -- - 确认
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrid"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCancel(string jlbh,string czrid,string czrName, out string rMsg)
        {
            // The caller-supplied operator id and name are stored on the step-3 row.
            rMsg = "";
            try
            {


                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag)
                {
                    // With ERP off or stores not all ERP-linked, the cancel succeeds without
                    // writing anything.
                    return true;
                }



                // All step rows for the order are loaded; the checks below count STEP values "1"
                // and "3".
                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });
                // Cancelling needs a prior step-1 submit. An existing step-3 row returns true
                // without calling the ERP again, so repeated cancels are idempotent.
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o => o.STEP == 1.ToString()) <= 0)
                {
                    // An order that never reached the ERP cannot be cancelled through it.
                    rMsg = "erp没有生成订单";
                    return false;
                }

                // Example: rows for steps 1 and 3 return true at once, with no ERP call and no new
                // row.
                if (b2cDhdErpztList.Count(o => o.STEP == 3.ToString()) > 0)
                {
                    return true;
                }



                // A single-entry list for the ERP cancel call.
                List<string> list = new List<string>();
                list.Add(jlbh);
                // The ERP endpoint is chosen from whichever order line GetObject returns. A
                // missing line makes the SHDM read throw into the catch.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                // Routing follows the loaded line's SHDM in the same way as the other lifecycle
                // methods.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cDhdItemInfo.SHDM);
                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    result = csBaseErp.ErpOrderCancel(list, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpOrderCancel(list, out rMsg);
                }

                // On ERP failure no step-3 row is written, so calling again retries the cancel.
                if (result != 0)
                {
                    return false;
                }

                //更新订单的 erpbh
                bool success = false;
                try
                {
                    // Step 3 records the cancel, with czrid and czrName as the operator.
                    success = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 3.ToString(), BZ = "取消", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrid, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    // Logs jlbh together with the exception.
                    _log.Error("erp订单取消 锁定", new object[] { jlbh, ex });
                    success = false;
                }

                if (!success)
                {
                    return success;
                }

                if (success)
                {
                    // After a cancel, ERPBJ is set to "3" without touching ERPBH.
                    success = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo() { JLBH = jlbh, ERPBJ = 3.ToString() });
                }
                // True only when the ERP cancel, the step-3 insert and the status update all
                // succeeded.
                return success;

            }
            catch (Exception ex)
            {
                // Logged with jlbh; the catch does not set rMsg.
                _log.Error("erp订单取消", jlbh, ex);
                return false;
            }
        }


        /// <summary>
        /// 付款（线上付款）
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrId"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderPayment(string jlbh, string czrId,string czrName, out string rMsg)
        {
            // The payment request is built entirely from local payment tables, all read by this
            // jlbh.
            rMsg = "";
            try
            {

                // The order is loaded before the ERP-enabled check because its DHDBH is needed for
                // the CRM record fallback.
                B2C_DHDInfo b2c_DHDInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo()
                {
                    JLBH = jlbh
                });



                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag2 = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // With the gate closed, payment succeeds locally without any ERP call or step-2
                // row.
                if (!isUsedErp || !flag2)
                {
                    return true;
                }

                // The CRM row supplies the XFJLID sent to the ERP.
                B2C_DHD_CRMInfo b2c_DHD_CRMInfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo() { JLBH = jlbh });

                // When this order has no CRM row, the row of its DHDBH is used instead, which is
                // the parent or original order.
                if (b2c_DHD_CRMInfo == null)
                {
                    b2c_DHD_CRMInfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo() { JLBH = b2c_DHDInfo.DHDBH });
                }


                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });
                // Payment requires the submit step first.
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o => o.STEP == 1.ToString()) <= 0)
                {
                    rMsg = "erp没有生成订单";
                    return false;
                }

                // An existing step-2 row means payment was already sent, so it returns true
                // without resending.
                if (b2cDhdErpztList.Count(o => o.STEP == 2.ToString()) > 0)
                {
                    return true;
                }



                //会员信息
                B2C_HYXXInfo b2cHyxxInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = b2c_DHDInfo.DHR });

                //收款通订单
                B2C_SKTXSJLInfo b2cSktxsjlInfo = baseDAL.GetObject<B2C_SKTXSJLInfo>(new B2C_SKTXSJLInfo() { JLBH = jlbh });


                // Routing for payment is decided by the SHDM of the B2C_SKTXSJL record. The
                // endpoint below is still taken from the order line's SHDM and FDBH.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cSktxsjlInfo.SHDM);

                // Header fields come from the B2C_SKTXSJL record; the detail lists are filled from
                // their own tables below.
                ErpPaymentInfo erpPaymentInfo = new ErpPaymentInfo();

                erpPaymentInfo.B2C_JLBH = jlbh;
                erpPaymentInfo.SHDM = b2cSktxsjlInfo.SHDM;
                // SKTNO, JZRQ, VIPID, VIPTYPE and SKY come from the payment record, not from the
                // order header or the member row.
                erpPaymentInfo.SKTNO = b2cSktxsjlInfo.SKTNO;
                erpPaymentInfo.JZRQ = b2cSktxsjlInfo.JZRQ;
                // An empty string is sent when neither the order nor its DHDBH has a CRM row.
                erpPaymentInfo.XFJLID = b2c_DHD_CRMInfo == null ? "" : b2c_DHD_CRMInfo.CRMBILLID;
                // For cash on delivery (PayMethod.HuoDaoFuKuan), WRITEXSJL is "0" so no member
                // purchase record is written. Every other payment method sends "1".
                erpPaymentInfo.WRITEXSJL /*会员购买记录*/= b2c_DHDInfo.FKFS == PayMethod.HuoDaoFuKuan.ToIntString() ? "0" : "1";//会员消费记录
                // TYPE "1" marks a forward sale, and the refund path sends "2".
                erpPaymentInfo.TYPE = "1";
                // The card number is the only field taken from the member row; a missing member
                // row throws here into the catch.
                erpPaymentInfo.HYK_NO = b2cHyxxInfo.CRMHYK_NO;
                // JYSJ is set from JZRQ, so both fields carry the same value.
                erpPaymentInfo.JYSJ = b2cSktxsjlInfo.JZRQ;
                // VIPID comes from the payment record, not from the order's DHR.
                erpPaymentInfo.VIPID = b2cSktxsjlInfo.VIPID;
                erpPaymentInfo.VIPTYPE = b2cSktxsjlInfo.VIPTYPE;
                // The cashier sent as SYY is the payment record's SKY.
                erpPaymentInfo.SYY = b2cSktxsjlInfo.SKY;



                // Discount rows are keyed by this order's JLBH. The same list is used again below
                // to set BJ_ZSZ on each sales line.
                List<B2C_SKTXSJLC_ZKInfo> b2cSktxsjlc_zkInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_ZKInfo>(new B2C_SKTXSJLC_ZKInfo() { JLBH = jlbh });

                erpPaymentInfo.XSJLC_ZKlist = new List<xsjlc_zkInfo>();

                // One xsjlc_zkInfo per discount row. ZKJE and ZKL are parsed from strings, so an
                // empty value throws into the catch and no payment is sent.
                foreach (var item in b2cSktxsjlc_zkInfoList)
                {
                    erpPaymentInfo.XSJLC_ZKlist.Add(new xsjlc_zkInfo()
                    {
                        INX = item.INX,//同订单详表的序号
                        ZKJE = decimal.Parse(item.ZKJE),//单笔折扣金额 (不含券的金额，不包含小票让利家的，会员积分，会员折扣 )--另外处理
                        ZKL = decimal.Parse(item.ZKL),//单笔折扣率  = 单笔折扣金额/比如 是非小票让利商品金额（商品销售总价-小票券金额）
                        ZKLX = item.ZKLX,
                        JSLBFAID = item.JSLBFAID,//优惠券的序列号
                        REFNO = item.REFNO,//拿到的优惠券SJ_ID
                        ZKDBH = item.ZKDBH,//活动编号
                        ZKDINX = item.ZKDINX//默认null--该参数来自erp的 PromotionInfo 的rulesNo
                    });
                }

                // Rows linking discounts to goods are copied field for field into GTSP_ZK_GXlist.
                List<B2C_SKTXSJLC_ZK_GXInfo> b2cSktxsjlc_zk_gxInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_ZK_GXInfo>(new B2C_SKTXSJLC_ZK_GXInfo() { JLBH = jlbh });
                erpPaymentInfo.GTSP_ZK_GXlist = new List<GTSP_ZK_GXlist>();
                foreach (var item in b2cSktxsjlc_zk_gxInfoList)
                {
                    erpPaymentInfo.GTSP_ZK_GXlist.Add(new GTSP_ZK_GXlist()
                    {
                        BMDM = item.BMDM,
                        INX = item.INX,
                        SP_ID = item.SP_ID,
                        YZKSL = item.YZKSL
                    });
                }

                // Sales lines and, for merchants in CsShList, deposit lines are appended to this
                // one list.
                erpPaymentInfo.Xsjlclist = new List<XsjlcInfo>();

                // Each stored sales line becomes one XsjlcInfo in the loop below.
                List<B2C_SKTXSJLCInfo> b2cSktxsjlcInfoList = baseDAL.GetObjectList<B2C_SKTXSJLCInfo>(new B2C_SKTXSJLCInfo() { JLBH = jlbh });


                // Reassigned per line from SP_ID, then possibly replaced by the mapped ERP id.
                string sp_id = "";//erp款式码 或 款式码0

                foreach (B2C_SKTXSJLCInfo item in b2cSktxsjlcInfoList)
                {

                    sp_id = item.SP_ID;
                    // Ordinary shops replace SP_ID with the ERP sales-code id mapped from
                    // XSMSP_ID. Supermarkets send SP_ID unchanged. An empty mapping result throws
                    // on Rows[0].
                    if (!IsNordevanCSMerchant)
                    {
                        DataTable dt = baseDAL.GetProduct_ERPXSMSP_ID(item.XSMSP_ID);
                        sp_id = dt.Rows[0]["erpxsmsp_id"].ToString();
                    }


                    // Worked example: MBYH 5 and ZKJE_MB 3 set both MBYH and MBZKJE to 8, and
                    // BJ_MBJ to "1" because 5 > 0. BJ_ZSZ is "1" when any discount row with the
                    // same INX and JLBH has ZKLX "7". FDBH is the payment record's ERPFDBH.
                    erpPaymentInfo.Xsjlclist.Add(new XsjlcInfo()
                    {
                        BMDM = item.BMDM,
                        LSDJ = decimal.Parse(item.LSDJ),
                        FDBH = b2cSktxsjlInfo.ERPFDBH,
                        SP_ID = sp_id,
                        SPCODE = item.BARCODE,
                        INX = item.INX,
                        XSJE = decimal.Parse(item.XSJE),
                        XSSL = decimal.Parse(item.XSSL),
                        YHJE = decimal.Parse(item.YHJE),
                        ZKJE = decimal.Parse(item.ZKJE),//活动和优惠券折扣总单价
                        BJ_MBJ=float.Parse(item.MBYH)>0?"1":"0",
                        BJ_ZSZ = b2cSktxsjlc_zkInfoList.Where(zk => zk.INX == item.INX && zk.JLBH == item.JLBH && zk.ZKLX == "7"/*系统默认折扣为互邀折扣*/).Count() > 0 ? "1" : "0",
                        MBYH = decimal.Parse(item.MBYH)+decimal.Parse(item.ZKJE_MB),//目标优惠额
                        MBZKJE = decimal.Parse(item.ZKJE_MB)+decimal.Parse(item.MBYH),//目标折扣额
                        TICKINX = item.TCKT_INX//定制系列 的小票让利家属性
                    });

                }

                //超市的保证金
                if (IsNordevanCSMerchant)
                {
                    // Supermarket deposit lines are appended as extra sales lines with DBSPBJ "1"
                    // and no INX or discount fields.
                    List<B2C_SKTXSJLC_DBSPInfo> b2cSktxsjlc_dbspInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_DBSPInfo>(new B2C_SKTXSJLC_DBSPInfo() { JLBH = jlbh });

                    // A null deposit list is skipped and an empty one adds nothing.
                    if (b2cSktxsjlc_dbspInfoList != null)
                    {
                        foreach (var item in b2cSktxsjlc_dbspInfoList)
                        {
                            erpPaymentInfo.Xsjlclist.Add(new XsjlcInfo()
                            {
                                DBSPBJ = "1",//0或1
                                FDBH = b2cSktxsjlInfo.ERPFDBH,
                                SP_ID = item.SP_ID,
                                LSDJ = decimal.Parse(item.LSDJ),
                                XSSL = decimal.Parse(item.XSSL),
                                XSJE = decimal.Parse(item.XSJE),
                            });
                        }
                    }
                }


                // One entry per payment-method row of this order.
                erpPaymentInfo.Xsjlmlist = new List<XsjlmInfo>();
                List<B2C_SKTXSJLMInfo> b2cSktxsjlmInfoList = baseDAL.GetObjectList<B2C_SKTXSJLMInfo>(new B2C_SKTXSJLMInfo() { JLBH = jlbh });

                // Each row sends its ERP payment code ERPSKFS together with SKJE and YYJE parsed
                // as decimals.
                foreach (B2C_SKTXSJLMInfo item in b2cSktxsjlmInfoList)
                {
                    erpPaymentInfo.Xsjlmlist.Add(new XsjlmInfo()
                    {
                        SKFS = item.ERPSKFS,
                        SKJE = decimal.Parse(item.SKJE),
                        YYJE = decimal.Parse(item.YYJE),
                    });
                }

                // Sales-staff rows follow the same pattern, one entry per stored row.
                erpPaymentInfo.Xsjltlist = new List<XsjltInfo>();

                List<B2C_SKTXSJLTInfo> b2cSktxsjlTInfoList = baseDAL.GetObjectList<B2C_SKTXSJLTInfo>(new B2C_SKTXSJLTInfo() { JLBH = jlbh });
                foreach (B2C_SKTXSJLTInfo item in b2cSktxsjlTInfoList)
                {
                    erpPaymentInfo.Xsjltlist.Add(new XsjltInfo()
                    {
                        BMDM = item.BMDM,
                        INX = item.TCKT_INX,//同商品详单中的 TICKINX
                        YYY = item.YYY//导购员erp编码。每个商品都统计导购，但掌择只在付款时 记录导购之前商品的导购及导购金额
                    });
                    //还有小票来家的定制中取   TICKER （取店务员id）商品详表中的tickinx(ticket的序列编号)
                }

                // On the forward payment, carriage rows of every TYPE are sent. Shipping filters
                // to TYPE "1" and refund payment to TYPE "0".
                List<ERP_DHDCARRIGEInfo> erpDHDCARRIGEInfoList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo() { JLBH = jlbh });

                // Filled from every carriage row of the order, with JE parsed as a decimal.
                erpPaymentInfo.CARRIAGElist = new List<carriageInfo>();

                foreach (ERP_DHDCARRIGEInfo item in erpDHDCARRIGEInfoList)
                {
                    erpPaymentInfo.CARRIAGElist.Add(new carriageInfo()
                    {
                        BMDM = item.BMDM,
                        DPKJLBH = item.ERPJLBH,
                        GSBH = item.GSBH,
                        GSNAME = item.GSNAME,
                        HSMSP_ID = item.HSMSP_ID,//可实现物流公司的 款式码
                        JE = decimal.Parse(item.JE),
                        TYPE = item.TYPE
                    });
                }


                // The line is read only to build the endpoint key.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                

                // Replaced by the client's return code in whichever branch reaches the ERP.
                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    result = csBaseErp.ErpOrderPayment(erpPaymentInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpOrderPayment(erpPaymentInfo, out rMsg);

                }

                // When the ERP refuses, no step-2 row is written, so a later call rebuilds and
                // resends the whole payment.
                if (result != 0)
                {
                    return false;
                }


                bool isSuccess = false;
                //更新订单的 erpbh
                try
                {
                    // The step-2 row records the payment, with czrId and czrName as the operator.
                    isSuccess = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 2.ToString(), BZ = "付款", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrId, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    // Logs jlbh together with the exception.
                    _log.Error("erp订单付款 锁定", new object[] { jlbh, ex });
                    isSuccess = false;
                }




                if (!isSuccess)
                {
                    return isSuccess;
                }

                if (isSuccess)
                {
                    // ERPBJ becomes "2" and ERPBH is left as written at submit.
                    isSuccess = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo() { JLBH = jlbh, ERPBJ = 2.ToString() });
                }
                return isSuccess;

            }
            catch (Exception ex)
            {
                // Parse failures in any detail list end here as false.
                _log.Error("erp订单付款", jlbh, ex);
                return false;
            }
        }


        /// <summary>
        /// erp订单发货
        /// </summary>
        /// <param name="erpFhInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderFaHuo(ErpFhInfo erpFhInfo, out string rMsg)
        {
            rMsg = "";
            try
            {

                // Only B2C_JLBH of the caller's request is read here, to find an order line for
                // routing; the request is sent as given.
                B2C_DHDITEMInfo b2c_DHDITEMInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo()
                {
                    JLBH = erpFhInfo.B2C_JLBH
                });

                // Routing follows that line's merchant code.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2c_DHDITEMInfo.SHDM);

                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    result = csBaseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }




                if (result != 0)
                {
                    return false;
                }

                // This overload runs no gate or step check and writes no step-4 row; the
                // four-argument overload does all three.
                return true;
            }
            catch (Exception ex)
            {
                // Logged with the request's B2C_JLBH.
                _log.Error("erp订单发货", ex, new object[] { erpFhInfo.B2C_JLBH });
                return false;
            }
        }

        /// <summary>
        /// erp订单发货
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrId"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderFaHuo(string jlbh,string czrId,string czrName,out string rMsg)
        {
            // Operator id and name end up on the step-4 row.
            rMsg = "";
            try
            {

                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag2 = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag2)
                {
                    return true;
                }

                // The step rows decide whether shipping is allowed and whether it has already
                // happened.
                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });

                // Shipping requires step 2 (paid) but does not check step 1 itself. An existing
                // step-4 row returns true without calling the ERP.
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o => o.STEP == 2.ToString()) <= 0)
                {
                    rMsg = "erp没有销售";
                    return false;
                }

                // Example: rows for steps 1, 2 and 4 return true with no ERP call.
                if (b2cDhdErpztList.Count(o => o.STEP == 4.ToString()) > 0)
                {
                    return true;
                }



                // The request carries only the order number and its carriage list.
                ErpFhInfo erpFhInfo = new ErpFhInfo();

                erpFhInfo.B2C_JLBH = jlbh;

                erpFhInfo.CARRIAGElist = new List<carriageInfo>();
                // Only carriage rows of TYPE "1" go with the shipment.
                List<ERP_DHDCARRIGEInfo> erpDHDCARRIGEInfoList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo() { JLBH = jlbh, TYPE = "1"/*1活动*/ });

                // JE is parsed per row; an empty amount throws into the catch.
                foreach (ERP_DHDCARRIGEInfo item in erpDHDCARRIGEInfoList)
                {
                    erpFhInfo.CARRIAGElist.Add(new carriageInfo()
                    {
                        BMDM = item.BMDM,
                        DPKJLBH = item.ERPJLBH,
                        GSBH = item.GSBH,
                        GSNAME = item.GSNAME,
                        HSMSP_ID = item.HSMSP_ID,//可实现物流公司的 款式码
                        JE = decimal.Parse(item.JE),
                        TYPE = item.TYPE
                    });
                }


                // The line is read only for routing.
                B2C_DHDITEMInfo b2c_DHDITEMInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo()
                {
                    JLBH = jlbh
                });

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2c_DHDITEMInfo.SHDM);

                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    result = csBaseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2c_DHDITEMInfo.SHDM + "_" + b2c_DHDITEMInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }




                // ERP failure leaves no step-4 row, so shipping can be retried.
                if (result != 0)
                {
                    return false;
                }


                bool isSuccess = false;
                //更新订单的 erpbh
                try
                {
                    // Step 4 records the shipment.
                    isSuccess = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 4.ToString(), BZ = "发货", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrId, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单发货 锁定", new object[] { jlbh, ex });
                    isSuccess = false;
                }

                if (!isSuccess)
                {
                    return isSuccess;
                }

                //更新订单的 erpbh
                if (isSuccess)
                {
                    // ERPBJ becomes "4".
                    isSuccess = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo() { JLBH = jlbh, ERPBJ = 4.ToString() });
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                // Logged with jlbh.
                _log.Error("erp订单发货", ex, new object[] { jlbh });
                return false;
            }
        }

        /// <summary>
        /// 退单订单提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool ErpRefundOrderSubmit(string jlbh, string czrid, string czrName, out string rMsg)
        {
            // jlbh is the refund order's own number. Its DHDBH points at the original order, whose
            // ERP record is read below.
            rMsg = "";
            try
            {

                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag)
                {
                    // With the gate closed, the refund succeeds without an ERP submit.
                    return true;
                }
                // The header supplies DHDBH, DHSL, DHR, DHFS and DDLY for the refund request.
                B2C_DHDInfo b2cDhdInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo() { JLBH = jlbh });

                // The refund's lines, summed against DHSL below and each sent as one ERP item.
                List<B2C_DHDITEMInfo> b2cDhdItemList = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });



                // The ERP record is looked up by the original order's DHDBH. If the original was
                // never sent to the ERP, the refund is not submitted and true is returned.
                B2C_DHD_ERPInfo b2c_dhd_erpInfo = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo() { JLBH = b2cDhdInfo.DHDBH });

                if (b2c_dhd_erpInfo == null)//不是ERP订单。不用自己处理退单单据。直接过
                {
                    return true;
                }

                // Same quantity rule as the forward submit: DHSL must equal the sum of the lines'
                // SPSL.
                if (b2cDhdInfo == null || b2cDhdItemList == null || decimal.Parse(b2cDhdInfo.DHSL) != b2cDhdItemList.Sum(o => decimal.Parse(o.SPSL)))
                {
                    rMsg = "订单数据或订单详单错误";
                    return false;
                }
                //获取会员信息
                B2C_HYXXInfo b2cHyxxInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = b2cDhdInfo.DHR });
                B2C_MDDYInfo b2cMDDYInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo() { ERPMDID = b2cDhdItemList[0].FDBH, SHDM = b2cDhdItemList[0].SHDM });

                // Unlike the forward submit there is no guest substitution, so a DHR of "-1" with
                // no member row fails here with the store message.
                if (b2cHyxxInfo == null || b2cMDDYInfo == null)
                {
                    rMsg = "没有找到相关商户信息或门店信息";
                    return false;
                }
                // oldErpJLBH is the ERP number stored when the original order was submitted, and
                // oldJLBH is the original B2C number; together they link the refund to the
                // original.
                ErpOrderSubmintInfo erpOrderSubmintInfo = new ErpOrderSubmintInfo()
                {
                    deptCode = b2cDhdItemList[0].ERPBMDM,
                    jlbh = jlbh,
                    merchantCode = b2cDhdItemList[0].SHDM,
                    vipId = b2cDhdInfo.DHR,
                    orderTarget = b2cDhdInfo.DHFS,
                    shopId = b2cDhdItemList[0].FDBH,
                    vipCardNo = b2cHyxxInfo.CRMHYK_NO,
                    vipType = b2cHyxxInfo.VIPTYPE,
                    saler = b2cDhdInfo.DDLY == SourceType.ShouJi_IPhone.ToInt().ToString() ? b2cMDDYInfo.ZZSKY /*掌择使用指定的导购(填写的导购)*/ : b2cMDDYInfo.SKY/*线上使用门店收款员*/,
                    oldErpJLBH=b2c_dhd_erpInfo.ERPBH,//退单才加的属性 原订单ERP订单编号
                    oldJLBH=b2cDhdInfo .DHDBH//DHDBH 原来的记录编号
                };
                // One entry per refund line, built the same way as on the forward submit.
                erpOrderSubmintInfo.erpOrderItemSubmitInfoList = new List<ErpOrderItemSubmitInfo>();

                

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(erpOrderSubmintInfo.merchantCode);

                DataTable dt = null;
                foreach (B2C_DHDITEMInfo b2cDhdItemInfo in b2cDhdItemList)
                {
                    // Mapping lookup per line; any unmapped line aborts before the ERP call.
                    dt = baseDAL.GetProductSpxxInfo(b2cDhdItemInfo.SP_ID, b2cDhdItemInfo.FDBH);
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        rMsg = "没有找到相关核算商品信息";
                        return false;
                    }
                    erpOrderSubmintInfo.erpOrderItemSubmitInfoList.Add(new ErpOrderItemSubmitInfo()
                    {
                        deptCode = b2cDhdItemInfo.ERPBMDM,//部门
                        productAmount = decimal.Parse(b2cDhdItemInfo.LSDJ),//销售金额（指定零售单价格 再算折扣）=指定零售单价*数量
                        productNum = decimal.Parse(b2cDhdItemInfo.SPSL),//商品数量
                        productId /*销售明细Id*/= dt.Rows[0]["erpxsmsp_id"].ToString(),
                        productName = b2cDhdItemInfo.SPNAME,//商品名
                        productCode /*款式码*/= dt.Rows[0]["erpspcode"].ToString(),
                        productRootId/*商品Id*/ = dt.Rows[0]["erpsp_id"].ToString(),
                        backDiscount/*后台折扣*/ = decimal.Parse(b2cDhdItemInfo.HTZKJE),//后台折扣 = 商品的折扣金额 
                        frontDiscount/*前台折扣*/ = decimal.Parse(b2cDhdItemInfo.ZKJE) - decimal.Parse(b2cDhdItemInfo.HTZKJE),//前台折扣 = 商品的折扣金额 - 后台折扣
                        productInx = int.Parse(b2cDhdItemInfo.INX)//itemNo 明细行号
                    });
                }


                ErpOrderItemSubmitResultInfo erpOrderSubmintResultInfo = new ErpOrderItemSubmitResultInfo();

                int result = -1;

                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemList[0].SHDM + "_" + b2cDhdItemList[0].FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemList[0].SHDM + "_" + b2cDhdItemList[0].FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // The refund submit has its own ERP call on both clients.
                    result = csBaseErp.ErpRefundOrderSubmit(erpOrderSubmintInfo, out erpOrderSubmintResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemList[0].SHDM + "_" + b2cDhdItemList[0].FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemList[0].SHDM + "_" + b2cDhdItemList[0].FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);

                    result = baseErp.ErpRefundOrderSubmit(erpOrderSubmintInfo, out erpOrderSubmintResultInfo, out rMsg);
                }



                // ERP failure leaves no step-1 row on the refund.
                if (result != 0)
                {
                    return false;
                }

                //更新订单的 erpbh
                bool success = false;
                try
                {
                    // The refund shares the step numbering with forward orders: 1 is refund
                    // placed, 2 is refund paid, 3 is refund cancelled and 4 is goods received.
                    success = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 1.ToString(), BZ = "退单下单", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrid, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp退单提交 锁定", new object[] { jlbh, ex });
                    success = false;
                }



                if (!success)
                {
                    return success;
                }
                //订单中订单号，erp生成的订单号
                if (success)
                {
                    // Stores the ERP number of the refund itself under the refund's JLBH, with
                    // ERPBJ "1".
                    success = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo()
                    {
                        ERPBH = erpOrderSubmintResultInfo.erpjlbh,//erp订单编号
                        JLBH = jlbh,
                        ERPBJ = 1.ToString()
                    });
                }
                return success;
            }
            catch (Exception ex)
            {
                // Logged with jlbh.
                _log.Error("erp退单提交", ex, new object[] { jlbh });
                return false;
            }
        }


        /// <summary>
        /// erp退单付款
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrid"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderPayment(string jlbh,string czrid,string czrName,out string rMsg)
        {
            // Defaults to the BaseErp route until the payment record's merchant code is checked.
            bool isNordevanCSMerchant = false;
            rMsg = "";
            try
            {

                // Loaded before the gate because DHR and FKFS are read from it further down.
                B2C_DHDInfo b2c_DHDInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo()
                {
                    JLBH = jlbh
                });

                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag2 = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag2)
                {
                    return true;
                }



                // Unlike forward payment, there is no fallback to the parent's CRM row here. A
                // missing row sends an empty XFJLID.
                B2C_DHD_CRMInfo b2c_DHD_CRMInfo = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo() { JLBH = jlbh });

                // Step rows of the refund order, not of the original.
                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o => o.STEP == 1.ToString()) <= 0)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }

                // An existing step 2 returns true without resending the refund payment.
                if (b2cDhdErpztList.Count(o => o.STEP == 2.ToString()) > 0)
                {
                    return true;
                }


                //会员信息
                B2C_HYXXInfo b2cHyxxInfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { ID = b2c_DHDInfo.DHR });

                //收款通订单 - 该表既包含教育，也包含超市
                B2C_SKTXSJLInfo b2cSktxsjlInfo = baseDAL.GetObject<B2C_SKTXSJLInfo>(new B2C_SKTXSJLInfo() { JLBH = jlbh });

                // Routing follows the payment record's SHDM, as in the forward payment.
                isNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cSktxsjlInfo.SHDM);

                ErpPaymentInfo erpPaymentInfo = new ErpPaymentInfo();

                erpPaymentInfo.B2C_JLBH = jlbh;
                erpPaymentInfo.SHDM = b2cSktxsjlInfo.SHDM;
                erpPaymentInfo.SKTNO = b2cSktxsjlInfo.SKTNO;
                erpPaymentInfo.JZRQ = b2cSktxsjlInfo.JZRQ;
                erpPaymentInfo.XFJLID = b2c_DHD_CRMInfo == null ? "" : b2c_DHD_CRMInfo.CRMBILLID;//会员消费记录ID
                // Same WRITEXSJL rule as the forward payment: "0" for cash on delivery, "1"
                // otherwise.
                erpPaymentInfo.WRITEXSJL /*会员购买记录*/= b2c_DHDInfo.FKFS == PayMethod.HuoDaoFuKuan.ToIntString() ? "0" : "1";
                // TYPE "2" marks a refund payment. OLDSKTNO and OLDSKTJLBH point at the original
                // payment record.
                erpPaymentInfo.TYPE = "2";
                erpPaymentInfo.OLDSKTNO = b2cSktxsjlInfo.SKTNO_OLD;//老订单的收款通订单号
                erpPaymentInfo.OLDSKTJLBH = b2cSktxsjlInfo.JLBH_OLD;//老订单的收款通记录编号
                // The member card number comes from the member row; a missing member throws here.
                erpPaymentInfo.HYK_NO = b2cHyxxInfo.CRMHYK_NO;
                erpPaymentInfo.JYSJ = b2cSktxsjlInfo.JZRQ;
                erpPaymentInfo.VIPID = b2cSktxsjlInfo.VIPID;
                erpPaymentInfo.VIPTYPE = b2cSktxsjlInfo.VIPTYPE;
                erpPaymentInfo.SYY = b2cSktxsjlInfo.SKY;


                // Discount rows are read and mapped exactly as in the forward payment.
                List<B2C_SKTXSJLC_ZKInfo> b2cSktxsjlc_zkInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_ZKInfo>(new B2C_SKTXSJLC_ZKInfo() { JLBH = jlbh });

                erpPaymentInfo.XSJLC_ZKlist = new List<xsjlc_zkInfo>();

                foreach (var item in b2cSktxsjlc_zkInfoList)
                {
                    erpPaymentInfo.XSJLC_ZKlist.Add(new xsjlc_zkInfo()
                    {
                        INX = item.INX,//同订单详表的序号
                        ZKJE = decimal.Parse(item.ZKJE),//单笔折扣金额 (不含券的金额，不包含小票让利家的，会员积分，会员折扣 )--另外处理
                        ZKL = decimal.Parse(item.ZKL),//单笔折扣率  = 单笔折扣金额/比如 是非小票让利商品金额（商品销售总价-小票券金额）
                        ZKLX = item.ZKLX,
                        JSLBFAID = item.JSLBFAID,//优惠券的序列号
                        REFNO = item.REFNO,//拿到的优惠券SJ_ID
                        ZKDBH = item.ZKDBH,//活动编号
                        ZKDINX = item.ZKDINX//默认null--该参数来自erp的 PromotionInfo 的rulesNo
                    });
                }

                // Discount-to-goods rows are copied unchanged.
                List<B2C_SKTXSJLC_ZK_GXInfo> b2cSktxsjlc_zk_gxInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_ZK_GXInfo>(new B2C_SKTXSJLC_ZK_GXInfo() { JLBH = jlbh });
                erpPaymentInfo.GTSP_ZK_GXlist = new List<GTSP_ZK_GXlist>();
                foreach (var item in b2cSktxsjlc_zk_gxInfoList)
                {
                    erpPaymentInfo.GTSP_ZK_GXlist.Add(new GTSP_ZK_GXlist()
                    {
                        BMDM = item.BMDM,
                        INX = item.INX,
                        SP_ID = item.SP_ID,
                        YZKSL = item.YZKSL
                    });
                }

                // Sales lines, plus deposit lines for merchants in CsShList.
                erpPaymentInfo.Xsjlclist = new List<XsjlcInfo>();

                List<B2C_SKTXSJLCInfo> b2cSktxsjlcInfoList = baseDAL.GetObjectList<B2C_SKTXSJLCInfo>(new B2C_SKTXSJLCInfo() { JLBH = jlbh });


                string sp_id = "";//erp款式码 或 款式码0

                foreach (B2C_SKTXSJLCInfo item in b2cSktxsjlcInfoList)
                {

                    sp_id = item.SP_ID;
                    // Ordinary shops map XSMSP_ID to the ERP id, as on the forward path.
                    if (!isNordevanCSMerchant)
                    {
                        DataTable dt = baseDAL.GetProduct_ERPXSMSP_ID(item.XSMSP_ID);
                        sp_id = dt.Rows[0]["erpxsmsp_id"].ToString();
                    }


                    // Same field mapping and marker rules as the forward payment, applied to the
                    // refund's lines.
                    erpPaymentInfo.Xsjlclist.Add(new XsjlcInfo()
                    {
                        BMDM = item.BMDM,
                        LSDJ = decimal.Parse(item.LSDJ),
                        FDBH = b2cSktxsjlInfo.ERPFDBH,
                        SP_ID = sp_id,
                        SPCODE = item.BARCODE,
                        INX = item.INX,
                        XSJE = decimal.Parse(item.XSJE),
                        XSSL = decimal.Parse(item.XSSL),
                        YHJE = decimal.Parse(item.YHJE),
                        ZKJE = decimal.Parse(item.ZKJE),//活动和优惠券折扣总单价
                        BJ_MBJ = float.Parse(item.MBYH) > 0 ? "1" : "0",
                        BJ_ZSZ = b2cSktxsjlc_zkInfoList.Where(zk => zk.INX == item.INX && zk.JLBH == item.JLBH && zk.ZKLX == "7"/*系统默认折扣为互邀折扣*/).Count() > 0 ? "1" : "0",
                        MBYH = decimal.Parse(item.MBYH) + decimal.Parse(item.ZKJE_MB),//目标优惠额
                        MBZKJE = decimal.Parse(item.ZKJE_MB) + decimal.Parse(item.MBYH),//目标折扣额
                        TICKINX = item.TCKT_INX//定制系列 的小票让利家属性
                    });

                }

                //超市的保证金
                if (isNordevanCSMerchant)
                {
                    // Deposit rows of the refund are appended the same way as in the forward
                    // payment.
                    List<B2C_SKTXSJLC_DBSPInfo> b2cSktxsjlc_dbspInfoList = baseDAL.GetObjectList<B2C_SKTXSJLC_DBSPInfo>(new B2C_SKTXSJLC_DBSPInfo() { JLBH = jlbh });

                    if (b2cSktxsjlc_dbspInfoList != null)
                    {
                        foreach (var item in b2cSktxsjlc_dbspInfoList)
                        {
                            erpPaymentInfo.Xsjlclist.Add(new XsjlcInfo()
                            {
                                DBSPBJ = "1",//0或1
                                FDBH = b2cSktxsjlInfo.ERPFDBH,
                                SP_ID = item.SP_ID,
                                LSDJ = decimal.Parse(item.LSDJ),
                                XSSL = decimal.Parse(item.XSSL),
                                XSJE = decimal.Parse(item.XSJE),
                            });
                        }
                    }
                }


                erpPaymentInfo.Xsjlmlist = new List<XsjlmInfo>();
                List<B2C_SKTXSJLMInfo> b2cSktxsjlmInfoList = baseDAL.GetObjectList<B2C_SKTXSJLMInfo>(new B2C_SKTXSJLMInfo() { JLBH = jlbh });

                foreach (B2C_SKTXSJLMInfo item in b2cSktxsjlmInfoList)
                {
                    // Amounts are parsed as stored; no sign change is applied here for the refund.
                    erpPaymentInfo.Xsjlmlist.Add(new XsjlmInfo()
                    {
                        SKFS = item.ERPSKFS,
                        SKJE = decimal.Parse(item.SKJE),//单笔实收金额=商品金额*单笔折扣额
                        YYJE = decimal.Parse(item.YYJE)
                    });
                }

                erpPaymentInfo.Xsjltlist = new List<XsjltInfo>();

                List<B2C_SKTXSJLTInfo> b2cSktxsjlTInfoList = baseDAL.GetObjectList<B2C_SKTXSJLTInfo>(new B2C_SKTXSJLTInfo() { JLBH = jlbh });
                foreach (B2C_SKTXSJLTInfo item in b2cSktxsjlTInfoList)
                {
                    erpPaymentInfo.Xsjltlist.Add(new XsjltInfo()
                    {
                        BMDM=item.BMDM,
                        INX = item.TCKT_INX,//同商品详单中的 TICKINX
                        YYY = item.YYY//导购员erp编码。每个商品都统计导购，但掌择只在付款时 记录导购之前商品的导购及导购金额
                    });
                    //还有小票来家的定制中取   TICKER （取店务员id）商品详表中的tickinx(ticket的序列编号)
                }

                // Only carriage rows of TYPE "0" are sent with a refund payment.
                List<ERP_DHDCARRIGEInfo> erpDHDCARRIGEInfoList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo() { JLBH = jlbh, TYPE = "0"/*0为退单*/ });

                // Holds only the TYPE "0" carriage rows selected above.
                erpPaymentInfo.CARRIAGElist = new List<carriageInfo>();

                foreach (ERP_DHDCARRIGEInfo item in erpDHDCARRIGEInfoList)
                {
                    erpPaymentInfo.CARRIAGElist.Add(new carriageInfo()
                    {
                        BMDM = item.BMDM,
                        DPKJLBH = item.ERPJLBH,
                        GSBH = item.GSBH,
                        GSNAME = item.GSNAME,
                        HSMSP_ID = item.HSMSP_ID,//可实现物流公司的 款式码
                        JE = decimal.Parse(item.JE),
                        TYPE = item.TYPE
                    });
                }


                // The line is read only to build the endpoint key.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });


                int result = -1;
                if (isNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // The refund payment has its own ERP call on both clients.
                    result = csBaseErp.ErpRefundOrderPayment(erpPaymentInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    result = baseErp.ErpRefundOrderPayment(erpPaymentInfo, out rMsg);
                }



                // ERP failure leaves no step-2 row on the refund.
                if (result != 0)
                {
                    return false;
                }


                bool isSuccess = false;
                //更新订单的 erpbh
                try
                {
                    // The step-2 row records the refund payment, with czrid and czrName as the
                    // operator.
                    isSuccess = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 2.ToString(), BZ = "退款付款", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrid, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单付款 锁定", new object[] { jlbh, ex });
                    isSuccess = false;
                }


                if (!isSuccess)
                {
                    return isSuccess;
                }

                //更新订单的 erpbh
                if (isSuccess)
                {
                    // ERPBJ becomes "2" on the refund's ERP record.
                    isSuccess = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo()
                    {
                        JLBH = jlbh,
                        ERPBJ = 2.ToString()
                    });
                }
                return isSuccess;

            }
            catch (Exception ex)
            {
                // Logged with jlbh.
                _log.Error("erp退单付款", jlbh, ex);
                return false;
            }
        }


        /// <summary>
        /// 退单订单取消
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrid"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderCancel(string jlbh,string czrid,string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag)
                {
                    // With the gate closed, cancelling a refund succeeds locally.
                    return true;
                }

                List<B2C_DHDERPZTInfo> b2cDhdErpztList =baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });
                // A refund must have been submitted, with a step-1 row, before it can be
                // cancelled.
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o=>o.STEP==1.ToString()) <= 0)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }

                // An existing step 3 returns true without calling the ERP again.
                if (b2cDhdErpztList.Count(o => o.STEP == 3.ToString()) > 0)
                {
                    return true;
                }


                List<string> list = new List<string>();
                list.Add(jlbh);
                // The line is read only for routing.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cDhdItemInfo.SHDM);
                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    // Refund cancellation uses the same ERP cancel call as orders, keyed by this
                    // refund's JLBH.
                    result = csBaseErp.ErpOrderCancel(list, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    // Same single-entry cancel list as the supermarket branch.
                    result = baseErp.ErpOrderCancel(list, out rMsg);
                }




                // ERP failure leaves no step-3 row on the refund.
                if (result != 0)
                {
                    return false;
                }

                
                //更新订单的 erpbh
                bool success = false;
                try
                {
                    // Step 3 records the refund cancel.
                    success = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 3.ToString(), BZ = "退单取消", FLAG = "1", CZRQ = DateTime.Now.ToString() , CZR = czrid, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单取消 锁定", new object[] { jlbh, ex });
                    success = false;
                }

                if (!success)
                {
                    return success;
                }

                if (success)
                {
                    // ERPBJ becomes "3".
                    success = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo() { JLBH = jlbh, ERPBJ = 3.ToString() });
                }
                return success;
            }
            catch (Exception ex)
            {
                // Logged with jlbh.
                _log.Error("erp退单取消", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp退货收货
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="czrId"></param>
        /// <param name="czrName"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderShouHuo(string jlbh,string czrId,string czrName,out string rMsg)
        {
            rMsg = "";
            try
            {
                //获取订单所有商品门店 是否全部 是erp对接的
                bool flag = baseDAL.OrderProductIsUserdErp(jlbh, false);
                if (!isUsedErp || !flag)
                {
                    // With the gate closed, receiving succeeds locally.
                    return true;
                }


                List<B2C_DHDERPZTInfo> b2cDhdErpztList = baseDAL.GetObjectList<B2C_DHDERPZTInfo>(new B2C_DHDERPZTInfo() { JLBH = jlbh });

                // Receiving a return requires only a step-1 refund row, not payment.
                if (b2cDhdErpztList == null || b2cDhdErpztList.Count(o => o.STEP == 1.ToString()) <= 0)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }


                // An existing step 4 returns true without repeating the ERP call.
                if (b2cDhdErpztList.Count(o => o.STEP == 4.ToString()) > 0)
                {
                    return true;
                }


                //退单 无须传carriagelist。


                ErpFhInfo erpFhInfo = new ErpFhInfo();

                // The request carries only the refund's number and the empty carriage list.
                erpFhInfo.B2C_JLBH = jlbh;

                // A refund receipt sends an empty carriage list and reuses the shipping call.
                erpFhInfo.CARRIAGElist = new List<carriageInfo>();

                // The line is read only for routing.
                B2C_DHDITEMInfo b2cDhdItemInfo = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { JLBH = jlbh });

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(b2cDhdItemInfo.SHDM);

                int result = -1;
                if (IsNordevanCSMerchant)
                {
                    cswebServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(cswebServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    csBaseErp = new SuperMarketErp(cswebServiceUrl);
                    result = csBaseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + b2cDhdItemInfo.SHDM + "_" + b2cDhdItemInfo.FDBH;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    // Same shipping call used for ordinary shops.
                    result = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                }



                // ERP failure leaves no step-4 row.
                if (result != 0)
                {
                    return false;
                }

                //更新订单的 erpbh
                bool success = false;
                try
                {
                    // Step 4 records that the returned goods were received.
                    success = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo() { JLBH = jlbh, STEP = 4.ToString(), BZ = "退单收货", FLAG = "1", CZRQ = DateTime.Now.ToString(), CZR = czrId, CZRMC = czrName }, ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单发货 锁定", new object[] { jlbh, ex });
                    success = false;
                }

                if (!success)
                {
                    return success;
                }

                //更新订单的 erpbh
                if (success)
                {
                    // ERPBJ becomes "4" on the refund.
                    success = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo() { JLBH = jlbh, ERPBJ = 4.ToString() });
                }
                return success;
            }
            catch (Exception ex)
            {
                // Logged with jlbh.
                _log.Error("erp退货收货", jlbh, ex);
                return false;
            }
        }

        #endregion


        /// <summary>
        /// 获取erp信息（批量） 固定加价购 换购 促销 不加   1.获取erp编码
        /// </summary>
        /// <returns></returns>
        public DataTable GetErpProductErpParamList(List<string> spidList, List<string> fdbhList)
        {
            // A direct DAL pass-through; the ERP switch is not checked.
            return baseDAL.GetErpProductErpParamList(spidList, fdbhList);
        }


        /// <summary>
        /// 批量获取获取erp的信息（可能是几百个商品一起）。性能可能比较低。 但不能超过表达式过长
        /// </summary>
        /// <param name="productErpInfoList"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetErpProductInfo(List<PromotionProductErpInfo> productErpInfoList, out List<ProductInfo> productInfoList, out string rMsg)
        {
            rMsg = "";
            productInfoList = null;

            // When ERP is off, it returns true with a null productInfoList, so callers must handle
            // null.
            if (!isUsedErp)
            {
                return true;
            }
            // Checked after the switch, so with ERP off even a null or empty list returns true.
            if (productErpInfoList == null || productErpInfoList.Count == 0)
            {
                rMsg = "未找到商品信息";
                return false;
            }


            // Reused for each per-item call in the ordinary-shop branch.
            ProductInfo productInfo = null;

            // The whole batch is routed by the first item's SHDM and, for ordinary shops, by the
            // first item's FDBH endpoint, so all items are expected to share a merchant and store.
            bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(productErpInfoList[0].SHDM);
            int result = -1;
            if (IsNordevanCSMerchant)
            {
                // Items for merchants in CsShList go to ErpCxdBLL in one batch instead of one call
                // each.
                List<ConProductInfo> productList = new List<ConProductInfo>();

                for (int i = 0; i < productErpInfoList.Count; i++)
                {
                    productList.Add(new ConProductInfo()
                    {
                        deptCode = productErpInfoList[i].BMDM,
                        merchantCode = productErpInfoList[i].SHDM,
                        productId = productErpInfoList[i].ERPSP_ID,//根据 erpsp_id获取满足条件的 一组数据。
                        shopId = productErpInfoList[i].FDBH,
                        barCode = productErpInfoList[i].BARCODE//超市才使用
                    });
                }
                ErpCxdBLL erpCxdBLL = new ErpCxdBLL();

                // The batch result is written straight into productInfoList, and rMsg comes from
                // ErpCxdBLL.
                erpCxdBLL.GetErpProductInfoList(productList, out productInfoList, out rMsg);
                //因为促销ERP将(lot set id)设为SP_ID。那么有可能不只一个SP_ID。那么就相当于多个。那么就得构建 XSMSP_ID一列。那相当于B2C每个都是lotsetid

                //  SET_id  --但是 这里的productInfoList 只有多个lv.Id，lv.Id就是 促销的活动商品表 的SP_ID一样，而SET_id却不同
                //一个产品 在 一个店中 只有一个商品

                //解决办法。按指定活动传过来的lv.Id，强行为lv.Id


                if (productInfoList != null && productInfoList.Count != 0)
                {
                    #region productInfoList
                    string tempErpsp_ip = string.Empty;
                    string tempFdbh = string.Empty;
                    for (int j = 0; j < productInfoList.Count; j++)
                    {
                        // Id and ShopId are compared as strings against each item's ERPSP_ID and
                        // FDBH.
                        tempErpsp_ip = productInfoList[j].Id.ToString();
                        tempFdbh = productInfoList[j].ShopId.ToString();
                        // Results are matched back by ERP product id and store. A matched row's Id
                        // is replaced with the B2C XSMSP_ID, and unmatched rows keep the ERP id.
                        PromotionProductErpInfo promotionProductErpInfo = productErpInfoList.Find(o => o.ERPSP_ID == tempErpsp_ip && o.FDBH == tempFdbh);
                        // Example: a result with Id 123 and ShopId "01" matches the item with
                        // ERPSP_ID "123" and FDBH "01", and its Id becomes that item's XSMSP_ID
                        // parsed as an int. Find takes the first match.
                        if (promotionProductErpInfo != null)
                            productInfoList[j].Id = int.Parse(promotionProductErpInfo.XSMSP_ID);
                    }
                    #endregion
                }

            }
            else
            {
                webServiceUrl = erpApiInfoDic[productErpInfoList[0].SHDM + "_" + productErpInfoList[0].FDBH];
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-" + productErpInfoList[0].SHDM + "_" + productErpInfoList[0].FDBH;
                    return false;
                }
                // One client serves every per-item call in the batch.
                baseErp = new BaseErp(webServiceUrl);

                // One ERP request per item, so a batch of 300 items makes 300 calls in sequence.
                for (int i = 0; i < productErpInfoList.Count; i++)
                {
                    ConProductInfo productInfo2 = new ConProductInfo()
                    {
                        deptCode = productErpInfoList[i].BMDM,
                        merchantCode = productErpInfoList[i].SHDM,
                        productId = productErpInfoList[i].ERPSP_ID,//根据 erpsp_id获取满足条件的 一组数据。
                        shopId = productErpInfoList[i].FDBH,
                        barCode = productErpInfoList[i].BARCODE//超市才使用
                    };

                    productInfo = null;
                    //已经变成电商商品id
                    result = baseErp.GetErpProductInfo(productInfo2, out productInfo, out rMsg);

                    // Failed or empty per-item lookups are skipped silently. The method still
                    // returns true, and the list stays null if every lookup fails.
                    if (result == 0 && productInfo != null)
                    {
                        // The Id is overwritten with the caller's XSMSP_ID because the id the ERP
                        // returns is not used. int.Parse throws if XSMSP_ID is not numeric, and no
                        // catch surrounds this loop.
                        productInfo.Id = int.Parse(productErpInfoList[i].XSMSP_ID);//erp返回的可能会是错的
                        if (productInfoList == null)
                        {
                            productInfoList = new List<ProductInfo>();
                        }
                        productInfoList.Add(productInfo);
                    }

                }
            }



            // rMsg holds whatever the last ERP call reported, even when true is returned.
            return true;
        }


        /// <summary>
        /// 获取erp的信息 指定当前商品内容详情。
        /// </summary>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpGetProductDisIndexOf(PromotionProductErpInfo productErpInfo, out ProductDisResultInfo productDisResultInfo, out string rMsg)
        {
            rMsg = "";
            productDisResultInfo = null;
            // With ERP off, true comes back together with a null result.
            if (!isUsedErp)
            {
                return true;
            }


            try
            {
                // A null argument is reported with the product-not-found message.
                if (productErpInfo == null)
                {
                    rMsg = "未找到商品信息";
                    return false;
                }

                // No price or member type is sent, unlike the Dis2 and DisAndDis variants.
                ProductDisInfo productDisInfo = new ProductDisInfo()
                {
                    deptCode = productErpInfo.BMDM,
                    merchantCode = productErpInfo.SHDM,
                    productId = productErpInfo.ERPSP_ID,//根据 erpsp_id获取满足条件的 一组数据。
                    shopId = productErpInfo.FDBH
                };

                // Routing follows the product's merchant code.
                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(productErpInfo.SHDM);

                int result = -1;

                if (IsNordevanCSMerchant)
                {
                    //超市和主题卧室用一套erp方法--需要存一个erp编码
                    ErpCxdBLL erpCxdBLL = new ErpCxdBLL();
                    // Supermarket discounts are read through ErpCxdBLL rather than a per-store
                    // endpoint from the address map.
                    result = erpCxdBLL.GetErpProductDis(productDisInfo, out productDisResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[productDisInfo.merchantCode + "_" + productDisInfo.shopId];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + productDisInfo.merchantCode + "_" + productDisInfo.shopId;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    //已经变成电商商品id
                    result = baseErp.GetErpProductDis(productDisInfo, out productDisResultInfo, out rMsg);
                }



                // A nonzero code returns false, with the ERP's or ErpCxdBLL's message in rMsg.
                if (result != 0)
                {
                    return false;
                }
                if (productDisResultInfo != null) //因为传给erp参数 对应了 SP_ID。
                {
                    // The caller's XSMSP_ID replaces the productId the ERP returns, so results key
                    // by the B2C id.
                    productDisResultInfo.productId = productErpInfo.XSMSP_ID;//保证从erp获取到的信息与决定此次erp的XSMSP_ID一致
                }
                return true;
            }
            catch (Exception ex)
            {
                // Here the exception message is copied into rMsg, unlike the order methods.
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productErpInfo.XSMSP_ID, ex);
                return false;
            }


        }


        /// <summary>
        /// 获取erp的信息 指定当前商品内容详情。
        /// </summary>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpGetProductDis2(PromotionProductErpInfo productErpInfo, out ProductDis2ResultInfo productDis2ResultInfo,out string erphsmsp_id, out string rMsg)
        {
            rMsg = "";
            // Stays empty unless the ERP returns a result.
            erphsmsp_id = "";
            productDis2ResultInfo = null;
            if (!isUsedErp)
            {
                return true;
            }


            try
            {
                if (productErpInfo == null)
                {
                    rMsg = "未找到商品信息";
                    return false;
                }

                // Also sends the product's PRICE as productPrice.
                ProductDisInfo productDisInfo = new ProductDisInfo()
                {
                    deptCode = productErpInfo.BMDM,
                    merchantCode = productErpInfo.SHDM,
                    productId = productErpInfo.ERPSP_ID,//根据 erpsp_id获取满足条件的 一组数据。
                    shopId = productErpInfo.FDBH,
                    productPrice=productErpInfo.PRICE
                };

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(productErpInfo.SHDM);

                int result = -1;

                if (IsNordevanCSMerchant)
                {
                    //超市和主题卧室用一套erp方法--需要存一个erp编码
                    ErpCxdBLL erpCxdBLL = new ErpCxdBLL();
                    // Supermarket route, through ErpCxdBLL rather than the address map.
                    result = erpCxdBLL.GetErpProductDis2(productDisInfo, out productDis2ResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[productDisInfo.merchantCode + "_" + productDisInfo.shopId];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + productDisInfo.merchantCode + "_" + productDisInfo.shopId;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    //已经变成电商商品id
                    result = baseErp.GetErpProductDis2(productDisInfo, out productDis2ResultInfo, out rMsg);
                }



                if (result != 0)
                {
                    return false;
                }
                // When the result is null, true is still returned with an empty erphsmsp_id.
                if (productDis2ResultInfo != null) //因为传给erp参数 对应了 SP_ID。
                {
                    // The ERP's own productId is kept in erphsmsp_id and hsmProductId before being
                    // replaced with the B2C XSMSP_ID.
                    erphsmsp_id = productDis2ResultInfo.productId;
                    productDis2ResultInfo.hsmProductId = erphsmsp_id;

                    // After this assignment, productId holds the B2C id and hsmProductId holds the
                    // ERP id.
                    productDis2ResultInfo.productId = productErpInfo.XSMSP_ID;//保证从erp获取到的信息与决定此次erp的XSMSP_ID一致
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception message is copied into rMsg.
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productErpInfo.XSMSP_ID, ex);
                return false;
            }


        }

        /// <summary>
        /// 获取erp的信息 指定当前商品内容详情。
        /// </summary>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpGetProductDisAndDis(PromotionProductErpInfo productErpInfo, out ProductDisAndDisResultInfo productDisAndDisResultInfo, out string rMsg)
        {
            rMsg = "";
            productDisAndDisResultInfo = null;
            if (!isUsedErp)
            {
                return true;
            }


            try
            {
                if (productErpInfo == null)
                {
                    rMsg = "未找到商品信息";
                    return false;
                }

                // Also sends the member type HYKTYP as VipType.
                ProductDisAndDisInfo productDisInfo = new ProductDisAndDisInfo()
                {
                    deptCode = productErpInfo.BMDM,
                    merchantCode = productErpInfo.SHDM,
                    productId = productErpInfo.ERPSP_ID,//根据 erpsp_id获取满足条件的 一组数据。
                    shopId = productErpInfo.FDBH,
                    VipType = productErpInfo.HYKTYP                    
                };

                bool IsNordevanCSMerchant = CsShInfo.CsShList.Contains(productErpInfo.SHDM);

                int result = -1;

                if (IsNordevanCSMerchant)
                {
                    //超市和主题卧室用一套erp方法--需要存一个erp编码
                    ErpCxdBLL erpCxdBLL = new ErpCxdBLL();
                    // Supermarket route, through ErpCxdBLL.
                    result = erpCxdBLL.GetErpProductDisAndDis(productDisInfo, out productDisAndDisResultInfo, out rMsg);
                }
                else
                {
                    webServiceUrl = erpApiInfoDic[productDisInfo.merchantCode + "_" + productDisInfo.shopId];
                    if (string.IsNullOrEmpty(webServiceUrl))
                    {
                        rMsg = "未指定erp服务地址-" + productDisInfo.merchantCode + "_" + productDisInfo.shopId;
                        return false;
                    }
                    baseErp = new BaseErp(webServiceUrl);
                    //已经变成电商商品id
                    result = baseErp.GetErpProductDisAndDis(productDisInfo, out productDisAndDisResultInfo, out rMsg);
                }



                if (result != 0)
                {
                    return false;
                }
                if (productDisAndDisResultInfo != null) //因为传给erp参数 对应了 SP_ID。
                {
                    // Only productId is replaced; unlike Dis2, the ERP's own id is not kept.
                    productDisAndDisResultInfo.productId = productErpInfo.XSMSP_ID;//保证从erp获取到的信息与决定此次erp的XSMSP_ID一致
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception message is copied into rMsg.
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productErpInfo.XSMSP_ID, ex);
                return false;
            }


        }


    }
}
