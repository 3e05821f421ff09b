/*
 * Hands report queries to a Report_ExportDAL created in the constructor and returns its results
 * unchanged, whether whole or paged tables or string results. None of the methods adds logic of
 * its own.
 */
using BrireTo.Order.DAL;
using System.Data;
using System.Data.SqlClient;

namespace BrireTo.Order.BLL
{
    public class Report_ExportBLL : BaseBLL
    {
         private Report_ExportDAL baseDAL;
         protected string _rMsg;
        public Report_ExportBLL()
        {
            baseDAL = new Report_ExportDAL();
        }

        public DataTable Getdata(string sql)
        {
            return baseDAL.Getdata(sql);
        }
        public DataTable Getdata(int pageSize, int pageIndex, string sql)
        {
            return baseDAL.Getdata(pageSize, pageIndex, sql);
        }
        public string GetDataCount(string sql)
        {
            return baseDAL.GetDataCount(sql);
        }
        /// <summary>
        /// dt is passed by ref, so whatever table the data layer assigns to it reaches the caller
        /// alongside the returned table.
        /// </summary>
        public DataTable GetData(string dsKey, object dt_dsKey, string sql, int pageIndex, int pageSize, bool isFromCache, ref DataTable dt)
        {
            return baseDAL.GetData(dsKey, dt_dsKey, sql, pageIndex, pageSize, isFromCache, ref dt);
        }
        public string GetSum(string sql,string column)
        {
            return baseDAL.GetSum(sql,column);

        }

    }
}
