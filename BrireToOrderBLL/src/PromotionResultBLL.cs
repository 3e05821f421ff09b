/*
 * Prices a cart of department-store items by asking the POS service for each store's discounts,
 * and turns its replies into PromotionResultInfo records. PromotionBLL is built with the cart
 * lines and the member's identity. CalcProm groups the lines by store, reads that store's till and
 * cashier from a mapping row through ErpOrderDAL, sends amounts in cents to
 * PosManager.GetGoodsListInfo, and sums the reply per product code into a result list that
 * GetPromotionReultInfoList exposes. The GetErpProductPrice overloads price one item through
 * PosManager.GetGoodsInfo. The member fields set in the constructor feed every POS request, so
 * vipType must parse as an integer.
 */
using System;
using System.Collections.Generic;

using System.Text;

using Erplib;
using BrireTo.SysParam;

using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using System.Linq;


namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 促销计算结果实体
    /// </summary>
    [Serializable]
    public class PromotionResultInfo
    {
        /// <summary>
        /// 促销类型:打折/满减
        /// </summary>
        public EnumDiscountType zkType;

        /// <summary>
        ///促销类型
        /// </summary>
        public CxType promType;

        /// <summary>
        /// 产品ID
        /// </summary>
        public string productId;

        /// <summary>
        /// 产品商品索引
        /// </summary>
        public string productInx;

        /// <summary>
        /// 产品商品子单索引
        /// </summary>
        public string orderSubInx;

        /// <summary>
        /// 产品描述
        /// </summary>
        public string productDec;

        /// <summary>
        /// 产品单价
        /// </summary>
        public string productPrice;

        /// <summary>
        /// 产品数量
        /// </summary>
        public string productAmount;

        /// <summary>
        /// 产品编码
        /// </summary>
        public string productCode;

        /// <summary>
        /// 产品折扣率
        /// </summary>
        public string disRate;

        /// <summary>
        /// 促销流水编号
        /// </summary>
        public string cxJLBH;

        /// <summary>
        /// CalcProm fills this and the other ERP-related string fields below with string.Empty.
        /// </summary>
        public string zkjd;

        public string erp_REFNO;

        public string erp_JSLBFAID;

        internal string erp_ZSZZKQD;

        internal string XLZKLX;

        internal string CANZKSL;

        /// <summary>
        /// mapping中的字段FDINX
        /// </summary>
        internal string FDINX;

        /// <summary>
        /// Store id of the result. CalcProm sets it to the store group key, and both the RemoveAll
        /// step and GetPromotionReultInfoList match on it.
        /// </summary>
        public string FDBH;

        public string EvenDiscountRate;

        public string OddDiscountRate;

        /// <summary>
        /// 附加数据：如果是满赠，参与促销的产品数量
        /// </summary>
        public string promProductNum;

        /// <summary>
        /// CalcProm leaves this null.
        /// </summary>
        public List<ProductInfo> subProductInfoList;
    }

    /// <summary>
    /// One cart line as handed to PromotionBLL. CalcProm groups lines by fdbh, matches POS replies
    /// back by productCode, and copies productId into the result.
    /// </summary>
    public class PromotionProductInfo
    {
        #region 服装
        public string productId;
        #endregion


        #region 百货
        /// <summary>
        /// 商品id
        /// </summary>
        public string productInx;
        /// <summary>
        /// 货号
        /// </summary>
        public string productCode;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName;
        public string barcode;
        public string deptCode;
        /// <summary>
        /// Sent to POS as saleCount without scaling.
        /// </summary>
        public decimal productNum;
        /// <summary>
        /// Given in currency units and sent as whole cents, truncated toward zero, so 12.345
        /// becomes 1234.
        /// </summary>
        public decimal productPrice;
        /// <summary>
        /// Scaled the same way as productPrice: 39.98 becomes 3998 in the POS request.
        /// </summary>
        public decimal productAmount;
        /// <summary>
        /// 商品折扣  扣减金额  百货中计算出来的值用于传给pos
        /// </summary>
        public decimal productFrontDiscount;
        /// <summary>
        /// 销售明细SP_ID
        /// </summary>
        public string productFrontDiscountBillId;
        /// <summary>
        /// 创建订单时传入的主单子单对应关系绑定。
        /// </summary>
        public string orderSubinx;
        internal string erpHsmsp_id;
        /// <summary>
        /// Store key. All lines with the same value go into one POS request, and a null value forms
        /// its own group.
        /// </summary>
        public string fdbh;
        #endregion
        
        public string SHDM;
    }


    public class PromotionProductErpInfo
    {
        /// <summary>
        /// 销售明细交易单产品档案id
        /// </summary>
        public string XSMSP_ID;
        /// <summary>
        /// ERP门店编码
        /// </summary>
        public string FDBH;
        /// <summary>
        /// ERP部门代码
        /// </summary>
        public string BMDM;
        public string SHDM;
        /// <summary>
        /// ERP商品编码(9+FDBH+7流水)
        /// </summary>
        public string ERPSP_ID;
        /// <summary>
        /// ERP商品编码
        /// </summary>
        public string BARCODE;
        /// <summary>
        /// ERP商品价格
        /// </summary>
        public decimal PRICE;
        /// <summary>
        /// ERP会员卡类型
        /// </summary>
        public string HYKTYP;
    }

    /// <summary>
    /// 促销计算BLL类
    /// </summary>
    public class PromotionBLL : IPromotionBLL
    {
        /// <summary>
        /// One instance per PromotionBLL, used by CalcProm and by single-item pricing.
        /// </summary>
        protected PosManager posManager;

        /// <summary>
        /// Reads store mapping rows and product barcode data.
        /// </summary>
        private ErpOrderDAL baseDAL;
        /// <summary>
        /// 错误信息
        /// </summary>
        private StringBuilder _rSbMsg;
        /// <summary>
        /// //会员的类型  V1、V2、V3
        /// </summary>
        private string _vipType;
        /// <summary>
        /// hyid 可为身份证号也可为会员卡号 
        /// </summary>
        private string _crmHyId;
        /// <summary>
        /// 1-会员价格 2-会员打折 0-无优惠
        /// </summary>
        private string _preferentialMode;
        /// <summary>
        /// 返回消息
        /// </summary>
        private string _rMsg;

        /// <summary>
        /// _fdbh, _sktno and _skydm hold the store currently being processed. CalcProm overwrites
        /// them on each loop pass, and its lambdas read _fdbh.
        /// </summary>
        private string _fdbh;
        private string _sktno;
        private string _skydm;
        /// <summary>
        /// Card number sent as the member number. It is null when the three-argument constructor is
        /// used.
        /// </summary>
        private string _hykno;
        private string _shdm;
        /// <summary>
        /// 购物车中包含的产品集合
        /// 使用方需保证products中数据COUNT大于ROWS对应数据的COUNT  
        /// A×2 计算   
        ///    A×1
        ///    A×1    products返回3条数据 ROWS则返回2条数据
        /// </summary>
        private List<PromotionProductInfo> _promotionProductInfoList;
        /// <summary>
        /// 购物车中包含的促销信息
        /// 返回key:productId value:PromotionResultInfo 当前产品参与的活动
        /// </summary>
        private List<PromotionResultInfo> _promotionReultInfoList;

        /// <summary>
        /// Without a card number; an empty member type counts as 0.
        /// </summary>
        public PromotionBLL(List<PromotionProductInfo> promotionProductInfoList, string crmHyId, string vipType)
            : this(promotionProductInfoList, crmHyId, string.IsNullOrEmpty(vipType) ? "0" : vipType, null)
        {
        }

        /// <summary>
        /// Only stores the arguments. A null product list fails later at CalcProm's GroupBy, and a
        /// non-numeric vipType fails at the first int.Parse.
        /// </summary>
        public PromotionBLL(List<PromotionProductInfo> promotionProductInfoList
            , string crmHyId, string vipType, string hykno)
        {
            this.baseDAL = new ErpOrderDAL();
            _vipType = vipType;
            _crmHyId = crmHyId;
            _hykno = hykno;
            // Nothing in this class assigns it again, so every POS request is sent with
            // preferentialMode 0.
            _preferentialMode = "0";
            _rSbMsg = new StringBuilder();
            _promotionProductInfoList = promotionProductInfoList;
            // CalcProm appends to this list, and the parameterless GetPromotionReultInfoList hands
            // out this same instance.
            _promotionReultInfoList = new List<PromotionResultInfo>();
            posManager = new PosManager();
        }

        /// <summary>
        /// Returns true if at least one store got an error-free POS reply with items. A store whose
        /// request fails is skipped, and any earlier results for it stay in the list.
        /// </summary>
        public bool CalcProm()
        {
            var flag = false;
            // One POS request per store, since the lines are grouped by store id.
            var t = _promotionProductInfoList.GroupBy(o => o.fdbh);//百货支持多门店
            List<P_PosGetGoodsListItemInfo> requestP_PosGetGoodsListItemInfoList;
            foreach (var fd in t)
            {
                requestP_PosGetGoodsListItemInfoList = new List<P_PosGetGoodsListItemInfo>();
                foreach (PromotionProductInfo o in fd)
                {
                    // Every line is sent with discount 0 and goodsType 0, so POS computes the
                    // discount itself.
                    requestP_PosGetGoodsListItemInfoList.Add(new P_PosGetGoodsListItemInfo
                    {
                        barCode = o.barcode,
                        code = o.productCode,
                        deptCode = o.deptCode,
                        name = o.productName,
                        price = (int)(o.productPrice * 100),
                        discount = 0,
                        saleCount = (double)o.productNum,
                        saleMoney = (int)(o.productAmount * 100),
                        goodsType = 0
                    });
                }
                // The till and cashier are cleared for each store so the previous store's values
                // are not reused.
                _fdbh = fd.Key;
                _sktno = null;
                _skydm = null;
                // Till number and cashier are looked up for each store. _shdm is never set in this
                // class, so the lookup matches on store id with a null SHDM. A missing mapping row
                // gives a null info and throws.
                if (string.IsNullOrEmpty(_sktno) || string.IsNullOrWhiteSpace(_skydm))
                {
                    B2C_MDDYInfo info = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo() { ERPMDID = _fdbh, SHDM = _shdm });
                    _skydm = info.SKY;
                    _sktno = info.SKTNO;
                }
                // _rMsg is passed by reference and is not cleared before each store, so whatever
                // PosManager leaves in it decides the check below.
                var posGetGoodsListInfo = posManager.GetGoodsListInfo(requestP_PosGetGoodsListItemInfoList,
                    new P_PosGetGoodsListVipInfo()
                    {
                        id = _crmHyId,
                        number = _hykno,
                        typeId = int.Parse(_vipType),
                        preferentialMode = int.Parse(_preferentialMode)
                    }
                    , _skydm, _sktno, _fdbh, ref _rMsg);
                if (string.IsNullOrEmpty(_rMsg) && posGetGoodsListInfo != null && posGetGoodsListInfo.count > 0)
                {
                    // Sequence number written to productInx. It restarts at 0 for each store and
                    // advances only when a result is added.
                    int i = 0;
                    double totalSaleMoney = 0;
                    double totalPrice = 0;
                    double totalDiscount = 0;
                    double goodsCnt = 0;
                    // POS may return several lines for one product code, so they are merged per
                    // code before a result is built.
                    var posGetGoodsListItemByCodeInfoList = posGetGoodsListInfo.goodsList.GroupBy(o => o.code);
                    foreach (var r in posGetGoodsListItemByCodeInfoList)
                    {
                        // The totals are reset for each product code, so sums never carry across
                        // codes.
                        totalSaleMoney = 0;
                        totalPrice = 0;
                        totalDiscount = 0;
                        goodsCnt = 0;

                        foreach (var v in r)
                        {
                            // saleMoney and discount are summed from cents into currency, while
                            // price takes the value of the last line in the group. For two lines
                            // with saleMoney 1999 each and discounts 200 and 0, this gives
                            // productAmount 39.98, productDec 2.00 and promProductNum 2.00.
                            totalSaleMoney += v.saleMoney / 100d;
                            totalPrice = v.price / 100d;
                            totalDiscount += v.discount / 100d;
                            goodsCnt += v.saleCount;
                        }
                        // Removes earlier results for the same store and code, so calling CalcProm
                        // again replaces them instead of duplicating them.
                        _promotionReultInfoList.RemoveAll(product => product.FDBH == _fdbh && product.productCode == r.Key);
                        // First throws InvalidOperationException if POS returns a code that has no
                        // cart line in this store. When several cart lines share the code, the
                        // first one's productId is used.
                        var productFromOrder = _promotionProductInfoList.First(o => o.productCode == r.Key && o.fdbh == _fdbh);
                        if (productFromOrder != null)
                        {
                            // productDec carries the summed discount amount, and orderSubInx is
                            // fixed at 0.
                            _promotionReultInfoList.Add(new PromotionResultInfo()
                            {
                                productId = _promotionProductInfoList.First(o => o.productCode == r.Key && o.fdbh == _fdbh).productId,
                                productCode = r.Key,
                                cxJLBH = string.Empty,
                                CANZKSL = string.Empty,
                                disRate = string.Empty,
                                erp_JSLBFAID = string.Empty,
                                erp_REFNO = string.Empty,
                                erp_ZSZZKQD = string.Empty,
                                EvenDiscountRate = string.Empty,
                                FDBH = _fdbh,
                                FDINX = string.Empty,
                                OddDiscountRate = string.Empty,
                                orderSubInx = "0",
                                productDec = totalDiscount.ToString("F2"),//扣减金额
                                productAmount = totalSaleMoney.ToString("F2"),
                                productPrice = totalPrice.ToString("F2"),
                                productInx = i.ToString(),
                                promProductNum = goodsCnt.ToString("F2"),
                                promType = CxType.打折类型,
                                subProductInfoList = null,
                                XLZKLX = string.Empty,
                                zkjd = string.Empty,
                                zkType = EnumDiscountType.Discount
                            });
                            i++;
                        }
                    }

                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// 计算ERP中的价格 
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="barcode"></param>
        /// <param name="count"></param>
        /// <param name="sktno"></param>
        /// <param name="fdbh"></param>
        /// <param name="productPrice"></param>
        /// <param name="discount"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetErpProductPrice(string productId, string barcode, string count, string sktno, string fdbh, ref double productPrice,
            ref double discount,out string rMsg)
        {
            // The member data comes from the constructor fields, and vipType must parse as an
            // integer.
            var flag = false;
            var r = posManager.GetGoodsInfo(new P_PosGetGoods_VipInfo()
            {
                id = _crmHyId,
                number = _hykno,
                typeId = int.Parse(_vipType),
                preferentialMode = int.Parse(_preferentialMode)
            }
                , barcode, count, sktno, fdbh, out rMsg);
            if (string.IsNullOrEmpty(rMsg) && r != null)
            {
                // POS returns price and discount as strings in cents, so 1999 becomes 19.99.
                // double.Parse uses the current culture and throws on non-numeric text.
                productPrice = double.Parse(r.price) / 100;//百货所有的数据都是分
                discount = double.Parse(r.discount) / 100;
                flag = true;
            }
            // On failure productPrice and discount keep whatever the caller passed in.
            return flag;
        }

        /// <summary>
        /// 获取产品的最低价格: 以商品条码和门店款台向POS询价, 零售价减去折扣
        /// </summary>
        public bool GetErpProductPrice(string productId, string fdbh, ref decimal productPrice)
        {
            // The barcode comes from the first product row, and the till is taken from the store
            // mapping row matched on ERPMDID alone.
            System.Data.DataTable dt = baseDAL.GetProductSpxxInfo(productId, fdbh);
            B2C_MDDYInfo info = baseDAL.GetObject<B2C_MDDYInfo>(new B2C_MDDYInfo() { ERPMDID = fdbh });
            double price = 0, discount = 0;
            string msg;
            // The null and row-count checks come first, so the row is only indexed once it is
            // known to exist. The price is asked for a quantity of 1.
            if (dt == null || dt.Rows.Count == 0 || info == null
                || !GetErpProductPrice(productId, dt.Rows[0]["BARCODE"].ToString(), "1", info.SKTNO, fdbh, ref price, ref discount, out msg))
            {
                return false;
            }
            // The lowest price is the retail price minus the discount: 19.99 - 2.00 gives 17.99.
            // productPrice is left untouched on every false return.
            productPrice = (decimal)(price - discount);
            return true;
        }

        /// <summary>
        /// 返回插入到订单详情表中的促销优惠信息
        /// </summary>
        /// <returns></returns>
        public List<PromotionResultInfo> GetPromotionReultInfoList()
        {
            // Returns the live list, so caller changes affect this instance's results.
            return _promotionReultInfoList;
        }

        /// <summary>
        /// 返回插入到订单详情表中的促销优惠信息
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="fdbh"></param>
        /// <returns></returns>
        public List<PromotionResultInfo> GetPromotionReultInfoList(string productId, string fdbh)
        {
            if (_promotionReultInfoList == null) return null;
            // FindAll returns a new list, which is empty when nothing matches both productId and
            // FDBH.
            return _promotionReultInfoList.FindAll(o => o.productId == productId && o.FDBH == fdbh);
        }
    }
}
