/*
 * Loads the OrderYFDR page's client resources on page load: the file upload control, the page
 * script and the easyui extension.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.OrderYFDR
{
    public class OrderYFDR : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(new WebFileLoader.WebFile[] {PageFile.FileUpload, "/Page_Base/OrderYFDR/OrderYFDR_j.js",PageFile.EasyuiExtension});
        }
    }
}
