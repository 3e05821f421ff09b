// Stand-in for the outside middle-platform client bfplatLib.bfplatUtil (HTTP client of the "bfplat" platform:
// POS receipts and sales records, CanDao delivery orders, cloud printers incl. YiLian, DingTalk messages, Deppon
// tracking, CRM/ERP sales-record pushes). The platform cannot be reached: a small in-memory platform per company
// code answers instead. A receipt pushed with SavePosXsjl can be fetched with GetPosOrderInfo, refunds and
// returns are checked against what was saved or returned before, YiLian prints need a token handed out by
// GetYiLianToken, and a Deppon waybill moves one step further (GOT ... SIGNED) each time it is traced.
// Receipts, YiLian tokens and the trace step of each waybill are also kept as files (folder of appSetting
// bfplatDataPath, else bfplat/ of the temp folder), so that a process finds what another one saved. A receipt
// (amounts in hundredths) names storeId, sktno, flowNo, totalMoney, goodsList [{id, name, count, price, amount, discount}] and payList; saving it as a
// delivery order (SavePosOrderToBfplat) writes the order and its lines into the shop's order tables
// (B2C_DHD/B2C_DHDITEM, numbered by the shop's counter), paid and checked, with the company as channel.
// Requests that are not well-formed fail with false and rMsg, as the callers expect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bfplatLib
{
    public static class bfplatUtil
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, string> _receipts = new Dictionary<string, string>();
        private static readonly Dictionary<string, long> _orderTotal = new Dictionary<string, long>();
        private static readonly Dictionary<string, long> _refunded = new Dictionary<string, long>();
        private static readonly HashSet<string> _returns = new HashSet<string>();
        private static readonly HashSet<string> _posSales = new HashSet<string>();
        private static readonly Dictionary<string, int> _posStatus = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> _candao = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _prints = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _yiLianTokens = new Dictionary<string, string>();
        private static readonly Dictionary<string, int> _trace = new Dictionary<string, int>();
        private static readonly Dictionary<string, List<string>> _pushed = new Dictionary<string, List<string>>();
        private static readonly string[] _traceSteps = { "GOT", "DEPARTURE", "ARRIVAL", "SENT_SCAN", "SIGNED" };
        private static readonly ConditionalWeakTable<PosOrderInfo, string> _handedOut = new ConditionalWeakTable<PosOrderInfo, string>();

        private static string ReceiptFile(string key) { return DataFile("receipt", key); }

        private static string DataFile(string kind, string key)
        {
            string dir = ConfigurationManager.AppSettings["bfplatDataPath"] ?? Path.Combine(Path.GetTempPath(), "bfplat");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, kind + "_" + string.Join("_", key.Split(Path.GetInvalidFileNameChars().Concat(new[] { '|' }).ToArray())) + ".json");
        }

        private static string K(params object[] parts) { return string.Join("|", parts); }
        private static bool Empty(string s) { return string.IsNullOrWhiteSpace(s); }

        private static JToken Json(string content, ref string rMsg)
        {
            try
            {
                var j = Empty(content) ? null : JToken.Parse(content);
                if (j is JObject || j is JArray) return j;
            }
            catch (JsonException) { }
            rMsg = "内容不是有效的JSON";
            return null;
        }

        private static string Str(JObject o, params string[] names)
        {
            foreach (var n in names)
            {
                var t = o.GetValue(n, StringComparison.OrdinalIgnoreCase);
                if (t != null && t.Type != JTokenType.Null && !Empty(t.ToString())) return t.ToString();
            }
            return null;
        }

        /// <summary>Records a push of content to one of the platform's APIs; false when it is not JSON.</summary>
        private static bool Push(string api, string content, string companyCode, ref string rMsg, ref string response)
        {
            var j = Json(content, ref rMsg);
            if (j == null) { response = "{\"code\":-1,\"msg\":\"" + rMsg + "\"}"; return false; }
            lock (_lock)
            {
                List<string> l;
                if (!_pushed.TryGetValue(K(api, companyCode), out l)) _pushed[K(api, companyCode)] = l = new List<string>();
                l.Add(content);
                response = "{\"code\":0,\"msg\":\"ok\",\"records\":" + (j is JArray ? j.Count() : 1) + "}";
            }
            rMsg = "";
            return true;
        }

        #region POS
        public static bool GetPosOrderInfo(PosOrderRequestInfo request, string companyCode, ref PosOrderInfo info, ref string rMsg)
        {
            int flow;
            if (request == null || Empty(request.FDBH) || Empty(request.SKTNO) || Empty(request.JLBH)) { rMsg = "门店、款台、小票号不能为空"; return false; }
            if (!int.TryParse(request.JLBH, out flow) || flow <= 0) { rMsg = "小票号错误:" + request.JLBH; return false; }
            string json;
            string key = K(companyCode, request.FDBH, request.SKTNO, flow);
            lock (_lock)
                if (!_receipts.TryGetValue(key, out json) && File.Exists(ReceiptFile(key))) json = File.ReadAllText(ReceiptFile(key));
            if (json == null) { info = null; rMsg = "小票不存在"; return true; }
            info = JsonConvert.DeserializeObject<PosOrderInfo>(json);
            lock (_lock) _handedOut.Add(info, json);
            if (info.goodsList == null) info.goodsList = new List<PosOrderGoods>();
            if (info.payList == null) info.payList = new List<PosOrderPay>();
            rMsg = "";
            return true;
        }

        /// <summary>Sales records for the tills; each record that names store (storeId/fdbh), till (sktno) and
        /// receipt number (flowNo/jlbh) becomes a receipt that GetPosOrderInfo finds.</summary>
        public static bool SavePosXsjl(string content, string companyCode, ref string rMsg, ref string response)
        {
            if (!Push("POS.SAVE.XSJL", content, companyCode, ref rMsg, ref response)) return false;
            var j = JToken.Parse(content);
            int n = 0;
            lock (_lock)
                foreach (var o in (j is JArray ? j.Children().ToArray() : new[] { j }).OfType<JObject>())
                {
                    string fdbh = Str(o, "storeId", "fdbh"), sktno = Str(o, "sktno"), no = Str(o, "flowNo", "jlbh");
                    int flow;
                    if (fdbh == null || sktno == null || !int.TryParse(no, out flow) || flow <= 0) continue;
                    o["flowNo"] = flow;
                    _receipts[K(companyCode, fdbh, sktno, flow)] = o.ToString(Formatting.None);
                    File.WriteAllText(ReceiptFile(K(companyCode, fdbh, sktno, flow)), o.ToString(Formatting.None));
                    n++;
                }
            response = "{\"code\":0,\"msg\":\"ok\",\"receipts\":" + n + "}";
            return true;
        }

        public static bool SavePosSaleInfo(string jlbh, string companyCode, ref string rMsg)
        {
            long n;
            if (!long.TryParse(jlbh, out n)) { rMsg = "单据号错误:" + jlbh; return false; }
            lock (_lock) rMsg = _posSales.Add(K(companyCode, jlbh)) ? "POS保存成功:" + jlbh : "POS已有该单据:" + jlbh;
            return true;
        }

        public static bool SavePosOrderToBfplat(string consigneeName, string consigneeRegionName, string consigneeRegion, string consigneeAddress,
            string consigneePost, string consigneeMPhone, string consigneePhone, string consigneeEMail, string consigneeSfzhm, string dsfddh,
            string companyCode, string bz, PosOrderInfo posOrderInfo, ref string billNo, ref string errMsg)
        {
            if (Empty(consigneeName) || Empty(consigneeAddress) || (Empty(consigneeMPhone) && Empty(consigneePhone))) { errMsg = "收货人姓名、地址、电话不能为空"; return false; }
            string json = null;
            if (posOrderInfo == null || posOrderInfo.flowNo <= 0 || !_handedOut.TryGetValue(posOrderInfo, out json)) { errMsg = "小票信息错误"; return false; }
            var r = JObject.Parse(json);
            string fdbh = Str(r, "storeId", "fdbh"), sktno = Str(r, "sktno");
            var db = DataProvider.DBHelper.GetDataProvider(null);
            db.BeginTransaction();
            try
            {
                billNo = db.ExecuteTable("CALL B2CUpdateBHZT('B2C_DHD', @no); SELECT @no AS JLBH").Rows[0][0].ToString();
                var goods = (r["goodsList"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                decimal count = 0, d;
                for (int i = 0; i < goods.Count; i++)
                {
                    var g = goods[i];
                    Func<string, decimal> n = f => decimal.TryParse(Str(g, f), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0;
                    count += n("count");
                    db.ExecuteNonQuery("INSERT INTO B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SPSL, THSL, LSDJ, CJJ, XSJE, ZKJE, FDBH, SHDM, DEPTID, ZPBJ)"
                        + " VALUES (:JLBH, :INX, :INX, :SP_ID, :SPNAME, :SPSL, 0, :LSDJ, :CJJ, :XSJE, :ZKJE, :FDBH,"
                        + " (SELECT MIN(SHDM) FROM B2C_MDDY WHERE ERPMDID = :FDBH), (SELECT MAX(DEPTID) FROM SPXSMKC WHERE XSMSP_ID = :SP_ID AND FDBH = :FDBH), 0)",
                        new { JLBH = billNo, INX = i, SP_ID = Str(g, "id"), SPNAME = Str(g, "name"), SPSL = n("count"), LSDJ = n("price") / 100,
                              CJJ = n("count") == 0 ? 0 : Math.Round(n("amount") / 100 / n("count"), 2), XSJE = n("amount") / 100, ZKJE = n("discount") / 100, FDBH = fdbh });
                }
                db.ExecuteNonQuery("INSERT INTO B2C_DHD (JLBH, DDLY, DDLX, DHFS, PSFS, STATUS, FKQK, FKFS, DHRQ, FKRQ, CHANNEL_CODE, CHANNEL_JLBH, TERMINAL, FDBH,"
                    + " DEPTID, SHRMC, SHRADDRESS, SHRPOST, SHRPHONE, SHRMPHONE, SFZHM, PSQYDM, PSQYMC, BZ, DHSL, XSJE, PSJE, JZBJ, SD, FP_STATUS)"
                    + " VALUES (:JLBH, 0, 0, 7, 0, 1, 1, 1, SYSDATE, SYSDATE, :CHANNEL_CODE, :CHANNEL_JLBH, :TERMINAL, :FDBH,"
                    + " (SELECT MIN(DEPTID) FROM B2C_DHDITEM WHERE JLBH = :JLBH), :SHRMC, :SHRADDRESS, :SHRPOST, :SHRPHONE, :SHRMPHONE, :SFZHM, :PSQYDM, :PSQYMC,"
                    + " :BZ, :DHSL, :XSJE, 0, 0, 0, 0)",
                    new { JLBH = billNo, CHANNEL_CODE = companyCode, CHANNEL_JLBH = posOrderInfo.flowNo.ToString(), TERMINAL = sktno, FDBH = fdbh,
                          SHRMC = consigneeName, SHRADDRESS = consigneeAddress, SHRPOST = consigneePost, SHRPHONE = consigneePhone, SHRMPHONE = consigneeMPhone,
                          SFZHM = consigneeSfzhm, PSQYDM = consigneeRegion, PSQYMC = consigneeRegionName, BZ = bz, DHSL = count, XSJE = posOrderInfo.totalMoney });
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                db.AbortTransaction();
                errMsg = ex.Message;
                return false;
            }
            lock (_lock) _orderTotal[K(companyCode, billNo)] = (long)Math.Round(posOrderInfo.totalMoney * 100);
            errMsg = "";
            return true;
        }

        /// <summary>status 0: the refund is made; 1: the refund request is withdrawn.</summary>
        public static bool PosOrderRefund(PosOrderRefundRequestInfo request, string companyCode, out string rMsg, out PosOrderRefundResponseInfo response)
        {
            response = null;
            if (request == null || request.orderNum <= 0 || Empty(request.storeId) || request.amount < 0 || request.transportFee < 0) { rMsg = "退款参数错误"; return false; }
            if (request.status != 0 && request.status != 1) { rMsg = "退款状态错误:" + request.status; return false; }
            lock (_lock)
            {
                string k = K(companyCode, request.orderNum);
                long done, total, want = request.amount + request.transportFee;
                _refunded.TryGetValue(k, out done);
                if (request.status == 0)
                {
                    if (_orderTotal.TryGetValue(k, out total) && done + want > total) { rMsg = "退款金额大于订单可退金额"; return false; }
                    _refunded[k] = done + want;
                }
            }
            rMsg = "";
            response = new PosOrderRefundResponseInfo();
            return true;
        }

        public static bool PosOrderReturn(PosOrderReturnRequestInfo request, string companyCode, ref string rMsg, ref PosOrderReturnResponseInfo response)
        {
            decimal d;
            if (request == null || Empty(request.orderNum) || Empty(request.tradeNo) || Empty(request.storeId)) { rMsg = "退货参数错误"; return false; }
            if (request.goodsList == null || request.goodsList.Count == 0
                || request.goodsList.Any(g => !decimal.TryParse(g.count, NumberStyles.Number, CultureInfo.InvariantCulture, out d) || !decimal.TryParse(g.amount, NumberStyles.Number, CultureInfo.InvariantCulture, out d)))
            { rMsg = "退货商品错误"; return false; }
            lock (_lock)
                if (!_returns.Add(K(companyCode, request.tradeNo))) { rMsg = "退货单已处理:" + request.tradeNo; return false; }
            rMsg = "";
            response = new PosOrderReturnResponseInfo();
            return true;
        }

        /// <summary>retJlbh lists the orders the POS did not take (comma-separated).</summary>
        public static void SendOrderStatusToPos(List<PosOrderStatusSendRequestInfo> list, string companyCode, ref string retJlbh, ref string rMsg)
        {
            var bad = new List<string>();
            long n;
            lock (_lock)
                foreach (var i in (list ?? new List<PosOrderStatusSendRequestInfo>()).Where(o => o != null))
                {
                    if (!long.TryParse(i.orderNum, out n) || Empty(i.storeId)) bad.Add(i.orderNum);
                    else _posStatus[K(companyCode, i.orderNum)] = i.status;
                }
            retJlbh = string.Join(",", bad);
            rMsg = bad.Count == 0 ? "" : "订单号或门店错误:" + retJlbh;
        }
        #endregion

        #region CRM / ERP pushes
        public static bool SendXsjlToErp(string content, string companyCode, ref string rMsg)
        {
            string response = "";
            return Push("ERP.SAVE.XSJL", content, companyCode, ref rMsg, ref response);
        }

        public static bool SendXsjlToCrm(string content, string companyCode, ref string rMsg, ref string response)
        {
            return Push("CRM.SAVE.XSJL", content, companyCode, ref rMsg, ref response);
        }

        public static bool SendPreCheckToCrm(string content, string companyCode, ref string rMsg)
        {
            string response = "";
            return Push("CRM.PRECHECK", content, companyCode, ref rMsg, ref response);
        }

        public static bool SendConfirmCheckToCrm(string content, string companyCode, ref string rMsg)
        {
            string response = "";
            return Push("CRM.CONFIRMCHECK", content, companyCode, ref rMsg, ref response);
        }

        /// <summary>Points of a sales bill: one per full yuan of the amounts it lists (xsje/amount/totalMoney).</summary>
        public static bool CalCrmBillCent(string content, string companyCode, ref string rMsg, ref string response)
        {
            if (!Push("CRM.CALCCENT", content, companyCode, ref rMsg, ref response)) return false;
            decimal sum = 0, d;
            foreach (var p in ((JContainer)JToken.Parse(content)).Descendants().OfType<JProperty>())
                if (new[] { "xsje", "amount", "totalmoney" }.Contains(p.Name.ToLowerInvariant()) && p.Value is JValue
                    && decimal.TryParse(p.Value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out d)) sum += d;
            response = "{\"code\":0,\"msg\":\"ok\",\"cent\":" + Math.Floor(sum).ToString(CultureInfo.InvariantCulture) + "}";
            return true;
        }
        #endregion

        #region CanDao
        private static bool CanDao(string orderId, string companyCode, Func<string, string> next, ref string rMsg)
        {
            if (Empty(orderId)) { rMsg = "餐道订单号为空"; return false; }
            lock (_lock)
            {
                string state, err;
                _candao.TryGetValue(K(companyCode, orderId), out state);
                err = next(state);
                if (err != null) { rMsg = err + ":" + orderId; return false; }
            }
            return true;
        }

        public static bool CanDaoOrderCheck(CandDaoOrderCheckRequest request, string companyCode, ref string rMsg)
        {
            string k = K(companyCode, request == null ? null : request.orderId);
            if (!CanDao(request == null ? null : request.orderId, companyCode, s => s == "cancelled" ? "餐道订单已取消" : null, ref rMsg)) return false;
            lock (_lock) _candao[k] = "checked";
            rMsg = "";
            return true;
        }

        public static bool CanDaoOrderCancel(CandDaoOrderCancelRequest request, string companyCode, ref string rMsg)
        {
            string id = request == null ? null : request.orderId;
            if (!CanDao(id, companyCode, s => s == "cancelled" ? "餐道订单已取消" : null, ref rMsg)) return false;
            lock (_lock) _candao[K(companyCode, id)] = "cancelled";
            rMsg = "餐道订单已取消:" + id;
            return true;
        }

        /// <summary>status 3 agrees to the refund, 4 refuses it (with a reason).</summary>
        public static bool CanDaoRefundAgreeOrReject(CandDaoRefundAgreeOrRejectRequest request, string companyCode, out string rMsg)
        {
            rMsg = "";
            string id = request == null ? null : request.orderId;
            if (request != null && request.status != 3 && (request.status != 4 || Empty(request.refuseReason))) { rMsg = "退款处理参数错误"; return false; }
            if (!CanDao(id, companyCode, s => s != null && s.StartsWith("refund") ? "餐道退款已处理" : null, ref rMsg)) return false;
            lock (_lock) _candao[K(companyCode, id)] = request.status == 3 ? "refund-agreed" : "refund-refused";
            return true;
        }
        #endregion

        #region printers, DingTalk, couriers
        public static bool SendPrintMsgToCloud(CloudPrintRequest request, string companyCode, ref string rMsg)
        {
            if (request == null || Empty(request.deviceid) || Empty(request.order_id) || Empty(request.content)) { rMsg = "打印机、单号、内容不能为空"; return false; }
            lock (_lock) _prints[K(companyCode, request.order_id, request.deviceid)] = request.content;
            rMsg = "";
            return true;
        }

        public static void GetYiLianToken(string cloudKey, string companyCode, ref string accessToken, ref string rMsg)
        {
            if (Empty(cloudKey)) { rMsg = "cloud_key为空"; return; }
            lock (_lock)
            {
                var hit = _yiLianTokens.FirstOrDefault(o => o.Value == K(companyCode, cloudKey)).Key;
                if (hit == null) File.WriteAllText(DataFile("yilian", hit = Guid.NewGuid().ToString("N")), _yiLianTokens[hit] = K(companyCode, cloudKey));
                accessToken = hit;
            }
            rMsg = "";
        }

        public static bool SendPrintMsgToYiLianCloud(YiLianMsgRequest request, string companyCode, ref string rMsg)
        {
            if (request == null || Empty(request.machine_code) || Empty(request.origin_id) || Empty(request.content)) { rMsg = "打印机、单号、内容不能为空"; return false; }
            lock (_lock)
            {
                if (Empty(request.access_token) || !File.Exists(DataFile("yilian", request.access_token))) { rMsg = "access_token无效"; return false; }
                _prints[K(companyCode, request.origin_id, request.machine_code)] = request.content;
            }
            rMsg = "";
            return true;
        }

        public static bool SendDingDingMsg(dingdingRequest request, ref string rMsg)
        {
            if (request == null || request.agent_id <= 0 || request.msg == null || Empty(request.msg.msgtype) || request.msg.text == null || Empty(request.msg.text.content))
            { rMsg = "钉钉消息参数错误"; return false; }
            if (request.to_all_user != "true" && Empty(request.userid_list) && Empty(request.dept_id_list)) { rMsg = "钉钉消息没有接收人"; return false; }
            string response = "";
            return Push("DINGDING", JsonConvert.SerializeObject(request), request.company_code, ref rMsg, ref response);
        }

        public static void GetDepponOrderTrace(string waybillNo, string companyCode, ref List<depponQueryResponseItem> result, ref string rMsg)
        {
            result = new List<depponQueryResponseItem>();
            if (Empty(waybillNo) || !waybillNo.All(char.IsLetterOrDigit)) { rMsg = "运单号错误:" + waybillNo; return; }
            int n;
            lock (_lock)
            {
                if (!_trace.TryGetValue(waybillNo, out n) && File.Exists(DataFile("deppon", waybillNo))) n = int.Parse(File.ReadAllText(DataFile("deppon", waybillNo)));
                _trace[waybillNo] = n = Math.Min(n + 1, _traceSteps.Length);
                File.WriteAllText(DataFile("deppon", waybillNo), n.ToString());
            }
            result.AddRange(_traceSteps.Take(n).Select(s => new depponQueryResponseItem { status = s }));
            rMsg = "";
        }

        public static void GetCarryCompanyInfoList(string type, string companyCode, out List<CarryCompany> list, out string rMsg)
        {
            // The couriers this platform is wired to: carriers_<company>.json ([{code, name}]) of the data folder, as
            // the receipts; none there, none wired. Type "0" asks for all of them.
            string file = DataFile("carriers", companyCode);
            var all = File.Exists(file) ? JsonConvert.DeserializeObject<List<CarryCompany>>(File.ReadAllText(file)) ?? new List<CarryCompany>() : new List<CarryCompany>();
            list = type == "0" ? all : all.Where(o => o.code == type).ToList();
            rMsg = list.Count == 0 ? "没有该类型的物流公司:" + type : "";
        }
        #endregion
    }
}
