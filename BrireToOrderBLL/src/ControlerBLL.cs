/*
 * Runs caller-supplied SQL through a ControlerDAL instance and returns DataTables. Paging is done
 * either by the data layer or in memory by GetDataByIndex over a full result the caller keeps and
 * passes back. Caller SQL is wrapped as a subquery to get row counts and column sums. AnalyseSQL
 * fills ":name" placeholders from a JSON array of id/value objects, turns conditions whose
 * placeholder has no value into 1=1, then drops "AND 1=1". It hides Oracle-style time masks behind
 * @{...} tokens during this pass so their colons are not read as placeholders. MakeSQLParamValue
 * builds one filter condition from a ColumnFilterParam by choosing an operator template, then
 * quoting or escaping the value according to its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Data;

using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using PaymentLib;
using System.Security.Cryptography.X509Certificates;

using System.Text.RegularExpressions;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BrireTo.Order.BLL
{
    //元数据定义相关的业务逻辑
    public class ControlerBLL : BaseBLL
    {
        /// <summary>
        /// Created once in the constructor; every query method in this class goes through this
        /// instance.
        /// </summary>
        protected BrireTo.Order.DAL.ControlerDAL baseDal;
        public ControlerBLL()
        {
            baseDal = new BrireTo.Order.DAL.ControlerDAL();
        }
      
     

        /// <summary>
        /// 通过SQL取出指定个数
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sql"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public DataTable ExecuteSqlToTable(int pageSize, int pageIndex, string sql, object arg)
        {
            // Only this method forwards a caller argument object; the Getdata overloads pass null.
            return baseDal.ExecuteSqlToTable(pageSize, pageIndex, sql, arg);
        }

        /// <summary>
        /// 通过SQL取出全部数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Getdata(string sql)
        {
            return baseDal.ExecuteTable(sql);
        }

        /// <summary>
        /// 通过SQL分页取出数据
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Getdata(int pageSize, int pageIndex, string sql)
        {
            // The data layer takes pageSize before pageIndex, the reverse of this method's
            // parameter order.
            return baseDal.ExecuteTable(pageSize, pageIndex, sql, null);
        }

        /// <summary>
        /// 解析出查询结果集有多少行
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetDataCount(string sql)
        {

            // The caller's SQL must be a complete SELECT, because it becomes a derived table
            // aliased A, e.g. "SELECT * FROM T" gives "SELECT COUNT(1) FROM (SELECT * FROM T) A".
            string sqlCount = "SELECT COUNT(1) FROM (" + sql + ") A";
            DataTable dt = baseDal.ExecuteTable(-1, -1, sqlCount, null);
            // A null table or an empty result is reported as "0" rather than as an error.
            if (dt != null && dt.Rows.Count != 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "0";
            }
        }
        /// <summary>
        /// 得到数据
        /// </summary>
        /// <param name="dsKey"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetData(string dsKey, object dt_dsKey, string sql, int pageIndex, int pageSize, bool isFromCache, ref DataTable orgdt)
        {
            // Without caching, paging is left to the data layer.
            if (!isFromCache)
            {
                return baseDal.ExecuteTable(pageSize, pageIndex, sql, null);
            }
            else
            {
                // A missing cache key also falls back to paging in the data layer, and orgdt is
                // left untouched.
                if (string.IsNullOrEmpty(dsKey))
                {
                    return baseDal.ExecuteTable(pageSize, pageIndex, sql, null);
                }
                DataTable dt = null;
                // With no cached table yet, the full unpaged result is loaded and handed back
                // through orgdt so the caller can store it under dsKey; later calls pass it in as
                // dt_dsKey.
                if (dt_dsKey == null)
                {
                    dt = baseDal.ExecuteTable(sql);
                    orgdt = dt;
                }
                else
                {
                    // If dt_dsKey is not a DataTable, dt becomes null, and GetDataByIndex then
                    // receives null.
                    dt = dt_dsKey as DataTable;
                }
                // Cached results are paged in memory, so a cached table is never re-queried here.
                return GetDataByIndex(dt, pageIndex, pageSize);
            }
        }


        /// <summary>
        /// 得到数据合计
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetSum(string sql, string column)
        {
            // The column name and SQL are inserted as text; the derived table gets no alias, e.g.
            // column AMT gives "select sum(AMT) from ( ... )".
            string tmpsql = "select sum(" + column + ") from ( " + sql + " )";
            DataTable data = baseDal.ExecuteTable(tmpsql);
            // Reads the single cell; a SUM over no rows yields DBNull, whose ToString is an empty
            // string.
            return data.Rows[0][0].ToString();
        }

        /// <summary>
        /// 数据合计
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public DataTable GetSums(string sql, string[] columns)
        {
            DataTable data = null;
            // A null or empty column list returns null without running any query.
            if (columns == null || columns.Length == 0)
            {
                return data;
            }
            string selectsql = "";
            for (int i = 0; i < columns.Length; i++)
            {
                // Each sum is aliased with its own column name, so the result columns keep the
                // source names, e.g. ["A","B"] gives "SUM(A) A,SUM(B) B,".
                selectsql += "SUM(" + columns[i] + ") " + columns[i] + ",";
            }
            // Drops the trailing comma left by the loop.
            selectsql = selectsql.Substring(0, selectsql.Length - 1);
            string tmpsql = "select " + selectsql + " from ( " + sql + " )";
            data = baseDal.ExecuteTable(tmpsql);
            return data;
        }

        /// <summary>
        /// 取出指定个数的记录
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="pIndex"></param>
        /// <param name="pSize"></param>
        /// <returns></returns>
        public static DataTable GetDataByIndex(DataTable dt, int pIndex, int pSize)
        {
            //如果pIndex=-1的话，表示取得所有的纪录
            if (pIndex < 0)
            {
                // Returns the same table instance, not a copy, so changes by the caller affect any
                // cached table.
                return dt;
            }
            // Clone copies only the schema, so the page table starts empty with matching columns.
            DataTable data = dt.Clone();
            //排除数组无效的超界问题
            int start = pIndex * pSize;
            // Pages are zero-based: pIndex 2 with pSize 10 over 25 rows gives start 20 and end 30,
            // clamped to 25, so rows 20 to 24 are copied.
            int end = (pIndex + 1) * pSize;
            int dataRowCount = dt.AsEnumerable().Count();
            // A page past the last row yields an empty table with the schema, not null.
            if (start >= dataRowCount)
            {
                return data;
            }
            if (end > dataRowCount)
            {
                end = dataRowCount;
            }
            DataRow dataNew = null;
            DataRow dataRow = null;
            for (int i = start; i <= end - 1; i++)
            {
                dataNew = data.NewRow();
                dataRow = dt.Rows[i];
                // Values are copied into a new row because a DataRow that belongs to one table
                // cannot be added to another.
                dataNew.ItemArray = dataRow.ItemArray;
                data.Rows.Add(dataNew);
            }
            return data;
        }

        /// <summary>
        /// SQL分析,参数替换
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public string AnalyseSQL(string sql, string pars)
        {
            string retSql = string.Empty;       //存储替换后的SQL
            bool isMatch = false;   //是否匹配JSON

            #region 格式化参数

            // pars must be a JSON array, since the cast to JArray fails for a JSON object.
            JArray jarr = (JArray)JsonConvert.DeserializeObject(pars);
            #endregion

            //SQL : :updateDate  = to_date('@{date_day}','yyyy-mm-dd')
            string pattern = ":[^ \\f\\n\\r\\t\\v:']+\\b";  //构造正则对象
            // {0} is filled with the placeholder plus \b. The pattern matches the token before the
            // operator, the operator, and the placeholder (optionally quoted and %-wrapped), or an
            // in(...) list, so the whole condition can be replaced; e.g. "T.ST = :st" becomes "
            // 1=1 ".
            string repstr_pattern = "\\S+\\s*(((=|>=|<=|like|in|exist|is|AND )\\s*(%?{0}%?|'%?{0}%?')|(to_date\\('?{0}'?,'yyyy-mm-dd\\s?\\S*'\\)))|(in\\s*\\({0}\\)))";
            // Padded with spaces so the replacement does not run into neighbouring tokens.
            string repstr_true = " 1=1 ";
            // Removes the "AND 1=1" pieces left behind; a leading "WHERE 1=1" stays, which keeps
            // the clause valid.
            string repstr_RemoveANDTrue = "AND\\s+1=1";

            // "@" in the SQL text stands for a single quote. This runs before SqlDateTimeReplace
            // so that the @{...} tokens it inserts survive until SqlDateTimeRecovery.
            sql = sql.Replace("@", "'");
            sql = SqlDateTimeReplace(sql);
            // Placeholders are found in sql, while all replacements build up in retSql, so earlier
            // replacements do not change which matches are visited.
            retSql = sql;

            // Matches text such as ":updateDate". Quotes, whitespace and colons end a match, and
            // time masks are already tokenised, so ":mi" inside "hh24:mi" is not picked up.
            MatchCollection mc = Regex.Matches(sql, pattern);   //查找字符串中的匹配项
            foreach (Match ma in mc)
            {
                isMatch = false;
                if (jarr != null && jarr.Count != 0)
                {
                    foreach (JToken jo in jarr)
                    {
                        JObject model = (JObject)jo;
                        //循环所有JSON条目

                        if (model["id"] != null && (":" + model["id"].ToString()).Equals(ma.Value))
                        {
                            Regex retReg = new Regex(string.Format(repstr_pattern, ma.Value + "\\b"), RegexOptions.IgnoreCase);
                            // Single quotes in the value are doubled. Then each comma-separated
                            // item wrapped in @...@ is quoted, e.g. "@a@,@b@" becomes "'a','b'"
                            // for IN lists.
                            string utfval = Regex.Replace(EscapeSqlValue(model["value"].ToString()), "(?<=^|,)@(.*?)@(?=,|$)", m => "'" + m.Groups[1].Value + "'");

                            //命中JSON
                            if (!string.IsNullOrEmpty(utfval))
                            {
                                // Every occurrence of the placeholder is replaced with the value
                                // as given. The MatchEvaluator keeps "$" in the value from being
                                // read as a substitution reference.
                                retSql = Regex.Replace(retSql, Regex.Escape(ma.Value) + "\\b", m => utfval);
                            }
                            else
                            {
                                // An empty value removes the whole condition instead of inserting
                                // an empty literal.
                                retSql = retReg.Replace(retSql, repstr_true);
                            }
                            isMatch = true;
                        }
                    }
                }
                // A placeholder with no JSON entry also has its condition turned into 1=1. A
                // placeholder that repeats is found again, but its first pass already replaced
                // every occurrence.
                if (!isMatch)
                {
                    Regex retReg = new Regex(string.Format(repstr_pattern, ma.Value + "\\b"), RegexOptions.IgnoreCase);
                    retSql = retReg.Replace(retSql, repstr_true);
                }
            }
            // Restores the time masks in upper case, with the whitespace after DD collapsed to one
            // space.
            retSql = SqlDateTimeRecovery(retSql);
            Regex rr = new Regex(repstr_RemoveANDTrue, RegexOptions.IgnoreCase);
            retSql = rr.Replace(retSql, "");
            return retSql;
        }

        /// <summary>
        /// 替换参数占位符
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private string SqlDateTimeReplace(string sql)
        {
            // Null or empty SQL is returned unchanged.
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            //1.时间替换，先长后短
            Dictionary<string, string> simple_dict = new Dictionary<string, string>();
            // Longer masks are listed first so that, e.g., "dd hh24:mi:ss" is replaced whole
            // before "hh24:mi" or "mi:ss" could match part of it.
            simple_dict.Add("dd\\s+hh24:mi:ss", "@{param_time_d_h_m_s_24}");
            simple_dict.Add("dd\\s+hh:mi:ss", "@{param_time_d_h_m_s_12}");
            simple_dict.Add("dd\\s+hh24:mi", "@{param_time_d_h_m_24}");
            simple_dict.Add("dd\\s+hh:mi", "@{param_time_d_h_m_12}");
            simple_dict.Add("hh24:mi:ss", "@{param_time_h_m_s_24}");
            simple_dict.Add("hh:mi:ss", "@{param_time_h_m_s_12}");
            simple_dict.Add("hh24:mi", "@{param_time_h_m_24}");
            simple_dict.Add("hh:mi", "@{param_time_h_m_12}");
            simple_dict.Add("mi:ss", "@{param_time_m_s_60}");
            //2. 进行替换
            foreach (KeyValuePair<string, string> kvp in simple_dict)
            {
                // Case-insensitive, so "HH24:MI:SS" is tokenised the same as "hh24:mi:ss".
                Regex rr = new Regex(kvp.Key, RegexOptions.IgnoreCase);
                sql = rr.Replace(sql, kvp.Value);
            }
            return sql;
        }

        /// <summary>
        /// 还原参数占位符
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private string SqlDateTimeRecovery(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            //1.时间替换，先长后短
            Dictionary<string, string> simple_dict = new Dictionary<string, string>();
            // Each token maps back to an upper-case mask; the original case and spacing are not
            // kept.
            simple_dict.Add("@{param_time_d_h_m_s_24}", "DD HH24:MI:SS");
            simple_dict.Add("@{param_time_d_h_m_s_12}", "DD HH:MI:SS");
            simple_dict.Add("@{param_time_d_h_m_24}", "DD HH24:MI");
            simple_dict.Add("@{param_time_d_h_m_12}", "DD HH:MI");
            simple_dict.Add("@{param_time_h_m_s_24}", "HH24:MI:SS");
            simple_dict.Add("@{param_time_h_m_s_12}", "HH:MI:SS");
            simple_dict.Add("@{param_time_h_m_24}", "HH24:MI");
            simple_dict.Add("@{param_time_h_m_12}", "HH:MI");
            simple_dict.Add("@{param_time_m_s_60}", "MI:SS");
            //2. 进行替换
            foreach (KeyValuePair<string, string> kvp in simple_dict)
            {
                Regex rr = new Regex(kvp.Key, RegexOptions.IgnoreCase);
                sql = rr.Replace(sql, kvp.Value);
            }
            return sql;
        }

        /// <summary>
        /// 根据设置的操作符得到条件格式串
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public string MakeFilterParamStr(ColumnFilterParam o)
        {
            string opStr = "";
            // In every template, {0} is the field and {1} is the value.
            switch (o.filter_optype)
            {
                case ColumnFilterParamOpType.等于:
                    opStr = "{0}={1}";
                    break;
                case ColumnFilterParamOpType.不等于:
                    opStr = "{0}<>{1}";
                    break;
                case ColumnFilterParamOpType.大于:
                    opStr = "{0}>{1}";
                    break;
                case ColumnFilterParamOpType.大于或等于:
                    opStr = "{0}>={1}";
                    break;
                case ColumnFilterParamOpType.小于:
                    opStr = "{0}<{1}";
                    break;
                case ColumnFilterParamOpType.小于或等于:
                    opStr = "{0}<={1}";
                    break;
                case ColumnFilterParamOpType.开头是:
                    // LIKE templates carry their own quotes, so MakeSQLParamValue detects them by
                    // "%" and does not add quotes again.
                    opStr = "{0} LIKE '{1}%'";
                    break;
                case ColumnFilterParamOpType.开头不是:
                    opStr = "{0} NOT LIKE '{1}%'";
                    break;
                case ColumnFilterParamOpType.结尾是:
                    opStr = "{0} LIKE '%{1}'";
                    break;
                case ColumnFilterParamOpType.结尾不是:
                    opStr = "{0} NOT LIKE '%{1}'";
                    break;
                case ColumnFilterParamOpType.包含:
                    opStr = "{0} IN ({1})";
                    break;
                case ColumnFilterParamOpType.包含于:
                    // Here the operands are swapped: the value is tested against a list given in
                    // the field slot.
                    opStr = "{1} IN ({0})";
                    break;
                case ColumnFilterParamOpType.不包含于:
                    opStr = "{1} NOT IN ({0})";
                    break;
                default:
                    // An unknown operator yields an always-true condition with no slots, so the
                    // field and value are ignored.
                    opStr = " 1=1";
                    break;
            }

            return opStr;
        }

        /// <summary>
        /// 通过设置的条件返回SQL字符串
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public string MakeSQLParamValue(ColumnFilterParam o)
        {
            string retStr = "";
            string opstr = "";  //用于替换条件
            switch (o.filter_type)
            {
                case ColumnFilterParamValueType.字符串:
                    //加上单引号
                    opstr = MakeFilterParamStr(o);
                    // For a % template, the value is only escaped, e.g. field NAME with 开头是 and
                    // O'B gives "NAME LIKE 'O''B%'".
                    if (opstr.Contains("%"))
                    {
                        retStr = string.Format(MakeFilterParamStr(o), o.filter_field, EscapeSqlValue(o.filter_value));
                    }
                    else
                    {
                        // Other string comparisons get a quoted value, e.g. 等于 with abc gives
                        // "NAME='abc'".
                        retStr = string.Format(opstr, o.filter_field, "'" + EscapeSqlValue(o.filter_value) + "'");
                    }
                    break;
                case ColumnFilterParamValueType.数字:
                    //不加单引号
                    opstr = MakeFilterParamStr(o);
                    if (opstr.Contains("%"))
                    {
                        retStr = string.Format(opstr, o.filter_field, EscapeSqlValue(o.filter_value));
                    }
                    else
                    {
                        // A numeric value or a numeric comma list such as "1, 2" is inserted bare;
                        // anything else is quoted as a string.
                        retStr = string.Format(opstr, o.filter_field, FormatNumericValue(o.filter_value));
                    }
                    break;
                case ColumnFilterParamValueType.日期:
                    //将参数转为TO_DATE('{0}','yyyy-mm-dd')
                    retStr = string.Format(MakeFilterParamStr(o), o.filter_field, "to_date('" + EscapeSqlValue(o.filter_value) + "','yyyy-MM-dd')");
                    break;
                default:
                    //后面的参数加单引号
                    retStr = string.Format(MakeFilterParamStr(o), o.filter_field, "'" + EscapeSqlValue(o.filter_value) + "'");
                    break;
            }
            return retStr;
        }

        /// <summary>
        /// 转义字符串值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Null passes through; string.Format then renders it as empty text.
            if (value == null)
            {
                return value;
            }
            // Doubling a single quote is the SQL way to write it inside a quoted literal.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 数字值(可为逗号分隔的列表)原样输出,否则按字符串加引号转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string FormatNumericValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            // Each comma-separated part is trimmed and parsed with invariant culture, allowing
            // sign, decimal point and exponent but not thousands separators.
            foreach (string part in value.Split(','))
            {
                decimal d;
                if (!decimal.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    // One non-numeric part quotes the whole original string, e.g. "1,abc" gives
                    // "'1,abc'", and an empty string gives "''".
                    return "'" + EscapeSqlValue(value) + "'";
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Plain holder read by MakeSQLParamValue. filter_field goes into the SQL as given,
    /// filter_value is escaped or quoted according to filter_type, and filter_caption is not read
    /// here.
    /// </summary>
    public class ColumnFilterParam
    {
        //字段名
        public string filter_field;
        //中文说明
        public string filter_caption;
        //操作符
        public ColumnFilterParamOpType filter_optype;
        //字段类型
        public ColumnFilterParamValueType filter_type;
        //字段值
        public string filter_value;
    }
}
