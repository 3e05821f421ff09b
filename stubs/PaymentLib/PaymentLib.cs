// Stand-in for the outside payment library PaymentLib (bank / WeChat payment gateways: pay request, QR/JSAPI
// prepay, payment query, refund, parsing the gateway's notification). No gateway can be reached, so nothing is
// ever paid here: a payment query or notification answers "not paid" and a refund is refused, unless a test's
// own call to PayLib.SetTestPayment has recorded the order as paid (and refundable). Requests that are not
// well-formed get SuccessType.Failure with a Msg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace PaymentLib
{
    public enum BankType { WebPost, WeiXin }

    public enum SuccessType { Failure, Success, Valuecard }

    public enum CurrencyType { CNY }

    /// <summary>Bank settings; filled by property name from the payment method's config rows.</summary>
    public class PayBaseInfo
    {
        public string MerId { get; set; }
        public string Sign { get; set; }
        public string SignMethod { get; set; }
        public string BackPayUri { get; set; }
        public Encoding Charset { get; set; }
        public BankType BankType { get; set; }
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    public class PayInfo
    {
        public string Ip { get; set; }
        public int Je { get; set; }
        public string OrderNumber { get; set; }
        public DateTime OrderTime { get; set; }
        public string SpName { get; set; }
    }

    public class EwmInfo
    {
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    public class SchInfo
    {
        public string OrderNumber { get; set; }
        public DateTime OrderTime { get; set; }
        public string Qid { get; set; }
    }

    public class RefundInfo
    {
        public SortedDictionary<string, string> AppPram { get; set; }
        public CurrencyType Currency { get; set; }
        public int Je { get; set; }
        public string OrderNumber { get; set; }
        public string OrderNumber_Old { get; set; }
    }

    public class CallBackInfo
    {
        public string CupReserved2 { get; set; }
        public string Msg { get; set; }
        public int OrderAmount { get; set; }
        public string OrderNumber { get; set; }
        public string Qid { get; set; }
        public DateTime RespTime { get; set; }
        public SuccessType Type { get; set; }
    }

    public class PayLib
    {
        private class Paid { public int Amount, Refunded; public bool Refundable; public string Qid; public DateTime Time; }
        private static readonly Dictionary<string, Paid> _paid = new Dictionary<string, Paid>();
        private static readonly object _lock = new object();
        private static int _seq;
        private readonly PayBaseInfo _info;

        public PayLib(PayBaseInfo info) { _info = info; }

        /// <summary>Test hook, the only way anything becomes paid here: the gateway will report orderNumber (the
        /// merchant order / payment number) as paid with amount (in cents); refundable lets refunds against it
        /// succeed up to that amount.</summary>
        public static void SetTestPayment(string orderNumber, int amount, bool refundable)
        {
            lock (_lock) _paid[orderNumber] = new Paid { Amount = amount, Refundable = refundable, Qid = "Q" + (++_seq).ToString("D8"), Time = DateTime.Now };
        }

        private static CallBackInfo Fail(string no, string msg)
        {
            return new CallBackInfo { Type = SuccessType.Failure, OrderNumber = no, Msg = msg, RespTime = DateTime.Now };
        }

        private static string Get(IDictionary<string, string> d, params string[] keys)
        {
            if (d == null) return null;
            foreach (var k in keys)
            {
                var hit = d.Keys.FirstOrDefault(o => string.Equals(o, k, StringComparison.OrdinalIgnoreCase));
                if (hit != null) return d[hit];
            }
            return null;
        }

        public string Pay(PayInfo info, out string zfdbh)
        {
            zfdbh = "";
            if (_info == null || info == null || string.IsNullOrEmpty(info.OrderNumber) || info.Je <= 0) return "";
            zfdbh = info.OrderNumber;
            return string.Format("merId={0}&orderId={1}&txnAmt={2}&txnTime={3:yyyyMMddHHmmss}&backUrl={4}",
                HttpUtility.UrlEncode(_info.MerId ?? ""), HttpUtility.UrlEncode(info.OrderNumber), info.Je, info.OrderTime, HttpUtility.UrlEncode(_info.BackPayUri ?? ""));
        }

        /// <summary>QR / JSAPI prepay: only builds the prepay string; the order stays unpaid.</summary>
        public CallBackInfo GetEwm(EwmInfo info)
        {
            var p = info == null ? null : info.AppPram;
            string no = Get(p, "Out_trade_no"), nonce = Get(p, "Nonce_str");
            int fee;
            if (_info == null) return Fail(no, "未配置银行参数");
            if (string.IsNullOrEmpty(no) || string.IsNullOrEmpty(nonce) || !int.TryParse(Get(p, "Total_fee"), out fee) || fee <= 0) return Fail(no, "下单参数错误");
            string prepay = "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + ((no + fee + nonce).GetHashCode() & 0x7fffffff).ToString("D10");
            long ts = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            return new CallBackInfo
            {
                Type = SuccessType.Success, OrderNumber = no, OrderAmount = fee, RespTime = DateTime.Now,
                CupReserved2 = string.Format("partnerid={0}&prepayid={1}&noncestr={2}&timestamp={3}", _info.MerId, prepay, nonce, ts)
            };
        }

        private CallBackInfo Answer(string no, int? amount)
        {
            Paid p;
            lock (_lock)
            {
                if (string.IsNullOrEmpty(no) || !_paid.TryGetValue(no, out p)) return Fail(no, "未支付");
                if (amount.HasValue && amount.Value != p.Amount) return Fail(no, "支付金额不符");
                return new CallBackInfo { Type = SuccessType.Success, OrderNumber = no, OrderAmount = p.Amount, Qid = p.Qid, RespTime = p.Time, Msg = "" };
            }
        }

        public CallBackInfo Sch(SchInfo info)
        {
            if (_info == null) return Fail(info == null ? null : info.OrderNumber, "未配置银行参数");
            if (info == null) return Fail(null, "查询参数错误");
            CallBackInfo r;
            lock (_lock) r = Answer(!string.IsNullOrEmpty(info.Qid) && _paid.ContainsKey(info.Qid) ? info.Qid : info.OrderNumber, null);
            // The answer names the payment number (Qid of the query) the shop stored with the payment request.
            if (!string.IsNullOrEmpty(info.Qid)) r.OrderNumber = info.Qid;
            return r;
        }

        public CallBackInfo Refund(RefundInfo info)
        {
            if (_info == null) return Fail(info == null ? null : info.OrderNumber, "未配置银行参数");
            if (info == null || string.IsNullOrEmpty(info.OrderNumber) || info.Je <= 0) return Fail(null, "退款参数错误");
            string old = string.IsNullOrEmpty(info.OrderNumber_Old) ? info.OrderNumber : info.OrderNumber_Old;
            lock (_lock)
            {
                Paid p;
                if (!_paid.TryGetValue(old, out p)) return Fail(info.OrderNumber, "原交易未支付");
                if (!p.Refundable) return Fail(info.OrderNumber, "原交易不可退款");
                if (p.Refunded + info.Je > p.Amount) return Fail(info.OrderNumber, "退款金额大于可退金额");
                p.Refunded += info.Je;
                return new CallBackInfo { Type = SuccessType.Success, OrderNumber = info.OrderNumber, OrderAmount = info.Je, Qid = "R" + (++_seq).ToString("D8"), RespTime = DateTime.Now, Msg = "" };
            }
        }

        /// <summary>Reads the gateway's notification (form fields, or an XML/query-string body): it is taken as a
        /// payment only when the order it names is paid here.</summary>
        public CallBackInfo GetPost(HttpContext context, BankType bankType)
        {
            if (context == null) return Fail(null, "没有通知内容");
            var form = context.Request.Form;
            if (form.Count == 0) return GetPost(context.Request.InputStream, bankType);
            return Notice(form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]));
        }

        public CallBackInfo GetPost(Stream input, BankType bankType)
        {
            if (input == null) return Fail(null, "没有通知内容");
            string body = new StreamReader(input, Encoding.UTF8).ReadToEnd().Trim();
            var d = new Dictionary<string, string>();
            try
            {
                if (body.StartsWith("<")) foreach (var e in XElement.Parse(body).Elements()) d[e.Name.LocalName] = e.Value;
                else foreach (var kv in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))   // not HttpUtility: outside a web host it swaps the config system
                        d[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
            }
            catch (Exception ex) { return Fail(null, "通知格式错误:" + ex.Message); }
            return Notice(d);
        }

        private CallBackInfo Notice(Dictionary<string, string> d)
        {
            string no = Get(d, "out_trade_no", "orderId", "OrderNumber"), amt = Get(d, "total_fee", "txnAmt", "OrderAmount");
            int a;
            if (_info == null) return Fail(no, "未配置银行参数");
            if (string.IsNullOrEmpty(no)) return Fail(no, "通知缺少订单号");
            return Answer(no, amt != null && int.TryParse(amt, out a) ? a : (int?)null);
        }

        /// <summary>Would tell the gateway whether the shop took the notification; there is no gateway to tell.</summary>
        public void NotifyBankProcessResult(bool processed, string msg) { }
    }
}

namespace PaymentLib.Wx
{
    public static class CommonUtil
    {
        private static readonly Random _rnd = new Random();

        /// <summary>A fresh 32-character random nonce.</summary>
        public static string CreateNoncestr()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var sb = new StringBuilder(32);
            lock (_rnd) for (int i = 0; i < 32; i++) sb.Append(chars[_rnd.Next(chars.Length)]);
            return sb.ToString();
        }
    }
}
