/*
 * Code-behind for the cloud-print page; loading it registers the dropdown, EasyUI extension and
 * page scripts through InitJs.
 */
using System;

namespace BrireTo.Order.Page_Base.CloudPrint
{
    public partial class CloudPrint : BasePage_p
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs(PageFile.BfDdl, PageFile.EasyuiExtension, "/Page_Base/usercontrols/BF_ddl/BF_ddl.js", "Page_Base/CloudPrint/CloudPrint.js");
        }
    }
}
