/*
 * Loads the OrderFPItem page's scripts through InitJs: the shared print, barcode and page-opening
 * entries from PageFile and OrderFPItem_j.js.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderFP
{
    public partial class OrderFPItem : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.Print, PageFile.Barcode, PageFile.OpenPage,(WebFile)"Page_Base/OrderFP/OrderFPItem_j.js");
        }
    }
}
