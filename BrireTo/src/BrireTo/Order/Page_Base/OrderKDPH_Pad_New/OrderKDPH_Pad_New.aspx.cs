/*
 * Registers client scripts on page load through InitJs: the PageFile entries BfDdl, Print, Barcode
 * and OpenPage, then the page's own OrderKDPH_Pad_New_j.js script. The server does nothing else
 * for this page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebFileLoader;
using BaseUtilsNew;


namespace BrireTo.Order.Page_Base.OrderKDPH_Pad_New
{
    public partial class OrderKDPH_Pad_New : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(PageFile.BfDdl,
                        PageFile.Print,
                        PageFile.Barcode,
                        PageFile.OpenPage,
                        "Page_Base/OrderKDPH_Pad_New/OrderKDPH_Pad_New_j.js");
        }


    }
}
