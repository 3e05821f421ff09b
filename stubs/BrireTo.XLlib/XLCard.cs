// Stand-in for the outside library BrireTo.XLlib: the client of the stored-value-card system (sell and
// take back cards, pay, refund, reverse, balance). No card system can be reached here: cards, sales and
// transactions are kept where every process sees them (Kept.cs). A sale issues CardCount cards per line, numbered
// CardType + sale number (8 digits) + index (3 digits), each loaded with its JE, its password being the
// last 6 digits of the card number. Payments debit the cards, refunds credit them back, reversals undo a
// payment or refund; PCH is the batch number, LSH the serial and CKH the reference number of a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrireTo.XLlib.Model;

namespace BrireTo.XLlib
{
    public class XLCard
    {
        internal class Card { public string No, Pwd, SaleNo; public decimal Face, Balance; public bool Void; }
        internal class Sale { public string No, BillId, RefundBillId; public List<Card> Cards = new List<Card>(); }
        internal class Txn { public string BillId, SktNo, OldBillId; public bool Cancelled; public List<PayResultCardInfo> Lines = new List<PayResultCardInfo>(); }

        private static readonly object _lock = new object();
        private static Dictionary<string, Card> _cards = new Dictionary<string, Card>();
        private static Dictionary<string, Sale> _sales = new Dictionary<string, Sale>();
        private static Dictionary<string, Txn> _pays = new Dictionary<string, Txn>();
        private static Dictionary<string, Txn> _refunds = new Dictionary<string, Txn>();
        private static int _seq;
        internal class Saved { public Dictionary<string, Card> Cards; public Dictionary<string, Sale> Sales; public Dictionary<string, Txn> Pays, Refunds; public int Seq; }
        private static readonly Kept<Saved> _kept = new Kept<Saved>("xlcard", _lock, () => new Saved { Cards = _cards, Sales = _sales, Pays = _pays, Refunds = _refunds, Seq = _seq },
            s => { _cards = s.Cards; _sales = s.Sales; _pays = s.Pays; _refunds = s.Refunds; _seq = s.Seq; });

        public bool XLCardOrderBuild(RyxxInfo ryxx, string billId, string totalJe, List<SaleCardInfo> cards, ref string saleCardNo, ref string rMsg)
        {
            using (_kept.Enter())
            {
                decimal je, count, sum = 0, total;
                if (string.IsNullOrEmpty(billId)) return Fail("订单号为空", ref rMsg);
                if (ryxx == null || string.IsNullOrEmpty(ryxx.Name)) return Fail("购卡人姓名为空", ref rMsg);
                if (cards == null || cards.Count == 0) return Fail("没有要售的卡", ref rMsg);
                if (_sales.Values.Any(s => s.BillId == billId && s.RefundBillId == null)) return Fail("订单" + billId + "已售卡", ref rMsg);
                foreach (SaleCardInfo c in cards)
                {
                    if (c == null || string.IsNullOrEmpty(c.CardType) || !Dec(c.JE, out je) || je <= 0 || !Dec(c.CardCount, out count) || count <= 0 || count != decimal.Truncate(count))
                        return Fail("售卡信息不正确", ref rMsg);
                    sum += je * count;
                }
                if (!Dec(totalJe, out total) || Math.Abs(total - sum) >= 0.005m) return Fail("售卡金额" + totalJe + "与卡面合计" + sum.ToString("F2") + "不符", ref rMsg);
                Sale sale = new Sale { No = (++_seq).ToString("D8"), BillId = billId };
                foreach (SaleCardInfo c in cards)
                {
                    Dec(c.JE, out je);
                    for (int i = 0; i < Dec(c.CardCount); i++)
                    {
                        string no = c.CardType + sale.No + (sale.Cards.Count + 1).ToString("D3");
                        Card card = new Card { No = no, Pwd = no.Substring(no.Length - 6), SaleNo = sale.No, Face = je, Balance = je };
                        sale.Cards.Add(card);
                        _cards[no] = card;
                    }
                }
                _sales[sale.No] = sale;
                saleCardNo = sale.No;
                rMsg = "";
                return true;
            }
        }

