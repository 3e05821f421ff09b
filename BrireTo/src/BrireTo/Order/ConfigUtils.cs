using System.Web;
using BaseUtilsNew;

namespace BrireTo.Order
{
    /// <summary>
    /// The signed-in company: the cookie (or request parameter) m_AuthId carries "companyCode#personId"
    /// DES-encrypted, read as BaseDAL reads it.
    /// </summary>
    public static class ConfigUtils
    {
        /// <summary>{ companyCode, personId } of the request; null without a valid m_AuthId.</summary>
        public static string[] GetAuth()
        {
            var context = HttpContext.Current;
            var authId = context == null ? "" : context.Request["m_AuthId"];
            if (string.IsNullOrEmpty(authId))
            {
                authId = context == null || context.Request.Cookies["m_AuthId"] == null ? "" : context.Request.Cookies["m_AuthId"].Value;
            }
            if (string.IsNullOrEmpty(authId))
            {
                return null;
            }
            try
            {
                var auth = DES.DesDecrypt(authId.Replace("#", ""), "YOUR_DES_KEY").Split('#');
                return auth.Length < 2 ? null : auth;
            }
            catch
            {
                return null;
            }
        }

        public static string GetCompanyCode()
        {
            var auth = GetAuth();
            return auth == null ? "" : auth[0];
        }
    }
}
