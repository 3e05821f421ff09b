/*
 * On load, registers through InitJs the BfDdl, Print, Barcode, OpenPage and EasyuiExtension
 * bundles, followed by the page script OrderKdph_j.js.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderKdph
{
    public partial class OrderKdph : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(
                 PageFile.BfDdl,
                 PageFile.Print,
                 PageFile.Barcode,
                 PageFile.OpenPage,
                 PageFile.EasyuiExtension,
                "Page_Base/OrderKdph/OrderKdph_j.js");
        }
    }
}
