/*
 * Builds SQL text for payment-method lookups, with Oracle syntax such as ||, nvl and the (+) outer
 * join, and runs each query through the inherited _dataProvider.ExecuteTable. Every
 * caller-supplied value is passed through EscapeSql before it is concatenated into a quoted
 * literal.
 */
using System;
using System.Linq;
using System.Data;

namespace BrireTo.Order.DAL
{
    public class FrontPaymentDAL : BaseDAL
    {

        #region 支付方式选择
        /// <summary>
        /// 构造支付选择表2
        /// </summary>
        /// <param name="ishwg">是否海外购</param>
        /// <param name="imgwebip">图片地址</param>
        /// <param name="SXBJ">属性</param>
        /// <returns>集合</returns>
        public DataTable MakeBankTable(bool ishwg, string imgwebip, string SXBJ)
        {
            string strsql = "";
            imgwebip.ToLower().Replace("http://", "");
            // Both branches list only isshow=1 methods that have at least one B2C_FKFSITEM row,
            // ordered by inx. An empty SXBJ drops the type filter, and ishwg adds only the hwgfs
            // is not null condition.
            if (ishwg)
            {
                // The image path is built in SQL: with imgwebip "host" and ID 7, img_Dir is
                // host/FKFS/7.jpg.
                strsql = "select ID,NAME MC,ZFTYPE," + "'" + EscapeSql(imgwebip) + "'||'/'||" + "'FKFS/' || ID || '.jpg'" + " img_Dir " +
                          " from B2c_fkfs A where isshow=1 " + (string.IsNullOrEmpty(SXBJ) ? "" : "and type ='" + EscapeSql(SXBJ) + "'") + " and hwgfs is not null" +
                          " AND EXISTS (SELECT 1 FROM B2C_FKFSITEM B WHERE B.ID=A.ID) order by inx";
            }
            else
            {
                strsql = "select ID,NAME MC,ZFTYPE," + "'" + EscapeSql(imgwebip) + "'||'/'||" + "'FKFS/' || ID || '.jpg'" + " img_Dir " +
                         " from B2c_fkfs A where isshow=1 " + (string.IsNullOrEmpty(SXBJ) ? "" : "and type ='" + EscapeSql(SXBJ) + "'") +
                         " AND EXISTS (SELECT 1 FROM B2C_FKFSITEM B WHERE B.ID=A.ID) order by inx";
            }
            return _dataProvider.ExecuteTable(strsql);
        }

        /// <summary>
        /// 获取付款方式促销信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="fkfsid"></param>
        /// <returns></returns>
        public DataTable GetFkfsCxInfo(string jlbh, string fkfsid)
        {
            // nvl reports a missing cxje as 0, so callers get a number rather than DBNull for that
            // column.
            string strsql = " select A.jlbh,A.cxdbh,A.fkfs,a.fkje,nvl(a.cxje,0) cxje,b.id,b.name,b.url,b.target from b2c_dhdfkfscx A,b2c_fkfs b "
                          + "where a.fkfs=b.id(+) and isshow=1 and jlbh='" + EscapeSql(jlbh) + "'";
                         
            // An empty or null fkfsid leaves the rows for jlbh unfiltered by payment method.
            if (!string.IsNullOrEmpty(fkfsid))
            {
                strsql += " and A.fkfs='" + EscapeSql(fkfsid) + "'";
            }
            return _dataProvider.ExecuteTable(strsql);
         
        }
        /// <summary>
        /// 获取付款方式具体信息
        /// </summary>
        /// <param name="BankId"></param>
        /// <returns></returns>
        public DataTable GetFKFSITEM(string BankId)
        {
            // Null or empty BankId yields null instead of an empty table, so callers must check
            // for null before reading rows.
            if (string.IsNullOrEmpty(BankId))
            {
                return null;
            }
            string sql = "select * from  B2C_FKFSITEM where id='" + EscapeSql(BankId) + "'";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Null becomes an empty literal, and each quote is doubled, so a'b becomes a''b.
            return (value ?? "").Replace("'", "''");
        }

        #endregion

    }
}
