/*
 * Data-access methods for operator login, operator permissions and menus, the B2C_TUANVERIFY
 * verification records, and checks on orders before they are verified. Each method builds one
 * Oracle SQL string, binds named values through an anonymous object, and runs it on the
 * _dataProvider inherited from BaseDAL, returning the DataTable, a bool or a procedure result. The
 * methods share no state beyond that provider and the _log logger, so they can be called in any
 * order. Password checks are done inside SQL: the stored PASSWORD is compared case-insensitively
 * with pg_encrypt_decrypt.ENCRYPT_3KEY_MODE applied to the plain input, the same transform
 * UpdataCZY uses to write it.
 */
using System;
using System.Linq;
using BrireTo.Order.EntifyModel;
using System.Data;
using System.Configuration;

namespace BrireTo.Order.DAL
{
    public class MTgVerifyDAL : BaseDAL
    {
        public DataTable getPWD(string logname)
        {
            // The (+) marks an Oracle outer join, so an operator with no matching person,
            // department or store row is still returned, with the B.* columns null. LOGNAME is
            // compared as given, with no upper-casing, unlike GetB2C_CZY.
            string tSQL = "SELECT A.NAME, A.LOGNAME,A.RYID,A.TYPE, B.*\r\n                              FROM B2C_CZY A,\r\n                                   (SELECT C.BMDM,\r\n                                           B.DEPTID,\r\n                                           C.DEPT_NAME AS BMMC,\r\n                                           C.FDBH,\r\n                                           D.SHDM,\r\n                                           D.SKY,\r\n                                           D.SKTNO,\r\n                                           D.MDMC,\r\n                                           B.PERSON_ID,B.RYDM\r\n                                      FROM RYXX B, BM C, B2C_MDDY D\r\n                                     WHERE B.DEPTID = C.DEPTID\r\n                                       AND C.FDBH = D.ERPMDID) B\r\n                             WHERE A.PERSON_ID = B.PERSON_ID(+) AND A.LOGNAME=";
            tSQL = tSQL + ":LOGNAME";

            return _dataProvider.ExecuteTable(tSQL, new { LOGNAME = logname });
        }

        public DataTable GetB2C_CZY(string logname,string pwd)
        {
            // Login is case-insensitive on LOGNAME because the column is upper-cased here and the
            // bound value is upper-cased in C#. A null logname throws at ToUpper before any query
            // runs.
            string tSQL = "SELECT A.NAME, A.LOGNAME,A.RYID,A.TYPE, B.*\r\n                              FROM B2C_CZY A,\r\n                                   (SELECT C.BMDM,\r\n                                           B.DEPTID,\r\n                                           C.DEPT_NAME AS BMMC,\r\n                                           C.FDBH,\r\n                                           D.SHDM,\r\n                                           D.SKY,\r\n                                           D.SKTNO,\r\n                                           D.MDMC,\r\n                                           B.PERSON_ID,B.RYDM\r\n                                      FROM RYXX B, BM C, B2C_MDDY D\r\n                                     WHERE B.DEPTID = C.DEPTID\r\n                                       AND C.FDBH = D.ERPMDID) B\r\n                             WHERE A.PERSON_ID = B.PERSON_ID(+) AND UPPER(A.LOGNAME)=:LOGNAME and upper(A.PASSWORD)=upper(pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:PWD,1)) ";
            return _dataProvider.ExecuteTable(tSQL, new { LOGNAME = logname.ToUpper(), PWD = pwd });
        }

        public DataTable GetMyqInfoList(string userId)
        {
            // Only records whose KSRQ..JSRQ window contains the current database time, with STATUS
            // 0 and WLDW '104', are listed for orders placed by the given DHR. CODE is the
            // DECRYPT_3KEY_MODE result of the stored VERIFY column, and the dates are formatted as
            // yyyy.mm.dd.
            string tSQL = @"select C.SPNAME AS NAME,
                               PG_ENCRYPT_DECRYPT.DECRYPT_3KEY_MODE(VERIFY, 1) CODE,
                               A.ID,to_char(A.KSRQ,'yyyy.mm.dd') KSRQ,to_char(A.JSRQ,'yyyy.mm.dd') JSRQ
                          from B2C_TUANVERIFY A, B2C_DHD B, B2C_DHDITEM C
                         WHERE B.JLBH = C.JLBH
                           AND KSRQ <= SYSDATE
                           AND JSRQ >= SYSDATE
                           AND A.DHDBH = B.JLBH
                           AND A.STATUS = 0
                           AND A.WLDW = '104'
                           AND B.DHR = :USERID";

            return _dataProvider.ExecuteTable(tSQL, new { USERID = userId });
        }

