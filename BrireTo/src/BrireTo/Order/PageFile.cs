/*
 * Declares the client script and style files as static WebFile fields, each set from a
 * root-relative path string, so WebFile must convert implicitly from a string. BasePage.InitJs
 * puts JQuery, Easyui, BaseCss, layer, BaseUtils and ToolBar at the head of every page's list and
 * then appends whatever the page passes. The other fields only load on pages that name them.
 */
using WebFileLoader;

namespace BrireTo.Order
{
    /// <summary>
    /// The client files the pages name by bundle in InitJs (paths from the web root).
    /// </summary>
    public static class PageFile
    {
        /// <summary>
        /// InitJs lists jQuery before Easyui, layer and the other common files.
        /// </summary>
        public static readonly WebFile JQuery = "/controls/jquery/jquery.min.js";
        public static readonly WebFile JSON2 = "/controls/jquery/json2.js";
        public static readonly WebFile Easyui = "/controls/easyui/jquery.easyui.min.js";
        public static readonly WebFile EasyuiExtension = "/controls/easyui/jquery.easyui.extension.js";
        public static readonly WebFile BaseCss = "/css/base.css";
        public static readonly WebFile BaseUtils = "/controls/BaseUtils/baseutils.js";
        public static readonly WebFile Override = "/controls/BaseUtils/override.js";
        public static readonly WebFile OpenPage = "/controls/BaseUtils/openpage.js";
        public static readonly WebFile layer = "/controls/layer/layer.js";
        /// <summary>
        /// The page scripts that use this plugin must also pass JQuery's dependants themselves only
        /// if they are not among InitJs's six common files.
        /// </summary>
        public static readonly WebFile jquery_plugin_pop = "/controls/jquery/jquery.plugin.pop.js";
        public static readonly WebFile ToolBar = "/controls/ToolBar/toolbar.js";
        public static readonly WebFile PopModel = "/controls/PopModel/popModel.js";
        public static readonly WebFile ReportModel = "/controls/ReportModel/reportModel.js";
        public static readonly WebFile Print = "/controls/print/print.js";
        public static readonly WebFile FusionChart = "/controls/FusionCharts/FusionCharts.js";
        public static readonly WebFile zTree = "/controls/zTree/jquery.ztree.all.min.js";
        public static readonly WebFile BfDdl = "/controls/BF_ddl/bf_ddl.js";
        /// <summary>
        /// The only path here outside "/controls/" or "/css/"; it sits under "/PRJ_BASE/".
        /// </summary>
        public static readonly WebFile DropMenuList = "/PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList.js";
        public static readonly WebFile FileUpload = "/controls/FileUpload/fileupload.js";
        public static readonly WebFile Barcode = "/controls/jquery/jquery.barcode.js";
    }
}
