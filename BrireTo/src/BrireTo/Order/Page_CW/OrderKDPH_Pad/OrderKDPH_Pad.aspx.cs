/*
 * Code-behind for a pad page. On each load it registers the shared PageFile scripts BfDdl, Print,
 * Barcode and OpenPage, followed by the page's own script, through the base page's InitJs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace BrireTo.Order.Page_CW.OrderKDPH_Pad
{
    public class OrderKDPH_Pad : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The page script is listed last, so it loads after the shared scripts it can depend
            // on.
            InitJs(new WebFileLoader.WebFile[]{
            PageFile.BfDdl,
            PageFile.Print,
            PageFile.Barcode,
            PageFile.OpenPage,
            "Page_CW/OrderKdph_Pad/OrderKDPH_Pad_j.js"});
        }
    }
}
