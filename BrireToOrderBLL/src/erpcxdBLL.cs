/*
 * Reads ERP promotion data through ErpCxDAL and turns it into order-side models.
 * GetErpProductInfoList maps incoming barcodes to ERP product ids and loads each product's branch
 * price, state and promotion bill. For packaged products it also attaches component lines with a
 * per-line discount, using an alternate id where a mapping row exists. GetErpProductDis and
 * GetErpProductDis2 take the current time from the DAL, falling back to the local clock, and turn
 * it into a weekday 1–7 and a minute of day to query the single-item discount or the volume tiers
 * active at that moment. The three query methods catch exceptions, put the message in rMsg and log
 * it, instead of throwing.
 */
using System;
using System.Collections.Generic;
using BrireTo.Order.Model;
using BrireTo.Order.DAL;
using Erplib;
using System.Linq;
using System.Data;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// erp促销促销单的操作
    /// </summary>
    public class ErpCxdBLL : BaseBLL
    {
        /// <summary>
        /// One DAL instance, created in the constructor, serves every query of this object.
        /// </summary>
        private ErpCxDAL erpcxdDAL;
        public ErpCxdBLL()
        {
            erpcxdDAL = new ErpCxDAL();
        }

        #region ERP 商品信息操作
        /// <summary>
        /// 获取单个商品促销信息
        /// </summary>
        /// <param name="ConProductInfoList"></param>
        /// <param name="productInfoList"></param>
        /// <param name="rMsg"></param>
        public void GetErpProductInfoList(List<ConProductInfo> ConProductInfoList,
            out List<ProductInfo> productInfoList, out string rMsg)
        {
            // Outputs are reset first, so every early return yields a null list and an empty
            // message, unlike a caught exception, which sets rMsg.
            productInfoList = null;
            rMsg = string.Empty;

            if (ConProductInfoList == null || ConProductInfoList.Count == 0)
            {
                return;
            }

            string strBarCode = string.Empty;
            // One barcode is passed as is; several are each escaped for single quotes, wrapped in
            // quotes and comma-joined, e.g. 123 and O'K become '123','O''K'.
            if (ConProductInfoList.Count == 1)
            {
                strBarCode = ConProductInfoList[0].barCode;
            }
            else
            {
                strBarCode = "'" + string.Join("','", ConProductInfoList.Select(o => (o.barCode ?? string.Empty).Replace("'", "''")).ToArray()) + "'";
            }
            try
            {
                DataTable dtSpBarData = erpcxdDAL.GetErpSpBarcodeTable(strBarCode);
                if (dtSpBarData == null || dtSpBarData.Rows.Count == 0)
                {
                    return;
                }

                List<string> SpIdList = new List<string>();
                List<string> FdList = new List<string>();
                var enumData = dtSpBarData.AsEnumerable();
                // Walking the request in order keeps SpIdList and FdList parallel: index i holds
                // the ERP product id and the requesting shop of the same input line. Barcodes
                // missing from ERP are dropped from both, and a repeated barcode adds a pair each
                // time.
                foreach(ConProductInfo item in ConProductInfoList)
                {
                    DataRow dr = enumData.Where(dr0 => dr0["BARCODE"].ToString() == item.barCode).FirstOrDefault();
                    if (dr != null)
                    {
                        SpIdList.Add(dr["SP_ID"].ToString());
                        FdList.Add(item.shopId);
                    }
                }

                DataTable dtSpInData = erpcxdDAL.GetErpSpFdTable(SpIdList, FdList);
                if (dtSpInData == null || dtSpInData.Rows.Count == 0)
                {
                    return;
                }

                productInfoList = new List<ProductInfo>();
                foreach (DataRow dr in dtSpInData.Rows)
                {
                    //第一版控制禁止更改分店售价为0的商品批销状态
                    if (dr["SPTYPE"].ToString() == "0" && decimal.Parse(dr["LSDJ"].ToString()) <= 0)
                        continue;
                    // Each branch row becomes one ProductInfo. CXDBH fills both DiscountBillId and
                    // DmBillId, and PACKED other than "0" marks a package whose components are
                    // loaded below. A column that fails to parse throws into the catch, and the
                    // list stays partly filled.
                    productInfoList.Add(new ProductInfo()
                    {
                        Id = int.Parse(dr["SP_ID"].ToString()),
                        ShopId = int.Parse(dr["FDBH"].ToString()), //单品分店有
                        DiscountBillId = int.Parse(dr["CXDBH"].ToString()),
                        DmBillId = int.Parse(dr["CXDBH"].ToString()),
                        Status = int.Parse(dr["STATUS"].ToString()), //指获得该信息时，该商品的状态 1 在售 
                        Price = decimal.Parse(dr["LSDJ"].ToString()),
                        DmPrice = decimal.Parse(dr["CXLSDJ"].ToString()),
                        Packaged = (dr["PACKED"].ToString() != "0")
                    });
                }

                // 获取包装体组合商品
                // 联动赋值 Id!=0 ,productInfoList 包装体组合明细,seed 包装体组合总销售量， 这里赋值是用于下单时分摊折扣。只需要单据编号
                if (productInfoList.Where(o => o.Packaged == true).Any())
                {
                    // Packaged id/shop pairs are gathered again as parallel lists to fetch their
                    // component rows.
                    List<string> pack_SpIdList = new List<string>();
                    List<string> pack_FdList = new List<string>();

                    foreach (ProductInfo item in productInfoList)
                    {
                        if (item.Packaged == true)
                        {
                            pack_SpIdList.Add(item.Id.ToString());
                            pack_FdList.Add(item.ShopId.ToString());
                        }
                    }
                    DataTable dtPackData = erpcxdDAL.GetErpSpPackTable(pack_SpIdList, pack_FdList);
                    if (dtPackData != null && dtPackData.Rows.Count > 0)
                    {
                        // Item codes and shops of every component row feed the lookup of alternate
                        // ids.
                        List<string> pack_itemcodeList = new List<string>();
                        List<string> pack_fdList = new List<string>();
                        foreach (DataRow dr in dtPackData.Rows)
                        {
                            pack_itemcodeList.Add(dr["ITEMCODE"].ToString());
                            pack_fdList.Add(dr["FDBH"].ToString());
                        }

                        // All lines are looked up under the merchantCode of the first request
                        // line.
                        DataTable dtPackXsmData = erpcxdDAL.GetErpSpPackXsmTable(pack_itemcodeList, pack_fdList, ConProductInfoList[0].merchantCode);
                        var qPackInData = dtPackData.AsEnumerable();
                        // For each packaged pair, its component rows are picked from dtPackData by
                        // SP_ID and FDBH, and the package's subProductInfoList is rebuilt from
                        // scratch.
                        for (int i = 0; i < pack_SpIdList.Count; i++)
                        {
                            var row = qPackInData.Where(r => pack_SpIdList[i] == r["SP_ID"].ToString() && pack_FdList[i] == r["FDBH"].ToString());
                            if (row.Count() > 0)
                            {
                                ProductInfo packInfo = productInfoList.Find(o => o.Packaged && o.Id.ToString() == pack_SpIdList[i] && o.ShopId.ToString() == pack_FdList[i]);

                                packInfo.subProductInfoList = new List<ProductInfo>();
                                foreach (DataRow dr in row)
                                {
                                    // Discount is per-unit DISCOUNTJE times QUANTITY, e.g. 2.50 ×
                                    // 3 = 7.50 for the line. DiscountType is fixed at 6 for
                                    // package components.
                                    ProductInfo subInfo = new ProductInfo()
                                    {
                                        Id = int.Parse(dr["ITEMCODE"].ToString()),
                                        Code = dr["SPCODE"].ToString(),
                                        SaleCount = double.Parse(dr["QUANTITY"].ToString()),
                                        Price = decimal.Parse(dr["LSDJ"].ToString()),
                                        Discount=decimal.Parse(dr["DISCOUNTJE"].ToString())* decimal.Parse(dr["QUANTITY"].ToString()),
                                        DiscountType = 6
                                    };


                                    // When the mapping table has a row for this item code and
                                    // shop, its XSMSP_ID replaces the ERP item code as the
                                    // component Id; otherwise the ERP code stays.
                                    if (dtPackXsmData != null && dtPackXsmData.Rows.Count > 0)
                                    {
                                        var r = dtPackXsmData.AsEnumerable().Where(r0 => r0["ERPSP_ID"].ToString() == dr["ITEMCODE"].ToString() && r0["FDBH"].ToString() == dr["FDBH"].ToString()).FirstOrDefault();
                                        if (r != null)
                                        {
                                            subInfo.Id = int.Parse(r["XSMSP_ID"].ToString());
                                        }
                                    }

                                    packInfo.subProductInfoList.Add(subInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure stops processing. productInfoList keeps whatever was built, and the
                // request is logged with the exception.
                rMsg = ex.Message;
                BaseBLL._log.Error("获取erp商品信息异常", new object[] { ConProductInfoList, ex });
            }
        }
        #endregion

        #region erp 单品折扣
        /// <summary>
        /// 获取ERP 单品促销，从返回值知道成功
        /// </summary>
        /// <param name="productDisInfo"></param>
        /// <param name="productDisResultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns>
        /// 0 成功
        /// -1 出错
        /// </returns>
        public int GetErpProductDis(ProductDisInfo productDisInfo,
            out ProductDisResultInfo productDisResultInfo, out string rMsg)
        {
            productDisResultInfo = null;
            rMsg = string.Empty;

            try
            {
                int week = 0;
                int Minute = 0;
                // The time string comes from GetSysDateNow; if it does not parse, the local clock
                // is used instead.
                string strDateTime = erpcxdDAL.GetSysDateNow();
                DateTime dtDtTime = DateTime.Now;
                if (!DateTime.TryParse(strDateTime, out dtDtTime))
                {
                    dtDtTime = DateTime.Now;
                }

                // DayOfWeek counts Sunday as 0, so remapping it to 7 gives Monday=1 to Sunday=7.
                // Minute counts from midnight, e.g. 14:35 gives 14*60+35 = 875.
                week = (int)dtDtTime.DayOfWeek;
                if (week == 0)
                {
                    week = 7;
                }
                Minute = dtDtTime.Hour * 60 + dtDtTime.Minute;
                DataTable dtData = erpcxdDAL.GetErpCxdZkTable(productDisInfo.productId, productDisInfo.shopId, week.ToString(), Minute.ToString());

                //没获取到促销信息
                if (dtData == null || dtData.Rows.Count == 0)
                {
                    // No matching promotion returns -1, the same code as an exception, but with
                    // rMsg left empty.
                    return -1;
                }

                // Only the first row is used. The validity window is one day either side of local
                // time, not taken from the promotion.
                productDisResultInfo = new ProductDisResultInfo();

                productDisResultInfo.beginTime = DateTime.Now.AddDays(-1).ToString();
                productDisResultInfo.endTime = DateTime.Now.AddDays(1).ToString();
                productDisResultInfo.BJ_CJ = "0";
                productDisResultInfo.deptCode = productDisInfo.deptCode;
                // An empty ZKJE becomes amount "0" and an empty ZKL becomes rate "1".
                productDisResultInfo.discountAmount = string.IsNullOrEmpty(dtData.Rows[0]["ZKJE"].ToString()) ? "0" : dtData.Rows[0]["ZKJE"].ToString();
                productDisResultInfo.JLBH = dtData.Rows[0]["JLBH"].ToString();
                productDisResultInfo.productId = productDisInfo.productId;
                productDisResultInfo.rateDiscount = string.IsNullOrEmpty(dtData.Rows[0]["ZKL"].ToString()) ? "1" : dtData.Rows[0]["ZKL"].ToString();
                productDisResultInfo.REFNO = "0";
                productDisResultInfo.productPrice = "0";
                // CANZKSL is the quantity still allowed at the discount: limit ZKXL minus already
                // discounted YZKSL, with three decimals, e.g. 10 − 3.5 gives 6.500. XLZKLX is "1"
                // only when ZKXL is positive.
                productDisResultInfo.CANZKSL = (decimal.Parse(dtData.Rows[0]["ZKXL"].ToString()) - decimal.Parse(dtData.Rows[0]["YZKSL"].ToString())).ToString("F3");
                productDisResultInfo.XLZKLX = decimal.Parse(dtData.Rows[0]["ZKXL"].ToString())>0 ? "1" : "0";
                productDisResultInfo.FDINX = dtData.Rows[0]["INX"].ToString();
                productDisResultInfo.shopId = productDisInfo.shopId;
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                BaseBLL._log.Error("获取erp 后台折扣异常", new object[] { productDisInfo, ex });
                return -1;
            }
            return 0;
        }
        #endregion

        #region erp 量贩促销
        /// <summary>
        /// 获取ERP 量贩促销
        /// </summary>
        /// <param name="productDisInfo"></param>
        /// <param name="productDis2ResultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns>
        /// 0 成功
        /// -1 出错
        /// </returns>
        public int GetErpProductDis2(ProductDisInfo productDisInfo,
            out ProductDis2ResultInfo productDis2ResultInfo, out string rMsg)
        {
            productDis2ResultInfo = null;
            rMsg = "";
            try
            {
                int week = 0;
                int Minute = 0;
                string strDateTime = erpcxdDAL.GetSysDateNow();
                DateTime dtDtTime = DateTime.Now;
                if(!DateTime.TryParse(strDateTime, out dtDtTime))
                {
                    dtDtTime = DateTime.Now; 
                }

                // Weekday and minute of day are derived the same way as in GetErpProductDis.
                week =(int)dtDtTime.DayOfWeek;
                if (week == 0)
                {
                    week = 7;
                }
                Minute = dtDtTime.Hour * 60 + dtDtTime.Minute;
                DataTable dtData = erpcxdDAL.GetErpCxdLFTable(productDisInfo.productId, productDisInfo.shopId, week.ToString(), Minute.ToString());

                //没获取到促销信息
                if (dtData == null || dtData.Rows.Count == 0)
                {
                    return -1;
                }

                // BJ_CJ is "1" here, against "0" for the single-item discount. The header takes
                // JLBH from the first row, while every row becomes a rule.
                productDis2ResultInfo = new ProductDis2ResultInfo();
                productDis2ResultInfo.beginTime = DateTime.Now.AddDays(-1).ToString();
                productDis2ResultInfo.endTime = DateTime.Now.AddDays(1).ToString();
                productDis2ResultInfo.BJ_CJ = "1";
                productDis2ResultInfo.deptCode = productDisInfo.deptCode;
                productDis2ResultInfo.JLBH = dtData.Rows[0]["JLBH"].ToString();
                productDis2ResultInfo.productId = productDisInfo.productId;
                productDis2ResultInfo.REFNO = "0";
                productDis2ResultInfo.promRulesId = "0";
                productDis2ResultInfo.shopId = productDisInfo.shopId;
                productDis2ResultInfo.promRulesInfoList = new List<PromRulesInfo>();
                // Each row is a quantity tier. promRulesId is the row index (0, 1, 2 …), and
                // discountPrice is the caller's productPrice minus the tier price ZKLSDJ, e.g.
                // 12.00 − 9.50 gives 2.5000.
                for (int i = 0; i < dtData.Rows.Count;i++ )
                {
                    productDis2ResultInfo.promRulesInfoList.Add(new PromRulesInfo()
                    {
                        productNum = dtData.Rows[i]["MINSL"].ToString(),
                        promRulesId = i.ToString(),
                        rateDiscount = dtData.Rows[i]["ZKL"].ToString(),
                        discountPrice = (productDisInfo.productPrice -decimal.Parse(dtData.Rows[i]["ZKLSDJ"].ToString())).ToString("F4"),
                        maxCount = dtData.Rows[i]["MAXSL"].ToString(),
                        FDINX =dtData.Rows[i]["INX"].ToString()
                    });
                    // Only LFFF "11" carries separate even and odd rates from OSZKL and JSZKL; any
                    // other mode sets both to "0". Index i reaches the rule just added, because
                    // exactly one rule is appended per row.
                    if (dtData.Rows[i]["LFFF"].ToString() == "11")
                    {
                        productDis2ResultInfo.promRulesInfoList[i].EvenDiscountRate = dtData.Rows[i]["OSZKL"].ToString();
                        productDis2ResultInfo.promRulesInfoList[i].OddDiscountRate = dtData.Rows[i]["JSZKL"].ToString();
                    }
                    else
                    {
                        productDis2ResultInfo.promRulesInfoList[i].OddDiscountRate = "0";
                        productDis2ResultInfo.promRulesInfoList[i].EvenDiscountRate = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                // Unlike the single-item lookup, only the exception is logged, without the
                // request.
                BaseBLL._log.Error("获取erp 量贩折扣", ex);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 获取ERP 量贩之外的其他促销，（有后台折扣和量贩促销）
        /// </summary>
        /// <param name="productDisAndDisInfo"></param>
        /// <param name="productDisAndDisResultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public int GetErpProductDisAndDis(ProductDisAndDisInfo productDisAndDisInfo, out ProductDisAndDisResultInfo productDisAndDisResultInfo, out string rMsg)
        {
            productDisAndDisResultInfo = null;
            rMsg = "";
            return -1;
        }
        #endregion
    }
}
