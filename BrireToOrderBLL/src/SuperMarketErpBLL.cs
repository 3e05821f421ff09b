/*
 * Connects e-commerce orders and refunds to a supermarket ERP web service through a SuperMarketErp
 * client, and records in the database which ERP stage each order has reached. The constructor
 * reads the ERP on/off switch and the service address from configuration. The methods then share
 * those two values, the data-access object and the client built from the address. Most order and
 * refund methods follow one path: return success when ERP is off globally or for the order, fail
 * when no address is set, build a request from database rows, call the client, then write a step
 * row through ErpOrderHandle and the new stage through ErpOrderInfo. The stage value ERPBJ links
 * the steps: both four-argument cancels require SUBMIT, and payment and shipping return early when
 * the order is already at their stage.
 */
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using Erplib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using bf.ResultModel;
using Microsoft.SqlServer.Server;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Business layer that sits between the order tables (through ErpOrderDAL) and the ERP client
    /// (SuperMarketErp). Each public ERP method returns a bool and reports its reason through the
    /// out string rMsg. Exceptions inside the try blocks are logged and turned into false rather
    /// than rethrown, so callers must check the return value.
    /// </summary>
    public class SuperMarketErpBLL : BaseBLL
    {
        /// <summary>
        /// Data-access object used for configuration, order, item, payment and stage records. It is
        /// created first in the constructor because GetErpConfig reads through it.
        /// </summary>
        private ErpOrderDAL baseDAL;
        /// <summary>
        /// ERP service address read from configuration. It stays "" when no matching config row
        /// exists, and then every method that checks it fails with the "-905" message.
        /// </summary>
        private string webServiceUrl = "";
        /// <summary>
        /// Global ERP switch. It is true only when the matching config row holds exactly "1". When
        /// it is false, the order methods and discount lookups return true without contacting the
        /// ERP.
        /// </summary>
        private bool isUsedErp;
        /// <summary>
        /// ERP web-service client. It is built once in the constructor with whatever address was
        /// read at that moment.
        /// </summary>
        private SuperMarketErp baseErp;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SuperMarketErpBLL()
        {
            // The DAL must exist before GetErpConfig runs, and GetErpConfig must run before the
            // client is built. The client receives webServiceUrl by value here, so reading the
            // configuration later would leave the client holding "".
            baseDAL = new ErpOrderDAL();
            GetErpConfig();
            baseErp = new SuperMarketErp(webServiceUrl);
        }
        /// <summary>
        /// 获取erp配置
        /// </summary>
        private void GetErpConfig()
        {
            // Loads all configuration rows in library "9" and picks out the two entries this class
            // needs by their JLBH code. If the same code appears on several rows, the last row
            // returned wins.
            var erpConfigs = baseDAL.GetObjectList<B2C_BFCONFIGInfo>(new B2C_BFCONFIGInfo { LIBID = "9" });
            foreach (var erpConfig in erpConfigs)
            {
                switch (erpConfig.JLBH)
                {
                    case "906":
                        // Any value other than the exact string "1" (for example "0", " 1" or
                        // null) leaves ERP disabled.
                        isUsedErp = erpConfig.CUR_VAL == "1";
                        break;
                    case "907":
                        // The address is used as stored, with no trimming or validation. An empty
                        // value is caught later by each method's IsNullOrEmpty check.
                        webServiceUrl = erpConfig.CUR_VAL;
                        break;
                }
            }
        }

        /// <summary>
        /// 获取子单据编号
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public List<string> GetChildJlbhs(string jlbh)
        {
            // Collects the JLBH column of every row the DAL returns for the given order number, as
            // strings and in row order. An empty table gives an empty list.
            var childJlbhsDt = baseDAL.getjlbhs(jlbh);
            var childJlbhs = new List<string>();
            foreach (DataRow childJlbhsWithAll in childJlbhsDt.Rows)
            {
                childJlbhs.Add(childJlbhsWithAll["JLBH"].ToString());
            }

            return childJlbhs;
        }

        /// <summary>
        /// 获取电商订单提交状态为1的订单数目
        /// </summary>
        /// <returns></returns>
        public int GetErpOrderNumber()
        {
            // Passes the order table name "B2C_DHD" to the DAL and returns its count unchanged.
            return baseDAL.GetBHZT("B2C_DHD");
        }

        /// <summary>
        /// 查询抬头码主数据
        /// </summary>
        /// <param name="spcode">商品编码</param>
        /// <param name="bmdm">部门代码</param>
        /// <param name="sbid">设备SBID</param>
        /// <param name="shopid">门店ID</param>
        /// <param name="shdm">商户代码</param>
        /// <param name="o">抬头码主数据信息</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool GetKSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
        }

        /// <summary>
        /// 查询小数码主数据
        /// </summary>
        /// <param name="spcode">商品编码</param>
        /// <param name="o">小数码主数据信息</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool GetXSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
        }
        /// <summary>
        /// 根据商品编码查询具体小数码
        /// </summary>
        /// <param name="spcode">商品编码</param>
        /// <param name="bmdm">部门代码</param>
        /// <param name="sbid">设备SBID</param>
        /// <param name="shopid">门店ID</param>
        /// <param name="shdm">商户代码</param>
        /// <param name="o">小数码列表</param>
        /// <param name="rMsg">输出信息</param>
        /// <returns>是否成功</returns>
        public bool GetXSMInfoList(string spcode, string bmdm, string sbid, string shopid, string shdm, out List<DpXsmInfo> o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
        }
        /// <summary>
        /// 查询商品属性信息
        /// </summary>
        /// <param name="spcode">商品编码</param>
        /// <param name="bmdm">部门代码</param>
        /// <param name="sbid">设备SBID</param>
        /// <param name="shopid">门店ID</param>
        /// <param name="shdm">商户代码</param>
        /// <param name="o">商品属性信息</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool GetSPSXInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
        }

        /// <summary>
        /// 更新商品价格
        /// </summary>
        /// <param name="changeLsdjList"></param>
        /// <param name="MCID"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ChangeSPLSDJ(List<ChangeSPLSDJInfo> changeLsdjList, string MCID, out string rMsg)
        {
            rMsg = "";
            return false;
        }

        ///<summary>
        ///保存商品小数码主数据
        ///</summary>
        ///<param name="SHDM">商户代码</param>
        ///<param name="FDBH">分店编号</param>
        ///<param name="KSMSP_ID">商品ID</param>
        ///<param name="BMDM">部门代码</param>
        ///<param name="xsmInfoList">小数码主数据列表</param>
        ///<param name="rMsg">输出日志</param>
        ///<returns>是否成功</returns>
        public bool SaveSPXSM(string SHDM, string FDBH, string KSMSP_ID, string BMDM, List<SPXSMInfo> xsmInfoList, out string rMsg)
        {
            rMsg = "";
            return false;
        }
        ///<summary>
        ///根据物理小票号，查询商品信息
        ///</summary>
        ///<param name="OrderInfo">查询信息体</param>
        ///<param name="o">商品信息数据</param>
        ///<param name="rMsg">输出日志</param>
        ///<returns>是否成功</returns>
        public bool SrchDPOrder(DPOrderInfo OrderInfo, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
        }

        ///<summary>
        ///根据物理小票号，查询商品信息
        ///</summary>
        ///<param name="OrderInfo">小票号信息</param>
        ///<param name="o">商品信息数据</param>
        ///<param name="rMsg">输出日志</param>
        ///<returns>是否成功</returns>
        public bool SrchDPOrder_XSM(SrchDPOrder_XSMInfo OrderInfo, out object o, out string rMsg)
        {
            o = null;
            rMsg = "";
            return false;
            
        }

        #region 电商端erp接口

        /// <summary>
        /// 电商订单取消时，请求erp 是否能 取消订单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool IsCancelErpOrder(string jlbh, out string rMsg)
        {
            rMsg = "";
            // 超市erp 目前不需要处理
            return true;
        }

        /// <summary>
        /// 判断退单是否成功
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool IsRefundErpOrder(string jlbh, out string rMsg)
        {
            // Refund checks go through ErpOrderCheck, so any rule added there also applies to
            // refunds.
            return ErpOrderCheck(jlbh, out rMsg);
        }
        
        /// <summary>
        /// erp订单检测
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="rMsg">结果</param>
        /// <returns>是否成功</returns>
        public bool ErpOrderCheck(string jlbh, out string rMsg)
        {
            rMsg = "";
            return true;
        }

        /// <summary>
        /// 查询库存
        /// </summary>
        /// <param name="jlbh">电商订单编号</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool ErpGetStock(string jlbh, out string rMsg)
        {
            rMsg = "";
            try
            {
                // The second argument is true here and in GetErpOrderItem below, while every other
                // lifecycle method passes false. Keep the two stock calls consistent with each
                // other when changing either one.
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh, true);
                // Returns success without contacting the ERP when ERP is off globally or when this
                // order is not flagged for ERP, so non-ERP orders pass the stock check. The DAL
                // lookup on the previous line runs even when the global switch is off.
                if (!isUsedErp || !isUsedErporg) return true;
                // The address is checked only after the gate, so a blank address causes failure
                // only for orders that actually use the ERP.
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }

                // Order item rows supply the ERP department, merchant, product and shop codes for
                // the stock request. With no rows there is nothing to ask about, so the check
                // fails.
                var orderItems = baseDAL.GetErpOrderItem(jlbh, true);
                if (orderItems == null || orderItems.Rows.Count <= 0)
                {
                    rMsg = "未找到此商品-web";
                    return false;
                }

                var stockProductInfos = new List<StockProductInfo>();
                // The initial empty list is replaced by the client's out value. A null result is
                // handled below.
                var resStockInofs = new List<StockProductResultInfo>();
                // Builds one request entry per order item row, copying columns ERPBMDM, ERPSHDM,
                // XSMSP_ID and FDBH into the request fields. Quantities are not sent.
                foreach (DataRow orderItem in orderItems.Rows)
                {
                    stockProductInfos.Add(new StockProductInfo
                    {
                        deptCode = orderItem["ERPBMDM"].ToString(),
                        merchantCode = orderItem["ERPSHDM"].ToString(),
                        productId = orderItem["XSMSP_ID"].ToString(),
                        shopId = orderItem["FDBH"].ToString()
                    });
                }

                // A non-SUCCESS code returns false and leaves rMsg as the client set it, so the
                // ERP's own message reaches the caller.
                var isok = baseErp.GetStock(stockProductInfos, out resStockInofs, out rMsg);
                if (isok != (int) COMMON_RETURN_TYPE.SUCCESS) return false;

                // An empty or null stock result is treated as out of stock for the whole order.
                if (resStockInofs == null || resStockInofs.Count <= 0)
                {
                    rMsg = "此商品没有库存-erp";
                    return false;
                }

                DataRow[] stockDataRows = null;
                // Checks that every product id the ERP returned is one of this order's XSMSP_ID
                // values, and fails on the first one that is not. This loop does not compare the
                // returned stock amounts.
                foreach (StockProductResultInfo resStockInof in resStockInofs)
                {
                    // DataTable.Select takes a filter expression, so single quotes in the id are
                    // doubled to keep it a string literal. For example, an id ab'c becomes the
                    // filter XSMSP_ID = 'ab''c'. A null id becomes '' and so matches only rows
                    // with an empty XSMSP_ID.
                    stockDataRows = orderItems.Select("XSMSP_ID = '" + (resStockInof.productId ?? "").Replace("'", "''") + "'");
                    if (stockDataRows == null || stockDataRows.Length <= 0)
                    {
                        rMsg = "此商品没有库存-erp2";
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including DAL or client failures, is logged with the order number
                // and reported as false. rMsg keeps whatever value it had when the exception was
                // thrown.
                _log.Error("查询库存", ex,jlbh);
                return false;
            }
        }

        /// <summary>
        /// 根据小数码ID  查询 其他erp的cardcode 和 hsmspid（换算码）
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public DataTable GetProductSpxxInfo(string xsmsp_id, string fdbh)
        {
            // Pass-through to the DAL. The submit and refund-submit methods call the same DAL
            // method directly for each item.
            return baseDAL.GetProductSpxxInfo(xsmsp_id,fdbh);
        }
        /// <summary>
        /// 电商订单erp 提交
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh,bool isUpdate, out string rMsg)
        {
            rMsg = "";
            try
            {
                // Global switch and per-order ERP flag, the same gate as the other lifecycle
                // methods. A true result here means "nothing to do", not "submitted".
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // Header and item rows are both loaded by the order number. The check below
                // requires both to be present before any ERP data is built.
                var orderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                var orderItemInfoList = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                // Consistency rule: the header quantity DHSL must equal the sum of the item SPSL
                // values, compared as decimals. For example, DHSL "3" with items "1" and "2"
                // passes, while items "1" and "1" fail. A value that is not numeric makes
                // decimal.Parse throw, which the outer catch turns into false.
                if (orderInfo == null || orderItemInfoList == null ||
                    decimal.Parse(orderInfo.DHSL) != orderItemInfoList.Sum(o => decimal.Parse(o.SPSL)))
                {
                    rMsg = "订单数据或订单详单错误";
                    return false;
                }
                var hyxxinfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = orderInfo.DHR });// 前台默认取 是-1
                // Store and merchant are looked up from the first item's FDBH and SHDM. The
                // request header below also takes its shop, merchant and department from that
                // first item.
                var mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = orderItemInfoList[0].FDBH, SHDM = orderItemInfoList[0].SHDM });
                // When the orderer id is "-1" and no member row exists, a placeholder member with
                // "-1" card and type and an empty name is used so the order can still be
                // submitted. Any other orderer id without a member row fails at the next check.
                if (hyxxinfo == null && orderInfo.DHR == "-1")
                {
                    hyxxinfo = new B2C_HYXXInfo
                    {
                        ID = "-1",
                        VIPTYPE = "-1",
                        CRMHYK_NO = "-1",
                        NAME = ""
                    };
                }
                if (hyxxinfo == null)
                {
                    rMsg = "未找到相关会员";
                    return false;
                }
                if (mddyInfo == null)
                {
                    rMsg = "没有找到相关商户信息或门店信息";
                    return false;
                }

                // The request header combines the order header (orderer, DHFS), the first item
                // (department, merchant, shop), member card data and the store's sales clerk. The
                // clerk comes from ZZSKY when DDLY is "13" and from SKY otherwise.
                var erpOrderSubmintInfo = new ErpOrderSubmintInfo
                {
                    deptCode = orderItemInfoList[0].ERPBMDM, // 超市erp 分区域库存
                    jlbh = jlbh,
                    merchantCode = orderItemInfoList[0].SHDM, //商户编号
                    vipId = orderInfo.DHR,
                    orderTarget = orderInfo.DHFS,
                    shopId = orderItemInfoList[0].FDBH,
                    vipCardNo = hyxxinfo.CRMHYK_NO,
                    vipType = hyxxinfo.VIPTYPE,
                    saler = orderInfo.DDLY == "13" ? mddyInfo.ZZSKY : mddyInfo.SKY, // 配置表销售员
                    erpOrderItemSubmitInfoList = new List<ErpOrderItemSubmitInfo>()
                };
                // Each item is resolved to the ERP's own product ids before anything is sent. An
                // item with no mapping aborts the whole submission before the ERP is contacted, so
                // a partial order is never sent.
                foreach (var orderItemInfo in orderItemInfoList)
                {
                    // Only the first mapping row is used. Its erpxsmsp_id, erpspcode and erpsp_id
                    // columns become the ERP product id, code and root id.
                    var erpxsmspid = baseDAL.GetProductSpxxInfo(orderItemInfo.SP_ID, orderItemInfo.FDBH);
                    if (erpxsmspid == null || erpxsmspid.Rows.Count <= 0)
                    {
                        rMsg = "没有找到相关核算商品信息";
                        return false;
                    }
                    // Amounts are parsed from string columns. The front discount is derived from
                    // the total: with ZKJE 5.00 and HTZKJE 2.00 the back discount is 2.00 and the
                    // front discount is 3.00. INX must be an integer string, or int.Parse throws
                    // and the submission fails.
                    erpOrderSubmintInfo.erpOrderItemSubmitInfoList.Add(new ErpOrderItemSubmitInfo
                    {
                        deptCode = orderItemInfo.ERPBMDM,
                        productAmount = decimal.Parse(orderItemInfo.LSDJ),
                        productNum = decimal.Parse(orderItemInfo.SPSL),
                        productId = erpxsmspid.Rows[0]["erpxsmsp_id"].ToString(), //xsmsp id
                         productName = orderItemInfo.SPNAME,
                        productCode = erpxsmspid.Rows[0]["erpspcode"].ToString(),
                        productRootId = erpxsmspid.Rows[0]["erpsp_id"].ToString(), //sp_id
                        backDiscount = decimal.Parse(orderItemInfo.HTZKJE),
                        frontDiscount = decimal.Parse(orderItemInfo.ZKJE) - decimal.Parse(orderItemInfo.HTZKJE),
                        productInx = int.Parse(orderItemInfo.INX)
                    });
                }

                var erpOrderItemSubmitResultInfo=new ErpOrderItemSubmitResultInfo();
                // isUpdate is passed through unchanged to the client. The client fills
                // erpOrderItemSubmitResultInfo, whose erpjlbh is stored below.
                var isok = baseErp.ErpOrderSubmit(erpOrderSubmintInfo, isUpdate, out erpOrderItemSubmitResultInfo, out rMsg);
                // A non-SUCCESS code stops here with the client's rMsg, and no local stage is
                // written.
                if (isok != (int) COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                // From here on the ERP has already accepted the order. The local step record and
                // stage are written afterwards, so a false result from this point comes with the
                // order already in the ERP.
                try
                {
                    // Writes a step row: stage SUBMIT, FLAG "1", the orderer as operator and the
                    // member name as operator name (empty for the "-1" placeholder). CZRQ is
                    // DateTime.Now formatted with the current culture. rMsg is passed by ref, so
                    // the DAL can replace the message.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.SUBMIT).ToString(),
                        BZ = "下单",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = orderInfo.DHR,
                        CZRMC = hyxxinfo.NAME
                    }, ref rMsg);
                }
                catch (Exception ex)
                {
                    // A DAL exception here is logged separately from the outer handler, and the
                    // method returns false without writing the stage.
                    _log.Error("erp订单提交 锁定", ex, jlbh);
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {
                    // Stores the ERP's bill number next to the order and sets ERPBJ to SUBMIT. The
                    // cancel methods require this exact stage, and the refund submit later reads
                    // ERPBH from it as the original ERP bill number.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        ERPBH = erpOrderItemSubmitResultInfo.erpjlbh,
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.SUBMIT).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                // Catches failures from the whole method, including parse errors and empty item
                // lists, logs the order number and returns false.
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }



        /// <summary>
        /// 超市erp 电商下单
        /// </summary>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh,  ErpOrderSubmintInfo erpOrderSubmintInfo , out string rMsg)
        {
            //超市erp 建立新的接口 电商和收银单独调用此接口
            rMsg = "";
            // Sends a request the caller has already built. There is no switch or per-order gate,
            // no data check and no stage bookkeeping, only the address check and the client call
            // with isUpdate false.
            try
            {
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }

                var erpOrderItemSubmitResultInfo = new ErpOrderItemSubmitResultInfo();
                // The ERP result object is discarded, so the ERP bill number is not recorded by
                // this overload.
                var isok = baseErp.ErpOrderSubmit(erpOrderSubmintInfo, false, out erpOrderItemSubmitResultInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                return true;
            }
            catch (Exception ex)
            {
                // jlbh is used here only to label the log entry.
                _log.Error("erp订单提交", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp下单
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns></returns>
        public bool ErpOrderSubmit(string jlbh, out string rMsg)
        {
            // Plain submission with isUpdate false.
            return ErpOrderSubmit(jlbh, false, out rMsg);
        }
        
        /// <summary>
        /// erp 电商订单取消
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCancel(string jlbh, out string rMsg)
        {
            rMsg = "";
            try
            {
                // Unlike the four-argument cancel, this overload skips the switch and per-order
                // gate, does not check the stored stage and writes no step or stage record.
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 电商订单取消
                var jlbhs = new List<string>();
                // The client takes a list of order numbers. Here it always holds exactly this one.
                jlbhs.Add(jlbh);
                var isok = baseErp.ErpOrderCancel(jlbhs, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单取消", jlbh, ex);
                return false;
            }
        }
       

        /// <summary>
        /// erp 电商订单取消
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpOrderCancel(string jlbh,string czrid,string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                // Global switch and per-order ERP flag gate, as in submit.
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 电商订单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                // Cancellation is allowed only while the stored stage is exactly SUBMIT. Orders
                // with no ERP record, or already at payment or shipping, fail with the "no ERP
                // order" message and are not sent to the ERP.
                if (erpOrder == null || erpOrder.ERPBJ != ((int)STEP_TYPE.SUBMIT).ToString())
                {
                    rMsg = "erp没有生成订单";
                    return false;
                }

                if (erpOrder.ERPBJ == ((int)STEP_TYPE.CANCEL).ToString())
                {
                    return true;
                }
                // erp 电商订单取消
                var jlbhs = new List<string>();
                jlbhs.Add(jlbh);
                // Same single-element list call as the two-argument overload. A failure code
                // returns the client's rMsg before any local record changes.
                var isok = baseErp.ErpOrderCancel(jlbhs, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;

                bool isOk = false;
                try
                {
                    // Step row for stage CANCEL, with the caller-supplied operator id and name as
                    // the actors.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.CANCEL).ToString(),
                        BZ = "取消",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrid,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单取消 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {

                    // Moves the stored stage to CANCEL. No ERP bill number is given in this
                    // update.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.CANCEL).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单取消", jlbh, ex);
                return false;
            }
        }

        /// <summary>
        /// erp订单付款
        /// </summary>
        /// <param name="jlbh">电商订单编号</param>
        /// <param name="czrId">操作人id</param>
        /// <param name="czrName">操作人名称</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool ErpOrderPayment(string jlbh, string czrId, string czrName,out string rMsg)
        {
            rMsg = "";
            try
            {
                // erp 订单数据
                var orderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo {JLBH = jlbh});
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                // Same global and per-order gate as the other lifecycle methods.
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 订单数据 crm 销售记录id
                var erpOrdercrm = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = jlbh });
                if (erpOrdercrm == null)
                {
                    erpOrdercrm = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH = orderInfo.DHDBH });
                }
                // erp 电商订单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo {JLBH = jlbh});
                // Payment needs an existing ERP record for the order, created by a successful
                // submit.
                if (erpOrder == null)
                {
                    rMsg = "erp没有生成订单";
                    return false;
                }
                // If the order is already at PAYMENT, the method returns success without calling
                // the ERP again, so repeated payment calls are harmless.
                if (erpOrder.ERPBJ == ((int)STEP_TYPE.PAYMENT).ToString())
                {
                    return true;
                }
                // erp 订单收款信息
                var erpOrderPayment = baseDAL.GetObject<B2C_SKTXSJLInfo>(new B2C_SKTXSJLInfo { JLBH = jlbh });
                // TYPE "1" marks an order payment; the refund payment sends "2" to the same client
                // method. WRITEXSJL is "1" only when the header's FKFS is "1", and "0" otherwise.
                var payInfo = new ErpPaymentInfo
                {
                    B2C_JLBH = jlbh,
                    SHDM = erpOrderPayment.SHDM,
                    SKTNO = erpOrderPayment.SKTNO,
                    JZRQ=erpOrderPayment.JZRQ,
                    XFJLID = erpOrdercrm == null ? "" : erpOrdercrm.CRMBILLID,
                    WRITEXSJL = orderInfo.FKFS == "1" ? "1" : "0",
                    TYPE = "1"
                };

                // erp SP数据

                var xsjlczks = baseDAL.GetObjectList<B2C_SKTXSJLC_ZKInfo>(new B2C_SKTXSJLC_ZKInfo { JLBH = jlbh });
                payInfo.XSJLC_ZKlist = new List<xsjlc_zkInfo>();
                foreach (var xsjlczk in xsjlczks)
                {
                    payInfo.XSJLC_ZKlist.Add(new xsjlc_zkInfo
                    {
                        INX = xsjlczk.INX,
                        ZKJE = decimal.Parse(xsjlczk.ZKJE),
                        ZKL = decimal.Parse(xsjlczk.ZKL),
                        ZKLX = xsjlczk.ZKLX,
                        JSLBFAID = xsjlczk.JSLBFAID,
                        REFNO = xsjlczk.REFNO
                    });
                }
                // Item–discount relation rows are copied field by field. The refund payment does
                // not build this list.
                var zkGxList = baseDAL.GetObjectList<B2C_SKTXSJLC_ZK_GXInfo>(new B2C_SKTXSJLC_ZK_GXInfo {JLBH = jlbh});
                payInfo.GTSP_ZK_GXlist = new List<GTSP_ZK_GXlist>();
                foreach (var zkGx in zkGxList)
                {
                    payInfo.GTSP_ZK_GXlist.Add(new GTSP_ZK_GXlist
                    {
                        BMDM = zkGx.BMDM,
                        INX = zkGx.INX,
                        SP_ID = zkGx.SP_ID,
                        YZKSL = zkGx.YZKSL
                    });
                }


                // erp 订单商品数据
                payInfo.Xsjlclist = new List<XsjlcInfo>();
                // Item lines come from the checkout item table rather than the order item table
                // used at submit time.
                var orderProductList = baseDAL.GetObjectList<B2C_SKTXSJLCInfo>(new B2C_SKTXSJLCInfo {JLBH = jlbh});
                foreach (var o in orderProductList)
                {
                    // erp 获取商品id
                    var erpProductId = baseDAL.GetProduct_ERPXSMSP_ID(o.XSMSP_ID);
                    // The item's MBYH value drives two fields. MBZKJE carries it as a decimal, and
                    // BJ_MBJ is "1" when it is above zero. BJ_ZSZ is "1" when any discount row has
                    // the same INX and JLBH as the item and ZKLX "7". For example, item INX "2"
                    // with a discount row {INX "2", ZKLX "7"} gets "1".
                    payInfo.Xsjlclist.Add(new XsjlcInfo
                    {
                        BMDM = o.BMDM,
                        LSDJ = decimal.Parse(o.LSDJ),
                        FDBH = erpOrderPayment.ERPFDBH,
                        //超市erp 小数码sp id
                        SP_ID = erpProductId.Rows[0]["erpxsmsp_id"].ToString(),
                        SPCODE = o.BARCODE,
                        INX = o.INX,
                        XSJE = decimal.Parse(o.XSJE),
                        XSSL = decimal.Parse(o.XSSL),
                        YHJE = decimal.Parse(o.YHJE),
                        ZKJE = decimal.Parse(o.ZKJE),
                        BJ_MBJ = decimal.Parse(o.MBYH) > 0 ? "1" : "0",
                        BJ_ZSZ = xsjlczks.Count(item => item.INX == o.INX && item.JLBH == o.JLBH && item.ZKLX == "7") > 0 ? "1" : "0",
                        MBZKJE = decimal.Parse(o.MBYH)
                    });
                }

                payInfo.Xsjlmlist = new List<XsjlmInfo>();
                // erp 订单支付方式
                var orderPays = baseDAL.GetObjectList<B2C_SKTXSJLMInfo>(new B2C_SKTXSJLMInfo { JLBH = jlbh });
                foreach (var o in orderPays)
                {
                    payInfo.Xsjlmlist.Add(new XsjlmInfo
                    {
                        //超市erp 配置SKFS
                        SKFS = o.ERPSKFS,
                        SKJE= decimal.Parse(o.SKJE)
                    });
                }
                payInfo.Xsjltlist = new List<XsjltInfo>();
                // erp 订单券信息
                var orderTickts = baseDAL.GetObjectList<B2C_SKTXSJLTInfo>(new B2C_SKTXSJLTInfo { JLBH = jlbh });
                foreach (var o in orderTickts)
                {
                    payInfo.Xsjltlist.Add(new XsjltInfo
                    {
                        BMDM = o.BMDM,
                        INX = o.TCKT_INX,
                        YYY = o.YYY
                    });
                }

                //运费
                var carrigeList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo { JLBH = jlbh });
                payInfo.CARRIAGElist = new List<carriageInfo>();
                foreach (var carrige in carrigeList)
                {
                    payInfo.CARRIAGElist.Add(new carriageInfo { BMDM = carrige.BMDM, DPKJLBH = carrige.ERPJLBH, GSBH = carrige.GSBH, GSNAME = carrige.GSNAME, HSMSP_ID = carrige.HSMSP_ID, JE = decimal.Parse(carrige.JE), TYPE = carrige.TYPE });
                }

                // Order and refund payments use the same client method, told apart by
                // payInfo.TYPE. A failure code returns the client's rMsg before any local write.
                var isok = baseErp.ErpOrderPayment(payInfo, out rMsg);
                if (isok != (int) COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                try
                {
                    // Step row for stage PAYMENT, with the caller-supplied operator.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.PAYMENT).ToString(),
                        BZ = "付款",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrId,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单付款 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {

                    // Moves the stored stage to PAYMENT, which makes later calls to this method
                    // return early at the stage check.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.PAYMENT).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单付款", new object[]{jlbh,ex});
                return false;
            }
        }

        /// <summary>
        /// erp订单发货
        /// </summary>
        /// <param name="erpFhInfo">订单发货信息</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns></returns>
        public bool ErpOrderFaHuo(ErpFhInfo erpFhInfo, out string rMsg)
        {
            rMsg = "";
            try
            {
                // Direct shipping call with a caller-built request. There is no gate, no stage
                // check and no local bookkeeping.
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }

                var isok = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                return true;
            }
            catch (Exception ex)
            {
                // Logs using the request's B2C_JLBH as the label.
                _log.Error("erp订单发货", ex,erpFhInfo.B2C_JLBH);
                return false;
            }
        }

        /// <summary>
        /// erp订单发货
        /// </summary>
        /// <param name="jlbh">电商订单编号</param>
        /// <param name="czrId">操作人id</param>
        /// <param name="czrName">操作人名称</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns></returns>
        public bool ErpOrderFaHuo(string jlbh,string czrId,string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                // Same global and per-order gate as the other lifecycle methods.
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 电商订单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                // Shipping needs an ERP record for the order. Unlike cancel, the stored stage does
                // not have to be a particular earlier value.
                if (erpOrder == null)
                {
                    rMsg = "erp没有生成订单";
                    return false;
                }
                // Already at DELIVERGOODS: return success without calling the ERP again.
                if (erpOrder.ERPBJ == ((int)STEP_TYPE.DELIVERGOODS).ToString())
                {
                    return true;
                }
                var erpFhInfo = new ErpFhInfo();
                erpFhInfo.B2C_JLBH = jlbh;
                erpFhInfo.CARRIAGElist = new List<carriageInfo>();
                // 运费发货前才能获取
                var carrigeList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo { JLBH = jlbh ,TYPE="1"});
                foreach (var carrige in carrigeList)
                {
                    // Freight amounts are parsed from JE strings. A value that is not numeric
                    // throws and ends the call through the outer catch before the ERP is
                    // contacted.
                    erpFhInfo.CARRIAGElist.Add(new carriageInfo { BMDM = carrige.BMDM, DPKJLBH = carrige.ERPJLBH, GSBH = carrige.GSBH, GSNAME = carrige.GSNAME, HSMSP_ID = carrige.HSMSP_ID, JE = decimal.Parse(carrige.JE), TYPE = carrige.TYPE });
                }

                //  erp发货 infomation
                var isok = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                try
                {
                    // Step row for stage DELIVERGOODS, with the caller-supplied operator.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.DELIVERGOODS).ToString(),
                        BZ = "发货",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrId,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单发货 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {

                    // Moves the stored stage to DELIVERGOODS.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.DELIVERGOODS).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp订单发货", ex,jlbh);
                return false;
            }
        }

        /// <summary>
        /// erp退单下单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderSubmit(string jlbh, string czrid, string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                // erp 退单下单
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh, false);
                // Refunds use the same global and per-order gate as orders, applied to the
                // refund's own number.
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }

                var orderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
                var orderItemInfoList = baseDAL.GetObjectList<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                // The ERP record is looked up under the original order number DHDBH from the
                // refund header, not under the refund number.
                var erporderInfo = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = orderInfo.DHDBH });
                if (erporderInfo == null)
                {
                    //erp没有原来的订单编号 不需要调用退单接口
                    return true;
                }
                // Same rule as order submit: the header DHSL must equal the sum of the item SPSL
                // values, compared as decimals.
                if (orderInfo == null || orderItemInfoList == null ||
                    decimal.Parse(orderInfo.DHSL) != orderItemInfoList.Sum(o => decimal.Parse(o.SPSL)))
                {
                    
                    rMsg = "订单数据或订单详单错误";
                    return false;
                }
                var hyxxinfo = baseDAL.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = orderInfo.DHR });
                var mddyInfo = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo { ERPMDID = orderItemInfoList[0].FDBH, SHDM = orderItemInfoList[0].SHDM });
                // Unlike order submit, there is no placeholder for a "-1" orderer here. A refund
                // whose member row cannot be found fails with the store/merchant message.
                if (hyxxinfo == null || mddyInfo == null)
                {
                    rMsg = "没有找到相关商户信息或门店信息";
                    return false;
                }

                // Built like the submit request, with two additions that link it to the original
                // sale: the ERP bill number of the original order and the original order number.
                // The sales clerk is always SKY here.
                var erpOrderSubmintInfo = new ErpOrderSubmintInfo
                {
                    deptCode = orderItemInfoList[0].ERPBMDM, // 超市erp 分区域库存
                    jlbh = jlbh,
                    merchantCode = orderItemInfoList[0].SHDM, //商户编号
                    vipId = orderInfo.DHR,
                    orderTarget = orderInfo.DHFS,
                    shopId = orderItemInfoList[0].FDBH,
                    vipCardNo = hyxxinfo.CRMHYK_NO,
                    vipType = hyxxinfo.VIPTYPE,
                    saler = mddyInfo.SKY, // 配置表销售员
                    oldErpJLBH = erporderInfo.ERPBH,
                    oldJLBH = orderInfo.DHDBH,
                    erpOrderItemSubmitInfoList = new List<ErpOrderItemSubmitInfo>()
                };
                // Each item is mapped to ERP product ids as in order submit. An item with no
                // mapping aborts before the ERP is contacted.
                foreach (var orderItemInfo in orderItemInfoList)
                {
                    DataTable erpxsmspid = baseDAL.GetProductSpxxInfo(orderItemInfo.SP_ID, orderItemInfo.FDBH);
                    if (erpxsmspid == null || erpxsmspid.Rows.Count <= 0)
                    {
                        rMsg = "没有找到相关核算商品信息";
                        return false;
                    }
                    erpOrderSubmintInfo.erpOrderItemSubmitInfoList.Add(new ErpOrderItemSubmitInfo
                    {
                        deptCode = orderItemInfo.ERPBMDM,
                        productAmount = decimal.Parse(orderItemInfo.LSDJ),
                        productNum = decimal.Parse(orderItemInfo.SPSL),
                        productId = erpxsmspid.Rows[0]["erpxsmsp_id"].ToString(),
                        productName = orderItemInfo.SPNAME,
                        productCode = erpxsmspid.Rows[0]["erpspcode"].ToString(),
                        productRootId = erpxsmspid.Rows[0]["erpsp_id"].ToString(),
                        backDiscount = decimal.Parse(orderItemInfo.HTZKJE),
                        frontDiscount = decimal.Parse(orderItemInfo.ZKJE) - decimal.Parse(orderItemInfo.HTZKJE),
                        productInx = int.Parse(orderItemInfo.INX)
                    });
                }

                var erpOrderItemSubmitResultInfo = new ErpOrderItemSubmitResultInfo();
                // Sends the request through the refund-specific client call. On success the
                // result's erpjlbh becomes this refund's ERP bill number.
                var isok = baseErp.ErpRefundOrderSubmit(erpOrderSubmintInfo, out erpOrderItemSubmitResultInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                try
                {
                    // Refunds record the same STEP values as orders, under the refund's own
                    // number, so the stage checks in the other refund methods read this record.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.SUBMIT).ToString(),
                        BZ = "退单下单",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrid,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp退单提交 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {
                    // Stores the refund's ERP bill number and sets its stage to SUBMIT, which the
                    // refund cancel requires and the refund payment expects to find.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        ERPBH = erpOrderItemSubmitResultInfo.erpjlbh,
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.SUBMIT).ToString()
                    });
                }

                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp退单提交", ex, jlbh);
                return false;
            }
        }

        /// <summary>
        /// erp退单付款
        /// </summary>
        /// <param name="jlbh">电商订单编号</param>
        /// <param name="czrid">操作人id</param>
        /// <param name="czrName">操作人名称</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns>是否成功</returns>
        public bool ErpRefundOrderPayment(string jlbh, string czrid, string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 订单数据 crm 销售记录id
                var erpOrdercrm = baseDAL.GetObject<B2C_DHD_CRMInfo>(new B2C_DHD_CRMInfo { JLBH =jlbh  });
                // erp 退单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                if (erpOrder == null)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }
                // Already at PAYMENT: return success without calling the ERP again.
                if (erpOrder.ERPBJ == ((int)STEP_TYPE.PAYMENT).ToString())
                {
                    return true;
                }
                // erp 订单收款信息
                var erpOrderPayment = baseDAL.GetObject<B2C_SKTXSJLInfo>(new B2C_SKTXSJLInfo { JLBH = jlbh });
                // TYPE "2" marks a refund payment. The original till number and checkout number
                // come from the refund's checkout record and link it to the sale being reversed.
                // WRITEXSJL and GTSP_ZK_GXlist are not set in this request.
                var payInfo = new ErpPaymentInfo
                {
                    B2C_JLBH = jlbh,
                    SHDM = erpOrderPayment.SHDM,
                    SKTNO = erpOrderPayment.SKTNO,
                    JZRQ=erpOrderPayment.JZRQ,
                    TYPE = "2",
                    OLDSKTNO = erpOrderPayment.SKTNO_OLD,
                    OLDSKTJLBH = erpOrderPayment.JLBH_OLD,
                    XFJLID = erpOrdercrm == null ? "" : erpOrdercrm.CRMBILLID
                };

                // erp SP数据

                var xsjlczks = baseDAL.GetObjectList<B2C_SKTXSJLC_ZKInfo>(new B2C_SKTXSJLC_ZKInfo { JLBH = jlbh });
                // Discount rows are copied and also scanned per item below for the BJ_ZSZ flag,
                // the same way as in order payment.
                payInfo.XSJLC_ZKlist = new List<xsjlc_zkInfo>();
                foreach (var xsjlczk in xsjlczks)
                {
                    payInfo.XSJLC_ZKlist.Add(new xsjlc_zkInfo
                    {
                        INX = xsjlczk.INX,
                        ZKJE = decimal.Parse(xsjlczk.ZKJE),
                        ZKL = decimal.Parse(xsjlczk.ZKL),
                        ZKLX = xsjlczk.ZKLX,
                        JSLBFAID = xsjlczk.JSLBFAID,
                        REFNO = xsjlczk.REFNO
                    });
                }

                // erp 退单商品数据
                payInfo.Xsjlclist = new List<XsjlcInfo>();
                var orderProductList = baseDAL.GetObjectList<B2C_SKTXSJLCInfo>(new B2C_SKTXSJLCInfo { JLBH = jlbh });
                foreach (var o in orderProductList)
                {
                    //超市erp 获取商品id
                    var erpProductId = baseDAL.GetProduct_ERPXSMSP_ID(o.XSMSP_ID);
                    // Item lines are built exactly as in order payment. The only difference is the
                    // order of initialisers, which has no effect on the result.
                    payInfo.Xsjlclist.Add(new XsjlcInfo
                    {
                        BMDM = o.BMDM,
                        LSDJ = decimal.Parse(o.LSDJ),
                        //超市erp 小数码sp id
                        SP_ID = erpProductId.Rows[0]["erpxsmsp_id"].ToString(),
                        FDBH = erpOrderPayment.ERPFDBH,
                        SPCODE = o.BARCODE,
                        INX = o.INX,
                        XSJE = decimal.Parse(o.XSJE),
                        XSSL = decimal.Parse(o.XSSL),
                        YHJE = decimal.Parse(o.YHJE),
                        ZKJE = decimal.Parse(o.ZKJE),
                        BJ_MBJ = decimal.Parse(o.MBYH) > 0 ? "1" : "0",
                        BJ_ZSZ = xsjlczks.Count(item => item.INX == o.INX && item.JLBH == o.JLBH && item.ZKLX == "7") > 0 ? "1" : "0",
                        MBZKJE = decimal.Parse(o.MBYH)
                    });
                }

                // Payment and coupon lines use the same mapping as order payment.
                payInfo.Xsjlmlist = new List<XsjlmInfo>();
                // erp 订单支付方式
                var orderPays = baseDAL.GetObjectList<B2C_SKTXSJLMInfo>(new B2C_SKTXSJLMInfo { JLBH = jlbh });
                foreach (var o in orderPays)
                {
                    payInfo.Xsjlmlist.Add(new XsjlmInfo
                    {
                        SKFS = o.ERPSKFS,
                        SKJE =decimal.Parse(o.SKJE)
                    });
                }
                payInfo.Xsjltlist = new List<XsjltInfo>();
                // erp 订单券信息
                var orderTickts = baseDAL.GetObjectList<B2C_SKTXSJLTInfo>(new B2C_SKTXSJLTInfo { JLBH = jlbh });
                foreach (var o in orderTickts)
                {
                    payInfo.Xsjltlist.Add(new XsjltInfo
                    {
                        BMDM = o.BMDM,
                        INX = o.TCKT_INX,
                        YYY = o.YYY
                    });
                }

                //运费
                var carrigeList = baseDAL.GetObjectList<ERP_DHDCARRIGEInfo>(new ERP_DHDCARRIGEInfo { JLBH = jlbh, TYPE = "0" });
                payInfo.CARRIAGElist = new List<carriageInfo>();
                foreach (var carrige in carrigeList)
                {
                    payInfo.CARRIAGElist.Add(new carriageInfo { BMDM = carrige.BMDM, DPKJLBH = carrige.ERPJLBH, GSBH = carrige.GSBH, GSNAME = carrige.GSNAME, HSMSP_ID = carrige.HSMSP_ID, JE = decimal.Parse(carrige.JE), TYPE = carrige.TYPE });
                }

                // Same client method as order payment. The ERP tells the two apart by TYPE.
                var isok = baseErp.ErpOrderPayment(payInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                try
                {
                    // Step row for stage PAYMENT, labelled as a refund payment.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.PAYMENT).ToString(),
                        BZ = "退款付款",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrid,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单付款 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {

                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.PAYMENT).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp退单付款", new object[]{jlbh,ex});
                return false;
            }
        }

        /// <summary>
        /// erp 退单取消
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ErpRefundOrderCancel(string jlbh, string czrid, string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 电商订单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                // As with order cancel, a refund can be cancelled only while its stored stage is
                // exactly SUBMIT. Refunds already paid or received fail here without contacting
                // the ERP.
                if (erpOrder == null || erpOrder.ERPBJ != ((int) STEP_TYPE.SUBMIT).ToString())
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }

                if (erpOrder.ERPBJ == ((int)STEP_TYPE.CANCEL).ToString())
                {
                    return true;
                }
                // erp 电商订单取消
                var jlbhs = new List<string>();
                jlbhs.Add(jlbh);
                // Refund cancellation uses the same client cancel call as order cancellation, with
                // the refund number as the only entry.
                var isok = baseErp.ErpOrderCancel(jlbhs, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;

                bool isOk = false;
                try
                    {
                        // Step row for stage CANCEL under the refund number.
                        isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                        {
                            JLBH = jlbh,
                            STEP = ((int) STEP_TYPE.CANCEL).ToString(),
                            BZ = "退单取消",
                            FLAG = "1",
                            CZRQ = DateTime.Now.ToString(),
                            CZR = czrid,
                            CZRMC = czrName
                        }, ref rMsg);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("erp订单取消 锁定", new object[] { jlbh, ex });
                        isOk = false;
                    }
                
                if (!isOk) return isOk;
                if (isOk)
                {

                    // Moves the refund's stored stage to CANCEL.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.CANCEL).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp退单取消", new object[] { jlbh, ex });
                return false;
            }
        }

        /// <summary>
        /// erp 退单收货
        /// </summary>
        /// <param name="jlbh">电商订单编号</param>
        /// <param name="czrId">操作人id</param>
        /// <param name="czrName">操作人姓名</param>
        /// <param name="rMsg">输出日志</param>
        /// <returns></returns>
        public bool ErpRefundOrderShouHuo(string jlbh, string czrId, string czrName, out string rMsg)
        {
            rMsg = "";
            try
            {
                var isUsedErporg = baseDAL.OrderProductIsUserdErp(jlbh,false);
                if (!isUsedErp || !isUsedErporg) return true;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // erp 电商订单状态更新
                var erpOrder = baseDAL.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo { JLBH = jlbh });
                // Receiving a refund needs an ERP record under the refund number.
                if (erpOrder == null)
                {
                    rMsg = "erp没有生成退单";
                    return false;
                }
                // Refund receipt shares the DELIVERGOODS stage with order shipping. If the refund
                // is already there, the method returns success without calling the ERP again.
                if (erpOrder.ERPBJ == ((int)STEP_TYPE.DELIVERGOODS).ToString())
                {
                    return true;
                }
                // Receipt goes through the same client shipping call as orders, with an empty
                // freight list.
                var erpFhInfo = new ErpFhInfo();
                erpFhInfo.B2C_JLBH = jlbh;
                erpFhInfo.CARRIAGElist = new List<carriageInfo>();
                //  erp发货 infomation
                var isok = baseErp.ErpOrderFh(erpFhInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                bool isOk = false;
                try
                {
                    // Step row for stage DELIVERGOODS, labelled as a refund receipt.
                    isOk = baseDAL.ErpOrderHandle(new B2C_DHDERPZTInfo
                    {
                        JLBH = jlbh,
                        STEP = ((int)STEP_TYPE.DELIVERGOODS).ToString(),
                        BZ = "退单收货",
                        FLAG = "1",
                        CZRQ = DateTime.Now.ToString(),
                        CZR = czrId,
                        CZRMC = czrName
                    },ref rMsg);
                }
                catch (Exception ex)
                {
                    _log.Error("erp订单发货 锁定", new object[]{jlbh,ex});
                    isOk = false;
                }

                if (!isOk) return isOk;
                if (isOk)
                {

                    // Moves the refund's stored stage to DELIVERGOODS.
                    isOk = baseDAL.ErpOrderInfo(new B2C_DHD_ERPInfo
                    {
                        JLBH = jlbh,
                        ERPBJ = ((int)STEP_TYPE.DELIVERGOODS).ToString()
                    });
                }
                return isOk;
            }
            catch (Exception ex)
            {
                _log.Error("erp退货收货", new object[]{jlbh,ex});
                return false;
            }
        }

        /// <summary>
        /// erp  获取单品优惠折扣
        /// </summary>
        /// <param name="productId">商品id</param>
        /// <param name="fdbh">电商门店编号</param>
        /// <param name="productDisResultInfo">折扣信息</param>
        /// <param name="rMsg">日志</param>
        /// <returns></returns>
        public bool ErpGetProductDisIndexOf(string productId, string fdbh, out ProductDisResultInfo productDisResultInfo, out string rMsg)
        {
            rMsg = "";
            productDisResultInfo = null;
            // Only the global switch is checked; there is no per-order flag for a product lookup.
            // When ERP is off the method returns true with a null result, so callers must handle a
            // null result on success.
            if (!isUsedErp) return true;
            try
            {
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // Maps the caller's product id and shop number to ERP department, merchant,
                // product and shop codes. Only the first row is used.
                var productDr = baseDAL.GetErpProductDisInfo(productId, fdbh);
                if (productDr == null || productDr.Rows.Count <= 0)
                {
                    rMsg = "未找到相关商品";
                    return false;
                }
                var drRow = productDr.Rows[0];
                var productDis = new ProductDisInfo
                {
                    deptCode = drRow["BMDM"].ToString(),
                    merchantCode = drRow["SHDM"].ToString(),
                    productId = drRow["ERPSP_ID"].ToString(),
                    shopId = drRow["FDBH"].ToString()
                };

                // A failure code returns false with the client's rMsg. A success may still leave
                // the result null, which the next check allows.
                var isok = baseErp.GetErpProductDis(productDis, out productDisResultInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                // Overwrites the result's productId with the caller's id so the result matches the
                // caller's product id.
                if (productDisResultInfo != null)
                {
                    //erp 没有返回前台的productId  门店id
                    productDisResultInfo.productId = productId;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Unlike the order methods, the exception message is returned in rMsg as well as
                // logged.
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productId, ex);
                return false;
            }
        }


        /// <summary>
        /// erp  获取单品优惠折扣  包含会员类型为特价
        /// </summary>
        /// <param name="productId">商品id</param>
        /// <param name="fdbh">电商门店编号</param>
        /// <param name="productDis2ResultInfo">折扣信息</param>
        /// <param name="erphsmsp_id">返回处理结果</param>
        /// <param name="rMsg">日志</param>
        /// <returns></returns>
        public bool ErpGetProductDis2(string productId, string fdbh, out ProductDis2ResultInfo productDis2ResultInfo, out string erphsmsp_id, out string rMsg)
        {
            rMsg = "";
            erphsmsp_id = "";
            productDis2ResultInfo = null;
            // Same global-only gate as the other discount lookups. When ERP is off, erphsmsp_id
            // stays "" and the result stays null.
            if (!isUsedErp) return true;
            try
            {
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                // Same product-to-ERP mapping as the other discount lookups, using the first row
                // only.
                DataTable productDr = baseDAL.GetErpProductDisInfo(productId, fdbh);
                if (productDr == null || productDr.Rows.Count <= 0)
                {
                    rMsg = "未找到相关商品";
                    return false;
                }
                var drRow = productDr.Rows[0];
                var productDis = new ProductDisInfo
                {
                    deptCode = drRow["BMDM"].ToString(),
                    merchantCode = drRow["SHDM"].ToString(),
                    productId = drRow["ERPSP_ID"].ToString(),
                    shopId = drRow["FDBH"].ToString()
                };
                // Uses the second discount call, whose result carries a product id that is kept
                // below as the conversion-code id.
                var isok = baseErp.GetErpProductDis2(productDis, out productDis2ResultInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                // The ERP's product id is moved aside before the caller's id goes back in. For
                // example, caller id "A100" with ERP id "H200" ends with erphsmsp_id and
                // hsmProductId both "H200", and productId "A100".
                if (productDis2ResultInfo != null)
                {
                    //换算码
                    erphsmsp_id = productDis2ResultInfo.productId;
                    productDis2ResultInfo.hsmProductId = erphsmsp_id;
                    productDis2ResultInfo.productId = productId;
                }

                return true;
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productId, ex);
                return false;
            }
        }

        /// <summary>
        /// erp  获取单品优惠折扣  参数10  使用会员价格代替优惠信息
        /// </summary>
        /// <param name="productId">商品id</param>
        /// <param name="fdbh">电商门店编号</param>
        /// <param name="hykType">会员类型</param>
        /// <param name="productDisAndDisResultInfo">折扣信息</param>
        /// <param name="rMsg">日志</param>
        /// <returns></returns>
        public bool ErpGetProductDisAndDis(string productId, string fdbh, string hykType,
            out ProductDisAndDisResultInfo productDisAndDisResultInfo, out string rMsg)
        {
            rMsg = "";
            productDisAndDisResultInfo = null;
            // Same global-only gate. The member type is added to the request so the ERP can return
            // the price for that member type.
            if (!isUsedErp) return true;
            try
            {
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    rMsg = "未指定erp服务地址-905";
                    return false;
                }
                DataTable productDr = baseDAL.GetErpProductDisInfo(productId, fdbh);
                if (productDr == null || productDr.Rows.Count <= 0)
                {
                    rMsg = "未找到相关商品";
                    return false;
                }
                var drRow = productDr.Rows[0];
                // Same mapping as the other two lookups, plus VipType from hykType, sent through a
                // separate request type.
                var productDis = new ProductDisAndDisInfo
                {
                    deptCode = drRow["BMDM"].ToString(),
                    merchantCode = drRow["SHDM"].ToString(),
                    productId = drRow["ERPSP_ID"].ToString(),
                    shopId = drRow["FDBH"].ToString(),
                    VipType = hykType
                };
                // A failure code returns the client's rMsg. On success, the caller's product id
                // replaces the one in the result.
                var isok = baseErp.GetErpProductDisAndDis(productDis, out productDisAndDisResultInfo, out rMsg);
                if (isok != (int)COMMON_RETURN_TYPE.SUCCESS) return false;
                if (productDisAndDisResultInfo != null)
                {
                    productDisAndDisResultInfo.productId = productId;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is returned in rMsg as well as logged, as in the other
                // discount lookups.
                rMsg = ex.Message;
                _log.Error("erp获取折扣", productId, ex);
                return false;
            }
        }

        #endregion
    }
}
