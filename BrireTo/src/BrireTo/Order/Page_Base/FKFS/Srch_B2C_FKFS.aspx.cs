/*
 * Loads the payment-method search page's scripts through InitJs: the shared PageFile.BfDdl entry,
 * the easyui datagrid detail-view extension and the page's own Srch_B2C_FKFS.js.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.FKFS
{
    public partial class Srch_B2C_FKFS : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl,
            (WebFile)"controls/easyui/datagrid-detailview.js",
            (WebFile)"Page_Base/FKFS/Srch_B2C_FKFS.js"
            );
        }
    }
}
