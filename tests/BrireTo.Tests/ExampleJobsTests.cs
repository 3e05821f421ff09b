/*
 * Runs the example program's jobs through Program.Run and checks each JSON answer and the rows it
 * wrote. The static constructor seeds the shared merchant, its two sites, products, members and
 * promotions once for the whole partial class. Each test adds its own rows with Order, Queue or
 * plain SQL, runs one or more jobs through Job and reads results back with Cell. Rows use ids in
 * each test's own range, so the tests do not collide on data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BrireTo.Example;
using BrireTo.Order.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>The scheduler jobs act on every row of the database, so these tests run alone, after the others.</summary>
    [CollectionDefinition("ExampleJobs", DisableParallelization = true)]
    public class ExampleJobsCollection { }

    /// <summary>The jobs of the example program (business-layer entries no page reaches), through Program.Run as the
    /// example calls them; rows 850000-899999.</summary>
    [Collection("ExampleJobs")]
    public partial class ExampleJobsTests
    {
        /// <summary>
        /// Products 850001 and 850003 sell at 5 and 12.5, and 850004 (ZCSP 3) at 88. Member 850001
        /// has an openid and 850002 has none. Promotion 850001 prices 850004 at 30 for site 1 of
        /// supplier 850001, and promotion 850002 prices 850001 at 4.
        /// </summary>
        static ExampleJobsTests()
        {
            Db.Exec(@"insert into B2C_WLDW (CODE, NAME) values ('850001', '团购商户');
                insert into B2C_WLDWSITE (CODE, INX, NAME, ADDRESS, PHONE) values ('850001', 1, '一店', '路1号', '010-1'), ('850001', 2, '二店', '路2号', '010-2');
                insert into SPXX (SP_ID, ERPSP_ID, SHDM, ZCSP, NAME, WLDW) values (850001, '850001', '01', 1, '苹果', '850001'),
                  (850003, '850003', '01', 1, '酱油', '850001'), (850004, '850004', '01', 3, '套餐券', '850001');
                insert into SPXSM (XSMSP_ID, ERPXSMSP_ID, NAME, SPCODE, HSMSP_ID, STATUS, KSMSP_ID) values (850001, '850001', '苹果', 'T850001', 850001, 0, 850001),
                  (850003, '850003', '酱油', 'T850003', 850003, 0, 850003), (850004, '850004', '套餐券', 'T850004', 850004, 0, 850004);
                insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL, SXBJ) values (850001, '1', 850001, 2, 5, 100, 1),
                  (850003, '1', 850003, 2, 12.5, 100, 1), (850004, '1', 850004, 2, 88, 100, 1);
                insert into B2C_SPXSM (XSMSP_ID, FDBH, ZCSP, SHDM, DEPTID, NAME, WLDW, LSDJ) values (850001, '1', 1, '01', 2, '苹果', '850001', 5),
                  (850003, '1', 1, '01', 2, '酱油', '850001', 12.5), (850004, '1', 3, '01', 2, '套餐券', '850001', 88);
                insert into B2C_HYXX (ID, MPHONE, NAME, STATUS, OPENID) values (850001, '13985000001', '会员甲', 1, 'o-850001'), (850002, '13985000002', '会员乙', 1, null);
                insert into B2C_CXD (JLBH, TITLE, WXYDBJ, CXFS, STATUS, KSRQ, JSRQ) values (850001, '套餐团购', 1, 16, 2, sysdate - interval 1 day, sysdate + interval 30 day),
                  (850002, '苹果特价', 0, 1, 2, sysdate - interval 1 day, sysdate + interval 30 day);
                insert into B2C_CXDSP (JLBH, XSMSP_ID, NEWLSDJ, XSSL) values (850001, 850004, 30, 0), (850002, 850001, 4, 0);
                insert into B2C_CXDFD (JLBH, XSMSP_ID, WLDWINX) values (850001, 850004, 1);");
        }

        /// <summary>
        /// Parses Program.Run's output as JSON. An output that is not JSON makes JObject.Parse
        /// throw, so the unknown-job test calls Program.Run directly.
        /// </summary>
        private static JObject Job(params string[] args)
        {
            return JObject.Parse(Program.Run(args));
        }

        /// <summary>An order of one line (product sp, qty, line amount) of member hyid in department 2.</summary>
        private static void Order(int jlbh, int hyid, string status, string fkqk, string fkfs, int sp, decimal qty, decimal je, string more = "")
        {
            // The order is dated two days back, so the auto-cancel test needs extra SQL to make an
            // order recent.
            Db.Exec("insert into B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, FDBH, DEPTID, DHSL, XSJE, PSJE)"
                + " values (:J, 0, :H, '收货人', '13985000001', :S, sysdate - interval 2 day, :Q, :F, 0, 0, 0, '1', 2, :N, :X, 0)",
                new { J = jlbh, H = hyid, S = status, Q = fkqk, F = fkfs, N = qty, X = je });
            // The single item has INX 0 and unit price je / qty, for example 10 / 2 = 5. A qty of
            // 0 makes the decimal division throw.
            Db.Exec("insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, XSJE)"
                + " values (:J, 0, 0, :P, '商品', '01', '1', 2, '0101', :N, 0, :C, :C, 0, :X)", new { J = jlbh, P = sp, N = qty, C = je / qty, X = je });
            // The extra SQL binds only :J, set to the order number, so it can update or add rows
            // for that order.
            if (more != "") Db.Exec(more, new { J = jlbh });
        }

        private static string Cell(string sql, object binds = null)
        {
            var t = Db.Table(sql, binds);
            // Returns the first column of the first row as a string, or null when the query finds
            // no row.
            return t.Rows.Count == 0 ? null : t.Rows[0][0].ToString();
        }

        private static void Queue(int jlbh, string type, string value)
        {
            // DJSJ is ten years back plus jlbh seconds, so queued entries sort in time by jlbh:
            // 850001 comes one second before 850002.
            Db.Exec("insert into B2C_MSMQLOG (JLBH, STATUS, TYPE, DJSJ, VALUE) values (:J, 0, :T, sysdate - interval 3650 day + interval :J second, :V)",
                new { J = jlbh, T = type, V = value });
        }

        [Fact]
        public void AutoCancelCancelsUnpaidOnlineOrdersOnly()
        {
            // Order 850101 is unpaid, and it and its bank request are two days old. Order 850102
            // is paid.
            Order(850101, 850001, "0", "0", "1", 850001, 2, 10, "insert into B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) values (:J, 101, :J, sysdate - interval 2 day, 0, 10)");
            Order(850102, 850001, "1", "1", "1", 850001, 2, 10);
            // Order 850191 is only an hour old. Order 850192 is two days old, but its bank request
            // is an hour old. Both stay at status 0.
            Order(850191, 850001, "0", "0", "1", 850001, 2, 10, "update B2C_DHD set DHRQ = sysdate - interval 1 hour where JLBH = :J");
            Order(850192, 850001, "0", "0", "1", 850001, 2, 10, "insert into B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) values (:J, 101, :J, sysdate - interval 1 hour, 0, 10)");
            Assert.True((bool)Job("auto-cancel")["result"]);
            Assert.Equal("11", Cell("select STATUS from B2C_DHD where JLBH = 850101"));
            Assert.Equal("1", Cell("select STATUS from B2C_DHD where JLBH = 850102"));
            Assert.Equal("0|0", Cell("select min(STATUS) || '|' || max(STATUS) from B2C_DHD where JLBH in (850191, 850192)"));
        }

        [Fact]
        public void QueuedCrmAndErpSubmitsAreMarkedHandled()
        {
            Order(850103, 850001, "1", "1", "1", 850001, 1, 5);
            Queue(850001, "MSMQCRMORDERSUBMIT", "{\"userId\":\"850001\",\"jlbh\":\"850103\"}");
            Queue(850002, "MSMQERPORDERSUBMIT", "\"850103\"");
            Assert.True((bool)Job("crm-submit")["result"]);
            Assert.True((bool)Job("erp-submit")["result"]);
            // Both queue rows end at STATUS 1 with CZR −1 and a CZSJ within the last hour.
            Assert.Equal(2, Db.Table("select 1 from B2C_MSMQLOG where JLBH in (850001, 850002) and STATUS = 1 and CZR = -1 and CZSJ > sysdate - interval 1 hour").Rows.Count);
        }

        [Fact]
        public void QueuedPaymentSplitsThePaidOrderAndKeepsTheUnpaidOneQueued()
        {
            // 850104 is paid with a payment line of 10 and 850105 is unpaid, but both are queued
            // for payment.
            Order(850104, 850001, "0", "1", "1", 850001, 2, 10, "insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, FKFSNAME) values (:J, 101, 10, '在线支付')");
            Order(850105, 850001, "0", "0", "1", 850001, 2, 10);
            Queue(850003, "MSMQORDERPAYMENT", "{\"DHDBH\":\"850104\"}");
            Queue(850004, "MSMQORDERPAYMENT", "{\"DHDBH\":\"850105\"}");
            Assert.True((bool)Job("pay-queue")["result"]);
            Assert.Equal("1", Cell("select STATUS from B2C_MSMQLOG where JLBH = 850003"));
            Assert.Equal("0", Cell("select STATUS from B2C_MSMQLOG where JLBH = 850004"));
            // The paid order's 10 is split onto its lines under payment type 101.
            Assert.Equal("10", Cell("select FKJE from B2C_DHDSPFKFS where JLBH = 850104 and SKFS = 101"));
        }

        [Fact]
        public void PickupNoticeGoesToMembersWithAWeChatAccount()
        {
            // Each order gets a B2C_DHDZT row at STEP 4.
            const string step4 = "insert into B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZRQ) values (:J, 4, 2, 1, sysdate)";
            Order(850106, 850001, "2", "1", "1", 850001, 1, 5, step4);
            // Member 850002 has no openid, so its notice stays queued at status 0.
            Order(850107, 850002, "2", "1", "1", 850001, 1, 5, step4);
            Queue(850005, "B2C_ZTQHINFO", "\"850106\"");
            Queue(850006, "B2C_ZTQHINFO", "\"850107\"");
            Assert.True((bool)Job("pickup-notice")["result"]);
            Assert.Equal("1", Cell("select STATUS from B2C_MSMQLOG where JLBH = 850005"));
            Assert.Equal("0", Cell("select STATUS from B2C_MSMQLOG where JLBH = 850006"));
            // The notice goes to a per-day outbox file, one line per message, with the openid and
            // template name.
            string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox", "weixin_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Contains(File.ReadAllLines(outbox), l => l.Contains("o-850001\tTPL-ZTQH") && l.Contains("850106"));
        }

        [Fact]
        public void CustomsPollRecordsTheStatusOfDeclaredOrdersOnly()
        {
            // Declaring order 850108 returns a MftNo, which becomes the SBDH the customs poll
            // looks up.
            var declared = new AbroadBuyLib.Baselib(AbroadBuyLib.CompanyEnum.DingDone).OrderApply(new AbroadBuyLib.OrderModel.OrderInfo
            {
                OrderNo = "850108", Idnum = "110101199001010011",
                Detail = new[] { new AbroadBuyLib.OrderModel.OrderItem { ProductId = "850001", Qty = 1, Amount = 5 } },
                Logistics = new AbroadBuyLib.OrderModel.Logistics { Consignee = "收货人", ConsigneeAddr = "路1号" }
            }, new AbroadBuyLib.OrderModel.BaseInfo { UserName = "b2c" }, "", ref _msg).Returnhead.MftNo;
            Db.Exec("insert into HWGCKDEF (HWGCKDM, JKMC) values ('NB85', 'NINGBOGUOJIWULIU')");
            const string kj = "update B2C_DHD set DDLY = 5, HWGCKDM = 'NB85' where JLBH = :J";
            Order(850108, 850001, "1", "1", "1", 850001, 1, 5, kj);
            Order(850109, 850001, "1", "1", "1", 850001, 1, 5, kj);
            // Order 850109 has an SBDH that was never declared, so its MS stays at the original
            // text.
            Db.Exec("insert into B2C_DHDKJZTITEM (JLBH, INX, SBDH, STATUS, MS) values (850108, 0, :M, 0, '待查询'), (850109, 0, 'MFT-UNKNOWN', 0, '待查询')", new { M = declared });
            Job("customs-poll");
            Assert.Equal("提交成功未申报", Cell("select MS from B2C_DHDKJZTITEM where JLBH = 850108"));
            Assert.Equal("待查询", Cell("select MS from B2C_DHDKJZTITEM where JLBH = 850109"));
        }

        /// <summary>
        /// Receives the message that OrderApply returns through its ref parameter.
        /// </summary>
        private static string _msg = "";

        [Fact]
        public void SmsQueueSendsDueMessagesAndRetriesAWrongNumberLater()
        {
            // Interface 850001 writes to the outbox. Template 850002 points at interface 850099,
            // which has no definition rows. Log 850002 has a ten-digit number and is a day old.
            Db.Exec(@"insert into B2C_NOTEJKDEF (JLBH, NAME, VALUE) values (850001, 'class', 'BFnote.OutboxNote'), (850001, 'OutboxDir', 'outbox');
                insert into B2C_NOTEDEF (JLBH, NAME, CSCS, JKJLBH, CONTENT, CSSL, TYPE) values (850001, '通知', 3, 850001, '{0}', 1, 2), (850002, '无接口', 3, 850099, '{0}', 1, 2);
                insert into B2C_NOTELOG (JLBH, PHONE, FSSJ, STATUS, BZ, MBJLBH, NR, CSCS) values
                  (850000, '13985000000', sysdate - interval 1 minute, 0, '', 850002, '通知850000', 3),
                  (850001, '13985000001', sysdate - interval 1 minute, 0, '', 850001, '通知850001', 3),
                  (850002, '1398500000', sysdate - interval 1 day, 0, '', 850001, '通知850002', 3)");
            Assert.True((bool)Job("sms-queue")["result"]);
            Assert.Equal("1", Cell("select STATUS from B2C_NOTELOG where JLBH = 850001"));
            // The row with the bad number stays unsent, and its CSCS drops from 3 to 2.
            Assert.Equal("0|2", Cell("select STATUS || '|' || CSCS from B2C_NOTELOG where JLBH = 850002"));
            Assert.Equal("1", Cell("select count(1) from B2C_NOTELOG where JLBH = 850002 and FSSJ < sysdate - interval 12 hour"));
            string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox", "sms_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // Only the due message to 13985000001 reaches the day's sms outbox.
            Assert.Contains(File.ReadAllLines(outbox), l => l.EndsWith("13985000001\t通知850001"));
        }

        [Fact]
        public void TillFindsOrdersToPayAtTheTill()
        {
            // Order 850110 is unpaid with FKFS 4 and a step 0 row made by operator 1.
            Order(850110, 850001, "0", "0", "4", 850001, 2, 10, "insert into B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZR) values (:J, 0, 0, 1, 1)");
            // Search type "1" looks the order up by number.
            var found = Job("pos-find", "1", "850110")["result"][0];
            Assert.Equal("admin", (string)found["YYYDM"]);
            Assert.Equal("850001", (string)found["XSMSPList"][0]["SP_ID"]);
            // The paid-and-cancelled orders of other tests and unknown member cards each return
            // their own message.
            Assert.Equal("未找到相应订单", (string)Job("pos-find", "1", "850101")["msg"]);
            Assert.Equal("未找到相应会员", (string)Job("pos-find", "3", "NO-CARD-85")["msg"]);
        }

        [Fact]
        public void TillSubmitsABillOnceAndPaysIt()
        {
            // The arguments are till bill P850201, member 850001, department 0101 and lines
            // "sp:qty:price:name". They give DHSL 2 + 1 = 3 and XSJE 2×5 + 12.5 = 22.50.
            var sent = Job("pos-submit", "P850201", "850001", "0101", "850001:2:5:苹果", "850003:1:12.5:酱油");
            string jlbh = (string)sent["jlbh"];
            Assert.True((bool)sent["result"]);
            Assert.Equal("13|1|3.000|22.50", Cell("select DDLY || '|' || STATUS || '|' || DHSL || '|' || XSJE from B2C_DHD where JLBH = :J", new { J = jlbh }));
            // The till bill is stored as "P850201[#]1" and maps to the new order.
            Assert.Equal(jlbh, Cell("select JLBH from B2C_DHD_ERP where MPOSBH = 'P850201[#]1'"));
            // Sending the same bill again returns the existing order number.
            Assert.Equal(jlbh, (string)Job("pos-submit", "P850201", "850001", "0101", "850001:3:5:苹果")["jlbh"]);
            // An unknown department leaves DEPTID and FDBH at −1 on the item.
            string unknownDept = (string)Job("pos-submit", "P850202", "850001", "9999", "850001:1:5:苹果")["jlbh"];
            Assert.Equal("-1|-1", Cell("select DEPTID || '|' || FDBH from B2C_DHDITEM where JLBH = :J", new { J = unknownDept }));

            Assert.Equal("没有收款方式", (string)Job("pos-pay", jlbh, "1")["msg"]);
            // The payment lines are "fkfs:amount:name" and total 10 + 17.5 = 27.5.
            Assert.True((bool)Job("pos-pay", jlbh, "1", "1:10:现金", "108:17.5:储值卡")["result"]);
            Assert.Equal("1|1", Cell("select FKQK || '|' || STATUS from B2C_DHD where JLBH = :J", new { J = jlbh }));
            Assert.Equal("27.5", Cell("select sum(FKJE) from B2C_DHDFKFS where JLBH = :J", new { J = jlbh }));
            // Paying at the till writes a STEP 3 status row with that remark.
            Assert.Equal("小POS付款并收货", Cell("select BZ from B2C_DHDZT where JLBH = :J and STEP = 3", new { J = jlbh }));
        }

        [Fact]
        public void CartIsFilledAndPricedWithThePromotion()
        {
            // The arguments are member 850002, source "1" and lines "sp:qty".
            var cart = Job("cart", "850002", "1", "850001:2", "850003:1")["result"];
            Assert.Equal(0, (int)cart["added"]);
            // The total is 2 × 5 + 12.5 = 22.5.
            Assert.Equal("22.5", (string)cart["total"]);
            Assert.Equal(2, cart["lines"].Count());
            // Promotion 850002 prices 850001 at 4, so its discount for 2 units is 2 × (5 − 4) =
            // 2.00.
            Assert.Equal("850002|2.00", Cell("select CXDBH || '|' || ZKJE from B2C_CART where ID = 850002 and SP_ID = 850001"));
            Assert.Equal("未找到相关商品", (string)Job("cart", "850002", "1", "859999:1")["msg"]);
            Assert.Equal("商品数量不正确", (string)Job("cart", "850002", "1", "850001:0")["msg"]);
        }

        [Fact]
        public void CartRefreshCapsTheQuantityAtTheStockAndDeselectsWhatIsOffSale()
        {
            // Member 850003's cart holds 500 of 850001 at price 1 and one voucher, 850004, whose
            // stock is set to 0.
            Db.Exec(@"insert into B2C_CART (ID, FDBH, SP_ID, DDLY, SELBJ, XSSL, LSDJ) values (850003, '1', 850001, 0, 1, 500, 1), (850003, '1', 850004, 0, 1, 1, 88);
                update SPXSMKC set B2CKMSL = 0 where XSMSP_ID = 850004");
            new ShopCartBLL().Refreshcart("850003");
            // The quantity is capped at the stock of 100 and the price refreshed to 5.
            Assert.Equal("1|100.000|5.00", Cell("select SELBJ || '|' || XSSL || '|' || LSDJ from B2C_CART where ID = 850003 and SP_ID = 850001"));
            Assert.Equal("0", Cell("select SELBJ from B2C_CART where ID = 850003 and SP_ID = 850004"));
            // Stock is restored so that other tests still see 100.
            Db.Exec("update SPXSMKC set B2CKMSL = 100 where XSMSP_ID = 850004");
        }

        [Fact]
        public void PaymentCallbackMarksTheOrderPaid()
        {
            Order(850111, 850001, "0", "0", "1", 850001, 9, 45, "insert into B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) values (:J, 101, :J, sysdate, 0, 45)");
            // The callback amount 4500 goes with the 45 order, and the job returns 0 on success.
            Assert.Equal(0, (int)Job("pay-callback", "101", "850111", "4500", "Q850111")["result"]);
            Assert.Equal("1", Cell("select FKQK from B2C_DHD where JLBH = 850111"));
            Assert.Equal("45.00|Q850111", Cell("select XFJE || '|' || YHPCH from B2C_XYKJL where ZFDBH = '850111'"));
            Assert.Equal("45", Cell("select FKJE from B2C_DHDFKFS where JLBH = 850111 and FKFS = 101"));
            // An unknown order gives −1.
            Assert.Equal(-1, (int)Job("pay-callback", "101", "859999", "100", "Q859999")["result"]);
        }

        [Fact]
        public void GatewayNoticePaysOnlyWhatTheGatewayReportsPaid()
        {
            Order(850113, 850001, "0", "0", "1", 850001, 1, 5, "insert into B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) values (:J, 101, :J, sysdate, 0, 5)");
            // The body posts the order number and total_fee 500 for the 5 order.
            Func<string> notice = () => new FrontPaymentBLL("").HasPay(new MemoryStream(Encoding.UTF8.GetBytes("out_trade_no=850113&total_fee=500")), "101");
            // Before a payment is registered through SetTestPayment, the notice leaves the order
            // unpaid.
            notice();
            Assert.Equal("0", Cell("select FKQK from B2C_DHD where JLBH = 850113"));
            PaymentLib.PayLib.SetTestPayment("850113", 500, false);
            // Once a payment of 500 is registered, the notice returns the order number and marks
            // it paid.
            Assert.Equal("850113", notice());
            Assert.Equal("1", Cell("select FKQK from B2C_DHD where JLBH = 850113"));
        }

        [Fact]
        public void GroupBuyOrderIsSubmittedFromTheCartAtThePromotionPrice()
        {
            // The arguments are member 850002, promotion 850001, phone, two flags and two of the
            // voucher 850004.
            var order = Job("tg-order", "850002", "850001", "13985000002", "1", "1", "850004:2");
            Assert.Equal(1, (int)order["result"]);
            // Two vouchers at the promotion price give DHSL 2 and XSJE 2 × 30 = 60.
            Assert.Equal("1|850001|1|2.000|60.00|13985000002", Cell("select DDLY || '|' || TGJLBH || '|' || WLDW || '|' || DHSL || '|' || XSJE || '|' || SHRMPHONE from B2C_DHD where JLBH = :J", new { J = (string)order["jlbh"] }));
            Assert.Equal("30.00|850001", Cell("select CJJ || '|' || ZKDBH from B2C_DHDITEM where JLBH = :J", new { J = (string)order["jlbh"] }));
            // The group-buy lines (DDLY 1) are removed from the cart.
            Assert.Equal("0", Cell("select count(1) from B2C_CART where ID = 850002 and DDLY = 1"));
            Assert.Equal("服务器走神了...", (string)Job("tg-order", "850002", "859999", "13985000002", "1", "1", "850004:2")["msg"]);
        }

        [Fact]
        public void PaidGroupBuyOrderGetsOneVoucherCodePerUnitOnce()
        {
            // Order 850112 is a paid group-buy order of 2 vouchers for 60.
            Order(850112, 850001, "0", "1", "1", 850004, 2, 60, "update B2C_DHD set DDLY = 1, TGJLBH = 850001, WLDW = '1' where JLBH = :J");
            var codes = Job("tg-codes", "850112")["result"];
            Assert.True((bool)codes["issued"]);
            Assert.Equal(2, codes["codes"].Count());
            Assert.All(codes["codes"], c => Assert.Matches("^[0-9]{12}$", (string)c));
            // Issuing the codes moves the order to status 4.
            Assert.Equal("4", Cell("select STATUS from B2C_DHD where JLBH = 850112"));
            Assert.Equal("2|850001|1", Cell("select count(1) || '|' || max(WLDW) || '|' || max(WLDWINX) from B2C_TUANVERIFY where DHDBH = 850112 and STATUS = 0"));
            // A second run returns the same codes and adds no rows, so the count stays 2.
            Assert.Equal(codes["codes"].Select(c => (string)c), Job("tg-codes", "850112")["result"]["codes"].Select(c => (string)c));
            Assert.Equal("2", Cell("select count(1) from B2C_TUANVERIFY where DHDBH = 850112"));
            // an issued code carries the group-buy's dates and verifies
            Db.Exec("insert into B2C_CZYWLDWFD (RYID, WLDWCODE, INX) values (850002, '850001', 1)");
            Assert.Equal("套餐为套餐券，金额:30元，验证通过", (string)Job("tg-verify", "850001", "850002", "1", (string)codes["codes"][0])["result"][0]["ErrorMsg"]);
            // The used code goes to STATUS 1 and one verification record is written.
            Assert.Equal("1|1", Cell("select max(V.STATUS) || '|' || count(distinct J.JLBH) from B2C_TUANVERIFY V, B2C_TGQYZJL J where V.DHDBH = 850112 and V.STATUS = 1 and J.DHDBH = 850112"));
        }

        [Fact]
        public void VoucherTerminalRefusesUnknownCodesOtherSuppliersAndSitesOutsideTheGroupBuy()
        {
            Order(850114, 850001, "4", "1", "1", 850004, 1, 30, "update B2C_DHD set DDLY = 1, TGJLBH = 850001, WLDW = '1' where JLBH = :J");
            // The stored code is encrypted in the database, and operator 850001 may work at sites
            // 1 and 2. Only site 1 is in B2C_CXDFD for the group-buy, so site 2 is refused.
            Db.Exec(@"insert into B2C_TUANVERIFY (ID, VERIFY, KSRQ, JSRQ, DHDBH, WLDW, WLDWINX, STATUS) values
                  (850001, pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('850000000001', 1), sysdate - interval 1 day, sysdate + interval 1 day, 850114, '850001', 1, 0);
                insert into B2C_CZYWLDWFD (RYID, WLDWCODE, INX) values (850001, '850001', 1), (850001, '850001', 2)");
            Func<string, string, string, string> verify = (ryid, site, code) => (string)Job("tg-verify", "850001", ryid, site, code)["result"][0]["ErrorMsg"];
            Assert.Equal("此验证码不存在或不属于该供应商！", verify("850001", "1", "850000000009"));
            // Operator 1 has no B2C_CZYWLDWFD row for the supplier.
            Assert.Equal("没有验证此验证码的权限", verify("1", "1", "850000000001"));
            Assert.Equal("该分店不参与此次团购!", verify("850001", "2", "850000000001"));
            Assert.Equal("套餐为套餐券，金额:30元，验证通过", verify("850001", "1", "850000000001"));
            Assert.Equal("1|1", Cell("select V.STATUS || '|' || count(J.JLBH) from B2C_TUANVERIFY V, B2C_TGQYZJL J where V.ID = 850001 and J.DHDBH = 850114 group by V.STATUS"));
            // A second verification of the same code is refused.
            Assert.Equal("此验证码已使用！", verify("850001", "1", "850000000001"));
        }

        [Fact]
        public void MemberRegistersOnceAndSignsInWithThePassword()
        {
            var reg = Job("member-register", "13985000010", "新会员", "pw850010");
            Assert.True((bool)reg["result"]);
            // Registering the same phone number again is refused.
            Assert.Equal("手机号已注册", (string)Job("member-register", "13985000010", "新会员", "other")["msg"]);
            var login = Job("member-login", "13985000010", "pw850010");
            Assert.Equal((string)reg["jlbh"], (string)login["jlbh"]);
            Assert.Equal("新会员", (string)login["result"][0]["NAME"]);
            // A successful login writes one record to B2C_HYXXDRJL.
            Assert.Equal("1", Cell("select count(1) from B2C_HYXXDRJL where ID = :I", new { I = (string)reg["jlbh"] }));
            Assert.Equal("手机号或密码错误", (string)Job("member-login", "13985000010", "wrong")["msg"]);
        }

        [Fact]
        public void MemberAddressesAreNumberedAndTheFirstIsTheDefault()
        {
            Assert.True((bool)Job("member-address", "850001", "张三", "13985000001", "路1号")["result"]);
            // The second address gets INX 2, and only the first keeps MRSHRBJ 1.
            Assert.Equal("2", (string)Job("member-address", "850001", "张三", "13985000001", "路2号")["jlbh"]);
            Assert.Equal("1|路1号", Cell("select INX || '|' || SHRADDRESS from B2C_USERADDRESS where HYID = 850001 and MRSHRBJ = 1"));
            Assert.Equal("会员ID为空", (string)Job("member-address", "", "张三", "13985000001", "路3号")["msg"]);
        }

        [Fact]
        public void MemberOrderListShowsTheMembersOrdersByState()
        {
            Db.Exec("insert into B2C_HYXX (ID, MPHONE, NAME, STATUS) values (850004, '13985000004', '会员丁', 1)");
            // Order 850115 is unpaid and an hour old. Order 850116 is paid and two days old.
            Order(850115, 850004, "0", "0", "1", 850001, 1, 5, "update B2C_DHD set DHRQ = sysdate - interval 1 hour where JLBH = :J");
            Order(850116, 850004, "1", "1", "1", 850003, 1, 12.5m);
            var all = Job("member-orders", "850004");
            Assert.Equal("2", (string)all["jlbh"]);
            Assert.Equal(new[] { 850116m, 850115m }, all["result"].Select(r => (decimal)r["JLBH"]));
            // The "wfk" filter returns only the unpaid order.
            var unpaid = Job("member-orders", "850004", "wfk")["result"].Single();
            Assert.Equal(850115m, (decimal)unpaid["JLBH"]);
            // The payment deadline is DHRQ + 24 hours. An order placed an hour ago has between
            // 22.9 and 23 hours left.
            Assert.Equal(DateTime.Parse((string)unpaid["DHRQ"]).AddHours(24), (DateTime)unpaid["DZFJZSJ"]);
            Assert.InRange(TimeSpan.Parse((string)unpaid["DZFSYSJ"]), TimeSpan.FromHours(22.9), TimeSpan.FromHours(23));
        }

        [Fact]
        public void PendingTasksAreCountedWithinTheOperatorsDepartments()
        {
            // The message row counts orders 850117 to 850119 under menu 4200508.
            Db.Exec("insert into B2C_MESSAGE (INX, \"SQL\", NAME, MESSAGE, MENU_ID, URL) values (8801, 'select count(1) CNT from B2C_DHD B where B.JLBH between 850117 and 850119', '测试', '待办', 4200508, 'x.aspx')");
            Order(850117, 850001, "0", "0", "1", 850001, 1, 5);
            Order(850118, 850001, "0", "0", "1", 850001, 1, 5);
            Func<string, decimal> count = p => (decimal)Job("pending", p)["result"].Single(r => (string)r["MSGID"] == "4200508" && ((string)r["CAPTION"]).StartsWith("测试"))["CNT"];
            // Operator 1 sees both orders, while operator 850099 gets 0 under the department rule.
            Assert.Equal(2m, count("1"));
            Assert.Equal(0m, count("850099"));
        }

        [Fact]
        public void SocketExchangesAFrameWithThePeer()
        {
            var r = Job("socket", "hello 你好");
            Assert.Equal("ECHO:hello 你好", (string)r["result"]);
            Assert.StartsWith("BFCRMXML08", (string)r["msg"]);
            // An empty frame gives the receive-error message.
            Assert.Equal(Socket_Fc.Error_Recieve, (string)Job("socket", "")["msg"]);
        }

        [Fact]
        public void UnknownJobListsTheJobs()
        {
            Assert.StartsWith("jobs:", Program.Run("no-such-job"));
        }
    }
}
