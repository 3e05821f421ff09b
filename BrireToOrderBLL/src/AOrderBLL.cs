/*
 * Builds cross-border customs order submissions from stored order data, closes such submissions,
 * and requests the Alipay customs declaration; most other members pass order queries and generic
 * CRUD calls straight to a data-access object. Hwg_Order_apply reads the order's interface type,
 * fills the instance's hwg_baseinfo and a fresh OrderInfo from config rows and order tables, calls
 * Baselib.OrderApply and, on success, writes a status-item row. The Alipay numbers that
 * alipay_acquire hands back through its ref parameters are what Hwg_Order_apply stores with that
 * row. Two data-access fields coexist: baseDAL, created in each constructor with a mode string,
 * and baseDal, created by its field initializer for the list and lookup queries.
 */
using System;
using System.Data;

using BFLogFactory;

using AbroadBuyLib;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using System.Collections.Generic;
using BrireTo.SysParam;
using System.Web;
namespace BrireTo.Order.BLL
{
    /// <summary>
    /// AOrderBLL 的摘要说明
    /// </summary>
    public partial class AOrderBLL : BaseBLL
    {
        private const string classPath = "BrireTo.Order.BLL";
        /// <summary>
        /// Message text for the front end, read through GetMsg; Hwg_Order_apply assigns it only
        /// when its third case succeeds, so after any other outcome it keeps whatever value it held
        /// before.
        /// </summary>
        protected string _rMsg;
        /// <summary>
        /// Written only through the SetOrderSubmitInfo setter; nothing shown here reads it back.
        /// </summary>
        protected OrderSubmitInfo _orderSubmitInfo;
        /// <summary>
        /// Order data access built by the constructors from the mode string (SXBJ); every
        /// cross-border, Alipay and generic object method goes through it, so it must be set before
        /// any of them runs.
        /// </summary>
        private OrderDAL baseDAL;
        #region 客户关系
        /// <summary>
        /// 是否进行跨境平台发货
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool IsHwgStatus(string jlbh)
        {
            // Straight delegation: the data layer decides from the order number whether the order
            // ships through the cross-border platform.
            return baseDAL.IsHwgStatus(jlbh);
        }
        /// <summary>
        /// Returns true on a successful submission and also for any interface type not handled by
        /// the switch; returns false with the interface's text left in msg, or for the third case a
        /// non-"T" result. ali_zfdbh and ali_lsh are only stored in the status row, never sent in
        /// the request.
        /// </summary>
        public bool Hwg_Order_apply(string jlbh, string ali_zfdbh, string ali_lsh, ref string msg)
        {
            // A retry after the Alipay declaration: its numbers were kept with its step.
            if (string.IsNullOrEmpty(ali_zfdbh) && baseDAL.isAlipayacquire(jlbh))
            {
                // Appending "||" guarantees at least three parts, so kept[1] and kept[2] never go
                // out of range: a stored note "A|B|C" becomes "A|B|C||", giving kept[1]="B" and
                // kept[2]="C", while an empty note gives "||" and both numbers become empty.
                string[] kept = (baseDAL.GetAlipayacquireBz(jlbh) + "||").Split('|');
                ali_zfdbh = kept[1];
                ali_lsh = kept[2];
            }
            //-----------------------
            string cusdecl = "";
            // The first row carries JKMC, which picks the switch case, and HWGGQDM, which only the
            // second case uses as the customs mark; an order with no row here makes Rows[0] throw
            // IndexOutOfRangeException before anything is sent.
            DataTable dt_jkmc = baseDAL.GetHwgType(jlbh);
            string jkmc = dt_jkmc.Rows[0]["JKMC"].ToString();
            string gqdm = dt_jkmc.Rows[0]["HWGGQDM"].ToString();

            //----------------------
            BFCONFIGBLL baseCFG = new BFCONFIGBLL();
            DataTable dt_fkfs;
            DataTable tmp_dt_spck;
            
            // A new OrderInfo per call, but hwg_baseinfo is an instance field: any property the
            // chosen case does not set keeps the value an earlier call on the same instance left
            // there.
            AbroadBuyLib.OrderModel.OrderInfo orderInfo = new AbroadBuyLib.OrderModel.OrderInfo();

            // Three interface names are handled; for any other value nothing is sent or recorded
            // and the method falls through to return true.
            switch (jkmc)
            {
                case "ZHENGZHENG":
                    //-------BFCONFIG 表信息-------------
                    //监管SHOPCODE
                    //分配通关的账号id
                    hwg_baseinfo.UserName = baseCFG.GetConfig("5010").Rows[0]["CUR_VAL"].ToString(); //From Bid
                    //通关账号密码
                    hwg_baseinfo.Password = baseCFG.GetConfig("5011").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //海关简称
                    hwg_baseinfo.ShopCode = baseCFG.GetConfig("5012").Rows[0]["CUR_VAL"].ToString(); //From Bid
                    hwg_baseinfo.type = CompanyEnum.zhengzhengzhiye;
                    //基本信息表
                    cusdecl = baseCFG.GetConfig("5014").Rows[0]["CUR_VAL"].ToString();
                    //------------------------------------
                    //商品表
                    B2C_DHDInfo request_obj = new B2C_DHDInfo();
                    B2C_DHDITEMInfo request_itemobj = new B2C_DHDITEMInfo();
                    request_itemobj.JLBH = jlbh;
                    B2C_DHDITEMInfo[] B2C_DHDITEMObjArray2 = baseDAL.SelectB2C_DHDITEM(request_itemobj);
                    //非海外购的付款方式信息
                    baseDAL.SelectB2C_DHDFKFS_NOHWG(jlbh);

                    //-------订单表里的信息--------------
                    request_obj.JLBH = jlbh;
                    // Only the first matching order header is used; if the select returns an empty
                    // array the [0] index throws IndexOutOfRangeException.
                    request_obj = baseDAL.SelectB2C_DHD(request_obj)[0];
                    dt_fkfs = baseDAL.Get_hwgFkfsxx(jlbh); // 海关 付款详情
                    //订单编号
                    orderInfo.OrderNo = request_obj.JLBH;
                    //实际付款金额(必须等于商品金额+运费+订单优惠+商品优惠)
                    orderInfo.Amount = baseDAL.GetHwgFkje(jlbh);
                    //订单运费	
                    orderInfo.PostFee = Convert.ToDecimal(request_obj.PSJE == "" ? "0" : request_obj.PSJE);
                    //商品总金额（应该大于或者等于单个商品的总额总和）
                    orderInfo.GoodsAmount = Convert.ToDecimal(request_obj.XSJE) +Convert.ToDecimal(request_obj.HWGSJ);
                    //微信实付金额(Aplipay)
                    orderInfo.Payment = baseDAL.GetHwgFkje(jlbh);
                    //保费	
                    orderInfo.InsuranceFee = 0;
                    //行邮税
                    orderInfo.TaxAmount = Decimal.Parse(request_obj.HWGSJ);
                    //订单备注
                    orderInfo.Remark = request_obj.BZ;
                    //订单标题
                    orderInfo.Title = "跨境购订单";
                    //创建时间
                    orderInfo.CreateTime = Convert.ToDateTime(request_obj.DHRQ);
                    //支付宝交易号
                    orderInfo.AlipayNo = dt_fkfs.Rows[0]["YHPCH"].ToString();
                    //付款成功时间
                    orderInfo.PayTime = Convert.ToDateTime(dt_fkfs.Rows[0]["PAYTIME"].ToString());
                    //海关支付单编号(微信 02)
                    orderInfo.PaymentCode = dt_fkfs.Rows[0]["HWGFS"].ToString();
                    //收货人身份证号
                    orderInfo.Idnum = request_obj.SFZHM;
                    //收货人姓名
                    orderInfo.Name = request_obj.SHRMC;
                    //邮件地址
                    orderInfo.Email = "";

                    //电话号码
                    orderInfo.Phone = request_obj.SHRMPHONE;
                    //订货人 
                    orderInfo.Account = request_obj.DHR;
                    // The item count comes from the order's item rows, but each detail line is
                    // fetched separately by position through Get_hwgSpxx(jlbh, i), so both queries
                    // must return items in the same order for line i to describe item i.
                    orderInfo.Detail = new AbroadBuyLib.OrderModel.OrderItem[B2C_DHDITEMObjArray2.Length];
                    for (int i333 = 0; i333 < B2C_DHDITEMObjArray2.Length; i333++)
                    {
                        tmp_dt_spck = baseDAL.Get_hwgSpxx(jlbh, i333);
                        orderInfo.Detail[i333] = new AbroadBuyLib.OrderModel.OrderItem();
                        orderInfo.Detail[i333].ProductId = tmp_dt_spck.Rows[0]["sp_Id"].ToString();
                        orderInfo.Detail[i333].OuterIid = tmp_dt_spck.Rows[0]["sp_Id"].ToString();
                        // Every "+" in the product name becomes "%2B", the percent-encoded form of
                        // a plus sign: "A+B" is sent as "A%2BB". The second case sends names
                        // unchanged.
                        orderInfo.Detail[i333].GoodsName = tmp_dt_spck.Rows[0]["NAME"].ToString().Replace("+", "%2B");
                        orderInfo.Detail[i333].Qty = long.Parse(tmp_dt_spck.Rows[0]["SPSL"].ToString());
                        orderInfo.Detail[i333].Amount = decimal.Parse(tmp_dt_spck.Rows[0]["LS_AMOUNT"].ToString());

                    }

                    //收件人信息
                    DataTable psxx = Get_hwgWuliu(jlbh);
                    orderInfo.Logistics = new AbroadBuyLib.OrderModel.Logistics();
                    orderInfo.Logistics.LogisticsName = "邮政小包";
                    orderInfo.Logistics.Consignee = psxx.Rows[0]["SHRMC"].ToString();
                    orderInfo.Logistics.Province = psxx.Rows[0]["PROVINCE"].ToString();
                    orderInfo.Logistics.City = psxx.Rows[0]["CITY"].ToString();
                    orderInfo.Logistics.District = psxx.Rows[0]["DISTRICT"].ToString();
                    orderInfo.Logistics.ConsigneeTel = psxx.Rows[0]["SHRMPHONE"].ToString();
                    orderInfo.Logistics.ConsigneeAddr = psxx.Rows[0]["SHRADDRESS"].ToString();
                    //------------------
                    Baselib baselib = new Baselib(hwg_baseinfo.type);
                    // msg is passed by reference and read afterwards; success here is judged only
                    // by msg being empty, not by any field of the returned object.
                    AbroadBuyLib.OrderModel.ReturnObj returnobj = baselib.OrderApply(orderInfo, hwg_baseinfo, cusdecl, ref msg);

                    if (msg == "")
                    {
                        // Records the submission with the manifest number from the response head
                        // plus fixed status values and the two Alipay numbers; this write happens
                        // only after OrderApply reported no message.
                        baseDAL.InsertB2C_DHDKJZTITEM(jlbh, returnobj.Returnhead.MftNo, "0", "", "00", "提交成功未申报", ali_zfdbh, ali_lsh);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "NINGBOGUOJIWULIU":
                    //-------BFCONFIG 表信息-------------
                    //监管SHOPCODE
                    //分配通关的账号id
                    hwg_baseinfo.UserName = baseCFG.GetConfig("5002").Rows[0]["CUR_VAL"].ToString(); //From Bid
                    //通关账号密码
                    hwg_baseinfo.Password = baseCFG.GetConfig("5003").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //海关标记
                    hwg_baseinfo.Customs = gqdm;
                    //海关简码
                    hwg_baseinfo.CustomsCode = baseCFG.GetConfig("5001").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //海关关区代码
                    hwg_baseinfo.OrgName = baseCFG.GetConfig("5005").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //出口类型
                    hwg_baseinfo.type = CompanyEnum.zhongwaiyun;
                    //出口代码
                    cusdecl = baseCFG.GetConfig("5006").Rows[0]["CUR_VAL"].ToString();
                    //-----------------------
                    //商品表
                    B2C_DHDInfo request_obj2 = new B2C_DHDInfo();
                    B2C_DHDITEMInfo request_itemobj2 = new B2C_DHDITEMInfo();
                    request_itemobj2.JLBH = jlbh;
                    B2C_DHDITEMInfo[] B2C_DHDITEMObjArray3 = baseDAL.SelectB2C_DHDITEM(request_itemobj2);
                    //非海外购的付款方式信息
                    DataTable dt_fkfs1 = baseDAL.SelectB2C_DHDFKFS_NOHWG(jlbh);

                    //-------订单表里的信息--------------
                    request_obj2.JLBH = jlbh;
                    request_obj2 = baseDAL.SelectB2C_DHD(request_obj2)[0];
                    //创建时间
                    orderInfo.CreateTime = Convert.ToDateTime(request_obj2.DHRQ);
                    //电商平台的代码
                    orderInfo.OrderFrom = baseCFG.GetConfig("5007").Rows[0]["CUR_VAL"].ToString();
                    //订单中电商平台的店铺代码
                    orderInfo.OrderShop = baseCFG.GetConfig("5009").Rows[0]["CUR_VAL"].ToString();
                    //订单编号
                    orderInfo.OrderNo = request_obj2.JLBH;

                    //订单运费	
                    if (request_obj2.PSJE == "")
                    {
                        // The header object is changed in place so that Decimal.Parse below gets
                        // "0"; unlike Convert.ToDecimal, Decimal.Parse throws
                        // ArgumentNullException if PSJE is null.
                        request_obj2.PSJE = "0";
                    }
                    orderInfo.PostFee = Decimal.Parse(request_obj2.PSJE);
                    //实际付款金额(必须等于商品金额+运费+订单优惠+商品优惠)
                    orderInfo.Amount = baseDAL.GetHwgFkje(jlbh);  //Amount

                    //订货人 
                    orderInfo.Account = request_obj2.DHR; // Buyer Id
                    //联系电话
                    orderInfo.Phone = request_obj2.SHRMPHONE;  //电话号
                    //买家证件号
                    orderInfo.Idnum = request_obj2.SFZHM.ToUpper();
                    //买家姓名
                    orderInfo.Name = request_obj2.SHRMC;//名字
                    //保费	
                    orderInfo.InsuranceFee = 0;
                    //关税
                    orderInfo.TariffAmount = Decimal.Parse(request_obj2.GSJE);
                    //增值税	
                    orderInfo.AddedValueTaxAmount = Decimal.Parse(request_obj2.ZZSJE);
                    //消费税
                    orderInfo.ConsumptionDutyAmount = Decimal.Parse(request_obj2.XFSJE);
                    //商品毛重
                    orderInfo.GrossWeight = Decimal.Parse(request_obj2.DDZL);

                    orderInfo.Detail = new AbroadBuyLib.OrderModel.OrderItem[B2C_DHDITEMObjArray3.Length];
                    for (int i333 = 0; i333 < B2C_DHDITEMObjArray3.Length; i333++)
                    {
                        tmp_dt_spck = baseDAL.Get_hwgSpxx(jlbh, i333);
                        orderInfo.Detail[i333] = new AbroadBuyLib.OrderModel.OrderItem();
                        // This case identifies each item by the HH column and also sends unit and
                        // unit price, whereas the first case sends sp_Id as both ids and no price.
                        orderInfo.Detail[i333].ProductId = tmp_dt_spck.Rows[0]["HH"].ToString();
                        orderInfo.Detail[i333].GoodsName = tmp_dt_spck.Rows[0]["NAME"].ToString();
                        orderInfo.Detail[i333].Qty = long.Parse(tmp_dt_spck.Rows[0]["SPSL"].ToString());
                        orderInfo.Detail[i333].Unit = tmp_dt_spck.Rows[0]["UNIT"].ToString();
                        //单件价格
                        orderInfo.Detail[i333].Price = decimal.Parse(tmp_dt_spck.Rows[0]["LSDJ"].ToString());
                        orderInfo.Detail[i333].Amount = decimal.Parse(tmp_dt_spck.Rows[0]["LS_AMOUNT"].ToString());

                    }

                    //B2C_DHDFKFS_NOHWG付款方式信息
                    if (dt_fkfs1 != null && dt_fkfs1.Rows.Count > 0)
                    {
                        orderInfo.Promotions = new AbroadBuyLib.OrderModel.Promotion[dt_fkfs1.Rows.Count];
                        for (int i = 0; i < dt_fkfs1.Rows.Count; ++i)
                        {
                            orderInfo.Promotions[i] = new AbroadBuyLib.OrderModel.Promotion();
                            orderInfo.Promotions[i].ProAmount = decimal.Parse(dt_fkfs1.Rows[i]["FKJE"].ToString());
                            orderInfo.Promotions[i].ProRemark = dt_fkfs1.Rows[i]["NAME"].ToString();
                        }
                    }
                    //行邮税
                    orderInfo.TaxAmount = Decimal.Parse(request_obj2.HWGSJ);

                    dt_fkfs = baseDAL.Get_hwgFkfsxx(jlbh); // 海关 付款详情
                    //微信交易流水号
                    orderInfo.AlipayNo = dt_fkfs.Rows[0]["YHPCH"].ToString();
                    //付款成功时间
                    orderInfo.PayTime = Convert.ToDateTime(dt_fkfs.Rows[0]["PAYTIME"].ToString());

                    //订单中订单定制表里 海关支付编号 
                    //（微信支付03）、（支付宝支付 01）、（银联卡支付 04）
                    orderInfo.PaymentCode = dt_fkfs.Rows[0]["HWGFS"].ToString();

                    //收件人信息
                    DataTable psxx2 = Get_hwgWuliu(jlbh);
                    orderInfo.Logistics = new AbroadBuyLib.OrderModel.Logistics();
                    // Unlike the other two cases, the carrier name comes from the LOGISTICSNAME
                    // column of the delivery row instead of a fixed text.
                    orderInfo.Logistics.LogisticsName = psxx2.Rows[0]["LOGISTICSNAME"].ToString();
                    orderInfo.Logistics.Consignee = psxx2.Rows[0]["SHRMC"].ToString();
                    orderInfo.Logistics.Province = psxx2.Rows[0]["PROVINCE"].ToString();
                    orderInfo.Logistics.City = psxx2.Rows[0]["CITY"].ToString();
                    orderInfo.Logistics.District = psxx2.Rows[0]["DISTRICT"].ToString();
                    orderInfo.Logistics.ConsigneeTel = psxx2.Rows[0]["SHRMPHONE"].ToString();
                    orderInfo.Logistics.ConsigneeAddr = psxx2.Rows[0]["SHRADDRESS"].ToString();
                    //------------------
                    Baselib baselib2 = new Baselib(hwg_baseinfo.type);
                    AbroadBuyLib.OrderModel.ReturnObj returnobj2 = baselib2.OrderApply(orderInfo, hwg_baseinfo, cusdecl, ref msg);

                    if (msg == "")
                    {
                        baseDAL.InsertB2C_DHDKJZTITEM(jlbh, returnobj2.Returnhead.MftNo, "0", "", "00", "提交成功未申报", ali_zfdbh, ali_lsh);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "DONGFANGWUTONG":
                    //------BFCONFIG 表信息-------------
                    hwg_baseinfo.CustomsCode = baseCFG.GetConfig("5001").Rows[0]["CUR_VAL"].ToString();//From Bid  5001
                    // This case sets no Password and never assigns cusdecl, so OrderApply receives
                    // cusdecl's initial value and whatever Password an earlier call on this
                    // instance left.
                    hwg_baseinfo.OrgName = baseCFG.GetConfig("5005").Rows[0]["CUR_VAL"].ToString();//From Bid 5005
                    hwg_baseinfo.EcpCode = baseCFG.GetConfig("5015").Rows[0]["CUR_VAL"].ToString();
                    hwg_baseinfo.EcpName = baseCFG.GetConfig("5016").Rows[0]["CUR_VAL"].ToString();
                    hwg_baseinfo.ShopCode = baseCFG.GetConfig("5017").Rows[0]["CUR_VAL"].ToString();
                    hwg_baseinfo.UserName = baseCFG.GetConfig("5018").Rows[0]["CUR_VAL"].ToString();

                    hwg_baseinfo.type = CompanyEnum.dongfangwutong;

                    //------订单表信息--------
                    //订单表里的信息
                    B2C_DHDInfo request_obj3 = new B2C_DHDInfo();
                    //商品表
                    B2C_DHDITEMInfo request_itemobj3 = new B2C_DHDITEMInfo();
                    request_itemobj3.JLBH = jlbh;
                    B2C_DHDITEMInfo[] B2C_DHDITEMObjArray4 = baseDAL.SelectB2C_DHDITEM(request_itemobj3);

                    //海外购的付款方式信息
                    baseDAL.SelectB2C_DHDFKFS_NOHWG(jlbh);

                    request_obj3.JLBH = jlbh;
                    request_obj3 = baseDAL.SelectB2C_DHD(request_obj3)[0];
                    baseDAL.Get_hwgFkfsxx(jlbh); // 海关 付款详情

                    //订单编号
                    orderInfo.OrderNo = request_obj3.JLBH;
                    //实际付款金额(必须等于商品金额+运费+订单优惠+商品优惠)
                    orderInfo.Amount = baseDAL.GetHwgFkje(jlbh);
                    //订单运费	
                    orderInfo.PostFee = Convert.ToDecimal(request_obj3.PSJE == "" ? "0" : request_obj3.PSJE);
                    //支付宝实付金额
                    orderInfo.Payment = baseDAL.GetHwgFkje(jlbh);
                    //行邮税
                    orderInfo.TaxAmount = Decimal.Parse(request_obj3.HWGSJ);
                    //订单备注
                    orderInfo.Remark = request_obj3.BZ;
                    //收货人身份证号
                    orderInfo.Idnum = request_obj3.SFZHM;

                    //商品数组
                    orderInfo.Detail = new AbroadBuyLib.OrderModel.OrderItem[B2C_DHDITEMObjArray4.Length];
                    for (int i333 = 0; i333 < B2C_DHDITEMObjArray4.Length; i333++)
                    {
                        tmp_dt_spck = baseDAL.Get_hwgSpxx(jlbh, i333);
                        orderInfo.Detail[i333] = new AbroadBuyLib.OrderModel.OrderItem();
                        orderInfo.Detail[i333].ProductId = tmp_dt_spck.Rows[0]["sp_Id"].ToString();
                        orderInfo.Detail[i333].GoodsName = tmp_dt_spck.Rows[0]["NAME"].ToString().Replace("+", "%2B");
                        orderInfo.Detail[i333].Qty = long.Parse(tmp_dt_spck.Rows[0]["SPSL"].ToString());
                        //单件价格
                        orderInfo.Detail[i333].Price = decimal.Parse(tmp_dt_spck.Rows[0]["LSDJ"].ToString());
                        orderInfo.Detail[i333].Amount = decimal.Parse(tmp_dt_spck.Rows[0]["LS_AMOUNT"].ToString());

                    }

                    //收件人信息
                    DataTable psxx3 = Get_hwgWuliu(jlbh);
                    orderInfo.Logistics = new AbroadBuyLib.OrderModel.Logistics();
                    orderInfo.Logistics.LogisticsName = "顺丰速运";
                    orderInfo.Logistics.Consignee = psxx3.Rows[0]["SHRMC"].ToString();
                    orderInfo.Logistics.Province = psxx3.Rows[0]["PROVINCE"].ToString();
                    orderInfo.Logistics.City = psxx3.Rows[0]["CITY"].ToString();
                    orderInfo.Logistics.District = psxx3.Rows[0]["DISTRICT"].ToString();
                    orderInfo.Logistics.ConsigneeTel = psxx3.Rows[0]["SHRMPHONE"].ToString();
                    orderInfo.Logistics.ConsigneeAddr = psxx3.Rows[0]["SHRADDRESS"].ToString();
                    //------------------
                    Baselib baselib3 = new Baselib(hwg_baseinfo.type);
                    AbroadBuyLib.OrderModel.ReturnObj returnobj3 = baselib3.OrderApply(orderInfo, hwg_baseinfo, cusdecl, ref msg);

                    // This case judges success by the response head's Result being "T" rather than
                    // by msg; a response with no head throws NullReferenceException here.
                    if (returnobj3.Returnhead.Result == "T")
                    {
                        _rMsg = returnobj3.Returnhead.ResultMsg;
                        // Stores the response message for GetMsg, and records the status row with
                        // an empty manifest number, since this branch does not read one from the
                        // response.
                        baseDAL.InsertB2C_DHDKJZTITEM(jlbh, "", "0", "", "00", "提交成功未申报", ali_zfdbh, ali_lsh);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                default:
                    break;
            }

            // Reached only for interface types not named in the switch; every handled case returns
            // from inside its own block.
            return true;
        }
        /// <summary>
        /// 查询收件人信息及物流，支付宝海关信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable Get_hwgWuliu(string jlbh)
        {
            // Delivery data for one order; the apply cases read consignee, region, phone and
            // address from its first row, so an order with no row makes them throw.
            return baseDAL.Get_hwgWuliu(jlbh);
        }
        /// <summary>
        /// 是否跨境平台关闭的状态
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool IsHwgClose(string jlbh)
        {
            // True as soon as any item row has STATUS "99"; a null table, no rows, or no such
            // status gives false. Convert.ToString maps a DBNull status to an empty string, so
            // those rows are skipped.
            DataTable tmp_dt = baseDAL.Get_HwgItem(jlbh);
            if (tmp_dt != null && tmp_dt.Rows.Count > 0)
            {
                for (int i = 0; i < tmp_dt.Rows.Count; i++)
                {
                    if (Convert.ToString(tmp_dt.Rows[i]["STATUS"]) == "99")
                    {
                        return true;
                    }
                }
            }
            else
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// 关闭的处理
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public bool Hwg_Order_close(string jlbh, ref string msg)
        {

            string cusdecl = "";

            DataTable dt_jkmc = baseDAL.GetHwgType(jlbh);
            string jkmc = dt_jkmc.Rows[0]["JKMC"].ToString();
            string gqdm = dt_jkmc.Rows[0]["HWGGQDM"].ToString();

            BFCONFIGBLL baseCFG = new BFCONFIGBLL();
            AbroadBuyLib.OrderModel.OrderInfo orderInfo = new AbroadBuyLib.OrderModel.OrderInfo();

            switch (jkmc)
            {
                case "NINGBOGUOJIWULIU":
                    //-------BFCONFIG 表信息-------------
                    //监管SHOPCODE
                    //分配通关的账号id
                    hwg_baseinfo.UserName = baseCFG.GetConfig("5002").Rows[0]["CUR_VAL"].ToString(); //From Bid
                    //通关账号密码
                    hwg_baseinfo.Password = baseCFG.GetConfig("5003").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //海关标记
                    hwg_baseinfo.Customs = baseCFG.GetConfig("5004").Rows[0]["CUR_VAL"].ToString(); //From Bid
                    //海关简码
                    hwg_baseinfo.CustomsCode = baseCFG.GetConfig("5001").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //海关关区代码
                    hwg_baseinfo.OrgName = baseCFG.GetConfig("5005").Rows[0]["CUR_VAL"].ToString();//From Bid
                    //出口类型
                    hwg_baseinfo.type = CompanyEnum.zhongwaiyun;
                    //出口代码
                    cusdecl = baseCFG.GetConfig("5006").Rows[0]["CUR_VAL"].ToString();

                    //------------------
                    DataTable tmp_dt = baseDAL.Get_hwgxx(jlbh);
                    DateTime now = DateTime.Now;
                        // The close request is stamped with the local time of this call, not the
                        // order's creation time.
                        orderInfo.CreateTime = now;

                    //本地序列号
                    orderInfo.MftNo = tmp_dt.Rows[0]["SBDH"].ToString();
                    // The Baselib is built with the fixed enum value instead of hwg_baseinfo.type,
                    // though both are the same here since the line above assigns it.
                    Baselib baselib = new Baselib(CompanyEnum.zhongwaiyun);
                    baselib.OrderClose(orderInfo, hwg_baseinfo, cusdecl, ref msg);

                    if (msg != "")
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    break;
            }

            return true; 
        }
        /// <summary>
        /// 添加订单跨境状态历史
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="step">操作类型</param>
        public bool InsertB2C_DHDKJZT(string jlbh, string step, bool issccess, string czr, string czrmc, string bz)
        {
            // Straight delegation that appends one history row for the order's cross-border step,
            // carrying the success flag, operator and note.
            return baseDAL.InsertB2C_DHDKJZT(jlbh, step, issccess, czr, czrmc, bz);
        }

        /// <summary>
        /// 支付宝海关
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="msg">错误信息</param>

         /// <param name="ali_zfdbh">返回的支付宝支付单编号</param>
         /// <param name="ali_lsh">返回的支付宝流水号</param>
        public bool alipay_acquire(string jlbh,ref string msg,ref string ali_zfdbh,ref string ali_lsh)
        {
            // Builds one Alipay customs request from the merchant row of AliPayInfoForHwg and the
            // order's payment row, sends it, and reports the outcome through the return value and
            // the three ref parameters.
            AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Handle aliPay_acquire_customs_Handle = new AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Handle();
            DataTable dt = baseDAL.AliPayInfoForHwg(jlbh);
            AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Model.AliPay_acquire_customs_Base_Model _aliPay_acquire_customs_Base_Model = new AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Model.AliPay_acquire_customs_Base_Model();
            AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Model.AliPay_acquire_customs_Apply_Model _AliPay_acquire_customs_Apply_Model = new AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Model.AliPay_acquire_customs_Apply_Model();
            // Charset, partner id, sign type, key and gateway URL all come from the first row, so
            // an order without a merchant row throws before any request is made.
            _aliPay_acquire_customs_Base_Model._input_charset = dt.Rows[0]["CHARSET"].ToString();
            _aliPay_acquire_customs_Base_Model.partner = dt.Rows[0]["MERID"].ToString();
            _aliPay_acquire_customs_Base_Model.sign_type = dt.Rows[0]["SIGN_TYPE"].ToString();
            string key=  dt.Rows[0]["KEY"].ToString();
            string url = dt.Rows[0]["URL"].ToString();
            DataTable dt2 = baseDAL.Get_hwgFkfsxx(jlbh); // 海关 付款详情
            // The request number is the local time in 17 digits: year, month, day, hour, minute,
            // second and milliseconds. Two requests made in the same millisecond therefore carry
            // the same number.
            _AliPay_acquire_customs_Apply_Model.out_request_no = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            _AliPay_acquire_customs_Apply_Model.trade_no = dt2.Rows[0]["YHPCH"].ToString();
            BFCONFIGBLL baseCFG = new BFCONFIGBLL();
            _AliPay_acquire_customs_Apply_Model.merchant_customs_code = baseCFG.GetConfig("5001").Rows[0]["CUR_VAL"].ToString();// 商家发送海关Code
            _AliPay_acquire_customs_Apply_Model.merchant_customs_name = baseCFG.GetConfig("5005").Rows[0]["CUR_VAL"].ToString(); //商家发送海关name
            // The amount is passed as the raw JE text, so its formatting is whatever the payment
            // row holds.
            _AliPay_acquire_customs_Apply_Model.amount = dt2.Rows[0]["JE"].ToString();
            _AliPay_acquire_customs_Apply_Model.customs_place = "NINGBO";

             AbroadBuyLib.AliPay.acquire.AliPay_acquire_customs_Model.AliPay_acquire_customs_Return_Model ret = aliPay_acquire_customs_Handle.AliPay_BuildRequest(_aliPay_acquire_customs_Base_Model, _AliPay_acquire_customs_Apply_Model,url, key);
             // Only is_success "T" together with result_code "SUCCESS" counts as success; then the
             // trade number and declaration number are returned for the caller to pass on to
             // Hwg_Order_apply.
             if (ret.is_success == "T" && ret.result_code == "SUCCESS")
             {
                 ali_zfdbh = ret.trade_no;
                 ali_lsh = ret.alipay_declare_no;
                 return true;
             }
             else
             {
                 // Both numbers are cleared on every failure, so a caller never sees values from
                 // an earlier successful call.
                 ali_zfdbh = "";
                 ali_lsh = "";
                 // is_success "F" reports the gateway error field; any other failure, such as "T"
                 // with a non-SUCCESS result code, reports the detailed error description instead.
                 if (ret.is_success == "F")
                 {
                     msg = "海外购订单"+ jlbh+"报关失败:" + ret.error;
                     return false;
                 }
                 else
                 {
                     msg = "海外购订单" + jlbh + "报关失败:" + ret.detail_error_des;
                     return false;
                 }
               
             }
        }
        /// <summary>
        /// 是否支付宝海关
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <returns></returns>
        public bool isAlipayacquire(string jlbh)
        {
            // Same check Hwg_Order_apply uses to decide whether to reload the Alipay numbers from
            // the stored step note.
            return baseDAL.isAlipayacquire(jlbh);
        }
        /// <summary>
        /// 查询B2C_DHDFKFS【付款方式】表
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <returns></returns>
        public DataTable Get_hwgFkfsxx(string jlbh)
        {
            return baseDAL.Get_hwgFkfsxx(jlbh);
        }
        /// <summary>
        /// 修改订单区号标记
        /// </summary>
        /// <param name="strJlbhs"></param>
        public void UpdateDhdQhbj(string strJlbhs)
        {
            // Goes through baseDal, the query data-access object, not baseDAL, so it does not
            // depend on the mode string passed to the constructor.
            baseDal.UpdateDhdQhbj(strJlbhs);
        }

        /// <summary>
        /// Shared, mutable connection settings for the customs interface; each case of
        /// Hwg_Order_apply and Hwg_Order_close overwrites only the properties it needs before
        /// handing the object to Baselib.
        /// </summary>
        AbroadBuyLib.OrderModel.BaseInfo hwg_baseinfo = new AbroadBuyLib.OrderModel.BaseInfo();
        #endregion

        /// <summary>
        /// Created by the field initializer, which runs before either constructor body, so the
        /// query and list methods work regardless of which constructor was used.
        /// </summary>
        OrderQueryDAL baseDal = new OrderQueryDAL();
        private string imgwebip = ImageManager.ImageInfo.ImgWebIp;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dhfs">BOSS,PORTAL</param>
        public AOrderBLL(string dhfs)
        {
            // SXBJ is set first so the mode string is also stored on the base class; this
            // constructor does not create a log writer, unlike the parameterless one.
            SXBJ = dhfs;
            baseDAL = new OrderDAL(dhfs);

        }
        #region 基础操作
        /// <summary>
        /// Write-only and static: assigning it replaces the one BaseBLL._log used by every
        /// instance, not just this one.
        /// </summary>
        public static LogWriter Log
        {
            set
            {
                BaseBLL._log = value;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public AOrderBLL()
        {
            // Uses whatever SXBJ already holds on the base class as the mode, then creates the
            // shared "Order" log writer only if none exists yet, so an earlier assignment through
            // Log is kept.
            baseDAL = new OrderDAL(SXBJ);
            if (BaseBLL._log == null)
            {
                BaseBLL._log = new LogWriter("Order");
            }

        }
        /// <summary>
        /// 统一获得集合对象
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>返回对象集合</returns>
        public List<T> GetObjectList<T>(T obj) where T : class
        {

            return baseDAL.GetObjectList<T>(obj);
        }
        /// <summary>
        /// 统一获得单个对象
        /// 注意:如果Obj对象有二个主键,则只会返回一个对象而不是集合
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>返回对象</returns>
        public T GetObject<T>(T obj) where T : class
        {

            // Returns one object even when the key matches several rows, per the note above;
            // IsExistObject relies on it returning null when nothing matches.
            return baseDAL.GetObject<T>(obj);
        }
        /// <summary>
        /// 是否存在
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>是否存在对象</returns>
        public bool IsExistObject<T>(T obj) where T : class
        {
            bool isexist = false;

            // Existence is decided by a full fetch through GetObject: any non-null result means
            // true.
            T getObj = this.GetObject<T>(obj);
            if (getObj != null)
            {
                isexist = true;
            }

            return isexist;
        }

        /// <summary>
        /// 统一增加对象
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>返回所影响行数</returns>
        public int InsertObject<T>(T obj) where T : class
        {
            return baseDAL.InsertObject<T>(obj);
        }
        /// <summary>
        /// 统一修改对象
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>返回所影响行数</returns>
        public int UpdateObject<T>(T obj) where T : class
        {
           
            return baseDAL.UpdateObject<T>(obj);
        }
        /// <summary>
        /// 统一删除对象
        /// </summary>
        /// <typeparam name="T">任意对象</typeparam>
        /// <param name="obj">任意对象</param>
        /// <returns>返回影响行数</returns>
        public int DeleteObject<T>(T obj) where T : class
        {
            return baseDAL.DeleteObject<T>(obj);
        }
        #endregion 

        /// <summary>
        /// 退款处理
        /// 直接Config中配置是否是接口退款
        /// </summary> 
        /// <returns></returns>
        public static bool IsUserdBankInterfaceRefund
        {
            get
            {

                // Read from the application settings on every access; a missing key counts as "0",
                // and the value is trimmed, so " 1 " gives true while "true" or "yes" give false.
                string sw = System.Configuration.ConfigurationManager.AppSettings["IsUserdBankInterfaceRefund"] == null ? "0" : System.Configuration.ConfigurationManager.AppSettings["IsUserdBankInterfaceRefund"].Trim();
                return sw == "1";
            }
        }
        /// <summary>
        /// 获取订单编号
        /// </summary>
        /// <returns>返回订单编号</returns>
        public int GetOrderNumber()
        {
            // Asks the data layer for the next number of the B2C_DHD sequence; the result is an
            // int.
            return baseDAL.GetBHZT("B2C_DHD");
        }
        /// <summary>
        /// 获得返回前台的消息
        /// </summary>
        public string GetMsg
        {
            get
            {
                // Holds only what a method last stored in _rMsg on this instance, so read it right
                // after the call that is expected to set it.
                return _rMsg;
            }
        }
        /// <summary>
        /// 获取订单查询列表
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="CheckCost"></param>
        /// <returns></returns>
        public DataTable GetCheckCostList(int pageSize, int pageIndex, OrderSrchInfo CheckCost, BrireTo.Order.Model.XTCZYInfo CurrentUsr)
        {
            return baseDal.GetCheckCostList(pageSize, pageIndex, CheckCost, CurrentUsr);
        }
        /// <summary>
        /// 获取订单查询列表记录数
        /// </summary>   
        /// <param name="CheckCost"></param>
        /// <returns></returns> 
        public int GetCheckCostCount(OrderSrchInfo CheckCost, BrireTo.Order.Model.XTCZYInfo CurrentUsr)
        {
            return baseDal.GetCheckCostCount(CheckCost, CurrentUsr);
        }
        /// <summary>
        /// 设置前台传过来的订单变量
        /// </summary>
        public OrderSubmitInfo SetOrderSubmitInfo
        {
            set
            {
                _orderSubmitInfo = value;
            }
        }
        /// <summary>
        /// 订单查询获取记录数
        /// </summary>
        /// <param name="oB2cDhdInfo"></param>
        /// <returns></returns>
        public int GetOrderCount(BrireTo.Order.Model.OrderSrchInfo oB2cDhdInfo, BrireTo.Order.Model.XTCZYInfo CurrentUsr, string xsje_b = null, string xsje_e = null)
        {

            // xsje_b and xsje_e are optional bounds passed on unchanged; leaving them out sends
            // null for both.
            return baseDal.GetOrderCount(oB2cDhdInfo, CurrentUsr, xsje_b, xsje_e);
        }
        public DataTable GetOrderList(int pageSize, int pageIndex, OrderSrchInfo oB2cDhdInfo, BrireTo.Order.Model.XTCZYInfo CurrentUsr, string xsje_b, string xsje_e)
        {
            return baseDal.GetOrderList(pageSize, pageIndex, oB2cDhdInfo, CurrentUsr, xsje_b, xsje_e);
        }
        //获取商户代码
        public DataTable getshdm()
        {
            return baseDal.getshdm();
        }

        /// <summary>
        /// 根据订单号获取高峰时段的分店编号(制服组/出租组用)
        /// </summary>
        public void GetOrderFdbh(string jlbh, bool isTmpDhd, ref string fdbh)
        {
            // isTmpDhd picks the table: true reads the temporary item record, false the confirmed
            // order item. If GetObject finds no match and returns null, reading FDBH throws
            // NullReferenceException.
            if (isTmpDhd)
            {
                var tmpDHDITEM = baseDAL.GetObject<B2C_TMPDHDITEM2Info>(new B2C_TMPDHDITEM2Info { JLBH = jlbh });
                fdbh = tmpDHDITEM.FDBH;
            }
            else
            {
                var dhditem = baseDAL.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo { JLBH = jlbh });
                fdbh = dhditem.FDBH;

            }
        }
        /// <summary>
        /// 检测分店是否在高峰时段下单或者预约送货
        /// 制服组/出租组用
        /// </summary>
        /// <param name="jlbh">订单编号</param>
        /// <param name="storeHoursType">检测类型： 下单时间/送达时间</param>
        /// <param name="rMsg">返回错误信息</param>
        /// <returns>返回在分店营业时间为true,不在为false</returns>
        public bool StoreHours(string jlbh, StoreHoursType storeHoursType, ref string rMsg)
        {
            int minute = 0;
            string fdbh = "";
            // Uses a new instance from the parameterless constructor for the lookup, so its order
            // data access runs with the base class's current SXBJ rather than this instance's
            // mode.
            AOrderBLL aOrderBLL = new AOrderBLL();
            //下单时间/送达时间
            //送达时间需加10分钟
            if (storeHoursType == StoreHoursType.OrderDhdTime || storeHoursType == StoreHoursType.HopedCylddsj)
            {
                minute = 10;
                aOrderBLL.GetOrderFdbh(jlbh, false, ref fdbh);
            }
            else
            {
                aOrderBLL.GetOrderFdbh(jlbh, true, ref fdbh);
            }

            HyxxBLL hyxxBLL = new HyxxBLL();
            DataTable dt = hyxxBLL.GetFdName();
            // The filter is built by plain concatenation with the value unquoted: fdbh "12" gives
            // the expression "FDBH=12".
            DataRow[] drs = dt.Select("FDBH=" + fdbh);
            if (drs == null || drs.Length <= 0)
            {
                rMsg = "分店:" + fdbh + "未设置营业时间";
                return false;
            }

            string yysj = "";
            //周六 周日
            if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
            {
                yysj = drs[0]["yysj2"].ToString();
            }
            //周一 ~ 周五
            else
            {
                yysj = drs[0]["yysj1"].ToString();

            }
            if (string.IsNullOrEmpty(yysj))
            {
                rMsg = "分店:" + fdbh + "未设置营业时间";
                return false;
            }
            // The hours text must be exactly two space-separated parts whose second part is
            // "start-end"; here a wrong shape returns false without setting rMsg.
            string[] items = yysj.Split(' ');
            if (items.Length != 2)
            {
                return false;
            }
            // Example: "X 08:00-22:00" leaves items[1] = "08:00-22:00", which splits into "08:00"
            // and "22:00".
            items = items[1].Split('-');
            if (items.Length != 2)
            {
                rMsg = "营业时间：" + yysj;
                return false;
            }
            DateTime dt1;
            DateTime dt2;
            // A time-only string parses as that time on today's date; a failed parse leaves
            // DateTime.MinValue, which makes the start test always pass and, if it hits the end
            // time, the whole check false.
            DateTime.TryParse(items[0], out dt1);
            DateTime.TryParse(items[1], out dt2);
            DateTime localDT = DateTime.Now;
            dt2 = dt2.AddMinutes(minute);
            // Both bounds are inclusive: with hours 08:00-22:00 and the 10-minute extension, a
            // check at 22:05 returns true and one at 22:11 returns false with the hours text in
            // rMsg.
            if (localDT >= dt1 && localDT <= dt2)
            {

                return true;
            }
            else
            {
                rMsg = "营业时间：" + yysj;
                return false;
            }
        }
        /// <summary>
        /// 获得送货工具
        /// </summary>
        /// <returns></returns>
        public DataTable getghsmc()
        {
            // Plain delegation to the query data-access object; the same holds for getspsb and
            // getZTWXinfo below.
            return baseDal.getghsmc();
        }
        /// <summary>
        /// 获取视频信息
        /// </summary>
        /// <returns></returns>
        public DataTable getspsb()
        {
            return baseDal.getspsb();
        }
        public DataTable getZTWXinfo(string jlbh)
        {
            return baseDal.getZTWXinfo(jlbh);
        }
    } 

}
