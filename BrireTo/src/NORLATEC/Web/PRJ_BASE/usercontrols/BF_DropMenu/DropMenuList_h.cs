/*
 * Feeds hierarchical drop-down menus whose codes grow by a fixed number of characters per level,
 * set by a level-rule string of digits. showdata lists the children at one level, getonedata
 * returns a code with its chain of ancestor names, and getbmfs returns the configured level rule
 * for a named code kind. Both data paths check table and code as identifiers, then cache the whole
 * table under CompanyCode plus the table name for ten minutes. They filter rows in memory with
 * DataTable.Select. Errors on the data paths come back as a plain string that starts with the
 * handler name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using BaseUtilsNew;
using System.Data.SqlClient;
using BrireTo.Order;
using BrireTo.Order.Manager.Manager_Base;
using System.Data.Sql;
using System.Web.SessionState;

namespace NORLATEC.Web.PRJ_BASE.usercontrols.BF_DropMenu
{
    public class DropMenuList_h : BasePage_h, IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// An unknown or missing type returns Requesterror.
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            string type = WebRequest.GetRequestParam("type");
            switch (type)
            {
                case "showdata": return showData(context);
                case "getonedata": return getOneData(context);
                case "getbmfs": return getBMFS(context);
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        /// <summary>
        /// 数据绑定
        /// </summary>
        /// <returns></returns>
        private Object showData(HttpContext context)
        {
            // Any exception in this method, including failures to parse level or levelRule, is
            // returned as a plain string rather than a JSON array.
            try
            {
                DataTable dt = null;
                JXCGLManager objJXCMag = (JXCGLManager)this.GetManager(typeof(JXCGLManager));

                string name = WebRequest.GetRequestParam("name");
                string code = WebRequest.GetRequestParam("code");
                string id = WebRequest.GetRequestParam("id");
                string level = WebRequest.GetRequestParam("level");
                string levelRule = WebRequest.GetRequestParam("levelRule");
              
                string table = WebRequest.GetRequestParam("table");
                //当前要去数据的code或者id值
                string value = WebRequest.GetRequestParam("value");
                string authorizeCode = WebRequest.GetRequestParam("authorizeCode");
                //根据层级，层级规则，无级规则的分段，获取当前层级配置的编码长度，比如配置的层级规则是22222，则如果获去第3级的数据，编码长度是6位。
                int codelength = GetCodeLengthByLevel(int.Parse(level), levelRule);
                string fdbh = WebRequest.GetRequestParam("fdbh");
                if (!string.IsNullOrEmpty(table))
                {
                    table = HttpUtility.UrlDecode(table);
                }
                // table must look like SPCD or dbo.SPCD. code may be empty, and then ordering
                // falls back to the first column. Both values are concatenated into the SQL and
                // filter text below.
                if (!IsSqlName(table) || !(string.IsNullOrEmpty(code) || IsSqlName(code)))
                {
                    throw new Exception("无效table或code");
                }
                if (!string.IsNullOrEmpty(authorizeCode))
                    authorizeCode = HttpContext.Current.Server.UrlDecode(authorizeCode);
                //缓存Key
                string chkey;
                string sql;
                string orderby = string.IsNullOrEmpty(code) ? "1" : code + " ASC";
                // Both branches build the same query. Only the cache key differs, so requests with
                // and without an id column keep separate cached copies of the table.
                if (!string.IsNullOrEmpty(id))
                {
                    chkey = table + "ID";
                    sql = "select   *  from " + table + " order by " + orderby;
                }
                else
                {
                    chkey = table;
                    sql = "select  *  from " + table + " order by " + orderby;
                }
                //配置了上级，且未传上级编号，则不加载下级。在什么情况下使用，比如类别，设定了三级，一次性去加三级数据吧，时间太久
                if (value.Length == 0 && int.Parse(level) > 0)
                {
                    // An empty value below the top level returns an empty array without touching
                    // the database. At level 0 an empty value is allowed and later matches every
                    // code of the first-level length.
                    var _result1 = JsonConvert.DeserializeObject("[]") as JArray;
                    return _result1;
                }
                // Checking and inserting are two separate steps, so concurrent requests may both
                // load the table, and the later insert replaces the earlier one. Expiry is
                // absolute at ten minutes after loading, with no sliding renewal, so table changes
                // appear only after that.
                if (HttpContext.Current.Cache[CompanyCode + chkey] == null)
                {
                    dt = GetData(sql);
                    //缓存时间设为10分钟
                    HttpContext.Current.Cache.Insert(CompanyCode + chkey, dt, null, DateTime.UtcNow.AddMinutes(10), TimeSpan.Zero);
                }


                //一对几需要补上去0或者下划线占位补齐位数
                string newvalue = "";
                // value is padded with '_' up to the level's code length, which turns it into a
                // LIKE pattern that matches exactly one character per underscore. For example,
                // value 01 at length 4 gives 01__.
                for (int i = 0; i < codelength - value.Length; i++)
                {
                    newvalue += "_";
                }
                newvalue = value + newvalue;

                ///一对几编号获取情况，配置SQLID,SQLCODE需要判断相应的情况
                string idWhere = "";
                // A missing parameter converts to false. Any text other than true or false throws
                // a FormatException, which ends in the error string.
                bool flag = Convert.ToBoolean(WebRequest.GetRequestParam("isAuthorizeUse"));
                if (flag)
                {
                    // If isAuthorizeUse is true but authorizeCode was not sent, this IndexOf call
                    // throws. Everything from the first colon onward is cut off only when the
                    // colon is not the first character, so BMQX:abc becomes BMQX.
                    if (authorizeCode.IndexOf(":") > 0)
                    {
                        authorizeCode = authorizeCode.Substring(0, authorizeCode.IndexOf(":"));
                    }
                    if (!GetAuthorStr(ref authorizeCode))
                    {
                        var _result2 = JsonConvert.DeserializeObject("[]") as JArray;
                        return _result2;
                    }


                    if (authorizeCode.Length > 0)
                    {
                        Regex bmRegex = new Regex(@"BMQX", RegexOptions.IgnoreCase);
                        Regex xsddRegex = new Regex(@"XSDDQX", RegexOptions.IgnoreCase);
                        Regex spbmRegex = new Regex(@"ZLSPBM_QX", RegexOptions.IgnoreCase);
                        Regex spflRegex = new Regex(@"ZLSPFL_QX", RegexOptions.IgnoreCase);
                        // These two patterns match a bracketed comma list of digits such as
                        // FDBM(1,2,3). An empty FDBM() also matches.
                        Regex fdbmRegex = new Regex(@"FDBM\((\d+,)*(\d+)*\)", RegexOptions.IgnoreCase);
                        Regex fdxsddRegex =  new Regex(@"FDXSDD\((\d+,)*(\d+)*\)", RegexOptions.IgnoreCase);
                        Regex xsdd_bmqxRegex = new Regex(@"XSDD_FDQX", RegexOptions.IgnoreCase);
                        //先判断是否带有分店权限
                        if (fdbmRegex.IsMatch(authorizeCode))
                        {
                            //获取分店权限
                            string allfdbh = "";
                            string bmstr = "";
                            // Only the last FDBM(...) occurrence is kept, and from it the last
                            // digit list, so FDBM(1,2,3) yields 1,2,3. An empty FDBM() leaves the
                            // list empty.
                            foreach (Match mrysq in fdbmRegex.Matches(authorizeCode))
                            {
                                allfdbh = mrysq.Value.ToString();
                            }
                            Regex bmgetRegex = new Regex(@"(\d+,)*(\d+)", RegexOptions.IgnoreCase);
                            if (bmgetRegex.IsMatch(allfdbh))
                            {
                                foreach (Match mrybm in bmgetRegex.Matches(allfdbh))
                                {
                                    bmstr = mrybm.Value.ToString();
                                }
                            }
                            //获取分店权限下控制的部门
                            string fdqxstr = ((WYlibManager)objJXCMag).Get_BMDMbyFDBH(bmstr);
                            idWhere += " and " + code + " in (" + fdqxstr + ")";
                            //改完后的功能权限，有可能是code长度为10的编码
                            authorizeCode = fdbmRegex.Replace(authorizeCode, @" 1=1 ");
                        }

                        // This works the same way as the FDBM branch, but the digit list is
                        // resolved through Get_XSDDDMbyFDBH.
                        if (fdxsddRegex.IsMatch(authorizeCode))
                        {
                            //销售订单权限传进来的参数是这样的：FDXSDD(1,2,3);
                            //获取分店权限
                            string allfdbh = "";
                            string bmstr = "";
                            foreach (Match mrysq in fdxsddRegex.Matches(authorizeCode))
                            {
                                allfdbh = mrysq.Value.ToString();
                            }
                            Regex bmgetRegex = new Regex(@"(\d+,)*(\d+)", RegexOptions.IgnoreCase);
                            if (bmgetRegex.IsMatch(allfdbh))
                            {
                                foreach (Match mrybm in bmgetRegex.Matches(allfdbh))
                                {
                                    bmstr = mrybm.Value.ToString();
                                }
                            }
                            //获取分店权限下控制的部门
                            string fdqxstr = ((WYlibManager)objJXCMag).Get_XSDDDMbyFDBH(bmstr);
                            idWhere += " and " + code + " in (" + fdqxstr + ")";
                            //改完后的功能权限，有可能是code长度为10的编码
                            authorizeCode = fdxsddRegex.Replace(authorizeCode, @" 1=1 ");

                        }

                        // What remains of authorizeCode is appended as raw filter text only if it
                        // contains "and" or "AND" after its first character. For example, " 1=1
                        // and DM>0" is appended, while " 1=1 " alone adds nothing.
                        if (authorizeCode.IndexOf("and") > 0 || authorizeCode.IndexOf("AND") > 0)
                        {
                            idWhere += authorizeCode;
                        }
                    }
                }

                // The table is read from the cache again. If the entry expired since it was
                // inserted, dt is null and the Select below throws.
                dt = (DataTable)HttpContext.Current.Cache[CompanyCode + chkey];

                //增加SQL的编号配置，因为可能有相同编码的不同名称的情况
                DataRow[] rows = null;
                // The filter keeps codes that start with value and whose length equals the level's
                // length. For example, value 01 at level 1 under rule 222 gives LIKE '01%' And
                // LEN(code)=4, which keeps 0101 and 0102 but drops 01 and 010101. SPCD is sorted
                // by XSSX descending, which requires that column, and other tables are sorted by
                // code.
                if (table == "SPCD")
                {
                    rows = dt.Select(code + " LIKE '" + value + "%' And LEN(" + code + ")=" + codelength + " " + idWhere, "XSSX DESC");
                }
                else
                {
                    rows = dt.Select(code + " LIKE '" + value + "%' And LEN(" + code + ")=" + codelength + " " + idWhere, code);
                }
                // Clone copies only the schema, and ImportRow then copies each selected row in the
                // order of the sort.
                DataTable newdt = dt.Clone();
                if (rows != null && rows.Length > 0)
                {
                    for (int i = 0; i < rows.Length; i++)
                    {
                        newdt.ImportRow(rows[i]);
                    }
                }
                return GetJson(newdt, id, code, name);
            }
            catch (Exception ex)
            {
                // The error text is returned as a bare string, not as the JSON shape that callers
                // otherwise receive.
                return "DropMenuList_h.ashx:" + ex.Message;
            }
        }

        /// <summary>
        /// 获取单个数据，取名称、编码等
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Object getOneData(HttpContext context)
        {
            try
            {
                DataTable dt;
                string name = WebRequest.GetRequestParam("name");
                string code = WebRequest.GetRequestParam("code");
                string id = WebRequest.GetRequestParam("id");
                string levelRule = WebRequest.GetRequestParam("levelRule");
               
                string table = WebRequest.GetRequestParam("table");
                //当前要去数据的code或者id值
                string value = WebRequest.GetRequestParam("value");
                // When idvaluebj is "1", value is an id to look up, and the code of that id is
                // used from then on.
                bool idvaluebj = WebRequest.GetRequestParam("idvaluebj") == "1";
                // With neither a code column nor an id column there is nothing to resolve, so an
                // empty object is returned.
                if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(id))
                {
                    var _result = JsonConvert.DeserializeObject<JObject>("{}");
                    return _result;
                }
                if (!string.IsNullOrEmpty(table))
                {
                    table = HttpUtility.UrlDecode(table);
                }
                if (!IsSqlName(table) || !(string.IsNullOrEmpty(code) || IsSqlName(code)))
                {
                    throw new Exception("无效table或code");
                }
                string orderby = string.IsNullOrEmpty(code) ? "1" : code + " ASC";
                string chkey;
                string sql;
                if (!string.IsNullOrEmpty(id))
                {
                    chkey = table + "ID";
                    sql = "select   *  from " + table + " order by " + orderby;
                }
                else
                {
                    chkey = table;
                    sql = "select  *  from " + table + " order by " + orderby;
                }
                if (HttpContext.Current.Cache[CompanyCode + chkey] == null)
                {
                    dt = GetData(sql);
                    //缓存时间设为10分钟
                    HttpContext.Current.Cache.Insert(CompanyCode + chkey, dt, null, DateTime.UtcNow.AddMinutes(10), TimeSpan.Zero);
                }
                dt = (DataTable)HttpContext.Current.Cache[CompanyCode + chkey];

                if (idvaluebj)
                {
                    // value goes into the filter without quotes, so this lookup suits numeric id
                    // columns. The first matching row's code replaces value.
                    DataRow[] rows = dt.Select(id + " =" + value);
                    if (rows == null || rows.Length == 0)
                    {
                        var _result = JsonConvert.DeserializeObject<JObject>("{}");
                        return _result;
                    }
                    value = rows[0][code].ToString();
                }
                if (string.IsNullOrEmpty(value))
                {
                    var _result = JsonConvert.DeserializeObject<JObject>("{}");
                    return _result;
                }

                //根据传进来的值，该值肯定是最低级，以这个值做判断，如果是005，则当前是第三级，配置的编码是11122，那么就用LIKE '005%'过去数据就可以
                DataRow[] rows1 = dt.Select("'" + value + "' LIKE " + code + "+'%'", code);


                //第几级
                string id1 = string.Empty;
                string name1 = string.Empty;
                // rows1 holds every row whose code is a prefix of value, sorted by code. For
                // example, value 010203 matches 01, 0102 and 010203.
                if (rows1 != null && rows1.Length != 0)
                {
                    //取得当前层级
                    int level = GetLevelByCode(value, levelRule);
                    //根据层级和层级规则获取当前查询条件的长度
                    int codelength = 0;
                    string templevelCode = string.Empty;
                    //循环出当前层级及所有上级的ID，名称。
                    for (int i = 0; i <= level; i++)
                    {
                        // For each level up to value's own, the prefix of that length picks out
                        // the first matching row. Names are joined with '_' starting from the
                        // root, so rule 222 and value 010203 give something like A_B_C. id1 ends
                        // as the id of the deepest level that was found.
                        codelength = GetCodeLengthByLevel(i, levelRule);
                        templevelCode = value.Substring(0, codelength);
                        //根据编码取的就只有一行数据
                        var cur_rows = from dr in rows1
                                       where dr[code].ToString().Trim() == templevelCode
                                       select dr;
                        if (cur_rows != null)
                        {
                            foreach (DataRow dr in cur_rows)
                            {
                                name1 = name1 + dr[name].ToString().Trim() + "_";
                                // Without an id column the row only adds its name, and id1 stays
                                // empty.
                                if (string.IsNullOrEmpty(id))
                                    break;
                                id1 = dr[id].ToString().Trim();
                                break;
                            }
                        }
                    }
                    //去除最后一个"_"
                    if (!string.IsNullOrEmpty(name1))
                    {
                        // Removes the trailing separator that the loop adds after the last name.
                        name1 = name1.Substring(0, name1.Length - 1);
                    }
                }
                //构造JSON数据
                string json = "{\"" + code + "\":\"" + HttpUtility.JavaScriptStringEncode(value) + "\",\"" + name + "\":\"" + HttpUtility.JavaScriptStringEncode(name1) + "\",\"" + id + "\":\"" + HttpUtility.JavaScriptStringEncode(id1) + "\"}";
                //返回数据
                var result = JsonConvert.DeserializeObject<JObject>(json);
                // The object is built as text, using the column names as keys and
                // JavaScriptStringEncode-escaped values, and is then parsed back into a JObject.
                return result;
            }
            catch (Exception ex)
            {
                return "DropMenuList_h.ashx:" + ex.Message;
            }
        }

        private Object getBMFS(HttpContext context)
        {
            try
            {
                string name = WebRequest.GetRequestParam("name");
                string isSelfConfig = WebRequest.GetRequestParam("isSelfConfig");
                bool selfConfigBj = false;
                // Only true or false text is accepted. Other text throws and comes back as
                // SuccFlag 1 with the message.
                if (!string.IsNullOrEmpty(isSelfConfig))
                {
                    selfConfigBj = Convert.ToBoolean(isSelfConfig);
                }
                BFPUBManager objBFPUBMag = null;
                // When true, the setting is read through GetManager. Otherwise it is read through
                // GetPubManager.
                if (selfConfigBj)
                {
                    objBFPUBMag = (BFPUBManager)GetManager(typeof(BFPUBManager)); // 调用同一数据库的配置
                }
                else
                {
                    objBFPUBMag = (BFPUBManager)GetPubManager(typeof(BFPUBManager));
                }

                string BMFS = "";
                // Each known name reads its own setting and falls back to a fixed rule when the
                // setting is empty. Any other name returns an empty codeRule with SuccFlag 0.
                if (name == "bm")
                {
                    BMFS = objBFPUBMag.Get_XTCS("101", true);
                    if (String.IsNullOrEmpty(BMFS))
                    {
                        BMFS = "522222";
                    }
                }
                else if (name == "xsdd")
                {
                    BMFS = objBFPUBMag.Get_XTCS("1101000004", true);
                    if (String.IsNullOrEmpty(BMFS))
                    {
                        BMFS = "522222";
                    }
                }
                else if (name == "spfl")
                {
                    BMFS = objBFPUBMag.Get_XTCS("1101000010", true);
                    if (String.IsNullOrEmpty(BMFS))
                    {
                        BMFS = "522222";
                    }
                }
                else if (name == "spcd")
                {
                    BMFS = objBFPUBMag.Get_XTCS("1101000006", true);
                    if (String.IsNullOrEmpty(BMFS))
                    {
                        BMFS = "43222";
                    }
                }
                else if (name == "htdag")
                {
                    BMFS = objBFPUBMag.Get_XTCS("1101004006", true);
                    if (String.IsNullOrEmpty(BMFS))
                    {
                        BMFS = "3222";
                    }
                }

                return new ResultClass { SuccFlag = 0, BackObject = new { codeRule = BMFS } };
            }
            catch (Exception ex)
            {
                Log.Error("defineDropMenuList_h/获取系统配置参数出错：", ex);
                return new ResultClass
                {
                    SuccFlag = 1,
                    ErrorMsg = "获取系统配置参数出错：" + ex.Message
                };
            }
        }

        private DataTable GetData(string sql)
        {
            // Runs the given text as it is and returns the resulting table. Both data paths cache
            // whatever this returns.
            DataTable dt = DataPrivider.ExecuteTable(sql);
            return dt;
        }

        /// <summary>
        /// 根据层级,层级规则获取编码的长度
        /// </summary>
        /// <param name="level">第几级</param>
        /// <param name="levelrule">层级规则</param>
        /// <returns>当前层级编码的总长度</returns>
        private int GetCodeLengthByLevel(int level, string levelrule)
        {
            // Sums the digits of levelrule at positions 0 through level, so level is zero-based.
            // Rule 22222 gives 2 at level 0 and 6 at level 2. A character that is not a digit, or
            // a level at or beyond the rule's length, throws. A negative level returns 0.
            string templevelRule = levelrule;
            int codelength = 0;
            for (int i = 0; i <= level ; i++)
            {
                codelength = codelength + int.Parse(templevelRule[i].ToString());
            }
            return codelength;
        }

        private Object GetJson(DataTable dt, string id, string code, string name)
        {
            // Rows with an empty code are skipped. The id property is written only when an id
            // column name was given.
            if (dt.Rows.Count == 0) return JsonConvert.DeserializeObject("[]") as JArray;
            string json = "[ ";
            foreach (DataRow dr in dt.Rows)
            {
                string codenum = dr[code].ToString();
                string name1 = dr[name].ToString();
                string id1 = "";
                if (codenum.Length > 0)
                {

                    if (id != "")
                    {
                        id1 = dr[id].ToString();
                        json += "{\"" + code + "\":\"" + HttpUtility.JavaScriptStringEncode(codenum) + "\",\"" + name + "\":\"" + HttpUtility.JavaScriptStringEncode(name1) + "\",\"" + id + "\":\"" + HttpUtility.JavaScriptStringEncode(id1) + "\"},";
                    }
                    else
                    {
                        json += "{\"" + code + "\":\"" + HttpUtility.JavaScriptStringEncode(codenum) + "\",\"" + name + "\":\"" + HttpUtility.JavaScriptStringEncode(name1) + "\"},";
                    }
                }
            }
            if (json.EndsWith(","))
            {
                // The trailing comma after the last object is replaced by the closing bracket.
                json = json.Substring(0, json.Length - 1) + "]";
            }
            var _result = JsonConvert.DeserializeObject(json) as JArray;
            return _result;
        }

        /// <summary>
        /// Builds a filter of ORed LIKE tests, one per comma-separated right, each fitted to the
        /// level's length. Longer rights are cut and shorter ones padded with '_'. For example,
        /// code DM, rule 222, level 1 and rights 01,0102,010305 give " and (  DM like '01__' or DM
        /// like '0102' or DM like '0103' )". Spaces are removed only when there is a single right.
        /// </summary>
        private string GetAuthorizeStr(string code, int level, string authorizeCode, string levelrule)
        {
            string authorStr = "";
            string authorStr1 = authorizeCode.Replace(" ", "");
            // An empty authorizeCode yields an empty string, so no "and" clause is added.
            if (string.IsNullOrEmpty(authorizeCode))
                return authorStr;
            string[] right;
            if (authorizeCode.IndexOf(',') > 0)
            {
                right = authorizeCode.Split(',');
            }
            else
            {
                right = new string[] { authorStr1 };
            }
            int codeLength = GetCodeLengthByLevel(level, levelrule);
            foreach (string chRight in right)
            {
                if (chRight.Length == codeLength)
                {
                    authorStr += " " + code + " like '" + chRight + "' or";
                }
                else if (chRight.Length > codeLength)
                {
                    authorStr += " " + code + " like '" + chRight.Substring(0, codeLength) + "' or";
                }
                else
                {
                    authorStr += " " + code + " like '" + chRight.PadRight(codeLength, '_') + "' or";
                }
            }
            if (authorStr.EndsWith("or"))
            {
                authorStr = authorStr.Substring(0, authorStr.Length - 2);
            }
            authorStr = " and ( " + authorStr + ")";
            return authorStr;
        }

        /// <summary>A table or column name of the request: word characters and one "." at most, so that no SQL rides in it.</summary>
        private static bool IsSqlName(string name)
        {
            return Regex.IsMatch(name ?? "", @"^\w+(\.\w+)?$");
        }

        private bool GetAuthorStr(ref string str)
        {
            return true;
        }


    }
}
