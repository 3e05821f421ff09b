/*
 * On load, registers through InitJs the BfDdl bundle, the easyui datagrid detail view and
 * OrderItem_XNK_j.js for the XNK order item page.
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
    public partial class OrderItem_XNK : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(
                PageFile.BfDdl, 
                "controls/easyui/datagrid-detailview.js",
                "Page_Base/OrderItem/OrderItem_XNK_j.js"
                );
        }
    }
}
