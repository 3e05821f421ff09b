/*
 * Lines and products are tied to the CRM through the B2C_MDDY store mapping, matched on branch and
 * merchant, and ItemSql is one query text filled in for real and temporary orders. The discount
 * methods change line amounts, after which the header totals are recomputed with
 * UpdateOrderMemberDiscount. The CRM step log and CRM ids are saved by trying an update and
 * inserting when nothing was updated, and the payment-split methods report errors through msg
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Data of the CRM hand-over of orders: which lines go to the CRM, the CRM step log (B2C_DHDCRMZT),
    /// the CRM ids of an order (B2C_DHD_CRM) and the payments the CRM splits over the lines (B2C_DHDSPFKFS).
    /// A line goes to the CRM when its store (B2C_MDDY by FDBH and SHDM) has a CRM store id.
    /// </summary>
    public class CrmOrderDAL : BaseDAL
    {
        /// <summary>
        /// Placeholders are the order-source expression, the discount expression and the line
        /// table; lines whose store has no CRM id or whose product has no B2C_SPXSM row for that
        /// branch are left out. BMDM is the highest code of the product's department, else the
        /// line's own ERPBMDM.
        /// </summary>
        private const string ItemSql = @"select {0} DDLY,A.SUBINX,A.INX,A.SP_ID XSMSP_ID,A.SPSL XSSL,A.XSJE,{1} ZKJE,A.SHDM,A.FDBH,
                nvl((select max(BMDM) from BM where DEPTID=C.DEPTID),A.ERPBMDM) BMDM,C.XSMSPCODE,C.ERPHSMSP_ID ERPHSMSPCODE,
                Y.ERPMDID,Y.CRMMDID,Y.CRMSHDM,Y.CRMMDID ZZCRMMDID,Y.CRMSHDM ZZCRMSHDM,Y.SKTNO,Y.ZZSKTNO
            from {2} A,B2C_SPXSM C,B2C_MDDY Y
            where A.SP_ID=C.XSMSP_ID and A.FDBH=C.FDBH and Y.ERPMDID=A.FDBH and Y.SHDM=A.SHDM and Y.CRMMDID is not null and A.JLBH=:JLBH
            order by A.SUBINX,A.INX";

        /// <summary>订单(或临时单)是否有要走CRM的商品</summary>
        public bool OrderProductIsUserdCrm(string jlbh, bool isTmpDhd)
        {
            // Same store condition as ItemSql but without the product join, so a line can count
            // here even when GetCrmOrderItem would not return it.
            string sql = "select count(1) from " + (isTmpDhd ? "B2C_TMPDHDITEM" : "B2C_DHDITEM")
                + " A,B2C_MDDY Y where Y.ERPMDID=A.FDBH and Y.SHDM=A.SHDM and Y.CRMMDID is not null and A.JLBH=:JLBH";
            return Convert.ToInt32(_dataProvider.ExecuteTable(sql, new { JLBH = jlbh }).Rows[0][0]) > 0;
        }

        /// <summary>订单(或临时单)要上传CRM的商品</summary>
        public DataTable GetCrmOrderItem(string jlbh, bool isTmpOrder)
        {
            // Temporary orders get the constants '0' for DDLY and 0 for ZKJE; real orders read
            // DDLY from their header and ZKJE from the line.
            string sql = isTmpOrder
                ? string.Format(ItemSql, "'0'", "0", "B2C_TMPDHDITEM")
                : string.Format(ItemSql, "(select DDLY from B2C_DHD where JLBH=A.JLBH)", "A.ZKJE", "B2C_DHDITEM");
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }

        /// <summary>单个商品在分店的CRM编码与CRM门店</summary>
        public DataTable GetCrmProductInfo(string xsmsp_id, string storeCode, string fdbh)
        {
            // The left join keeps the product when its store has no mapping, and CRMMDID then
            // falls back to storeCode.
            string sql = @"select C.XSMSP_ID,C.FDBH,C.XSMSPCODE,nvl(Y.CRMMDID,:STORECODE) CRMMDID
                from B2C_SPXSM C left join B2C_MDDY Y on Y.ERPMDID=C.FDBH and Y.SHDM=C.SHDM where C.XSMSP_ID=:XSMSP_ID and C.FDBH=:FDBH";
            return _dataProvider.ExecuteTable(sql, new { XSMSP_ID = xsmsp_id, FDBH = fdbh, STORECODE = storeCode });
        }

        /// <summary>一组商品在各分店的CRM信息</summary>
        public DataTable GetCrmProductInfoList(List<string> xsmspIds)
        {
            var args = new Dictionary<string, object>();
            // Each id gets its own bind name: two ids give "in (:P0,:P1)".
            foreach (string id in xsmspIds) args["P" + args.Count] = id;
            // An empty list binds a single null, so the SQL stays valid and returns no rows.
            if (args.Count == 0) args["P0"] = null;
            string sql = @"select C.XSMSP_ID,C.FDBH,C.SHDM,C.XSMSPCODE,C.ERPHSMSP_ID ERPHSMSPCODE,(select max(BMDM) from BM where DEPTID=C.DEPTID) BMDM,
                Y.ERPMDID,Y.CRMMDID,Y.CRMSHDM,Y.CRMMDID ZZCRMMDID,Y.CRMSHDM ZZCRMSHDM
                from B2C_SPXSM C,B2C_MDDY Y where Y.ERPMDID=C.FDBH and Y.SHDM=C.SHDM and C.XSMSP_ID in (" + string.Join(",", args.Keys.Select(k => ":" + k)) + ")";
            return _dataProvider.ExecuteTable(sql, args);
        }

        /// <summary>商户是否扣减满减(微信红包)金额: appSetting "MJYHShList" 里的商户(逗号分隔)</summary>
        public bool GetMJYHFlag(string shdm)
        {
            // Entries are trimmed and then compared exactly, case included.
            return (ConfigurationManager.AppSettings["MJYHShList"] ?? "").Split(',').Select(s => s.Trim()).Contains(shdm);
        }

        /// <summary>订单的付款方式及对应的ERP收款方式</summary>
        public DataTable GetDhdFkfs(string jlbh)
        {
            // ERPFKFS is the largest ERP mapping of the payment method among merchants with at
            // least one line in the order, or null when there is none.
            string sql = @"select F.FKFS,F.FKJE,F.YFJE,F.YHQID,F.FKFSNAME,(select max(D.ERPFKFS) from B2C_FKFSDZ D where D.B2CFKFS=F.FKFS
                and exists(select 1 from B2C_DHDITEM M where M.SHDM=D.SHDM and M.JLBH=F.JLBH)) ERPFKFS from B2C_DHDFKFS F where F.JLBH=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }

        /// <summary>删除订单的电子券付款方式</summary>
        public void DeleteYhqFkfs(string jlbh)
        {
            // A YHQID of -1 or null marks a payment without a coupon, matching the -1
            // CrmBackUpdate writes.
            _dataProvider.ExecuteNonQuery("delete from B2C_DHDFKFS where JLBH=:JLBH and nvl(YHQID,-1)<>-1", new { JLBH = jlbh });
        }

        /// <summary>会员折扣计入订单商品</summary>
        public void UpdateOrderItemMemberDiscount(string jlbh, string dhdItemInx, float memberDiscount)
        {
            // Right-hand sides read the old row, so xsje 100, spsl 3 and ZK 10 give xsje 90, cjj
            // 30 and zkje raised by 10; UpdateOrderMemberDiscount then brings the header totals in
            // line.
            _dataProvider.ExecuteNonQuery("update B2C_DHDITEM set xsje=xsje-:ZK,cjj=round((xsje-:ZK)/spsl,2),zkje=nvl(zkje,0)+:ZK where jlbh=:JLBH and inx=:INX",
                new { JLBH = jlbh, INX = dhdItemInx, ZK = memberDiscount });
        }

        /// <summary>会员折扣后重算订单数量与金额</summary>
        public void UpdateOrderMemberDiscount(string jlbh)
        {
            // Header quantity and amount become sums over all its lines; an order without lines
            // gets null for both.
            _dataProvider.ExecuteNonQuery("update B2C_DHD A set DHSL=(select sum(SPSL) from B2C_DHDITEM where jlbh=A.JLBH),xsje=(select sum(xsje) from B2C_DHDITEM where jlbh=A.JLBH) where A.jlbh=:JLBH",
                new { JLBH = jlbh });
        }

        /// <summary>记录CRM步骤: 有该步骤则更新, 否则新增</summary>
        public bool CrmOrderHandle(B2C_DHDCRMZTInfo ztinfo, ref string msg)
        {
            try
            {
                var dao = _dataProvider.GetDao();
                // The insert runs only when the update touched no row; either one succeeding
                // returns true.
                return dao.Update(ztinfo) > 0 || dao.Insert(ztinfo) > 0;
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("CrmOrderHandle", ztinfo.JLBH, e);
                return false;
            }
        }

        /// <summary>保存订单的CRM单号/交易号/记账标记: 有则更新, 否则新增</summary>
        public bool CrmOrderInfo(B2C_DHD_CRMInfo info)
        {
            var dao = _dataProvider.GetDao();
            // Same update-then-insert order as CrmOrderHandle, but errors are not caught here.
            return dao.Update(info) > 0 || dao.Insert(info) > 0;
        }

        /// <summary>执行 B2CSPLITSPSKFS: 把订单付款分摊到商品</summary>
        public bool Proc_SplitSKSFInfo(Proc_B2CSPLITSPSKFSInfo splitinfo, ref string msg)
        {
            try
            {
                var ret = (Proc_B2CSPLITSPSKFSInfo)_dataProvider.ExecuteProcedure("B2CSPLITSPSKFS", typeof(Proc_B2CSPLITSPSKFSInfo), splitinfo);
                // No result, or the literal text "null", means no error; otherwise the error
                // message is used, then the user message. Success means this message ended up
                // empty.
                msg = ret == null || ret.V_ERRORMSG == "null" ? "" : (ret.V_ERRORMSG ?? ret.V_YHMSG ?? "");
                return string.IsNullOrEmpty(msg);
            }
            catch (Exception e)
            {
                msg = e.Message;
                _log.Error("B2CSPLITSPSKFS ERROR--", e);
                return false;
            }
        }

        /// <summary>CRM返回的商品付款分摊写入 B2C_DHDSPFKFS (isClearExistRecord 时先清除原有记录)</summary>
        public bool CrmBackUpdate(string jlbh, List<CrmSpFkfsItem> spfkfsList, bool isClearExistRecord, ref string msg)
        {
            // Only a transaction started here is committed or rolled back here; inside a caller's
            // transaction that caller decides.
            bool ownTran = !_dataProvider.IsTransaction;
            try
            {
                if (ownTran) _dataProvider.BeginTransaction();
                if (isClearExistRecord) _dataProvider.ExecuteNonQuery("delete from B2C_DHDSPFKFS where JLBH=:JLBH", new { JLBH = jlbh });
                foreach (CrmSpFkfsItem item in spfkfsList)
                {
                    // Keys are copied from the order line whose INX is article_inx, so an index
                    // without a line inserts nothing; YFJE is 0, FKFSNAME comes from B2C_FKFS and
                    // an empty yhqid is stored as -1.
                    _dataProvider.ExecuteNonQuery(@"insert into B2C_DHDSPFKFS (JLBH,INX,SUBINX,SP_ID,SKFS,FKJE,YFJE,YHQID,FKFSNAME)
                        select JLBH,INX,SUBINX,SP_ID,:SKFS,:FKJE,0,:YHQID,(select NAME from B2C_FKFS where ID=:SKFS) from B2C_DHDITEM where JLBH=:JLBH and INX=:INX",
                        new { JLBH = jlbh, INX = item.article_inx, SKFS = item.pay_type, FKJE = item.amount, YHQID = string.IsNullOrEmpty(item.yhqid) ? "-1" : item.yhqid });
                }
                if (ownTran) _dataProvider.CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                if (ownTran) _dataProvider.AbortTransaction();
                msg = e.Message;
                _log.Error("CrmBackUpdate", jlbh, e);
                return false;
            }
        }
    }
}
