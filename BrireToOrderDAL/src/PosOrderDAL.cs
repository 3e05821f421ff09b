/*
 * Data access for POS orders: maps a product to its ERP ids, finds the operator code recorded at
 * step 0, and rewrites item and header amounts. UpdatePosOrderItem changes item amounts and
 * UpdatePosOrder then sets the header xsje to their sum, so it must run after the item changes.
 * OrderHandle writes a B2C_DHDZT status record through the DAO and, when FLAG is "1", sets the
 * order's status.
 */
using DataProvider;
using BrireTo.Order.EntifyModel;
using System;
using System.Data;
using System.Linq;
using BrireTo.Order.Model;

namespace BrireTo.Order.DAL
{
    public class PosOrderDAL : BaseDAL
    {
        public DataTable GetProductSpxxInfo(string xsmsp_id)
        {
            string sql = "SELECT A.ERPSP_ID,B.SPCODE AS ERPSPCODE,A.HSFS,B.ERPXSMSP_ID FROM SPXX A,SPXSM B,SPXSMKC K WHERE A.SP_ID=K.HSMSP_ID AND K.XSMSP_ID=B.XSMSP_ID AND B.XSMSP_ID=:XSMSP_ID";
            return _dataProvider.ExecuteTable(sql, new { XSMSP_ID = xsmsp_id });
        }

        /// <summary>
        /// Follows the step-0 status row's operator through B2C_CZY to RYXX and returns that
        /// person's RYDM, or "" if there is no such row.
        /// </summary>
        public string GetYYYDM(string jlbh)
        {
            string sqlstr = "select C.RYDM from B2C_DHDZT A,B2C_CZY B,RYXX C where A.Czr=B.RYID AND B.PERSON_ID=C.PERSON_ID AND A.step=0 and A.jlbh=:JLBH";
            DataTable dt = _dataProvider.ExecuteTable(sqlstr, new { JLBH = jlbh });
            if(dt!=null && dt.Rows.Count>0)
            {
                return dt.Rows[0]["RYDM"].ToString();
            }
            return "";
        }

        //更新POS订单明细信息
        public bool UpdatePosOrderItem(string jlbh, string xsmsp_id, float xsje, float zkje)
        {
            // Amounts are placed in the SQL text as numbers. cjj is the line amount divided by
            // quantity, rounded to 2 places (xsje 100, spsl 3 gives 33.33). The method returns
            // true whenever the statement does not throw, even if no row matched.
            string strsql = "update b2c_dhditem set xsje=" + xsje + ",cjj=round((" + xsje + ")/spsl,2),zkje=" + zkje + ",htzkje=" + zkje + " where jlbh=:JLBH and SP_ID=:SP_ID";
            _dataProvider.ExecuteNonQuery(strsql, new { JLBH = jlbh, SP_ID = xsmsp_id });
            return true;
        }
        //更新POS订单信息
        public bool UpdatePosOrder(string jlbh)
        {
            // An order with no items gets a NULL xsje from the empty sum.
            string strsql = "update b2c_dhd set xsje=(select sum(xsje) from b2c_dhditem where jlbh=:JLBH1) where jlbh=:JLBH2";
            _dataProvider.ExecuteNonQuery(strsql, new { JLBH1 = jlbh, JLBH2 = jlbh });
            return true;
        }

        /// <summary>
        /// POS订单过账
        /// </summary>
        /// <param name="ztinfo"></param>
        /// <param name="msg"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool OrderHandle(B2C_DHDZTInfo ztinfo, ref string msg , string status)
        {
            string strupdate = string.Empty;
            try
            {
                // An empty FLAG defaults to "1", the only value that leads to the header update.
                if (string.IsNullOrEmpty(ztinfo.FLAG))
                {
                    ztinfo.FLAG = "1";
                }
                DAO dao = _dataProvider.GetDao();
                // The status row is updated first, and inserted only when no row was updated.
                int updated = dao.Update(ztinfo);
                // With any FLAG other than "1" the status record is still written, but the method
                // returns false with _rMsg "没有可操作的订单".
                if (updated > 0 && ztinfo.FLAG == "1" )  //订单状态
                {
                    // Besides status and BZ this sets SD to 0 and clears SDR, SDRQ and SDRMC, so
                    // the sd filter in MakeQuerySqlCon stops limiting the order to one user. A
                    // null BZ is stored as "".
                    strupdate = "update B2C_DHD set status=:STATUS,SD = 0,SDR = null,SDRQ = null,SDRMC=null,BZ=:BZ where jlbh = :JLBH";
                    if (_dataProvider.ExecuteNonQuery(strupdate, new { STATUS = status, BZ = ztinfo.BZ ?? "", JLBH = ztinfo.JLBH }) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        _rMsg = "更新订单主表失败";
                        return false;
                    }
                    
                }
                else if (updated <= 0 && dao.Insert(ztinfo) > 0 && ztinfo.FLAG == "1" )
                {
                    strupdate = "update B2C_DHD set status=:STATUS,SD = 0,SDR = null,SDRQ = null,SDRMC=null,BZ=:BZ where jlbh = :JLBH";
                    if (_dataProvider.ExecuteNonQuery(strupdate, new { STATUS = status, BZ = ztinfo.BZ ?? "", JLBH = ztinfo.JLBH }) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        _rMsg = "更新订单主表失败";
                        return false;
                    }
                }
                else
                {
                    _rMsg = "没有可操作的订单";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions fill msg. The other failure paths report through _rMsg and leave
                // msg as it was.
                msg = ex.Message;
                return false;
            }
        }
    }

}
