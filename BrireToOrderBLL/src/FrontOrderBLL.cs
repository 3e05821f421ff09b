/*
 * Business layer for front-end orders; its one lookup maps a card-number prefix to a payment
 * method through FrontOrderDAL.
 */
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 前台订单的业务逻辑类FrontOrderBLL 继承了BaseBLL
    /// </summary>
    public class FrontOrderBLL : BaseBLL
    {
        private FrontOrderDAL baseDAL = null;

        public FrontOrderBLL(string sxbj)
        {
            this.SXBJ = sxbj;
            // The same sxbj is kept in the base class and given to the DAL.
            baseDAL = new FrontOrderDAL(sxbj);
        }

        /// <summary>
        /// 星联卡的付款方式：付款方式参数(B2C_FKFSITEM)KHQZ 等于卡号首位的付款方式；没有时不改fkfsid、fkfsname
        /// </summary>
        public void GetXlkFkfs(string khqz, ref string fkfsid, ref string fkfsname)
        {
            B2C_FKFSITEMInfo item = baseDAL.GetObject(new B2C_FKFSITEMInfo { NAME = "KHQZ", VALUE = khqz });
            if (item == null)
            {
                return;
            }
            // The parameter row's ID is the payment method's ID; if that method row is missing,
            // the id is still set and the name becomes empty.
            B2C_FKFSInfo fkfs = baseDAL.GetObject(new B2C_FKFSInfo { ID = item.ID });
            fkfsid = item.ID;
            fkfsname = fkfs == null ? "" : fkfs.NAME;
        }
    }
}
