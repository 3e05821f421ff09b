using System.Data;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Runs the SQL of the metadata-driven pages (reports, pop-up lists); a pageSize below 1 returns every row.
    /// </summary>
    public class ControlerDAL : BaseDAL
    {
        public DataTable ExecuteTable(string sql)
        {
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object parameters)
        {
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, parameters);
        }

        public DataTable ExecuteSqlToTable(int pageSize, int pageIndex, string sql, object parameters)
        {
            return ExecuteTable(pageSize, pageIndex, sql, parameters);
        }
    }
}
