/*
 * Runs the freight-rule, freight-cost, freight-import, tracking-number, printing and cloud-print
 * handlers end to end. Each test seeds rows with Db.Exec, calls pages through Web, and then checks
 * both the JSON answer and the rows left in the tables. Seeded keys stay in the 4xxxxx range and
 * imported waybill numbers start with J4YF. Seeding deletes those keys before inserting, so tests
 * can rerun on the same database. Orders and ClearImports are the shared seeding helpers, and Row
 * reads single values back.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>Freight rules, freight cost, freight and tracking-number imports, printing; rows 4xxxxx.</summary>
    public class FreightPrintJobsTests
    {
        /// <summary>
        /// Each call appends an op name and its query arguments to this prefix; JSON arguments are
        /// passed through E first.
        /// </summary>
        private const string Rule = "Page_Base/CarryGZD/DefineCarryGZD_h.ashx?op=";
        /// <summary>
        /// The freight-import handler selects its action with type= rather than op=.
        /// </summary>
        private const string Yfdr = "Page_Base/OrderYFDR/OrderYFDR_h.ashx?type=";

        /// <summary>
        /// Percent-encodes a value so that JSON braces, quotes and Chinese text reach the handler
        /// intact. For example, "[]" becomes "%5B%5D", the literal that later tests send for an
        /// empty list.
        /// </summary>
        private static string E(string s)
        {
            return Uri.EscapeDataString(s);
        }

        /// <summary>
        /// There is no null case here: a query that matches nothing fails at the Rows[0] indexer
        /// and so fails the calling test.
        /// </summary>
        private static DataRow Row(string sql, object binds)
        {
            return Db.Table(sql, binds).Rows[0];
        }

        /// <summary>Orders (B2C_DHD) of member "j4m" + the first order number in store 1, each on waybill (B2C_EXPRESS) "kd" with number "psdjh".</summary>
        private static void Orders(params object[][] rows)
        {
            // Every seeded order gets the first order's number as its DHR, so one member row keyed
            // by that number owns them all. An empty rows array fails at rows[0].
            Db.Exec("delete from B2C_HYXX where ID=:ID", new { ID = rows[0][0] });
            // WOOL_NAME becomes 'j4m' followed by the ID, for example j4m400401; the print-list
            // test filters on exactly that value through hymc.
            Db.Exec("insert into B2C_HYXX (ID,MPHONE,WOOL_NAME,STATUS) values (:ID,'13900400001','j4m'||:ID,1)", new { ID = rows[0][0] });
            foreach (object[] r in rows)
            {
                // Row layout: r[0] order number, r[1] STATUS, r[2] waybill key or null, r[3]
                // PSDJH, r[4] PSJE, r[5] PSJESJ.
                var b = new { JLBH = r[0], STATUS = r[1], KD = r[2], PSDJH = r[3], PSJE = r[4], PSJESJ = r[5], DHR = rows[0][0] };
                Db.Exec("delete from B2C_DHD where JLBH=:JLBH", b);
                // When KD is null, "JLBH=null" is never true in SQL, so this delete removes
                // nothing.
                Db.Exec("delete from B2C_EXPRESS where JLBH=:KD", b);
                // Every order gets receiver 王五, store '1' and department 2; the print test filters
                // on and reads these fields.
                Db.Exec(@"insert into B2C_DHD (JLBH,DHR,SHRMC,STATUS,DDLX,DHRQ,FDBH,DEPTID,DHSL,XSJE,PSJE,PSJESJ,KDJLBH,PSDJH)
                    values (:JLBH,:DHR,'王五',:STATUS,0,sysdate,'1',2,1,10,:PSJE,:PSJESJ,:KD,:PSDJH)", b);
                // A waybill row is written only for orders given a key, and it reuses the order's
                // PSDJH. Two orders can therefore share a PSDJH while only one of them has a
                // waybill.
                if (r[2] != null) Db.Exec("insert into B2C_EXPRESS (JLBH,DHR,STATUS,PSDJH) values (:KD,400001,1,:PSDJH)", b);
            }
        }

        /// <summary>
        /// Headers go first because they are found through their items' J4YF numbers; deleting the
        /// items first would leave those headers unreachable.
        /// </summary>
        private static void ClearImports()
        {
            Db.Exec("delete from B2C_DHDYFDRD where JLBH in (select JLBH from B2C_DHDYFDRDITEM where PSDJH like 'J4YF%')");
            Db.Exec("delete from B2C_DHDYFDRDITEM where PSDJH like 'J4YF%'");
        }

        [Fact]
        public void DefineApproveStartStopARuleWithItems()
        {
            Db.Exec("delete from B2C_CARRY where CARRYID=400001");
            Db.Exec("insert into B2C_CARRY (CARRYID,CARRYMC) values (400001,'J4快递')");
            var info = "{\"TITLE\":\"J4满99包邮\",\"CARRYID\":\"400001\",\"KSRQ\":\"2020-01-01\",\"JSRQ\":\"2099-12-31\"}";
            var items = "[{\"JEXX\":\"8\",\"ZLXX\":\"5\"},{\"JEXX\":\"12\",\"ZLXX\":\"10\"}]";
            // The save answer carries jg as the success flag and jlbh as the new rule number that
            // the later steps use.
            var saved = Web.Json(Rule + "defcarrygzd&info=" + E(info) + "&dtitem=" + E(items))["BackObject"];
            Assert.True((bool)saved["jg"]);
            string jlbh = (string)saved["jlbh"];

            // The rule lines are now JEXX 8, 12 and 20. Deleting inx=2 removes the 12 line, which
            // is why 8 and 20 remain.
            Assert.True((bool)Web.Json(Rule + "savecarrygzditem&info=" + E("{\"JLBH\":\"" + jlbh + "\",\"JEXX\":\"20\",\"ZLXX\":\"30\"}"))["BackObject"]["jg"]);
            Assert.True((bool)Web.Json(Rule + "delcarrygzditem&jlbh=" + jlbh + "&inx=2")["BackObject"]["jg"]);
            var lines = Web.Json(Rule + "gzditemtable&jlbh=" + jlbh);
            Assert.Equal(new[] { "8", "20" }, lines["rows"].Select(r => (string)r["JEXX"]).ToArray());

            // The order matters: approve, then start, then stop. The next test shows that starting
            // before approval is refused.
            foreach (string op in new[] { "shcarrygzd", "qdcarrygzd", "zzcarrygzd" })
                Assert.True((bool)Web.Json(Rule + op + "&jlbh=" + jlbh)["BackObject"]["jg"]);
            var shown = Web.Json(Rule + "showcarrygzdone&jlbh=" + jlbh)["BackObject"][0];
            Assert.Equal("已终止", (string)shown["STATUSMC"]);
            Assert.Equal("J4快递", (string)shown["CARRYMC"]);
            // Each of the four steps stamps its own person column, and every one holds 1, the same
            // id that GetPerson_id returns in the import test.
            DataRow row = Row("select DJR,ZXR,QDR,ZZR from B2C_CARRYGZD where JLBH=:JLBH", new { JLBH = jlbh });
            Assert.Equal(new[] { "1", "1", "1", "1" }, row.ItemArray.Select(Convert.ToString).ToArray());
            // This op answers with a bare JSON array rather than a wrapped object, hence Web.Get
            // plus JArray.Parse.
            Assert.Contains(JArray.Parse(Web.Get(Rule + "getcarrytable")), c => (string)c["CARRYMC"] == "J4快递");
        }

        [Fact]
        public void RuleSteps_RefusedInTheWrongStatus_DeleteOnlyWhenNew()
        {
            var info = E("{\"TITLE\":\"J4待删\",\"CARRYID\":\"400001\"}");
            // Rule a is saved with one item, while rule b is saved with no dtitem argument at all.
            string a = (string)Web.Json(Rule + "defcarrygzd&info=" + info + "&dtitem=" + E("[{\"JEXX\":\"5\"}]"))["BackObject"]["jlbh"];
            string b = (string)Web.Json(Rule + "defcarrygzd&info=" + info)["BackObject"]["jlbh"];

            // Rule a is still new and unapproved, so the start request is refused with a status
            // message instead of jg.
            Assert.Equal("当前单据状态不可以启动", (string)Web.Json(Rule + "qdcarrygzd&jlbh=" + a)["BackObject"]["self_msg"]);
            Assert.True((bool)Web.Json(Rule + "shcarrygzd&jlbh=" + b)["BackObject"]["jg"]);
            // A second approval of b is refused, and once b is approved it can no longer be
            // deleted.
            Assert.Equal("当前单据状态不可以审核", (string)Web.Json(Rule + "shcarrygzd&jlbh=" + b)["BackObject"]["self_msg"]);
            Assert.Equal("单据当前状态的无法删除", (string)Web.Json(Rule + "delcarrygzd&jlbh=" + b)["BackObject"]["self_msg"]);
            // An empty jlbh is refused before any status check is made.
            Assert.Equal("无法获取单据号", (string)Web.Json(Rule + "shcarrygzd&jlbh=")["BackObject"]["self_msg"]);

            Assert.True((bool)Web.Json(Rule + "delcarrygzd&jlbh=" + a)["BackObject"]["jg"]);
            // The union all counts header and item rows together, so 0 proves that deleting a new
            // rule also removes its lines.
            Assert.Equal(0, Db.Table("select JLBH from B2C_CARRYGZD where JLBH=:A union all select JLBH from B2C_CARRYGZDITEM where JLBH=:A", new { A = a }).Rows.Count);
            Web.Json(Rule + "zzcarrygzd&jlbh=" + b);
        }

        [Fact]
        public void AStartedRuleSetsTheFreightOfItsCarrier_AStoppedOneNoLonger()
        {
            Db.Exec("delete from B2C_CARRYCOMPANY where ID=400001");
            // Links carrier company 400001 to carrier 400001 with YXBJ 1.
            Db.Exec("insert into B2C_CARRYCOMPANY (ID,CARRYID,KDJKDM,MC,YXBJ) values (400001,400001,'J4','J4快递',1)");
            var info = E("{\"TITLE\":\"J4运费\",\"CARRYID\":\"400001\",\"KSRQ\":\"2020-01-01\",\"JSRQ\":\"2099-12-31\"}");
            string jlbh = (string)Web.Json(Rule + "defcarrygzd&info=" + info + "&dtitem=" + E("[{\"JEXX\":\"0.03\",\"ZLXX\":\"5\"},{\"JEXX\":\"0.05\",\"ZLXX\":\"50\"}]"))["BackObject"]["jlbh"];
            // The function returns DBNull when no rule applies, and the "as decimal?" cast turns
            // that into null.
            Func<decimal?> freight = () => Db.Table("select B2CCALCYF(400001,8,null) YF from dual").Rows[0]["YF"] as decimal?;

            // The rule exists and has lines but has not been started, so no freight is found yet.
            Assert.Null(freight());
            Web.Json(Rule + "shcarrygzd&jlbh=" + jlbh);
            Web.Json(Rule + "qdcarrygzd&jlbh=" + jlbh);
            // With lines (0.03, ZLXX 5) and (0.05, ZLXX 50), an input of 8 lands on the 0.05 line,
            // not the 0.03 one.
            Assert.Equal(0.05m, freight());
            Web.Json(Rule + "zzcarrygzd&jlbh=" + jlbh);
            // Stopping the rule takes it out of the calculation again.
            Assert.Null(freight());
        }

        [Fact]
        public void SearchRulesByTitleStatusCarrierAndDates()
        {
            // The rules are inserted directly, bypassing the handler, so their statuses and dates
            // can be fixed.
            Db.Exec("delete from B2C_CARRYGZD where JLBH between 400001 and 400003");
            Db.Exec(@"insert into B2C_CARRYGZD (JLBH,TITLE,STATUS,CARRYID,KSRQ,JSRQ) values
                (400001,'J4查询一',0,1,to_date('2024-01-01','yyyy-mm-dd'),to_date('2024-06-30','yyyy-mm-dd')),
                (400002,'J4查询二',2,1,to_date('2024-03-01','yyyy-mm-dd'),to_date('2024-12-31','yyyy-mm-dd')),
                (400003,'J4查询三',2,2,to_date('2024-03-01','yyyy-mm-dd'),to_date('2024-12-31','yyyy-mm-dd'))");
            const string list = "Page_Base/CarryGZD/CarryGZDList1.ashx?op=getcarrygzdlist&rows=2&title=";
            var all = Web.Json(list + E("J4查询") + "&page=1");
            Assert.Equal(3, (int)all["total"]);
            // With rows=2, total still counts all three matches while the page holds two of them,
            // highest JLBH first. Page 2 holds the remaining 400001.
            Assert.Equal(new[] { "400003", "400002" }, all["rows"].Select(r => (string)r["JLBH"]).ToArray());
            Assert.Equal("400001", (string)Web.Json(list + E("J4查询") + "&page=2")["rows"][0]["JLBH"]);

            // Status 2 drops 400001 and carrier 1 drops 400003. KSRQ 2024-03-01 falls inside
            // February to March and JSRQ 2024-12-31 falls inside December, leaving only 400002.
            var found = Web.Json(list + E("J4查询") + "&status=2&carryid=1&ksrqs=2024-02-01&ksrqe=2024-03-31&jsrqs=2024-12-01&jsrqe=2024-12-31");
            Assert.Equal(1, (int)found["total"]);
            Assert.Equal("已启动", (string)found["rows"][0]["STATUSMC"]);
            // Dates come back formatted as yyyy-MM-dd.
            Assert.Equal("2024-03-01", (string)found["rows"][0]["KSRQ"]);
            Assert.Equal(0, (int)Web.Json(list + E("J4查询") + "&status=3")["total"]);
            // These carrier names are not inserted by this test, so it depends on them already
            // being present in the database.
            var carriers = JArray.Parse(Web.Get("Page_Base/CarryGZD/CarryGZDList1.ashx?op=getcarrytable")).Select(c => (string)c["CARRYMC"]).ToList();
            Assert.Contains("顺丰速运", carriers);
            Assert.Contains("中通快递", carriers);
        }

        [Fact]
        public void FreightCostOfOrders()
        {
            // Order 400101 has PSJE 8 and PSJESJ 12.5; order 400102 has PSJE 0 and PSJESJ null.
            // Neither order has a waybill.
            Orders(new object[] { 400101, 1, null, null, 8, 12.5 }, new object[] { 400102, 1, null, null, 0, null });
            const string cost = "Page_Base/CheckCost/CheckCost_h.ashx?op=GetCheckCostlist&page=1&rows=10&param=";
            var one = Web.Json(cost + E("{\"JLBH\":\"400101\"}"));
            Assert.Single(one["rows"]);
            Assert.Equal(1, (int)one["total"]);
            Assert.Equal(12.5m, (decimal)one["rows"][0]["PSJESJ"]);
            Assert.Equal(8m, (decimal)one["rows"][0]["PSJE"]);
            // A null PSJESJ stays a JSON null rather than turning into 0.
            Assert.Equal(JTokenType.Null, Web.Json(cost + E("{\"JLBH\":\"400102\"}"))["rows"][0]["PSJESJ"].Type);
            Assert.Empty(Web.Json(cost + E("{\"JLBH\":\"499999\"}"))["rows"]);

            // Without param there is no filter: rows=1 caps the page, while total counts at least
            // the two seeded orders.
            var all = Web.Json("Page_Base/CheckCost/CheckCost_h.ashx?op=GetCheckCostlist&page=1&rows=1");
            Assert.True((int)all["total"] >= 2);
            Assert.Single(all["rows"]);
        }

        [Fact]
        public void SaveViewApproveAFreightImport_BooksTheFreightOnWaybillsAndOrders()
        {
            // Orders 400201 and 400203 have waybills. Order 400202 has none, shares J4YF400201
            // with 400201 and starts with PSJESJ 3.
            Orders(new object[] { 400201, 3, 400201, "J4YF400201", 8, null }, new object[] { 400202, 3, null, "J4YF400201", 8, 3 },
                new object[] { 400203, 3, 400203, "J4YF400203", 0, null });
            // Earlier approved imports of J4YF numbers would make approval refuse these waybills,
            // as the next test shows.
            ClearImports();
            var head = E("{\"NAME\":\"J4运费导入\"}");
            var items = E("[{\"PSDJH\":\"J4YF400201\",\"PSJESJ\":\"13.5\"},{\"PSDJH\":\"J4YF400203\",\"PSJESJ\":\"7\"}]");
            // An empty JLBH saves a new import, and its number comes back under BackObject.a.
            string jlbh = (string)Web.Json(Yfdr + "SaveData&JLBH=&YFDRD=" + head + "&YFDRDITEM=" + items)["BackObject"]["a"];

            var shown = Web.Json(Yfdr + "GetORDERYFDRD&jlbh=" + jlbh)["BackObject"];
            Assert.Equal("J4运费导入", (string)shown["dtmain"][0]["NAME"]);
            Assert.Equal(0, (int)shown["dtmain"][0]["STATUS"]);
            Assert.Equal(2, shown["dtitem"].Count());
            // Only the date part of DJSJ is compared, so the save must stamp today.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Row("select DJSJ from B2C_DHDYFDRD where JLBH=:J", new { J = jlbh })["DJSJ"]).Date);

            Assert.Equal("审核成功!", (string)Web.Json(Yfdr + "CheckData&JLBH=" + jlbh)["ErrorMsg"]);
            // The expected value is 1m, so the column must also come back as a decimal.
            Assert.Equal(1m, Row("select STATUS from B2C_DHDYFDRD where JLBH=:J", new { J = jlbh })["STATUS"]);
            Assert.Equal(new[] { 13.5m, 7m }, Db.Table("select PSJESJ from B2C_EXPRESS where JLBH in (400201,400203) order by JLBH").Rows.Cast<DataRow>().Select(r => (decimal)r[0]).ToArray());
            // Order 400202 shares J4YF400201 but has no waybill, and it ends at 0 rather than
            // keeping its seeded 3. The decimal casts also prove that no order is left null.
            Assert.Equal(new[] { 13.5m, 0m, 7m }, Db.Table("select PSJESJ from B2C_DHD where JLBH between 400201 and 400203 order by JLBH").Rows.Cast<DataRow>().Select(r => (decimal)r[0]).ToArray());
            Assert.Equal("1", (string)Web.Json(Yfdr + "GetPerson_id")["BackObject"]);
        }

        [Fact]
        public void FreightImportRefusals_UnknownWaybill_CheckedTwice_WaybillCheckedElsewhere_Delete()
        {
            Orders(new object[] { 400211, 3, 400211, "J4YF400211", 8, null });
            ClearImports();
            var head = E("{\"NAME\":\"J4重复\"}");
            var item = E("[{\"PSDJH\":\"J4YF400211\",\"PSJESJ\":\"9\"}]");
            // The second number has no waybill, and the refusal names it.
            var unknown = Web.Json(Yfdr + "SaveData&JLBH=&YFDRD=" + head + "&YFDRDITEM=" + E("[{\"PSDJH\":\"J4YF400211\"},{\"PSDJH\":\"J4NONE\"}]"));
            Assert.Equal("不存在J4NONE的运单号", (string)unknown["ErrorMsg"]);

            // Two identical imports both save; duplicates are caught only at approval.
            string first = (string)Web.Json(Yfdr + "SaveData&JLBH=&YFDRD=" + head + "&YFDRDITEM=" + item)["BackObject"]["a"];
            string second = (string)Web.Json(Yfdr + "SaveData&JLBH=&YFDRD=" + head + "&YFDRDITEM=" + item)["BackObject"]["a"];
            Web.Json(Yfdr + "CheckData&JLBH=" + first);
            Assert.Equal("运费导入单不存在或已审核", (string)Web.Json(Yfdr + "CheckData&JLBH=" + first)["ErrorMsg"]);
            // Once the first import is approved, approving the second is refused because it holds
            // the same waybill, and the message includes the first import's number.
            Assert.Equal("已存在已审核的运单号:J4YF400211导入单号:" + first, (string)Web.Json(Yfdr + "CheckData&JLBH=" + second)["ErrorMsg"]);
            Assert.Equal("JLBH不能为空", (string)Web.Json(Yfdr + "CheckData&JLBH=")["ErrorMsg"]);

            Assert.Equal("删除成功!", (string)Web.Json(Yfdr + "DeleteData&JLBH=" + second)["ErrorMsg"]);
            // Deleting an unapproved import removes both its header and its item rows.
            Assert.Equal(0, Db.Table("select JLBH from B2C_DHDYFDRD where JLBH=:J union all select JLBH from B2C_DHDYFDRDITEM where JLBH=:J", new { J = second }).Rows.Count);
        }

        [Fact]
        public void SaveImportedTrackingNumbers_ExcelReadingNeedsAnExistingFile()
        {
            // Both orders have waybills and a null PSDJH, so the import has to fill both places.
            Orders(new object[] { 400301, 1, 400301, null, 8, null }, new object[] { 400302, 1, 400302, null, 8, null });
            const string kd = "Page_Base/DefineKJGCARRY/DefineKJGCARRY_h.ashx?opType=";
            var json = E("[{\"JLBH\":\"400301\",\"PSDJH\":\"J4KD1\",\"ZT\":\"\"},{\"JLBH\":\"400302\",\"PSDJH\":\"J4KD2\",\"ZT\":\"\"},{\"JLBH\":\"499999\",\"PSDJH\":\"J4KD9\",\"ZT\":\"\"}]");
            var rows = Web.Json(kd + "savedata&json=" + json)["BackObject"];
            // Each row comes back with ZT set on its own, so the unknown order 499999 does not
            // stop the two valid rows.
            Assert.Equal(new[] { "导入成功", "导入成功", "订单不存在" }, rows.Select(r => (string)r["ZT"]).ToArray());
            // The imported number is written to the order and to its waybill alike.
            Assert.Equal(new[] { "J4KD1", "J4KD2" }, Db.Table("select PSDJH from B2C_DHD where JLBH in (400301,400302) order by JLBH").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());
            Assert.Equal(new[] { "J4KD1", "J4KD2" }, Db.Table("select PSDJH from B2C_EXPRESS where JLBH in (400301,400302) order by JLBH").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());

            Assert.Equal("请选择要导入的表", (string)Web.Json(kd + "savedata&json=%5B%5D")["ErrorMsg"]);
            // an existing sheet is not tried: the ACE OLE DB provider does not exist under Mono (see README)
            Assert.Equal("Excel文件不存在！", (string)Web.Json(kd + "inputdata&excelurl=upload/j4none.xlsx")["ErrorMsg"]);
            // A path that climbs out with ../ gets the same answer as a missing upload.
            Assert.Equal("Excel文件不存在！", (string)Web.Json(kd + "inputdata&excelurl=../../j4.xlsx")["ErrorMsg"]);
        }

        [Fact]
        public void PrintListLookupsAndATemplatePrint()
        {
            // Statuses 1, 3 and 0 all belong to member j4m400401, so the filters below choose
            // among them.
            Orders(new object[] { 400401, 1, null, null, 8, null }, new object[] { 400402, 3, null, null, 8, null }, new object[] { 400403, 0, null, null, 8, null });
            Db.Exec("delete from B2C_PRINT where JLBH=400402");
            // This print record marks order 400402 as already printed for document type 1.
            Db.Exec("insert into B2C_PRINT (DJLX,JLBH,DYSJ,DYR) values (1,400402,sysdate,1)");
            Db.Exec("delete from SPXSMKC where XSMSP_ID=400401");
            Db.Exec("insert into SPXSMKC (XSMSP_ID,FDBH,HSMSP_ID,DEPTID,LSDJ) values (400401,'1',400401,2,6)");
            const string list = "Page_Base/OrderPrint/PrintModel_h.ashx?op=getdglist&page=1&rows=15&hymc=j4m400401&djlx=1";
            // Order 400403, with status 0, is absent, and the two listed orders come back highest
            // JLBH first.
            Assert.Equal(new[] { "400402", "400401" }, Web.Json(list)["rows"].Select(r => (string)r["JLBH"]).ToArray());
            Assert.Equal("400401", (string)Web.Json(list + "&hasprint=0")["rows"].Single()["JLBH"]);
            // The mphone prefix 1390040 matches the seeded 13900400001, and "王" matches the
            // receiver, so partial values filter the list.
            var printed = Web.Json(list + "&hasprint=1&mphone=1390040&shrmc=" + E("王"))["rows"].Single();
            // These names stand for the DEPTID 2 and FDBH '1' that Orders seeded.
            Assert.Equal("食品部", (string)printed["DEPT_NAME"]);
            Assert.Equal("中心店", (string)printed["FDMC"]);

            var ddl = Web.Json("Page_Base/OrderPrint/PrintModel_h.ashx?op=getddldata&djtype=1")["BackObject"];
            Assert.Equal(new[] { "1", "2" }, ddl["djlist"].Select(d => (string)d["DJLX"]).ToArray());
            Assert.Contains(ddl["tstypelist"], t => (string)t["label"] == "已发货");
            Assert.Contains(Web.Json("Page_Base/OrderPrint/PrintModel_h.ashx?op=getmd")["BackObject"], m => (string)m["label"] == "中心店");

            Db.Exec("delete from PRINT_MB where MC='tpl_shjsddy'");
            // The template declares a jlbh variable, and its dhd data source substitutes {jlbh}
            // into the SQL.
            Db.Exec("insert into PRINT_MB (MC,STATUS,MS,CONTENT) values ('tpl_shjsddy',1,'J4结算单',:C)", new { C = "<StiSerializer><Dictionary><Variables><value>,jlbh,jlbh,System.String,,False,False</value></Variables>"
                + "<DataSources><dhd><Name>dhd</Name><NameInSource>ORACLE_11G_DB</NameInSource><SqlCommand>select JLBH,SHRMC,PSJE from B2C_DHD where JLBH={jlbh}</SqlCommand></dhd></DataSources></Dictionary></StiSerializer>" });
            Db.Exec("delete from PRINT_LOG where JLBH=400401");
            // With directPrint=2 the answer is an HTML table: the receiver name arrives as numeric
            // character references and PSJE as 8.00.
            string page = Web.Get("StiPrintTemplateEngine.aspx?tplName=tpl_shjsddy&directPrint=2&jlbh=400401");
            Assert.Contains("<td>400401</td><td>&#29579;&#20116;</td><td>8.00</td>", page);
            // Each print writes a PRINT_LOG row with DJLX 4. The log is cleared before each print
            // so that Row reads the row from that print alone.
            Assert.Equal("4", Convert.ToString(Row("select DJLX from PRINT_LOG where JLBH=400401", null)["DJLX"]));
            Db.Exec("delete from PRINT_LOG where JLBH=400401");
            // With directPrint=1 the body is a PDF document.
            Assert.StartsWith("%PDF", Web.Get("StiPrintTemplateEngine.aspx?tplName=tpl_shjsddy&directPrint=1&jlbh=400401"));
            Assert.Equal("4", Convert.ToString(Row("select DJLX from PRINT_LOG where JLBH=400401", null)["DJLX"]));
            // An empty template name and an unknown template get different refusals.
            Assert.StartsWith("参数错误", Web.Get("StiPrintTemplateEngine.aspx?tplName="));
            Assert.StartsWith("无相关模板", Web.Get("StiPrintTemplateEngine.aspx?tplName=tpl_j4none"));
        }

        [Fact]
        public void ListCloudPrintJobsAndRequeueThem()
        {
            Db.Exec("delete from CLOUDPRINT where TERMINALID='J4T1'");
            // Job 400501 has status 2 and job 400502 has status 1; both are on the same terminal
            // and channel.
            Db.Exec(@"insert into CLOUDPRINT (TERMINALID,ORDER_ID,CONTENT,STATUS,FDBH,CHANNEL,PROCTIME) values
                ('J4T1','400501','<CB>400501</CB>',2,'1',100002,sysdate),('J4T1','400502','x',1,'1',100002,sysdate)");
            const string cp = "Page_Base/CloudPrint/CloudPrint.ashx?op=";
            // STATUS takes a comma list of statuses, and DHSJ_S set to today still keeps a job
            // stamped with sysdate.
            var job = Web.Json(cp + "getlist&page=1&rows=10&JLBH=400501&STATUS=0,2&FDBH=1&DHSJ_S=" + DateTime.Today.ToString("yyyy-MM-dd"))["rows"].Single();
            Assert.Equal("打印失败", (string)job["STATUS_NAME"]);
            // The list HTML-escapes the job content.
            Assert.Equal("&lt;CB&gt;400501&lt;/CB&gt;", (string)job["CONTENT"]);
            Assert.Equal("自营商城", (string)job["CHANNEL_NAME"]);
            // Status 1 is outside the 0,2 filter.
            Assert.Equal(0, (int)Web.Json(cp + "getlist&JLBH=400502&STATUS=0,2")["total"]);

            var answer = Web.Json(cp + "UpdatePrintSTATUS&printlist=" + E("[{\"ORDER_ID\":\"400501\",\"TERMINALID\":\"J4T1\"},{\"ORDER_ID\":\"400502\",\"TERMINALID\":\"J4T1\"}]"));
            Assert.Equal(0, (int)answer["SuccFlag"]);
            // Both jobs go back to status 0, including the one that was in status 1.
            Assert.Equal(new[] { "0", "0" }, Db.Table("select STATUS from CLOUDPRINT where TERMINALID='J4T1'").Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToArray());
            // An empty list ("[]") is refused.
            Assert.Equal("请选择打印记录再进行更新", (string)Web.Json(cp + "UpdatePrintSTATUS&printlist=%5B%5D")["ErrorMsg"]);
        }

        [Fact]
        public void PrintTestPageAndHandler()
        {
            // The test handler answers with plain text rather than JSON.
            Assert.Equal("Hello World", Web.Get("Print/PrintModelTest.ashx"));
            Assert.Contains("/controls/print/print.js", Web.Get("Print/PrintTest.aspx"));
        }
    }
}
