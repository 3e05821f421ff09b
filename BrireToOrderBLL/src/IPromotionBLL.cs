using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using System.Collections.Generic;

namespace BrireTo.Order.BLL
{
	/// <summary>
	/// Contract for promotion pricing: batch promotion calculation, its results, and product price
	/// lookups.
	/// </summary>
	public interface IPromotionBLL
	{
		/// <summary>
		/// batch计算订单的优惠
		/// </summary>
		/// <returns></returns>
		bool CalcProm();


		/// <summary>
		/// 计算结果集
		/// </summary>
		/// <returns></returns>
		List<PromotionResultInfo> GetPromotionReultInfoList();


		/// <summary>
		/// 根据产品找到满足的促销规则产品
		/// </summary>
		/// <param name="productId"></param>
		/// <returns></returns>
		List<PromotionResultInfo> GetPromotionReultInfoList(string productId, string fdbh);

		/// <summary>
		/// 获取产品的最低价格,按照附加的原则计算
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="fdbh"></param>
		/// <returns></returns>
		bool GetErpProductPrice(string productId, string fdbh, ref decimal productPrice);
	}
}
