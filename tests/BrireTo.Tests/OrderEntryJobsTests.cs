/*
 * Drives order entry through the web handlers and checks the tables afterwards: a member's
 * phone-order cart is built, priced with freight and submitted, orders are approved on two
 * approval pages, and till receipts saved through the platform library become delivery orders. The
 * static constructor clears ids 200000-299999 from the cart, member, product, promotion and
 * freight tables and seeds them once for the class, so each test builds on that seed plus rows it
 * adds itself. Call and Submit put escaped JSON into handler URLs, PhoneOrder chains addtoCart and
 * submit and reads the new number back from B2C_DHD, and Pos signs in before every till-receipt
 * request.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>
    /// Phone orders (cart, freight, submit), approval of orders and till receipts imported as delivery orders,
    /// through their handlers. Members 2001xx, products 200001-200004 of store 1, promotion, carrier and freight
    /// rule 200001 are made here; orders get the shop's own numbers.
    /// </summary>
    public class OrderEntryJobsTests
    {
        /// <summary>
        /// Handler base path; the operation name is appended after op= and the rest of the query
        /// after an ampersand.
        /// </summary>
        private const string Input = "Page_Base/OrderInput/OrderInput_h.ashx?op=";
        /// <summary>
        /// Consignee sent on every submit and till import; its region 200001 is the district seeded
        /// below, so region-based freight lookups can find it.
        /// </summary>
        private const string Shr = "{\"consigneeName\":\"李四\",\"consigneeRegion\":\"200001\",\"consigneeRegionName\":\"测试区\","
            + "\"consigneeAddress\":\"测试区中心路3号\",\"consigneePost\":\"100010\",\"consigneeMPhone\":\"13900000002\"}";

        /// <summary>
        /// Seeds once per test class: earlier rows in the id range are deleted first, so reruns
        /// start from the same state.
        /// </summary>
        static OrderEntryJobsTests()
        {
            // Seed shape: 200001-200003 belong to merchant 01 and 200004 to merchant 02, and
            // 200004 has no B2C_SPXSM row. Promotion 200001 lowers 200001 from 58 to 50. Freight
            // rule 200001 charges 8 up to 1 kg and 15 above. Its header row in B2C_CARRYGZD is
            // deleted here but is only inserted by the pricing test.
            Db.Exec(@"delete from B2C_CART where ID between 200000 and 299999;
delete from B2C_CARTSPCXITEM where ID between 200000 and 299999;
delete from B2C_USERADDRESS where HYID between 200000 and 299999;
delete from B2C_HYXX where ID between 200000 and 299999;
delete from SPXX where SP_ID between 200000 and 299999;
delete from SPXSM where XSMSP_ID between 200000 and 299999;
delete from SPXSMKC where XSMSP_ID between 200000 and 299999;
delete from B2C_SPXSM where XSMSP_ID between 200000 and 299999;
delete from B2C_CXD where JLBH between 200000 and 299999;
delete from B2C_CXDSP where JLBH between 200000 and 299999;
delete from B2C_CARRYGZD where JLBH between 200000 and 299999;
delete from B2C_CARRYGZDITEM where JLBH between 200000 and 299999;
delete from B2C_DISTRICT where CODE = '200001';
insert into B2C_DISTRICT (CODE, MC) values ('200001', '测试区');
insert into B2C_HYXX (ID, NAME, MPHONE, STATUS) values (200101, '张三', '13800000001', 0), (200102, '钱七', '13800000002', 0),
  (200103, '孙八', '13800000003', 0), (200104, '周九', '13800000004', 0), (200105, '吴十', '13800000005', 0);
insert into B2C_USERADDRESS (HYID, INX, SHRMC, SHRADDRESS, SHRMPHONE, MRSHRBJ, SHRSF)
  values (200101, 0, '张三', '中心路2号', '13800000001', 1, '200001');
insert into SPXX (SP_ID, SHDM, NAME) values (200001, '01', '茶叶'), (200002, '01', '毛巾'), (200003, '01', '水杯'), (200004, '02', '牛奶');
insert into SPXSM (XSMSP_ID, NAME, SPCODE, HSMSP_ID, SBID, SPTYPE, STATUS, TJBJ, SPMZ) values (200001, '茶叶', 'S200001', 200001, 1, 0, 0, 0, 0.5),
  (200002, '毛巾', 'S200002', 200002, 1, 0, 0, 0, 0.2), (200003, '水杯', 'S200003', 200003, 1, 0, 0, 0, 0.3), (200004, '牛奶', 'S200004', 200004, 1, 0, 0, 0, 1);
insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ) values (200001, '1', 200001, 2, 58), (200002, '1', 200002, 3, 12.5),
  (200003, '1', 200003, 3, 20), (200004, '1', 200004, 2, 6);
insert into B2C_SPXSM (XSMSP_ID, FDBH, SHDM, DEPTID, SBID, NAME, LSDJ) values (200001, '1', '01', 2, 1, '茶叶', 58),
  (200002, '1', '01', 3, 1, '毛巾', 12.5), (200003, '1', '01', 3, 1, '水杯', 20);
insert into B2C_CXD (JLBH, TITLE, CXFS, STATUS, KSRQ, JSRQ) values (200001, '茶叶特价', 1, 2, SYSDATE - INTERVAL 1 DAY, SYSDATE + INTERVAL 1 DAY);
insert into B2C_CXDSP (JLBH, XSMSP_ID, NEWLSDJ, XSSL) values (200001, 200001, 50, 0);
insert into B2C_CARRYGZDITEM (JLBH, INX, JEXX, ZLXX) values (200001, 0, '8', '1'), (200001, 1, '15', NULL);");
        }

        /// <summary>
        /// Escapes a value so JSON can travel in a query string.
        /// </summary>
        private static string E(string s) { return Uri.EscapeDataString(s); }

        private static JObject Call(string op, string query) { return Web.Json(Input + op + "&" + query); }

        /// <summary>
        /// Each item is "id x quantity": "200003x4" splits on 'x' into productId 200003 and
        /// productNum 4, always with selFlag 1, and the whole JSON array comes back escaped.
        /// </summary>
        private static string Rows(params string[] ids)
        {
            return E("[" + string.Join(",", ids.Select(i => "{\"productId\":\"" + i.Split('x')[0] + "\",\"productNum\":\"" + i.Split('x')[1] + "\",\"selFlag\":\"1\"}")) + "]");
        }

        /// <summary>
        /// Payment mode 0, delivery mode 0 and carrier 2 are fixed, so the waybill assertions of
        /// the finance test expect carrier 2.
        /// </summary>
        private static JObject Submit(int hyid, string rows)
        {
            return Call("submit", "hyid=" + hyid + "&shrxx=" + E(Shr) + "&zfxx=" + E("{\"paymentMode\":0}")
                + "&psxx=" + E("{\"deliveryMode\":0,\"expressComany\":\"2\"}") + "&fpxx=" + E("{}") + "&bz=" + E("电话订单") + "&splist=" + rows);
        }

        /// <summary>A phone order of the member through the cart and submit; its number.</summary>
        private static string PhoneOrder(int hyid, params string[] items)
        {
            // Puts the products into the cart by id only; submit then carries the quantities.
            Call("addtoCart", "hyid=" + hyid + "&ddly=0&splist=" + E("[" + string.Join(",", items.Select(i => "\"" + i.Split('x')[0] + "\"")) + "]"));
            Assert.True((bool)Submit(hyid, Rows(items))["BackObject"]["Result"]);
            // Split child orders carry the parent's number in DHDBH, so filtering on a null DHDBH
            // and taking the maximum gives the newest top-level order of the member.
            return Db.Table("select max(JLBH) from B2C_DHD where DHR = :H and DHDBH is null", new { H = hyid }).Rows[0][0].ToString();
        }

        /// <summary>
        /// First cell of the first row as a decimal; throws if the query returns no row.
        /// </summary>
        private static decimal Val(string sql, object binds) { return Convert.ToDecimal(Db.Table(sql, binds).Rows[0][0]); }

        [Fact]
        public void PhoneOrderCartIsBuiltThroughTheHandler()
        {
            // The seeded default address of member 200101 is what showshrxx returns first.
            Assert.Equal("中心路2号", (string)Call("showshrxx", "hyid=200101")["BackObject"][0]["SHRADDRESS"]);
            Assert.Equal(1, new BrireTo.Order.BLL.HyxxBLL().GetUserAddressList("200101", "").Rows.Count);
            Assert.Equal(0, (int)Call("addtoCart", "hyid=200101&ddly=0&splist=" + E("[\"200001\",\"200002\",\"200003\"]"))["SuccFlag"]);
            // Adding 200001 a second time raises its quantity to 2 instead of adding a new line,
            // as the cart check below shows.
            Assert.Equal(0, (int)Call("addtoCart", "hyid=200101&ddly=0&splist=" + E("[\"200001\"]"))["SuccFlag"]);
            // Sets 200003 to 4 only for it to be removed by deletecart two calls later.
            Assert.Equal(0, (int)Call("updatecart", "hyid=200101&ddly=0&rows=" + Rows("200003x4"))["SuccFlag"]);
            // Unselects 200002, which is why it appears with selFlag 0 below.
            Assert.Equal(0, (int)Call("updateselbj", "hyid=200101&spid=200002&selbj=0&num=1")["SuccFlag"]);
            Assert.Equal(0, (int)Call("deletecart", "hyid=200101&spid=200003")["SuccFlag"]);
            Assert.Equal(0, (int)Call("proccart", "hyid=200101&ddly=0")["SuccFlag"]);

            var cart = (JArray)Call("showshopcart", "hyid=200101&ddly=0")["BackObject"];
            // Rows are joined as id:quantity:selFlag:price and sorted, so handler order does not
            // matter; 200003 is gone after deletecart.
            Assert.Equal(new[] { "200001:2:1:58", "200002:1:0:12.5" },
                cart.Select(c => c["productId"] + ":" + c["productNum"] + ":" + c["selFlag"] + ":" + c["productPrice"]).OrderBy(s => s));
            var tea = Db.Table("select CXDBH, ZKJE, FDBH, DDLY from B2C_CART where ID = 200101 and SP_ID = 200001").Rows[0];
            // ZKJE 16 is the promotion's saving, (58 - 50) x 2 units, stored with promotion
            // 200001, store 1 and source 0.
            Assert.Equal("200001/16/1/0", tea["CXDBH"] + "/" + tea["ZKJE"] + "/" + tea["FDBH"] + "/" + tea["DDLY"]);
        }

        [Fact]
        public void CartDiscountStaysOnlyOnLinesOfAValidPromotion()
        {
            // Two cart lines with a discount each, but only the first names a promotion (CXDBH
            // 200001); the second has ZKJE 3 with none.
            Db.Exec("insert into B2C_CART (ID, FDBH, SP_ID, DDLY, XSSL, LSDJ, CXDBH, ZKJE, YXZKJE) values (200199, '1', 200001, 0, 2, 58, 200001, 16, 0), (200199, '1', 200002, 0, 1, 12.5, NULL, 3, 0)");
            // After UpdateYXZKJE the valid discount stays at 16 on the promoted line and the
            // unpromoted line gets 0.
            new BrireTo.Order.BLL.ShopCartBLL().UpdateYXZKJE("200199");
            Assert.Equal(16m, Val("select YXZKJE from B2C_CART where ID = 200199 and SP_ID = 200001", null));
            Assert.Equal(0m, Val("select YXZKJE from B2C_CART where ID = 200199 and SP_ID = 200002", null));
        }

        [Fact]
        public void CartRefusesUnknownProductsWrongQuantitiesAndLinesItDoesNotHold()
        {
            Assert.Equal("未找到相关商品", (string)Call("addtoCart", "hyid=200105&ddly=0&splist=" + E("[\"299999\"]"))["ErrorMsg"]);
            Assert.Equal("参数不能为空", (string)Call("addtoCart", "hyid=200105&ddly=0&splist=" + E("[]"))["ErrorMsg"]);
            // Member 200105 has an empty cart, so changing the selection of 200002 fails.
            Assert.Equal("修改购物车失败", (string)Call("updateselbj", "hyid=200105&spid=200002&selbj=1&num=1")["ErrorMsg"]);
            Assert.Equal("商品数量不正确", (string)Call("updatecart", "hyid=200105&ddly=0&rows=" + Rows("200002x0"))["ErrorMsg"]);
            // None of the refused calls left a cart row for the member.
            Assert.Equal(0m, Val("select count(1) from B2C_CART where ID = 200105", null));
        }

        [Fact]
        public void PhoneOrderIsPricedSubmittedAndListed()
        {
            // a running freight rule of carrier 2 (seed) while the order is priced
            Db.Exec("insert into B2C_CARRYGZD (JLBH, TITLE, STATUS, CARRYID, KSRQ, JSRQ) values (200001, '运费', 2, 2, SYSDATE - INTERVAL 1 DAY, SYSDATE + INTERVAL 1 DAY)");
            try
            {
                PricedAndSubmitted();
            }
            finally
            {
                Db.Exec("delete from B2C_CARRYGZD where JLBH = 200001");
            }
        }

        private static void PricedAndSubmitted()
        {
            // Quantities come from updatecart: two of 200001 (0.5 kg each) and one of 200003 (0.3
            // kg).
            Call("addtoCart", "hyid=200102&ddly=0&splist=" + E("[\"200001\",\"200003\"]"));
            Call("updatecart", "hyid=200102&ddly=0&rows=" + Rows("200001x2", "200003x1"));
            Call("proccart", "hyid=200102&ddly=0");
            // 2 x 0.5 kg + 0.3 kg is above the 1 kg band: 15
            Assert.Equal("[\"15\",\"15\"]", Call("procyf", "hyid=200102&ddly=0&cxdbh=&psqy=200001&psfs=0&psgs=2")["BackObject"].ToString(Newtonsoft.Json.Formatting.None));
            // Delivery mode 1 gives no freight under the same carrier and region.
            Assert.Equal("[\"0\",\"0\"]", Call("procyf", "hyid=200102&ddly=0&cxdbh=&psqy=200001&psfs=1&psgs=2")["BackObject"].ToString(Newtonsoft.Json.Formatting.None));
            // Goods 136 = 2 x 58 + 20 at list price, freight 15, total 151.
            Assert.Equal(new[] { "136", "15", "151" }, Call("JieSuanInfo", "hyid=200102&ddly=0&yunfeiarr=" + E("[\"15\",\"15\"]"))["BackObject"].Select(t => (string)t));

            // Submit carries the same selected rows as the cart.
            Assert.True((bool)Submit(200102, Rows("200001x2", "200003x1"))["BackObject"]["Result"]);
            string jlbh = Db.Table("select max(JLBH) from B2C_DHD where DHR = 200102").Rows[0][0].ToString();
            var d = Db.Table("select STATUS, XSJE, PSJE, DHSL, SHRMC, PSQYDM, BZ from B2C_DHD where JLBH = :J", new { J = jlbh }).Rows[0];
            // XSJE 120 is 136 less the promotion saving of 16; STATUS 0 and 3 units, with the
            // consignee and remark taken from Submit.
            Assert.Equal("0/120/15/3/李四/200001/电话订单", string.Join("/", d.ItemArray));
            Assert.Equal(new[] { "200001:2:100:16:200001", "200003:1:20:0:" }, Db.Table(
                "select SP_ID, SPSL, XSJE, ZKJE, ZKDBH from B2C_DHDITEM where JLBH = :J order by INX", new { J = jlbh }).Rows.Cast<System.Data.DataRow>().Select(r => string.Join(":", r.ItemArray)));
            // The submitted lines are taken out of the cart.
            Assert.Equal(0m, Val("select count(1) from B2C_CART where ID = 200102", null));
            // Member 200102 had no address, so the consignee of the order becomes its default
            // address.
            Assert.Equal("李四", Db.Table("select SHRMC from B2C_USERADDRESS where HYID = 200102 and MRSHRBJ = 1").Rows[0][0]);

            var list = Web.Json("Page_Base/OrderList/OrderList_h.ashx?op=getlist&page=1&rows=10&param=" + E("{\"JLBH\":\"" + jlbh + "\"}"));
            // The list shows DDJE 135, goods 120 plus freight 15.
            Assert.Equal(135m, (decimal)list["rows"][0]["DDJE"]);
            Assert.Equal(2, Web.Json("Page_Base/OrderItem/OrderItem_h.ashx?op=getOrder&jlbh=" + jlbh)["BackObject"]["spxxinfo"].Count());
        }

        [Fact]
        public void SubmitWithoutSelectedLinesMakesNoOrderAndLinesOfTwoMerchantsAreSplit()
        {
            // An empty line list gives Result false and leaves no order behind.
            Assert.False((bool)Submit(200105, E("[]"))["BackObject"]["Result"]);
            Assert.Equal(0m, Val("select count(1) from B2C_DHD where DHR = 200105", null));

            // 200001 and 200004 belong to different merchants, so the order is split.
            string jlbh = PhoneOrder(200105, "200001x1", "200004x2");
            // The parent gets STATUS 12 and the lines go to children that name it in DHDBH.
            Assert.Equal(12m, Val("select STATUS from B2C_DHD where JLBH = :J", new { J = jlbh }));
            var children = Db.Table("select XSJE, PSJE from B2C_DHD where DHDBH = :J order by JLBH", new { J = jlbh }).Rows;
            // Children in number order hold 58 for 200001 and 12 for two units of 200004 at 6.
            Assert.Equal(new[] { 58m, 12m }, children.Cast<System.Data.DataRow>().Select(r => (decimal)r["XSJE"]));
            // The children's freight together equals the parent's.
            Assert.Equal(Val("select PSJE from B2C_DHD where JLBH = :J", new { J = jlbh }), children.Cast<System.Data.DataRow>().Sum(r => (decimal)r["PSJE"]));
        }

        [Fact]
        public void OrdersAreApprovedOnTheApprovalPage()
        {
            const string page = "Page_Base/OrderCheck/OrderCheck_h.ashx?op=";
            string a = PhoneOrder(200103, "200002x1"), b = PhoneOrder(200103, "200003x2", "200002x1");
            // The number range a to b frames just the two orders made here, which is what total 2
            // counts.
            string range = E("{\"PAGE\":0,\"JLBH_S\":\"" + a + "\",\"JLBH_E\":\"" + b + "\"}");
            var got = Web.Json(page + "getlist&param=" + range)["BackObject"];
            var listed = got["list"].Select(r => (string)r["JLBH"]).ToList();
            Assert.Equal(2, (int)got["total"]);
            Assert.Contains(a, listed);
            Assert.Contains(b, listed);
            Assert.Equal("普通订单", (string)Web.Json(page + "getOederType")["BackObject"][0]["MC"]);
            Assert.Contains(Web.Json(page + "getMDList")["BackObject"], m => (string)m["MDID"] == "1");

            // Approving both writes STATUS 1 and a state row with step 1, status 1 and operator 1.
            Assert.Equal(0, (int)Web.Json(page + "checkorders&jlbhs=" + E("[\"" + a + "\",\"" + b + "\"]"))["SuccFlag"]);
            Assert.Equal(2m, Val("select count(1) from B2C_DHD D, B2C_DHDZT Z where D.JLBH in (:A, :B) and D.STATUS = 1"
                + " and Z.JLBH = D.JLBH and Z.STEP = 1 and Z.STATUS = 1 and Z.CZR = 1", new { A = a, B = b }));
            // Approved orders no longer appear on the approval list.
            Assert.DoesNotContain(Web.Json(page + "getlist&param=" + range)["BackObject"]["list"], r => (string)r["JLBH"] == a || (string)r["JLBH"] == b);
        }

        [Fact]
        public void FinanceApprovalPutsTheOrdersOfOneConsigneeOnOneWaybill()
        {
            const string page = "Page_CW/OrderCheck/OrderCheck.ashx?op=";
            string a = PhoneOrder(200104, "200002x1"), b = PhoneOrder(200104, "200001x1");
            var rows = Web.Json(page + "getlist&param=" + E("{\"JLBH_S\":\"" + a + "\",\"JLBH_E\":\"" + b + "\"}"))["BackObject"]["rows"];
            Assert.Contains(rows, r => (string)r["JLBH"] == a);
            Assert.Contains(rows, r => (string)r["JLBH"] == b);
            // Page 2 with one row per page holds exactly one of the two orders.
            Assert.Single(Web.Json(page + "getlist&page=2&rows=1&param=" + E("{\"JLBH_S\":\"" + a + "\",\"JLBH_E\":\"" + b + "\"}"))["BackObject"]["rows"]);

            // earlier tests leave approved orders without waybill: one run of the waybill maker may take them all
            Db.Exec("update B2C_BFCONFIG set CUR_VAL = '1000' where JLBH = 1502");
            // The setting is put back to 10 in finally so later runs see it unchanged even when
            // approval fails.
            try
            {
                Assert.Equal(0, (int)Web.Json(page + "checkorders&jlbhs=" + E("[\"" + a + "\",\"" + b + "\"]"))["SuccFlag"]);
            }
            finally
            {
                Db.Exec("update B2C_BFCONFIG set CUR_VAL = '10' where JLBH = 1502");
            }
            var d = Db.Table("select D.STATUS, D.KDJLBH, E.SHRMC, E.PSGS, E.STATUS ESTATUS from B2C_DHD D, B2C_EXPRESS E"
                + " where D.JLBH in (:A, :B) and E.JLBH = D.KDJLBH", new { A = a, B = b }).Rows.Cast<System.Data.DataRow>().ToList();
            // Each order joins to its waybill, so two rows mean both got one.
            Assert.Equal(2, d.Count);
            // Both orders point at the same waybill because they share a consignee.
            Assert.Single(d.Select(r => r["KDJLBH"]).Distinct());
            // The waybill keeps the consignee and carrier 2 from Submit and starts at status 0,
            // while the orders are at STATUS 1.
            Assert.Equal("1/李四/2/0", string.Join("/", d[0]["STATUS"], d[0]["SHRMC"], d[0]["PSGS"], d[0]["ESTATUS"]));
            // Finance approval writes a step 3 state row for each order.
            Assert.Equal(2m, Val("select count(1) from B2C_DHDZT where JLBH in (:A, :B) and STEP = 3 and STATUS = 1", new { A = a, B = b }));
        }

        [Fact]
        public void ApprovalRefusesAnEmptyChoiceAndAnUnknownOrder()
        {
            Assert.Equal("请先选择一条记录", (string)Web.Json("Page_CW/OrderCheck/OrderCheck.ashx?op=checkorders&jlbhs=" + E("[]"))["ErrorMsg"]);
            // An unknown order number fails with SuccFlag -1 and writes no state row.
            Assert.Equal(-1, (int)Web.Json("Page_Base/OrderCheck/OrderCheck_h.ashx?op=checkorders&jlbhs=" + E("[\"299999999\"]"))["SuccFlag"]);
            Assert.Equal(0m, Val("select count(1) from B2C_DHDZT where JLBH = 299999999", null));
        }

        /// <summary>A request to the till-receipt handler signed in for the company given.</summary>
        private static JObject Pos(string company, string query)
        {
            // The login answer's BackObject is the auth id passed as m_AuthId on the handler
            // request.
            string auth = (string)Web.Json("login.ashx?logname=admin&password=admin&company=" + company, false)["BackObject"];
            return Web.Json("Page_Base/OrderInput/PosOrderInput_h.ashx?m_AuthId=" + E(auth) + "&op=" + query, false);
        }

        /// <summary>
        /// Saves a till receipt for store 1 through the platform library with one payment equal to
        /// the total; money is given in hundredths, so 9050 is read back as 90.5.
        /// </summary>
        private static void Receipt(string company, string sktno, int flowNo, string goods, int total)
        {
            string msg = "", response = "";
            Assert.True(bfplatLib.bfplatUtil.SavePosXsjl("{\"storeId\":\"1\",\"sktno\":\"" + sktno + "\",\"flowNo\":" + flowNo + ",\"totalMoney\":" + total
                + ",\"goodsList\":[" + goods + "],\"payList\":[{\"money\":" + total + ",\"extraMoney\":0}]}", company, ref msg, ref response));
        }

        [Fact]
        public void TillReceiptIsImportedAsDeliveryOrder()
        {
            // Second line: 3 x 1250 = 3750 less discount 500 gives amount 3250, read back as 32.5.
            Receipt("1001", "201", 200201, "{\"id\":\"200001\",\"name\":\"茶叶\",\"count\":1,\"price\":5800,\"amount\":5800,\"discount\":0},"
                + "{\"id\":\"200002\",\"name\":\"毛巾\",\"count\":3,\"price\":1250,\"amount\":3250,\"discount\":500}", 9050);
            Assert.Contains(Pos("1001", "getmd")["BackObject"], m => (string)m["MDMC"] == "中心店");
            // The carrier list is read from carriers_<company>.json under bfplatDataPath, or a
            // bfplat folder in the temp path when the setting is absent.
            File.WriteAllText(Path.Combine(ConfigurationManager.AppSettings["bfplatDataPath"] ?? Path.Combine(Path.GetTempPath(), "bfplat"), "carriers_1001.json"),
                "[{\"code\":\"DEPPON\",\"name\":\"德邦快递\"}]");
            Assert.Equal("DEPPON", (string)Pos("1001", "CarryCompanyInfoList")["BackObject"].Single()["code"]);
            // Receipt lookup by store, flow number and till number; an empty dhd_jlbh means no
            // delivery order was made from it yet.
            var info = Pos("1001", "getposorderinfo&fdbh=1&jlbh=200201&sktno=201")["BackObject"];
            Assert.Equal(90.5m, (decimal)info["posOrderInfo"]["totalMoney"]);
            Assert.Equal(32.5m, (decimal)info["posOrderInfo"]["goodsList"][1]["amount"]);
            Assert.Equal("", (string)info["dhd_jlbh"]);

            string bill = (string)Pos("1001", "SaveOrder&FDBH=1&jlbh=200201&sktno=201&bz=" + E("送货上门") + "&shrxx=" + E(Shr))["BackObject"];
            var d = Db.Table("select STATUS, FKQK, DHFS, CHANNEL_CODE, CHANNEL_JLBH, TERMINAL, SHRMC, XSJE, DHSL from B2C_DHD where JLBH = :J", new { J = bill }).Rows[0];
            // The imported order has STATUS 1, paid (FKQK 1), DHFS 7, channel code = company,
            // channel number = flow number, terminal = till number, goods 90.5 and 4 units (1 +
            // 3).
            Assert.Equal("1/1/7/1001/200201/201/李四/90.5/4", string.Join("/", d.ItemArray));
            // Lines keep the receipt amounts: 58 and 32.5 after the discount.
            Assert.Equal(new[] { "200001:1:58", "200002:3:32.5" }, Db.Table("select SP_ID, SPSL, XSJE from B2C_DHDITEM where JLBH = :J order by INX",
                new { J = bill }).Rows.Cast<System.Data.DataRow>().Select(r => string.Join(":", r.ItemArray)));
            // The receipt now points at the order, and a second save is refused with its message.
            Assert.Equal(bill, (string)Pos("1001", "getposorderinfo&fdbh=1&jlbh=200201&sktno=201")["BackObject"]["dhd_jlbh"]);
            Assert.Equal("订单已创建,不能重复保存", (string)Pos("1001", "SaveOrder&FDBH=1&jlbh=200201&sktno=201&bz=&shrxx=" + E(Shr))["ErrorMsg"]);
        }

        [Fact]
        public void ReceiptOfTheDeliveryChannelIsShippedAtOnceAndAnUnknownReceiptIsNotFound()
        {
            // Company 200006 is the delivery channel; its imported order goes straight to STATUS
            // 18 with a matching state row.
            Receipt("200006", "202", 200202, "{\"id\":\"200003\",\"name\":\"水杯\",\"count\":1,\"price\":2000,\"amount\":2000,\"discount\":0}", 2000);
            string bill = (string)Pos("200006", "SaveOrder&FDBH=1&jlbh=200202&sktno=202&bz=&shrxx=" + E(Shr))["BackObject"];
            Assert.Equal(18m, Val("select STATUS from B2C_DHD where JLBH = :J", new { J = bill }));
            Assert.Equal(1m, Val("select count(1) from B2C_DHDZT where JLBH = :J and STEP = 18 and STATUS = 18", new { J = bill }));

            // Flow number 200299 was never saved, so the lookup fails; an empty till number is
            // refused before any lookup.
            Assert.Equal("无数据小票不存在", (string)Pos("200006", "getposorderinfo&fdbh=1&jlbh=200299&sktno=202")["ErrorMsg"]);
            Assert.Equal("门店、款台、小票号不能为空", (string)Pos("200006", "SaveOrder&FDBH=1&jlbh=200299&sktno=&bz=&shrxx=" + E(Shr))["ErrorMsg"]);
        }
    }
}
