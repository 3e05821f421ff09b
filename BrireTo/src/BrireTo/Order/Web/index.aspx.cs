/*
 * Shows the signed-in user's name in a label on the first, non-postback load, taken from
 * CurrentUsr inherited from BasePage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrireTo.Order.Web
{
    public class index : BasePage
    {
        protected Label lblUserName;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                lblUserName.Text = CurrentUsr.PERSON_NAME;
            }
        }


    }
}