        public bool XLCardOrderRefund(string newBillId, string oldBillId, string saleCardNo, ref string rMsg)
        {
            using (_kept.Enter())
            {
                Sale sale;
                if (string.IsNullOrEmpty(newBillId)) return Fail("退货单号为空", ref rMsg);
                if (saleCardNo == null || !_sales.TryGetValue(saleCardNo, out sale) || sale.BillId != oldBillId) return Fail("售卡单" + saleCardNo + "不存在或不属于订单" + oldBillId, ref rMsg);
                if (sale.RefundBillId != null) return Fail("售卡单" + saleCardNo + "已退售", ref rMsg);
                Card used = sale.Cards.FirstOrDefault(c => c.Balance != c.Face);
                if (used != null) return Fail("卡" + used.No + "已消费,不能退售", ref rMsg);
                sale.Cards.ForEach(c => c.Void = true);
                sale.RefundBillId = newBillId;
                rMsg = "";
                return true;
            }
        }

        public bool XLCardSearchBalance(string cardNo, string cardPwd, ref string cardBalance, ref string rMsg)
        {
            using (_kept.Enter())
            {
                Card card;
                string err = Check(cardNo, cardPwd, out card);
                if (err != null) return Fail(err, ref rMsg);
                cardBalance = card.Balance.ToString("F2", CultureInfo.InvariantCulture);
                rMsg = "";
                return true;
            }
        }

        public bool XLCardPay(string billId, string sktNo, List<PayCardInfo> cards, ref List<PayResultCardInfo> result, ref string rMsg)
        {
            using (_kept.Enter())
            {
                if (string.IsNullOrEmpty(billId)) return Fail("消费交易号为空", ref rMsg);
                if (_pays.ContainsKey(billId)) return Fail("消费交易号" + billId + "已存在", ref rMsg);
                if (cards == null || cards.Count == 0) return Fail("无支付的卡", ref rMsg);
                var sums = new Dictionary<string, decimal>();
                foreach (PayCardInfo p in cards)
                {
                    Card card;
                    decimal je;
                    string err = Check(p == null ? null : p.CardNo, p == null ? null : p.CardPwd, out card);
                    if (err != null) return Fail(err, ref rMsg);
                    if (!Dec(p.ConsumptionJE, out je) || je <= 0) return Fail("卡" + p.CardNo + "支付金额不正确", ref rMsg);
                    sums[card.No] = (sums.ContainsKey(card.No) ? sums[card.No] : 0) + je;
                }
                string low = sums.Keys.FirstOrDefault(no => _cards[no].Balance < sums[no]);
                if (low != null) return Fail("卡" + low + "余额不足", ref rMsg);
                Txn txn = new Txn { BillId = billId, SktNo = sktNo };
                string pch = (++_seq).ToString("D8");
                foreach (var s in sums)
                {
                    _cards[s.Key].Balance -= s.Value;
                    txn.Lines.Add(Line(s.Key, s.Value, pch, billId, txn.Lines.Count));
                }
                _pays[billId] = txn;
                result = txn.Lines.Select(Copy).ToList();
                rMsg = "";
                return true;
            }
        }

        public bool XLCardPayCancel(string billId, string sktNo, string totalJe, ref string rMsg)
        {
            using (_kept.Enter())
            {
                Txn txn;
                if (billId == null || !_pays.TryGetValue(billId, out txn) || txn.Cancelled) return Fail("消费交易" + billId + "不存在或已冲正", ref rMsg);
                if (_refunds.Values.Any(r => r.OldBillId == billId && !r.Cancelled)) return Fail("消费交易" + billId + "已有退款,不能冲正", ref rMsg);
                string err = CheckUndo(txn, sktNo, totalJe, -1);
                if (err != null) return Fail(err, ref rMsg);
                txn.Lines.ForEach(l => _cards[l.CardNo].Balance += Dec(l.JE));
                txn.Cancelled = true;
                rMsg = "";
                return true;
            }
        }

