/*
 * Connects orders to the XLCard service in XLlib. After an order is paid, XLBuildCard sells cards
 * for its card-type lines, and XLCardOrderRefund undoes that sale using the stored BILLID.
 * XLCardPay and XLCardPayRefund charge or refund cards remotely, then record per-card rows through
 * XLCardPayB2cUpdate or CancelXLCardPayB2cUpdate; if recording fails, they call the matching
 * cancel on the service. CardPayMent and CardPayRefund pick one of these by CardType. When the
 * inherited Testmodel flag is set, the balance, pay and refund methods skip the remote service.
 * Both DAL fields are created once per instance and used by every method.
 */
using BrireTo.Order.Model;
using BrireTo.XLlib;
using BrireTo.XLlib.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrireTo.Order.BLL
{
	public class XLCardBLL : BaseBLL
	{
		/// <summary>
		/// Reads order header, item and invoice data; it is built with the inherited SXBJ value.
		/// </summary>
		private BrireTo.Order.DAL.OrderDAL odal;
		/// <summary>
		/// Reads and writes the DHD_XLK and per-card payment rows; UpdateXlkDHDZt,
		/// XLCardPayB2cUpdate and CancelXLCardPayB2cUpdate open their transactions on this
		/// instance.
		/// </summary>
		private BrireTo.Order.DAL.XLCardDAL baseDAL;



		public XLCardBLL()
		{
			this.baseDAL = new BrireTo.Order.DAL.XLCardDAL();
			this.odal = new BrireTo.Order.DAL.OrderDAL(SXBJ);
		}

		/// <summary>
		/// 星联卡售卡
		/// </summary>
		/// <returns></returns>
		public bool XLBuildCard(string jlbh, out string rMsg)
		{
			// Returns true when the card sale succeeds or was already done earlier. Returns false
			// when the order is unpaid, has no card-type rows, or the service call fails or
			// throws.
			bool jieguo = false;
			rMsg = "";
			try
			{
				BrireTo.Order.EntifyModel.B2C_DHDInfo dhdInfo = null;
				dhdInfo = odal.GetB2cDhdInfo(jlbh);
				// Only an order whose FKQK is "1" counts as paid; a missing order is handled the
				// same way as an unpaid one.
				if (dhdInfo == null || dhdInfo.FKQK != "1")
				{
					rMsg = "订单未付款";
					_log.Error("实物卡订单付款之后售卡", "订单未付款-" + jlbh);
					return false;
				}

				DataTable dzk_fkTable = odal.GetB2cDhdItemDzkFk(jlbh);
				if (dzk_fkTable == null || dzk_fkTable.Rows.Count == 0)
				{
					rMsg = "订单实物卡类型未定义";
					_log.Error("实物卡订单付款之后售卡", "无法获取实物卡类型-" + jlbh);
					return false;
				}

				List<SaleCardInfo> saleCardList = new List<SaleCardInfo>();
				RyxxInfo ryxxInfo = new RyxxInfo();
				BrireTo.XLlib.XLCard xLCard = new BrireTo.XLlib.XLCard();
				decimal MoneySum = 0;
				string xlkJlbh = dhdInfo.JLBH;
				string saleCardNo = "";

				// The DHD_XLK row makes the sale run once. The first call creates it with only
				// JLBH set; a later call that finds a non-blank BILLID returns true without
				// selling again.
				DataTable XLK_Table = baseDAL.GetDHD_XLKTable(jlbh);
				if (XLK_Table == null || XLK_Table.Rows.Count == 0)
				{
					baseDAL.InsertDHD_XLKInfo(new Order.EntifyModel.B2C_DHD_XLKInfo { JLBH = jlbh });
				}
				else
				{
					if (XLK_Table.Rows[0]["BILLID"].ToString().Trim() != "")
					{
						return true;
					}
				}

				#region

				_log.Info("XLBuildCard_start", jlbh);

				xlkJlbh = dhdInfo.JLBH;
				//收货人姓名
				ryxxInfo.Name = dhdInfo.SHRMC;
				// Falls back to SHRPHONE when SHRMPHONE is null or empty.
				ryxxInfo.PhoneNumber = string.IsNullOrEmpty(dhdInfo.SHRMPHONE) ? dhdInfo.SHRPHONE : dhdInfo.SHRMPHONE;
				ryxxInfo.IdNumber = dhdInfo.SFZHM;
				// Invoice content is sent only when FP_STATUS is "1"; a missing invoice record
				// gives an empty string.
				if (dhdInfo.FP_STATUS == "1")
				{
					BrireTo.Order.EntifyModel.B2C_DHDFPJLInfo sfzhInfo = odal.GetB2C_DHDFPJLInfo(jlbh);

					ryxxInfo.FP = sfzhInfo == null ? "" : sfzhInfo.FPNR;
				}


				// Each row becomes one sale line of DZKLX, CJJ and SPSL, and MoneySum adds CJJ ×
				// SPSL. For example, rows 100 × 2 and 50 × 1 give 250, sent as "250.00". A
				// non-numeric CJJ or SPSL throws to the outer catch before the service is called.
				foreach (DataRow drItem in dzk_fkTable.Rows)
				{
					saleCardList.Add(

					 new SaleCardInfo
					 {
						 CardType = drItem["DZKLX"].ToString(),
						 JE = drItem["CJJ"].ToString(),
						 CardCount = drItem["SPSL"].ToString()

					 }

					  );

					MoneySum += (decimal.Parse(drItem["CJJ"].ToString())) * (decimal.Parse(drItem["SPSL"].ToString()));
				}

				// A throw from the service is only logged; jieguo stays false, so the failure
				// branch below runs.
				try
				{
					jieguo = xLCard.XLCardOrderBuild(ryxxInfo, xlkJlbh, MoneySum.ToString("F2"), saleCardList, ref saleCardNo, ref rMsg);
				}
				catch (Exception eee)
				{
					_log.Error("XLlib售卡接口异常", eee);
				}

				// The service message is logged, then rMsg is replaced with a fixed text for the
				// caller.
				if (jieguo == false)
				{
					_log.Error("XLlib售卡接口失败", rMsg);
					rMsg = "XLlib售卡失败";
				}

				// The outcome is recorded whether or not the sale succeeded: the flag passed is
				// "1" or "0", and saleCardNo stays empty unless the service set it.
				_log.Info("XLBuildCard_end", "jlbh:", jlbh, "saleCardNo:", saleCardNo);
				//售卡记录B2C
				baseDAL.UpdateXLBuildCardB2C(jlbh, "1", dhdInfo.DHR, "系统自动", "", jieguo == true ? "1" : "0", saleCardNo);

				#endregion
			}
			catch (Exception ex)
			{
				_log.Error("XLlib售卡", ex);
			}

			return jieguo;
		}


		/// <summary>
		/// 订单退款，售卡卡系统退售
		/// </summary>
		/// <param name="newjlbh">退款订单</param>
		/// <param name="oldjlbh">原订单</param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		public bool XLCardOrderRefund(string newjlbh, string oldjlbh, out string rMsg)
		{

			// Undoes the card sale of oldjlbh under the refund order newjlbh; if either id is null
			// or empty, the method returns false with an empty rMsg.
			bool jieguo = false;
			//星联售卡号 
			string xlSaleCardno = "";
			rMsg = "";

			if (string.IsNullOrEmpty(newjlbh))
			{
				return jieguo;
			}
			if (string.IsNullOrEmpty(oldjlbh))
			{
				return jieguo;
			}

			try
			{

				// No DHD_XLK row, or a blank BILLID, means no cards were sold, so there is nothing
				// to undo and the method returns true.
				DataTable XLK_Table = baseDAL.GetDHD_XLKTable(oldjlbh);
				if (XLK_Table == null || XLK_Table.Rows.Count == 0 || XLK_Table.Rows[0]["BILLID"].ToString().Trim() == "")
				{
					return true;
				}
				// The stored BILLID is passed to XLCard as the sale number to reverse.
				xlSaleCardno = XLK_Table.Rows[0]["BILLID"].ToString().Trim();
				_log.Info("XLCardOrderRefund", oldjlbh, xlSaleCardno);
				BrireTo.XLlib.XLCard xLCard = new BrireTo.XLlib.XLCard();
				jieguo = xLCard.XLCardOrderRefund(newjlbh, oldjlbh, xlSaleCardno, ref rMsg);
			}
			catch (Exception ex)
			{
				// The exception text set here does not last, because the failure branch below
				// overwrites rMsg.
				rMsg = ex.ToString();
				jieguo = false;
			}

			// Every failure, whether a false result or an exception, ends with the same fixed
			// message in rMsg and in the log.
			if (!jieguo)
			{
				rMsg = "实体卡退售失败";
				_log.Error("XLCardOrderRefund", oldjlbh, xlSaleCardno, rMsg);
			}
			return jieguo;
		}



		public bool UpdateXlkDHDZt(string jlbh, string step, string czr,string czrmc, string bz, string flag)
		{
			// Sets the DHD_XLK status step for an order through baseDAL; a null or empty jlbh or
			// step returns false before any transaction opens.
			bool jieguo = false;
			if (string.IsNullOrEmpty(jlbh) || string.IsNullOrEmpty(step))
			{
				return jieguo;
			}

			baseDAL.BeginTransaction();

			try
			{
				jieguo = baseDAL.UpdateXlkDHDZt(jlbh, step, czr, czrmc, bz, flag);
				//处理失败
				if (!jieguo)
				{
					baseDAL.AbortTransaction();
				}
				baseDAL.CommitTransaction();
			}
			catch (Exception ex)
			{
				// An exception aborts the transaction and returns false; it is logged at info
				// level.
				baseDAL.AbortTransaction();
				jieguo = false;
				_log.Info("星联卡订单状态更新-UpdateXlkDHDZt", ex);
			}
			return jieguo;

		}


		#region


		/// <summary>
		///  查询卡余额
		/// </summary>
		/// <returns></returns>
		public bool XLCardSearchBalance(string cardNo, string cardPwd, out string cardBalance, out string rMsg)
		{
			BrireTo.XLlib.XLCard xLCard = new BrireTo.XLlib.XLCard();
			bool jieguo = false;
			rMsg = "";
			// cardBalance starts at "0" and is reset to "0" on an exception, so callers get a
			// value on every path.
			cardBalance = "0";
			try
			{

				// In test mode no remote call is made. Only card numbers containing the test
				// marker succeed, with a fixed balance of "500"; any other card returns false.
				if (Testmodel)
				{
					if (cardNo.Contains("cwtestcy250"))
					{
						jieguo = true;
						cardBalance = "500";//测试时，定死查询500
					}
					else
					{
						rMsg = "测试密码不对";
						return false;
					}
				}
				else
				{
					jieguo = xLCard.XLCardSearchBalance(cardNo, cardPwd, ref cardBalance, ref rMsg);
				}

			}
			catch (Exception ex)
			{
				cardBalance = "0";
				rMsg = ex.Message;
			}

			return jieguo;
		}


		/// <summary>
		/// 星联支付
		/// </summary>
		/// <param name="orderBillId"></param>
		/// <param name="sktNo"></param>
		/// <param name="payCardList"></param>
		/// <param name="payResultCardList"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		public bool XLCardPay(string orderBillId, string sktNo, List<CardPaymentInfo> payCardList, out List<CardPaymentInfo> payResultCardList, out string rMsg)
		{
			// Converts the caller's cards into XLlib pay lines, charges them, then records the
			// result; on a false return, payResultCardList may still be null.
			List<BrireTo.XLlib.Model.PayCardInfo> paycardList = null;
			List<BrireTo.XLlib.Model.PayResultCardInfo> xlpayResultCardList = null;
			bool jieguo = false;
			rMsg = "";
			payResultCardList = null;
			// Both checks run before any remote call, so a missing bill id or an empty card list
			// charges nothing.
			if (string.IsNullOrEmpty(orderBillId))
			{
				rMsg = "消费交易号不能为空";
				return false;
			}

			if (payCardList == null || payCardList.Count == 0)
			{
				rMsg = "无支付的卡";
				return false;
			}

			try
			{
				paycardList = new List<BrireTo.XLlib.Model.PayCardInfo>();
				for (int i = 0; i < payCardList.Count; i++)
				{
					paycardList.Add(
						new BrireTo.XLlib.Model.PayCardInfo()
						{
							CardNo = payCardList[i].CardNo,
							CardPwd = payCardList[i].CardPwd,
							ConsumptionJE = payCardList[i].PayMoney
						}
						);
				}



				BrireTo.XLlib.XLCard xLCard = new BrireTo.XLlib.XLCard();
				//测试
				if (Testmodel)
				{
					// Test mode charges nothing. Each card must contain the test marker and is
					// echoed back with its own PayMoney and a PCH, LSH and CKH of "1"; the first
					// unmarked card returns false at once.
					payResultCardList = new List<CardPaymentInfo>();
					for (int i = 0; i < payCardList.Count; i++)
					{
						//星联卡支付：测试
						if (payCardList[i].CardNo.Contains("cwtestcy250"))
						{
							//星联卡支付
							payResultCardList.Add(new CardPaymentInfo()
							{
								CardNo = payCardList[i].CardNo,
								PayMoney = payCardList[i].PayMoney,
								PCH = "1",
								LSH = "1",
								CKH = "1"
							});
						}
						else
						{
							rMsg = "测试密码不对";
							return false;
						}

					}
					//星联卡支付：end
				}
				else
				{
					// On a remote failure the method returns false before anything is recorded.
					jieguo = xLCard.XLCardPay(orderBillId, sktNo, paycardList, ref xlpayResultCardList, ref rMsg);
					//星联卡支付
					if (jieguo == false)
					{
						_log.Error("星联卡支付失败--XLCardPay", orderBillId, sktNo, paycardList.Select(c => c.CardNo).ToList(), xlpayResultCardList, rMsg);
						return false;
					}
					else
					{

						// If the service reports success but returns no cards, payResultCardList
						// stays null, and XLCardPayB2cUpdate then writes nothing and reports true.
						if (xlpayResultCardList != null && xlpayResultCardList.Count != 0)
						{
							//星联卡支付的处理
							//计算星联每张卡共支付多少
							payResultCardList = new List<CardPaymentInfo>();
							decimal pay_money = 0;
							for (int j = 0; j < xlpayResultCardList.Count; j++)
							{
								// PayMoney is the sum of every input entry with that card number.
								// For example, a card listed twice with "30" and "20" is recorded
								// as "50.00".
								pay_money = payCardList.Where(c => c.CardNo == xlpayResultCardList[j].CardNo).Sum(c => decimal.Parse(c.PayMoney));
								payResultCardList.Add(new CardPaymentInfo()
								{
									CardNo = xlpayResultCardList[j].CardNo,
									PayMoney = pay_money.ToString("F2"),
									PCH = xlpayResultCardList[j].PCH,
									LSH = xlpayResultCardList[j].LSH,
									CKH = xlpayResultCardList[j].CKH
								});
							}
						}
						//星联卡支付：end


					}
				}



				//插入营销卡支付记录
				jieguo = XLCardPayB2cUpdate(orderBillId, payResultCardList);
				// Recording failed after the cards were charged, so the whole charge is reversed.
				// The ConsumptionJE of all pay lines is summed and passed to XLCardPayCancel, and
				// false is returned even if the reversal succeeds.
				if (!jieguo)
				{
					string rMsgRet = "";
					_log.Error("网站更新星联卡支付信息失败--XLCardPayB2cUpdate", orderBillId, sktNo, payResultCardList);
					decimal paySumMoney = 0;
					//异常需重新退货
					for (int i = 0; i < paycardList.Count; i++)
					{
						paySumMoney += decimal.Parse(paycardList[i].ConsumptionJE);
					}
					jieguo = xLCard.XLCardPayCancel(orderBillId, sktNo, paySumMoney.ToString("F2"), ref rMsgRet);
					if (!jieguo)
					{
						_log.Error("星联卡消费冲正--XLCardPayCancel", orderBillId, sktNo, paySumMoney, rMsgRet);
					}

					return false;
				}


			}
			catch (Exception ex)
			{
				// A throw anywhere in the block is logged and returns false; this catch makes no
				// cancel call.
				jieguo = false;
				_log.Error("星联卡支付异常--XLCardPay", orderBillId, sktNo, payResultCardList, ex);
			}

			return jieguo;
		}

		/// <summary>
		/// 星联卡退款
		/// </summary>
		/// <param name="oldOrderBillId"></param>
		/// <param name="newOrderBillId"></param>
		/// <param name="sktNo"></param>
		/// <param name="payResultCardList"></param>
		/// <param name="rMsg"></param>
		/// <returns></returns>
		public bool XLCardPayRefund(string oldOrderBillId, string newOrderBillId, string sktNo, List<CardPaymentInfo> payResultCardList, out string rMsg)
		{
			// Refunds the card payments of oldOrderBillId under newOrderBillId, using the PCH, LSH
			// and CKH kept from the original payment.
			bool jieguo = false;
			List<BrireTo.XLlib.Model.PayResultCardInfo> xlRefundCardList = null;
			rMsg = "";
			// A missing id or an empty card list returns false before any remote call.
			if (string.IsNullOrEmpty(newOrderBillId))
			{
				rMsg = "退货交易号不能为空";
				return false;
			}

			if (string.IsNullOrEmpty(oldOrderBillId))
			{
				rMsg = "原消费易号不能为空";
				return false;
			}


			if (payResultCardList == null || payResultCardList.Count == 0)
			{
				rMsg = "无接受退货的卡";
				return false;
			}

			try
			{

				xlRefundCardList = new List<BrireTo.XLlib.Model.PayResultCardInfo>();

				for (int i = 0; i < payResultCardList.Count; i++)
				{
					xlRefundCardList.Add(new BrireTo.XLlib.Model.PayResultCardInfo()
					{
						CardNo = payResultCardList[i].CardNo,
						JE = payResultCardList[i].PayMoney,
						PCH = payResultCardList[i].PCH,
						LSH = payResultCardList[i].LSH,
						CKH = payResultCardList[i].CKH
					});
				}


				BrireTo.XLlib.XLCard xLCard = new BrireTo.XLlib.XLCard();
				// Test mode skips the remote refund and goes straight to recording it.
				if (Testmodel)
				{
					jieguo = true;

				}
				else
				{
					// The service takes the new bill id first and the original one second.
					jieguo = xLCard.XLCardPayRefund(newOrderBillId, oldOrderBillId, sktNo, xlRefundCardList, ref rMsg);
					//退款失败
					if (!jieguo)
					{
						_log.Error("星联卡退款失败--XLCardPayRefund", newOrderBillId, oldOrderBillId, sktNo, xlRefundCardList, rMsg);
						return false;
					}
				}


				//退款成功，标记支付记录
				jieguo = CancelXLCardPayB2cUpdate(newOrderBillId, payResultCardList);

				// Recording failed after the refund went through, so the refund is reversed with
				// XLCardPayRefundCancel for the sum of all JE. rMsg collects both messages, and
				// false is returned either way.
				if (!jieguo)
				{
					string rMsgRet = "";
					decimal paySumMoney = 0;
					rMsg = "XLCardPayRefund失败:" + rMsg;
					//异常需重新退货
					for (int i = 0; i < xlRefundCardList.Count; i++)
					{
						paySumMoney += decimal.Parse(xlRefundCardList[i].JE);
					}
					jieguo = xLCard.XLCardPayRefundCancel(newOrderBillId, sktNo, paySumMoney.ToString("F2"), ref rMsgRet);
					if (!jieguo)
					{
						rMsg = rMsg + " XLCardPayRefundCancel失败：" + rMsgRet;
					}

					return false;
				}

			}
			catch (Exception ex)
			{
				// An exception appends its text to rMsg and returns false.
				jieguo = false;
				rMsg = rMsg + " XLCardPayRefundCancel异常：" + ex.ToString();
			}

			return jieguo;
		}




		#endregion

		#region CRM-星联卡接口地方


		/// <summary>
		///  网站使用的营销卡支付更新
		/// </summary>
		/// <param name="orderBillId"></param>
		/// <param name="payResultCardList"></param>
		/// <returns></returns>
		public bool XLCardPayB2cUpdate(string orderBillId, List<CardPaymentInfo> payResultCardList)
		{
			// Writes one B2C_DHDFKFS_XLK row per card and one B2C_DHDFKFS row per card-number
			// prefix for the order; a null or empty list writes nothing and returns true.
			bool jieguo = false;
			string fkfsid = "";
			string fkfsname = "";
			int cntTemp = 0;
			decimal payMoney = 0;
			BrireTo.Order.EntifyModel.B2C_DHDFKFSInfo dhdfkfsInfo = null;
			BrireTo.Order.EntifyModel.B2C_DHDFKFS_XLKInfo dhdfkfsXlkInfo = null;
			BrireTo.Order.DAL.FkfsDAL fkfsDal = null;


			try
			{
				if (payResultCardList != null && payResultCardList.Count != 0)
				{

					FrontOrderBLL frontOrderBLL = new FrontOrderBLL(SXBJ);
					//挨个星联卡支付
					baseDAL.BeginTransaction();

					// Cards are grouped by the first character of their number, which GetXlkFkfs
					// maps to a payment-method id and name. An empty card number throws once the
					// grouping is enumerated, which aborts the transaction.
					var payCards = payResultCardList.GroupBy(o => o.CardNo.Substring(0, 1));

					foreach (var cardList in payCards)
					{
						// payMoney restarts for each group and adds up that group's cards. For
						// example, "100.00" and "50.00" under the same prefix give an FKJE of
						// "150.00".
						payMoney = 0;
						//支付金额计算
						foreach (var item in cardList)
						{
							cntTemp = 0;

							payMoney += decimal.Parse(item.PayMoney);

							//订单-星联卡支付
							cntTemp = baseDAL.GetDHDFKFS_XLKCnt(orderBillId, item.CardNo);
							// A card already recorded for this order is not inserted again, so a
							// repeated call does not duplicate per-card rows; its amount still
							// counts toward the group total.
							if (cntTemp <= 0)
							{
								dhdfkfsXlkInfo = new Order.EntifyModel.B2C_DHDFKFS_XLKInfo
								{
									JLBH = orderBillId,
									CARDNO = item.CardNo,
									FKJE = item.PayMoney,
									PCH = item.PCH,
									LSH = item.LSH,
									CKH = item.CKH
								};
								baseDAL.InsertB2C_DHDFKFS_XLKInfo(dhdfkfsXlkInfo);
							}

						}

						frontOrderBLL.GetXlkFkfs(cardList.Key, ref fkfsid, ref fkfsname);

						fkfsDal = new Order.DAL.FkfsDAL();
						dhdfkfsInfo = new Order.EntifyModel.B2C_DHDFKFSInfo();
						dhdfkfsInfo.JLBH = orderBillId;
						dhdfkfsInfo.FKFS = fkfsid;
						cntTemp = fkfsDal.GetB2C_DHDFKFSCnt(dhdfkfsInfo);

						// The summary row is inserted only if none exists for this order and
						// payment method; its YHQID is "-1" and its YFJE is "0".
						if (cntTemp <= 0)
						{
							dhdfkfsInfo.FKJE = payMoney.ToString("F2");
							dhdfkfsInfo.YHQID = "-1";
							dhdfkfsInfo.YFJE = "0";
							dhdfkfsInfo.FKRQ = DateTime.Now.ToString();
							dhdfkfsInfo.FKFSNAME = fkfsname;
							fkfsDal.InsertB2C_DHDFKFInfo(dhdfkfsInfo);
						}
					}
					baseDAL.CommitTransaction();
				}

				jieguo = true;
			}
			catch (Exception ex)
			{
				// Any exception aborts baseDAL's transaction and returns false, which makes
				// XLCardPay reverse the charge.
				baseDAL.AbortTransaction();
				jieguo = false;
				_log.Error("星联支付完成B2C更新---XLCardPayB2cUpdate", orderBillId, payResultCardList, ex);
			}

			return jieguo;
		}



		/// <summary>
		/// 星联卡退款完成B2C更新
		/// </summary>
		/// <param name="orderBillId"></param>
		/// <param name="payResultCardList"></param>
		/// <returns></returns>
		public bool CancelXLCardPayB2cUpdate(string orderBillId, List<CardPaymentInfo> payResultCardList)
		{
			// Records the refunded cards as per-card rows under the refund bill id, inside one
			// baseDAL transaction. No summary payment-method row is written, and a null or empty
			// list returns true.
			bool jieguo = false;
			int cntTemp = 0;
			decimal payMoney = 0;
			BrireTo.Order.EntifyModel.B2C_DHDFKFS_XLKInfo dhdfkfsXlkInfo = null;


			try
			{
				if (payResultCardList != null && payResultCardList.Count != 0)
				{

					//挨个星联卡支付
					baseDAL.BeginTransaction();

					for (int i = 0; i < payResultCardList.Count; i++)
					{
						cntTemp = 0;

						payMoney += decimal.Parse(payResultCardList[i].PayMoney);
						//订单-星联卡支付
						cntTemp = baseDAL.GetDHDFKFS_XLKCnt(orderBillId, payResultCardList[i].CardNo);
						// As in XLCardPayB2cUpdate, a card already recorded for this bill id is
						// not inserted again.
						if (cntTemp <= 0)
						{
							dhdfkfsXlkInfo = new Order.EntifyModel.B2C_DHDFKFS_XLKInfo
							{
								JLBH = orderBillId,
								CARDNO = payResultCardList[i].CardNo,
								FKJE = payResultCardList[i].PayMoney,
								PCH = payResultCardList[i].PCH,
								LSH = payResultCardList[i].LSH,
								CKH = payResultCardList[i].CKH
							};
							baseDAL.InsertB2C_DHDFKFS_XLKInfo(dhdfkfsXlkInfo);


						}

					}
					baseDAL.CommitTransaction();
				}

				jieguo = true;
			}
			catch (Exception ex)
			{
				// An exception aborts the transaction and returns false, which makes
				// XLCardPayRefund reverse the refund.
				baseDAL.AbortTransaction();
				jieguo = false;
				_log.Error("取消星联支付完成B2C更新---CancelXLCardPayB2cUpdate", orderBillId, payResultCardList, ex);
			}

			return jieguo;
		}




		#endregion



		#region 接口方法

		/// <summary>
		/// 卡消费支付
		/// </summary>
		/// <param name="cardType"></param>
		/// <param name="cardPayParam"></param>
		/// <param name="cardPayResult"></param>
		/// <returns></returns>
		public bool CardPayMent(CardType cardType, CardPayParamInfo cardPayParam, out CardPayResultInfo cardPayResult)
		{
			// Routes a payment by card type; CardType.营销卡 and any other unhandled type do nothing
			// and return false.
			bool jieguo = false;
			string rMsg = "";
			cardPayResult = new CardPayResultInfo()
			{
				Msg = "",
				TransId = "",
				ResultCardList = null
			};

			switch (cardType)
			{
				case CardType.营销卡:
					break;
				case CardType.星联卡:
					// A new XLCardBLL instance makes the call with its own DAL objects, and PosId
					// is passed as sktNo.
					XLCardBLL xlCardBll = new XLCardBLL();
					List<CardPaymentInfo> resultCardList = null;
					jieguo = xlCardBll.XLCardPay(cardPayParam.OrderBillId, cardPayParam.PosId, cardPayParam.PayCardList, out resultCardList,out rMsg);
					// TransId is not set here and stays empty.
					cardPayResult.Msg = rMsg;
					cardPayResult.ResultCardList = resultCardList;
					break;
				default:
					break;
			}

			return jieguo;
		}

		/// <summary>
		/// 卡消费退款
		/// </summary>
		/// <param name="cardType"></param>
		/// <param name="cardPayRefundParam"></param>
		/// <param name="cardPayRefundResult"></param>
		/// <returns></returns>
		public bool CardPayRefund(CardType cardType, CardPayRefundParamInfo cardPayRefundParam, out CardPayRefundResultInfo cardPayRefundResult)
		{
			// Routes a refund by card type; only CardType.星联卡 reaches a service, and every other
			// type returns false.
			bool jieguo = false;
			string rMsg = "";
			cardPayRefundResult = new CardPayRefundResultInfo()
			{
				Msg = "",
				TransId = "",
				Balance = "0"
			};

			switch (cardType)
			{
				case CardType.营销卡:
					break;
				case CardType.星联卡:
					XLCardBLL xlCardBll = new XLCardBLL();
					jieguo = xlCardBll.XLCardPayRefund(cardPayRefundParam.OldOrderBillId, cardPayRefundParam.NewOrderBillId, cardPayRefundParam.PosId, cardPayRefundParam.PayCardList, out rMsg);
					// Msg is set only on failure, and Balance keeps its initial "0".
					if (!jieguo)
					{
						cardPayRefundResult.Msg = rMsg;
					}
					break;
				default:
					break;
			}

			return jieguo;
		}
		#endregion
	}
}
