/*
 * Registers client scripts on page load through InitJs: the PageFile entries BfDdl and
 * EasyuiExtension, then the page's own OrderList_j.js script. Nothing else runs on the server.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebFileLoader;
using BaseUtilsNew;

namespace BrireTo.Order.Page_Base.OrderList
{
    public partial class OrderList : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(PageFile.BfDdl,
                         PageFile.EasyuiExtension,
                        "Page_Base/OrderList/OrderList_j.js");

        }
    }
}
