/*
 * Registers client scripts on page load through InitJs: the PageFile entries Print and
 * DropMenuList, then the page's own PrintModel_j.js script. No other server work runs for this
 * page.
 */
using System;
using System.Web;
using System.Web.Services;
using BaseUtilsNew;
using BrireTo.Order.Model;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebFileLoader;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;

using BrireTo.Order;
namespace BrireTo.Order.Page_Base.OrderPrint
{
    public partial class PrintModel : BasePage_p
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.InitJs(PageFile.Print,PageFile.DropMenuList, "Page_Base/OrderPrint/PrintModel_j.js");
        }
    }
}
