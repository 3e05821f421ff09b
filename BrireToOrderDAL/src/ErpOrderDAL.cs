/*
 * Reads and writes the order data used when passing orders to the ERP side. This covers order
 * headers and items, product id mappings across the B2C, ERP and stock tables, payment and bank
 * card details, and per-step ERP status rows. Methods either bind values as named :PARAM
 * placeholders through an anonymous object or quote them with SqlValue, and most return the
 * provider's DataTable. Several methods choose between B2C_DHDITEM and B2C_TMPDHDITEM, so callers
 * must pass whether the order is still temporary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrireTo.Order.EntifyModel;
using DataProvider;
using System.Data.OracleClient;

namespace BrireTo.Order.DAL
{
    public class ErpOrderDAL : BaseDAL
    {
        public DataTable getjlbhs(string jlbh)
        {
            // Only orders with DDLX 0 are matched, and the given number is compared with DHDBH.
            string sql = "select * from b2c_dhd where DDLX =0 AND DHDBH=" + SqlValue(jlbh);

            return _dataProvider.ExecuteTable(sql, null);
        }

        /// <summary>
        /// 判断订单商品是否是erp商品
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <returns>Erp商品用ture,WMS商品用false</returns>
        public bool OrderProductIsUserdErp(string jlbh,bool isTmpDhd)
        {
            // Only the item table name changes with isTmpDhd, and it is always one of these two
            // constants.
            string itemTableName = "B2C_DHDITEM";
            if(isTmpDhd)
            {
                itemTableName = "B2C_TMPDHDITEM";
            }
            // Counts the order's items whose B2C_SPXSM entry for the same store has ZCSP 0; one
            // such item is enough for true.
            var sql = "SELECT count(1) FROM B2C_SPXSM A," + itemTableName + " B WHERE A.FDBH=B.FDBH AND A.XSMSP_ID=B.SP_ID and a.zcsp in (0) and jlbh=:JLBH";
            // COUNT always yields one row, so Rows[0][0] exists; its string form is parsed to
            // compare with zero.
            return int.Parse(_dataProvider.ExecuteTable(sql, new { JLBH = jlbh }).Rows[0][0].ToString()) > 0;
        }

        /// <summary>
        /// currerp商品商品编码，erp营销门店,合适分店
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public DataTable GetProductSpxxInfo(string xsmsp_id, string fdbh)
        {
            // The barcode is the type 1 key from SPXSM_DM, or the type 8 key when there is no type
            // 1 key. spcode is the type 0 key, and ERPBMDM comes from the stock row's department.
            var sql = @"select a.erpsp_id,a.erpspcode,a.hsfs,B.ERPXSMSP_ID,NVL((select KEY from spxsm_dm where type=1 and xsmsp_id=b.xsmsp_id),(select KEY from spxsm_dm where type = 8 and xsmsp_id = b.xsmsp_id)) barcode 
                        ,(select KEY from spxsm_dm where type=0 and xsmsp_id=b.xsmsp_id) spcode,(SELECT ERPBMDM FROM BM WHERE DEPTID=K.DEPTID) ERPBMDM from spxx a,spxsm b,spxsmkc k where a.sp_id=k.hsmsp_id and b.xsmsp_id=k.xsmsp_id and fdbh=" + SqlValue(fdbh) + @" and b.xsmsp_id=" + SqlValue(xsmsp_id);
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取转换后的服务器商品ID
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <returns></returns>
        public DataTable GetProduct_ERPXSMSP_ID(string xsmsp_id)
        {
            var sql = @"select ERPXSMSP_ID from spxsm where xsmsp_id=" + SqlValue(xsmsp_id);
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取订单商品信息LIST
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetErpOrderItem(string jlbh, bool isTmpOrder)
        {
            // For normal orders the items are joined to the header B2C_DHD to get DDLX, and SPNAME
            // comes from the item row. Both variants return the same columns in SUBINX order, with
            // XSMSP_ID holding ERPXSMSP_ID and SPSL renamed XSSL.
            var erpOrderItemStr = @"select c.XSMSPCODE,C.ERPXSMSP_ID AS XSMSP_ID,
                       A.SUBINX,
                       a.INX,
                       SPSL as XSSL,
                       A.XSJE,
                       A.ERPBMDM,
                       b.ddlx,
                       Y.MDDM,
                       Y.SKTNO,
                       A.SHDM ERPSHDM,
                       A.FDBH,
                       A.SPNAME
                  From b2c_dhditem A, b2c_dhd B, B2C_SPXSM C, B2C_MDDY Y
                 where A.Jlbh = B.Jlbh
                   and a.fdbh=C.FDBH
                   and A.SP_ID = C.XSMSP_ID
                   and A.Jlbh = :JLBH
                   AND y.erpmdid = a.fdbh
                   and a.shdm=y.shdm
                 order by A.SUBINX";
            if (isTmpOrder)
            {
                // Temporary orders have no header join, so DDLX is the constant 0 and SPNAME is
                // looked up in SPXSM, with MAX reducing it to one value.
                erpOrderItemStr = @"select c.XSMSPCODE,C.ERPXSMSP_ID AS XSMSP_ID,
                       A.SUBINX,
                       a.INX,
                       SPSL as XSSL,
                       A.XSJE,
                       A.ERPBMDM,
                       0 ddlx,
                       Y.MDDM,
                       Y.SKTNO,
                       A.SHDM ERPSHDM,
                       A.FDBH,
                       (SELECT MAX(NAME) FROM SPXSM WHERE XSMSP_ID=A.SP_ID) SPNAME
                  From b2c_tmpdhditem A, B2C_SPXSM C, B2C_MDDY Y
                 where A.SP_ID = C.XSMSP_ID
                   and A.Jlbh = :JLBH
                   and a.fdbh=C.FDBH
                   AND y.erpmdid = a.fdbh
                   and a.shdm=y.shdm
                 order by A.SUBINX";
            }
            // The same :JLBH binding serves both query texts.
            return _dataProvider.ExecuteTable(erpOrderItemStr, new { JLBH = jlbh });
        }

        /// <summary>
        /// erp订单数据处理
        /// </summary>
        /// <param name="ztinfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ErpOrderHandle(B2C_DHDERPZTInfo ztinfo, ref string msg)
        {
            // Updates the status row for this JLBH and STEP first and inserts one only when no row
            // was updated. A repeated call for the same order and step therefore overwrites FLAG
            // and the operator fields instead of adding a row.
            var sql = "update B2C_DHDERPZT set FLAG = " + SqlValue(ztinfo.FLAG) + ",CZRQ=sysdate,CZR=" + SqlValue(ztinfo.CZR) + ",CZRMC=" + SqlValue(ztinfo.CZRMC) + " where JLBH = " + SqlValue(ztinfo.JLBH) + " and step = " + SqlValue(ztinfo.STEP);
            try
            {
                var result = false;
                result = _dataProvider.ExecuteNonQuery(sql, null) > 0;
                if (!result)
                {
                    sql = "insert into B2C_DHDERPZT (jlbh,step,flag,czrq,czr,czrmc) values(" + SqlValue(ztinfo.JLBH) + "," + SqlValue(ztinfo.STEP) + "," + SqlValue(ztinfo.FLAG) + ",sysdate," + SqlValue(ztinfo.CZR) + "," + SqlValue(ztinfo.CZRMC) + ")";
                    result = _dataProvider.ExecuteNonQuery(sql, null) > 0;
                }
                if (!result)
                {
                    // When neither statement affects a row, the message goes to ErrorMsg and msg
                    // is left unchanged; msg is set only when an exception is caught.
                    _rMsg = "更新erp订单数据出错";
                    return result;
                }

                return result;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 新增erp订单信息，如果已存在，则更新，反之新增
        /// </summary>
        /// <returns></returns>
        public bool ErpOrderInfo(B2C_DHD_ERPInfo b2cDhdERPInfo)
        {
            var result = false;
            var serv = _dataProvider.GetDao();

            // Looks for an existing row by JLBH alone, then updates or inserts the whole object.
            // The result is true when the DAO reports at least one affected row.
            if (serv.SelectCnt(new B2C_DHD_ERPInfo { JLBH = b2cDhdERPInfo.JLBH }) > 0)
            {
                result = serv.Update(b2cDhdERPInfo) > 0;
            }
            else
            {
                result = serv.Insert(b2cDhdERPInfo) > 0;
            }

            return result;
        }

        /// <summary>
        /// 获取erp商品信息：部门，分店，中分类，erp系统商品ID
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public DataTable GetErpProductDisInfo(string xsmsp_id, string fdbh)
        {
            // BMDM is the department's ERPBMDM, and the barcode is the SPXSM_DM key of type 1, for
            // one store and sale item.
            return _dataProvider.ExecuteTable(@"select B.ERPBMDM  as BMDM,C.FDBH,C.SHDM,C.XSMSP_ID,C.ERPHSMSP_ID ERPSP_ID,F.KEY AS BARCODE from  B2C_SPXSM C,SPXSM_DM F,BM B WHERE C.DEPTID = B.DEPTID AND C.XSMSP_ID = F.XSMSP_ID AND F.TYPE = 1 AND C.FDBH = :FDBH  AND C.XSMSP_ID = :XSMSP_ID "
                                                        , new { XSMSP_ID = xsmsp_id, FDBH = fdbh });
        }

        /// <summary>
        /// 获取erpp参数
        /// </summary>
        /// <param name="spidList"></param>
        /// <param name="fdbhList"></param>
        /// <returns></returns>
        public DataTable GetErpProductErpParamList(List<string> spidList, List<string> fdbhList)
        {
            DataTable returnTable = null;
            // Returns null unless both lists are non-empty and of equal length; fdbhList[i] is
            // paired with spidList[i].
            if (spidList == null || spidList.Count == 0 || fdbhList == null || fdbhList.Count == 0 || spidList.Count != fdbhList.Count)
            {
                return returnTable;
            }
            // DISTINCT drops duplicate rows that repeated pairs in the lists would otherwise
            // produce.
            var selectErpParamsSql = "select distinct B.ERPBMDM  as BMDM,C.FDBH,C.SHDM,C.XSMSP_ID,C.ERPHSMSP_ID ERPSP_ID,F.KEY AS BARCODE from  B2C_SPXSM C,SPXSM_DM F,BM B WHERE C.DEPTID = B.DEPTID AND C.XSMSP_ID = F.XSMSP_ID AND F.TYPE = 1 ";
            selectErpParamsSql += " AND (";
            for (var i = 0; i < spidList.Count; i++)
            {
                // The first pair is written without OR so the parenthesized group starts with a
                // condition.
                if (i == 0)
                {
                    selectErpParamsSql = selectErpParamsSql + " (C.FDBH=" + SqlValue(fdbhList[i]) + "  AND C.XSMSP_ID=" + SqlValue(spidList[i]) + ") ";
                }
                else
                {
                    selectErpParamsSql = selectErpParamsSql + " OR (C.FDBH=" + SqlValue(fdbhList[i]) + "  AND C.XSMSP_ID=" + SqlValue(spidList[i]) + ") ";
                }
            }
            selectErpParamsSql += ")";
            returnTable = _dataProvider.ExecuteTable(selectErpParamsSql);
            return returnTable;
        }

        /// <summary>
        /// 获取WMS最终出库的ID
        /// </summary>
        /// <param name="erpsp_id"></param>
        /// <returns></returns>
        public string GetXsmsp_idIndexOfHsmsp_id(string erpsp_id, string fdbh, string shdm)
        {
            var sql = "select B.XSMSP_ID from SPXX A,SPXSM B,SPXSMKC C where A.SP_ID=C.HSMSP_ID AND B.XSMSP_ID=C.XSMSP_ID AND  A.erpsp_id=:ERPSP_ID and A.SHDM=:SHDM AND C.FDBH=:FDBH";
            var dt = _dataProvider.ExecuteTable(sql, new
            {
                ERPSP_ID = erpsp_id,
                FDBH = fdbh,
                SHDM = shdm
            });
            // Returns the first XSMSP_ID found, or an empty string when there is none; with
            // several matches the query sets no order.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["XSMSP_ID"].ToString();
            }
            return "";
        }

        /// <summary>
        /// 获取订单付款方式
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public DataTable GetDhdErpFkfsTable(string dhdbh)
        {
            DataTable fkfsDtErp = null;
            if (!string.IsNullOrEmpty(dhdbh))
            {
                // Groups by ERP payment code, ERP name and B2C pay type, with FKJE equal to the
                // paid sum minus the YFJE sum and nulls counted as 0. For example, rows 100/20 and
                // 50/0 in one group give 130. The EXISTS keeps only mappings whose SHDM appears on
                // an item of the same order.
                var selectFkfsSql = @"SELECT D.ERPFKFS,D.ERPNAME,A.ZFTYPE,SUM(NVL(F.FKJE,0))-SUM(NVL(F.YFJE,0)) FKJE FROM   B2C_DHDFKFS F,B2C_FKFSDZ D,B2C_FKFS A 
                      WHERE EXISTS(SELECT  1 FROM B2C_DHDITEM M WHERE M.SHDM = D.SHDM AND M.JLBH = F.JLBH)
                     AND F.FKFS = D.B2CFKFS  AND F.FKFS=A.ID AND F.JLBH =" + SqlValue(dhdbh) + @" GROUP  BY D.ERPFKFS,D.ERPNAME,A.ZFTYPE ";
                fkfsDtErp = _dataProvider.ExecuteTable(selectFkfsSql);
            }
            return fkfsDtErp;
        }

        /// <summary>
        /// 银行刷卡明细
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public DataTable GetDhsYhfkTable(string dhdbh)
        {
            DataTable yhfkDt = null;
            if (!string.IsNullOrEmpty(dhdbh))
            {
                // Matches card records whose YHID equals the payment method and whose ZFDBH equals
                // the order number, keeping only rows with JYJG 1.
                string yhUpSql = @" select X.zfdbh,X.YHID,X.JYSJ,X.XFJE,X.YHPCH,X.SHPCH,X.JYJG,X.JYLX from  b2c_dhdfkfs f, b2c_xykjl x where  f.fkfs = x.yhid and f.jlbh = x.zfdbh AND X.JYJG = 1 and f.jlbh =" + SqlValue(dhdbh);
                yhfkDt = _dataProvider.ExecuteTable(yhUpSql);
            }
            return yhfkDt;
        }

        /// <summary>
        /// 获取临时订单商品业务数据，用于ERP信息传送
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetTmpDHDItem(string jlbh)
        {
            // Unlike the other methods here, an empty jlbh gives an empty DataTable rather than
            // null.
            DataTable returnDt = new DataTable();
            if (!string.IsNullOrEmpty(jlbh))
            {
                var sql = @"SELECT * FROM B2C_TMPDHDITEM WHERE JLBH=" + SqlValue(jlbh);
                returnDt = _dataProvider.ExecuteTable(sql);
            }

            return returnDt;
        }
    }
}
