// Stand-in for the outside library AbroadBuyLib, namespace AbroadBuyLib.OrderModel: the request and
// reply models of the cross-border customs-declaration client.
using System;

namespace AbroadBuyLib.OrderModel
{
    public class BaseInfo
    {
        public CompanyEnum type { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ShopCode { get; set; }
        public string Customs { get; set; }
        public string CustomsCode { get; set; }
        public string OrgName { get; set; }
        public string EcpCode { get; set; }
        public string EcpName { get; set; }
    }

    public class OrderInfo
    {
        public string OrderNo { get; set; }
        public string MftNo { get; set; }
        public string OrderFrom { get; set; }
        public string OrderShop { get; set; }
        public string Title { get; set; }
        public string Remark { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Idnum { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string AlipayNo { get; set; }
        public string PaymentCode { get; set; }
        public decimal Amount { get; set; }
        public decimal Payment { get; set; }
        public decimal GoodsAmount { get; set; }
        public decimal PostFee { get; set; }
        public int InsuranceFee { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TariffAmount { get; set; }
        public decimal AddedValueTaxAmount { get; set; }
        public decimal ConsumptionDutyAmount { get; set; }
        public decimal GrossWeight { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime PayTime { get; set; }
        public OrderItem[] Detail { get; set; }
        public Promotion[] Promotions { get; set; }
        public Logistics Logistics { get; set; }
    }

    public class OrderItem
    {
        public string ProductId { get; set; }
        public string OuterIid { get; set; }
        public string GoodsName { get; set; }
        public string Unit { get; set; }
        public long Qty { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }

    public class Promotion
    {
        public decimal ProAmount { get; set; }
        public string ProRemark { get; set; }
    }

    public class Logistics
    {
        public string LogisticsName { get; set; }
        public string Consignee { get; set; }
        public string ConsigneeTel { get; set; }
        public string ConsigneeAddr { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
    }

    public class ReturnObj
    {
        public ReturnHeadInfo Returnhead { get; set; }
        public ReturnBodyInfo ReturnBody { get; set; }
    }

    public class ReturnHeadInfo
    {
        public string Result { get; set; }
        public string ResultMsg { get; set; }
        public string MftNo { get; set; }
    }

    public class ReturnBodyInfo
    {
        public string MftNo { get; set; }
        public string LogisticsNo { get; set; }
        public MftInfo[] MftInfos { get; set; }
    }

    public class MftInfo
    {
        public string Status { get; set; }
        public string Result { get; set; }
    }
}
