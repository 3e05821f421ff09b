/*
 * Registers shared page scripts, including the zTree and JSON2 files, and the DefineDYYH_j.js
 * script on load; it has no other logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.DefineUser
{
    public class DefineDYYH : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.Override, PageFile.OpenPage, PageFile.zTree,PageFile.JSON2, "Page_Base/DefineDYYH/DefineDYYH_j.js");
        }
    }
}
