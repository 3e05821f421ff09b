/*
 * Runs end-to-end checks over HTTP against a running site's report, lookup, popup, export and
 * chart handlers. ShellReportData is used as a class fixture: it first deletes and then seeds
 * database rows keyed in the 700000-799999 range, and writes the HTML templates whose table sql
 * attribute the report and popup pages read. Its Dispose removes only the templates. The tests
 * sign in once into a static cookie container that the Post and Download helpers send with each
 * request, so session state such as saved grid layouts carries across tests. Most report tests
 * fetch a page, pull the protected SQL from its hf_Sql hidden field and post it back to a handler,
 * and several check that unprotected SQL is refused.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>
    /// The jobs' data: orders, staff, sales places and the marketing plan in the range 700000-799999 (year 7001),
    /// and the report/popup templates the pages load, written into the web root.
    /// </summary>
    public class ShellReportData : IDisposable
    {
        /// <summary>
        /// Resolved once, when the type is first used; the constructor, Clean and DeleteTemplates
        /// all write or delete under this folder.
        /// </summary>
        public static readonly string WebRoot = FindWebRoot();

        /// <summary>
        /// Each entry is a template path relative to Page_Base, then the SQL for its grid's sql
        /// attribute. ShellReport7001 takes a :STATUS parameter that tests fill through params,
        /// 7003 selects a column that does not exist, and 7004 yields 101 rows, enough to make
        /// Print ask for confirmation.
        /// </summary>
        private static readonly string[] Templates =
        {
            "reporthtml/ShellReport7001.htm|select JLBH, SHRMC, STATUS, XSJE from B2C_DHD where JLBH between 700001 and 700004 and STATUS = :STATUS",
            "reporthtml/ShellReport7002.htm|select JLBH, SHRMC, STATUS, XSJE from B2C_DHD where JLBH between 700001 and 700004",
            "reporthtml/ShellReport7003.htm|select NOSUCH from B2C_DHD",
            "reporthtml/ShellReport7004.htm|with recursive N(I) as (select 1 from dual union all select I + 1 from N where I < 101) select I from N",
            "pophtml/ShellPop7001.htm|select PERSON_ID, RYDM, PERSON_NAME from RYXX where PERSON_ID between 700001 and 700003 and RYDM like :RYDM"
        };

        /// <summary>
        /// Clean runs first so that rows and templates left by an earlier run are gone before the
        /// same keys are inserted again.
        /// </summary>
        public ShellReportData()
        {
            Clean();
            // Department 700001 has BMDM 7101, which is the code the staff lookup filters on with
            // bm=7101.
            Db.Exec("insert into BM (DEPTID, BMDM, DEPT_NAME, FDBH, MJBZ) values (700001, '7101', '测七部', '700001', 1)");
            // Two staff are in department 700001 and the third in DEPTID 1. The bm=7101 lookup
            // therefore totals 2, while a search on the shared name prefix finds all three.
            Db.Exec("insert into RYXX (PERSON_ID, WORK_TYPE, RYDM, DEPTID, PERSON_NAME) values (700001, 1, '7000001', 700001, '测七甲'), "
                + "(700002, 1, '7000002', 700001, '测七乙'), (700003, 2, '7000003', 1, '测七丙')");
            // Three orders have STATUS 1, with XSJE 10.5, 20.25 and 7, which sum to 37.75. The
            // STATUS 0 order (5) appears only in unfiltered queries, which sum to 42.75.
            Db.Exec("insert into B2C_DHD (JLBH, STATUS, XSJE, SHRMC, DEPTID) values (700001, 1, 10.5, '甲', 1), (700002, 1, 20.25, '乙', 1), "
                + "(700003, 0, 5, '丙', 1), (700004, 1, 7, '丁', 1)");
            // Codes 7101 and 7102 sit one level under 71. The double quote inside one name checks
            // that getonedata keeps it. Code 72 belongs to FDBH 700002, so it drops out when
            // authorization is limited to 700001.
            Db.Exec("insert into XSDD (XSDDDM, XSDDMC, FDBH) values ('71', '七号店', '700001'), ('7101', '七号店东', '700001'), "
                + "('7102', '七号店\"西', '700001'), ('72', '八号店', '700002')");
            // Sales rows for months 01, 02 and 04 give a year target of 300 and a result of 290.
            // Months 01 and 02 alone give 220 and 220, which the chart's first child node reports.
            Db.Exec("insert into HD_KPI (YEARMONTH, KPITYPE, NAME, JH, SJ) values ('700101', 0, '销售', 100, 90), ('700102', 0, '销售', 120, 130), "
                + "('700104', 0, '销售', 80, 70), ('700101', 1, '客流', 50, 55)");
            Db.Exec("insert into HD_DQ (YEARMONTH, NAME, QS, DAYS) values ('700101', '年货节', '第1期', 10)");
            // Project 700001 is the record that the review and cost charts read by JLBH.
            Db.Exec("insert into HD_PROJECT (JLBH, PROJECT, KSRQ, JSRQ) values (700001, '春节活动', sysdate, sysdate)");
            // ITEMTYPE 1 scores 10 and 5 add to 15, and ITEMTYPE 2 gives 20; these match g4 and g5
            // in the review chart. For ITEMTYPE 3, JE 2000+1500=3500 and USE_JE 1800+1600=3400 are
            // the cost chart totals.
            Db.Exec("insert into HD_PROJECTITEM (JLBH, ITEMTYPE, INX, NAME, CONTENT, SCORE, R_WEIGHT, JE, USE_JE) values "
                + "(700001, 1, 1, '海报', '张贴', 10, 40, 1000, 900), (700001, 1, 2, '广播', '每日', 5, 40, 500, 450), "
                + "(700001, 2, 1, '布置', '现场', 20, 60, 3000, 2800), (700001, 3, 1, '物料', '物料费', 0, 0, 2000, 1800), "
                + "(700001, 3, 2, '人工', '人工费', 0, 0, 1500, 1600)");
            // Season 1 of year 7001 totals CJE 1500, MJE 1600 and ZJE 1550. No year 7002 rows are
            // inserted, and the empty-budget check depends on that.
            Db.Exec("insert into HD_BUDGET (YEAR, SEASON, NAME, SHRQ, CJE, MJE, ZJE, REASON) values (7001, 1, '户外广告', sysdate, 1000, 1200, 1100, '加投'), "
                + "(7001, 1, '线上推广', sysdate, 500, 400, 450, '减投')");
            foreach (string t in Templates)
            {
                // p[0] is the path under Page_Base and p[1] the SQL, so a | inside the SQL would
                // cut it short.
                string[] p = t.Split('|');
                string file = Path.Combine(WebRoot, "Page_Base", p[0]);
                // Creates the reporthtml or pophtml folder when it is absent; an existing folder
                // is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // The SQL goes unescaped into a double-quoted attribute, so template SQL must not
                // contain double quotes.
                File.WriteAllText(file, "<html><head><title>j7</title></head><body><table id=\"grid\" sql=\"" + p[1] + "\"></table></body></html>");
            }
        }

        /// <summary>
        /// Only the template files are removed. The seeded rows stay in the database until the next
        /// run's Clean deletes them.
        /// </summary>
        public void Dispose()
        {
            DeleteTemplates();
        }

        /// <summary>
        /// Deletes by the same keys the constructor inserts: ids 700000-799999, year-month prefix
        /// 7001, year 7001, FDBH 700001 and 700002, and DEPTID 700001. Rows outside those keys are
        /// untouched.
        /// </summary>
        private static void Clean()
        {
            DeleteTemplates();
            Db.Exec("delete from BM where DEPTID = 700001");
            Db.Exec("delete from RYXX where PERSON_ID between 700000 and 799999");
            Db.Exec("delete from B2C_DHD where JLBH between 700000 and 799999");
            Db.Exec("delete from XSDD where FDBH in ('700001', '700002')");
            Db.Exec("delete from HD_KPI where YEARMONTH like '7001%'");
            Db.Exec("delete from HD_DQ where YEARMONTH like '7001%'");
            Db.Exec("delete from HD_PROJECT where JLBH between 700000 and 799999");
            Db.Exec("delete from HD_PROJECTITEM where JLBH between 700000 and 799999");
            Db.Exec("delete from HD_BUDGET where YEAR = 7001");
        }

        private static void DeleteTemplates()
        {
            foreach (string t in Templates)
            {
                string name = t.Split('|')[0];
                // Removes both the template and its copy in the matching _show folder, for example
                // reporthtml/ShellReport7001.htm and reporthtml_show/ShellReport7001.htm, and
                // skips files that do not exist.
                foreach (string file in new[] { name, name.Replace("html/", "html_show/") }.Select(f => Path.Combine(WebRoot, "Page_Base", f)).Where(File.Exists))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Walks up from the test binaries' base directory, checking that directory first, to the
        /// first folder with a BrireTo subfolder. It returns the Order project directory beneath
        /// that folder.
        /// </summary>
        private static string FindWebRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "BrireTo")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "BrireTo", "src", "BrireTo", "Order");
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one ShellReportData before the first test of this class and
    /// dispose it after the last.
    /// </summary>
    public class ShellReportJobsTests : IClassFixture<ShellReportData>
    {
        /// <summary>
        /// Declared before Cookies because static field initializers run in text order, and SignIn
        /// needs Site.
        /// </summary>
        private static readonly string Site = ConfigurationManager.AppSettings["siteUrl"];
        /// <summary>
        /// Signs in once per test run; every Post and Download sends these cookies, so all tests
        /// share one server session.
        /// </summary>
        private static readonly CookieContainer Cookies = SignIn();

        /// <summary>
        /// Grid columns in the three-array form that the export and print handlers read. XSJE is
        /// marked fieldType M, and the export is expected to show it with two decimals (10.50,
        /// 7.00).
        /// </summary>
        private const string Columns = "[[{\"field\":\"JLBH\",\"caption\":\"单号\",\"align\":\"left\"},{\"field\":\"SHRMC\",\"caption\":\"收货人\",\"align\":\"center\"},"
            + "{\"field\":\"XSJE\",\"caption\":\"金额\",\"align\":\"right\",\"fieldType\":\"M\"}],[],[]]";

        [Fact]
        public void ShellShowsTheOperatorModuleAndMenu()
        {
            // The signed-in operator's name appears in the shell page. The module and menu answers
            // come from the site's existing menu setup, not from fixture data.
            Assert.Contains("<span id=\"lblUserName\">系统管理员</span>", Web.Get("Web/index.aspx"));
            Assert.Equal("[{ id: 'aB2CORDER', pId:'B2CORDER', name: '测试管理',title: 'B2CORDER',level:'1'}]", Web.Get("Web/menu.ashx?op=module"));
            string menu = (string)Web.Json("Web/menu.ashx?op=menu")["html"];
            Assert.Contains(">特价促销单</a>", menu);
            Assert.Contains("/Page_Base/FKFS/Srch_B2C_FKFS.aspx?menuid=4200050&", menu);
            // Called with false, the menu handler answers SuccFlag -99; an unknown op gets an
            // empty body.
            Assert.Equal(-99, (int)Web.Json("Web/menu.ashx?op=menu", false)["SuccFlag"]);
            Assert.Equal("", Web.Get("Web/menu.ashx?op=nosuch"));
        }

        [Fact]
        public void LookupListsAnswerFromTheirTables()
        {
            // FDBH 1, ZTO and SF come from data this fixture does not insert.
            Assert.Contains("1", Web.Json("BF_ddl.ashx?type=getfd")["BackObject"].Select(s => (string)s["FDBH"]));
            var byName = Web.Json("BF_ddl.ashx?type=getryxx&key=" + Uri.EscapeDataString("测七"));
            Assert.Equal(new[] { "7000001", "7000002", "7000003" }, byName["rows"].Select(r => (string)r["RYDM"]));
            // With rows=1, one row comes back, but total counts both department-700001 staff that
            // match the key; 700003 is in another department.
            var byCode = Web.Json("BF_ddl.ashx?type=getryxx&page=1&rows=1&key=700000&bm=7101");
            Assert.Equal(2, (int)byCode["total"]);
            Assert.Equal("测七部", (string)byCode["rows"][0]["DEPT_NAME"]);
            // The string value in this SQL is written between @ signs. The protected form is
            // answered with a row, while the same kind of query sent unprotected gets SuccFlag -1.
            var sql = Web.Json("BF_ddl.ashx?type=getsqldata&sql=" + Uri.EscapeDataString(Protect("select RYDM from RYXX where PERSON_NAME = @测七乙@")));
            Assert.Equal("7000002", (string)sql["BackObject"][0]["RYDM"]);
            Assert.Equal(-1, (int)Web.Json("BF_ddl.ashx?type=getsqldata&sql=" + Uri.EscapeDataString("select RYDM from RYXX"))["SuccFlag"]);
            Assert.Contains("ZTO", Web.Json("BF_ddl.ashx?type=getcompany&yxbj=1")["BackObject"].Select(c => (string)c["KDJKDM"]));
            Assert.Contains("SF", Web.Json("BF_ddl.ashx?type=getphcompany&ptype=1")["BackObject"].Select(c => (string)c["KDJKDM"]));

            // Shared query string naming table XSDD and its name and code columns; each call
            // appends type, level and value.
            const string menu = "PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList_h.ashx?name=XSDDMC&code=XSDDDM&id=&levelRule=22222&table=XSDD";
            // Authorization code FDXSDD(700001) limits level 0 to places of FDBH 700001. Of the
            // top-level codes 71 and 72, only 71 remains.
            var stores = JArray.Parse(Web.Get(menu + "&type=showdata&level=0&value=&isAuthorizeUse=true&authorizeCode=FDXSDD(700001)"));
            Assert.Equal("七号店", (string)stores.Single()["XSDDMC"]);
            // Level 1 under value 71 lists its children 7101 and 7102. The same level with an
            // empty value lists nothing.
            var places = JArray.Parse(Web.Get(menu + "&type=showdata&level=1&value=71&isAuthorizeUse=false"));
            Assert.Equal(new[] { "7101", "7102" }, places.Select(p => (string)p["XSDDDM"]));
            Assert.Empty(JArray.Parse(Web.Get(menu + "&type=showdata&level=1&value=&isAuthorizeUse=false")));
            // getonedata joins the parent's name and the item's name with _ and keeps the double
            // quote as it is.
            Assert.Equal("七号店_七号店\"西", (string)JObject.Parse(Web.Get(menu + "&type=getonedata&value=7102"))["XSDDMC"]);
            // Table or code values that carry extra SQL text are refused with the handler's own
            // message instead of being run.
            Assert.Equal("DropMenuList_h.ashx:无效table或code", Web.Get(menu.Replace("table=XSDD", "table=XSDD%20where%201%3D1") + "&type=showdata&level=0&value=&isAuthorizeUse=false"));
            Assert.Equal("DropMenuList_h.ashx:无效table或code", Web.Get(menu.Replace("code=XSDDDM", "code=XSDDDM%20desc%2C1") + "&type=getonedata&value=7102"));
            Assert.Equal("522222", (string)Web.Json("PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList_h.ashx?type=getbmfs&name=bm")["BackObject"]["codeRule"]);
        }

        [Fact]
        public void LookupPopupsPickFromTheirSql()
        {
            string sql = HiddenSql("popModel.aspx?page=ShellPop7001&title=" + Uri.EscapeDataString("人员"));
            // All three staff match the @-delimited pattern 7000%, so total is 3. Sorted by RYDM
            // descending with 2 rows per page, page 1 holds 7000003 and 7000002.
            var page = JObject.Parse(Post("controls/PopModel/popModel_h.ashx", "op", "Query", "sql", sql, "params", "[{\"id\":\"RYDM\",\"value\":\"@7000%@\"}]",
                "page", "1", "rows", "2", "sort", "RYDM", "order", "desc", "DS_KEY", "staff", "selectallresult", "1"));
            Assert.Equal("3", (string)page["total"]);
            Assert.Equal(new[] { "测七丙", "测七乙" }, page["rows"].Select(r => (string)r["PERSON_NAME"]));
            // Each returned row carries a ROWID of 32 characters.
            Assert.Equal(32, ((string)page["rows"][0]["ROWID"]).Length);

            const string grid = "controls/PopModel_order/popModel.aspx?single=false&title=x";
            // The form is fetched first because the postback has to send back its __VIEWSTATE and
            // __EVENTVALIDATION values.
            string form = Web.Get(grid);
            // hf_ReturnField joins PERSON_ID and PERSON_NAME with $, so each row's value attribute
            // starts with its PERSON_ID followed by $.
            string html = Post(grid, "__VIEWSTATE", Field(form, "__VIEWSTATE"), "__EVENTVALIDATION", Field(form, "__EVENTVALIDATION"),
                "hf_Sql", Protect("select PERSON_ID, RYDM, PERSON_NAME from RYXX where PERSON_ID between 700001 and 700003 order by RYDM"),
                "hf_Col", "RYDM:工号,PERSON_NAME:姓名", "hf_ReturnField", "PERSON_ID$PERSON_NAME", "hf_ReturnList", "false", "btn_query", "查询");
            Assert.Contains("共 3 条", html);
            Assert.Contains("value=\"700002$测七乙\"", html);
            Assert.Contains("<td>7000003</td><td>测七丙</td>", html);

            // The same postback with unprotected SQL does not produce the row count.
            Assert.DoesNotContain("共 3 条", Post(grid, "__VIEWSTATE", Field(form, "__VIEWSTATE"), "__EVENTVALIDATION", Field(form, "__EVENTVALIDATION"),
                "hf_Sql", "select PERSON_ID from RYXX", "hf_Col", "PERSON_ID:x", "hf_ReturnField", "PERSON_ID", "hf_ReturnList", "false", "btn_query", "查询"));

            const string pop = "controls/PopModel_order/popAjax.aspx?sql=";
            // popAjax applies condition to the protected SQL and returns the matching row's
            // columns joined with $. Conditions may use lowercase column names and string
            // literals, and constant columns come back too.
            Assert.Equal("700003$7000003$测七丙", Web.Get(pop + Uri.EscapeDataString(Protect("select PERSON_ID, RYDM, PERSON_NAME from RYXX"))
                + "&condition=" + Uri.EscapeDataString("person_id = 700003")));
            Assert.Equal("700002$7000002$测七乙", Web.Get(pop + Uri.EscapeDataString(Protect("select PERSON_ID, RYDM, PERSON_NAME from RYXX where PERSON_ID between 700001 and 700003"))
                + "&condition=" + Uri.EscapeDataString("rydm = '7000002'")));
            Assert.Equal("QX$7000003", Web.Get(pop + Uri.EscapeDataString(Protect("select 'QX' TAG, RYDM from RYXX")) + "&condition=" + Uri.EscapeDataString("person_id = 700003")));
            // Unprotected SQL returns no row data.
            Assert.DoesNotContain("7000003", Web.Get(pop + Uri.EscapeDataString("select RYDM from RYXX") + "&condition=" + Uri.EscapeDataString("person_id = 700003")));
            // A condition ending in a dangling and makes the query fail. The error text comes back
            // with apostrophes encoded as &#39; and none left raw.
            string error = Web.Get(pop + Uri.EscapeDataString(Protect("select RYDM from RYXX")) + "&condition=" + Uri.EscapeDataString("rydm = 'x' and"));
            Assert.Contains("&#39;", error);
            Assert.DoesNotContain("'", error);
            // reportAjax returns rows as single-quoted JSON-style text in the order the SQL asks
            // for; with unprotected SQL the call is expected to throw.
            Assert.Equal("[{'RYDM':'7000001'},{'RYDM':'7000002'}]", Web.Get("controls/PopModel_order/reportAjax.aspx?sql="
                + Uri.EscapeDataString(Protect("select RYDM from RYXX where PERSON_ID in (700001, 700002) order by RYDM"))));
            Assert.Throws<InvalidOperationException>(() => Web.Get("controls/PopModel_order/reportAjax.aspx?sql=" + Uri.EscapeDataString("select RYDM from RYXX")));
            // type=person needs no SQL and answers with the signed-in operator's fields separated
            // by |.
            Assert.StartsWith("1|系统管理员|", Web.Get("controls/PopModel_order/reportAjax.aspx?type=person"));
        }

        [Fact]
        public void GridReportQueriesSortsFiltersAndSums()
        {
            // The query with STATUS 1 keeps 700001, 700002 and 700004. Sorted by XSJE descending
            // with 2 rows per page, page 1 holds 20.25 and 10.5.
            string sql = HiddenSql("report/ReportModel.aspx?page=ShellReport7001");
            var page = JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "Query", "sql", sql, "params", "[{\"id\":\"STATUS\",\"value\":\"1\"}]",
                "page", "1", "rows", "2", "sort", "XSJE", "order", "desc", "firstColumn", "JLBH", "sumpagecolumn", "XSJE", "sumallcolumn", "XSJE"));
            Assert.Equal("3", (string)page["total"]);
            Assert.Equal(new[] { 700002, 700001 }, page["rows"].Select(r => (int)r["JLBH"]));
            // sumrows[0] is the page sum, 20.25+10.5=30.75. sumrows[1] is the sum over all three
            // rows, 30.75+7=37.75.
            Assert.Equal("30.75", (string)page["sumrows"][0]["XSJE"]);
            Assert.Equal("37.75", (string)page["sumrows"][1]["XSJE"]);
            // With params empty, the STATUS 0 order is in the result too, so the column filter
            // sees all four rows. filter_optype 4 with value 10 keeps only the XSJE 5 and 7 rows,
            // which are sorted here because no sort was requested.
            var filtered = JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "Query", "sql", sql, "params", "[]", "firstColumn", "JLBH",
                "col_filter_params", "[{\"filter_field\":\"XSJE\",\"filter_optype\":4,\"filter_type\":1,\"filter_value\":\"10\"}]"));
            Assert.Equal(new[] { 700003, 700004 }, filtered["rows"].Select(r => (int)r["JLBH"]).OrderBy(j => j));

            string plain = HiddenSql("report/ReportModel.aspx?page=ShellReport7002");
            // The dynamic report covers all four orders, ascending by XSJE with 3 rows per page:
            // 5, 7 and 10.5, that is 700003, 700004 and 700001.
            var dynamic = JObject.Parse(Post("controls/DynamicReport_order/Report.ashx", "op", "Query", "sql", plain, "page", "1", "rows", "3",
                "sort", "XSJE", "order", "asc", "firstColumn", "JLBH", "sumColumn", "JLBH,XSJE"));
            Assert.Equal("4", (string)dynamic["Total"]);
            Assert.Equal(new[] { 700003, 700004, 700001 }, dynamic["Rows"].Select(r => (int)r["JLBH"]));
            // Although JLBH is listed in sumColumn, its footer cell holds the total label. XSJE
            // sums all four rows: 10.5+20.25+5+7=42.75.
            Assert.Equal("合计:", (string)dynamic["Footer"][0]["JLBH"]);
            Assert.Equal("42.75", (string)dynamic["Footer"][0]["XSJE"]);
            Assert.Equal(4, JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "condition", "sql", plain))["BackObject"].Count());

            // printAjax gives no rows for unprotected SQL. Protected, it returns single-quoted
            // rows with XSJE 5 unformatted.
            Assert.DoesNotContain("700003", Web.Get("controls/print/printAjax.ashx?main=ture&sql=" + Uri.EscapeDataString("select JLBH from B2C_DHD where JLBH = 700003")));
            Assert.Equal("[{'JLBH':'700003','XSJE':'5'}]", Web.Get("controls/print/printAjax.ashx?main=ture&sql="
                + Uri.EscapeDataString(Protect("select JLBH, XSJE from B2C_DHD where JLBH = 700003"))));
        }

        [Fact]
        public void ExportsAndPrintCarryTheGridRows()
        {
            string sql = HiddenSql("report/ReportModel.aspx?page=ShellReport7001");
            // Export returns an id in BackObject. Downloading by that uid gives an XLS workbook,
            // which is read back with NPOI.
            var export = JObject.Parse(Post("ReportFile.aspx", "op", "Export", "sql", sql, "params", "[{\"id\":\"STATUS\",\"value\":\"1\"}]",
                "column", Columns, "sumcolumn", "XSJE"));
            var sheet = new HSSFWorkbook(new MemoryStream(Download("ReportFile.aspx?gridtitle=orders&uid=" + (string)export["BackObject"]))).GetSheetAt(0);
            // Row 0 holds the captions from Columns and rows 1-3 the STATUS 1 orders at two
            // decimals; row 4 is the total row with 37.75.
            Assert.Equal("单号|收货人|金额", string.Join("|", sheet.GetRow(0).Cells.Select(c => c.ToString())));
            Assert.Equal(new[] { "700001|甲|10.50", "700002|乙|20.25", "700004|丁|7.00" },
                Enumerable.Range(1, 3).Select(i => string.Join("|", sheet.GetRow(i).Cells.Select(c => c.ToString()))));
            Assert.Equal("总合计：|37.75", string.Join("|", sheet.GetRow(4).Cells.Select(c => c.ToString())));

            // Print of page 1 with 2 rows ends with 20.25, and its total row shows 30.75, the sum
            // of the printed rows 10.5+20.25.
            var print = JObject.Parse(Post("ReportFile.aspx", "op", "Print", "sql", sql, "params", "[]", "column", Columns, "sumcolumn", "XSJE", "page", "1", "rows", "2"));
            Assert.Equal(0, (int)print["SuccFlag"]);
            Assert.Contains("<td style='text-align:right;width:px'>20.25</td></tr></tbody><tr><td style='text-align:left;width:px'>总合计：</td><td></td>"
                + "<td style='text-align:right;width:px'>30.75</td></tr>", (string)print["BackObject"]);

            string plain = HiddenSql("report/ReportModel.aspx?page=ShellReport7002");
            // Field:caption pairs in %u escape form. The downloads show the captions as header
            // cells or element names.
            string column = "JLBH%3A%u5355%u53F7%3BXSJE%3A%u91D1%u989D%3Cbr/%3E";
            string uid = (string)JObject.Parse(Post("controls/DynamicReport_order/Export.aspx", "op", "Export", "sql", plain, "column", column, "ft", "EXCEL"))["uid"];
            // The EXCEL download is HTML table text. page=1&rows=2 limits it to the first two
            // orders, and the regex reads every th and td cell in order.
            string xls = Encoding.UTF8.GetString(Download("controls/DynamicReport_order/Export.aspx?page=1&rows=2&uid=" + uid));
            Assert.Equal(new[] { "单号", "金额", "700001", "10.5", "700002", "20.25" }, Regex.Matches(xls, "<t[hd][^>]*>([^<]*)</t[hd]>").Cast<Match>().Select(m => m.Groups[1].Value));
            uid = (string)JObject.Parse(Post("controls/DynamicReport_order/Export.aspx", "op", "Export", "sql", plain, "column", column, "ft", "XML"))["uid"];
            // The XML download writes each row as a Table1 element with a child named by each
            // caption; the last row is 700004.
            Assert.Contains("<Table1><单号>700004</单号><金额>7</金额></Table1></MyDataSet>", Encoding.UTF8.GetString(Download("controls/DynamicReport_order/Export.aspx?uid=" + uid)));
        }

        [Fact]
        public void KpiChartsAddUpTargetsResultsAndBudgets()
        {
            // For YEAR 7001 the year node sums targets and results per NAME. Child 0 shows the
            // month 01 and 02 totals, a nested node carries the HD_DQ period, and child 2 has no
            // rows, so it reports that no data is defined.
            var year = Web.Json("controls/ReportModel/Report_h.ashx?op=echartquery&YEAR=7001")["BackObject"][0];
            Assert.Equal(new[] { "销售目标：300  实际：290", "客流目标：50  实际：55" }, year["description"].Select(d => (string)d));
            Assert.Equal("销售目标：220  实际：220", (string)year["children"][0]["description"][0]);
            Assert.Equal("年货节档期：第1期  天数：10", (string)year["children"][0]["children"][0]["children"][0]["description"][0]);
            Assert.Equal("暂未定义数据", (string)year["children"][2]["description"][0]);

            // optype 1 renders project 700001's review table, where g4 and g5 match the ITEMTYPE 1
            // scores 10+5=15 and the ITEMTYPE 2 score 20.
            string review = (string)Web.Json("controls/ReportModel/Report_h.ashx?op=specialChart&optype=1&JLBH=700001")["BackObject"];
            Assert.Contains("<th colspan=17>春节活动</th>", review);
            Assert.Contains("g4=15</th><th colspan=1>g5=20</th>", review);
            Assert.Contains("总得分=53", review);
            // optype 2 sums season 1 budgets (1500, 1600, 1550). optype 3 sums ITEMTYPE 3 costs:
            // JE 3500 and USE_JE 3400.
            string budget = (string)Web.Json("controls/ReportModel/Report_h.ashx?op=specialChart&optype=2&YEAR=7001&SEASON=1")["BackObject"];
            Assert.Contains("<tr><th colspan=7>合计</th><th>1500</th><th>1600</th><th>1550</th>", budget);
            string costs = (string)Web.Json("controls/ReportModel/Report_h.ashx?op=specialChart&optype=3&JLBH=700001")["BackObject"];
            Assert.Contains("<tr><th>合计</th><th >3500</th><th >3400</th>", costs);
        }

        [Fact]
        public void GridLayoutIsKeptForTheSession()
        {
            // The first save sends the layout with &quot; entities. The reply to the second save
            // lists the layouts kept in the session under each menuid, with the first one stored
            // decoded.
            Post("controls/ReportModel/Report_h.ashx", "op", "saveUserSetting", "menuid", "700001", "column", "[{&quot;field&quot;:&quot;JLBH&quot;}]");
            var saved = JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "saveUserSetting", "menuid", "700002", "column", "[]"));
            Assert.Equal(0, (int)saved["SuccFlag"]);
            Assert.Equal("[{\"field\":\"JLBH\"}]", (string)saved["BackObject"]["700001"]);
            Assert.Equal("[]", (string)saved["BackObject"]["700002"]);
        }

        [Fact]
        public void ReportsAnswerMissingOrBrokenInputWithTheirOwnReplies()
        {
            string sql = HiddenSql("report/ReportModel.aspx?page=ShellReport7001");
            // Without sql, Report_h answers [], and popModel_h also answers [] for this request.
            Assert.Equal("[]", Post("controls/ReportModel/Report_h.ashx", "op", "Query", "params", "[]"));
            // ShellReport7003 selects a missing column, so the query fails and the handler reports
            // a template error instead of rows.
            var broken = JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "Query", "sql", HiddenSql("report/ReportModel.aspx?page=ShellReport7003"), "params", "[]", "firstColumn", "A"));
            Assert.Equal("模板解析错误,请检查定义", (string)broken["ErrorMsg"]);
            Assert.Equal("[]", Post("controls/PopModel/popModel_h.ashx", "op", "Query", "sql", sql, "params", "[]"));
            Assert.Equal("无效sql", (string)JObject.Parse(Post("controls/PopModel/popModel_h.ashx", "op", "condition"))["ErrorMsg"]);
            // Print with empty sql fails with SuccFlag -1, and an unknown uid downloads an empty
            // body.
            Assert.Equal(-1, (int)JObject.Parse(Post("ReportFile.aspx", "op", "Print", "sql", "", "column", Columns))["SuccFlag"]);
            Assert.Empty(Download("ReportFile.aspx?uid=nosuch"));

            string many = HiddenSql("report/ReportModel.aspx?page=ShellReport7004");
            const string col = "[[{\"field\":\"I\",\"caption\":\"I\",\"align\":\"left\"}],[],[]]";
            // Unprotected SQL is refused before any row limit is checked.
            Assert.Equal("sql参数无效", (string)JObject.Parse(Post("ReportFile.aspx", "op", "Print", "sql", "select 1 I from dual", "params", "[]", "column", col))["ErrorMsg"]);
            // 101 rows make Print answer SuccFlag 1 and ask whether to continue. With all=1 it
            // prints them: 101 data rows plus the header row give 102 <tr> tags.
            var tooMany = JObject.Parse(Post("ReportFile.aspx", "op", "Print", "sql", many, "params", "[]", "column", col));
            Assert.Equal(1, (int)tooMany["SuccFlag"]);
            Assert.Equal("打印条数过多,是否继续?", (string)tooMany["ErrorMsg"]);
            var all = JObject.Parse(Post("ReportFile.aspx", "op", "Print", "sql", many, "params", "[]", "column", col, "all", "1"));
            Assert.Equal(101, Regex.Matches((string)all["BackObject"], "<tr>").Count - 1);
        }

        [Fact]
        public void LookupsAndChartsRefuseMissingKeys()
        {
            // yxbj=0 finds no company. getonedata without name and code gives {}, an empty YEAR or
            // JLBH is refused, and year 7002 has no budget rows.
            Assert.Equal("未获取到信息", (string)Web.Json("BF_ddl.ashx?type=getcompany&yxbj=0")["ErrorMsg"]);
            Assert.Equal("{}", Web.Get("PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList_h.ashx?type=getonedata&table=XSDD&value=71").Replace(" ", ""));
            Assert.Equal("无效type", (string)Web.Json("PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList_h.ashx?type=nosuch")["ErrorMsg"]);
            Assert.Equal("请选择项目年度", (string)Web.Json("controls/ReportModel/Report_h.ashx?op=echartquery&YEAR=")["ErrorMsg"]);
            Assert.Equal("必须录入一个记录编号", (string)Web.Json("controls/ReportModel/Report_h.ashx?op=specialChart&optype=1&JLBH=")["ErrorMsg"]);
            Assert.Equal("没有要查询的数据", (string)Web.Json("controls/ReportModel/Report_h.ashx?op=specialChart&optype=2&YEAR=7002&SEASON=1")["ErrorMsg"]);
            Assert.Equal("参数空", (string)JObject.Parse(Post("controls/ReportModel/Report_h.ashx", "op", "saveUserSetting", "menuid", ""))["ErrorMsg"]);
            // Called with false, this handler answers SuccFlag -99, as the menu handler does.
            Assert.Equal(-99, (int)Web.Json("controls/ReportModel/Report_h.ashx?op=echartquery&YEAR=7001", false)["SuccFlag"]);
        }

        /// <summary>SQL protected ("_DC") as a page hands it to the handlers that run it.</summary>
        private static string Protect(string sql)
        {
            // Handlers answer SQL passed through this helper, and the tests above show them
            // refusing or skipping the same text unprotected.
            return BaseUtilsNew.Security.Encrypt_DC(sql);
        }

        /// <summary>The protected SQL a report or popup page hands its grid (hidden field hf_Sql).</summary>
        private static string HiddenSql(string page)
        {
            // Empty when the page has no hf_Sql field, because Field returns the empty group of a
            // failed match.
            return Field(Web.Get(page), "hf_Sql");
        }

        private static string Field(string html, string id)
        {
            // Matches only when id comes before value within the same tag. The value is
            // HTML-decoded because attribute text arrives entity-encoded.
            return WebUtility.HtmlDecode(Regex.Match(html, "id=\"" + id + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static string Post(string path, params string[] pairs)
        {
            var body = new StringBuilder();
            // pairs alternates names and values, so its length must be even. Names go in unencoded
            // and values are UrlEncoded as UTF-8, which leaves the body pure ASCII.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                body.Append(i == 0 ? "" : "&").Append(pairs[i]).Append('=').Append(WebUtility.UrlEncode(pairs[i + 1]));
            }
            // The response bytes are decoded as UTF-8.
            return Encoding.UTF8.GetString(Send(path, Encoding.ASCII.GetBytes(body.ToString())));
        }

        private static byte[] Download(string path)
        {
            // A null form makes Send issue a GET.
            return Send(path, null);
        }

        private static byte[] Send(string path, byte[] form)
        {
            // The path is resolved against Site, so Site needs a trailing / for the path to be
            // appended instead of replacing Site's last segment.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Site), path));
            request.CookieContainer = Cookies;
            if (form != null)
            {
                // Method and ContentType must be set before GetRequestStream is called; once the
                // request stream is open, the headers can no longer change.
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var s = request.GetRequestStream()) s.Write(form, 0, form.Length);
            }
            // GetResponse throws WebException on an error status. Otherwise the whole body is
            // copied into memory and returned.
            using (var response = request.GetResponse())
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static CookieContainer SignIn()
        {
            var cookies = new CookieContainer();
            // The response is only disposed; what the sign-in keeps is the session cookie that the
            // server set in the container.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Site), "login.ashx?logname=admin&password=admin"));
            request.CookieContainer = cookies;
            request.GetResponse().Dispose();
            return cookies;
        }
    }
}
