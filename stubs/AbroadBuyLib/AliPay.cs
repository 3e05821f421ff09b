// Stand-in for the outside library AbroadBuyLib, namespace AbroadBuyLib.AliPay.acquire: the Alipay
// customs-declaration request (alipay.acquire.customs). No Alipay gateway can be reached here: a
// well-formed request gets a new declaration number, kept in memory so that the same request number
// for the same trade answers the same number again; is_success "F" with error for a bad partner/key/
// gateway, result_code "FAIL" with detail_error_des for bad business fields.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AbroadBuyLib.AliPay.acquire
{
    public class AliPay_acquire_customs_Model
    {
        public class AliPay_acquire_customs_Base_Model
        {
            public string partner { get; set; }
            public string _input_charset { get; set; }
            public string sign_type { get; set; }
        }

        public class AliPay_acquire_customs_Apply_Model
        {
            public string out_request_no { get; set; }
            public string trade_no { get; set; }
            public string merchant_customs_code { get; set; }
            public string merchant_customs_name { get; set; }
            public string amount { get; set; }
            public string customs_place { get; set; }
        }

        public class AliPay_acquire_customs_Return_Model
        {
            public string is_success { get; set; }
            public string error { get; set; }
            public string result_code { get; set; }
            public string detail_error_des { get; set; }
            public string trade_no { get; set; }
            public string alipay_declare_no { get; set; }
        }
    }

    public class AliPay_acquire_customs_Handle
    {
        // out_request_no -> { trade_no, alipay_declare_no }
        private static readonly Dictionary<string, string[]> _declared = new Dictionary<string, string[]>();
        private static int _seq;

        public AliPay_acquire_customs_Model.AliPay_acquire_customs_Return_Model AliPay_BuildRequest(
            AliPay_acquire_customs_Model.AliPay_acquire_customs_Base_Model baseModel,
            AliPay_acquire_customs_Model.AliPay_acquire_customs_Apply_Model apply, string url, string key)
        {
            var ret = new AliPay_acquire_customs_Model.AliPay_acquire_customs_Return_Model { is_success = "F" };
            if (baseModel == null || string.IsNullOrEmpty(baseModel.partner)) { ret.error = "ILLEGAL_PARTNER"; return ret; }
            // Only an empty key is refused here, and nothing is signed or sent to url. The Alipay
            // gateway instead checks the request's signature against the partner's key, so a wrong
            // non-empty key passes this stub.
            if (string.IsNullOrEmpty(key)) { ret.error = "ILLEGAL_SIGN"; return ret; }
            if (string.IsNullOrEmpty(url)) { ret.error = "ILLEGAL_SERVICE"; return ret; }
            ret.is_success = "T";
            ret.result_code = "FAIL";
            decimal amount;
            if (apply == null || string.IsNullOrEmpty(apply.trade_no)) ret.detail_error_des = "支付宝交易号为空";
            else if (string.IsNullOrEmpty(apply.out_request_no)) ret.detail_error_des = "报关流水号为空";
            else if (string.IsNullOrEmpty(apply.merchant_customs_code) || string.IsNullOrEmpty(apply.merchant_customs_name)) ret.detail_error_des = "商户海关备案编号或名称为空";
            else if (string.IsNullOrEmpty(apply.customs_place)) ret.detail_error_des = "海关编号为空";
            else if (!decimal.TryParse(apply.amount, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0) ret.detail_error_des = "报关金额不正确:" + apply.amount;
            if (ret.detail_error_des != null) return ret;
            lock (_declared)
            {
                string[] old;
                if (_declared.TryGetValue(apply.out_request_no, out old) && old[0] != apply.trade_no)
                {
                    ret.detail_error_des = "报关流水号" + apply.out_request_no + "已用于其他交易";
                    return ret;
                }
                if (old == null)
                {
                    old = new[] { apply.trade_no, DateTime.Now.ToString("yyyyMMdd") + (++_seq).ToString("D8") };
                    _declared[apply.out_request_no] = old;
                }
                ret.result_code = "SUCCESS";
                ret.trade_no = apply.trade_no;
                ret.alipay_declare_no = old[1];
                return ret;
            }
        }
    }
}
