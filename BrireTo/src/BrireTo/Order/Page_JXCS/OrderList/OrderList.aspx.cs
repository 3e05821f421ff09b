/*
 * Code-behind for an order list page that, on each load, registers the shared BfDdl script and
 * then its own page script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_JXCS.OrderList
{
    public class OrderList : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(new WebFileLoader.WebFile[]{
            PageFile.BfDdl,
            "Page_JXCS/OrderList/OrderList_j.js"});
        }
    }
}
