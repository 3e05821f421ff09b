/*
 * Runs SQL text supplied by callers for report export, returning whole or paged result tables, row
 * totals and column sums. Counts and sums wrap the caller's query as a derived table named A, so
 * that query must be valid as a subquery. GetData chooses between paging in the data provider and
 * paging in memory: with caching under a non-empty key, the full result is loaded once, handed
 * back through orgdt, and sliced by GetDataByIndex.
 */
using DataProvider;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace BrireTo.Order.DAL
{
    public class Report_ExportDAL : BaseDAL
    {
        /// <summary>
        /// 供excel直接读取查询语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Getdata(string sql)
        {
            return this._dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 供excel直接读取查询语句
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Getdata(int pageSize, int pageIndex, string sql)
        {
            return this._dataProvider.ExecuteTable(pageSize, pageIndex, sql);


        }
        /// <summary>
        /// 获取记录表总数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetDataCount(string sql)
        {
            string countsql = GetCountSql(sql);

            string count = "";
            DataTable dt_count = this._dataProvider.ExecuteTable(-1, -1, countsql);
            // The count query yields a single row whose first cell holds the total, returned as
            // text.
            count = dt_count.Rows[0][0].ToString();
            return count;
        }
        /// <summary>
        /// 获取数据源
        /// </summary>
        /// <param name="dsKey"></param>
        /// <param name="dt_dsKey"></param>
        /// <param name="sql"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="isFromCache"></param>
        /// <param name="orgdt"> dsKey 的值</param>
        /// <returns></returns>
        public DataTable GetData(string dsKey, object dt_dsKey, string sql, int pageIndex, int pageSize, bool isFromCache,
            ref DataTable orgdt)
        {
            // Without caching, paging is left to the data provider on every call.
            if (!isFromCache)
            {
                return this._dataProvider.ExecuteTable(pageSize, pageIndex, sql);

            }
            else
            {
                // An empty key falls back to provider paging even when caching was requested.
                if (string.IsNullOrEmpty(dsKey))
                {
                    return this._dataProvider.ExecuteTable(pageSize, pageIndex, sql);
                }
                else
                {
                    DataTable dt = null;
                    if (dt_dsKey == null)
                    {
                        dt = this._dataProvider.ExecuteTable(-1, -1, sql);
                        // orgdt is assigned only on this path, giving the caller the full table
                        // just loaded.
                        orgdt = dt;
                    }
                    else
                    {
                        // A table passed in from an earlier call is sliced again without querying
                        // the database.
                        dt = dt_dsKey as DataTable;
                    }
                    return GetDataByIndex(dt, pageIndex, pageSize); 
                }
            }
        }
        /// <summary>
        /// 求和操作
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetSum(string sql,string column) {
            // The column must look like a plain or dotted identifier such as A.AMOUNT; anything
            // else yields an empty string and no query is run.
            if (column == null || !Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
            {
                return "";
            }
            string sqlstr = "select sum(" + column + ") from ( " + sql + " ) A";
            DataTable dt = this._dataProvider.ExecuteTable(-1, -1, sqlstr);
            return dt.Rows[0][0].ToString();
        }

     


        /// <summary>
        /// 获取SQL中的记录数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetCountSql(string sql)
        {
            return "SELECT COUNT(1) FROM (" + sql + ") A";
        }

    
      
       









         

        /// <summary>
        /// 获取指定开始页和结束也中的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="pIndex"> 0 开始</param>
        /// <param name="pSize"></param>
        /// <returns></returns>
        public static DataTable GetDataByIndex(DataTable dt, int pIndex, int pSize)
        {

            // A negative page index returns the whole table unchanged.
            if (pIndex < 0)
            {
                return dt;
            }
            // Clone copies only the schema, so the result keeps the source columns but starts with
            // no rows.
            DataTable ndttemp = dt.Clone();

            //页面
            int startindex = pIndex * pSize;
            // Pages are zero-based: with pIndex 2 and pSize 10, rows 20 to 29 are wanted; on a
            // 25-row table the end is clamped to 25, giving rows 20 to 24.
            int endindex = (pIndex + 1) * pSize;

            //记录数
            int recordscount = dt.AsEnumerable().Count();

            // A page past the last row returns the empty clone instead of indexing beyond the
            // rows.
            if (startindex >= recordscount)
                //超出记录结束
                return ndttemp;
  
            if (endindex > recordscount)
                endindex = recordscount;


            DataRow dr_new = null;
            DataRow dr_org = null;
            for (int i = startindex; i <= endindex - 1; i++)
            {
                dr_new = ndttemp.NewRow();
                dr_org = dt.Rows[i];
                // Copying ItemArray puts the values into a row owned by the new table, since one
                // DataRow cannot belong to two tables.
                dr_new.ItemArray = dr_org.ItemArray;
                ndttemp.Rows.Add(dr_new);
            }

            return ndttemp;
        }
    }
}
