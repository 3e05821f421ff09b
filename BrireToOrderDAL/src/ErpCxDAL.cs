/*
 * Read-only queries against the ERP promotion, barcode, price and package tables. Each method
 * checks its inputs and returns null when they are missing or mismatched. Otherwise it builds one
 * SQL string with values quoted through SqlValue and returns the provider's DataTable. The
 * list-based methods pair spIdList[i] with fdList[i] into OR-joined conditions, so both lists must
 * have the same length and order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrireTo.Order.DAL
{
    public class ErpCxDAL : BaseDAL
    {
        /// <summary>
        /// 获取服务器日期，精确到秒
        /// </summary>
        /// <returns></returns>
        public string GetSysDateNow()
        {
            // The local clock is the fallback, used only when the database query returns no row;
            // both values use the yyyy-MM-dd HH:mm:ss layout.
            var returnDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var getDateString = "select to_char(sysdate,'YYYY-MM-DD HH24:MI:SS') datestr from dual";
            var datetable = _dataProvider.ExecuteTable(getDateString);
            if (datetable != null && datetable.Rows.Count > 0)
            {
                // Read as DATESTR because Oracle upper-cases the unquoted alias datestr.
                returnDateTime = datetable.Rows[0]["DATESTR"].ToString();//yyyy-MM-dd HH:mm:ss
            }
            return returnDateTime;

        }

        /// <summary>
        /// 获取促销单折扣信息
        /// </summary>
        /// <param name="erpspid"></param>
        /// <param name="fdbh"></param>
        /// <param name="weekInt"></param>
        /// <param name="minuteInt"></param>
        /// <returns></returns>
        public DataTable GetErpCxdZkTable(string erpspid, string fdbh, string weekInt, string minuteInt)
        {
            DataTable cxdDt = null;
            // Product id and store code are both required; weekInt and minuteInt are optional and
            // add no filter when empty.
            if (string.IsNullOrEmpty(erpspid) || string.IsNullOrEmpty(fdbh))
            {
                return cxdDt;
            }
            // Only discount rows whose CXRQ1 to CXRQ2 range contains the current database time are
            // selected.
            var selectSql = "select JLBH,INX,ZKJD,ZKL,ZKJE,ZKXL,YZKSL,VIPZKGZ,SP_ID,FDBH,CXRQ1,CXRQ2,DAY_WEEK1,DAY_WEEK2,SJ1,SJ2 from ERPCXD_ZK WHERE CXRQ1<=sysdate and CXRQ2>=sysdate ";
            if (!string.IsNullOrEmpty(weekInt))
            {
                // The weekday must lie within DAY_WEEK1 to DAY_WEEK2, both ends inclusive.
                selectSql = selectSql + " and DAY_WEEK1<=" + SqlValue(weekInt) + " and DAY_WEEK2>=" + SqlValue(weekInt);
            }
            if (!string.IsNullOrEmpty(minuteInt))
            {
                // The same inclusive check for the time value against SJ1 to SJ2.
                selectSql = selectSql + " and SJ1<=" + SqlValue(minuteInt) + " and SJ2>=" + SqlValue(minuteInt);
            }
            selectSql = selectSql + " and FDBH=" + SqlValue(fdbh);
            selectSql = selectSql + " and SP_ID=" + SqlValue(erpspid);
            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }

        /// <summary>
        /// 获取促销单量分信息
        /// </summary>
        /// <param name="erpspid"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public DataTable GetErpCxdLFTable(string erpspid, string fdbh, string weekInt, string minuteInt)
        {
            DataTable cxdDt = null;
            if (string.IsNullOrEmpty(erpspid) || string.IsNullOrEmpty(fdbh))
            {
                return cxdDt;
            }
            // Applies the same date, weekday, time, store and product filters as GetErpCxdZkTable,
            // here to ERPCXD_LF through alias A.
            var selectSql = "select A.JLBH,A.INX,A.MINSL,A.MAXSL,A.CXLX,A.ZKFS,A.ZKL,A.ZKLSDJ,A.OSZKL,A.JSZKL,A.LFFF,SP_ID,FDBH,CXRQ1,CXRQ2,DAY_WEEK1,DAY_WEEK2,SJ1,SJ2  from ERPCXD_LF A ";
            selectSql += " WHERE  A.CXRQ1<=sysdate and A.CXRQ2>=sysdate ";
            if (!string.IsNullOrEmpty(weekInt))
            {
                selectSql = selectSql + " and A.DAY_WEEK1<=" + SqlValue(weekInt) + " and A.DAY_WEEK2>=" + SqlValue(weekInt);
            }
            if (!string.IsNullOrEmpty(minuteInt))
            {
                selectSql = selectSql + " and A.SJ1<=" + SqlValue(minuteInt) + " and A.SJ2>=" + SqlValue(minuteInt);
            }
            selectSql = selectSql + " and A.FDBH=" + SqlValue(fdbh);
            selectSql = selectSql + " and A.SP_ID=" + SqlValue(erpspid);
            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }

        /// <summary>
        /// 获取erp商品条码信息
        /// </summary>
        /// <param name="barcodeS"></param>
        /// <returns></returns>
        public DataTable GetErpSpBarcodeTable(string barcodeS)
        {
            DataTable cxdDt = null;
            if (string.IsNullOrEmpty(barcodeS))
            {
                return cxdDt;
            }
            var selectSql = "select SP_ID,BARCODE from ERP_SPBARCODE ";

            // IndexOf greater than 0 means a comma after the first character. A string that starts
            // with a comma therefore takes the single-value branch and is matched whole.
            if (barcodeS.IndexOf(",") > 0)
            {
                // Each piece is trimmed of spaces and then of surrounding single quotes before
                // quoting, so "a, 'b'" becomes IN ('a','b').
                var barcodes = barcodeS.Split(',').Select(b => SqlValue(b.Trim().Trim('\''))).ToArray();
                selectSql = selectSql + " WHERE BARCODE IN (" + string.Join(",", barcodes) + ")";
            }
            else
            {
                selectSql = selectSql + " WHERE BARCODE=" + SqlValue(barcodeS);
            }

            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }

        /// <summary>
        /// 获取erp商品价格
        /// </summary>
        /// <param name="spIdList"></param>
        /// <param name="fdList"></param>
        public DataTable GetErpSpFdTable(List<string> spIdList, List<string> fdList)
        {
            DataTable cxdDt = null;
            // Rejects null lists, an empty spIdList and lists of different lengths. For example,
            // spIdList [1,2] with fdList [A,B] gives (SP_ID='1' AND FDBH='A') OR (SP_ID='2' AND
            // FDBH='B').
            if (spIdList == null || fdList == null || spIdList.Count == 0 || fdList.Count != spIdList.Count)
            {
                return cxdDt;
            }
            var selectSql = "SELECT SP_ID,FDBH,SPTYPE, STATUS,LSDJ,nvl(CXDBH,0) CXDBH,NVL(CXLSDJ,0) CXLSDJ,PACKED FROM ERP_SPXX_FD  WHERE ";
            // The first pair is written outside the loop so that only the later pairs are prefixed
            // with OR.
            selectSql = selectSql + " (SP_ID=" + SqlValue(spIdList[0]) + " AND FDBH=" + SqlValue(fdList[0]) + ") ";
            for (int i = 1; i < spIdList.Count; i++)
            {
                selectSql = selectSql + " OR (SP_ID=" + SqlValue(spIdList[i]) + " AND FDBH=" + SqlValue(fdList[i]) + ") ";
            }
            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }

        /// <summary>
        /// 获取Erp商品组合
        /// </summary>
        /// <param name="spIdList"></param>
        /// <param name="fdList"></param>
        /// <returns></returns>
        public DataTable GetErpSpPackTable(List<string> spIdList, List<string> fdList)
        {
            DataTable cxdDt = null;
            // Same validation and pair building as GetErpSpFdTable, against ERP_SPPACK.
            if (spIdList == null || fdList == null || spIdList.Count == 0 || fdList.Count != spIdList.Count)
            {
                return cxdDt;
            }
            var selectSql = "SELECT  SP_ID,FDBH,ITEMCODE,DISCOUNTJE,QUANTITY,LSDJ,SPCODE FROM  ERP_SPPACK  WHERE ";
            selectSql = selectSql + " (SP_ID=" + SqlValue(spIdList[0]) + " AND FDBH=" + SqlValue(fdList[0]) + ") ";
            for (int i = 1; i < spIdList.Count; i++)
            {
                selectSql = selectSql + " OR (SP_ID=" + SqlValue(spIdList[i]) + " AND FDBH=" + SqlValue(fdList[i]) + ") ";
            }
            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }

        /// <summary>
        /// 根据Erp商品组合获取POS商品组合
        /// </summary>
        /// <param name="spIdList"></param>
        /// <param name="fdList"></param>
        /// <returns></returns>
        public DataTable GetErpSpPackXsmTable(List<string> spIdList, List<string> fdList, string shdm)
        {
            DataTable cxdDt = null;
            // shdm is required here as well as the matching lists.
            if (string.IsNullOrEmpty(shdm) || spIdList == null || fdList == null || spIdList.Count == 0 || fdList.Count != spIdList.Count)
            {
                return cxdDt;
            }
            // Goes from SPXX through the stock rows in SPXSMKC to SPXSM, returning the sale item
            // XSMSP_ID for each ERP product id and store pair.
            var selectSql = "select A.erpsp_id,C.FDBH,A.SHDM,B.XSMSP_ID from SPXSMKC C,SPXSM B,SPXX A where A.SP_ID=C.HSMSP_ID AND B.XSMSP_ID=C.XSMSP_ID and A.SHDM=" + SqlValue(shdm) + " ";
            // The OR-joined pairs are wrapped in parentheses so the join and SHDM conditions apply
            // to every pair.
            selectSql = selectSql + " AND (";
            selectSql = selectSql + " (A.ERPSP_ID=" + SqlValue(spIdList[0]) + " AND C.FDBH=" + SqlValue(fdList[0]) + ") ";
            for (int i = 1; i < spIdList.Count; i++)
            {
                selectSql = selectSql + " OR (A.ERPSP_ID=" + SqlValue(spIdList[i]) + " AND C.FDBH=" + SqlValue(fdList[i]) + ") ";
            }
            selectSql = selectSql + ")";
            cxdDt = _dataProvider.ExecuteTable(selectSql);
            return cxdDt;
        }
    }
}