        /// <summary>
        /// 获取操作员信息
        /// </summary>
        /// <param name="logname"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public DataTable GetB2C_CZYinfo(string logname, string pwd)
        {
            // All joins are inner joins, so an operator missing a department, store or b2c_czysbqx
            // row yields no rows. An operator with several SBID rights gets one row per right.
            // Stores are matched on M.MDID here, while getPWD matches on ERPMDID.
            string tSQL = "SELECT a.RYID, a.NAME,c.BMDM,c.DEPT_NAME as BMMC,d.SBID,C.FDBH,M.SHDM,M.SKY,M.SKTNO FROM b2c_czy a,b2c_czybm b,bm c,b2c_czysbqx d,B2C_MDDY M WHERE C.FDBH=M.MDID AND a.RYID=b.RYID and b.DEPTID=c.DEPTID and a.RYID=d.RYID and upper(LOGNAME)=:LOGNAME and upper(PASSWORD)=upper(pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:PWD,1)) ";
            return _dataProvider.ExecuteTable(tSQL, new { LOGNAME = logname.ToUpper(), PWD = pwd });
        }

        /// <summary>
        /// 获取操作员权限
        /// </summary>
        /// <param name="ryid"></param>
        /// <returns></returns>
        public DataTable getCzySb(string ryid)
        {
            string strSQL = "SELECT c.SBID,s.NAME as SBMC FROM b2c_czysbqx c,spsb s " +
                "WHERE c.SBID=s.SBID and c.ryid = :RYID";

            return _dataProvider.ExecuteTable(strSQL, new { RYID = ryid });
        }
        public DataTable getAllCzy(string ryid)
        {
            // The subquery must return at most one DEPTID for the operator. With two b2c_czybm
            // rows Oracle raises an error instead of returning a table.
            string tSQL = "SELECT a.RYID, a.NAME FROM b2c_czy a, b2c_czybm b WHERE a.RYID = b.RYID and b.DEPTID = (select DEPTID from b2c_czybm where ryid = :RYID )";
            return _dataProvider.ExecuteTable(tSQL, new { RYID = ryid });
        }
        public  DataTable  GetBMMC(string BMDM)
        {
            string tSQL = "SELECT  C.DEPT_NAME as BMMC,C.FDBH FROM bm c WHERE c.BMDM =:BMDM";
            return _dataProvider.ExecuteTable(tSQL, new { BMDM = BMDM });
        }

        public bool CheckCZY(string ryid,string password)
        {
            // count(1) always returns exactly one row, which is why Rows[0] is read without a
            // check.
            string strSql = @"select count(1) from B2C_CZY where RYID=:RYID and upper(PASSWORD)=upper(pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:PASSWORD,1)) ";
            DataTable dta = _dataProvider.ExecuteTable(strSql, new { RYID = ryid, PASSWORD = password });

            string num= dta.Rows[0][0].ToString();
            int num1 = -1;
            // If the value does not parse, TryParse sets num1 to 0, so the method returns false
            // rather than throwing.
            int.TryParse(num, out num1);
            
            return num1 > 0 ? true : false;
        }

        public bool UpdataCZY(string ryid, string password)
        {
            string str = "update B2C_CZY set PASSWORD=pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:PASSWORD,1) where RYID=:RYID";
            // Returns true when at least one row with that RYID was updated, and false for an
            // unknown RYID.
            return _dataProvider.ExecuteNonQuery(str, new { PASSWORD = password, RYID = ryid }) > 0 ? true : false;
        }

        public DataTable GetWldwFd(string ryid)
        {
            // A null or empty ryid returns null, not an empty table, so callers must check for
            // null.
            if (string.IsNullOrEmpty(ryid))
            {
                return null;
            }
            // The id column joins code and index with an underscore, for example wldwcode A and
            // inx 2 give "A_2". The mc column joins the two names with a colon.
            string tSQL = @"select a.wldwcode || '_' || a.inx id,
                     b.name || ':' || c.name mc
                from b2c_czywldwfd a, b2c_wldw b, b2c_wldwsite c
               where a.wldwcode = b.code
                 and a.inx = c.inx
                 and a.wldwcode = c.code
                 and a.ryid = :RYID";

            return _dataProvider.ExecuteTable(tSQL, new { RYID = ryid });
        }