        public bool XLCardPayRefund(string newBillId, string oldBillId, string sktNo, List<PayResultCardInfo> cards, ref string rMsg)
        {
            using (_kept.Enter())
            {
                Txn pay;
                if (string.IsNullOrEmpty(newBillId) || _refunds.ContainsKey(newBillId)) return Fail("退货交易号" + newBillId + "为空或已存在", ref rMsg);
                if (oldBillId == null || !_pays.TryGetValue(oldBillId, out pay) || pay.Cancelled) return Fail("原消费交易" + oldBillId + "不存在或已冲正", ref rMsg);
                if (cards == null || cards.Count == 0) return Fail("无接受退货的卡", ref rMsg);
                var sums = new Dictionary<string, decimal>();
                foreach (PayResultCardInfo c in cards)
                {
                    decimal je;
                    PayResultCardInfo paid = c == null ? null : pay.Lines.FirstOrDefault(l => l.CardNo == c.CardNo && (string.IsNullOrEmpty(c.LSH) || l.LSH == c.LSH));
                    if (paid == null) return Fail("卡" + (c == null ? "" : c.CardNo) + "不在原消费交易中", ref rMsg);
                    if (!Dec(c.JE, out je) || je <= 0) return Fail("卡" + c.CardNo + "退款金额不正确", ref rMsg);
                    sums[c.CardNo] = (sums.ContainsKey(c.CardNo) ? sums[c.CardNo] : 0) + je;
                }
                foreach (var s in sums)
                {
                    decimal refunded = _refunds.Values.Where(r => r.OldBillId == oldBillId && !r.Cancelled).SelectMany(r => r.Lines).Where(l => l.CardNo == s.Key).Sum(l => Dec(l.JE));
                    if (refunded + s.Value > Dec(pay.Lines.First(l => l.CardNo == s.Key).JE)) return Fail("卡" + s.Key + "退款金额超过支付金额", ref rMsg);
                }
                Txn txn = new Txn { BillId = newBillId, SktNo = sktNo, OldBillId = oldBillId };
                string pch = (++_seq).ToString("D8");
                foreach (var s in sums)
                {
                    _cards[s.Key].Balance += s.Value;
                    txn.Lines.Add(Line(s.Key, s.Value, pch, newBillId, txn.Lines.Count));
                }
                _refunds[newBillId] = txn;
                rMsg = "";
                return true;
            }
        }

        public bool XLCardPayRefundCancel(string newBillId, string sktNo, string totalJe, ref string rMsg)
        {
            using (_kept.Enter())
            {
                Txn txn;
                if (newBillId == null || !_refunds.TryGetValue(newBillId, out txn) || txn.Cancelled) return Fail("退货交易" + newBillId + "不存在或已冲正", ref rMsg);
                string err = CheckUndo(txn, sktNo, totalJe, 1);
                if (err != null) return Fail(err, ref rMsg);
                txn.Lines.ForEach(l => _cards[l.CardNo].Balance -= Dec(l.JE));
                txn.Cancelled = true;
                rMsg = "";
                return true;
            }
        }

        // sign -1: undoing a payment credits the cards; 1: undoing a refund debits them.
        private static string CheckUndo(Txn txn, string sktNo, string totalJe, int sign)
        {
            decimal total;
            if ((txn.SktNo ?? "") != (sktNo ?? "")) return "款台号" + sktNo + "与原交易不符";
            if (!Dec(totalJe, out total) || total != txn.Lines.Sum(l => Dec(l.JE))) return "冲正金额" + totalJe + "与原交易不符";
            PayResultCardInfo low = sign > 0 ? txn.Lines.FirstOrDefault(l => _cards[l.CardNo].Balance < Dec(l.JE)) : null;
            return low == null ? null : "卡" + low.CardNo + "余额不足,不能冲正";
        }

        private static string Check(string cardNo, string cardPwd, out Card card)
        {
            if (string.IsNullOrEmpty(cardNo) || !_cards.TryGetValue(cardNo, out card)) { card = null; return "卡号" + cardNo + "不存在"; }
            if (card.Void) return "卡" + cardNo + "已退售";
            return card.Pwd != cardPwd ? "卡" + cardNo + "密码错误" : null;
        }

        private static PayResultCardInfo Line(string cardNo, decimal je, string pch, string billId, int inx)
        {
            return new PayResultCardInfo { CardNo = cardNo, JE = je.ToString("F2", CultureInfo.InvariantCulture), PCH = pch, LSH = (++_seq).ToString("D8"), CKH = billId + "-" + (inx + 1) };
        }

        private static PayResultCardInfo Copy(PayResultCardInfo l)
        {
            return new PayResultCardInfo { CardNo = l.CardNo, JE = l.JE, PCH = l.PCH, LSH = l.LSH, CKH = l.CKH };
        }

        private static bool Dec(string s, out decimal d)
        {
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        private static decimal Dec(string s)
        {
            decimal d;
            Dec(s, out d);
            return d;
        }

        private static bool Fail(string err, ref string rMsg)
        {
            rMsg = err;
            return false;
        }
    }
}
