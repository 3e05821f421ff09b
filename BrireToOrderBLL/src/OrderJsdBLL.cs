/*
 * Business-layer wrapper for settlement-document operations that delegates every query and update
 * to one OrderJsdDAL instance created in the constructor. Read methods mostly reject a null or
 * empty key up front and return null or an empty string without touching the DAL. Other reads pass
 * their arguments through unchanged. Multi-step writes (QR, QueRenJsdItem, JsdXntCheck,
 * JsdMakeManual) bracket their DAL calls with BeginTransaction and then CommitTransaction or
 * AbortTransaction on that same instance. They report failure through a bool plus an out message
 * and log through _log.
 */
using BrireTo.Order.DAL;
using System;
using System.Data;
using System.Web;

namespace BrireTo.Order.BLL
{
    public class OrderJsdBLL:BaseBLL
    {
        /// <summary>
        /// Single DAL instance shared by every method of this object, including the transaction
        /// calls, so the transactional methods rely on all their steps going through this same
        /// field.
        /// </summary>
        private OrderJsdDAL baseDAL ;
        public OrderJsdBLL()
        {
            baseDAL = new OrderJsdDAL();
        }

        /// <summary>
        /// 获取计算单未审核头行表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public String xntgjlbh(String jlbh){
            // Empty string is the result both for a null/empty jlbh and for whatever the DAL
            // returns, so callers cannot tell "no key given" from an empty lookup result by value
            // alone.
            String xntjlbh = "";
            if (!String.IsNullOrEmpty(jlbh))
            {
                xntjlbh = baseDAL.getxntgjlbh(jlbh);
            }
            return xntjlbh;
        }
        /// <summary>
        /// 获取某计算单明细及信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public System.Data.DataTable GetJsdShMx(String jlbh)
        {
            // Stays null when jlbh is null or empty; callers must check for null before reading
            // rows.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetJsdShMx(jlbh);
            }
            return mx;
        }
        /// <summary>
        /// 获取某计算单的支付方式
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public System.Data.DataTable GetJsdShFkfs(String jlbh)
        {
            // Same guard as GetJsdShMx: no DAL call and a null table when jlbh is null or empty.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetJsdShFkfs(jlbh);
            }
            return mx;
        }
        /// <summary>
        /// 根据费用代码获取费用名称
        /// </summary>
        /// <param name="ytdm"></param>
        /// <returns></returns>
        public String getytmc(String ytdm)
        {
            // Returns "" for a null or empty ytdm without querying, otherwise whatever name the
            // DAL yields.
            String ytmc = "";
            if (!String.IsNullOrEmpty(ytdm))
            {
                ytmc = baseDAL.getytmc(ytdm);
            }
            return ytmc;
        }

        public bool DelJsd(String jlbh, out string msg)
        {
            // The out parameter must be assigned before return; the value set here is replaced by
            // the DAL call's own out msg, so the caller sees the DAL's message. jlbh is passed
            // without the empty check the read methods use.
            msg = "";
            
            return baseDAL.DelJsd(jlbh, out msg);
            
        }
        /// <summary>
        /// 计算单审核
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool jsd_sh(String jlbh, string userId, out string msg)
        {
            // shxm is only used for the error log; it is not returned to the caller, who receives
            // msg instead.
            string shxm = ""; 
            msg = "";

            bool rs = baseDAL.shjsd(jlbh, userId, out msg,out shxm);
          
            if (!rs)
            {
                // Logging happens only on a false result; a successful review writes nothing here.
                // This method opens no transaction of its own, unlike JsdXntCheck below.
                _log.Error("审核计算单", jlbh, userId, shxm);
            }
            return rs;
        }
        /// <summary>
        /// 销账单户
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public bool dhd_cx(string jlbh, string dhdbh)
        {
            // Direct pass-through with no argument checks and no transaction handling in this
            // layer.
            return baseDAL.CXDHD(jlbh, dhdbh);
        }

        public System.Data.DataTable GetDHDMX(String jlbh, String dhdbh)
        {
            // Guard covers only jlbh; dhdbh is forwarded even when empty.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetDhdMX(jlbh, dhdbh);
            }
            return mx;
        }

        public System.Data.DataTable getdhdfkfs(String jlbh, String dhdbh)
        {
            // As with GetDHDMX, only jlbh is checked, and a null jlbh or empty jlbh yields a null
            // table.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.getdhdfkfs(jlbh, dhdbh);
            }
            return mx;
        }

        public bool IsXntgJsd(String jlbh)
        {
            // No null check, so the DAL receives jlbh exactly as given.
            return baseDAL.IsXntgJsd(jlbh);
        }
        /// <summary>
        /// 验收厂商提供结算单明细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq"></param>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public System.Data.DataTable GetXntgMx(String jlbh, String jzrq, string bmdm)
        {

            // jzrq and bmdm are forwarded unchecked; only an empty jlbh short-circuits to null.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetXntgMx(jlbh, jzrq, bmdm);
            }
            return mx;
        }
        /// <summary>
        /// 获取结算单明细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="jzrq"></param>
        /// <param name="bmdm"></param>
        /// <returns></returns>
        public System.Data.DataTable GetJsdMx(String jlbh, String jzrq,  string bmdm)
        {

            // Same guard pattern as GetXntgMx: null table for a null or empty jlbh, otherwise the
            // DAL result.
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetJsdMx(jlbh, jzrq , bmdm);
            }
            return mx;
        }

        public System.Data.DataTable GetJsdFkfs(String jlbh, String jzrq, string bmdm)
        {
            DataTable mx = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                mx = baseDAL.GetJsdFkfs(jlbh, jzrq, bmdm);
            }
            return mx;
        }
        /// <summary>
        /// 批量确认结算单
        /// 参数datatable里的数据为：  jsdbh  dhdbh  jzrq  bmdm
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool QR(System.Data.DataTable dt,out string rMsg )
        {
            // rs starts false, so an early return or an exception both report failure; the
            // rows-present check guarantees the loop below runs at least once.
            bool rs = false;
            rMsg = "";
            if (dt == null || dt.Rows.Count == 0)
            {
                // Null table and zero rows are treated alike and never open a transaction.
                rMsg = "没有数据";
                return rs;
            }

            string jsdbh = "";
            string dhdbh = "";
            string jzrq = "";
            string bmdm = "";
            try
            {
                // All rows are confirmed inside one transaction, so a failure on any row undoes
                // the rows already confirmed.
                this.baseDAL.BeginTransaction();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row must contain columns named jsdbh, dhdbh, jzrq and bmdm; a missing
                    // column throws and lands in the catch block.
                    jsdbh = dt.Rows[i]["jsdbh"].ToString();
                    dhdbh = dt.Rows[i]["dhdbh"].ToString();
                    jzrq = dt.Rows[i]["jzrq"].ToString();
                    bmdm = dt.Rows[i]["bmdm"].ToString();
                    
                    // rMsg is overwritten by each call, so after the loop it holds the message
                    // from the last row processed. Example: with three rows where row index 1
                    // returns false, the loop breaks at i = 1, row 2 is never attempted, rMsg
                    // carries row 1's message, and the transaction is aborted.
                    rs = baseDAL.jsd_qr(jsdbh, jzrq, dhdbh, bmdm, out rMsg);
                  
                    if (!rs)
                    {
                        break;
                    }
                }


                if (rs)
                {
                    this.baseDAL.CommitTransaction();
                }
                else
                {
                    this.baseDAL.AbortTransaction();
                }
            }
            catch (Exception _ex)
            {
                // Any exception, including a missing column or a DAL failure, aborts the whole
                // batch and replaces rMsg with a fixed message; the full table and exception go to
                // the log.
                this.baseDAL.AbortTransaction();
                rs = false;
                rMsg = "确认操作发生异常";
                _log.Error(" 结算确认", dt, _ex);
            }
            return rs;
        }
        /// <summary>
        /// 获取用途权限
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public String GetYtList(string userId, string shdm)
        {
            // Returns the DAL's string unchanged; GetHisJSD and GetNowJSD below take such a list
            // and return null when it is empty.
            return baseDAL.GetYtQx(userId, shdm);
        }

        public DataTable GetHisJSD(String ytlist)
        {
            // An empty ytlist (for example a user with no permitted codes) returns null instead of
            // querying.
            DataTable dt = null;
            if (!String.IsNullOrEmpty(ytlist))
            {
                dt = baseDAL.GetHisJSD(ytlist);
            }
            return dt;
        }

        public DataTable GetNowJSD(String ytlist)
        {
            // Same rule as GetHisJSD: null for a null or empty ytlist.
            DataTable dt = null;
            if (!String.IsNullOrEmpty(ytlist))
            {
                dt = baseDAL.GetNowJSD(ytlist);
            }
            return dt;
        }

        public DataTable GetJsdByBm(String jlbh)
        {
            // Null when jlbh is null or empty, otherwise the DAL's table.
            DataTable dt = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                dt = baseDAL.GetJsdByBm(jlbh);
            }
            return dt;
        }

        public DataTable GetJsdByDay(String jlbh,String bm)
        {
            // bm is passed through unchecked; only jlbh is guarded.
            DataTable dt = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                dt = baseDAL.GetJsdByDay(jlbh,bm);
            }
            return dt;
        }

        public DataTable GetjsdByDHD(String jlbh, String jzrq, string bm)
        {
            // jzrq and bm are forwarded as given; the guard is on jlbh only.
            DataTable dt = null;
            if (!String.IsNullOrEmpty(jlbh))
            {
                dt = baseDAL.GetjsdByDHD(jlbh, jzrq, bm);
            }
            return dt;
        }

        #region 新退供货相关方法

        /// <summary>
        /// 获取计算单表格数据
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdWshTable(int pageIndex, int pageSize, string jsdbh, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Paging and filter values are passed straight through; any range or empty-filter
            // handling is left to the DAL.
            return baseDAL.GetJsdWshTable(pageIndex, pageSize, jsdbh, mdid, bmdm, wldw, ksrq, jsrq);
        }

        /// <summary>
        /// 获取计算单书数据
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public int GetJsdWshCount(string jsdbh, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Takes the same filters as GetJsdWshTable minus paging, so the count and the page can
            // be computed from one set of filter values.
            return baseDAL.GetJsdWshCount(jsdbh, mdid, bmdm, wldw, ksrq, jsrq);
        }

        /// <summary>
        /// 查询计算单(二期)，已审核
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdYshTable(int pageIndex, int pageSize, string jsdbh, string ytdm, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            // Adds ytdm to the filter set used by the unreviewed query; GetJsdYshCount takes the
            // same filters for the matching total.
            return baseDAL.GetJsdYshTable(pageIndex, pageSize, jsdbh, ytdm, mdid, bmdm, wldw, ksrq, jsrq);
        }

        /// <summary>
        /// 计算单查询书
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public int GetJsdYshCount(string jsdbh, string ytdm, string mdid, string bmdm, string wldw, string ksrq, string jsrq)
        {
            return baseDAL.GetJsdYshCount(jsdbh, ytdm, mdid, bmdm, wldw, ksrq, jsrq);
        }

        /// <summary>
        /// 查询计算单下承担经销商，经销账单明细
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbh"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdItemTable(string jsdbh, string mdid, string bmdm, string wldw, string jzdbh, string ksrq, string jsrq)
        {
            // No guard here; empty filter strings reach the DAL as they are.
            return baseDAL.GetJsdItemTable(jsdbh, mdid, bmdm, wldw, jzdbh, ksrq, jsrq);
        }

        /// <summary>
        /// 获取计算单下承担经销商，对账单明细付款方式
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbh"></param>
        /// <param name="ksrq"></param>
        /// <param name="jsrq"></param>
        /// <returns></returns>
        public DataTable GetJsdFkfsItem(string jsdbh, string mdid, string bmdm, string wldw, string jzdbh, string ksrq, string jsrq)
        {
            // Same argument list as GetJsdItemTable, forwarded unchanged.
            return baseDAL.GetJsdFkfsItem(jsdbh, mdid, bmdm, wldw, jzdbh, ksrq, jsrq);
        }


        /// <summary>
        /// 计算单明细确认发生异常（明细确认和结算单确认）
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="jzdbhary"></param>
        /// <returns></returns>
        public bool QueRenJsdItem(string jsdbh, string mdid, string bmdm, string wldw, string[] jzdbhary)
        {
            // pass is true before the try so that only a false DAL result or an exception makes
            // the method fail.
            bool pass = true;

            try
            {
                this.baseDAL.BeginTransaction();
                // First step always runs with no bill numbers and flag "0"; the second step with
                // flag "1" runs only if this one succeeded.
                pass = baseDAL.QueRenJsdItem(jsdbh, mdid, bmdm, wldw, null, "0");

                // When jzdbhary is null or empty, the outcome depends on the "0" call alone.
                // Example: jzdbhary = {"A","B"} and the first call returns true → second call with
                // the array; if that returns false, both steps are rolled back together.
                if (pass && jzdbhary != null && jzdbhary.Length > 0)
                {
                    pass = baseDAL.QueRenJsdItem(jsdbh, mdid, bmdm, wldw, jzdbhary, "1");
                }

                if (pass)
                {
                    this.baseDAL.CommitTransaction();
                }
                else
                {
                    this.baseDAL.AbortTransaction();
                }
            }
            catch (Exception _e)
            {
                // On an exception both steps are undone; no message is returned to the caller,
                // only false, and the details go to the log.
                this.baseDAL.AbortTransaction();
                pass = false;
                _log.Error("结算单确认异常", jsdbh, bmdm, wldw, jzdbhary, _e);
            }

            return pass;
        }

        /// <summary>
        /// 计算单审核异常
        /// </summary>
        /// <param name="jsdbh"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool JsdXntCheck(string jsdbh,string mdid,string bmdm,string wldw,string userId,out string msg)
        {
            msg = "";
            string shxm = "";
            // Starts false so any path that skips the DAL call, such as an exception in
            // BeginTransaction, reports failure.
            bool pass = false;
            try {
            this.baseDAL.BeginTransaction();

           // msg and shxm both come from the DAL; msg is kept for the caller while shxm is only
           // logged on failure.
           pass = baseDAL.JsdXntCheck(jsdbh, mdid, bmdm, wldw, userId, out msg,out shxm);
            if (pass)
            {
                this.baseDAL.CommitTransaction();
            }
            else
            {
                // On a false result the DAL's msg is left as is, unlike JsdMakeManual, which
                // replaces it.
                this.baseDAL.AbortTransaction();
                _log.Error("结算单审核-error", jsdbh, bmdm, wldw, userId, shxm);
            }
        }
        catch (Exception _p) {

                pass = false;
                this.baseDAL.AbortTransaction();
                _log.Error("结算单审核-error", jsdbh, bmdm, wldw, userId, _p);
                // An exception replaces whatever msg the DAL may have set with a fixed message.
                msg = "此操作已发异常";
            }

            return pass;
        }

        /// <summary>
        /// 生成结算单异常
        /// </summary>
        /// <param name="Ytdm"></param>
        /// <param name="mdid"></param>
        /// <param name="bmdm"></param>
        /// <param name="wldw"></param>
        /// <param name="userId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool JsdMakeManual(string Ytdm, string mdid, string bmdm, string wldw, string userId, out string msg)
        {
            msg = "";
            string shxm = "";
            bool pass = false;
            try
            {
                this.baseDAL.BeginTransaction();

                // Wrapped in its own transaction so the DAL's work is committed only on a true
                // result.
                pass = baseDAL.JsdMakeManual(Ytdm, mdid, bmdm, wldw, userId, out msg, out shxm);
                if (pass)
                {
                    this.baseDAL.CommitTransaction();
                }
                else
                {
                    this.baseDAL.AbortTransaction();
                    // The DAL's msg is discarded on a false result and replaced with a fixed
                    // message; the DAL's shxm is written to the log.
                    msg = "操作失败";
                    _log.Error("结算单生成-error", Ytdm, bmdm, wldw, userId, shxm);
                }
            }
            catch (Exception _p)
            {

                pass = false;
                this.baseDAL.AbortTransaction(); 
                
                _log.Error("结算单生成-error", Ytdm, bmdm, wldw, userId, _p);
                // Exception path mirrors JsdXntCheck: abort, log, and a fixed message for the
                // caller.
                msg = "此操作已发异常";
            }

            return pass;
        }

        /// <summary>
        /// 厂商与总仓往来货品验收(物流单位)
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzWldw()
        {
            // Parameterless lookups; this and the two methods below return the DAL's table
            // directly with no transaction or checks.
            return baseDAL.GetTgyzWldw();
        }

        /// <summary>
        /// 厂商与总仓往来货品验收(费用)
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzFd()
        {
            return baseDAL.GetTgyzFd();
        }

        /// <summary>
        /// 厂商往来货品验收(部门)
        /// </summary>
        /// <returns></returns>
        public DataTable GetTgyzBm()
        {
            return baseDAL.GetTgyzBm();
        }
        #endregion
    }
}
