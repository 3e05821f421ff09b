/*
 * On page load, passes four shared PageFile entries and the page's own OrderKdph_j.js to InitJs,
 * and does nothing else.
 */
using BaseUtilsNew;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_CW.OrderKdph
{
    public class OrderKdph : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl, PageFile.Print, PageFile.Barcode, PageFile.OpenPage
                , "Page_CW/OrderKdph/OrderKdph_j.js"
            );
        }
    }
}
