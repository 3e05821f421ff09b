/*
 * Code-behind for the OrderJSDXNT page; loading it registers the zTree, print and barcode scripts
 * plus the page script through InitJs.
 */
using BrireTo.Order.BLL;
using System;
using WebFileLoader;

namespace BrireTo.Order.Page_CW.OrderJSDXNT
{
    public partial class OrderJSDXNT : BasePage_p
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.zTree, PageFile.Print, PageFile.Barcode,

                "Page_CW/OrderJSDXNT/OrderJSDXNT_j.js");
        }
    }
}
