/*
 * Loads the refund order item page's client resources on page load: the dropdown, file upload and
 * print resources plus the page's own script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.OrderRefundItem
{
    public class OrderRefundItem : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(new WebFileLoader.WebFile[]{PageFile.BfDdl,PageFile.FileUpload,PageFile.Print, "Page_Base/OrderRefundItem/OrderRefundItem_j.js"  });
        }
    }
}
