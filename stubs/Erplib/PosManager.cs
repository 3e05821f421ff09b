// Stand-in for the outside library Erplib: PosManager, the client of the supermarket POS web service.
// The remote POS can't be had, so it is kept by the stand-in (Kept.cs): goods are priced from the catalogue in
// ErpStandIn (else from the caller's own price), prepared orders are kept as bills that can be paid
// or refunded afterwards, coupon commits can be cancelled. A failed call returns null and puts the
// reason in rMsg; on success rMsg is left as the caller passed it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Erplib
{
    internal class PosBill
    {
        public string No, B2cJlbh, Sktno, Fdbh;
        public bool Refund, Paid;
        public List<R_PosGoodsInfo> Goods;
        public R_PosPaymentsInfo Payment;
    }

    internal class CouponTrans
    {
        public string Jlbh;
        public int BillId;
        public decimal Money;
        public bool Cancelled;
    }

    public class PosManager
    {
        internal static Dictionary<string, PosBill> Bills = new Dictionary<string, PosBill>();
        internal static Dictionary<int, CouponTrans> Coupons = new Dictionary<int, CouponTrans>();

        private static int Cents(decimal yuan)
        {
            return (int)Math.Round(yuan * 100);
        }

        private static int Discount(ErpProduct p, double count)
        {
            return (decimal)count >= p.MinCount ? (int)Math.Round(p.Discount * 100 * (decimal)count) : 0;
        }

        private static R_PosGoodsInfo Price(string fdbh, P_PosGetGoodsListItemInfo g)
        {
            var p = ErpStandIn.Find(fdbh, g.code).FirstOrDefault() ?? ErpStandIn.Find(fdbh, g.barCode).FirstOrDefault();
            if (p == null)
                return new R_PosGoodsInfo { code = g.code, price = g.price, discount = g.discount, saleCount = g.saleCount, saleMoney = g.saleMoney };
            int price = Cents(p.Price), discount = Discount(p, g.saleCount);
            return new R_PosGoodsInfo { code = g.code, price = price, discount = discount, saleCount = g.saleCount, saleMoney = (int)Math.Round(price * g.saleCount) - discount };
        }

        private static List<R_PosGoodsInfo> PriceAll(string fdbh, IEnumerable<P_PosGetGoodsListItemInfo> goods, out string err)
        {
            err = string.IsNullOrEmpty(fdbh) ? "门店为空" : goods == null || !goods.Any() ? "没有商品" : null;
            if (err == null && goods.Any(g => g == null || string.IsNullOrEmpty(g.code) || g.saleCount <= 0)) err = "商品数据错误";
            return err == null ? goods.Select(g => Price(fdbh, g)).ToList() : null;
        }

        /// <summary>Refund lines: the original bill's prices, with negative count, money and discount.</summary>
        private static List<R_PosGoodsInfo> RefundLines(PosBill old, List<R_PosGoodsInfo> lines, out string err)
        {
            err = null;
            var res = new List<R_PosGoodsInfo>();
            foreach (var g in lines)
            {
                var o = old.Goods.Where(t => t.code == g.code).ToList();
                double n = o.Sum(t => t.saleCount);
                if (n <= 0 || g.saleCount > n)
                {
                    err = "退货商品不在原单或数量超出:" + g.code;
                    return null;
                }
                double f = g.saleCount / n;
                res.Add(new R_PosGoodsInfo { code = g.code, price = o[0].price, saleCount = -g.saleCount,
                    discount = -(int)Math.Round(o.Sum(t => t.discount) * f), saleMoney = -(int)Math.Round(o.Sum(t => t.saleMoney) * f) });
            }
            return res;
        }

        public R_PosGetGoodsInfo GetGoodsInfo(P_PosGetGoods_VipInfo vip, string barcode, string count, string sktno, string fdbh, out string rMsg)
        {
            double n = 0;
            using (ErpStandIn.Kept.Enter())
            {
                var p = ErpStandIn.Find(fdbh, barcode).FirstOrDefault();
                rMsg = string.IsNullOrEmpty(fdbh) || string.IsNullOrEmpty(barcode) ? "门店或条码为空"
                    : !double.TryParse(count, out n) || n <= 0 ? "数量错误:" + count
                    : p == null ? "商品不存在:" + barcode : "";
                if (rMsg != "") return null;
                return new R_PosGetGoodsInfo { price = Cents(p.Price).ToString(), discount = Discount(p, n).ToString() };
            }
        }

        public R_PosGetGoodsListInfo GetGoodsListInfo(List<P_PosGetGoodsListItemInfo> goods, P_PosGetGoodsListVipInfo vip, string skydm, string sktno, string fdbh, ref string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                string err;
                var list = PriceAll(fdbh, goods, out err);
                if (err != null)
                {
                    rMsg = err;
                    return null;
                }
                return new R_PosGetGoodsListInfo { count = list.Count, goodsList = list };
            }
        }

        /// <summary>Prices an order and keeps it as a bill (a repeated call for the same order number
        /// reprices the unpaid bill). oldJlbh other than -1 makes it the refund of that order's bill.</summary>
        public R_PosPreparePayInfo PrepareMakeOrder(string phone, string certifyType, string skydm, string sktno, string fdbh, string jylx, string jlbh,
            List<P_PosPreparePayGoodsInfo> goods, int oldJlbh, string oldSktno, ref string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                string err;
                var list = PriceAll(fdbh, goods, out err);
                if (err == null && string.IsNullOrEmpty(jlbh)) err = "单号为空";
                PosBill old = null;
                if (err == null && oldJlbh != -1)
                {
                    old = Bills.Values.FirstOrDefault(b => { int v; return !b.Refund && int.TryParse(b.B2cJlbh, out v) && v == oldJlbh && (string.IsNullOrEmpty(oldSktno) || b.Sktno == oldSktno); });
                    if (old == null) err = "原单不存在:" + oldJlbh;
                    else list = RefundLines(old, list, out err);
                }
                var bill = err == null ? Bills.Values.FirstOrDefault(b => b.B2cJlbh == jlbh) : null;
                if (bill != null && bill.Paid) err = "单据已付款:" + jlbh;
                if (err != null)
                {
                    rMsg = err;
                    return null;
                }
                if (bill == null)
                {
                    bill = new PosBill { No = ErpStandIn.NextNo().ToString(), B2cJlbh = jlbh, Refund = old != null };
                    Bills[bill.No] = bill;
                }
                bill.Sktno = sktno;
                bill.Fdbh = fdbh;
                bill.Goods = list;
                return new R_PosPreparePayInfo { jlbh = bill.No, goodsList = list.ToList() };
            }
        }

        /// <summary>Pays a bill; the payments must add up to the bill's money (in cents).</summary>
        public R_PosPaymentsInfo SavePayments(P_PosPaymentsInfo pay, ref string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                PosBill bill = null;
                string err = pay == null || string.IsNullOrEmpty(pay.jlbh) || !Bills.TryGetValue(pay.jlbh, out bill) ? "单据不存在:" + (pay == null ? "" : pay.jlbh) : null;
                if (err == null && !bill.Paid)
                {
                    long paid = Math.Abs((long)pay.payMoney + pay.PointCreditMoney + pay.couponpayMoney + pay.YHQMoney);
                    long due = Math.Abs(bill.Goods.Sum(g => (long)g.saleMoney));
                    if (paid != due) err = "付款金额" + paid + "与单据金额" + due + "不符:" + pay.jlbh;
                }
                if (err != null)
                {
                    rMsg = err;
                    return null;
                }
                bill.Paid = true;
                return bill.Payment ?? (bill.Payment = new R_PosPaymentsInfo());
            }
        }

        public R_PosCouponCommit PosCouponCommit(P_PosCouponCommit commit, ref string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                if (commit == null || string.IsNullOrEmpty(commit.jlbh) || commit.couponPayments == null || commit.couponPayments.Count == 0
                    || commit.couponPayments.Any(c => c == null || c.balanceField <= 0))
                {
                    rMsg = "券消费数据错误:" + (commit == null ? "" : commit.jlbh);
                    return null;
                }
                var trans = new CouponTrans { Jlbh = commit.jlbh, BillId = ErpStandIn.NextNo(), Money = commit.couponPayments.Sum(c => c.balanceField) };
                int transId = ErpStandIn.NextNo();
                Coupons[transId] = trans;
                return new R_PosCouponCommit { transId = transId, serverBillId = trans.BillId };
            }
        }

        /// <summary>Cancels a committed coupon transaction (serverBillId 0 matches any bill).</summary>
        public R_PosCouponCancel PosCouponCancel(P_PosCouponCancel cancel, ref string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                CouponTrans trans = null;
                string err = cancel == null || !Coupons.TryGetValue(cancel.transId, out trans) || (cancel.serverBillId != 0 && cancel.serverBillId != trans.BillId)
                        ? "券交易不存在:" + (cancel == null ? 0 : cancel.transId)
                    : trans.Cancelled ? "券交易已撤销:" + cancel.transId
                    : cancel.transMoney <= 0 || (decimal)cancel.transMoney > trans.Money ? "撤销金额错误:" + cancel.transMoney
                    : null;
                if (err != null)
                {
                    rMsg = err;
                    return null;
                }
                trans.Cancelled = true;
                return new R_PosCouponCancel();
            }
        }
    }
}
