/*
 * Reads and maintains product, promotion, gift, operator and permission data through the inherited
 * _dataProvider, using Oracle SQL (dual, NVL, sysdate, the (+) outer join) and returning raw
 * DataTables or entity lists. Most queries bind values as named parameters from anonymous objects
 * and append WHERE conditions only for non-empty filters. The two product-info lookups are the
 * exception: they splice a comma list into the SQL text after JoinNumericIds keeps only digit-only
 * IDs. Paged lists first run a count(1) wrapper over the same SQL and parameters, then the paged
 * fetch, so the total matches the pages. Operator saving and deletion wrap several DAO writes in
 * one provider transaction and abort it on conflict or error.
 */
using DataProvider;
using BrireTo.Order.EntifyModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BrireTo.Order.EntifyModel.View;

namespace BrireTo.Order.DAL.Product
{
    /// <summary>
    /// Inherits _dataProvider, _log, _rSQL and GetBHZT from BaseDAL and declares no fields of its
    /// own.
    /// </summary>
    public class ProductDAL : BaseDAL
    {
        public string GetPicWebpath()
        {
            string 结果 = "";
            string 取路径 = @"select 'http://'||(select cur_val from b2c_bfconfig where jlbh=301)||'/'||(select cur_val from b2c_bfconfig where jlbh=302)||'/'  webpath from  dual";
            DataTable dat = _dataProvider.ExecuteTable(取路径);
            if (dat != null && dat.Rows.Count != 0)
            {
                // Oracle reports the unquoted alias webpath in upper case, which is why the column
                // is read as "WEBPATH".
                结果 = dat.Rows[0]["WEBPATH"].ToString();

            }
            return 结果;
        }


        /// <summary>
        /// 获取商品信息。
        /// </summary>
        /// <param name="productIdList">商品ID集合</param>
        /// <param name="view_b2c_cart_spinfoList">查询结果集</param>
        public bool GetProductInfo(List<string> productIdList, out List<VIEW_B2C_CART_SPInfo> view_b2c_cart_spinfoList)
        {
            // The out list stays null rather than empty, and the method reports true, when there
            // are no IDs or none survive digit filtering, so callers must null-check it.
            view_b2c_cart_spinfoList = null;
            if (productIdList == null || productIdList.Count <= 0) return true;
            string idList = JoinNumericIds(productIdList);
            if (idList.Length == 0) return true;


            var 是否成功 = false;
            try
            {
                // The template is stored in the inherited _rSQL and then formatted with the ID
                // list. XJ falls back to LSDJ when WEBXJ is null. Because spxsm joins spxsmkc on
                // xsmsp_id, a product is returned once per stock row: IDs "101,102", where 101 has
                // two stock rows, give three items.
                this._rSQL = @"select K.XSMSP_ID,S.SPCODE,S.NAME,S.TJ,S.TJBJ,NVL(K.WEBXJ,K.LSDJ) AS XJ,K.LSDJ,k.fdbh,k.deptid,s.szspbj,s.sptype,x.shdm from spxsm S,spxsmkc k,spxx x where S.xsmsp_id = k.xsmsp_id and K.hsmsp_id=x.sp_id and S.xsmsp_id in ({0})";
                // The result is cast with as, so a null result makes ToList throw into the catch
                // below.
                var 查询结果 = _dataProvider.ExecuteList(typeof(VIEW_B2C_CART_SPInfo), string.Format(this._rSQL, idList), null) as VIEW_B2C_CART_SPInfo[];
                view_b2c_cart_spinfoList = 查询结果.ToList();
                是否成功 = true;
            }
            catch (Exception ex)
            {
                _log.Error("获取商品列表", ex);
                // The exception is logged and rethrown, so the method either returns true or
                // throws; false never reaches a caller.
                throw;
            }
            return 是否成功;

        }

        /// <summary>
        /// Sets the retail price for one product at one fdbh. Returns true when at least one row
        /// matched both keys and false when none did.
        /// </summary>
        public bool UpdateSpxsmkcLsdj(string xsmsp_id, string fdbh, string lsdj)
        {
            return _dataProvider.ExecuteNonQuery("update spxsmkc set lsdj=:LSDJ where XSMSP_ID=:XSMSP_ID AND FDBH=:FDBH", new
            {
                XSMSP_ID = xsmsp_id,
                FDBH = fdbh,
                LSDJ = lsdj
            }) > 0;
        }

        /// <summary>
        /// Uses the same guards, null out-list and rethrow behaviour as GetProductInfo, but selects
        /// m.* plus fdbh and deptid. It does not join spxx, so products without a matching spxx row
        /// are still returned.
        /// </summary>
        public bool GetDbProductInfo(List<string> productIdList, out List<VIEW_B2C_CART_SPInfo> view_b2c_cart_spinfoList)
        {
            view_b2c_cart_spinfoList = null;
            if (productIdList == null || productIdList.Count <= 0) return true;
            string idList = JoinNumericIds(productIdList);
            if (idList.Length == 0) return true;


            var 是否成功 = false;
            try
            {
                this._rSQL = @"select m.*,k.fdbh,k.deptid from spxsm m,spxsmkc k where m.xsmsp_id = k.xsmsp_id and  m.xsmsp_id in ({0})";
                var 查询结果 = _dataProvider.ExecuteList(typeof(VIEW_B2C_CART_SPInfo), string.Format(this._rSQL, idList), null) as VIEW_B2C_CART_SPInfo[];
                view_b2c_cart_spinfoList = 查询结果.ToList();
                是否成功 = true;
            }
            catch (Exception ex)
            {
                _log.Error("获取商品列表", ex);
                throw;
            }
            return 是否成功;
        }


