/*
 * Reads and changes rows of the b2c_cart table, keyed by a member ID, a DDLY value and a branch
 * FDBH, and runs the checks an order screen uses before submission. Most methods build SQL text by
 * concatenation and pass each quoted value through SqlText, which doubles single quotes. A few
 * methods bind :ID, :DDLY and :HYID placeholders instead, and the entity-based methods work
 * through a DAO fetched from _dataProvider on each call. The SXBJ value given to the constructor
 * switches several queries between variants: when it is non-empty, they add name lookups, stock
 * tests or bit filters built from it. Methods that report failure text write it to _rMsg and clear
 * it at the start of each call.
 */
using System;
using System.Collections.Generic;
using BFLogFactory;
using DataProvider;
using System.Data;
using BrireTo.Order.EntifyModel;
using System.Linq;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Cart data access built on BaseDAL. An instance keeps one SXBJ value for its whole life, so
    /// every query variant that depends on SXBJ is fixed once the instance is built.
    /// </summary>
    public class ShopCartDAL : BaseDAL
    {
        /// <summary>
        /// Stores SXBJ. A null or empty value selects the plain variants of GetShopCartProductList,
        /// GetShopCartDbProductList, GetShopPackageList, SelProduct and GetCartSpsl.
        /// </summary>
        public ShopCartDAL(string sxbj)
        {
            SXBJ = sxbj;
        }

        /// <summary>
        /// 添加商品到购物车:
        /// 说明：
        /// 1.存在相同的主键信息做为修改
        /// </summary>
        /// <param name="b2c_CartInfoList"></param>
        /// <returns></returns>
        public bool AddProductToShopCart(List<B2C_CARTInfo> b2c_CartInfoList)
        {
            _rMsg = "";

            // A null or empty list returns false with the message set, and nothing is written.
            if (null == b2c_CartInfoList || b2c_CartInfoList.Count <= 0)
            {
                _rMsg = "参数为空";
                return false;
            }

            bool bResult = false;
            DataProvider.DAO dao = _dataProvider.GetDao();
            B2C_CARTInfo[] arr;
            // Items are merged one by one. A row that matches the item's ID, SP_ID, DDLY and FDBH
            // is updated, and otherwise the item is inserted. The first item whose write reports
            // fewer than one row ends the call with false, and later items are not processed.
            foreach (B2C_CARTInfo item in b2c_CartInfoList)
            {                
                 // The query entity carries only the four key fields. The result is cast with as,
                 // so any return that is not a B2C_CARTInfo array leaves arr null and the item is
                 // inserted.
                 arr = dao.SelectList(new B2C_CARTInfo
                    {
                        ID = item.ID,
                        SP_ID = item.SP_ID,
                        DDLY = item.DDLY,
                        FDBH = item.FDBH
                    }) as B2C_CARTInfo[];
                 if (arr != null && arr.Length > 0)
                 {
                     // Adds the stored XSSL to the incoming one before the update, so the row ends
                     // with the sum: an incoming "2" on a stored "3" writes "5". Both strings must
                     // parse as float or float.Parse throws, and when several rows match only
                     // arr[0] is used.
                     item.XSSL = (float.Parse(item.XSSL)+float.Parse(arr[0].XSSL)).ToString();
                     _flag = dao.Update(item);
                 }
                 else { 
                _flag = dao.Insert(item);
                 }
                // _flag comes from whichever of Update or Insert ran. A value below 1 stops the
                // loop and leaves the failure message.
                if (_flag < 1)
                {
                    _rMsg = "添加购物车失败";
                    return bResult;
                }          
            }
            bResult = true;

            return bResult;
        }

        //切换登录状态时，购物车信息合并
        public void UpdateCart(string strId, string id)
        {
             // Moves the cart rows stored under id to strId: here id is the source and strId the
             // target. For each source row whose SP_ID already exists under strId, the source XSSL
             // is added to the target row, DJSJ is set to sysdate and the source row is deleted.
             // The final update then gives every remaining source row the ID strId.
             DataProvider.DAO dao = _dataProvider.GetDao();
             // One entity is reused for every count, and its SP_ID and ID are overwritten on each
             // pass.
             B2C_CARTInfo item = new B2C_CARTInfo();
             //查询匿名状态的购物车信息
             string sql = "select * from b2c_cart where id='" + SqlText(id) + "'";
             DataTable dt = _dataProvider.ExecuteTable(sql);
             if (dt.Rows.Count > 0)
             {
                 for (int i = 0; i < dt.Rows.Count; i++)
                 {
                     string splid = dt.Rows[i]["SP_ID"].ToString();
                     string sl = dt.Rows[i]["XSSL"].ToString();
                     item.SP_ID = splid;
                     item.ID = strId;
                     // Only SP_ID and ID are set on the counted entity. A nonzero count starts the
                     // merge for this row, and a zero count leaves the row for the reassignment
                     // after the loop.
                     int hjcnt = dao.SelectCnt(item);
                     if (hjcnt != 0)//存在相同商品信息，累加数量，删除登录后的该商品信息
                     {
                         // The sum is done in SQL as XSSL+sl, so a source value of 2 on a target
                         // of 3 stores 5. sl was already read into dt, so deleting the source row
                         // next does not lose it.
                         _dataProvider.ExecuteNonQuery("update b2c_cart set XSSL=XSSL+" + sl + ",DJSJ=sysdate where ID='" + SqlText(strId) + "' and sp_id='" + splid + "'");
                         _dataProvider.ExecuteNonQuery("delete from b2c_cart where sp_id=" + splid + " and id='" + SqlText(id) + "'");
                     }
                 }
                 // Runs after the loop so that only source rows without a counterpart under strId
                 // are left to reassign, because the duplicates were deleted above. When the
                 // source has no rows, no statement runs.
                 _dataProvider.ExecuteNonQuery("update b2c_cart set id='" + SqlText(strId) + "' where id='" + SqlText(id) + "'");        //存在的购物车信息修改为当前登录状态的会员ID
             }

        }

        /// <summary>
        /// 从购物车中删除商品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="productType"></param>
        /// <returns></returns>
        public bool DeleteProductFromShopCart(string userId, string fdbh,string productType)
        {
            _rMsg = "";

            // Only userId is required. An empty productType is still set as DDLY on the filter
            // entity.
            if (string.IsNullOrEmpty(userId))//如果会员ID为空则返回
            {
                _rMsg = "参数为空";
                return false;
            }

            bool bResult = false;
            DataProvider.DAO dao = _dataProvider.GetDao();
            // Without fdbh the delete entity carries ID and DDLY only. With fdbh it also carries
            // FDBH, which narrows the delete to that branch.
            if (string.IsNullOrEmpty(fdbh))
            {
                _flag = dao.Delete(new B2C_CARTInfo
                    {
                        ID = userId,
                        DDLY = productType
                    });
            }
            else
            {
                _flag = dao.Delete(new B2C_CARTInfo
                {
                    ID = userId,
                    DDLY = productType,
                    FDBH = fdbh
                });
            }
            // Returns true whenever userId is present. The count left in _flag is not checked, so
            // a delete that removes nothing also gives true.
            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 从购物车中删除商品
        /// </summary>
        /// <param name="b2c_CartInfoList"></param>
        /// <returns></returns>
        public bool DeleteProductFromShopCart(List<B2C_CARTInfo> b2c_CartInfoList)
        {
            _rMsg = "";

            if (null == b2c_CartInfoList || b2c_CartInfoList.Count <= 0)//如果商品列表为空则返回
            {
                _rMsg = "参数为空";
                return false;
            }

            bool bResult = false;
            DataProvider.DAO dao = _dataProvider.GetDao();

            // Each item is deleted through the DAO by its own entity values. _flag is overwritten
            // on each pass and never checked, so any non-empty list returns true.
            foreach (B2C_CARTInfo item in b2c_CartInfoList)
            {
                _flag = dao.Delete(item);
            }
            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 修改购物车中商品数量
        /// </summary>
        /// <param name="b2c_CartInfoList"></param>
        /// <returns></returns>
        public bool ModifyShopcartProductNumber(List<B2C_CARTInfo> b2c_CartInfoList)
        {
            _rMsg = "";

            if (null == b2c_CartInfoList || b2c_CartInfoList.Count <= 0)
            {
                _rMsg = "参数为空";
                return false;
            }

            bool bResult = false;
            DataProvider.DAO dao = _dataProvider.GetDao();

            // Writes each item as given, with no adding to the stored XSSL as in
            // AddProductToShopCart. The first update that reports fewer than one row returns false
            // with the message, and updates already done stay applied.
            foreach (B2C_CARTInfo item in b2c_CartInfoList)
            {
                _flag = dao.Update(item);
                if (_flag < 1)
                {
                    _rMsg = "修改购物车失败";
                    return bResult;
                }
            }
            bResult = true;

            return bResult;
        }

        /// <summary>
        /// 获取购物车中的商品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="b2c_CartInfoList"></param>
        /// <returns></returns>
        public bool GetShopcartProductList(string userId, string ddly, out List<B2C_CARTInfo> b2c_CartInfoList)
        {
            _rMsg = "";
            // The out list is null on every path that returns false, and on any path that throws.
            b2c_CartInfoList = null;

            if (string.IsNullOrEmpty(userId))
            {
                _rMsg = "参数为空";
                return false;
            }

            bool bResult = false;

            try
            {
                DataProvider.DAO dao = _dataProvider.GetDao();
                var query = new B2C_CARTInfo();
                query.ID = userId;
                // An empty ddly leaves DDLY unset on the query entity. Only userId is always part
                // of the filter.
                if (!string.IsNullOrEmpty(ddly))
                {
                    query.DDLY = ddly;
                }
                // Both leading arguments are -1, and the sort on DJSJ descending puts the newest
                // rows first.
                var arr = dao.SelectList(-1, -1, query, new DataProvider.SortCondition
                {
                    Fields = new string[] { "DJSJ" },
                    IsAsc = false
                }) as B2C_CARTInfo[];
                // A null arr makes ToList throw, and that exception goes to the catch below.
                b2c_CartInfoList = arr.ToList<B2C_CARTInfo>();
                bResult = true;
            }
            catch (Exception exp)
            {
                // Errors are logged and then rethrown, so callers receive the exception and never
                // a false return from this block.
                _log.Error("获取购物车", exp);
                throw;
            }
            return bResult;
        }

        /// <summary>
        /// 获取商品总金额
        /// </summary>
        public string GetSpZJE(string hyid, string ddly)
        {
            // Sums XSSL*LSDJ over the member's rows with selbj=1 and the given DDLY. nvl turns the
            // null sum of zero rows into 0, so the one result row always exists. Example: rows of
            // 2 × 10 and 1 × 5.5 give 25.5, returned as its string form.
            string sql = "select nvl(SUM( XSSL*LSDJ),0) from b2c_cart where ID='"+SqlText(hyid)+"' AND selbj=1 and ddly='"+SqlText(ddly)+"'";
            return _dataProvider.ExecuteTable(sql).Rows[0][0].ToString();
        }

        /// <summary>
        /// 获取分店编号
        /// </summary>
        /// <returns></returns>
        public string getfdbh(string xsmsp_id,string deptid)
        {
            // Reads FDBH from spxsmkc for the department and item. No match returns null, and when
            // several rows match, the first row returned wins.
            string sql = "select fdbh from spxsmkc where deptid='" + SqlText(deptid) + "' and xsmsp_id='" + SqlText(xsmsp_id) + "'";
            DataTable rtn = _dataProvider.ExecuteTable(sql);
            if(rtn.Rows.Count==0)
            {
                return null;
            }
            return rtn.Rows[0][0].ToString();
        }

        /// <summary>
        /// 执行刷新购物车过程
        /// </summary>
        /// <returns></returns>
        public void Refreshcart(string userId)
        {
            // Packs the procedure's single parameter as comma-separated name, type, value and
            // direction, with userId as the value.
            string param = "v_userid,number," + userId + ",IN";
            _dataProvider.ExecuteProcedure("B2CREFRESHCART", param);
        }

        #region 促销处理
        /// <summary>
        /// 执行刷新促销过程（B2CProcCXDBASE）
        /// </summary>
        /// <param name="user_ID">会员ID</param>
        /// <param name="rMsg">返回过程执行信息</param>
        /// <returns></returns>
        public bool ExecB2CProcCXD(string user_ID, string ddly, out string rMsg)
        {
            bool flag = true;
            rMsg = "";

            // A null or empty user_ID returns false without calling the procedure, and rMsg stays
            // empty.
            if (string.IsNullOrEmpty(user_ID))
                return false;

            Proc_B2CPROCCXDBASEInfo _infoInput = new Proc_B2CPROCCXDBASEInfo();
            _infoInput.V_HYID = user_ID;
            _infoInput.V_YHMSG = "";
            _infoInput.V_ERRORMSG = "";
            _infoInput.V_DDLY = ddly;

            // The input object supplies V_HYID and V_DDLY. The object the procedure returns
            // replaces it and brings back V_ERRORMSG and V_YHMSG.
            _infoInput = (Proc_B2CPROCCXDBASEInfo)_dataProvider.ExecuteProcedure("B2CProcCXDBASE", typeof(Proc_B2CPROCCXDBASEInfo), _infoInput);

            // Any V_ERRORMSG other than the empty string or the literal text "null" counts as
            // failure. The caller then gets V_YHMSG in rMsg, and the whole output object is
            // written to the log.
            if (_infoInput.V_ERRORMSG != "" && _infoInput.V_ERRORMSG != "null")
            {
                rMsg = _infoInput.V_YHMSG;
                _log.Error("存储过程：B2CProcCXDBASE", _infoInput);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 更新中折扣金额字段(--注就是更新中零售差额/折后差额)
        /// </summary>
        /// <param name="userId"></param>
        public void UpdateYXZKJE(string userId)
        {
            // An empty userId returns without touching any row.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            //查询有效的商品组合
            DataTable dt = _dataProvider.ExecuteTable("select A.xsmsp_id From b2c_cxdsp A,b2c_cart B where A.jlbh=B.cxdbh and (B.LSDJ-A.NEWLSDJ)*B.XSSL=B.ZKJE and B.id='" + SqlText(userId) + "'");
            // The query above returns the xsmsp_id of each b2c_cxdsp row, joined by cxdbh, whose
            // cart row's ZKJE equals (LSDJ-NEWLSDJ)*XSSL. For example, LSDJ 20, NEWLSDJ 15 and
            // XSSL 2 match a ZKJE of 10. The IDs are joined into a comma list such as 101,205.
            string sp = "";
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                sp += dt.Rows[i]["XSMSP_ID"].ToString() + ",";
            }
            if (sp.Length > 0)
            {
                // Drops the trailing comma, so "101,205," becomes "101,205".
                sp = sp.Substring(0, sp.Length - 1);
            }
            //YXZKJE存储有效中折扣金额
            if (!string.IsNullOrEmpty(sp))
            {
                // The IDs go into IN exactly as read, without quotes. Matching rows copy ZKJE into
                // YXZKJE, and the member's other rows keep the YXZKJE they had.
                _dataProvider.ExecuteNonQuery("update b2c_cart set yxzkje=zkje where sp_id in (" + sp + ") and id='" + SqlText(userId) + "'");//组合内商品为有效,记录中折扣金额
            }
            else
            {
                // When no item matched, every row of the member gets YXZKJE 0.
                _dataProvider.ExecuteNonQuery("update b2c_cart set yxzkje=0 where id='" + SqlText(userId) + "'");//该会员的所有商品为无效
            }
        }

        /// <summary>
        /// 处理中折扣金额存储数据
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="u_id"></param>
        public void Update_ZKJE(int flag, string u_id)
        {
            // A flag of 1 copies ZKJE into YXZKJE on every row of u_id. Any other value, 0 or
            // negative included, sets YXZKJE to 0 on all of them.
            if (flag == 1)
            {
                _dataProvider.ExecuteNonQuery("update b2c_cart set yxzkje=zkje where id='" + SqlText(u_id) + "'");
            }
            else
            {
                _dataProvider.ExecuteNonQuery("update b2c_cart set yxzkje=0 where id='" + SqlText(u_id) + "'");
            }
        }
        #endregion

        /// <summary>
        /// 取购物车中的商品
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetShopCartProductList(string userid, string ddly, string imgwebip,string SELBJ,string tpgg)
        {
            // When tpgg is given, the image subquery only considers B2C_SPTP rows with that TPGG.
            string tpggWhere = "";
            if (!string.IsNullOrEmpty(tpgg))
            tpggWhere = " and  T.TPGG='"+SqlText(tpgg)+"'";

            // Without SXBJ, NAME is B.NAME and canbuy is the constant '1'. With SXBJ, NAME comes
            // from SPXSM_NAME when such a row exists, and canbuy is '1' only when b.status=0 and
            // k.sxbj is nonzero.
            string jsc_namewhere = "B.NAME as NAME,";
            string kcbj = "'1' as canbuy,";
            if (!string.IsNullOrEmpty(SXBJ))
            {
                jsc_namewhere = " nvl((SELECT KEY SPXSM_NANME FROM SPXSM_NAME WHERE XSMSP_ID=B.XSMSP_ID and TYPE=getspnametype("+SXBJ+")),B.NAME) as NAME,";
                kcbj = "(case when b.status=0 and k.sxbj!=0 then '1' else '0' end  ) as canbuy,";
            }
            // The cart meets spxsmkc on both FDBH and SP_ID, so a row appears only when its branch
            // has a matching spxsmkc row. AMOUNTTOTAL is LSDJ*XSSL minus HTZKJE and YXZKJE, with
            // nulls read as 0: 3 × 20 with 5 and 10 off gives 45. kcsl is b2ckmsl less zdkcsl, and
            // IMGURL is imgwebip followed by the largest matching PATH.
            string sql = @"select " + jsc_namewhere + kcbj + @" (SELECT SXMC FROM SPSXDEF WHERE SXID=P.SXID1)SXTYPE1,
                    (SELECT SXMC FROM SPSXDEF WHERE SXID=P.SXID2)SXTYPE2,
                   B.DBSPBJ,'' HWGCKDM,X.ZCSP,B.PSBJ,k.SXBJ,B.FKBJ,B.SXVAL1,B.SXVAL2,K.LSDJ AS YJ,a.LSDJ,a.XSSL,nvl(a.jf,0) JF,B.JMSP_ID,A.SP_ID,((A.LSDJ)*A.XSSL - NVL(A.HTZKJE,0) -nvl(A.YXZKJE,0)) AMOUNTTOTAL,A.SELBJ,nvl(A.YXZKJE,0) YXZKJE,NVL(A.HTZKJE,0) HTZKJE ,a.cxdbh ,k.b2ckmsl - nvl(k.zdkcsl,0) kcsl,'" + SqlText(imgwebip) + @"'||(select max(T.PATH) from B2C_SPTP T where B.TPJLBH = T.JLBH and B.TPINX = T.INX " + tpggWhere + @") IMGURL,A.FDBH,(select mdmc as FDMC FROM B2C_MDDY WHERE ERPMDID=A.FDBH and SHDM=X.SHDM) FDMC,(select BMDM FROM BM WHERE DEPTID=K.DEPTID) BMDM,(SELECT ERPBMDM FROM BM WHERE DEPTID=K.DEPTID) ERPBMDM,X.SHDM,B.SZSPBJ,A.INX, NVL((select KEY from spxsm_dm where type=1 and xsmsp_id=A.SP_ID),(select KEY from spxsm_dm where type = 8 and xsmsp_id = A.SP_ID)) barcode ,(select KEY from spxsm_dm where type=0 and xsmsp_id=A.SP_ID) spcode    From b2c_cart A,spxsmkc k,SPXSM B, spxx x, SPKSM P where B.KSMSP_ID = P.KSMSP_ID and K.HSMSP_ID = X.SP_ID  and b.XSMSP_ID = k.xsmsp_id and b.status = 0 and a.fdbh=k.fdbh and a.sp_id=k.xsmsp_id";
            sql += @" AND A.id='" + SqlText(userid) + "' and A.DDLY='" + SqlText(ddly) + "'";
            // Any SELBJ other than the empty string, null included, limits the rows to A.SELBJ=1.
            // The value passed in is not itself used.
            if (SELBJ != "")
                sql += " and A.SELBJ=1";
            // Orders by branch first, then by the constant HWGCKDM column, then canbuy, then
            // newest DJSJ.
            sql += " order by a.fdbh,hwgckdm,canbuy,djsj desc";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 取dt购物车中的商品
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetShopCartDbProductList(string userid, string ddly, string imgwebip, string SELBJ, string tpgg)
        {
            string tpggWhere = "";
            if (!string.IsNullOrEmpty(tpgg))
                tpggWhere = " and  T.TPGG='" + SqlText(tpgg) + "'";

            // Limited to items with B.DBSPBJ=1. The cart meets spxsmkc only through SP_ID and not
            // FDBH, so an item with spxsmkc rows in several branches appears once per such row.
            // SXTYPE1, SXTYPE2, ZCSP, SXVAL1, SXVAL2 and kcsl are constants, and FDBH and the
            // columns after ERPBMDM in GetShopCartProductList are not selected. canbuy always uses
            // the status and sxbj test, whatever SXBJ holds.
            string sql = @"select " + (string.IsNullOrEmpty(SXBJ) ? "B.NAME" : "nvl((SELECT KEY SPXSM_NANME FROM SPXSM_NAME WHERE XSMSP_ID=B.XSMSP_ID and TYPE=getspnametype(" + SXBJ + ")),B.NAME)") + @" NAME,'' SXTYPE1,'' SXTYPE2,'' HWGCKDM,0 ZCSP,B.DBSPBJ,B.PSBJ,k.SXBJ,B.FKBJ,'' SXVAL1,'' SXVAL2,k.LSDJ AS YJ,a.LSDJ,a.XSSL,nvl(a.jf,0) JF,B.JMSP_ID,A.SP_ID,((A.LSDJ)*A.XSSL - NVL(A.HTZKJE,0) -nvl(A.YXZKJE,0)) AMOUNTTOTAL,A.SELBJ,nvl(A.YXZKJE,0) YXZKJE,NVL(A.HTZKJE,0) HTZKJE ,a.cxdbh , (  case when b.status=0 and k.sxbj!=0 then '1' else '0' end  ) canbuy,  '99999' kcsl,'" + SqlText(imgwebip) + @"'||(select max(T.PATH) from B2C_SPTP T where B.TPJLBH = T.JLBH and B.TPINX = T.INX " + tpggWhere + @") IMGURL,(SELECT ERPBMDM FROM BM WHERE DEPTID=K.DEPTID) ERPBMDM From b2c_cart A,SPXSM B,spxsmkc k where A.SP_ID=B.XSMSP_ID and b.xsmsp_id=k.xsmsp_id AND B.DBSPBJ=1 and b.status=0 ";
            sql += @" AND A.id='" + SqlText(userid) + "' and A.DDLY='" + SqlText(ddly) + "'";
            // Same SELBJ rule as in GetShopCartProductList.
            if (SELBJ != "")
                sql += " and A.SELBJ=1";
            // Has no FDBH in the ordering, because no branch column is selected.
            sql += " order by hwgckdm,canbuy,djsj desc";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 判断购物车中的商品是否含有购物袋
        /// 如果有购物袋则剔除
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable GetShopPackageList(string userId)
        {
            // Lists SPXSM items whose SXVAL1 and SXVAL2 are both '-1', with XJ as WEBXJ, or LSDJ
            // when WEBXJ is null, cheapest first. A branch's items appear only when the member has
            // a selected cart row there whose B2C_SPXSM SHDM is not '01', and only when no
            // selected cart row in that branch is itself such a '-1'/'-1' item. The -- comments
            // inside the verbatim string end at each line break, so the clauses on the following
            // lines still run.
            string sql = @"SELECT x.jmsp_id,x.xsmsp_id,K.LSDJ,NVL(K.WEBXJ,K.LSDJ) AS XJ,X.NAME,K.FDBH
                            FROM SPXSM X,spxsmkc k
                     where x.status = 0
                     and SXVAL2 = '-1'
                     AND SXVAL1 = '-1'"+(string.IsNullOrEmpty(SXBJ)?"" : "and bit(K.sxbj," + SXBJ + ")=1") + "and x.xsmsp_id = k.xsmsp_id" +
                        @" AND EXISTS (SELECT 1 FROM B2C_CART A,B2C_SPXSM B WHERE A.SELBJ=1 AND A.FDBH=K.FDBH AND A.FDBH=B.FDBH AND A.SP_ID=B.XSMSP_ID AND B.SHDM!='01' AND A.ID=:ID)   --剔除百货商品
                        AND ((SELECT COUNT(1) FROM B2C_CART A,SPXSM B WHERE A.SP_ID=B.XSMSP_ID AND A.SELBJ=1 AND x.status = 0 AND A.FDBH=K.FDBH and SXVAL2 = '-1' AND SXVAL1 = '-1' AND A.ID=:ID)=0) --已经存在购物袋，则不显示购物袋
                        order by XJ ASC";
            // Both :ID placeholders bind the same userId.
            DataTable dt = _dataProvider.ExecuteTable(sql, new { ID = userId });
            return dt;
        }


        /// <summary>
        /// 购物车中删除商品
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="jmsp_id_fdbhArr"></param>
        public bool DeleteShopCartProduct(string userid, string[] jmsp_id_fdbhArr)
        {
            string sql = "";
            string[] tmp = null;
            int i = 0;
            // Each entry has the form jmsp_id_fdbh: "123_07" splits into jmsp_id 123 and fdbh 07.
            // Entries that do not split into exactly two parts are skipped, so a jmsp_id that
            // contains an underscore is never deleted here.
            if (jmsp_id_fdbhArr != null && jmsp_id_fdbhArr.Length > 0)
            {
                for (int j = 0; j < jmsp_id_fdbhArr.Length; j++)
                {
                    tmp = jmsp_id_fdbhArr[j].Split('_');
                    if (tmp.Length == 2)
                    {
                        sql = "delete from b2c_cart where id='" + SqlText(userid) + "' and fdbh='" + SqlText(tmp[1]) + "' and sp_id in (select xsmsp_id from spxsm where jmsp_id='" + SqlText(tmp[0]) + "')";
                        // Row counts are added up in i. The result is i >= 0, which also holds
                        // when nothing runs, for example with a null or empty array.
                        i = i + _dataProvider.ExecuteNonQuery(sql);
                    }
                }
            }
            return i >= 0;
        }

        /// <summary>
        /// 购物车中删除所有商品
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="jmsp_id"></param>
        public bool DeleteShopCartProductAll(string userid, string jmsp_id)
        {
            // jmsp_id is a comma list, and SqlTextList quotes each trimmed part, so "12, 34"
            // becomes '12','34'. Removes the member's rows for every SPXSM item under those
            // jmsp_id values, across all branches and DDLY values.
            string sql = "delete from b2c_cart where id='" + SqlText(userid) + "' and sp_id in (select xsmsp_id from spxsm where jmsp_id in (" + SqlTextList(jmsp_id) + "))";
            return _dataProvider.ExecuteNonQuery(sql) >= 0;
        }

        /// <summary>
        /// 购物车中修改商品数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="xssl"></param>
        public bool EditShopCartProductNum(string userId, string jmsp_id, string xssl, string ddly, string fdbh)
        {
            // Replaces XSSL with the given text and does not add to it. The subquery is compared
            // with =, so it must return at most one xsmsp_id, or the database raises an error.
            // Returns true only when at least one row changed.
            string sql = "update b2c_cart set xssl='" + SqlText(xssl) + "' where sp_id=(select xsmsp_id from spxsm where jmsp_id='" + SqlText(jmsp_id) + "') and ddly='" + SqlText(ddly) + "' and fdbh='" + SqlText(fdbh) + "' and id='" + SqlText(userId) + "'";
            return _dataProvider.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 购物车中商品是否选中
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="userId"></param>
        public bool SelProduct(string flag, string userId, string jmsp_id, string ddly, string fdbh,string shdm)
        {
            // Any flag other than "1", null included, clears the selection.
            string fg = "0";
            if (flag == "1")
                fg = "1";
            // The base update is limited to the branch and the member, and each clause below
            // narrows it further.
            string sql = "update B2C_CART A set selbj=" + fg + " where fdbh='"+SqlText(fdbh)+"' and ID='" + SqlText(userId) + "'";
            // Only when selecting and SXBJ is set: rows whose item has no positive stock figure
            // stay unselected. The stock figure is the largest b2ckmsl less zdkcsl across its
            // spxsmkc rows.
            if (fg == "1" && !string.IsNullOrEmpty(SXBJ))
            {
                sql += @" and (select max(b2ckmsl - nvl(zdkcsl, 0)) kcsl from spxsmkc B where B.XSMSP_ID=A.SP_ID )>0";
            }
            // Only the empty string skips this filter, and then the change covers all of the
            // branch's items. A null jmsp_id still adds the clause.
            if (jmsp_id != "")
            {
                sql += " and sp_id=(select xsmsp_id from spxsm where jmsp_id='" + SqlText(jmsp_id) + "')";
            }
            // An empty ddly leaves DDLY unfiltered.
            if (ddly != "")
            {
                sql += " and ddly='" + SqlText(ddly) + "'";
            }
            // With shdm, only rows whose B2C_SPXSM entry for the same branch carries that SHDM are
            // changed.
            if (!string.IsNullOrEmpty(shdm))
            {
                sql += " and exists (select 1 from b2c_spxsm s where s.xsmsp_id=a.sp_id and a.fdbh=s.fdbh and s.shdm='" + SqlText(shdm) + "')";
            }
            return _dataProvider.ExecuteNonQuery(sql) > 0;
        }

        /// <summary>
        /// 判断购物车中哪些属于超市直邮商品
        /// </summary>
        /// <returns></returns>
        public DataTable SelectSP_SH(string userId, string ddly, string fdbh)
        {
            string sql = "";
            // Returns SP_ID and SHDM for the member's selected rows of one branch and DDLY. A cart
            // row gives one result row per B2C_SPXSM match on both item and branch.
            sql = "select C.SP_ID,S.SHDM from B2C_CART C,B2C_SPXSM S WHERE C.SP_ID=S.XSMSP_ID and s.fdbh=c.fdbh AND selbj=1 ";
            sql += " and c.fdbh='"+ SqlText(fdbh) + "'";
            sql += " and c.ddly='" + SqlText(ddly) + "' and c.id='" + SqlText(userId) + "'";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 判断购物车商品配送方式
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public int JudgeProductPsfs(string userId, string ddly)
        {
            // Collects SHDM and Psbj for the member's selected rows, reaching spxx through the
            // spxsmkc row of the cart's branch.
            string sql = @"SELECT x.shdm,S.Psbj FROM b2c_cart b,spxsm s,spxx x,SPXSMKC K where  x.sp_id=K.hsmsp_id AND K.XSMSP_ID=S.XSMSP_ID AND K.FDBH=B.FDBH and  b.sp_id=s.xsmsp_id  and b.ddly=:DDLY  and b.selbj=1  and b.id=:HYID ";
            // A null or empty ddly is treated as "0" by both queries.
            if (string.IsNullOrEmpty(ddly))
                ddly = "0";
            DataTable dt = _dataProvider.ExecuteTable(sql, new {DDLY=ddly, HYID=userId});

            // For DDLY 0, the rows of items with dbspbj=1 are added with SHDM fixed to '01'. The
            // second query selects the same two columns, so ImportRow fills them.
            if (ddly == "0")
            {
                string b2ccx_shdm = "SELECT '01' shdm,S.Psbj FROM b2c_cart b,spxsm s where  s.dbspbj=1 and  b.sp_id=s.xsmsp_id  and b.ddly='"+SqlText(ddly)+"' and b.selbj=1  and b.id='"+SqlText(userId)+"' ";
                DataTable dtCx = _dataProvider.ExecuteTable(b2ccx_shdm);              
                if(dtCx.Rows.Count > 0)
                {
                    foreach(DataRow dr in dtCx.Rows)
                    {
                        dt.ImportRow(dr);
                    }
                }
            }
            // No selected rows gives 1.
            if (dt == null || dt.Rows.Count <= 0)
            {
                return 1;
            }
            else
            {
                //如果是超市直邮则商品只能是同是直邮商品或平台商品
                DataView dv = dt.DefaultView;
                // Looks at distinct SHDM values: more than one, for example '01' and '02', gives
                // 2.
                DataTable dtshdm = dv.ToTable(true, "shdm");
                if (dtshdm.Rows.Count > 1)
                {
                    return 2;
                }
                else
                {
                    //如果不是超市直邮，则判断商品是否同时属于：配送|猫酷|猫酷外仓
                    //获取属于相应的DataRow
                    DataRow[] drArr = dt.Select("psbj in (1,2,4)");
                    if (null == drArr || drArr.Length <= 0)
                        return 0;
                    else
                    {
                        //获取属于相应的DataTable
                        DataTable dtArr = drArr.CopyToDataTable<DataRow>();
                        //获取配送方式名ID（无重复）
                        DataTable dtpsbj = dtArr.DefaultView.ToTable(true, "psbj");
                        //dtpsbj.Rows.Count>1表明商品属于同时多种配送方式
                        if (dtpsbj.Rows.Count > 1)
                            return 1;
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// 判断购物车商品的店铺
        /// </summary>
        public int JudgeProductMd(string userId,string ddly)
        {
            // Returns 1 when the member's selected rows for the DDLY span more than one branch,
            // and 0 otherwise, including when there are no rows. An empty ddly counts as "0".
            string sql = @"SELECT distinct b.fdbh FROM b2c_cart b  where b.ddly=:DDLY  and b.selbj=1  and b.id=:HYID ";
            if (string.IsNullOrEmpty(ddly))
                ddly = "0";
            DataTable dt = _dataProvider.ExecuteTable(sql, new { DDLY = ddly, HYID = userId });
            if (dt != null && dt.Rows.Count > 1)
            {
                return 1;
            }
            else
                return 0;
        }

        /// <summary>
        /// 判断购物车中商品平台及海外购条件
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool JudgePtAndHwg(string userId)
        {
            // Counts how many of DDLY 0, 5 and 8 occur among the member's selected rows. Two or
            // more, for example rows with DDLY 0 and 5, give true.
            string sql = @"SELECT count(distinct ddly) FROM b2c_cart where ddly in (0,5,8) and id='" + SqlText(userId) + "' and selbj=1";
            int i =int.Parse(_dataProvider.ExecuteTable(sql).Rows[0][0].ToString());
            if (i > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断购物车中海外购免税提交金额条件
        /// </summary>
        public decimal JudgeHwgJe(string userId)
        {
            // Totals XSSL*LSDJ plus PSJE over the selected DDLY 5 rows, with nulls read as 0: 2 ×
            // 50 plus 8 gives 108. The string form of the sum must parse as decimal.
            string sql = @"select nvl(sum(xssl*lsdj),0)+nvl(sum(nvl(psje,0)),0) from b2c_cart where ddly =5 and selbj=1 and id='" + SqlText(userId) + "'";
            decimal d = decimal.Parse(_dataProvider.ExecuteTable(sql).Rows[0][0].ToString());
            return d;
        }

        /// <summary>
        /// 判断购物车和海外购是否为不同的仓
        /// </summary>
        public bool JudgeHwgCK(string userId)
        {
            // True when the selected DDLY 5 rows reach more than one distinct HWGCKDM through
            // SPXX. A null HWGCKDM counts as one of the distinct values.
            string sql = @"SELECT DISTINCT(X.HWGCKDM) FROM B2C_CART C,SPXX X,SPXSM M,SPXSMKC K WHERE X.SP_ID=K.HSMSP_ID AND K.XSMSP_ID=M.XSMSP_ID AND C.SP_ID=M.XSMSP_ID AND C.DDLY=5 AND C.ID='" + SqlText(userId) + "' AND C.SELBJ=1";
            DataTable dt = _dataProvider.ExecuteTable(sql);
            if (dt.Rows.Count > 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断购物车海外购所属运输
        /// </summary>
        /// <returns></returns>
        public DataTable JudgeHwgSJ(string userId, string jlbh)
        {
            // Returns a single row of four sums from B2C_TMPDHDITEM for the record number and
            // member, each 0 when no rows match.
            string sql = @"select nvl(sum(hwgsj),0) hwgsj,nvl(sum(GSJE),0) GSJE,nvl(sum(ZZSJE),0) ZZSJE,nvl(sum(XFSJE),0) XFSJE from B2C_TMPDHDITEM " +
                        " where jlbh='" + SqlText(jlbh) + "' and hyid='" + SqlText(userId) + "'";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 判断海外购不允许存在多个店铺和数量为1的
        /// </summary>
        /// <returns></returns>
        public bool JudgeCartHwgDPDJ(string userId)
        {
            string sql = @"SELECT count(1),sum(xssl) FROM b2c_cart where ddly=5 and selbj=1 and id='" + SqlText(userId) + "'";
            // True only when the count of selected DDLY 5 rows is exactly one and the sum of their
            // XSSL reads "1". Both values are compared as their string forms.
            if (_dataProvider.ExecuteTable(sql).Rows[0][0].ToString() == "1" && _dataProvider.ExecuteTable(sql).Rows[0][1].ToString() == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取购物车总计笔数
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetCartSpsl(string userid, string ddly, string tpgg)
        {
            string sql = "";
            string sxbjWhere = "";
            // The SXBJ bit filter is left out for DDLY "13" and whenever SXBJ is empty.
            if (ddly != "13" && !string.IsNullOrEmpty(SXBJ))
            {
                sxbjWhere = @" and bit(K.sxbj,"+SXBJ+")=1";
            }

            // string.Format fills {0} with the filter or an empty string. The inner join to
            // B2C_SPTP on t.tpgg means items with no image of that TPGG are not counted, and an
            // item with several matching B2C_SPTP rows is counted once per row.
            sql = @"select count(1) SPSL
                        From b2c_cart A,
                            SPXSM B,
                            spxx x,
                            SPKSM P,
                            B2C_SPTP T,
                            SPXSMKC K
                    where B.KSMSP_ID = P.KSMSP_ID
                        AND B.XSMSP_ID=K.XSMSP_ID
                        AND A.SP_ID = B.XSMSP_ID
                        and K.HSMSP_ID = X.SP_ID
                        and B.TPJLBH = T.JLBH
                        and B.TPINX = T.INX
                        {0}
                        and b.status = 0
                        and a.fdbh = k.fdbh";
            sql += @" and A.id='" + SqlText(userid) + "' and A.DDLY='" + SqlText(ddly) + "' AND t.tpgg='" + SqlText(tpgg) + "'";
            return _dataProvider.ExecuteTable(string.Format(sql, sxbjWhere));
        }

        /// <summary>
        /// 获取海外购仓库名
        /// </summary>
        /// <returns></returns>
        public DataTable GetHwgCkdms()
        {
            // Returns every row of hwgckdef, with no filter.
            string sql = "select * from hwgckdef";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 查询商品选择赠品信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetSpCxxx(string hyid, string ddly)
        {
            // Union of two selections from B2C_HYSELZP for the member and DDLY. Rows with a
            // nonzero ZPID are joined to SPXSM to get JMSP_ID as spid, and rows with a null or
            // zero ZPID use the ZPID text as spid. TITLE comes from b2c_cxd records with status 2,
            // and UNION drops rows that are identical.
            string sql = @"select nvl(A.fjje,0) fjje,A.cont,A.cxjg,A.cxfs,A.selbj,A.selsl,A.zpid,B.JMSP_ID spid,yhqid,
                          (select distinct title from b2c_cxd where jlbh=cxdbh and status=2) as TITLE
                          from B2C_HYSELZP A,SPXSM B where A.ZPID=B.XSMSP_ID and nvl(ZPID,0)!=0 and HYID='" + SqlText(hyid) + "' and DDLY='" + SqlText(ddly) + @"'
                          union 
                          select nvl(z.fjje,0) fjje,z.cont,z.cxjg,z.cxfs,z.selbj,z.selsl,z.zpid,to_char(z.zpid) as spid,z.yhqid,
                          (select distinct title from b2c_cxd where jlbh=z.cxdbh and status=2) as TITLE 
                          from B2C_HYSELZP z where nvl(ZPID,0)=0 and HYID='" + SqlText(hyid) + "' and DDLY='" + SqlText(ddly) + "'";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// Checks the member's B2C_CARTSPCXITEM rows against B2C_CXD records with status 2, ZXR set
        /// and sysdate between KSRQ and JSRQ. The first limit that fails sets rMsg and returns
        /// false, and if none fails the result is true. rMsg is left unchanged on success.
        /// </summary>
        public bool GetSpCXXG_Result(string hyid, ref string rMsg)
        {
            // NVL turns a missing limit into -1, and the loop reads -1 as no limit.
            string sql = @"select A.CXFS,
                         A.TITLE,A.JLBH,
                         NVL(A.START_NUM,-1) START_NUM,
                         NVL(A.MAX_NUM,-1) MAX_NUM,
                         NVL(A.EACHNUM,-1) EACHNUM,
                         NVL(A.TOTALNUM,-1) TOTALNUM,
                         S.NAME,
                         S.XSMSP_ID,
                         B.XSSL
                    from B2C_CXD A, B2C_CARTSPCXITEM B, SPXSM S
                    where A.JLBH = B.CXDBH
                     AND B.SP_ID = S.XSMSP_ID
                     AND A.ZXR is not null
                     and sysdate >= A.KSRQ
                     and sysdate <= A.JSRQ
                     and A.STATUS = 2";
            sql += "AND B.ID='" + SqlText(hyid) + "'";
            DataTable dt = _dataProvider.ExecuteTable(sql);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string qgslimit = dt.Rows[i]["START_NUM"].ToString();//起购数量
                    string shlimit = dt.Rows[i]["MAX_NUM"].ToString();//上限数量
                    string ggchlimit = dt.Rows[i]["EACHNUM"].ToString();//个人限量
                    string xlzslimit = dt.Rows[i]["TOTALNUM"].ToString();//限量总数
                    string xssl = dt.Rows[i]["XSSL"].ToString();//销售数量
                    string jlbh = dt.Rows[i]["JLBH"].ToString();//记录编号
                    string cxfs = dt.Rows[i]["CXFS"].ToString();//促销方式
                    string cxmc = dt.Rows[i]["TITLE"].ToString();//促销名称
                    // Rows with any other CXFS pass without checks.
                    if (cxfs == "7" || cxfs == "8")
                    {
                        //起购数量验证
                        if (qgslimit != "-1" && int.Parse(xssl) < int.Parse(qgslimit))
                        {
                            // Reached when XSSL is below START_NUM, for example 2 against 5. Both
                            // values must parse as int.
                            rMsg = "商品：" + dt.Rows[i]["NAME"].ToString() + "参加了" + cxmc + ",单笔起订数量为" + qgslimit;
                            return false;
                        }
                        //上限数量
                        if (shlimit != "-1" && int.Parse(xssl) > int.Parse(shlimit))
                        {
                            // Reached when XSSL is above MAX_NUM, for example 12 against 10.
                            rMsg = "商品：" + dt.Rows[i]["NAME"].ToString() + "参加了" + cxmc + ",单笔最大数量为" + shlimit;
                            return false;
                        }
                        //个人限量
                        if (ggchlimit != "-1")
                        { 
                            // Counts this member's B2C_CXDCJJLITEM rows for the JLBH. The check
                            // fails once the count reaches EACHNUM: an EACHNUM of 3 with 3 rows
                            // fails.
                            int hyxg = int.Parse(_dataProvider.ExecuteTable("select count(1) from B2C_CXDCJJLITEM B where B.JLBH="+jlbh+" AND B.HYID='"+SqlText(hyid)+"'").Rows[0][0].ToString());
                            if(int.Parse(ggchlimit)-hyxg<=0)
                            {
                                rMsg = "商品：" + dt.Rows[i]["NAME"].ToString() + "参加了" + cxmc + ",每人活动限量" + ggchlimit + "次,您已参加" + hyxg + "次活动";
                                return false;
                            }
                        }
                        //促销总量
                        if (xlzslimit != "-1")
                        {
                            // Same test across all members: it fails when the JLBH's
                            // B2C_CXDCJJLITEM rows reach TOTALNUM.
                            int CXZS =int.Parse(_dataProvider.ExecuteTable("select count(1) from B2C_CXDCJJLITEM B where B.JLBH="+jlbh).Rows[0][0].ToString());//本活动已参加次数
                            if (int.Parse(xlzslimit) - CXZS <= 0)
                            {
                                rMsg = "商品：" + dt.Rows[i]["NAME"].ToString() + "参加了" + cxmc + ",限量已达上限,当前可参与次数为0";
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 海外商品是否可以进入普通商品下单验证
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetSpYFPD_Result(string hyid, ref string rMsg)
        {
            // Without hyid the query covers the selected rows of every member.
            string sql = "SELECT S.NAME,S.XSMSP_ID,X.WLDW,NVL(S.SPMZ,0) SPZL FROM B2C_CART C,SPXSM S,SPXX X,SPXSMKC K WHERE C.SELBJ=1 AND C.SP_ID=S.XSMSP_ID AND K.HSMSP_ID=X.SP_ID AND K.XSMSP_ID=S.XSMSP_ID";
            if (!string.IsNullOrEmpty(hyid))
            {
                sql += " and c.id='" + SqlText(hyid) + "'";
            }
            DataTable dt = _dataProvider.ExecuteTable(sql);

            int HwgNum = 0;//有效海外购商品数量
            int PtNum = 0;//有效普通商品数量
            decimal HwgZl = 0;//有效海外商品总重量

            if (dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    // Rows whose WLDW equals this fixed code add to HwgNum, and their SPZL (SPMZ,
                    // or 0) is added to HwgZl. All other rows add to PtNum.
                    if (dt.Rows[i]["WLDW"].ToString() == "002955")
                    {
                        HwgNum = HwgNum + 1;
                        HwgZl = HwgZl + decimal.Parse(dt.Rows[i]["spzl"].ToString());
                    }
                    else
                        PtNum = PtNum + 1;
                }
            }
            // Rows of both kinds return false with the message.
            if (HwgNum > 0 && PtNum > 0)
            {
                rMsg = "海外直邮商品请单独提交订单";
                return false;
            }
            // Rows of the WLDW kind alone also return false. rMsg becomes "1001" only when their
            // total SPZL is at most 1, for example 0.4 + 0.5 = 0.9, and otherwise it stays as
            // passed in.
            if (HwgNum > 0 && PtNum <= 0)
            {
                if (HwgZl <= 1)
                {
                    rMsg = "1001";//海外毛重小于1KG
                }
                return false;
            }

            // Reached only when no row has that WLDW, which includes having no selected rows at
            // all.
            return true;
        }

        /// <summary>
        /// 获取购物车商品优惠金额
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="sp_id"></param>
        /// <param name="ddly"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public bool GetShopCartProductYXZKJE(string userId, string sp_id, string ddly, string fdbh)
        {
            // True only when the member's row for the item, branch and DDLY has a YXZKJE above 0.
            // No row, or a zero value, gives false, and only the first row is read.
            string sql = "SELECT nvl(YXZKJE,0) YXZKJE FROM b2c_cart where sp_id='" + SqlText(sp_id) + "' and fdbh='" + SqlText(fdbh) + "' and ddly='" + SqlText(ddly) + "' and id='" + SqlText(userId) + "'";
            DataTable dt = _dataProvider.ExecuteTable(sql);
            decimal i = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                string ZKJE = dt.Rows[0]["YXZKJE"].ToString();
                i = decimal.Parse(ZKJE);
                if (i > 0)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public DataTable GetKJCxxx(string userId, string ddly)
        {
            return null;
        }

        #region 购物袋
        /// <summary>
        /// 获取购物袋分店数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <param name="fdbh"></param>
        /// <param name="shdm"></param>
        /// <returns></returns>
        public string GetZZgwShopCartNum(string userId, string ddly, string fdbh, string shdm)
        {
            string retn = "0";
            // Returns "0" without a query when any of the four arguments is null or empty.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(ddly) || string.IsNullOrEmpty(fdbh) || string.IsNullOrEmpty(shdm))
            {
                return retn;
            }

            // Sums XSSL over the member's selected rows in the branch and DDLY whose SPXSM status
            // is 0. nvl makes the sum "0" when nothing matches, so a row always comes back.
            string strSql = @"   select nvl(sum(a.xssl),0) spsl  From b2c_cart A, SPXSM B where  b.XSMSP_ID = a.sp_id  and b.status = 0 and a.selbj=1 and a.fdbh='"+SqlText(fdbh)+"' and A.DDLY = '"+SqlText(ddly)+@"' AND A.id = '" + SqlText(userId) + "' ";
            DataTable dtShopCartList = _dataProvider.ExecuteTable(strSql);
            if (dtShopCartList != null || dtShopCartList.Rows.Count != 0)
                retn = dtShopCartList.Rows[0]["SPSL"].ToString();
            return retn;
        }

        #endregion

        /// <summary>
        /// Returns the empty string for null and doubles each single quote, so a'b becomes a''b.
        /// The callers add the surrounding quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private static string SqlTextList(string values)
        {
            // Splits on commas, trims each part, passes it through SqlText and wraps it in single
            // quotes, so "a, b'c" becomes 'a','b''c'.
            return string.Join(",", (values ?? "").Split(',').Select(v => "'" + SqlText(v.Trim()) + "'"));
        }
    }
}
