// Stand-in for the outside data-access library DataProvider: the types its callers use.
// The provider itself (MySqlDataProvider.cs) runs the SQL on MariaDB in Oracle mode.
using System;
using System.Data;

namespace DataProvider
{
    public interface IDataProvider
    {
        bool IsTransaction { get; }
        void BeginTransaction();
        void CommitTransaction();
        void AbortTransaction();
        void DisposeObject();
        DataTable ExecuteTable(string sql);
        DataTable ExecuteTable(string sql, object parameters);
        DataTable ExecuteTable(int pageSize, int pageIndex, string sql);
        DataTable ExecuteTable(int pageSize, int pageIndex, string sql, object parameters);
        int ExecuteNonQuery(string sql);
        int ExecuteNonQuery(string sql, object parameters);
        object[] ExecuteList(Type type, string sql, object parameters);
        object[] ExecuteList(int pageSize, int pageIndex, Type type, string sql, object parameters);
        ExcuteReturn ExecuteObject(SQLType type, object entity);
        object ExecuteProcedure(string procName, Type resultType, object parameters);
        object ExecuteProcedure(object parameters);
        object ExecuteProcedure(string procName, string parameterSpec);
        DAO GetDao();
    }

    public enum SQLType
    {
        Select,
        Insert,
        Update,
        Delete,
        CREATE,
        INSERT,
        UPDATE
    }

    public class ExcuteReturn
    {
        public int EffectRowsCount { get; set; }
        public DataTable ResultDt { get; set; }
    }

    public class SortCondition
    {
        public string[] Fields { get; set; }
        public bool IsAsc { get; set; }
    }

    public class ConfigInfo
    {
        public string companyCode { get; set; }
        public string CONN_STR { get; set; }
        public string DB_TYPE { get; set; }
        public string ID { get; set; }
        public string MC { get; set; }
        public string PWD { get; set; }
    }

    /// <summary>Oracle type of a procedure parameter: "VARCHAR2", "NUMBER", "DATE".</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OracleDbTypeAttribute : Attribute
    {
        public OracleDbTypeAttribute(string value) { Value = value; }
        public string Value { get; private set; }
    }

    /// <summary>Direction of a procedure parameter: "Input", "Output", "InputOutput".</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterDirectionAttribute : Attribute
    {
        public ParameterDirectionAttribute(string value) { Value = value; }
        public string Value { get; private set; }
    }
}
