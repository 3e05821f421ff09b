/*
 * Seeds a shop merchant, a store, a member, stored-value card products and two variants of one
 * style code, then checks the card, CRM and ERP jobs against them. The seed runs once when the
 * class's static fields are initialized. Each test writes its own orders with ShopOrder and runs a
 * job through Job, the Program.Run wrapper in the other part of the class. It then checks both the
 * JSON answer and the rows the job left. Steps turns a job's list of named step results into a
 * lookup by step name. Tests that switch a B2C_BFCONFIG value or a product price set it back in
 * finally, so later tests see the seeded state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>The shop's checkout, card, CRM and ERP purposes of the example program; rows 870000-879999.</summary>
    public partial class ExampleJobsTests
    {
        /// <summary>
        /// The inserts run as a side effect of initializing this static field, before any test of
        /// the class uses it. The KHQZ row under ID 108 is inserted only when no row already has
        /// that NAME and VALUE, so a second run against the same database adds no duplicate. SPXSM
        /// rows 870005 and 870006 share SPCODE K870005 and KSMSP_ID 870005, which makes them two
        /// items of one style code. The ERP tests look up that code.
        /// </summary>
        private static readonly bool ShopRows = Db.Exec(@"insert into B2C_HYXX (ID, MPHONE, NAME, STATUS, OPENID, CRMHYK_NO, VIPTYPE) values (870001, '13987000001', '会员庚', 1, 'o-870001', 'VIP870001', 1);
                insert into B2C_FKFSITEM (ID, NAME, VALUE, APPBJ, JMBJ) values (57, 'MerId', 'M870', 0, 0), (57, 'appid', 'wx870', 1, 0);
                insert into B2C_FKFSITEM (ID, NAME, VALUE, APPBJ, JMBJ) select 108, 'KHQZ', '8', 0, 0 from dual where not exists (select 1 from B2C_FKFSITEM where NAME = 'KHQZ' and VALUE = '8');
                insert into B2C_MDDY (MDID, ERPMDID, MDDM, SKTNO, SHDM, MDMC, SKY, ERPAPIINFO) values (870001, '01', '01', '087', '87', '八七店', '870', 'http://127.0.0.1:8002/erp');
                insert into B2C_FKFSDZ (SHDM, B2CFKFS, ERPFKFS, ERPNAME) values ('87', 101, '5', '在线支付');
                insert into SPXX (SP_ID, ERPSP_ID, SHDM, ERPSPCODE, HSFS, ZCSP, NAME) values (870005, '870005', '87', 'K870005', 1, 0, '衬衫白'), (870006, '870006', '87', 'K870005', 1, 0, '衬衫蓝');
                insert into SPXSM (XSMSP_ID, ERPXSMSP_ID, NAME, SPCODE, HSMSP_ID, STATUS, KSMSP_ID) values (870003, '870003', '储值卡100', 'T870003', 870003, 0, 870003),
                  (870004, '870004', '储值卡50', 'T870004', 870004, 0, 870004), (870005, '870005', '衬衫白', 'K870005', 870005, 0, 870005), (870006, '870006', '衬衫蓝', 'K870005', 870006, 0, 870005);
                insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL, SXBJ) values (870003, '1', 870003, 2, 100, 100, 1), (870004, '1', 870004, 2, 50, 100, 1),
                  (870005, '01', 870005, 3, 89, 10, 1), (870006, '01', 870006, 3, 79, 10, 1);
                insert into SPXX_DZKLX (SP_ID, DZKLX) values (870003, '8'), (870004, '8');
                insert into SPXSM_DM (XSMSP_ID, TYPE, ""KEY"") values (870005, 0, '870005'), (870005, 1, '6900870005'), (870006, 0, '870006'), (870006, 1, '6900870006');
                insert into B2C_SPXSM (XSMSP_ID, FDBH, ZCSP, XSMSPCODE, SHDM, DEPTID, NAME, LSDJ) values (870001, '1', 0, 'C870001', '01', 2, '苹果', 5), (870002, '1', 0, 'C870002', '01', 2, '酱油', 20),
                  (870005, '01', 0, 'K870005', '87', 3, '衬衫白', 89), (870006, '01', 0, 'K870005', '87', 3, '衬衫蓝', 79)") > 0;

        /// <summary>An order of member 870001 with lines "spid:qty:price" in store fdbh of merchant shdm.</summary>
        private static void ShopOrder(int jlbh, string fkqk, string ddlx, string shdm, string fdbh, params string[] lines)
        {
            // Each line such as "870001:2:5" splits into the decimals [870001, 2, 5]: product,
            // quantity and unit price. A part that is not a number makes decimal.Parse throw a
            // FormatException.
            var l = lines.Select(s => s.Split(':').Select(decimal.Parse).ToArray()).ToList();
            // DHSL is the sum of quantities and XSJE the sum of quantity × price; "870001:2:5" and
            // "870002:1:20" give DHSL 3 and XSJE 2×5 + 1×20 = 30. :Q binds fkqk to both STATUS and
            // FKQK, so a paid order ("1") also gets status 1. DHR is always member 870001.
            Db.Exec("insert into B2C_DHD (JLBH, DDLY, DHR, SHRMC, SHRMPHONE, STATUS, DHRQ, FKQK, FKFS, DDLX, DHFS, PSFS, FDBH, DEPTID, DHSL, XSJE, PSJE)"
                + " values (:J, 0, 870001, '收货人', '13987000001', :Q, sysdate, :Q, 1, :L, 0, 0, :F, 2, :N, :X, 0)",
                new { J = jlbh, Q = fkqk, L = ddlx, F = fdbh, N = l.Sum(x => x[1]), X = l.Sum(x => x[1] * x[2]) });
            // Item INX starts at 1 and follows the order of the lines. Each line's XSJE is
            // quantity × price, and both LSDJ and CJJ take the unit price.
            for (int i = 0; i < l.Count; i++)
                Db.Exec("insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SHDM, FDBH, DEPTID, ERPBMDM, SPSL, THSL, LSDJ, CJJ, ZKJE, HTZKJE, XSJE)"
                    + " values (:J, :I, 0, :P, '商品', :S, :F, 2, '0101', :N, 0, :C, :C, 0, 0, :X)", new { J = jlbh, I = i + 1, P = l[i][0], S = shdm, F = fdbh, N = l[i][1], C = l[i][2], X = l[i][1] * l[i][2] });
        }

        /// <summary>
        /// Sets CUR_VAL of the B2C_BFCONFIG row keyed by jlbh. The tests set a switch to "1" before
        /// a job and back to "0" in finally.
        /// </summary>
        private static void Config(string jlbh, string value)
        {
            Db.Exec("update B2C_BFCONFIG set CUR_VAL = :V where JLBH = :J", new { J = jlbh, V = value });
        }

        /// <summary>
        /// A job's "result" is an array of step objects named by "n". Grouping by n and taking
        /// g.Last() keeps the last result when a step runs more than once.
        /// </summary>
        private static Dictionary<string, JToken> Steps(JObject job)
        {
            return job["result"].GroupBy(s => (string)s["n"]).ToDictionary(g => g.Key, g => g.Last());
        }

        [Fact]
        public void CheckoutRecordsTheGatewayRequestLeavesTheOrderUnpaidAndPaysWithACard()
        {
            // Unpaid order 870101 (FKQK "0") of 2×5 + 1×20 = 30.
            ShopOrder(870101, "0", "0", "01", "1", "870001:2:5", "870002:1:20");
            string sale = "", msg = "";
            // XLCardOrderBuild fills sale through its ref parameter. The card number used below is
            // "8" + sale + "001".
            new BrireTo.XLlib.XLCard().XLCardOrderBuild(new BrireTo.XLlib.Model.RyxxInfo { Name = "会员庚" }, "870100", "50.00",
                new List<BrireTo.XLlib.Model.SaleCardInfo> { new BrireTo.XLlib.Model.SaleCardInfo { CardType = "8", JE = "50", CardCount = "1" } }, ref sale, ref msg);
            // The pay argument is "card:code:amount": the card number, its last six characters and
            // 30, the whole order amount.
            string card = "8" + sale + "001";
            // The pay job runs for member 870001, order 870101 and bank 57, whose B2C_FKFSITEM
            // rows carry MerId M870 and appid wx870, with openid o-870001.
            var pay = Job("pay", "870001", "870101", "57", "o-870001", card + ":" + card.Substring(card.Length - 6) + ":30")["result"];
            // The request carries the merchant id M870, and txnAmt is 3000 against the order's 30.
            Assert.StartsWith("merId=M870&orderId=870101&txnAmt=3000", (string)pay["request"]);
            Assert.Equal(2, (int)pay["sch"]);
            Assert.True((bool)pay["cards"]);
            // Grouping by the bank row's STATUS gives one result row per status. "0|1|0" therefore
            // shows exactly one request row, still at status 0, while the order's FKQK stays 0.
            // The request is recorded but not counted as paid.
            Assert.Equal("0|1|0", Cell("select B.STATUS || '|' || count(1) || '|' || max(D.FKQK) from B2C_DHDFKFS_BANK B, B2C_DHD D where B.DHDBH = 870101 and B.BANKID = 57 and B.REQ_STR like 'partnerid=M870&prepayid=wx%' and D.JLBH = B.DHDBH group by B.STATUS"));
            // The card's 30.00 appears both in the card payment table and as a B2C_DHDFKFS line of
            // FKFS 108.
            Assert.Equal("30.00|30.00", Cell("select K.FKJE || '|' || F.FKJE from B2C_DHDFKFS_XLK K, B2C_DHDFKFS F where K.JLBH = 870101 and K.CARDNO = :C and F.JLBH = K.JLBH and F.FKFS = 108", new { C = card }));
            // With an empty openid, the answer's "jsapi" holds the message instead of a request.
            Assert.Equal("微信未绑定,不能付款", (string)Job("pay", "870001", "870101", "57", "")["result"]["jsapi"]);
        }

        [Fact]
        public void StoredValueCardsAreSoldPaidWithAndRefunded()
        {
            // Order 870111 is paid and sells two cards at 100 and one at 50, all of DZKLX type
            // '8'. Order 870112 is an unpaid 30 order to be paid with those cards. Order 870113 is
            // an unpaid card sale.
            ShopOrder(870111, "1", "0", "01", "1", "870003:2:100", "870004:1:50");
            ShopOrder(870112, "0", "0", "01", "1", "870001:2:5", "870002:1:20");
            ShopOrder(870113, "0", "0", "01", "1", "870003:1:100");
            var xl = Job("xl-card", "870111", "870112", "10", "870114")["result"];
            Assert.True((bool)xl["sold"] && (bool)xl["pays"] && (bool)xl["refunds"] && (bool)xl["sent"]);
            // Each of the three cards gives 10 toward the 30 order. The 50 card drops to 40 and
            // both 100 cards drop to 90.
            Assert.Equal(new[] { "40.00", "90.00", "90.00" }, xl["after"].Select(b => (string)b));
            // After the refund, every balance returns to its value before the payment.
            Assert.Equal(xl["before"].Select(b => (string)b), xl["end"].Select(b => (string)b));
            Assert.Equal("1|3", Cell("select X.JZBJ || '|' || D.STATUS from B2C_DHD_XLK X, B2C_DHD D where X.JLBH = 870111 and D.JLBH = X.JLBH"));
            // Three card rows exist for the payment 870112 and three for 870114, and the FKFS 108
            // line of 870112 totals 30.00 = 3 × 10.
            Assert.Equal("3|3|30.00", Cell("select sum(case when JLBH = 870112 then 1 else 0 end) || '|' || sum(case when JLBH = 870114 then 1 else 0 end) || '|' || (select FKJE from B2C_DHDFKFS where JLBH = 870112 and FKFS = 108) from B2C_DHDFKFS_XLK"));
            // Selling cards on the unpaid order 870113 stops, and the reason is returned in "msg".
            Assert.Equal("订单未付款", (string)Job("xl-card", "870113", "870112", "10", "870115")["msg"]);
        }

        [Fact]
        public void CrmPaysTheOrderEarnsPointsAndTakesThemBackWithTheReturn()
        {
            Db.Exec(@"insert into B2C_TMPDHDITEM (JLBH, INX, SUBINX, XSJE, ERPBMDM, SHDM, FDBH, SP_ID, SPSL, HYID) values (870120, 1, 0, 10, '0101', '01', '1', 870001, 2, 870001), (870120, 2, 0, 20, '0101', '01', '1', 870002, 1, 870001);
                insert into B2C_TMPDHDITEM2 (JLBH, INX, SP_ID, HTZKJE, ZKJE, SHDM, SPSL, XSJE, CJJ, LSDJ, FDBH, DDLY) values (870120, 1, 870001, 0, 0, '01', 2, 10, 5, 5, '1', 0), (870120, 2, 870002, 0, 0, '01', 1, 20, 20, 20, '1', 0)");
            // Order 870121 is a paid sale of 30. Order 870122 (DDLX "1") holds one 870002 line of
            // 20.
            ShopOrder(870121, "1", "0", "01", "1", "870001:2:5", "870002:1:20");
            ShopOrder(870122, "1", "1", "01", "1", "870002:1:20");
            // 870122's item is moved to INX 2, the position of the 870002 line in 870121, and the
            // INX 2 check on B2C_DHDSPFKFS reads it there. Both orders get an online payment of
            // their full amount.
            Db.Exec("update B2C_DHDITEM set INX = 2 where JLBH = 870122; insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, FKFSNAME, YHQID) values (870121, 101, 30, '在线支付', -1), (870122, 101, 20, '在线支付', -1)");
            // Config 903 is switched on for the CRM job and set back to "0" in finally.
            Config("903", "1");
            // a crm.json written by hand, holding the member rates only
            string standIn = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "standin")).FullName;
            // crm.json sets rate 0.9 for member type "1". It turns the 10 and 20 lines into
            // discounts of 1.00 and 2.00, and 870121's XSJE into 30 − 3 = 27.
            File.WriteAllText(Path.Combine(standIn, "crm.json"), "{\"Rates\": {\"1\": 0.9}}");
            try
            {
                // The arguments are member 870001, card VIP870001, 870001, the order 870120, the
                // sale 870121, the return 870122 and the payment "101:30".
                var crm = Steps(Job("crm", "870001", "VIP870001", "870001", "870120", "870121", "870122", "101:30"));
                Assert.All(new[] { "CrmOrderSubmit", "CrmOrderPayment", "PayCwCent", "CrmOrderRefund", "CrmOrderRefundPament", "IsCancelCrmOrder", "CRMCancelOrder" }, n => Assert.True((bool)crm[n]["x"], n));
                Assert.Equal(new[] { "1.00", "2.00" }, crm["CalcMemberDiscount"]["x"].Select(d => (string)d["amount_discount"]));
                // The point figure equals the discounted amount of 27.
                Assert.Equal(27f, (float)crm["GetUserCent"]["x"]);
                Assert.Equal("27.00|1.00,2.00", Cell("select D.XSJE || '|' || (select wm_concat(ZKJE_VIP) from B2C_DHDITEM_CRM where JLBH = D.JLBH) from B2C_DHD D where D.JLBH = 870121"));
                Assert.Equal(2, (int)crm["GetCwFlower"]["x"]);
                // Both orders end with CRMJZBJ 1 and with steps 0 and 1 in B2C_DHDCRMZT.
                Assert.Equal("1|1|0,1|0,1", Cell(@"select (select CRMJZBJ from B2C_DHD_CRM where JLBH = 870121) || '|' || (select CRMJZBJ from B2C_DHD_CRM where JLBH = 870122) || '|'
                    || (select wm_concat(STEP) from B2C_DHDCRMZT where JLBH = 870121) || '|' || (select wm_concat(STEP) from B2C_DHDCRMZT where JLBH = 870122) from dual"));
                // The returned line's payment of 20 is recorded at INX 2.
                Assert.Equal("20", Cell("select FKJE from B2C_DHDSPFKFS where JLBH = 870122 and INX = 2"));
                // Order 879999 has no temporary item rows. The second step's message then tells
                // that the order is not sent to CRM.
                Assert.Equal("此单不调用crm", (string)Job("crm", "870001", "VIP870001", "870001", "879999", "870121", "870122", "101:30")["result"][1]["m"]);
            }
            finally { Config("903", "0"); CrmLib.CrmStandIn.SetMemberRate(1, 1); }
        }

        /// <summary>
        /// Each code is "product:barcode:price:price". The barcodes match the type 1 SPXSM_DM keys,
        /// and the last figures equal the seeded LSDJ of 89 and 79.
        /// </summary>
        private static readonly string[] ErpCodes = { "870005:6900870005:99:89", "870006:6900870006:99:79" };

        [Fact]
        public void ErpTakesTheProductsTheirPriceChangeAndTheOrdersPaymentsAndReturns()
        {
            // Order 870131 is a paid sale at 99 of store "01" under merchant 87, 870132 returns
            // one unit of it, and 870133 is unpaid. Order 870134 is a paid sale at 89 and 79 (2×89
            // + 79 = 257), and 870135 returns one unit of it.
            ShopOrder(870131, "1", "0", "87", "01", "870005:2:99", "870006:1:99");
            ShopOrder(870132, "1", "1", "87", "01", "870005:1:99");
            ShopOrder(870133, "0", "0", "87", "01", "870006:1:99");
            ShopOrder(870134, "1", "0", "87", "01", "870005:2:89", "870006:1:79");
            ShopOrder(870135, "1", "1", "87", "01", "870005:1:89");
            // DHDBH = JLBH − 1 links each return to its sale. The B2C_SKTXSJL rows give 870131 and
            // 870132 a till record. The payment and XYKJL rows give 870134 its 257 and 870135 its
            // 89.
            Db.Exec(@"update B2C_DHD set DHDBH = JLBH - 1 where JLBH in (870132, 870135);
                insert into B2C_SKTXSJL (JLBH, SHDM, SKTNO, JZRQ) values (870131, '87', '087', sysdate), (870132, '87', '087', sysdate);
                insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, YFJE, FKFSNAME, YHQID) values (870134, 101, 257, 0, '在线支付', -1), (870135, 101, 89, 0, '在线支付', -1);
                insert into B2C_XYKJL (ZFDBH, YHID, JYSJ, XFJE, YHPCH, SHPCH, JYJG, JYLX) values ('870134', 101, sysdate, 257, 'Q870134', '870134', 1, 0)");
            // Config 904 switches the ERP job on and is set back to "0" in finally.
            Config("904", "1");
            try
            {
                var erp = Job(new[] { "erp", "870131", "870132", "870133", "870134", "870135", "K870005" }.Concat(ErpCodes).ToArray());
                // Every step must report an empty message and an x other than False. A failing
                // step's name and message show up in the assert's output.
                Assert.Empty(erp["result"].Where(s => (string)s["m"] != "" || s["x"].ToString() == "False").Select(s => (string)s["n"] + " " + s["m"]));
                Assert.Equal(new[] { "89.00", "79.00" }, Steps(erp)["GetXSMInfoList"]["x"].Select(x => (string)x["LSDJ"]));
                // Each paid sale and return reaches steps 1 and 2, while the unpaid 870133 has
                // steps 1 and 3.
                Assert.Equal("1,2|1,2|1,3|1,2|1,2", Cell(@"select (select wm_concat(STEP) from B2C_DHDERPZT where JLBH = 870131) || '|' || (select wm_concat(STEP) from B2C_DHDERPZT where JLBH = 870132) || '|'
                    || (select wm_concat(STEP) from B2C_DHDERPZT where JLBH = 870133) || '|' || (select wm_concat(STEP) from B2C_DHDERPZT where JLBH = 870134) || '|' || (select wm_concat(STEP) from B2C_DHDERPZT where JLBH = 870135) from dual"));
                // An unknown style code makes GetKSMInfos report its own message.
                Assert.Equal("查无此款式码-erp", (string)Steps(Job("erp", "870131", "870132", "870133", "870134", "870135", "K879999"))["GetKSMInfos"]["m"]);
            }
            finally { Config("904", "0"); }
        }

        [Fact]
        public void ErpPromotionsAndTillPricesOfACart()
        {
            // Barcodes map to both products. 870005 lists at 99 with promotion 870001 at 89 and a
            // ZK rule of rate 0.9, while 870006 lists at 99 with no promotion price. The LF rule
            // gives 870006 a price of 79 from 2 units up.
            Db.Exec(@"insert into ERP_SPBARCODE (BARCODE, SP_ID) values ('6900870005', 870005), ('6900870006', 870006);
                insert into ERP_SPXX_FD (SP_ID, FDBH, SPTYPE, STATUS, LSDJ, CXDBH, CXLSDJ, PACKED) values (870005, '01', 0, 1, 99, 870001, 89, 0), (870006, '01', 0, 1, 99, null, null, 0);
                insert into ERPCXD_ZK (JLBH, INX, ZKJD, ZKL, ZKJE, ZKXL, YZKSL, SP_ID, FDBH, CXRQ1, CXRQ2, DAY_WEEK1, DAY_WEEK2, SJ1, SJ2)
                  values (870001, 1, 2, 0.9, 9.9, 10, 2, 870005, '01', sysdate - interval 1 day, sysdate + interval 30 day, 1, 7, 0, 1440);
                insert into ERPCXD_LF (JLBH, INX, MINSL, MAXSL, CXLX, ZKFS, ZKL, ZKLSDJ, OSZKL, JSZKL, LFFF, SP_ID, FDBH, CXRQ1, CXRQ2, DAY_WEEK1, DAY_WEEK2, SJ1, SJ2)
                  values (870002, 1, 2, 10, 1, '1', 0.8, 79, 0, 0, 0, 870006, '01', sysdate - interval 1 day, sysdate + interval 30 day, 1, 7, 0, 1440)");
            Erplib.ErpStandIn.SetProduct("01", "870005", "K870005", "6900870005", 99, 10, 10, 1);
            Erplib.ErpStandIn.SetProduct("01", "870006", "K870005", "6900870006", 99, 10);
            try
            {
                // The cart holds 2 of 870005 and 3 of 870006, both at 99.
                var price = Job("erp-price", "870001", "01", "870005:6900870005:2:99", "870006:6900870006:3:99")["result"];
                // DmPrice is 870005's promotion price of 89, and 0 for 870006, which has no
                // CXLSDJ.
                Assert.Equal(new[] { 89m, 0m }, price["erpGoods"].Select(g => (decimal)g["DmPrice"]));
                Assert.Equal("0.9|8.000", (string)price["promotions"][0]["single"]["rateDiscount"] + "|" + (string)price["promotions"][0]["single"]["CANZKSL"]);
                Assert.Equal("2|20.0000", (string)price["promotions"][1]["volume"]["promRulesInfoList"][0]["productNum"] + "|" + (string)price["promotions"][1]["volume"]["promRulesInfoList"][0]["discountPrice"]);
                // 870005 comes to 2 × 89 = 178 with 198 − 178 = 20 off, and 870006 stays at 3 × 99
                // = 297 with nothing off.
                Assert.Equal(new[] { "20.00|178.00", "0.00|297.00" }, price["result"].Select(p => (string)p["productDec"] + "|" + (string)p["productAmount"]));
                Assert.Equal(89m, (decimal)price["lowest"]);
                // A product unknown to the ERP tables gives a null "lowest".
                Assert.Equal(JTokenType.Null, Job("erp-price", "870001", "01", "879999:6900879999:1:5")["result"]["lowest"].Type);
            }
            finally
            {
                // These calls put the two products back at the seeded prices of 89 and 79.
                Erplib.ErpStandIn.SetProduct("01", "870005", "K870005", "6900870005", 89, 0);
                Erplib.ErpStandIn.SetProduct("01", "870006", "K870005", "6900870006", 79, 0);
            }
        }
    }
}
