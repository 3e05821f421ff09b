using System.Data;
using DataProvider;

namespace BrireTo.Tests
{
    /// <summary>Direct SQL for a test's own setup and checks, on the test database of App.config.</summary>
    internal static class Db
    {
        public static int Exec(string sql, object binds = null)
        {
            return DBHelper.GetDataProvider(null).ExecuteNonQuery(sql, binds);
        }

        public static DataTable Table(string sql, object binds = null)
        {
            return DBHelper.GetDataProvider(null).ExecuteTable(sql, binds);
        }
    }
}
