// Stand-in for the central sign-in service, which is not in the code: signs an operator of the database in.
// GET/POST login.ashx?logname=...&password=...[&company=...] checks the operator (B2C_CZY, password stored
// through pg_encrypt_decrypt) and sets the cookie m_AuthId = DES("companyCode#PERSON_ID") that the site reads;
// op=logout clears it. The company is the parameter, else the appSetting "companyCode".
using System.Configuration;
using System.Web;

namespace LoginServiceLib
{
    public class SignIn : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            if (context.Request["op"] == "logout")
            {
                context.Response.Cookies.Add(new HttpCookie("m_AuthId", "") { Expires = System.DateTime.Now.AddDays(-1), Path = "/" });
                if (context.Session != null) context.Session.Abandon();
                context.Response.Write("{\"SuccFlag\":0}");
                return;
            }
            string company = context.Request["company"] ?? ConfigurationManager.AppSettings["companyCode"];
            var dt = DataProvider.DBHelper.GetDataProvider(null).ExecuteTable(
                "SELECT PERSON_ID FROM B2C_CZY WHERE UPPER(LOGNAME) = UPPER(:LOGNAME) AND PASSWORD = pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:PWD, 1)",
                new { LOGNAME = context.Request["logname"] ?? "", PWD = context.Request["password"] ?? "" });
            if (dt.Rows.Count == 0 || string.IsNullOrEmpty(company))
            {
                context.Response.Write("{\"SuccFlag\":-1,\"ErrorMsg\":\"用户名或密码错误\"}");
                return;
            }
            string authId = BaseUtilsNew.DES.DesEncrypt(company + "#" + dt.Rows[0]["PERSON_ID"], "YOUR_DES_KEY");
            context.Response.Cookies.Add(new HttpCookie("m_AuthId", authId) { HttpOnly = true, Path = "/" });
            context.Response.Write("{\"SuccFlag\":0,\"BackObject\":\"" + authId + "\"}");
        }
    }
}
