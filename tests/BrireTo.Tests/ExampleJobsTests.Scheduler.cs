/*
 * Runs the scheduler's job entries by name through Job and checks the rows each one changes, on
 * rows 860000-869999. A static initializer registers API steps 61 to 66 for the CRM, ERP and till
 * pushes. TillOrder makes a paid till-channel order with a carrier and waybill. Pushed queues an
 * unsent CRM2JSON record for one step and marks the order's earlier steps done. Sent reads the
 * queue status and the step flag together, so a push test passes only when both the record and its
 * step row were updated.
 */
using System.Linq;
using Xunit;

namespace BrireTo.Tests
{
    /// <summary>The scheduler's other entries (AutoServiceBLL), through Program.Run; rows 860000-869999 (collection
    /// ExampleJobs, given on the other part of the class).</summary>
    public partial class ExampleJobsTests
    {
        // The API steps of the pushes: 62 and 63 wait for the step before them.
        private static readonly int _apiSteps = Db.Exec(@"insert into CUSTOMAPISTEPSCONFIG (APINAME, STEPS, PRESTEPS) values
            ('BFPLAT.CRM.VIP.SAVERSALEBILLARTICLES', '61', null), ('BFPLAT.CRM.VIP.PRECHECKOUTBILL', '62', '61'),
            ('BFPLAT.CRM.VIP.CONFIRMCHECKOUTBILL', '63', '62'), ('BFPLAT.CRM.VIP.CALCRSALEBILLCENT', '64', null),
            ('BFPLAT.ERP.SAVE.XSJL.GET', '65', null), ('BFPLAT.POS.SAVE.ORDER', '66', null)");

        /// <summary>A paid order of the till channel (100002) with carrier psgs and waybill psdjh.</summary>
        private static void TillOrder(int jlbh, string status, int psgs, string psdjh)
        {
            // Every till order is for member 850001, with one unit of product 850001 totalling 5.
            Order(jlbh, 850001, status, "1", "1", 850001, 1, 5);
            // PSGS and PSGSSJ both take the carrier through the single :P bind; CHANNEL_CODE
            // 100002 marks the till channel.
            Db.Exec("update B2C_DHD set CHANNEL_CODE = 100002, JZBJ = 0, PSGS = :P, PSGSSJ = :P, PSDJH = :D where JLBH = :J", new { J = jlbh, P = psgs, D = psdjh });
        }

        /// <summary>A queued sales record of order jlbh for API step steps, and the order's earlier steps done.</summary>
        private static void Pushed(int jlbh, string steps, params string[] done)
        {
            // The content's goods line of 12.5 is what the points test expects to become 12.
            Db.Exec("insert into CRM2JSON (STEPS, SKTNO, JLBH, CONTENT, STATUS) values (:S, '001', :J, :C, 0)",
                new { S = steps, J = jlbh, C = "{\"jlbh\":" + jlbh + ",\"fdbh\":\"1\",\"sktno\":\"001\",\"goodsList\":[{\"xsje\":12.5}]}" });
            // Each finished step is a B2C_DHDZT row with FLAG 1; steps 62 and 63 need the row of
            // the step before.
            foreach (string step in done)
                Db.Exec("insert into B2C_DHDZT (JLBH, STEP, STATUS, FLAG, CZRQ) values (:J, :S, 0, 1, sysdate)", new { J = jlbh, S = step });
        }

        private static string Sent(int jlbh, string steps)
        {
            // The join needs both the queue row and the step row for the same order and step;
            // "1|1" means the record was sent and its step flagged.
            return Cell("select J.STATUS || '|' || Z.FLAG from CRM2JSON J, B2C_DHDZT Z where J.JLBH = :J and J.STEPS = :S and Z.JLBH = J.JLBH and Z.STEP = J.STEPS",
                new { J = jlbh, S = steps });
        }

        [Fact]
        public void PickupOrdersAreApprovedWithATextAndVerifiedOnesReceived()
        {
            // A pending pickup order with a phone, and a status 8 pickup; the job approves and
            // texts the first and moves the second to STATUS 4.
            Order(860401, 850001, "0", "1", "1", 850001, 1, 5, "update B2C_DHD set PSFS = 3, SHRMPHONE = '13986000401' where JLBH = :J");
            Order(860402, 850001, "8", "1", "1", 850001, 1, 5, "update B2C_DHD set PSFS = 3 where JLBH = :J");
            Assert.True((bool)Job("dgzt")["result"]);
            Assert.Equal("1", Cell("select STATUS from B2C_DHD where JLBH = 860401"));
            Assert.StartsWith("您的订单860401已审核通过", Cell("select NR from B2C_NOTELOG where PHONE = '13986000401'"));
            Assert.Equal("4", Cell("select STATUS from B2C_DHD where JLBH = 860402"));
        }

        [Fact]
        public void UnfinishedTillOrdersOfTheKnownCarriersAreCancelled()
        {
            // Carrier 200006 is cancelled and 12345 is not, so only 860203 reaches STATUS 11.
            TillOrder(860203, "0", 200006, "");
            TillOrder(860204, "0", 12345, "");
            Assert.True((bool)Job("xcx-cancel")["result"]);
            Assert.Equal("11", Cell("select STATUS from B2C_DHD where JLBH = 860203"));
            Assert.Equal("0", Cell("select STATUS from B2C_DHD where JLBH = 860204"));
        }

        [Fact]
        public void PaidOrdersGetTheirSalesRecord()
        {
            // A paid order of two units for 10; the job sets JZBJ 1 and writes a sales record at
            // till 001 with line total 10.00.
            Order(860501, 850001, "1", "1", "1", 850001, 2, 10);
            Assert.True((bool)Job("make-xsjl")["result"]);
            Assert.Equal("1|001|10.00", Cell("select D.JZBJ || '|' || X.SKTNO || '|' || C.XSJE from B2C_DHD D, B2C_SKTXSJL X, B2C_SKTXSJLC C where D.JLBH = 860501 and X.JLBH = D.JLBH and C.JLBH = D.JLBH"));
        }

        [Fact]
        public void DeliveryPlatformOrdersGoToTheTillSystemAndGetTheirSalesRecord()
        {
            // A channel 200006 order is saved to the till system as step 31 and then gets its
            // sales record.
            Order(860301, 850001, "1", "1", "1", 850001, 1, 5, "update B2C_DHD set CHANNEL_CODE = 200006 where JLBH = :J");
            Assert.True((bool)Job("candao-pos")["result"]);
            Assert.Equal("1|POS保存成功:860301", Cell("select FLAG || '|' || BZ from B2C_DHDZT where JLBH = 860301 and STEP = 31 and APINAME = 'BFPLAT.POS.SAVE.ORDER'"));
            Assert.Equal("1", Cell("select count(1) from B2C_SKTXSJL where JLBH = 860301"));
            // saved by the till, but no sales record without lines: not sent again
            Order(860302, 850001, "1", "1", "1", 850001, 1, 5, "update B2C_DHD set CHANNEL_CODE = 200006 where JLBH = :J; delete from B2C_DHDITEM where JLBH = :J");
            // After two more runs, the single step-31 row of 860302 shows that a line-less order
            // is not saved again.
            Job("candao-pos");
            Job("candao-pos");
            Assert.Equal("1|1|POS保存成功:860302", Cell("select group_concat(STATUS || '|' || FLAG || '|' || BZ separator ';') from B2C_DHDZT where JLBH = 860302 and STEP = 31"));
        }

        [Fact]
        public void QueuedSalesRecordsBecomeReceiptsOfTheTillSystem()
        {
            Pushed(860701, "66");
            Assert.True((bool)Job("pos-xsjl")["result"]);
            Assert.Equal("1|1", Sent(860701, "66"));
            // The step-66 row keeps 66 in its STATUS.
            Assert.Equal("66", Cell("select STATUS from B2C_DHDZT where JLBH = 860701 and STEP = 66"));
        }

        [Fact]
        public void TillChannelOrderStatusesArePushedToTheTillSystem()
        {
            // A status 1 till order without a carrier; the push is logged as step -100.
            TillOrder(860201, "1", 0, "");
            Assert.True((bool)Job("pos-status")["result"]);
            Assert.Equal("1|1", Cell("select STATUS || '|' || FLAG from B2C_DHDZT where JLBH = 860201 and STEP = -100 and APINAME = 'BFPLAT.POS.SAVE.ORDERSTATUS'"));
        }

        [Fact]
        public void CloudPrintJobsAreSentToTheirPrinter()
        {
            // Two jobs for one printer: the one with text prints (STATUS 1), the empty one fails
            // (STATUS 2).
            Db.Exec(@"insert into DEFCLOUDPRINT (MACHINE_CODE, CLIENT_ID, YXBJ, DEPTID) values ('P860001', 'C860001', 1, 2);
                insert into CLOUDPRINT (TERMINALID, ORDER_ID, CONTENT, DEPTID, STATUS) values ('P860001', '860001', '小票860001', 2, 0), ('P860001', '860002', '', 2, 0)");
            Assert.True((bool)Job("cloud-print")["result"]);
            Assert.Equal("1", Cell("select STATUS from CLOUDPRINT where ORDER_ID = '860001'"));
            Assert.Equal("2", Cell("select STATUS from CLOUDPRINT where ORDER_ID = '860002'"));
        }

        [Fact]
        public void YiLianPrintersGetAnAccessToken()
        {
            Db.Exec("insert into DEFCLOUDPRINT (MACHINE_CODE, CLIENT_ID, YXBJ, DEPTID) values ('P860003', 'C860003', 1, 2)");
            Assert.True((bool)Job("yilian-token")["result"]);
            Assert.Matches("^[0-9a-f]{32}$", Cell("select ACCESSTOKEN from DEFCLOUDPRINT where MACHINE_CODE = 'P860003'"));
        }

        [Fact]
        public void YiLianPrintJobsNeedTheTokenThePlatformGave()
        {
            // With a made-up token the job fails (STATUS 2); after resetting it and fetching a
            // token, the same job prints.
            Db.Exec(@"insert into DEFCLOUDPRINT (MACHINE_CODE, CLIENT_ID, YXBJ, DEPTID, ACCESSTOKEN) values ('P860004', 'C860004', 1, 2, 'made-up');
                insert into CLOUDPRINT (TERMINALID, ORDER_ID, CONTENT, DEPTID, STATUS) values ('P860004', '860004', '小票860004', 2, 0)");
            Job("yilian-print");
            Assert.Equal("2", Cell("select STATUS from CLOUDPRINT where ORDER_ID = '860004'"));
            Db.Exec("update CLOUDPRINT set STATUS = 0 where ORDER_ID = '860004'");
            Job("yilian-token");
            Assert.True((bool)Job("yilian-print")["result"]);
            Assert.Equal("1", Cell("select STATUS from CLOUDPRINT where ORDER_ID = '860004'"));
        }

        [Fact]
        public void QueuedSalesRecordsGoToTheErp()
        {
            Pushed(860702, "65");
            Assert.True((bool)Job("erp-xsjl")["result"]);
            Assert.Equal("1|1", Sent(860702, "65"));
        }

        [Fact]
        public void DingDingMessagesWithoutReceiversFail()
        {
            // Only the message with a receiver list is sent; both with a null USERLIST fail,
            // including one of company 8601.
            Db.Exec(@"insert into DINGDINGMESSAGE (COMPANY_CODE, PROCDATE, AGENT_ID, USERLIST, DATATYPE, MESSAGE, STATUS) values
                ('8601', trunc(sysdate), '860001', 'u860001', 1, '订单待处理', 0), ('8602', trunc(sysdate), '860002', null, 1, '无接收人', 0),
                ('8601', trunc(sysdate), '860001', null, 1, '无接收人8601', 0)");
            Assert.True((bool)Job("dingding")["result"]);
            Assert.Equal("1", Cell("select STATUS from DINGDINGMESSAGE where COMPANY_CODE = '8601' and MESSAGE = '订单待处理'"));
            Assert.Equal("2", Cell("select STATUS from DINGDINGMESSAGE where MESSAGE = '无接收人8601'"));
            Assert.Equal("2", Cell("select STATUS from DINGDINGMESSAGE where COMPANY_CODE = '8602'"));
        }

        [Fact]
        public void MemberSalesGoToTheCrm()
        {
            Pushed(860703, "61");
            Assert.True((bool)Job("crm-items")["result"]);
            Assert.Equal("1|1", Sent(860703, "61"));
        }

        [Fact]
        public void CrmCheckoutIsPreparedOnlyAfterTheSalesWereSent()
        {
            // 860704 has step 61 done and is sent; 860705 lacks it, so its queue row stays at
            // STATUS 0.
            Pushed(860704, "62", "61");
            Pushed(860705, "62");
            Assert.True((bool)Job("crm-precheck")["result"]);
            Assert.Equal("1|1", Sent(860704, "62"));
            Assert.Equal("0", Cell("select STATUS from CRM2JSON where JLBH = 860705"));
        }

        [Fact]
        public void CrmCheckoutIsConfirmedAfterItWasPrepared()
        {
            // Confirmation needs the step-62 row marked done.
            Pushed(860706, "63", "62");
            Assert.True((bool)Job("crm-confirm")["result"]);
            Assert.Equal("1|1", Sent(860706, "63"));
        }

        [Fact]
        public void CrmPointsOfASalesRecordAreItsFullYuan()
        {
            Pushed(860707, "64");
            Assert.True((bool)Job("crm-cent")["result"]);
            Assert.Equal("1|1", Sent(860707, "64"));
            // The 12.5 goods line gives cent 12.
            Assert.Contains("\"cent\":12", Cell("select BZ from B2C_DHDZT where JLBH = 860707 and STEP = 64"));
        }

        [Fact]
        public void SalesRecordsAreQueuedForEachApiStep()
        {
            // For one sales record, the job queues one unsent row for every registered step, 61 to
            // 66.
            Db.Exec("insert into B2C_SKTXSJL (JLBH, SHDM, SKTNO, JZRQ, ERPFDBH) values (860601, '01', '001', sysdate, '1')");
            Assert.True((bool)Job("model-data")["result"]);
            Assert.Equal(new[] { "61", "62", "63", "64", "65", "66" }, Db.Table("select STEPS from CRM2JSON where JLBH = 860601 and STATUS = 0 order by STEPS").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void DepponWaybillsAreReceivedOnceSigned()
        {
            TillOrder(860202, "3", 11073, "DP860202");
            // Four runs leave the order at STATUS 3; only the fifth moves it to 4.
            for (int i = 0; i < 4; i++) Job("deppon-trace");
            Assert.Equal("3", Cell("select STATUS from B2C_DHD where JLBH = 860202"));
            Assert.True((bool)Job("deppon-trace")["result"]);
            Assert.Equal("4", Cell("select STATUS from B2C_DHD where JLBH = 860202"));
        }

        [Fact]
        public void ApprovedCrossBorderOrderGoesThroughAlipayAndCustomsAndIsPolledOldestFirst()
        {
            // Cross-border setup: customs code of product 850001, port NB86, carrier 8601, payment
            // method 8601 with its signing settings, and payment, bank and card records carrying
            // batch ALI860102.
            Db.Exec(@"insert into SPXSM_DM (XSMSP_ID, TYPE, ""KEY"") values (850001, 4, 'HH850001');
                insert into HWGCKDEF (HWGCKDM, JKMC, HWGGQDM) values ('NB86', 'NINGBOGUOJIWULIU', '3105');
                insert into B2C_CARRYCOMPANY (ID, MC) values (8601, '跨境物流');
                insert into B2C_FKFS (ID, NAME, HWGFS) values (8601, '支付宝跨境', '02');
                insert into B2C_FKFSITEM (ID, NAME, VALUE) values (8601, 'Sign', 'k'), (8601, 'BackPayUri', 'http://127.0.0.1/alipay'),
                  (8601, 'Charset', 'utf-8'), (8601, 'MerId', 'p8601'), (8601, 'SignMethod', 'MD5');
                insert into B2C_DHDFKFS (JLBH, FKFS, FKJE, FKRQ) values (860102, 8601, 5, sysdate);
                insert into B2C_DHDFKFS_BANK (DHDBH, BANKID, ZFDBH, ORDERTIME, STATUS, JE) values (860102, 8601, 'Z860102', sysdate, 1, 5);
                insert into B2C_XYKJL (ZFDBH, YHID, JYSJ, XFJE, YHPCH, JYJG, JYLX) values ('Z860102', 8601, sysdate, 5, 'ALI860102', 1, 0)");
            // DDLY 5 with port, carrier, address, zero taxes and weight 1; the ID number stays
            // empty.
            Order(860102, 850001, "1", "1", "8601", 850001, 1, 5, "update B2C_DHD set DDLY = 5, HWGCKDM = 'NB86', PSGS = 8601, SHRADDRESS = '路1号',"
                + " HWGSJ = 0, GSJE = 0, ZZSJE = 0, XFSJE = 0, DDZL = 1 where JLBH = :J");
            // jlbhs is the URL-encoded JSON array ["860102"].
            const string approve = "Page_Base/OrderCheck/OrderCheck_h.ashx?op=checkorders&jlbhs=%5B%22860102%22%5D";
            // The first approval is refused for the missing ID number, yet step 0 is already
            // recorded as successful with batch ALI860102.
            Assert.Equal("订单860102跨境购提交错误：订单860102收货人身份证号为空", (string)Web.Json(approve)["ErrorMsg"]);
            Assert.StartsWith("1|支付宝报关接口成功|ALI860102|", Cell("select FLAG || '|' || BZ from B2C_DHDKJZT where JLBH = 860102 and STEP = 0"));
            Db.Exec("update B2C_DHD set SFZHM = '110101199001010011' where JLBH = 860102");
            // With the ID number set, approval succeeds and step 0's BZ must equal the success
            // text plus the item's ALI_ZFDBH|ALI_LSH.
            Assert.Equal(0, (int)Web.Json(approve)["SuccFlag"]);
            Assert.Equal(Cell("select BZ from B2C_DHDKJZT where JLBH = 860102 and STEP = 0"), "支付宝报关接口成功|" + Cell("select ALI_ZFDBH || '|' || ALI_LSH from B2C_DHDKJZTITEM where JLBH = 860102"));
            // After three polls, items 0, 1 and 2 carry STATUS 0, 22 and 24, and the order has
            // STATUS 3.
            for (int i = 0; i < 3; i++) Job("customs-poll");
            Assert.Equal("0:0|1:22|2:24", Cell("select group_concat(INX, ':', STATUS order by INX separator '|') from B2C_DHDKJZTITEM where JLBH = 860102"));
            Assert.Equal("3", Cell("select STATUS from B2C_DHD where JLBH = 860102"));
        }
    }
}
