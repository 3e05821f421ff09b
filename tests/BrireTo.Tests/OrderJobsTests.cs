/*
 * Drives the order list and single-order jobs through the handlers of both page sets (Page_Base
 * and Page_JXCS) and checks each result in the database. The static constructor adds a supplier,
 * member 100001 and products 100001 (5) and 100002 (40) with insert ignore, so existing rows are
 * kept. Each test first calls Order, which deletes any earlier rows of an order number and its
 * split children and inserts the order with its lines, header, overrides and online payment, then
 * calls a job and reads the affected rows back with Row or Db.Table. Download shares one cookie
 * container, so a login and later list calls feed the export requests.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>
    /// The order list and one order: each job through its handler as the page calls it, on orders of
    /// member 100001 at store 1 made here (ids 100201-100309; the phone 13900 + order number tells a test's own).
    /// </summary>
    public class OrderJobsTests
    {
        /// <summary>
        /// Each page set has its own list and item handler, and several tests repeat a job on both.
        /// </summary>
        private const string List = "Page_Base/OrderList/OrderList_h.ashx?op=", ListJ = "Page_JXCS/OrderList/OrderList_h.ashx?op=";
        private const string Item = "Page_Base/OrderItem/OrderItem_h.ashx?op=", ItemJ = "Page_JXCS/OrderItem/OrderItem_h.ashx?op=";

        static OrderJobsTests()
        {
            // insert ignore keeps these rows across runs instead of failing on duplicates.
            Db.Exec("insert ignore into B2C_WLDW (CODE, NAME) values ('100001', '测试供应商')");
            Db.Exec("insert ignore into B2C_HYXX (ID, MPHONE, NAME, STATUS) values (100001, '13900100001', '测试会员', 1)");
            foreach (var p in new[] { new { ID = 100001, NAME = "苹果", LSDJ = 5m }, new { ID = 100002, NAME = "大米", LSDJ = 40m } })
            {
                Db.Exec("insert ignore into SPXX (SP_ID, SHDM, NAME, WLDW) values (:ID, '01', :NAME, '100001')", p);
                Db.Exec("insert ignore into SPXSM (XSMSP_ID, NAME, SBID, SPCODE, HSMSP_ID, STATUS) values (:ID, :NAME, 1, 'C' || :ID, :ID, 1)", p);
                Db.Exec("insert ignore into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ) values (:ID, '1', :ID, 2, :LSDJ)", p);
                Db.Exec("insert ignore into B2C_SPXSM (XSMSP_ID, FDBH, SHDM, DEPTID, SBID, NAME, WLDW, LSDJ) values (:ID, '1', '01', 2, 1, :NAME, '100001', :LSDJ)", p);
            }
        }

        /// <summary>
        /// Order jlbh (phone 13900 + jlbh) with lines (product, quantity) at 5 / 40 each, checked and paid online in
        /// full unless <paramref name="set"/> (SQL assignments) says otherwise; rows of an earlier run are removed.
        /// </summary>
        private static void Order(int jlbh, string set, params int[] lines)
        {
            // Rows of the order and of any child naming it in DHDBH are deleted from every
            // dependent table before the header, so reruns reuse the same numbers.
            var j = new { J = jlbh };
            foreach (var t in new[] { "B2C_DHDITEM", "B2C_DHDFKFS", "B2C_DHDSPFKFS", "B2C_DHDZT", "B2C_DHDFPJL", "B2C_PRINT", "B2C_EXPRESS", "B2C_SKTXSJL", "B2C_SKTXSJLC", "B2C_SKTXSJLM" })
                Db.Exec("delete from " + t + " where JLBH = :J or JLBH in (select JLBH from B2C_DHD where DHDBH = :J)", j);
            Db.Exec("delete from B2C_DHD where JLBH = :J or DHDBH = :J", j);
            // lines holds product and quantity pairs; Order(x, null, 100001, 2, 100002, 1) makes
            // INX 1 with 2 x 5 = 10 and INX 2 with 1 x 40 = 40.
            for (int i = 0; i < lines.Length; i += 2)
                Db.Exec(@"insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE, ZPBJ)
                    select :J, :INX, 0, XSMSP_ID, NAME, '01', '1', 2, :SL, 0, LSDJ, LSDJ, 0, LSDJ * :SL, 0 from B2C_SPXSM where XSMSP_ID = :SP",
                    new { J = jlbh, INX = i / 2 + 1, SP = lines[i], SL = lines[i + 1] });
            // The header sums the lines (DHSL, XSJE), puts the phone 13900 + number, STATUS 1,
            // paid online (FKQK 1, FKFS 1) and freight 0.
            Db.Exec(@"insert into B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, PSGS, STATUS, DHRQ, FKQK, FKFS, FKRQ, DDLX, DHFS, PSFS,
                QHBJ, CHANNEL_CODE, FDBH, DHSL, XSJE, PSJE, FP_STATUS, DEPTID, SD, DDZL)
                select :J, 0, 100001, '张三', '中心路2号', '13900' || :J, 1, 1, sysdate, 1, 1, sysdate, 0, 3, 0, 0, 100002, '1', sum(SPSL), sum(XSJE),
                0, 0, 2, 0, 1 from B2C_DHDITEM where JLBH = :J", j);
            // The override runs before the payment row, so a PSJE it sets is counted in FKJE and
            // an FKQK of 0 leaves the order unpaid.
            if (set != null) Db.Exec("update B2C_DHD set " + set + " where JLBH = :J", j);
            // Only a still-paid order gets its online payment row, for goods plus freight.
            Db.Exec("insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ, FKFSNAME) select JLBH, 101, XSJE + PSJE, sysdate, '在线支付' from B2C_DHD where JLBH = :J and FKQK = 1", j);
        }

        private static DataRow Row(string sql, int jlbh)
        {
            // Single throws unless exactly one row matches.
            return Db.Table(sql, new { J = jlbh }).Rows.Cast<DataRow>().Single();
        }

        private static string Q(string value)
        {
            return Uri.EscapeDataString(value);
        }

        private static int[] Jlbhs(JToken rows)
        {
            // JLBH comes back as a JSON number and is read through decimal.
            return rows.Select(r => (int)(decimal)r["JLBH"]).ToArray();
        }

        [Fact]
        public void OrderListFiltersAndPagesAndItsLookupsAnswer()
        {
            Order(100201, "STATUS = 0, FKQK = 0, FKFS = 0", 100001, 2, 100002, 1);
            Order(100202, "PSJE = 10", 100002, 1, 100001, 1);
            Order(100203, null, 100001, 4);
            // The phones of orders 100201-100203 are 13900100201-13900100203, and this fragment
            // brings back exactly those three.
            string mine = "\"MPHONE\":\"1390010020\"";
            var page1 = Web.Json(List + "getlist&page=1&rows=2&param=" + Q("{" + mine + "}"));
            var page2 = Web.Json(List + "getlist&page=2&rows=2&param=" + Q("{" + mine + "}"));
            Assert.Equal(3, (int)page1["total"]);
            // The list is newest first: page 1 of size 2 holds 100203 and 100202, page 2 the
            // remaining 100201.
            Assert.Equal(new[] { 100203, 100202 }, Jlbhs(page1["rows"]));
            Assert.Equal(new[] { 100201 }, Jlbhs(page2["rows"]));
            var paid = page1["rows"][1];
            // DDJE 55 is goods 45 plus freight 10 from the override.
            Assert.Equal(55m, (decimal)paid["DDJE"]);
            Assert.Equal("已审核", (string)paid["STATUSMC"]);
            Assert.Equal("测试供应商", (string)paid["GHSMC"]);
            // The STATUS value is passed as a condition fragment and leaves out 100201, whose
            // STATUS is 0.
            Assert.Equal(new[] { 100203, 100202 }, Jlbhs(Web.Json(List + "getlist&page=1&rows=10&param=" + Q("{" + mine + ",\"STATUS\":\"in (1)\"}"))["rows"]));
            var unpaid = Web.Json(ListJ + "getlist&page=1&rows=10&param=" + Q("{" + mine + ",\"FKQK\":\"0\"}"));
            Assert.Equal(new[] { 100201 }, Jlbhs(unpaid["rows"]));
            Assert.Equal(0, (int)Web.Json(List + "getlist&page=1&rows=10&param=" + Q("{" + mine + ",\"DHRQ_S\":\"31.12.2020\"}"))["total"]);
            // Goods totals are 50 (100201), 45 (100202) and 20 (100203), so 30 to 45 keeps only
            // 100202, with the upper bound inclusive.
            var amounts = Web.Json(List + "getlist&page=1&rows=10&XSJE_B=30&XSJE_E=45&param=" + Q("{" + mine + "}"));
            Assert.Equal(1, (int)amounts["total"]);
            Assert.Equal(new[] { 100202 }, Jlbhs(amounts["rows"]));
            // From 46 upward only 100201 with 50 is left.
            var amountsJ = Web.Json(ListJ + "getlist&page=1&rows=10&XSJE_B=46&param=" + Q("{" + mine + "}"));
            Assert.Equal(1, (int)amountsJ["total"]);
            Assert.Equal(new[] { 100201 }, Jlbhs(amountsJ["rows"]));

            foreach (var lookups in new[] { List, ListJ })
            {
                Assert.Contains(Web.Json(lookups + "getshdm")["list"], r => (string)r["SHDM"] == "01");
                Assert.Contains(Web.Json(lookups + "getghsmc")["list"], r => (string)r["CODE"] == "100001");
                Assert.Contains(Web.Json(lookups + "getspsb")["list"], r => (decimal)r["SBID"] == 1m);
            }
            Assert.Contains(Web.Json(List + "getMDList")["BackObject"], r => (string)r["MDID"] == "1");
        }

        private static byte[] Download(CookieContainer cookies, string path)
        {
            // Paths are resolved against siteUrl, and the shared cookie container keeps the login
            // session between requests.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ConfigurationManager.AppSettings["siteUrl"]), path));
            request.CookieContainer = cookies;
            using (var response = request.GetResponse())
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        private static string[] SheetJlbhs(byte[] xls)
        {
            var sheet = new HSSFWorkbook(new MemoryStream(xls)).GetSheetAt(0);
            // Row 0 holds the headers; the JLBH column is found by its title and rows 1 to
            // LastRowNum are read as text.
            int col = sheet.GetRow(0).Cells.First(c => c.StringCellValue == "JLBH").ColumnIndex;
            return Enumerable.Range(1, sheet.LastRowNum).Select(i => sheet.GetRow(i).GetCell(col).StringCellValue).ToArray();
        }

        [Fact]
        public void ExportGivesASpreadsheetOfTheListedOrders()
        {
            Order(100211, null, 100001, 1, 100002, 1);
            Order(100212, "STATUS = 3", 100002, 2);
            var session = new CookieContainer();
            Download(session, "login.ashx?logname=admin&password=admin");
            string param = Q("{\"MPHONE\":\"1390010021\"}");
            // The export returns the listed orders newest first, as the list does.
            Assert.Equal(new[] { "100212", "100211" }, SheetJlbhs(Download(session, "Page_Base/OrderList/OrderExport.aspx?op=x&page=1&rows=10&param=" + param)));
            // No matching order gives an empty body instead of a sheet.
            Assert.Empty(Download(session, "Page_Base/OrderList/OrderExport.aspx?op=x&page=1&rows=10&param=" + Q("{\"MPHONE\":\"none\"}")));

            // Before any list call in the session this export has nothing to export and answers
            // with an error text.
            Assert.Equal("错误.", Encoding.UTF8.GetString(Download(session, "Page_JXCS/OrderList/OrderExport.ashx?op=x")));
            // This export reproduces the session's last list query, so the list is called first.
            Download(session, ListJ + "getlist&page=1&rows=10&param=" + param);
            Assert.Equal(new[] { "100212", "100211" }, SheetJlbhs(Download(session, "Page_JXCS/OrderList/OrderExport.ashx?op=x")));
            // Nine more orders take the phone of 100211; the list is queried again so the export
            // picks them up.
            for (int more = 100213; more <= 100221; more++)
                Order(more, "SHRMPHONE = '13900100211'", 100001, 1);
            Download(session, ListJ + "getlist&page=1&rows=10&param=" + param);
            // 100211-100221 make 11 rows although the list page size is 10, so the export is not
            // cut to the page.
            Assert.Equal(11, SheetJlbhs(Download(session, "Page_JXCS/OrderList/OrderExport.ashx?op=x")).Length);
            Download(session, ListJ + "getlist&page=1&rows=10&XSJE_B=999999&param=" + param);
            // A goods minimum nobody reaches leaves the export empty.
            Assert.Empty(Download(session, "Page_JXCS/OrderList/OrderExport.ashx?op=x"));
        }

        [Fact]
        public void OrderViewShowsItemsPaymentsInvoiceAndPrints()
        {
            // Goods 2 x 5 + 40 = 50 and freight 10, so the view shows 50 and total 60.
            Order(100221, "FP_STATUS = 1, PSJE = 10", 100001, 2, 100002, 1);
            Db.Exec("insert into B2C_DHDFPJL (JLBH, FPLX, FPNR, FPTYPE, FPTT, STATUS) values (100221, 0, '食品', 1, '测试公司', 0)");
            Db.Exec("insert into B2C_PRINT (DJLX, JLBH, DYSJ, DYRMC, DYR) values (1, 100221, sysdate, '系统管理员', 1)");
            foreach (var view in new[] { Item, ItemJ })
            {
                var order = Web.Json(view + "getOrder&jlbh=100221")["BackObject"];
                Assert.Equal("50", (string)order["baseinfo"]["je"]);
                Assert.Equal("60", (string)order["baseinfo"]["total_je"]);
                Assert.Equal(new[] { "苹果:2", "大米:1" }, order["spxxinfo"].Select(s => (string)s["spname"] + ":" + (string)s["spsl"]));
                // The seeded online payment (FKFS 101) holds 60, goods plus freight.
                Assert.Equal("60", (string)order["paymentinfo"]["dt_fkfs"].Single(f => (decimal)f["ID"] == 101m)["FKJE"]);
                Assert.Equal("测试公司", (string)order["fpxxinfo"]["invoiceTitle"]);
                Assert.Equal("订单配货单", (string)order["dyxxinfo"].Single()["DJMC"]);
                // getczy returns the signed-in operator, person 1.
                Assert.Equal("1", (string)Web.Json(view + "getczy")["BackObject"]["PERSON_ID"]);
                // Order 100229 does not exist, so the view fails with -1.
                Assert.Equal(-1, (int)Web.Json(view + "getOrder&jlbh=100229")["SuccFlag"]);
            }
        }

        [Fact]
        public void TrackingAnswersFromTheWaybill()
        {
            // The order points at waybill 100231 of carrier 1, which the tracking text is built
            // from.
            Order(100231, "STATUS = 3, PSGSSJ = 1, KDJLBH = 100231, PSDJH = 'SF100231'", 100001, 1, 100002, 1);
            Db.Exec("insert into B2C_EXPRESS (JLBH, DHR, STATUS, PSGS, PSGSSJ, PSDJH, PHRQ, FHRQ) values (100231, 100001, 3, 1, 1, 'SF100231', "
                + "to_date('2026-01-02 09:00:00', 'yyyy-mm-dd hh24:mi:ss'), to_date('2026-01-02 15:30:00', 'yyyy-mm-dd hh24:mi:ss'))");
            Order(100232, null, 100001, 1);
            foreach (var view in new[] { Item, ItemJ })
            {
                string table = (string)Web.Json(view + "getwuliu&jlbh=100231")["BackObject"];
                // The tracking text names the carrier and waybill number and shows both the
                // packing and shipping times.
                Assert.Contains("已发货，由顺丰速运承运，运单号：SF100231", table);
                Assert.Contains("2026-01-02 15:30:00", table);
                Assert.Contains("2026-01-02 09:00:00", table);
                // An order without a waybill gets the no-information text.
                Assert.Equal("没有相关信息", (string)Web.Json(view + "getwuliu&jlbh=100232")["BackObject"]);
            }
        }

        [Fact]
        public void LockKeepsTheOrderToItsLockerUntilUnlocked()
        {
            Order(100241, null, 100001, 1, 100002, 1);
            // issd=false locks: SD 1 with the operator's id, name and today's date.
            Assert.Equal(0, (int)Web.Json(Item + "sd&issd=false&jlbh=100241")["SuccFlag"]);
            var locked = Row("select SD, SDR, SDRMC, SDRQ from B2C_DHD where JLBH = :J", 100241);
            Assert.Equal("1 1 系统管理员", locked["SD"] + " " + locked["SDR"] + " " + locked["SDRMC"]);
            Assert.Equal(DateTime.Today, ((DateTime)locked["SDRQ"]).Date);
            // The locker still sees the order in the list.
            Assert.Equal(1, (int)Web.Json(List + "getlist&page=1&rows=10&param=" + Q("{\"MPHONE\":\"13900100241\"}"))["total"]);
            // Once another operator (99) holds the lock, the list hides the order from this one.
            Db.Exec("update B2C_DHD set SDR = 99 where JLBH = 100241");
            Assert.Equal(0, (int)Web.Json(List + "getlist&page=1&rows=10&param=" + Q("{\"MPHONE\":\"13900100241\"}"))["total"]);

            // issd=true on the refund page's handler unlocks: SD 0, locker and date cleared.
            Assert.Equal(0, (int)Web.Json("Page_Base/OrderRefund/OrderItemRefund_h.ashx?op=sd&issd=true&jlbh=100241")["SuccFlag"]);
            var unlocked = Row("select SD, SDR, SDRQ from B2C_DHD where JLBH = :J", 100241);
            Assert.Equal("0", unlocked["SD"].ToString());
            Assert.True(unlocked.IsNull("SDR") && unlocked.IsNull("SDRQ"));
            // The JXCS page can lock it again.
            Assert.Equal(0, (int)Web.Json(ItemJ + "sd&issd=false&jlbh=100241")["SuccFlag"]);
            Assert.Equal("1", Row("select SD from B2C_DHD where JLBH = :J", 100241)["SD"].ToString());
            // Locking an order that does not exist fails with the lock error.
            Assert.Equal("锁定失败", (string)Web.Json(Item + "sd&issd=false&jlbh=100249")["ErrorMsg"]);
        }

        [Fact]
        public void InvoiceIsMarkedIssuedOnceAndOnlyWhenRequested()
        {
            Order(100251, "FP_STATUS = 1", 100001, 1, 100002, 1);
            Db.Exec("insert into B2C_DHDFPJL (JLBH, FPLX, FPTYPE, FPTT, STATUS) values (100251, 0, 1, '测试公司', 0)");
            Order(100252, null, 100001, 1);
            // Marks the invoice issued with a remark through saveorder.
            Func<int, JObject> issue = jlbh => Web.Json(Item + "saveorder&param=" + Q("{\"JLBH\":\"" + jlbh + "\",\"INVOICE_STATUS\":\"1\",\"INVOICE_BZ\":\"已开票\"}"));
            Assert.Equal(0, (int)issue(100251)["SuccFlag"]);
            // The invoice row gets status 1, operator 1 with name, today's date and the remark.
            var fp = Row("select STATUS, CZR, CZRMC, CZRQ, BZ from B2C_DHDFPJL where JLBH = :J", 100251);
            Assert.Equal("1 1 系统管理员 已开票", fp["STATUS"] + " " + fp["CZR"] + " " + fp["CZRMC"] + " " + fp["BZ"]);
            Assert.Equal(DateTime.Today, ((DateTime)fp["CZRQ"]).Date);
            Assert.Equal("1", (string)Web.Json(Item + "getOrder&jlbh=100251")["BackObject"]["fpxxinfo"]["invoice_status"]);
            // Issuing again fails because the invoice is already marked.
            Assert.Equal("开发票失败", (string)issue(100251)["ErrorMsg"]);
            // Order 100252 has no invoice record, so it is refused with the not-requested message.
            Assert.Equal("没索取发票", (string)issue(100252)["ErrorMsg"]);
        }

        [Fact]
        public void TerminatingCancelsAnUnpaidOrderAndRefundsAPaidOneInFull()
        {
            // Unpaid, STATUS 0 and with a waybill number.
            Order(100261, "STATUS = 0, FKQK = 0, FKFS = 0, KDJLBH = 100261", 100001, 1, 100002, 1);
            Order(100262, "PSJE = 10", 100001, 2, 100002, 1);
            Order(100263, "FKQK = 0, FKFS = 0", 100001, 1);
            Order(100264, "FKQK = 0, FKFS = 0", 100002, 1);

            // Terminating an unpaid order cancels it: STATUS 11, a step 11 state row by the
            // operator, waybill link cleared.
            Assert.Equal(0, (int)Web.Json(Item + "zz&jlbh=100261")["SuccFlag"]);
            var cancelled = Row("select STATUS, KDJLBH, (select CZRMC from B2C_DHDZT where JLBH = D.JLBH and STEP = 11) CZRMC from B2C_DHD D where JLBH = :J", 100261);
            Assert.Equal("11 系统管理员", cancelled["STATUS"] + " " + cancelled["CZRMC"]);
            Assert.True(cancelled.IsNull("KDJLBH"));

            // Terminating a paid order (goods 50, freight 10) sets STATUS 5 and FKQK 3 and marks
            // every unit returned.
            Assert.Equal(0, (int)Web.Json(ItemJ + "zz&jlbh=100262")["SuccFlag"]);
            var old = Row("select STATUS, FKQK, (select CZRMC from B2C_DHDZT where JLBH = D.JLBH and STEP = 5) CZRMC from B2C_DHD D where JLBH = :J", 100262);
            Assert.Equal("5 3 系统管理员", old["STATUS"] + " " + old["FKQK"] + " " + old["CZRMC"]);
            Assert.Equal(new[] { 2m, 1m }, Db.Table("select THSL from B2C_DHDITEM where JLBH = 100262 order by INX").Rows.Cast<DataRow>().Select(r => (decimal)r["THSL"]));
            // A refund order DDLX 1 with STATUS 4 hangs under the original through DHDBH, with -3
            // units and -50 goods; its PSJE reads back as 10.
            var refund = Row("select JLBH, DDLX, STATUS, DHSL, XSJE, PSJE from B2C_DHD where DHDBH = :J", 100262);
            Assert.Equal("1 4 -3 -50 10", refund["DDLX"] + " " + refund["STATUS"] + " " + (decimal)refund["DHSL"] + " " + (decimal)refund["XSJE"] + " " + (decimal)refund["PSJE"]);
            var back = Db.Table("select I.SP_ID, I.SPSL, I.XSJE from B2C_DHDITEM I where JLBH = :R order by INX", new { R = refund["JLBH"] });
            // Each line is returned in full with negative quantity and amount.
            Assert.Equal(new[] { "100001 -2 -10", "100002 -1 -40" }, back.Rows.Cast<DataRow>().Select(r => r["SP_ID"] + " " + (decimal)r["SPSL"] + " " + (decimal)r["XSJE"]));
            // The online payment is refunded as -60, goods plus freight.
            Assert.Equal(-60m, (decimal)Db.Table("select FKJE from B2C_DHDFKFS where JLBH = :R and FKFS = 101", new { R = refund["JLBH"] }).Rows[0][0]);

            string check = "Page_Base/OrderCheck/OrderCheck_h.ashx?op=cancelorders&jlbhs=";
            // The approval page cancels both unpaid orders at once.
            Assert.Equal(0, (int)Web.Json(check + Q("[\"100263\",\"100264\"]"))["SuccFlag"]);
            Assert.Equal(2, Db.Table("select 1 from B2C_DHD where JLBH in (100263, 100264) and STATUS = 11").Rows.Count);
            // An order that already has a refund order cannot be terminated.
            Assert.Equal("取消失败,单号:100262此订单已产生退单,不允许终止", (string)Web.Json(check + Q("[\"100262\"]"))["ErrorMsg"]);
        }

        [Fact]
        public void ShortPickedOrderKeepsThePickedAndRefundsTheRest()
        {
            // STATUS 2 with the short-pick mark QHBJ 1; one unit of each line was picked.
            Order(100271, "STATUS = 2, QHBJ = 1", 100001, 2, 100002, 1);
            Db.Exec("update B2C_DHDITEM set SJJHSL = 1 where JLBH = 100271");
            Order(100272, "STATUS = 2, QHBJ = 1", 100001, 1);
            Db.Exec("update B2C_DHDITEM set SJJHSL = 0 where JLBH = 100272");

            // Of 2 x 100001 one was picked, so one unit at 5 is refunded; the single 100002 was
            // fully picked.
            Assert.Equal(0, (int)Web.Json(Item + "xfyh&jlbh=100271")["SuccFlag"]);
            var old = Row("select QHBJ, FKQK, STATUS from B2C_DHD where JLBH = :J", 100271);
            // The original gets QHBJ 2 and FKQK 2 and keeps STATUS 2.
            Assert.Equal("2 2 2", old["QHBJ"] + " " + old["FKQK"] + " " + old["STATUS"]);
            var rest = Row("select JLBH, DDLX, STATUS, DHSL, XSJE from B2C_DHD where DHDBH = :J", 100271);
            Assert.Equal("1 4 -1 -5", rest["DDLX"] + " " + rest["STATUS"] + " " + (decimal)rest["DHSL"] + " " + (decimal)rest["XSJE"]);
            var line = Db.Table("select SP_ID, SPSL from B2C_DHDITEM where JLBH = :R", new { R = rest["JLBH"] }).Rows.Cast<DataRow>().Single();
            Assert.Equal("100001 -1", line["SP_ID"] + " " + (decimal)line["SPSL"]);
            Assert.Equal(-5m, (decimal)Db.Table("select FKJE from B2C_DHDFKFS where JLBH = :R", new { R = rest["JLBH"] }).Rows[0][0]);
            Order(100273, "STATUS = 2, QHBJ = 1", 100001, 3);
            // 3 ordered, 1 already returned and 1 picked leaves 3 - 1 - 1 = 1 to refund.
            Db.Exec("update B2C_DHDITEM set THSL = 1, SJJHSL = 1 where JLBH = 100273");
            Assert.Equal(0, (int)Web.Json(Item + "xfyh&jlbh=100273")["SuccFlag"]);
            Assert.Equal(-1m, (decimal)Row("select DHSL from B2C_DHD where DHDBH = :J", 100273)["DHSL"]);
            // a till refusal voids the return order, so a rerun returns the units once
            Order(100274, "STATUS = 2, QHBJ = 1, FDBH = null", 100001, 2);
            Db.Exec("update B2C_DHDITEM set SJJHSL = 1 where JLBH = 100274");
            Assert.Equal("退货参数错误", (string)Web.Json(Item + "xfyh&jlbh=100274")["ErrorMsg"]);
            Db.Exec("update B2C_DHD set FDBH = '1' where JLBH = 100274");
            Assert.Equal(0, (int)Web.Json(Item + "xfyh&jlbh=100274")["SuccFlag"]);
            // The refused run left a return order at STATUS 10 next to the good one at STATUS 4,
            // and the returned quantity counts only the good one: 2 ordered, 1 picked, THSL 1.
            Assert.Equal("4 10", string.Join(" ", Db.Table("select STATUS from B2C_DHD where DHDBH = 100274 order by STATUS").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Equal(1m, (decimal)Row("select THSL from B2C_DHDITEM where JLBH = :J", 100274)["THSL"]);

            // 100271 has already been handled, so a second run is refused.
            Assert.Equal("不能先发有货！", (string)Web.Json(ItemJ + "xfyh&jlbh=100271")["ErrorMsg"]);
            // With nothing picked the job refuses and points to terminating instead.
            Assert.Equal("此订单无实际捡货数量，请直接终止订单！", (string)Web.Json(ItemJ + "xfyh&jlbh=100272")["ErrorMsg"]);
        }

        [Fact]
        public void ReceiptRecordsPaymentSplitsItAndWritesTheSalesRecord()
        {
            // STATUS 3, unpaid, freight 10 on goods 10 and 40.
            Order(100281, "STATUS = 3, FKQK = 0, FKFS = 0, FKRQ = null, PSJE = 10", 100001, 2, 100002, 1);
            Order(100282, null, 100001, 1);
            // A cash payment of 60 on receipt.
            Assert.Equal(0, (int)Web.Json(Item + "qrsh&jlbh=100281&fkfs=" + Q("[{\"ID\":\"1\",\"NAME\":\"现金\",\"FKJE\":\"60\"}]"))["SuccFlag"]);
            var order = Row("select STATUS, FKQK, JZBJ, YHJZBJ, FKRQ, (select CZR from B2C_DHDZT where JLBH = D.JLBH and STEP = 4) CZR from B2C_DHD D where JLBH = :J", 100281);
            // The order reaches STATUS 4, paid, both posting marks set, a step 4 state row by
            // operator 1, and a payment date.
            Assert.Equal("4 1 1 1 1", order["STATUS"] + " " + order["FKQK"] + " " + order["JZBJ"] + " " + order["YHJZBJ"] + " " + order["CZR"]);
            Assert.False(order.IsNull("FKRQ"));
            var paid = Row("select FKJE, YFJE from B2C_DHDFKFS where JLBH = :J and FKFS = 1", 100281);
            // The cash row carries the freight share YFJE 10.
            Assert.Equal("60 10", (decimal)paid["FKJE"] + " " + (decimal)paid["YFJE"]);
            Assert.Equal(new[] { "1 10 2", "2 40 8" }, Db.Table("select INX, FKJE, YFJE from B2C_DHDSPFKFS where JLBH = 100281 order by INX").Rows.Cast<DataRow>()
                .Select(r => r["INX"] + " " + (decimal)r["FKJE"] + " " + (decimal)r["YFJE"]));
            // The sales record uses till 001, copies the line quantities and takes 60 in payment.
            Assert.Equal("001", Row("select SKTNO from B2C_SKTXSJL where JLBH = :J", 100281)["SKTNO"]);
            Assert.Equal(new[] { 2m, 1m }, Db.Table("select XSSL from B2C_SKTXSJLC where JLBH = 100281 order by INX").Rows.Cast<DataRow>().Select(r => (decimal)r["XSSL"]));
            Assert.Equal(60m, (decimal)Row("select SKJE from B2C_SKTXSJLM where JLBH = :J", 100281)["SKJE"]);

            // Order 100282 is at STATUS 1, not shipped, so receipt is refused.
            Assert.Equal("此订单状态不能确认收货", (string)Web.Json(Item + "qrsh&jlbh=100282&fkfs=" + Q("[]"))["ErrorMsg"]);
            Order(100283, "STATUS = 3, FKQK = 0, FKFS = 0, FKRQ = null, PSJE = 10", 100001, 2, 100002, 1);
            Assert.Equal(0, (int)Web.Json(Item + "qrsh&jlbh=100283&fkfs=" + Q("[{\"ID\":\"1\",\"NAME\":\"现金\",\"FKJE\":\"4\"},{\"ID\":\"101\",\"NAME\":\"在线支付\",\"FKJE\":\"56\"}]"))["SuccFlag"]);
            // With two payments, ordered by method, cash (1) carries 4 of the freight and online
            // (101) the other 6, together the 10 of freight.
            Assert.Equal("4 6", string.Join(" ", Db.Table("select YFJE from B2C_DHDFKFS where JLBH = 100283 order by FKFS").Rows.Cast<DataRow>().Select(r => (decimal)r[0])));
        }

        [Fact]
        public void DeliveryPlatformRefundIsAgreedOrRejectedThere()
        {
            Order(100291, "CHANNEL_CODE = 200006, CHANNEL_JLBH = 'MT100291'", 100001, 1, 100002, 1);
            // Port 0 asks the system for a free port; it is released and handed to the
            // HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string platform = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(platform);
            http.Start();
            // Answers each request with data ok only when order_id is MT100291 and ng otherwise,
            // so the platform code decides success.
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    var call = http.GetContext();
                    byte[] answer = Encoding.UTF8.GetBytes(call.Request.QueryString["order_id"] == "MT100291" ? "{\"data\":\"ok\"}" : "{\"data\":\"ng\"}");
                    call.Response.OutputStream.Write(answer, 0, answer.Length);
                    call.Response.Close();
                }
            });
            try
            {
                // A rejection keeps STATUS 1 and writes a step 10 state row with its note.
                Assert.Equal(0, (int)Web.Json(ItemJ + "reject&jlbh=100291&code=MT100291&opurl=" + Q(platform + "reject"))["SuccFlag"]);
                Assert.Equal("1 驳回退款", string.Join(" ", Row("select D.STATUS, Z.BZ from B2C_DHD D, B2C_DHDZT Z where Z.JLBH = D.JLBH and Z.STEP = 10 and D.JLBH = :J", 100291).ItemArray));
                // The platform answers ng for another code, so agreeing fails and writes no step 5
                // row.
                Assert.Equal("退款失败", (string)Web.Json(ItemJ + "agree&jlbh=100291&code=MT000000&opurl=" + Q(platform + "agree"))["ErrorMsg"]);
                Assert.Empty(Db.Table("select 1 from B2C_DHDZT where JLBH = 100291 and STEP = 5").Rows);
                // With the right code the refund is agreed: STATUS 5 and a step 5 state row.
                Assert.Equal(0, (int)Web.Json(ItemJ + "agree&jlbh=100291&code=MT100291&opurl=" + Q(platform + "agree"))["SuccFlag"]);
                Assert.Equal("5 同意退款", string.Join(" ", Row("select D.STATUS, Z.BZ from B2C_DHD D, B2C_DHDZT Z where Z.JLBH = D.JLBH and Z.STEP = 5 and D.JLBH = :J", 100291).ItemArray));
            }
            finally
            {
                // Stopped in finally so the listener ends even when an assertion fails.
                http.Stop();
            }
            // Receipt on the JXCS page needs no payments and here brings STATUS back to 1.
            Assert.Equal(0, (int)Web.Json(ItemJ + "qrsh&jlbh=100291")["SuccFlag"]);
            Assert.Equal("1", Row("select STATUS from B2C_DHD where JLBH = :J", 100291)["STATUS"].ToString());
            // For order 100299, which does not exist, the status update fails.
            Assert.Equal("更新状态出错", (string)Web.Json(ItemJ + "qrsh&jlbh=100299")["ErrorMsg"]);
        }

        [Fact]
        public void ItemQuantitiesAreAdjustedTogetherOrNotAtAll()
        {
            Order(100301, "CHANNEL_CODE = 200006", 100001, 2, 100002, 1);
            // Each row sets one product's quantity.
            Func<string, JObject> save = rows => Web.Json(ItemJ + "saveorder&jlbh=100301&param=" + Q(rows));
            Assert.Equal(0, (int)save("[{\"SP_ID\":\"100001\",\"SP_SL\":\"3\"},{\"SP_ID\":\"100002\",\"SP_SL\":\"2\"}]")["SuccFlag"]);
            Func<decimal[]> quantities = () => Db.Table("select SPSL from B2C_DHDITEM where JLBH = 100301 order by INX").Rows.Cast<DataRow>().Select(r => (decimal)r["SPSL"]).ToArray();
            // Both quantities change together.
            Assert.Equal(new[] { 3m, 2m }, quantities());
            // The non-numeric second quantity makes the whole save fail, so the valid first row is
            // not applied either.
            Assert.Equal(-1, (int)save("[{\"SP_ID\":\"100001\",\"SP_SL\":\"1\"},{\"SP_ID\":\"100002\",\"SP_SL\":\"x\"}]")["SuccFlag"]);
            Assert.Equal(new[] { 3m, 2m }, quantities());
        }
    }
}
