/*
 * Registers the shared page and file-upload scripts plus its own DefineKJGCARRY_j.js on load and
 * has no other logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Page_Base.DefineKJGCARRY
{
    public class DefineKJGCARRY : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs( PageFile.OpenPage, PageFile.FileUpload, "Page_Base/DefineKJGCARRY/DefineKJGCARRY_j.js");
        }
    }
}
