/*
 * Stores and queries SMS log rows in B2C_NOTELOG, joined to their template definitions in
 * B2C_NOTEDEF, with SQL built as strings for the inherited _dataProvider. Insert assigns the
 * record number before writing. GetRecord filters, counts and pages the log. GetAutoSendMsg
 * selects pending messages that are due.
 */
using System;
using System.Data;
using System.Linq;
using BrireTo.Order.EntifyModel;
using System.Data.SqlClient;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// 短信发送代理
    /// </summary>
    public class NoteDAL : BaseDAL
    {
        /// <summary>
        /// 插入短信发送日志
        /// </summary>
        /// <param name="loginfo"></param>
        public void Insert(B2C_NOTELOGInfo loginfo)
        {
            // JLBH has to be set from BaseDAL.UpdateBHZT before InsertObject runs, because the
            // inserted object carries its key as a string.
            loginfo.JLBH = BaseDAL.UpdateBHZT("B2C_NOTELOG", _dataProvider).ToString();
            this.InsertObject(loginfo);
        }

        /// <summary>
        /// 查询手机发送记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="fsmbId"></param>
        /// <param name="phone"></param>
        /// <param name="fssjq"></param>
        /// <param name="fssjz"></param>
        /// <param name="rownum"></param>
        /// <returns></returns>
        public DataTable GetRecord(int pageIndex, int pageSize,
            string fsmbId, string phone, string fssjq, string fssjz,
            out int rownum)
        {
            rownum = 0;
            string sql = @"SELECT A.JLBH,A.PHONE,B.NAME,A.FSSJ,A.STATUS,A.BZ
                            FROM B2C_NOTELOG A,B2C_NOTEDEF B
                            WHERE A.MBJLBH=B.JLBH ";
            // The value -1 is treated like an empty value, so the template filter is skipped.
            if (!string.IsNullOrEmpty(fsmbId) && fsmbId!="-1")
            {
                sql += " and B.JLBH ='"+fsmbId.Replace("'", "''")+"'";
            }
            if (!string.IsNullOrEmpty(phone))
            {
                sql += " and A.PHONE ='" + phone.Replace("'", "''") +"'";
            }
            if (!string.IsNullOrEmpty(fssjq))
            {
                // Both bounds are parsed by to_date in the format shown and are inclusive; either
                // one may be given alone.
                sql += " and A.FSSJ>=to_date('"+fssjq.Replace("'", "''")+"','yyyy-mm-dd hh24:mi:ss')";
            }
            if (!string.IsNullOrEmpty(fssjz))
            {
                sql += " and A.FSSJ<=to_date('" + fssjz.Replace("'", "''") + "','yyyy-mm-dd hh24:mi:ss')";
            }
            sql += " order by A.JLBH desc";

            // The count wraps the whole filtered query as a subquery, so rownum is the total
            // before paging. It stays 0 if no count row comes back.
            DataTable countTable = _dataProvider.ExecuteTable("SELECT COUNT(1) FROM (" + sql + ")");
            if (countTable != null && countTable.Rows.Count > 0)
            {
                rownum = int.Parse(countTable.Rows[0][0].ToString());
            }

            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, null);
        }

        public DataTable GetNOTEDEF()
        {
            string sql = "SELECT JLBH,NAME FROM B2C_NOTEDEF";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取未发送短信的接口以及接口相关的发送策略
        /// </summary>
        /// <returns></returns>
        public DataTable GetAutoSendMsg()
        {
            // yfscs is the definition's cscs minus the log's cscs: with 3 and 1 it is 2. Only rows
            // with status 0, a cscs above zero and an fssj already past are chosen.
            string sql = @"select a.jlbh, a.phone, a.nr, a.fssj, b.cscs - a.cscs yfscs, b.jkjlbh
                          from b2c_notelog a, b2c_notedef b
                         where a.mbjlbh = b.jlbh
                           and a.status = 0
                           and a.cscs > 0
                           and a.fssj < sysdate";
            return _dataProvider.ExecuteTable(sql);
        }
    }
}
