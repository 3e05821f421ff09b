using System;
using System.Data;
using System.Text;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// 订单列表信息
    /// </summary>
    public class FrontOrderDAL : BaseDAL
    {
        /// <summary>
        /// Stores the given value in SXBJ, which GetDplSplist later pastes unquoted into its SQL as
        /// the argument of getspnametype, so the value must already be valid SQL text when the
        /// object is built.
        /// </summary>
        public FrontOrderDAL(string dhfs)
        {
            SXBJ = dhfs;
        }

        /// <summary>
        /// 订单列表
        /// </summary>
        /// <param name="UserId">会员ID</param>
        /// <param name="jlbh">订单编号</param>
        /// <param name="ddly">订单来源</param>
        /// <param name="ddlx">订单类型</param>
        /// <param name="statusstr">状态</param>
        /// <param name="fkqk">付款情况</param>
        /// <param name="search">搜索</param>
        /// <param name="pageSize">展示页面页数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="yhstatus">优惠状态</param>
        /// <param name="cnt">总数</param>
        /// <returns></returns>
        public DataTable GetOrderList(string UserId, string jlbh, string ddly, string ddlx, string statusstr, string fkqk, string search, string pageSize, string pageIndex, string yhstatus, ref int cnt)
        {
            // The query is built in two halves. builder holds the select list and builder1 holds
            // the from, where and order by clauses. They stay separate so the ZKJE column can be
            // added to the select list after the count query has been built from both halves. As a
            // result, only the paged query computes that sum.
            StringBuilder builder = new StringBuilder();
            StringBuilder builder1 = new StringBuilder();
            // Each order row is joined to every one of its item rows. Every selected column comes
            // from d or from a subquery keyed on the order, so distinct folds the item rows back
            // into one row per order. The display column is 'block' when ddly is null or 0 and
            // 'none' for any other source.
            builder.Append(" select distinct d.jlbh,d.psdjh,(select carrymc from b2c_carry where carryid=(select carryid from b2c_carrycompany  where id=d.psgssj)) as PsgsName,d.dhdbh,d.psfs,(select mc from b2c_define f where f.id=d.yhstatus and f.type=131) yhstatus,d.qhbj,case nvl(d.ddly,0) when 0 then 'block' else 'none' end display,d.fdbh,");
            // Return orders are stored with a negative dhsl, so the list always shows the quantity
            // as positive. For example, -3 is shown as 3.
            builder.Append(" case when d.dhsl<0 then abs(d.dhsl) else d.dhsl end dhsl,");
            // In Oracle, adding a number to a date adds days, so config row 3004 is read as hours
            // and divided by 24. For example, a value of 2 gives an order time plus 2/24 of a day,
            // which is two hours later.
            builder.Append(" d.dhrq+(select cur_val from b2c_bfconfig where jlbh=3004)/24 DZFJZSJ,");
            // The time left until that deadline is clamped at 0 once the deadline has passed, then
            // turned into a day-to-second interval. substr(…,12,8) takes the hh:mi:ss part of the
            // interval text, such as 01:30:00, so any whole days are not shown.
            builder.Append(" substr(NUMTODSINTERVAL((case when (dhrq + (select cur_val from b2c_bfconfig where jlbh = 3004) / 24) - sysdate <=0 then 0 else ( (dhrq + (select cur_val from b2c_bfconfig  where jlbh = 3004) / 24) - sysdate) end ), 'day'),12,8) DZFSYSJ,");
            // pjcont counts the items of the order that still have a kept quantity (spsl - thsl >
            // 0) and have no comment for that product on that order. It gives 1 when that count is
            // 0 and 0 otherwise. For example, two kept items with one commented gives a count of
            // 1, so pjcont is 0.
            builder.Append("   case nvl((select count(1)\r\n                       from b2c_dhditem di\r\n                      where di.jlbh = i.jlbh\r\n                        and (di.spsl - di.thsl) > 0\r\n                        and not exists\r\n                      (select 1\r\n                               from b2c_comment dc\r\n                              where dc.xsmsp_id = di.sp_id\r\n                                and dc.dhdbh = di.jlbh)),\r\n                     0)\r\n                  when 0 then\r\n                   1\r\n                  else\r\n                   0\r\n                end as pjcont,");
            // DDJE adds the delivery amount (PSJE) and HWGSJ to XSJE, treating a null PSJE or
            // HWGSJ as 0. Labels for source, payment method and payment state are looked up in
            // b2c_define under types 109, 105 and 101.
            builder.Append(" (select mc from b2c_define where type=109 and id=d.ddly) ddlyName,d.ddly,(D.XSJE+NVL(D.PSJE,0)+NVL(D.HWGSJ,0)) DDJE, d.dhr,d.shrmc,d.fkfs,(select mc from b2c_define where type=105 and id=d.fkfs) fkname,d.fkqk,");
            // The next column, canreturn, is 0 when the time since the order's step-4 row in
            // b2c_dhdzt is longer than config row 1604, or when ddly is 6, 11 or 12, and 1
            // otherwise. With no step-4 row, nvl substitutes sysdate, so the elapsed time is 0.
            builder.Append(" (select MC From b2c_define where type=101 and id=D.fkqk) as FKQKMC,to_char(d.dhrq,'yyyy-mm-dd hh24:mi:ss') as dhrq,d.status,d.ddlx,D.TGJLBH ");


            //1-退货可退
            builder.Append(
                @",case
  when ((sysdate -
       nvl((SELECT czrq
             FROM b2c_dhdzt z
            where step = 4
              and z.jlbh = d.jlbh),
           sysdate)) >
       (select con.cur_val
          from b2c_bfconfig con
         where con.jlbh = 1604)) or d.ddly in (6,11,12)then
   0
  else
   1
end canreturn");
            // These are comma joins with plain equality, so an order is listed only if each of its
            // items has matching sale, stock and product rows. The 1=1 lets every later optional
            // filter begin with " and".
            builder1.Append(" from b2c_dhd d,b2c_dhditem i,SPXSM x,SPXX S,SPXSMKC K  ");
            builder1.Append(" where 1=1");
            builder1.Append(" and d.jlbh = i.jlbh ");
            builder1.Append(" AND K.XSMSP_ID = I.SP_ID ");
            builder1.Append(" AND K.FDBH = I.FDBH ");
            builder1.Append(" AND S.SHDM = I.SHDM ");
            builder1.Append(" and i.sp_id = x.xsmsp_id " );
            builder1.Append(" and K.HSMSP_ID = S.SP_ID ");
            // Keeps orders that have no parent number in dhdbh, or whose dhdbh points to an order
            // that still exists in b2c_dhd.
            builder1.Append(" and (d.dhdbh is null or exists (select 1 from b2c_dhd M where m.jlbh=d.dhdbh))");
            if (!string.IsNullOrEmpty(jlbh))
            {
                // When ddlx is "1", the given number is treated as a parent order, and the query
                // returns the orders whose dhdbh equals it. Otherwise it must equal the order's
                // own jlbh.
                if (!string.IsNullOrEmpty(ddlx) && ddlx == "1")
                {
                    builder1.Append(" and d.jlbh in (select jlbh from b2c_dhd where dhdbh=" + ToSqlLiteral(jlbh) + ")");
                }
                else
                {
                    builder1.Append(" and d.jlbh=" + ToSqlLiteral(jlbh));
                }
            }
            // This applies whenever statusstr is anything but "thd", including null or empty.
            // Orders with payment method 0 or 4 must not have status 12. Method 1 orders are kept
            // when paid (fkqk 1) and not status 12, when unpaid (fkqk 0) and without a parent, or
            // when fkqk is 2, 3 or 5. yhstatus 7 is always excluded.
            if (statusstr != "thd")//非退货店订单
            {
                builder1.Append(" and ((d.fkfs in (0,4) and  d.status!=12) or (d.fkfs=1 and d.fkqk=1 and d.status!=12) or (d.fkfs=1 and d.fkqk=0 and d.dhdbh is null) or (d.fkfs=1 and d.fkqk in (2,3,5))) and nvl(d.yhstatus,0)<>7 ");
            }
            // The member id is compared as a quoted string after EscapeSql has doubled any single
            // quotes.
            if (!string.IsNullOrEmpty(UserId))
            {
                builder1.Append(" and d.dhr = '" + EscapeSql(UserId) + "' ");
            }
            if (!string.IsNullOrEmpty(ddly))
            {
                // nvl lets a caller pass "0" to match orders whose source or type is null.
                builder1.Append(" and nvl(d.ddly,0) = " + ToSqlLiteral(ddly));
            }
            if (!string.IsNullOrEmpty(ddlx))
            {
                builder1.Append(" and nvl(d.ddlx,0) = " + ToSqlLiteral(ddlx));
            }
            if (!string.IsNullOrEmpty(statusstr))
            {
                // Each known code adds its own fixed set of conditions. A non-empty code that is
                // not listed falls through to the final else, which only requires status >= 0.
                if (statusstr == "wfk")
                {
                    // The trailing + 0 appends the digit 0, so this clause ends in "= 0".
                    builder1.Append(" and d.dhsl>=0 and d.ddlx=0 and d.fkfs=1 and d.status=0 and nvl(d.fkqk,0) = " + 0);//未付款
                }
                else if (statusstr == "dqr")
                {
                    // An order waits for confirmation either at status 3 with delivery method 0
                    // (or null) or at status 8 with delivery method 1.
                    builder1.Append(" and d.dhsl>=0 and ((d.status=3 and nvl(d.psfs,0)=0) or (d.status=8 and nvl(d.psfs,0)=1) ) and ddlx=0 and fkfs=1");//待确认
                }
                else if (statusstr == "dzt")
                {
                    // Pickup orders are those with delivery method 3 at status 2. Here the
                    // unqualified dhsl resolves to the order table's column.
                    builder1.Append(" and nvl(d.psfs,0)=3 and dhsl>=0 and d.status=2 and d.ddlx=0 and d.fkfs=1");//待自提
                }
                else if (statusstr == "ywc")
                {
                    builder1.Append(" and d.dhsl>=0 and d.status=4 and nvl(d.psfs,0)=0 and d.ddlx=0 and d.fkfs=1");//已完成订单
                }
                else if (statusstr == "dfh")
                {

                    // Waiting to ship means the order is paid (fkqk 1) and its status is 0, 1, 2
                    // or 8, for delivery method 0 orders only.
                    builder1.Append(" and d.dhsl>=0 and d.status in(0,1,2,8) and nvl(d.fkqk,0)=1 and nvl(d.psfs,0)=0 and d.ddlx=0 and d.fkfs=1");//待发货
                }
                else if (statusstr == "dsh")
                {
                    builder1.Append(" and d.dhsl>=0 and d.status=3 and nvl(d.psfs,0)=0 and d.ddlx=0 and d.fkfs=1");//待收货
                }
                else if (statusstr == "yqx")
                {
                    builder1.Append(" and d.dhsl>=0 and d.status in(5,7,11) and nvl(d.psfs,0)=0 and d.ddlx=0 and d.fkfs=1");//已取消订单
                }
                else if (statusstr == "thd")
                {
                    // Return records are the ones with a negative quantity and ddlx 1. This is
                    // also the only code that skips the payment filter above.
                    builder1.Append(" and d.dhsl<0  and d.ddlx=1 and d.fkfs=1");//退货单
                }
                else if (statusstr == "dpj")  //未评价订单
                {
                    // An order is awaiting review when its status is 4 or 18, fkqk is 1 or 2, and
                    // its yhstatus is a displayed type-131 define. It must also have at least one
                    // item with a kept quantity and no comment for that product on that order. The
                    // inner subquery matches on the same member as the outer row.
                    builder1.Append(
@" and  ( d.status=4 or d.status=18) 
                                    and nvl(d.fkqk,0) in (1,2)
                                    and d.ddlx=0
                                    and d.yhstatus in (select id
                                           from b2c_define f
                                          where f.type = 131
                                            and f.xsbj = 1)
                            and  d.jlbh in (select distinct ab.jlbh
                             from b2c_dhditem aa, b2c_dhd ab
                            where ab.dhr = d.dhr
                              and aa.jlbh = ab.jlbh
                              and aa.spsl - aa.thsl > 0
                              and not exists
                            (select *
                                     from b2c_comment ac
                                    where ac.dhdbh = aa.jlbh
                                      and aa.sp_id = ac.xsmsp_id))");
                }
                else
                {
                    // This is the fallback for any status code not handled above.
                    builder1.Append(" and  d.status >=0 ");
                }
            }
            if (!string.IsNullOrEmpty(fkqk))
            {
                // fkqk may hold several comma-separated values. For example, "1,2" becomes in
                // ('1','2').
                builder1.Append(" and  d.fkqk in (" + ToSqlList(fkqk) + ")");
            }
            if (!string.IsNullOrEmpty(search))
            {
                // The search text is matched as a substring of either the order number or the
                // product name. Because it sits inside a LIKE pattern, any % or _ in the input
                // acts as a wildcard.
                builder1.Append(" and (d.jlbh like '%" + EscapeSql(search) + "%' or x.name like '%" + EscapeSql(search) + "%')");
            }
            // The order by is also kept inside the count subquery below, since both queries reuse
            // the same builder1 text.
            builder1.Append(" order by d.jlbh desc,dhrq desc");
            // The count wraps the complete distinct query, so cnt is the number of orders across
            // all pages, not the number of item rows.
            string cntsql = "select count(1) from (" + builder.ToString() + builder1.ToString() + ")";
            DataTable dtcnt = _dataProvider.ExecuteTable(cntsql);
            // cnt is set from the single row of the count result before the page is fetched.
            cnt = Convert.ToInt32(dtcnt.Rows[0][0]);
            // Because builder1 is appended only afterwards, this column lands after canreturn and
            // before the from clause. It is added only after the count has run.
            builder.Append(" ,(select sum(zkje) from b2c_dhditem where jlbh=d.jlbh) ZKJE");//优惠金额
            // int.Parse throws if pageSize or pageIndex is null or not an integer, after the count
            // query has already been run.
            return _dataProvider.ExecuteTable(int.Parse(pageSize), int.Parse(pageIndex), builder.ToString() + builder1.ToString(), null);
        }

        /// <summary>
        /// 商品列表
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="ddly"></param>
        /// <param name="tpgg">图片规格 B005小图,B002大图</param>
        /// <param name="imgwebip"></param>
        /// <returns></returns>
        public DataTable GetOrderItemSpList(string jlbh, string ddly, string tpgg, string imgwebip)
        {
            string sql = "";

            // The image filter is empty unless an image spec is given, in which case it restricts
            // B2C_SPTP rows to that TPGG value.
            string spTpguige = "";
            if (!string.IsNullOrEmpty(tpgg))
            {
                spTpguige = " and  T.TPGG='" + EscapeSql(tpgg) + "'";
            }

            // For sources 1, 6, 11 and 12, the image table is joined directly. An item then
            // appears once per matching image row and disappears if there is none.
            if (ddly == "1" || ddly == "6" || ddly == "11" || ddly == "12")
            {
                sql = "SELECT A.STATUS,D.FDBH,D.SPNAME,F.MDMC, D.INX,D.SP_ID,S.JMSP_ID,S.NAME,s.sxval1,s.sxval2,E.hh,D.CJJ,D.LSDJ,D.SPSL,D.XSJE,(D.LSDJ*D.SPSL) SPJE,'" + EscapeSql(imgwebip) + "'||T.PATH IMGURL,nvl(E.ZCSP,0) ZCSP,YZM,(SELECT min(CXFS) FROM B2C_DHDCX A,B2C_DHD B WHERE A.JLBH=B.JLBH AND A.JLBH=D.JLBH AND B.TGJLBH=A.CXDBH) CXFS" +
                    " FROM B2C_DHDITEM D,SPXSM S,B2C_SPTP T,B2C_DHD A ,B2C_SPXSM E,B2C_MDDY F" +
                            " WHERE D.SHDM=E.SHDM and D.SHDM = F.SHDM AND E.FDBH=F.ERPMDID AND D.FDBH=E.FDBH AND D.SP_ID = E.XSMSP_ID AND A.JLBH=D.JLBH AND S.XSMSP_ID=D.SP_ID  and S.TPJLBH = T.JLBH and S.TPINX = T.INX " + spTpguige;
            }
            else
            {
                // For all other sources, the image path comes from a correlated max(), so each
                // item appears once even without an image. Concatenating with null in Oracle then
                // leaves IMGURL as just the imgwebip prefix.
                sql = "SELECT A.STATUS,D.FDBH,F.MDMC,D.INX,D.SP_ID,D.SPNAME,S.JMSP_ID,S.NAME,s.sxval1,s.sxval2,E.hh,D.CJJ,D.LSDJ,D.SPSL,D.XSJE,(D.LSDJ*D.SPSL) SPJE,'" + EscapeSql(imgwebip) + "'|| (select max(T.PATH) from B2C_SPTP T where S.TPJLBH = T.JLBH and S.TPINX = T.INX " + spTpguige + ") IMGURL,nvl(E.ZCSP,0) ZCSP,YZM,(SELECT min(CXFS) FROM B2C_DHDCX A,B2C_DHD B WHERE A.JLBH=B.JLBH AND A.JLBH=D.JLBH AND B.TGJLBH=A.CXDBH) CXFS" +
                    " FROM B2C_DHDITEM D,SPXSM S,B2C_DHD A,B2C_SPXSM E,B2C_MDDY F" +
                            " WHERE A.JLBH=D.JLBH and D.SHDM=E.SHDM and D.SHDM = F.SHDM AND S.XSMSP_ID=D.SP_ID AND E.FDBH=F.ERPMDID AND D.FDBH=E.FDBH AND D.SP_ID = E.XSMSP_ID ";
            }
            // With no order number, no order filter is added, and items of every order are
            // returned.
            if (!string.IsNullOrEmpty(jlbh))
            {
                sql += " and D.JLBH=" + ToSqlLiteral(jlbh);
            }
            DataTable dt = _dataProvider.ExecuteTable(sql, null);
            return dt;
        }

        /// <summary>
        /// 各种订单状态数量
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public DataTable GetOrderStatusCnt(string UserId)
        {
            // The (+) marks make the orders the optional side. Every displayed type-100 status
            // therefore gets a row, and count(D.JLBH) counts only matched orders, so a status with
            // none shows 0.
            return _dataProvider.ExecuteTable("select count(D.JLBH) CNT,F.MC,F.ID from b2c_dhd d,b2c_define f where d.status(+)=f.id and f.type=100 and f.xsbj=1 and d.dhr(+)='" + EscapeSql(UserId) + "' group by f.id,F.MC ORDER BY F.ID");
        }
        /// <summary>
        /// 查询待处理订单数量
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetDclOrderCount(string userid)
        {
            // The result is one row selected from dual. Each column is a scalar count subquery
            // wrapped in nvl, so a subquery that returns no row reads as 0.
            string sql = "select ";
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl >= 0 and ddlx = 0 and fkfs = 1 and status = 0 and nvl(fkqk, 0) = 0),0) DFKCNT,";
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl>=0 and ((status=3 and nvl(psfs,0)=0) or (status=8 and nvl(psfs,0)=1)) and ddlx=0 and fkfs=1 ),0) DSHCNT,";
            // Unlike the other columns, this one counts by yhstatus 4. The group by returns no row
            // when nothing matches, which nvl turns into 0.
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + " and YHSTATUS=4  group by yhstatus),0) DZTCNT, ";
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl>=0 and status=4 and nvl(psfs,0)=0 and ddlx=0 and fkfs=1 ),0) YWCCNT,";
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl>=0 and status IN (5,7,11) and nvl(psfs,0)=0 and ddlx=0 and fkfs=1 ),0) YQXCNT,";
            // Waiting to ship here uses the same status set (0, 1, 2, 8), paid state and delivery
            // method as the "dfh" filter in GetOrderList.
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl>=0 and status IN (0,1,2,8) and nvl(fkqk, 0) = 1 and nvl(psfs,0)=0 and ddlx=0 and fkfs=1 ),0) DFHCNT,";
            // Return records are counted by negative quantity and ddlx 1, restricted to delivery
            // method 0 (or null).
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + "  and dhsl<0 and nvl(psfs,0)=0 and ddlx=1 and fkfs=1 ),0) THDCNT,";
            // The inner query groups by order number, so DPJCNT counts orders awaiting review, not
            // the item rows they contain.
            sql = sql + @" nvl((select count(1)
             from (select a.jlbh
                     from b2c_dhd a, b2c_dhditem i
                    WHERE DHR = " + ToSqlLiteral(userid) + @"
                      and a.jlbh = i.jlbh
                      and (a.STATUS = 4 or a.STATUS = 18)
                      and a.fkqk in (1, 2)
                      and a.ddlx = 0
                      and a.yhstatus in (select id
                                           from b2c_define f
                                          where f.type = 131
                                            and f.xsbj = 1)
                      and a.jlbh in
                          (select distinct ab.jlbh
                             from b2c_dhditem aa, b2c_dhd ab
                            where ab.dhr = a.dhr
                              and aa.jlbh = ab.jlbh
                              and aa.spsl - aa.thsl > 0
                              and not exists
                            (select *
                                     from b2c_comment ac
                                    where ac.dhdbh = aa.jlbh
                                      and aa.sp_id = ac.xsmsp_id))
                    group by a.jlbh)),
           0) DPJCNT";
            // dual supplies the single row that carries all of the scalar subqueries.
            sql += " from dual";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 根据订单来源、会员id 查询订单数量
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public DataTable GetOrderCount(string userid, string ddly)
        {
            // Each column repeats a GetOrderList status filter for one member and one source, plus
            // the payment rules. For DFKCNT, requiring fkfs 1, status 0 and fkqk 0 leaves only the
            // "fkqk 0 and no parent" branch of the payment rules to pass. So this column counts
            // unpaid orders without a parent.
            string sql = "select ";
            sql = sql + @" nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + @"  and ((fkfs = 0 and status != 12) or
                  (fkfs = 1 and fkqk = 1 and status != 12) or
                  (fkfs = 1 and fkqk = 0 and dhdbh is null) or
                  (fkfs = 1 and fkqk in (2, 3, 5)))
              and dhsl >= 0
              and ddlx = 0
              and fkfs = 1
              and status = 0
              and nvl(fkqk, 0) = 0),
           0) DFKCNT,";
            // DSHCNT counts only status 3 with delivery method 0, while GetDclOrderCount's DSHCNT
            // also counts status 8 with method 1.
            sql = sql + @" nvl((select count(1) cnt from b2c_dhd d WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + @"  and ((d.fkfs = 0 and d.status != 12) or
                  (d.fkfs = 1 and d.fkqk = 1 and d.status != 12) or
                  (d.fkfs = 1 and d.fkqk = 0 and d.dhdbh is null) or
                  (d.fkfs = 1 and d.fkqk in (2, 3, 5)))
              and nvl(d.yhstatus, 0) <> 7
              and d.dhsl >= 0
              and d.status = 3
              and nvl(d.psfs, 0) = 0
              and d.ddlx = 0
              and d.fkfs = 1),
           0) DSHCNT,";
            // The pickup count uses delivery method 3 and status 2, the same as the "dzt" list
            // filter.
            sql = sql + @" nvl((select count(1) cnt from b2c_dhd d WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + @"  and ((d.fkfs = 0 and d.status != 12) or
       (d.fkfs = 1 and d.fkqk = 1 and d.status != 12) or
       (d.fkfs = 1 and d.fkqk = 0 and d.dhdbh is null) or
       (d.fkfs = 1 and d.fkqk in (2, 3, 5)))
   and nvl(d.yhstatus, 0) <> 7
   and nvl(d.psfs, 0) = 3
   and dhsl >= 0
   and d.status = 2
   and d.ddlx = 0
   and d.fkfs = 1),
           0) DZTCNT, ";
            sql = sql + " nvl((select count(1) cnt from b2c_dhd d WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + " and dhsl>=0 and status=4 and nvl(psfs,0)=0 and ddlx=0 and fkfs=1),0) YWCCNT,";
            // The cancelled count also requires that any parent order still exists, matching the
            // parent check GetOrderList always applies.
            sql = sql + @" nvl((select count(1) cnt from b2c_dhd d WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + @"  and (d.dhdbh is null or exists
                   (select 1 from b2c_dhd M where m.jlbh = d.dhdbh))
              and ((d.fkfs = 0 and d.status != 12) or
                  (d.fkfs = 1 and d.fkqk = 1 and d.status != 12) or
                  (d.fkfs = 1 and d.fkqk = 0 and d.dhdbh is null) or
                  (d.fkfs = 1 and d.fkqk in (2, 3, 5)))
              and nvl(d.yhstatus, 0) <> 7
              and d.dhsl >= 0
              and d.status in (5, 7, 11)
              and nvl(d.psfs, 0) = 0
              and d.ddlx = 0
              and d.fkfs = 1),
           0) YQXCNT,";
            sql = sql + @" nvl((select count(1) cnt from b2c_dhd d WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + @"  and ((d.fkfs = 0 and d.status != 12) or
       (d.fkfs = 1 and d.fkqk = 1 and d.status != 12) or
       (d.fkfs = 1 and d.fkqk = 0 and d.dhdbh is null) or
       (d.fkfs = 1 and d.fkqk in (2, 3, 5)))
   and nvl(d.yhstatus, 0) <> 7
   and d.dhsl >= 0
   and d.status in (0, 1, 2, 8)
   and nvl(d.fkqk, 0) = 1
   and nvl(d.psfs, 0) = 0
   and d.ddlx = 0
   and d.fkfs = 1),
           0) DFHCNT,";
            // The return count has no payment-rule clause, just as the "thd" list filter skips it.
            sql = sql + " nvl((select count(1) cnt from b2c_dhd WHERE DHR=" + ToSqlLiteral(userid) + " and DDLY=" + ToSqlLiteral(ddly) + " and dhsl<0 and nvl(psfs,0)=0 and ddlx=1 and fkfs=1 ),0) THDCNT,";
            // As in GetDclOrderCount, the inner group by makes this count distinct orders awaiting
            // review, here limited to one source.
            sql = sql + @" nvl((select count(1)
             from (select a.jlbh
                     from b2c_dhd a, b2c_dhditem i
                    WHERE DDLY=" + ToSqlLiteral(ddly) + " and DHR = " + ToSqlLiteral(userid) + @"
                      and a.jlbh = i.jlbh
                      and (a.STATUS = 4 or a.STATUS = 18)
                      and a.fkqk in (1, 2)
                      and a.ddlx = 0
                      and a.yhstatus in (select id
                                           from b2c_define f
                                          where f.type = 131
                                            and f.xsbj = 1)
                      and a.jlbh in
                          (select distinct ab.jlbh
                             from b2c_dhditem aa, b2c_dhd ab
                            where ab.dhr = a.dhr
                              and aa.jlbh = ab.jlbh
                              and aa.spsl - aa.thsl > 0
                              and not exists
                            (select 1
                                     from b2c_comment ac
                                    where ac.dhdbh = aa.jlbh
                                      and aa.sp_id = ac.xsmsp_id))
                    group by a.jlbh)),
           0) DPJCNT";
            sql += " from dual";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="hyid">会员</param>
        /// <param name="status">订单状态</param>
        /// <returns></returns>
        public DataTable GetOrderDetail(string jlbh, string hyid, string status)
        {
            // ORDERNO joins '0', the store number, MPOSBH and ERPBH zero-padded to 10 characters,
            // so ERPBH 123 becomes 0000000123. As a scalar subquery, it expects at most one
            // B2C_DHD_ERP row per order. sumcjj is the order total minus the sum of its
            // B2C_DHDFKFS FKJE rows. fplx maps invoice codes 0, 1 and 2 to their labels. Because
            // S.TYPE=100 is written without (+), a row is kept only where the status has a
            // type-100 define entry. MDMC uses the store code of the first item row that rownum
            // returns.
            string sql = "select D.DDLX,(SELECT 0||D.FDBH||B.MPOSBH||lpad(B.ERPBH,10,'0') FROM B2C_DHD_ERP B WHERE B.JLBH=D.JLBH) ORDERNO,d.jlbh,d.psfs,nvl(d.HWGSJ,0) hwgsj,(select mc from b2c_define where type=102 and id=nvl(d.psfs,0)) psfsmc,d.fdbh,(select dhrq from b2c_dhd where jlbh=d.jlbh) as QXRQ,to_char(d.dhrq,'yyyy-MM-dd hh24:mi:ss') dhrq,\r\n          nvl(d.fkqk,0) fkqk,d.fkrq,d.fkfs,(select mc from b2c_define where type=105 and id=d.fkfs) fkfsmc,dhsl,xsje, nvl(psje,0) psje," +
                "nvl(xsje, 0) + nvl(d.HWGSJ,0) + nvl(psje, 0)-nvl((SELECT SUM(F.FKJE) FROM B2C_DHDFKFS F WHERE F.JLBH=D.JLBH),0) sumcjj,(D.XSJE+NVL(D.PSJE,0)) DDJE,\r\n          psdjh,psgssj,(select KDJKDM from b2c_carrycompany where id=nvl(d.psgssj,d.psgs)) as KDJKDM,d.ddly,d.tgjlbh,(select mc from b2c_ztdddef where id=nvl(d.ztdd,0)) as ztdd,\r\n          d.shrmc,d.shrmphone,d.shrphone,d.shraddress,d.bz,nvl(d.fp_status,0) fp_status,(select mc from b2c_carrycompany where id=d.psgssj) as PsgsName,\r\n          decode(f.fplx,'0','普通发票','1','增值税普通发票','2','增值税专用发票') fplx,\r\n          f.fpnr,f.fptype,f.fptt,f.z_nsrsbh,NVL(d.xwshrq,0) as xwshrq,d.status,s.MC statusmc,(select mc from b2c_define where type=131 and id=d.yhstatus) yhstatusmc,\r\n          f.status as FPZT,f.czrq FPRQ,\r\n          (select sum(lsdj*spsl) from b2c_dhditem where jlbh=d.jlbh) spje,\r\n          (select cur_val from b2c_bfconfig where jlbh=3004) ddzfsj,\r\n          (SELECT DEPT_NAME FROM bm WHERE deptid=d.deptid) GZINFO,\r\n          (SELECT MC FROM B2C_ZTDDDEF WHERE  id=d.ztdd) ZTMC,\r\n          (select sum(zkje) from b2c_dhditem where jlbh=d.jlbh) ZKJE,\r\n         (SELECT ADDRESS FROM B2C_ZTDDDEF WHERE  id=d.ztdd) ZTAddress,\r\n         (SELECT PHONE FROM B2C_ZTDDDEF WHERE  id=d.ztdd) ZTPHONE,\r\n         (select M.MDMC from B2C_MDDY M where M.erpmdid=d.fdbh and M.shdm =(select shdm from b2c_dhditem where jlbh=d.jlbh and rownum <2)) MDMC\r\n          from b2c_dhd d,b2c_dhdfpjl f,B2C_DEFINE s\r\n          where d.jlbh=f.jlbh(+) and d.status=s.id(+) AND S.TYPE=100 and d.ddlx in (0,1,3,4,5,6,7)";
            // All three filters are optional. With none given, every order of the listed ddlx
            // types is returned.
            if (!string.IsNullOrEmpty(jlbh))
            {
                sql += " and d.jlbh=" + ToSqlLiteral(jlbh);
            }

            if (!string.IsNullOrEmpty(hyid))
            {
                sql += " and d.dhr='" + EscapeSql(hyid) + "'";
            }
            if (!string.IsNullOrEmpty(status))
            {
                sql += " and d.status=" + ToSqlLiteral(status);
            }
            DataTable dt = _dataProvider.ExecuteTable(sql);
            return dt;
        }

        public DataTable GetOrderShortInfo(string jlbh)
        {
            // The payment deadline and the clamped hh:mi:ss time left use the same config row 3004
            // arithmetic as GetOrderList. KDJKDM falls back from psgssj to psgs when the first is
            // null.
            string sql = @"select jlbh,dhr,ddly,psdjh,psgssj,(select KDJKDM from b2c_carrycompany where id=nvl(d.psgssj,d.psgs)) as KDJKDM,
                           dhrq +  (select cur_val from b2c_bfconfig where jlbh = 3004) / 24  DZFJZSJ,
                           substr(NUMTODSINTERVAL((case when (dhrq +  (select cur_val from b2c_bfconfig where jlbh = 3004) / 24) -sysdate <= 0 then 0  else  ((dhrq + (select cur_val from b2c_bfconfig where jlbh = 3004) / 24) -sysdate)  end),  'day'), 12, 8) DZFSYSJ
                           from b2c_dhd d where 1=1 ";
            // An empty order number adds no filter, so every order is returned.
            if (!string.IsNullOrEmpty(jlbh))
            {
                sql += " and d.jlbh=" + ToSqlLiteral(jlbh);
            }
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable GetOrderGeneral(string jlbh)
        {
            // The inner join to b2c_hyxx means no row is returned if the order's member record is
            // missing.
            string sql = "select d.jlbh,d.shrmphone,d.ddly,d.dhsl,d.xsje,h.wool_name from b2c_dhd d,b2c_hyxx h where d.dhr=h.id and jlbh=" + ToSqlLiteral(jlbh);
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable GetOrderSPInfo(string parm, string ryid)
        {
            // This selects paid pickup orders (psfs 3, status 2) whose department belongs to the
            // staff member. Each order's items are folded into one text value of name*quantity
            // pairs by wm_concat.
            string sql = "select a.jlbh, (to_char(a.DHRQ,'yyyy-mm-dd hh24:mi:ss')) DHRQ , wmsys.wm_concat(b.spname||'*'||b.spsl) spname from b2c_dhd a, b2c_dhditem b,b2c_czybm c where a.status = 2 and a.psfs = 3 and a.ddlx = 0 and a.fkfs = 1 and a.fkqk = 1 and a.jlbh = b.jlbh and a.deptid=c.deptid";
            if (!string.IsNullOrEmpty(parm))
            {
                // A single search value is tried both as the receiver's phone and as the order
                // number.
                sql += " and (a.shrmphone = '" + EscapeSql(parm) + "' or a.jlbh='" + EscapeSql(parm) + "')";
            }
            // The staff filter is always added. A null ryid becomes an empty quoted literal
            // through ToSqlLiteral.
            sql += " and c.ryid=" + ToSqlLiteral(ryid) + " group by a.jlbh , a.DHRQ ";
            return _dataProvider.ExecuteTable(sql);
        }


        /// <summary>
        /// 自动完成订单查询
        /// </summary>
        /// <param name="pageSize">页面显示几个</param>
        /// <param name="pageIndex">页面索引</param>
        /// <param name="parameter">过滤参数</param>
        /// <param name="ryid">用户id</param>
        /// <param name="cnt">总数</param>
        /// <returns></returns>
        public DataTable GetList(int pageSize, int pageIndex, string[] parameter, string ryid, ref int cnt)
        {
            // parameter must have at least four entries: [0] the confirm mode, [1] the start date,
            // [2] the end date and [3] the order number. A shorter array throws on indexing. The
            // base query keeps paid pickup orders that are not status 12, whose product's SBID the
            // staff member has permission for through B2C_CZYSBQX. CZRQ is the time of the
            // status-log step that equals the current status.
            string sql = " SELECT DISTINCT A.JLBH, W.MDMC, A.STATUS, B.MC,to_char((SELECT CZRQ FROM B2C_DHDZT WHERE JLBH=A.JLBH AND STEP=A.STATUS), 'yyyy-mm-dd hh24:mi:ss') AS CZRQ,(select to_char(wm_concat(SPNAME || '*' || SPSL)) from B2C_DHDITEM WHERE JLBH=A.JLBH) SPNAME FROM B2C_DHD     A, B2C_DEFINE  B, B2C_DHDITEM C, B2C_SPXSM   D, b2c_czybm   F, B2C_MDDY    W, B2C_CZYSBQX X WHERE B.ID = A.STATUS AND B.TYPE = 100 AND DDLX = 0 AND W.ERPMDID = D.FDBH AND C.SHDM=D.SHDM AND W.SHDM=D.SHDM AND C.FDBH=D.FDBH AND C.JLBH = A.JLBH AND A.DEPTID = F.DEPTID  AND F.RYID = X.RYID AND A.FKQK = 1 AND A.PSFS = 3 AND C.SP_ID=D.XSMSP_ID AND X.SBID = D.SBID AND A.STATUS !=12";
            if (!string.IsNullOrEmpty(parameter[1]))
            {
                //开始日期筛选
                sql += " and  to_date(to_char(A.DHRQ, 'yyyy-mm-dd'), 'yyyy-mm-dd')>=to_date('" + EscapeSql(parameter[1]) + "','yyyy-mm-dd hh24:mi:ss')";
            }
            if (!string.IsNullOrEmpty(parameter[2]))
            {
                //结束日期筛选
                sql += " and  to_date(to_char(A.DHRQ, 'yyyy-mm-dd'), 'yyyy-mm-dd')<=to_date('" + EscapeSql(parameter[2]) + "','yyyy-mm-dd hh24:mi:ss')";
            }
            //是否可确认
            if (!string.IsNullOrEmpty(parameter[0]))
            {
                // "1" keeps status 4 only, "0" excludes status 4, "2" adds a no-op clause, and any
                // other value adds nothing.
                if (parameter[0] == "1")     //是否可以确认  1表示可以确认
                {
                    sql += "  AND A.STATUS=4";
                }
                else if (parameter[0] == "0")   //是否可以确认  0表示不可以确认  或者查询已确认订单
                {
                    sql += "  AND A.STATUS !=4 ";
                }
                else if (parameter[0] == "2")//查询全部订单
                {
                    sql += " AND 1=1 ";
                }
            }
            //过滤jlbh
            if (!string.IsNullOrEmpty(parameter[3]))
            {
                // Filters to one order number, compared as a quoted literal.
                sql += " and A.JLBH=" + ToSqlLiteral(parameter[3]);
            }
            //过滤是门店的订单
            if (!string.IsNullOrEmpty(ryid))
            {
                // The ORDER BY is appended only with the store filter. Without a ryid the list is
                // unsorted, and ORDER BY must stay last because nothing is appended after it.
                sql = sql + "  AND F.RYID =" + ToSqlLiteral(ryid) + " ORDER BY JLBH DESC";
            }
            // The count runs over the same text, including any ORDER BY. cnt is left unchanged if
            // no table or row comes back.
            DataTable dt = _dataProvider.ExecuteTable("select count(1) from (" + sql + ")");
            if (dt != null && dt.Rows.Count > 0)
            {
                cnt = int.Parse(dt.Rows[0][0].ToString());
            }
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, null);
        }

        /// <summary>
        /// 更新优惠状态
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="yhstatus"></param>
        /// <returns></returns>
        public bool UpdateYhstatus(string jlbh, string yhstatus)
        {
            // The values are passed as bind parameters named after the anonymous object's
            // properties. The method returns true when at least one order row was updated.
            return _dataProvider.ExecuteNonQuery("update b2c_dhd set yhstatus=:YHSTATUS where jlbh=:JLBH", new { JLBH = jlbh, YHSTATUS = yhstatus }) > 0;
        }

        /// <summary>
        /// 查询自提地址
        /// </summary>
        /// <returns></returns>
        public DataTable GetZTAddress()
        {
            // Returns only active pickup points (STATUS=1). Ordering by ID puts ID 0 first.
            string sql = string.Format(@"select ID,MC,ADDRESS,PHONE,DQDM,STATUS from B2C_ZTDDDEF where STATUS=1 ");
            //ID　为0 的放在最前面
            sql += " order by ID";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 查询自提地址
        /// </summary>
        /// <returns></returns>
        public DataTable GetZTAddress(string hyid, string ddly)
        {
            //订单根据所购商品所属门店查询自提记录，匹配商户代码
            string sql =
                @"select ID, MC, ADDRESS, PHONE, DQDM, STATUS from B2C_ZTDDDEF where STATUS = 1 and (instr(shdm,(SELECT distinct (x.shdm) || '#' || c.fdbh FROM b2c_cart c, spxsm s, spxx x,spxsmkc k
                           where c.sp_id=k.xsmsp_id and c.fdbh=k.fdbh and c.sp_id = s.xsmsp_id and k.hsmsp_id = x.sp_id and k.xsmsp_id=s.xsmsp_id and c.id = " + ToSqlLiteral(hyid) + " and c.ddly = " + ToSqlLiteral(ddly) + @" and rownum<=1 and c.selbj=1)) > 0 or shdm is null or shdm = '')";
            //ID　为0 的放在最前面
            sql += " order by ID";
            // The subquery builds a "shdm#fdbh" string from one selected cart row for this member
            // and source. A pickup point matches when its shdm contains that string, because instr
            // returns a position above 0, or when its shdm is null. With no selected cart row the
            // subquery is null, so only points with a null shdm remain.
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 查询订单的其它属性
        /// </summary>
        /// <returns></returns>
        public DataTable GetDefine(string type)
        {
            // type is quoted, and only displayed entries (xsbj=1) are returned.
            string sql = string.Format("select id,MC from b2c_define where type={0}", ToSqlLiteral(type));
            sql += " and xsbj=1";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 未评论商品明细列表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="tpgg"></param>
        /// <param name="imgwebip"></param>
        /// <returns></returns>
        public DataTable GetDplSplist(string jlbh, string tpgg, string imgwebip)
        {
            // Lists the items of a status-4 order that have no row in B2C_COMMENT for this order.
            // The name comes from SPXSM_NAME for the type returned by getspnametype(SXBJ), falling
            // back to S.NAME. The image is outer-joined, and nvl(T.TPGG, tpgg)=tpgg keeps an item
            // whose image spec matches or that has no joined image.
            string sql = @"SELECT D.SP_ID,nvl(X.ZCSP,0) ZCSP,S.JMSP_ID,D.FDBH,H.TGJLBH,D.CJJ," +
                "nvl((SELECT KEY SPXSM_NANME FROM SPXSM_NAME WHERE XSMSP_ID=S.XSMSP_ID and TYPE=getspnametype(" + SXBJ + ")),S.NAME) NAME,'" + EscapeSql(imgwebip) + "'||T.PATH IMGURL" +
                        @" FROM B2C_DHD H,B2C_DHDITEM D,SPXSM S,SPXX X,B2C_SPTP T,SPXSMKC K
                           WHERE H.JLBH=D.JLBH and D.FDBH=K.FDBH and S.XSMSP_ID=D.SP_ID and K.HSMSP_ID=X.SP_ID and k.xsmsp_id=s.xsmsp_id and S.TPJLBH = T.JLBH(+) and S.TPINX = T.INX(+) and nvl(T.TPGG,'" + EscapeSql(tpgg) + "')='" + EscapeSql(tpgg) + "' and D.JLBH=" + ToSqlLiteral(jlbh) + " and H.STATUS=4" +
                        @"
                           and D.SP_ID not in(SELECT XSMSP_ID FROM B2C_COMMENT C WHERE C.DHDBH=" + ToSqlLiteral(jlbh) + ")";
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DataTable GetOrder_jf(string key)
        {
            // Covers only source-7 orders, with product names joined in item order (inx) per
            // order.
            string sql = @"select a.jlbh,
                               listagg(b.spname, ',') within group(order by b.inx) spname,
                               c.mphone,
                               a.dhrq
                          from b2c_dhd a, b2c_dhditem b, b2c_hyxx c
                         where a.jlbh = b.jlbh
                           and a.dhr = c.id
                           and a.ddly = 7";
            //jlbh或手机号精确查询，商品名称模糊查询
            if (!string.IsNullOrEmpty(key))
            {
                // The key matches the order number or phone exactly, or a product name as a
                // substring. A name match keeps only the matching item rows, so spname then lists
                // only those items.
                sql += " and (a.jlbh = '" + EscapeSql(key) + "' or c.mphone = '" + EscapeSql(key) + "' or b.spname like '%" + EscapeSql(key) + "%') ";
            }
            sql += " group by a.jlbh, c.mphone, a.dhrq";
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable GetOrderDHDFKFS(string jlbh)
        {
            // Returns every payment row recorded for the order.
            string sql = "select * from b2c_dhdfkfs where jlbh=" + ToSqlLiteral(jlbh);
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 查询门店订单详细
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetTgOrderDetail(string userid, string jlbh)
        {
            // Returns verification records of a paid status-4 order from sources 1, 6, 11 or 12
            // that have no return number, for the given member and order. The status label comes
            // from b2c_define type 134, and the site details come from b2c_wldwsite through wldw
            // and wldwinx.
            string sql =
                @"select pg_encrypt_decrypt.DECRYPT_3KEY_MODE(T.VERIFY,1) YZM,F.MC STATUS,S.NAME FDMC,S.ADDRESS,S.PHONE,D.SHRMPHONE as MPHONE,
                            to_char(T.KSRQ,'yyyy-MM-dd hh24:mi:ss') KSRQ,to_char(T.JSRQ,'yyyy-MM-dd hh24:mi:ss') JSRQ,to_char(T.SYRQ,'yyyy-MM-dd hh24:mi:ss') SYRQ
                            from b2c_tuanverify t,b2c_dhd d,b2c_wldwsite s,b2c_define f
                            where t.dhdbh=d.jlbh and t.wldw=s.code and t.wldwinx=s.inx and t.status=f.id and f.type=134 and t.thdbh is null and d.ddly in (1,6,11,12) and d.ddlx=0 and d.fkqk=1 and d.status=4 and d.dhr=" +
                ToSqlLiteral(userid) + " and t.dhdbh=" + ToSqlLiteral(jlbh);
            return _dataProvider.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取订单位置
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public DataTable GetGzInfo(string userid, string ddly)
        {
            // One row per department name, listing the names of the member's selected cart
            // products for that source. Names are sorted and comma-joined. The values are passed
            // as bind parameters.
            string sql = @"select listagg(b.name, ',') within group(order by b.name) spname,
                                   c.dept_name as location
                              from b2c_cart a, spxsm b, bm c, spxsmkc d
                             where a.sp_id = b.xsmsp_id
                               and d.deptid=c.DEPTID
                               and a.fdbh=d.fdbh
                               and b.xsmsp_id = d.xsmsp_id
                               and a.id = :ID
                               and a.selbj = 1
                            and a.ddly = :DDLY
                             group by c.dept_name";
            return _dataProvider.ExecuteTable(sql, new { ID = userid, DDLY = ddly });
        }

        /// <summary>
        /// 查询订单列表
        /// </summary>
        public DataTable GetOrderList_tg(string pagesize, string pageindex, string yhstatus, string userid, string tpgg, ref int cnt, string imgwebip)
        {
            // Both the member and the image spec are required. Without either, the method returns
            // null and leaves cnt unchanged.
            if (string.IsNullOrEmpty(userid) || string.IsNullOrEmpty(tpgg))
            {
                return null;
            }
            //目前团购订单只有在线支付一种方式，所以不抹去哪种付款方式
            string sql = @"select count(1)
                          from b2c_dhd a, b2c_dhditem b, spxsm d, B2C_SPTP e
                         where a.jlbh = b.jlbh
                           and e.jlbh = d.tpjlbh
                           and e.inx = d.tpinx and a.ddlx=0 
and ddly=1
                           and e.tpgg = '" + EscapeSql(tpgg) + @"'
                           and b.sp_id = d.xsmsp_id
                           and a.dhr = " + ToSqlLiteral(userid);
            // jsrq is the earliest end date of the order's verification rows. yzm joins, for each
            // row, the decrypted code, its status and IDENTNO with underscores, and wm_concat then
            // joins those entries.
            string sql1 = @"select d.name,a.fkqk,
                               '" + EscapeSql(imgwebip) + @"' || e.PATH IMGURL,B.INX,B.SUBINX,
                               (select min(jsrq) from b2c_tuanverify where dhdbh=a.jlbh) jsrq,a.status,a.jlbh,
                               (select (wmsys.wm_concat(PG_ENCRYPT_DECRYPT.DECRYPT_3KEY_MODE(c.verify, 1) || '_' || c.status || '_' || C.IDENTNO))
                                from b2c_tuanverify c where dhdbh=a.jlbh) yzm
                          from b2c_dhd a, b2c_dhditem b, spxsm d, B2C_SPTP e
                         where a.jlbh = b.jlbh
                           and e.jlbh = d.tpjlbh
                           and e.inx = d.tpinx and a.ddlx=0 
and ddly=1
                           and e.tpgg = '" + EscapeSql(tpgg) + @"'
                           and b.sp_id = d.xsmsp_id
                           and a.dhr = " + ToSqlLiteral(userid);
            // The same yhstatus filter goes on both queries so the count matches the listed rows.
            if (!string.IsNullOrEmpty(yhstatus))
            {
                sql1 = sql1 + " and a.yhstatus = " + ToSqlLiteral(yhstatus);
                sql = sql + " and a.yhstatus = " + ToSqlLiteral(yhstatus);
            }
            // Grouping by item INX and SUBINX gives one row per order item and image path.
            sql1 += @" group by d.name,a.fkqk,
                                  e.PATH,
                                  a.status,a.jlbh,B.INX,B.SUBINX order by a.jlbh desc ";
            sql += @" group by d.name,a.fkqk,
                                  e.PATH,
                                  a.status,a.jlbh,B.INX,B.SUBINX";

            // TryParse leaves 0 when a value is null or not numeric, and that 0 is passed on as
            // the page size or index.
            int psize = 0;
            int.TryParse(pagesize, out psize);
            int pindex = 0;
            int.TryParse(pageindex, out pindex);
            // The count query runs first, and its rows are counted rather than read, because it
            // returns one count per group.
            DataTable dt = _dataProvider.ExecuteTable(sql);
            // The count query is grouped as the list is, so cnt is its number of groups. It is 0 when
            // nothing matches.
            if (dt.Rows.Count > 0)
            {
                cnt = dt.Rows.Count;
            }
            else
            {
                cnt = 0;
            }
            // Returns the requested page of the grouped item rows, newest order number first.
            return _dataProvider.ExecuteTable(psize, pindex, sql1, null);
        }

        /// <summary>
        /// 查询订单列表
        /// </summary>
        public object GetOrderList_jf(string pagesize, string pageindex, string yhstatus, string userid, string tpgg, ref int cnt, string imgwebip)
        {
            // Like GetOrderList_tg, but for source-7 orders, with no yhstatus filter and no
            // grouping. The same null guard applies, and cnt is left unchanged when it returns
            // null.
            if (string.IsNullOrEmpty(userid) || string.IsNullOrEmpty(tpgg))
            {
                return null;
            }
            string sql = @"select count(1)
                      from b2c_dhd a, b2c_dhditem b, spxsm d, B2C_SPTP e
                     where a.jlbh = b.jlbh
                       and e.jlbh = d.tpjlbh
                       and e.inx = d.tpinx
                       and e.tpgg = '" + EscapeSql(tpgg) + @"'
                       and b.sp_id = d.xsmsp_id
                       and a.ddly=7
                       and a.dhr = " + ToSqlLiteral(userid);
            string sql1 = @"select d.name,
                           '" + EscapeSql(imgwebip) + @"' || e.PATH IMGURL,
                           B.INX,
                           B.SUBINX,
                           a.status,
                           a.jlbh,a.xsje
                      from b2c_dhd a, b2c_dhditem b, spxsm d, B2C_SPTP e
                     where a.jlbh = b.jlbh
                       and e.jlbh = d.tpjlbh
                       and e.inx = d.tpinx
                       and e.tpgg = '" + EscapeSql(tpgg) + @"'
                       and b.sp_id = d.xsmsp_id
                       and a.ddly=7
                       and a.dhr = " + ToSqlLiteral(userid) + " order by a.jlbh desc";

            int psize = 0;
            int.TryParse(pagesize, out psize);
            int pindex = 0;
            int.TryParse(pageindex, out pindex);
            // This count is not grouped, so its single row holds the total number of item rows.
            DataTable dt = _dataProvider.ExecuteTable(sql);
            if (dt.Rows.Count > 0)
            {
                cnt = Convert.ToInt32(dt.Rows[0][0].ToString());
            }
            else
            {
                cnt = 0;
            }
            return _dataProvider.ExecuteTable(psize, pindex, sql1, null);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. For
            // example, it's becomes it''s. null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 生成带引号的SQL字符串常量
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            // Wraps the escaped value in single quotes, so 12 becomes '12'. Concatenating a null
            // in C# adds nothing, so null becomes two quotes with nothing between them.
            return "'" + EscapeSql(value) + "'";
        }

        /// <summary>
        /// 将逗号分隔的值生成SQL常量列表
        /// </summary>
        private static string ToSqlList(string values)
        {
            // A null list becomes the single empty quoted literal rather than an empty list.
            if (values == null)
            {
                return ToSqlLiteral(null);
            }
            // Each comma-separated part is trimmed and quoted, so "1, 2" becomes '1','2', and an
            // empty part becomes an empty quoted literal.
            string[] items = values.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = ToSqlLiteral(items[i].Trim());
            }
            return string.Join(",", items);
        }
    }
}
