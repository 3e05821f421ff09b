/*
 * Runs the shop-front, till and voucher-terminal jobs against the test database and checks both
 * their JSON answers and the rows they leave. A static field initializer seeds the shared
 * catalogue: two voucher products stocked at stores '1' and '88', three promotions, a merchant
 * with two sites, store 880001 and three members. Each test adds its own rows through Db.Exec,
 * runs one job by name through Job with string arguments, and reads single values back with Cell.
 * The asserts therefore compare text such as "1" or "880001:3" rather than typed values.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>The example jobs of the shop front end, the till and the voucher terminal (rows 880000-889999).</summary>
    public partial class ExampleJobsTests
    {
        /// <summary>
        /// The whole seed is one multi-statement call made while the class's static fields are
        /// initialized; the bool only records that it wrote rows. Values the tests lean on:
        /// promotion 880001 prices product 880001 at 15, group buy 880002 is tied to site 1 through
        /// B2C_CXDFD, and flash sale 880003 has XSSL 20, equal to its TOTALNUM.
        /// </summary>
        private static readonly bool FrontRows = Db.Exec(@"insert into SPXX (SP_ID, SHDM, ZCSP, NAME, WLDW) values (880001, '01', 1, '兑换苹果券', '880001'), (880002, '01', 1, '兑换大米券', '880001');
                insert into SPKSM (KSMSP_ID) values (880001), (880002);
                insert into SPXSM (XSMSP_ID, NAME, JMSP_ID, SPCODE, HSMSP_ID, STATUS, TJ, TJBJ, XJ, DBSPBJ, KSMSP_ID, TPJLBH, TPINX) values
                  (880001, '兑换苹果券', 880011, 'Q880001', 880001, 0, 18, 0, 20, 1, 880001, 880001, 1), (880002, '兑换大米券', 880012, 'Q880002', 880002, 0, 28, 1, 30, 1, 880002, 880001, 1);
                insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL, SXBJ) values (880001, '1', 880001, 2, 25, 100, 1), (880002, '1', 880002, 2, 35, 100, 1),
                  (880001, '88', 880001, 2, 25, 100, 1), (880002, '88', 880002, 2, 35, 100, 1);
                insert into B2C_SPXSM (XSMSP_ID, FDBH, SHDM, DEPTID, NAME, WLDW, LSDJ, TJ, XJ, THBJ) values (880001, '1', '01', 2, '兑换苹果券', '880001', 25, 18, 20, 0), (880002, '1', '01', 2, '兑换大米券', '880001', 35, 28, 30, 1);
                insert into SPXSM_DM (XSMSP_ID, TYPE, ""KEY"") values (880001, 0, 'Q880001'), (880002, 0, 'Q880002');
                insert into B2C_SPTP (JLBH, INX, PATH, TPGG) values (880001, 1, '/p/880001.jpg', '100');
                insert into B2C_WLDW (CODE, NAME) values ('880001', '兑换商户');
                insert into B2C_WLDWSITE (CODE, INX, NAME, ADDRESS) values ('880001', 1, '兑换一店', '路1号'), ('880001', 2, '兑换二店', '路2号');
                insert into B2C_CXD (JLBH, TITLE, CXFS, STATUS, KSRQ, JSRQ, TOTALNUM, EACHNUM, WXYDBJ) values
                  (880001, '苹果券限时价', 8, 2, sysdate - interval 1 day, sysdate + interval 10 day, 100, 5, 1), (880002, '苹果券团购', 16, 2, sysdate - interval 1 day, sysdate + interval 10 day, 50, 2, 0),
                  (880003, '大米券抢购', 10, 2, sysdate - interval 1 day, sysdate + interval 10 day, 20, 1, 0);
                insert into B2C_CXDSP (JLBH, XSMSP_ID, NEWLSDJ, XSSL) values (880001, 880001, 15, 0), (880002, 880001, 12, 3), (880003, 880002, 22, 20);
                insert into B2C_CXDFD (JLBH, XSMSP_ID, WLDWINX) values (880002, 880001, 1);
                insert into B2C_MDDY (MDID, ERPMDID, SHDM, MDMC, XSBJ, LAT, LNG, ZZSKTNO, YYSJ1, YYSJ2) values (880001, '88', '01', '兑换店', 1, '39.9', '116.4', '088', '全天 00:00-23:59', '全天 00:00-23:59');
                insert into B2C_HYXX (ID, MPHONE, NAME, STATUS, CRMHYID, CRMHYK_NO, VIPTYPE, ZCBJ) values (880001, '13988000001', '会员丁', 1, 880001, 'K880001', '1', 1),
                  (880002, '13988000002', '会员戊', 1, 880002, 'K880002', '1', 1), (880003, '13988000003', '会员己', 1, 880003, 'K880003', '1', 1)") > 0;

        [Fact]
        public void CartEditMergesTheGuestCartEditsAndDeletesLines()
        {
            // Merges guest cart 880901 into member 880001's cart at store '1' and applies both
            // line strings; the asserts expect the guest cart gone, only product 880001 left at
            // quantity 3, and one line in SPSL.
            var r = Job("cart-edit", "880001", "880901", "1", "0", "100", "880001:2:880011:3", "880002:1:880012:0");
            Assert.Equal("0", Cell("select count(1) from B2C_CART where ID = 880901"));
            // group_concat folds every cart line into one product:quantity string, so "880001:3"
            // also proves that product 880002 was removed.
            Assert.Equal("880001:3", Cell("select group_concat(SP_ID || ':' || round(XSSL)) from B2C_CART where ID = 880001 and FDBH = '1'"));
            Assert.Equal(1, (int)r["result"]["count"][0]["SPSL"]);
            // Sent alone with a zero in its second field, 880002 is refused with the
            // wrong-quantity message.
            Assert.Equal("商品数量不正确", (string)Job("cart-edit", "880001", "880901", "1", "0", "100", "880002:0")["msg"]);
        }

        [Fact]
        public void MemberCentreChangesThePasswordBindsGivesPointsAndCountsGroupBuyLines()
        {
            // Sets an encrypted current password for 880002, two addresses with INX 0 as default,
            // a group taking VIPTYPE '1' plus member 880005 by ID, and a 50-point promotion for
            // that group. 880004 qualifies by type; 880005 only through its own group row, since
            // its VIPTYPE is null.
            Db.Exec(@"update B2C_HYXX set PWD = pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('old880002', 1) where ID = 880002;
                insert into B2C_USERADDRESS (HYID, INX, SHRMC, SHRADDRESS, MRSHRBJ) values (880002, 0, '戊', '路1号', 1), (880002, 1, '戊', '路2号', 0);
                insert into B2C_HYGROUP (JLBH, STATUS) values (880001, 2); insert into B2C_HYGROUPITEM (JLBH, VIPTYPE) values (880001, '1');
                insert into B2C_HYJFCXD (JLBH, HYGROUPID, KSRQ, JSRQ, STATUS, CXLX) values (880001, 880001, sysdate - interval 1 day, sysdate + interval 1 day, 2, 1);
                insert into B2C_HYJFCXDITEM (JLBH, YHQID, JE) values (880001, -1, 50);
                insert into B2C_HYXX (ID, MPHONE, NAME, STATUS, CRMHYID, CRMHYK_NO, VIPTYPE, ZCBJ) values (880004, '13988000004', '会员辛', 1, 880004, 'K880004', '1', 1), (880005, '13988000005', '会员壬', 1, 880005, 'K880005', null, null);
                insert into B2C_HYGROUPITEM (JLBH, HYID) values (880001, 880005)");
            // A group-buy order (DDLY 1, TGJLBH 880002) with an extra line of product 880002; the
            // tgCnt assert below expects 2.
            Order(880111, 880002, "4", "1", "1", 880001, 2, 24, "update B2C_DHD set DDLY = 1, TGJLBH = 880002 where JLBH = :J; insert into B2C_DHDITEM (JLBH, INX, SUBINX, SP_ID, SPSL, XSJE) values (:J, 1, 0, 880002, 1, 22)");
            // A wrong current password gives pwd false, so the next call still changes old880002.
            Assert.False((bool)Job("member-centre", "13988000002", "K880002", "wrong", "new880002", "qq-880002", "1", "100")["result"]["pwd"]);
            var r = Job("member-centre", "13988000002", "K880002", "old880002", "new880002", "qq-880002", "1", "100")["result"];
            Assert.True((bool)r["pwd"]);
            Assert.Equal(2, (int)r["tgCnt"]);
            Assert.Equal(Cell("select count(1) from B2C_DEFINE where TYPE = 100 and XSBJ = 1"), ((JArray)r["statusCnt"]).Count.ToString());
            Assert.Contains(r["statusCnt"], s => (int)s["CNT"] == 0);
            Assert.Equal("1", Cell("select count(1) from B2C_HYXX where ID = 880002 and PWD = pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('new880002', 1) and PWDRQ is not null"));
            Assert.Equal("1", Cell("select count(1) from B2C_OTHERLOG where OPENID = 'qq-880002'"));
            // Each of the three members must get one 50-point entry from promotion 880001: 880002
            // here, 880004 by type, 880005 by its group row.
            Assert.Equal("50", Cell("select round(JE) from B2C_HYJFBDD where HYID = 880002 and YDJH = 880001"));
            Job("member-centre", "13988000004", "K880004", "", "", "qq-880004", "0", "100");
            Assert.Equal("50", Cell("select round(JE) from B2C_HYJFBDD where HYID = 880004 and YDJH = 880001"));
            Job("member-centre", "13988000005", "K880005", "", "", "qq-880005", "0", "100");
            Assert.Equal("50", Cell("select round(JE) from B2C_HYJFBDD where HYID = 880005 and YDJH = 880001"));
            // After the run with "1" as sixth argument, address INX 1 is the default where the
            // setup had INX 0.
            Assert.Equal("1", Cell("select INX from B2C_USERADDRESS where HYID = 880002 and MRSHRBJ = 1"));
        }

        [Fact]
        public void SmsRecordsResendAStoredTextAndSendTheDueOnes()
        {
            // Two rows for one phone: 880011, a minute old with STATUS 0, and 880012, a day old
            // with STATUS 1.
            Db.Exec(@"insert into B2C_NOTELOG (JLBH, PHONE, FSSJ, STATUS, BZ, MBJLBH, NR, CSCS) values
                (880011, '13988000011', sysdate - interval 1 minute, 0, '', 2, '取货通知880011', 3), (880012, '13988000011', sysdate - interval 1 day, 1, '', 3, '到店通知880012', 3)");
            // Resends 880012 and 889999; the second has no log row, so its entry reports not
            // found.
            var r = Job("sms-records", "13988000011", "880012", "889999");
            Assert.Equal("未找到短信记录", (string)r["result"]["resent"][1]["nm"]);
            Assert.Equal("1", Cell("select STATUS from B2C_NOTELOG where JLBH = 880011"));
            // The resend is a new row with MBJLBH 0 and STATUS 1 that keeps the stored text; with
            // the two seeded rows, records reaches 3.
            Assert.Equal("1", Cell("select count(1) from B2C_NOTELOG where PHONE = '13988000011' and MBJLBH = 0 and NR = '到店通知880012' and STATUS = 1"));
            Assert.Equal(3, (int)r["result"]["records"]);
        }

        [Fact]
        public void ProductPagesShowTheirPromotionsAndSites()
        {
            // Expects three pages: 880001 with price 15, the group buy and site 1; then the flash
            // sale of 880002 shown as sold out, since XSSL has reached TOTALNUM; and for "abc" an
            // empty code.
            var pages = Job("product-page", "880001", "Q88000", "", "880001:880002", "880002:880003", "abc")["result"]["pages"];
            Assert.Equal("880001", (string)pages[0]["id"]);
            Assert.Equal("15", (string)pages[0]["bj"]["NEWJG"]);
            Assert.Equal("苹果券团购", (string)pages[0]["tg"][0]["CXNAME"]);
            Assert.Equal("兑换一店", (string)pages[0]["fd"][0]["FDNAME"]);
            Assert.Equal("已抢完", (string)pages[1]["qg"][0]["CXJG"]);
            Assert.Equal("", (string)pages[2]["code"]);
        }

        [Fact]
        public void TillCheckoutMakesTheTemporaryOrderAndPaysTheOrderByValueCard()
        {
            // 880004 is of merchant 88, in the tests' CsShList: its POS full reduction splits the line
            Db.Exec(@"insert into SPXX (SP_ID, SHDM, ZCSP, NAME) values (880004, '88', 1, '专柜茶');
                insert into SPXSM (XSMSP_ID, NAME, HSMSP_ID, STATUS) values (880004, '专柜茶', 880004, 0);
                insert into SPXSMKC (XSMSP_ID, FDBH, HSMSP_ID, DEPTID, LSDJ, B2CKMSL, SXBJ) values (880004, '88', 880004, 2, 10, 100, 1);
                insert into B2C_CART (ID, FDBH, SP_ID, DDLY, SELBJ, XSSL, LSDJ, DJSJ) values (880003, '88', 880001, 0, 1, 4, 25, sysdate), (880003, '88', 880002, 0, 1, 1, 35, sysdate),
                  (880003, '88', 880004, 0, 1, 3, 10, sysdate)");
            // Order 880121 of member 880003 is moved to store '88', the store passed to the job.
            Order(880121, 880003, "0", "0", "1", 880001, 4, 100, "update B2C_DHD set FDBH = '88' where JLBH = :J");
            // The cart holds three selected lines at store '88'; the expected HTZKJE total of 16
            // is 10 + 6, the fourth fields of the two ERP01 strings.
            var r = Job("till-checkout", "880003", "0", "880121", "88", "P880121", "ERP01:0::10:4", "ERP01:2::6:3", "POS02::880004:1:2")["result"];
            Assert.True((bool)r["paid"]);
            Assert.Equal("88", (string)r["fdbh"]);
            Assert.Equal("1|1", Cell("select STATUS || '|' || FKQK from B2C_DHD where JLBH = 880121"));
            Assert.Equal("16", Cell("select round(sum(HTZKJE)) from B2C_TMPDHDITEM2 where JLBH = :T", new { T = (string)r["tmp"] }));
            // The three units of 880004 end as two temporary rows whose ZKJE sums to 6.
            Assert.Equal("2|6", Cell("select count(1) || '|' || round(sum(ZKJE)) from B2C_TMPDHDITEM2 where JLBH = :T and SP_ID = 880004", new { T = (string)r["tmp"] }));
            // Member 880002 has no selected cart lines, so checkout stops with the empty-selection
            // message.
            Assert.Equal("购物车中没有选中的商品", (string)Job("till-checkout", "880002", "0", "880121", "88", "P880121")["msg"]);
        }

        [Fact]
        public void VoucherTerminalVerifiesCodesAndHandsOverPickupOrders()
        {
            // A terminal operator with password pw880001, department 2, device 1 and site 1 of
            // merchant 880001, plus two codes of order 880131: one unused (STATUS 0) and one
            // already used (STATUS 1).
            Db.Exec(@"insert into B2C_CZY (RYID, NAME, LOGNAME, PASSWORD) values (880001, '验证员丁', 'yz880001', pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('pw880001', 1));
                insert into B2C_CZYBM (RYID, DEPTID) values (880001, 2); insert into B2C_CZYSBQX (RYID, SBID) values (880001, 1);
                insert into B2C_CZYWLDWFD (RYID, WLDWCODE, INX) values (880001, '880001', 1);
                insert into B2C_TUANVERIFY (ID, VERIFY, KSRQ, JSRQ, DHDBH, WLDW, WLDWINX, STATUS) values
                  (880001, pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('880000000001', 1), sysdate - interval 1 day, sysdate + interval 1 day, 880131, '880001', 1, 0),
                  (880002, pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('880000000002', 1), sysdate - interval 1 day, sysdate + interval 1 day, 880131, '880001', 1, 1)");
            Order(880131, 880001, "4", "1", "1", 880001, 2, 24, "update B2C_DHD set DDLY = 1, TGJLBH = 880002 where JLBH = :J");
            Order(880132, 880001, "2", "1", "1", 880001, 1, 25, "update B2C_DHD set PSFS = 3, SHRMPHONE = '13988000032' where JLBH = :J; update B2C_DHDITEM set YZM = '880132' where JLBH = :J");
            // Logs in, sets password pw2, verifies both codes and hands over pickup 880132 with
            // the code on its line.
            var r = Job("terminal", "yz880001", "pw880001", "pw2", "880000000001", "880000000002", "880132:880132")["result"];
            Assert.Equal(0, (int)r["verified"][0]["SuccFlag"]);
            Assert.Equal("此验证码已使用！", (string)r["verified"][1]["ErrorMsg"]);
            Assert.True((bool)r["pickups"][0]["ok"]);
            // Only the successful code writes a redemption record, so one row is expected for
            // 880131.
            Assert.Equal("1", Cell("select count(1) from B2C_TGQYZJL where DHDBH = 880131"));
            Assert.Equal("1", Cell("select count(1) from B2C_DHDZT where JLBH = 880132 and STEP = 5"));
            Assert.Equal("1", Cell("select count(1) from B2C_NOTELOG where PHONE = '13988000032' and NR = '订单880132已取货'"));
            // pw880001 is refused afterwards, as the first run replaced it with pw2.
            Assert.Equal("用户名或密码错误", (string)Job("terminal", "yz880001", "pw880001", "pw3")["msg"]);
        }
    }
}
