/*
 * Forms a pass-through layer for printing: each public method hands its arguments unchanged to the
 * PrintDAL created in the constructor and returns that result. The calls cover printable document
 * types, print counts and saved print records, paged order print data, and cloud-print listing and
 * status updates.
 */
using System.Data;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 打印相关业务
    /// </summary>
    public class PrintBLL
    {
        /// <summary>
        /// One PrintDAL per PrintBLL. No method adds checks or transactions, so argument rules are
        /// those PrintDAL applies.
        /// </summary>
        private PrintDAL baseDAL = null;

        public PrintBLL()
        {
            baseDAL = new PrintDAL();
        }

        /// <summary>
        /// 得到打印的单据信息
        /// </summary>
        /// <param name="djtype">back：退单信息　front：售货单信息</param>
        /// <param name="djlx"></param>
        /// <returns></returns>
        public DataTable GetPrintDJ(string djtype, string djlx)
        {
            return baseDAL.GetPrintDJ(djtype, djlx);
        }

        /// <summary>
        /// 得到打印记录数
        /// </summary>
        /// <param name="jlbhs">订单编号　如１，２，３，...，n</param>
        /// <returns>打印记录数</returns>
        public int GetPrintRecordCount(string djlx, string jlbhs)
        {
            return baseDAL.GetPrintRecordCount(djlx, jlbhs);
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        /// <param name="info">实体类</param>
        /// <returns></returns>
        public int SaveB2C_PrintInfo(B2C_PRINTInfo info)
        {
            return baseDAL.InsertB2C_PrintInfo(info);
        }
        /// <summary>
        /// 获得订单打印数据条数
        /// </summary>
        /// <param name="dhdinfo"></param>
        /// <returns></returns>
        public int GetDhdPrintCount(B2C_DHDInfo dhdinfo, B2C_HYXXInfo hyxxinfo, string printdjlx, string isdycs)
        {
            return baseDAL.GetDhdPrintCount(dhdinfo, hyxxinfo, printdjlx, isdycs);
        }

        /// <summary>
        /// 获得订单打印数据
        /// </summary>        
        /// <returns></returns>
        public DataTable GetDhdPrintTable(int pageSize, int pageIndex, B2C_DHDInfo dhdinfo, B2C_HYXXInfo hyxxinfo, string printdjlx, string isdycs)
        {
            return baseDAL.GetDhdPrintTable(pageSize, pageIndex, dhdinfo, hyxxinfo, printdjlx, isdycs);
        }

        public DataTable GetZTDD()
        {
            return baseDAL.GetZTDD();
        }
        #region 云打印 CloudPrint
        /// <summary>
        /// Paged counterpart of GetCloudPintCount, which takes the same filters without pageSize
        /// and pageIndex.
        /// </summary>
        public DataTable GetCloudPint(int pageSize, int pageIndex, string JLBH, string STATUS,string FDBH, string DHSJ_S, string DHSJ_E)
        {
            return baseDAL.GetCloudPrint(pageSize, pageIndex, JLBH, STATUS, FDBH, DHSJ_S, DHSJ_E);
        }

        public int GetCloudPintCount(string JLBH, string STATUS,string FDBH ,string DHSJ_S, string DHSJ_E)
        {
            return baseDAL.GetCloudPrintCount(JLBH, STATUS, FDBH, DHSJ_S, DHSJ_E);
        }

        /// <summary>
        /// Returns nothing, so the caller cannot learn here whether any row changed.
        /// </summary>
        public void updateCloudPrintStatus(string ORDER_ID, string TERMINALID, string STATUS)
        {
            baseDAL.updateCloudPrintStatus(ORDER_ID, TERMINALID, STATUS);
        }
        #endregion
    }

}
