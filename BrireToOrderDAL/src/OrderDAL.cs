using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using DataProvider;
namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Inherits _dataProvider, _log, _rMsg, SXBJ and helpers such as UpdateBHZT, GetObject,
    /// UpdateObject and GetObjectList from BaseDAL. _rMsg is an instance field that B2COrderSubmit,
    /// GenTmpOrder, B2CCardOrderSumbint and OrderHandle overwrite, so it holds only the outcome of
    /// the most recent of those calls on this instance.
    /// </summary>
    public class OrderDAL : BaseDAL
    {
        EntifyModel.OrderInfo _aOrderInfo=null;

        /// <summary>
        /// Doubles every single quote, so the value can be placed between '...' in a SQL literal
        /// without ending it early; for example O'Neil becomes O''Neil. A null input becomes an
        /// empty string. Only free-text filters and names pass through this helper; numeric ids and
        /// dates are concatenated as given.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 返回货到付款的金额
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public decimal GetHwgFkje(string jlbh)
        {
            // Adds up fkje over this order's payment rows, counting only rows whose method id
            // appears in b2c_fkfs with a non-null hwgfs. The jlbh text is placed straight after
            // the equals sign, so it must be a bare number.
            string sql = "SELECT sum(fkje) FROM b2c_dhdfkfs where fkfs in(select id from b2c_fkfs where hwgfs is not null) and jlbh =" + jlbh;
            // SUM over zero matching rows still yields one row, holding a database NULL, so
            // Rows[0] exists even when the order has no such payments.
            string fkje = this._dataProvider.ExecuteTable(sql).Rows[0][0].ToString();
            // A NULL sum turns into an empty string through ToString, and that case returns 0. Any
            // other value is parsed as decimal, so 12.50 gives 12.50m.
            return string.IsNullOrEmpty(fkje) ? 0 : decimal.Parse(fkje);
        }
        
        //判断最近一次订单状态是查验中
        public bool IsHwgStatus(string jlbh)
        {
            // Looks for a status row with step 1 and flag 1; that the row exists is the whole
            // answer, and no column of it is read.
            string sql = "select * from B2C_DHDKJZT where step = 1 and flag = 1 and jlbh=" + jlbh;
            // The null check guards against a provider that returns no table. Rows.Count is read
            // from a second execution of the same query, so two round trips happen on the true
            // path.
            if (this._dataProvider.ExecuteTable(sql) != null && this._dataProvider.ExecuteTable(sql).Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        //获取海关数据
        public DataTable Get_hwgxx(string jlbh)
        {
            // Returns every B2C_DHDKJZTITEM row for the order, in the order the database returns
            // them. Get_HwgItem is the same query sorted by inx.
            string sql = "select * from b2c_dhdkjztitem where jlbh=" + jlbh;
            return this._dataProvider.ExecuteTable(sql);
        }

        public DataTable Get_hwgSpxx(string jlbh,int inx)
        {
            // Returns one item line (jlbh plus inx) with its product code from spxsm_dm type 4 as
            // hh. lsdj is xsje divided by spsl, rounded to 2 places: xsje 100 and spsl 3 give
            // 33.33. amount is cjj times spsl. hwgsj adds gsje, zzsje and xfsje, with each NULL
            // read as 0. Every join is an inner join, so an item that lacks a type-4 code or a
            // stock link returns no row.
            string sql = "select d.sp_Id,dm.key as hh,s.name,d.spsl,x.unit,round(d.xsje/d.spsl,2) lsdj,d.cjj,d.cjj*d.spsl as amount,d.xsje ls_amount,nvl(d.gsje,0)+ nvl(d.zzsje,0) + nvl(d.xfsje,0) hwgsj from spxx x,spxsm s,spxsmkc k,b2c_dhditem d,spxsm_dm dm where dm.xsmsp_id=x.sp_id and dm.type=4 and k.xsmsp_id=s.xsmsp_id and k.hsmsp_id = x.sp_id and s.xsmsp_id= d.sp_id and d.jlbh =" + jlbh+" and d.inx = "+inx;
            return this._dataProvider.ExecuteTable(sql);
        }

        //获取付款方式
        public DataTable Get_hwgFkfsxx(string jlbh)
        {
            // Joins the bank payment record (status 1 only) to its method in b2c_Fkfs and to the
            // card transaction row that shares its zfdbh. The result exposes the method id as zffs
            // and the transaction amount xfje as je, one row per matching transaction.
            string sql = "SELECT b.ordertime as paytime,l.yhpch,f.hwgfs,f.id as zffs,l.xfje as je  FROM b2c_dhdfkfs_bank b, b2c_Fkfs f,b2c_xykjl l where b.bankid=f.id and b.zfdbh = l.zfdbh and b.status=1 and b.dhdbh=" + jlbh;
            return this._dataProvider.ExecuteTable(sql);
        }

        //物流信息
        public DataTable Get_hwgWuliu(string jlbh)
        {
            // Names the province, city and district from prefixes of the delivery area code
            // psqydm. Oracle treats a substr start of 0 as 1, so a code 110105 is looked up as 11,
            // 1101 and 110105. The carrier comes from psgs through an inner join, so an order
            // whose psgs matches no carrier returns no row.
            string sql = @"select c.mc as logisticsname,d.shrmc,d.shrmphone,d.shraddress,
                            (select mc from b2c_district where code=substr(d.psqydm,0,2)) as province,
                            (select mc from b2c_district where code=substr(d.psqydm,0,4)) as city,
                            (select mc from b2c_district where code=d.psqydm) as district
                           from b2c_carrycompany c,b2c_dhd d where d.psgs = c.id and d.jlbh=" + jlbh;

            return this._dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 根据订单查询海关类型
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetHwgType(string jlbh)
        {
            // Maps the order's hwgckdm to its entry in hwgckdef and returns jkmc and hwggqdm. No
            // row comes back when the order has no hwgckdm or no match.
            string sql = @"select f.jkmc,f.hwggqdm from hwgckdef f,b2c_dhd d where d.hwgckdm = f.hwgckdm and d.jlbh=" + jlbh;
            return this._dataProvider.ExecuteTable(sql);
        }

        public DataTable Get_HwgItem(string jlbh)
        {
            // Same rows as Get_hwgxx, sorted so the highest inx comes first; callers that read
            // Rows[0] get the latest entry.
            string sql = "SELECT * FROM b2c_dhdkjztitem where jlbh =" + jlbh +" order by inx desc";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 写海关状态
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="step"></param>
        /// <param name="issuccess"></param>
        /// <param name="czy"></param>
        /// <param name="czrmc"></param>
        /// <returns></returns>
        public bool InsertB2C_DHDKJZT(string jlbh, string step, bool issuccess, string czy, string czrmc, string bz)
        {
            // The delete and the insert share one transaction, so after a success exactly one row
            // remains for this (jlbh, step). The old row survives if the insert affects nothing
            // and the transaction is aborted.
            _dataProvider.BeginTransaction();
            string sql = "delete from B2C_DHDKJZT WHERE JLBH=:JLBH and step=:STEP";
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh, STEP = step });
            string sql1 = "insert into B2C_DHDKJZT (jlbh,step,czr,czrmc,czrq,flag,bz) values(:JLBH,:STEP,:CZR,:CZRMC,sysdate,:FLAG,:BZ)";
            // issuccess is stored as the text flag "1" or "0". IsHwgStatus and isAlipayacquire
            // look only for flag 1 at steps 1 and 0, so a row written with false does not count
            // for them.
            if (this._dataProvider.ExecuteNonQuery(sql1, new { JLBH = jlbh, STEP = step, CZR = czy, CZRMC = czrmc, FLAG = (issuccess ? "1" : "0"), BZ = bz }) > 0)
            {
                _dataProvider.CommitTransaction();
                return true;
            }
            else
            {
                _dataProvider.AbortTransaction();
                return false;
            }
        }

        public bool InsertB2C_DHDKJZTITEM(string jlbh, string sbdh, string inx, string psdjh, string status, string ms,string ali_zfdbh,string ali_lsh)
        {
            // Unlike the status table, the delete here matches on jlbh alone, so every earlier
            // item row for the order is removed whatever its inx. After a commit the order has
            // just the one new row.
            _dataProvider.BeginTransaction();
            string sql = "delete from B2C_DHDKJZTITEM WHERE JLBH=:JLBH";
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
            string sql1 = "insert into B2C_DHDKJZTITEM (jlbh,inx,sbdh,psdjh,status,ms,ali_zfdbh,ali_lsh) values(:JLBH,:INX,:SBDH,:PSDJH,:STATUS,:MS,:ALI_ZFDBH,:ALI_LSH)";
            if (this._dataProvider.ExecuteNonQuery(sql1, new { JLBH = jlbh, INX = inx, SBDH = sbdh, PSDJH = psdjh, STATUS = status, MS = ms, ALI_ZFDBH = ali_zfdbh, ALI_LSH = ali_lsh }) > 0)
            {
                _dataProvider.CommitTransaction();
                return true;
            }
            else
            {
                _dataProvider.AbortTransaction();
                return false;
            }
        }

        /// <summary>
        /// 获取支付宝参数
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable AliPayInfoForHwg(string jlbh)
        {
            // Each scalar subquery pulls one named setting (Sign, BackPayUri, Charset, MerId,
            // SignMethod) for the payment method that the order's active bank record points to.
            // The outer FROM walks every b2c_fkfsitem row of that id, so the same settings repeat
            // once per setting row, and a caller only needs Rows[0].
            string sql = @" SELECT (select value from b2c_fkfsitem where name = 'Sign' and id=i.id) key,
                             (select value from b2c_fkfsitem where name = 'BackPayUri' and id=i.id) Url,
                             (select value from b2c_fkfsitem where name = 'Charset' and id=i.id) charset,
                             (select value from b2c_fkfsitem where name = 'MerId' and id=i.id) MerId,
                             (select value from b2c_fkfsitem where name = 'SignMethod' and id=i.id) sign_type 
                             FROM b2c_fkfsitem i,b2c_dhdfkfs_bank b where i.id = b.bankid and b.status=1 and b.dhdbh = " + jlbh;
            return this._dataProvider.ExecuteTable(sql);

        }
        /// <summary>
        /// 更新支付宝推送给海关的消息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="sbdh"></param>
        /// <param name="inx"></param>
        /// <param name="psdjh"></param>
        /// <param name="status"></param>
        /// <param name="ms"></param>
        /// <returns></returns>
        public bool UpdateB2C_DHDKJZTITEM(string jlbh, string sbdh, string inx, string psdjh, string status, string ms, string ali_zfdbh, string ali_lsh)
        {
            // Builds the SET list from whichever arguments are not "" and ends each piece with a
            // comma. Passing "" leaves a column unchanged, so this method cannot set a column to
            // an empty value. A null argument is not equal to "", and EscapeSql turns it into '',
            // so null writes an empty string.
            string sql = "update b2c_dhdkjztitem set";

            if (psdjh != "")
            {
                sql = sql + " psdjh='" + EscapeSql(psdjh) + "',";
            }
            if (ali_zfdbh != "")
            {
                sql = sql + " ali_zfdbh='" + EscapeSql(ali_zfdbh) + "',";
            }
            if (ali_lsh != "")
            {
                sql = sql + " ali_lsh='" + EscapeSql(ali_lsh) + "',";
            }
            if (status != "")
            {
                sql = sql + " status='" + EscapeSql(status) + "',";
            }

            if (ms != "")
            {
                sql = sql + " ms='" + EscapeSql(ms) + "',";
            }

            if (sbdh != "")
            {
                sql = sql + " sbdh='" + EscapeSql(sbdh) + "',";
            }

            // Removes the trailing comma of the last SET piece. Example: psdjh P1 and status 2
            // with the rest empty give "update b2c_dhdkjztitem set psdjh='P1', status='2'" before
            // the WHERE is added.
            sql = sql.Substring(0, sql.Length - 1);

            sql = sql + " where jlbh =" + jlbh;

            // With inx empty the update reaches every item row of the order; with inx given it
            // reaches just that line.
            if (inx != "")
            {
                sql = sql + " and inx =" + inx;
            }
            // Returns true as long as one or more rows were updated, and false when the jlbh and
            // inx match nothing.
            if (this._dataProvider.ExecuteNonQuery(sql) <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //判断是否已经执行了支付宝进入订单接口
        public bool isAlipayacquire(string jlbh)
        { 
            // Same test as IsHwgStatus but for step 0, the step whose flag-1 row
            // GetAlipayacquireBz reads.
            string sql = "select * from B2C_DHDKJZT where step = 0 and flag = 1 and jlbh=" + jlbh;
            if (this._dataProvider.ExecuteTable(sql) != null && this._dataProvider.ExecuteTable(sql).Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        //支付宝报关成功的记录: 支付宝报关接口成功|支付单编号|流水号
        public string GetAlipayacquireBz(string jlbh)
        {
            // Bound-parameter version of the step 0, flag 1 lookup; it returns the BZ text of the
            // first match.
            DataTable dt = this._dataProvider.ExecuteTable("select BZ from B2C_DHDKJZT where step = 0 and flag = 1 and jlbh=:JLBH", new { JLBH = jlbh });
            // An empty string is returned both when no row exists and when BZ is NULL, so callers
            // cannot tell those two cases apart.
            return dt.Rows.Count > 0 ? dt.Rows[0]["BZ"].ToString() : "";
        }




        /// <summary>
        /// The only constructor. dhfs is kept in the inherited SXBJ, which
        /// Get_Appl_ReturnDhdItem_QD later passes to the database function getspnametype.
        /// </summary>
        public OrderDAL(string dhfs)
        {
            SXBJ = dhfs;
        }

        /// <summary>
        /// 通过订单获取密码
        /// </summary>
        /// <param name="jlbh">订单号</param>
        /// <returns></returns>
        public DataTable selectTIFYbyJlbh(string jlbh)
        {
            // The database package pg_encrypt_decrypt decrypts each stored VERIFY value with mode
            // 1, and the result is uppercased. The result has one row per voucher linked to the
            // order through DHDBH.
            string strSql = @"SELECT upper(pg_encrypt_decrypt.DECRYPT_3KEY_MODE(VERIFY,1)) as pwd FROM B2C_TUANVERIFY WHERE DHDBH=" + jlbh;
            DataTable dt = this._dataProvider.ExecuteTable(strSql);
            return dt;
        }

        /// <summary>
        /// 是否存在密码
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool HasTUANVERIFY(string p)
        {
            // Encrypts the candidate with the same package and mode, then compares it to the
            // stored column, so matching is exact on the encrypted value.
            if (!string.IsNullOrEmpty(p))
            {
                string strSql = @"select 1 from b2c_tuanverify where verify=pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:VERIFY,1)";
                return this._dataProvider.ExecuteTable(strSql, new { VERIFY = p }).Rows.Count > 0;
            }
            // An empty or null candidate returns true, which callers see the same way as an
            // existing code.
            return true;
        }

        /// <summary>
        /// 保存凭证 
        /// </summary>
        /// <param name="obj">凭证信息</param>
        /// <returns></returns>
        public int InsertTUANVERIFY(B2C_TUANVERIFYInfo obj)
        {
            // The dates must be text in the form yyyy-MM-dd hh24:mi:ss, because Oracle to_date
            // parses them with that mask. VERIFY is encrypted inside the statement, so only its
            // ciphertext is stored. The value returned is the affected row count, 1 on success.
            string strSql = @"insert into B2C_TUANVERIFY(ID,IDENTNO,KSRQ,JSRQ,STATUS,WLDW,VERIFY,DHDBH,wldwinx) 
                            values (" + obj.ID + ",'" + obj.IDENTNO + "',to_date('" + obj.KSRQ + "', 'yyyy-MM-dd hh24:mi:ss')"
            + ",to_date('" + obj.JSRQ + "', 'yyyy-MM-dd hh24:mi:ss')," + obj.STATUS + ",'" + obj.WLDW
            + "',pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('" + obj.VERIFY + "',1)," + obj.DHDBH + ",'" + obj.WLDWINX + "')";
            return this._dataProvider.ExecuteNonQuery(strSql);
        }

        /// <summary>
        /// 获取密码的数量
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public int GetTUANVERIFYNum(string jlbh)
        {
            string strSql = @"SELECT count(1) FROM B2C_TUANVERIFY WHERE DHDBH=" + jlbh;
            DataTable dt = this._dataProvider.ExecuteTable(strSql);
            // count(1) without GROUP BY returns exactly one row, even when the count is 0, so
            // Rows[0] is present.
            return int.Parse(dt.Rows[0][0].ToString());
        }

        /// <summary>
        /// 获取全国业务部
        /// </summary>
        /// <param name="xsmsp_id">虚拟明细ID</param>
        /// <returns></returns>
        public string GetSpWldwCode(string xsmsp_id)
        {
            // Reaches wldw by going from the sales item (spxsm) through spxsmkc to its spxx row.
            string strSql = @"select wldw from spxx a,spxsm b,spxsmkc k where a.sp_id=k.hsmsp_id and b.xsmsp_id=k.xsmsp_id and b.xsmsp_id=" + xsmsp_id;
            DataTable dt = this._dataProvider.ExecuteTable(strSql);
            // An empty string stands for no mapping. When several rows match, the first one
            // returned is used.
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return dt.Rows[0][0].ToString();
            }
        }


        #region 生成订单

        /// <summary>
        /// Runs the procedure B2CMAKETMPDHD. The provider fills the procedure's output into a new
        /// instance of the info type. An exception is logged, its text goes to msg, and the method
        /// returns null, so a caller must check msg before using the result, as GenTmpOrder does.
        /// </summary>
        private EntifyModel.Proc_B2CMAKETMPDHDInfo MakeTMPDHD(EntifyModel.Proc_B2CMAKETMPDHDInfo makeTmpDhd_Info, out string msg)
        {
            string proname = "B2CMAKETMPDHD";
            try
            {
                EntifyModel.Proc_B2CMAKETMPDHDInfo tmpDhdInfo = null;
                tmpDhdInfo = (EntifyModel.Proc_B2CMAKETMPDHDInfo)_dataProvider.ExecuteProcedure(proname, typeof(EntifyModel.Proc_B2CMAKETMPDHDInfo), makeTmpDhd_Info);
                msg = "";
                return tmpDhdInfo;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CMAKETMPDHD ERROR--", e);
                return null;
            }
        }

        /// <summary>
        /// The procedure name is a parameter so one wrapper can serve both B2CMakeDHDBASE
        /// (B2COrderSubmit) and B2CMakeDHDCARD (B2CCardOrderSumbint). The error contract is the
        /// same as MakeTMPDHD: an empty msg and the filled object on success, the exception text
        /// and null on failure.
        /// </summary>
        public EntifyModel.Proc_B2CMAKEDHDBASEInfo MakeDHD(EntifyModel.Proc_B2CMAKEDHDBASEInfo makeDHD_Info, string procName,out string msg)
        {
            string proname = procName;
            try
            {
                Proc_B2CMAKEDHDBASEInfo dhd_Info = null;
                dhd_Info = (Proc_B2CMAKEDHDBASEInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CMAKEDHDBASEInfo), makeDHD_Info);
                msg = "";
                return dhd_Info;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error(proname + " ERROR--", e);
                return null;
            }
        }
        #endregion


        #region  付款方式

        public DataTable GetPayDHDFKFSInfo(string jlbh, string fkfs)
        {
            // Returns the amount, date and method name of the order's payment rows for one method
            // id. Both ids are concatenated as numbers.
            string sql = " select D.fkje,D.fkrq,f.name FKFSNAME from B2C_DHDFKFS D,b2c_fkfs f where D.jlbh="+jlbh+" and D.fkfs=f.id and D.fkfs="+fkfs;
            return this._dataProvider.ExecuteTable(sql);
        }


        #endregion


        /// <summary>
        /// Wraps B2CSPLITSPSKFS. DhdQueRen calls it, with the order number in V_DHDBH, before any
        /// sales record is made; the method id and amount fields are not filled here.
        /// </summary>
        public Proc_B2CSPLITSPSKFSInfo Proc_SplitSKSFInfo(Proc_B2CSPLITSPSKFSInfo splitinfo, out string msg)
        {
            string proname = "B2CSPLITSPSKFS";
            try
            {
                Proc_B2CSPLITSPSKFSInfo upddlInfo = null;
                upddlInfo = (Proc_B2CSPLITSPSKFSInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CSPLITSPSKFSInfo), splitinfo);
                msg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CSPLITSPSKFS ERROR--", e);
                return null;
            }
        }

        /// <summary>
        /// 支付宝退款存储过程
        /// </summary>
        /// <param name="tgcaninfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public Proc_B2CPROCTGCANCELInfo Proc_B2CPROCTGCANCEL(EntifyModel.Proc_B2CPROCTGCANCELInfo tgcaninfo, out string rMsg)
        {
            // Same error contract as the other procedure wrappers: a null result and a non-empty
            // rMsg mean the call raised an exception.
            string proname = "B2CPROCTGCANCEL";
            try
            {
                Proc_B2CPROCTGCANCELInfo upddlInfo = null;
                upddlInfo = (Proc_B2CPROCTGCANCELInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CPROCTGCANCELInfo), tgcaninfo);
                rMsg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                rMsg = e.Message;
                _log.Error("B2CPROCTGCANCEL ERROR--", e);
                return null;
            }
        }

        /// <summary>
        /// B2CCancleDHD
        /// </summary>
        /// <param name="tgcaninfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public Proc_B2CCancleDHDInfo Proc_B2CCancleDHD(EntifyModel.Proc_B2CCancleDHDInfo tgcaninfo, out string rMsg)
        {
            // setdhdcancel calls this after OrderHandle has already moved the order to the
            // cancelled status. The procedure's V_YHMSG output is not examined here, only
            // exceptions are.
            string proname = "B2CCancleDHD";
            try
            {
                Proc_B2CCancleDHDInfo upddlInfo = null;
                upddlInfo = (Proc_B2CCancleDHDInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CCancleDHDInfo), tgcaninfo);
                rMsg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                rMsg = e.Message;
                _log.Error("B2CCancleDHD ERROR--", e);
                return null;
            }
        }

        /// <summary>
        /// Removes the ERP and CRM discount rows of the order and rebuilds each item's xsje as lsdj
        /// times spsl, clearing zkje and htzkje. Example: lsdj 20 and spsl 3 give xsje 60.
        /// </summary>
        public bool del_b2c_dhditem_dis(string jlbh)
        {
            _dataProvider.ExecuteNonQuery("delete from B2C_DHDITEM_erp where jlbh=:JLBH ", new { JLBH = jlbh });
            _dataProvider.ExecuteNonQuery("delete from B2C_DHDITEM_crm where jlbh=:JLBH", new { JLBH = jlbh });
            // All three statements run on their own, outside any transaction this method opens.
            // The method returns true whatever row counts come back.
            _dataProvider.ExecuteNonQuery("update B2C_DHDITEM set xsje=lsdj*spsl, zkje=0,htzkje=0 where jlbh=:JLBH", new { JLBH = jlbh });
            return true;
        }

        public bool update_b2c_dhditem_qtzk(string jlbh, string inx, string qtzkje)
        {
            // Applies a single other-discount amount to one line. xsje becomes lsdj times SPSL
            // minus the discount, and cjj is that amount divided by spsl, rounded to 2 places:
            // lsdj 10, spsl 3 and discount 5 give xsje 25 and cjj 8.33. htzkje is reset to 0.
            // decimal.Parse throws on text that is not a number.
            return 0 < _dataProvider.ExecuteNonQuery("update B2C_DHDITEM set xsje=lsdj*SPSL-:QTZKJE,cjj=round((lsdj*SPSL-:QTZKJE)/spsl,2),zkje=:QTZKJE,htzkje=0 where jlbh=:JLBH and inx=:INX", new { JLBH = jlbh, INX = inx, QTZKJE = decimal.Parse(qtzkje) });
        }

        #region 完成订单操作(验证通过确认收货)

        /// <summary>
        /// Runs B2CMAKEXSJL and turns its user message into a boolean.
        /// </summary>
        public bool Proc_B2cMakexsjl(EntifyModel.Proc_B2CMAKEXSJLInfo xsjlinfo, out string msg)
        {
            string proname = "B2CMAKEXSJL";
            try
            {
                Proc_B2CMAKEXSJLInfo upddlInfo = null;
                upddlInfo = (Proc_B2CMAKEXSJLInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CMAKEXSJLInfo), xsjlinfo);
                // The procedure reports failure through V_YHMSG. An empty value or the literal
                // text null counts as success.
                if (string.IsNullOrEmpty(upddlInfo.V_YHMSG) || upddlInfo.V_YHMSG == "null")
                {
                    msg = "";
                }
                else
                {
                    msg = upddlInfo.V_YHMSG;
                }
                // Both results are logged together with the input object and the output object, so
                // the procedure's full input and output show up in the log either way.
                if (string.IsNullOrEmpty(msg))
                {
                    _log.Info("执行销售记录存储过程成功", xsjlinfo, upddlInfo);
                    return true;
                }
                else
                {
                    _log.Error("执行销售记录存储过程失败", xsjlinfo, upddlInfo);
                    return false;
                }
            }
            catch (Exception e)
            {
                // A null result from ExecuteProcedure causes a NullReferenceException on V_YHMSG.
                // It ends up here, so that case also returns false, with the exception text.
                msg = e.Message;
                _log.Error("B2CMAKEXSJL ERROR--", e);
                return false;
            }
        }

        /// <summary>
        /// 生成分账记录
        /// </summary>
        /// <param name="fzjlinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool Proc_B2cMakefzjl(Proc_B2CMAKEFZJLInfo fzjlinfo, out string msg)
        {
            // Same contract as Proc_B2cMakexsjl, applied to B2CMAKEFZJL. The return is true only
            // when V_YHMSG is empty or null and no exception occurred.
            string proname = "B2CMAKEFZJL";
            try
            {
                Proc_B2CMAKEFZJLInfo fzRes = null;
                fzRes = (Proc_B2CMAKEFZJLInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CMAKEFZJLInfo), fzjlinfo);
                if (string.IsNullOrEmpty(fzRes.V_YHMSG) || fzRes.V_YHMSG == "null")
                {
                    msg = "";
                }
                else
                {
                    msg = fzRes.V_YHMSG;
                }
                if (string.IsNullOrEmpty(msg))
                {
                    _log.Info("执行银行分账记录存储过程成功", fzjlinfo, fzRes);
                    return true;
                }
                else
                {
                    _log.Error("执行银行分账记录存储过程失败", fzjlinfo, fzRes);
                    return false;
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CMAKEFZJL ERROR--", e);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// B2CSplitDHD
        /// </summary>
        /// <param name="splitDhdInfo"></param>
        /// <param name="strDhdbhStr"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Proc_B2cSplitDhd(EntifyModel.Proc_B2CSPLITDHDInfo splitDhdInfo, out string strDhdbhStr, out string rMsg)
        {
            // strDhdbhStr is set to "" first so every exit path leaves it assigned. It receives
            // V_JLBHSTR, the procedure's list of resulting order numbers, only when the split
            // succeeds.
            string proname = "B2CSplitDHD";
            strDhdbhStr = "";
            try
            {
                Proc_B2CSPLITDHDInfo splitinfo = null;
                splitinfo = (Proc_B2CSPLITDHDInfo)_dataProvider.ExecuteProcedure(proname, typeof(Proc_B2CSPLITDHDInfo), splitDhdInfo);
                if (string.IsNullOrEmpty(splitinfo.V_YHMSG) || splitinfo.V_YHMSG == "null")
                {
                    rMsg = "";
                }
                else
                {
                    rMsg = splitinfo.V_YHMSG;
                }
                if (string.IsNullOrEmpty(rMsg))
                {
                    _log.Info("执行拆单存储过程成功", splitDhdInfo, splitinfo);
                    // V_JLBHSTR is passed through as returned; this method does not parse or
                    // validate it.
                    strDhdbhStr = splitinfo.V_JLBHSTR;
                    return true;
                }
                else
                {
                    _log.Error("执行拆单存储过程失败", splitDhdInfo, splitinfo);
                    return false;
                }
            }
            catch (Exception e)
            {
                rMsg = e.Message;
                _log.Error("B2CSplitDHD ERROR--", e);
                return false;
            }
        }
        #region 更新编号状态
        /// <summary>
        /// Delegates to BaseDAL.UpdateBHZT to get the next number for the named table. makethd
        /// calls it with B2C_DHD to number a new return order before opening its transaction.
        /// </summary>
        public int GetBHZT(string tblName)
        {
            return BaseDAL.UpdateBHZT(tblName, this._dataProvider);
        }
        #endregion

        /// <summary>
        /// 订单提交
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool B2COrderSubmit(OrderInfo orderInfo, out string jlbh)
        {
            // jlbh is assigned twice. The second assignment means a caller-supplied JLBH is
            // reused, and no temporary number is requested.
            jlbh = "";
            jlbh = orderInfo.B2CDhdInfo.JLBH;

            // With no JLBH yet, a temporary number comes from GenTmpOrder and is written back into
            // orderInfo, so a retry with the same object reuses it.
            if (string.IsNullOrEmpty(orderInfo.B2CDhdInfo.JLBH))
            {
                //1获临时单号
                if (!GenTmpOrder(orderInfo.B2CDhdInfo.DHR, orderInfo.B2CDhdInfo.DDLY, ref jlbh))
                {
                    return false;
                }
                orderInfo.B2CDhdInfo.JLBH = jlbh;
            }
            //2提交订单
            EntifyModel.Proc_B2CMAKEDHDBASEInfo makeDhdInfo = new EntifyModel.Proc_B2CMAKEDHDBASEInfo();
            makeDhdInfo.V_HYID = orderInfo.B2CDhdInfo.DHR;
            makeDhdInfo.V_DISTRICT = orderInfo.B2CDhdInfo.PSQYDM;//收货地区编码 
            makeDhdInfo.V_YHMSG = "";
            makeDhdInfo.V_ERRORMSG = "";
            makeDhdInfo.V_PSFS = orderInfo.B2CDhdInfo.PSFS;//配送方式
            // A carrier id is passed only when the delivery mode PSFS is "0"; every other mode
            // sends "-1".
            makeDhdInfo.V_PSGS = (orderInfo.B2CDhdInfo.PSFS == "0") ? orderInfo.B2CDhdInfo.PSGS : "-1";//快递公司
            makeDhdInfo.V_DHDBH = orderInfo.B2CDhdInfo.JLBH;//临时单号
            makeDhdInfo.V_DHFS = orderInfo.B2CDhdInfo.DHFS;
            makeDhdInfo.V_DDLY = orderInfo.B2CDhdInfo.DDLY;//订单来源
            // MakeDHD writes its exception text into the instance field _rMsg, which the next
            // check reads.
            makeDhdInfo = MakeDHD(makeDhdInfo, "B2CMakeDHDBASE", out _rMsg);
            

            // When the procedure raised an exception, makeDhdInfo is null. This test returns
            // before the next line dereferences it.
            if (_rMsg != "")
            {
                jlbh = "";
                _log.Error("B2CMakeDHDBASE", _rMsg);
                return false;
            }
            // Any message from the procedure other than blank or null, compared after trimming and
            // ignoring case, is treated as a business rejection: it is copied to _rMsg and jlbh is
            // cleared.
            if (!string.IsNullOrEmpty(makeDhdInfo.V_YHMSG.Trim()) && (makeDhdInfo.V_YHMSG.Trim().ToLower() != "null"))
            {
                jlbh = "";
                _rMsg = makeDhdInfo.V_YHMSG.Trim();
                _log.Error("B2CMakeDHDBASE", _rMsg);
                return false;
            }
            if (makeDhdInfo.V_YHMSG.Contains("active_over"))
            {
                jlbh = "";
                _rMsg = "活动已结束";
                _log.Error("B2CMakeDHDBASE", _rMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成临时订单
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool GenTmpOrder(string userId, string ddly, ref string jlbh)
        {
            // Asks B2CMAKETMPDHD for a temporary order number for this user and order source. All
            // message fields start empty so the procedure's outputs are not mixed with leftover
            // values.
            EntifyModel.Proc_B2CMAKETMPDHDInfo makeTmpDhd_Info = new EntifyModel.Proc_B2CMAKETMPDHDInfo();
            makeTmpDhd_Info.V_DDLY = ddly;
            makeTmpDhd_Info.V_ERRORMSG = "";
            makeTmpDhd_Info.V_YHMSG = "";
            makeTmpDhd_Info.V_HYID = userId;
            makeTmpDhd_Info.V_JLBH = "";
            makeTmpDhd_Info = MakeTMPDHD(makeTmpDhd_Info, out _rMsg);

            // _rMsg is the message from MakeTMPDHD. When it is non-empty, makeTmpDhd_Info is null
            // and must not be used.
            if (_rMsg != "")
            {
                jlbh = "";
                _log.Error("B2CMAKETMPDHD", _rMsg);
                return false;
            }

            // The user-facing V_YHMSG goes into _rMsg, while the technical V_ERRORMSG is the text
            // that gets logged.
            if (!string.IsNullOrEmpty(makeTmpDhd_Info.V_YHMSG.Trim()) && (makeTmpDhd_Info.V_YHMSG.Trim().ToLower() != "null"))
            {
                jlbh = "";
                _log.Error("B2CMAKETMPDHD", makeTmpDhd_Info.V_ERRORMSG);
                _rMsg = makeTmpDhd_Info.V_YHMSG.Trim();
                return false;
            }

            // Trimmed because the procedure's output may be padded. Callers such as B2COrderSubmit
            // store this value as the order's JLBH.
            jlbh = makeTmpDhd_Info.V_JLBH.Trim();
            return true;
        }

      /// <summary>
       /// 通过jlbh获取相应的订单信息
      /// </summary>
      /// <param name="jlbh"></param>
      /// <returns></returns>
        public DataTable getjlbhs(string jlbh)
        {
            // Returns orders with DDLX 0 whose DHDBH equals the given number, which are the rows
            // that point at it. OrderPayment walks them to mark them paid together with the main
            // order.
            string sql = "select * from B2C_DHD where DDLX =0 AND DHDBH=" + jlbh; 
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        ///B2CMakeDHDCARD
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool B2CCardOrderSumbint(OrderInfo orderInfo, out string jlbh)
        {
            jlbh = "";
            jlbh = orderInfo.B2CDhdInfo.JLBH;
            if (string.IsNullOrEmpty(jlbh))
            {

                // Unlike B2COrderSubmit, no temporary-order procedure is called here; the number
                // comes straight from the B2C_DHD counter through UpdateBHZT.
                jlbh = UpdateBHZT("B2C_DHD", this._dataProvider).ToString();
                orderInfo.B2CDhdInfo.JLBH = jlbh;
            }
            //2提交订单
            EntifyModel.Proc_B2CMAKEDHDBASEInfo makeDhdInfo = new EntifyModel.Proc_B2CMAKEDHDBASEInfo();
            makeDhdInfo.V_HYID = orderInfo.B2CDhdInfo.DHR;
            makeDhdInfo.V_DISTRICT = orderInfo.B2CDhdInfo.PSQYDM;//收货地区编码 
            makeDhdInfo.V_YHMSG = "";
            makeDhdInfo.V_ERRORMSG = "";
            makeDhdInfo.V_PSFS = orderInfo.B2CDhdInfo.PSFS;//配送方式
            makeDhdInfo.V_PSGS = orderInfo.B2CDhdInfo.PSFS == "0" ? orderInfo.B2CDhdInfo.PSGS : "-1";//快递公司
            makeDhdInfo.V_DHDBH = orderInfo.B2CDhdInfo.JLBH;//临时单号
            makeDhdInfo.V_DHFS = orderInfo.B2CDhdInfo.DHFS;
            makeDhdInfo.V_DDLY = orderInfo.B2CDhdInfo.DDLY;//订单来源
            // Same inputs as the base submit, but the procedure is B2CMakeDHDCARD.
            makeDhdInfo = MakeDHD(makeDhdInfo, "B2CMakeDHDCARD" , out _rMsg);
            

            if (_rMsg != "")
            {
                jlbh = "";
                _log.Error("B2CMakeDHDCARD", _rMsg);
                return false;
            }
            // A procedure rejection is copied to _rMsg but not logged, and there is no active_over
            // check, unlike B2COrderSubmit.
            if (!string.IsNullOrEmpty(makeDhdInfo.V_YHMSG.Trim()) && (makeDhdInfo.V_YHMSG.Trim().ToLower() != "null"))
            {
                jlbh = "";
                _rMsg = makeDhdInfo.V_YHMSG.Trim();
                return false;
            }
            return true;
        }

        #region 支付完成
        /// <summary>
        /// An empty user id returns "" without a query.
        /// </summary>
        public string GetCrmhyid(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return "";
            }

            // The crmhyid of the member row is returned. A missing member and an empty crmhyid
            // both give "".
            DataTable dthy = this._dataProvider.ExecuteTable("select crmhyid from B2C_HYXX where id=:USERID", new { USERID = userId });
            if (dthy != null && dthy.Rows.Count > 0)
            {
                return dthy.Rows[0]["crmhyid"].ToString();
            }
            return "";
        }

        /// <summary>
        /// 支付完成操作
        /// </summary>
        /// <param name="zfdbh"></param>
        /// <param name="bankId"></param>
        /// <param name="amount"></param>
        /// <param name="qid"></param>
        /// <param name="dTimefk"></param>
        /// <param name="bz"></param>
        /// <returns></returns>
        public bool OrderPayment(string zfdbh,string bankId, string amount, string qid,
            DateTime dTimefk, string bz, string jylx, string shpch, string JYJG)
        {
            // Records a payment notification. zfdbh is used both as the transaction number and as
            // the order JLBH. The card transaction row is written first and is not part of the
            // later transaction, so it stays even if marking the order paid fails.
            DataProvider.DAO dao = this._dataProvider.GetDao();

            B2C_XYKJLInfo xykjlInfo = new B2C_XYKJLInfo();
            EntifyModel.B2C_DHDInfo dhdInfo = new EntifyModel.B2C_DHDInfo();
            EntifyModel.B2C_DHDFKFSInfo fkfsInfo = new EntifyModel.B2C_DHDFKFSInfo();

            //先保存付款方式记录
            xykjlInfo.ZFDBH = zfdbh;
            // The payment time is stored through DateTime.ToString, so its text format follows the
            // current culture.
            xykjlInfo.JYSJ = dTimefk.ToString();
            xykjlInfo.KH = "";
            xykjlInfo.YHID = bankId;
            xykjlInfo.YHKLX = "";
            xykjlInfo.BZ = bz;
            xykjlInfo.JYLX = jylx;
            xykjlInfo.XFJE = amount;
            xykjlInfo.SXFJE = "0";
            xykjlInfo.YHPCH = qid;            
            xykjlInfo.SHPCH = shpch;
            xykjlInfo.JYJG = JYJG;
            // Without a bank id no transaction row is written. With one, the insert is skipped
            // when a row for the same (zfdbh, bank) pair already exists, so repeated notifications
            // add only one row.
            if (!string.IsNullOrEmpty(bankId))
            {
                B2C_XYKJLInfo[] xykjlInfos = dao.SelectList(new B2C_XYKJLInfo { ZFDBH = zfdbh, YHID = bankId }) as B2C_XYKJLInfo[];
                if (xykjlInfos == null || xykjlInfos.Length == 0)
                {
                    dao.Insert(xykjlInfo);
                }
            }
            //验证订单状态
            B2C_DHDInfo[] dhdInfos = dao.SelectList(new B2C_DHDInfo { JLBH = zfdbh }) as B2C_DHDInfo[];
            // An unknown order returns false, even though the transaction row may already have
            // been written.
            if (dhdInfos == null || dhdInfos.Length <= 0)
            {
                return false;
            }
            dhdInfo = dhdInfos[0];
            // Only status "0" or "12" is updated. Any other status returns true without changes,
            // so a late notification for an order that has moved on reports success.
            if (dhdInfo.STATUS != "0" && dhdInfo.STATUS != "12")
            {
                return true;
            }

            try
            {
                // An order already marked paid (FKQK neither empty nor "0") is left alone and the
                // method returns true. This makes repeated notifications harmless.
                if (dhdInfo.FKQK == "" || dhdInfo.FKQK == "0")
                {
                    this._dataProvider.BeginTransaction();
                    dhdInfo.JLBH = dhdInfo.JLBH;
                    dhdInfo.FKQK = "1";
                    dhdInfo.YHJZBJ = "1";
                    dhdInfo.FKRQ = dTimefk.ToString();
                    dao.Update(dhdInfo);

                    fkfsInfo.JLBH = dhdInfo.JLBH;
                    fkfsInfo.FKFS = bankId;

                    // A payment-method row for (order, bank) is inserted only when none exists.
                    // Its name comes from B2C_FKFS, or is empty when that method is missing, and
                    // its YFJE copies the order's PSJE.
                    if (dao.SelectCnt(fkfsInfo) <= 0)
                    {
                        B2C_FKFSInfo fkfsEntity = GetObject<B2C_FKFSInfo>(new B2C_FKFSInfo { ID = fkfsInfo.FKFS });
                        fkfsInfo.FKJE = amount;
                        fkfsInfo.FKFSNAME = fkfsEntity == null ? "" : fkfsEntity.NAME;
                        fkfsInfo.YFJE = dhdInfo.PSJE;
                        fkfsInfo.YHQID = "-1";

                        dao.Insert(fkfsInfo);
                    }

                    // Orders found by getjlbhs get the same paid flags and payment date as the
                    // main order, inside the same transaction.
                    DataTable dt_dhds = getjlbhs(dhdInfo.JLBH);
                    foreach (DataRow row_dhd in dt_dhds.Rows)
                    {
                        EntifyModel.B2C_DHDInfo dhd_tg = new EntifyModel.B2C_DHDInfo();
                        dhd_tg.JLBH = row_dhd["JLBH"].ToString();
                        dhd_tg.FKQK = "1";
                        dhd_tg.YHJZBJ = "1";
                        dhd_tg.FKRQ = dTimefk.ToString();
                        dao.Update(dhd_tg);
                    }

                    FkfsDAL fkfsDAL = new FkfsDAL();
                    // FkfsDAL receives the order, bank and zfdbh together with status "1" before
                    // the commit.
                    fkfsDAL.UpdateB2CDHDFKFS_BankStatus(dhdInfo.JLBH, bankId, zfdbh, "1");
                    this._dataProvider.CommitTransaction();
                }
            }
            catch (Exception e)
            {
                // Any exception in the block rolls back the order, child and payment-method writes
                // and returns false. The card transaction row written earlier is not rolled back.
                this._dataProvider.AbortTransaction();
                _log.Error("订单付款", dhdInfo.JLBH, e);
                return false;
            }
            return true;
        }

        #endregion

        #region 订单详情等

        public DataTable GetB2cDhdItemDzkFk(string jlbh)
        {
            // Groups the order's items by DZKLX and cjj, summing quantities, sjjhsl (NULL read as
            // 0) and YHJE, for a per-group view of payments.
            string strSql = "select sum(A.SPSL) spsl,nvl(sum(a.sjjhsl),0) SJJHSL,A.CJJ,C.DZKLX,sum(NVL(YHJE,0)) YHJE from B2C_DHDITEM A,B2C_DHD b,spxx_dzklx c,spxsm d,spxsmkc k where a.sp_id=D.xsmsp_id and a.fdbh=k.fdbh and C.SP_ID=k.hsmsp_id and k.xsmsp_id=D.xsmsp_id and B.JLBH=A.JLBH and B.JLBH=:JLBH group by dzklx,cjj";
            return this._dataProvider.ExecuteTable(strSql, new { JLBH = jlbh });
        }

        public DataTable B2CDHD_DSH()
        {
            // Returns orders of types 0, 4, 5, 6 or 7 in status 3 or 18 whose status row for step
            // 3 or 18 is more than 20 whole days old. Dates are truncated, so a record made on day
            // 1 qualifies on day 22 and not on day 21. Locked orders count only when SDR is 0.
            string sql = "SELECT D.JLBH,Z.CZRQ FROM B2C_DHD D, B2C_DHDZT Z WHERE D.JLBH = Z.JLBH(+) AND D.DDLX IN (0, 4, 5, 6, 7) AND D.STATUS IN (3,18) AND Z.STEP IN (3,18) AND (TO_DATE(TRUNC(SYSDATE)) - TO_DATE(TRUNC(Z.CZRQ)))>20 AND ((NVL(D.SD, 0) = 1 AND D.SDR = 0) OR NVL(D.SD, 0) = 0) ORDER BY D.JLBH ASC";
            return this._dataProvider.ExecuteTable(sql);
        }

        public bool IsOrderPaymentStatus(string JLBH)
        {
            string sql = "select count(1) from B2C_DHD where JLBH=:JLBH and status in (0,12) and nvl(fkqk,0)=0 and nvl(fkfs,0)=1";
            // True when the order is in status 0 or 12 with FKQK 0 and FKFS 1, NULL values read as
            // 0. count(1) always returns one row, so Rows[0][0] exists.
            return Convert.ToInt32(this._dataProvider.ExecuteTable(sql, new { JLBH = JLBH }).Rows[0][0]) > 0;
        }

        public EntifyModel.B2C_DHDInfo GetB2C_DHDInfo(string jlbh)
        {
            DataProvider.DAO dao = this._dataProvider.GetDao();
            EntifyModel.B2C_DHDInfo osDhd = new EntifyModel.B2C_DHDInfo();
            osDhd.JLBH = jlbh;
            // Takes the first B2C_DHD object matching this JLBH, or null when none matches.
            // GetB2cDhdInfo below does the same with the other SelectList overload.
            object[] objs = dao.SelectList(1, 0, osDhd);
            if (objs == null || objs.Length == 0)
            {
                return null;
            }
            return (EntifyModel.B2C_DHDInfo)objs[0];
        }


        /// <summary>
        /// 获取要付款的信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetDHDFkqkinfo(string jlbh, string userId)
        {
            // DHDJE is the amount still due: xsje plus psje plus hwgsj, minus all payment rows of
            // the order. Example: 100 + 10 + 5 - 30 = 85. XSZE is xsje plus psje. Filtering on dhr
            // means another member's order returns no rows.
            string sql = "select nvl(XSJE,0) + nvl(PSJE,0) + nvl(HWGSJ,0) -(SELECT nvl(sum(fkje), 0) fROM B2C_DHDFKFS WHERE JLBH = a.jlbh) DHDJE,FKFS,HDFKFS,nvl(FKQK,0) FKQK,PSFS,0 JF,(nvl(XSJE,0)+nvl(PSJE,0)) as XSZE,dhrq,SHRMC,SHRADDRESS,SHRPOST,SHRMPHONE,SHRPHONE From B2C_DHD a where jlbh=:JLBH and dhr=:DHR ";
            return this._dataProvider.ExecuteTable(sql, new { JLBH = jlbh, DHR = userId });
        }

        /// <summary>
        /// 获取优惠信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="fkfsid"></param>
        /// <returns></returns>
        public DataTable GetFkfsCxInfo(string jlbh, string fkfsid)
        {
            string sql = "select A.jlbh,A.cxdbh,A.fkfs,a.fkje,nvl(a.cxje,0) cxje,b.id,b.name,b.url,b.target from B2C_DHDFKFScx A,b2c_fkfs b where a.fkfs=b.id(+) and isshow=1 and jlbh=:JLBH ";
            // The method filter is added only when an id is given. The FKFS parameter is passed in
            // both cases, with "" when unused.
            if (!string.IsNullOrEmpty(fkfsid))
            {
                sql += " and A.fkfs=:FKFS ";
            }
            else
            {
                fkfsid = "";
            }
            return this._dataProvider.ExecuteTable(sql, new { JLBH = jlbh, FKFS = fkfsid });
        }


        public string GetDHD_SPNAME(string jlbh, string userid)
        {
            // The placeholder name stays when the order has no items or belongs to another member.
            string retStr = "未知商品";
            string sql = "select b.spname  from B2C_DHD a, B2C_DHDITEM b where a.jlbh = b.jlbh and a.jlbh = :JLBH and a.dhr = :DHR order by b.spname";
            DataTable dt = this._dataProvider.ExecuteTable(sql, new { JLBH = jlbh, DHR = userid });
            if (dt != null && dt.Rows.Count > 0)
            {
                retStr = "";
                for (int i = 0; i < dt.Rows.Count; i ++ )
                {
                    retStr = retStr+ dt.Rows[i]["SPNAME"].ToString() + ",";
                }
                // Names are joined in spname order with a trailing comma that is then removed:
                // items A and B give A,B.
                retStr = retStr.Substring(0, retStr.Length - 1);
            }
            return retStr;
        }
        #endregion

        #region  订单列表

        /// <summary>
        /// 订单查询语句
        /// </summary>
        /// <returns></returns>
        public string OrderSrchSql(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr)
        {
            // Header columns of the order list. Code columns are turned into labels through
            // B2C_DEFINE by type, and the step 1 to 5 dates and operators come from B2C_DHDZT. The
            // text ends mid select list; one of the two branches below adds the final DHRMC column
            // and the FROM clause.
            string strsql = @"select  (select MC From B2C_DEFINE where type=101 and id=nvl(D.fkqk,0)) as FKQKMC,
                                 (select MC From B2C_DEFINE where type=103 and id=D.DHFS) as DHFSNAME,
                                 (select MC From B2C_DEFINE where type=104 and id=D.DDLX) as DDLXNAME,
                                 (select MC From B2C_DEFINE where type=109 and id=D.DDLY) as DDLYNAME,
                                 (select MC From B2C_DEFINE where type=100 and ID= D.status) STATUSMC ,
                                 (select MC from B2C_ZTDDDEF where id=D.ztdd) ZTDDMC,
                                 (select mc From B2C_DEFINE where type=105 and id=fkfs) FKFS,nvl(FKQK,0),D.SHRMC,
                                 (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=1 and jlbh = D.jlbh) ZXRQ,
                                 (select CZRMC from B2C_DHDZT where step=1 and jlbh = D.jlbh) ZXRMC,
                                 (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=3 and jlbh = D.jlbh) FHRQ,
                                 (select CZRMC from B2C_DHDZT where step=3 and jlbh = D.jlbh) FHRMC,
                                 (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=2 and jlbh = D.jlbh)PHRQ,
                                 (select CZRMC from B2C_DHDZT where step=2 and jlbh = D.jlbh) PHRMC,
                                 (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=4 and jlbh = D.jlbh) QRRQ,
                                 (select CZRMC from B2C_DHDZT where step=4 and jlbh = D.jlbh) QRRMC,
                                 (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=5 and jlbh = D.jlbh) ZZRQ,
                                 (select CZRMC from B2C_DHDZT where step=5 and jlbh = D.jlbh)ZZRMC,
                                 (select MC from B2C_DEFINE where type=102 and id=D.psfs) PSFS,
                                 (select mphone from B2C_HYXX where id=D.dhr) dhrmphone,
                                 D.STATUS,D.JLBH,SHRADDRESS,SHRMPHONE,to_char(DHRQ,'YYYY-MM-DD hh24:mi') DHRQ,PSQYMC,NVL(D.PSJE,0) PSJE,DHDBH,
                                 PSFS as PSFSTYPE,to_char(FKRQ,'YYYY-MM-DD hh24:mi') FKRQ,CASE D.SD WHEN 0 THEN '未锁定' WHEN 1 THEN '锁定' END SD,D.SDRMC,NVL(D.SD,0) SDSTATUS,case f.status when 1 then '已开发票' else '未开发票' END FP_YKSTATUS,
                                 ";
            //订单树，需要根据订单类型进行过滤，不需要把调货、销退单查询出来，否则会影响订单金额统计
            if (!string.IsNullOrEmpty(srchinfo.DHRMC))
            {
                // Filtering by member name needs B2C_HYXX in the FROM clause, joined on dhr and
                // matched with LIKE '%name%'.
                strsql = strsql + @"T.WOOL_NAME AS DHRMC
                         from B2C_DHD D,B2C_HYXX T,B2C_DHDFPJL F where (1=1) and D.dhr=T.id and T.WOOL_NAME like '%" + EscapeSql(srchinfo.DHRMC) + "%'";
            }
            else
            {
                // Without a name filter the member name is a scalar subquery, and B2C_HYXX stays
                // out of the joins.
                strsql += @"(select WOOL_NAME FROM B2C_HYXX WHERE ID=D.DHR) DHRMC
                         from B2C_DHD D,B2C_DHDFPJL F where (1=1)";

            }
            // The list includes type 1 and then excludes it, so orders of types 0, 4, 5, 6 and 7
            // remain. The invoice table is outer-joined, so orders without an invoice still
            // appear.
            strsql += "  and D.ddlx in (0,1,4,5,6,7) and D.ddlx<>1 and D.jlbh = f.jlbh(+)";

            if (!string.IsNullOrEmpty(srchinfo.JLBH))
            {
                strsql = strsql + " and D.jlbh =" + srchinfo.JLBH;
            }

            if (!string.IsNullOrEmpty(srchinfo.PSFS))
            {
                strsql = strsql + " and D.psfs = " + srchinfo.PSFS;
            }

            if (!string.IsNullOrEmpty(srchinfo.SPNAME))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDITEM where SPNAME LIKE '%" + EscapeSql(srchinfo.SPNAME) + "%')";
            }

            if (!string.IsNullOrEmpty(srchinfo.STATUS))
            {
                // A STATUS value containing in is appended as raw SQL: in (3,4) becomes and
                // D.status in (3,4). Any other value is compared with =.
                if (srchinfo.STATUS.Contains("in"))
                {
                    strsql = strsql + " and D.status " + srchinfo.STATUS;
                }
                else
                {
                    strsql = strsql + " and D.status = " + srchinfo.STATUS;
                }
            }

            if (!string.IsNullOrEmpty(srchinfo.FKQK))
            {

                strsql = strsql + " and nvl(D.fkqk,0) =" + srchinfo.FKQK;

            }

            if (!string.IsNullOrEmpty(srchinfo.KDDH))
            {
                strsql = strsql + " and D.kdjlbh = " + srchinfo.KDDH;
            }

            if (!string.IsNullOrEmpty(srchinfo.YDH))
            {
                strsql = strsql + " and D.psdjh = " + srchinfo.YDH;
            }

            if (!string.IsNullOrEmpty(srchinfo.FKFS))
            {
                strsql = strsql + " and D.fkfs = " + srchinfo.FKFS;
            }

            if (!string.IsNullOrEmpty(srchinfo.SHRADDRESS))
            {
                strsql = strsql + " and D.shraddress LIKE '%" + EscapeSql(srchinfo.SHRADDRESS) + "%'";
            }

            if (!string.IsNullOrEmpty(srchinfo.MPHONE))
            {
                strsql = strsql + " and nvl(D.shrmphone,(select mphone from B2C_HYXX where id=D.dhr)) LIKE '%" + EscapeSql(srchinfo.MPHONE) + "%'";
            }

            if (!string.IsNullOrEmpty(srchinfo.ZXRMC))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrmc like '%" + EscapeSql(srchinfo.ZXRMC) + "%')";
            }
            // Every date filter passes text to to_date with the mask yyyy-MM-dd hh24:mi:ss, so
            // callers must supply both date and time in that form.
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_S))
            {
                strsql = strsql + " and D.dhrq>=to_date('" + srchinfo.DHRQ_S + "','yyyy-MM-dd hh24:mi:ss')";
            }

            if (!string.IsNullOrEmpty(srchinfo.DHRQ_E))
            {
                strsql = strsql + " and D.dhrq<=to_date('" + srchinfo.DHRQ_E + "','yyyy-MM-dd hh24:mi:ss')";
            }

            // The ZXRQ, PHRQ, FHRQ and QRRQ ranges test B2C_DHDZT rows at steps 1, 2, 3 and 4
            // respectively, and each bound adds its own IN subquery.
            if (!string.IsNullOrEmpty(srchinfo.ZXRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrq>= to_date('" + srchinfo.ZXRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.ZXRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrq<= to_date('" + srchinfo.ZXRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }

            if (!string.IsNullOrEmpty(srchinfo.PHRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=2 and czrq>= to_date('" + srchinfo.PHRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.PHRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=2 and czrq<= to_date('" + srchinfo.PHRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }


            if (!string.IsNullOrEmpty(srchinfo.FHRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=3 and czrq>= to_date('" + srchinfo.FHRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.FHRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=3 and czrq<= to_date('" + srchinfo.FHRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }


            if (!string.IsNullOrEmpty(srchinfo.QRRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=4 and czrq>= to_date('" + srchinfo.QRRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.QRRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=4 and czrq<= to_date('" + srchinfo.QRRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }

            if (!string.IsNullOrEmpty(srchinfo.FKRQ_S))
            {
                strsql = strsql + " and D.fkrq>= to_date('" + srchinfo.FKRQ_S + "','yyyy-MM-dd hh24:mi:ss')";
            }
            if (!string.IsNullOrEmpty(srchinfo.FKRQ_E))
            {
                strsql = strsql + " and D.fkrq<= to_date('" + srchinfo.FKRQ_E + "','yyyy-MM-dd hh24:mi:ss')";
            }

            if (!string.IsNullOrEmpty(srchinfo.DHFS))
            {
                strsql = strsql + " and D.dhfs = " + srchinfo.DHFS;
            }

            if (!string.IsNullOrEmpty(srchinfo.DDLX))
            {
                strsql = strsql + " and D.ddlx =" + srchinfo.DDLX;
            }
            if (!string.IsNullOrEmpty(srchinfo.DDLY))
            {
                strsql = strsql + " and D.ddly =" + srchinfo.DDLY;
            }

            // Any non-empty FP_YKSTATUS adds the invoiced condition; the value itself is never
            // read.
            if (!string.IsNullOrEmpty(srchinfo.FP_YKSTATUS))
            {
                strsql += " and exists(select 1 from B2C_DHDFPJL where jlbh = D.jlbh and status=1)";
            }

            if (!string.IsNullOrEmpty(srchinfo.DHRMPHONE))
            {
                strsql += " and exists(select 1 from B2C_HYXX where id=D.dhr and mphone='" + EscapeSql(srchinfo.DHRMPHONE) + "')";
            }

            if (!string.IsNullOrEmpty(srchinfo.ZFFS))
            {
                strsql += " and exists(select 1 from B2C_DHDFKFS m where m.jlbh = D.jlbh and m.fkfs = " + srchinfo.ZFFS + ")";
            }

            //是否预付
            if (!string.IsNullOrEmpty(srchinfo.QHBJ))
            {
                strsql = strsql + " and nvl(D.qhbj,0)=" + srchinfo.QHBJ;
            }

            // PERSON_ID "0" skips the department check. Other users see orders whose DEPTID lies
            // under a department they are granted, matched by BMDM prefix through LIKE
            // C.BMDM||'%'.
            if (CurrentUsr.PERSON_ID != "0")
            {
                strsql = strsql + @" and exists(select 1 FROM BM C,B2C_CZYBMQX B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
            }
            // Applied for every user: an order that is locked shows only when its sdr is the
            // current user; unlocked orders always show.
            strsql = strsql + @" and (D.jlbh in (select jlbh from B2C_DHD where sdr=" + CurrentUsr.PERSON_ID + ") or nvl(D.sd,0)=0)";
            // No ORDER BY is added here. GetOrderList wraps this text and sorts by dhrq
            // descending.
            return strsql;
        }

        /// <summary>
        /// 订单检验查询语句
        /// </summary>
        /// <returns></returns>
        public string OrderCheckSrchSql(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr)
        {
            // Column list for orders awaiting check, including channel name and number. Like
            // OrderSrchSql, it is finished by the DHRMC branch that follows.
            string strsql = @"select  (select MC From B2C_DEFINE where type=101 and id=nvl(D.fkqk,0)) as FKQKMC,
                                 (select MC From B2C_DEFINE where type=103 and id=D.DHFS) as DHFSNAME,
                                 (select MC From B2C_DEFINE where type=104 and id=D.DDLX) as DDLXNAME,
                                 (select MC From B2C_DEFINE where type=109 and id=D.DDLY) as DDLYNAME,
                                 (select MC From B2C_DEFINE where type=100 and ID= D.status) STATUSMC ,
                                 (select MC from B2C_ZTDDDEF where id=D.ztdd) ZTDDMC,
                                 (select NAME from CHANNEL where CODE=D.CHANNEL_CODE) CHANNEL_NAME,
                                 (select mc From B2C_DEFINE where type=105 and id=fkfs) FKFS,nvl(FKQK,0),DHSL,D.SHRMC,
                                 (select MC from B2C_DEFINE where type=102 and id=D.psfs) PSFS,
                                 D.CHANNEL_JLBH, D.JLBH ID,D.STATUS,D.JLBH,SHRADDRESS,SHRMPHONE,to_char(DHRQ,'YYYY-MM-DD hh24:mi') DHRQ,D.PSQYMC,NVL(D.PSJE,0) PSJE,D.DHDBH,D.XSJE,D.BZ,
                                 PSFS as PSFSTYPE,FKRQ,CASE D.SD WHEN 0 THEN '未锁定' WHEN 1 THEN '锁定' END SD,D.SDRMC,NVL(D.SD,0) SDSTATUS,
                                 ";
            // Both branches join B2C_DHDITEM M, so an order appears once per item.
            // GetOrderCheckCount and GetOrderCheckList therefore apply DISTINCT around this query.
            if (!string.IsNullOrEmpty(srchinfo.DHRMC))
            {
                strsql = strsql + @"T.WOOL_NAME AS DHRMC
                         from B2C_DHD D,B2C_HYXX T,B2C_DHDITEM M";
            }
            else
            {
                strsql += @"(select WOOL_NAME FROM B2C_HYXX WHERE ID=D.DHR) DHRMC
                         from B2C_DHD D,B2C_DHDITEM M";
            }

            // Fixed conditions: status 0, type other than 1, source in 0, 3, 4, 5, 8 or 9, and
            // either FKFS 0 or FKFS 1 with FKQK 1.
            strsql += @" where (1=1) and D.ddlx<>1 and D.status=0 and ddly in (0,3,4,5,8,9) and (D.FKFS=0 OR (D.FKFS=1 AND D.FKQK=1)) and D.JLBH=M.JLBH";
            // The join condition to T is added only in the branch that put B2C_HYXX T into the
            // FROM clause.
            if (!string.IsNullOrEmpty(srchinfo.DHRMC))
            {
                strsql = strsql + " and D.dhr=T.id and T.WOOL_NAME like '%" + EscapeSql(srchinfo.DHRMC) + "%'";
            }

            if (!string.IsNullOrEmpty(srchinfo.JLBH_S))
            {
                strsql = strsql + " and D.jlbh >=" + srchinfo.JLBH_S;
            }
            if (!string.IsNullOrEmpty(srchinfo.JLBH_E))
            {
                strsql = strsql + " and D.jlbh <=" + srchinfo.JLBH_E;
            }
            if (!string.IsNullOrEmpty(srchinfo.FKQK))
            {

                strsql = strsql + " and nvl(D.fkqk,0) =" + srchinfo.FKQK;

            }
            if (!string.IsNullOrEmpty(srchinfo.PSFS))
            {
                strsql = strsql + " and D.psfs = " + srchinfo.PSFS;
            }
            if (!string.IsNullOrEmpty(srchinfo.DHFS))
            {
                strsql = strsql + " and D.dhfs = " + srchinfo.DHFS;
            }
            if (!string.IsNullOrEmpty(srchinfo.CHANNEL))
            {
                strsql = strsql + " and D.channel_code = " + srchinfo.CHANNEL;
            }

            if (!string.IsNullOrEmpty(srchinfo.CHANNEL_JLBH))
            {
                strsql = strsql + " and D.channel_jlbh = " + srchinfo.CHANNEL_JLBH;
            }

            if (!string.IsNullOrEmpty(srchinfo.DHRQ_S))
            {
                strsql = strsql + " and D.dhrq>=to_date('" + srchinfo.DHRQ_S + "','yyyy-MM-dd hh24:mi:ss')";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_E))
            {
                strsql = strsql + " and D.dhrq<=to_date('" + srchinfo.DHRQ_E + "','yyyy-MM-dd hh24:mi:ss')";
            }
            if (!string.IsNullOrEmpty(srchinfo.B2CSHDM))
            {
                strsql = strsql + " and M.SHDM=" + srchinfo.B2CSHDM;
            }
            if (!string.IsNullOrEmpty(srchinfo.MDID))
            {
                strsql = strsql + " and M.FDBH=" + srchinfo.MDID;
            }
            // Same department and lock rules as OrderSrchSql.
            if (CurrentUsr.PERSON_ID != "0")
            {
                strsql = strsql + @" and exists(select 1 FROM BM C,B2C_CZYBMQX B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
            }
            strsql = strsql + @" and (D.jlbh in (select jlbh from B2C_DHD where sdr=" + CurrentUsr.PERSON_ID + ") or nvl(D.sd,0)=0)";
            // This text already ends with ORDER BY; the callers still wrap it and sort again by
            // dhrq.
            strsql += @" order by dhrq desc";
            return strsql;
        }

        /// <summary>
        /// 订单退货查询语句
        /// </summary>
        /// <returns></returns>
        public string OrderThSrchSql(OrderThSrchInfo srchinfo, XTCZYInfo CurrentUsr)
        {
            // The providerName app setting chooses between MySQL and Oracle-style SQL in the
            // branches below. A missing setting makes the later ToLower calls throw.
            string dllname = System.Configuration.ConfigurationManager.AppSettings["providerName"];
            // Return orders store their amounts and quantities as negatives (makethd writes them
            // that way), so they are multiplied by -1 for display. YXSJE is the total of the
            // original order named by DHDBH.
            string strsql = @" select DISTINCT D.JLBH,DHDBH,DHR,DHRQ,U.NAME DHRMC,U.CRMHYK_NO,((-1)*nvl(D.XSJE,0)) XSJE,
                            (select xsje+psje+hwgsj from B2C_DHD where D.dhdbh=jlbh) YXSJE,
                            (-1)*DHSL DHSL,D.STATUS,DDLX,D.BZ,(nvl(D.xsje,0)*(-1))+(nvl(D.psje,0)*(-1))+(nvl(D.hwgsj,0)*(-1)) THZE,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=1 and jlbh = D.jlbh) ZXRQ,
                            (select CZRMC from B2C_DHDZT where step=1 and jlbh = D.jlbh) ZXRMC,";
            // Lists the payment method names of the original order: GROUP_CONCAT on MySQL,
            // wm_concat converted to text otherwise.
            if (dllname.ToLower().Contains("mysql"))
            {
                strsql = strsql + @" (select GROUP_CONCAT(DISTINCT F.name) from B2C_FKFS F,B2C_DHDFKFS DF where DF.jlbh=dhdbh and DF.fkfs=F.id) FKFS,";

            }
            else
            {
                strsql = strsql + @" (select to_char(wm_concat(F.name)) from B2C_FKFS F,B2C_DHDFKFS DF where DF.jlbh=dhdbh and DF.fkfs=F.id) FKFS, ";
            }
            // YDDQZT labels the return by the original order's status: -1 when it is missing, 4,
            // 3, or anything else. TH_STATUS_CN labels the return's own status, with a separate
            // case for type 6 in status 4. The joins to shop and store tables keep only items
            // whose SHDM and FDBH match both.
            strsql += @"  (select mc from B2C_DEFINE where type=103 and id=D.dhfs) DHFSNAME,             
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=9 and jlbh = D.jlbh)TKRQ,
                            (select CZRMC from B2C_DHDZT where step=9 and jlbh = D.jlbh) TKRMC,Y.SHMC SHMC,Y.SHDM SHDM,Z.MDMC AS FDMC,
                            (case (select nvl(STATUS,-1) from B2C_DHD where jlbh=D.dhdbh) when -1 then '' when 4 then '正常退单' when 3 then '拒收' else '取消退单' end) YDDQZT,
                            (case D.STATUS when 0 then '已申请退货' when 1 then '已同意退货' when 4 then case ddlx when 6 then '货到付款退单' else '已确认收货' end  when 6 then '待处理' when 9 then '已确认退款' when 10 then '不同意退货 ' end) as TH_STATUS_CN
                            from B2C_DHD D LEFT JOIN B2C_HYXX U ON D.DHR=U.ID ,B2C_DHDITEM N, B2C_SHDY Y,B2C_MDDY Z where D.JLBH=N.JLBH  AND DDLX in (1,6)
                                       AND N.SHDM=Y.SHDM
                                       AND N.FDBH=Z.ERPMDID
                                       AND N.SHDM=Z.SHDM";
            // An optional DDLX filter narrows the fixed type list (1, 6) to a single type.
            if (!string.IsNullOrEmpty(srchinfo.DDLX))
            {
                strsql = strsql + " and D.ddlx = " + srchinfo.DDLX;
            }

            // OPTYPE sh and zz each restrict status to a fixed pair and require a member (DHR).
            // Any other OPTYPE adds nothing.
            if (srchinfo.OPTYPE == "sh")
            {
                strsql += " and D.STATUS in (0,6) and DHR is not null";
            }
            if (srchinfo.OPTYPE == "zz")
            {
                strsql += " and D.STATUS in (0,1) and DHR is not null";
            }
            if (!string.IsNullOrEmpty(srchinfo.JLBH))
            {
                strsql = strsql + " and D.jlbh = " + srchinfo.JLBH;
            }
            if (!string.IsNullOrEmpty(srchinfo.DHDBH))
            {
                strsql = strsql + " and D.dhdbh = " + srchinfo.DHDBH;
            }
            if (!string.IsNullOrEmpty(srchinfo.WOOL_NAME))
            {
                strsql = strsql + " and U.WOOL_NAME like '%" + EscapeSql(srchinfo.WOOL_NAME) + "%'";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_S))
            {
                // These date filters take date-only text (yyyy-mm-dd). The end date adds one day
                // and uses <, so the whole end day is included.
                strsql = strsql + " and D.DHRQ>=to_date('" + srchinfo.DHRQ_S + "','yyyy-mm-dd')";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_E))
            {
                strsql = strsql + " and D.DHRQ<to_date('" + srchinfo.DHRQ_E + "','yyyy-mm-dd')+1";
            }

            if (!string.IsNullOrEmpty(srchinfo.QRRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=4 and czrq>= to_date('" + srchinfo.QRRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.QRRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=4 and czrq<= to_date('" + srchinfo.QRRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }

            if (!string.IsNullOrEmpty(srchinfo.DHFS))
            {
                strsql = strsql + " and D.dhfs=" + srchinfo.DHFS;
            }

            if (!string.IsNullOrEmpty(srchinfo.ZXR))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrmc like '%" + EscapeSql(srchinfo.ZXR) + "%')";
            }
            if (!string.IsNullOrEmpty(srchinfo.ZXRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrq>= to_date('" + srchinfo.ZXRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.ZXRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=1 and czrq<= to_date('" + srchinfo.ZXRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }

            if (!string.IsNullOrEmpty(srchinfo.TKR))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=9 and czrmc like '%" + srchinfo.TKR + "%')";
            }
            if (!string.IsNullOrEmpty(srchinfo.TKRQ_S))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=9 and czrq>= to_date('" + srchinfo.TKRQ_S + "','yyyy-MM-dd hh24:mi:ss'))";
            }
            if (!string.IsNullOrEmpty(srchinfo.TKRQ_E))
            {
                strsql = strsql + " and D.jlbh in (select jlbh from B2C_DHDZT where jlbh=D.jlbh and step=9 and czrq<= to_date('" + srchinfo.TKRQ_E + "','yyyy-MM-dd hh24:mi:ss'))";
            }

            // STATUS "-1" means no status filter. The same value picks the TKRQ ordering below.
            if (srchinfo.STATUS != "-1")
            {
                strsql = strsql + " and D.status=" + srchinfo.STATUS;
            }

            // TDLX 1, 2 and 3 keep returns whose original order has status 4, status 3, or
            // neither. Other values add nothing.
            if (!string.IsNullOrEmpty(srchinfo.TDLX))
            {
                if (srchinfo.TDLX == "1")
                {
                    strsql += @" and exists (select 1 from B2C_DHD where jlbh=D.dhdbh and status=4)";
                }
                if (srchinfo.TDLX == "2")
                {
                    strsql += @" and exists (select 1 from B2C_DHD where jlbh=D.dhdbh and status=3)";
                }
                if (srchinfo.TDLX == "3")
                {
                    strsql += @" and exists (select 1 from B2C_DHD where jlbh=D.dhdbh and status not in(3,4))";
                }
            }

            if (CurrentUsr.PERSON_ID != "0")
            {
                strsql = strsql + @" and exists(select 1 FROM BM C,B2C_CZYBMQX B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
            }
            strsql = strsql + @" and (D.jlbh in (select jlbh from B2C_DHD where sdr=" + CurrentUsr.PERSON_ID + ") or nvl(D.sd,0)=0)";
            // The sort key depends on STATUS. Status 0 sorts by order date, status 1 or 4 by check
            // date, and -1 by refund date, with nulls last on both providers. Other statuses get
            // no ORDER BY.
            if (srchinfo.STATUS == "0")
            {
                if (dllname.ToLower().Contains("mysql"))
                {
                    strsql += " ORDER BY ISNULL(DHRQ),DHRQ ";
                }
                else
                {
                    strsql += " order by dhrq nulls last";
                }

            }
            if (srchinfo.STATUS == "1" || srchinfo.STATUS == "4")
            {
                if (dllname.ToLower().Contains("mysql"))
                {
                    strsql += " ORDER BY ISNULL(ZXRQ),ZXRQ ";
                }
                else
                {
                    strsql += " order by zxrq nulls last";

                }
            }
            if (srchinfo.STATUS == "-1")
            {
                if (dllname.ToLower().Contains("mysql"))
                {
                    strsql += " ORDER BY ISNULL(TKRQ),TKRQ ";
                }
                else
                {
                    strsql += " order by tkrq nulls last";

                }
            }

            return strsql;
        }

        /// <summary>
        ///获取订单数
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public int GetOrderCount(OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                int DataCount = 0;
                // Counts the rows of the full search query wrapped as a subquery.
                string strsql = "select count(1) from (" + OrderSrchSql(oB2cDhdInfo, CurrentUsr) + ")";
                DataCount = int.Parse(_dataProvider.ExecuteTable(strsql).Rows[0][0].ToString());

                return DataCount;

            }
            catch (Exception)
            {

                throw;
            }
        }
        public DataTable GetOrderList(int pageSize, int pageIndex, OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                string strOrderSql = "select * from (" + OrderSrchSql(oB2cDhdInfo, CurrentUsr) + ") order by dhrq desc";
                // The provider's paged ExecuteTable overload selects the requested page of the
                // sorted query.
                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strOrderSql);
                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }
        #endregion

        #region 订单检验操作



        /// <summary>
        /// 订单检验详情获取
        /// </summary>
        /// <returns></returns>
        public DataTable GetOrderCheckSPITEM(string jlbh)
        {

            // Lists the order's lines with product name, department and the type 0 product code.
            // Department and code are outer joins, so lines missing them still appear.
            string strCheckSql = @"select D.jlbh,D.sp_id,m.name,b.dept_name,D.spsl,D.zkje,D.lsdj,D.cjj,D.xsje,D.htzkje, p.key spcode from B2C_DHDitem d, bm b, spxsm m,(select xsmsp_id,key from   spxsm_dm where type=0) p where m.xsmsp_id=p.xsmsp_id(+)  and D.sp_id = m.xsmsp_id and D.deptid = b.deptid(+) and D.jlbh=" + jlbh;
            DataTable dsData = _dataProvider.ExecuteTable(strCheckSql);
            return dsData;
        }

        #endregion

        #region 订单详情操作

        public EntifyModel.B2C_DHDInfo GetB2cDhdInfo(string jlbh)
        {
            DataProvider.DAO dao = this._dataProvider.GetDao();
            // Returns the first match, or null when the order does not exist.
            EntifyModel.B2C_DHDInfo[] objs = dao.SelectList(new EntifyModel.B2C_DHDInfo { JLBH = jlbh }) as EntifyModel.B2C_DHDInfo[];
            if (objs == null || objs.Length <= 0)
            {
                return null;
            }
            return objs[0];
        }

        /// <summary>
        /// 获取订单主表
        /// </summary>
        /// <returns></returns>
        public DataTable Get_dhd(string jlbh)
        {
            // PSJE is shown without MEALFEE, which has its own column. XSZJE is xsje plus psje.
            // Invoice fields come from a left join, so an order without an invoice record still
            // returns one row with NULL invoice columns.
            string strdhdSql = @"select A.TERMINAL,A.SCBZ,A.STATUS STATUS1,(SELECT MC FROM B2C_DEFINE WHERE TYPE=100 AND ID=nvl(a.STATUS,0)) STATUS,A.ZTDD,A.BZ,
            A.JLBH,A.DHR,A.DHR DHRMC,A.DHRQ,
            A.DHSL,A.FKFS,A.SHRMC,A.SHRADDRESS,A.SHRPOST,A.SHRPHONE,A.SHRMPHONE,case NVL(b.FPLX,0) when 0 then '普通' when 1 then '增值税' end FPLX,case nvl(b.FPTYPE,0) when 0 then '个人' when 1 then '单位' end FPTYPE,
            b.FPNR,A.MS,A.FKQK,A.PSQYMC,(NVL(PSJE,0)-nvl(MEALFEE,0)) PSJE,nvl(MEALFEE,0) MEALFEE,(nvl(XSJE,0)+NVL(psje,0)) XSZJE,
            b.fptype dhd_fptype,b.fptt,b.Z_nsrsbh,b.z_zcdC,b.z_zcdh,b.z_khyh,b.z_yhzh,b.fplx dhd_fplx,A.ddlx,A.fp_status,
            case A.PSFS when 0 then '送货到家' when 1 then '到商场自提' end PSFS,A.PSFS as PSFSDM,A.PSQYDM,NVL(A.PSJESJ,0) PSJESJ,NVL(A.PSGSSJ,0) PSGSSJ,A.PSGS,NVL(A.FKFS,0) FKSF,NVL(HDFKFS,'0') HDFKFS,A.FKRQ,
            A.XSJE as TOTAL_JE,A.XWSHRQ,A.PSDJH,A.SD,A.SDR,A.SDRQ,A.DDZL,A.CHANNEL_JLBH DHDBH,A.DDLY,A.CWSHBJ,A.TGJLBH,C.PSRMC,C.PSRDH 
            from B2C_DHD A left join B2C_DHDFPJL b  on A.jlbh =b.jlbh LEFT JOIN B2C_EXPRESS C ON A.KDJLBH=C.JLBH  where 1=1 and A.jlbh=" + jlbh;
            return this._dataProvider.ExecuteTable(strdhdSql);
        }

        /// <summary>
        /// 获取优惠券列表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_YHQ(string jlbh)
        {
            // Lists the order's payment rows whose method has isyhq 1, with the coupon name from
            // yhqdef.
            string sql = "select a.fkfs,a.yhqid,(select yhqmc from yhqdef where yhqid=a.yhqid) as yhqmc,a.fkje from B2C_DHDFKFS a,B2C_FKFS b where a.fkfs=b.id  and b.isyhq=1 and jlbh=" + jlbh;
            return this._dataProvider.ExecuteTable(sql);
        }

        public DataTable GetDHD_FdInfo(string jlbh)
        {
            // Returns the type 0 orders that point at this one through DHDBH, excluding status 12.
            string sql = "select jlbh From B2C_DHD where dhdbh=" + jlbh + " and ddlx=0 and status !=12";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取付款方式
        /// </summary>
        /// <returns></returns>

        public DataTable Get_FKFS(string jlbh)
        {
            // Lists visible methods that are coupons, of type 2 or 3, or of the type equal to the
            // order's FKFS.
            string sql = "select ID,NAME from B2C_FKFS where ISSHOW = 1 and (isyhq=1 or type=2 or type=3 or TYPE=(select fkfs from B2C_DHD where jlbh = " + jlbh + "))";
            return this._dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 获取订单付款信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetDHDFkfs(string jlbh, string ddly)
        {
            string sql = "SELECT F.ID,F.NAME,nvl(D.FKJE,0) FKJE FROM B2C_DHDFKFS D,B2C_FKFS F WHERE D.FKFS=F.ID";
            //这些订单来源不能选择支付宝二维码
            if (ddly == "10" || ddly == "8")
            {
                // The exclusion applies only to the two order sources named; other sources list
                // every method.
                sql += " AND D.FKFS<>41";
            }
            sql = sql + "  AND D.JLBH=" + jlbh;
            return this._dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 获取付款方式信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="fkfsId"></param>
        /// <returns></returns>
        public DataTable Get_FKFSJE(string jlbh, string fkfsId)
        {
            string sql = "SELECT FKJE FROM B2C_DHDFKFS WHERE JLBH=" + jlbh + " AND FKFS=" + fkfsId;
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取发票信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_fpxx(string jlbh)
        {
            string strsql = @"select b.fp_status,a.* from B2C_DHDFPJL a,B2C_DHD b where b.fp_status=1 and a.jlbh=b.jlbh and a.jlbh=" + jlbh;
            return this._dataProvider.ExecuteTable(strsql);
        }

        /// <summary>
        /// 获取打印记录
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetPrint(string jlbh)
        {
            // An empty jlbh lists all valid print records, sorted by order and then latest print
            // first.
            string strsql = @"select r.DJMC,to_char(p.DYSJ,'yyyy-mm-dd hh24:mi:ss') DYSJ,p.DYRMC from B2C_PRINT p,B2C_REPORT r where p.DJLX=R.DJLX and YXBJ=1";
            if (!string.IsNullOrEmpty(jlbh))
            {
                strsql = strsql + " and p.JLBH=" + jlbh;
            }
            strsql += @" order by p.JLBH,p.DYSJ desc";
            return this._dataProvider.ExecuteTable(strsql);
        }


        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="jlbh"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public DataTable Get_DHDITEM(int pageSize, int pageIndex, string jlbh, ref int count)
        {
            // KTSL is the quantity still returnable: the line's spsl plus the summed spsl of the
            // same line in non-rejected return orders. Those are negative, so 3 bought with -1
            // returned gives 2. fkje and yhje split the line's per-item payments by whether the
            // method's jyqbj is 1.
            string spsql = @"select A.MJJE,A.ZKDBH,A.MJDBH,A.JLBH,D.DDLY,B.XSMSP_ID,B.SPCODE XSMSPCODE,A.XSJE,A.SPSL,A.LSDJ,A.CJJ,S.NAME as SPNAME,C.NAME ZZFL,A.INX,(SELECT DEPT_NAME FROM BM WHERE DEPTID=A.DEPTID) as DEPT_NAME,A.DEPTID,(SELECT NAME FROM SPSB WHERE SBID=B.SBID) SB,NVL(A.THSL,0) YTSL,A.BZ,(a.SPSL+NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=" + jlbh + " and status !=10) and T.SP_ID=a.SP_ID and T.INX=a.INX),0)) KTSL,nvl(A.ZKJE,0) as ZKJE,(select nvl(sum(f.fkje),0) from B2C_DHDspfkfs f where f.skfs in (select id from  b2c_fkfs where nvl(jyqbj,0)<>1) and f.jlbh=a.jlbh and f.sp_id=a.sp_id and f.subinx=a.subinx and f.inx=a.inx) fkje,(select nvl(sum(f.fkje),0) from B2C_DHDspfkfs f where f.skfs in (select id from  b2c_fkfs where nvl(jyqbj,0)=1) and f.jlbh=a.jlbh and f.sp_id=a.sp_id and f.subinx=a.subinx and f.inx=a.inx) yhje  from B2C_DHD D,B2C_DHDITEM A,SPXSM B LEFT JOIN SPFL C ON b.SPFL = C.SPFL,SPXSMKC KC , SPXX S   where S.SP_ID=B.HSMSP_ID AND A.SP_ID=B.XSMSP_ID AND B.XSMSP_ID=KC.XSMSP_ID AND KC.FDBH=D.FDBH   AND D.JLBH=A.JLBH   AND D.JLBH=A.JLBH AND A.JLBH =" + jlbh;

            // The count uses its own joins, not the paged query's, so it can differ from the
            // number of rows the paged query would return.
            string sqlcount = @"select count(1) as cont from B2C_DHDITEM A,spxsm xsm LEFT JOIN SPFL C ON xsm.SPFL = C.SPFL ,SPXSMKC kc  where    a.sp_id=xsm.xsmsp_id and a.fdbh=KC.FDBH AND XSM.XSMSP_ID=KC.XSMSP_ID   AND A.JLBH =" + jlbh;

            DataTable dtcount = new DataTable();
            dtcount = _dataProvider.ExecuteTable(sqlcount);
            // count comes back through ref, so a caller gets the total and one page from a single
            // call.
            count = int.Parse(dtcount.Rows[0]["cont"].ToString());

            return _dataProvider.ExecuteTable(pageSize, pageIndex, spsql);
        }

        /// <summary>
        ///订单操作
        /// </summary>
        /// <param name="ztinfo"></param>
        /// <param name="msg"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool OrderHandle(B2C_DHDZTInfo ztinfo, ref string msg,string status)
        {
            string strsql = string.Empty;
            try
            {
                // CZRQ is set to the local time as text, so every status write carries the time of
                // this call.
                ztinfo.CZRQ = DateTime.Now.ToString();
                // A missing FLAG defaults to "1", which is also the only value that lets the order
                // header be updated below.
                if (string.IsNullOrEmpty(ztinfo.FLAG))
                {
                    ztinfo.FLAG = "1";
                }

                DataProvider.DAO dao = _dataProvider.GetDao();
                // Tries an update of the status row first and inserts when it changed nothing, so
                // the row is either replaced or created.
                if (dao.Update(ztinfo) > 0)
                {
                    // With FLAG 1 and a status given, the header moves to that status and its lock
                    // fields are cleared (SD 0, SDR, SDRQ and SDRMC null).
                    if (ztinfo.FLAG == "1" && !string.IsNullOrEmpty(status))
                    {
                        strsql = "update B2C_DHD set status=" + status + ",SD = 0,SDR = null,SDRQ = null,SDRMC=null where jlbh = " + ztinfo.JLBH;
                        if (_dataProvider.ExecuteNonQuery(strsql) <= 0)
                        {
                            _rMsg = "更新订单主表失败";
                            return false;
                        }
                    }
                    return true;

                }
                else
                {
                    // Reached when no status row existed. A failed insert means the order could
                    // not be processed at all.
                    if (dao.Insert(ztinfo) > 0)
                    {
                        if (ztinfo.FLAG == "1" && !string.IsNullOrEmpty(status))
                        {
                            strsql = "update B2C_DHD set status=" + status + ",SD = 0,SDR = null,SDRQ = null,SDRMC=null where jlbh = " + ztinfo.JLBH;
                            if (_dataProvider.ExecuteNonQuery(strsql) <= 0)
                            {
                                _rMsg = "更新订单主表失败";
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        // Failures without an exception are reported in the _rMsg field, not in
                        // the ref msg, so callers testing msg after a false return can see an
                        // empty string.
                        _rMsg = "没有可操作的订单";
                        return false;
                    }
                }


            }
            catch (Exception e)
            {
                // Only an exception fills msg.
                msg = e.Message;
                return false;
            }
        }

        #endregion

        #region 订单退货操作


        /// <summary>
        ///获取订单类型
        /// </summary>
        /// <returns></returns>
        public DataTable getOederType()
        {
            // Returns the single B2C_DEFINE entry of type 104 with id 0.
            string strsql = "select ID,MC from B2C_DEFINE where TYPE = '104' and ID = '0'";
            DataTable dt = _dataProvider.ExecuteTable(strsql);
            return dt;
        }

        public string GetTHPSJE(string thdbh, string yjlbh)
        {
            // Works out the freight share of a return. For each return line, xsje is divided by
            // the original line's summed fkje and multiplied by its summed yfje; the shares are
            // added and rounded to 2 places. Example: an original line paid 100 carrying 10 of
            // freight, returned with xsje -50, gives -5.
            string strsql = @"select round(SUM(nvl(B.XSJE/A.FKJE*A.YFJE,0)),2) FROM  (SELECT sum(f.fkje) fkje,sum(NVL(f.yfje,0)) yfje,f.subinx,f.inx,f.sp_id
                           FROM B2C_DHDspfkfs f where f.jlbh = " + yjlbh + @" group by f.subinx, f.inx, f.sp_id) A,B2C_DHDITEM B WHERE 
              A.SP_ID=B.SP_iD AND A.INX=B.INX AND B.JLBH =" + thdbh;
            return _dataProvider.ExecuteTable(strsql).Rows[0][0].ToString();
        }

        public bool UpdateB2C_DHD(EntifyModel.B2C_DHDInfo B2C_DHDinfo)
        {
            // true when the entity update changed at least one row.
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);


            if (dao.Update(B2C_DHDinfo) > 0)
            {
                return true;
            }

            return false;

        }

        public EntifyModel.B2C_DHDITEMInfo[] SelectB2C_DHDITEM(EntifyModel.B2C_DHDITEMInfo B2C_DHDITEMinfo)
        {
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);


            return (EntifyModel.B2C_DHDITEMInfo[])dao.SelectList(B2C_DHDITEMinfo);

        }

        /// <summary>
        /// 查询非货到付款的付款方式信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable SelectB2C_DHDFKFS_NOHWG(string jlbh)
        {
            string strsql = "SELECT a.fkje,b.name FROM B2C_DHDFKFS a,b2c_fkfs b where a.fkfs = b.id and b.hwgfs is null and a.jlbh=" + jlbh;


            return _dataProvider.ExecuteTable(strsql);

        }



        public EntifyModel.B2C_DHDITEM_CRMInfo[] SelectB2C_DHDITEM_CRM(EntifyModel.B2C_DHDITEM_CRMInfo B2C_DHDITEMcrminfo)
        {
            // Delegates to BaseDAL.GetObjectList and turns the list into an array.
            return this.GetObjectList<EntifyModel.B2C_DHDITEM_CRMInfo>(B2C_DHDITEMcrminfo).ToArray();
        }

        public B2C_DHDInfo[] SelectB2C_DHD(EntifyModel.B2C_DHDInfo B2C_DHDinfo)
        {
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);

            return (EntifyModel.B2C_DHDInfo[])dao.SelectList(B2C_DHDinfo);
        }


        /// <summary>
        /// 拼货
        /// </summary>
        /// <param name="phinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Proc_B2CPROCDHDPHInfo Proc_Dhdph(Proc_B2CPROCDHDPHInfo phinfo, ref string msg)
        {

            EntifyModel.Proc_B2CPROCDHDPHInfo info = null;

            // This ExecuteProcedure overload receives only the info object. There is no try here,
            // so procedure exceptions reach the caller; msg is always "".
            info = (EntifyModel.Proc_B2CPROCDHDPHInfo)_dataProvider.ExecuteProcedure(phinfo);
            msg = "";
            return info;

        }

        public DataTable kdph_Getdhditem(EntifyModel.B2C_DHDInfo info)
        {
            // info.JLBH is put inside IN (...), so it can carry a comma-separated list of orders,
            // and STATUS must be a single number. SJJHSL falls back to SPSL when it is NULL or 0.
            // SPCODE and barcode are spxsm_dm keys of types 1 and 2.
            string strsql = " select A.KDJLBH,A.JLBH, D.SZSPBJ,D.SPTYPE,K.LSDJ,E.CJJ,E.INX,E.SUBINX,E.SPSL,E.BZ,(select CUR_VAL from B2C_BFCONFIG where jlbh=109) as WEBURL,D.XSMSP_ID,E.XSJE,case nvl(E.SJJHSL,0) when 0 then E.SPSL else nvl(E.SJJHSL,0) end SJJHSL,(select key from spxsm_dm where xsmsp_id=D.xsmsp_id and type=1) SPCODE, (select key from spxsm_dm where xsmsp_id = D.xsmsp_id and type =2) barcode,D.NAME,E.THSL,  (SELECT NAME FROM SPXSM WHERE XSMSP_ID=E.DBSP_ID) DBSPNAME   from B2C_EXPRESS C ,B2C_DHD A,B2C_DHDITEM E,SPXSM D,SPXSMKC K where C.JLBH=A.KDJLBH and E.FDBH=K.FDBH and A.JLBH=E.JLBH and E.SP_ID=D.XSMSP_ID and D.XSMSP_ID=K.XSMSP_ID and A.STATUS=" + info.STATUS + " AND A.JLBH IN (" + info.JLBH + ")";
            strsql += " order by A.JLBH,SPCODE";
            return _dataProvider.ExecuteTable(strsql);
        }


        /// <summary>
        /// 订单发货以及发货后订单状态操作
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="iZxrId"></param>
        /// <param name="sZxrMc"></param>
        /// <returns></returns>
        public int Set_FaHuo(string jlbh, int iZxrId, string sZxrMc)
        {
            // The jlbh argument is matched against KDJLBH, so every order in the express record
            // moves to status 3 except those with QHBJ 1. The return value is the number of orders
            // updated.
            string strSql = "update B2C_DHD set STATUS = 3,FHRQ=sysdate,FHR=:FHR,FHRMC=:FHRMC where nvl(QHBJ,0) !=1 AND KDJLBH=:KDJLBH";

            return _dataProvider.ExecuteNonQuery(strSql, new { FHR = iZxrId, FHRMC = sZxrMc, KDJLBH = jlbh });
        }

        /// <summary>
        /// 销退单主表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_thdhd(string jlbh)
        {
            // Reads a return order. Amounts and quantities are negated for display; ZDDH is the
            // DHDBH of the original order; YDYFJE adds the original lines' psje for the same sp_id
            // and inx; QMQJE adds the return's payment rows with method 30.
            string strSql = @"select JLBH,DHR SQR,DHRQ, DHR THR,DHDBH,SCCDYF,nvl(GKCDYF, 0) as GKCDYF,STATUS,DDLX,BZ,SCBZ,TKBZ,nvl(HWGSJ,0) HWGSJ,
                          (select h.MPHONE from B2C_HYXX H WHERE a.DHR=H.ID) DHRPHONE,
                          (select h.CRMHYK_NO from B2C_HYXX H WHERE a.DHR=H.ID) CRMHYK_NO,
                           (select h.CRMHYID from B2C_HYXX H WHERE a.DHR=H.ID) CRMHYID,
                           (case (select nvl(status, -1) from B2C_DHD where jlbh = a.dhdbh) when -1 then ' 'when 4 then '正常退单' when 3 then '拒收'else'取消退单' end) YDDQZT,
                           (SELECT DHDBH FROM B2C_DHD WHERE JLBH = (SELECT DHDBH FROM B2C_DHD WHERE JLBH = " + jlbh + ")) ZDDH,\r\n" +
                           @"(select fkrq from B2C_DHD where jlbh = a.dhdbh) YDFKRQ,
                           (SELECT nvl(HY.NAME, HY.ID) FROM B2C_HYXX HY WHERE HY.ID = DHR) SQRMC,
                           (SELECT nvl(H.NAME, H.ID) FROM B2C_HYXX H WHERE H.ID = DHR) THRMC,
                           (SELECT SUM(NVL(N.PSJE,0)) FROM B2C_DHDITEM M,B2C_DHDITEM N WHERE M.SP_ID=N.SP_ID AND M.INX=N.INX AND N.JLBH=(SELECT DHDBH FROM B2C_DHD WHERE JLBH=M.JLBH) AND M.JLBH=A.JLBH) YDYFJE,
                           (-1) * DHSL THSL,
                           ((-1) * XSJE) SPJE,
                           (-1)*nvl(a.PSJE,0) YFJE,
                           ((-1) * XSJE) + (-1) * nvl(PSJE, 0) THJE,
                           (select nvl(sum(fkje), 0)from B2C_DHDFKFS where jlbh = " + jlbh + @" and fkfs = 30) as QMQJE,    
                           (case STATUS when 0 then '未审核'when 1 then '同意退货'when 6 then '待处理' when 10 then '不同意退货'when 4 then '确认收货' when 9 then '确认退款' end) as ZT, 
                           CASE DDLX WHEN 0 THEN '进货单' WHEN 1 THEN '退货单'END AS DDLX_CN,
                           (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=4 and jlbh = a.jlbh) QRRQ,
                           (select CZRMC from B2C_DHDZT where step=4 and jlbh = a.jlbh) QRRMC,  
                           (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=1 and jlbh = a.jlbh) ZXRQ,
                           (select CZRMC from B2C_DHDZT where step=1 and jlbh = a.jlbh) ZXRMC,                              
                           (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from B2C_DHDZT where step=9 and jlbh = a.jlbh) TKRQ,
                           (select CZRMC from B2C_DHDZT where step=9 and jlbh = a.jlbh) TKRMC,
                           (select mc from B2C_DEFINE where type = 103 and id = dhfs) dhfs
                           from B2C_DHD a
                           where jlbh=" + jlbh;
            return _dataProvider.ExecuteTable(strSql);
        }

        /// <summary>
        /// 销退单详细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_THD_SP(string jlbh)
        {
            // Lines of a return order with quantity and amount negated, joined to B2C_SPXSM on
            // product and store, sorted by inx.
            string strSql = "select jhiT.JLBH,jhiT.INX,jhiT.SP_ID,(-1)*jhiT.SPSL SPSL,jhiT.CJJ,((-1)*jhiT.XSJE) XSJE,jhiT.SPNAME,B.XSMSPCODE  from B2C_DHDITEM jhit,B2C_SPXSM B where jhiT.sp_id=B.XSMSP_ID AND jhiT.FDBH=B.FDBH AND jhiT.JLBH= " + jlbh + " order by INX asc";
            return _dataProvider.ExecuteTable(strSql);
        }

        /// <summary>
        /// 设置订单状态已处理过（待处理）
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public int Set_THd_DaiChuLi(string jlbh)
        {
            //修改退货已提交数量
            string sql = "update B2C_DHDITEM a set a.thsl=nvl(a.thsl,0)+nvl((select sum(b.spsl) from B2C_DHDITEM b where b.jlbh=:JLBH and a.sp_id=b.sp_id AND A.INX=B.INX),0)  where a.jlbh=(select dhdbh from B2C_DHD where jlbh=:JLBH)";
            // Adds the return order's line quantities, which makethd stores negated, to thsl on
            // the matching original lines (same sp_id and inx). The original order is found
            // through the return's DHDBH. Running it twice adds the amounts twice.
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
            // The original order's fkqk becomes 1 when its lines' thsl adds up to 0, and 2
            // otherwise.
            sql = "update B2C_DHD a set a.fkqk = (case (select sum(c.thsl)from B2C_DHDITEM c where c.jlbh =a.jlbh) when 0 then 1 else 2 end)  where a.jlbh =(select dhdbh from B2C_DHD where jlbh=:JLBH)";
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
            // Finally copies the derived yhstatus to both the original and the return order; the
            // row count from that step is the return value.
            return ThdUpdateOldDhdYhStatus(jlbh);
        }

        /// <summary>
        /// 还原支付宝券的状态
        /// </summary>
        /// <param name="thdbh"></param>
        /// <returns></returns>
        public bool RecoverVoucherStatus(string thdbh)
        {
            bool bReFlag = false;
            // Only vouchers in status 4 that were never used (syrq null) or posted (jzbj null) and
            // are tied to this return go back to status 0 and lose the link. The method returns
            // true when one or more rows changed.
            string sql = "update b2c_tuanverify set status=0,thdbh=null where status=4 and jzbj is null and syrq is null and thdbh=:THDBH";
            int qNum = _dataProvider.ExecuteNonQuery(sql, new { THDBH = thdbh });
            if (qNum > 0)
            { bReFlag = true; }
            return bReFlag;
        }

        public bool isxntg(string jlbh)
        {
            string sql = "select D.zcsp from B2C_DHDITEM a,spxsm b,spxx d,spxsmkc k where a.sp_id=b.xsmsp_id and D.sp_id = k.hsmsp_id and a.sp_id=k.xsmsp_id and a.fdbh=k.fdbh and a.shdm=D.shdm and a.jlbh=" + jlbh;
            DataTable dtbm = _dataProvider.ExecuteTable(sql);
            // Only the first returned line's zcsp is checked; an order without lines returns
            // false.
            return 0 < dtbm.Rows.Count && dtbm.Rows[0][0].ToString() == "3";
        }

        public bool UpdateSCBZ(string jlbh, string scbz)
        {
            string sql = "update B2C_DHD set scbz=:SCBZ where jlbh=:JLBH";
            return this._dataProvider.ExecuteNonQuery(sql, new { SCBZ = scbz, JLBH = jlbh }) > 0;
        }

        public bool UpdateTKBZ(string jlbh, string tkbz)
        {
            string sql = "update B2C_DHD set tkbz=:TKBZ where jlbh=:JLBH";
            return this._dataProvider.ExecuteNonQuery(sql, new { TKBZ = tkbz, JLBH = jlbh }) > 0;
        }

        public bool UpdateCdyf(string jlbh, string gkcdyf, string sccdyf)
        {
            string sql = "update B2C_DHD set gkcdyf=:GKCDYF,sccdyf=:SCCDYF where jlbh=:JLBH";
            return this._dataProvider.ExecuteNonQuery(sql, new { GKCDYF = gkcdyf, SCCDYF = sccdyf, JLBH = jlbh }) > 0;
        }

        /// <summary>
        /// 获取订单主表数据
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public string GetB2CDHDFkqk(string dhdbh)
        {
            // A fkqk value is returned only when exactly one order row matches; otherwise the
            // result is "".
            string sql = "select fkqk from B2C_DHD where jlbh=" + dhdbh;
            DataTable dt = this._dataProvider.ExecuteTable(sql);
            if (dt.Rows.Count == 1)
            {
                string fkqk = dt.Rows[0][0].ToString();
                return fkqk;
            }
            return "";
        }


        /// <summary>
        /// 过账 退货批注
        /// </summary>
        /// <param name="thpzlist"></param>
        /// <returns></returns>
        public bool Save_THPZ(List<B2C_DHD_THPZInfo> thpzlist)
        {
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);

            B2C_DHD_THPZInfo delInfo = new B2C_DHD_THPZInfo();
            // The list must hold at least one entry, and the first entry's JLBH selects which
            // notes are deleted, so every entry is expected to belong to that order.
            delInfo.JLBH = thpzlist[0].JLBH;
            //先删除原来的批注
            dao.Delete(delInfo);


            //插入新的批注
            for (int i = 0; i < thpzlist.Count; i++)
            {
                // Each note is inserted one by one, with no transaction opened here, and the
                // insert counts are not checked; the method returns true once the loop ends.
                dao.Insert(thpzlist[i]);
            }


            return true;
        }

        public DataTable Get_Appl_ReturnDhdItem(string jlbh)
        {
            // YTSL negates the summed return quantities (returns of type 1 not in status 10) so
            // the already-returned count shows as positive. KTSL adds those negative quantities to
            // spsl, and unlike YTSL also requires the same zpbj.
            string sql = @" select A.MJJE,A.ZKDBH,A.MJDBH,B.JMSP_ID,A.JLBH,A.SP_ID,A.XSJE,B.ZCSP,A.SPSL,A.LSDJ,A.CJJ,getspsx(B.XSMSP_ID) SPNAME,C.NAME ZZFL,A.INX, (SELECT DEPT_NAME FROM BM WHERE DEPTID=A.DEPTID) AS DEPT_NAME, A.DEPTID,NVL(B.THBJ,0) THBJ,A.BMDM,A.SHDM,A.SUBINX,A.FDBH,(select KEY from  spxsm_dm where type=1 and xsmsp_id=B. XSMSP_ID) barcode,(select KEY from  spxsm_dm where type=0 and xsmsp_id=B. XSMSP_ID) SPCODE, (SELECT NAME FROM SPSB WHERE SBID=B.SBID) SB, -(NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=A.JLBH and ddlx=1 and status !=10) and T.SP_ID=a.SP_ID  and T.inx=a.inx),0)) YTSL,(NVL(a.SPSL,0)+NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=A.JLBH and ddlx=1 and status !=10) and T.SP_ID=a.SP_ID and T.zpbj=a.zpbj  and T.inx=a.inx),0)) KTSL, nvl(A.YHJE,0) as YHJE,nvl(A.ZKJE,0) as ZKJE from B2C_DHDITEM A,B2C_SPXSM B,SPFL C where B.SPFL = C.SPFL(+) AND A.FDBH=B.FDBH AND A.SP_ID = B.XSMSP_ID AND A.JLBH =" + jlbh;
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable Get_Appl_ReturnDhdItem_QD(string jlbh, string imgwebip, string tpgg)
        {
            // The optional picture-size filter is quoted through EscapeSql.
            string tpggstr = "";
            if (!string.IsNullOrEmpty(tpgg))
            { tpggstr = " and  T.TPGG='" + EscapeSql(tpgg) + "'"; }

            // IMGURL is imgwebip followed by the largest matching picture path. SPNAME uses the
            // SPXSM_NAME entry of the type returned by getspnametype for the constructor's value
            // and falls back to B.NAME. YTSL and KTSL are worked out as in Get_Appl_ReturnDhdItem.
            string sql = " select A.SP_ID,A.MJJE,A.ZKDBH,A.MJDBH,B.JMSP_ID,A.JLBH,'" + imgwebip + "'|| (select max(T.PATH) from B2C_SPTP T where B.TPJLBH = T.JLBH and B.TPINX = T.INX " + tpggstr + ") IMGURL,A.XSJE,X.ZCSP,A.SPSL,A.LSDJ,A.CJJ,C.NAME ZZFL,A.INX,nvl((SELECT KEY FROM SPXSM_NAME WHERE XSMSP_ID=B.XSMSP_ID and TYPE=getspnametype('" + SXBJ + "')),B.NAME) SPNAME, (SELECT DEPT_NAME FROM BM WHERE DEPTID=A.DEPTID) AS DEPT_NAME, A.DEPTID,NVL(B.THBJ,0) THBJ,A.BMDM,A.SHDM,A.SUBINX,A.FDBH,(select KEY from  spxsm_dm where type=1 and xsmsp_id=B. XSMSP_ID) barcode,(select KEY from  spxsm_dm where type=0 and xsmsp_id=B. XSMSP_ID) SPCODE, (SELECT NAME FROM SPSB WHERE SBID=B.SBID) SB, -(NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=A.JLBH and ddlx=1 and status !=10) and T.SP_ID=a.SP_ID AND T.INX=A.INX),0)) YTSL,(NVL(a.SPSL,0)+NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=A.JLBH and ddlx=1 and status !=10) and T.SP_ID=a.SP_ID AND T.INX=A.INX and T.zpbj=a.zpbj),0)) KTSL, nvl(A.YHJE,0) as YHJE,nvl(A.ZKJE,0) as ZKJE from B2C_DHDITEM A,SPXSM B,SPXX X,SPFL C,SPXSMKC K where  K.HSMSP_ID=X.SP_ID AND A.FDBH=K.FDBH AND B.XSMSP_ID=K.XSMSP_ID and B.SPFL = C.SPFL(+) AND A.SP_ID = B.XSMSP_ID AND A.JLBH =" + jlbh;
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable Get_Appl_ReturnAllTuanQuan(string jlbh)
        {
            DataTable allTuanQuan;
            // For every voucher of the order this returns the decrypted, uppercased code, the
            // start and end times joined as the validity text, and the status label from
            // B2C_DEFINE type 134.
            String allTuanQuanCmd = "select id,identno,upper(pg_encrypt_decrypT.DECRYPT_3KEY_MODE(VERIFY,1)) as pwd,to_char(ksrq,'YYYY-MM-DD HH24:MI:SS') || '至' ||to_char(jsrq,'YYYY-MM-DD HH24:MI:SS') as yxq,to_char(ksrq,'YYYY-MM-DD HH24:MI:SS') as ksrq,to_char(jsrq,'YYYY-MM-DD HH24:MI:SS') as jsrq,syrq,(select dD.mc from B2C_DEFINE dd where dD.type = 134 and dD.id=status) statusname,status from b2c_tuanverify where dhdbh=" + jlbh;
            allTuanQuan = this._dataProvider.ExecuteTable(allTuanQuanCmd);
            return allTuanQuan;
        }

        public void UpdateOldThsl(string oldDhdbh, string thdbh)
        {
            // Recomputes each original line's thsl from scratch as the sum of absolute return
            // quantities across return orders of type 1 not in status -1 or 10. Unlike
            // Set_THd_DaiChuLi it can be run again without adding twice. Return lines are matched
            // by INX only.
            string sql = "update B2C_DHDITEM A set thsl=nvl((select sum(abs(B.spsl)) from B2C_DHDITEM B,B2C_DHD c where c.status not in (-1,10) and c.ddlx=1 and b.jlbh=c.jlbh and c.dhdbh=a.jlbh AND A.INX=B.INX),0) where jlbh =" + oldDhdbh;
            this._dataProvider.ExecuteNonQuery(sql);

            // fkqk becomes 3 when the order's dhsl minus the summed thsl is 0, meaning everything
            // has come back, and 2 otherwise. Example: dhsl 5 with thsl 5 gives 3; with thsl 3 it
            // gives 2.
            string sqlupdate = @"update B2C_DHD a
                               set a.fkqk =
                                   (case ((select b.dhsl from B2C_DHD b where b.jlbh = a.jlbh) -
                                     (select sum(c.thsl) from B2C_DHDITEM c where c.jlbh = a.jlbh))
                                     when 0 then
                                      3
                                     else
                                      2
                                   end)
                             where a.jlbh =:OLDJLBH";
            this._dataProvider.ExecuteNonQuery(sqlupdate, new { OLDJLBH = oldDhdbh });

            // The return order number is passed so the yhstatus mapping can read that return's own
            // status.
            ThdUpdateOldDhdYhStatus(thdbh);
        }

        /// <summary>
        /// 插入订单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertB2C_DHD(EntifyModel.B2C_DHDInfo info)
        {
            // Creates the header row from the entity through the provider's object mapping and
            // returns the affected row count.
            return _dataProvider.ExecuteObject(DataProvider.SQLType.CREATE, info).EffectRowsCount;
        }



        /// <summary>
        /// 获取单行明细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="inx"></param>
        /// <returns></returns>
        public EntifyModel.B2C_DHDITEMInfo GetOrderItem(string jlbh, string inx)
        {
            // Returns the first line with this jlbh and inx, or null.
            DataProvider.DAO dao = this._dataProvider.GetDao();
            EntifyModel.B2C_DHDITEMInfo osDhd = new EntifyModel.B2C_DHDITEMInfo { JLBH = jlbh, INX = inx };
            object[] objs = dao.SelectList(1, 0, osDhd);
            if (objs == null || objs.Length == 0)
            {
                return null;
            }
            return (EntifyModel.B2C_DHDITEMInfo)objs[0];
        }

        public List<EntifyModel.B2C_DHDITEMInfo> GetOrderItem(string userid, string jlbh, string inx)
        {
            DataProvider.DAO dao = this._dataProvider.GetDao();
            // The order must belong to the given member before any lines are read; otherwise the
            // method returns null instead of an empty list.
            EntifyModel.B2C_DHDInfo osDhd = new EntifyModel.B2C_DHDInfo { JLBH = jlbh, DHR = userid };
            //检测是否是当前用户的订单
            int nCnt = dao.SelectCnt(osDhd);
            if (nCnt <= 0)
            {
                return null;
            }

            EntifyModel.B2C_DHDITEMInfo condition = new EntifyModel.B2C_DHDITEMInfo { JLBH = jlbh, INX = inx };
            // -1, -1 is passed to SelectList here, unlike the 1, 0 in the other overload, and
            // every matching line is returned.
            B2C_DHDITEMInfo[] infos = dao.SelectList(-1, -1, condition) as B2C_DHDITEMInfo[];
            return infos.ToList();
        }

        /// <summary>
        /// 插入明细
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertB2C_DHDItem(EntifyModel.B2C_DHDITEMInfo info)
        {
            // Same object-mapped insert as InsertB2C_DHD, for a line.
            return _dataProvider.ExecuteObject(DataProvider.SQLType.CREATE, info).EffectRowsCount;
        }


        public int InsertB2C_DHDItem_CRM(EntifyModel.B2C_DHDITEM_CRMInfo info)
        {
            return _dataProvider.ExecuteObject(DataProvider.SQLType.CREATE, info).EffectRowsCount;
        }

        /// <summary>
        /// 退货对换信息
        /// </summary>
        /// <param name="Info"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo UpdateThdItemZkje(EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo Info, out string msg)
        {
            // Wraps B2CUpdateThdItemZkje. makethd calls it inside its transaction and aborts when
            // msg is not empty.
            string proname = "B2CUpdateThdItemZkje";
            try
            {
                EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo upddlInfo = null;
                upddlInfo = (EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo)_dataProvider.ExecuteProcedure(proname, typeof(EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo), Info);
                msg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CUpdateThdItemZkje ERROR--", e);
                return null;
            }
        }

        public EntifyModel.Proc_B2CPROCTHDHDInfo Proc_B2CProcTHDHD(EntifyModel.Proc_B2CPROCTHDHDInfo Info, out string msg)
        {
            string proname = "B2CProcTHDHD";
            try
            {
                EntifyModel.Proc_B2CPROCTHDHDInfo upddlInfo = null;
                upddlInfo = (EntifyModel.Proc_B2CPROCTHDHDInfo)_dataProvider.ExecuteProcedure(proname, typeof(EntifyModel.Proc_B2CPROCTHDHDInfo), Info);
                msg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CProcTHDHD ERROR--", e);
                return null;
            }
        }

        public EntifyModel.Proc_B2CPROCCXD_THInfo Proc_B2CProcCXDTH(EntifyModel.Proc_B2CPROCCXD_THInfo Info, out string msg)
        {
            string proname = "B2CProcCXD_TH";
            try
            {
                EntifyModel.Proc_B2CPROCCXD_THInfo upddlInfo = null;
                upddlInfo = (EntifyModel.Proc_B2CPROCCXD_THInfo)_dataProvider.ExecuteProcedure(proname, typeof(EntifyModel.Proc_B2CPROCCXD_THInfo), Info);
                msg = "";
                return upddlInfo;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CProcCXD_TH ERROR--", e);
                return null;
            }
        }





        //更新pg_b2c_purchitem订单预售数量
        public int Set_TgDDXSSL(EntifyModel.B2C_DHDInfo dhdInfo, string tgjlbh)
        {
            if (!string.IsNullOrEmpty(tgjlbh))
            {
                // New XSSL = XSSL - (-1 * DHSL), which equals XSSL + DHSL. A return's DHSL is
                // negative, so XSSL 10 with DHSL -2 gives 8; an order with DHSL 3 gives 13. An
                // empty tgjlbh changes nothing and returns 0.
                string sql = "update b2c_purchitem set XSSL=(nvl(XSSL,0)-((-1)*" + dhdInfo.DHSL + ")) where jlbh=" + tgjlbh;
                return this._dataProvider.ExecuteNonQuery(sql);
            }
            return 0;
        }


        public DataTable Get_DHDkthsl(string Jlbh, Dictionary<string, string> inxList)
        {
            // Rows come back only when the order is of type 0, 6 or 7 and in status 4. KTHSL is
            // worked out like KTSL in Get_DHDITEM. The WHERE ends with an open (1<>1 so that each
            // key can be added as or inx=...
            string sql = "select JLBH,INX,(dhD.SPSL+NVL((select sum(spsl) from B2C_DHDITEM t where T.jlbh in (select jlbh from B2C_DHD where DHDBH=dhD.JLBH and status !=10) and T.SP_ID=dhD.SP_ID and T.INX=dhD.INX),0)) as KTHSL from B2C_DHDITEM dhd "
                                    + "where dhD.JLBH in (select JLBH from B2C_DHD where ddlx IN (0,6,7) and JLBH=" + Jlbh + " and STATUS=4) and JLBH=" + Jlbh + " and (1<>1";
            // Only the dictionary keys are used, as line indexes. An empty dictionary leaves
            // (1<>1), which matches no line.
            foreach (System.Collections.Generic.KeyValuePair<string, string> inx in inxList)
            {
                sql += " or inx=" + inx.Key;
            }
            sql += ")";
            return _dataProvider.ExecuteTable(sql);
        }


        public DataTable Get_DHDTkqr(string Jlbh, String[] SelSp)
        {

            string sql = "select NVL(MJJE,0) MJJE,MJDBH,NVL(ZKJE,0) ZKJE,ZKDBH,NVL(YHJE,0) YHJE,JLBH,INX,SP_ID,(select NAME from b2c_spxsm where XSMSP_ID=dhD.SP_ID AND FDBH=DHD.FDBH) as SP_QC,SPSL,LSDJ,CJJ,XSJE,DEPTID,ZPBJ,TJBJ,BMDM,SHDM,SUBINX,ERPJLBH,FDBH,NVL(HTZKJE,0),HTZKJE,NVL(MJZKJE,0) MJZKJE,SPNAME " +
                          " from B2C_DHDITEM dhd" +
                          " where JLBH=" + Jlbh + " " +
                          " and (1<>1";
            foreach (String sel in SelSp)
            {
                // Each selection is text separated by ^ whose first part is the line index: 3^5
                // selects INX 3. An empty array returns no rows.
                string[] selitem = sel.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                sql = sql + " or INX=" + selitem[0];
            }

            sql += ")";
            return _dataProvider.ExecuteTable(sql);
        }

        public List<B2C_DHD_THPZInfo> Get_THPZ(string jlbh)
        {
            List<B2C_DHD_THPZInfo> thpzList = new List<B2C_DHD_THPZInfo>();
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);

            B2C_DHD_THPZInfo info = new B2C_DHD_THPZInfo();
            info.JLBH = jlbh;


            // Copies the selected array into the returned list in the same order.
            B2C_DHD_THPZInfo[] infos = (B2C_DHD_THPZInfo[])dao.SelectList(info);

            for (int i = 0; i < infos.Length; i++)
            {
                thpzList.Add(infos[i]);
            }


            return thpzList;
        }


        /// <summary>
        /// 查询奖券
        /// </summary>
        /// <param name="jqhm"></param>
        /// <param name="hyid"></param>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public DataTable QueryJQ(string jqhm, string hyid, string dhdbh)
        {
            DataTable dt;
            // The base text ends with and, so exactly one of the conditions below must be added
            // for valid SQL.
            string sql = "select a.JQHM,a.HDBH,a.HYID,b.wool_name HYNAME,a.DHDBH,a.FFSJ,a.YZM,"
                        + "( SELECT CUR_VAL  FROM B2C_BFCONFIG  WHERE JLBH=99) as JZRQ from b2c_jqitem a,B2C_HYXX b where a.hyid=b.id(+) and";

            // A voucher number takes priority, then the order number, then the member id. Only the
            // first non-empty one is used.
            if (!string.IsNullOrEmpty(jqhm))
            {
                sql = sql + " a.jqhm=" + jqhm;
                dt = _dataProvider.ExecuteTable(sql);
                // An unknown voucher number still returns one row holding just JQHM, so callers
                // always receive a row to show.
                if (dt.Rows.Count == 0)
                {
                    DataRow dr = dt.NewRow();
                    dr["JQHM"] = jqhm;
                    dt.Rows.Add(dr);
                }
            }
            else if (!string.IsNullOrEmpty(dhdbh))
            {
                sql = sql + " a.dhdbh=" + dhdbh;
                dt = _dataProvider.ExecuteTable(sql);
            }
            else if (!string.IsNullOrEmpty(hyid))
            {

                sql = sql + " a.hyid=" + hyid;
                dt = _dataProvider.ExecuteTable(sql);
            }
            else
            {
                // Called with none of the three keys, this method throws instead of returning an
                // empty table.
                throw new Exception("查奖券必须输奖券号,会员id,订单号其一");
            }
            // These four result columns are not in the query. They are added here and filled by
            // Get_JQ.
            dt.Columns.Add("CJZT");
            dt.Columns.Add("CJZTNAME");
            dt.Columns.Add("ZJDJ");
            dt.Columns.Add("ZFBJ");
            Get_JQ(ref dt);
            return dt;

        }

        /// <summary>
        /// 查询奖券
        /// </summary>
        /// <param name="dt"></param>
        private void Get_JQ(ref DataTable dt)
        {
            // Every row, including a placeholder, gets CJZT -1, the fixed label text and empty
            // ZJDJ and ZFBJ; no other table is read.
            foreach (DataRow dr in dt.Rows)
            {
                dr["CJZT"] = "-1";
                dr["CJZTNAME"] = "未中奖";
                dr["ZJDJ"] = "";
                dr["ZFBJ"] = "";
            }
        }

        #region 确认收货

        /// <summary>
        /// 确认收货操作
        /// </summary>
        /// <param name="jlbh">订单号</param>
        /// <param name="userInfo">操作者</param>
        /// <param name="fkfsCon">各付款方式金额集合</param>
        /// <param name="type">单查询or单确认</param>
        /// <param name="rMsg">错误消息</param>
        public void DhdQueRen(string jlbh, XTCZYInfo userInfo, Dictionary<int, decimal> fkfsCon, string type, out string rMsg)
        {
            rMsg = "";

            EntifyModel.B2C_DHDInfo dhdInfo = new EntifyModel.B2C_DHDInfo();
            dhdInfo.JLBH = jlbh;
            // This lookup is outside the try, so an unknown order number throws an
            // IndexOutOfRangeException to the caller instead of filling rMsg.
            dhdInfo = SelectB2C_DHD(dhdInfo)[0];
            try
            {
                //付款信息未存储
                if (type == "1" && dhdInfo.FKQK == "0" && dhdInfo.FKFS == "0")
                {
                    try
                    {
                        // Runs only when confirming (type "1") an order with FKQK "0" and FKFS
                        // "0". The order is marked paid and unlocked and its payment rows are
                        // inserted in one transaction.
                        _dataProvider.BeginTransaction();
                        string sql = "update B2C_DHD set FKQK=1, SD = 0,SDR = null,SDRQ = null,SDRMC=null";
                        // decode keeps the existing FKRQ when FKFS is 1 and uses sysdate when it
                        // is 0; in this branch FKFS is already "0", so sysdate is used.
                        sql = sql + ",FKRQ = (decode((select NVL(FKFS,0) from B2C_DHD where JLBH= " + jlbh + "),0,sysdate,1,FKRQ))";
                        sql = sql + " where JLBH = " + jlbh;

                        _dataProvider.ExecuteNonQuery(sql);

                        if (fkfsCon != null)
                        {
                            // Spreads the order's freight PSJE over the given methods, in the
                            // dictionary's enumeration order, as their YFJE.
                            decimal pssumje = decimal.Parse(string.IsNullOrEmpty(dhdInfo.PSJE) ? "0" : dhdInfo.PSJE);
                            foreach (var item in fkfsCon)
                            {
                                // A method smaller than the freight still unassigned takes its
                                // whole amount as freight. The first method at least as large
                                // takes the remainder, and every later method gets 0. Example:
                                // freight 10 with amounts 6, 20, 5 gives YFJE 6, 4 and 0.
                                if (decimal.Parse(item.Value.ToString()) < pssumje)
                                {
                                    pssumje -= decimal.Parse(item.Value.ToString());
                                    sql = "insert into B2C_DHDFKFS (JLBH,FKFS,FKJE,YFJE) values (" + jlbh + "," + item.Key + "," + item.Value + "," + item.Value + ")";
                                }
                                else
                                {
                                    sql = "insert into B2C_DHDFKFS (JLBH,FKFS,FKJE,YFJE) values (" + jlbh + "," + item.Key + "," + item.Value + "," + pssumje + ")";
                                    pssumje = 0;
                                }
                                this._dataProvider.ExecuteNonQuery(sql);
                            }
                        }
                        this._dataProvider.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        this._dataProvider.AbortTransaction();
                        rMsg = e.Message;
                    }
                }

                // A failed payment block aborts its transaction, sets rMsg and ends the method
                // before any procedure runs.
                if (rMsg != "")
                {
                    return;
                }

                //生成SKFS
                EntifyModel.Proc_B2CSPLITSPSKFSInfo splitinfo = new Proc_B2CSPLITSPSKFSInfo();
                splitinfo.V_DHDBH = jlbh;
                splitinfo.V_YHMSG = "";
                splitinfo.V_ERRORMSG = "";
                // Runs for both modes; the split of payment amounts onto lines happens even when
                // type is not "1".
                Proc_SplitSKSFInfo(splitinfo, out rMsg);
                if (rMsg != "")
                {
                    return;
                }
                //确认收货
                if (type == "1")
                {
                    EntifyModel.Proc_B2CMAKEXSJLInfo xsjlinfo = new Proc_B2CMAKEXSJLInfo();
                    xsjlinfo.V_DHDBH = jlbh;
                    xsjlinfo.V_YHMSG = "";
                    xsjlinfo.V_ERRORMSG = "";

                    // The sales record is made only when JZBJ is not "1", so an order already
                    // posted is not recorded twice. The procedure runs in its own transaction and
                    // is aborted when it returns a message.
                    if (dhdInfo.JZBJ != "1")
                     {
                         try
                         {
                             _dataProvider.BeginTransaction();
                             Proc_B2cMakexsjl(xsjlinfo, out rMsg);
                             if (rMsg != "")
                             {
                                 _dataProvider.AbortTransaction();
                                 return;
                             }
                            
                            _dataProvider.CommitTransaction();
                            
                        }
                        catch (Exception eh)
                        {
                            _log.Error("执行销售记录-Proc_B2cMakexsjl" + jlbh, eh);
                            this._dataProvider.AbortTransaction();
                         }
                     }
                     // Marks YHJZBJ 1 when it was not set already and no error has happened.
                     if (dhdInfo.YHJZBJ != "1" && rMsg == "")
                     {

                         EntifyModel.B2C_DHDInfo dhd_Info = new EntifyModel.B2C_DHDInfo();
                         dhd_Info.JLBH = jlbh;
                         dhd_Info.YHJZBJ = "1";
                         UpdateB2C_DHD(dhd_Info);
                     }
                   
                }
                
                //改变订单状态
                EntifyModel.B2C_DHDZTInfo ztinfo = new EntifyModel.B2C_DHDZTInfo();
                // This status change to 4 (step 4) runs for every type value once the steps before
                // it left rMsg empty.
                ztinfo.JLBH = jlbh;
                ztinfo.CZR = userInfo.PERSON_ID;
                ztinfo.CZRMC = userInfo.PERSON_NAME;
                ztinfo.STATUS = "4";
                ztinfo.FLAG = "1";
                ztinfo.STEP = "4";
                // Any failure replaces rMsg with a fixed text, and OrderHandle's own detail, kept
                // in _rMsg, is not copied.
                if (!OrderHandle(ztinfo, ref rMsg, "4"))
                {
                    rMsg = "更新B2C_DHDZT失败";
                }

            }
            catch (Exception e)
            {
                rMsg = e.Message;
            }
        }
        #endregion

        /// <summary>
        /// 生成退货单
        /// </summary>
        /// <param name="dhdInfo"></param>
        /// <param name="thdStatus"></param>
        /// <param name="ddlx"></param>
        /// <param name="thdbh"></param>
        /// <returns></returns>
        public int makethd(EntifyModel.B2C_DHDInfo dhdInfo, string thdStatus, string ddlx, ref string thdbh)
        {
            string thh = dhdInfo.JLBH;

            // The new number is drawn before the transaction begins, so a later abort does not
            // give it back.
            int Thdbh = GetBHZT("B2C_DHD");
            try
            {
                // Header, lines, CRM lines, the thsl recount and the discount procedure all run in
                // this one transaction.
                this._dataProvider.BeginTransaction();
                //生成退单(先插主表再插子表)
                DataTable DhdItemList = _dataProvider.ExecuteTable("select JLBH,INX,SP_ID,SPSL,LSDJ,CJJ,XSJE,DEPTID,nvl(YHJE,0) YHJE,SHDM,SUBINX,ERPJLBH,YZM,nvl(MJJE, 0) MJJE,nvl(ZKJE, 0) ZKJE,nvl(MJZKJE, 0) MJZKJE,nvl(htzkje, 0) htzkje,FDBH,SPNAME from B2C_DHDITEM where jlbh=" + thh);
                // CRM line discounts are read for the original order so they can be copied into
                // the return with negated amounts.
                DataTable DhdItemList_crm = _dataProvider.ExecuteTable("select jlbh,subinx,inx, nvl(zkje_vip, 0) zkje_vip,zkdbh_vip,zkl_vip,ZKJD_VIP, ZKTYPE_VIP,nvl(XFJE_QQKZK, 0) XFJE_QQKZK  from B2C_DHDITEM_crm where jlbh=" + thh);
                // The header insert below copies the original header with negated amounts. XSJE
                // and DHSL get a minus sign in front of their stored text, DHDBH points back to
                // the original JLBH, the caller's ddlx and status are used, and both freight
                // fields start at 0.
                string dhdStatus = thdStatus;

                // 主表数据生成
                String InsertDhdCmd = "insert into B2C_DHD " +
                       "(JLBH," +
                       "DHFS," +
                       "DHR," +
                       "DHRQ," +
                       "XSJE," +
                       "DHDBH," +
                       "DDLX," +
                       "STATUS," +
                       "DHSL," +
                       "BZ," +
                       "SCCDYF," +
                       "GKCDYF," +
                       "FKFS," +
                       "SHRMC," +
                       "SHRPHONE," +
                       "SHRMPHONE," +
                       "SHRADDRESS," +
                       "PSQYDM," +
                       "PSQYMC," +
                       "FDBH," +
                       "DEPTID," +
                       "DDLY," +
                       "TGJLBH," +
                       "HWGSJ" +
                       ") " +
                       "values " +
                       " (" + Thdbh.ToString() + "," //        JLBH
                       + dhdInfo.DHFS + "," //	DHFS
                       + dhdInfo.DHR + "," //	DHR
                       + "sysdate" + "," //	DHRQ
                       + "-" + dhdInfo.XSJE + "," //	XSJE
                       + dhdInfo.JLBH + "," //	DHDBH
                       + ddlx + "," //	DDLX
                       + dhdStatus + ","//	STATUS
                       + "-" + dhdInfo.DHSL + "," //	DHSL
                       + "''" + "," //	BZ
                       + "0"+ "," //	SCCDYF
                       + "0"+ "," //	GKCDYF
                       + "'" + dhdInfo.FKFS + "'" + "," //	FKFS                                       
                       + "'" + EscapeSql(dhdInfo.SHRMC) + "'" + "," //	SHRMC
                       + "'" + EscapeSql(dhdInfo.SHRPHONE) + "'" + "," //	SHRPHONE
                       + "'" + EscapeSql(dhdInfo.SHRMPHONE) + "'" + "," //	SHRMPHONE
                       + "'" + EscapeSql(dhdInfo.SHRADDRESS) + "'" + "," //	SHRADDRESS
                       + "'" + dhdInfo.PSQYDM + "'" + "," //	PSQYDM
                       + "'" + EscapeSql(dhdInfo.PSQYMC) + "'" + "," //	PSQYMC
                       + "'" + dhdInfo.FDBH + "'" + "," //	FDBH
                       + dhdInfo.DEPTID + "," //	DEPTID
                        + dhdInfo.DDLY + ",'"
                        +  dhdInfo.TGJLBH + "','"
                        + dhdInfo.HWGSJ
                        + "')"
                       ;
                // The header goes in before any line, so the new JLBH already exists when lines
                // reference it.
                _dataProvider.ExecuteNonQuery(InsertDhdCmd);

                // 子表生成

                foreach (DataRow dr in DhdItemList.Rows)
                {
                    // Each line is copied under the new number with SPSL and XSJE negated by a
                    // leading minus sign: spsl 2 and xsje 50 become -2 and -50. LSDJ and CJJ keep
                    // their sign.
                    String InsertDhdItemCmd = "insert into B2C_DHDITEM (JLBH,INX,SP_ID,SPSL,LSDJ,CJJ,XSJE,DEPTID,YHJE,SHDM,SUBINX,YZM,htzkje,MJJE,MJZKJE,ZKJE,FDBH,SPNAME) values (" +
                                        Thdbh.ToString() + "," + dr["INX"].ToString() + "," + dr["SP_ID"].ToString() + "," + "-" + dr["SPSL"].ToString() + "," + dr["LSDJ"].ToString() + "," +
                                        dr["CJJ"].ToString() + "," + "-" + dr["XSJE"].ToString() + "," + dr["DEPTID"].ToString() + ",";
                    // An empty YHJE is written as 0 and not -, which would not be valid SQL.
                    if (dr["YHJE"].ToString() == "")
                    {
                        InsertDhdItemCmd += "0";
                    }
                    else
                    {
                        InsertDhdItemCmd = InsertDhdItemCmd + "-" + dr["YHJE"].ToString();
                    }
                    // htzkje, MJJE, MJZKJE and ZKJE are written as quoted negated text, and SPNAME
                    // is quoted through EscapeSql.
                    InsertDhdItemCmd = InsertDhdItemCmd + ",'" + dr["SHDM"].ToString() + "','" + dr["SUBINX"].ToString() + "','" + dr["YZM"].ToString() + "','-" + dr["htzkje"].ToString() + "','-" + dr["MJJE"].ToString() + "','-" + dr["MJZKJE"].ToString() + "','-" + dr["ZKJE"].ToString() + "','" + dr["FDBH"].ToString() + "','" + EscapeSql(dr["SPNAME"].ToString()) + "')";
                    _dataProvider.ExecuteNonQuery(InsertDhdItemCmd);
                }

                foreach (DataRow dr in DhdItemList_crm.Rows)
                {
                    // Copies each CRM discount row under the new number, negating zkje_vip and
                    // XFJE_QQKZK and keeping the other columns.
                    string InsertDhdItemCmd_crm = "insert into B2C_DHDITEM_crm(JLBH,INX,subinx,zkje_vip,zkdbh_vip,zkl_vip,ZKJD_VIP,ZKTYPE_VIP,XFJE_QQKZK) values(" +
                                                   Thdbh.ToString() + "," + dr["INX"].ToString() + "," + dr["SUBINX"].ToString() + "," + "'-" + dr["zkje_vip"].ToString() + "'" + ","
                                                   + "'" + dr["zkdbh_vip"].ToString() + "'" + "," + "'" + dr["zkl_vip"].ToString() + "'" + "," + "'" + dr["ZKJD_VIP"].ToString() + "'" + ","
                                                   + "'" + dr["ZKTYPE_VIP"].ToString() + "'," + "'-" + dr["XFJE_QQKZK"].ToString() + "')";
                    _dataProvider.ExecuteNonQuery(InsertDhdItemCmd_crm);
                }

                // 更新明细已退数量，如果完全退则更改付款标志
                UpdateOldThsl(dhdInfo.JLBH, Thdbh.ToString());
                // thdbh is set before the discount procedure runs and is cleared again if that
                // procedure reports an error.
                thdbh = Thdbh.ToString();
                string thdErr = "";
                EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo thdzkInfo = new EntifyModel.Proc_B2CUPDATETHDITEMZKJEInfo();
                thdzkInfo.V_THDBH = thdbh;
                thdzkInfo.V_YHMSG = "";
                thdzkInfo.V_ERRORMSG = "";
                // The discount procedure runs inside the transaction, so its error rolls back the
                // header, lines and thsl recount together.
                UpdateThdItemZkje(thdzkInfo, out thdErr);
                // Return codes: 0 means the procedure rejected the return and everything was
                // rolled back; -1 means an exception; 1 means committed.
                if (!string.IsNullOrEmpty(thdErr))
                {
                    thdbh = "";
                    _dataProvider.AbortTransaction();
                    return 0;
                }
                // Reached only when every step succeeded.
                _dataProvider.CommitTransaction();
            }
            catch (Exception)
            {

                // Any exception rolls back all writes of this method and returns -1.
                this._dataProvider.AbortTransaction();
                return -1;
            }
            return 1;
        }

        public void ClearThDhd(string dhdjlbh, string dhdOldStatus, string oldfkqk, string thdbh)
        {
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);

            // Marking the return status 10 comes first, because UpdateOldThsl leaves status 10
            // returns out of its sums.
            dao.Update(new EntifyModel.B2C_DHDInfo { JLBH = thdbh, STATUS = "10", BZ = "系统内部错误" });
            // The recount now leaves out the cancelled return, and fkqk on the original is worked
            // out again.
            UpdateOldThsl(dhdjlbh, thdbh);
            // The caller's saved fkqk and status are written last, replacing whatever fkqk the
            // recount just produced.
            dao.Update(new EntifyModel.B2C_DHDInfo { JLBH = dhdjlbh, FKQK = oldfkqk, STATUS = dhdOldStatus });
        }

        /// <summary>
        /// 客户端，设置订单取消状态
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="userid"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public int setdhdcancel(string jlbh, string userid, string username, bool isht)
        {
            // isht true delegates to the three-argument overload, which uses a different status
            // for cancelling and fills in a default operator.
            if (!isht)
            {
                string errmsg = "";
                int retInt = 0;
                try
                {
                    EntifyModel.B2C_DHDInfo dhdInfo;
                    dhdInfo = new EntifyModel.B2C_DHDInfo();
                    dhdInfo.JLBH = jlbh;
                    // SelectB2C_DHD(...)[0] throws for an unknown order; the catch below turns
                    // that into 0.
                    dhdInfo = SelectB2C_DHD(dhdInfo)[0];
                    EntifyModel.B2C_DHDZTInfo ztInfo = new EntifyModel.B2C_DHDZTInfo();
                    ztInfo.JLBH = jlbh;
                    ztInfo.CZR = userid;
                    ztInfo.CZRMC = username;
                    dhdInfo.KDJLBH = "";
                    // An order in status 3 moves to status and step 14, and no cancel procedure
                    // runs.
                    if (dhdInfo.STATUS == "3")
                    {
                        ztInfo.STATUS = "14";
                        ztInfo.FLAG = "1";
                        ztInfo.STEP = "14";
                        if (OrderHandle(ztInfo, ref errmsg, "14"))
                        {
                            retInt = 1;
                        }
                    }
                    else
                    {
                        // Every other status moves to 7 with step -1, and B2CCancleDHD is called
                        // only when that status change succeeded.
                        ztInfo.STATUS = "7";
                        ztInfo.FLAG = "1";
                        ztInfo.STEP = "-1";
                        if (OrderHandle(ztInfo, ref errmsg, "7"))
                        {
                            EntifyModel.Proc_B2CCancleDHDInfo cancelDHDInfo = new Proc_B2CCancleDHDInfo();
                            cancelDHDInfo.V_JLBH = jlbh;
                            cancelDHDInfo.V_YHMSG = "";
                            cancelDHDInfo.V_ERRORMSG = "";
                            // errmsg is reused for the procedure outcome, so a procedure exception
                            // turns an otherwise successful cancel into 0.
                            Proc_B2CCancleDHD(cancelDHDInfo, out errmsg);
                            retInt = 1;
                        }
                    }
                    // 1 means the status was changed and nothing reported an error. 0 covers a
                    // failed status change, a procedure exception and any other exception.
                    if (retInt > 0)
                    {
                        if (!string.IsNullOrEmpty(errmsg))
                        {
                            return 0;
                        }
                        else
                        {
                            return retInt;
                        }
                    }
                    return retInt;
                }
                catch (Exception e)
                {
                    _log.Error("用户取消状态:setdhdcancel:" + jlbh, e);
                    return 0;
                }
            }
            else
            {
                return setdhdcancel(jlbh, userid, username);
            }


        }

        /// <summary>
        /// 虚拟商品交易后台--自动取消老订单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="userid"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public int setdhdcancel(string jlbh, string userid, string username)
        {
            string errMsg = "";
            int retInt = 0;
            try
            {
                EntifyModel.B2C_DHDInfo dhdInfo;
                dhdInfo = new EntifyModel.B2C_DHDInfo();
                dhdInfo.JLBH = jlbh;
                dhdInfo = SelectB2C_DHD(dhdInfo)[0];
                EntifyModel.B2C_DHDZTInfo ztInfo = new EntifyModel.B2C_DHDZTInfo();
                ztInfo.JLBH = jlbh;
                // Empty operator values become -1 and a fixed system label, so status rows written
                // by automatic cancels still have an operator.
                ztInfo.CZR = userid == "" ? "-1" : userid;
                ztInfo.CZRMC = username == "" ? "系统" : username;
                dhdInfo.KDJLBH = "";
                // As in the other overload, status 3 moves to 14 without running the cancel
                // procedure.
                if (dhdInfo.STATUS == "3")//配货完成取消（退款）
                {
                    ztInfo.STATUS = "14";
                    ztInfo.FLAG = "1";
                    ztInfo.STEP = "14";
                    if (OrderHandle(ztInfo, ref errMsg, "14"))
                    {
                        retInt = 1;
                    }
                }
                else
                {
                    // Here the cancel status and step are 11, not the 7 and -1 used by the client
                    // overload.
                    ztInfo.STATUS = "11";
                    ztInfo.FLAG = "1";
                    ztInfo.STEP = "11";
                    if (OrderHandle(ztInfo, ref errMsg, "11"))
                    {
                        EntifyModel.Proc_B2CCancleDHDInfo cancelDHDInfo = new Proc_B2CCancleDHDInfo();
                        cancelDHDInfo.V_JLBH = jlbh;
                        cancelDHDInfo.V_YHMSG = "";
                        cancelDHDInfo.V_ERRORMSG = "";
                        Proc_B2CCancleDHD(cancelDHDInfo, out errMsg);
                        retInt = 1;
                    }
                }
                if (retInt > 0)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return 0;
                    }
                    else
                    {
                        return retInt;
                    }
                }
                return retInt;
            }
            catch (Exception e)
            {
                _log.Error("系统取消状态:setdhdcancel:" + jlbh, e);
                return 0;
            }
        }


        #endregion

        #region 发票
        /// <summary>
        /// 保存发票记录
        /// </summary>
        /// <param name="info"></param>
        /// <param name="isAdd"></param>
        /// <returns></returns>
        public bool SaveB2C_DHDFPJLInfo(B2C_DHDFPJLInfo info, bool isAdd)
        {
            // Without a JLBH nothing is written and false is returned.
            if (info == null || string.IsNullOrEmpty(info.JLBH))
            {
                return false;
            }
            int res = 0;
            DataProvider.DAO dao = this._dataProvider.GetDao();
            // isAdd chooses insert or update; the method does not check which one fits.
            if (isAdd)
            {
                res = dao.Insert(info);
            }
            else
            {
                res = dao.Update(info);
            }
            if (res != 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 保存发票批注
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SaveB2C_DHD_PZInfo(B2C_DHD_ZPInfo info)
        {
            // Both JLBH and PJBH are required because together they identify the note.
            if (info == null || string.IsNullOrEmpty(info.JLBH) || string.IsNullOrEmpty(info.PJBH))
            {
                return false;
            }
            int res = 0;
            DataProvider.DAO dao = this._dataProvider.GetDao();
            // Counts existing notes with the same JLBH and PJBH: none means insert, otherwise
            // update.
            res = dao.SelectCnt(new B2C_DHD_ZPInfo { JLBH = info.JLBH, PJBH = info.PJBH });
            if (res == 0)
            {
                res = dao.Insert(info);
            }
            else
            {
                res = dao.Update(info);
            }
            if (res != 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 押金退款
        /// <summary>
        /// 验证订单是否付款完成
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string GetB2C_DHDFKQK(string jlbh)
        {
            // "0" is the default result, returned for an empty order number and whenever the
            // amounts do not match.
            string fkqk = "0";
            if (string.IsNullOrEmpty(jlbh))
            {
                return fkqk;
            }
            // YFJE adds the order's payment rows. JE is PSJE plus XSJE minus the VIP discounts of
            // type 6 on the order's CRM lines. Grouping by the order's columns gives one row per
            // order.
            DataTable fkqkdt = _dataProvider.ExecuteTable(@"select nvl(sum(A.fkje),0) YFJE,nvl((B.Psje+B.Xsje),0)-(select NVL(sum(zkje_vip),0) From B2C_DHDITEM_crm where jlbh=A.JLBH and zktype_vip=6) JE From B2C_DHDFKFS A,B2C_DHD B 
                        where A.Jlbh=B.jlbh and A.jlbh=:JLBH group by A.Jlbh,B.Xsje,B.Psje", new { JLBH = jlbh });
            
            if (fkqkdt != null && fkqkdt.Rows.Count > 0)
            {
                // Paid means exact equality: XSJE 90, PSJE 10 and no discount against payments of
                // 100 gives "1", and payments of 80 give "0".
                if (decimal.Parse(fkqkdt.Rows[0]["YFJE"].ToString()) == decimal.Parse(fkqkdt.Rows[0]["JE"].ToString()))
                {
                    fkqk = "1";
                }
            }
            else
            {
                // With no payment rows at all, an order whose XSJE is 0 also counts as paid.
                fkqkdt = _dataProvider.ExecuteTable("select XSJE From B2C_DHD WHERE JLBH=:JLBH", new { JLBH = jlbh });
                if (fkqkdt != null && fkqkdt.Rows.Count > 0 && decimal.Parse(fkqkdt.Rows[0]["XSJE"].ToString()) == 0)
                {
                    fkqk = "1";
                }
            }
            return fkqk;
        }

        public string GetB2C_DHDDeptId(string jlbh)
        {
            string deptid = "";
            if (string.IsNullOrEmpty(jlbh))
            {
                return deptid;
            }
            // Takes the first line's deptid; an order without lines gives "".
            DataTable deptdt = _dataProvider.ExecuteTable("select deptid from B2C_DHDITEM where jlbh=:JLBH", new { JLBH = jlbh });
            if (deptdt != null && deptdt.Rows.Count > 0)
            {
                deptid = deptdt.Rows[0][0].ToString();
            }
            return deptid;
        }

        /// <summary>
        /// 获取发票详细信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public B2C_DHDFPJLInfo GetB2C_DHDFPJLInfo(string jlbh)
        {
            if (string.IsNullOrEmpty(jlbh))
            {
                return null;
            }
            DataProvider.DAO dao = _dataProvider.GetDao();
            // Takes the first invoice record of the order, or null when there is none or no JLBH
            // was given.
            object[] objs = dao.SelectList(-1, -1, new B2C_DHDFPJLInfo { JLBH = jlbh }, (DataProvider.SortCondition)null);
            if (objs != null && objs.Length != 0)
            {
                return objs[0] as B2C_DHDFPJLInfo;
            }
            return null;
        }

        /// <summary>
        /// 将未付款的已发货货到付款订单状态置为18
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool CHECKHDFK(string jlbh)
        {
            // Returns true only when the order actually changed, which needs status 3, FKFS 0 and
            // FKQK 0.
            return _dataProvider.ExecuteNonQuery("update B2C_DHD set status=18 where jlbh=:JLBH and fkfs=0 and fkqk=0 and status=3", new { JLBH = jlbh }) > 0;
        }

        /// <summary>
        /// 重新拆单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="oldjlbh"></param>
        /// <returns></returns>
        public int insertsplitdhd(string jlbh, string oldjlbh)
        {
            // Copies the old order's per-line payment rows to the new order wherever a new line
            // has the same SP_ID, INX and SUBINX. This must run first, because the aggregate below
            // reads these copied rows.
            string sql = @"insert into B2C_DHDSPFKFS(JLBH,INX,SP_ID,SKFS,fKJE,YHQID,YHJE,YFJE,SUBINX,FKFSNAME)
                                         select " + jlbh + @",A.INX,A.SP_ID,A.SKFS,A.fKJE,A.YHQID,A.YHJE,A.YFJE,B.SUBINX,FKFSNAME
                                         from B2C_DHDSPFKFS A,B2C_DHDITEM B
                                         where A.JLBH=" + oldjlbh + @"
                                          and B.JLBH=" + jlbh + " and A.SP_ID=B.SP_ID and a.inx=b.inx and a.subinx =b.subinx " +
                                          @" and B.SP_ID in (select SP_ID from B2C_DHDITEM where JLBH=" + jlbh + ")";
            int res = _dataProvider.ExecuteNonQuery(sql);

            // Rolls the new order's per-line rows up into one payment row per method. FKJE adds
            // line amounts plus freight, YFJE adds freight, YYJE is 0. Example: rows of 30 plus 2
            // and 20 plus 0 for one method give FKJE 52 and YFJE 2.
            string sqlFkfs = @"insert into B2C_DHDFKFS (JLBH,FKFS,FKJE,YYJE,YFJE,FKFSNAME)
                              select " + jlbh + @",A.SKFS,sum(A.FKJE+nvl(A.YFJE,0)),0,sum(A.YFJE),FKFSNAME
                              from B2C_DHDSPFKFS A
                                where A.JLBH=" + jlbh + @"
                                    group by A.SKFS,A.FKFSNAME";
            res += _dataProvider.ExecuteNonQuery(sqlFkfs);

            // Copies only rows that carry a coupon (yhqid other than -1), matched by sp_id and
            // inx.
            string sqlFkfsCrm = @"insert into B2C_DHDFKFS_crm value
                            select b.jlbh,a.inx,null,a.yhqid,null,null,a.skfs,a.fkje,null from B2C_DHDspfkfs a,B2C_DHDITEM b where a.sp_id=b.sp_id
                                       and yhqid !=-1 and a.inx=b.inx
                                       and b.jlbh=:JLBH
                                       and a.jlbh=:OLDJLBH";
            res += _dataProvider.ExecuteNonQuery(sqlFkfsCrm, new { JLBH = jlbh, OLDJLBH = oldjlbh });

            // CRM and ERP line rows are copied for each new line that has the same SUBINX and INX
            // as a line of the old order.
            string sqlitemCrm = @"insert into B2C_DHDITEM_CRM(JLBH,SUBINX,INX,SHDM,FDBH,BMDM,JF,ZKJE_VIP,SJJHSL,ZKDBH_VIP,ZKL_VIP,ZKJD_VIP,ZKTYPE_VIP,XFJE_QQKZK)
                            select B.JLBH,A.SUBINX,A.INX,A.SHDM,A.FDBH,A.BMDM,A.JF,A.ZKJE_VIP,A.SJJHSL,A.ZKDBH_VIP,A.ZKL_VIP,A.ZKJD_VIP,A.ZKTYPE_VIP,A.XFJE_QQKZK 
                             from B2C_DHDITEM_CRM A,B2C_DHDITEM B 
                             WHERE  A.SUBINX=B.SUBINX AND A.INX=B.INX AND A.JLBH=:OLDJLBH AND B.JLBH=:JLBH";
            res += _dataProvider.ExecuteNonQuery(sqlitemCrm, new { JLBH = jlbh, OLDJLBH = oldjlbh });

            string sqlitemErp = @"insert into B2C_DHDITEM_ERP(JLBH,SUBINX,INX,SHDM,FDBH,ERPBMDM,ZKJE,ZKDBH,ZKL,ZKJD,ZKTYPE,REFNO,JSLBFAID,ZKSL,FDINX)
                              SELECT B.JLBH,A.SUBINX,A.INX,A.SHDM,A.FDBH,A.ERPBMDM,A.ZKJE,A.ZKDBH,ZKL,A.ZKJD,A.ZKTYPE,A.REFNO,A.JSLBFAID,A.ZKSL,A.FDINX 
                                 FROM B2C_DHDITEM_ERP A,B2C_DHDITEM B
                                 WHERE  A.SUBINX=B.SUBINX AND A.INX=B.INX AND A.JLBH=:OLDJLBH AND B.JLBH=:JLBH";
            res += _dataProvider.ExecuteNonQuery(sqlitemErp, new { JLBH = jlbh, OLDJLBH = oldjlbh });

            // The CRM header and CRM status rows are copied as they are, under the new number.
            string sqlCrmJl = @"insert into B2C_DHD_CRM(JLBH,CRMBILLID,CRMJYID,CRMCZKJYID,QMJJE,ZKBJ_VIP,CRMJZBJ)
                                select " + jlbh + @",CRMBILLID,CRMJYID,CRMCZKJYID,QMJJE,ZKBJ_VIP,CRMJZBJ FROM B2C_DHD_CRM where JLBH=:OLDJLBH";
            res += _dataProvider.ExecuteNonQuery(sqlCrmJl, new { OLDJLBH = oldjlbh });

            string sqlCrmzt = @"insert into B2C_DHDcrmzt(JLBH,STEP,CZR,CZRMC,CZRQ,FLAG,BZ)
                            select " + jlbh + @",STEP,CZR,CZRMC,CZRQ,FLAG,BZ FROM B2C_DHDcrmzt where JLBH=:OLDJLBH";
            res += _dataProvider.ExecuteNonQuery(sqlCrmzt, new { OLDJLBH = oldjlbh });
            // The result is the total number of rows inserted by all seven statements, with no
            // transaction opened here.
            return res;
        }
        #endregion

        #region 父单号折扣兼容旧形式
        public bool UpdateOrderItemErpDiscount(string jlbh, string dhdItemInx, float erpDiscount)
        {
            // The float is written into the SQL text. In an UPDATE every right-hand side reads the
            // values from before the update, so cjj uses the old xsje: xsje 100, spsl 4 and
            // discount 10 give xsje 90, cjj 22.5, and zkje and htzkje each grow by 10.
            string sql = "update B2C_DHDITEM set xsje=xsje-" + erpDiscount + ",cjj=round((xsje-" + erpDiscount + ")/spsl,2),zkje=zkje+" + erpDiscount + ",htzkje=htzkje+ " + erpDiscount + " where jlbh=:JLBH and inx=:INX";
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh, INX = dhdItemInx });
            // Returns true whatever the row count; call UpdateOrderErpDiscount afterwards so the
            // header totals match the lines.
            return true;
        }
        public bool UpdateOrderErpDiscount(string jlbh)
        {
            // Resets the header's DHSL and XSJE to the sums of its lines.
            string sql = "update B2C_DHD A set DHSL=(select sum(SPSL) from B2C_DHDITEM where jlbh=A.JLBH),xsje=(select sum(xsje) from B2C_DHDITEM where jlbh=A.JLBH) where A.jlbh=:JLBH";
            _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
            return true;
        }
        #endregion 

        #region 门店信息兼容旧形式，对应B2CGetegsinfo

        public DataTable GetOrderMdTable(string jlbh)
        {
            DataTable dtEgsInfo = null;
            if (!string.IsNullOrEmpty(jlbh))
            {
                // SKTNO comes from ZZSKTNO for order source 13 and from the store mapping
                // otherwise. A store is found by matching the line's SHDM and FDBH. An empty jlbh
                // returns null, not an empty table.
                string sql = "SELECT M.MDID,M.MDDM,M.MDMC,M.SHDM,M.CRMSHDM,M.CRMMDID,M.ERPMDID,CASE D.DDLY WHEN 13 THEN ZZSKTNO ELSE  M.SKTNO END SKTNO,M.SKY "
                    + "FROM B2C_DHDITEM I,B2C_DHD D,B2C_MDDY M WHERE I.JLBH=D.JLBH AND I.SHDM=M.SHDM AND I.FDBH=M.ERPMDID AND I.JLBH=" + jlbh;
                dtEgsInfo = _dataProvider.ExecuteTable(sql);
            }
            return dtEgsInfo;
        }

        public string GetOrderDHFS(string jlbh)
        {
            string dhfs = "";
            if (!string.IsNullOrEmpty(jlbh))
            {
                string sql = "SELECT DHFS FROM B2C_DHD WHERE JLBH=" + jlbh;
                DataTable dtdhd = _dataProvider.ExecuteTable(sql);
                // An order number that matches no row throws here; only an empty jlbh returns "".
                dhfs = dtdhd.Rows[0]["DHFS"].ToString();
            }
            return dhfs;
        }

        #endregion

        #region 商业平台接口
        public DataTable GetDhdFkfsKtje(string jlbh, string fkfs)
        {
            DataTable dtDhds = null;
            if (string.IsNullOrEmpty(jlbh))
            {
                return dtDhds;
            }
            // Only orders with FKFS 1 and YHJZBJ 1 count; NULL YHJZBJ reads as 0.
            string sql = @"SELECT  F.FKFS,SUM(F.FKJE) FKJE FROM  B2C_DHDFKFS F,B2C_DHD D WHERE F.JLBH=D.JLBH AND D.FKFS=1 AND NVL(D.YHJZBJ,0)=1 ";
            if (!string.IsNullOrEmpty(fkfs))
            {
                sql += " AND F.FKFS=" + fkfs;
            }

            // Takes in the order itself and every order whose DHDBH points at it, then totals FKJE
            // per method.
            sql += " AND (D.JLBH=" + jlbh + " OR D.DHDBH=" + jlbh + ")";
            sql += " GROUP BY F.FKFS";
            dtDhds = _dataProvider.ExecuteTable(sql);
            return dtDhds;
        }

        public int MTRefundSure(string jlbh)
        {
            // Sets the order to status 1 and returns the number of rows updated.
            string sql = "update B2C_DHD SET STATUS=1 WHERE JLBH=" + jlbh;
            return _dataProvider.ExecuteNonQuery(sql);
        }
        #endregion

        #region 订单中心

        public DataTable Get_DDdetail(string Jlbh)
        {
            // One detail row combining header, operators for steps 1 to 5, carrier names and
            // invoice columns. sum_cjj is xsje plus psje minus coupon payments (yhqid not null).
            // The status label comes from an inner join on B2C_DEFINE type 100, so a status
            // without a definition returns no row.
            string strdhdSql = @"select d.jlbh,d.psfs,d.fdbh,(select dhrq from b2c_dhd where jlbh=d.jlbh) as QXRQ,d.dhrq,nvl(d.fkqk,0) fkqk,d.fkrq,d.fkfs,(select mc from b2c_define where type=105 and id=d.fkfs) fkfsname,xsje,(nvl(xsje ,0) + nvl(psje,0)-(select nvl(sum(fkje),0) from B2C_DHDFKFS m where m.yhqid is not null and m.jlbh=d.jlbh)) sum_cjj,nvl(psje,0) psje,d.dhr,d.ddlx,d.dhdbh,d.scbz,
                            (select CZR from b2c_dhdzt where step=1 and jlbh =d.jlbh) ZXR,
                            (select CZRMC from b2c_dhdzt where step=1 and jlbh = d.jlbh) ZXRMC,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=1 and jlbh = d.jlbh) ZXRQ,
                            (select CZR from b2c_dhdzt where step=2 and jlbh =d.jlbh) PHR,
                            (select CZRMC from b2c_dhdzt where step=2 and jlbh = d.jlbh) PHRMC,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=2 and jlbh = d.jlbh)PHRQ,
                            (select CZR from b2c_dhdzt where step=3 and jlbh =d.jlbh) FHR,
                            (select CZRMC from b2c_dhdzt where step=3 and jlbh = d.jlbh) FHRMC,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=3 and jlbh = d.jlbh) FHRQ,
                            (select CZR from b2c_dhdzt where step=4 and jlbh =d.jlbh) QRR,
                            (select CZRMC from b2c_dhdzt where step=4 and jlbh = d.jlbh) QRRMC,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=4 and jlbh = d.jlbh) QRRQ,
                            (select CZR from b2c_dhdzt where step=5 and jlbh =d.jlbh) ZZR,
                            (select CZRMC from b2c_dhdzt where step=5 and jlbh = d.jlbh)ZZRMC,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=5 and jlbh = d.jlbh) ZZRQ,
                            psdjh,psgssj,d.ddly,d.tgjlbh,(select mc from b2c_ztdddef where id=nvl(d.ztdd,0)) as ztdd,
                            d.shrmc,d.shrmphone,d.shrphone,d.shraddress,d.bz,nvl(d.fp_status,0) fp_status,(select mc from b2c_carrycompany where id=d.psgssj) as PsgsName,(select KDJKDM from b2c_carrycompany where id=nvl(d.psgssj,d.psgs)) as KDJKDM,f.fplx,f.fpnr,f.fptype,f.fptt,f.z_nsrsbh,f.z_zcdc,f.z_zcdh,f.z_khyh,f.z_yhzh,NVL(d.xwshrq,0) as xwshrq,d.status,s.MC statusname
                            from b2c_dhd d,b2c_dhdfpjl f,B2C_DEFINE s
                            where d.ddlx in (0,3,4,5,6,7) and  d.jlbh = f.jlbh(+) and d.status=s.id and s.type=100 and d.jlbh=" + Jlbh;
            return this._dataProvider.ExecuteTable(strdhdSql);
        }
        #endregion

        /// <summary>
        /// 保存订单发票
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SaveOrderItem(DataTable dt, ref string msg)
        {
            // Only the first row is read, and JLBH, INVOICE_STATUS, CZR and CZRMC must be columns
            // of it; INVOICE_BZ is optional.
            msg = "";
            string jlbh = dt.Rows[0]["JLBH"].ToString();
            string invoiceStatus = dt.Rows[0]["INVOICE_STATUS"].ToString();
            string invoiceBz = dt.Columns.Contains("INVOICE_BZ") ? dt.Rows[0]["INVOICE_BZ"].ToString().Trim() : "";
            string czr = dt.Rows[0]["CZR"].ToString();
            string czrmc = dt.Rows[0]["CZRMC"].ToString();
            bool res = false;
            try
            {
                // Only INVOICE_STATUS "1" does anything; any other value returns false with msg
                // "".
                if (invoiceStatus == "1")
                {
                    //更新发票记录
                    EntifyModel.B2C_DHDFPJLInfo info = new B2C_DHDFPJLInfo();
                    info.JLBH = jlbh;
                    info.CZR = czr;
                    info.CZRMC = czrmc;
                    info.CZRQ = DateTime.Now.ToString();
                    info.BZ = invoiceBz;
                    res = SavePrintFp(info, out msg);
                }
            }
            catch (Exception e)
            {
                res = false;
                msg = e.Message;
            }
            return res;

        }

        public bool SavePrintFp(EntifyModel.B2C_DHDFPJLInfo fpinfo, out string rMsg)
        {
            bool res = false;
            rMsg = "";
            // A missing record or JLBH returns false without a message.
            if (fpinfo == null || string.IsNullOrEmpty(fpinfo.JLBH))
            {
                return false;
            }

            BaseDAL BLL = new BaseDAL();
            // The order must have FP_STATUS 1; a separate BaseDAL instance is used for the check
            // and for the writes below.
            res = BLL.IsExistObject<EntifyModel.B2C_DHDInfo>(new EntifyModel.B2C_DHDInfo { JLBH = fpinfo.JLBH, FP_STATUS = "1" });
            if (res)
            {
                res = false;
                B2C_DHDFPJLInfo oldFpinfo = BLL.GetObject<B2C_DHDFPJLInfo>(new B2C_DHDFPJLInfo { JLBH = fpinfo.JLBH });
                // Only an invoice record in status "0" is moved to "1"; any other state ends with
                // the failure message.
                if (oldFpinfo != null && oldFpinfo.STATUS == "0")
                {
                    fpinfo.STATUS = "1";
                    res = BLL.UpdateObject<B2C_DHDFPJLInfo>(fpinfo) > 0;
                }
                rMsg = res == true ? "" : "开发票失败";
            }
            else
            {
                // An order without FP_STATUS 1 gets the not-requested message.
                rMsg = "没索取发票";
            }
            return res;
        }
        public int GetOrderCheckCount(OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                int DataCount = 0;
                // DISTINCT removes the per-line duplicates that OrderCheckSrchSql gets from
                // joining B2C_DHDITEM.
                string strsql = "select count(1) from (select distinct * from (" + OrderCheckSrchSql(oB2cDhdInfo, CurrentUsr) + ") A) A";
                DataCount = int.Parse(_dataProvider.ExecuteTable(strsql).Rows[0][0].ToString());

                return DataCount;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public DataTable GetOrderCheckList(int pageSize, int pageIndex, OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                // Same DISTINCT as the count, so page contents and the total agree.
                string strOrderSql = "select distinct * from (" + OrderCheckSrchSql(oB2cDhdInfo, CurrentUsr) + ") A order by dhrq desc";
                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strOrderSql);
                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }
        public int UpdateDHDFKFS(B2C_DHDFKFSInfo fkfsinfo)
        {
            int res = 0;
            BaseDAL bll = new BaseDAL();
            // The key for the existence check is the order plus the method.
            B2C_DHDFKFSInfo dbfkfsinfo = new B2C_DHDFKFSInfo { JLBH = fkfsinfo.JLBH, FKFS = fkfsinfo.FKFS };
            // An existing row is updated whatever its amount.
            if (bll.IsExistObject<B2C_DHDFKFSInfo>(dbfkfsinfo))
            {
                res += bll.UpdateObject<B2C_DHDFKFSInfo>(fkfsinfo);
            }
            else if (decimal.Parse(fkfsinfo.FKJE) != 0)
            {
                // A new row is inserted only when FKJE is not 0, with FKRQ set to now. A 0 amount
                // with no existing row writes nothing and returns 0.
                fkfsinfo.FKRQ = DateTime.Now.ToString();
                res += bll.InsertObject<B2C_DHDFKFSInfo>(fkfsinfo);
            }
            return res;
        }




        #region 库管

        /// <summary>
        /// 订单快递配货查询语句
        /// </summary>
        /// <returns></returns>
        public string OrderKDPHSrchSql(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr)
        {
            // Builds one row per express record (C), totalling quantity, weight and sales of its
            // orders (A). Every status filter concatenates srchinfo.STATUS, so it must hold a
            // single number.
            string strsql = @"select 0 as SEL,(case nvl(A.psfs,0) when 0 then '送货上门' when 1 then '商场自取' when 2 then '楼内送货' when 3 then '到柜自提' end) PSFS,C.INX,C.JHRMC,C.PCH,C.JLBH,sum(A.DHSL) DHSL,sum(nvl(A.DDZL,0)) DDZL,sum(A.XSJE) as XSJE,C.DDZL as DDSJZL,(select MC from B2C_ZTDDDEF  where id=A.ZTDD) ZTDDMC,";

            // Printer names and order numbers are joined with group_concat on MySQL and wm_concat
            // otherwise.
            if (System.Configuration.ConfigurationManager.AppSettings["providerName"].ToLower().Contains("mysql"))
            {
                strsql = strsql + @" (select group_concat(distinct DYRMC)  from B2C_PRINT p, B2C_DHD dd where p.jlbh = dd.jlbh  and dd.kdjlbh = C.jlbh AND dd.STATUS=" + srchinfo.STATUS + ") SFDY,";

                strsql = strsql + @"(select group_concat(distinct jlbh) from B2C_DHD D  where  D.KDJLBH=C.JLBH and D.Ddlx=0 AND D.STATUS=" + srchinfo.STATUS + ") as DDJLBH,";
            }
            else
            {
                strsql = strsql + @" (select to_char(wm_concat(distinct DYRMC))  from B2C_PRINT p, B2C_DHD dd where p.jlbh = dd.jlbh  and dd.kdjlbh = c.jlbh AND dd.STATUS=" + srchinfo.STATUS + ") SFDY,";

                strsql = strsql + @"(select to_char(wm_concat(jlbh)) from B2C_DHD D  where  D.KDJLBH=C.JLBH and D.Ddlx=0 AND D.STATUS=" + srchinfo.STATUS + ") as DDJLBH,";
            }

            strsql = strsql + @"C.PSGSSJ,(select MC from B2C_CARRYCOMPANY where id=C.PSGS) PSGSNAME,(select MC from B2C_CARRYCOMPANY where id=C.PSGSSJ) PSGSSJNAME,C.PSQYDM as DISTRICT,C.SHRMC,C.PSQYMC,C.PSJESJ ,B.WOOL_NAME,C.SHRADDRESS ,C.PSDJH,  ";

            // SFYZ takes the largest status among the record's orders; 8 gives one label, anything
            // else the other.
            strsql = strsql + @" (case max(A.status) when 8 then '已验证' else '未验证' end) SFYZ,A.CHANNEL_JLBH,";

            // SKJE is the orders' xsje plus psje minus everything already paid on orders in this
            // record with the same status. Orders of source 5 are left out.
            strsql = strsql + @" sum(nvl(A.XSJE,0)+nvl(A.PSJE,0))-nvl((SELECT sum(fkje) FROM B2C_DHDFKFS b,B2C_DHD D WHERE b.JLBH = D.jlbh and D.KDJLBH=C.JLBH AND D.STATUS=" + srchinfo.STATUS + "),0) SKJE from B2C_EXPRESS C ,B2C_DHD A LEFT JOIN B2C_HYXX B ON A.DHR=B.ID where C.JLBH=A.KDJLBH  and A.DDLY<>5 and A.STATUS=" + srchinfo.STATUS;
            if (!string.IsNullOrEmpty(srchinfo.JLBH_S))
            {
                strsql = strsql + " and A.jlbh>=" + srchinfo.JLBH_S;
            }

            if (!string.IsNullOrEmpty(srchinfo.JLBH_E))
            {
                strsql = strsql + " and A.jlbh<=" + srchinfo.JLBH_E;
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_S))
            {
                strsql = strsql + " and A.dhrq>= to_date('" + srchinfo.DHRQ_S + "','yyyy-mm-dd hh24:mi:ss')";
            }

            if (!string.IsNullOrEmpty(srchinfo.DHRQ_E))
            {
                strsql = strsql + " and A.dhrq<= to_date('" + srchinfo.DHRQ_E + "','yyyy-mm-dd hh24:mi:ss')";
            }


            if (!string.IsNullOrEmpty(srchinfo.DHFS))
            {
                strsql = strsql + " and A.dhfs = " + srchinfo.DHFS;
            }
            if (!string.IsNullOrEmpty(srchinfo.PSGS))
            {
                strsql = strsql + " and A.psgs = " + srchinfo.PSGS;
            }
            if (!string.IsNullOrEmpty(srchinfo.YDH_S))
            {
                strsql = strsql + " and c.psdjh>=" + srchinfo.YDH_S;
            }

            if (!string.IsNullOrEmpty(srchinfo.YDH_E))
            {
                strsql = strsql + " and c.psdjh<=" + srchinfo.YDH_E;
            }

            if (!string.IsNullOrEmpty(srchinfo.PCH))
            {
                strsql = strsql + " and c.pch=" + srchinfo.PCH;
            }
            if (!string.IsNullOrEmpty(srchinfo.B2CSHDM))
            {
                strsql = strsql + " and A.jlbh in (select m.jlbh from B2C_DHDITEM M,CRM_MDDY N where M.Fdbh=N.ERPMDID and N.Shdm='" + srchinfo.B2CSHDM + "')";
            }
            // Status 8 further limits the result to delivery modes 0 and 2.
            if (srchinfo.STATUS == "8")
            {
                strsql += " and (A.psfs=0 or A.psfs=2)";
            }
            if (!string.IsNullOrEmpty(srchinfo.CHANNEL_JLBH))
            {
                strsql = strsql + " and A.CHANNEL_JLBH='" + srchinfo.CHANNEL_JLBH + "'";
            }
            if (CurrentUsr.PERSON_ID != "0")
            {
                strsql = strsql + @"  and exists(select 1 FROM BM BM,B2C_CZYBMQX Q,BM F where BM.DEPTID=Q.DEPTID and F.BMDM like BM.BMDM||'%' and A.DEPTID=F.DEPTID and Q.RYID=" + CurrentUsr.PERSON_ID + ")";
            }
            // Orders with delivery mode 3 are always left out; the lock rule matches the other
            // searches.
            strsql = strsql + @"  and A.psfs !=3 and (A.jlbh in (select jlbh from B2C_DHD where sdr=" + CurrentUsr.PERSON_ID + ") or nvl(A.sd,0)=0)";
            // Grouping by the express columns plus ZTDD, PSFS and CHANNEL_JLBH means one express
            // record can still show as several rows when those differ.
            strsql += @" group by C.JHRMC ,C.INX,A.PSFS, C.SHRADDRESS,C.JLBH,C.SHRMC,C.PSQYMC,C.PSQYDM,C.DDZL,C.PSJESJ ,B.WOOL_NAME ,C.PSDJH,C.PSGS,C.PSGSSJ,C.PCH,A.ZTDD,A.CHANNEL_JLBH";
            strsql += @" order by C.JLBH desc";
            return strsql;
        }

        /// <summary>
        ///获取订单快递配货数
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public int GetOrderKDPHCount(OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                int DataCount = 0;
                // Counts grouped rows, so the total is of express groups, not of orders.
                string strsql = "select count(1) from (" + OrderKDPHSrchSql(oB2cDhdInfo, CurrentUsr) + ") A";
                DataCount = int.Parse(_dataProvider.ExecuteTable(strsql).Rows[0][0].ToString());

                return DataCount;

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        ///获取订单修改快递配货数
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public int getOrderKdChangeCount(OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                int DataCount = 0;
                // Counts every express-order pair; both arguments are ignored.
                string strsql = "select count(1) from(select D.JLBH,D.PSDJH,D.PSGSSJ,DJSJ from  B2C_EXPRESS D,B2C_DHD H where 1=1 AND D.JLBH=H.KDJLBH ORDER BY DJSJ desc )";

                DataCount = int.Parse(_dataProvider.ExecuteTable(strsql).Rows[0][0].ToString());
                return DataCount;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        ///获取快递配送公司
        /// </summary>
        /// <returns></returns>
        public DataTable getkdcompany()
        {
            try
            {
                // Lists every carrier's MC with its ID aliased as PSGSSJ.
                string strsql = @"select MC, ID AS PSGSSJ FROM b2c_carrycompany ";

                DataTable dt = _dataProvider.ExecuteTable(strsql);

                return dt;

            }
            catch (Exception)
            {

                throw;
            }
        }

        public DataTable GetOrderKDPHList(int pageSize, int pageIndex, OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                string strOrderSql = "select * from (" + OrderKDPHSrchSql(oB2cDhdInfo, CurrentUsr) + ") A where 1=1 ";
                // FKQK 1 keeps groups that still have an amount due (SKJE above 0), and 2 keeps
                // fully paid groups.
                if (oB2cDhdInfo.FKQK == "1")
                {
                    strOrderSql += " and SKJE>0";
                }
                if (oB2cDhdInfo.FKQK == "2")
                {
                    strOrderSql += " and SKJE=0";
                }

                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strOrderSql);
                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }

        public DataTable getOrderKdChangeList(int pageSize, int pageIndex, OrderSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                // Lists express number, waybill and carrier for every order linked to an express
                // record, newest first. The search argument is not used.
                string strOrderSql = @" select H.JLBH,H.KDJLBH, D.PSDJH, D.PSGSSJ, to_char(DJSJ, 'yyyy-mm-dd hh24:mi:ss') as DJSJ,  (select MC from b2c_carrycompany C where C.ID = D.PSGSSJ) MC  from B2C_EXPRESS D,B2C_DHD H where 1 = 1 AND D.JLBH=H.KDJLBH ORDER BY DJSJ desc  ";

                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strOrderSql);
                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }




        /// <summary>
        /// 快递单配货
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="iZxrId"></param>
        /// <param name="sZxrMc"></param>
        /// <returns></returns>
        public int Set_KddPeiHuo_EXPRESS(string jlbh, int iZxrId, string sZxrMc)
        {
            // Sets the express record to status 2 and records the picker id and name at sysdate.
            string strSql = "update B2C_EXPRESS set STATUS = 2,PHRQ=sysdate,PHR=:PHR,PHRMC=:PHRMC where JLBH = :JLBH";
            return _dataProvider.ExecuteNonQuery(strSql, new { PHR = iZxrId, PHRMC = sZxrMc, JLBH = jlbh });
        }

        /// <summary>
        /// 获取打印模板
        /// </summary>
        /// <param name="tplname"></param>
        /// <returns></returns>
        public DataTable getPrintmb(string tplname)
        {
            // Only templates with status 1 and this exact name are returned.
            string strSql = "select * from PRINT_MB where status=1 and mc=:MC";
            return _dataProvider.ExecuteTable(strSql, new { MC = tplname });
        }
        /// <summary>
        /// 保存快递单
        /// </summary>
        /// <param name="psgssj"></param>
        /// <param name="sPSDJH"></param>
        /// <param name="dPSJESJ"></param>
        /// <param name="ddzl"></param>
        /// <param name="kdjlbh"></param>
        /// <param name="pch"></param>
        /// <returns></returns>
        public int Save_Kdd_Express(string psgssj, string sPSDJH, string dPSJESJ, string ddzl, string kdjlbh, string pch)
        {
            string strSql = "update B2C_EXPRESS set pch='" + pch + "',";
            // An empty carrier or -1 keeps PSGSSJ when set and otherwise copies PSGS.
            if (!string.IsNullOrEmpty(psgssj) && psgssj != "-1")
            {
                strSql = strSql + "psgssj='" + psgssj + "',";
            }
            else
            {
                strSql = strSql + "psgssj=nvl(psgssj,psgs),";
            }
            strSql = strSql + "PSDJH='" + sPSDJH + "',PSJESJ='" + dPSJESJ + "',DDZL='" + ddzl + "' where JLBH=" + kdjlbh;
            return _dataProvider.ExecuteNonQuery(strSql);
        }

        /// <summary>
        /// 保存拣货人
        /// </summary>
        /// <param name="kdjlbh"></param>
        /// <param name="jhr"></param>
        /// <param name="jhrmc"></param>
        /// <returns></returns>
        public bool Save_jhr(string kdjlbh, string jhr, string jhrmc)
        {
            // true when the express record exists and was updated.
            string strsql = "update B2C_EXPRESS set jhr =:JHR,jhrmc=:JHRMC where jlbh=:JLBH";
            if (this._dataProvider.ExecuteNonQuery(strsql, new { JHR = jhr, JHRMC = jhrmc, JLBH = kdjlbh }) > 0)
            {
                return true;
            }
            return false;
        }
        public bool SaveB2cexpressFhr(string kdjlbh, string psr, string psrdh)
        {
            string strsql = "update B2C_EXPRESS set PSRMC =:PSRMC,PSRDH=:PSRDH where jlbh=:JLBH";
            if (this._dataProvider.ExecuteNonQuery(strsql, new { PSRMC = psr, PSRDH = psrdh, JLBH = kdjlbh }) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 发货打印时候获取DHD数据
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public DataTable kdph_Getdhdsh(EntifyModel.B2C_DHDInfo info)
        {
            // info.JLBH may be a comma-separated list because it is placed inside IN (...). Labels
            // for status, payment method and payment state come from B2C_DEFINE types 100, 105 and
            // 101.
            string strsql = @" select A.KDJLBH,A.JLBH,(SELECT B.MC FROM B2C_DEFINE B WHERE A.STATUS=B.ID AND B.TYPE=100) AS STATUS,A.BZ,A.DHRQ,C.DDZL AS DDSJZL,C.PSJESJ,
                            (select to_char(CZRQ,'YYYY-MM-DD hh24:mi') from b2c_dhdzt where step=1 and jlbh = A.jlbh) ZXRQ,(CASE A.FP_status when 0 then '否' else '是' end) ISFP,
                            (select CZRMC from b2c_dhdzt where step=1 and jlbh = A.jlbh) ZXRMC,A.CHANNEL_JLBH,
                            (SELECT B.MC FROM B2C_DEFINE B WHERE A.FKFS=B.ID AND B.TYPE=105)AS FKFS,(SELECT B.MC FROM B2C_DEFINE B WHERE nvl(A.FKQK,0)=B.ID AND B.TYPE=101) AS FKQK
                            from B2C_EXPRESS C ,B2C_DHD A where C.JLBH=A.KDJLBH and A.STATUS=" + info.STATUS + " AND A.JLBH IN (" + info.JLBH + ")";

            return _dataProvider.ExecuteTable(strsql);
        }

        public bool UpdateB2C_DHDITEM(EntifyModel.B2C_DHDITEMInfo b2c_dhditeminfo)
        {
            // true when the entity update changed a row.
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);
            if (dao.Update(b2c_dhditeminfo) > 0)
            {
                return true;
            }
            return false;
        }

        public void UpdateB2C_DHD_PSJE_MYQ(string jlbh, string scbz)
        {
            // Sets the header's SCBZ and zeroes its PSJE through the entity update.
            this.UpdateObject<EntifyModel.B2C_DHDInfo>(new EntifyModel.B2C_DHDInfo { JLBH = jlbh, SCBZ = scbz, PSJE = "0" });
            // Zeroes psje on every line too; the statement is an UPDATE even though it goes
            // through ExecuteTable.
            this._dataProvider.ExecuteTable("update b2c_dhditem set psje=0 where jlbh=" + jlbh);
        }

        public string isOrderCanFaHuo(String kdjlbh)
        {
            // Finds orders in the express record that are not yet in status 8.
            String sql = "select jlbh from b2c_dhd where status !=8 and kdjlbh=:KDJLBH";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { KDJLBH = kdjlbh });
            string jlbhs = "";

            // A null table gives a message; an empty table gives "", which callers read as ready
            // to ship.
            if (dt == null)
            {
                jlbhs = "没有可发货的订单";
            }
            else if (dt.Rows.Count <= 0)
            {
                jlbhs = "";
            }
            else
            {
                foreach (DataRow dr in dt.Rows)
                {
                    jlbhs += dr["jlbh"].ToString() + ",";
                }
                // Otherwise the blocking order numbers, each followed by a comma, come first and
                // the fixed message after them.
                if (jlbhs.Length > 0)
                {
                    jlbhs += "订单未配货，不能发货";
                }
            }
            return jlbhs;
        }




        /// <summary>
        /// 修改DHD配送公司
        /// </summary>
        /// <param name="psgssj"></param>
        /// <param name="sPSDJH"></param>
        /// <param name="kdjlbh"></param>
        /// <returns></returns>
        public int Save_Kdd_Dhd(string psgssj, string sPSDJH, string kdjlbh)
        {
            // Applies the same carrier rule as Save_Kdd_Express, plus the waybill number, to every
            // order whose KDJLBH is this express record.
            string strSql = "update B2C_DHD set ";
            if (!string.IsNullOrEmpty(psgssj) && psgssj != "-1")
            {
                strSql = strSql + "psgssj='" + psgssj + "',";
            }
            else
            {
                strSql = strSql + "psgssj=nvl(psgssj,psgs),";
            }
            strSql = strSql + " PSDJH='" + sPSDJH + "' where KDJLBH=" + kdjlbh;
            return _dataProvider.ExecuteNonQuery(strSql);
        }


        /// <summary>
        /// 修改快递单配送公司
        /// </summary>
        /// <param name="psdjh"></param>
        /// <param name="psgssj"></param>
        /// <param name="kdjlbh"></param>
        /// <returns></returns>
        public int Save_kdchange(string psdjh, string psgssj, String kdjlbh)
        {
            // Bound-parameter update of the waybill number and actual carrier of one express
            // record.
            string strSql = " update  B2C_EXPRESS SET";
            strSql = strSql + " PSDJH=:PSDJH,";
            strSql = strSql + " PSGSSJ= :PSGSSJ where JLBH=:JLBH";
            return _dataProvider.ExecuteNonQuery(strSql, new { PSDJH = psdjh, PSGSSJ = psgssj, JLBH = kdjlbh });
        }

        /// <summary>
        /// 发货
        /// </summary>
        /// <param name="fhinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Proc_B2CPROCDHDFHInfo Proc_Dhdfh(Proc_B2CPROCDHDFHInfo fhinfo, ref string msg)
        {

            EntifyModel.Proc_B2CPROCDHDFHInfo info = null;
            // As in Proc_Dhdph, exceptions are not caught here and msg is always "".
            info = (EntifyModel.Proc_B2CPROCDHDFHInfo)_dataProvider.ExecuteProcedure(fhinfo);
            msg = "";
            return info;
        }



        /// <summary>
        /// 配货汇总数据
        /// </summary>
        /// <param name="dhdinfo"></param>
        /// <param name="jlbhbegin"></param>
        /// <param name="jlbhend"></param>
        /// <param name="dbegin"></param>
        /// <param name="dend"></param>
        /// <param name="skje"></param>
        /// <param name="ydhstart"></param>
        /// <param name="ydhend"></param>
        /// <param name="pch"></param>
        /// <param name="b2cshdm"></param>
        /// <returns></returns>
        public DataTable kdph_Getdhd_CSPHHZD(int pageSize, int pageIndex, EntifyModel.B2C_DHDInfo dhdinfo, string jlbhbegin, string jlbhend, string dbegin, string dend, string skje, string ydhstart, string ydhend, string pch, string b2cshdm, string RYID, string psfs)
        {
            // Summary of express records like OrderKDPHSrchSql, but A.JLBH is also in the GROUP
            // BY, so there is one row per order; dhdinfo.STATUS goes inside IN (...).
            string strsql = @"select T.* from (select 0 as SEL,C.INX,C.JHRMC,C.PCH,C.JLBH,sum(A.DHSL) DHSL,sum(nvl(A.DDZL,0)) DDZL,sum(A.XSJE) as XSJE,(case nvl(A.psfs,0) when 0 then '送货上门' when 1 then '商场自取' when 2 then '楼内送货' when 3 then '到柜自提' end) psfs,C.DDZL as DDSJZL,(select MC from b2c_ztdddef  where id=A.ZTDD) ZTDDMC,";
            if (System.Configuration.ConfigurationManager.AppSettings["providerName"].ToLower().Contains("mysql"))
            {
                strsql = strsql + @" (select group_concat(distinct DYRMC)  from B2C_PRINT p, b2c_dhd dd where p.jlbh = dd.jlbh  and dd.kdjlbh = C.jlbh AND dd.STATUS=" + dhdinfo.STATUS + ") SFDY,(case max(A.status) when 8 then '已验证' else '未验证' end) SFYZ,";
            }
            else
            {
                strsql = strsql + @" (select wm_concat(distinct DYRMC)  from B2C_PRINT p, b2c_dhd dd where p.jlbh = dd.jlbh  and dd.kdjlbh = C.jlbh AND dd.STATUS=" + dhdinfo.STATUS + ") SFDY,(case max(A.status) when 8 then '已验证' else '未验证' end) SFYZ,";

            }
            strsql = strsql + @"C.PSGSSJ,C.PSQYDM as DISTRICT,C.SHRMC,C.PSQYMC,C.PSJESJ ,B.WOOL_NAME,B.MPHONE,C.SHRADDRESS ,C.PSDJH,";
            // DDJLBH is the single order of each row, and the outer filter drops rows where it is
            // null.
            strsql = strsql + @"A.JLBH DDJLBH,(sum(nvl(A.XSJE,0)+nvl(A.PSJE,0)))";
            // SKJE is the amount due for the group, minus all payments made on orders in the same
            // express record with the listed status.
            strsql = strsql + @" -nvl((SELECT sum(fkje) FROM B2C_DHDFKFS b,b2c_dhd D WHERE b.JLBH = D.jlbh and D.KDJLBH=C.JLBH AND D.STATUS=" + dhdinfo.STATUS + "),0) SKJE from B2C_EXPRESS C ,B2C_DHD A LEFT JOIN B2C_HYXX B ON A.DHR=B.ID  where C.JLBH=A.KDJLBH  and A.DDLY<>5 and A.STATUS in(" + dhdinfo.STATUS + ")";

            if (!string.IsNullOrEmpty(psfs))
            {
                strsql = strsql + " and A.psfs in(" + psfs + ")";
            }
            if (!string.IsNullOrEmpty(jlbhbegin))
            {
                strsql = strsql + " and A.jlbh>=" + jlbhbegin;
            }
            if (!string.IsNullOrEmpty(jlbhend))
            {
                strsql = strsql + " and A.jlbh<=" + jlbhend;
            }
            if (!string.IsNullOrEmpty(dbegin))
            {
                strsql = strsql + " and A.dhrq>= to_date('" + dbegin + "','yyyy-mm-dd hh24:mi:ss')";
            }

            if (!string.IsNullOrEmpty(dend))
            {
                strsql = strsql + " and A.dhrq<= to_date('" + dend + "','yyyy-mm-dd hh24:mi:ss')";
            }


            if (!string.IsNullOrEmpty(dhdinfo.DHFS))
            {
                strsql = strsql + " and A.dhfs = " + dhdinfo.DHFS;
            }

            if (!string.IsNullOrEmpty(dhdinfo.SHRMPHONE))
            {
                // Both the phone and the order number filters match partially: the phone as a
                // prefix, the order number anywhere in JLBH.
                strsql = strsql + " and B.MPHONE like '" + dhdinfo.SHRMPHONE + "%' ";
            }

            if (!string.IsNullOrEmpty(dhdinfo.JLBH))
            {
                strsql = strsql + " and A.JLBH like '%" + dhdinfo.JLBH + "%' ";
            }


            if (!string.IsNullOrEmpty(dhdinfo.PSGS))
            {
                strsql = strsql + " and A.psgs = " + dhdinfo.PSGS;
            }

            if (skje == "1")
            {
                strsql += " and skje>0";
            }
            else if (skje == "2")
            {
                strsql += " and skje=0";
            }

            if (!string.IsNullOrEmpty(ydhstart))
            {
                strsql = strsql + " and C.psdjh>=" + ydhstart;
            }

            if (!string.IsNullOrEmpty(ydhend))
            {
                strsql = strsql + " and C.psdjh<=" + ydhend;
            }

            if (!string.IsNullOrEmpty(pch))
            {
                strsql = strsql + " and C.pch=" + pch;
            }
            if (b2cshdm != "")
            {
                strsql = strsql + " and A.jlbh in (select M.jlbh from b2c_dhditem M where M.Shdm='" + b2cshdm + "')";
            }
            // Paging is applied to the wrapped query, so the counts used for paging are per order.
            strsql += " group by C.JHRMC ,C.INX,A.PSFS, C.SHRADDRESS,C.JLBH,C.SHRMC,C.PSQYMC,C.PSQYDM,C.DDZL,C.PSJESJ ,B.WOOL_NAME ,B.MPHONE,C.PSDJH,C.PSGSSJ,C.PCH,A.ZTDD,A.JLBH";
            strsql += " order by C.JLBH desc  ) T where  ddjlbh is not null";
            return _dataProvider.ExecuteTable(pageSize, pageIndex, strsql);
        }

        public string Get_CSPHHZD_YZM(string jlbh)
        {
            // Returns one yzm of the order's lines, or "" when there are none. With several
            // distinct values, whichever comes back first is returned.
            string sql = "select distinct yzm from b2c_dhditem where jlbh=" + jlbh;
            DataTable dtdhd = _dataProvider.ExecuteTable(sql);
            if (dtdhd.Rows.Count <= 0)
            {
                return "";
            }
            return dtdhd.Rows[0][0].ToString();
        }

        /// <summary>
        /// 获取人员信息
        /// </summary>
        /// <param name="person_id"></param>
        /// <returns></returns>
        public DataTable GetRyxx(string person_id)
        {
            // Bound-parameter lookup of the staff row by PERSON_ID.
            string sql = "SELECT * FROM RYXX where PERSON_ID=:PERSON_ID";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { PERSON_ID = person_id });
            return dt;
        }



        /// <summary>
        /// 获取所有退货单
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public string GetThOrderList(OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                // Returns SQL text only, never executed, so a caller can run it with its own
                // paging.
                string strOrderSql = "select * from (" + OrderThSrchSql(oB2cDhdInfo, CurrentUsr) + ") A  order by dhrq desc";
                return strOrderSql;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }

        /// <summary>
        ///获取退货单数
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public int GetThOrderCount(OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                int DataCount = 0;


                // Counts the rows of the full return search wrapped as a subquery.
                string strsql = "select count(1) from (" + OrderThSrchSql(oB2cDhdInfo, CurrentUsr) + ") A";
                DataCount = int.Parse(_dataProvider.ExecuteTable(strsql).Rows[0][0].ToString());

                return DataCount;

            }
            catch (Exception)
            {

                throw;
            }

        }

        public DataTable GetThOrderList(int pageSize, int pageIndex, OrderThSrchInfo oB2cDhdInfo, XTCZYInfo CurrentUsr)
        {
            try
            {
                // Sorting by dhrq from outside replaces whatever order OrderThSrchSql chose for
                // the status.
                string strOrderSql = "select * from (" + OrderThSrchSql(oB2cDhdInfo, CurrentUsr) + ")  A order by dhrq desc";

                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strOrderSql);
                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL._log.Error("获取订单列表", ex);
                throw;
            }
        }

        /// <summary>
        /// 销退单付款方式
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_THD_FKFS(string jlbh)
        {
            // Lists the order's payment rows with method flags. YFJE, ISYHQ, GKTHFY and ZLBJ read
            // NULL as 0.
            string strSql = "SELECT F.NAME,F.ID,D.FKFS,D.FKJE AS FKJE,nvl(D.YFJE,0) AS YFJE, NVL(F.ISYHQ,0) ISYHQ,NVL(GKTHFY,0) GKTHFY,nvl(ZLBJ,0) ZLBJ,D.yhqid FROM B2C_DHDFKFS D,B2C_FKFS F WHERE  F.ID = D.FKFS and D.JLBH=" + jlbh;

            DataTable dt = _dataProvider.ExecuteTable(strSql);
            return dt;
        }

        /// <summary>
        /// 同步退货订单状态到原订单
        /// </summary>
        /// <param name="thdbh"></param>
        /// <returns></returns>
        public int ThdUpdateOldDhdYhStatus(string thdbh)
        {
            // The first query reads the original order through the return's DHDBH; the second
            // reads the return itself.
            string yjlbh = "select nvl(status,0) status,fkqk,psfs,fkfs from b2c_dhd where jlbh in (select dhdbh from b2c_dhd where jlbh=:THDBH)";
            String thdlbh = "select nvl(status,0) status,fkqk,psfs,fkfs from b2c_dhd where jlbh=:THDBH";
            DataTable dtyjl = _dataProvider.ExecuteTable(yjlbh, new { THDBH = thdbh });
            DataTable dtthdlbh = _dataProvider.ExecuteTable(thdlbh, new { THDBH = thdbh });
            int ret = 0;
            if (dtyjl.Rows.Count > 0 && dtthdlbh.Rows.Count > 0)
            {
                String sql = "";
                string fkqk = dtyjl.Rows[0]["FKQK"].ToString();
                string yStatus = dtthdlbh.Rows[0]["STATUS"].ToString();
                // The value comes from the return's status. 0 maps to 8, 1 or 4 to 9, 9 to 10 when
                // the original's fkqk is "3" and to 11 otherwise, and every other status to 5.
                if (yStatus == "0")
                {
                    sql = "8";
                }
                else if (yStatus == "1" || yStatus == "4")
                {
                    sql = "9";
                }
                else if (yStatus == "9")
                {
                    // The fkqk compared here is the original order's, the one UpdateOldThsl sets
                    // to 3 when everything has been returned.
                    if (fkqk == "3")
                    {
                        sql = "10";
                    }
                    else
                    {
                        sql = "11";
                    }
                }
                else
                {
                    sql = "5";
                }
                if (!string.IsNullOrEmpty(sql))
                {
                    // The same yhstatus value is written to the original order and then to the
                    // return, and the two row counts are added.
                    string sqlOld = "update b2c_dhd set yhstatus=" + sql + "  where jlbh in (select dhdbh from b2c_dhd where jlbh=:THDBH)";
                    ret += _dataProvider.ExecuteNonQuery(sqlOld, new { THDBH = thdbh });

                    string sqlThd = "update b2c_dhd set yhstatus=" + sql + "  where jlbh in (:THDBH)";
                    ret += _dataProvider.ExecuteNonQuery(sqlThd, new { THDBH = thdbh });
                }
            }

            return ret;
        }

        #endregion

        #region 打印
        public DataTable get_print(string djtype)
        {
            string strsql = "select * from B2C_REPORT where YXBJ=1";
            // An empty djtype lists every valid report. Otherwise djtype goes inside IN (...), so
            // it can be a comma list.
            if (djtype != "")
            {
                strsql = strsql + " and djtype in(" + djtype + ")";
            }
            strsql += " order by djtype";
            return _dataProvider.ExecuteTable(strsql);
        }

        public DataTable Get_printrecord(string djlx, string jlbh)
        {
            // jlbh is placed inside IN (...), so one call can fetch the print records of several
            // orders for one document type.
            string strsql = "select * from B2C_PRINT where djlx=" + djlx + " and jlbh in(" + jlbh + ")";
            return _dataProvider.ExecuteTable(strsql);
        }

        public int SavePrint(EntifyModel.B2C_PRINTInfo pinfo)
        {
            EntifyModel.B2C_PRINTInfo info = new EntifyModel.B2C_PRINTInfo();
            info.JLBH = pinfo.JLBH;
            info.DJLX = pinfo.DJLX;
            DataProvider.DAO dao = new DataProvider.DAO(this._dataProvider);
            // Deletes the earlier record for the same order and document type before inserting, so
            // only the latest print is kept; the insert count is returned.
            dao.Delete(info);
            return dao.Insert(pinfo);
        }


        /// <summary>
        /// 获取发票数据 门店自助发票管理--统计
        /// </summary>
        /// <param name="dhdInfo"></param>
        /// <returns></returns>
        public int GetFPList_C(OrderSrchInfo dhdInfo, XTCZYInfo CurrentUsr)
        {
            // Counts paid orders (FKQK 1) not in status 9, each with its invoice record
            // outer-joined, for the self-service invoice list.
            string cmdSql = "SELECT COUNT(*) FROM B2C_DHDFPJL p,b2c_dhd d,B2C_HYXX h WHERE 1=1 and p.JLBH(+)=d.JLBH and d.DHR=h.ID AND d.FKQK=1 and d.status<>9";
           
                if (CurrentUsr.PERSON_ID != "0")
                {
                    // Users of type 2 are checked against B2C_CZYBM, and every other type against
                    // B2C_CZYBMQX; type 2 users also need brand rights through B2C_CZYSBQX on one
                    // of the order's lines.
                    cmdSql = cmdSql + @" and exists(select 1 FROM BM C," + (CurrentUsr.type == 2 ? "B2C_CZYBM" : "B2C_CZYBMQX") + " B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
                    if (CurrentUsr.type == 2)
                    {
                        cmdSql += " and exists (select 1 from B2C_DHDITEM M,SPXSM N,B2C_CZYSBQX O WHERE M.SP_ID=N.XSMSP_ID AND N.SBID=O.SBID and M.JLBH=D.JLBH AND O.RYID=" + CurrentUsr.PERSON_ID + ")";
                    }
                }
                // Lock rule, written here as either locked by this user or not locked.
                cmdSql = cmdSql + " and ((nvl(d.sd, 0) = 1 and d.sdr=" + CurrentUsr.PERSON_ID + ") or nvl(d.sd, 0) = 0) ";
            int count = 0;
            // An order number takes priority; only without it are the member name and phone
            // filters used.
            if (!string.IsNullOrEmpty(dhdInfo.JLBH))
            {
                cmdSql = cmdSql + " and d.JLBH=" + dhdInfo.JLBH;
            }
            else
            {
                if (!string.IsNullOrEmpty(dhdInfo.DHRMC))
                {
                    cmdSql = cmdSql + " and h.NAME='" + EscapeSql(dhdInfo.DHRMC) + "'";
                }
                if (!string.IsNullOrEmpty(dhdInfo.DHRMPHONE))
                {
                    cmdSql = cmdSql + " and h.MPHONE='" + EscapeSql(dhdInfo.DHRMPHONE) + "'";
                }
            }

            count = int.Parse(this._dataProvider.ExecuteTable(cmdSql).Rows[0][0].ToString());
            return count;
        }

        /// <summary>
        /// 获取发票数据
        /// </summary>
        /// <param name="dhdInfo"></param>
        /// <returns></returns>
        public DataTable GetFPList(OrderSrchInfo dhdInfo, XTCZYInfo CurrentUsr)
        {
            // Rows behind the count in GetFPList_C. The permission, lock and search conditions
            // repeat that method's, so the two must change together for the total to match the
            // pages.
            string cmdSql = "SELECT d.JLBH,d.XSJE,p.FPLX AS FPTYPE,p.FPTT,p.FPNR,p.STATUS,p.CZRMC,to_char(p.CZRQ,'YYYY-MM-DD hh24:mi') CZRQ FROM B2C_DHDFPJL p,b2c_dhd d,B2C_HYXX h WHERE 1=1 and p.JLBH(+)=d.JLBH and d.DHR=h.ID AND d.FKQK=1 and d.status<>9";
            if (CurrentUsr.PERSON_ID != "0")
            {
                cmdSql = cmdSql + @" and exists(select 1 FROM BM C," + (CurrentUsr.type == 2 ? "B2C_CZYBM" : "B2C_CZYBMQX") + " B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
                if (CurrentUsr.type == 2)
                {
                    cmdSql += " and exists (select 1 from B2C_DHDITEM M,SPXSM N,B2C_CZYSBQX O WHERE M.SP_ID=N.XSMSP_ID AND N.SBID=O.SBID and M.JLBH=D.JLBH AND O.RYID=" + CurrentUsr.PERSON_ID + ")";
                }
            }
            cmdSql = cmdSql + " and ((nvl(d.sd, 0) = 1 and d.sdr=" + CurrentUsr.PERSON_ID + ") or nvl(d.sd, 0) = 0) ";
            // Page size and index come from the search object, not from separate parameters.
            int page_size = dhdInfo.ROWS;
            int page_index = dhdInfo.PAGE;

            if (!string.IsNullOrEmpty(dhdInfo.JLBH))
            {
                cmdSql = cmdSql + " and d.JLBH=" + dhdInfo.JLBH;
            }
            else
            {
                if (!string.IsNullOrEmpty(dhdInfo.DHRMC))
                {
                    cmdSql = cmdSql + " and h.NAME='" + EscapeSql(dhdInfo.DHRMC) + "'";
                }
                if (!string.IsNullOrEmpty(dhdInfo.DHRMPHONE))
                {
                    cmdSql = cmdSql + " and h.MPHONE='" + EscapeSql(dhdInfo.DHRMPHONE) + "'";
                }
            }
            cmdSql += " order by d.dhrq desc";
            DataTable dt_dhds = _dataProvider.ExecuteTable(page_size, page_index, cmdSql);
            return dt_dhds;
        }

        public DataTable GetDHDInfo(EntifyModel.B2C_DHDInfo info)
        {
            // Header summary with status and payment state labels. The inner join to B2C_HYXX
            // returns nothing for an order without a member.
            string cmdSql = @"SELECT D.JLBH,(SELECT B.MC FROM B2C_DEFINE B WHERE D.STATUS=B.ID AND B.TYPE=100) AS STATUS,
                         H.NAME AS DHR,to_char(DHRQ,'YYYY-MM-DD hh24:mi') DHRQ,D.FKFS,(SELECT B.MC FROM B2C_DEFINE B WHERE D.FKQK=B.ID AND B.TYPE=101) AS FKQK
                        FROM B2C_DHD D,B2C_HYXX H WHERE D.DHR=H.ID AND D.JLBH=" + info.JLBH;
            return _dataProvider.ExecuteTable(cmdSql);
        }

        public DataTable GetDHDItemInfo(EntifyModel.B2C_DHDITEMInfo iteminfo)
        {
            // Lists the order's lines with quantity and the SPXSM product code.
            string cmdSql = @"SELECT M.JLBH,M.INX,M.SPNAME,M.SPSL,(SELECT S.SPCODE FROM SPXSM S WHERE S.XSMSP_ID=M.SP_ID) AS SPCODE FROM B2C_DHDITEM M WHERE JLBH=" + iteminfo.JLBH;
            return _dataProvider.ExecuteTable(cmdSql);
        }

        public int UpdateFP(InvoiceInfo info)
        {
            try
            {
                string[] jlbh = new string[0];
                // info.jlbh is a comma-separated list of orders, each marked as invoiced in turn.
                jlbh = info.jlbh.Split(',');
                this._dataProvider.BeginTransaction();
                for (int i = 0; i < jlbh.Length; i++)
                {
                    // czrq must be text in the form YYYY/MM/DD HH24:MI:SS. The operator fields are
                    // quoted as given, without EscapeSql.
                    string sql = "UPDATE B2C_DHDFPJL SET CZR='" + info.czr + "',CZRMC='" + info.czrmc + "',CZRQ=TO_DATE('" + info.czrq + "','YYYY/MM/DD HH24:MI:SS'),STATUS=1 WHERE JLBH=" + jlbh[i];
                    _dataProvider.ExecuteNonQuery(sql);
                }
                this._dataProvider.CommitTransaction();
                return 1;
            }
            catch
            {
                // Any exception rolls back every row updated so far and returns 0; success returns
                // 1.
                this._dataProvider.AbortTransaction();
                return 0;
            }
        }

        /// <summary>
        ///更新美团商品数量
        /// </summary>
        /// <param name="jlbh">订单号</param>
        /// <param name="dt">美团商品信息</param>
        /// <returns></returns>
        public int UpdateMeiTuanSP(string jlbh, DataTable dt)
        {
            try
            {
                // Every line quantity change for the order happens in one transaction; each row of
                // dt supplies SP_ID and SP_SL.
                this._dataProvider.BeginTransaction();
                foreach (DataRow dr in dt.Rows)
                {
                    string sql = "UPDATE B2C_DHDITEM SET SPSL=" + dr["SP_SL"].ToString() + " WHERE SP_ID=" + dr["SP_ID"].ToString() + " AND  JLBH=" + jlbh;
                    this._dataProvider.ExecuteNonQuery(sql);
                }

                this._dataProvider.CommitTransaction();
                // Here 0 means success and -1 failure, the opposite sense of UpdateFP's 1 and 0.
                return 0;
            }
            catch
            {
                this._dataProvider.AbortTransaction();
                return -1;
            }
        }

        /// <summary>
        /// 费用调整存储过程
        /// </summary>
        /// <param name="info"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Proc_B2CMAKEYFFTInfo Proc_makeyfft(Proc_B2CMAKEYFFTInfo info, ref string msg)
        {
            try
            {
                EntifyModel.Proc_B2CMAKEYFFTInfo makeyfft_Info = null;
                // Unlike Proc_Dhdph and Proc_Dhdfh, this single-argument procedure call is
                // wrapped: an exception is logged, copied to msg and returned as null.
                makeyfft_Info = (EntifyModel.Proc_B2CMAKEYFFTInfo)_dataProvider.ExecuteProcedure(info);
                msg = "";
                return makeyfft_Info;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("Proc_B2CMAKEYFFTInfo     ERROR--", e);
                return null;
            }

        }
        #endregion
    }
}
