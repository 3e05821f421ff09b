using CrmLib.Result;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.XLlib.Model;
using System.Collections.Generic;

namespace BrireTo.Order.BLL
{
	/// <summary>
	/// Contract for the membership service: member discounts, vouchers, points, flowers and the
	/// order steps.
	/// </summary>
	interface ICrmBLL
	{
		List<BrireTo.Order.Model.ProductDiscount> CalcMemberDiscount(string jlbh, string crmHyid, string crmhykType, ref string rMsg);

		bool CrmCancelOrderPOS(string dhdbh, ref string rMsg);

		bool CrmOrderCheck(string jlbh, ref string rMsg);

		bool CrmOrderPayment(string jlbh, ref string rMsg);

		bool CrmOrderRefund(string thdbh, string dhdbh, string crmHyid, string crmHykNo, ref string rMsg);

		bool CrmOrderRefundPament(string thdbh, string dhdbh, string crmHyid, string crmHykNo, ref string rMsg);

		bool CrmOrderSubmit(CrmOrderSubmitInfo crmOrderSubmitInfo, ref string rMsg);

		bool CrmUpdateVipCent(int crmHyid, int billId, int updateCent, string remark, ref string rMsg);

		/// <summary>
		/// Same as the overload above, with an extra mddm argument.
		/// </summary>
		bool CrmUpdateVipCent(int crmHyid, int billId, int updateCent, string remark, ref string rMsg, string mddm);

		/// <summary>
		/// server_bill_id and desMoney are ref values filled by the lookup along with the voucher
		/// returned.
		/// </summary>
		YHQInfo QueryCrmValidVoucher(string jlbh, string userId, string crmHykNo, List<BrireTo.Order.Model.ProductDiscount> productMemberDiscountList, ref string server_bill_id, ref decimal desMoney, ref string rMsg);

		YHQInfo QueryCrmValidVoucher(string jlbh, string userId, string crmHykNo, bool isTmpDhd, List<BrireTo.Order.Model.ProductDiscount> productMemberDiscountList, ref string server_bill_id, ref decimal desMoney, ref string rMsg);

		bool UpdateVipCoupon(string crmHyid, string couponId, double couponMoney, string CanUseEndDate, int billId, ref string rMsg);

		/// <summary>
		/// Same as the overload above, with an extra mddm argument.
		/// </summary>
		bool UpdateVipCoupon(string crmhyid, string couponId, double couponMoney, string CanUseEndDate, int billId, ref string rMsg, string mddm);

		/// <summary>
		/// 使用红玫瑰
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="billid"></param>
		/// <param name="flowerNum"></param>
		/// <param name="bz"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool PayCwFlower(string userId, string billid, int flowerNum, string bz, ref string rMsg);

		/// <summary>
		/// 更新红玫瑰
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="billid"></param>
		/// <param name="flowerNum"></param>
		/// <param name="bz"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool AddCwFlower(string userId, string billid, int flowerNum, string bz, ref string rMsg);

		/// <summary>
		/// 查询红玫瑰
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="flowerNum"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetCwFlower(string userId, ref int flowerNum, ref string rMsg);

		/// <summary>
		/// 查询经典会员积分
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="centNum"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetUserCent(string userId, ref float centNum, ref string rMsg);

		/// <summary>
		/// 经典会员积分-更新
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="billid"></param>
		/// <param name="centNum"></param>
		/// <param name="jlbh"></param>
		/// <param name="bz"></param>
		/// <param name="rMsg"></param>
		bool PayCwCent(string userId, string billid, int centNum, string jlbh, string bz, ref string rMsg);
	}
}
