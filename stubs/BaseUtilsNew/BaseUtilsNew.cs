// Stand-in for the outside web utility library BaseUtilsNew: the JSON result envelope and its codes,
// the request-parameter reader, DES and the "_DC" string protection, MD5, string helpers, and the
// company-configuration store (CfgUtils), which here answers from the application's config file.
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace BaseUtilsNew
{
    /// <summary>The JSON envelope every handler returns.</summary>
    public class ResultClass
    {
        public int SuccFlag { get; set; }
        public string ErrorMsg { get; set; }
        public object BackObject { get; set; }
    }

    /// <summary>Codes of ResultClass.SuccFlag; success is 0, failures are negative.</summary>
    public static class ResultType
    {
        public const int Succ = 0;
        public const int success = 0;
        public const int Requesterror = -1;
        public const int CustomError = -2;
        public const int nologin = -99;
    }

    public enum FormatType
    {
        String,
        Text,
        SerialData
    }

    /// <summary>Reads a parameter of the current request (query string, then form); null when absent.</summary>
    public static class WebRequest
    {
        public static string GetRequestParam(string name)
        {
            return GetRequestParam(name, FormatType.String);
        }

        public static string GetRequestParam(string name, FormatType format)
        {
            var ctx = HttpContext.Current;
            if (ctx == null) return null;
            string value = ctx.Request.QueryString[name] ?? ctx.Request.Form[name];
            if (value == null) return null;
            switch (format)
            {
                case FormatType.String:
                    return value.Trim();
                case FormatType.SerialData:
                    return HttpUtility.UrlDecode(value);
                default:
                    return value;
            }
        }
    }

    public static class DES
    {
        public static string DesEncrypt(string text, string key)
        {
            using (var des = Create(key))
            using (var enc = des.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DesDecrypt(string text, string key)
        {
            using (var des = Create(key))
            using (var dec = des.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static DESCryptoServiceProvider Create(string key)
        {
            byte[] k = new byte[8];
            byte[] kb = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(kb, k, Math.Min(8, kb.Length));
            return new DESCryptoServiceProvider { Key = k, IV = k, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
        }
    }

    public class Security
    {
        // The stand-in's own key for the "_DC" protection of SQL text that pages round-trip through the browser.
        private const string DcKey = "stub-dc!";

        public static string Encrypt_DC(string text)
        {
            return DES.DesEncrypt(text ?? "", DcKey);
        }

        public static string Decrypt_DC(string text)
        {
            return Decrypt_DC(text, null);
        }

        public static string Decrypt_DC(string text, string key)
        {
            return DES.DesDecrypt((text ?? "").Replace(' ', '+'), string.IsNullOrEmpty(key) ? DcKey : key);
        }

        public static string GetMD5(string text, string encodingName)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.GetEncoding(encodingName).GetBytes(text ?? ""));
                var sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }

    public static class StringExt
    {
        /// <summary>Joins the parts into one path (later parts taken as relative, either slash); creates nothing.</summary>
        public static string MakeDir(string[] parts)
        {
            string path = parts[0];
            for (int i = 1; i < parts.Length; i++)
                path = Path.Combine(path, (parts[i] ?? "").Replace('\\', '/').TrimStart('/'));
            return path;
        }

        public static string StrNoHtml(this string s)
        {
            if (s == null) return null;
            return HttpUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", "")).Trim();
        }
    }

    public enum DbType
    {
        Oracle,
        MySql
    }

    public class ConfigInfoResult
    {
        public string connStr { get; set; }
        public DbType dbType { get; set; }
        public string password { get; set; }
        public string sysid { get; set; }
        public string userName { get; set; }
    }

    /// <summary>
    /// The company-configuration store. Here a company's database is the connection string named
    /// "company:CODE" in the application's config file; a company without one has no configuration.
    /// </summary>
    public static class CfgUtils
    {
        public static ConfigInfoResult GetConfigInfoList(string companyCode, string sysId, out string msg)
        {
            var cs = ConfigurationManager.ConnectionStrings["company:" + companyCode];
            if (cs == null)
            {
                msg = "no configuration for company " + companyCode;
                return null;
            }
            msg = "";
            var b = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = cs.ConnectionString };
            object user, pwd;
            b.TryGetValue("User ID", out user);
            b.TryGetValue("Password", out pwd);
            return new ConfigInfoResult
            {
                connStr = cs.ConnectionString,
                dbType = (cs.ProviderName ?? "").IndexOf("mysql", StringComparison.OrdinalIgnoreCase) >= 0 ? DbType.MySql : DbType.Oracle,
                password = Convert.ToString(pwd),
                sysid = sysId,
                userName = Convert.ToString(user)
            };
        }
    }
}
