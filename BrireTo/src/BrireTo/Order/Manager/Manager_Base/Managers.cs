using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using BaseUtilsNew;
using BrireTo.Order.DAL;
using BrireTo.Order.Model;
using DataProvider;

namespace BrireTo.Order.Manager.Manager_Base
{
    /// <summary>The data provider classes a company database can have (the provider's class name parses into it).</summary>
    public enum EnumDataProvider
    {
        MySqlDataProvider,
        OracleDataProvider,
        PostgreSqlDataProvider,
        yunPostgreSqlDataProvider
    }

    /// <summary>Names of the report renderer's database connections.</summary>
    public enum DbConnection
    {
        ORACLE_11G_DB
    }

    public static class BaseClass
    {
        /// <summary>The connection string of a company's database (the application's "DataProvider" one without a company configuration).</summary>
        public static string GetNORLATECOracleConnectionString(string companyCode)
        {
            var msg = string.Empty;
            var confInfo = string.IsNullOrEmpty(companyCode) ? null : CfgUtils.GetConfigInfoList(companyCode, ConfigurationManager.AppSettings["sysid"], out msg);
            return confInfo != null ? confInfo.connStr : ConfigurationManager.ConnectionStrings["DataProvider"].ConnectionString;
        }
    }

    /// <summary>Base of the page managers: the signed-in company's data provider, as BaseDAL builds it.</summary>
    public class BaseManager : BaseDAL
    {
        public IDataProvider Provider { get { return _dataProvider; } }

        /// <summary>The operator of a person id, null when there is none.</summary>
        public XTCZYInfo GetCZY(string personId)
        {
            DataTable dt = _dataProvider.ExecuteTable("select R.PERSON_ID, R.PERSON_NAME, C.RYID, C.TYPE from RYXX R, B2C_CZY C where R.PERSON_ID = C.PERSON_ID and R.PERSON_ID = :PERSON_ID", new { PERSON_ID = personId });
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            return new XTCZYInfo
            {
                PERSON_ID = dr["PERSON_ID"].ToString(),
                PERSON_NAME = dr["PERSON_NAME"].ToString(),
                B2CRYID = dr["RYID"].ToString(),
                type = dr["TYPE"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["TYPE"])
            };
        }

        /// <summary>":P0,:P1,..." binds for a comma-separated list, with their values added to pars.</summary>
        protected static string InList(string list, Dictionary<string, object> pars)
        {
            var values = (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values.Length; i++)
            {
                pars["P" + i] = values[i].Trim();
            }
            return values.Length == 0 ? "null" : string.Join(",", values.Select((v, i) => ":P" + i));
        }

        protected static string Quoted(DataTable dt)
        {
            var codes = dt.Rows.Cast<DataRow>().Select(dr => "'" + dr[0].ToString().Replace("'", "''") + "'").ToArray();
            return codes.Length == 0 ? "''" : string.Join(",", codes);
        }
    }

    /// <summary>The shared system settings and menus.</summary>
    public class BFPUBManager : BaseManager
    {
        private static readonly Dictionary<string, string> _xtcs = new Dictionary<string, string>();

        /// <summary>A system parameter (BFCONFIG.CUR_VAL by number); useCache keeps it for later calls.</summary>
        public string Get_XTCS(string jlbh, bool useCache)
        {
            string key = ConfigUtils.GetCompanyCode() + "#" + jlbh, value;
            lock (_xtcs)
            {
                if (useCache && _xtcs.TryGetValue(key, out value)) return value;
            }
            DataTable dt = _dataProvider.ExecuteTable("select CUR_VAL from BFCONFIG where JLBH = :JLBH", new { JLBH = jlbh });
            value = dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString();
            lock (_xtcs)
            {
                _xtcs[key] = value;
            }
            return value;
        }

        public DataTable GetMenuData(string menuId)
        {
            return _dataProvider.ExecuteTable("select MENUID, URL, NAME CAPTION from B2C_MENU where MENUID = :MENUID", new { MENUID = menuId });
        }
    }

