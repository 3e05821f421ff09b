/*
 * Handles the order-entry page's AJAX calls for the default consignee, the shopping cart, freight,
 * checkout totals and order submission. Page_Load stores op in opType, and ReturnInfoStr reads
 * that op's request parameters and calls one worker. Each worker uses ShopCartBLL, HyxxBLL,
 * CarryBLL or AOrderBLL and returns a ResultClass. ProcYF returns a two-string freight array in
 * the same layout that GetJieSuanInfo takes back as yunfeiarr. Some workers catch exceptions into
 * CustomError, but others parse input outside any try, so bad numbers or JSON there throw out of
 * the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.SysParam;
using System.Data;
using Newtonsoft.Json;

namespace BrireTo.Order.Page_Base.OrderInput
{
    /// <summary>
    /// orderinput_h.ashx 的摘要说明
    /// </summary>
    public class OrderInput_h : BasePage_h
    {
        /// <summary>
        /// Per-instance state: Page_Load writes it and ReturnInfoStr reads it within the same
        /// request.
        /// </summary>
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// 根据不同类型返回不同数据信息
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private object ReturnInfoStr(string op)
        {
            #region 送达人信息
            //显示默认送达人信息
            if(opType== "showshrxx")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                return ShowShrxx(hyid);
            }
            #endregion

            #region 购物车
            //显示购物车列表
            if (opType == "showshopcart")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                // A missing ddly becomes "0", but int.Parse runs here outside any try, so a
                // non-numeric ddly throws out of ReturnInfoStr instead of producing a ResultClass.
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "0" : HttpContext.Current.Request.Params["ddly"].ToString();
                return ShowShopCartList(hyid, int.Parse(ddly));
            }

            //添加到购物车
            if (opType == "addtoCart")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string splist = HttpContext.Current.Request.Params["splist"] == null ? "" : HttpContext.Current.Request.Params["splist"].ToString();
                // splist must be a JSON array of product id strings, e.g. ["A1","B2"]; if it
                // deserialises to null, the loop in AddProductToCart throws and its catch reports
                // the error.
                string[] spids = JsonConvert.DeserializeObject(splist, typeof(string[])) as string[];
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "0" : HttpContext.Current.Request.Params["ddly"].ToString();
                return AddProductToCart(hyid, spids, int.Parse(ddly));
            }

            //执行存储过程
            if (opType == "proccart")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                // Unlike the showshopcart branch, a missing ddly stays an empty string and is
                // passed on as text.
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                return ProcCart(hyid, ddly);
            }

            //更新商品选中标记
            if (opType == "updateselbj")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string spid = HttpContext.Current.Request.Params["spid"] == null ? "" : HttpContext.Current.Request.Params["spid"].ToString();
                string selbj = HttpContext.Current.Request.Params["selbj"] == null ? "" : HttpContext.Current.Request.Params["selbj"].ToString();
                // selbj and num are parsed to int in UpdateProductSelbj before its try block, so
                // missing or non-numeric values throw uncaught.
                string num = HttpContext.Current.Request.Params["num"] == null ? "" : HttpContext.Current.Request.Params["num"].ToString();
                return UpdateProductSelbj(hyid, spid,  selbj,num);
            }

            //购物车删除商品
            if (opType == "deletecart")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string spid = HttpContext.Current.Request.Params["spid"] == null ? "" : HttpContext.Current.Request.Params["spid"].ToString();
                return DeleteCartProduct(hyid, spid);
            }
            #endregion

            #region 订单提交
            //订单提交
            if (opType == "submit")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string dhfs = HttpContext.Current.Request.Params["dhfs"] == null ? "" : HttpContext.Current.Request.Params["dhfs"].ToString();
                string shrxx = HttpContext.Current.Request.Params["shrxx"] == null ? "" : HttpContext.Current.Request.Params["shrxx"].ToString();
                string zfxx = HttpContext.Current.Request.Params["zfxx"] == null ? "" : HttpContext.Current.Request.Params["zfxx"].ToString();
                string psxx = HttpContext.Current.Request.Params["psxx"] == null ? "" : HttpContext.Current.Request.Params["psxx"].ToString();
                string fpxx = HttpContext.Current.Request.Params["fpxx"] == null ? "" : HttpContext.Current.Request.Params["fpxx"].ToString();
                string bz = HttpContext.Current.Request.Params["bz"] == null ? "" : HttpContext.Current.Request.Params["bz"].ToString();
                string splist = HttpContext.Current.Request.Params["splist"] == null ? "" : HttpContext.Current.Request.Params["splist"].ToString();
                // shrxx, zfxx, psxx and fpxx are JSON objects and splist is a JSON table. shrxx
                // must be present because OrderSubmit dereferences the consignee unconditionally.
                return OrderSubmit(hyid, dhfs,shrxx,zfxx,psxx,fpxx,bz, splist);
            }
            #endregion

            #region 结算
            // Returns a two-string freight array; the JieSuanInfo branch expects the same layout
            // in yunfeiarr.
            if (opType == "procyf")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                string cxdbh = HttpContext.Current.Request.Params["cxdbh"] == null ? "" : HttpContext.Current.Request.Params["cxdbh"].ToString();
                string psqy = HttpContext.Current.Request.Params["psqy"] == null ? "" : HttpContext.Current.Request.Params["psqy"].ToString();
                string psfs = HttpContext.Current.Request.Params["psfs"] == null ? "" : HttpContext.Current.Request.Params["psfs"].ToString();
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();

                return ProcYF(hyid, ddly, cxdbh, psqy, psfs, psgs);
            }
            if (opType == "JieSuanInfo")//计算拍单价格
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                string yunfeiarr = HttpContext.Current.Request.Params["yunfeiarr"] == null ? "" : HttpContext.Current.Request.Params["yunfeiarr"].ToString();//运费数组
                return GetJieSuanInfo(hyid, ddly, yunfeiarr);
            }
            #endregion

            #region 购物车
            // rows is a JSON array of objects carrying productId, productNum and selFlag fields.
            if(opType== "updatecart")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                string rows= HttpContext.Current.Request.Params["rows"] == null ? "" : HttpContext.Current.Request.Params["rows"].ToString();

                return UpdateCart(hyid,ddly,rows);
            }
            #endregion
            // Reached for an empty or unknown op.
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// Rewrites cart lines from the posted rows. There is no try here, so bad JSON, a missing
        /// column or a non-integer value throws out of the handler. Example: rows
        /// [{"productId":"A1","productNum":2,"selFlag":1}] with ddly "0" builds one
        /// ShopCartProductInfo with quantity 2, selected, productType 0.
        /// </summary>
        public ResultClass UpdateCart(string hyid, string ddly,string rows)
        {
            DataTable dtRows = JsonConvert.DeserializeObject(rows, typeof(DataTable)) as DataTable;
            string errMsg = "";
            ShopCartBLL bll = new ShopCartBLL();
            List<ShopCartProductInfo> scpos = new List<ShopCartProductInfo>();
            
            foreach(DataRow dr in dtRows.Rows)
            {
                scpos.Add(new ShopCartProductInfo
                { productId = dr["productId"].ToString(), productNum=int.Parse(dr["productNum"].ToString()), selFlag=int.Parse( dr["selFlag"].ToString()),productType= int.Parse(ddly)});
            }
            bll.ModifyShopcartProductNumber(hyid, scpos, out errMsg);

            // Success is decided by errMsg staying empty; the BLL's return value is not checked.
            if (errMsg == "")
            {
                return new ResultClass
                {
                    SuccFlag = ResultType.Succ
                };
            }
            else
            {
                return new ResultClass
                {
                    SuccFlag = ResultType.CustomError,
                    ErrorMsg = errMsg
                };
            }
        }

        /// <summary>
        /// 显示默认送货人信息
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public ResultClass ShowShrxx(string hyid)
        {
            try
            {
                HyxxBLL bll = new HyxxBLL();
                // Addresses are looked up with flag "1" first. The flag "0" query runs only when
                // that table is non-null and empty; a null table is returned as it is.
                DataTable dt = bll.GetUserAddressList(hyid,"1");
                if (dt!=null && dt.Rows.Count <= 0)
                {
                    dt = bll.GetUserAddressList(hyid, "0");
                }
     
                return new ResultClass
                {
                    BackObject = dt,
                    SuccFlag = ResultType.Succ
                };
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        /// <summary>
        /// 获取购物车列表
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public ResultClass ShowShopCartList(string hyid, int ddly)
        {
           
            try
            {
                List<ShopCartProductInfoOutData> cartList = new List<ShopCartProductInfoOutData>();
                string errMsg = "";
                ShopCartBLL bll = new ShopCartBLL();
                // errMsg from the BLL is not examined, so the result is Succ with whatever list
                // came back unless an exception escapes.
                bll.GetShopcartProductList(hyid, ddly, out cartList, out errMsg);

                return new ResultClass
                {
                    BackObject = cartList,
                    SuccFlag = ResultType.Succ
                };
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }
        /// <summary>
        /// 添加到购物车
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="spids"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public ResultClass AddProductToCart(string hyid, string[] spids, int ddly)
        {
            string errMsg = "";
            try
            {
                ShopCartBLL bll = new ShopCartBLL();
                List<ShopCartProductInfo> scpis = new List<ShopCartProductInfo>();
                foreach(string spid in spids)
                {
                    // Every id becomes its own entry with quantity 1, selected, and the order
                    // source as productType; a repeated id gives two such entries.
                    scpis.Add( new ShopCartProductInfo { productId = spid, productNum =(float)1, selFlag=1, productType=ddly});
                }
                bll.AddProductToShopCart(hyid, scpis, out errMsg);

                // Failure is signalled by a non-empty errMsg, not by a return value.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    return new ResultClass
                    {
                        ErrorMsg = errMsg,
                        SuccFlag = ResultType.CustomError
                    };
                }

                return new ResultClass
                {
                    SuccFlag = ResultType.Succ
                };
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }

        }
        /// <summary>
        /// 执行购物车存储过程
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="ddly"></param>
        /// <returns></returns>
        public ResultClass ProcCart(string hyid, string ddly)
        {
            ShopCartBLL bll = new ShopCartBLL();
            try
            {
                // ExecB2CProcCXD runs before GetGifts reads the gift list, and only the gifts
                // table is sent back.
                var dt_cxdJl = bll.ExecB2CProcCXD(hyid, ddly);
                DataTable dt_gifts = bll.GetGifts(hyid,ddly);

                return new ResultClass
                {
                    SuccFlag = ResultType.Succ,
                    BackObject = dt_gifts
                };
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        /// <summary>
        /// Changes one cart line's selection flag and quantity. selbj and spsl are parsed before
        /// the try, so a non-integer value throws uncaught, and productType is not set here, unlike
        /// in UpdateCart. A BLL return of 0 means success; any other value returns errMsg as
        /// CustomError.
        /// </summary>
        public ResultClass UpdateProductSelbj(string hyid, string spid, string selbj,string spsl)
        {
            ShopCartBLL bll = new ShopCartBLL();
            ShopCartProductInfo scpi = new ShopCartProductInfo();
            string errMsg = "";
            scpi.selFlag =int.Parse( selbj);
            scpi.productId = spid;
            scpi.productNum =int.Parse(spsl);
            try
            {
                int iResult = bll.ModifyShopcartProductNumber(hyid, scpi, out errMsg);
                if (iResult == 0)
                {
                    return new ResultClass
                    {
                        SuccFlag = ResultType.Succ
                    };
                }
                else
                {
                    return new ResultClass
                    {
                        SuccFlag = ResultType.CustomError,
                        ErrorMsg = errMsg
                    };
                }
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        /// <summary>
        /// Removes one product from the member's cart. Only productId is set on the entity, and as
        /// in UpdateProductSelbj a return of 0 means success.
        /// </summary>
        public ResultClass DeleteCartProduct(string hyid, string spid)
        {
            ShopCartBLL bll = new ShopCartBLL();
            string errMsg = "";
            ShopCartProductInfo scpi = new ShopCartProductInfo();
            scpi.productId = spid;
            try
            {
                int iResult = bll.DeleteProductFromShopCart(hyid, scpi, out errMsg);

                if (iResult == 0)
                {
                    return new ResultClass
                    {
                        SuccFlag = ResultType.Succ
                    };
                }
                else
                {
                    return new ResultClass
                    {
                        SuccFlag = ResultType.CustomError,
                        ErrorMsg = errMsg
                    };
                }
            }
            catch (Exception ex)
            {
                return new ResultClass
                {
                    ErrorMsg = ex.Message,
                    SuccFlag = ResultType.CustomError
                };
            }
        }

        /// <summary>
        /// 计算运费
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="ddly"></param>
        /// <param name="cxdbh"></param>
        /// <param name="psqy"></param>
        /// <param name="psfs"></param>
        /// <param name="psgs"></param>
        /// <returns></returns>
        public ResultClass ProcYF(string hyid, string ddly, string cxdbh, string psqy, string psfs, string psgs)
        {
            CarryBLL bll = new CarryBLL();
            string errMsg = "";
            // Fills the freight procedure's inputs one to one from the request; cxdbh goes into
            // V_QGDBH.
            Proc_B2CCALCCARTORDHDPSJEInfo info = new Proc_B2CCALCCARTORDHDPSJEInfo();
            info.V_DDLY = ddly;
            info.V_DISTRICT = psqy;
            info.V_HYID = hyid;
            info.V_PSFS = psfs;
            info.V_PSGS = psgs;
            info.V_QGDBH = cxdbh;

            // A null result is treated as failure and errMsg is returned. Exceptions are not
            // caught in this method.
            info= bll.Proc_Calyf(info, ref errMsg);
            if (info != null)
            {
                // The literal text "null" is mapped to "0", while an actual null passes through
                // unchanged. Example: V_PSJE "12.5" and V_YPSJE "null" give ["12.5", "0"].
                string[] yfs = { info.V_PSJE == "null" ? "0" : info.V_PSJE, info.V_YPSJE == "null" ? "0" : info.V_YPSJE };

                return new ResultClass
                {
                    SuccFlag = ResultType.Succ,
                    BackObject = yfs
                };
            }
            else
            {
                return new ResultClass
                {
                    ErrorMsg = errMsg,
                    SuccFlag = ResultType.CustomError
                };
            }
        }
        /// <summary>
        /// 获取结算金额信息
        /// </summary>
        /// <param name="hyid"></param>
        /// <param name="ddly"></param>
        /// <param name="yfarr"></param>
        /// <returns></returns>
        public ResultClass GetJieSuanInfo(string hyid, string ddly, string yfarr)
        {
            
            // No try: yfarr must be a JSON array of at least two strings, e.g. ["12.5","0"]. Each
            // non-null element must parse as a decimal, and a null element counts as 0.
            string[] yfs = JsonConvert.DeserializeObject(yfarr,typeof(string[])) as string[];
            decimal psje = decimal.Parse(yfs[0] == null ? "0" : yfs[0]);
            decimal ypsje = decimal.Parse(yfs[1] == null ? "0" : yfs[1]);

            ShopCartBLL bll = new ShopCartBLL();
            // Only an empty string from GetSpZJE is mapped to 0; a null would make decimal.Parse
            // throw.
            string spzje = bll.GetSpZJE(hyid, ddly);
            spzje = spzje == "" ? "0" : spzje;//商品总金额
            string spsje = spzje;//商品实际金额
            spzje = (decimal.Parse(spzje) + psje).ToString();//订单总金额
            
            // The order is goods amount, freight, order total. Example: goods "100" and freight
            // 12.5 give ["100", "12.5", "112.5"].
            string[] jsxx = { spsje, psje.ToString(), spzje };
            return new ResultClass
            {
                SuccFlag=ResultType.Succ,
                BackObject =jsxx
            };
        }

        /// <summary>
        /// 订单提交
        /// </summary>
        /// <returns></returns>
        public ResultClass OrderSubmit(string hyid, string dhfs,string shrxx,string zfxx,string psxx,string fpxx,string bz,string splist)
        {
            AOrderBLL bll = new AOrderBLL();
            OrderSubmitInfo info = new OrderSubmitInfo();

            // Each part is deserialised without a try; shrInfo is dereferenced below, so a missing
            // shrxx throws out of the handler.
            ConsigneeInfo shrInfo= JsonConvert.DeserializeObject(shrxx, typeof(ConsigneeInfo)) as ConsigneeInfo;
            PaymentInfo zfInfo= JsonConvert.DeserializeObject(zfxx, typeof(PaymentInfo)) as PaymentInfo;
            DeliveryInfo psInfo= JsonConvert.DeserializeObject(psxx, typeof(DeliveryInfo)) as DeliveryInfo;
            InvoiceInfo fpInfo= JsonConvert.DeserializeObject(fpxx, typeof(InvoiceInfo)) as InvoiceInfo;

            DataTable dtsplist = JsonConvert.DeserializeObject(splist, typeof(DataTable)) as DataTable;
            // When product rows are posted, cart quantities and selection flags are written back
            // first. Submission stops if that update returns a negative value.
            if (dtsplist != null && dtsplist.Rows.Count > 0)
            {

                ShopCartBLL sbll = new ShopCartBLL();
                List<ShopCartProductInfo> proList = new List<ShopCartProductInfo>();
                string errMsg1 = "";
                int iMessage1=0;
                ShopCartProductInfo scpinfo;
                foreach (DataRow dr in dtsplist.Rows)
                {
                    scpinfo = new ShopCartProductInfo();
                    scpinfo.productId = dr["productId"].ToString();
                    scpinfo.productNum = int.Parse(dr["productNum"].ToString());
                    scpinfo.selFlag =int.Parse( dr["selFlag"].ToString());
                    proList.Add(scpinfo);
                }
              iMessage1= sbll.ModifyShopcartProductNumber(hyid,proList,out errMsg1);
                if (iMessage1 < 0)
                {
                    // Failures in this method still use SuccFlag Succ. The outcome is carried in
                    // BackObject.Result, so callers must check Result rather than SuccFlag.
                    return new ResultClass
                    {
                        BackObject = new { Result = false },
                        ErrorMsg = errMsg1,
                        SuccFlag = ResultType.Succ
                    };
                }
                
            }

            UserInfo user = new UserInfo();
            user.UserId = hyid;

            HyxxBLL hybll = new HyxxBLL();
            string errMsg = "";
            B2C_USERADDRESSInfo address = new B2C_USERADDRESSInfo();
            address.HYID= hyid;
            address.INX = "0";
            address.MRSHRBJ = "1" ;
            // String.Replace removes every occurrence of the region name from the full address and
            // throws if consigneeRegionName is null or empty. Example: "RegionX Street 5" with
            // region "RegionX" leaves " Street 5".
            address.SHRADDRESS = shrInfo.consigneeAddress.Replace(shrInfo.consigneeRegionName, "");
            address.SHRMC = shrInfo.consigneeName;
            address.SHRMPHONE = shrInfo.consigneeMPhone;
            address.SHRPHONE = shrInfo.consigneePhone;
            address.SHRPOST = shrInfo.consigneePost;
            address.SHRSF = shrInfo.consigneeRegion;

            // The consignee is saved to the member's addresses before the order is submitted, and
            // a failed save stops the submission with Result false.
            if (!hybll.Save_Address(address, ref errMsg))
            {
                return new ResultClass
                {
                    ErrorMsg = errMsg,
                    BackObject = new { Result = false },
                    SuccFlag = ResultType.Succ
                };
            }
           
            // The ordering mode is fixed to EnumOrderDhfs.wz, and orderJlbh starts empty.
            info = new OrderSubmitInfo
            {
                orderJlbh = "",
                userInfo = user,
                enumDhfs = BrireTo.SysParam.EnumOrderDhfs.wz,
                consigneeInfo = shrInfo,
                paymentInfo= zfInfo,
                deliveryInfo= psInfo,
                invoiceInfo= fpInfo,
                BZ = bz
            };

            string errMsg2 = "";
            string orderJlbh = "";
           
            // The submit data reaches the BLL only through this property, so it must be set before
            // OrderSubmit is called.
            bll.SetOrderSubmitInfo = info;
              int iResult=  bll.OrderSubmit(ref orderJlbh, out errMsg2);

            // Only a positive return counts as success. Zero or negative gives Result false with a
            // fixed message.
            if (iResult >0)
            {
                return new ResultClass
                {
                    BackObject = new { Result = true },
                    SuccFlag = ResultType.Succ
                };
            }
            else
            {
                return new ResultClass
                {
                    BackObject = new { Result = false },
                    ErrorMsg = "提交失败",
                    SuccFlag = ResultType.Succ
                };
            }
        }

        /// <summary>
        /// Returns false, so this instance, which holds opType, is not marked as reusable.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