        /// <summary>
        /// Trims each entry, keeps only all-digit ones and joins them with commas for the IN (...)
        /// clause. Null, blank and non-numeric entries are dropped and duplicates are kept. For
        /// example, ["12", " 34 ", "a1", null] gives "12,34". An all-invalid list gives "", which
        /// callers treat as having no IDs.
        /// </summary>
        private static string JoinNumericIds(List<string> ids)
        {
            var reg = new System.Text.RegularExpressions.Regex(@"^\d+$");
            return string.Join(",", ids.Where(id => id != null && reg.IsMatch(id.Trim())).Select(id => id.Trim()).ToArray());
        }

        /// <summary>
        /// Returns a paged product list from B2C_SPXSM. The ref count receives the full match total
        /// from the count(1) wrapper and stays unchanged if that query returns nothing. SPCODE is
        /// the type-0 key from SPXSM_DM, and XJ shows TJ when thbj is 1, otherwise XJ.
        /// </summary>
        public List<B2C_SPXSMInfo> GetB2CSpxsmList(int pageSize, int pageIndex, B2C_SPXSMInfo spxsminfo, ref int count)
        {
            List<B2C_SPXSMInfo> list = new List<B2C_SPXSMInfo>();
            string sql = @"SELECT X.XSMSP_ID,(SELECT KEY FROM SPXSM_DM WHERE XSMSP_ID=X.XSMSP_ID AND TYPE=0) SPCODE,X.NAME,X.LSDJ,(case when X.thbj=1 then X.TJ else X.XJ end) XJ,X.FDBH
                            FROM B2C_SPXSM X
                            WHERE 1=1 ";
            object param = null;
            // A non-empty SPCODE matches either a type-0 key containing the text or a NAME
            // containing it, with one :SPCODE binding serving both LIKE patterns. For example,
            // "45" matches key "A4501" or name "Size 45". Without a filter, param stays null and
            // every row passes WHERE 1=1.
            if (spxsminfo != null && !string.IsNullOrEmpty(spxsminfo.SPCODE))
            {
                sql += @" and ( exists(SELECT 1 FROM SPXSM_DM WHERE KEY like '%' || :SPCODE || '%' AND XSMSP_ID=X.XSMSP_ID AND TYPE=0) or X.NAME like '%' || :SPCODE || '%')";
                param = new { SPCODE = spxsminfo.SPCODE };
            }

            DataTable t = _dataProvider.ExecuteTable("select count(1) from (" + sql + ")", param);
            if (t != null && t.Rows.Count > 0)
            {
                // The count is parsed from the first cell's text, so that cell must hold an
                // integer.
                count = int.Parse(t.Rows[0][0].ToString());
            }

            DataTable dt = _dataProvider.ExecuteTable(pageSize, pageIndex, sql, param);
            B2C_SPXSMInfo info = new B2C_SPXSMInfo();
            if (dt != null)
            {
                // Every column is read with ToString, so DBNull values become empty strings in the
                // returned objects.
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(new B2C_SPXSMInfo
                    {
                        XSMSP_ID = dr["XSMSP_ID"].ToString(),
                        SPCODE = dr["SPCODE"].ToString(),
                        NAME = dr["NAME"].ToString(),
                        LSDJ = dr["LSDJ"].ToString(),
                        XJ = dr["XJ"].ToString(),
                        FDBH = dr["FDBH"].ToString()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// 获取商品的促销信息。
        /// </summary>
        public DataTable GetSpxsmBjCxInfo(string spxsm_id, string hyid)
        {
            #region sql

            // Lists promotions of cxfs 8 with status 2 that contain the product and satisfy ksrq
            // <= now < jsrq. A promotion stays listed only while all members' status 0/1
            // quantities stay below totalnum and this member's stay below eachnum; a null limit
            // counts as 99999999. For example, totalnum 100 with 100 units recorded drops it. Rows
            // are sorted by newest qdsj (nulls last), then by higher jlbh.
            string sql = @"select b.newlsdj,a.jlbh,a.qdsj,a.WTRMRKURL,a.TOPIMGURL,a.TOPIC,a.WXYDBJ
                          from b2c_cxd a,b2c_cxdsp b
                         where cxfs = 8
                           and status = 2
                           and ksrq <= sysdate
                           and jsrq > sysdate                           
                           and a.jlbh=b.jlbh
                           and (select nvl(sum(spsl),0) from b2c_cxdcjjlitem where jlbh=a.jlbh and status in (0,1)) < nvl(a.totalnum,99999999)
                           and (select nvl(sum(spsl),0) from b2c_cxdcjjlitem where jlbh=a.jlbh and hyid=:HYID and status in (0,1))<nvl(a.eachnum,99999999)
                           and b.xsmsp_id=:SPXSM_ID
                           order by a.qdsj desc  nulls last,a.jlbh desc";

            #endregion

            return _dataProvider.ExecuteTable(sql, new
            {
                SPXSM_ID = spxsm_id,
                HYID = hyid
            });
        }

        public DataTable GetSpxsmCxInfo(string userId, string spxsm_id)
        {

            #region sql

            // Reads this member's b2c_hyselzp rows for the product, joined to their promotion,
            // with no status or date checks. eachbuynum sums the member's status 0/1 quantities,
            // and buynum sums xssl over every product of the promotion. totalnum is A.LIMIT_NUM
            // unless that is null or 0, in which case B.TOTALNUM is used; LIMIT_NUM 0 with
            // TOTALNUM 50 gives 50.
            const string Sql = @"select a.cxdbh,
                               b.qdsj,
                               b.title as CXNAME,
                               b.buyrs,
                               b.rslimit,
                               b.START_NUM,
                               b.MAX_NUM,
                               b.eachnum,
                               (select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.cxdbh and hyid=a.hyid and status in (0,1)) as eachbuynum,
                               --(select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.cxdbh and status in (0,1)) as buynum,
                               (select sum(nvl(xssl,0)) from b2c_cxdsp where jlbh=a.jlbh) as buynum,
                               CASE NVL(A.LIMIT_NUM,0) WHEN 0 then B.TOTALNUM else A.LIMIT_NUM end  totalnum,
                               b.cxfs,
                               a.cxjg,
                               a.cont
                          From b2c_hyselzp A, B2C_CXD B
                         WHERE a.cxdbh = b.jlbh
                           and a.cxfaid = a.cxfaid
                           and a.sp_id = :SPXSM_ID 
                           and a.hyid = :HYID
                           order  by b.qdsj desc  nulls last,a.cxdbh desc";

            #endregion

            return _dataProvider.ExecuteTable(Sql, new
                                       {
                                           SPXSM_ID = spxsm_id,
                                           HYID = userId

                                       });
        }


        /// <summary>
        /// 通过单个商品获取团购活动信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="cxdbh">促销单编号</param>
        /// <param name="spxsm_id">商品ID</param>
        public DataTable GetSpxsmTgCxInfo(string userId, string cxdbh, string spxsm_id)
        {
            #region sql

            // Fetches one promotion of cxfs 16 to 19 for one product, requiring status 2 and ksrq
            // <= now < jsrq. The empty cxjg and cont columns give the same column set as
            // GetSpxsmCxInfo. buynum counts sales across all of the promotion's products, while
            // eachbuynum is only this member's status 0/1 quantity.
            const string Sql = @"select a.jlbh as cxdbh,
                               b.qdsj,
                               b.title as CXNAME,
                               --(select count(distinct HYID) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buyrs,
                               b.buyrs,
                               b.rslimit,
                               b.START_NUM,
                               b.MAX_NUM,
                               b.eachnum,
                               (select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and hyid=:HYID and status in (0,1)) as eachbuynum,
                               --(select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buynum,
                               --a.xssl as buynum,
                               (select sum(nvl(xssl,0)) from b2c_cxdsp where jlbh=a.jlbh) as buynum,
                                CASE NVL(A.LIMIT_NUM,0) WHEN 0 then B.TOTALNUM else A.LIMIT_NUM end  totalnum,
                               b.cxfs,
                               ''as cxjg,
                               '' as cont
                          From b2c_cxdsp A, B2C_CXD B
                         WHERE a.jlbh = b.jlbh
                           and b.cxfs in (16,17,18,19)
                           and b.status = 2
                           and b.ksrq <= sysdate
                           and b.jsrq > sysdate    
                           and a.xsmsp_id = :SPXSM_ID
                           and a.jlbh = :CXDBH
                           order  by b.qdsj desc  nulls last,a.jlbh desc";


            #endregion

            return _dataProvider.ExecuteTable(Sql, new
            {
                SPXSM_ID = spxsm_id,
                HYID = userId,
                CXDBH = cxdbh
            });
        }

        /// <summary>
        /// 购物车里如果有多个采购金额之和超过起购量的商品，通过单个商品获取取团购活动信息
        /// 由于每个商品的起购金额不同(手机端的起购金额说了算)，不能通过单个采购单查询
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="cxdbh">促销申请书号</param>
        /// <param name="spxsm_id">商品ID</param>
        /// <returns>团购活动信息集</returns>
        public DataTable GetSpxsmQgCxInfo(string userId, string cxdbh, string spxsm_id)
        {

            #region sql

            // A cxfs 10 variant that also returns fdbh. Dates are compared with trunc, so a
            // promotion is live through all of its start and end days: a jsrq of 09:00 still
            // matches at 23:59 that day. buynum counts only this product's xssl, and cxjg is
            // whatever the database function calcqgflag returns for the jlbh.
            const string Sql = @"select a.jlbh as cxdbh,
                               b.fdbh,
                               b.qdsj,
                               b.title as CXNAME,
                               --(select count(distinct HYID) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buyrs,
                               b.buyrs,
                               b.rslimit,
                               b.START_NUM,
                               b.MAX_NUM,
                               b.eachnum,
                               (select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and hyid=:HYID and status in (0,1)) as eachbuynum,
                               --(select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buynum,                               
                               (select sum(nvl(xssl,0)) from b2c_cxdsp where jlbh=a.jlbh and xsmsp_id=a.xsmsp_id ) as buynum,
                               CASE NVL(A.LIMIT_NUM,0) WHEN 0 then B.TOTALNUM else A.LIMIT_NUM end  totalnum,
                               b.cxfs,
                               calcqgflag(a.jlbh) as cxjg,
                               '' as cont
                          From b2c_cxdsp A, B2C_CXD B
                         WHERE a.jlbh = b.jlbh
                           and b.cxfs in (10)
                           and b.status = 2
                           and trunc(b.ksrq) <= trunc(sysdate)
                           and trunc(b.jsrq) >= trunc(sysdate)   
                           and a.xsmsp_id = :SPXSM_ID
                           and a.jlbh = :CXDBH
                           order  by b.qdsj desc  nulls last,a.jlbh desc";


            #endregion

            return _dataProvider.ExecuteTable(Sql, new
            {
                SPXSM_ID = spxsm_id,
                HYID = userId,
                CXDBH = cxdbh
            });
        }

        /// <summary>
        /// 通过促销单编号获取限量抢购的活动信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="cxdbh">促销单编号</param>
        public DataTable GetSpxsmTgCxInfo(string userId, string cxdbh)
        {
            #region sql

            // An overload without a product that returns the promotion's rows across all of its
            // products. DISTINCT covers the whole row, and only totalnum varies by product through
            // A.LIMIT_NUM, so products with the same limit collapse into one row and products with
            // different limits each give their own row.
            const string Sql = @"select DISTINCT(a.jlbh) as cxdbh,
                               b.qdsj,
                               b.title as CXNAME,
                              -- (select count(distinct HYID) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buyrs,
                               b.buyrs,
                               b.rslimit,
                               b.START_NUM,
                               b.MAX_NUM,
                               b.eachnum,
                               (select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and hyid=:HYID and status in (0,1)) as eachbuynum,
                               --(select nvl(sum(spsl),0) from b2c_cxdcjjlitem  where jlbh=a.jlbh and status in (0,1)) as buynum,
                               --a.xssl as buynum,
                               (select sum(nvl(xssl,0)) from b2c_cxdsp where jlbh=a.jlbh) as buynum,
                               CASE NVL(A.LIMIT_NUM,0) WHEN 0 then B.TOTALNUM else A.LIMIT_NUM end  totalnum,
                               b.cxfs,
                               ''as cxjg,
                               '' as cont
                          From b2c_cxdsp A, B2C_CXD B
                         WHERE a.jlbh = b.jlbh
                           and b.cxfs in (16,17,18,19)
                           and b.status = 2
                           and b.ksrq <= sysdate
                           and b.jsrq > sysdate    
                           and a.jlbh = :CXDBH
                           order  by b.qdsj desc  nulls last,a.jlbh desc";


            #endregion

            return _dataProvider.ExecuteTable(Sql, new
            {
                HYID = userId,
                CXDBH = cxdbh
            });
        }

        /// <summary>
        /// 获取商品配送FD。
        /// </summary>
        /// <param name="xsmsp_id">商品ID</param>
        public DataTable GetB2C_CXDFD(string xsmsp_id)
        {
            // Lists delivery sites for a product, linked through spxsmkc and spxx by the wldw
            // code. The (+) on f.code makes b2c_sq an outer join, so sites without a matching area
            // still appear with a null sqmc. With an empty xsmsp_id the product condition is
            // omitted and rows for every product come back.
            string sql = @"select d.code, d.name as WLDWNAME, e.inx, e.name as FDNAME, e.address AS FDADDRESS, f.sqmc";
            sql += @" from spxx a, SPXSM b, b2c_wldw d, b2c_wldwsite e, b2c_sq f,SPXSMKC K";
            sql += @" where a.sp_id = K.hsmsp_id ";
            sql += @" and K.XSMSP_ID=b.XSMSP_ID";
            sql += @" and e.tgsq = f.code(+)";
            sql += @" and d.code = a.wldw";
            sql += @" and e.code = a.wldw";
            if (!string.IsNullOrEmpty(xsmsp_id))
            {
                sql += " and b.xsmsp_id =:XSMSP_ID";
            }
            sql += @" order by inx";

            return _dataProvider.ExecuteTable(sql, new { XSMSP_ID = xsmsp_id ?? "" });
        }

        /// <summary>
        /// Returns a product's image rows, optionally limited to one tpgg size, ordered by inx
        /// ascending or descending according to IsAsc. DISTINCT removes repeated path/inx/tpgg
        /// rows. An empty size drops the size condition, and size is set to "" so TPGG never holds
        /// null.
        /// </summary>
        public DataTable GetSpxsmTp(string xsmsp_id, string size, bool IsAsc)
        {
            string sql = "select distinct b.path,b.inx,b.tpgg from spxsm a, b2c_sptp b  where a.tpjlbh=b.jlbh and a.xsmsp_id=:XSMSP_ID ";
            if (!string.IsNullOrEmpty(size))
            {
                sql += " and b.tpgg=:TPGG ";
            }
            else
            {
                size = "";
            }
            sql += " order by b.inx ";
            sql += IsAsc ? " asc " : " desc ";
            return _dataProvider.ExecuteTable(sql, new
            {
                XSMSP_ID = xsmsp_id,
                TPGG = size
            });
        }

        #region 获取赠品信息
        /// <summary>
        /// 获取赠品信息
        /// </summary>
        public DataTable GetGifts(string userid,string ddly)
        {
            // Combines two kinds of gift selections for one member and DDLY. Rows with a non-zero
            // ZPID resolve through B2C_SPGROUPITEM to SPXSM products and are grouped, summing
            // SELSL. Rows with ZPID 0 or null are taken as they are, with spid set to the text of
            // zpid and NAME empty. kcsl is always 1, TITLE is filled only while the promotion's
            // status is 2, and UNION removes rows repeated across the two parts.
            string sql = @"select 1 as kcsl,A.hyid,A.cxfaid,A.cxdbh,A.inx,nvl(A.fjje,0) fjje,A.cont,A.cxjg,A.cxfs,A.selbj,sum(A.selsl) SELSL,B.XSMSP_ID zpid,B.JMSP_ID as spid,yhqid,B.NAME,A.SP_ID,(select distinct title from b2c_cxd where jlbh=cxdbh and status=2) as TITLE   from B2C_HYSELZP A,SPXSM B,B2C_SPGROUPITEM C where A.ZPID = C.JLBH AND B.XSMSP_ID=C.XSMSP_ID and nvl(ZPID,0)!=0 and HYID=:HYID and DDLY=:DDLY group by A.hyid,a.cxfaid,a.cxdbh,a.inx,a.fjje,a.cont,a.cxjg,a.cxfs,a.selbj,b.xsmsp_id,b.jmsp_id,yhqid,b.name,A.SP_ID  union  select 1 as kcsl, z.hyid,z.cxfaid,z.cxdbh,z.inx,nvl(z.fjje,0) fjje,z.cont,z.cxjg,z.cxfs,z.selbj,z.selsl,z.zpid,to_char(z.zpid) as spid,z.yhqid,'' NAME,Z.SP_ID,(select distinct title from b2c_cxd where jlbh=z.cxdbh and status=2) as TITLE   from B2C_HYSELZP z where nvl(ZPID,0)=0 and HYID=:HYID and DDLY=:DDLY";
            DataTable dt = new DataTable();
            dt = _dataProvider.ExecuteTable(sql, new { HYID = userid, DDLY = ddly });           
            return dt;
        }
        #endregion

        /// <summary>
        /// Returns a paged product list joined through SPXSMKC and SPXX, with optional conditions
        /// on X.ZCSP and on the XSMSP_ID from info. With both empty, every joined row comes back,
        /// highest XSMSP_ID first.
        /// </summary>
        public DataTable GetSpxsmByZcbj(int pageSize, int pageIndex, string zcsp, B2C_SPXSMInfo info)
        {
            DataTable dt = null;
            string sql = @"SELECT  S.XSMSP_ID,S.NAME FROM  SPXSM S, SPXX X,SPXSMKC K WHERE K.HSMSP_ID=X.SP_ID AND K.XSMSP_ID=S.XSMSP_ID ";
            if (!string.IsNullOrEmpty(zcsp))
            {
                sql = sql + " AND X.ZCSP=:ZCSP";
            }

            if (info != null && !string.IsNullOrEmpty(info.XSMSP_ID))
            {
                sql = sql + " AND S.XSMSP_ID=:XSMSP_ID";
            }
            sql += " ORDER  BY XSMSP_ID  DESC";
            dt = _dataProvider.ExecuteTable(pageSize, pageIndex, sql, new
            {
                ZCSP = zcsp ?? "",
                XSMSP_ID = (info != null ? info.XSMSP_ID : null) ?? ""
            });
            return dt;
        }

        /// <summary>
        /// Resolves a type-1 key in spxsm_dm to product, stock and spxx data. The bm join drops
        /// stock rows whose deptid has no bm record. Without fdbh, every stock row for the barcode
        /// comes back, one per fdbh, so a caller can receive several rows.
        /// </summary>
        public DataTable GetSpxsmJmp_idAndFdbhIndexOfBarcode(string fdbh, string barcode)
        {
            string sql = @"select b.jmsp_id,c.fdbh,c.lsdj,b.szspbj,e.shdm,b.xsmsp_id,b.sptype,b.name from spxsm_dm a,spxsm b,spxsmkc c,bm d,spxx e  where a.xsmsp_id=b.xsmsp_id and b.xsmsp_id=c.xsmsp_id and c.deptid=d.deptid and C.hsmsp_id=e.sp_id  and type=1 and key=:BARCODE";
            DataTable dt;
            if (!string.IsNullOrEmpty(fdbh))
            {
                sql += " and c.FDBH=:FDBH";
                dt = _dataProvider.ExecuteTable(sql, new { FDBH = fdbh, BARCODE = barcode });
            }
            else
            {
                dt = _dataProvider.ExecuteTable(sql, new { BARCODE = barcode });
            }
            return dt;
        }

        /// <summary>
        /// 根据电子卡类型获取电子卡类型名称
        /// </summary>
        /// <param name="dzklx">电子卡类型</param>
        public DataTable GetECARDLX(string dzklx, string cardtype)
        {
            // DZKLX and TYPE are optional conditions; with both empty, every ECARDLX row is
            // returned, ordered by DZKLX.
            string sql = " SELECT * FROM ECARDLX WHERE 1=1 ";
            if (!string.IsNullOrEmpty(dzklx))
            {
                sql = sql + " and DZKLX=:DZKLX";
            }
            if (!string.IsNullOrEmpty(cardtype))
            {
                sql = sql + " and TYPE=:CARDTYPE";
            }
            sql += " ORDER BY DZKLX";
            return _dataProvider.ExecuteTable(sql, new { DZKLX = dzklx ?? "", CARDTYPE = cardtype ?? "" });
        }
	      /// <summary>
	      /// Returns "" for null, empty or non-digit input. Otherwise it sends the trimmed digits
	      /// to the database function SPENCRYPT and returns the first cell, or "" if no row came
	      /// back. For example, " 123 " is sent as "123", while "12a" returns "" without a query.
	      /// </summary>
	      public string SPENCRYPT(string id)
        {
            string result = "";
            if (string.IsNullOrEmpty(id))
                return result;
            id = id.Trim();
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\d+$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (reg.IsMatch(id))
            {
                string sql = "SELECT SPENCRYPT(:ID) FROM DUAL";
                var dt = _dataProvider.ExecuteTable(sql, new { ID = id });
                if (dt != null && dt.Rows.Count != 0)
                {
                    result = dt.Rows[0][0].ToString();
                }
            }
          
            return result;
        }
        /// <summary>
        /// Only strings that are hex but not all digits are sent to the database function
        /// SPDECRYPT. An all-digit value such as "123" comes back trimmed and otherwise unchanged,
        /// so a plain ID passes straight through. "1A2F" is decoded, and a non-hex string such as
        /// "xyz" also comes back trimmed without a query.
        /// </summary>
        public string SPDECRYPT(string encryptedString)
        {
            string result = "";
            if (string.IsNullOrEmpty(encryptedString))
                return result;
            result = encryptedString.Trim();

            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\d+$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Regex reg1 = new System.Text.RegularExpressions.Regex(@"^[0-9A-F]+$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!reg.IsMatch(result) && reg1.IsMatch(result))
            {
                string sql = "SELECT SPDECRYPT(:SPID) FROM DUAL";
                var dt = _dataProvider.ExecuteTable(sql, new { SPID = encryptedString });
                if (dt != null && dt.Rows.Count != 0)
                {
                    result = dt.Rows[0][0].ToString();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a paged operator list filtered by exact ryid and by logname substring. rownum is
        /// set from a count(1) wrapper over the same SQL and parameters, so it is the total across
        /// all pages. The PASSWORD column is returned as stored, without decryption.
        /// </summary>
        public DataTable GetCZY(int ps, int pi, string yhid, string dlmc, out int rownum)
        {
            string rn = "0";

            string sql = @"select c.ryid,c.logname,c.name,c.password,c.type,c.person_id from b2c_czy c where 1=1";

            if (!string.IsNullOrEmpty(yhid))
            {
                sql = sql + " and c.ryid=:RYID";
            }
            if (!string.IsNullOrEmpty(dlmc))
            {
                sql = sql + " and c.logname like '%' || :LOGNAME || '%'";
            }
            sql += " order by c.ryid desc";
            var param = new { RYID = yhid ?? "", LOGNAME = dlmc ?? "" };
            rn = "select count(1) from (" + sql + ")";
            rownum = int.Parse(_dataProvider.ExecuteTable(rn, param).Rows[0][0].ToString());
            return _dataProvider.ExecuteTable(ps, pi, sql, param);
        }
        /// <summary>
        /// Returns all menu rows with no filter and no ordering.
        /// </summary>
        public DataTable GetMENU()
        {
            string sql = "select m.menuid,m.name,m.url,m.pos,m.xsbj,m.type from b2c_menu m";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// 商品分类树
        /// </summary>
        public DataTable GetBmTreeDal()
        {
            // Sorting by BMDM puts each code before the codes that extend it as a prefix, the same
            // prefix relation GetHyBmQx uses for department scope.
            string sql = @"select A.DEPTID,A.BMDM,A.DEPT_NAME from BM A order by A.BMDM";
            return _dataProvider.ExecuteTable(sql);
        }
        /// <summary>
        /// Inserts a new operator when info.RYID is empty, otherwise updates the existing one and
        /// replaces its store, menu, department and SBQX link rows, all in one transaction. Returns
        /// 1 for the main row plus what each dao.Insert reports, or 0 with msg set on a duplicate
        /// LOGNAME or any exception. RYID always receives info.RYID, so success must be judged by
        /// the return value.
        /// </summary>
        public int SaveCZY(B2C_CZYInfo info, List<B2C_CZYWLDWFDInfo> fdinfos, List<B2C_CZYMENUInfo> mninfos, List<B2C_CZYBMInfo> bminfos, List<B2C_CZYSBQXInfo> sbinfos, ref string RYID,ref string msg)
        {
            int ret = 0;
            DataProvider.DAO dao = _dataProvider.GetDao();
            _dataProvider.BeginTransaction();
                try
                {
                    // For a new operator, any existing row with the same LOGNAME is a conflict.
                    // The ID comes from GetBHZT("B2C_CZY") and is stamped on every child record
                    // before its insert. For example, one store and three menus, each insert
                    // reporting 1, return 5.
                    if (string.IsNullOrEmpty(info.RYID))
                    {
                        B2C_CZYInfo ZDCZY = new B2C_CZYInfo() { LOGNAME = info.LOGNAME };
                        int count = dao.SelectCnt(ZDCZY);
                        if (count > 0)
                        {
                            _dataProvider.AbortTransaction();
                            msg = "该登录名已被占用";
                            return ret;
                        }
                        info.RYID = GetBHZT("B2C_CZY").ToString();
                        // An empty PERSON_ID becomes the string "null", which also changes the
                        // caller's object, and the SQL then gets a null literal instead of a
                        // :PERSON_ID binding. The password is encrypted in the database with
                        // ENCRYPT_3KEY_MODE mode 1, which ShowCZY reverses.
                        if (string.IsNullOrEmpty(info.PERSON_ID)) info.PERSON_ID = "null";
                        string sql = "INSERT INTO B2C_CZY(RYID,LOGNAME,NAME,PASSWORD,TYPE,PERSON_ID) VALUES(:RYID,:LOGNAME,:NAME,PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PASSWORD,1),:CZYTYPE," + (info.PERSON_ID == "null" ? "null" : ":PERSON_ID") + ")";
                        _dataProvider.ExecuteNonQuery(sql, new
                        {
                            RYID = info.RYID,
                            LOGNAME = info.LOGNAME,
                            NAME = info.NAME,
                            PASSWORD = info.PASSWORD,
                            CZYTYPE = info.TYPE,
                            PERSON_ID = info.PERSON_ID
                        });
                        ret++;
                        foreach (B2C_CZYWLDWFDInfo mFD in fdinfos)
                        {
                            mFD.RYID = info.RYID;
                            ret = ret + dao.Insert(mFD);
                        }
                        foreach (B2C_CZYMENUInfo mMN in mninfos)
                        {
                            mMN.RYID = info.RYID;
                            ret = ret + dao.Insert(mMN);
                        }
                        foreach (B2C_CZYBMInfo mBM in bminfos)
                        {
                            mBM.RYID = info.RYID;
                            ret = ret + dao.Insert(mBM);
                        }
                        foreach (B2C_CZYSBQXInfo mSB in sbinfos)
                        {
                            mSB.RYID = info.RYID;
                            ret = ret + dao.Insert(mSB);
                        }
                    }
                    else
                    {
                        // On update, a LOGNAME held by a different RYID is a conflict, while the
                        // operator's own row is accepted. Child rows are deleted by RYID and then
                        // inserted as given without setting their RYID, so the caller must set it;
                        // an empty list clears that kind of link.
                        B2C_CZYInfo ZDCZY = new B2C_CZYInfo() { LOGNAME = info.LOGNAME };
                        DataTable dt = dao.Select(ZDCZY);
                        if (dt.Rows.Count > 0 && dt.Rows[0]["RYID"].ToString() != info.RYID)
                        {
                            _dataProvider.AbortTransaction();
                            msg = "该登录名已被占用";
                            return ret;
                        }
                        B2C_CZYWLDWFDInfo dFD = new B2C_CZYWLDWFDInfo();
                        B2C_CZYMENUInfo dMN = new B2C_CZYMENUInfo();
                        B2C_CZYBMInfo dBM = new B2C_CZYBMInfo();
                        // dSB gets RYID in its initializer and the other three get it just below;
                        // each only carries RYID into dao.Delete.
                        B2C_CZYSBQXInfo dSB = new B2C_CZYSBQXInfo() { RYID = info.RYID };
                        dFD.RYID = info.RYID;
                        dMN.RYID = info.RYID;
                        dBM.RYID = info.RYID;
                        dao.Delete(dFD);
                        foreach (B2C_CZYWLDWFDInfo mFD in fdinfos)
                        {
                            ret = ret + dao.Insert(mFD);
                        }
                        dao.Delete(dMN);
                        foreach (B2C_CZYMENUInfo mMN in mninfos)
                        {
                            ret = ret + dao.Insert(mMN);
                        }
                        dao.Delete(dBM);
                        foreach (B2C_CZYBMInfo mBM in bminfos)
                        {
                            ret = ret + dao.Insert(mBM);
                        }
                        dao.Delete(dSB);
                        foreach (B2C_CZYSBQXInfo mSB in sbinfos)
                        {
                            ret = ret + dao.Insert(mSB);
                        }
                        // PERSON_ID gets the same "null" handling as in the insert branch, and the
                        // main row is updated only after the link rows have been rewritten.
                        if (string.IsNullOrEmpty(info.PERSON_ID)) info.PERSON_ID = "null";
                        string sql = "update b2c_czy set logname=:LOGNAME,name=:NAME,password=PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PASSWORD,1),type=:CZYTYPE,person_id=" + (info.PERSON_ID == "null" ? "null" : ":PERSON_ID") + " where ryid=:RYID";
                                                                 
                        _dataProvider.ExecuteNonQuery(sql, new
                        {
                            RYID = info.RYID,
                            LOGNAME = info.LOGNAME,
                            NAME = info.NAME,
                            PASSWORD = info.PASSWORD,
                            CZYTYPE = info.TYPE,
                            PERSON_ID = info.PERSON_ID
                        });
                        ret++;
                    }
                    // The commit runs only when every step succeeded; the early conflict returns
                    // above abort the transaction first.
                    _dataProvider.CommitTransaction();
                }
                catch(Exception ex)
                {
                    // Any failure rolls back every write of this call, including the main row, and
                    // reports 0 with the exception message in msg.
                    msg = ex.Message;
                    _dataProvider.AbortTransaction();
                    ret = 0;
                }
                RYID = info.RYID;
                return ret;
          
        }
        /// <summary>
        /// Runs five queries with the same RYID and returns their tables as an anonymous object
        /// with properties CZY, BM, MENUS, FDS and SBS. The password is decrypted with
        /// DECRYPT_3KEY_MODE mode 1, matching how SaveCZY stores it.
        /// </summary>
        public object ShowCZY(string ryid)
        {
            string sql1 = @"select C.RYID,C.TYPE,C.PERSON_ID,C.LOGNAME,C.NAME, pg_encrypt_decrypt.DECRYPT_3KEY_MODE(C.PASSWORD,1) PASSWORD
                                from B2C_CZY C
                                where C.RYID=:RYID";
            sql1 += " order by c.ryid desc";
            string sql2 = @"select B.DEPTID,BM.BMDM
                              from B2C_CZYBM B,BM BM
                              where BM.DEPTID=B.DEPTID and B.RYID=:RYID";
            string sql3 = @"select M.MENUID
                              from B2C_CZYMENU M
                              where M.RYID=:RYID";
            // A store link appears only when its WLDWCODE and INX match a site of that unit.
            string sql4 = @"select CW.WLDWCODE,W.CODE as CODE,W.NAME as DWMC,WS.INX as INX,WS.NAME as FDMC
                              from B2C_CZYWLDWFD CW,B2C_WLDW W,B2C_WLDWSITE WS
                              where WS.CODE=W.CODE and WS.INX=CW.INX and W.CODE=CW.WLDWCODE and CW.RYID=:RYID";
            string sql5 = @"select S.SBID,S.NAME
                              from SPSB S,B2C_CZYSBQX CS
                              where S.SBID=CS.SBID and CS.RYID=:RYID";
            var param = new { RYID = ryid };
            return new { CZY = _dataProvider.ExecuteTable(sql1, param), BM = _dataProvider.ExecuteTable(sql2, param), MENUS = _dataProvider.ExecuteTable(sql3, param), FDS = _dataProvider.ExecuteTable(sql4, param), SBS = _dataProvider.ExecuteTable(sql5, param) };
           
        }
	      /// <summary>
	      /// Deletes an operator's department, menu and store links before the operator row, all in
	      /// one transaction. Returns the summed delete counts, or 0 after logging and rolling back
	      /// when an exception occurs.
	      /// </summary>
	      public int DelCZY(string ryid)
        {
            int ret = 0;
            _dataProvider.BeginTransaction();
            try
            {
                DataProvider.DAO dao = _dataProvider.GetDao();
                ret = ret + dao.Delete(new B2C_CZYBMInfo() { RYID = ryid });
                ret = ret + dao.Delete(new B2C_CZYMENUInfo() { RYID = ryid });
                ret = ret + dao.Delete(new B2C_CZYWLDWFDInfo() { RYID = ryid });
                ret = ret + dao.Delete(new B2C_CZYInfo() { RYID = ryid });
                _dataProvider.CommitTransaction();
            }
            catch (Exception ex)
            {
                _log.Error("删除操作员", ex);
                _dataProvider.AbortTransaction();
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Returns a paged store list from B2C_MDDY, with ERPMDID returned as MDID. A PERSON_ID of
        /// "0" skips the permission check. Any other user sees a store only if it has a stock row
        /// in a department under one granted to them (BMDM prefix match, so a grant on "01" covers
        /// "0102"), or if its SHDM is '02' and it has any stock row. CurrentUsr must not be null.
        /// </summary>
        public DataTable GetHyBmQx(int pagesize, int pageindex, string mdid, string mdmc, BrireTo.Order.Model.XTCZYInfo CurrentUsr)
        {
            string sql = @"select D.ERPMDID as MDID,D.MDMC,D.SHDM from B2C_MDDY D where 1=1";

            if (CurrentUsr.PERSON_ID != "0")
            {
                sql = sql + " AND EXISTS (SELECT 1 FROM  B2C_CZYBMQX Q,SPXSMKC K,BM F,BM C WHERE C.DEPTID = Q.DEPTID and F.BMDM like C.BMDM || '%' and K.DEPTID = F.DEPTID AND K.FDBH=D.ERPMDID AND  Q.PERSON_ID=:PERSON_ID union SELECT 1 FROM SPXSMKC K WHERE D.SHDM='02' AND K.FDBH=D.ERPMDID)";
            }
            if (!string.IsNullOrEmpty(mdmc))
            {
                sql = sql + " and D.MDMC LIKE '%' || :MDMC || '%' ";
            }
            // The mdid filter and the sort use D.MDID, while the returned MDID column holds
            // D.ERPMDID.
            if (!string.IsNullOrEmpty(mdid))
            {
                sql = sql + " and D.MDID=:MDID";
            }
            sql += " order by D.MDID";         
            return _dataProvider.ExecuteTable(pagesize, pageindex, sql, new
            {
                PERSON_ID = CurrentUsr.PERSON_ID ?? "",
                MDMC = mdmc ?? "",
                MDID = mdid ?? ""
            });

        }
    }
}
