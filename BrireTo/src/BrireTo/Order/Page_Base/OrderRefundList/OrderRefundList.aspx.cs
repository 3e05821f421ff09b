/*
 * Loads the refund order list page's client resources on page load: the dropdown script, the grid
 * template and stretch scripts with their stylesheet, and the page's own script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.OrderRefundList
{
    public class OrderRefundList : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(new WebFileLoader.WebFile[]{PageFile.BfDdl,
                "controls/DynamicReport_order/GridTemplete.js",
                "themes/default/stretch/updown.css",
                "controls/stretch.js",
                "Page_Base/OrderRefundList/OrderRefundList_j.js"});
        }
    }
}
