/*
 * Drives the finance handlers for invoices, settlement statements, supplier statements, payment
 * methods and verification staff through HTTP calls by Web, then checks their JSON answers and the
 * tables behind them. Q builds each query URL from a page path and name/value pairs. Row reads a
 * result that must be exactly one row. Orders, Statement, Redemptions and ClearStaff delete their
 * fixed rows before reinserting them, so a test can run again on the same database. Handler
 * answers carry SuccFlag, ErrorMsg and BackObject, and the handlers record the operator as 系统管理员.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>Invoices, settlement statements, supplier settlement statements, payment methods
    /// and verification staff through their handlers; rows in 600000-699999.</summary>
    public class FinanceJobsTests
    {
        /// <summary>
        /// Page paths relative to the site; each is reached only through Web with a query built by
        /// Q.
        /// </summary>
        private const string FP = "Page_Base/OrderFP/OrderFP_h.ashx";
        private const string JSD = "Page_CW/OrderJSD/OrderJSD_h.ashx";
        private const string XNT = "Page_CW/OrderJSDXNT/OrderJSDXNT_h.ashx";
        private const string FKFS = "Page_Base/FKFS/Define_FKFS_h.ashx";
        private const string DYYH = "Page_Base/DefineDYYH/DefineDYYH_h.ashx";

        private static string Q(string path, params string[] kv)
        {
            // kv is read as name/value pairs, so an odd last element is dropped by the integer
            // halving. Only values are escaped, with null sent as empty: Q(FP, "op", "ordersh",
            // "jlbh", "600101") gives "Page_Base/OrderFP/OrderFP_h.ashx?op=ordersh&jlbh=600101".
            return path + "?" + string.Join("&", Enumerable.Range(0, kv.Length / 2)
                .Select(i => kv[2 * i] + "=" + Uri.EscapeDataString(kv[2 * i + 1] ?? "")));
        }

        private static DataRow Row(string sql, object binds = null)
        {
            // Single throws on zero or several rows, so every use also asserts that its query
            // finds one row.
            return Db.Table(sql, binds).Rows.Cast<DataRow>().Single();
        }

        private static void Orders(int member, params string[] orders)
        {
            // The member is recreated each time with phone "13900" + member; for 600101 that gives
            // 13900600101, which the invoice search uses.
            Db.Exec("delete from B2C_HYXX where ID=:ID", new { ID = member });
            Db.Exec("insert into B2C_HYXX (ID, NAME, MPHONE) values (:ID, '张三', :MPHONE)", new { ID = member, MPHONE = "13900" + member });
            foreach (string o in orders)
            {
                string[] f = o.Split(':'); // jlbh:fkqk:xsje:deptid
                // These four deletes clear whatever an earlier run left for the same order number;
                // line items are not reinserted, so tests add their own.
                Db.Exec("delete from B2C_DHD where JLBH=:J", new { J = f[0] });
                Db.Exec("delete from B2C_DHDITEM where JLBH=:J", new { J = f[0] });
                Db.Exec("delete from B2C_DHDFPJL where JLBH=:J", new { J = f[0] });
                Db.Exec("delete from B2C_DHDFKFS where JLBH=:J", new { J = f[0] });
                // Every order gets STATUS 1, store '1', DDLX 0 and FKFS 1; only the four fields of
                // the string vary.
                Db.Exec("insert into B2C_DHD (JLBH, DHR, STATUS, FKQK, DHRQ, XSJE, DEPTID, FDBH, DDLX, FKFS) values (:J, :H, 1, :F, sysdate, :X, :D, '1', 0, 1)",
                    new { J = f[0], H = member, F = f[1], X = f[2], D = f[3] });
            }
        }

        [Fact]
        public void InvoicesAreRequestedListedAndMarkedIssued()
        {
            // Orders 600101 and 600102 are paid; 600103 has FKQK 0.
            Orders(600101, "600101:1:100:2", "600102:1:50.5:3", "600103:0:20:2");
            Db.Exec("insert into B2C_DHDITEM (JLBH, INX, SPNAME, SP_ID, SPSL, XSJE) values (600101, 1, '苹果', 600101, 2, 60), (600101, 2, '梨', 600102, 1, 40)");

            var saved = Web.Json(Q(FP, "op", "savefpinfo", "param", "{\"JLBH\":\"600101\",\"FPLX\":\"1\",\"FPTT\":\"某公司\",\"FPNR\":\"食品\"}"));
            Assert.Equal(2, (int)saved["BackObject"]["Result"]); // request inserted, order's FP_STATUS set
            Web.Json(Q(FP, "op", "savefpinfo", "param", "{\"JLBH\":\"600102\",\"FPLX\":\"2\",\"FPTT\":\"李四\",\"FPNR\":\"明细\"}"));
            // Two invoice requests are stored, and FP_STATUS of 600101 is expected to read 0
            // afterwards.
            Assert.Equal("0", Row("select FP_STATUS from B2C_DHD where JLBH=600101")[0].ToString());

            var list = Web.Json(Q(FP, "op", "srchFP", "param", "{\"DHRMPHONE\":\"13900600101\",\"PAGE\":0,\"ROWS\":10}"))["BackObject"];
            Assert.Equal(2, (int)list["totalCount"]); // the unpaid order 600103 is no invoice case
            // The titles are sorted before comparing, so the assert does not depend on the
            // handler's row order.
            Assert.Equal(new[] { "某公司", "李四" }, list["rows"].Select(r => (string)r["FPTT"]).OrderByDescending(t => t));

            var order = Web.Json(Q(FP, "op", "ordersh", "jlbh", "600101"))["BackObject"][0];
            Assert.Equal("已付款", (string)order["FKQK"]);
            // Line names must come back in insertion order, INX 1 then 2.
            Assert.Equal(new[] { "苹果", "梨" }, Web.Json(Q(FP, "op", "splistsh", "jlbh", "600101"))["BackObject"].Select(r => (string)r["SPNAME"]));

            // One update call with a comma-separated list issues both requests; each must then
            // have STATUS 1, the operator's name and a DateTime.
            Assert.Equal(0, (int)Web.Json(Q(FP, "op", "update", "jlbhs", "600101,600102"))["SuccFlag"]);
            var issued = Db.Table("select STATUS, CZRMC, CZRQ from B2C_DHDFPJL where JLBH in (600101, 600102)").Rows.Cast<DataRow>();
            Assert.All(issued, r => { Assert.Equal("1", r["STATUS"].ToString()); Assert.Equal("系统管理员", r["CZRMC"]); Assert.IsType<DateTime>(r["CZRQ"]); });
        }

        [Fact]
        public void ASecondRequestUpdatesAndMistakesAreRefused()
        {
            Orders(600111, "600111:1:10:2");
            Web.Json(Q(FP, "op", "savefpinfo", "param", "{\"JLBH\":\"600111\",\"FPLX\":\"1\",\"FPTT\":\"旧抬头\"}"));
            var again = Web.Json(Q(FP, "op", "savefpinfo", "param", "{\"JLBH\":\"600111\",\"FPLX\":\"1\",\"FPTT\":\"新抬头\"}"));
            // A second request for the same order updates the stored title and reports Result 1,
            // where a new one reports 2.
            Assert.Equal(1, (int)again["BackObject"]["Result"]);
            Assert.Equal("新抬头", Row("select FPTT from B2C_DHDFPJL where JLBH=600111")[0]);

            // An empty jlbhs or empty param yields SuccFlag -2, while searching an unknown order
            // is no error and just finds nothing.
            Assert.Equal(-2, (int)Web.Json(Q(FP, "op", "update", "jlbhs", ""))["SuccFlag"]);
            Assert.Equal(-2, (int)Web.Json(Q(FP, "op", "savefpinfo", "param", ""))["SuccFlag"]);
            Assert.Equal(0, (int)Web.Json(Q(FP, "op", "srchFP", "param", "{\"JLBH\":\"699999\",\"PAGE\":0,\"ROWS\":10}"))["BackObject"]["totalCount"]);
        }

        private static void Statement(int jlbh, params string[] items)
        {
            Db.Exec("delete from B2C_JSD where JLBH=:J", new { J = jlbh });
            Db.Exec("delete from B2C_JSDITEM where JLBH=:J", new { J = jlbh });
            Db.Exec("delete from B2C_JSDFKFSITEM where JLBH=:J", new { J = jlbh });
            // The header covers yesterday to today with STATUS 0; its lines come from the item
            // strings.
            Db.Exec("insert into B2C_JSD (JLBH, YTDM, YTMC, KSRQ, JSRQ, STATUS, DJRMC, DJSJ) values (:J, '01', '百货', :D, trunc(sysdate), 0, '系统管理员', sysdate)",
                new { J = jlbh, D = DateTime.Today.AddDays(-1) });
            foreach (string i in items)
            {
                string[] f = i.Split(':'); // order:bmdm:ddje:jsje:days back:status
                // JZDBH and DHDBH both take the order number; JZRQ is today minus the given days.
                Db.Exec("insert into B2C_JSDITEM (JLBH, JZDBH, STATUS, BMDM, JSJE, JZRQ, DHDBH, DDJE, PSJE_JS, MDID) values (:J, :O, :S, :B, :JS, :D, :O2, :DD, 0, 1)",
                    new { J = jlbh, O = f[0], S = f[5], B = f[1], JS = f[3], D = DateTime.Today.AddDays(-int.Parse(f[4])), O2 = f[0], DD = f[2] });
                // Each line gets a payment of method 101 with a 0.05 fee rate and FKJE equal to
                // the order amount.
                Db.Exec("insert into B2C_JSDFKFSITEM (JLBH, JZDBH, FKFS, SXFBL, DHDBH, FKJE) values (:J, :O, 101, 0.05, :O2, :DD)",
                    new { J = jlbh, O = f[0], O2 = f[0], DD = f[2] });
            }
        }

        /// <summary>
        /// With no nodes the array is "[]", which the confirm call answers with 没有数据.
        /// </summary>
        private static string SelObj(params object[] nodes)
        {
            return Uri.EscapeDataString(JsonConvert.SerializeObject(nodes)); // the page escapes it once more than the form does
        }

        [Fact]
        public void StatementIsBrowsedConfirmedAndApproved()
        {
            // The date text uses the yyyy-MM-dd form the handler returns in jzrq.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Lines: 600201 in 0101 today (100/95), 600202 in 0102 a day back (50.5/48) and 600203
            // in 0101 today (20/19), all unconfirmed.
            Statement(600201, "600201:0101:100:95:0:0", "600202:0102:50.5:48:1:0", "600203:0101:20:19:0:0");

            // bj 0 to 3 drill down: statements, then departments of one statement, then days of
            // one department, then orders of one day.
            Assert.Contains(JArray.Parse(Web.Get(Q(JSD, "type", "show", "bj", "0", "code", "now"))), n => (string)n["jlbh"] == "600201");
            var depts = JArray.Parse(Web.Get(Q(JSD, "type", "show", "bj", "1", "code", "now", "jlbh", "600201")));
            Assert.Equal(new[] { "0101", "0102" }, depts.Select(n => (string)n["bmdm"]));
            var days = JArray.Parse(Web.Get(Q(JSD, "type", "show", "bj", "2", "code", "now", "jlbh", "600201", "bmdm", "0101")));
            Assert.Equal(today, (string)days.Single()["jzrq"]);
            var orders = JArray.Parse(Web.Get(Q(JSD, "type", "show", "bj", "3", "code", "now", "jlbh", "600201", "bmdm", "0101", "jzrq", today)));
            Assert.Equal(new[] { "600201", "600203" }, orders.Select(n => (string)n["dhdbh"]));

            var mx = Web.Json(Q(JSD, "type", "showmx", "bj", "1", "jlbh", "600201"));
            Assert.Equal(3, (int)mx["mx"][0]["DDZS"]);
            // DDZS 3 and JSJE 162 = 95 + 48 + 19 over all lines.
            Assert.Equal(162m, (decimal)mx["mx"][0]["JSJE"]);
            Assert.Equal(2, (int)Web.Json(Q(JSD, "type", "showmx", "bj", "2", "jlbh", "600201", "bmdm", "0101"))["mx"][0]["DDZS"]);
            // bj 4 narrows to one order, 600202 at 50.5.
            Assert.Equal(50.5m, (decimal)Web.Json(Q(JSD, "type", "showmx", "bj", "4", "jlbh", "600201", "dhdbh", "600202"))["mx"][0]["DDJE"]);

            // confirm the department-day node of 0101 and the single order 600202
            var qr = Web.Json(JSD + "?type=qr&sel_obj=" + Uri.EscapeDataString(SelObj(
                new { jsdbh = "600201", dhdbh = "", jzrq = today, bmdm = "0101" }, new { jsdbh = "600201", dhdbh = "600202", jzrq = "", bmdm = "" })));
            Assert.Equal(0, (int)qr["SuccFlag"]);
            // The department-day node covers 600201 and 600203 and the single node covers 600202,
            // so all three lines are confirmed with a time.
            Assert.Equal(3, Convert.ToInt32(Row("select count(1) from B2C_JSDITEM where JLBH=600201 and STATUS=1 and QRSJ is not null")[0]));
            // 170.5 = 100 + 50.5 + 20.
            Assert.Equal(170.5m, (decimal)Web.Json(Q(JSD, "type", "showshmx", "jlbh", "600201"))["mx"][0]["DDJE"]);

            Assert.Equal(0, (int)Web.Json(Q(JSD, "type", "sh", "jlbh", "600201"))["SuccFlag"]);
            var head = Row("select STATUS, DDJE, JSJE, KKJE, JZDSL, SHRMC from B2C_JSD where JLBH=600201");
            // Approval gives STATUS 2, DDJE 170.5, JSJE 162, KKJE 8.5 = 170.5 - 162, and three
            // lines.
            Assert.Equal(new object[] { 2m, 170.5m, 162m, 8.5m, 3m, "系统管理员" },
                new object[] { Convert.ToDecimal(head["STATUS"]), Convert.ToDecimal(head["DDJE"]), Convert.ToDecimal(head["JSJE"]), Convert.ToDecimal(head["KKJE"]), Convert.ToDecimal(head["JZDSL"]), head["SHRMC"] });
            // The approved statement is listed under "his" with tag his_600201.
            Assert.Contains(JArray.Parse(Web.Get(Q(JSD, "type", "show", "bj", "0", "code", "his"))), n => (string)n["tag"] == "his_600201");
        }

        [Fact]
        public void ApprovalWaitsForEveryLineAndRevokedLinesReopen()
        {
            // 600211 starts confirmed (status 1) and 600212 does not, so one line is still open.
            Statement(600211, "600211:0101:10:9:0:1", "600212:0101:20:19:0:0");
            Assert.Equal("审核失败：结算单还有1笔未确认的明细,不能审核", (string)Web.Json(Q(JSD, "type", "sh", "jlbh", "600211"))["ErrorMsg"]);
            Assert.Equal("数据丢失", (string)Web.Json(Q(JSD, "type", "sh", "jlbh", ""))["ErrorMsg"]);
            // An empty node array is refused before anything changes.
            Assert.Equal("没有数据", (string)Web.Json(JSD + "?type=qr&sel_obj=" + Uri.EscapeDataString(SelObj()))["ErrorMsg"]);

            Assert.Equal(0, (int)Web.Json(Q(JSD, "type", "cx", "jlbh", "600211", "dhdbh", "600211"))["SuccFlag"]);
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_JSDITEM where JLBH=600211 and STATUS=1")[0]));
            Assert.Equal("撤销失败", (string)Web.Json(Q(JSD, "type", "cx", "jlbh", "600211", "dhdbh", "600211"))["ErrorMsg"]);
            Assert.Equal("参数缺失", (string)Web.Json(Q(JSD, "type", "cx", "jlbh", "600211", "dhdbh", ""))["ErrorMsg"]);

            // A node with empty dhdbh, jzrq and bmdm confirms the whole statement, which lets
            // approval pass.
            Web.Json(JSD + "?type=qr&sel_obj=" + Uri.EscapeDataString(SelObj(new { jsdbh = "600211", dhdbh = "", jzrq = "", bmdm = "" })));
            Assert.Equal(0, (int)Web.Json(Q(JSD, "type", "sh", "jlbh", "600211"))["SuccFlag"]);
            Assert.Equal("审核失败：结算单已审核", (string)Web.Json(Q(JSD, "type", "sh", "jlbh", "600211"))["ErrorMsg"]);
            Assert.Equal("未找到订单", (string)Web.Json(Q(JSD, "type", "xntgjlbh", "jlbh", "699999"))["ErrorMsg"]);

            // Approved 600211 cannot be deleted; unapproved 600221 can, and its header and lines
            // both go.
            Assert.Equal("审核失败：当前结算单不能删除", (string)Web.Json(Q(JSD, "type", "del", "jlbh", "600211"))["ErrorMsg"]);
            Statement(600221, "600221:0101:10:9:0:0");
            Assert.Equal(0, (int)Web.Json(Q(JSD, "type", "del", "jlbh", "600221"))["SuccFlag"]);
            // Both counts are summed in one row, so 0 means neither table keeps a row.
            Assert.Equal(0, Convert.ToInt32(Row("select (select count(1) from B2C_JSD where JLBH=600221) + (select count(1) from B2C_JSDITEM where JLBH=600221) from dual")[0]));
        }

        /// <summary>Two suppliers' group-buy redemptions: order 600301 (100 by a method with a 1% fee, two codes, supplier
        /// W60301, department 2) and order 600302 (30 cash + 20 with fee, one code, supplier W60302, department 3).</summary>
        private static void Redemptions()
        {
            Db.Exec("delete from B2C_FKFS where NAME='团购支付600301'"); // payment-method ids have four digits: one is defined
            // The new method's id comes back from the handler and becomes the fee-bearing payment
            // of both orders.
            string fkfs = (string)Web.Json(Q(FKFS, "op", "savefkfs", "ID", "", "NAME", "团购支付600301", "TYPE", "1", "ISSHOW", "1", "SXFBL", "0.01", "ERPDZ", ""))["BackObject"]["id"];
            Db.Exec("delete from B2C_WLDW where CODE in ('W60301', 'W60302')");
            Db.Exec("insert into B2C_WLDW (CODE, NAME) values ('W60301', '供应商甲'), ('W60302', '供应商乙')");
            Orders(600301, "600301:1:100:2", "600302:1:50:3");
            // 600301 is paid 100 with the new method; 600302 pays 30 with method 1 and 20 with the
            // new one.
            Db.Exec("insert into B2C_DHDFKFS (JLBH, FKFS, FKJE) values (600301, :F, 100), (600302, 1, 30), (600302, :F2, 20)", new { F = fkfs, F2 = fkfs });
            Db.Exec("delete from B2C_TUANVERIFY where ID between 600301 and 600303");
            Db.Exec("insert into B2C_TUANVERIFY (ID, DHDBH, WLDW, WLDWINX, STATUS) values (600301, 600301, 'W60301', 1, 1), (600302, 600301, 'W60301', 1, 1), (600303, 600302, 'W60302', 1, 1)");
            // Statement lines are keyed by JZDBH, the redemption numbers 600301-600303, so earlier
            // runs' lines are cleared.
            foreach (string t in new[] { "B2C_JSDFKFSITEM", "B2C_JSDITEM" })
                Db.Exec("delete from " + t + " where JZDBH between 600301 and 600303");
            Db.Exec("delete from B2C_TGQYZJL where JLBH between 600301 and 600303");
            Db.Exec("delete from B2C_JSD where WLDW in ('W60301', 'W60302')");
            // Two redemptions of order 600301 for W60301 in department '2', one of order 600302
            // for W60302 in department '3'.
            Db.Exec("insert into B2C_TGQYZJL (JLBH, WLDW, MDID, DHDBH, BMDM, YZSJ) values (600301, 'W60301', 1, 600301, '2', sysdate), (600302, 'W60301', 1, 600301, '2', sysdate), (600303, 'W60302', 1, 600302, '3', sysdate)");
        }

        [Fact]
        public void SupplierStatementIsMadeConfirmedApprovedAndExported()
        {
            Redemptions();
            Assert.Equal(0, (int)Web.Json(Q(XNT, "op", "makejsd", "ytdm", "888"))["SuccFlag"]);
            string jsdbh = Row("select JLBH from B2C_JSDITEM where JZDBH=600301")[0].ToString();
            var lines = Db.Table("select JZDBH, BMDM, WLDW, DDJE, JSJE from B2C_JSDITEM where JLBH=:J and JZDBH between 600301 and 600303 order by JZDBH", new { J = jsdbh });
            // Each code of 600301 counts 50 of its 100, less 1%: 49.5. The 600302 line is 50 less
            // 1% of the 20 paid with fee: 49.8. Departments 2 and 3 show as 0101 and 0102.
            Assert.Equal(new[] { "0101:W60301:50:49.5", "0101:W60301:50:49.5", "0102:W60302:50:49.8" }, lines.Rows.Cast<DataRow>()
                .Select(r => r["BMDM"] + ":" + r["WLDW"] + ":" + Convert.ToDecimal(r["DDJE"]).ToString("0.##") + ":" + Convert.ToDecimal(r["JSJE"]).ToString("0.##")));
            Assert.Equal("600302", (string)Web.Json(Q(JSD, "type", "xntgjlbh", "jlbh", "600303"))["BackObject"]); // line → its order

            Assert.Contains(JArray.Parse(Web.Get(Q(XNT, "op", "sjlist"))), r => (string)r["CODE"] == "W60301");
            Assert.Contains(JArray.Parse(Web.Get(Q(XNT, "op", "fdlist"))), r => (int)r["MDID"] == 1);
            Assert.Contains(JArray.Parse(Web.Get(Q(XNT, "op", "bmlist"))), r => (string)r["BMDM"] == "0101");
            var open = Web.Json(Q(XNT, "op", "jsdwshlist", "wldw", "W60301", "page", "1", "rows", "10"));
            Assert.Equal(1, (int)open["total"]);
            // JSJE 99 = 49.5 + 49.5 over JZDSL 2 lines.
            Assert.Equal(99m, (decimal)open["rows"][0]["JSJE"]);
            Assert.Equal(2, (int)open["rows"][0]["JZDSL"]);
            // Filter shared by the detail, confirm and check calls: store 1, department 0101,
            // supplier W60301.
            string[] part = { "jsdbh", jsdbh, "mdid", "1", "bmdm", "0101", "wldw", "W60301" };
            // part and the op pair are joined before Q pairs them, so their order does not matter.
            var items = JArray.Parse(Web.Get(Q(XNT, part.Concat(new[] { "op", "jsditemmx" }).ToArray())));
            Assert.Equal(3, items.Count); // two lines and the total row
            Assert.Equal(99m, (decimal)items[2]["JSJE"]);
            var pays = JArray.Parse(Web.Get(Q(XNT, part.Concat(new[] { "op", "jsdfkfsmmx" }).ToArray())));
            // The last payment row has fee 1, 1% of the 100 paid with the new method.
            Assert.Equal(1m, (decimal)pays.Last["SXF"]);

            // Confirming both lines of W60301 and then checking approves that supplier's part.
            Assert.Equal(0, (int)Web.Json(Q(XNT, part.Concat(new[] { "op", "querenitem", "jzdbhs", "600301,600302" }).ToArray()))["SuccFlag"]);
            Assert.Equal(0, (int)Web.Json(Q(XNT, part.Concat(new[] { "op", "check" }).ToArray()))["SuccFlag"]);
            var done = Row("select JLBH, STATUS, DDJE, KKJE, JSJE, JZDSL, WLDWMC, BMMC, SHRMC from B2C_JSD where WLDW='W60301'");
            // Decimals are formatted "0.##", so 100.00 compares as 100: STATUS 2, DDJE 100, KKJE
            // 1, JSJE 99, two lines.
            Assert.Equal("2:100:1:99:2:供应商甲:食品部:系统管理员", string.Join(":", done.ItemArray.Skip(1).Select(v => v is decimal ? ((decimal)v).ToString("0.##") : v.ToString())));
            // The two confirmed lines now belong to W60301's own statement.
            Assert.Equal(2, Convert.ToInt32(Row("select count(1) from B2C_JSDITEM where JLBH=:J", new { J = done["JLBH"] })[0]));
            Assert.Equal(jsdbh, Row("select JLBH from B2C_JSDITEM where JZDBH=600303")[0].ToString()); // the other supplier stays open
            Assert.Equal(1, (int)Web.Json(Q(XNT, "op", "jsdyshlist", "wldw", "W60301", "page", "1", "rows", "10"))["total"]);

            string columns = "JLBH:结算单号;WLDWMC:商家;DDJE:订单&lt;br/&gt;金额;JSJE:结算金额;NONE:无"; // the page HTML-encodes the captions
            string xls = Web.Get(Q("Page_CW/OrderJSDXNT/Export.aspx", "op", "excel", "lx", "1", "wldw", "W60301", "columns", columns));
            // The caption's encoded break is expected to be gone from the header cell.
            Assert.Contains("<th scope=\"col\">订单金额</th><th scope=\"col\">结算金额</th>", xls);
            Assert.Contains(">供应商甲</td>", xls);
            // Splitting on "<tr>" and subtracting one counts row tags; two are expected for the
            // one approved W60301 statement.
            Assert.Equal(2, xls.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 1);
            // lx 0 exports W60302, whose statement is still open.
            Assert.Contains(">供应商乙</td>", Web.Get(Q("Page_CW/OrderJSDXNT/Export.aspx", "op", "excel", "lx", "0", "wldw", "W60302", "columns", columns)));
        }

        [Fact]
        public void WrongStepsAreRefusedAndLeaveTheLinesAsTheyWere()
        {
            Redemptions();
            Web.Json(Q(XNT, "op", "makejsd", "ytdm", "888"));
            string jsdbh = Row("select JLBH from B2C_JSDITEM where JZDBH=600301")[0].ToString();
            string[] part = { "jsdbh", jsdbh, "mdid", "1", "bmdm", "0101", "wldw", "W60301" };
            // An empty ytdm finds nothing to settle.
            Assert.Equal("无结算数据", (string)Web.Json(Q(XNT, "op", "makejsd", "ytdm", ""))["ErrorMsg"]);
            // Checking before any line is confirmed is refused.
            Assert.Equal("没有已确认的明细", (string)Web.Json(Q(XNT, part.Concat(new[] { "op", "check" }).ToArray()))["ErrorMsg"]);
            // A non-numeric "x" fails the whole confirm, so 600301 stays unconfirmed as well.
            Assert.Equal("确认操作失败", (string)Web.Json(Q(XNT, part.Concat(new[] { "op", "querenitem", "jzdbhs", "600301,x" }).ToArray()))["ErrorMsg"]);
            // An empty mdid is refused before any line is looked at.
            Assert.Equal("无分店数据", (string)Web.Json(Q(XNT, "op", "querenitem", "jsdbh", jsdbh, "mdid", "", "bmdm", "0101", "wldw", "W60301"))["ErrorMsg"]);
            // Right 4201003 of person 1 is removed, and finally puts it back even if the assert
            // fails, so later tests keep it.
            Db.Exec("delete from XTCZY_QX where PERSON_ID = 1 and MSG_ID = 4201003");
            try { Assert.Equal("没有操作权限", (string)Web.Json(Q(XNT, part.Concat(new[] { "op", "querenitem", "jzdbhs", "600301" }).ToArray()))["ErrorMsg"]); }
            finally { Db.Exec("insert into XTCZY_QX (PERSON_ID, MSG_ID) values (1, 4201003)"); }
            // After all the refusals, no line of the three is in a non-zero status.
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_JSDITEM where JZDBH between 600301 and 600303 and STATUS<>0")[0]));
            // An empty jsdbh returns an empty body instead of JSON.
            Assert.Equal("", Web.Get(Q(XNT, "op", "jsditemmx", "jsdbh", "")));
            // An unknown supplier exports the text 暂无数据.
            Assert.Equal("暂无数据", Web.Get(Q("Page_CW/OrderJSDXNT/Export.aspx", "op", "excel", "lx", "1", "wldw", "W69999", "columns", "JLBH:x")));
        }

        [Fact]
        public void PaymentMethodIsDefinedWithItsErpMappingAndCouponAndDeleted()
        {
            Db.Exec("delete from B2C_FKFSDZ where ERPFKFS in ('60401', '60402', '60403')");
            Db.Exec("delete from B2C_FKFS where NAME in ('卡600401', '券600402')");
            Db.Exec("delete from ERP_SKFS where SKFSID in ('60401', '60402', '60403')");
            // ERP methods 60401 and 60403 belong to merchant '01' and 60402 to '02'.
            Db.Exec("insert into ERP_SKFS (SHDM, SKFSID, SKFSMC) values ('01', '60401', 'ERP银行卡'), ('02', '60402', '超市银行卡'), ('01', '60403', 'ERP现金')");
            Db.Exec("delete from YHQDEF where YHQID=600401");
            Db.Exec("insert into YHQDEF (YHQID, YHQMC, YHJMC) values (600401, '满减券600401', '券')");
            // Fields shared by both saves; SXFBL 0.006 is checked back after the first.
            string[] card = { "op", "savefkfs", "NAME", "卡600401", "TYPE", "1", "ISSHOW", "1", "SXFBL", "0.006", "ISYHQ", "0", "ZLBJ", "0", "YHQID", "", "JYQBJ", "0", "MJBJ", "0" };

            // An empty ID creates the method, mapped to one ERP method for each merchant.
            var saved = Web.Json(Q(FKFS, card.Concat(new[] { "ID", "", "ERPDZ", "[{\"SHDM\":\"01\",\"ERPFKFS\":\"60401\",\"ERPNAME\":\"ERP银行卡\"},{\"SHDM\":\"02\",\"ERPFKFS\":\"60402\",\"ERPNAME\":\"超市银行卡\"}]" }).ToArray()));
            string id = (string)saved["BackObject"]["id"];
            Assert.Equal(0.006m, Convert.ToDecimal(Row("select SXFBL from B2C_FKFS where ID=:ID", new { ID = id })[0]));
            // Sorted before comparing, since the handler's row order is not asserted.
            Assert.Equal(new[] { "60401", "60402" }, Web.Json(Q(FKFS, "op", "geterpdz", "ID", id))["BackObject"].Select(r => (string)r["SKFSID"]).OrderBy(k => k));
            // saving again with another ERP code for merchant 01 replaces that mapping
            Web.Json(Q(FKFS, card.Concat(new[] { "ID", id, "ERPDZ", "[{\"SHDM\":\"01\",\"ERPFKFS\":\"60403\",\"ERPNAME\":\"ERP现金\"}]" }).ToArray()));
            // Ordered by SHDM: merchant 01's new code 60403 comes first, and 02's 60402 is kept.
            Assert.Equal("60403,60402", string.Join(",", Db.Table("select ERPFKFS from B2C_FKFSDZ where B2CFKFS=:ID order by SHDM", new { ID = id }).Rows.Cast<DataRow>().Select(r => r[0])));

            // Only codes starting 604 are compared, so other ERP methods of merchant 01 do not
            // matter.
            Assert.Equal(new[] { "60401", "60403" }, Web.Json(Q(FKFS, "op", "geterpskfs", "erpshdm", "01"))["BackObject"].Select(r => (string)r["SKFSID"]).Where(s => s.StartsWith("604")).OrderBy(s => s));
            Assert.Equal("卡600401", (string)Web.Json(Q(FKFS, "op", "fkfs", "ID", id))["BackObject"]["retInfo"]["b2c"][0]["NAME"]);
            Assert.Contains(Web.Json(Q(FKFS, "op", "getALLSKFS"))["BackObject"], r => (string)r["NAME"] == "卡600401");
            Assert.Contains(Web.Json(Q(FKFS, "op", "initYHQ"))["BackObject"], r => (int)r["YHQID"] == 600401);
            // A setting row is inserted directly, read back through the handler, then removed
            // before the deletes below.
            Db.Exec("insert into B2C_FKFSITEM (ID, NAME, VALUE) values (:ID, 'merchantId', 'M600401')", new { ID = id });
            Assert.Equal("M600401", (string)Web.Json(Q(FKFS, "op", "loadfkfsitme", "ID", id))["BackObject"]["list"][0]["VALUE"]);
            Db.Exec("delete from B2C_FKFSITEM where ID=:ID", new { ID = id });

            // savehyjfcxd takes the whole method as JSON in fkfs; this one is coupon-linked (ISYHQ
            // 1) to coupon 600401 with YHQLX 2.
            var coupon = Web.Json(Q(FKFS, "op", "savehyjfcxd", "fkfs", "{\"NAME\":\"券600402\",\"TYPE\":\"1\",\"ISSHOW\":\"1\",\"ISYHQ\":\"1\",\"YHQID\":\"600401\",\"YHQLX\":\"2\"}"));
            Assert.Equal("1", (string)coupon["BackObject"]["relFlag"]);
            // NAME "60040" matches both test names as a fragment; YHQLX 2 keeps only the coupon
            // method, which carries the coupon's name.
            var byCoupon = Web.Json(Q(FKFS, "op", "fklist", "NAME", "60040", "YHQLX", "2"))["BackObject"];
            Assert.Equal(1, (int)byCoupon["total"]);
            Assert.Equal("满减券600401", (string)byCoupon["list"][0]["YHQMC"]);
            Assert.Equal(2, (int)Web.Json(Q(FKFS, "op", "fklist", "NAME", "60040"))["BackObject"]["total"]);

            string couponId = (string)byCoupon["list"][0]["ID"];
            Assert.NotEqual(id, couponId);
            // Both methods are deleted; 663 also expects the ERP mapping rows of the first to go.
            foreach (string del in new[] { id, couponId })
                Assert.Equal(0, (int)Web.Json(Q(FKFS, "op", "delete", "ID", del))["SuccFlag"]);
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_FKFS where NAME in ('卡600401', '券600402')")[0]));
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_FKFSDZ where B2CFKFS=:ID", new { ID = id })[0]));
        }

        [Fact]
        public void NamelessOrIdlessRequestsSaveAndDeleteNothing()
        {
            // An empty name gives SuccFlag 1 with the message; the unusual SXFBL 0.6005 marks the
            // row that must not exist.
            var nameless = Web.Json(Q(FKFS, "op", "savefkfs", "ID", "", "NAME", "", "TYPE", "1", "SXFBL", "0.6005", "ERPDZ", ""));
            Assert.Equal("1 付款方式名称不能为空", nameless["SuccFlag"] + " " + nameless["ErrorMsg"]);
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_FKFS where SXFBL=0.6005")[0]));
            // The JSON save reports the same refusal inside BackObject, as relFlag 0 with relMsg.
            var refused = Web.Json(Q(FKFS, "op", "savehyjfcxd", "fkfs", "{\"NAME\":\"\",\"TYPE\":\"1\",\"SXFBL\":\"0.6006\"}"))["BackObject"];
            Assert.Equal("0 付款方式名称不能为空", refused["relFlag"] + " " + refused["relMsg"]);
            Assert.Equal(0, Convert.ToInt32(Row("select count(1) from B2C_FKFS where SXFBL=0.6006")[0]));
            // Deleting with an empty ID answers SuccFlag 1.
            Assert.Equal(1, (int)Web.Json(Q(FKFS, "op", "delete", "ID", ""))["SuccFlag"]);
        }

        private static void ClearStaff()
        {
            // The link rows are found through B2C_CZY by RYID, so they must be deleted before the
            // operators themselves.
            foreach (string t in new[] { "B2C_CZYBM", "B2C_CZYMENU", "B2C_CZYWLDWFD", "B2C_CZYSBQX" })
                Db.Exec("delete from " + t + " where RYID in (select RYID from B2C_CZY where LOGNAME like 'j6yz6005%')");
            Db.Exec("delete from B2C_CZY where LOGNAME like 'j6yz6005%'");
            Db.Exec("delete from B2C_WLDWSITE where CODE='W60501'");
            Db.Exec("delete from B2C_WLDW where CODE='W60501'");
            Db.Exec("insert into B2C_WLDW (CODE, NAME) values ('W60501', '供应商丙')");
            // Supplier W60501 is recreated with two sites, the ones the staff test binds and
            // lists.
            Db.Exec("insert into B2C_WLDWSITE (CODE, INX, NAME) values ('W60501', 1, '丙一店'), ('W60501', 2, '丙二店')");
        }

        private static JObject SaveStaff(string ryid, string logname, string type, string personid, string fd, string mn, string bm, string sb)
        {
            // Name and password are fixed; fd, mn, bm and sb are JSON arrays of sites, menus,
            // departments and brands.
            return Web.Json(Q(DYYH, "op", "savedata", "ryid", ryid, "logname", logname, "name", "验证员", "paswsd", "pw600501", "type", type,
                "personid", personid, "json_FD", fd, "json_MN", mn, "json_BM", bm, "json_SB", sb));
        }

        [Fact]
        public void VerificationStaffIsDefinedShownChangedAndDeleted()
        {
            ClearStaff();
            // Menu 4200549 sits under parent position "01", and department 0101 under 01.
            Assert.Contains(Web.Json(Q(DYYH, "op", "getmenu"))["BackObject"]["rows"], m => (int)m["dr_MENUID"] == 4200549 && (string)m["dr_parentpos"] == "01");
            Assert.Contains(Web.Json(Q(DYYH, "op", "getbmtree"))["BackObject"]["rows"], b => (string)b["BMDM"] == "0101" && (string)b["PARENTID"] == "01");

            var saved = SaveStaff("", "j6yz600501", "1", "", "[{\"WLDWCODE\":\"W60501\",\"INX\":1},{\"WLDWCODE\":\"W60501\",\"INX\":2}]",
                "[{\"MENUID\":4200549},{\"MENUID\":4200538}]", "[{\"DEPTID\":2},{\"DEPTID\":3}]", "[{\"SBID\":1}]");
            Assert.Equal(0, (int)saved["SuccFlag"]);
            string ryid = (string)saved["BackObject"]["ryid"];
            Assert.Equal(8, (int)saved["BackObject"]["jg"]); // operator + 2 sites + 2 menus + 2 departments + 1 brand

            // dlmc searches by login-name prefix, so only the one j6yz6005 operator is found.
            Assert.Equal(1, (int)Web.Json(Q(DYYH, "op", "getdata", "rows", "10", "page", "1", "dlmc", "j6yz6005"))["BackObject"]["total"]);
            var shown = Web.Json(Q(DYYH, "op", "showdata", "ryid", ryid))["BackObject"];
            // showdata returns the password as the plain text that was saved.
            Assert.Equal("pw600501", (string)shown["CZY"][0]["PASSWORD"]);
            // Departments 2 and 3 show as codes 0101 and 0102.
            Assert.Equal(new[] { "0101", "0102" }, shown["BM"].Select(b => (string)b["BMDM"]).OrderBy(b => b));
            Assert.Equal(new[] { "丙一店", "丙二店" }, shown["FDS"].Select(f => (string)f["FDMC"]).OrderBy(f => f));
            Assert.Equal(2, shown["MENUS"].Count());
            Assert.Equal("自有品牌", (string)shown["SBS"][0]["NAME"]);

            // the page sends the operator's RYID in every row when it edits
            string r = "\"RYID\":" + ryid + ",";
            // An edit with no sites and one menu, department and brand.
            SaveStaff(ryid, "j6yz600501", "1", "", "[]", "[{" + r + "\"MENUID\":4200523}]", "[{" + r + "\"DEPTID\":2}]", "[{" + r + "\"SBID\":1}]");
            shown = Web.Json(Q(DYYH, "op", "showdata", "ryid", ryid))["BackObject"];
            // The edit replaces the earlier lists instead of adding to them, so one menu, one
            // department and no site remain.
            Assert.Equal(4200523, (int)shown["MENUS"].Single()["MENUID"]);
            Assert.Equal(2, (int)shown["BM"].Single()["DEPTID"]);
            Assert.Empty(shown["FDS"]);

            Assert.Equal(0, (int)Web.Json(Q(DYYH, "op", "deldata", "ryid", ryid))["SuccFlag"]);
            // Operator, menu and department rows are summed in one count that must be 0.
            Assert.Equal(0, Convert.ToInt32(Row("select (select count(1) from B2C_CZY where RYID=:R) + (select count(1) from B2C_CZYMENU where RYID=:R2) + (select count(1) from B2C_CZYBM where RYID=:R3)",
                new { R = ryid, R2 = ryid, R3 = ryid })[0]));
            Db.Exec("delete from B2C_CZYSBQX where RYID=:R", new { R = ryid }); // deldata leaves the brand rows
        }

        [Fact]
        public void TakenLognameAndCounterUserWithoutOperatorAreRefused()
        {
            ClearStaff();
            // A counter user (type 0) is accepted when personid names operator 1.
            Assert.Equal(0, (int)SaveStaff("", "j6yz600511", "0", "1", "[]", "[]", "[{\"DEPTID\":1}]", "[]")["SuccFlag"]);
            // Type 0 without personid is refused.
            Assert.Equal("柜组用户必须是系统操作员", (string)SaveStaff("", "j6yz600512", "0", "", "[]", "[]", "[]", "[]")["ErrorMsg"]);
            // Reusing j6yz600511 is refused, so only one operator row with the prefix remains.
            Assert.Equal("该登录名已被占用", (string)SaveStaff("", "j6yz600511", "1", "", "[]", "[]", "[]", "[]")["ErrorMsg"]);
            Assert.Equal(1, Convert.ToInt32(Row("select count(1) from B2C_CZY where LOGNAME like 'j6yz6005%'")[0]));
            // deldata with an empty ryid reports 0 in BackObject.
            Assert.Equal(0, (int)Web.Json(Q(DYYH, "op", "deldata", "ryid", ""))["BackObject"]);
        }
    }
}