        public DataTable SelectTUANVERIFY(B2C_TUANVERIFYInfo info)
        {
            // The input code is passed through ENCRYPT_3KEY_MODE and compared upper-cased with the
            // stored VERIFY, so the plain code is never compared directly.
            string tSQL = "select ID,WLDWINX,WLDW,DHDBH,KSRQ,JSRQ,STATUS from B2C_TUANVERIFY where   upper(VERIFY)=upper(pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:VERIFY,'1'))";
            // Each optional filter is bound twice under separate names (WLDWINX and WLDWINX2)
            // because the placeholder appears twice in the text. Null WLDWINX or WLDW values are
            // bound as string.Empty.
            tSQL += " and (:WLDWINX is null or wldwinx=:WLDWINX2)";
            tSQL += " and (:WLDW is null or wldw=:WLDW2)";
            string wldwinx = info.WLDWINX ?? string.Empty;
            string wldw = info.WLDW ?? string.Empty;
            return _dataProvider.ExecuteTable(tSQL, new { VERIFY = info.VERIFY, WLDWINX = wldwinx, WLDWINX2 = wldwinx, WLDW = wldw, WLDW2 = wldw });
        }

        public DataTable SelectTUANVERIFY2(B2C_TUANVERIFYInfo info)
        {
            // Runs the same query with the same bindings as SelectTUANVERIFY.
            string tSQL = "select ID,WLDWINX,WLDW,DHDBH,KSRQ,JSRQ,STATUS from B2C_TUANVERIFY where   upper(VERIFY)=upper(pg_encrypt_decrypt.ENCRYPT_3KEY_MODE(:VERIFY,'1'))";
            tSQL += " and (:WLDWINX is null or wldwinx=:WLDWINX2)";
            tSQL += " and (:WLDW is null or wldw=:WLDW2)";
            string wldwinx = info.WLDWINX ?? string.Empty;
            string wldw = info.WLDW ?? string.Empty;
            return _dataProvider.ExecuteTable(tSQL, new { VERIFY = info.VERIFY, WLDWINX = wldwinx, WLDWINX2 = wldwinx, WLDW = wldw, WLDW2 = wldw });
        }
        /// <summary>
        /// 分页查询验证获取 
        /// </summary>
        /// <param name="pageSize">每页条数</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="parameter">0查询状态1开始时间2结束时间3单号</param>
        /// <param name="cnt">总条数</param>
        /// <returns></returns>
        public DataTable GetVerifyList(int pageSize, int pageIndex, string[] parameter,string ryid, ref int cnt)
        {
            // Only records for sites linked to the operator through b2c_czywldwfd are listed.
            // STATUS is joined to B2C_DEFINE rows of TYPE 134 to get its display name MC.
            string sql = @" select IDENTNO,E.JLBH,Y.wldw || '_' || Y.WLDWINX id, B.NAME || ':' || C.NAME NAME, to_char(KSRQ, 'yyyy-mm-dd hh24:mi:ss') as KSRQ, to_char(JSRQ, 'yyyy-mm-dd hh24:mi:ss') as JSRQ, to_char(SYRQ, 'yyyy-mm-dd hh24:mi:ss') as SYRQ, Y.STATUS, D.MC,Y.WLDW from B2C_TUANVERIFY Y, B2C_DEFINE     D, b2c_wldw       B,  b2c_wldwsite   C, b2c_czywldwfd  A, b2c_dhd         E WHERE Y.STATUS = D.ID AND D.TYPE = 134 AND Y.WLDW = B.CODE AND Y.WLDWINX = C.INX AND Y.WLDW = C.CODE AND A.WLDWCODE = Y.WLDW AND A.INX = Y.WLDWINX AND E.JLBH = Y.DHDBH AND RYID= :RYID";
            // parameter[0] picks the status filter: "1" gives STATUS 1, "0" gives STATUS 0, "3"
            // gives either. Any other non-empty value, or an empty one, adds no status filter. The
            // array must hold at least four entries.
            if (!string.IsNullOrEmpty(parameter[0]))
            {
                if (parameter[0] == "1")
                {
                    sql += " AND Y.STATUS=1 ";
                }
                else if (parameter[0] == "0")
                {
                    sql += " AND Y.STATUS=0 ";
                }else if(parameter[0]== "3"){
                    sql += " and (Y.STATUS=0 or  Y.STATUS=1) ";
                }
            }
            string ksrq = parameter[1] ?? string.Empty;
            string jsrq = parameter[2] ?? string.Empty;
            string jlbh = parameter[3] ?? string.Empty;
            // E.DHRQ is cut to its day before the comparison, while the bound strings are parsed
            // with the yyyy-mm-dd hh24:mi:ss mask. The start and end bounds are both inclusive.
            sql += " and (:KSRQ is null or to_date(to_char(E.DHRQ, 'yyyy-mm-dd'), 'yyyy-mm-dd') >=to_date(:KSRQ2,'yyyy-mm-dd hh24:mi:ss'))";
            sql += " and (:JSRQ is null or to_date(to_char(E.DHRQ, 'yyyy-mm-dd'), 'yyyy-mm-dd')<=to_date(:JSRQ2,'yyyy-mm-dd hh24:mi:ss'))";
            sql += " AND (:JLBH is null or E.JLBH= :JLBH2)";
            sql+=" order by E.JLBH desc";
            object param = new { RYID = ryid, KSRQ = ksrq, KSRQ2 = ksrq, JSRQ = jsrq, JSRQ2 = jsrq, JLBH = jlbh, JLBH2 = jlbh };
            // The total is taken by wrapping the full filtered query in count(1) with the same
            // bindings, before the page itself is fetched. cnt keeps its incoming value when no
            // count row comes back.
            DataTable cntDt = _dataProvider.ExecuteTable("select count(1) from(" + sql + ")", param);
            if (cntDt != null && cntDt.Rows.Count > 0)
            {
                cnt = int.Parse(cntDt.Rows[0][0].ToString());
            }
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, param);
        }

