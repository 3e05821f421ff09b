// Stand-in for the outside library Erplib: the ERP web-service clients BaseErp and SuperMarketErp.
// The remote ERP can't be had, so one ERP answers every address (its state kept where every process
// sees it, see Kept.cs): orders submitted here
// can be looked up, paid, shipped and cancelled afterwards; product, price, stock and promotion
// lookups answer from the catalogue in ErpStandIn. A call returns 0 and an empty rMsg on success,
// -1 and the reason in rMsg otherwise (as the callers expect).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Erplib
{
    internal class ErpOrder
    {
        public ErpOrderSubmintInfo Info;
        public string ErpJlbh;
        public bool Refund, Paid, Shipped, Cancelled;
    }

    public class BaseErp
    {
        internal static Dictionary<string, ErpOrder> Orders = new Dictionary<string, ErpOrder>();
        private readonly string _url;

        public BaseErp(string url)
        {
            _url = url;
        }

        internal string Offline()
        {
            return string.IsNullOrEmpty(_url) ? "未指定erp服务地址" : null;
        }

        internal static int Answer(string err, out string rMsg)
        {
            rMsg = err ?? "";
            return err == null ? 0 : -1;
        }

        private static string CheckOrder(ErpOrderSubmintInfo i)
        {
            if (i == null || string.IsNullOrEmpty(i.jlbh)) return "订单编号为空";
            if (string.IsNullOrEmpty(i.merchantCode) || string.IsNullOrEmpty(i.shopId)) return "商户或门店为空,单号" + i.jlbh;
            if (i.erpOrderItemSubmitInfoList == null || i.erpOrderItemSubmitInfoList.Count == 0) return "订单没有商品,单号" + i.jlbh;
            if (i.erpOrderItemSubmitInfoList.Any(t => t == null || string.IsNullOrEmpty(t.productId) || t.productNum <= 0)) return "订单商品数据错误,单号" + i.jlbh;
            return null;
        }

        private static string Known(string jlbh, out ErpOrder o)
        {
            o = null;
            if (string.IsNullOrEmpty(jlbh)) return "订单编号为空";
            if (!Orders.TryGetValue(jlbh, out o)) return "erp订单不存在,单号" + jlbh;
            return o.Cancelled ? "erp订单已取消,单号" + jlbh : null;
        }

        private static ErpOrderItemSubmitResultInfo Keep(ErpOrderSubmintInfo info, bool refund)
        {
            ErpOrder o;
            if (!Orders.TryGetValue(info.jlbh, out o) || o.Cancelled)
                Orders[info.jlbh] = o = new ErpOrder { ErpJlbh = ErpStandIn.NextNo().ToString(), Refund = refund };
            o.Info = info;
            return new ErpOrderItemSubmitResultInfo { erpjlbh = o.ErpJlbh };
        }

        public int ErpOrderSubmit(ErpOrderSubmintInfo info, bool isUpdate, out ErpOrderItemSubmitResultInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder o;
                string err = Offline() ?? CheckOrder(info);
                if (err == null && Orders.TryGetValue(info.jlbh, out o) && !o.Cancelled)
                {
                    if (isUpdate && (o.Paid || o.Shipped)) err = "erp订单已付款,不能修改,单号" + info.jlbh;
                    else if (!isUpdate) info = o.Info;   // a repeated submit keeps the order and its number
                }
                if (err == null) result = Keep(info, false);
                return Answer(err, out rMsg);
            }
        }

        public int ErpRefundOrderSubmit(ErpOrderSubmintInfo info, out ErpOrderItemSubmitResultInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder old = null;
                string err = Offline() ?? CheckOrder(info);
                if (err == null && (string.IsNullOrEmpty(info.oldJLBH) || !Orders.TryGetValue(info.oldJLBH, out old) || old.Cancelled || old.Refund))
                    err = "原订单不存在,单号" + info.oldJLBH;
                else if (err == null && !string.IsNullOrEmpty(info.oldErpJLBH) && info.oldErpJLBH != old.ErpJlbh)
                    err = "原订单erp单号不符,单号" + info.oldErpJLBH;
                if (err == null)
                {
                    var bad = info.erpOrderItemSubmitInfoList.FirstOrDefault(t => t.productNum > old.Info.erpOrderItemSubmitInfoList.Where(x => x.productId == t.productId).Sum(x => x.productNum));
                    if (bad != null) err = "退货商品不在原订单或数量超出:" + bad.productId;
                }
                if (err == null) result = Keep(info, true);
                return Answer(err, out rMsg);
            }
        }

        public int ErpOrderPayment(ErpPaymentInfo info, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder o = null;
                string err = Offline() ?? Known(info == null ? null : info.B2C_JLBH, out o);
                if (err == null) o.Paid = true;
                return Answer(err, out rMsg);
            }
        }

        public int ErpRefundOrderPayment(ErpPaymentInfo info, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder o = null;
                string err = Offline() ?? Known(info == null ? null : info.B2C_JLBH, out o);
                if (err == null && !o.Refund) err = "不是erp退单,单号" + info.B2C_JLBH;
                if (err == null) o.Paid = true;
                return Answer(err, out rMsg);
            }
        }

        public int ErpOrderFh(ErpFhInfo info, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder o = null;
                string err = Offline() ?? Known(info == null ? null : info.B2C_JLBH, out o);
                if (err == null) o.Shipped = true;
                return Answer(err, out rMsg);
            }
        }

        public int ErpOrderCancel(List<string> jlbhs, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                ErpOrder o;
                string err = Offline() ?? (jlbhs == null || jlbhs.Count == 0 ? "没有要取消的订单" : null);
                foreach (string j in err == null ? jlbhs : new List<string>())
                {
                    if (string.IsNullOrEmpty(j) || !Orders.TryGetValue(j, out o)) err = "erp订单不存在,单号" + j;
                    else if (o.Shipped && !o.Cancelled) err = "erp订单已发货,不能取消,单号" + j;
                    if (err != null) break;
                }
                if (err == null) jlbhs.ForEach(j => Orders[j].Cancelled = true);
                return Answer(err, out rMsg);
            }
        }

        public int SrchDPOrder(DPOrderInfo info, out List<DPOrderResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.JLBH) ? "单号为空" : null);
                if (err == null)
                    result = Orders.Values.Where(o => (o.Info.jlbh == info.JLBH || o.ErpJlbh == info.JLBH) && (string.IsNullOrEmpty(info.ShopId) || o.Info.shopId == info.ShopId))
                        .SelectMany(o => o.Info.erpOrderItemSubmitInfoList).Select(t => new DPOrderResultInfo()).ToList();
                return Answer(err, out rMsg);
            }
        }

        public int SrchDPOrder_XSM(SrchDPOrder_XSMInfo info, out List<SrchDPOrder_XSMResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.SPCODE) ? "商品编码为空" : null);
                if (err == null)
                    result = Orders.Values.Where(o => string.IsNullOrEmpty(info.ShopId) || o.Info.shopId == info.ShopId)
                        .SelectMany(o => o.Info.erpOrderItemSubmitInfoList).Where(t => t.productCode == info.SPCODE || t.productId == info.SPCODE)
                        .Select(t => new SrchDPOrder_XSMResultInfo()).ToList();
                return Answer(err, out rMsg);
            }
        }

        private static List<ErpProduct> Xsm(string shopId, string spcode, string bmdm)
        {
            return ErpStandIn.Find(shopId, spcode).Where(p => string.IsNullOrEmpty(bmdm) || string.IsNullOrEmpty(p.DeptCode) || p.DeptCode == bmdm).ToList();
        }

        private static List<SingleXSMResultInfo> XsmRows(string shopId, string spcode, string bmdm)
        {
            return Xsm(shopId, spcode, bmdm).Select(p => new SingleXSMResultInfo
            {
                XSMSP_ID = p.ProductId, KSMSP_ID = p.Code, HSMSP_ID = p.ProductId, DEPTID = p.DeptCode, NAME = p.Code,
                LSDJ = p.Price.ToString("F2"), KCSL = p.Stock.ToString("F3"), SX1 = "", SX2 = ""
            }).ToList();
        }

        public int GetKSMInfos(SingleKSMInfo info, out List<SingleKSMResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.SPCODE) ? "款式码为空" : null);
                if (err == null) result = Xsm(info.ShopId, info.SPCODE, info.BMDM).Select(p => p.Code).Distinct().Select(c => new SingleKSMResultInfo()).ToList();
                return Answer(err, out rMsg);
            }
        }

        public int GetXSMInfos(SingleKSMInfo info, out List<SingleXSMResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.SPCODE) ? "款式码为空" : null);
                if (err == null) result = XsmRows(info.ShopId, info.SPCODE, info.BMDM);
                return Answer(err, out rMsg);
            }
        }

        public int GetXSMInfoList(SingleXSMInfo info, out List<SingleXSMResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.SPCODE) ? "商品编码为空" : null);
                if (err == null) result = XsmRows(info.ShopId, info.SPCODE, info.BMDM);
                return Answer(err, out rMsg);
            }
        }

        public int GetSPSXInfos(SingleKSMInfo info, out List<SingleSPSXResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.SPCODE) ? "款式码为空" : null);
                if (err == null) result = Xsm(info.ShopId, info.SPCODE, info.BMDM).Select(p => new SingleSPSXResultInfo()).ToList();
                return Answer(err, out rMsg);
            }
        }

        /// <summary>Distributes the sales codes of a style to a store: they are then carried there (no stock yet).</summary>
        public int SaveSPXSM(SaveSPXSMInfo info, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.KSMSP_ID) || string.IsNullOrEmpty(info.FDBH) || info.ListSPXSM == null || info.ListSPXSM.Count == 0 ? "配销数据不完整" : null);
                var style = err == null ? ErpStandIn.Products.Where(p => p.Code == info.KSMSP_ID).ToList() : null;
                if (err == null && style.Count == 0) err = "款式码不存在:" + info.KSMSP_ID;
                if (err == null)
                    foreach (var p in style.Where(p => !ErpStandIn.Products.Any(q => q.ShopId == info.FDBH && q.ProductId == p.ProductId)).ToList())
                    {
                        var c = p.Copy();
                        c.ShopId = info.FDBH;
                        c.DeptCode = info.BMDM;
                        c.Stock = 0;
                        ErpStandIn.Products.Add(c);
                    }
                return Answer(err, out rMsg);
            }
        }

        /// <summary>Changes the retail price of sales codes (in every store that carries them).</summary>
        public int ChangeSPLSDJ(List<ChangeSPLSDJInfo> list, out string rMsg)
        {
            using (ErpStandIn.Kept.Enter())
            {
                decimal price = 0;
                string err = Offline() ?? (list == null || list.Count == 0 ? "没有调价商品" : null);
                foreach (var c in err == null ? list : new List<ChangeSPLSDJInfo>())
                {
                    if (c == null || !decimal.TryParse(c.LSDJ, out price) || price < 0 || !ErpStandIn.Products.Any(p => p.ProductId == c.XSMSP_ID))
                    {
                        err = "调价数据错误:" + (c == null ? "" : c.XSMSP_ID + " " + c.LSDJ);
                        break;
                    }
                }
                if (err == null)
                    foreach (var c in list)
                        ErpStandIn.Products.Where(p => p.ProductId == c.XSMSP_ID).ToList().ForEach(p => p.Price = decimal.Parse(c.LSDJ));
                return Answer(err, out rMsg);
            }
        }

        public int GetErpProductInfo(ConProductInfo info, out ProductInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (info == null || string.IsNullOrEmpty(info.shopId) ? "商品或门店为空" : null);
                var x = err == null ? ErpStandIn.Find(info.shopId, info.productId).FirstOrDefault() ?? ErpStandIn.Find(info.shopId, info.barCode).FirstOrDefault() : null;
                if (err == null && x == null) err = "查无此商品:" + info.productId + " " + info.barCode;
                if (err == null)
                {
                    int id, shop;
                    int.TryParse(x.ProductId, out id);
                    int.TryParse(x.ShopId, out shop);
                    result = new ProductInfo { Id = id, ShopId = shop, Code = x.Code, Price = x.Price, Discount = x.Discount, DmPrice = x.Price - x.Discount, Status = x.Stock > 0 ? 1 : 0 };
                }
                return Answer(err, out rMsg);
            }
        }

        private string CheckDis(string productId, string shopId, out ErpProduct promo)
        {
            string err = Offline() ?? (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(shopId) ? "商品或门店为空" : null);
            promo = err == null ? ErpStandIn.Find(shopId, productId).FirstOrDefault(p => p.Discount > 0) : null;
            return err;
        }

        private static string Rate(ErpProduct p)
        {
            return p.Price > 0 ? ((p.Price - p.Discount) / p.Price).ToString("F4") : "1";
        }

        /// <summary>Single-item discount; no promotion answers 0 with a null result.</summary>
        public int GetErpProductDis(ProductDisInfo info, out ProductDisResultInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                ErpProduct x;
                string err = CheckDis(info == null ? null : info.productId, info == null ? null : info.shopId, out x);
                if (x != null && x.MinCount <= 1)
                    result = new ProductDisResultInfo
                    {
                        productId = info.productId, shopId = info.shopId, deptCode = info.deptCode, productPrice = x.Price.ToString("F2"),
                        discountAmount = x.Discount.ToString("F2"), rateDiscount = Rate(x), CANZKSL = x.Stock.ToString("F3")
                    };
                return Answer(err, out rMsg);
            }
        }

        /// <summary>Volume discount (from a minimum count); no promotion answers 0 with a null result.</summary>
        public int GetErpProductDis2(ProductDisInfo info, out ProductDis2ResultInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                ErpProduct x;
                string err = CheckDis(info == null ? null : info.productId, info == null ? null : info.shopId, out x);
                if (x != null && x.MinCount > 1)
                    result = new ProductDis2ResultInfo
                    {
                        productId = x.ProductId, shopId = info.shopId, deptCode = info.deptCode, promRulesId = "1",
                        promRulesInfoList = new List<PromRulesInfo> { new PromRulesInfo { promRulesId = "1", productNum = x.MinCount.ToString(), maxCount = "0",
                            discountPrice = x.Discount.ToString("F2"), rateDiscount = Rate(x), EvenDiscountRate = "0", OddDiscountRate = "0" } }
                    };
                return Answer(err, out rMsg);
            }
        }

        public int GetErpProductDisAndDis(ProductDisAndDisInfo info, out ProductDisAndDisResultInfo result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                ErpProduct x;
                string err = CheckDis(info == null ? null : info.productId, info == null ? null : info.shopId, out x);
                if (x != null) result = new ProductDisAndDisResultInfo { productId = info.productId };
                return Answer(err, out rMsg);
            }
        }
    }

    /// <summary>The supermarket ERP client: the same service, plus the stock query.</summary>
    public class SuperMarketErp : BaseErp
    {
        public SuperMarketErp(string url) : base(url) { }

        /// <summary>Answers the products that are in stock: registered ones with stock above 0, and products
        /// the catalogue does not track.</summary>
        public int GetStock(List<StockProductInfo> products, out List<StockProductResultInfo> result, out string rMsg)
        {
            result = null;
            using (ErpStandIn.Kept.Enter())
            {
                string err = Offline() ?? (products == null || products.Count == 0 || products.Any(s => s == null || string.IsNullOrEmpty(s.productId)) ? "查询库存的商品为空" : null);
                if (err == null)
                    result = products.Where(s => ErpStandIn.Find(s.shopId, s.productId).All(p => p.Stock > 0))
                        .Select(s => new StockProductResultInfo { productId = s.productId }).ToList();
                return Answer(err, out rMsg);
            }
        }
    }
}
