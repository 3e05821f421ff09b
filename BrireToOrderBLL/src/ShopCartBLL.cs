/*
 * Manages a user's shopping-cart rows on top of a shared ShopCartDAL and a ProductDAL. The add
 * methods turn caller-supplied ShopCartProductInfo items into B2C_CARTInfo rows and price each row
 * from a looked-up product view row. On the regular add path the price may then be replaced by an
 * ERP price from PromotionBLL, and CalcPromProductAmount may finally override it with a promotion
 * price. Single-item overloads wrap the item in a one-element list and delegate to the list
 * overloads, so validation and persistence live in one place. The transactional writers run Begin,
 * then Commit on success or Abort on failure or exception, and report SVCRETURN codes with
 * messages in rMsg; the remaining methods forward straight to the DAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.Order.EntifyModel.View;
using System.Data;
using BrireTo.Order.Model.Enum;
using BrireTo.Order.DAL.Product;

namespace BrireTo.Order.BLL
{
    public partial class ShopCartBLL : BaseBLL
    {
        /// <summary>
        /// The single DAL instance through which all cart reads, writes and transactions go;
        /// Begin/Commit/Abort are called on this object, so every method of one ShopCartBLL
        /// instance shares its transaction state.
        /// </summary>
        private ShopCartDAL shopCartDAL;

        /// <summary>
        /// Supplies product view rows used for pricing and also writes ERP prices back through
        /// UpdateSpxsmkcLsdj; those write-backs are issued in the pricing loops, before the cart
        /// transaction on shopCartDAL begins.
        /// </summary>
        private ProductDAL productDAL;

        /// <summary>
        /// Read once when the instance is created and handed to the DAL list queries
        /// (GetShopCartProductList, GetShopCartDbProductList) together with the caller's filters.
        /// </summary>
        private string imgwebip = ImageManager.ImageInfo.ImgWebIp;

        /// <summary>
        /// ShopCartBLL
        /// </summary>
        public ShopCartBLL()
        {
            // The DAL receives whatever SXBJ value BaseBLL holds at this point, since this
            // constructor does not set it.
            shopCartDAL = new ShopCartDAL(SXBJ);
            productDAL = new ProductDAL();
        }

        /// <summary>
        /// with parameter dhfs;
        /// </summary>
        /// <param name="dhfs"></param>
        public ShopCartBLL(string dhfs)
        {
            // SXBJ is assigned on the base before the DAL is created, so base state and the DAL
            // are built from the same dhfs value.
            SXBJ = dhfs;
            shopCartDAL = new ShopCartDAL(dhfs);
            productDAL = new ProductDAL();
        }

        /// <summary>
        /// 添加一个商品到购物车
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProductInfo">购物车中商品信息</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public int AddProductToShopCart(string userId, ShopCartProductInfo shopCartProductInfo, out string rMsg)
        {
            // Wrapping the item in a list routes it through the list overload, which does all
            // validation, pricing and the transactional insert.
            List<ShopCartProductInfo> shopCartProductList = new List<ShopCartProductInfo>();
            shopCartProductList.Add(shopCartProductInfo);
            return AddProductToShopCart(userId, shopCartProductList, out rMsg);
        }
        /// <summary>
        /// 添加下单兑券到购物车
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProductInfo"></param>
        /// <param name="rMsg">返回出来</param>
        /// <returns></returns>
        public int AddDbProductToShopCart(string userId, ShopCartProductInfo shopCartProductInfo, out string rMsg)
        {
            // Same wrapping as above, but routed to the AddDbProductToShopCart list overload with
            // its own lookup and pricing rules.
            List<ShopCartProductInfo> shopCartProductList = new List<ShopCartProductInfo>();
            shopCartProductList.Add(shopCartProductInfo);
            return AddDbProductToShopCart(userId, shopCartProductList, out rMsg);
        }

        /// <summary>
        /// 跟新购物车
        /// </summary>
        /// <param name="strId"></param>
        /// <param name="id"></param>
        public void UpdateCart(string strId, string id)
        {
            // Forwards straight to the DAL with no argument checks and no transaction.
            shopCartDAL.UpdateCart(strId, id);
        }
        /// <summary>
        /// 批量添加商品到购物车
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="shopCartProductList">购物车商品列表</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns></returns>
        public int AddProductToShopCart(string userId, List<ShopCartProductInfo> shopCartProductList, out string rMsg)
        {
            bool succ = false;
            rMsg = "";
            // An empty userId, a null list or an empty list returns FAIL with a message before any
            // database work is done.
            if (string.IsNullOrEmpty(userId) || shopCartProductList == null || shopCartProductList.Count <= 0)
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }
            // 1.查询商品信息
            List<String> productIdList = new List<string>();
            // Collects only product ids, duplicates included; the fdbh of each item is matched
            // later, when each item is paired with its product row.
            shopCartProductList.ForEach(item =>
            {
                productIdList.Add(item.productId);
            });
            List<VIEW_B2C_CART_SPInfo> b2c_cart_spInfoList;
            // A failed query returns the DAL's ErrorMsg; a successful query with no rows is
            // reported separately below as "not found".
            succ = productDAL.GetProductInfo(productIdList, out b2c_cart_spInfoList);
            if (!succ)
            {
                rMsg = productDAL.ErrorMsg;
                return (int)SVCRETURN.FAIL;
            }
            if (b2c_cart_spInfoList == null || b2c_cart_spInfoList.Count <= 0)
            {
                rMsg = "未找到相关商品";
                return (int)SVCRETURN.FAIL;
            }

            #region 更新价格
            //商品支持优惠促销活动
            List<PromotionProductInfo> promList = new List<PromotionProductInfo>();
            // One PromotionProductInfo is built per returned product row rather than per requested
            // item, and these seed the PromotionBLL that later serves ERP prices.
            foreach (var item in b2c_cart_spInfoList)
            {
                promList.Add(new PromotionProductInfo
                {
                    productId = item.XSMSP_ID,
                    fdbh = item.FDBH,
                    SHDM = item.SHDM
                });
            }
        
            // Created once for the whole batch and reused for every item; the third argument
            // passed is an empty string.
            IPromotionBLL promotionBLL = new PromotionBLL(promList, userId, "");
            // Holds the ERP price filled by reference; it is reset to 0 for each item before the
            // lookup.
            decimal price = 0;
            #endregion

            #region 生成添加
            VIEW_B2C_CART_SPInfo tempB2c_Cart_spInfo = null;
            List<B2C_CARTInfo> cartInfoList = new List<B2C_CARTInfo>();
            ProductBLL pBll = new ProductBLL();
            B2C_CARTInfo cartInfo = new B2C_CARTInfo();
            // Any item that fails the lookup or the quantity check returns FAIL immediately,
            // before anything is written, so a partial batch is never inserted.
            foreach (ShopCartProductInfo item in shopCartProductList)
            {
                // Pairing requires both product id and fdbh to agree: product "A" requested with
                // fdbh "02" does not match a row for "A" at "01" and yields "not found".
                tempB2c_Cart_spInfo = b2c_cart_spInfoList.Find(o => o.XSMSP_ID == item.productId && o.FDBH == item.fdbh); ;
                if (tempB2c_Cart_spInfo == null)
                {
                    rMsg = "未找到相关商品";
                    return (int)SVCRETURN.FAIL;
                }
                // A zero or negative quantity rejects the whole batch, including items already
                // priced.
                if (item.productNum <= 0)
                {
                    rMsg = "商品数量不正确";
                    return (int)SVCRETURN.FAIL;
                }
                // Queried for every item, although its result only influences the type-13 and "0"
                // branch below.
                bool ejSpSupportYxzk = shopCartDAL.GetShopCartProductYXZKJE(userId, item.productId, item.productType.ToString(), item.fdbh);
                

                // Compares text forms: productType as text against PRODUCT_TYPE_13's integer value
                // as text, or against "0". Only these two types consult ejSpSupportYxzk.
                if ((item.productType.ToString() == ((int)PRODUCTTYPE.PRODUCT_TYPE_13).ToString()) || (item.productType.ToString() == "0"))
                {
                    // When the DAL check returns true, the row is built without YXZKJE; otherwise
                    // it carries the caller's productFrontDis.
                    if (ejSpSupportYxzk)
                    {
                        // LSDJ starts as TJ when TJBJ is "1", otherwise XJ. An empty CXDBH is
                        // stored as null, so CalcPromProductAmount and the DAL see a missing
                        // promotion the same way.
                        cartInfo = new B2C_CARTInfo
                        {
                            CXDBH = string.IsNullOrEmpty(item.CxJLBH) ? null : item.CxJLBH,
                            DDLY = item.productType.ToString(),
                            DJSJ = System.DateTime.Now.ToString(),
                            ID = userId,
                            XSSL = item.productNum.ToString(),
                            SP_ID = item.productId,
                            INX = item.productInx,
                            SELBJ = item.selFlag.ToString(),
                            LSDJ = tempB2c_Cart_spInfo.TJBJ == "1" ? tempB2c_Cart_spInfo.TJ : tempB2c_Cart_spInfo.XJ,
                            TJBJ = tempB2c_Cart_spInfo.TJBJ,
                            FDBH = item.fdbh

                        };
                    }
                    else
                    {
                        cartInfo = new B2C_CARTInfo
                        {
                            CXDBH = string.IsNullOrEmpty(item.CxJLBH) ? null : item.CxJLBH,
                            DDLY = item.productType.ToString(),
                            DJSJ = System.DateTime.Now.ToString(),
                            ID = userId,
                            XSSL = item.productNum.ToString(),
                            SP_ID = item.productId,
                            INX = item.productInx,
                            SELBJ = item.selFlag.ToString(),
                            LSDJ = tempB2c_Cart_spInfo.TJBJ == "1" ? tempB2c_Cart_spInfo.TJ : tempB2c_Cart_spInfo.XJ,
                            TJBJ = tempB2c_Cart_spInfo.TJBJ,
                            FDBH = item.fdbh,
                            YXZKJE = item.productFrontDis
                        };
                    }
                }
                else
                {
                    // All other product types always carry the caller's productFrontDis in YXZKJE.
                    cartInfo = new B2C_CARTInfo
                    {
                        CXDBH = string.IsNullOrEmpty(item.CxJLBH) ? null : item.CxJLBH,
                        DDLY = item.productType.ToString(),
                        DJSJ = System.DateTime.Now.ToString(),
                        ID = userId,
                        XSSL = item.productNum.ToString(),
                        SP_ID = item.productId,
                        INX = item.productInx,
                        SELBJ = item.selFlag.ToString(),
                        LSDJ = tempB2c_Cart_spInfo.TJBJ == "1" ? tempB2c_Cart_spInfo.TJ : tempB2c_Cart_spInfo.XJ,
                        TJBJ = tempB2c_Cart_spInfo.TJBJ,
                        FDBH = item.fdbh,
                        YXZKJE = item.productFrontDis
                    };     
                }

                // 根据商品类型进行价格设置
                price = 0;
                // For PRODUCT_TYPE_13 the view's LSDJ replaces the TJ/XJ choice made above, and it
                // remains the price if neither branch below applies.
                if (item.productType.ToString() == ((int)PRODUCTTYPE.PRODUCT_TYPE_13).ToString())
                {
                    cartInfo.LSDJ = tempB2c_Cart_spInfo.LSDJ;
                    // GetErpProductPrice runs before the SPTYPE test, so it is called even for
                    // SPTYPE "1", but its price is used only when SPTYPE is not "1". Example: ERP
                    // returns 12.5, and "12.50" is written to the product data and to the cart
                    // row.
                    if (promotionBLL.GetErpProductPrice(item.productId, item.fdbh, ref price) && tempB2c_Cart_spInfo.SPTYPE != "1")
                    {
                        // This write-back happens inside the pricing loop, before
                        // BeginTransaction, so it stays in place even if a later item fails or the
                        // cart insert is aborted.
                        productDAL.UpdateSpxsmkcLsdj(item.productId, item.fdbh, price.ToString("F2"));
                        cartInfo.LSDJ = price.ToString("F2");
                    }

                    else if (tempB2c_Cart_spInfo.SPTYPE == "1")
                    {
                        cartInfo.LSDJ = item.productPrice.ToString("F2");
                    }
                }

                // Runs after all type-specific pricing, so a non-empty promotion NEWLSDJ overrides
                // every price chosen above.
                CalcPromProductAmount(ref cartInfo);
                // YYYDM is copied only on this path; AddDbProductToShopCart leaves it unset.
                cartInfo.YYYDM = item.yyydm;
                cartInfoList.Add(cartInfo);
            }
            #endregion
            
            #region 添加购物车操作到数据库
            try
            {
                // All rows are inserted in one call inside one transaction: either all of them are
                // committed or the transaction is aborted.
                shopCartDAL.BeginTransaction();
                succ = shopCartDAL.AddProductToShopCart(cartInfoList);
                if (succ)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                // On an exception the transaction is aborted and FAIL is returned with rMsg still
                // empty, because the DAL message is read only on the non-exception path.
                _log.Error("添加购物车", e);
                shopCartDAL.AbortTransaction();
                return (int)SVCRETURN.FAIL;
            }
            if (succ)
            {
                return (int)SVCRETURN.SUCCESS;
            }
            // Reached only when the DAL insert returned false; its ErrorMsg becomes the message
            // returned to the caller.
            rMsg = shopCartDAL.ErrorMsg;
            return (int)SVCRETURN.FAIL;
            #endregion
        }

        /// <summary>
        /// 添加下单兑券到购物车
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="shopCartProductList"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public int AddDbProductToShopCart(string userId, List<ShopCartProductInfo> shopCartProductList, out string rMsg)
        {
            bool succ = false;
            rMsg = "";
            // Same guard as the regular add: an empty user, a null list or an empty list fails
            // before any lookup.
            if (string.IsNullOrEmpty(userId) || shopCartProductList == null || shopCartProductList.Count <= 0)
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }
            // 1.查询商品信息
            List<String> productIdList = new List<string>();
            shopCartProductList.ForEach(item =>
            {
                productIdList.Add(item.productId);
            });
           
            //支持兑券的VIEW_B2C_CART_SPInfo
            List<VIEW_B2C_CART_SPInfo> tixianspInfo;
            // Uses GetDbProductInfo instead of GetProductInfo, and this path has no PromotionBLL
            // or ERP price step.
            succ = productDAL.GetDbProductInfo(productIdList, out tixianspInfo);
            if (!succ)
            {
                rMsg = productDAL.ErrorMsg;
                return (int)SVCRETURN.FAIL;
            }
            if (tixianspInfo == null || tixianspInfo.Count <= 0)
            {
                rMsg = "未找到相关商品";
                return (int)SVCRETURN.FAIL;
            }

            #region 生成添加
            VIEW_B2C_CART_SPInfo tempB2c_Cart_spInfo = null;
            List<B2C_CARTInfo> cartInfoList = new List<B2C_CARTInfo>();
            ProductBLL pBll = new ProductBLL();
            B2C_CARTInfo cartInfo;
            foreach (ShopCartProductInfo item in shopCartProductList)
            {
                // Pairs each item on its product id and its own fdbh, even though the row built
                // below always stores FDBH "1".
                tempB2c_Cart_spInfo = tixianspInfo.Find(o => o.XSMSP_ID == item.productId && o.FDBH == item.fdbh); ;
                if (tempB2c_Cart_spInfo == null)
                {
                    rMsg = "未找到相关商品";
                    return (int)SVCRETURN.FAIL;
                }
                if (item.productNum <= 0)
                {
                    rMsg = "商品数量不正确";
                    return (int)SVCRETURN.FAIL;
                }

                // Each row gets FDBH fixed to "1" whatever item.fdbh was, always carries
                // productFrontDis as YXZKJE, and leaves TJBJ and YYYDM unset; LSDJ is still chosen
                // between TJ and XJ by TJBJ.
                cartInfo = new B2C_CARTInfo
                {
                    CXDBH = string.IsNullOrEmpty(item.CxJLBH) ? null : item.CxJLBH,
                    DDLY = item.productType.ToString(),
                    DJSJ = System.DateTime.Now.ToString(),
                    ID = userId,
                    XSSL = item.productNum.ToString(),
                    SP_ID = item.productId,
                    INX = item.productInx,
                    SELBJ = item.selFlag.ToString(),
                    LSDJ = tempB2c_Cart_spInfo.TJBJ == "1" ? tempB2c_Cart_spInfo.TJ : tempB2c_Cart_spInfo.XJ,//状态为1时取特价，为0时取吸价，
                    FDBH = "1",
                    YXZKJE=item.productFrontDis
                };
               

                // The promotion override still applies here, so a matching NEWLSDJ replaces the
                // TJ/XJ price.
                CalcPromProductAmount(ref cartInfo);
                cartInfoList.Add(cartInfo);
            }
            #endregion

            #region 添加购物车操作到数据库
            try
            {
                // The same all-or-nothing transaction pattern as the regular add, sharing the same
                // DAL insert method.
                shopCartDAL.BeginTransaction();
                succ = shopCartDAL.AddProductToShopCart(cartInfoList);
                if (succ)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                _log.Error("添加购物车", e);
                shopCartDAL.AbortTransaction();
                return (int)SVCRETURN.FAIL;
            }
            if (succ)
            {
                return (int)SVCRETURN.SUCCESS;
            }
            rMsg = shopCartDAL.ErrorMsg;
            return (int)SVCRETURN.FAIL;
            #endregion
        }

        /// <summary>
        /// 根据条码查询商品信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="barcode"></param>
        /// <param name="fdbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public DataTable GetZzgwProductInfoByCode(string userId, string barcode, string fdbh, string spsl, out string rMsg)
        {
            DataTable dtjmp_barchInfo = null;
            rMsg = "";

            // Only barcode and fdbh are required; without them the method returns null and sets
            // rMsg.
            if (string.IsNullOrEmpty(barcode) || string.IsNullOrEmpty(fdbh))
            {
                rMsg = "条码和分店参数不能为空";
                return dtjmp_barchInfo;
            }
            ProductBLL pdb = new ProductBLL();
            // A null result or an empty table is normalised to a null return with a "barcode not
            // found" message.
            dtjmp_barchInfo = pdb.GetSpxsmJmp_idAndFdbhIndexOfBarcode(fdbh, barcode);
            if (dtjmp_barchInfo == null || dtjmp_barchInfo.Rows.Count == 0)
            {
                rMsg = "商品条码不存在";
                dtjmp_barchInfo = null;
                return dtjmp_barchInfo;
            }

            // Adds NEWPRICE to the returned table; only the first row gets a value, and the other
            // rows keep DBNull in that column.
            dtjmp_barchInfo.Columns.Add("NEWPRICE", typeof(string));
            // All identifiers and the price are taken from the first row only, even when the
            // barcode matches several rows.
            string jmsp_id = dtjmp_barchInfo.Rows[0]["XSMSP_ID"].ToString();
            string carryCode = dtjmp_barchInfo.Rows[0]["SHDM"].ToString();
            string spType = dtjmp_barchInfo.Rows[0]["SPTYPE"].ToString();
            string jmsp_lsdj = dtjmp_barchInfo.Rows[0]["LSDJ"].ToString();
            // NEWPRICE defaults to the stored LSDJ, which is what is returned when the ERP lookup
            // fails or SPTYPE is "1".
            dtjmp_barchInfo.Rows[0]["NEWPRICE"] = jmsp_lsdj;
            
            //促销组件，若是特价或吸价则调用另外的方式获取价格
            List<PromotionProductInfo> promList = new List<PromotionProductInfo>() { new PromotionProductInfo { productId = jmsp_id, fdbh = fdbh, SHDM = carryCode } };
            IPromotionBLL promotionBLL = new PromotionBLL(promList, userId, "");
            decimal price = 0;
            // When the ERP lookup succeeds and SPTYPE is not "1", the price is used. Example: ERP
            // 9.9 gives "9.90" written to the product data and placed in NEWPRICE.
            if (promotionBLL.GetErpProductPrice(jmsp_id, fdbh, ref price) && spType !="1")
            {
                productDAL.UpdateSpxsmkcLsdj(jmsp_id, fdbh, price.ToString("F2")); //更新价格
                dtjmp_barchInfo.Rows[0]["NEWPRICE"] = price.ToString("F2");//返回价格
            }

            return dtjmp_barchInfo;

        }

        /// <summary>
        /// 获取购物车中指定商品数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <param name="fdbh"></param>
        /// <param name="shdm"></param>
        /// <returns></returns>
        public string GetZZgwShopCartNum(string userId, string ddly, string fdbh, string shdm)
        {
            string getCarShopNum = string.Empty;
            // Pure pass-through; the count comes back as the DAL's string.
            getCarShopNum = shopCartDAL.GetZZgwShopCartNum(userId, ddly, fdbh, shdm);
            return getCarShopNum;
        }
        /// <summary>
        /// 计算促销商品金额
        /// </summary>
        /// <param name="b2c_cartInfo">购物车商品信息</param>
        private void CalcPromProductAmount(ref B2C_CARTInfo b2c_cartInfo)
        {
            // A row without a promotion number keeps the price it was given.
            if (string.IsNullOrEmpty(b2c_cartInfo.CXDBH)) return;
            // Only DDLY values "1", "3", "6", "11" and "12" look up a promotion price; any other
            // DDLY keeps its LSDJ even when CXDBH is set.
            if (b2c_cartInfo.DDLY == "1"
                || b2c_cartInfo.DDLY == "3"
                || b2c_cartInfo.DDLY == "6"
                || b2c_cartInfo.DDLY == "11"
                || b2c_cartInfo.DDLY == "12")
            {
                // Looks up the promotion line by the promotion number (JLBH) and the product id.
                B2C_CXDSPInfo b2c_cxdspInfo = shopCartDAL.GetObject<B2C_CXDSPInfo>(
                    new B2C_CXDSPInfo { JLBH = b2c_cartInfo.CXDBH, XSMSP_ID = b2c_cartInfo.SP_ID });
                // Only a found line with a non-empty NEWLSDJ replaces the price: LSDJ "20.00" with
                // NEWLSDJ "15.00" becomes "15.00", while an empty NEWLSDJ leaves "20.00".
                if (b2c_cxdspInfo != null && !string.IsNullOrEmpty(b2c_cxdspInfo.NEWLSDJ))
                {
                    b2c_cartInfo.LSDJ = b2c_cxdspInfo.NEWLSDJ;
                }
            }
        }

        /// <summary>
        /// 从购物车中删除相应商品
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProduct">购物车商品信息</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>操作状态</returns>
        public int DeleteProductFromShopCart(string userId, ShopCartProductInfo shopCartProductInfo, out string rMsg)
        {
            // Wraps the item so the list overload does the validation and the transactional
            // delete.
            List<ShopCartProductInfo> shopCartProductList = new List<ShopCartProductInfo>();
            shopCartProductList.Add(shopCartProductInfo);
            return DeleteProductFromShopCart(userId, shopCartProductList, out rMsg);
        }
        /// <summary>
        /// 清除购物车中的所有商品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="productType"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public int DeleteProductFromShopCart(string userId,string fdbh, string productType, out string rMsg)
        {
            bool succ = false;
            rMsg = "";
            // Only userId is checked; fdbh and productType are passed to the DAL as given,
            // including null or empty.
            if (string.IsNullOrEmpty(userId))
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }
            try
            {
                shopCartDAL.BeginTransaction();
                succ = shopCartDAL.DeleteProductFromShopCart(userId, fdbh, productType);
                if (succ)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                // Unlike the other writers, this catch does not return, so control falls through
                // to the success check below and, with succ false, rMsg takes the DAL's ErrorMsg.
                _log.Error("删除购物车", e);
                shopCartDAL.AbortTransaction();
            }
            if (succ)
            {
                return (int)SVCRETURN.SUCCESS;
            }
            rMsg = shopCartDAL.ErrorMsg;
            return (int)SVCRETURN.FAIL;
        }
        /// <summary>
        /// 从购物车中删除相应商品
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProductList">购物车商品列表</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>操作状态</returns>
        public int DeleteProductFromShopCart(string userId, List<ShopCartProductInfo> shopCartProductList, out string rMsg)
        {
            bool succ = false;
            rMsg = "";
            if (string.IsNullOrEmpty(userId) || shopCartProductList == null || shopCartProductList.Count <= 0)
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }
            List<B2C_CARTInfo> cartInfoList = new List<B2C_CARTInfo>();
            //从购物车中删除相应商品的列表
            foreach (var sp in shopCartProductList)
            {
                // Only the identifying fields (user, product id, INX, DDLY and CXDBH normalised to
                // null when empty) are sent; quantity, price and FDBH are not set.
                cartInfoList.Add(new B2C_CARTInfo { ID = userId, SP_ID = sp.productId, INX = sp.productInx, DDLY = sp.productType.ToString(), CXDBH=string.IsNullOrEmpty(sp.CxJLBH)?null:sp.CxJLBH });
            }
            try
            {
                shopCartDAL.BeginTransaction();
                // All listed rows are deleted in one DAL call inside one transaction.
                succ = shopCartDAL.DeleteProductFromShopCart(cartInfoList);
                if (succ)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                // Aborts before logging and returns FAIL with an empty rMsg.
                shopCartDAL.AbortTransaction();
                _log.Error("删除购物车商品", e);
                return (int)SVCRETURN.FAIL;
            }
            if (succ)
            {
                return (int)SVCRETURN.SUCCESS;
            }
            rMsg = shopCartDAL.ErrorMsg;
            return (int)SVCRETURN.FAIL;
        }

        /// <summary>
        /// 修改购物车里商品的数量
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProductInfo">购物车商品信息</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>操作状态</returns>
        public int ModifyShopcartProductNumber(string userId, ShopCartProductInfo shopCartProductInfo, out string rMsg)
        {
            List<ShopCartProductInfo> shopCartProductList = new List<ShopCartProductInfo>();
            shopCartProductList.Add(shopCartProductInfo);
            // Wraps the item so the list overload does the validation and the transactional
            // update.
            return ModifyShopcartProductNumber(userId, shopCartProductList, out rMsg);
        }
        /// <summary>
        /// 修改购物车里多个商品的数量
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="shopCartProductList">购物车商品信息列表</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns>操作状态</returns>
        public int ModifyShopcartProductNumber(string userId, List<ShopCartProductInfo> shopCartProductList, out string rMsg)
        {
            rMsg = "";
            bool succ = false;
            if (string.IsNullOrEmpty(userId) || shopCartProductList == null || shopCartProductList.Count <= 0)
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }

            ProductBLL pBll = new ProductBLL();
            List<B2C_CARTInfo> cartInfoList = new List<B2C_CARTInfo>();
            //增加数量的购物车商品列表
            foreach (var sp in shopCartProductList)
            {
                // Any non-positive quantity rejects the whole batch before the database is
                // touched.
                if (sp.productNum <= 0)
                {
                    rMsg = "商品数量不正确";
                    return (int)SVCRETURN.FAIL;
                }
                // Each row carries the new quantity, selection flag, a fresh DJSJ timestamp and
                // FDBH; no price fields are set.
                cartInfoList.Add(new B2C_CARTInfo { ID = userId, SP_ID = sp.productId, INX = sp.productInx, DDLY = sp.productType.ToString(), XSSL = sp.productNum.ToString(), SELBJ = sp.selFlag.ToString(), DJSJ = System.DateTime.Now.ToString(), CXDBH = string.IsNullOrEmpty(sp.CxJLBH) ? null : sp.CxJLBH, FDBH = sp.fdbh });
            }
            try
            {
                shopCartDAL.BeginTransaction();
                // All quantity changes are applied in one DAL call inside one transaction.
                succ = shopCartDAL.ModifyShopcartProductNumber(cartInfoList);
                if (succ)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                // On an exception the transaction is aborted and FAIL is returned with an empty
                // rMsg.
                _log.Error("修改购物车商品数量", e);
                shopCartDAL.AbortTransaction();
                return (int)SVCRETURN.FAIL;
            }
            if (succ)
            {
                return (int)SVCRETURN.SUCCESS;
            }
            rMsg = shopCartDAL.ErrorMsg;
            return (int)SVCRETURN.FAIL;
        }

        /// <summary>
        /// 获取购物车商品列表信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="productType">商品类型</param>
        /// <param name="shopCartProductInfoOutDataList">返回购物车商品列表信息</param>
        /// <param name="rMsg">返回信息</param>
        /// <returns></returns>
        public int GetShopcartProductList(string userId, int productType, out List<ShopCartProductInfoOutData> shopCartProductInfoOutDataList, out string rMsg)
        {
            rMsg = "";
            shopCartProductInfoOutDataList = null;
            bool succ = false;
            if (string.IsNullOrEmpty(userId))
            {
                rMsg = "参数不能为空";
                return (int)SVCRETURN.FAIL;
            }
            //查询购物车商品列表
            List<B2C_CARTInfo> b2c_cartInfoList;
            // productType is passed to the DAL as text, for example 13 becomes "13".
            succ = shopCartDAL.GetShopcartProductList(userId, productType.ToString(), out b2c_cartInfoList);
            if (!succ)
            {
                rMsg = shopCartDAL.ErrorMsg;
                return (int)SVCRETURN.FAIL;
            }
            //获取查询到的列表里的商品ID
            List<String> productIdList = new List<string>();
            // The product ids of every returned cart row are collected for a single product
            // lookup.
            b2c_cartInfoList.ForEach(item =>
            {
                productIdList.Add(item.SP_ID);
            });
            List<VIEW_B2C_CART_SPInfo> b2c_cart_spInfoList;
            //根据商品ID查询商品信息
            succ = productDAL.GetProductInfo(productIdList, out b2c_cart_spInfoList);
            if (!succ)
            {
                rMsg = productDAL.ErrorMsg;
                return (int)SVCRETURN.FAIL;
            }

            VIEW_B2C_CART_SPInfo tempB2c_Cart_spInfo = null;
            //返回购物车信息
            shopCartProductInfoOutDataList = new List<ShopCartProductInfoOutData>();
            ProductBLL pdBll = new ProductBLL();
            List<string> imgurlList = null;
            //遍历指定类型、未失效的商品信息
            foreach (B2C_CARTInfo item in b2c_cartInfoList)
            {
                // Cart rows whose product id and FDBH have no matching view row are skipped
                // without error, so the output can be shorter than the cart.
                tempB2c_Cart_spInfo = b2c_cart_spInfoList.Find(o => o.XSMSP_ID == item.SP_ID && o.FDBH == item.FDBH);
                if (tempB2c_Cart_spInfo != null)
                {
                    // One image query per kept row with "M" as the second argument; the first URL
                    // is used, or "" when none come back.
                    imgurlList = pdBll.GetSpxsmImageList(item.SP_ID, "M");
                    // Quantity, type and flag are parsed from the cart row's stored text, and the
                    // price comes from the cart's LSDJ rather than from the product view.
                    shopCartProductInfoOutDataList.Add(new ShopCartProductInfoOutData
                    {
                        productId = item.SP_ID,
                        productName = tempB2c_Cart_spInfo.NAME,
                        productNum = int.Parse(item.XSSL),
                        productType = int.Parse(item.DDLY),
                        selFlag = int.Parse(item.SELBJ),
                        productPrice = float.Parse(item.LSDJ),
                        productcode = tempB2c_Cart_spInfo.SPCODE,
                        productImgUrl = (imgurlList == null || imgurlList.Count <=0) ? "" : imgurlList[0]
                    });
                }
            }
            // Returns SUCCESS even when no rows survive the matching, leaving an empty list.
            return (int)SVCRETURN.SUCCESS;
        }

        /// <summary>
        /// 1获取选取总金额
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public string GetSpZJE(string hyid, string ddly)
        {
            // Pass-through; the amount comes back as the DAL's string.
            return shopCartDAL.GetSpZJE(hyid, ddly);
        }
        /// <summary>
        /// 2更新商品数量
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public void Refreshcart(string hyid)
        {
            // Pass-through with no transaction.
            shopCartDAL.Refreshcart(hyid);
        }

        /// <summary>
        /// 判断改用户下是否需要执行促销
        /// </summary>
        /// <param name="hyid">用户ID</param>
        /// <param name="ddly">单据来源 1B2C 2WAP 请传此值过来</param>
        /// <returns></returns>
        public bool ExecB2CProcCXD(string hyid, string ddly)
        {
            // The DAL's message is captured but not returned by this overload; callers only see
            // the boolean.
            string rMsg = "";
            bool result = false;
            try
            {
                shopCartDAL.BeginTransaction();
                // Whether the DAL call returns true decides commit or abort.
                result = shopCartDAL.ExecB2CProcCXD(hyid, ddly, out rMsg);
                if (result)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e )
            {
                // An exception aborts the transaction, forces false and logs the exception.
                shopCartDAL.AbortTransaction();
                result = false;
                _log.Error("执行促销存储过程ExecB2CProcCXD异常", e);
            }
            return result;
        }
        /// <summary>
        /// 判断改用户下是否需要执行促销
        /// </summary>
        /// <param name="hyid">用户ID</param>
        /// <param name="ddly">单据来源 1B2C 2WAP 请传此值过来</param>
        /// <returns></returns>
        public bool ExecB2CProcCXD(string hyid, string ddly,out string rMsg)
        {
            bool result = false;
            rMsg = "";
            try
            {
                shopCartDAL.BeginTransaction();
                // Same transaction flow as the overload above, but the DAL's message is passed
                // back to the caller.
                result = shopCartDAL.ExecB2CProcCXD(hyid, ddly, out rMsg);
                if (result)
                {
                    shopCartDAL.CommitTransaction();
                }
                else
                {
                    shopCartDAL.AbortTransaction();
                }
            }
            catch (Exception e)
            {
                shopCartDAL.AbortTransaction();
                result = false;
                // On an exception the DAL's message is replaced with a generic "server busy"
                // message.
                rMsg = "服务器繁忙,促销活动计算异常";
                _log.Error("执行促销存储过程ExecB2CProcCXD异常", e);
            }
            return result;
        }

        /// <summary>
        /// 更新购物车营销额
        /// </summary>
        /// <param name="hyid"></param>
        public void UpdateYXZKJE(string hyid)
        {
            // Pass-through with no transaction.
            shopCartDAL.UpdateYXZKJE(hyid);
        }

        /// <summary>
        /// 获取购物车赠品
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public DataTable GetGifts(string userid, string ddly)
        {
            // Gifts come from productDAL rather than from the cart DAL.
            return productDAL.GetGifts(userid, ddly);
        }

        /// <summary>
        /// 获取购物车产品列表
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public DataTable GetShopCartProductList(string userid, string ddly, string SELBJ, string tpgg)
        {
            // Adds the instance's image host to the caller's filters before querying.
            return shopCartDAL.GetShopCartProductList(userid, ddly, imgwebip, SELBJ, tpgg);
        }

        public DataTable GetShopCartDbProductList(string userid, string ddly, string SELBJ, string tpgg)
        {
            // Same shape as GetShopCartProductList, but through the DAL's Db product-list query.
            return shopCartDAL.GetShopCartDbProductList(userid, ddly, imgwebip, SELBJ, tpgg);
        }

        public DataTable GetShopPackageList(string userId)
        {
            // Pass-through keyed only by the user.
            return shopCartDAL.GetShopPackageList(userId);
        }

        /// <summary>
        /// 删除购物车商品,单选
        /// </summary>
        /// <returns></returns>
        public bool DeleteShopCartProduct(string userid, string[] jmsp_id)
        {
            // Passes the whole id array to the DAL in one call, with no transaction.
            return shopCartDAL.DeleteShopCartProduct(userid, jmsp_id);
        }
        /// <summary>
        /// 删除购物车商品,全选
        /// </summary>
        /// <returns></returns>
        public bool DeleteShopCartProductAll(string userid, string jmsp_id)
        {
            // A single id string is passed for the select-all case, with no transaction.
            return shopCartDAL.DeleteShopCartProductAll(userid, jmsp_id);
        }

        /// <summary>
        /// 修改购物车数量
        /// </summary>
        /// <param name="jmsp_id"></param>
        /// <param name="xssl"></param>
        /// <returns></returns>
        public bool EditShopCartProductNum(string userId, string jmsp_id, string xssl, string ddly, string fdbh)
        {
            // Direct update with no quantity check, unlike ModifyShopcartProductNumber.
            return shopCartDAL.EditShopCartProductNum(userId, jmsp_id, xssl, ddly, fdbh);
        }

        /// <summary>
        /// 商品选取
        /// </summary>
        /// <param name="flag">标识 1 选取 0 未选取</param>
        /// <param name="hyid"></param>
        /// <param name="jmsp_id"></param>
        /// <returns></returns>
        public bool SelProduct(string flag, string userId, string jmsp_id, string ddly, string fdbh, string shdm)
        {
            // Does not run Check_SH_SP itself; the merchant check is a separate call.
            return shopCartDAL.SelProduct(flag, userId, jmsp_id, ddly, fdbh, shdm);
        }


        /// <summary>
        /// 选取商品检查商户是否一致
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="userId"></param>
        /// <param name="jmsp_id"></param>
        /// <param name="ddly"></param>
        /// <param name="fdbh"></param>
        /// <param name="shdm"></param>
        /// <returns></returns>
        public bool Check_SH_SP(string bj, string userId, string ddly, string fdbh, string shdm)
        {
            // Defaults to true, so any bj other than "1" skips the check.
            bool rseult = true;
            if (bj == "1")
            {
                // Fetches the rows for this user, ddly and fdbh; a null or empty table leaves the
                // result true.
                DataTable dt = shopCartDAL.SelectSP_SH(userId, ddly, fdbh);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Any row with a different SHDM makes the result false and the loop keeps
                        // going: rows "S1" and "S2" checked against "S1" give false.
                        if (dr["SHDM"].ToString() != shdm)
                        {
                            rseult = false;
                        }
                    }
                }
            }
            return rseult;
        }

        /// <summary>
        /// 判断购物车是否存在物流和保税商品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public int JudgeProductPsfs(string userId, string ddly)
        {
            // The integer result is the DAL's, returned unchanged.
            return shopCartDAL.JudgeProductPsfs(userId, ddly);
        }

        /// <summary>
        /// 判断购物车是否存在保税和自营商品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public int JudgeProductMd(string userId, string ddly)
        {
            // The integer result is the DAL's, returned unchanged.
            return shopCartDAL.JudgeProductMd(userId, ddly);
        }

        /// <summary>
        /// 判断购物车是否存在品台和保税商品
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool JudgePtAndHwg(string userId)
        {
            // Pass-through keyed only by the user.
            return shopCartDAL.JudgePtAndHwg(userId);
        }

        /// <summary>
        /// 判断保税商品金额
        /// </summary>
        public decimal JudgeHwgJe(string userId)
        {
            // The decimal amount is the DAL's, returned unchanged.
            return shopCartDAL.JudgeHwgJe(userId);
        }

        /// <summary>
        /// 判断保税商品跨境费
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool JudgeHwgCK(string userId)
        {
            // Pass-through keyed only by the user.
            return shopCartDAL.JudgeHwgCK(userId);
        }

        /// <summary>
        /// 获取购物车商品税金
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public System.Data.DataTable JudgeHwgSJ(string userId, string jlbh)
        {
            // Returns the DAL table for the user and the given jlbh.
            return shopCartDAL.JudgeHwgSJ(userId, jlbh);
        }

        /// <summary>
        /// 判断购物车是否包含门店加大宗的商品
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool JudgeCartHwgDPDJ(string userId)
        {
            // Pass-through keyed only by the user.
            return shopCartDAL.JudgeCartHwgDPDJ(userId);
        }

        /// <summary>
        /// 获取购物车商品清单
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public System.Data.DataTable GetCartSpsl(string userid, string ddly, string tpgg)
        {
            // Pass-through with the caller's filters.
            return shopCartDAL.GetCartSpsl(userid, ddly, tpgg);
        }

        /// <summary>
        /// 获取保税仓库代码
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetHwgCkdms()
        {
            // Takes no arguments; the table comes straight from the DAL.
            return shopCartDAL.GetHwgCkdms();
        }

        /// <summary>
        /// 促销内容
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public System.Data.DataTable GetSpCxxx(string hyid, string ddly)
        {
            // Pass-through with the user and ddly.
            return shopCartDAL.GetSpCxxx(hyid, ddly);
        }

        /// <summary>
        /// 测试专用
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public bool GetSpCXXG_Result(string hyid,ref string rMsg)
        {
            // rMsg is passed by reference, so the DAL can both read and replace the caller's
            // message.
            return shopCartDAL.GetSpCXXG_Result(hyid,ref rMsg);
        }

        /// <summary>
        /// 测试专用
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public bool GetSpYFPD_Result(string hyid,ref string rMsg)
        {
            // rMsg is passed by reference, as in GetSpCXXG_Result.
            return shopCartDAL.GetSpYFPD_Result(hyid ,ref rMsg);
        }

        /// <summary>
        /// 购物车促销
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public System.Data.DataTable GetKJCxxx(string userId, string ddly)
        {
            // Pass-through with the user and ddly.
            return shopCartDAL.GetKJCxxx(userId, ddly);
        }
    }
}
