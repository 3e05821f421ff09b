namespace BrireTo.Order.controls.PopModel_order
{
    public partial class popModel
    {
        protected global::System.Web.UI.HtmlControls.HtmlTitle title;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.HiddenField hf_flag;

        protected global::System.Web.UI.WebControls.HiddenField hf_Sql;

        protected global::System.Web.UI.WebControls.HiddenField hf_Col;

        protected global::System.Web.UI.WebControls.HiddenField hf_ReturnField;

        protected global::System.Web.UI.WebControls.HiddenField hf_CheckState;

        protected global::System.Web.UI.WebControls.HiddenField hf_ReturnList;

        protected global::AjaxControlToolkit.TabContainer tabCon;

        protected global::AjaxControlToolkit.TabPanel tabPanel1;

        protected global::System.Web.UI.WebControls.Button btn_query;

        protected global::System.Web.UI.WebControls.Button btnExit;

        protected global::AjaxControlToolkit.TabPanel tabPanel2;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::MyControlsNew.Pager Pager1;

        protected global::System.Web.UI.WebControls.Button btnBack;
    }
}
