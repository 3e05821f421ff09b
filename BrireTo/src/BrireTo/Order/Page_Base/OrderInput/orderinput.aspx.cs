/*
 * Loads the base dropdown script set, the drop-menu control script and the order-entry page script
 * on every page load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.OrderInput
{
    public partial class OrderInput : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl,  "controls/DropMenuList/DropMenuList.js",
                 
                "Page_Base/OrderInput/OrderInput_j.js");
        }
    }
}
