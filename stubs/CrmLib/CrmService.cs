// Stand-in for the outside CRM client library CrmLib (CrmBusiness, CrmObj, ICrmHY, ICrm_Cw). The CRM server
// cannot be reached: a small CRM answers instead, its state kept in a file that every process sees (Kept.cs). Bills placed with CrmOrder/QueryYHQ can be prepared,
// confirmed, cancelled and returned; members' points and flowers change only through the calls that add or take
// them (confirmed bills earn one point per full yuan); a card type's member discount is the rate set up for it
// (CrmStandIn.SetMemberRate, kept with the rest; none: full price). Failures come back in rMsg / false, as the callers expect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CrmLib.Param;
using CrmLib.Result;

namespace CrmLib
{
    public interface ICrmHY
    {
        VipCardInfoResult GetVipCard(VipCardInfo param, ref string rMsg);
        MemberDiscount MemberDiscount(int hyId, int hykType, sp[] articles, ref string rMsg);
        List<ProductDecMoney> QueryMemberDecMoney(string billId, List<pay> pays, ref string decMoney, ref string rMsg);
        UpdateVipCentResult UpdateVipCent(UpdateVipCent param, ref string rMsg);
    }

    public interface ICrm_Cw
    {
        bool AddFlower(int userId, string company, int billId, int flowerNum, string bz, ref string rMsg);
        bool GetUserInfoFlower(int userId, ref int flowerNum, ref string rMsg);
        bool ReduceCent(int userId, string company, string sktno, int billId, int centNum, string bz, ref string rMsg);
        bool ReduceFlower(int userId, string company, int billId, int flowerNum, string bz, ref string rMsg);
        bool SearchArticlePromRule(int userId, int vipType, string storeCode, string deptCode, string spCode, out string msg, out List<CrmPromBillItemDesc> items);
    }

    public static class CrmObj
    {
        public static ICrmHY GetHYCrmObj(CrmConfig config) { return new CrmService(config); }
        public static ICrm_Cw GetCrmCWObj(CrmConfig config) { return new CrmService(config); }
    }

    /// <summary>Not a member of the real library: sets up the CRM's member discount of a card type (rate 0.9 = 10% off).</summary>
    public static class CrmStandIn
    {
        public static void SetMemberRate(int hykType, decimal rate)
        {
            using (CrmStore.Kept.Enter()) CrmStore.Rates[hykType] = rate;
        }
    }

    /// <summary>The CRM shared by every client object (and process).</summary>
    internal static class CrmStore
    {
        internal class Member { public decimal Cent; public int Flower; }
        internal class Bill
        {
            public string Id, TransId, Jlbh, OrigId; public int HyId; public sp[] Items; public item[] Coupons;
            public string State = "placed"; public bool IsReturn;
            public decimal Total { get { return Items.Sum(o => Dec(o.xsje)); } }
        }
        internal static readonly object Lock = new object();
        internal static Dictionary<int, Member> Members = new Dictionary<int, Member>();
        internal static Dictionary<string, int> Cards = new Dictionary<string, int>();
        internal static Dictionary<string, Bill> Bills = new Dictionary<string, Bill>();
        internal static readonly string SessionId = Guid.NewGuid().ToString("N");
        private static int _seq = 100000;
        // member discount rate per card type (none: full price)
        internal static Dictionary<int, decimal> Rates = new Dictionary<int, decimal>();
        internal class Saved { public Dictionary<int, Member> Members; public Dictionary<string, int> Cards; public Dictionary<string, Bill> Bills; public int Seq; public Dictionary<int, decimal> Rates; }
        internal static readonly Kept<Saved> Kept = new Kept<Saved>("crm", Lock, () => new Saved { Members = Members, Cards = Cards, Bills = Bills, Seq = _seq, Rates = Rates },
            s => { Members = s.Members ?? new Dictionary<int, Member>(); Cards = s.Cards ?? new Dictionary<string, int>(); Bills = s.Bills ?? new Dictionary<string, Bill>();
                if (s.Seq > 0) _seq = s.Seq; Rates = s.Rates ?? new Dictionary<int, decimal>(); });

