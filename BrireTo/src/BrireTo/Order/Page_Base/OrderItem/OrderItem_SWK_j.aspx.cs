/*
 * On load, registers through InitJs, in this order, the BfDdl bundle, the wuliu.css theme, the
 * DropMenuList control, the easyui datagrid detail view and OrderItem_SWK_j.js for this order item
 * page.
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
    public partial class OrderItem_SWK : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(
                PageFile.BfDdl,
                "themes/default/wuliu.css",
                 "controls/DropMenuList/DropMenuList.js",
                 "controls/easyui/datagrid-detailview.js",
                "Page_Base/OrderItem/OrderItem_SWK_j.js"
                );
        }
    }
}
