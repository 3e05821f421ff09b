/*
 * Loads the order-review page's scripts through InitJs: the shared PageFile.BfDdl entry, the
 * easyui datagrid detail-view extension and the page's own OrderCheck_j.js.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.OrderCheck
{
    public partial class OrderCheck : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl,
            (WebFile)"controls/easyui/datagrid-detailview.js",
            (WebFile)"Page_Base/OrderCheck/OrderCheck_j.js"
            );
        }
    }
}
