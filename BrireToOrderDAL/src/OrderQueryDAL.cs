/*
 * Builds and runs the Oracle SQL behind order (B2C_DHD) search, plus lookups and updates that
 * recompute order and item fields. Order search works in two passes. querySql first runs a paged
 * id query using the filter text from MakeQuerySqlCon. It then limits a wide detail select to the
 * returned JLBH values, and GetOrderList re-sorts that result. GetOrderCount reuses the same
 * filter text, so totals match the pages. For returns, UpdateOldThsl recomputes returned
 * quantities and payment state on the original order, then calls ThdUpdateOldDhdYhStatus to set
 * that order's yhstatus from the return order's status.
 */
using BrireTo.Order.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataProvider;
using BrireTo.Order.EntifyModel;
using System.Configuration;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Parameter set whose properties are tagged with an Oracle type and a direction: five inputs
    /// (NUMBER ones are still typed string here) and two VARCHAR2 outputs, v_YHMsg and v_ErrorMsg.
    /// </summary>
    public class ExecJSDXntInfo
    {
        [OracleDbType("NUMBER")]
        [ParameterDirection("Input")]
        public string v_JLBH { get; set; }

        [ParameterDirection("Input")]
        [OracleDbType("NUMBER")]
        public string v_MDID { get; set; }

        [OracleDbType("VARCHAR2")]
        [ParameterDirection("Input")]
        public string v_BMDM { get; set; }

        [ParameterDirection("Input")]
        [OracleDbType("VARCHAR2")]
        public string v_WLDW { get; set; }

        [OracleDbType("NUMBER")]
        [ParameterDirection("Input")]
        public string v_ZXR { get; set; }

        [OracleDbType("VARCHAR2")]
        [ParameterDirection("Output")]
        public string v_YHMsg { get; set; }

        [ParameterDirection("Output")]
        [OracleDbType("VARCHAR2")]
        public string v_ErrorMsg { get; set; }
    }
    /// <summary>
    /// Same pattern as ExecJSDXntInfo: two DATE inputs held as strings, VARCHAR2 and NUMBER inputs,
    /// and the same pair of VARCHAR2 message outputs.
    /// </summary>
    public class MakeJSD_info
    {
        [OracleDbType("DATE")]
        [ParameterDirection("Input")]
        public string v_KSRQ { get; set; }

        [ParameterDirection("Input")]
        [OracleDbType("DATE")]
        public string v_JSRQ { get; set; }

        [ParameterDirection("Input")]
        [OracleDbType("VARCHAR2")]
        public string v_YTDM { get; set; }

        [ParameterDirection("Input")]
        [OracleDbType("NUMBER")]
        public string v_ZXR { get; set; }

        [OracleDbType("NUMBER")]
        [ParameterDirection("Input")]
        public string v_JSDBH { get; set; }

        [OracleDbType("VARCHAR2")]
        [ParameterDirection("Output")]
        public string v_YHMsg { get; set; }

        [ParameterDirection("Output")]
        [OracleDbType("VARCHAR2")]
        public string v_ErrorMsg { get; set; }
    }
    /// <summary>
    /// Smallest parameter set of the three: record number and executor inputs plus the two message
    /// outputs.
    /// </summary>
    public class ExecJSD
    {
        [OracleDbType("NUMBER")]
        [ParameterDirection("Input")]
        public string v_JLBH { get; set; }

        [OracleDbType("NUMBER")]
        [ParameterDirection("Input")]
        public string v_ZXR { get; set; }

        [ParameterDirection("Output")]
        [OracleDbType("VARCHAR2")]
        public string v_YHMsg { get; set; }

        [ParameterDirection("Output")]
        [OracleDbType("VARCHAR2")]
        public string v_ErrorMsg { get; set; }
    }
    public class OrderQueryDAL : BaseDAL
    {
        /// <summary>
        /// Runs the paged id query itself and returns detail SQL without paging, so pageSize and
        /// pageIndex only affect which JLBH values end up in the final IN list.
        /// </summary>
        private string querySql(int pageSize, int pageIndex, OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr, string xsje_b, string xsje_e)
        { 
                                    
               // Codes are turned into names by scalar subselects on B2C_DEFINE, with each type
               // number choosing one code list. Operator names and times come from B2C_DHDZT rows
               // for steps 1, 8, 3 and 4. The WHERE clause ends on a join condition, so the " and
               // ..." added below extends it directly.
               string sql = @"select DISTINCT D.DDZL,D.JLBH,D.DHDBH,D.DDLY,D.DDLX,D.PSFS,D.STATUS,D.FKQK,D.TGJLBH,D.DHR,(D.XSJE+NVL(D.PSJE,0)+NVL(D.HWGSJ,0)) DDJE,(select mc from B2C_DEFINE where type=103 and id=D.dhfs) DHFSNAME,(select mc from B2C_DEFINE where type=105 and id=D.fkfs) FKNAME,(select mc from B2C_DEFINE f where f.id=D.yhstatus and f.type=131) YHSTATUS,D.QHBJ,case nvl(D.ddly,0) when 0 then 'block' else 'none' end DISPLAY,D.FDBH,
                                 D.SHRMC,D.SHRMPHONE,D.SHRADDRESS,D.PSQYMC,D.DHSL,D.fp_status FP_YKSTATUS, 
                                 (select MC From B2C_DEFINE where type=101 and id=nvl(D.FKQK,0)) FKQKMC,to_char(D.FKRQ,'yyyy-mm-dd hh24:mi:ss') FKRQ,
                                 (select mc from B2C_DEFINE f where f.id = D.DDLY and f.type = 109) DDLYMC,
                                 (select MC From B2C_DEFINE where type=105 and id=D.FKFS) FKFS,to_char(DHRQ,'yyyy-mm-dd hh24:mi:ss') DHRQ,
                                 (select MC From B2C_DEFINE where type=100 and ID= D.STATUS) STATUSMC,D.XSJE,
                                 (select MC From B2C_DEFINE where type=102 and id=D.psfs) as PSFSMC,
                                 (select CZRMC from B2C_DHDZT where step=1 and jlbh = D.JLBH) ZXRMC,
                                 (select to_char(CZRQ,'yyyy-mm-dd hh24:mi:ss') from B2C_DHDZT where step=1 and jlbh = D.JLBH) ZXRQ,
                                 (select CZRMC from B2C_DHDZT where step=8 and jlbh = D.JLBH) PHRMC,
                                 (select to_char(CZRQ,'yyyy-mm-dd hh24:mi:ss') from B2C_DHDZT where step=8 and jlbh = D.JLBH) PHRQ,
                                 (select CZRMC from B2C_DHDZT where step=3 and jlbh = D.JLBH) FHRMC,
                                 (select to_char(CZRQ,'yyyy-mm-dd hh24:mi:ss') from B2C_DHDZT where step=3 and jlbh = D.JLBH) FHRQ,
                                 (select CZRMC from B2C_DHDZT where step=4 and jlbh = D.JLBH) QRRMC,
                                 (select to_char(CZRQ,'yyyy-mm-dd hh24:mi:ss') from B2C_DHDZT where step=4 and jlbh = D.JLBH) QRRQ,
                                 D.CHANNEL_CODE,(SELECT NAME FROM CHANNEL WHERE CODE=D.CHANNEL_CODE) CHANNEL_NAME,D.CHANNEL_JLBH,C.MC PSGSNAME,
                                 '' SPSB, A.NAME GHSMC,'' SBID, A.CODE CODE,Y.SHMC,Y.SHDM,Z.MDMC AS FDMC,D.TERMINAL
                                  from B2C_DHD D LEFT JOIN B2C_CARRYCOMPANY C ON  NVL(D.PSGSSJ,D.PSGS)=C.ID,B2C_DHDITEM N,
 									B2C_SPXSM S LEFT JOIN B2C_WLDW A ON S.WLDW=A.CODE, 
									B2C_SHDY Y,B2C_MDDY Z 
                                     where D.JLBH=N.JLBH                                                        
                                       AND N.SHDM=Y.SHDM
                                       AND N.FDBH=S.FDBH
                                       AND N.FDBH=Z.ERPMDID
                                       AND N.SHDM=Z.SHDM
                                      AND N.SP_ID=S.XSMSP_ID
                                        ";
            // "WHERE 1=1" lets every clause from MakeQuerySqlCon start with " and" without a
            // special case for the first one.
            string strCon = "select D.jlbh from B2C_DHD D LEFT JOIN B2C_DHDFPJL F ON D.JLBH=F.JLBH WHERE 1=1  ";
            strCon += MakeQuerySqlCon(srchinfo, CurrentUsr, xsje_b, xsje_e);
            strCon += " order by D.JLBH desc";
            // Both amount values are passed as bind parameters here because MakeQuerySqlCon may
            // add :XSJE_B and :XSJE_E placeholders to strCon.
            DataTable orderqueryDataTable = _dataProvider.ExecuteTable(pageSize, pageIndex, strCon, new { XSJE_B = xsje_b, XSJE_E = xsje_e });
            if (orderqueryDataTable == null || orderqueryDataTable.Rows.Count <= 0)
            {
                // An always-false condition makes the detail query return an empty table with the
                // full column set instead of every order.
                sql += " and 1!=1";
            }
            else
            {
                List<string> jstjlbhList = orderqueryDataTable.AsEnumerable().Select(d => d["jlbh"].ToString()).ToList();
                // Ids are joined unquoted, so a page holding orders 105 and 104 gives " and D.jlbh
                // in (105,104)". IN keeps no order, which is why GetOrderList sorts again.
                sql += " and D.jlbh in (" + string.Join(",", jstjlbhList) + ")";
            }
            return sql;
        }

        /// <summary>
        /// Shares MakeQuerySqlCon with querySql and has no order by or paging, so any filter change
        /// shows up in both the list and its total.
        /// </summary>
        private string querySql_Count(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr, string xsje_b, string xsje_e)
        {
            string sqlstr = "select count(1) from B2C_DHD D LEFT JOIN B2C_DHDFPJL F ON D.JLBH=F.JLBH WHERE 1=1 ";
            sqlstr += MakeQuerySqlCon(srchinfo, CurrentUsr, xsje_b, xsje_e);
            return sqlstr;
        }
        /// <summary>
        /// Wraps a value in single quotes and doubles any quote inside it, e.g. O'Neil becomes
        /// 'O''Neil'. Callers check IsNullOrEmpty first because a null value would throw.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
        private static string SqlLiteralList(string csv)
        {
            // Splits on commas, trims spaces and any quotes already present, and quotes each item:
            // "1, '2'" becomes '1','2'. An empty string still yields one empty literal.
            return string.Join(",", csv.Split(',').Select(s => SqlLiteral(s.Trim().Trim('\''))));
        }
        /// <summary>
        /// Turns an "in (...)" or "not in (...)" expression into a quoted list. The text before '('
        /// is split on whitespace and lowercased, so "NOT   IN (1,2)" gives " not in ('1','2')".
        /// With no '(' past index 0, a missing ')' or any other operator, the whole expression is
        /// compared with "=" as one literal.
        /// </summary>
        private static string StatusCondition(string expr)
        {
            int open = expr.IndexOf('(');
            int close = expr.LastIndexOf(')');
            string op = open > 0 ? string.Join(" ", expr.Substring(0, open).Split(new char[0], StringSplitOptions.RemoveEmptyEntries)).ToLower() : "";
            if (close < open || (op != "in" && op != "not in"))
            {
                return " = " + SqlLiteral(expr);
            }
            return " " + op + " (" + SqlLiteralList(expr.Substring(open + 1, close - open - 1)) + ")";
        }
        /// <summary>
        /// Returns only " and ..." fragments, meant to follow "WHERE 1=1" with D as the B2C_DHD
        /// alias. Most text filters go in as quoted literals, while the amount bounds stay as
        /// :XSJE_B/:XSJE_E binds.
        /// </summary>
        private string MakeQuerySqlCon(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr, string xsje_b, string xsje_e)
        {
            string sqpcon = "";
            if (!string.IsNullOrEmpty(srchinfo.DHRMC))
            {
                // Orderer filter is a prefix match, while item name and phone below match anywhere
                // in the value.
                sqpcon += " and D.DHR like '" + srchinfo.DHRMC.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(srchinfo.QHBJ))
                sqpcon += " and D.QHBJ=" + SqlLiteral(srchinfo.QHBJ) + "";
            if (!string.IsNullOrEmpty(srchinfo.PSFS))
            {
                sqpcon += " and D.PSFS = " + SqlLiteral(srchinfo.PSFS) + "";
            }
            if (!string.IsNullOrEmpty(srchinfo.PSGS))
            {
                sqpcon += " and D.PSGSSJ = " + SqlLiteral(srchinfo.PSGS) + "";
            }
            if (!string.IsNullOrEmpty(srchinfo.SPNAME))
            {
                sqpcon += " and exists (select 1 from B2C_DHDITEM where jlbh=D.jlbh and SPNAME LIKE '%" + srchinfo.SPNAME.Replace("'", "''") + "%')";
            }
            if (!string.IsNullOrEmpty(srchinfo.STATUS))
            {
                // The check is case-sensitive and matches "in" anywhere in the text.
                // StatusCondition then decides whether it really is a list or falls back to
                // equality.
                if (srchinfo.STATUS.Contains("in"))
                {
                    sqpcon += " and D.STATUS " + StatusCondition(srchinfo.STATUS);
                }
                else
                {
                    sqpcon += " and D.STATUS = " + SqlLiteral(srchinfo.STATUS) + "";
                }
            }

            if (!string.IsNullOrEmpty(srchinfo.FKQK))
            {
                sqpcon += " and nvl(D.FKQK,0) =" + SqlLiteral(srchinfo.FKQK);
            }
            if (!string.IsNullOrEmpty(srchinfo.KDDH))
            {
                sqpcon += " and D.KDJLBH = " + SqlLiteral(srchinfo.KDDH);
            }
            if (!string.IsNullOrEmpty(srchinfo.YDH))
            {
                sqpcon += " and D.CHANNEL_JLBH =" + SqlLiteral(srchinfo.YDH);
            }
            if (!string.IsNullOrEmpty(srchinfo.FKFS))
            {
                sqpcon += " and D.FKFS = " + SqlLiteral(srchinfo.FKFS);
            }
            if (!string.IsNullOrEmpty(srchinfo.MPHONE))
            {
                sqpcon += " and D.SHRMPHONE LIKE '%" + srchinfo.MPHONE.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_S))
            {
                // Dates must be yyyy-mm-dd. DHRQ is truncated to the day, so both bounds include
                // whole days.
                sqpcon += " and trunc(D.DHRQ)>=to_date('" + srchinfo.DHRQ_S.Replace("'", "''") + "','yyyy-mm-dd')";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHRQ_E))
            {
                sqpcon += " and trunc(D.DHRQ)<=to_date('" + srchinfo.DHRQ_E.Replace("'", "''") + "','yyyy-mm-dd')";
            }
            if (!string.IsNullOrEmpty(srchinfo.DHFS))
            {
                sqpcon += " and D.DHFS = " + SqlLiteral(srchinfo.DHFS);
            }
            else
            {
                // With no DHFS filter, orders whose DHFS is 7 are left out by default.
                sqpcon += " and D.DHFS<>7 ";
            }
            if (!string.IsNullOrEmpty(srchinfo.CHANNEL))
            {
                sqpcon += " AND D.CHANNEL_CODE=" + SqlLiteral(srchinfo.CHANNEL);
            }
            if (!string.IsNullOrEmpty(srchinfo.DDLX))
            {
                sqpcon += " and D.DDLX =" + SqlLiteral(srchinfo.DDLX);
            }
            if (!string.IsNullOrEmpty(srchinfo.MDID))
            {
                sqpcon += " AND D.FDBH=" + SqlLiteral(srchinfo.MDID);
            }
            if (!string.IsNullOrEmpty(srchinfo.ZFFS))
            {
                sqpcon += " and exists(select 1 from B2C_DHDFKFS m where m.jlbh = D.jlbh and m.fkfs = " + SqlLiteral(srchinfo.ZFFS) + ")";
            }

            // A PERSON_ID of "0" skips the department scope. Any other user sees only orders whose
            // department code starts with the code of a department linked to them, so
            // sub-departments are included.
            if (CurrentUsr.PERSON_ID != "0")
            {
                // Users with type 2 are linked through B2C_CZYBM, all others through B2C_CZYBMQX.
                sqpcon += " and exists(select 1 FROM BM C," + (CurrentUsr.type == 2 ? "B2C_CZYBM" : "B2C_CZYBMQX") + " B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=" + CurrentUsr.PERSON_ID + ")";
                // Only when the YZSB app setting is "TRUE" (any case): the order must also contain
                // an item whose SBID is listed for the user's B2CRYID in B2C_CZYSBQX.
                if (ConfigurationManager.AppSettings["YZSB"] != null && ConfigurationManager.AppSettings["YZSB"].ToUpper() == "TRUE")
                    sqpcon += @" and exists (select 1 from B2C_DHDITEM M,SPXSM N,B2C_CZYSBQX O WHERE M.SP_ID=N.XSMSP_ID AND N.SBID=O.SBID and M.JLBH=D.JLBH AND O.RYID=" + CurrentUsr.B2CRYID + ")";
            }
            // Added for every user, including PERSON_ID "0". An order with sd = 1 is visible only
            // when sdr equals the current PERSON_ID, and a null sd counts as 0.
            sqpcon += @" and ((nvl(d.sd, 0) = 1 and d.sdr=" + CurrentUsr.PERSON_ID + @") or nvl(d.sd, 0) = 0) ";
            if (!string.IsNullOrEmpty(srchinfo.JLBH))
            {
                sqpcon += " and D.JLBH =" + SqlLiteral(srchinfo.JLBH);
            }
            if (!string.IsNullOrEmpty(xsje_b))
                sqpcon += " and D.XSJE >= :XSJE_B";
            if (!string.IsNullOrEmpty(xsje_e))
                sqpcon += " and D.XSJE <= :XSJE_E";
            return sqpcon;
        }

        /// <summary>
        /// True without a query when ryid is "0". Otherwise true only if the order exists and its
        /// department falls under one of the user's B2C_CZYBMQX departments, so an unknown jlbh
        /// also returns false. Unlike MakeQuerySqlCon, the user type is not considered here.
        /// </summary>
        public bool IsOrderQx(string ryid, string jlbh)
        {
            bool rbool = true;
            var sql = "select * from B2C_DHD D where jlbh=:JLBH";
            if (ryid != "0")
            {
                sql += " and exists(select 1 FROM BM C,B2C_CZYBMQX B,BM F where C.DEPTID=B.DEPTID and F.BMDM like C.BMDM||'%' and D.DEPTID=F.DEPTID and B.RYID=:RYID)";
                var dt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, RYID = ryid });
                if (dt == null || dt.Rows.Count == 0)
                {
                    rbool = false;
                }
            }
            return rbool;
        }
        /// <summary>
        /// Without a JLBH every order is paged through. Errors are logged and rethrown.
        /// </summary>
        public DataTable GetCheckCostList(int pageSize, int pageIndex, OrderSrchInfo CheckCost, XTCZYInfo CurrentUsr)
        {

            try
            {
                string strCon = "SELECT JLBH,PSJESJ,PSJE FROM B2C_DHD ";
                object param = null;
                if (!string.IsNullOrEmpty(CheckCost.JLBH))
                {
                    strCon += " where jlbh=:JLBH";
                    param = new { JLBH = CheckCost.JLBH };
                }

                DataTable orderqueryDataTable = _dataProvider.ExecuteTable(pageSize, pageIndex, strCon, param);
                return orderqueryDataTable;
            }
            catch (Exception ex)
            {
                _log.Error("获取订单", ex);
                throw;
            }
        }
        /// <summary>
        /// Counts with the same optional JLBH filter as GetCheckCostList, so the two agree.
        /// Rows[0][0] is read directly because COUNT returns one row.
        /// </summary>
        public int GetCheckCostCount(OrderSrchInfo CheckCost, XTCZYInfo CurrentUsr)
        {
            int num = 0;
            string strCon = "SELECT COUNT(1) FROM B2C_DHD";
            object param = null;
            if (!string.IsNullOrEmpty(CheckCost.JLBH))
            {
                strCon += " where jlbh=:JLBH";
                param = new { JLBH = CheckCost.JLBH };
            }
            num = int.Parse(_dataProvider.ExecuteTable(strCon, param).Rows[0][0].ToString());
            return num;
        }
        /// <summary>
        /// Binds the amount bounds exactly as querySql does for its id query, so the count matches
        /// the paged list.
        /// </summary>
        public int GetOrderCount(OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr, string xsje_b = null, string xsje_e = null)
        {
            try
            {
                int num = 0;
                string strCon = querySql_Count(srchinfo, CurrentUsr, xsje_b, xsje_e);
                num = int.Parse(_dataProvider.ExecuteTable(strCon, new { XSJE_B = xsje_b, XSJE_E = xsje_e }).Rows[0][0].ToString());
                return num;
            }
            catch (Exception ex)
            {
                _log.Error("获取订单列表", ex);
                throw;
            }
        }
        /// <summary>
        /// Plain code/name lookups over whole tables, like the two that follow, with no filtering
        /// or sorting.
        /// </summary>
        public DataTable getshdm()
        {
            string strsql = "select shdm,shmc from b2c_shdy";
            DataTable dt = _dataProvider.ExecuteTable(strsql);
            return dt;
        }
        public DataTable getghsmc()
        {
            string strsql = "select CODE,NAME from b2c_wldw";
            DataTable dt = _dataProvider.ExecuteTable(strsql);
            return dt;
        }
        public DataTable getspsb()
        {
            string strsql = "SELECT SBID,NAME FROM SPSB";
            DataTable dt = _dataProvider.ExecuteTable(strsql);
            return dt;
        }
        /// <summary>
        /// Joins the orderer to B2C_HYXX on D.DHR = X.ID and takes the step-4 status time. The
        /// result has one row per distinct OPENID, store name and time, so multi-store orders can
        /// return several rows.
        /// </summary>
        public DataTable getZTWXinfo(string jlbh)
        {
            string strsql = "SELECT DISTINCT X.OPENID,Z.MDMC,T.CZRQ FROM B2C_HYXX X, B2C_DHD D, B2C_DHDITEM N, B2C_MDDY Z,b2c_dhdzt T WHERE D.DHR = X.ID AND N.FDBH = Z.ERPMDID AND N.SHDM = Z.SHDM AND D.JLBH=N.JLBH AND D.JLBH=T.JLBH AND T.STEP=4 AND D.JLBH=:JLBH";
            return _dataProvider.ExecuteTable(strsql, new { JLBH = jlbh });
        }
        public DataTable GetOrderList(int pageSize, int pageIndex, OrderSrchInfo srchinfo, XTCZYInfo CurrentUsr, string xsje_b, string xsje_e)
        {

            try
            {
                string strCon = querySql(pageSize, pageIndex, srchinfo, CurrentUsr,xsje_b,xsje_e);
                DataTable orderqueryDataTable = _dataProvider.ExecuteTable(strCon);
                // The detail query is filtered by an IN list and returns rows in no set order, so
                // they are re-sorted by jlbh descending. DefaultView.ToTable copies them out in
                // that order.
                orderqueryDataTable.DefaultView.Sort = "jlbh desc";
                return orderqueryDataTable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                _log.Error("获取订单列表", ex);
                throw;
            }
        }
        /// <summary>
        /// Sets the order's xsje to the sum of jf × spsl over its items, using the type 6 price
        /// rows. If no item has such a row the sum is NULL and xsje becomes NULL. An empty jlbh
        /// updates nothing.
        /// </summary>
        public void UpdateDhdxsje_jf(string jlbh)
        {
            if (string.IsNullOrEmpty(jlbh))
            {
                return;
            }
            string strsql = @"update b2c_dhd c
                           set xsje =
                               (select sum(b.jf * a.spsl)
                                  from b2c_dhditem a, spxsm_jg b
                                 where a.sp_id = b.xsmsp_id
                                   and b.type = 6
                                   and a.jlbh = c.jlbh)
                         where c.jlbh =:JLBH";
            _dataProvider.ExecuteNonQuery(strsql, new { JLBH = jlbh });
        }
        public void UpdateDhdQhbj(string jlbhs)
        {
            // qhbj becomes 1 when any item's spsl minus thsl differs from sjjhsl, else 0. Only
            // orders with ddlx = 0 are touched. jlbhs is a comma list such as "101,102", quoted by
            // SqlLiteralList.
            string strsql = @"update b2c_dhd m set qhbj=
            (case (select count(1) From b2c_dhditem a,b2c_dhd b where a.jlbh=b.jlbh and spsl - nvl(thsl,0)<>nvl(sjjhsl,0) and a.jlbh=m.jlbh) 
                    when 0 then 0 ELSE  1 end) where m.ddlx=0 and m.jlbh in (" + SqlLiteralList(jlbhs) + ")";
            _dataProvider.ExecuteNonQuery(strsql);
        }
        //修改原订单的退换数量
        public void UpdateOldThsl(string  oldDhdbh, string thdbh)
        {
            // The old order's number is bound as the item jlbh. Each item's thsl becomes the sum
            // of absolute spsl on items with the same INX in orders whose dhdbh points back to it,
            // ddlx = 1 and status other than 10. NVL gives 0 when none match.
            string strsql = "update B2C_DHDITEM A set thsl=nvl((select sum(abs(B.spsl)) from b2c_dhditem B,b2c_dhd c where c.status !=10 and c.ddlx=1 and b.jlbh=c.jlbh and c.dhdbh=a.jlbh AND A.INX=B.INX),0) where jlbh =:OLDJLBH";
            _dataProvider.ExecuteNonQuery(strsql, new { OLDJLBH = oldDhdbh });

            // Must run after the thsl update above. fkqk is 3 when dhsl equals the summed thsl
            // (e.g. dhsl 5, returned 5), otherwise 2 (returned 2). A NULL sum falls to the else
            // branch and gives 2.
            string strsql1 = @"update b2c_dhd a
                               set a.fkqk =
                                   (case ((select b.dhsl from b2c_dhd b where b.jlbh = a.jlbh) -
                                     (select sum(c.thsl) from b2c_dhditem c where c.jlbh = a.jlbh))
                                     when 0 then
                                      3
                                     else
                                      2
                                   end)
                             where a.jlbh =:OLDJLBH";
            _dataProvider.ExecuteNonQuery(strsql1, new { OLDJLBH = oldDhdbh });
            //更新订单的预后状态
            ThdUpdateOldDhdYhStatus(thdbh);

        }

        //更新退换订单原单号的预后状态
        public int  ThdUpdateOldDhdYhStatus(string thdbh)
        {
            // Reads the original order through the return order's dhdbh, and the return order
            // itself. Null status is read as 0.
            string strsql = "select nvl(status,0) status,fkqk,psfs,fkfs from b2c_dhd where jlbh in (select dhdbh from b2c_dhd where jlbh=:THDBH)";
            string strsql1 = "select nvl(status,0) status,fkqk,psfs,fkfs from b2c_dhd where jlbh=:THDBH";
            DataTable dtdhd = _dataProvider.ExecuteTable(strsql, new { THDBH = thdbh });
            DataTable dthdd = _dataProvider.ExecuteTable(strsql1, new { THDBH = thdbh });
            // Returns 0 with no update unless both rows exist.
            if (dtdhd.Rows.Count > 0 && dthdd.Rows.Count > 0)
            {
                string yhstatus = "";
                string fkqk = dtdhd.Rows[0]["FKQK"].ToString();
                // The mapping uses the return order's status and the original order's fkqk: 0→8, 1
                // or 4→9, 9→10 when fkqk is 3 else 11, anything else→5. Every branch sets a value,
                // so the update runs whenever both rows were found.
                string status = dthdd.Rows[0]["STATUS"].ToString();

                if (status == "0")
                {
                    yhstatus = "8";
                }
                else if (status == "1" || status == "4")
                {
                    yhstatus = "9";
                }
                else if (status == "9")
                {
                    if (fkqk == "3")
                    {
                        yhstatus = "10";
                    }
                    else
                    {
                        yhstatus = "11";
                    }
                }
                else
                {
                    yhstatus = "5";
                }
                if (!string.IsNullOrEmpty(yhstatus))
                {
                   
                    // yhstatus comes only from the fixed codes above, so it is written as a bare
                    // number. The rows-updated count is returned.
                    string strupdate = "update b2c_dhd set yhstatus=" + yhstatus + "  where jlbh in (select dhdbh from b2c_dhd where jlbh=:THDBH)";
                    return _dataProvider.ExecuteNonQuery(strupdate, new { THDBH = thdbh });
                }
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Returns null for an empty ryid. Without a status the list defaults to "0,1,2". Rows are
        /// limited to orders with fkqk other than 0 and ddly 0, in departments linked to ryid
        /// through b2c_czybm.
        /// </summary>
        public DataTable getWHFDD(string ryid, string status, string psfs)
        {
            if (string.IsNullOrEmpty(ryid))
            {
                return null;
            }

            if (string.IsNullOrEmpty(status))
            {
                status = "0,1,2";
            }

            string sql = @"select a.jlbh,e.hh, c.name, c.sxval1 || '_' || c.sxval2 sx, b.spsl
                          from b2c_dhd a, b2c_dhditem b, spxsm c, b2c_czybm d, spxx e,spxsmkc k
                         where a.jlbh = b.jlbh and k.hsmsp_id=e.sp_id
                           and c.xsmsp_id=k.xsmsp_id
                           and b.sp_id = c.xsmsp_id
                           and a.deptid = d.deptid
                           and b.fdbh=k.fdbh
                           and a.fkqk != 0
                           and a.ddly = 0";
            object param = new { RYID = ryid };
            if (!string.IsNullOrEmpty(psfs))
            {
                sql += " and a.psfs=:PSFS";
                // The parameter object is rebuilt only when the :PSFS placeholder has been added,
                // so it carries exactly the binds the SQL uses.
                param = new { PSFS = psfs, RYID = ryid };
            }
            sql += " and a.status in (" + SqlLiteralList(status) + ") and d.ryid = :RYID";
            return _dataProvider.ExecuteTable(sql, param);
        }
        /// <summary>
        /// Returns null for an empty ryid. Otherwise lists stock rows in the user's departments for
        /// products with sxbj other than 0, status 0 and a zcsp of 0 on the linked spxx row.
        /// </summary>
        public DataTable getPDB(string ryid)
        {
            if (string.IsNullOrEmpty(ryid))
            {
                return null;
            }
            string sql = @"select a.xsmsp_id,b.deptid,d.hh, a.sxval1 || '_' || a.sxval2 sx, a.name, b.b2ckmsl, b.zdkcsl
                                              from spxsm a, spxsmkc b, b2c_czybm c, spxx d
                                             where a.xsmsp_id = b.xsmsp_id
                                               and b.deptid = c.deptid
                                                and b.hsmsp_id=d.sp_id    and d.zcsp=0
                                               and a.sxbj != 0
                                               and a.status = 0
                                               and c.ryid =:RYID";
            return _dataProvider.ExecuteTable(sql, new { RYID = ryid });
        }
        public DataTable GetDHDITEMList(string jlbh)
        {
            string sql = "select * from b2c_dhditem where jlbh=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }

        public DataTable GetZkxx(string jlbh)
        {
            string sql = string.Empty;
            // Combines CRM and ERP discount rows for the order's items. UNION also drops rows that
            // are identical across both halves. The two bind names carry the same value because
            // each placeholder needs its own name.
            sql = "SELECT M.ZKJE_VIP ZKJE,M.ZKDBH_VIP ZKDBH,M.ZKTYPE_VIP ZKTYPE,D.SPNAME FROM B2C_DHDITEM_CRM M,B2C_DHDITEM D where D.JLBH=M.JLBH(+) AND D.INX=M.INX AND D.JLBH=:JLBH1 ";
            sql += "UNION SELECT P.ZKJE ZKJE,P.ZKDBH ZKDBH,P.ZKTYPE ZKTYPE,D.SPNAME FROM B2C_DHDITEM_ERP P,B2C_DHDITEM D WHERE D.JLBH=P.JLBH(+) AND D.INX=P.INX AND D.JLBH=:JLBH2";
            return _dataProvider.ExecuteTable(sql, new { JLBH1 = jlbh, JLBH2 = jlbh });
        }
        public DataTable GetYFDRD(string jlbh)
        {
            string sql = " SELECT JLBH,NAME,DJR ,DJRMC,DJSJ,GXR ,GXRMC,GXSJ,ZXR ,ZXRMC,ZXRQ,STATUS FROM B2C_DHDYFDRD ";
            sql += " WHERE JLBH=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
        public DataTable GetYFDRDITEM(string jlbh)
        {
            string sql = "SELECT JLBH,PSDJH,PSJESJ FROM B2C_DHDYFDRDITEM WHERE JLBH=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }

        /// <summary>
        /// 检验运费单的运单号重复性
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string IsExistYFDRDITEM(string jlbh)
        {
            string psdjh = "";
            string sql = @"SELECT :PSDJH1 PSDJH FROM dual I WHERE NOT EXISTS (SELECT 1 FROM B2C_EXPRESS WHERE PSDJH =:PSDJH2)";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { PSDJH1 = jlbh, PSDJH2 = jlbh });
            if(dt!=null && dt.Rows.Count>0)
            {
                psdjh = dt.Rows[0][0].ToString();
            }
            return psdjh;
        }


        /// <summary>
        /// 运费单是否重复
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string IsExistYFDRDChecked(string jlbh)
        {
            string psdjh = "";
            string sql = @"SELECT wm_concat('运单号:'||PSDJH||'导入单号:'||(SELECT DI.JLBH FROM B2C_DHDYFDRD DI,B2C_DHDYFDRDITEM II WHERE DI.JLBH=II.JLBH AND II.PSDJH=I.PSDJH AND DI.STATUS=1 AND DI.JLBH<>D.JLBH)) PSDJH FROM B2C_DHDYFDRDITEM I,B2C_DHDYFDRD D WHERE I.JLBH=D.JLBH AND EXISTS (SELECT 1 FROM B2C_DHDYFDRD DI,B2C_DHDYFDRDITEM II WHERE DI.JLBH=II.JLBH AND II.PSDJH=I.PSDJH AND DI.STATUS=1 AND DI.JLBH<>D.JLBH) AND D.JLBH=:JLBH";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
            if (dt != null && dt.Rows.Count > 0)
            {
                psdjh = dt.Rows[0][0].ToString();
            }
            return psdjh;
        }
    }
}
