/*
 * Provides the order operations for the middle platform: check, cancel and ship. Each returns a
 * bool and sets a message through rMsg. When an exception is caught, each method logs it through
 * _log and returns false. Only the check method puts a failure message in rMsg; the other two
 * leave it empty. The constructor sets baseDAL to null and then calls GetBfplatConfig.
 */
using System;

using BrireTo.Order.EntifyModel;
using BrireTo.Order.DAL;

using Erplib;

namespace BrireTo.Order.BLL
{
    public class BfplatBLL : BaseBLL
    {

        private ErpOrderDAL baseDAL;

        private bool isUsedBfplatService = true;//是否使用中台--true:使用

        public BfplatBLL()
        {
            this.baseDAL = null;
            GetBfplatConfig();
        }

        private void GetBfplatConfig()
        {

        }

        /// <summary>
        /// 中台审核订单
        /// </summary>
        /// <param name="jlbh"></param>
        public bool BfplatOrderCheck(string jlbh, out string rMsg)
        {
            // Setting rMsg first means the out parameter is assigned before any return.
            rMsg = "";
            try
            {

                return true;
            }
            catch (Exception err)
            {
                // The caller gets a message that joins the order number and the exception text.
                rMsg = "中台审核订单失败,单号" + jlbh + ";" + err.Message;
                _log.Error(rMsg, jlbh, err);
                return false;
            }
        }

        /// <summary>
        /// 中台取消订单
        /// </summary>
        /// <param name="jlbh"></param>
        public bool BfplatOrderCancel(string jlbh, out string rMsg)
        {
            rMsg = "";
            try
            {

                return true;
            }
            catch (Exception err)
            {
                // rMsg stays empty here, so callers of cancel learn of failure only from the false
                // result.
                _log.Error("中台取消订单失败", jlbh, err);
                return false;
            }
        }

        /// <summary>
        /// 中台发货
        /// </summary>
        /// <param name="erpFhInfo"></param>
        public bool BfplatOrderFaHuo(ErpFhInfo erpFhInfo, out string rMsg)
        {
            rMsg = "";
            try
            {
                return true;
            }
            catch (Exception err)
            {
                // The shipment's B2C_JLBH is logged as the order reference.
                _log.Error("erp订单发货", err, erpFhInfo.B2C_JLBH);
                return false;
            }
        }
    }
}
