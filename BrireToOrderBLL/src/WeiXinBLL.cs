/*
 * Each instance caches the access token and JS-API ticket it fetched, so while fetches succeed
 * each is requested at most once per object; the ticket request needs the token and gets it
 * through the same cached property. Every request goes through Call, which builds the URL, sends a
 * GET or a JSON POST and turns any failure into an empty JObject.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// WeChat official-account calls of one account (WeiXinInfoType): access token, JS-API ticket and
    /// template messages. Settings come from appSettings: "WeiXinApiUrl" (the API root),
    /// "WeiXin.AppId.{type}", "WeiXin.AppSecret.{type}" and "WeiXin.Template.{key}" (template id of a key).
    /// A failed call is logged and answers an empty token/ticket or false.
    /// </summary>
    public class WeiXinBLL : BaseBLL
    {
        private readonly int _type;
        private string _accessToken;
        private string _jsapiTicket;

        public WeiXinBLL(int type)
        {
            _type = type;
        }

        /// <summary>
        /// A missing key reads as an empty string rather than null, so callers can concatenate it
        /// without checks.
        /// </summary>
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        private JObject Call(string path, object body)
        {
            try
            {
                using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                {
                    string url = Setting("WeiXinApiUrl").TrimEnd('/') + path;
                    // A null body means a GET; otherwise the body is serialized with Json.NET and
                    // posted as UTF-8 text.
                    string ret = body == null ? wc.DownloadString(url) : wc.UploadString(url, JsonConvert.SerializeObject(body));
                    return JObject.Parse(ret);
                }
            }
            catch (Exception ex)
            {
                // Network, HTTP and parse errors all end here; the empty JObject makes the indexer
                // lookups of the callers yield null instead of throwing.
                _log.Error("微信接口调用失败", path, ex);
                return new JObject();
            }
        }

        public string Access_Token
        {
            get
            {
                // An empty cache, including one left empty by a failed fetch, triggers a new
                // request on the next read.
                if (string.IsNullOrEmpty(_accessToken))
                {
                    // A reply without access_token, such as an error reply, becomes "" rather than
                    // null.
                    _accessToken = (string)Call("/cgi-bin/token?grant_type=client_credential&appid=" + Uri.EscapeDataString(Setting("WeiXin.AppId." + _type))
                        + "&secret=" + Uri.EscapeDataString(Setting("WeiXin.AppSecret." + _type)), null)["access_token"] ?? "";
                }
                return _accessToken;
            }
        }

        public string Jsapi_Ticket
        {
            get
            {
                if (string.IsNullOrEmpty(_jsapiTicket))
                {
                    // Reading Access_Token here fetches the token first if this object has none
                    // yet.
                    _jsapiTicket = (string)Call("/cgi-bin/ticket/getticket?type=jsapi&access_token=" + Uri.EscapeDataString(Access_Token), null)["ticket"] ?? "";
                }
                return _jsapiTicket;
            }
        }

        /// <summary>发送模板消息: data 依次为 first, keyword1.., remark</summary>
        private bool SendTemplate(string key, string openid, params string[] data)
        {
            var values = new JObject();
            for (int i = 0; i < data.Length; i++)
            {
                // Names follow position: four values become first, keyword1, keyword2, remark; two
                // values become first and remark, and one value only first.
                string name = i == 0 ? "first" : (i == data.Length - 1 ? "remark" : "keyword" + i);
                values[name] = new JObject { ["value"] = data[i] ?? "" };
            }
            var ret = Call("/cgi-bin/message/template/send?access_token=" + Uri.EscapeDataString(Access_Token),
                new JObject { ["touser"] = openid, ["template_id"] = Setting("WeiXin.Template." + key), ["data"] = values });
            // A missing errcode casts to null, which is not 0, so the empty reply of a failed Call
            // counts as failure.
            bool ok = (int?)ret["errcode"] == 0;
            if (!ok) _log.Error("微信模板消息发送失败", key, openid, ret.ToString());
            return ok;
        }

        /// <summary>团购券发放通知: 会员, 订单号, 券号, 商品, 数量, 金额, 取货地址</summary>
        public void CWSendWeiXinTemplate(string key, string openid, string jlbh, string name, string pwdlist, string spname, string spsl, string xsje, string address, string ddly)
        {
            SendTemplate(key, openid, name, jlbh, pwdlist, spname, spsl, xsje, ddly, address);
        }

        /// <summary>自提到店通知: 订单号, 门店, 时间</summary>
        public bool CWZTWeiXinTemplate(string key, string openid, string jlbh, string fdmc, string czrq)
        {
            // Five values map to first, keyword1, keyword2, keyword3 and remark, the last one
            // empty.
            return SendTemplate(key, openid, jlbh, jlbh, fdmc, czrq, "");
        }
    }
}
