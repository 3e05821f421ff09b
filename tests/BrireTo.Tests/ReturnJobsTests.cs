/*
 * Drives the order-return workflow over HTTP and checks the database after each step. A static
 * constructor seeds one member and two goods. Order writes a received order, ApplyFor files a
 * return against it, and Step sends the later actions: approve (ok), reject (cancel), terminate
 * (zz), confirm receipt (sure), confirm refund (tksure) and proof images. Each test uses its own
 * order number, so tests never share rows. Post keeps a static cookie container and signs in as
 * admin before its first request.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using BrireTo.Order.BLL;
using Newtonsoft.Json.Linq;
using PaymentLib;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>Returns and refunds through their handlers, on received orders made here (ids 5xxxxx).</summary>
    public class ReturnJobsTests
    {
        /// <summary>
        /// Base paths of the apply and return-item handlers; the operation name is appended after
        /// op=.
        /// </summary>
        private const string Apply = "Page_Base/OrderRefund/OrderItemRefund_h.ashx?op=";
        private const string Item = "Page_Base/OrderRefundItem/OrderRefundItem_h.ashx?op=";

        /// <summary>
        /// Runs once, before the first test of the class. It seeds member 500001, shirt 500001 at
        /// 30 and trousers 500002 at 40, which are the prices Order's lines use.
        /// </summary>
        static ReturnJobsTests()
        {
            Db.Exec("insert into B2C_HYXX (ID, NAME, MPHONE, CRMHYID, CRMHYK_NO, STATUS) values (500001, '退货会员', '13900000001', 500001, 'C500001', 1)");
            Db.Exec("insert into SPXX (SP_ID, SHDM, NAME, ZCSP) values (500001, '01', '衬衫', 0), (500002, '01', '裤子', 0)");
            Db.Exec("insert into SPXSM (XSMSP_ID, NAME, HSMSP_ID, STATUS, THBJ, SBID) values (500001, '衬衫', 500001, 1, 1, 1), (500002, '裤子', 500002, 1, 1, 1)");
            Db.Exec("insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ) values (500001, '1', 500001, 3, 30), (500002, '1', 500002, 3, 40)");
            Db.Exec("insert into B2C_SPXSM (XSMSP_ID, FDBH, ZCSP, XSMSPCODE, SHDM, DEPTID, SBID, THBJ, NAME)"
                + " values (500001, '1', 0, 'R500001', '01', 3, 1, 1, '衬衫'), (500002, '1', 0, 'R500002', '01', 3, 1, 1, '裤子')");
            Db.Exec("insert into SPXSM_DM (XSMSP_ID, TYPE, \"KEY\") values (500001, 1, '69500001'), (500002, 1, '69500002')");
        }

        /// <summary>A received order paid with method fkfs: line 1 = 2 shirts for 60.00, line 2 = 1 pair of trousers for 40.00, freight 10.00.</summary>
        private static void Order(int no, int fkfs)
        {
            // The order header has STATUS 4 and FKQK 1, with 3 items, goods worth 100 and freight
            // 10.
            Db.Exec("insert into B2C_DHD (JLBH, DDLY, DHR, SHRMC, STATUS, DHRQ, FKQK, FKFS, FKRQ, DDLX, DHFS, PSFS, FDBH, DHSL, XSJE, PSJE, HWGSJ, DEPTID, SD, JZBJ, YHJZBJ)"
                + " values (:NO, 0, 500001, '退货会员', 4, sysdate, 1, 1, sysdate, 0, 0, 0, '1', 3, 100, 10, 0, 3, 0, 1, 1)", new { NO = no });
            Db.Exec("insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPNAME, SPSL, LSDJ, CJJ, XSJE, ZKJE, DEPTID, SHDM, FDBH, BMDM, ZPBJ) values"
                + " (:NO, 1, 0, 500001, '衬衫', 2, 30, 30, 60, 0, 3, '01', '1', '0102', 0), (:NO, 2, 0, 500002, '裤子', 1, 40, 40, 40, 0, 3, '01', '1', '0102', 0)", new { NO = no });
            // One payment row of 110, which is 100 of goods plus 10 of freight, paid with method
            // fkfs.
            Db.Exec("insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, YFJE, FKRQ) values (:NO, :FKFS, 110, 10, sysdate)", new { NO = no, FKFS = fkfs });
            // Method 57 also gets a transaction record with batch "WX" + no. The WeChat test
            // registers a test payment under that batch.
            if (fkfs == 57)
                Db.Exec("insert into B2C_XYKJL (ZFDBH, YHID, JYSJ, XFJE, YHPCH, SHPCH, JYJG, JYLX) values (:NO, 57, sysdate, 110, :PCH, :NO, 1, 0)", new { NO = no.ToString(), PCH = "WX" + no });
        }

        /// <summary>Applies for the return of shirts and trousers of the order (thsq); the new return's number.</summary>
        private static string ApplyFor(int no, int shirts, int trousers)
        {
            // Builds the JSON list of return lines, leaving out any line with a zero count. A
            // comma is added only when both lines are present, so (1, 0) gives a single object for
            // INX 1.
            string lines = "[" + (shirts > 0 ? "{\"INX\":\"1\",\"SUBINX\":\"0\",\"THSL\":\"" + shirts + "\",\"XSMSP_ID\":\"500001\"}" : "")
                + (shirts > 0 && trousers > 0 ? "," : "") + (trousers > 0 ? "{\"INX\":\"2\",\"SUBINX\":\"0\",\"THSL\":\"" + trousers + "\",\"XSMSP_ID\":\"500002\"}" : "") + "]";
            // The return reason sent here comes back as the return's BZ. datatgq is an empty
            // voucher list.
            var answer = Web.Json(Apply + "thsq&jlbh=" + no + "&dhr=500001&thtj=0&thfs=0&thyy=" + Q("尺码不合适") + "&datatgq=%5B%5D&dataspxx=" + Q(lines));
            Assert.Equal(0, (int)answer["SuccFlag"]);
            // The return is found as the largest JLBH whose DHDBH is the order number. This relies
            // on the newest return having the highest JLBH.
            return Row("select max(JLBH) JLBH from B2C_DHD where DHDBH = :NO", no)["JLBH"].ToString();
        }

        private static JObject Step(string op, string jlbh, string more = "")
        {
            return Web.Json(Item + op + "&jlbh=" + jlbh + more);
        }

        private static string Approve(string jlbh, decimal refund)
        {
            // The approval posts a note and a payment table: method 101 with the refund, and
            // method 3 with 0.00, which the approval test shows is not stored.
            var answer = Step("ok", jlbh, "&scbz=" + Q("同意") + "&fkfsdt=" + Q("[{\"FKFS\":\"101\",\"NAME\":\"在线支付\",\"FKJE\":\"" + refund + "\"},{\"FKFS\":\"3\",\"NAME\":\"平退满减现金\",\"FKJE\":\"0.00\"}]"));
            Assert.Equal(0, (int)answer["SuccFlag"]);
            return jlbh;
        }

        private static DataRow Row(string sql, object no)
        {
            // Returns the first row. DataRowCollection throws IndexOutOfRangeException when the
            // query finds nothing.
            return Db.Table(sql, new { NO = no }).Rows[0];
        }

        /// <summary>A form post, signed in as admin, as the grid posts its long encrypted SQL.</summary>
        private static JObject Post(string path, string form)
        {
            var site = new Uri(ConfigurationManager.AppSettings["siteUrl"]);
            // Signs in only while the container holds no cookie. Later posts reuse the session
            // cookie stored in Cookies.
            if (Cookies.Count == 0) Send(new Uri(site, "login.ashx?logname=admin&password=admin"), null);
            return JObject.Parse(Send(new Uri(site, path), form));
        }

        /// <summary>
        /// Shared by every Send call in the class, so one sign-in serves all posts.
        /// </summary>
        private static readonly CookieContainer Cookies = new CookieContainer();

        private static string Send(Uri uri, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = Cookies;
            // A null form sends a GET. Otherwise the form is written as a URL-encoded POST body.
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var w = new StreamWriter(request.GetRequestStream())) w.Write(form);
            }
            // GetResponse throws WebException on an error status, which fails the test. The body
            // is read as UTF-8.
            using (var r = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8)) return r.ReadToEnd();
        }

        private static string Q(string s)
        {
            return Uri.EscapeDataString(s);
        }

        [Fact]
        public void ApplyingForAReturnShowsTheOrderAndWritesTheReturnOrder()
        {
            Order(500101, 101);
            var shown = Web.Json(Apply + "show&jlbh=500101")["BackObject"];
            Assert.Equal("退货会员", (string)shown["main"]["SHRMC"]);
            // Before any return, each line's returnable quantity (KTSL) equals its ordered
            // quantity, 2 and 1.
            Assert.Equal(new[] { 2m, 1m }, new[] { (decimal)shown["detail"][0]["KTSL"], (decimal)shown["detail"][1]["KTSL"] });
            Assert.Equal("1", (string)Web.Json(Apply + "getczy")["BackObject"]["PERSON_ID"]);

            string th = ApplyFor(500101, 1, 1);
            var ret = Row("select DDLX, STATUS, DHSL, XSJE, BZ from B2C_DHD where JLBH = :NO", th);
            // Returning 1 shirt and 1 pair of trousers gives DDLX 1, STATUS 0, DHSL -2 and XSJE
            // -(30 + 40) = -70.
            Assert.Equal(new object[] { 1m, 0m, -2m, -70m, "尺码不合适" }, ret.ItemArray);
            Assert.Equal(-70m, Row("select FKJE from B2C_DHDFKFS where JLBH = :NO and FKFS = 101", th)["FKJE"]);
            var old = Db.Table("select THSL from B2C_DHDITEM where JLBH = 500101 order by INX");
            // The original lines now record 1 returned each.
            Assert.Equal(new object[] { 1m, 1m }, new[] { old.Rows[0][0], old.Rows[1][0] });
            // Filing the return moves the original order to FKQK 2 and YHSTATUS 8.
            Assert.Equal(new object[] { 2m, 8m }, Row("select FKQK, YHSTATUS from B2C_DHD where JLBH = :NO", 500101).ItemArray);
        }

        [Fact]
        public void ApplyingRefusesNoGoodsAndMoreThanIsLeft()
        {
            Order(500102, 101);
            var none = Web.Json(Apply + "thsq&jlbh=500102&dataspxx=%5B%5D&datatgq=%5B%5D");
            Assert.Equal("请选择要退货的商品", (string)none["ErrorMsg"]);
            ApplyFor(500102, 2, 0);
            // Both shirts were already returned, so one more shirt is refused with SuccFlag 2, and
            // only the first return exists.
            var tooMany = Web.Json(Apply + "thsq&jlbh=500102&datatgq=%5B%5D&dataspxx=" + Q("[{\"INX\":\"1\",\"SUBINX\":\"0\",\"THSL\":\"1\",\"XSMSP_ID\":\"500001\"}]"));
            Assert.Equal(2, (int)tooMany["SuccFlag"]);
            Assert.Equal("商品<衬衫>无可退数量", (string)tooMany["ErrorMsg"]);
            Assert.Equal(1, Db.Table("select JLBH from B2C_DHD where DHDBH = 500102").Rows.Count);

            Order(500113, 101);
            Db.Exec("insert into B2C_TUANVERIFY (ID, DHDBH, IDENTNO, STATUS) values (500113, 500113, 'V500113', 0)");
            // Listing the same voucher number twice is refused before anything is written.
            var twice = Web.Json(Apply + "thsq&jlbh=500113&datatgq=" + Q("[{\"IDENTNO\":\"V500113\"},{\"IDENTNO\":\"V500113\"}]")
                + "&dataspxx=" + Q("[{\"INX\":\"1\",\"SUBINX\":\"0\",\"THSL\":\"2\",\"XSMSP_ID\":\"500001\"}]"));
            Assert.Equal("您要退的券重复", (string)twice["ErrorMsg"]);
        }

        [Fact]
        public void ReturnsInTurnTakeTheLineAmountExactly()
        {
            Order(500103, 101);
            Db.Exec("update B2C_DHDITEM set SPSL = 3, XSJE = 10 where JLBH = 500103 and INX = 1");
            string first = ApplyFor(500103, 1, 0), second = ApplyFor(500103, 1, 0), last = ApplyFor(500103, 1, 0);
            Assert.Equal(-3.33m, Row("select XSJE from B2C_DHD where JLBH = :NO", first)["XSJE"]);
            Assert.Equal(-3.33m, Row("select XSJE from B2C_DHD where JLBH = :NO", second)["XSJE"]);
            // The last return's header and its single item both carry the -3.34 remainder.
            Assert.Equal(new object[] { -3.34m, -3.34m }, Row("select D.XSJE, I.XSJE from B2C_DHD D, B2C_DHDITEM I where D.JLBH = :NO and I.JLBH = D.JLBH", last).ItemArray);
        }

        [Fact]
        public void ListingReturnsRunsTheSqlTheListHandlerHandsBack()
        {
            Order(500104, 101);
            // The first return (1 shirt, -30) is approved, and the second (trousers, 40) stays
            // unapproved.
            Approve(ApplyFor(500104, 1, 0), -30);
            ApplyFor(500104, 0, 1);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Func<string, JObject> list = optype =>
            {
                // gettksql hands back an SQL string filtered on this order, today's dates, status
                // -1 and the given optype.
                string sql = (string)Web.Json("Page_Base/OrderRefundList/OrderRefundList_h.ashx?op=gettksql&param="
                    + Q("{\"STATUS\":\"-1\",\"DHDBH\":\"500104\",\"OPTYPE\":\"" + optype + "\",\"DHRQ_S\":\"" + today + "\",\"DHRQ_E\":\"" + today + "\"}"))["BackObject"];
                // The SQL is escaped twice, so after the form is decoded it still arrives escaped
                // once, as the grid sends it.
                return Post("controls/DynamicReport_order/Report.ashx", "op=Query&page=1&rows=20&sort=JLBH&order=desc&sumColumn=THZE&sql=" + Q(Q(sql)));
            };
            var all = list("chaxun");
            // chaxun lists both returns, and the THZE footer is 30 + 40 = 70. With JLBH sorted
            // descending, Rows[1] is the older, approved return.
            Assert.Equal("2", (string)all["Total"]);
            Assert.Equal("70", (string)all["Footer"][0]["THZE"]);
            Assert.Equal("已同意退货", (string)all["Rows"][1]["TH_STATUS_CN"]);
            var toApprove = list("sh");
            // sh lists only the return still waiting for approval, the 40 trousers.
            Assert.Equal("1", (string)toApprove["Total"]);
            Assert.Equal(40m, (decimal)toApprove["Rows"][0]["XSJE"]);
        }

        [Fact]
        public void ApprovingAReturnSetsItsRefundAndStatus()
        {
            Order(500105, 101);
            string th = ApplyFor(500105, 2, 1);
            var shown = Step("getthOrder", th)["BackObject"];
            Assert.Equal("未审核", (string)shown["refundbaseinfo"]["STATUSMC"]);
            // The shown return carries its status name and 3 payment lines.
            Assert.Equal(3, ((JArray)shown["paymentinfo"]["dt_fkfs"]).Count);
            Approve(th, -95);
            // Approval sets STATUS 1, stores the note as SCBZ and sets YHSTATUS 9.
            Assert.Equal(new object[] { 1m, "同意", 9m }, Row("select STATUS, SCBZ, YHSTATUS from B2C_DHD where JLBH = :NO", th).ItemArray);
            Assert.Equal(-95m, Row("select FKJE from B2C_DHDFKFS where JLBH = :NO and FKFS = 101", th)["FKJE"]);
            Assert.Equal(0, Db.Table("select 1 from B2C_DHDFKFS where JLBH = :NO and FKFS = 3", new { NO = th }).Rows.Count);
            // The step-1 status row records the signed-in admin as the operator.
            Assert.Equal("系统管理员", Row("select CZRMC from B2C_DHDZT where JLBH = :NO and STEP = 1", th)["CZRMC"]);
        }

        [Fact]
        public void RejectingOrTerminatingAReturnGivesItsGoodsBack()
        {
            Order(500106, 101);
            string rejected = ApplyFor(500106, 1, 0);
            Assert.Equal(0, (int)Step("cancel", rejected, "&scbz=" + Q("不符合条件"))["SuccFlag"]);
            Assert.Equal(new object[] { 10m, "不符合条件" }, Row("select STATUS, SCBZ from B2C_DHD where JLBH = :NO", rejected).ItemArray);
            // Rejecting sets the return to STATUS 10 and gives the shirt back, so the original
            // line's THSL returns to 0.
            Assert.Equal(0m, Row("select THSL from B2C_DHDITEM where JLBH = :NO and INX = 1", 500106)["THSL"]);
            Order(500111, 101);
            // The original order gets a different channel code, and rejection still succeeds for
            // it.
            Db.Exec("update B2C_DHD set CHANNEL_CODE = 100002 where JLBH = 500111");
            string till = ApplyFor(500111, 1, 0);
            Assert.Equal(0, (int)Step("cancel", till, "&scbz=" + Q("不符合条件"))["SuccFlag"]);
            Assert.Equal(10m, Row("select STATUS from B2C_DHD where JLBH = :NO", till)["STATUS"]);
            // a delivery-platform return without a note is refused on the platform, once
            Order(500112, 101);
            string platform = ApplyFor(500112, 1, 0);
            // Only the return gets the platform channel and its channel order number. The second
            // cancel's message names that number.
            Db.Exec("update B2C_DHD set CHANNEL_CODE = 200006, CHANNEL_JLBH = 'MT500112' where JLBH = :NO", new { NO = platform });
            Assert.Equal(0, (int)Step("cancel", platform, "&scbz=no")["SuccFlag"]);
            Assert.Equal("餐道退款已处理:MT500112", (string)Step("cancel", platform, "&scbz=no")["ErrorMsg"]);

            // The rejected shirt is returnable again, so a return of 2 shirts and the trousers is
            // filed, approved for -100 and then terminated with zz.
            string terminated = Approve(ApplyFor(500106, 2, 1), -100);
            Assert.Equal(0, (int)Step("zz", terminated)["SuccFlag"]);
            Assert.Equal(10m, Row("select STATUS from B2C_DHDZT where JLBH = :NO and STEP = 10", terminated)["STATUS"]);
            Assert.Equal(10m, Row("select STATUS from B2C_DHD where JLBH = :NO", terminated)["STATUS"]);
            // Termination writes a step-10 row, sets the return to 10, puts the original back to
            // FKQK 1 and STATUS 4, and clears every returned quantity.
            Assert.Equal(new object[] { 1m, 4m }, Row("select FKQK, STATUS from B2C_DHD where JLBH = :NO", 500106).ItemArray);
            Assert.Equal(0m, Row("select sum(THSL) THSL from B2C_DHDITEM where JLBH = :NO", 500106)["THSL"]);
        }

        [Fact]
        public void ConfirmingReceiptThenRefundFinishesTheReturn()
        {
            Order(500107, 101);
            string th = Approve(ApplyFor(500107, 1, 1), -70);
            // Confirming receipt stores the two freight figures as sent (5, 3), stores psje
            // negated (-2) and sets STATUS 4.
            Assert.Equal(0, (int)Step("sure", th, "&sSCCDYF=5&sGKCDYF=3&psje=2")["SuccFlag"]);
            Assert.Equal(new object[] { 4m, -2m, 5m, 3m }, Row("select STATUS, PSJE, SCCDYF, GKCDYF from B2C_DHD where JLBH = :NO", th).ItemArray);

            Assert.Equal(0, (int)Step("tksure", th, "&tkbz=" + Q("已退款"))["SuccFlag"]);
            // Confirming the refund sets STATUS 9, FKQK 1, both posting flags and the refund note.
            Assert.Equal(new object[] { 9m, 1m, 1m, 1m, "已退款" }, Row("select STATUS, FKQK, YHJZBJ, JZBJ, TKBZ from B2C_DHD where JLBH = :NO", th).ItemArray);
            Assert.Equal(11m, Row("select YHSTATUS from B2C_DHD where JLBH = :NO", 500107)["YHSTATUS"]);
            // The refund also writes sales rows totalling -2 items and a method-101 receipt of
            // -70.
            Assert.Equal(-2m, Row("select sum(XSSL) XSSL from B2C_SKTXSJLC where JLBH = :NO", th)["XSSL"]);
            Assert.Equal(-70m, Row("select SKJE from B2C_SKTXSJLM where JLBH = :NO and ERPSKFS = 101", th)["SKJE"]);
        }

        [Fact]
        public void WeChatRefundWaitsForTheGatewayToRefund()
        {
            Order(500108, 57);
            string th = ApplyFor(500108, 1, 1);
            Assert.Equal(0, (int)Step("ok", th, "&scbz=ok&fkfsdt=" + Q("[{\"FKFS\":\"57\",\"NAME\":\"微信支付\",\"FKJE\":\"-70\"}]"))["SuccFlag"]);
            Step("sure", th, "&sSCCDYF=0&sGKCDYF=0&psje=0");

            // While the WeChat record for the batch is not marked paid, the refund is refused and
            // the return stays at STATUS 4.
            var refused = Step("tksure", th, "&tkbz=x");
            Assert.Equal("微信退款:原交易未支付", (string)refused["ErrorMsg"]);
            Assert.Equal(4m, Row("select STATUS from B2C_DHD where JLBH = :NO", th)["STATUS"]);

            // Registers a test payment under the batch that Order wrote for this order.
            PayLib.SetTestPayment("WX500108", 11000, true);
            string msg = "";
            // The business layer is called directly with the return and original numbers. msg
            // carries the failure reason into the assertion.
            Assert.True(new AOrderBLL().Set_ThdTuiKuanQueRen(th, "500108", "1", "系统管理员", "已退款", "", ref msg), msg);
            // The refund is recorded as a -70 method-57 transaction under the return's number.
            Assert.Equal(-70m, Row("select XFJE from B2C_XYKJL where ZFDBH = :NO and YHID = 57", th)["XFJE"]);
            Assert.Equal(new object[] { 9m, 1m }, Row("select STATUS, YHJZBJ from B2C_DHD where JLBH = :NO", th).ItemArray);
        }

        [Fact]
        public void StepsRefuseAReturnInTheWrongStatus()
        {
            Order(500109, 101);
            string th = ApplyFor(500109, 1, 0);
            // Before approval, neither confirming receipt nor confirming refund is allowed.
            Assert.Equal("订单类型或状态错误", (string)Step("sure", th, "&sSCCDYF=0&sGKCDYF=0&psje=0")["ErrorMsg"]);
            Assert.Equal("订单类型或状态错误", (string)Step("tksure", th, "&tkbz=x")["ErrorMsg"]);
            Approve(th, -30);
            // Once approved, approving again is refused.
            Assert.Equal("订单类型或状态错误", (string)Step("ok", th, "&scbz=x&fkfsdt=%5B%5D")["ErrorMsg"]);
            Step("sure", th, "&sSCCDYF=0&sGKCDYF=0&psje=0");
            // After receipt is confirmed, rejection is refused with a separate message.
            Assert.Equal("订单类型或状态错误1", (string)Step("cancel", th, "&scbz=x")["ErrorMsg"]);
            // Once the original order has STATUS 3, terminating the return is refused.
            Db.Exec("update B2C_DHD set STATUS = 3 where JLBH = 500109");
            Assert.Equal("此类型退单不能终止退货(取消或终止的退单)", (string)Step("zz", th)["ErrorMsg"]);
            // An empty return number is reported as not found, and the refused steps leave the
            // return at STATUS 4.
            Assert.Equal("不存在该订单信息", (string)Step("zz", "")["ErrorMsg"]);
            Assert.Equal(4m, Row("select STATUS from B2C_DHD where JLBH = :NO", th)["STATUS"]);
        }

        [Fact]
        public void ProofImagesOfAReturnReplaceTheEarlierOnes()
        {
            Order(500110, 101);
            string th = ApplyFor(500110, 1, 0);
            Assert.Equal(0, (int)Step("uploadtp", th, "&files=" + Q("[{\"FILEPATH\":\"/upload/th/a.jpg\"},{\"FILEPATH\":\"/upload/th/b.jpg\"}]"))["SuccFlag"]);
            Assert.Equal(2, ((JArray)Step("showtp", th)["BackObject"]).Count);
            // A second upload replaces the earlier two images, so only its single path is shown.
            Step("uploadtp", th, "&files=" + Q("[{\"FILEPATH\":\"/upload/th/c.jpg\"}]"));
            var shown = (JArray)Step("showtp", th)["BackObject"];
            Assert.Equal("/upload/th/c.jpg", (string)Assert.Single(shown)["THPZPATH"]);
        }
    }
}
