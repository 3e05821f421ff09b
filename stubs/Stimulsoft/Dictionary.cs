// Stand-in for the report library's Stimulsoft.Report.Dictionary: the template's variables and SQL data
// sources, and the databases registered for them. The database server here is MariaDB (in Oracle mode
// where an Oracle database is named), reached with the connection string given.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MySqlConnector;

namespace Stimulsoft.Report.Dictionary
{
    /// <summary>
    /// Holds a template's variables and SQL data sources; GetData looks up each source's database
    /// by name, else takes the first one registered, and keeps its connection open until
    /// Disconnect. Unlike Stimulsoft, where each database class connects to its own kind of server,
    /// every database here is opened through MySqlConnection.
    /// </summary>
    public class StiVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public abstract class StiDatabase
    {
        protected StiDatabase(string name, string connectionString) { Name = name; ConnectionString = connectionString; }
        public string Name { get; private set; }
        public string ConnectionString { get; private set; }
        internal MySqlConnection Connection;

        internal MySqlConnection Open()
        {
            if (Connection != null) return Connection;
            Connection = new MySqlConnection(ConnectionString);
            Connection.Open();
            if (this is StiOracleDatabase)
                using (var cmd = new MySqlCommand("SET SESSION sql_mode='ORACLE'", Connection)) cmd.ExecuteNonQuery();
            return Connection;
        }
    }

    public class StiOracleDatabase : StiDatabase
    {
        public StiOracleDatabase(string name, string connectionString) : base(name, connectionString) { }
    }

    public class StiPostgreSQLDatabase : StiDatabase
    {
        /// <summary>
        /// Unlike Stimulsoft's PostgreSQL database, this one opens a MariaDB connection without
        /// Oracle mode, so its SQL runs as MariaDB SQL.
        /// </summary>
        public StiPostgreSQLDatabase(string name, string connectionString) : base(name, connectionString) { }
    }

    public class StiDatabaseCollection : List<StiDatabase> { }

    public class StiVariablesCollection : List<StiVariable> { }

    public class StiDictionary
    {
        private readonly List<string[]> _sources = new List<string[]>(); // name, database name, SQL

        public StiDictionary()
        {
            Databases = new StiDatabaseCollection();
            Variables = new StiVariablesCollection();
        }

        public StiDatabaseCollection Databases { get; private set; }
        public StiVariablesCollection Variables { get; private set; }

        public void Disconnect()
        {
            foreach (StiDatabase db in Databases)
                if (db.Connection != null) { db.Connection.Dispose(); db.Connection = null; }
        }

        // reads <Dictionary> of a template saved as XML: <Variables><value>category,name,alias,[..,]System.Type,value,..</value>
        // and <DataSources><x><Name/><NameInSource/><SqlCommand/></x>
        internal void Load(XElement dict)
        {
            Variables.Clear();
            _sources.Clear();
            if (dict == null) return;
            foreach (XElement v in dict.Elements("Variables").Elements("value"))
            {
                string[] p = v.Value.Split(',');
                int type = System.Array.FindIndex(p, 2, s => s.StartsWith("System."));
                if (p.Length > 1) Variables.Add(new StiVariable { Name = p[1], Value = type > 0 && type + 1 < p.Length ? p[type + 1] : "" });
            }
            foreach (XElement s in dict.Elements("DataSources").Elements())
                if (s.Element("SqlCommand") != null)
                    _sources.Add(new[] { (string)s.Element("Name") ?? s.Name.LocalName, (string)s.Element("NameInSource"), s.Element("SqlCommand").Value });
        }

        // runs each data source's SQL on its database; {Variable} in the SQL is passed as a parameter
        internal List<KeyValuePair<string, DataTable>> GetData()
        {
            var result = new List<KeyValuePair<string, DataTable>>();
            foreach (string[] src in _sources)
            {
                StiDatabase db = Databases.FirstOrDefault(d => d.Name == src[1]) ?? Databases.FirstOrDefault();
                if (db == null) continue;
                using (var cmd = new MySqlCommand { Connection = db.Open() })
                {
                    cmd.CommandText = Regex.Replace(src[2], @"'?\{(\w+)\}'?", m =>
                    {
                        StiVariable v = Variables.FirstOrDefault(x => x.Name == m.Groups[1].Value);
                        if (v == null) return m.Value;
                        if (!cmd.Parameters.Contains("@v_" + v.Name)) cmd.Parameters.AddWithValue("@v_" + v.Name, v.Value);
                        return "@v_" + v.Name;
                    });
                    var table = new DataTable(src[0]);
                    using (var reader = cmd.ExecuteReader()) table.Load(reader);
                    result.Add(new KeyValuePair<string, DataTable>(src[0], table));
                }
            }
            return result;
        }
    }
}
