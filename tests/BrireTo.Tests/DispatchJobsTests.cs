/*
 * Drives the order dispatch web handlers end to end. Each test first clears a numbered block with
 * Block, then writes orders and waybills straight into the database with Order and Waybill. It
 * then calls a handler through Call and checks both the JSON answer and the rows left behind. The
 * static constructor seeds the shared members, products, carrier and freight sheet once for all
 * tests. Str, Cell and Status read single values back, and Ok requires SuccFlag 0. Theories run
 * once per screen copy, Page_Base and Page_CW, each on its own half of a block.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>
    /// Waybills, picking, review, shipping, printing, courier change and pickup through the handlers
    /// of both copies of the dispatch screens. Each test works on its own block of order and waybill numbers.
    /// </summary>
    public class DispatchJobsTests
    {
        /// <summary>
        /// Appended to a copy folder name, e.g. "Page_CW" + Kdph, so one test body reaches the same
        /// handler in either copy.
        /// </summary>
        private const string Kdph = "/OrderKdph/OrderKdph_h.ashx";

        /// <summary>
        /// Runs once before the first test of the class. Each seed row is deleted before it is
        /// inserted, so repeated runs do not fail on duplicate keys.
        /// </summary>
        static DispatchJobsTests()
        {
            // members, products of store 1, a carrier with a running freight sheet
            Db.Exec("delete from B2C_HYXX where ID in (300001, 300002)");
            // Member 300001 is the default orderer that Order and Waybill write; 300002 is the
            // second consignee used to force a separate waybill.
            Db.Exec("insert into B2C_HYXX (ID, MPHONE, NAME, STATUS) values (300001, '13900300001', '张三', 1), (300002, '13900300002', '李四', 1)");
            // Product rows are cleared table by table before the inserts below, because the four
            // tables all key on XSMSP_ID.
            foreach (var t in new[] { "SPXSM", "SPXSMKC", "SPXSM_DM", "B2C_SPXSM" })
                Db.Exec("delete from " + t + " where XSMSP_ID in (300001, 300002)");
            Db.Exec("insert into SPXSM (XSMSP_ID, NAME, HSMSP_ID, SZSPBJ, SPTYPE, STATUS) values (300001, '苹果', 300001, 0, 0, 1), (300002, '牛奶', 300002, 0, 0, 1)");
            Db.Exec("insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ) values (300001, '1', 300001, 2, 10), (300002, '1', 300002, 2, 5)");
            // Code type 1 holds the product code and type 2 the barcode; the search test reads the
            // barcode back for the milk line.
            Db.Exec("insert into SPXSM_DM (XSMSP_ID, TYPE, \"KEY\") values (300001, 1, 'P300001'), (300001, 2, '6900000300001'), (300002, 1, 'P300002'), (300002, 2, '6900000300002')");
            Db.Exec("insert into B2C_SPXSM (XSMSP_ID, FDBH, SHDM, DEPTID, NAME) values (300001, '1', '01', 2, '苹果'), (300002, '1', '01', 2, '牛奶')");
            Db.Exec("delete from B2C_CARRY where CARRYID = 300001");
            Db.Exec("delete from B2C_CARRYCOMPANY where ID = 300001");
            Db.Exec("delete from B2C_CARRYGZD where JLBH = 300001");
            Db.Exec("delete from B2C_CARRYGZDITEM where JLBH = 300001");
            Db.Exec("insert into B2C_CARRY (CARRYID, CARRYMC) values (300001, '测试快递')");
            Db.Exec("insert into B2C_CARRYCOMPANY (ID, CARRYID, KDJKDM, MC, YXBJ) values (300001, 300001, 'T3', '测试快递', 1)");
            Db.Exec("insert into B2C_CARRYGZD (JLBH, TITLE, STATUS, CARRYID) values (300001, '按重量', 2, 300001)");
            // Read by the freight checks of the numbering test: weights 2, 6.5 and 20 come back as
            // 8, 15 and 30. So 2 falls under the first bound of 3, 6.5 under 10, and 20 into the
            // band with no weight bound.
            Db.Exec("insert into B2C_CARRYGZDITEM (JLBH, INX, JEXX, ZLXX) values (300001, 1, '8', '3'), (300001, 2, '15', '10'), (300001, 3, '30', null)");
        }

        /// <summary>First number of a test's block (orders +1.., waybills +401..), emptied of earlier runs.</summary>
        private static long Block(int test, string copy = "Page_Base")
        {
            // Each test number owns 1000 numbers, and Page_CW takes the upper 500. For example,
            // Block(3, "Page_CW") gives 303500 and clears 303500..303999, while Page_Base uses
            // 303000..303499, so the two copies never share rows.
            long b = 300000 + test * 1000 + (copy == "Page_CW" ? 500 : 0);
            var range = new { B = b, E = b + 499 };
            // Waybills linked through an order's KDJLBH are removed first, while the orders still
            // exist. Waybills made by the makekdd job get numbers outside the block and would
            // otherwise stay behind.
            Db.Exec("delete from B2C_EXPRESS where JLBH in (select KDJLBH from B2C_DHD where JLBH between :B and :E)", range);
            // Every listed table is cleared on JLBH in the block range; waybills made by Waybill
            // sit at b + 401 and above, inside that range.
            foreach (var t in new[] { "B2C_DHD", "B2C_DHDITEM", "B2C_DHDZT", "B2C_DHDFKFS", "B2C_EXPRESS", "B2C_EXPRESSKD", "B2C_PRINT", "B2C_SKTXSJL", "B2C_SKTXSJLC", "B2C_SKTXSJLM" })
                Db.Exec("delete from " + t + " where JLBH between :B and :E", range);
            return b;
        }

        /// <summary>An order of two lines (apple x1, milk x2) paid online, pickup code = its number.</summary>
        private static void Order(long jlbh, int status, long? kd = null, int psfs = 0, long dhr = 300001, string qhbj = null,
            string addr = "中心路2号", string phone = "13900300001", int fkfs = 1)
        {
            // ZTDD is set to pickup point 1 only when PSFS is 1; the pickup tests rely on this.
            // DHSL 3 and XSJE 20 match the two lines below: 1 apple at 10 plus 2 milk at 5.
            Db.Exec(@"insert into B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRADDRESS, SHRMPHONE, PSQYDM, PSQYMC, PSGS, STATUS, DHRQ, FKQK,
                FKFS, DDLX, DHFS, PSFS, ZTDD, DEPTID, DHSL, XSJE, PSJE, KDJLBH, QHBJ, FDBH)
                values (:JLBH, 0, :DHR, '张三', :ADDR, :PHONE, '110101', '东城区', 1, :STATUS, SYSDATE, 1, :FKFS, 0, 0, :PSFS, :ZTDD, 1,
                3, 20, 0, :KD, :QHBJ, '1')",
                new { JLBH = jlbh, DHR = dhr, ADDR = addr, PHONE = phone, STATUS = status, FKFS = fkfs, PSFS = psfs, ZTDD = psfs == 1 ? (int?)1 : null, KD = kd, QHBJ = qhbj });
            // YZM, the pickup code, is the order number as text, so the pickup tests pass the
            // order number as the correct code.
            Db.Exec(@"insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SPSL, LSDJ, XSJE, FDBH, SHDM, DEPTID, BMDM, YZM)
                values (:JLBH, 1, 0, 300001, '苹果', 1, 10, 10, '1', '01', 2, '0101', :YZM), (:JLBH, 2, 0, 300002, '牛奶', 2, 5, 10, '1', '01', 2, '0101', :YZM)",
                new { JLBH = jlbh, YZM = jlbh.ToString() });
            // One online payment row covers the full 20 of the order.
            Db.Exec("insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ) values (:JLBH, 101, 20, SYSDATE)", new { JLBH = jlbh });
        }

        /// <summary>
        /// Writes a waybill at status 0. The default batch number starts with 20990303, which the
        /// search and courier change tests filter on as "2099-03-03".
        /// </summary>
        private static void Waybill(long kd, string pch = "2099030300001")
        {
            Db.Exec("insert into B2C_EXPRESS (JLBH, DHR, SHRMC, SHRADDRESS, STATUS, PSGS, PSGSSJ, INX, PCH, DJSJ) values (:KD, 300001, '张三', '中心路2号', 0, 1, 1, 1, :PCH, SYSDATE)",
                new { KD = kd, PCH = pch });
        }

        /// <summary>
        /// pairs alternates name and value: Call(p, "op", "srch", "num", "7") builds
        /// "op=srch&amp;num=7". Only values are escaped. The leading slash of the path is dropped
        /// so the address stays relative.
        /// </summary>
        private static JToken Call(string path, params string[] pairs)
        {
            string query = string.Join("&", Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i] + "=" + Uri.EscapeDataString(pairs[2 * i + 1])));
            return JToken.Parse(Web.Get(path.TrimStart('/') + "?" + query));
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query finds no row.
        /// </summary>
        private static object Cell(string sql, object binds = null)
        {
            DataTable dt = Db.Table(sql, binds);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        /// <summary>
        /// Gives null for no row or a database null. Decimals are printed without trailing zeros,
        /// so 6.50 reads "6.5" and 2.00 reads "2".
        /// </summary>
        private static string Str(string sql, object binds = null)
        {
            object v = Cell(sql, binds);
            return v == null || v == DBNull.Value ? null : v is decimal ? ((decimal)v).ToString("0.##") : v.ToString();
        }

        private static string Status(long jlbh)
        {
            return Str("select STATUS from B2C_DHD where JLBH = :J", new { J = jlbh });
        }

        /// <summary>
        /// The whole answer is the failure message, so a refused call shows its ErrorMsg.
        /// </summary>
        private static void Ok(JToken answer)
        {
            Assert.True((int)answer["SuccFlag"] == 0, answer.ToString());
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void MakekddPutsTheApprovedOrdersOfOneConsigneeOnOneWaybill(string copy)
        {
            long b = Block(1, copy);
            // The orders are written at status 9, and then the first three are set to 1 together.
            // Order b + 4 stays at 0 and must end with no waybill.
            Order(b + 1, 9);
            Order(b + 2, 9);
            Order(b + 3, 9, dhr: 300002);
            Order(b + 4, 0);
            Db.Exec("update B2C_DHD set STATUS = 1 where JLBH between :B and :E", new { B = b + 1, E = b + 3 });
            // The job is called up to five times and stops once order b + 3 has a waybill; every
            // call must answer SuccFlag 0.
            for (int i = 0; i < 5 && Str("select KDJLBH from B2C_DHD where JLBH = :J", new { J = b + 3 }) == null; i++)
                Ok(Call(copy + Kdph, "op", "makekdd"));

            string kd = Str("select KDJLBH from B2C_DHD where JLBH = :J", new { J = b + 1 });
            Assert.Equal(kd, Str("select KDJLBH from B2C_DHD where JLBH = :J", new { J = b + 2 }));
            // Orders b + 1 and b + 2 share consignee 300001 and one waybill. Order b + 3 belongs
            // to consignee 300002 and gets another.
            Assert.NotEqual(kd, Str("select KDJLBH from B2C_DHD where JLBH = :J", new { J = b + 3 }));
            Assert.Null(Str("select KDJLBH from B2C_DHD where JLBH = :J", new { J = b + 4 }));
            DataRow w = Db.Table("select DHR, SHRMC, STATUS, PCH from B2C_EXPRESS where JLBH = :K", new { K = kd }).Rows[0];
            Assert.Equal(300001m, w["DHR"]);
            Assert.Equal(0m, w["STATUS"]);
            // The batch number of a made waybill begins with the current date as yyyyMMdd.
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), (string)w["PCH"]);
        }

        [Fact]
        public void MakekddPutsAtMostTheConfiguredNumberOfOrdersOnAWaybill()
        {
            long b = Block(2);
            for (int i = 1; i <= 11; i++)
                Order(b + i, 9, addr: "测试路" + b + "号");
            Db.Exec("update B2C_DHD set STATUS = 1 where JLBH between :B and :E", new { B = b + 1, E = b + 11 });
            // Calls repeat, at most five times, until no order of the block is left without a
            // waybill.
            for (int i = 0; i < 5 && Cell("select count(1) from B2C_DHD where KDJLBH is null and JLBH between :B and :E", new { B = b + 1, E = b + 11 }).Equals(0m) == false; i++)
                Ok(Call("Page_Base" + Kdph, "op", "makekdd"));

            var sizes = Db.Table("select count(1) N from B2C_DHD where JLBH between :B and :E group by KDJLBH order by 1 desc", new { B = b + 1, E = b + 11 })
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["N"]));
            // Waybill sizes are compared with setting 1501. For instance, a limit of 6 would give
            // two waybills of 6 and 5, largest first, matching the descending order of the query.
            int max = int.Parse(Str("select CUR_VAL from B2C_BFCONFIG where JLBH = 1501"));
            Assert.Equal(new[] { max, 11 - max }, sizes);
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void SearchListsTheWaybillsOfABatchWithTheirOrdersItemsAndTemplates(string copy)
        {
            long b = Block(3, copy);
            // Each copy gives its waybill its own batch suffix and passes it as num. The asserted
            // count of 1 holds only while no other waybill carries that batch number.
            string num = copy == "Page_CW" ? "8" : "7";
            Waybill(b + 401, "209903030000" + num);
            Order(b + 1, 1, b + 401);
            Order(b + 2, 1, b + 401);

            var found = Call(copy + Kdph, "op", "srch", "param", "{\"PCH\":\"2099-03-03\",\"STATUS\":\"1\",\"PAGE\":0,\"ROWS\":10}", "num", num);
            Assert.Equal(1, (int)found["BackObject"]["count"]);
            // A waybill row lists its orders comma-joined in DDJLBH. Page_CW returns rows under
            // "dt" and Page_Base under "data".
            Assert.Equal(new[] { b + 1, b + 2 }, ((string)found["BackObject"][copy == "Page_CW" ? "dt" : "data"][0]["DDJLBH"]).Split(',').Select(long.Parse).OrderBy(j => j));
            var heads = Call(copy + Kdph, "op", "ordersh", "jlbhs", (b + 1) + "," + (b + 2), "status", "1")["BackObject"];
            Assert.Equal(new[] { "已审核", "已审核" }, heads.Select(h => (string)h["STATUS"]));
            var items = Call(copy + Kdph, "op", "orderitem", "jlbhs", (b + 1) + "," + (b + 2), "status", "1")["BackObject"];
            Assert.Equal(4, items.Count());
            // items[1] is the milk line of order b + 1. It shows the type 2 code and a picked
            // quantity of 2, its ordered amount, although no picked quantity was saved.
            Assert.Equal("6900000300002", (string)items[1]["BARCODE"]);
            Assert.Equal(2m, (decimal)items[1]["SJJHSL"]);
            // The picking templates are types 1 and 2; every shipping template has a DJTYPE from 3
            // to 5.
            Assert.Equal(new[] { 1, 2 }, Call(copy + Kdph, "op", "initprint", "type", "ph")["BackObject"].Select(t => (int)t["DJLX"]));
            Assert.All(Call(copy + Kdph, "op", "initprint", "type", "fh")["BackObject"], t => Assert.InRange((int)t["DJTYPE"], 3, 5));
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void PickingMovesApprovedOrdersToPickedAndSavesPickerAndQuantities(string copy)
        {
            long b = Block(4, copy);
            Waybill(b + 401);
            Waybill(b + 402);
            Waybill(b + 403);
            Order(b + 1, 1, b + 401);
            Order(b + 2, 1, b + 401);
            Order(b + 3, 1, b + 402);
            Order(b + 4, 0, b + 403);

            // Waybill b + 403 carries order b + 4 at status 0, which picking refuses with a
            // message naming both numbers.
            var refused = Call(copy + Kdph, "op", "ph", "param", "[{\"JLBH\":\"" + (b + 403) + "\",\"DDJLBH\":\"" + (b + 4) + "\"}]");
            Assert.Equal((b + 403) + "-此快递单配货失败，" + (b + 4) + "订单状态不可配货", (string)refused["ErrorMsg"]);
            Ok(Call(copy + Kdph, "op", "ph", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"DDJLBH\":\"" + (b + 1) + "," + (b + 2) + "\"},{\"JLBH\":\"" + (b + 402) + "\",\"DDJLBH\":\"" + (b + 3) + "\"}]"));
            Assert.Equal(new[] { "2", "2", "2", "0" }, new[] { b + 1, b + 2, b + 3, b + 4 }.Select(Status));
            // One step 4 history row at status 2 is expected for each of the three picked orders.
            Assert.Equal("3", Str("select count(1) from B2C_DHDZT where STEP = 4 and STATUS = 2 and CZR = 1 and JLBH between :B and :E", new { B = b, E = b + 3 }));
            Assert.Equal("2", Str("select count(1) from B2C_EXPRESS where STATUS = 2 and PHR = 1 and PHRQ is not null and JLBH in (:W1, :W2)", new { W1 = b + 401, W2 = b + 402 }));

            Ok(Call(copy + Kdph, "op", "savejhr", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"KDJLBH\":\"" + (b + 401) + "\"}]", "jhrid", "1", "jhrmc", "拣货员"));
            Assert.Equal("拣货员", Str("select JHRMC from B2C_EXPRESS where JHR = 1 and JLBH = :W", new { W = b + 401 }));

            // Doubled braces are literal in string.Format. The slots are order, line, ordered
            // quantity and picked quantity.
            string row = "{{\"JLBH\":\"{0}\",\"INX\":\"{1}\",\"SUBINX\":\"0\",\"SPSL\":\"{2}\",\"THSL\":\"\",\"SJJHSL\":\"{3}\"}}";
            var over = Call(copy + Kdph, "op", "savejhsl", "param", "[" + string.Format(row, b + 1, 2, 2, 3) + "]");
            Assert.Equal("拣货数量大于商品数量", (string)over["ErrorMsg"]);
            // Order b + 1 is picked in full. Milk on order b + 2 is picked 1 of 2, which the next
            // two checks read back.
            Ok(Call(copy + Kdph, "op", "savejhsl", "param", "[" + string.Join(",", string.Format(row, b + 1, 1, 1, 1), string.Format(row, b + 1, 2, 2, 2),
                string.Format(row, b + 2, 1, 1, 1), string.Format(row, b + 2, 2, 2, 1)) + "]"));
            Assert.Equal("1", Str("select SJJHSL from B2C_DHDITEM where JLBH = :J and INX = 2", new { J = b + 2 }));
            // QHBJ becomes 0 for the fully picked order and 1 for the short one.
            Assert.Equal(new[] { "0", "1" }, new[] { b + 1, b + 2 }.Select(j => Str("select QHBJ from B2C_DHD where JLBH = :J", new { J = j })));
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void ReviewChecksPickedOrdersFillsTheirQuantitiesAndTextsPickupCustomers(string copy)
        {
            long b = Block(5, copy);
            Waybill(b + 401);
            Waybill(b + 402);
            Waybill(b + 403);
            Order(b + 1, 2, b + 401);
            Order(b + 2, 2, b + 401);
            // Order b + 3 is a pickup order (psfs 1) with its own phone, so the text message below
            // is looked up by that number.
            Order(b + 3, 2, b + 402, psfs: 1, phone: "13900305003");
            Order(b + 4, 1, b + 403);

            // Order b + 4 is only at status 1, not picked, so review refuses it.
            var refused = Call(copy + Kdph, "op", "phsh", "param", "[{\"JLBH\":\"" + (b + 403) + "\",\"DDJLBH\":\"" + (b + 4) + "\",\"DDSJZL\":\"1\"}]");
            Assert.Equal((b + 403) + "-此快递单配货审核失败，" + (b + 4) + "订单状态不可配货审核", (string)refused["ErrorMsg"]);
            Ok(Call(copy + Kdph, "op", "phsh", "psgs", "", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"DDJLBH\":\"" + (b + 1) + "," + (b + 2)
                + "\",\"DDSJZL\":\"6.5\"},{\"JLBH\":\"" + (b + 402) + "\",\"DDJLBH\":\"" + (b + 3) + "\",\"DDSJZL\":\"2\"}]"));

            Assert.Equal(new[] { "8", "8", "8", "1" }, new[] { b + 1, b + 2, b + 3, b + 4 }.Select(Status));
            // After review, every line of the three reviewed orders has a picked quantity equal to
            // its ordered quantity.
            Assert.Equal("0", Str("select count(1) from B2C_DHDITEM where JLBH between :B and :E and (SJJHSL is null or SJJHSL <> SPSL)", new { B = b + 1, E = b + 3 }));
            Assert.Equal("0", Str("select QHBJ from B2C_DHD where JLBH = :J", new { J = b + 1 }));
            // The stored waybill weight is asserted only for the Page_Base copy.
            if (copy == "Page_Base")
                Assert.Equal("6.5", Str("select DDZL from B2C_EXPRESS where JLBH = :W", new { W = b + 401 }));
            // The message row is keyed by the order number. Its text carries the pickup code,
            // which is the order number by the setup in Order.
            DataRow sms = Db.Table("select PHONE, NR, MBJLBH, STATUS from B2C_NOTELOG where KEYWORD = :K", new { K = (b + 3).ToString() }).Rows[0];
            Assert.Equal("13900305003", sms["PHONE"]);
            // The two copies use different message templates, 2 and 3.
            Assert.Equal(copy == "Page_Base" ? 2m : 3m, sms["MBJLBH"]);
            Assert.Contains("凭取货码" + (b + 3) + "到中心路1号取货", (string)sms["NR"]);
            Assert.Equal(1m, sms["STATUS"]);
        }

        [Fact]
        public void ReviewWithAnOnlineCarrierBooksItAndTheBookedNumberFillsTheWaybill()
        {
            long b = Block(6);
            Waybill(b + 401);
            Order(b + 1, 2, b + 401);

            Ok(Call("Page_Base" + Kdph, "op", "phsh", "psgs", "11073", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"DDJLBH\":\"" + (b + 1) + "\",\"DDSJZL\":\"1\"}]"));
            // For example, waybill 306401 gives "KD11073" + "0000306401", the waybill number
            // left-padded with zeros to ten digits.
            string booked = "KD11073" + (b + 401).ToString().PadLeft(10, '0');
            Assert.Equal(booked, Str("select PSDJH from B2C_EXPRESSKD where PSGS = 11073 and JLBH = :W", new { W = b + 401 }));
            Assert.Equal("11073", Str("select PSGSSJ from B2C_DHD where JLBH = :J", new { J = b + 1 }));
            var filled = Call("Page_Base" + Kdph, "op", "ppkdd", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"PSDJH\":\"\"}]", "ksjlbh", (b + 401).ToString(),
                "ydh_s", "", "ydh_e", "", "qd", "", "hz", "");
            // With an empty number range, the answer row carries the booked number in PSDJH.
            Assert.Equal(booked, (string)filled["BackObject"][0]["PSDJH"]);
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void WaybillNumbersAreNumberedAndSavedAndFreightComesFromTheRuleSheet(string copy)
        {
            long b = Block(7, copy);
            Waybill(b + 401);
            Order(b + 1, 8, b + 401);
            Order(b + 2, 8, b + 401);

            // One real waybill plus two rows with non-numeric JLBH; numbering starts at the row
            // named by ksjlbh.
            string rows = "[{\"JLBH\":\"" + (b + 401) + "\",\"PSDJH\":\"\"},{\"JLBH\":\"x\",\"PSDJH\":\"\"},{\"JLBH\":\"y\",\"PSDJH\":\"\"}]";
            var numbered = Call(copy + Kdph, "op", "ppkdd", "param", rows, "ksjlbh", (b + 401).ToString(), "ydh_s", "500", "ydh_e", "502", "qd", "T", "hz", "X");
            // Each number is prefix qd, running number and suffix hz, so 500 becomes T500X; the
            // third row is expected empty.
            Assert.Equal(new[] { "T500X", "T501X", "" }, numbered["BackObject"].Select(r => (string)r["PSDJH"]));
            // With no start and end numbers the handler answers with an error.
            Assert.Equal("请输入起止运单号", (string)Call(copy + Kdph, "op", "ppkdd", "param", rows, "ksjlbh", (b + 401).ToString(), "ydh_s", "", "ydh_e", "")["ErrorMsg"]);

            Ok(Call(copy + Kdph, "op", "save", "psgs", "2", "param", "[{\"JLBH\":\"" + (b + 401) + "\",\"PCH\":\"2099030300009\",\"DDSJZL\":\"6.5\",\"PSJESJ\":\"15\","
                + "\"PSDJH\":\"T500X\",\"PSRMC\":\"王五\",\"PSRDH\":\"13900300009\",\"DDJLBH\":\"" + (b + 1) + "," + (b + 2) + "\"}]"));
            // Saving copies the waybill number and carrier 2 onto both orders of the waybill.
            Assert.Equal("2", Str("select count(1) from B2C_DHD where PSDJH = 'T500X' and PSGSSJ = 2 and JLBH between :B and :E", new { B = b + 1, E = b + 2 }));
            DataRow w = Db.Table("select PSDJH, PSGSSJ, PSJESJ, DDZL, PCH, PSRMC from B2C_EXPRESS where JLBH = :W", new { W = b + 401 }).Rows[0];
            Assert.Equal(new object[] { "T500X", 2m, 15m, 6.5m, "2099030300009" }, new[] { w["PSDJH"], w["PSGSSJ"], w["PSJESJ"], w["DDZL"], w["PCH"] });
            // The courier name is checked only for the Page_Base copy.
            if (copy == "Page_Base")
                Assert.Equal("王五", w["PSRMC"]);

            // Freight comes from the seeded sheet of carrier 300001, traced in the static
            // constructor.
            Assert.Equal(new[] { "8", "15", "30" }, new[] { "2", "6.5", "20" }.Select(zl => (string)Call(copy + Kdph, "op", "calyf", "psgs", "300001", "ddzl", zl, "district", "110101")["BackObject"]));
            // Carrier 2 has no running freight sheet, so no rule applies.
            Assert.Equal("快递公司2没有适用的运费规则", (string)Call(copy + Kdph, "op", "calyf", "psgs", "2", "ddzl", "1", "district", "110101")["ErrorMsg"]);
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void ShippingMovesReviewedOrdersToShippedAsTheOrderListShows(string copy)
        {
            long b = Block(8, copy);
            Waybill(b + 401);
            Order(b + 1, 8, b + 401, qhbj: "0");
            Order(b + 2, 8, b + 401, qhbj: "0");
            string row = "[{\"JLBH\":\"" + (b + 401) + "\",\"DDJLBH\":\"" + (b + 1) + "," + (b + 2) + "\",\"PCH\":\"2099030300001\",\"DDSJZL\":\"6.5\",\"PSJESJ\":\"15\","
                + "\"PSDJH\":\"{0}\",\"PSRMC\":\"王五\",\"PSRDH\":\"13900300009\"}]";

            // psgs is passed as carrier id and name joined by "$". An empty waybill number is
            // refused before any order changes.
            Assert.Equal("发货失败，请先填写运单号", (string)Call(copy + Kdph, "op", "fh", "psgs", "1$顺丰速运", "param", row.Replace("{0}", ""))["ErrorMsg"]);
            Ok(Call(copy + Kdph, "op", "fh", "psgs", "1$顺丰速运", "param", row.Replace("{0}", "SF" + b)));

            Assert.Equal("2", Str("select count(1) from B2C_DHD where STATUS = 3 and FHRQ is not null and FHR = 1 and PSDJH = :P and JLBH between :B and :E", new { P = "SF" + b, B = b + 1, E = b + 2 }));
            Assert.Equal("3", Str("select STATUS from B2C_EXPRESS where FHRQ is not null and JLBH = :W", new { W = b + 401 }));
            // Both copies are checked through the Page_Base order list, one query per order, each
            // expecting a single row.
            var list = new[] { b + 1, b + 2 }.Select(j => Call("Page_Base/OrderList/OrderList_h.ashx", "op", "getlist", "page", "1", "rows", "10", "param", "{\"JLBH\":\"" + j + "\"}")["rows"].Single());
            Assert.Equal(new[] { "已发货", "已发货" }, list.Select(r => (string)r["STATUSMC"]));
            Assert.All(list, r => Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), (string)r["FHRQ"]));
        }

        [Fact]
        public void ShippingRefusesShortOrUnreviewedOrdersAndWaybillsWithAnOrderLeftOut()
        {
            long b = Block(9);
            foreach (int w in new[] { 402, 403, 404 }) Waybill(b + w);
            Order(b + 2, 2, b + 402);
            // Milk on order b + 2 is picked 1 of 2 before review.
            Db.Exec("update B2C_DHDITEM set SJJHSL = 1 where JLBH = :J and INX = 2", new { J = b + 2 });
            Order(b + 3, 2, b + 403, qhbj: "0");
            Order(b + 4, 8, b + 404, qhbj: "0");
            Order(b + 5, 2, b + 404, qhbj: "0");
            Ok(Call("Page_Base" + Kdph, "op", "phsh", "param", "[{\"JLBH\":\"" + (b + 402) + "\",\"DDJLBH\":\"" + (b + 2) + "\",\"DDSJZL\":\"1\"}]"));
            // The short flag set for b + 2 survives review, so shipping must report it as short.
            Assert.Equal("1", Str("select QHBJ from B2C_DHD where JLBH = :J", new { J = b + 2 }));
            // fh(n) ships waybill b + 400 + n with order b + n only and returns the error text.
            Func<int, string> fh = n => (string)Call("Page_Base" + Kdph, "op", "fh", "psgs", "1", "param", "[{\"JLBH\":\"" + (b + 400 + n) + "\",\"DDJLBH\":\"" + (b + n)
                + "\",\"PCH\":\"2099030300001\",\"DDSJZL\":\"1\",\"PSJESJ\":\"8\",\"PSDJH\":\"SF1\",\"PSRMC\":\"\",\"PSRDH\":\"\"}]")["ErrorMsg"];

            Assert.Equal((b + 2) + " 缺货，发货失败", fh(2));
            Assert.Equal((b + 3) + " 没有配货审核，发货失败", fh(3));
            // Waybill b + 404 also carries order b + 5 at status 2; shipping only b + 4 is refused
            // and names b + 5.
            Assert.Equal((b + 5) + ",订单未配货，不能发货", fh(4));
            // None of the refused calls moved any order to status 3.
            Assert.Equal("0", Str("select count(1) from B2C_DHD where STATUS = 3 and JLBH between :B and :E", new { B = b + 2, E = b + 5 }));
        }

        [Theory]
        [InlineData("Page_Base")]
        [InlineData("Page_CW")]
        public void PrintRecordsAreKeptOncePerOrderAndFound(string copy)
        {
            long b = Block(10, copy);
            string both = (b + 1) + "," + (b + 2);
            Assert.False((bool)Call(copy + Kdph, "op", "checkprint", "jlbh", (b + 1).ToString(), "djlx", "1")["BackObject"]);
            Ok(Call(copy + Kdph, "op", "saveprint", "jlbh", both, "djlx", "1"));
            // The second save for the same orders adds no rows: the count below expects one record
            // per order.
            Ok(Call(copy + Kdph, "op", "saveprint", "jlbh", both, "djlx", "1"));

            Assert.True((bool)Call(copy + Kdph, "op", "checkprint", "jlbh", (b + 1).ToString(), "djlx", "1")["BackObject"]);
            // Records name operator 1 as 系统管理员 and carry today's date.
            Assert.Equal("2", Str("select count(1) from B2C_PRINT where DJLX = 1 and DYR = 1 and DYRMC = '系统管理员' and trunc(DYSJ) = trunc(SYSDATE) and JLBH between :B and :E", new { B = b + 1, E = b + 2 }));
        }

        [Fact]
        public void PrintModelChecksAndSavesPrintRecords()
        {
            long b = Block(11);
            const string print = "Page_Base/OrderPrint/PrintModel_h.ashx";
            Assert.False((bool)Call(print, "op", "checkprint", "jlbh", (b + 1).ToString(), "djlx", "2")["BackObject"]["flag"]);
            // An empty order list still answers with flag true.
            Assert.True((bool)Call(print, "op", "saverecord", "jlbh", "", "djlx", "2")["BackObject"]["flag"]);
            Assert.True((bool)Call(print, "op", "saverecord", "jlbh", (b + 1) + "," + (b + 2), "djlx", "2")["BackObject"]["flag"]);

            Assert.True((bool)Call(print, "op", "checkprint", "jlbh", (b + 1).ToString(), "djlx", "2")["BackObject"]["flag"]);
            // Only the two orders saved above have records, since the empty call added none in the
            // block.
            Assert.Equal("2", Str("select count(1) from B2C_PRINT where DJLX = 2 and trunc(DYSJ) = trunc(SYSDATE) and JLBH between :B and :E", new { B = b, E = b + 499 }));
        }

        [Fact]
        public void KdChangeListsWaybillsAndChangesTheirCourierAndNumber()
        {
            long b = Block(12);
            const string change = "Page_Base/OrderKdChange/OrderKdChange_h.ashx";
            Waybill(b + 401);
            Waybill(b + 402);
            Order(b + 1, 3, b + 401);
            Order(b + 2, 3, b + 402);
            // Waybill b + 403 has no order.
            Waybill(b + 403);

            var list = Call(change, "op", "ddcx", "param", "{\"PCH\":\"2099-03-03\",\"PAGE\":0,\"ROWS\":1000}", "num", "1")["BackObject"];
            // With up to 1000 rows per page, count equals the number of rows returned.
            Assert.Equal(list["dt"].Count(), (int)list["count"]);
            Assert.Contains(list["dt"], r => (long)r["JLBH"] == b + 1 && (long)r["KDJLBH"] == b + 401 && (string)r["MC"] == "顺丰速运");
            Assert.Contains(Call(change, "op", "getkdcompany")["dt"], c => (int)c["PSGSSJ"] == 11073);
            Ok(Call(change, "op", "save", "param", "[{\"KDJLBH\":\"" + (b + 401) + "\",\"PSDJH\":\"ZT1\",\"PSGSSJ\":\"2\"},{\"KDJLBH\":\"" + (b + 402) + "\",\"PSDJH\":\"ZT2\",\"PSGSSJ\":\"2\"}]"));
            // Waybill b + 499 was never written, so its save fails with a message naming it.
            Assert.Equal("快递单" + (b + 499) + "保存失败", (string)Call(change, "op", "save", "param", "[{\"KDJLBH\":\"" + (b + 499) + "\",\"PSDJH\":\"ZT9\",\"PSGSSJ\":\"2\"}]")["ErrorMsg"]);

            Assert.Equal(new[] { "ZT1 2", "ZT2 2" }, Db.Table("select PSDJH || ' ' || PSGSSJ from B2C_EXPRESS where JLBH between :B and :E order by JLBH", new { B = b + 401, E = b + 402 })
                .Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Theory]
        [InlineData("Page_Base", "OrderKDPH_Pad_h.ashx")]
        [InlineData("Page_CW", "OrderKDPH_Pad_h.ashx")]
        public void PickupCheckHandsOutAReviewedPickupOrderAndConfirmsItsReceipt(string copy, string handler)
        {
            long b = Block(13, copy);
            // The phone is unique to the block, e.g. order 313001 gives "139" + "00313001".
            string pad = copy + "/OrderKDPH_Pad/" + handler, phone = "139" + (b + 1).ToString().PadLeft(8, '0');
            Waybill(b + 401);
            Order(b + 1, 8, b + 401, psfs: 1, dhr: b + 1, qhbj: "0");
            // The member id equals the order number, so lookups by phone reach only this order.
            Db.Exec("delete from B2C_HYXX where ID = :J", new { J = b + 1 });
            Db.Exec("insert into B2C_HYXX (ID, MPHONE, NAME, STATUS) values (:J, :P, '王五', 1)", new { J = b + 1, P = phone });

            Assert.Equal(b + 1, (long)Call(pad, "op", "GetSuperMarketPHList", "pageIndex", "0", "PageSize", "10", "Mphone_Dhdbh", phone).Single()["DDJLBH"]);
            Assert.Equal(b + 1, (long)Call(pad, "op", "GetSuperMarketPHList", "pageIndex", "0", "PageSize", "10", "Mphone_Dhdbh", (b + 1).ToString()).Single()["DDJLBH"]);
            // Both lines of the order are listed.
            Assert.Equal(2, Call(pad, "op", "GetSuperMarketPHListItem", "Dhdbhitem", (b + 1).ToString()).Count());
            // The copies word a wrong code differently: Page_CW is given "0" and Page_Base an
            // empty code.
            if (copy == "Page_CW")
                Assert.Equal((b + 1) + "-验证码输入有误", (string)Call(pad, "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", "0")["ErrorMsg"]);
            else
                Assert.Equal((b + 1) + "-验证码错误", (string)Call(pad, "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", "")["ErrorMsg"]);
            // A refused code leaves the order at status 8.
            Assert.Equal("8", Status(b + 1));
            Ok(Call(pad, "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", (b + 1).ToString()));

            // Confirmed pickup moves the order to 4 and writes a sale record on till 001 and
            // history steps 3 and 4.
            Assert.Equal("4", Status(b + 1));
            Assert.Equal("1", Str("select JZBJ from B2C_DHD where JLBH = :J", new { J = b + 1 }));
            Assert.Equal("001", Str("select SKTNO from B2C_SKTXSJL where JLBH = :J", new { J = b + 1 }));
            Assert.Equal("2", Str("select count(1) from B2C_DHDZT where STEP in (3, 4) and JLBH = :J", new { J = b + 1 }));
        }

        [Fact]
        public void PickupTabletChecksItsOperatorAndQueuesTheWeChatNotice()
        {
            long b = Block(14);
            const string pad = "Page_Base/OrderKDPH_Pad_New/OrderKDPH_Pad_New_h.ashx";
            Waybill(b + 401);
            Order(b + 1, 2, b + 401, psfs: 1);
            Order(b + 2, 2, b + 401);
            // The message queue log is not in Block's table list, so earlier rows for this order
            // are removed here.
            Db.Exec("delete from B2C_MSMQLOG where VALUE = :V", new { V = "\"" + (b + 1) + "\"" });

            // Operator 1 passes the check and operator 2 does not.
            Assert.Equal(new[] { 0, 1 }, new[] { "1", "2" }.Select(p => (int)Call(pad, "op", "Getvalidate", "person_id", p, "token", "")["SuccFlag"]));
            Assert.Equal(b + 1, (long)Call(pad, "op", "GetSuperMarketPHList", "Mphone_Dhdbh", (b + 1).ToString())["BackObject"].Single()["DDJLBH"]);
            // Order b + 2 is not a pickup order, so it is not listed.
            Assert.Equal("没有相关的订单", (string)Call(pad, "op", "GetSuperMarketPHList", "Mphone_Dhdbh", (b + 2).ToString())["ErrorMsg"]);
            // The listed lines report a picked quantity of 0 while the order is at status 2.
            Assert.All(Call(pad, "op", "GetSuperMarketPHListItem", "Dhdbhitem", (b + 1).ToString()), r => Assert.Equal(0m, (decimal)r["SJJHSL"]));
            Assert.Equal((b + 1) + "-验证码输入有误", (string)Call(pad, "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", "1")["ErrorMsg"]);
            // Here the order goes from status 2 straight to 4.
            Ok(Call(pad, "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", (b + 1).ToString()));

            Assert.Equal("4", Status(b + 1));
            // The queued value is the order number as a JSON string, hence the quotes.
            Assert.Equal("B2C_ZTQHINFO 0", Str("select TYPE || ' ' || STATUS from B2C_MSMQLOG where VALUE = :V", new { V = "\"" + (b + 1) + "\"" }));
        }

        [Fact]
        public void PickupWhoseReceiptCantBeConfirmedGoesBackToReviewed()
        {
            long b = Block(15);
            Waybill(b + 401);
            // Payment type 3 is refused at pickup with the financial-approval message, and the
            // order stays at status 8.
            Order(b + 1, 8, b + 401, psfs: 1, fkfs: 3);

            var answer = Call("Page_Base/OrderKDPH_Pad/OrderKDPH_Pad_h.ashx", "op", "PH", "PH_dhdbh", (b + 1).ToString(), "PH_Yzm", (b + 1).ToString());
            Assert.Equal("财务未审核，不能进行此操作", (string)answer["ErrorMsg"]);
            Assert.Equal("8", Status(b + 1));
        }
    }
}
