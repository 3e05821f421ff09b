/*
 * Builds Oracle SQL text for print templates, print records, order print lists and cloud print
 * jobs, runs it through the inherited data provider, and returns tables, counts or nothing. Every
 * caller value concatenated into SQL first passes through one of three private helpers: SqlNumber
 * for numbers and comma lists, SqlText for text inside quotes, and SqlDate for date strings.
 * GetDhdPrintCount and GetDhdPrintTable build the same order filters, one for a total and one for
 * a page of rows; GetCloudPrintCount and GetCloudPrint pair up the same way. The methods share no
 * state beyond the provider and logger.
 */
using BrireTo.Order.EntifyModel;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Print data access; _dataProvider and _log are inherited from BaseDAL.
    /// </summary>
    public class PrintDAL : BaseDAL
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubling each quote lets the value sit inside a '...' literal, e.g. a'b becomes
            // a''b; null comes back as null, which concatenates as an empty string.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 校验数值或以逗号分隔的数值列表
        /// </summary>
        private static string SqlNumber(string value)
        {
            // Null or empty input is returned unchanged, so callers test IsNullOrEmpty before
            // adding a clause.
            if (string.IsNullOrEmpty(value)) return value;
            // Every comma-separated item must parse as a plain decimal with an optional sign and
            // point in invariant culture; "3, -4.5" passes, while "1e3", "0x10" and "1,,2" (empty
            // item) throw ArgumentException.
            foreach (string item in value.Split(','))
            {
                decimal number;
                if (!decimal.TryParse(item.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out number))
                    throw new ArgumentException("数值格式不正确: " + value);
            }
            // The original string, spaces included, is returned so it can go straight after = or
            // into an IN(...) list.
            return value;
        }

        /// <summary>
        /// 生成日期字符串常量
        /// </summary>
        private static string SqlDate(string value)
        {
            // Trim throws on null; every caller checks IsNullOrEmpty first.
            string text = value.Trim();
            // One pair of outer quotes is dropped so input that is already quoted is not quoted
            // twice: 'ab' and ab both yield 'ab', and a'b yields 'a''b'.
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
                text = text.Substring(1, text.Length - 2);
            return "'" + SqlText(text) + "'";
        }

        /// <summary>
        /// 获取打印列表
        /// </summary>
        /// <param name="djtype">单据类型</param>
        /// <param name="djlx">当前单据类型</param>
        /// <returns></returns>
        public DataTable GetPrintDJ(string djtype,string djlx)
        {
            // Only rows with YXBJ=1 are listed; djtype may be a comma list for IN, while djlx must
            // be a single number.
            string sql = "select DJLX,DJMC,RPT_NAME,DYCS,DJTYPE,YXBJ from B2C_REPORT where YXBJ=1";
            if (!string.IsNullOrEmpty(djtype))
                sql += " and djtype in(" + SqlNumber(djtype) + ")";
            if (!string.IsNullOrEmpty(djlx))
                sql += " and djlx=" +SqlNumber(djlx);
            sql += " order by djtype";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取打印次数
        /// </summary>
        /// <param name="djlx"></param>
        /// <param name="jlbhs"></param>
        /// <returns></returns>
        public int GetPrintRecordCount(string djlx,string jlbhs)
        {
            int count = 0;
            // With no djlx no query runs and 0 is returned; without jlbhs every record of that
            // djlx is counted.
            if (string.IsNullOrEmpty(djlx)) return count;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            DataTable dt = null;
            strSql.Append(" select count(1) from b2c_print where djlx=" + SqlNumber(djlx));
            if (!string.IsNullOrEmpty(jlbhs)) {
                strSql.Append(" and jlbh in(" + SqlNumber(jlbhs) + ")");
            }
            dt = _dataProvider.ExecuteTable(strSql.ToString());
            // count(1) always yields exactly one row, so Rows[0][0] is present.
            count= Convert.ToInt32(dt.Rows[0][0].ToString());
            return count;
        }

        /// <summary>
        /// 提交打印信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertB2C_PrintInfo(B2C_PRINTInfo info)
        {
            int ret = 0;
            // Missing info, DJLX, JLBH or DYSJ returns 0 without touching the database; otherwise
            // the DAO insert result is returned as is.
            if (info == null || string.IsNullOrEmpty(info.DJLX) || string.IsNullOrEmpty(info.JLBH)||string.IsNullOrEmpty(info.DYSJ))
                return ret;
            DataProvider.DAO dao = _dataProvider.GetDao();         
            ret = dao.Insert(info);
            return ret;
        }

        /// <summary>
        /// 获取打印列表数量
        /// </summary>
        /// <param name="dhdinfo"></param>
        /// <param name="hyxxinfo"></param>
        /// <param name="printdjlx"></param>
        /// <param name="isdycs"></param>
        /// <returns></returns>
        public int GetDhdPrintCount(B2C_DHDInfo dhdinfo, B2C_HYXXInfo hyxxinfo,string printdjlx,string isdycs)
        {
            int count = 0;
            string strSql = "";
            // The member table is joined only when hyxxinfo is given; with it null, no H column is
            // referenced below.
            if (hyxxinfo != null)
            {
                strSql = "SELECT count(1) FROM B2C_DHD D LEFT JOIN B2C_HYXX H "
                      + " ON D.DHR=H.ID WHERE 1=1   ";
            }
            else
            {
                strSql = "SELECT count(1) FROM B2C_DHD D WHERE 1=1 ";
            } 
            // dhdinfo must not be null. With STATUS "12" the JLBH value is matched against DHDBH
            // instead of JLBH, and the STATUS filter below then also requires STATUS=12.
            if (!string.IsNullOrEmpty(dhdinfo.JLBH))
            {
                if (dhdinfo.STATUS == "12")
                {
                    strSql = strSql + " and D.DHDBH=" + SqlNumber(dhdinfo.JLBH);
                }
                else
                {
                  strSql = strSql + " and D.JLBH=" + SqlNumber(dhdinfo.JLBH);
                }
            }
            // Member name and phone are substring matches; SqlText keeps any quote inside the LIKE
            // literal.
            if (hyxxinfo != null && !string.IsNullOrEmpty(hyxxinfo.WOOL_NAME))
            {               
                    strSql = strSql + " and H.WOOL_NAME like '%" + SqlText(hyxxinfo.WOOL_NAME) + "%'";                
            }
            if (hyxxinfo != null && !string.IsNullOrEmpty(hyxxinfo.MPHONE))
            {
                strSql = strSql + " and H.MPHONE like '%" + SqlText(hyxxinfo.MPHONE) + "%'";
            }
            if (!string.IsNullOrEmpty(dhdinfo.SHRMC))
            { strSql = strSql + " and D.SHRMC like '%" + SqlText(dhdinfo.SHRMC) + "%'"; 
            }
            if (!string.IsNullOrEmpty(dhdinfo.STATUS))
            { strSql = strSql + " and D.STATUS=" + SqlNumber(dhdinfo.STATUS); }

            if (!string.IsNullOrEmpty(dhdinfo.ZTDD))
            {
                strSql = strSql + " AND D.ZTDD='"+SqlText(dhdinfo.ZTDD)+"'";
            }
          

            if (!string.IsNullOrEmpty(dhdinfo.DEPTID))
            {
                strSql = strSql + " AND D.DEPTID=" + SqlNumber(dhdinfo.DEPTID);
            } 
            if (!string.IsNullOrEmpty(dhdinfo.FDBH))
            {
                strSql = strSql + " AND D.FDBH=" + SqlNumber(dhdinfo.FDBH);
            }
            #region  按当前单据类型进行选单
            // printdjlx "-1" skips every print-type filter. Only "10" selects DDLX=1 orders; any
            // other value, including "1" and "2", also gets the DDLX=0 clause from the else, so
            // "2" yields DDLX=0 and Status not 0, 1, 11 or 12.
            if (printdjlx != "-1")
            {
                if (printdjlx == "1") {
                    strSql += " and D.Status<>0";
                }
                if (printdjlx == "2") {
                    strSql += " and D.Status<>0 and D.Status<>1";
                }
                if (printdjlx == "10") {
                    strSql += " and D.DDLX=1 and D.Status<>0 and D.Status<>10";
                }
                else {
                    strSql += " and D.DDLX=0 and D.Status<>12 and D.Status<>11  ";
                }
                // isdycs "0" keeps orders with no B2C_PRINT row for this print type, "1" keeps
                // those with at least one, and any other value adds no print-record filter;
                // printdjlx must be numeric here or SqlNumber throws.
                if (isdycs == "0") {
                    strSql = strSql + " and D.Status<>12 and D.Status<>11  and " +
                       " not exists (SELECT 1 FROM B2C_PRINT WHERE DJLX=" + SqlNumber(printdjlx) + " AND JLBH=D.JLBH)";
                }
                if (isdycs == "1") {
                    strSql = strSql + " and D.Status<>12  and D.Status<>11  and " +
                        "exists (SELECT 1 FROM B2C_PRINT WHERE DJLX=" + SqlNumber(printdjlx) + "  AND JLBH=D.JLBH)";
                }
            }
            #endregion
            DataTable dt = _dataProvider.ExecuteTable(strSql);
            // The single count row is read as text and converted to int.
            count = Convert.ToInt32(dt.Rows[0][0].ToString());
            return count;
        }

        /// <summary>
        /// 获取打印列表
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="dhdinfo"></param>
        /// <param name="hyxxinfo"></param>
        /// <param name="printdjlx">打印单据类型</param>
        /// <param name="isdycs">是否打印次数>1</param>
        /// <returns></returns>
       public DataTable GetDhdPrintTable(int pageSize,int pageIndex, B2C_DHDInfo dhdinfo, B2C_HYXXInfo hyxxinfo, string printdjlx, string isdycs)
        {
            string strSql = "";
            // Department code and name and store name come from scalar subqueries, each giving
            // null when no row matches; DHDBH falls back to JLBH through NVL. The member join is
            // always present, so hyxxinfo must not be null here.
            strSql = "SELECT (SELECT BMDM FROM BM WHERE DEPTID=D.DEPTID) BMDM,"
                      + "(SELECT DEPT_NAME FROM BM WHERE DEPTID=D.DEPTID) DEPT_NAME,"
                      + "(SELECT MDMC FROM B2C_MDDY WHERE MDID=D.FDBH) FDMC,"
                      + "D.JLBH,D.DDLX,D.DDLY,D.DHSL, D.XSJE,D.DHRQ,D.DHFS,D.STATUS,D.SHRMC,H.MPHONE,H.WOOL_NAME,NVL(D.DHDBH,D.JLBH) DHDBH FROM B2C_DHD D LEFT JOIN B2C_HYXX H"
                      + " ON  D.DHR=H.ID WHERE 1=1  ";
            #region  订货单条件
            // These filters repeat those in GetDhdPrintCount; change both together or the total
            // will not match the pages.
            if (!string.IsNullOrEmpty(dhdinfo.JLBH))
            {
                if (dhdinfo.STATUS == "12")  //订货单列表销售
                {
                   strSql=strSql +  " and D.DHDBH="+SqlNumber(dhdinfo.JLBH) ;
                }
                else
                {
                    strSql = strSql + " and D.JLBH=" + SqlNumber(dhdinfo.JLBH);  
                }                                                                                                      
            }
            if (!string.IsNullOrEmpty(hyxxinfo.WOOL_NAME))
              { strSql = strSql + " and H.WOOL_NAME like '%" + SqlText(hyxxinfo.WOOL_NAME) + "%'"; }
            if (!string.IsNullOrEmpty(hyxxinfo.MPHONE))
            { strSql = strSql + " and H.MPHONE like '%" + SqlText(hyxxinfo.MPHONE) + "%'"; }
            if (!string.IsNullOrEmpty(dhdinfo.SHRMC))
            { strSql = strSql + " and D.SHRMC like '%" + SqlText(dhdinfo.SHRMC) + "%'"; }
            if (!string.IsNullOrEmpty(dhdinfo.STATUS))
            { strSql = strSql + " and D.STATUS=" + SqlNumber(dhdinfo.STATUS); }

            if (!string.IsNullOrEmpty(dhdinfo.ZTDD))
            {
                strSql = strSql + " AND D.ZTDD='" + SqlText(dhdinfo.ZTDD) + "'";
            }
            if (!string.IsNullOrEmpty(dhdinfo.DEPTID))
            {
                strSql = strSql + " AND D.DEPTID=" + SqlNumber(dhdinfo.DEPTID);
            }
            if (!string.IsNullOrEmpty(dhdinfo.FDBH))
            {
                strSql = strSql + " AND D.FDBH=" + SqlNumber(dhdinfo.FDBH);
            }
            #endregion

            #region 按当前单据类型进行选单
             // Same print-type selection as in GetDhdPrintCount, including the DDLX=0 clause for
             // every value other than "10".
             if (printdjlx != "-1") 
             {
                 if (printdjlx == "1") 
                 {
                     strSql += " and D.Status<>0";
                 }
                 if (printdjlx == "2")  
                 {
                     strSql += " and D.Status<>0 and D.Status<>1";
                 }
                 if (printdjlx == "10") 
                 {
                     strSql += " and D.DDLX=1 and D.Status<>0 and D.Status<>10";
                 }
                 else    
                 {
                     strSql += " and D.DDLX=0 and D.Status<>12 and D.Status<>11  ";
                 }
                 if (isdycs == "0")
                 {
                    strSql = strSql + " and D.Status<>12 and D.Status<>11  and " +
                       " not exists (SELECT 1 FROM B2C_PRINT WHERE DJLX=" + SqlNumber(printdjlx) + " AND JLBH=D.JLBH)";
                 }
                if (isdycs == "1")  
                 {
                    strSql = strSql + " and D.Status<>12  and D.Status<>11  and " +
                        "exists (SELECT 1 FROM B2C_PRINT WHERE DJLX=" + SqlNumber(printdjlx) + "  AND JLBH=D.JLBH)";
                 }
             }
             #endregion

            // Highest JLBH first; the ordered SQL, page size and page index go to the provider
            // together.
            strSql += " order by D.JLBH desc";
            return _dataProvider.ExecuteTable(pageSize, pageIndex, strSql, null);
        }
        /// <summary>
        /// 获取自提点
        /// </summary>
        /// <returns></returns>
        public DataTable GetZTDD() {
            // Only pickup points with STATUS=1 are returned, with MC renamed NAME for callers.
            string strSql = "SELECT ID,MC AS NAME FROM B2C_ZTDDDEF WHERE STATUS=1";       
            DataTable dt = _dataProvider.ExecuteTable(strSql, null);
            return dt;
        }

        #region 云打印
        /// <summary>
        ///获取云打印列表
        /// </summary>
        public DataTable GetCloudPrint(int pageSize, int pageIndex, string JLBH, string STATUS,
            string FDBH, string DHSJ_S,string DHSJ_E)
        {
            try
            {
                // In CONTENT, < and > become the text &lt; and &gt;, and line feeds become the
                // escaped text of a <br> tag. The (+) outer join keeps jobs whose terminal has no
                // DEFCLOUDPRINT row; for those, MACHINE_NAME is null. The inner joins drop jobs
                // with no matching store or channel.
                string strSql = "SELECT C.FDBH,M.MDMC FDMC, replace(replace(replace(C.CONTENT,'<','&'||'lt;'),'>','&'||'gt;'),CHR(10),'&'||'lt;'||'br'||'&'||'gt;') CONTENT,T.MACHINE_NAME,\r\n                            C.ORDER_ID,C.CHANNEL,A.NAME CHANNEL_NAME,TO_CHAR(C.PROCTIME,'yyyy-MM-dd HH24:MI:SS') PROCTIME,C.TERMINALID,DECODE(C.STATUS,0,'未打印',1,'已打印',2,'打印失败') STATUS_NAME,C.STATUS \r\n                            FROM B2C_MDDY M,CLOUDPRINT C,CHANNEL A,DEFCLOUDPRINT T WHERE M.MDID=C.FDBH AND C.CHANNEL=A.CODE  AND C.TERMINALID=T.MACHINE_CODE(+) ";
                if (!string.IsNullOrEmpty(JLBH))
                {
                    // ORDER_ID must be one number, while STATUS and FDBH below accept comma lists
                    // for IN.
                    strSql = strSql + " AND C.ORDER_ID=" + SqlNumber(JLBH);
                }
                if (!string.IsNullOrEmpty(STATUS))
                {
                    strSql = strSql + " AND C.STATUS IN(" + SqlNumber(STATUS) + ")";
                }
                if (!string.IsNullOrEmpty(FDBH))
                {
                    strSql = strSql + " AND C.FDBH IN(" + SqlNumber(FDBH) + ")";
                }
                // Dates compare as yyyy-MM-dd text, so inputs must use that exact form for text
                // order to match date order; both bounds are inclusive, so an end bound equal to a
                // job's day keeps that job whatever its time.
                if (!string.IsNullOrEmpty(DHSJ_S))
                {
                    strSql = strSql + " AND TO_CHAR(C.PROCTIME,'yyyy-MM-dd')>=" + SqlDate(DHSJ_S);
                }
                if (!string.IsNullOrEmpty(DHSJ_E))
                {
                    strSql = strSql + " AND TO_CHAR(C.PROCTIME,'yyyy-MM-dd')<=" + SqlDate(DHSJ_E);
                }
                strSql += " ORDER BY C.PROCTIME DESC";

                DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, strSql, null);
                // The page is picked by PROCTIME DESC in SQL; this re-sort only reorders the rows
                // inside that page by ORDER_ID.
                dt.DefaultView.Sort = "ORDER_ID desc";
                return dt.DefaultView.ToTable();
                }
               
            catch (Exception ex)
            {
                // The error is logged, then rethrown with throw, which keeps the original stack
                // trace.
                _log.Error("获取云打印列表", ex);
                throw;
            }
        }
             /// <summary>
        ///获取云打印列表数量
        /// </summary>
        public int GetCloudPrintCount(string JLBH, string STATUS,
            string FDBH, string DHSJ_S, string DHSJ_E)
        {
            try
            {
                int count = 0;
                // Counts CLOUDPRINT alone, without the store and channel inner joins of
                // GetCloudPrint, so jobs lacking either are counted here but not listed there.
                string strSql = " SELECT COUNT(*) FROM CLOUDPRINT WHERE 1=1 ";
                if (!string.IsNullOrEmpty(JLBH))
                {
                    strSql = strSql + " AND ORDER_ID=" + SqlNumber(JLBH);
                }
                if (!string.IsNullOrEmpty(STATUS))
                {
                    strSql = strSql + " AND STATUS IN(" + SqlNumber(STATUS) + ")";
                }
                if (!string.IsNullOrEmpty(FDBH))
                {
                    strSql = strSql + " AND FDBH IN(" + SqlNumber(FDBH) + ")";
                }
                if (!string.IsNullOrEmpty(DHSJ_S))
                {
                    strSql = strSql + " AND TO_CHAR(PROCTIME,'yyyy-MM-dd')>=" + SqlDate(DHSJ_S);
                }
                if (!string.IsNullOrEmpty(DHSJ_E))
                {
                    strSql = strSql + " AND TO_CHAR(PROCTIME,'yyyy-MM-dd')<=" + SqlDate(DHSJ_E);
                }

                // int.Parse reads the single COUNT(*) row, which is always present.
                count = int.Parse(_dataProvider.ExecuteTable(strSql).Rows[0][0].ToString());
                return count;
            }
            catch (Exception ex)
            {
                // Logged under the same message as the list method, then rethrown.
                _log.Error("获取云打印列表", ex);
                throw;
            }
        }

        /// <summary>
        /// 更新云打印状态
        /// </summary>
        /// <param name="ORDER_ID"></param>
        /// <param name="TERMINALID"></param>
        /// <param name="STATUS"></param>
        public void updateCloudPrintStatus(string ORDER_ID, string TERMINALID, string STATUS)
        {
            // Every row matching both terminal and order is updated; TERMINALID goes in as quoted
            // text, while STATUS and ORDER_ID must be numeric or SqlNumber throws.
            string sql = "update CLOUDPRINT set  STATUS=" + SqlNumber(STATUS) + " where TERMINALID='" + SqlText(TERMINALID) + "' AND ORDER_ID=" + SqlNumber(ORDER_ID);
            // The returned table is discarded, so the caller gets no count of affected rows.
            _dataProvider.ExecuteTable(sql);
        }
      
        #endregion
    }
}
