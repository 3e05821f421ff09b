/*
 * On load, registers through InitJs the BfDdl, Print, Barcode and OpenPage bundles, followed by
 * the page script OrderKdChange.js.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderKdChange
{
    public partial class OrderKdChange : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(
                 PageFile.BfDdl,
                 PageFile.Print,
                 PageFile.Barcode,
                 PageFile.OpenPage,
                "Page_base/OrderKdChange/OrderKdChange.js");
        }
    }
}
