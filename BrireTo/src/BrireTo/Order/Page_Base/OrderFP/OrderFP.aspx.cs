/*
 * Loads the OrderFP page's scripts through InitJs: the shared print, barcode and page-opening
 * entries from PageFile and the page's own OrderFP_j.js.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderFP
{
    public partial class OrderFP : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.Print,
                PageFile.Barcode,
                PageFile.OpenPage,(WebFile)"Page_Base/OrderFP/OrderFP_j.js");
        }
    }
}
