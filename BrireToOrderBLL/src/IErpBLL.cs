using BrireTo.Order.EntifyModel;
using Erplib;
using System.Collections.Generic;
using System.Data;

namespace BrireTo.Order.BLL
{
	/// <summary>
	/// Contract for the ERP service: order submit, payment, shipping, cancel and refund steps,
	/// product and price lookups, and coupon commit and reversal.
	/// </summary>
	public interface IErpBLL
	{
		/// <summary>
		/// Changes prices for the given list under the store given by MCID.
		/// </summary>
		bool ChangeSPLSDJ(List<ChangeSPLSDJInfo> changeLsdjList, string MCID, out string rMsg);

		/// <summary>
		/// erp-查询产品
		/// </summary>
		/// <param name="productId"></param>
		/// <returns></returns>
		bool ErpGetProductDis2(string productId, string fdbh, out ProductDis2ResultInfo productDis2ResultInfo, out string erphsmsp_id, out string rMsg);

		/// <summary>
		/// erp-查询产品
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="fdbh"></param>
		/// <param name="hykType"></param>
		/// <param name="productDisAndDisResultInfo"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpGetProductDisAndDis(string productId, string fdbh, string hykType, out ProductDisAndDisResultInfo productDisAndDisResultInfo, out string rMsg);

		/// <summary>
		///  erp-查询产品
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="fdbh"></param>
		/// <param name="productDisResultInfo"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpGetProductDisIndexOf(string productId, string fdbh, out ProductDisResultInfo productDisResultInfo, out string rMsg);

		/// <summary>
		/// 查询ERP实时库存
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpGetStock(string jlbh, out string rMsg);

		/// <summary>
		/// erp订单取消
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderCancel(string jlbh, out string rMsg);

		/// <summary>
		/// erp订单取消
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrid"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderCancel(string jlbh, string czrid, string czrName, out string rMsg);

		/// <summary>
		/// Erp订单审核
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderCheck(string jlbh, out string rMsg);

		/// <summary>
		/// ERPOrderFaHuo
		/// </summary>
		/// <param name="erpFhInfo"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderFaHuo(ErpFhInfo erpFhInfo, out string rMsg);
		/// <summary>
		/// ERPOrderFaHuo
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrId"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderFaHuo(string jlbh, string czrId, string czrName, out string rMsg);

		/// <summary>
		/// erp订单支付
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrId"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderPayment(string jlbh, string czrId, string czrName, out string rMsg);

		/// <summary>
		/// erp预提交订单，不产生erp订单
		/// </summary>
		/// <param name="orderInfo"></param>
		/// <param name="retPosPrepareInfo"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool PrepareErpOrderSubmit(OrderInfo orderInfo, out R_PosPreparePayInfo retPosPrepareInfo, out string rMsg);

		/// <summary>
		/// ERPPOS-优惠券支付确认
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="couponPayments"></param>
		/// <param name="retPosCouponCommit"></param>
		/// <returns></returns>
		bool PosCouponCommit(string jlbh, List<P_PosCouponCommitInfo> couponPayments, out R_PosCouponCommit retPosCouponCommit, out string rMsg);

		/// <summary>
		/// 优惠券支付冲正
		/// </summary>
		/// <param name="posCouponCancel"></param>
		/// <param name="retPosCouponCommit"></param>
		/// <returns></returns>
		bool PosCouponCancel(P_PosCouponCancel posCouponCancel, out R_PosCouponCancel retPosCouponCommit, out string rMsg);

		/// <summary>
		/// Erp订单接口生成
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderSubmit(string jlbh, out string rMsg);

		/// <summary>
		/// Erp订单接口生成
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="erpOrderSubmintInfo"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderSubmit(string jlbh, ErpOrderSubmintInfo erpOrderSubmintInfo, out string rMsg);

		/// <summary>
		/// Erp订单接口生成
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="isUpdate"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpOrderSubmit(string jlbh, bool isUpdate, out string rMsg);

		/// <summary>
		/// erp退货-取消
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrid"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpRefundOrderCancel(string jlbh, string czrid, string czrName, out string rMsg);

		/// <summary>
		/// Erp退单支付
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrid"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpRefundOrderPayment(string jlbh, string czrid, string czrName, out string rMsg);

		/// <summary>
		/// erp退货订单收货
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrId"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpRefundOrderShouHuo(string jlbh, string czrId, string czrName, out string rMsg);

		/// <summary>
		/// Erp退单生成
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="czrid"></param>
		/// <param name="czrName"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool ErpRefundOrderSubmit(string jlbh, string czrid, string czrName, out string rMsg);

		/// <summary>
		/// 根据父订单号，查找子单
		/// </summary>
		/// <param name="jlbh"></param>
		/// <returns></returns>
		List<string> GetChildJlbhs(string jlbh);

		/// <summary>
		/// 批量获取需要更新物流信息的订单号
		/// </summary>
		/// <returns></returns>
		int GetErpOrderNumber();

		/// <summary>
		/// 查询商品是否符合个性化开售面
		/// </summary>
		/// <param name="spcode"></param>
		/// <param name="bmdm"></param>
		/// <param name="sbid"></param>
		/// <param name="shopid"></param>
		/// <param name="shdm"></param>
		/// <param name="o"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetKSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg);

		/// <summary>
		/// 通过个性化选择面产品ID，查询明细产品信息
		/// </summary>
		/// <param name="xsmsp_id"></param>
		/// <returns></returns>
		DataTable GetProductSpxxInfo(string xsmsp_id);

		/// <summary>
		/// 查询商品属性（面料/产地）
		/// </summary>
		/// <param name="spcode"></param>
		/// <param name="bmdm"></param>
		/// <param name="sbid"></param>
		/// <param name="shopid"></param>
		/// <param name="shdm"></param>
		/// <param name="o"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetSPSXInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg);

		/// <summary>
		/// 查询商品开售面集合数据
		/// </summary>
		/// <param name="spcode"></param>
		/// <param name="bmdm"></param>
		/// <param name="sbid"></param>
		/// <param name="shopid"></param>
		/// <param name="shdm"></param>
		/// <param name="o"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetXSMInfoList(string spcode, string bmdm, string sbid, string shopid, string shdm, out List<DpXsmInfo> o, out string rMsg);

		/// <summary>
		/// 查询商品开售面明细
		/// </summary>
		/// <param name="spcode"></param>
		/// <param name="bmdm"></param>
		/// <param name="sbid"></param>
		/// <param name="shopid"></param>
		/// <param name="shdm"></param>
		/// <param name="o"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool GetXSMInfos(string spcode, string bmdm, string sbid, string shopid, string shdm, out object o, out string rMsg);

		/// <summary>
		/// 检测当前订单是否已取消erp订单
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool IsCancelErpOrder(string jlbh, out string rMsg);

		/// <summary>
		/// 检测当前订单是否发送过退单-ERP
		/// </summary>
		/// <param name="jlbh"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		bool IsRefundErpOrder(string jlbh, out string rMsg);

		/// <summary>
		/// Saves the selling-face choices for one product under the given store and department
		/// codes.
		/// </summary>
		bool SaveSPXSM(string SHDM, string FDBH, string KSMSP_ID, string BMDM, List<SPXSMInfo> xsmInfoList, out string rMsg);

		/// <summary>
		/// Searches orders; the result comes back untyped in o.
		/// </summary>
		bool SrchDPOrder(DPOrderInfo OrderInfo, out object o, out string rMsg);

		bool SrchDPOrder_XSM(SrchDPOrder_XSMInfo OrderInfo, out object o, out string rMsg);
	}
}
