/*
 * HTTP handler that answers every request with the plain-text body "Hello World", whatever the
 * request contains.
 */
using System.Web;

namespace BrireTo.Order.Print
{
    /// <summary>
    /// PrintModelTest 的摘要说明
    /// </summary>
    public class PrintModelTest : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
