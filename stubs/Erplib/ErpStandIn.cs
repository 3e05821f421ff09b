// Stand-in for the outside library Erplib: the product catalogue (price, stock, promotion per store)
// that the ERP and POS stand-ins answer from, with the hook a test uses to register products.
// Not a member of the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Erplib
{
    internal class ErpProduct
    {
        public string ShopId, ProductId, Code, BarCode, DeptCode;
        public decimal Price, Stock, Discount, MinCount;

        public ErpProduct Copy() { return (ErpProduct)MemberwiseClone(); }
    }

    public static class ErpStandIn
    {
        internal static readonly object Sync = new object();
        internal static List<ErpProduct> Products = new List<ErpProduct>();
        // Numbers handed out by the ERP/POS; seeded from the clock so a restart does not reuse old ones.
        private static int _seq = (int)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds;
        internal class Saved
        {
            public List<ErpProduct> Products; public Dictionary<string, ErpOrder> Orders; public Dictionary<string, PosBill> Bills;
            public Dictionary<int, CouponTrans> Coupons; public int Seq;
        }
        /// <summary>Products, orders, POS bills and coupon transactions, kept where every process sees them.</summary>
        internal static readonly Kept<Saved> Kept = new Kept<Saved>("erp", Sync,
            () => new Saved { Products = Products, Orders = BaseErp.Orders, Bills = PosManager.Bills, Coupons = PosManager.Coupons, Seq = _seq },
            s => { Products = s.Products; BaseErp.Orders = s.Orders; PosManager.Bills = s.Bills; PosManager.Coupons = s.Coupons; _seq = Math.Max(_seq, s.Seq); });

        /// <summary>Registers (or replaces) a product of a store: price and per-unit discount in yuan; the
        /// discount applies from minCount pieces (above 1 it is a volume promotion).</summary>
        public static void SetProduct(string shopId, string productId, string code, string barCode, decimal price, decimal stock, decimal discount = 0, decimal minCount = 0)
        {
            using (Kept.Enter())
            {
                Products.RemoveAll(p => p.ShopId == shopId && p.ProductId == productId);
                Products.Add(new ErpProduct { ShopId = shopId, ProductId = productId, Code = code, BarCode = barCode, DeptCode = "", Price = price, Stock = stock, Discount = discount, MinCount = minCount });
            }
        }

        /// <summary>Forgets every product, order, POS bill and coupon transaction.</summary>
        public static void Reset()
        {
            using (Kept.Enter())
            {
                Products.Clear();
                BaseErp.Orders.Clear();
                PosManager.Bills.Clear();
                PosManager.Coupons.Clear();
            }
        }

        internal static int NextNo()
        {
            return Interlocked.Increment(ref _seq);
        }

        /// <summary>Products of a store (any store when shopId is empty) known by id, code or barcode.</summary>
        internal static IEnumerable<ErpProduct> Find(string shopId, string id)
        {
            return Products.Where(p => (string.IsNullOrEmpty(shopId) || p.ShopId == shopId) && !string.IsNullOrEmpty(id) && (p.ProductId == id || p.Code == id || p.BarCode == id));
        }
    }
}
