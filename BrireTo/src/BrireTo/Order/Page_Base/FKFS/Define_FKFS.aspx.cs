/*
 * Loads the Define_FKFS page's scripts by passing the shared PageFile.BfDdl entry and the page's
 * own Define_FKFS.js to InitJs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebFileLoader;

namespace BrireTo.Order.Page_Base.FKFS
{
    public partial class Define_FKFS : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl,
                (WebFile)"Page_Base/FKFS/Define_FKFS.js"
                );
        }
    }
}
