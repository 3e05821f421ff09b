// Stand-in for the outside data-access library DataProvider: entity CRUD by example (DAO) and the factory.
// An entity class XxxInfo maps to table XXX; its properties that are set (not null) and are columns of the
// table form the values or the condition; an update finds its row by the table's primary key.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DataProvider
{
    public class DAO
    {
        private static readonly Dictionary<string, DataTable> _columns = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        private readonly IDataProvider _provider;

        public DAO(IDataProvider provider)
        {
            _provider = provider;
        }

        private static string Table(object entity)
        {
            string name = entity.GetType().Name;
            if (name.EndsWith("Info", StringComparison.Ordinal)) name = name.Substring(0, name.Length - 4);
            return name.ToUpperInvariant();
        }

        /// <summary>COLUMN_NAME, COLUMN_KEY and DATA_TYPE of the table, read once.</summary>
        private DataTable Columns(string table)
        {
            lock (_columns)
            {
                DataTable dt;
                if (_columns.TryGetValue(table, out dt)) return dt;
            }
            var cols = _provider.ExecuteTable("SELECT COLUMN_NAME, COLUMN_KEY, DATA_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()"
                + " AND UPPER(TABLE_NAME) = :NAME ORDER BY ORDINAL_POSITION", new { NAME = table });
            if (cols.Rows.Count == 0) throw new InvalidOperationException("table " + table + " does not exist");
            lock (_columns)
            {
                _columns[table] = cols;
            }
            return cols;
        }

        /// <summary>The set properties of the entity that are columns of its table.</summary>
        private Dictionary<string, object> Values(object entity, out string table, out List<string> keys)
        {
            table = Table(entity);
            var cols = Columns(table);
            keys = cols.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["COLUMN_KEY"]) == "PRI").Select(r => Convert.ToString(r["COLUMN_NAME"]).ToUpperInvariant()).ToList();
            var names = new HashSet<string>(cols.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["COLUMN_NAME"])), StringComparer.OrdinalIgnoreCase);
            var dates = new HashSet<string>(cols.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["DATA_TYPE"]).Contains("date")).Select(r => Convert.ToString(r["COLUMN_NAME"])), StringComparer.OrdinalIgnoreCase);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0 || !names.Contains(p.Name)) continue;
                object v = p.GetValue(entity, null);
                DateTime d;   // a date column takes a date text in the form the code writes it (DateTime.ToString())
                if (v is string && dates.Contains(p.Name) && DateTime.TryParse((string)v, out d)) v = d;
                if (v != null) values[p.Name.ToUpperInvariant()] = v;
            }
            return values;
        }

        private static string Where(IEnumerable<string> names)
        {
            var list = names.Select(n => n + " = :" + n).ToList();
            return list.Count == 0 ? "" : " WHERE " + string.Join(" AND ", list);
        }

        public int Insert(object entity)
        {
            string table; List<string> keys;
            var values = Values(entity, out table, out keys);
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES (" + string.Join(", ", values.Keys.Select(k => ":" + k)) + ")";
            return _provider.ExecuteNonQuery(sql, values);
        }

        public int Update(object entity)
        {
            string table; List<string> keys;
            var values = Values(entity, out table, out keys);
            if (keys.Count == 0) throw new InvalidOperationException("table " + table + " has no primary key");
            var set = values.Keys.Where(k => !keys.Contains(k)).ToList();
            if (set.Count == 0) return 0;
            string sql = "UPDATE " + table + " SET " + string.Join(", ", set.Select(k => k + " = :" + k)) + Where(keys);
            return _provider.ExecuteNonQuery(sql, values);
        }

        public int Delete(object entity)
        {
            string table; List<string> keys;
            var values = Values(entity, out table, out keys);
            if (values.Count == 0) throw new InvalidOperationException("no condition to delete " + table + " rows by");
            return _provider.ExecuteNonQuery("DELETE FROM " + table + Where(values.Keys), values);
        }

        public DataTable Select(object condition)
        {
            string table; List<string> keys;
            var values = Values(condition, out table, out keys);
            return _provider.ExecuteTable("SELECT * FROM " + table + Where(values.Keys), values);
        }

        public int SelectCnt(object condition)
        {
            string table; List<string> keys;
            var values = Values(condition, out table, out keys);
            var dt = _provider.ExecuteTable("SELECT COUNT(*) FROM " + table + Where(values.Keys), values);
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        public object[] SelectList(object condition)
        {
            return SelectList(-1, -1, condition, null);
        }

        public object[] SelectList(int pageSize, int pageIndex, object condition)
        {
            return SelectList(pageSize, pageIndex, condition, null);
        }

        public object[] SelectList(int pageSize, int pageIndex, object condition, SortCondition sort)
        {
            string table; List<string> keys;
            var values = Values(condition, out table, out keys);
            string sql = "SELECT * FROM " + table + Where(values.Keys);
            if (sort != null && sort.Fields != null && sort.Fields.Length > 0)
            {
                sql += " ORDER BY " + string.Join(", ", sort.Fields.Select(f => f + (sort.IsAsc ? " ASC" : " DESC")));
            }
            return MySqlDataProvider.ToObjects(condition.GetType(), _provider.ExecuteTable(pageSize, pageIndex, sql, values));
        }
    }

    public static class DBHelper
    {
        /// <summary>
        /// The provider for a company's database; without a company configuration it uses the connection string
        /// named "DataProvider" of the application's config file.
        /// </summary>
        public static IDataProvider GetDataProvider(ConfigInfo configInfo)
        {
            string connStr = configInfo != null && !string.IsNullOrEmpty(configInfo.CONN_STR)
                ? configInfo.CONN_STR
                : ConfigurationManager.ConnectionStrings["DataProvider"].ConnectionString;
            var b = new MySqlConnector.MySqlConnectionStringBuilder(connStr) { AllowUserVariables = true };
            return new MySqlDataProvider(b.ConnectionString);
        }
    }
}