        internal static string NextId() { return (++_seq).ToString(); }
        internal static Member Of(int hyId)
        {
            Member m;
            if (!Members.TryGetValue(hyId, out m)) Members[hyId] = m = new Member();
            return m;
        }
        internal static decimal Dec(string s)
        {
            decimal d;
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
        internal static bool IsDec(string s)
        {
            decimal d;
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }
        internal static int ToInt(string s) { int i; return int.TryParse(s, out i) ? i : 0; }

        /// <summary>Spreads each payment over the articles in order, up to each article's amount; any rest
        /// (e.g. freight) lands on the last article.</summary>
        internal static item[] Split(IEnumerable<pay> pays, sp[] arts)
        {
            var left = arts.Select(a => Dec(a.xsje)).ToArray();
            var res = new List<item>();
            foreach (var p in pays ?? Enumerable.Empty<pay>())
            {
                decimal rest = Dec(p.amount);
                for (int i = 0; i < arts.Length && rest > 0; i++)
                {
                    decimal take = Math.Min(rest, left[i]);
                    if (take <= 0) continue;
                    left[i] -= take; rest -= take;
                    res.Add(new item { article_inx = arts[i].inx, pay_type = p.type, amount = take.ToString("F2"), code = p.yhqid });
                }
                if (rest > 0 && arts.Length > 0)
                    res.Add(new item { article_inx = arts[arts.Length - 1].inx, pay_type = p.type, amount = rest.ToString("F2"), code = p.yhqid });
            }
            return res.ToArray();
        }

        internal static OrderInfo Result(Bill b, item[] list)
        {
            return new OrderInfo { ret_server_bill_id = b.Id, ret_server_transaction_id = b.TransId, ret_crm_server_transaction_id_czk = "", pay_article_list = list, bRequire_buy_jf = "N", cent_gain = "0" };
        }

        /// <summary>Checks the goods sent and opens a bill for them; returns null with rMsg set when they are not
        /// well-formed.</summary>
        internal static Bill Open(CrmConfig config, string hyId, string hykNo, string jlbh, List<SpInfo> spList, ref string rMsg)
        {
            if (config == null) { rMsg = "CRM未配置"; return null; }
            var items = spList == null ? new sp[0] : spList.Where(s => s != null && s.sparray != null).SelectMany(s => s.sparray).ToArray();
            if (items.Length == 0) { rMsg = "没有上传到CRM的商品"; return null; }
            if (items.Any(o => string.IsNullOrEmpty(o.inx) || !IsDec(o.xsje))) { rMsg = "商品项次或金额错误"; return null; }
            var b = new Bill { Id = NextId(), TransId = NextId(), Jlbh = jlbh, HyId = ToInt(hyId), Items = items, Coupons = new item[0] };
            if (b.HyId > 0 && !string.IsNullOrEmpty(hykNo)) Cards[hykNo] = b.HyId;
            Bills[b.Id] = b;
            return b;
        }

        internal static Bill Find(string billId, ref string rMsg)
        {
            Bill b;
            if (billId != null && Bills.TryGetValue(billId, out b)) return b;
            rMsg = "CRM单据不存在:" + billId;
            return null;
        }
    }

    public class CrmBusiness
    {
        private readonly CrmConfig _config;
        public CrmBusiness(CrmConfig config) { _config = config; }

        public static string GetCurrentSessionID() { return CrmStore.SessionId; }

        public OrderInfo CrmOrder(string crmHyid, string crmHykNo, string jlbh, bool isPaymentOnLine, List<SpInfo> spList, object czk,
            List<DzQFkfs> dzqFkfsList, object yhfList, object other, string reserved1, string reserved2, string qwFkfs, bool aliPayResult,
            ref List<ProductDecMoney> productDecMoneyList, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                if (string.IsNullOrEmpty(jlbh)) { rMsg = "订单号为空"; return null; }
                var b = CrmStore.Open(_config, crmHyid, crmHykNo, jlbh, spList, ref rMsg);
                if (b == null) return null;
                var coupons = (dzqFkfsList ?? new List<DzQFkfs>()).Select(o => new pay { type = o.fkfsId, amount = o.fkje.ToString(CultureInfo.InvariantCulture), yhqid = o.yhqId });
                b.Coupons = CrmStore.Split(coupons, b.Items);
                productDecMoneyList = new List<ProductDecMoney>();
                return CrmStore.Result(b, b.Coupons.Length > 0 ? b.Coupons : null);
            }
        }

