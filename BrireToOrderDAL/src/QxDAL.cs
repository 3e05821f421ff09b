/*
 * Answers whether a person may use a menu entry by parsing both ids as numbers, then looking for
 * the menu id among the person's own grants and the grants of every group the person belongs to.
 */
using System.Linq;
using DataProvider;
using System.Data;
namespace BrireTo.Order.DAL
{
    public class QxDAL : BaseDAL
    {
        public bool HasMenuQX(string menuid,string personid)
        {
            if (string.IsNullOrEmpty(menuid) || string.IsNullOrEmpty(personid))
            {
                return false;
            }
            else {
                long menuNumber;
                long personNumber;
                // Ids that are not numeric, or fall outside the long range, count as no permission
                // and never reach the query.
                if (!long.TryParse(menuid, out menuNumber) || !long.TryParse(personid, out personNumber))
                {
                    return false;
                }
                string s = "select MSG_ID   from XTCZY_QX  where PERSON_ID=" + personNumber + " and MSG_ID=" + menuNumber 
                    + "  union select X.MSG_ID  from CZYGROUP_QX X,XTCZYGRP G  where G.PERSON_ID=" + personNumber + "    and X.ID=G.GROUPID and MSG_ID=" + menuNumber;
                DataTable dt = _dataProvider.ExecuteTable(s);
                if (dt == null)
                {
                    return false;
                }
                else
                {
                    // The union returns rows only if either grant source holds the menu id.
                    return dt.Rows.Count>0;
                }
            }
        }
     }
}
