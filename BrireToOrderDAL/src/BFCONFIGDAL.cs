/*
 * Reads settings from the B2C_BFCONFIG and bfconfig tables and looks up external systems in
 * CON_SYSTEM by their key. GetConfig builds its WHERE clause from the text it is given,
 * GetBMConfig returns part of one setting or a default, and the two system lookups return empty or
 * null results when no key is given.
 */
using System;
using System.Linq;
using DataProvider;
using System.Data;

namespace BrireTo.Order.DAL
{
    public class BFCONFIGDAL:BaseDAL
    {
        public DataTable GetConfig(string tempValue)
        {
            string sql = @" SELECT * FROM B2C_BFCONFIG ";
            // tempValue is put into the IN list as written: "3004" gives WHERE JLBH IN (3004), and
            // a list such as "3004,3005" selects several rows. An empty string returns the whole
            // table.
            if (tempValue != "") sql += string.Format(@"WHERE JLBH IN ({0}) ", tempValue);
            sql += "ORDER BY JLBH";
            return _dataProvider.ExecuteTable(sql);
        }

        public string GetBMConfig()
        {
            string sql = @"select * from bfconfig where jlbh=101";
            DataTable _dt = _dataProvider.ExecuteTable(sql);
            // With no row 101, the fixed default is returned.
            if (_dt.Rows.Count == 0) return "22222";
            string _val = _dt.Rows[0]["CUR_VAL"].ToString();
            // The first character of CUR_VAL is dropped, and the rest is returned.
            return _val.Substring(1);
        }

        /// <summary>
        /// 获取系统配置密钥
        /// </summary>
        /// <param name="sys_key"></param>
        /// <param name="interfaceId"></param>
        /// <param name="SysId"></param>
        /// <param name="SecretKey"></param>
        public void GetSysSecretKey(string sys_key,string interfaceId, out string SysId, out string SecretKey)
        {
            // Both outputs stay empty when sys_key is empty or no system matches.
            SysId = string.Empty;
            SecretKey = string.Empty;
            if (!string.IsNullOrEmpty(sys_key))
            {
                string sql2 = @"select ID,NAME,SYSKEY,SECRETKEY from CON_SYSTEM A WHERE A.SYSKEY=:SYSKEY";
                object parms = new { SYSKEY = sys_key };
                if (!string.IsNullOrEmpty(interfaceId))
                {
                    // With an interface id, the system must also have a CON_SYSTEMQX row granting
                    // that interface.
                    sql2 = sql2 + @" and exists(select 1 from CON_SYSTEMQX Q WHERE Q.SERVERID=A.ID AND Q.INTERFACEID=:INTERFACEID)";
                    parms = new { SYSKEY = sys_key, INTERFACEID = interfaceId };
                }
                DataTable _dt = _dataProvider.ExecuteTable(sql2, parms);
                if (_dt != null && _dt.Rows.Count != 0)
                {
                    // Only the first matching row is used, with surrounding spaces trimmed.
                    SecretKey = _dt.Rows[0]["SECRETKEY"].ToString().Trim();
                    SysId = _dt.Rows[0]["ID"].ToString().Trim();
                }
                
            }
        }

        /// <summary>
        /// 获取系统信息
        /// </summary>
        /// <param name="sys_key"></param>
        /// <returns></returns>
        public DataTable GetSysInfo(string sys_key)
        {
            // Returns null, not an empty table, when sys_key is empty.
            DataTable sys_dt = null;
            if (!string.IsNullOrEmpty(sys_key))
            {
                string sql2 = @"SELECT ID,NAME,SYSKEY,SHDM FROM  CON_SYSTEM WHERE SYSKEY=:SYSKEY";
                sys_dt = _dataProvider.ExecuteTable(sql2, new { SYSKEY = sys_key });
            }
            return sys_dt;
        }
    }
}
