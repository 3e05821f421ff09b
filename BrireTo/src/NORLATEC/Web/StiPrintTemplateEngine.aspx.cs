/*
 * Serves a report page. It reads a template name from the request and loads the matching
 * Stimulsoft template stored in the database. It then points the report's data source at a
 * PostgreSQL or Oracle connection, chosen from the active data provider, and fills report
 * variables from query-string values with the same names. The directPrint parameter picks the
 * output: a PDF or Word 2007 file streamed straight into the response, or the on-page
 * StiWebViewer1 control with one of two button setups. For one template name a print-log record is
 * saved before output. All of this runs on the first request only, never on postbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Stimulsoft.Report;
using NORLATEC.Web.controls;
using System.IO;
using DataProvider;
using BrireTo.Order.Manager;
using BrireTo.Order.BLL;
using BrireTo.Order.Manager.Manager_Base;
using Manager_Base = BrireTo.Order.Manager.Manager_Base;
using System.Data.OleDb;
using BrireTo.Order;
using LoginServiceLib;
using NORLATEC.Web.controls.ReportModel;
using BrireTo.Order.Model;
using System.Data.SqlClient;
using BaseUtilsNew;

namespace NORLATEC.Web
{
    public partial class StiPrintTemplateEngine : BasePage_p
    {

        /// <summary>
        /// ASP.NET creates a new page object for each request, so this starts empty every time and
        /// the lookups below always fetch it.
        /// </summary>
        string connectionString = "";
        /// <summary>
        /// The enum member's text becomes the name of the single database entry that replaces the
        /// template's own connections.
        /// </summary>
        string connectionName = BrireTo.Order.Manager.Manager_Base.DbConnection.ORACLE_11G_DB.ToString();
        string tplName = "";
        string directPrint = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs("/controls/Stimulsoft/StiPrintTemplateEngine_j.js");

            if (!this.Page.IsPostBack)
            {
                // "1" gives PDF, "2" the viewer with a save button, "3" Word; any other value,
                // including a missing one, gives the plain viewer.
                directPrint = WebRequest.GetRequestParam("directPrint");
                tplName = WebRequest.GetRequestParam("tplName");
                // Without a template name the page writes the error text and returns before any
                // report is loaded.
                if (string.IsNullOrEmpty(tplName))
                {
                    Response.Clear();
                    Response.Write("参数错误");
                    return;
                }

                // Enum.Parse maps the provider object's class name to an enum member, and it
                // throws if that class name is not a member.
                Manager_Base.EnumDataProvider dbType = (Manager_Base.EnumDataProvider)Enum.Parse(typeof(Manager_Base.EnumDataProvider), _dataProvider.GetType().Name);
                if (dbType == Manager_Base.EnumDataProvider.PostgreSqlDataProvider || dbType == Manager_Base.EnumDataProvider.yunPostgreSqlDataProvider)  //如果是PGDB
                {
                    // PostgreSQL-backed systems look up their own template variant, so "tpl_x" is
                    // fetched as "tpl_x_POLARDB".
                    tplName = tplName + "_POLARDB";
                }
                LoginAuthorise.SetStimulsoftLicense();//设置Stimulsoft license
                var report = new StiReport();
                var blao = new AOrderBLL();
                // Only the first returned row is used: CONTENT holds the serialized template and
                // MS the report name.
                DataTable dtPB = blao.getPrintmb(tplName);
                if (dtPB == null || dtPB.Rows.Count <= 0)
                {
                    Response.Clear();
                    Response.Write("无相关模板");
                    return;
                }
                report.LoadFromString(dtPB.Rows[0]["CONTENT"].ToString());
                report.ReportName = dtPB.Rows[0]["MS"].ToString();

                if (dbType == Manager_Base.EnumDataProvider.PostgreSqlDataProvider || dbType == Manager_Base.EnumDataProvider.yunPostgreSqlDataProvider)  //如果是PGDB 
                {
                    tplName = tplName + "_POLARDB";

                    if (string.IsNullOrEmpty(connectionString))
                    {
                        connectionString = BrireTo.Order.Manager.Manager_Base.BaseClass.GetNORLATECOracleConnectionString(ConfigUtils.GetCompanyCode());
                    }
                    var database = new Stimulsoft.Report.Dictionary.StiPostgreSQLDatabase(connectionName, connectionString);
                    // Clearing first drops any connections saved inside the template, so every
                    // report query runs through the connection added here.
                    report.Dictionary.Databases.Clear();
                    report.Dictionary.Databases.Add(database);
                }
                else
                {
                    if (string.IsNullOrEmpty(connectionString))
                    {
                        connectionString = BrireTo.Order.Manager.Manager_Base.BaseClass.GetNORLATECOracleConnectionString(ConfigUtils.GetCompanyCode());
                    }
                    var database = new Stimulsoft.Report.Dictionary.StiOracleDatabase(connectionName, connectionString);
                    report.Dictionary.Databases.Clear();
                    report.Dictionary.Databases.Add(database);
                }
                //集成参数--动态传值
                string qz = "";
                if (report.Dictionary.Variables.Count > 0)
                {
                    foreach (Stimulsoft.Report.Dictionary.StiVariable var in report.Dictionary.Variables)
                    {
                        // A variable named X with "?X=100" gets Value "100"; an absent or empty
                        // parameter leaves the template's default in place.
                        qz = Request.QueryString[var.Name];
                        if (!string.IsNullOrEmpty(qz))
                        {
                            var.Value = qz;
                        }

                    }
                }



                //记录打印日志（直接打印会结束响应，须先记录）
                if (tplName == "tpl_shjsddy")
                {
                    // The comparison uses tplName after any suffixing above, so only an exact
                    // match writes the log.
                    PrintReportRecord(report);
                }
                if (directPrint == "1")
                {
                    DirectPrint(report);
                }
                else if (directPrint == "2")
                {
                    MakeReportViewerM(report);
                }
                else if (directPrint == "3")
                {
                    DirectPrint_WORD(report);
                }
                else
                {
                    MakeReportViewer(report);
                }
            }
        }

        /// <summary>
        /// Renders the report, exports it into memory and releases the report. It then replaces all
        /// buffered output with the file bytes.
        /// </summary>
        private void DirectPrint(StiReport report)
        {
            Stimulsoft.Report.Export.StiPdfExportSettings setting = new Stimulsoft.Report.Export.StiPdfExportSettings();
            MemoryStream ms = new MemoryStream();

            // Rendering must come first, because the export reads the rendered pages, not the
            // template.
            report.Render();
            report.ExportDocument(Stimulsoft.Report.StiExportFormat.Pdf, ms, setting);

            // Safe to release here because the exported bytes already sit in ms.
            report.Dictionary.Disconnect();
            report.Dispose();

            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/pdf";
            // ClearContent discards buffered page output so the body is the PDF alone.
            // Response.End then stops the page, so no viewer markup follows.
            Response.ClearContent();
            Response.BinaryWrite(ms.ToArray());
            Response.End();
        }

        private void DirectPrint_WORD(StiReport report)
        {
            // Follows the same render, export, release and write order as DirectPrint, but in Word
            // 2007 format.
            Stimulsoft.Report.Export.StiWord2007ExportSettings setting = new Stimulsoft.Report.Export.StiWord2007ExportSettings();
            MemoryStream ms = new MemoryStream();


            report.Render();
            report.ExportDocument(Stimulsoft.Report.StiExportFormat.Word2007, ms, setting);

            report.Dictionary.Disconnect();
            report.Dispose();

            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "application/msword";
            Response.ClearContent();
            Response.BinaryWrite(ms.ToArray());
            Response.End();

        }

        /// <summary>
        /// Read-only viewing: save, print and parameter buttons are hidden, and the viewer renders
        /// the assigned report itself.
        /// </summary>
        private void MakeReportViewer(StiReport report)
        {
            this.StiWebViewer1.Visible = true;
            this.StiWebViewer1.ShowSaveButton = false;
            this.StiWebViewer1.ShowPrintButton = false;
            this.StiWebViewer1.ShowParametersButton = false;

            this.StiWebViewer1.Report = report;
        }

        /// <summary>
        /// Same as MakeReportViewer except that users may save, and the report opens at 45 percent
        /// zoom.
        /// </summary>
        private void MakeReportViewerM(StiReport report)
        {
            StiWebViewer1.Visible = true;
            StiWebViewer1.ShowSaveButton = true;
            StiWebViewer1.ShowPrintButton = false;
            StiWebViewer1.ShowParametersButton = false;
            StiWebViewer1.Zoom = 45;

            StiWebViewer1.Report = report;

        }

        /// <summary>
        /// 记录打印日志
        /// </summary>
        /// <param name="report"></param>
        protected void PrintReportRecord(StiReport report)
        {
            // This cast sits before the try, so a failure here is not caught by the handler below.
            var manager = (Manager_Base.StimulsoftManager)GetManager(typeof(Manager_Base.StimulsoftManager));
            string result = "";
            try
            {
                string jlbh = WebRequest.GetRequestParam("jlbh");
                string ver = WebRequest.GetRequestParam("ver");
                string wldw = WebRequest.GetRequestParam("wldw");

                // DYSJ is the current time formatted in the server's culture, and DYR/DYRMC come
                // from the logged-in user. result receives a message by ref that is not examined
                // here.
                manager.SavePrintLog(new PRINT_LOGInfo()
                {
                    DYSJ = DateTime.Now.ToString(),
                    DJLX = "4",//标记是返款单
                    DYR = this.CurrentUsr.PERSON_ID,
                    DYRMC = this.CurrentUsr.PERSON_NAME,
                    JLBH = jlbh,
                }, ref result);

            }
            catch (Exception ex)
            {
                // Logging errors are swallowed after being recorded, so the chosen print output
                // still goes ahead.
                Log.Error("记录返款打印日志", ex);
            }
        }
    }
}
