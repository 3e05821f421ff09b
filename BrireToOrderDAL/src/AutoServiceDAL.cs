/*
 * Data access for background order jobs: it reads orders that are due for processing (cross-border
 * orders to check, unpaid orders to cancel, orders to review, ship, sign for or push to POS), and
 * reads and updates the message queues for cloud printing, POS sales records, CRM records and
 * DingTalk. Most methods run one SQL statement and return a DataTable, or update a status column,
 * so the calling job decides what to do with each row. Some methods write more than one step:
 * Hwg_express inserts a courier record and then links it to the order, and UpdateHwgztitem
 * rebuilds an order's item-status rows and may advance the order through OrderDAL.
 * CanAutoCancleOrder reads the hours threshold from B2C_BFCONFIG row 3004 through BFCONFIGDAL, the
 * same setting GetDQXOrder reads in SQL. CanHandle and GetHandleOrder read customapistepsconfig to
 * find which step an API writes and which step must come before it.
 */
using System;
using System.Linq;
using DataProvider;
using System.Data;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;

namespace BrireTo.Order.DAL
{
    public class AutoServiceDAL : BaseDAL
    {
        /// <summary>
        /// 获取待检查接单的海外购订单
        /// </summary>
        /// <returns></returns>
        public DataTable SelectHwgSrch()
        {
            // Selects ddly=5 orders with their item rows and the warehouse's jkmc. Orders are left
            // out if any item row has status 24 or 99, or if b2c_dhdkjzt already holds a step 2
            // row for them. The group by returns one row per distinct combination of order and
            // item values.
            string sql = "select distinct(d.jlbh),i.sbdh,i.ali_zfdbh,i.ali_lsh,f.jkmc from b2c_dhd d," +
                "b2c_dhdkjztitem i,hwgckdef f " +
                "where d.ddly=5 and d.hwgckdm=f.hwgckdm and i.jlbh = d.jlbh and d.jlbh not in (select jlbh from b2c_dhdkjztitem where status in ('24','99')) " +
                "and not exists(select 1 from b2c_dhdkjzt where step=2 and jlbh = d.jlbh) group by d.jlbh,i.sbdh,i.ali_zfdbh,i.ali_lsh,f.jkmc"; 
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 生成快递记录
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="psdjh"></param>
        /// <param name="kdjlbh"></param>
        /// <returns></returns>
        public bool Hwg_express(string jlbh, string psdjh, string kdjlbh)
        {
            // Copies the receiver, region and courier fields of the order into a new b2c_express
            // row keyed by kdjlbh, with DJR -1, status 2 and inx 1.
            string query = "insert into b2c_express\r\n" +
                                 "(JLBH,DHR,DJR,DJRMC,DJSJ,SHRMC,SHRADDRESS,SHRPOST,SHRPHONE,SHRMPHONE, XWSHRQ,STATUS, PSQYDM, PSQYMC, PSGS,PSGSSJ, PSDJH,PSJESJ, SCCDYF,GKCDYF,inx) "
                                 + "select :KDJLBH,DHR,-1,'自动处理',sysdate, SHRMC,SHRADDRESS, SHRPOST,SHRPHONE, SHRMPHONE, XWSHRQ,2, PSQYDM,PSQYMC,PSGS,PSGSSJ,:PSDJH,PSJESJ,SCCDYF,GKCDYF,1 "
                                 + " from B2C_DHD where JLBH = :JLBH";

            // The insert affects no row when no B2C_DHD row has this jlbh; the method then returns
            // false and does not touch the order.
            if (_dataProvider.ExecuteNonQuery(query, new { KDJLBH = kdjlbh, PSDJH = psdjh, JLBH = jlbh }) > 0)
            {
                // Links the order to the new express record and tracking number and sets order
                // status 3.
                query = "update b2c_dhd set kdjlbh=:KDJLBH,psdjh=:PSDJH,status=3 where jlbh=:JLBH";
                return _dataProvider.ExecuteNonQuery(query, new { KDJLBH = kdjlbh, PSDJH = psdjh, JLBH = jlbh }) > 0;
            }
            return false;
        }

        /// <summary>
        /// 更新海外购订单状态明细表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="b2c_kjztitms"></param>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        public bool UpdateHwgztitem(string jlbh,B2C_DHDKJZTITEMInfo[] b2c_kjztitms, ref string rmsg)
        {
            // OrderDAL is created with the same SXBJ value, so order status changes go through
            // OrderHandle.
            var _orderDAL = new OrderDAL(SXBJ);
            //删除原有记录
            string query = "delete from b2c_dhdkjztitem where jlbh=:JLBH";
            // All existing item rows of the order are deleted first, so the array fully replaces
            // them; an empty array leaves the order with no item rows.
            _dataProvider.ExecuteNonQuery(query, new { JLBH = jlbh });
            // i counts up and l counts down, so items are stored in reverse order: with 3 items,
            // inx 0 gets item[2], inx 1 gets item[1] and inx 2 gets item[0].
            for (int i = 0, l = b2c_kjztitms.Length - 1; i < b2c_kjztitms.Length; i++, l--)
            { 
                query = "insert into b2c_dhdkjztitem (jlbh,inx,sbdh,psdjh,status,ms,ali_zfdbh,ali_lsh) values(:JLBH,:INX,:SBDH,:PSDJH,:STATUS,:MS,:ALI_ZFDBH,:ALI_LSH)";
                // Null fields are written as empty strings.
                _dataProvider.ExecuteNonQuery(query, new
                {
                    JLBH = jlbh,
                    INX = i,
                    SBDH = b2c_kjztitms[l].SBDH ?? "",
                    PSDJH = b2c_kjztitms[l].PSDJH ?? "",
                    STATUS = b2c_kjztitms[l].STATUS ?? "",
                    MS = b2c_kjztitms[l].MS ?? "",
                    ALI_ZFDBH = b2c_kjztitms[l].ALI_ZFDBH ?? "",
                    ALI_LSH = b2c_kjztitms[l].ALI_LSH ?? ""
                });
                //明细状态为24时，订单状态改为3拣货完成
                if (b2c_kjztitms[l].STATUS == "24")
                {
                    var modelDHDZT = new B2C_DHDZTInfo();
                    modelDHDZT.JLBH = jlbh;
                    modelDHDZT.CZR = "-1";
                    modelDHDZT.CZRMC = "系统";
                    modelDHDZT.STATUS = ((int)DHDZT.拣货完成).ToString();
                    modelDHDZT.FLAG = "1";
                    modelDHDZT.STEP = "6";
                    // A failed OrderHandle skips the express step; the remaining items are
                    // still re-inserted. The result then depends on rmsg, which OrderHandle is
                    // expected to fill.
                    if (!_orderDAL.OrderHandle(modelDHDZT, ref rmsg, ((int)DHDZT.拣货完成).ToString()))
                    {
                        continue;
                    }
                    else {
                        //自动处理拣货完成的单，同时自动快递处理待发货的状态；
                        _dataProvider.ExecuteNonQuery("update b2c_express set status=3,fhr=-1,fhrmc='自动处理',fhrq=sysdate where jlbh = (select kdjlbh from b2c_dhd where jlbh=:JLBH)", new { JLBH = jlbh });
                    }
                }
            }
            // rmsg is passed by ref, so a non-empty value from the caller also makes the method
            // return false, even when every step worked.
            if (rmsg == "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取下单超过配置时长仍未付款的订单
        /// </summary>
        /// <returns></returns>
        public DataTable GetDQXOrder()
        {
            // dhrq is an Oracle date, and adding cur_val/24 adds cur_val hours; with cur_val 2, an
            // order placed at 10:00 qualifies after 12:00. Only unpaid orders (fkqk=0) with status
            // 0 or 12 are returned.
            string sql = "select jlbh,dhr from b2c_dhd where \r\n"
                + "         (dhrq + (select cur_val from b2c_bfconfig where jlbh=3004)/24)<sysdate\r\n"
                 + "         and status in (0,12) and fkqk=0 and fkfs=1 and ddly<>4 and ddlx=0 and dhdbh is null and dhfs!=7";
            return _dataProvider.ExecuteTable(sql);
        }
        public DataTable GetDQXOrder_ZZ()
        {
            // Uses the same unpaid-order filters as GetDQXOrder but for ddly=13 only, with no
            // elapsed-time condition, so every matching order is returned at once.
            string sql = "select jlbh,dhr from b2c_dhd where ddly=13 and status in (0,12) and fkqk=0 and fkfs=1 and ddly<>4 and ddlx=0 and dhdbh is null and dhfs!=7";

            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 支付记录超过配置时长时可自动取消订单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool CanAutoCancleOrder(string jlbh) {

            // sysdate-ordertime is in days, so times 24 gives hours, rounded to two places: 0.5
            // days gives 12. max uses the oldest payment record.
            string sql = "select  round(max(sysdate-ordertime)*24,2)   " +
                                 " from  b2c_dhdfkfs_bank where dhdbh=:JLBH";

            var _dt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
            // An aggregate without group by returns one row even when no payment record exists;
            // its value is then null, and the empty-string check below catches that case.
            if (_dt.Rows.Count == 0)
            {
                return true;
            }
            else
            {
                var _channelHours = _dt.Rows[0][0].ToString();
                if (string.IsNullOrEmpty(_channelHours)) {
                    return true;
                }
                double _comfigBuHeHours;
                // TryParse leaves the threshold at 0 when CUR_VAL can't be parsed, so any elapsed
                // time then allows cancelling.
                double.TryParse(new BFCONFIGDAL().GetConfig("3004").Rows[0]["CUR_VAL"].ToString(), out _comfigBuHeHours);
                double _hours;
                double.TryParse(_channelHours, out _hours);
                // The order can be cancelled once its oldest payment record is at least as old as
                // the configured hours.
                return _hours >= _comfigBuHeHours;
            }
        }
        /// <summary>
        /// 待审核订单
        /// </summary>
        /// <returns></returns>
        public DataTable getdgzt_dsh()
        {
            //订单状态等于0,配送方式为3,订单类型为0,付款方式为1或者4,已付款
            string sql = "select jlbh,shrmphone from b2c_dhd a "
            + "where a.status=0 and a.psfs=3 and a.dhfs!=7 and a.ddlx=0 and a.fkfs in (1,4) and a.fkqk=1";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取货到付款订单的验证码
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string GetYZM(string jlbh)
        {
            string sql = "select yzm from b2c_dhditem where jlbh=:JLBH";
            DataTable _dataTable = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
            if (_dataTable.Rows.Count > 0)
            {
                // Only the first item row's code is returned; an order with no item rows gives an
                // empty string.
                return _dataTable.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 获取订单部门库位
        /// </summary>
        /// <returns></returns>
        public DataTable GetBMLocation(string jlbh)
        {
            // Returns one location per order item whose deptid has a row in bm, so the table can
            // hold repeated locations.
            string sql = "select b.location from b2c_dhditem a,bm b where a.deptid=b.deptid and a.jlbh=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
        /// <summary>
        /// 待发货订单
        /// </summary>
        /// <returns></returns>
        public DataTable getdgzt_dfh()
        {
            //订单状态等于8，配送方式为3,且订单类型为0
            string sql = "select jlbh from b2c_dhd a where a.status=8 and a.psfs=3 and a.ddlx=0 and a.fkfs=1 and a.dhfs!=7 and ((a.fkqk=1) or (a.fkqk=2 and a.qhbj=2)) ";
            // Paid orders (fkqk=1) qualify, and so do fkqk=2 orders when qhbj=2.
            return _dataProvider.ExecuteTable(sql);
        }
        public DataTable GetWeiShenHePosOrderInfo()
        {
            // Sorted by jlbh so that orders are handled oldest record first.
            string sql=@"select jlbh,psgs,channel_code from b2c_dhd where channel_code=100002 and status=0 and fkqk=1 order by jlbh asc";
            return _dataProvider.ExecuteTable(sql);
        }
        public DataTable GetCandaoOrderInfo()
        {
            // Orders already stored with a successful (flag 1) step 31 record for
            // BFPLAT.POS.SAVE.ORDER are left out, so each order is returned until that push has
            // been recorded.
            string sql = @"select jlbh, psgs, channel_code,ddlx
                              from b2c_dhd a
                             where channel_code = 200006
                               and nvl(jzbj, 0) = 0
                               and fkqk in (1, 3)
                               and not exists(select 1 from b2c_DHDZT B where status = 1 and step = 31 and flag = 1 and APINAME = 'BFPLAT.POS.SAVE.ORDER' AND A.JLBH=B.JLBH)
                             order by jlbh asc";
            return _dataProvider.ExecuteTable(sql);
        }
        public DataTable GetPosOrderStatusInfo()
        {
            // An order is returned while its current status has no successful
            // BFPLAT.POS.SAVE.ORDERSTATUS record, so each status change is pushed once. fdbh is
            // replaced by the mapped erpmdid when b2c_mddy has one.
            string sql = @"select jlbh, psgs, channel_code, ddlx,STATUS,nvl((select erpmdid from b2c_mddy b where a.fdbh=b.mdid),a.fdbh) fdbh
                      from b2c_dhd A
                     where channel_code = 100002
                       and(DDLX = 0 OR (status NOT IN(-10, 9) AND DDLX = 1))
                       and not exists(select 1
                              from b2c_DHDZT B
                             where A.status = B.STATUS
                               and a.jlbh=b.jlbh
                               and flag = 1
                               and APINAME = 'BFPLAT.POS.SAVE.ORDERSTATUS')
                     order by jlbh asc";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取打印TOken消息
        /// </summary>
        /// <returns></returns>
        public DataTable GetPrintTokenInfo()
        {
            string sql = @"select 
                           distinct client_id 
                           from defcloudprint
                           where yxbj=1";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取需要自动签收的订单
        /// </summary>
        /// <returns></returns>
        public DataTable GetAutoReceiveOrderNo()
        {
            // Only shipped (status 3) paid orders of channel 100002 with psgssj 11073 are picked
            // for automatic sign-off.
            string sql = @"select 
                           JLBH,PSDJH   
                           from B2C_DHD
                           where STATUS=3  and ddlx=0 and jzbj=0 and psgssj=11073 and fkqk=1 and channel_code=100002  ";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取打印消息
        /// </summary>
        /// <returns></returns>
        public DataTable GetPrintMsgInfo()
        {
            // Joins each pending (status 0) print message to an active printer with the same
            // machine code and department, to get its access token.
            string sql = @"select 
                            B.TERMINALID DEVICEID,B.CONTENT ,B.ORDER_ID,A.MACHINE_CODE,A.ACCESSTOKEN 
                            from  DEFCLOUDPRINT A, CLOUDPRINT B
                            where A.MACHINE_CODE=B.TERMINALID AND A.DEPTID=B.DEPTID  AND  B.STATUS=0 and a.yxbj=1 ";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 获取需要推送到POS机的销售记录信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetXsjlMsgInfo()
        {
            string sql = @"select 
                            SKTNO,JLBH,CONTENT,nvl(STATUS,0) STATUS
                            FROM XSJLJSON
                            WHERE nvl(STATUS,0)=0 ";
            return _dataProvider.ExecuteTable(sql);
        }


        public DataTable GetCrmXsjlMsgInfo(string steps)
        {
            // With no steps given, the query uses -1.
            if (string.IsNullOrEmpty(steps))
            {
                steps = "-1";
            }
            string sql = @"select 
                            SKTNO,JLBH,CONTENT,nvl(STATUS,0) STATUS
                            FROM CRM2JSON
                            WHERE nvl(STATUS,0)=0 AND STEPS= :STEPS";
            return _dataProvider.ExecuteTable(sql, new { STEPS = steps });
        }



        /// <summary>
        /// 获取钉钉消息
        /// </summary>
        /// <returns></returns>
        public DataTable GetDIngDingInfo()
        {
            string sql = @"SELECT 
                            agent_id,userlist,deptidlist,isalluser,datatype,message,proctime,procdate,status,company_code 
                            FROM  dingdingmessage where status=0  ";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 更新钉钉消息的状态
        /// </summary>
        /// <param name="companyCode"></param>
        /// <param name="message"></param>
        /// <param name="status"></param>
        public void updateDingDingMessageStatus(string companyCode, string message, int status)
        {
            // status is an int and is concatenated into the SQL text. Only today's rows (PROCDATE
            // = TRUNC(SYSDATE)) of the company with this message are updated.
            string sql = @"update dingdingmessage set  STATUS=" + status + @" where PROCDATE=TRUNC(SYSDATE) AND COMPANY_CODE=:COMPANY_CODE AND MESSAGE=:MESSAGE";
            _dataProvider.ExecuteTable(sql, new { COMPANY_CODE = companyCode, MESSAGE = message });
        }

        /// <summary>
        /// 更新打印Token
        /// </summary>
        public void updateCloudPrintAccessToken(string accesstoken, string client_id)
        {
            string sql = @"update DEFCLOUDPRINT set  ACCESSTOKEN=:ACCESSTOKEN where CLIENT_ID=:CLIENT_ID ";
            _dataProvider.ExecuteTable(sql, new { ACCESSTOKEN = accesstoken, CLIENT_ID = client_id });
        }
        /// <summary>
        /// 更新打印消息的状态
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="terminalid"></param>
        /// <param name="status"></param>
        public void updateCloudPrintStatus(string order_id, string terminalid, int status)
        {
            // status is an int and is put straight into the SQL text; only the row for this
            // terminal and order is updated.
            string sql = @"update CLOUDPRINT set  STATUS=" + status + @" where TERMINALID=:TERMINALID AND ORDER_ID=:ORDER_ID";
            _dataProvider.ExecuteTable(sql, new { TERMINALID = terminalid, ORDER_ID = order_id });
        }

        /// <summary>
        /// 更新推送到POS机的销售记录信息的消息推送状态
        /// </summary>
        /// <param name="sktno"></param>
        /// <param name="jlbh"></param>
        /// <param name="status"></param>
        public void updateXsjlJsonStatus(string sktno, long jlbh, int status)
        {
            // Both status and jlbh are numbers put into the SQL text, and only sktno is bound as a
            // parameter.
            string sql = @"update XSJLJSON set  STATUS=" + status + @" where  SKTNO=:SKTNO and JLBH=" + jlbh;
            _dataProvider.ExecuteTable(sql, new { SKTNO = sktno });
        }

        /// <summary>
        /// 更新推送的销售记录信息的消息推送状态
        /// </summary>
        /// <param name="sktno"></param>
        /// <param name="jlbh"></param>
        /// <param name="status"></param>
        /// <param name="steps"></param>
        public void updateCrm2JsonStatus(string sktno, long jlbh, int status, string steps)
        {
            // The row to update is found by steps, sktno and jlbh together, since CRM2JSON holds
            // separate rows per step.
            string sql = @"update CRM2JSON set  STATUS=" + status + @" where  STEPS=:STEPS AND  SKTNO=:SKTNO and JLBH=" + jlbh;
            _dataProvider.ExecuteTable(sql, new { STEPS = steps, SKTNO = sktno });
        }

        /// <summary>
        /// Returns true when the API may run for this order and sets steps to the step it writes.
        /// With no config row for the API it returns false. With empty PRESTEPS it allows the call
        /// at once; otherwise the order needs a b2c_dhdzt row with step equal to PRESTEPS and flag
        /// 1.
        /// </summary>
        public bool CanHandle(string apiname, string jlbh,ref string msg,out string steps)
        {
            steps = string.Empty;
            DataTable _dt = _dataProvider.ExecuteTable("select steps,presteps from customapistepsconfig where apiname=:APINAME", new { APINAME = apiname });
            if (_dt.Rows.Count > 0)
            {
                if (_dt.Rows[0]["PRESTEPS"].ToString() == "")
                {
                    steps = _dt.Rows[0]["STEPS"].ToString();
                    return true;
                }
                else
                {
                    DataTable _moddt = _dataProvider.ExecuteTable(@"select presteps,steps from customapistepsconfig a,b2c_dhdzt b where a.presteps=b.step and b.jlbh=:JLBH"
                        + " and a.apiname=:APINAME and b.flag=1 ", new { JLBH = jlbh, APINAME = apiname });
                    if (_moddt.Rows.Count > 0)
                    {
                        // steps comes from the first config row, not from the joined row.
                        steps = _dt.Rows[0]["STEPS"].ToString();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads the steps and presteps of the API's first config row without checking any order;
        /// returns false and leaves both empty when the API is not configured.
        /// </summary>
        public bool GetHandleOrder(string apiname, ref string msg, out string steps,out string presteps)
        {
            steps = string.Empty;
            presteps = string.Empty;
            DataTable _dt = _dataProvider.ExecuteTable("select steps,presteps from customapistepsconfig where apiname=:APINAME", new { APINAME = apiname });
            if (_dt.Rows.Count > 0)
            {
                steps = _dt.Rows[0]["steps"].ToString();
                presteps = _dt.Rows[0]["presteps"].ToString();
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// 获取支付完成订单
        /// </summary>
        /// <returns></returns>
        public DataTable GetB2CComplateOrder() {
            // Returns all columns of paid orders (fkqk 1, 3 or 4) whose jzbj is 0 or null.
            string sql = @"select * from b2c_dhd where  fkqk in (1,3,4) and nvl(jzbj,0)=0";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 执行生成销售记录存储过程
        /// </summary>
        /// <param name="xsjlinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool Proc_B2cMakexsjl(Proc_B2CMAKEXSJLInfo xsjlinfo,out string msg) {
            string parm = "B2CMAKEXSJL";
            try
            {
                Proc_B2CMAKEXSJLInfo model = null;
                model = (Proc_B2CMAKEXSJLInfo)_dataProvider.ExecuteProcedure(parm, typeof(Proc_B2CMAKEXSJLInfo), xsjlinfo);
                // The procedure reports failure through V_YHMSG; an empty value or the literal
                // text "null" counts as success.
                msg = string.IsNullOrEmpty(model.V_YHMSG) || model.V_YHMSG == "null" ? "" : model.V_YHMSG;
                if (string.IsNullOrEmpty(msg))
                {
                    _log.Info("执行销售记录存储过程成功", new object[] { xsjlinfo, model });
                    return true;
                }
                else
                {
                    _log.Error("执行销售记录存储过程失败", new object[] { xsjlinfo, model });
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the procedure call are caught and their message goes to msg, so
                // the caller only gets false.
                msg = e.Message;
                _log.Error("B2CMAKEXSJL ERROR--", e);
                return false;
            }
        }

        /// <summary>
        /// 获取客户端API接口配置情况
        /// </summary>
        /// <returns></returns>
        public DataTable GetCustomApiStepsConfig()
        {
            string sql = @"select steps,apiname from customapistepsconfig  ";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 生成模板数据
        /// </summary>
        /// <param name="xsjlinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool Proc_B2cMakeModelData(Proc_B2CMAKEMODELDATAInfo xsjlinfo, out string msg)
        {
            string parm = "B2CMAKEMODELDATA";
            try
            {
                Proc_B2CMAKEMODELDATAInfo model = null;
                model = (Proc_B2CMAKEMODELDATAInfo)_dataProvider.ExecuteProcedure(parm, typeof(Proc_B2CMAKEMODELDATAInfo), xsjlinfo);
                // msg is set to empty here, so success depends only on the procedure call not
                // throwing; the returned model is logged but its fields are not checked.
                msg = "";
                if (string.IsNullOrEmpty(msg))
                {
                    _log.Info("生成模板数据过程成功", new object[] { xsjlinfo, model });
                    return true;
                }
                else
                {
                    _log.Error("执行销售记录存储过程失败", new object[] { xsjlinfo, model });
                    return false;
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CMAKEMODELDATA ERROR--", e);
                return false;
            }
        }
    }
}
