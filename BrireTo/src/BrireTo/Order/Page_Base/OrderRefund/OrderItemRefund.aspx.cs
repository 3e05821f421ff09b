/*
 * Loads the item refund page's client resources on page load: the shared dropdown script, the
 * datagrid detail-view control and the page's own script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.OrderRefund
{
    public class OrderItemRefund : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(new WebFileLoader.WebFile[] { PageFile.BfDdl,"controls/easyui/datagrid-detailview.js","Page_Base/OrderRefund/OrderItemRefund_j.js" });
        }
    }
}