        public void CrmCancelOrder(decimal transMoney, string transId, List<pay> pays, string billId, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var b = CrmStore.Find(billId, ref rMsg);
                if (b == null) return;
                if (b.TransId != transId) { rMsg = "CRM交易号不符"; return; }
                if (transMoney <= 0) { rMsg = "取消金额错误"; return; }
                if (b.State == "cancelled") { rMsg = "CRM单据已取消"; return; }
                if (b.State == "confirmed" && b.HyId > 0) CrmStore.Of(b.HyId).Cent -= Math.Floor(b.Total);
                b.State = "cancelled";
            }
        }

        public OrderInfo DealOrderProcessPrepare(string billId, List<pay> payList, bool isPay, string code, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var b = CrmStore.Find(billId, ref rMsg);
                if (b == null) return null;
                if (b.State != "placed" && b.State != "prepared") { rMsg = "CRM单据状态不能付款:" + b.State; return null; }
                if (payList == null || payList.Count == 0 || payList.Any(o => !CrmStore.IsDec(o.amount))) { rMsg = "付款方式错误"; return null; }
                b.State = "prepared";
                return CrmStore.Result(b, CrmStore.Split(payList, b.Items));
            }
        }

        public OrderInfo DealOrderProcessConfirm(string billId, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var b = CrmStore.Find(billId, ref rMsg);
                if (b == null) return null;
                if (b.State != "prepared") { rMsg = "CRM单据未付款:" + b.State; return null; }
                b.State = "confirmed";
                decimal cent = Math.Floor(b.Total);
                if (b.HyId > 0) CrmStore.Of(b.HyId).Cent += cent;
                var r = CrmStore.Result(b, null);
                r.cent_gain = cent.ToString("F0");
                return r;
            }
        }

        public YHQInfo QueryYHQ(string jlbh, string userId, string crmHykNo, List<SpInfo> spList, object other, ref string server_bill_id,
            ref List<ProductDecMoney> productDecMoneyList, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var b = CrmStore.Open(_config, userId, crmHykNo, jlbh, spList, ref rMsg);
                if (b == null) return null;
                server_bill_id = b.Id;
                productDecMoneyList = new List<ProductDecMoney>();
                return new YHQInfo();
            }
        }

        public void CrmOrderTuiHuo(string crmHyid, string crmHykNo, string thdbh, string dhdbh, List<SpInfo> spList, ref string backmsg, ref decimal qmqje, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var orig = CrmStore.Bills.Values.LastOrDefault(o => !o.IsReturn && o.State == "confirmed" && o.Jlbh == dhdbh);
                if (orig == null) { rMsg = "CRM原单不存在或未付款:" + dhdbh; return; }
                var b = CrmStore.Open(_config, crmHyid, crmHykNo, thdbh, spList, ref rMsg);
                if (b == null) return;
                b.IsReturn = true; b.OrigId = orig.Id;
                var back = new HashSet<string>(b.Items.Select(o => o.inx_old ?? o.inx));
                qmqje = orig.Coupons.Where(o => back.Contains(o.article_inx)).Sum(o => CrmStore.Dec(o.amount));
                backmsg = b.Id;
            }
        }

        public void CrmOrderTuiHuoPayment(string billId, int hyId, object other, List<pay> pays, string couponNo, ref OrderInfo info, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                var b = CrmStore.Find(billId, ref rMsg);
                if (b == null) return;
                if (!b.IsReturn || b.State != "placed") { rMsg = "CRM退单状态错误:" + b.State; return; }
                if (pays == null || pays.Any(o => !CrmStore.IsDec(o.amount))) { rMsg = "付款方式错误"; return; }
                decimal cent = Math.Floor(b.Total);
                info = CrmStore.Result(b, CrmStore.Split(pays, b.Items));
                info.cent_gain = cent.ToString("F0");
                var m = hyId > 0 ? CrmStore.Of(hyId) : null;
                if (m != null && m.Cent < cent) { info.bRequire_buy_jf = "Y"; return; }
                if (m != null) m.Cent -= cent;
                b.State = "confirmed";
            }
        }
    }

    internal class CrmService : ICrmHY, ICrm_Cw
    {
        private readonly CrmConfig _config;
        public CrmService(CrmConfig config) { _config = config; }

        private bool Ready(int hyId, ref string rMsg)
        {
            if (_config == null) { rMsg = "CRM未配置"; return false; }
            if (hyId <= 0) { rMsg = "会员不存在:" + hyId; return false; }
            rMsg = "";
            return true;
        }

        public VipCardInfoResult GetVipCard(VipCardInfo param, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                int hyId = 0;
                if (param != null && param.condType == 1) hyId = CrmStore.ToInt(param.condValue);
                else if (param != null && param.condValue != null) CrmStore.Cards.TryGetValue(param.condValue, out hyId);
                if (!Ready(hyId, ref rMsg)) return null;
                return new VipCardInfoResult { ValidCent = (float)CrmStore.Of(hyId).Cent };
            }
        }

        public MemberDiscount MemberDiscount(int hyId, int hykType, sp[] articles, ref string rMsg)
        {
            if (!Ready(hyId, ref rMsg)) return null;
            if (articles == null || articles.Length == 0 || articles.Any(o => string.IsNullOrEmpty(o.inx) || !CrmStore.IsDec(o.xsje))) { rMsg = "商品项次或金额错误"; return null; }
            decimal rate;
            using (CrmStore.Kept.Enter())
                if (!CrmStore.Rates.TryGetValue(hykType, out rate)) rate = 1;
            string r = rate.ToString("0.####", CultureInfo.InvariantCulture);
            return new MemberDiscount { article = articles.Select(o => new DiscountArticle { inx = o.inx, rate_discount = r, rate_discount_mul = r, discount_bill_id = rate < 1 ? hykType.ToString() : "0", zkjd = "0" }).ToArray() };
        }

        public List<ProductDecMoney> QueryMemberDecMoney(string billId, List<pay> pays, ref string decMoney, ref string rMsg)
        {
            rMsg = "";
            using (CrmStore.Kept.Enter())
            {
                if (_config == null) { rMsg = "CRM未配置"; return null; }
                if (CrmStore.Find(billId, ref rMsg) == null) return null;
                if (pays == null || pays.Any(o => !CrmStore.IsDec(o.amount))) { rMsg = "付款方式错误"; return null; }
                // No red-packet rule was set up, so no article gets a deduction.
                decMoney = "0";
                return new List<ProductDecMoney>();
            }
        }

        public UpdateVipCentResult UpdateVipCent(UpdateVipCent param, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                if (param == null || !Ready(param.vipId, ref rMsg)) return new UpdateVipCentResult { SuccFlag = false, msg = rMsg == "" ? "参数错误" : rMsg };
                var m = CrmStore.Of(param.vipId);
                if (m.Cent + param.updateCent < 0) return new UpdateVipCentResult { SuccFlag = false, msg = "积分不足:" + m.Cent };
                m.Cent += param.updateCent;
                return new UpdateVipCentResult { SuccFlag = true, msg = "" };
            }
        }

        public bool AddFlower(int userId, string company, int billId, int flowerNum, string bz, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                if (!Ready(userId, ref rMsg)) return false;
                if (flowerNum <= 0) { rMsg = "鲜花数错误"; return false; }
                CrmStore.Of(userId).Flower += flowerNum;
                return true;
            }
        }

        public bool GetUserInfoFlower(int userId, ref int flowerNum, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                if (!Ready(userId, ref rMsg)) return false;
                flowerNum = CrmStore.Of(userId).Flower;
                return true;
            }
        }

        public bool ReduceFlower(int userId, string company, int billId, int flowerNum, string bz, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                if (!Ready(userId, ref rMsg)) return false;
                var m = CrmStore.Of(userId);
                if (flowerNum <= 0 || m.Flower < flowerNum) { rMsg = "鲜花数不足:" + m.Flower; return false; }
                m.Flower -= flowerNum;
                return true;
            }
        }

        public bool ReduceCent(int userId, string company, string sktno, int billId, int centNum, string bz, ref string rMsg)
        {
            using (CrmStore.Kept.Enter())
            {
                if (!Ready(userId, ref rMsg)) return false;
                var m = CrmStore.Of(userId);
                if (string.IsNullOrEmpty(sktno)) { rMsg = "款台号为空"; return false; }
                if (centNum <= 0 || m.Cent < centNum) { rMsg = "积分不足:" + m.Cent; return false; }
                m.Cent -= centNum;
                return true;
            }
        }

        public bool SearchArticlePromRule(int userId, int vipType, string storeCode, string deptCode, string spCode, out string msg, out List<CrmPromBillItemDesc> items)
        {
            msg = "";
            items = null;
            if (_config == null) { msg = "CRM未配置"; return false; }
            if (string.IsNullOrEmpty(spCode) || string.IsNullOrEmpty(storeCode)) { msg = "商品或门店为空"; return false; }
            // No promotion rule was ever set up in this CRM.
            items = new List<CrmPromBillItemDesc>();
            return true;
        }
    }
}
