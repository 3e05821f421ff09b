/*
 * On load, registers the shared BfDdl bundle and the OrderItem_j.js script through InitJs, so the
 * order item page's behaviour comes from that script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderItem
{
    public partial class OrderItem : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(
                PageFile.BfDdl,
                "Page_Base/OrderItem/OrderItem_j.js"
                );
        }
    }
}
