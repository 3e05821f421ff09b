// Stand-in for the outside data-access library DataProvider: the provider runs the callers' Oracle SQL on
// MariaDB in Oracle mode (sql_mode=ORACLE) through MySqlConnector. Binds ":NAME" come from the parameter
// object's properties of the same name; DataTables come back with upper-case column names and numbers as
// decimals, as Oracle returns them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace DataProvider
{
    public class MySqlDataProvider : IDataProvider
    {
        private static readonly Dictionary<string, List<string[]>> _procParams = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, HashSet<string>> _dateColumns = new Dictionary<string, HashSet<string>>();
        private readonly string _connStr;
        private MySqlConnection _conn;
        private MySqlTransaction _tran;

        public MySqlDataProvider(string connStr)
        {
            _connStr = connStr;
        }

        public bool IsTransaction { get { return _tran != null; } }

        public void BeginTransaction()
        {
            Open();
            _tran = _conn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (_tran == null) return;
            _tran.Commit();
            _tran = null;
            Close();
        }

        public void AbortTransaction()
        {
            if (_tran == null) return;
            _tran.Rollback();
            _tran = null;
            Close();
        }

        public void DisposeObject()
        {
            if (_tran != null) AbortTransaction();
            Close();
        }

        private void Open()
        {
            if (_conn == null) _conn = new MySqlConnection(_connStr);
            if (_conn.State != ConnectionState.Open) _conn.Open();
        }

        private void Close()
        {
            if (_tran == null && _conn != null)
            {
                _conn.Dispose();
                _conn = null;
            }
        }

        private T Run<T>(string sql, object parameters, Func<MySqlCommand, T> body)
        {
            Open();
            try
            {
                using (var cmd = Command(sql, parameters))
                {
                    return body(cmd);
                }
            }
            finally
            {
                Close();
            }
        }

        private MySqlCommand Command(string sql, object parameters)
        {
            var names = new List<string>();
            string text = OracleSql.Binds(OracleSql.Dates(OracleSql.Nulls(OracleSql.ToChar(OracleSql.Dual(OracleSql.Words(OracleSql.Functions(OracleSql.Tables(OracleSql.OuterJoins(sql))))))), DateColumns()), names);
            var cmd = new MySqlCommand(text, _conn, _tran);
            foreach (var name in names.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                object value;
                if (!TryGetValue(parameters, name, out value))
                    throw new ArgumentException("no value bound for :" + name);
                cmd.Parameters.AddWithValue("@" + name, DbValue(value));
            }
            return cmd;
        }

        /// <summary>The names of the schema's date columns (read once), which tell a date operand from a number.</summary>
        private HashSet<string> DateColumns()
        {
            lock (_dateColumns)
            {
                HashSet<string> set;
                if (_dateColumns.TryGetValue(_connStr, out set)) return set;
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = new MySqlCommand("SELECT DISTINCT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()"
                    + " AND DATA_TYPE IN ('date', 'datetime', 'timestamp')", _conn, _tran))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) set.Add(reader.GetString(0));
                }
                return _dateColumns[_connStr] = set;
            }
        }

        internal static bool TryGetValue(object parameters, string name, out object value)
        {
            value = null;
            if (parameters == null) return false;
            var dict = parameters as IDictionary;
            if (dict != null)
            {
                foreach (DictionaryEntry e in dict)
                {
                    if (string.Equals(Convert.ToString(e.Key), name, StringComparison.OrdinalIgnoreCase)) { value = e.Value; return true; }
                }
                return false;
            }
            var p = parameters.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (p == null) return false;
            value = p.GetValue(parameters, null);
            return true;
        }

        internal static object DbValue(object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0)) return DBNull.Value; // Oracle: '' is NULL
            if (value is Enum) return Convert.ToInt32(value);
            if (value is bool) return (bool)value ? 1 : 0;
            DateTime d; // DateTime.ToString() text, as Oracle reads it in the session's date format
            if (value is string && DateTime.TryParseExact((string)value, "G", CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            return value;
        }

        public DataTable ExecuteTable(string sql)
        {
            return ExecuteTable(-1, -1, sql, null);
        }

        public DataTable ExecuteTable(string sql, object parameters)
        {
            return ExecuteTable(-1, -1, sql, parameters);
        }

        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql)
        {
            return ExecuteTable(pageSize, pageIndex, sql, null);
        }

        /// <summary>pageIndex counts from 0; a pageSize below 1 returns every row.</summary>
        public DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object parameters)
        {
            if (pageSize > 0)
            {
                sql = sql.TrimEnd().TrimEnd(';') + " LIMIT " + pageSize + " OFFSET " + (long)pageSize * Math.Max(pageIndex, 0);
            }
            return Run(sql, parameters, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    return Read(reader);
                }
            });
        }

        private static DataTable Read(IDataReader reader)
        {
            var dt = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i).ToUpperInvariant();
                string unique = name;
                for (int n = 1; dt.Columns.Contains(unique); n++) unique = name + n;
                Type t = reader.GetFieldType(i);
                dt.Columns.Add(unique, IsNumber(t) ? typeof(decimal) : t == typeof(DateTimeOffset) ? typeof(DateTime) : t);
            }
            while (reader.Read())
            {
                var row = dt.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    object v = reader.GetValue(i);
                    if (v != DBNull.Value && dt.Columns[i].DataType == typeof(decimal)) v = Normal(Convert.ToDecimal(v));
                    row[i] = v;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        private static bool IsNumber(Type t)
        {
            return t == typeof(decimal) || t == typeof(double) || t == typeof(float) || t == typeof(long) || t == typeof(int)
                || t == typeof(short) || t == typeof(sbyte) || t == typeof(byte) || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort);
        }

        /// <summary>Drops trailing zeros of the scale, as an Oracle NUMBER reads back.</summary>
        private static decimal Normal(decimal d)
        {
            return d / 1.000000000000000000000000000000000m;
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        public int ExecuteNonQuery(string sql, object parameters)
        {
            return Run(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        public object[] ExecuteList(Type type, string sql, object parameters)
        {
            return ExecuteList(-1, -1, type, sql, parameters);
        }

        public object[] ExecuteList(int pageSize, int pageIndex, Type type, string sql, object parameters)
        {
            return ToObjects(type, ExecuteTable(pageSize, pageIndex, sql, parameters));
        }

        /// <summary>Rows into objects of the given type, by column name; the array's element type is that type.</summary>
        internal static object[] ToObjects(Type type, DataTable dt)
        {
            var list = (object[])Array.CreateInstance(type, dt.Rows.Count);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                object o = Activator.CreateInstance(type);
                foreach (DataColumn c in dt.Columns)
                {
                    var p = type.GetProperty(c.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (p != null && p.CanWrite) p.SetValue(o, ToType(dt.Rows[r][c], p.PropertyType), null);
                }
                list[r] = o;
            }
            return list;
        }

        internal static object ToType(object v, Type t)
        {
            if (v == null || v == DBNull.Value) return t == typeof(string) ? "" : null; // the code compares text with "", not null
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (u == typeof(string))
            {
                if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt32(v));
            if (u == typeof(object) || u.IsInstanceOfType(v)) return v;
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        public ExcuteReturn ExecuteObject(SQLType type, object entity)
        {
            var dao = GetDao();
            switch (type)
            {
                case SQLType.Select:
                    return new ExcuteReturn { ResultDt = dao.Select(entity) };
                case SQLType.Update:
                case SQLType.UPDATE:
                    return new ExcuteReturn { EffectRowsCount = dao.Update(entity) };
                case SQLType.Delete:
                    return new ExcuteReturn { EffectRowsCount = dao.Delete(entity) };
                default:
                    return new ExcuteReturn { EffectRowsCount = dao.Insert(entity) };
            }
        }

        /// <summary>A parameter class Proc_XXXInfo runs procedure XXX.</summary>
        public object ExecuteProcedure(object parameters)
        {
            string name = parameters.GetType().Name;
            if (name.StartsWith("Proc_", StringComparison.OrdinalIgnoreCase)) name = name.Substring(5);
            if (name.EndsWith("Info", StringComparison.Ordinal)) name = name.Substring(0, name.Length - 4);
            return ExecuteProcedure(name, parameters.GetType(), parameters);
        }

        /// <summary>"name,type,value,direction" per parameter, several joined by ";".</summary>
        public object ExecuteProcedure(string procName, string parameterSpec)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var spec in (parameterSpec ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = spec.Split(',');
                values[f[0].Trim()] = f.Length > 2 ? f[2] : null;
            }
            return ExecuteProcedure(procName, typeof(Dictionary<string, object>), values);
        }

        /// <summary>
        /// Calls the procedure with its parameters in their declared order: IN values from the properties of the
        /// same name, OUT values read back into a new object of resultType.
        /// </summary>
        public object ExecuteProcedure(string procName, Type resultType, object parameters)
        {
            var plist = ProcParams(procName);
            var args = new List<string>();
            var outs = new List<string[]>();
            var inValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in plist)
            {
                object value;
                TryGetValue(parameters, p[0], out value);
                if (p[1] == "IN")
                {
                    args.Add(":" + p[0]);
                    inValues[p[0]] = value;
                }
                else
                {
                    args.Add("@out_" + p[0]);
                    outs.Add(p);
                    inValues["in_" + p[0]] = value;
                }
            }
            Open();
            try
            {
                foreach (var p in outs)
                {
                    using (var set = Command("SET @out_" + p[0] + " = " + (p[1] == "INOUT" ? ":in_" + p[0] : "NULL"), inValues)) set.ExecuteNonQuery();
                }
                using (var call = Command("CALL " + procName + "(" + string.Join(", ", args) + ")", inValues)) call.ExecuteNonQuery();
                object result = resultType == typeof(Dictionary<string, object>) ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) : Activator.CreateInstance(resultType);
                foreach (var prop in resultType.GetProperties().Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0))
                {
                    object v;
                    if (TryGetValue(parameters, prop.Name, out v)) prop.SetValue(result, v, null);
                }
                if (outs.Count > 0)
                {
                    using (var get = Command("SELECT " + string.Join(", ", outs.Select(p => "@out_" + p[0])), null))
                    using (var reader = get.ExecuteReader())
                    {
                        reader.Read();
                        for (int i = 0; i < outs.Count; i++)
                        {
                            object v = reader.GetValue(i);
                            if (v is byte[]) v = System.Text.Encoding.UTF8.GetString((byte[])v);
                            if (result is Dictionary<string, object>)
                            {
                                ((Dictionary<string, object>)result)[outs[i][0]] = v == DBNull.Value ? null : v;
                                continue;
                            }
                            var prop = resultType.GetProperty(outs[i][0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            // a NULL output reads back as the text "null", as the Oracle client gives it
                            if (prop != null) prop.SetValue(result, v == DBNull.Value && prop.PropertyType == typeof(string) ? "null"
                                : ToType(v is decimal ? Normal((decimal)v) : v, prop.PropertyType), null);
                        }
                    }
                }
                return result;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>The procedure's parameters in order: name and mode (IN, OUT, INOUT).</summary>
        private List<string[]> ProcParams(string procName)
        {
            lock (_procParams)
            {
                List<string[]> list;
                if (_procParams.TryGetValue(procName, out list)) return list;
            }
            var dt = ExecuteTable("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE()"
                + " AND UPPER(SPECIFIC_NAME) = UPPER(:NAME) AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", new { NAME = procName });
            var result = dt.Rows.Cast<DataRow>().Select(r => new[] { Convert.ToString(r[0]), Convert.ToString(r[1]).ToUpperInvariant() }).ToList();
            lock (_procParams)
            {
                _procParams[procName] = result;
            }
            return result;
        }

        public DAO GetDao()
        {
            return new DAO(this);
        }
    }
}
