// Stand-in for the WeChat official-account API that WeiXinBLL calls over HTTP (appSetting "WeiXinApiUrl"):
// /cgi-bin/token, /cgi-bin/ticket/getticket and /cgi-bin/message/template/send, served on 127.0.0.1 by an
// HttpListener. Tokens are issued for an appid/secret pair and remembered; a template message needs a token
// issued here, an openid and a template id, and is appended to outbox/weixin_<date>.txt instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeiXinApi
{
    public static class WeiXinServer
    {
        private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        private static HttpListener _listener;
        private static int _seq;

        /// <summary>Serves the API at url (e.g. http://127.0.0.1:8181/) from now on; a second call does nothing.</summary>
        public static void Start(string url)
        {
            lock (Tokens)
            {
                if (_listener != null || string.IsNullOrEmpty(url)) return;
                _listener = new HttpListener();
                _listener.Prefixes.Add(url.TrimEnd('/') + "/");
                _listener.Start();
            }
            new Thread(() => { while (true) Serve(_listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private static void Serve(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            object ret;
            lock (Tokens)
            {
                string path = ctx.Request.Url.AbsolutePath, token = q["access_token"] ?? "";
                // Any non-empty appid and secret get a token, and grant_type is never read. The
                // WeChat API checks the secret against the appid and requires
                // grant_type=client_credential.
                if (path.EndsWith("/cgi-bin/token"))
                    ret = string.IsNullOrEmpty(q["appid"]) || string.IsNullOrEmpty(q["secret"]) ? Err(40013, "invalid appid")
                        : Issue(q["appid"]);
                else if (!Tokens.ContainsKey(token)) ret = Err(40001, "invalid credential, access_token is invalid");
                else if (path.EndsWith("/cgi-bin/ticket/getticket")) ret = new { errcode = 0, errmsg = "ok", ticket = "TICKET_" + token, expires_in = 7200 };
                else if (path.EndsWith("/cgi-bin/message/template/send")) ret = Send(Tokens[token], JObject.Parse(body));
                else ret = Err(404, "unknown api " + path);
            }
            byte[] b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ret));
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        private static object Err(int code, string msg) { return new { errcode = code, errmsg = msg }; }

        private static object Issue(string appid)
        {
            string token = "TOKEN_" + (++_seq).ToString("D6") + "_" + Guid.NewGuid().ToString("N");
            Tokens[token] = appid;
            // The token stays valid for as long as the process runs, despite expires_in. WeChat
            // tokens stop working after that many seconds.
            return new { access_token = token, expires_in = 7200 };
        }

        private static object Send(string appid, JObject msg)
        {
            string openid = (string)msg["touser"], template = (string)msg["template_id"];
            if (string.IsNullOrEmpty(openid)) return Err(40003, "invalid openid");
            if (string.IsNullOrEmpty(template)) return Err(40037, "invalid template_id");
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "weixin_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                + "\t" + appid + "\t" + openid + "\t" + template + "\t" + msg["data"].ToString(Formatting.None) + Environment.NewLine, new UTF8Encoding(false));
            return new { errcode = 0, errmsg = "ok", msgid = ++_seq };
        }
    }
}