        /// <summary>
        /// 特购活动
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public DataTable GetCytgfd( string dhdbh)
        {
            //取单明细中商品对应的特购单中的分店ID
            string tSQL = "SELECT distinct F.WLDWINX FROM B2C_CXDFD F,B2C_DHD D,B2C_DHDITEM I,B2C_TUANVERIFY T \r\n                           WHERE F.JLBH=D.TGJLBH and D.JLBH=I.JLBH and I.JLBH=T.DHDBH and F.XSMSP_ID=I.SP_ID and T.DHDBH=:DHDBH";

            // Returns each distinct WLDWINX from the linked B2C_CXDFD rows whose XSMSP_ID matches
            // an item of the order. An order with no TGJLBH link returns an empty table.
            return _dataProvider.ExecuteTable(tSQL, new { DHDBH = dhdbh });
        }

        public DataTable GetCxdSpinfo(string dhdbh)
        { 
            // :DHDBH may be a comma-separated list of order numbers. The connect-by over
            // regexp_substr splits it into one row per entry and trims each one, so "101, 102"
            // matches orders 101 and 102. The same string is bound twice because the placeholder
            // appears twice.
            string strSql = @"select s.name, p.newlsdj as je,p.jlbh as cxdjlbh,p.fhje,d.dhr,d.ddly
                          from b2c_dhd d, b2c_dhditem i, spxsm s, b2c_cxdsp p
                         where d.jlbh = i.jlbh
                           and d.jlbh in (select trim(regexp_substr(:DHDBH, '[^,]+', 1, level)) from dual
                                          connect by regexp_substr(:DHDBH2, '[^,]+', 1, level) is not null)
                           and s.xsmsp_id = i.sp_id
                           and d.tgjlbh = p.jlbh
                           and s.xsmsp_id = p.xsmsp_id";

            return _dataProvider.ExecuteTable(strSql, new { DHDBH = dhdbh, DHDBH2 = dhdbh });
        }

        /// <summary>
        /// 保存核销记录
        /// </summary>
        public B2CMAKETGQXSJL Proc_MakeTgqYzjl(B2CMAKETGQXSJL info,out string msg)
        {
            string rProcedureName = "B2CMAKETGQYZJL";
            try
            {
                // The stored procedure result is cast to B2CMAKETGQXSJL. The info object supplies
                // the procedure's inputs.
                B2CMAKETGQXSJL b2c = (B2CMAKETGQXSJL)_dataProvider.ExecuteProcedure(rProcedureName, typeof(B2CMAKETGQXSJL), info);

                // On success msg is empty. On any exception msg carries the exception text, the
                // error is logged, and null is returned, so callers must check for null as well as
                // msg.
                msg = "";
                return b2c;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                _log.Error("Proc_MakeTgqYzjl ERROR--", ex);
                return null;
            }
        }


        /// <summary>
        /// 根据登录的人查询其菜单
        /// </summary>
        /// <returns></returns>
        public DataTable getNav(string userid)
        {
            // A null or empty userid returns null instead of running the query.
            if (string.IsNullOrEmpty(userid))
            {
                return null;
            }
            // Only menus with xsbj = 1 that are assigned to the operator in b2c_czymenu are
            // returned. Ordering by pos is left to the caller.
            string strSQL = @"select c.menuid, c.name, c.url, c.pos
                            from b2c_czymenu b, b2c_menu c
                            where b.menuid = c.menuid
                            and c.xsbj = 1
                            and b.ryid = :USERID";

            return _dataProvider.ExecuteTable(strSQL, new { USERID = userid });
        }

