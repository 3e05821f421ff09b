/*
 * Code-behind for a print page whose load only registers the shared Print script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Print
{
    public class PrintTest : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(new WebFileLoader.WebFile[]{PageFile.Print});
        }
    }
}