    /// <summary>Free SQL of the generic components, and codes of departments / sales places by store.</summary>
    public class WYlibManager : BaseManager
    {
        public DataTable GetSqlData(string sql)
        {
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>The department codes of the stores (comma-separated FDBH), quoted for an "in (...)".</summary>
        public string Get_BMDMbyFDBH(string fdbh)
        {
            var pars = new Dictionary<string, object>();
            return Quoted(_dataProvider.ExecuteTable("select BMDM from BM where FDBH in (" + InList(fdbh, pars) + ")", pars));
        }

        /// <summary>The sales place codes of the stores (comma-separated FDBH), quoted for an "in (...)".</summary>
        public string Get_XSDDDMbyFDBH(string fdbh)
        {
            var pars = new Dictionary<string, object>();
            return Quoted(_dataProvider.ExecuteTable("select XSDDDM from XSDD where FDBH in (" + InList(fdbh, pars) + ")", pars));
        }
    }

    public class JXCGLManager : WYlibManager
    {
        /// <summary>The stores on whose departments the person has rights.</summary>
        public DataTable Get_FDList(string personId)
        {
            return _dataProvider.ExecuteTable("select distinct D.ERPMDID FDBH, D.MDMC FDMC from B2C_CZYBMQX Q, BM C, B2C_MDDY D where Q.DEPTID = C.DEPTID and C.FDBH = D.ERPMDID and Q.PERSON_ID = :PERSON_ID order by D.ERPMDID", new { PERSON_ID = personId });
        }
    }

    public class jxcManager : BaseManager
    {
        /// <summary>A page of persons (pageIndex from 0) by id, code prefix, name part, store, work type and department code prefix.</summary>
        public DataTable GET_RYXX(int pageSize, int pageIndex, string id, string rydm, string name, string fdbh, string workType, string bmdm, out int count)
        {
            var pars = new Dictionary<string, object>();
            string sql = "select R.PERSON_ID, R.RYDM, R.PERSON_NAME, R.WORK_TYPE, R.DEPTID, B.BMDM, B.DEPT_NAME from RYXX R, BM B where R.DEPTID = B.DEPTID(+)";
            if (!string.IsNullOrEmpty(id)) { sql += " and R.PERSON_ID = :ID"; pars["ID"] = id; }
            if (!string.IsNullOrEmpty(rydm)) { sql += " and R.RYDM like :RYDM"; pars["RYDM"] = rydm + "%"; }
            if (!string.IsNullOrEmpty(name)) { sql += " and R.PERSON_NAME like :NAME"; pars["NAME"] = "%" + name + "%"; }
            if (!string.IsNullOrEmpty(fdbh)) { sql += " and B.FDBH = :FDBH"; pars["FDBH"] = fdbh; }
            if (!string.IsNullOrEmpty(workType)) { sql += " and R.WORK_TYPE = :WORK_TYPE"; pars["WORK_TYPE"] = workType; }
            if (!string.IsNullOrEmpty(bmdm)) { sql += " and B.BMDM like :BMDM"; pars["BMDM"] = bmdm + "%"; }
            count = Convert.ToInt32(_dataProvider.ExecuteTable("select count(1) from (" + sql + ") T", pars).Rows[0][0]);
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql + " order by R.RYDM", pars);
        }
    }

    /// <summary>A printed report's log line (table PRINT_LOG).</summary>
    public class PRINT_LOGInfo
    {
        public string JLBH { get; set; }
        public string DJLX { get; set; }
        public string DYSJ { get; set; }
        public string DYR { get; set; }
        public string DYRMC { get; set; }
    }

    public class StimulsoftManager : BaseManager
    {
        public bool SavePrintLog(PRINT_LOGInfo info, ref string msg)
        {
            try
            {
                return InsertObject(info) > 0;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
    }
}
