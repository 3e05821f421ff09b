/*
 * Reads and changes b2c_jsd rows and their b2c_jsditem and b2c_jsdfkfsitem rows through the
 * inherited _dataProvider, using Oracle SQL with named bind parameters and returning DataTables,
 * booleans or strings. Creating and approving are left to the stored procedures B2CMakeJSDOne,
 * B2CExecJSDOne, B2CExecJSDOneXNT and B2CMakeJSDOneXNT; for the first three, a returned v_YHMsg
 * that is non-empty and not the text "null" means failure and is copied to msg, with v_ErrorMsg
 * going to e_msg. Item status is set to 1 by jsd_qr, back to 0 by CXDHD, and to a caller-given
 * value by QueRenJsdItem, while the read methods pick b2c_jsd rows by status (2, below 2, or 0).
 * Optional filters written as (:X is null or ...) are bound twice under paired names such as BMDM
 * and BMDM2, so a null value switches the condition off. Only makejsd and DelJsd open
 * transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Holds no fields of its own; every database call goes through _dataProvider from BaseDAL.
    /// </summary>
    public class OrderJsdDAL : BaseDAL  
    {
        #region 组取 结算单信息
        /// <summary>
        /// 组取本月历史结算单信息
        /// </summary>
        /// <param name="ytlist"></param>
        /// <returns></returns>
        public DataTable GetHisJSD(string ytlist)
        {
            // Lists b2c_jsd rows with status 2, with dates cut to the day and formatted as
            // yyyy-mm-dd text, so the caller receives strings rather than DATE values.
            string sql = "select jlbh,ytmc,to_char( trunc(ksrq),'yyyy-mm-dd') ksrq,to_char( trunc(jsrq),'yyyy-mm-dd') jsrq from  b2c_jsd where status = 2 ";
            // ytlist is pasted verbatim between the parentheses, so it must already be a
            // comma-separated list of SQL values: '01','03' gives ytdm in ('01','03'). Null or
            // empty skips the filter and returns every status 2 row.
            if (!string.IsNullOrEmpty(ytlist))
            { sql = sql + " and ytdm in (" + ytlist + ")"; }
            // Puts the newest jlbh first; the order by has to be appended after the optional ytdm
            // condition.
            sql = sql + " order  by jlbh desc";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 组取未完成结算单信息
        /// </summary>
        /// <param name="ytlist"></param>
        /// <returns></returns>
        public DataTable GetNowJSD(string ytlist)
        {
            // Selects rows with status below 2. nochecked is a correlated count of each row's
            // b2c_jsditem lines still at status 0, so 3 lines with 1 at status 1 give 2.
            string sql = @"select a.jlbh,
                       a.ytmc,
                       to_char(trunc(a.ksrq), 'yyyy-mm-dd') ksrq,
                       to_char(trunc(a.jsrq), 'yyyy-mm-dd') jsrq,
                       (select count(1) from b2c_jsditem b where a.jlbh=b.jlbh and b.status=0) nochecked
                  from b2c_jsd a
                 where a.status < 2 ";
            // ytlist follows the same verbatim rule as in GetHisJSD; no order by is added, so the
            // database decides row order.
            if (!string.IsNullOrEmpty(ytlist))
            { sql = sql + " and a.ytdm in (" + ytlist + ")"; }
            return _dataProvider.ExecuteTable(sql);
        }
        #endregion

        #region 手工制单
        /// <summary>
        /// 手工制单
        /// </summary>
        /// <param name="sel_yt"></param>
        /// <param name="time_s"></param>
        /// <param name="time_e"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <param name="e_msg"></param>
        /// <returns></returns>
        public bool makejsd(string sel_yt, string time_s, string time_e, string userId, out string msg, out string e_msg)
        {
            // Both out parameters are set first because every return path, including the early
            // login check, must assign them.
            msg = ""; e_msg = "";
            // Only null is rejected here; an empty userId passes on to the procedure.
            if (userId == null) { msg = "没有登录"; return false; }
            bool b = true;
            try
            {
                // One transaction covers every code in the list, so a failure on any one of them
                // also rolls back the ones that succeeded.
                _dataProvider.BeginTransaction();
                // sel_yt "01,05,03" yields three codes, and the procedure runs for 01 and 03 only.
                // A null sel_yt throws here, inside the try, and the catch rolls back.
                string[] ytlist = sel_yt.Split(',');
                foreach (var yt in ytlist)
                {                    
                    MakeJSD_info jsd = null;
                    // Codes outside these four are skipped without any message and do not make the
                    // call fail.
                    if (yt == "01" || yt == "0201" || yt == "0202" || yt == "03" )
                    {
                        // Each call gets the same date range and user, with the text fields
                        // starting as empty strings.
                        jsd = new MakeJSD_info() { v_KSRQ = time_s, v_JSRQ = time_e, v_YTDM = yt, v_ZXR = userId, v_JSDBH = "", v_YHMsg = "", v_ErrorMsg = "" };
                        // The object returned by the procedure call replaces jsd, and its v_YHMsg
                        // decides success.
                        jsd = (MakeJSD_info)_dataProvider.ExecuteProcedure("B2CMakeJSDOne", typeof(MakeJSD_info), jsd);
                        // A non-empty v_YHMsg other than the literal text "null" marks failure.
                        // The loop keeps going, so later codes still run, and a later failure
                        // overwrites msg and e_msg from an earlier one.
                        if (!string.IsNullOrEmpty(jsd.v_YHMsg) && jsd.v_YHMsg != "null")
                        {
                            msg = jsd.v_YHMsg;
                            e_msg = jsd.v_ErrorMsg;
                            b = false;
                        }
                    }
                }
                
                
                // Commits only if no code reported a message. If none of the listed codes matched,
                // the empty transaction is committed and true is returned.
                if (b)
                {
                    _dataProvider.CommitTransaction();
                }
                else
                {
                    _dataProvider.AbortTransaction();
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back the whole batch; msg gets the short message and e_msg
                // the full exception text.
                _dataProvider.AbortTransaction();
                b = false;
                msg = ex.Message;
                e_msg = ex.ToString();
                
            }
            return b;
        }
        

        /// <summary>
        /// True only when the query finds no b2c_jsd row for this ytdm with status below 2; a
        /// single such row makes it false.
        /// </summary>
        private bool CanMakeJSD(string yt)
        {
            string sql = "select 1 from b2c_jsd where ytdm=:YTDM and status <2";
            return _dataProvider.ExecuteTable(sql, new { YTDM = yt }).Rows.Count == 0;
        }
        

        /// <summary>
        /// 根据 YTDM 查询MC
        /// </summary>
        /// <param name="ytdm"></param>
        /// <returns></returns>
        public string getytmc(string ytdm)
        {
            // Looks up shmc in B2C_shdy by shdm = ytdm and returns the first row's value, or an
            // empty string when nothing matches or the table is null.
            string sql = "select shmc from B2C_shdy where shdm=:SHDM";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { SHDM = ytdm });
            if (dt != null && dt.Rows.Count != 0)
                return dt.Rows[0][0].ToString();
            return "";
        }
        #endregion

        #region 结算单明细        
        /// <summary>
        /// 结算单明细 按部门汇总 左侧内容
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetJsdByBm(string jlbh)
        {
            // substr(bmdm,0,8) takes the first 8 characters, because Oracle treats start 0 as 1,
            // so a line with bmdm 0102030405 is totalled under 01020304. dept_name is looked up
            // with that prefix, and nochecked counts status 0 lines in the group.
            string sql = @"select  substr(a.bmdm,0,8) bmdm, ( select d.dept_name from bm d where d.bmdm=substr(a.bmdm,0,8))dept_name , sum(a.jsje) jsje,
                          sum(case a.status when 0 then 1 else 0 end) nochecked
                          from b2c_jsditem a
                         where a.jlbh = :JLBH
                         group by substr(a.bmdm,0,8)
                         order by substr(a.bmdm,0,8)";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
        /// <summary>
        /// 右侧界面1   部门按记账日期汇总
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public DataTable GetJsdByDay(string jlbh,string bmdm)
        {
            // Gives per-day totals for one jlbh. bmdm is matched as a like prefix, so passing the
            // 8-character value from GetJsdByBm covers every longer bmdm under it. In Oracle a
            // null bmdm turns the pattern into '%', which matches all non-null bmdm.
            string sql = @"select  to_char( trunc(a.jzrq),'yyyy-mm-dd') jzrq, sum(a.jsje) jsje,
                          sum(case a.status when 0 then 1 else 0 end) nochecked
                          from b2c_jsditem a
                         where a.jlbh = :JLBH
                        and a.bmdm like :BMDM || '%'
                         group by trunc(a.jzrq)
                         order by trunc(a.jzrq) desc";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, BMDM = bmdm });
        }
        /// <summary>
        /// 右侧界面2   部门日期  出对货单  
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq"></param>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public DataTable GetjsdByDHD(string jlbh, string jzrq,string bmdm)
        {
            // jzrq must be a yyyy-mm-dd string, since to_date raises an error for other formats.
            // Both sides are truncated, so the time of day stored in jzrq is ignored.
            string sql = @"select a.jlbh,a.dhdbh,a.jsje,a.status checked from b2c_jsditem a
                         where a.jlbh = :JLBH
                            and a.bmdm like :BMDM || '%'
                           and trunc(a.jzrq)=trunc( to_date(:JZRQ,'yyyy-mm-dd'))
                           order by a.jlbh";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, BMDM = bmdm, JZRQ = jzrq });
        }
        /// <summary>
        /// 结算单确认操作
        /// </summary>
        /// <param name="jsdbh">结算单编号</param>
        /// <param name="jzrq">目标日期</param>
        /// <param name="dhdbh">目标单号</param>
        /// <param name="bmdm">目标部门</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool jsd_qr(string jsdbh, string jzrq, string dhdbh, string bmdm,out string msg)
        {
            // msg is assigned before any return because it is an out parameter.
            msg = "";
            if (string.IsNullOrEmpty(jsdbh)) { msg = "没有结算单"; return false; }
            // Which of the four blocks runs depends on which of jzrq, dhdbh and bmdm are filled,
            // and the blocks do not overlap. With none given, every status 0 line of the jlbh is
            // set to 1.
            if (string.IsNullOrEmpty(jzrq) && string.IsNullOrEmpty(dhdbh) && string.IsNullOrEmpty(bmdm))
            {
                string sql = "update b2c_jsditem set status=1 ,qrsj=sysdate where jlbh=:JLBH and status=0";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jsdbh });

            }
            // With only bmdm given, status 0 lines whose bmdm starts with it are set to 1.
            if (!string.IsNullOrEmpty(bmdm) && string.IsNullOrEmpty(jzrq) && string.IsNullOrEmpty(dhdbh))
            {
                string sql = "update b2c_jsditem j set j.status=1 ,j.qrsj=sysdate where j.jlbh=:JLBH and j.status=0 and j.bmdm like :BMDM || '%'";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jsdbh, BMDM = bmdm });
            }
            // With bmdm and jzrq given, the update is narrowed further to that day. jzrq alone,
            // without bmdm or dhdbh, matches no block, so nothing is updated.
            if (!string.IsNullOrEmpty(jzrq) && !string.IsNullOrEmpty(bmdm) && string.IsNullOrEmpty(dhdbh))
            {
                string sql = "update b2c_jsditem j set j.status=1 ,j.qrsj=sysdate where j.jlbh=:JLBH and j.status=0 and j.bmdm like :BMDM || '%' and trunc(j.jzrq)=trunc(to_date(:JZRQ,'yyyy-mm-dd'))";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jsdbh, BMDM = bmdm, JZRQ = jzrq });
            }
            // With dhdbh given, only that line is set, whatever jzrq and bmdm hold.
            if (!string.IsNullOrEmpty(dhdbh))
            {
                string sql = "update b2c_jsditem set status =1 ,qrsj=sysdate where status=0 and  dhdbh=:DHDBH and jlbh=:JLBH";
                _dataProvider.ExecuteNonQuery(sql, new { DHDBH = dhdbh, JLBH = jsdbh });
            }
            
            // Every block touches only status 0 rows and stamps qrsj with database time. Row
            // counts are ignored, so true comes back even when nothing changed.
            return true;
        }        
        #endregion
        /// <summary>
        /// 结算单明细（结算日期，类型名称，制单人，制单时间，复核人，复核时间，审核人，审核时间）
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq">结算日期</param>
        /// <param name="bmdm">部门代码</param>
        /// <returns></returns>
        public DataTable GetJsdMx(string jlbh, string jzrq, string bmdm)
        {
            string sql = "";
            // Joins the b2c_jsd row to a one-row aggregate d over its lines. An aggregate without
            // group by still yields one row, so with no matching lines ddzs is 0 and the sums are
            // null.
            sql = @"select a.ksrq,
                       a.jsrq,
                       a.ytmc,
                       d.ddzs,
                       d.ddje,
                       d.jsje,
                       d.psje_js,
                       a.djrmc,
                       to_char(a.djsj,'YYYY-MM-DD HH24:MI:SS') djsj,
                       a.qdrmc,
                       to_char(a.qdsj,'YYYY-MM-DD HH24:MI:SS') qdsj,
                       a.shrmc,
                       to_char(a.shsj,'YYYY-MM-DD HH24:MI:SS') shsj
                  from b2c_jsd a,
                       (select count(1) ddzs, sum(b.ddje) ddje, sum(b.jsje) jsje ,sum(b.psje_js) psje_js
                          from b2c_jsditem b
                         where b.jlbh = :JLBH ";
            // :JZRQ and :JZRQ2 both receive jzrq: the first is tested for null, which turns the
            // day filter off, and the second feeds to_date as yyyy-mm-dd.
            sql = sql + " and (:JZRQ is null or trunc(b.jzrq) = trunc(to_date(:JZRQ2, 'yyyy-mm-dd')))";
            // bmdm uses the same pairing and is matched as a like prefix.
            sql = sql + " and (:BMDM is null or b.bmdm like :BMDM2 || '%')";
            // The b2c_jsd row itself is matched through JLBH2, which is bound to the same jlbh.
            sql = sql + ") d where a.jlbh = :JLBH2";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, JZRQ = jzrq, JZRQ2 = jzrq, BMDM = bmdm, BMDM2 = bmdm, JLBH2 = jlbh });
        }
        /// <summary>
        /// 结算单明细(付款方式)
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq">结算日期</param>
        /// <param name="bmdm">部门代码</param>
        /// <returns></returns>
        public DataTable GetJsdFkfs(string jlbh, string jzrq,string bmdm)
        {
            // Totals fkje per b2c_fkfs name for one jlbh. sxfbl is reduced with max, so if one
            // name carries rates 0.006 and 0.01, only 0.01 is shown.
            string sql = @"select b.name fkfs, sum(fkje) fkje, max(a.sxfbl) sxfbl
                              from b2c_jsdfkfsitem a, b2c_fkfs b, b2c_jsditem c
                             where a.fkfs = b.id
                               and a.jlbh=c.jlbh
                               and c.dhdbh = a.dhdbh
                               and c.jlbh = :JLBH
                               ";
            // Applies the same optional filters as GetJsdMx, through the joined b2c_jsditem row c.
            sql = sql + " and (:JZRQ is null or trunc(c.jzrq) = trunc(to_date(:JZRQ2, 'yyyy-mm-dd'))) ";
            sql = sql + " and (:BMDM is null or c.bmdm like :BMDM2 || '%')";
            sql = sql + "  group by b.name";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, JZRQ = jzrq, JZRQ2 = jzrq, BMDM = bmdm, BMDM2 = bmdm });
        }
        /// <summary>
        /// 出对货单明细
        /// </summary>
        /// <param name="jlbh">JSDBH</param>
        /// <param name="dhdbh">出对货单</param>
        /// <returns></returns>
        public DataTable GetDhdMX(string jlbh,string dhdbh)
        {
            // (+) marks Oracle outer joins, so the line is returned even without a B2C_TGQYZJL
            // match; wldwcode, wldwname and wldwfd are then null. erpjlbh is the largest value
            // among b2c_dhditem rows keyed by this dhdbh.
            string sql = @"select a.DHDBH,
                           a.STATUS,
                           a.ddje,
                           a.jsje,
                            to_char(a.qrsj,'YYYY-MM-DD HH24:MI:SS') qrsj,
                           (select max(b.erpjlbh) from b2c_dhditem b where a.dhdbh = b.jlbh) erpjlbh,
                           c.code wldwcode,
                           c.name wldwname,
                           d.name wldwfd
                      from b2c_jsditem a ,B2C_TGQYZJL b, b2c_wldw c, b2c_wldwsite d
                     where a.jlbh =:JLBH and a.DHDBH=:DHDBH and a.dhdbh=b.jlbh(+)
                       and b.wldw=c.code(+)
                       and b.wldw=d.code(+)
                       and b.mdid=d.inx(+)";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, DHDBH = dhdbh });
        }
        /// <summary>
        /// 出对货单付款方式
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public DataTable getdhdfkfs(string jlbh, string dhdbh)
        {
            // Not aggregated: returns one row per b2c_jsdfkfsitem record of this dhdbh under this
            // jlbh, each with its own sxfbl.
            string sql = "select b.name fkfs,a.fkje , a.sxfbl from b2c_jsdfkfsitem a,b2c_fkfs b where a.fkfs=b.id and a.dhdbh=:DHDBH and a.jlbh=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, DHDBH = dhdbh });
        }
        /// <summary>
        /// 撤消出对单确认
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public bool CXDHD(string jlbh, string dhdbh)
        {
            // Both keys are required; without them no update is attempted.
            if (string.IsNullOrEmpty(jlbh) || string.IsNullOrEmpty(dhdbh))
            { return false; }
            // Reverts only status 1 lines to 0. Oracle stores '' as null, so qrsj is cleared.
            string sql = "update b2c_jsditem set status=0,qrsj='' where jlbh=:JLBH and DHDBH=:DHDBH and status=1";
            // True only if a row changed, so calling it on a line already at 0 returns false.
            return _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh, DHDBH = dhdbh }) > 0;
        }
        /// <summary>
        /// 结算单审核
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <param name="e_msg"></param>
        /// <returns></returns>
        public bool shjsd(string jlbh,string userId, out string msg, out string e_msg)
        {
            msg = ""; e_msg = "";
            // Unlike makejsd, an empty userId is also rejected here.
            if (string.IsNullOrEmpty(userId)) { msg = "没有登录"; return false; }

            ExecJSD info = new ExecJSD() { v_JLBH = jlbh, v_ZXR = userId, v_YHMsg = "", v_ErrorMsg = "" };
            // No transaction is opened here; success is read from v_YHMsg the same way as in
            // makejsd.
            info = (ExecJSD)_dataProvider.ExecuteProcedure("B2CExecJSDOne", typeof(ExecJSD), info);
            if (!string.IsNullOrEmpty(info.v_YHMsg) && info.v_YHMsg != "null")
            {
                msg = info.v_YHMsg;
                e_msg = info.v_ErrorMsg;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查询商户代码列表
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string GetYtQx(string userid,string shdm)
        {
            // 1=1 lets the optional shdm condition be appended with and.
            string sql = "select shdm from  b2c_shdy where 1=1 ";
            DataTable dt;
            if (!string.IsNullOrEmpty(shdm))
            {
                sql = sql + " and shdm=:SHDM";
                dt = _dataProvider.ExecuteTable(sql, new { SHDM = shdm });
            }
            else
            {
                dt = _dataProvider.ExecuteTable(sql);
            }
            List<string> list = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(row["shdm"].ToString());
            }
            // Joins the codes without quotes, so rows 01 and 03 give "01,03"; no rows give an
            // empty string.
            return string.Join(",",list);
        }
        /// <summary>
        /// 删除结算单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool DelJsd(string jlbh,out string msg)
        {
            try
            {
                // msg is assigned inside the try so that the catch can overwrite it.
                msg = "";
                if (string.IsNullOrEmpty(jlbh)) { msg = "没有结算单"; return false; }
                string sql = @" select status from b2c_jsd where jlbh=:JLBH";
                DataTable dt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
                // Exactly one b2c_jsd row must exist; zero rows or duplicates stop the delete.
                if (dt.Rows.Count != 1) { msg = "未找到结算单";return false; }
                // Only a row whose status reads "0" may be deleted.
                if (dt.Rows[0][0].ToString() != "0") { msg = "当前结算单不能删除";return false; }
                _dataProvider.BeginTransaction();
                // Deletes b2c_jsdfkfsitem rows, then b2c_jsditem rows, then the b2c_jsd row, so
                // children go before the row they hang from, all inside one transaction.
                sql = @"delete b2c_jsdfkfsitem where jlbh=:JLBH";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
                sql = @"delete b2c_jsditem where jlbh=:JLBH";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
                sql = @"delete b2c_jsd where jlbh=:JLBH";
                _dataProvider.ExecuteNonQuery(sql, new { JLBH = jlbh });
                _dataProvider.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure rolls back all three deletes and returns the exception message.
                _dataProvider.AbortTransaction();
                msg = ex.Message;
                return false;
            }
        }
        #region 查询结算单 审核情况 
        /// <summary>
        /// 结算单审核 结算单审核页面 要点击审核时展示的 总数和总金额
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetJsdShMx(string jlbh)
        {
            // Counts and sums only status 1 lines; with none, ddzs is 0 and both sums are null.
            string sql = @"select count(1) ddzs,sum(ddje) ddje, sum(jsje) jsje from b2c_jsditem where jlbh=:JLBH and status=1";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
        /// <summary>
        /// 结算单审核  由结算单确认时 展示 付款方式
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetJsdShFkfs(string jlbh)
        {
            // Totals per fkfs name, limited to status 1 lines by joining each b2c_jsdfkfsitem row
            // to its line on jlbh and dhdbh.
            string sql = @"select c.name fkfs, sum(a.fkje) fkje, max(a.sxfbl) sxfbl
                      from b2c_jsdfkfsitem a, b2c_jsditem b, b2c_fkfs c
                     where a.jlbh = b.jlbh
                       and a.dhdbh = b.dhdbh
                       and b.status = 1
                       and a.fkfs = c.id
                       and a.jlbh = :JLBH
                     group by c.name";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
        #endregion
        #region 结算单审核 协议供应商
        /// <summary>
        /// 查询协议供应商内容 协议供应商 要查出对货单的
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public string getxntgjlbh(string jlbh)
        {
            // Returns dhdbh from the first B2C_TGQYZJL row whose jlbh equals the argument, or an
            // empty string when there is none.
            string sql = " select dhdbh from B2C_TGQYZJL where jlbh=:ID";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { ID = jlbh });
            if (dt.Rows.Count != 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// 检查是否是协议供应商结算单
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool IsXntgJsd(string jlbh)
        {
            // True only when the b2c_jsd row exists and its ytdm reads exactly "888".
            string sql = @"select ytdm from b2c_jsd where jlbh=:jlbh";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
            if (dt == null || dt.Rows.Count == 0) return false;
            if (dt.Rows[0][0].ToString() == "888") return true;
            return false;
        }
        /// <summary>
        /// 查询协议供应商结算单内容 还是要获取出对货单号 不然看不到结算单的明细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq"></param>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public DataTable GetXntgMx(string jlbh, string jzrq, string bmdm)
        {
            // The first pass returns one row per b2c_wldw code, summing ddje, counting lines and
            // summing jsje over lines linked to B2C_TGQYZJL by dhdbh.
            string sql = @"select d.code wldwid, d.name wldwname, sum(a.ddje) XSZE, count(1) SXZS, sum(a.jsje) JSZE
                            from b2c_jsditem a,  B2C_TGQYZJL c, b2c_wldw d
                             where a.jlbh = :JLBH
                               and c.wldw = d.code
                               and a.dhdbh = c.jlbh";
            sql = sql + " and (:JZRQ is null or trunc(a.jzrq) = trunc(to_date(:JZRQ2, 'yyyy-mm-dd'))) ";
            sql = sql + " and (:BMDM is null or a.bmdm like :BMDM2 || '%') ";
            sql = sql + " group by d.code, d.name";
            DataTable dwdt = _dataProvider.ExecuteTable(sql, new { JLBH = jlbh, JZRQ = jzrq, JZRQ2 = jzrq, BMDM = bmdm, BMDM2 = bmdm });
            // Adds a column that holds a whole DataTable in each row, so every wldw row carries
            // its own fkfs breakdown.
            dwdt.Columns.Add("FKFS", typeof(DataTable));
            // Runs one extra query per wldw row, so n rows cost n+1 round trips.
            for (int i = 0; i < dwdt.Rows.Count; i++)
            {
                // Groups by id, name and sxfbl, so one fkfs with two rates yields two rows. The
                // filters repeat the first pass so that both totals cover the same lines.
                string sqlfkfs = @" select d.id, d.name FKFS, sum(c.fkje) fkje, c.sxfbl
                               from b2c_jsditem a, B2C_TGQYZJL b, b2c_jsdfkfsitem c, b2c_fkfs d
                              where a.jlbh=:JLBH
                                and a.dhdbh = b.jlbh
                                and a.jlbh = c.jlbh
                                and a.dhdbh = c.dhdbh
                                and c.fkfs = d.id
                                and b.wldw = :WLDW";
                sqlfkfs = sqlfkfs + " and (:JZRQ is null or trunc(a.jzrq) = trunc(to_date(:JZRQ2, 'yyyy-mm-dd'))) ";
                sqlfkfs = sqlfkfs + " and (:BMDM is null or a.bmdm like :BMDM2 || '%') ";
                sqlfkfs = sqlfkfs + "  group by d.id, d.name, c.sxfbl";
                // WLDWID is read back from the first query's wldwid column; DataTable column
                // lookup ignores case when no exact match exists.
                DataTable fkfsdt = _dataProvider.ExecuteTable(sqlfkfs, new { JLBH = jlbh, WLDW = dwdt.Rows[i]["WLDWID"].ToString(), JZRQ = jzrq, JZRQ2 = jzrq, BMDM = bmdm, BMDM2 = bmdm });
                dwdt.Rows[i]["FKFS"] = fkfsdt;
            }
            return dwdt;
        }
        #endregion

        #region 结算单拆分处理
        /// <summary>
        /// 结算单未审核记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdWshTable(int pageIndex, int pageSize, string jsdbh, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Splits status 0 b2c_jsd rows into groups of jlbh, ytdm, ytmc, mdid, bmdm and wldw.
            // Each group gets summed amounts, its first and last jzrq, and line count JZDSL, and
            // names come from correlated lookups.
            string sql = @"select  M.JLBH,M.YTDM,M.YTMC,A.MDID,A.BMDM,A.WLDW,sum(A.DDJE) DDJE,sum(A.PSJE_JS) PSJE_JS,sum(A.JSJE) JSJE,TO_CHAR(min(A.JZRQ),'YYYY-MM-DD') KSRQ,TO_CHAR(max(A.JZRQ),'YYYY-MM-DD') JSRQ,COUNT(1) JZDSL,
                    (select D.MDMC from B2C_MDDY D where D.MDID=A.MDID) MDMC,
                    (select B.DEPT_NAME from BM B where B.BMDM=A.BMDM) BMMC,
                    (select NAME from B2C_WLDW W where W.CODE=A.WLDW) WLDWMC 
                     from  B2C_JSDITEM A,B2C_JSD M
                    WHERE M.JLBH=A.JLBH AND M.STATUS=0 ";
            // These are exact-match filters, unlike the like-prefix bmdm elsewhere; a null value
            // disables each one.
            sql = sql + " AND (:WLDW IS NULL OR A.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR A.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR A.MDID=:MDID2)";
            sql = sql + " AND (:JSDBH IS NULL OR M.JLBH=:JSDBH2)";
            sql = sql + " GROUP BY M.JLBH,M.YTDM,M.YTMC,A.MDID,A.BMDM,A.WLDW ";
            // The date range sits in HAVING because it tests each group's min and max jzrq: a
            // group is kept only if all its days lie inside ksrq to jsrq. Comparing yyyy-mm-dd
            // text works because zero-padded year-month-day strings sort in the same order as the
            // dates.
            sql = sql + "HAVING ";
            sql = sql + " (:JSRQ IS NULL OR TO_CHAR(max(A.JZRQ),'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR TO_CHAR(min(A.JZRQ),'YYYY-MM-DD')>=:KSRQ2)";
            sql = sql + " ORDER BY MDID,BMDM,WLDW";
            // The paged overload takes pageSize before pageIndex, the reverse of this method's
            // parameter order.
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, new { WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, JSDBH = jsdbh, JSDBH2 = jsdbh, JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq });
        }
        /// <summary>
        /// 结算单未审核 记录数目
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public int GetJsdWshCount(string jsdbh, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Counts the groups that GetJsdWshTable pages through. The filters and group by must
            // stay identical to it, or the total and the pages disagree.
            string sql = "select count(1) from (select M.JLBH,A.MDID,A.BMDM,A.WLDW from  B2C_JSDITEM A,B2C_JSD M WHERE M.JLBH=A.JLBH AND M.STATUS=0 ";
            sql = sql + " AND (:WLDW IS NULL OR A.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR A.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR A.MDID=:MDID2)";
            sql = sql + " AND (:JSDBH IS NULL OR A.JLBH=:JSDBH2)";
            sql = sql + " GROUP BY M.JLBH,M.YTDM,M.YTMC,A.MDID,A.BMDM,A.WLDW ";
            sql = sql + "HAVING ";
            sql = sql + " (:JSRQ IS NULL OR TO_CHAR(max(A.JZRQ),'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR TO_CHAR(min(A.JZRQ),'YYYY-MM-DD')>=:KSRQ2)";
            sql=sql+")";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, JSDBH = jsdbh, JSDBH2 = jsdbh, JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq });
            if (dt != null && dt.Rows.Count != 0)
                return int.Parse(dt.Rows[0][0].ToString());
            return 0;
        }
        /// <summary>
        /// 结算单拆分 已审核记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdYshTable(int pageIndex, int pageSize, string jsdbh, string ytdm, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Reads status 2 rows straight from their own stored columns (MDID, BMDM, WLDW,
            // amounts, names), so no grouping of lines is needed.
            string sql = @"select  M.JLBH,M.YTDM,M.YTMC,M.MDID,M.BMDM,M.WLDW,M.DDJE,M.KKJE,M.JSJE,TO_CHAR(M.KSRQ,'YYYY-MM-DD') KSRQ,TO_CHAR(M.JSRQ,'YYYY-MM-DD') JSRQ,M.JZDSL,M.MDMC,M.BMMC,M.WLDWMC,M.SHRMC,TO_CHAR(M.SHSJ,'YYYY-MM-DD') SHSJ from  B2C_JSD M WHERE M.STATUS=2 ";
            // Keeps rows whose JSRQ and KSRQ lie inside the requested range, compared as
            // yyyy-mm-dd text.
            sql = sql + " AND  (:JSRQ IS NULL OR to_char(M.JSRQ,'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR to_char(M.KSRQ,'YYYY-MM-DD')>=:KSRQ2)";
            sql = sql + " AND (:WLDW IS NULL OR M.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR M.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR M.MDID=:MDID2)";
            sql = sql + " AND (:YTDM IS NULL OR M.YTDM=:YTDM2)";
            sql = sql + " AND (:JSDBH IS NULL OR M.JLBH=:JSDBH2)";
            sql = sql + " ORDER BY JLBH DESC ";
            // Uses the paged overload, again with pageSize first.
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, new { JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq, WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, YTDM = ytdm, YTDM2 = ytdm, JSDBH = jsdbh, JSDBH2 = jsdbh });
        }
        /// <summary>
        /// 结算单拆分 已审核记录数
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="ytdm"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public int GetJsdYshCount(string jsdbh, string ytdm, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Applies the same filters as GetJsdYshTable, without paging or ordering; both lists
            // must be changed together.
            string sql ="select count(1) from  B2C_JSD M WHERE M.STATUS=2 ";
            sql = sql + " AND  (:JSRQ IS NULL OR to_char(M.JSRQ,'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR to_char(M.KSRQ,'YYYY-MM-DD')>=:KSRQ2)";
            sql = sql + " AND (:WLDW IS NULL OR M.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR M.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR M.MDID=:MDID2)";
            sql = sql + " AND (:YTDM IS NULL OR M.YTDM=:YTDM2)";
            sql = sql + " AND (:JSDBH IS NULL OR M.JLBH=:JSDBH2)";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq, WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, YTDM = ytdm, YTDM2 = ytdm, JSDBH = jsdbh, JSDBH2 = jsdbh });
            if (dt != null && dt.Rows.Count != 0)
                return int.Parse(dt.Rows[0][0].ToString());
            return 0;
        }        
        /// <summary>
        /// 查询结算单明细
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbh"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdItemTable(string jsdbh, string mdid, string bmdm, string wldw, string jzdbh, string ksrq, string jsrq)
        {
            // Lists lines across any jlbh without paging. Every filter is optional, and 1=1 lets
            // each be appended with AND. There is no ORDER BY, so the database decides row order.
            string sql = "SELECT A.JLBH,A.MDID,A.BMDM,A.WLDW,A.JZDBH,A.DHDBH,to_char(A.JZRQ,'YYYY-MM-DD') JZRQ,A.DDJE,A.PSJE_JS,A.JSJE,A.STATUS,to_char(A.QRSJ,'YYYY-MM-DD') QRSJ FROM  B2C_JSDITEM A WHERE 1=1 ";
            sql = sql + " AND  (:JSRQ IS NULL OR to_char(A.JZRQ,'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR to_char(A.JZRQ,'YYYY-MM-DD')>=:KSRQ2)";
            sql = sql + " AND (:JZDBH IS NULL OR A.JZDBH=:JZDBH2)";
            sql = sql + " AND (:WLDW IS NULL OR A.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR A.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR A.MDID=:MDID2)";
            sql = sql + " AND (:JSDBH IS NULL OR A.JLBH=:JSDBH2)";
            return _dataProvider.ExecuteTable(sql, new { JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq, JZDBH = jzdbh, JZDBH2 = jzdbh, WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, JSDBH = jsdbh, JSDBH2 = jsdbh });
        }
        /// <summary>
        /// 查询结算单付款方式
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbh"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdFkfsItem(string jsdbh, string mdid, string bmdm, string wldw, string jzdbh, string ksrq, string jsrq)
        {
            // Totals per FKFS. Lines and b2c_jsdfkfsitem rows meet on JZDBH and JLBH, and F is
            // outer joined, so a code missing from B2C_FKFS still appears with a null NAME. SXF
            // sums fkje times sxfbl row by row, so 100 at 0.006 plus 200 at 0.01 gives 2.6.
            string sql = @"SELECT M.FKFS,F.NAME,SUM(M.FKJE) FKJE ,SUM(M.FKJE*M.SXFBL) SXF 
                        FROM B2C_JSDITEM D,B2C_JSDFKFSITEM M,B2C_FKFS F
                        WHERE M.FKFS=F.ID(+) AND D.JZDBH=M.JZDBH AND D.JLBH=M.JLBH";
            sql = sql + " AND  (:JSRQ IS NULL OR to_char(D.JZRQ,'YYYY-MM-DD')<=:JSRQ2)";
            sql = sql + " AND  (:KSRQ IS NULL OR to_char(D.JZRQ,'YYYY-MM-DD')>=:KSRQ2)";
            sql = sql + " AND (:JZDBH IS NULL OR D.JZDBH=:JZDBH2)";
            sql = sql + " AND (:WLDW IS NULL OR D.WLDW=:WLDW2)";
            sql = sql + " AND (:BMDM IS NULL OR D.BMDM=:BMDM2)";
            sql = sql + " AND (:MDID IS NULL OR D.MDID=:MDID2)";
            sql = sql + " AND (:JSDBH IS NULL OR D.JLBH=:JSDBH2)";
            sql = sql + " GROUP BY  M.FKFS,F.NAME";
            return _dataProvider.ExecuteTable(sql, new { JSRQ = jsrq, JSRQ2 = jsrq, KSRQ = ksrq, KSRQ2 = ksrq, JZDBH = jzdbh, JZDBH2 = jzdbh, WLDW = wldw, WLDW2 = wldw, BMDM = bmdm, BMDM2 = bmdm, MDID = mdid, MDID2 = mdid, JSDBH = jsdbh, JSDBH2 = jsdbh });
        }
        /// <summary>
        /// 结算单明细审核处理
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbhary"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool QueRenJsdItem(string jsdbh, string mdid, string bmdm, string wldw, string[] jzdbhary,string status)
        {
            bool b = true;
            // A status of "1" stamps qrsj with database time, and any other value clears it. The
            // four keys are exact matches.
            string sql = "UPDATE B2C_JSDITEM SET STATUS=:STATUS,qrsj="+(status=="1"?"sysdate":"null")+" WHERE JLBH=:JLBH AND MDID=:MDID AND BMDM=:BMDM AND WLDW=:WLDW ";
            // A null or empty array leaves out the JZDBH condition, so every line matching the
            // four keys is updated.
            if (jzdbhary != null && jzdbhary.Length != 0)
            {
                foreach (string jzdbh in jzdbhary)
                {
                    decimal n;
                    // Each entry must parse as a number, with sign, decimal point and surrounding
                    // spaces allowed under the invariant culture. One bad entry returns false
                    // before any update runs.
                    if (!decimal.TryParse(jzdbh, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out n))
                    { return false; }
                }
                // Entries are inserted as written, so {"101","102"} becomes JZDBH in (101,102).
                sql = sql + " AND JZDBH in (" + string.Join(",", jzdbhary) + ")";
            }
            // True only when at least one row changed.
            b = _dataProvider.ExecuteNonQuery(sql, new { STATUS = status, JLBH = jsdbh, MDID = mdid, BMDM = bmdm, WLDW = wldw }) > 0;
            return b;
        }
        #endregion
        #region 协议供应商结算单处理
        /// <summary>
        /// 协议供应商结算单确认
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <param name="e_msg"></param>
        /// <returns></returns>
        public bool JsdXntCheck(string jsdbh, string mdid, string bmdm, string wldw, string userId, out string msg, out string e_msg)
        {
            msg = ""; e_msg = "";
            // A null or empty userId stops the call before the procedure runs.
            if (string.IsNullOrEmpty(userId)) { msg = "没有登录"; return false; }

            ExecJSDXntInfo info = new ExecJSDXntInfo() {v_JLBH=jsdbh,v_MDID=mdid,v_BMDM=bmdm,v_WLDW=wldw, v_ZXR = userId, v_YHMsg = "", v_ErrorMsg = "" };
            // Passes the four keys and the user to B2CExecJSDOneXNT; the v_YHMsg check matches
            // shjsd.
            info = (ExecJSDXntInfo)_dataProvider.ExecuteProcedure("B2CExecJSDOneXNT", typeof(ExecJSDXntInfo), info);
            if (!string.IsNullOrEmpty(info.v_YHMsg) && info.v_YHMsg != "null")
            {
                msg = info.v_YHMsg;
                e_msg = info.v_ErrorMsg;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 协议供应商手工制单
        /// </summary>
        /// <param name="Ytdm"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <param name="e_msg"></param>
        /// <returns></returns>
        public bool JsdMakeManual(string Ytdm, string mdid, string bmdm, string wldw, string userId, out string msg, out string e_msg)
        {
            msg = ""; e_msg = "";
            MakeJSDXntinfo info = new MakeJSDXntinfo();
            // Calls B2CMakeJSDOneXNT with a member-less MakeJSDXntinfo. True comes back whenever
            // the call does not throw, and an exception reaches the caller because there is no
            // catch.
            info = (MakeJSDXntinfo)_dataProvider.ExecuteProcedure("B2CMakeJSDOneXNT", typeof(MakeJSDXntinfo), info);
            return true;
        }
        /// <summary>
        /// 从协议供应商的专柜查询供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzWldw()
        {
            // DISTINCT collapses repeats, since several B2C_TGQYZJL rows can carry the same WLDW.
            string sql = @" SELECT DISTINCT CODE,NAME FROM  B2C_TGQYZJL L,B2C_WLDW W WHERE L.WLDW=W.CODE";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 从协议供应商的专柜中查询 门店
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzFd()
        {
            // exists returns each B2C_MDDY row once, however many B2C_TGQYZJL rows refer to its
            // MDID.
            string sql = @"SELECT MDID,MDMC FROM B2C_MDDY M WHERE  exists(select 1 from B2C_TGQYZJL T WHERE T.MDID=M.MDID)";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 从协议供应商的专柜中查询 部门
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzBm()
        {
            // Rows are matched on DEPTID rather than BMDM, while BMDM and DEPT_NAME (as NAME) are
            // returned.
            string sql = @"SELECT BMDM,DEPT_NAME NAME FROM BM M WHERE  exists(select 1 from B2C_TGQYZJL T WHERE T.BMDM=M.DEPTID)";
            return _dataProvider.ExecuteTable(sql);
        }
        #endregion
    }
}
