/*
 * Two member points queries. One lists the JLBH values returned by the table function
 * tbl_gethyjfcxd for a member and type. The other counts that member's B2C_HYJFBDD records of a
 * given type dated on the current database day.
 */
using System.Linq;
using System.Data;

namespace BrireTo.Order.DAL
{
    public class HyjfcxdDAL : BaseDAL
    {
        /// <summary>
        /// 获取可用积分促销单
        /// </summary>
        /// <param name="crmhyid"></param>
        /// <param name="jftype">0：新会员 1：非新会员-->积分促销函数jftype不同</param>
        /// <returns></returns>
        public DataTable GetHyjfcxd(string crmhyid, int jftype)
        {
            if (string.IsNullOrEmpty(crmhyid) || string.IsNullOrEmpty(jftype.ToString()))
            {
                return null;
            }
            
            // jftype is an int and is written into the SQL unquoted; the function's rows are read
            // through TABLE(), and only JLBH is returned.
            var ret = _dataProvider.ExecuteTable(@"select JLBH from table(tbl_gethyjfcxd(" + SqlValue(crmhyid) + @"," + jftype + "))");
            return ret;
        }

        /// <summary>
        /// 积分加倍或折扣抵用
        /// </summary>
        /// <param name="crmhyid"></param>
        /// <param name="cxlx"></param>
        /// <returns>当天已有的记录数，0：能加倍</returns>
        public int CanSendByCnt(string crmhyid, string cxlx)
        {
            // A missing member id or type returns 0, the same value as no records today.
            if (string.IsNullOrEmpty(crmhyid) || string.IsNullOrEmpty(cxlx))
            {
                return 0;
            }

            // Compares BDSJ and sysdate by their YYYY-MM-DD text, so any time on today's date
            // counts, and the number of matching rows is returned.
            var sql = @"select 1
                          from b2c_hyjfbdd a
                         where to_char(a.bdsj, 'YYYY-MM-DD') = to_char(sysdate, 'YYYY-MM-DD')
                           and a.hyid = " + SqlValue(crmhyid) + @"
                           and a.djlx = " + SqlValue(cxlx);
            return _dataProvider.ExecuteTable(sql).Rows.Count;
        }
    }
}
