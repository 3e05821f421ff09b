// Stand-in for the outside library BrireTo.SysParam: shared system enums, merchant-code lists and
// enum-to-int helpers. Numbers are the ones the code stores or compares: DDLY 7 points order,
// 13 WeChat/phone order, 55 the funeral-service ("55") system; FKFS 0 cash on delivery; CRM steps
// 0 submitted, 1 paid; discount type 0 the plain ERP discount, 6 WeChat red packet (OrderDAL sums
// zktype_vip=6). The merchant-code lists come from the appSettings "CsShList" and "BHShList"
// (comma-separated SHDM codes).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BrireTo.SysParam
{
    public static class CsShInfo
    {
        public static List<string> CsShList { get { return ShList.Read("CsShList"); } }
    }

    public static class BhShInfo
    {
        public static List<string> BHShList { get { return ShList.Read("BHShList"); } }
    }

    internal static class ShList
    {
        internal static List<string> Read(string key)
        {
            return (ConfigurationManager.AppSettings[key] ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
        }
    }

    public enum EnumDiscountType
    {
        Discount = 0, 单品折扣 = 1, ERP总折扣 = 2, 会员折扣 = 3, 会员 = 4, 第N件远低于折扣 = 5, 微信红包 = 6,
        指定商品零计 = 7, 偶数件折扣 = 8, ERP01 = 9, POS01 = 10, POS02 = 11, POS03 = 12, POS04 = 13, POS99 = 99,
        Discount_CustomerBefore = 20, Discount_PromotionForthRight = 21, Discount_PromotionWashOutFirst = 22,
        Discount_PromotionWashOutSecond = 23
    }

    public enum CxType { 打折类型 = 1001 }

    public enum DeliveryMode { Express = 0 }

    public enum EnumCrmOrderStep { 下单 = 0, 付款 = 1 }

    public enum EnumOrderCity { 殡葬服务 = 55 }

    public enum EnumOrderDdly { 积分订单 = 7, 微信 = 13 }

    public enum EnumOrderDhfs { wz = 0 }

    public enum PayMethod { HuoDaoFuKuan = 0 }

    public enum SourceType { ShouJi_IPhone = 13 }

    public static class EnumExtensions
    {
        public static int ToInt(this Enum e) { return Convert.ToInt32(e); }

        public static string ToIntString(this Enum e) { return Convert.ToInt32(e).ToString(); }
    }
}
