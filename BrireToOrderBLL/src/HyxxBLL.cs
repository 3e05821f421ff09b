/*
 * Business layer for member data: branch stores with their opening hours, a member's delivery
 * addresses and saving a first address, each passed unchanged to one HyxxDAL.
 */
using System.Data;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 会员信息的业务逻辑类
    /// </summary>
    public class HyxxBLL
    {
        private HyxxDAL baseDAL = null;

        public HyxxBLL()
        {
            baseDAL = new HyxxDAL();
        }

        /// <summary>
        /// 分店(FDBH、FDMC)及其营业时间(YYSJ1 周一至周五，YYSJ2 周末)
        /// </summary>
        public DataTable GetFdName()
        {
            return baseDAL.GetZzFd();
        }

        /// <summary>
        /// 会员的收货地址，mrbj 1:默认地址 0:其它地址
        /// </summary>
        public DataTable GetUserAddressList(string hyid, string mrbj)
        {
            return baseDAL.GetShrxxList(hyid, mrbj);
        }

        /// <summary>
        /// 会员还没有收货地址时保存该地址
        /// </summary>
        public bool Save_Address(B2C_USERADDRESSInfo info, ref string msg)
        {
            // The result and msg come from HyxxDAL.Save_Address; this layer adds no checks of its
            // own.
            return baseDAL.Save_Address(info, ref msg);
        }
    }
}
