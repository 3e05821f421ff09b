/*
 * Builds one table of pending work items from b2c_message. Each message row with SQL text supplies
 * a query, which is run, optionally limited to one person's departments. Its result rows are
 * tagged with that message's caption, menu id and URL, and all results are merged into one table.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Linq;

namespace BrireTo.Order.DAL
{
    public class DCLRWDAL:BaseDAL
    {
        public DataTable get_dcl(string personid)
        {            
                string sql = "";
                
                // Messages are read in descending INX order, so merged rows come grouped by
                // message in that order.
                sql = "select * From b2c_message order by inx desc";
                DataTable dt = _dataProvider.ExecuteTable(sql);
                if (dt == null || dt.Rows.Count <= 0)
                {
                    // Null means no messages exist. When messages exist but none of their queries
                    // returns rows, the result is an empty table with no columns instead.
                    return null;
                }
                DataTable dtNew;
                DataTable dtIssue = new DataTable();
                foreach (DataRow r in dt.Rows)
                {
                    if (!string.IsNullOrEmpty(r["SQL"].ToString()))
                    {
                        sql = r["SQL"].ToString();
                        // A personid that is null, empty or "0" skips the department filter. The
                        // appended clause starts with 'and', so each stored query must already
                        // have a WHERE clause and a table aliased B that has a DEPTID column.
                        if (!string.IsNullOrEmpty(personid) && personid != "0")
                        {
                            sql += " and exists(select 1 FROM BM C,B2C_CZYBMQX Q,BM F where C.DEPTID=Q.DEPTID and F.BMDM like C.BMDM||'%' and B.DEPTID=F.DEPTID and Q.RYID=" + SqlValue(personid) + ")";
                        }
                        dtNew = _dataProvider.ExecuteTable(sql);
                        dtNew.Columns.Add("CAPTION");
                        dtNew.Columns.Add("MSGID");
                        dtNew.Columns.Add("URL");
                        foreach (DataRow dr in dtNew.Rows)
                        {
                            // CAPTION is the message NAME and MESSAGE joined by a tab character.
                            dr["CAPTION"] = r["NAME"].ToString() + "\t" + r["MESSAGE"].ToString();
                            dr["MSGID"] = r["MENU_ID"].ToString();
                            dr["URL"] = r["URL"].ToString();
                        }
                        if (dtNew != null && dtNew.Rows.Count > 0)
                        {
                            dtIssue.Merge(dtNew);
                        }
                    }
                }
                return dtIssue;         
        }
    }
}
