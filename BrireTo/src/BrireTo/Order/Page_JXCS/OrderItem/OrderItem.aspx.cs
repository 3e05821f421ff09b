/*
 * Code-behind for an order item page. It declares server-side controls that the markup binds to: a
 * form, a table, two text inputs and a tip element. On each load it registers the shared BfDdl
 * script followed by the page's own script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_JXCS.OrderItem
{
    public class OrderItem : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlTable tb_HDFKFS;
        protected System.Web.UI.HtmlControls.HtmlInputText lblJf;
        protected System.Web.UI.HtmlControls.HtmlInputText tb_pjh;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div_tip;
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(new WebFileLoader.WebFile[]{
            PageFile.BfDdl,
            "Page_JXCS/OrderItem/OrderItem_j.js"});
        }
    }
}
