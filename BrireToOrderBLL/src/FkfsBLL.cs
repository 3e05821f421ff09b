/*
 * Business layer for payment-method definitions. Every method hands its arguments straight to one
 * FkfsDAL created by the constructor and returns that DAL's result unchanged, so paging, lookups,
 * saves and deletes all behave as FkfsDAL defines them.
 */
using System.Collections.Generic;
using System.Data;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 付款方式定义的业务逻辑类
    /// </summary>
    public class FkfsBLL
    {
        /// <summary>
        /// Created in the constructor and never replaced, so one FkfsBLL uses one DAL for its whole
        /// lifetime.
        /// </summary>
        private FkfsDAL baseDAL = null;

        public FkfsBLL()
        {
            baseDAL = new FkfsDAL();
        }

        public DataTable ShowB2cFkfs(int pageindex, int pagesize, B2C_FKFSInfo fkinfo, ref int count)
        {
            return baseDAL.ShowB2cFkfs(pageindex, pagesize, fkinfo, ref count);
        }

        public DataTable ShowAllFKFS()
        {
            return baseDAL.getallfkfs();
        }

        public List<B2C_FKFSInfo> ShowOneFKFSinfo(B2C_FKFSInfo info)
        {
            return baseDAL.GetB2C_FKFS(info);
        }

        public List<B2C_FKFSITEMInfo> ShowOneFKFSItemInfo(B2C_FKFSITEMInfo info)
        {
            return baseDAL.GetB2C_FKFSItemInfo(info);
        }

        /// <summary>
        /// 保存付款方式，jlbh带回其ID
        /// </summary>
        public void SaveB2C_FKFS(B2C_FKFSInfo info, ref string jlbh)
        {
            // The DAL fills jlbh as an out argument, so whatever the caller passed in is
            // overwritten, not read.
            baseDAL.SaveB2C_FKFS(info, out jlbh);
        }

        /// <summary>
        /// 保存付款方式，id带回其ID
        /// </summary>
        public void SaveFKFSInfo(B2C_FKFSInfo info, ref string id)
        {
            baseDAL.SaveFKFSInfo(info, out id);
        }

        /// <summary>
        /// 保存付款方式与ERP收款方式的对照(商户+付款方式已有则更新)
        /// </summary>
        public void SaveErpdz(B2C_FKFSDZInfo info)
        {
            // The second object holds only SHDM and B2CFKFS, the merchant and payment-method pair
            // the DAL looks up to decide between update and insert.
            baseDAL.SaveErpDz(info, new B2C_FKFSDZInfo { SHDM = info.SHDM, B2CFKFS = info.B2CFKFS });
        }

        public bool DeleteB2C_FKFS(string id)
        {
            return baseDAL.DeleteB2C_FKFS(id);
        }

        public DataTable GetErpskfs(string shdm)
        {
            return baseDAL.GetErpskfs(shdm);
        }

        public DataTable GetErpDz(string fkfsid)
        {
            return baseDAL.GetErpDz(fkfsid);
        }

        public List<YHQDEFInfo> GetYHQDEF(YHQDEFInfo info)
        {
            return baseDAL.GetYHQDEF(info);
        }

        public DataTable initYHQ()
        {
            return baseDAL.initYHQ();
        }
    }
}
