/*
 * Each page load passes shared PageFile scripts plus this page's own script to the inherited
 * InitJs.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MyControlsNew;
using WebFileLoader;

namespace BrireTo.Order.Page_CW.OrderJSD
{
    public partial class OrderJSD : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The plain string path converts implicitly to WebFile.
            InitJs(new WebFile[] { PageFile.zTree, PageFile.Print, "Page_CW/OrderJSD/OrderJSD_j.js" });
        }
    }
}
