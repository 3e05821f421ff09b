/*
 * Builds and runs one SQL query that lists the code and name columns (and the id column when
 * given) of any table. It can narrow the rows to one level's code length, a LIKE pattern and, when
 * authorization is on, the allowed codes, and it sorts the result by code.
 */
using System.Collections.Generic;
using System.Data;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Rows of a levelled code table for the drop-down menus.
    /// </summary>
    public class DropDownMenuDAL : BaseDAL
    {
        public DropDownMenuDAL(string sxbj)
        {
            SXBJ = sxbj;
        }

        /// <summary>
        /// 查询下拉菜单所需数据表: level 从0起, 层级规则如 "22222" 时第 level 级的编码长度是前 level+1 段之和;
        /// likestr 是编码的 like 条件(上级编码加下划线); 启用授权时只取 authorizeCode (逗号分隔的编码) 之内的行。
        /// </summary>
        public DataTable Get_DDM_DT(string level, string levelrule, string name, string code, string id, string tablename, string likestr, bool isAuthorizeUse, string authorizeCode, string userid)
        {
            int lv, len = 0;
            if (int.TryParse(level, out lv) && !string.IsNullOrEmpty(levelrule))
            {
                // Example: levelrule "22222" with level "1" gives len 2+2=4. Rule digits past the
                // rule's end are ignored, and an unparsable level leaves len 0, which drops the
                // length filter.
                for (int i = 0; i <= lv && i < levelrule.Length; i++) len += levelrule[i] - '0';
            }
            var args = new Dictionary<string, object>();
            string sql = "select " + (string.IsNullOrEmpty(id) ? "" : id + ",") + code + "," + name + " from " + tablename + " where 1=1";
            if (len > 0) sql += " and length(" + code + ")=" + len;
            if (!string.IsNullOrEmpty(likestr))
            {
                sql += " and " + code + " like :LIKESTR";
                args["LIKESTR"] = likestr;
            }
            if (isAuthorizeUse)
            {
                string where = "";
                foreach (string right in (authorizeCode ?? "").Replace(" ", "").Split(','))
                {
                    if (right == "") continue;
                    string key = "A" + args.Count;
                    // Each key is "A" plus the current argument count, so names stay unique even
                    // after LIKESTR. With len 0 an allowed code becomes a prefix pattern;
                    // otherwise it is cut or padded with '_' to len, so "01" with len 4 becomes
                    // "01__".
                    args[key] = len <= 0 ? right + "%" : (right.Length >= len ? right.Substring(0, len) : right.PadRight(len, '_'));
                    where += (where == "" ? "" : " or ") + code + " like :" + key;
                }
                // When no allowed code is left, the query adds "1=0" and returns no rows instead
                // of all of them.
                sql += where == "" ? " and 1=0" : " and (" + where + ")";
            }
            return _dataProvider.ExecuteTable(sql + " order by " + code, args);
        }
    }
}