        public DataTable GetjfdhOrder(string userid, string key)
        {
            if (string.IsNullOrEmpty(userid))
            {
                return null;
            }
            // Lists orders with ddly 7 and status 3 from the operator's own departments. wm_concat
            // joins each item as spname*spsl into one spname value per order.
            string strSQL = @"select a.jlbh,wmsys.wm_concat(b.spname||'*'||b.spsl) spname
                          from b2c_dhd a, b2c_dhditem b, b2c_czybm c,b2c_hyxx e
                         where a.ddly = 7
                           and a.status = 3
                           and a.deptid = c.deptid
                           and a.dhr=e.id
                           and c.ryid = :USERID";
            object param = new { USERID = userid };
            // A non-empty key matches either the order number or the member's mphone. The whole
            // parameter object is replaced so that KEY1 and KEY2 are bound only when the clause
            // exists.
            if (!string.IsNullOrEmpty(key))
            {
                strSQL += " and (a.jlbh=:KEY1 or e.mphone=:KEY2)" ;
                param = new { USERID = userid, KEY1 = key, KEY2 = key };
            }
            // The item join and GROUP BY are appended last so that the optional key clause stays
            // inside the WHERE clause.
            strSQL+="  and a.jlbh = b.jlbh\r\n                        group by a.jlbh";
            return _dataProvider.ExecuteTable(strSQL, param);
        }

        public bool canYz(string jlbh, string userid, out string rMsg)
        {
            string strSql = "";
            object param = null;
            // When the YZSB app setting is exactly "true", the operator also needs a b2c_czysbqx
            // right on the SBID of an item in the order. Any other value, or a missing setting,
            // uses the department-only query.
            if (ConfigurationManager.AppSettings["YZSB"] != null && ConfigurationManager.AppSettings["YZSB"] == "true")
            {
                strSql = @"select a.jlbh,a.status
                          from b2c_dhd a, b2c_dhditem b, b2c_czybm c,b2c_czysbqx d,spxsm e
                         where a.psfs = 3
                           and a.ddlx = 0
                           and a.fkfs = 1
                           and a.fkqk = 1
                           and a.jlbh = b.jlbh
                           and a.jlbh=:JLBH
                           and a.deptid = c.deptid
                           and e.xsmsp_id = b.sp_id
                           and d.sbid = e.sbid
                           and d.ryid = c.ryid
                           and c.ryid = :USERID";
                param = new { JLBH = jlbh, USERID = userid };
            }
            else
            {
                // Both branches require psfs 3, ddlx 0, fkfs 1 and fkqk 1. Orders with ddly 13 are
                // matched through b2c_czybmqx, and all other orders through b2c_czybm. The JLBH
                // and USERID placeholders are bound twice, once for each branch.
                strSql = @"select a.jlbh,a.status
                          from b2c_dhd a, b2c_dhditem b, b2c_czybm c
                         where a.psfs = 3
                           and a.ddlx = 0
                           and a.fkfs = 1
                           and a.fkqk = 1
                           and a.jlbh = b.jlbh
                           and a.ddly !=13
                           and a.jlbh=:JLBH
                           and a.deptid = c.deptid
                           and c.ryid = :USERID
                           union
                           select a.jlbh,a.status
                          from b2c_dhd a, b2c_dhditem b, b2c_czybmqx c
                         where a.psfs = 3
                           and a.ddlx = 0
                           and a.fkfs = 1
                           and a.fkqk = 1
                           and a.jlbh = b.jlbh
                           and a.ddly =13
                           and a.jlbh=:JLBH2
                           and a.deptid = c.deptid
                           and c.ryid = :USERID2";
                param = new { JLBH = jlbh, USERID = userid, JLBH2 = jlbh, USERID2 = userid };
            }


            DataTable tbl = _dataProvider.ExecuteTable(strSql, param);
            // No matching row means the operator has no right to verify this order.
            if (tbl == null || tbl.Rows.Count <= 0)
            {
                rMsg = "没有验证此单的权限";
                return false;
            }

            // Only the first row's STATUS is read. Every value other than "2" is rejected with the
            // already-picked-up message, and only "2" returns true with an empty rMsg.
            string status = tbl.Rows[0]["STATUS"].ToString();
            if (status != "2")
            {
                rMsg = "订单已自提";
                return false;
            }
            rMsg = "";
            return true;
        }
    }
}
