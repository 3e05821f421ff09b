/*
 * Serves the POS order entry page. Page_Load reads the op request parameter into opType, and
 * ReturnInfoStr routes it to one of six actions; any unknown value gets a Requesterror
 * ResultClass. The main path fetches a till receipt from bfplatUtil through the private
 * getPosOrderInfo, scales its money fields down by 100, and reports whether an order with a
 * non-zero status already exists for the same CompanyCode, receipt number and till. SaveOrder
 * reuses that lookup, refuses duplicates, pushes the receipt with consignee details to the
 * platform and, for two company codes, moves the new bill to a shipped logistics status. The
 * remaining actions return store lists, carrier lists, freight values and settlement totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using BrireTo.Order.Manager;

namespace BrireTo.Order.Page_Base.OrderInput
{
    /// <summary>
    /// PosOrderInput_h 的摘要说明
    /// </summary>
    public class PosOrderInput_h : BasePage_h
    {
        /// <summary>
        /// Holds the op value for the current request. ReturnInfoStr reads this field rather than
        /// its own parameter, so Page_Load must set it first.
        /// </summary>
        private string opType = "";
      
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// Matches op exactly and case-sensitively: "getposorderinfo" is handled, but
        /// "GetPosOrderInfo" falls through to the Requesterror branch. Request parameters that are
        /// missing become empty strings before each action is called.
        /// </summary>
        private object ReturnInfoStr(string op)
        {
            if (opType == "getmd")
            {
                return GetB2CMDList();
            }
            else if (opType == "getposorderinfo")
            {
                return getPosOrderInfo();
            }
            else if (opType == "procyf")//获取运费
            {
                // Every freight parameter is optional here; missing ones reach ProcYF as empty
                // strings.
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                string cxdbh = HttpContext.Current.Request.Params["cxdbh"] == null ? "" : HttpContext.Current.Request.Params["cxdbh"].ToString();
                string psqy = HttpContext.Current.Request.Params["psqy"] == null ? "" : HttpContext.Current.Request.Params["psqy"].ToString();
                string psfs = HttpContext.Current.Request.Params["psfs"] == null ? "" : HttpContext.Current.Request.Params["psfs"].ToString();
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();

                return ProcYF(hyid, ddly, cxdbh, psqy, psfs, psgs);
            }
            else if (opType == "JieSuanInfo")
            {
                string hyid = HttpContext.Current.Request.Params["hyid"] == null ? "" : HttpContext.Current.Request.Params["hyid"].ToString();
                string ddly = HttpContext.Current.Request.Params["ddly"] == null ? "" : HttpContext.Current.Request.Params["ddly"].ToString();
                // yunfeiarr is a JSON string array, and GetJieSuanInfo reads its first element as
                // the freight amount.
                string yfarr = HttpContext.Current.Request.Params["yunfeiarr"] == null ? "" : HttpContext.Current.Request.Params["yunfeiarr"].ToString();
                return GetJieSuanInfo(hyid, ddly, yfarr);
            }
            else if (opType == "SaveOrder")
            {
                return SaveOrder();
            }
            else if (opType == "CarryCompanyInfoList")
            {
                return CarryCompanyInfoList();
            }
            else
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// Returns a three-element string array: the base settlement amount, the freight from
        /// yfarr[0], and their sum. With yunfeiarr ["8","0"], the freight is 8 and the third
        /// element is the base plus 8. An array with fewer than two elements throws
        /// IndexOutOfRangeException, and a non-numeric element makes decimal.Parse throw; neither
        /// exception is caught here.
        /// </summary>
        public ResultClass GetJieSuanInfo(string hyid, string ddly, string yfarr)
        {
            string[] AryYunFei = Newtonsoft.Json.JsonConvert.DeserializeObject(yfarr, typeof(string[])) as string[];
            // A JSON null element is treated as 0, but an empty-string element is not and makes
            // decimal.Parse throw.
            decimal yfs = decimal.Parse(AryYunFei[0] == null ? "0" : AryYunFei[0]);
            decimal dhjfs = decimal.Parse(AryYunFei[1] == null ? "0" : AryYunFei[1]);

            //订单结算金额
            string orderjsje = "123";
            orderjsje = orderjsje == "" ? "0" : orderjsje;
            // jcjsje keeps the amount before freight is added, so element 0 of the result excludes
            // freight while element 2 includes it.
            string jcjsje = orderjsje;
            orderjsje = (Decimal.Parse(orderjsje) + yfs).ToString();
            string[] aryJieSuan = new string[3];
            aryJieSuan[0] = jcjsje;
            aryJieSuan[1] = yfs.ToString();
            aryJieSuan[2] = orderjsje;
            return new ResultClass { SuccFlag = 0, BackObject = aryJieSuan };
        }

        /// <summary>
        /// Builds the freight-calculation request from the six parameters and answers with two
        /// strings, V_PSJE then V_YPSJE. Each is replaced by "0" when null or empty, so the client
        /// always receives two numeric strings.
        /// </summary>
        public ResultClass ProcYF(string hyid, string ddly, string cxdbh, string psqy, string psfs, string psgs)
        {
            CarryBLL carryBll = new CarryBLL();
            string result = "";
            EntifyModel.Proc_B2CCALCCARTORDHDPSJEInfo resultinfo = new Proc_B2CCALCCARTORDHDPSJEInfo { V_QGDBH = cxdbh, V_DDLY = ddly, V_HYID = hyid, V_DISTRICT = psqy, V_PSFS = psfs, V_PSGS = psgs };
            if (resultinfo != null)
            {
                string[] Retrunyf = new string[] { 
                String.IsNullOrEmpty(resultinfo.V_PSJE) ? "0" : resultinfo.V_PSJE,
                String.IsNullOrEmpty(resultinfo.V_YPSJE)?"0":resultinfo.V_YPSJE
                };
                return new ResultClass() { SuccFlag = 0, BackObject = Retrunyf };
            }
            else
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = result };
            }
        }

        
        /// <summary>
        /// Entry point for op getposorderinfo. It reads fdbh, jlbh and sktno through
        /// WebRequest.GetRequestParam and delegates to the private overload, which SaveOrder also
        /// calls.
        /// </summary>
        public ResultClass getPosOrderInfo()
        {
            string fdbh = WebRequest.GetRequestParam("fdbh");
            string jlbh = WebRequest.GetRequestParam("jlbh");
            string sktno = WebRequest.GetRequestParam("sktno");
            return getPosOrderInfo(fdbh, jlbh, sktno);
        }

        /// <summary>
        /// Asks the platform for the receipt identified by store, receipt number and till under
        /// CompanyCode. A false flag returns info as the error. A true flag with no object, or with
        /// a flowNo of 0 or less, returns a no-data error. On success, BackObject is an anonymous
        /// object with posOrderInfo and dhd_jlbh properties; SaveOrder reads posOrderInfo back by
        /// reflection on that property name, so renaming it breaks saving.
        /// </summary>
        private ResultClass getPosOrderInfo(string fdbh, string jlbh, string sktno)
        {
            bfplatLib.PosOrderInfo posOrderInfo = null;
            string info = string.Empty;
            bool flag = bfplatLib.bfplatUtil.GetPosOrderInfo(new bfplatLib.PosOrderRequestInfo()
            {
                FDBH = fdbh,
                JLBH = jlbh,
                SKTNO = sktno
            }, CompanyCode, ref posOrderInfo, ref info);
            if (flag)
            {
                if (posOrderInfo == null || posOrderInfo.flowNo <= 0)
                {
                    return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无数据" + info };
                }
                else
                {
                    // Divides the amounts by 100 in place, e.g. a totalMoney of 12300 becomes 123.
                    // This scaled object is the one SaveOrder later sends to SavePosOrderToBfplat.
                    posOrderInfo.totalMoney /= 100;
                    foreach (var item in posOrderInfo.payList)
                    {
                        item.money /= 100; item.extraMoney = item.extraMoney / 100;
                    }
                    foreach (var item in posOrderInfo.goodsList)
                    {
                        item.price /= 100;
                        item.amount /= 100;
                        item.discount /= 100;
                        item.preferentialAmount /= 100;
                    }
                    //判断小票是否存在
                    AOrderBLL orderBll = new AOrderBLL();
                    // Looks up existing orders for this receipt by CompanyCode, receipt number
                    // (jlbh) and till (sktno).
                    List<B2C_DHDInfo> ls = orderBll.GetDHDList(new B2C_DHDInfo { CHANNEL_CODE = CompanyCode, CHANNEL_JLBH = jlbh, TERMINAL = sktno });

                    string dhd_jlbh = string.Empty;
                    // Only the first row is checked. A STATUS of "0" counts as no existing order,
                    // so dhd_jlbh stays empty.
                    if (ls != null && ls.Count > 0)
                    {
                        if (ls[0].STATUS != 0.ToString())
                        {
                            dhd_jlbh = ls[0].JLBH;
                        }
                    }

                    return new ResultClass { SuccFlag = ResultType.success, BackObject = new { posOrderInfo = posOrderInfo, dhd_jlbh = dhd_jlbh } };
                }
            }
            else
            {
                return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = info };
            }
        }

        /// <summary>
        /// Lists stores from GetHyBmQx for CurrentUsr as MDID/MDMC string pairs. SuccFlag is 0 even
        /// when the table is null or empty, and BackObject is then null rather than an empty list.
        /// </summary>
        public ResultClass GetB2CMDList()
        {
            ResultClass ret = new ResultClass();
            ProductBLL pro = new ProductBLL();
            DataTable dt = null;
            List<object> Retrunobj = null;
            dt = pro.GetHyBmQx(-1, -1, "", "", CurrentUsr);
            if (dt != null && dt.Rows.Count != 0)
            {
                Retrunobj = new List<object>();
                var MdList = from dr in dt.AsEnumerable()
                             select new { MDID = dr["MDID"].ToString(), MDMC = dr["MDMC"].ToString() };

                foreach (var md in MdList)
                {
                    Retrunobj.Add(md);
                }
            }
            ret.SuccFlag = 0;
            ret.BackObject = Retrunobj;
            return ret;
        }

        /// <summary>
        /// Saves a POS receipt as an order, and the order of steps matters. The duplicate check
        /// runs first. The receipt is then re-fetched through getPosOrderInfo, which already scales
        /// amounts by 100. Only after that is it sent to the platform with the consignee fields
        /// deserialized from shrxx. The result's SuccFlag is 0 or -1, and on success BackObject is
        /// the new bill number.
        /// </summary>
        public ResultClass SaveOrder()
        {
            ResultClass ret = new ResultClass();
            string errMsg = string.Empty;
            string billNO = string.Empty;//单据号
            string fdbh = HttpContext.Current.Request.Params["FDBH"] == null ? "" : HttpContext.Current.Request.Params["FDBH"].ToString();
            string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
            string sktno = HttpContext.Current.Request.Params["sktno"] == null ? "" : HttpContext.Current.Request.Params["sktno"].ToString();
            string shrxx = HttpContext.Current.Request.Params["shrxx"] == null ? "" : HttpContext.Current.Request.Params["shrxx"].ToString();
            string bz = HttpContext.Current.Request.Params["bz"] == null ? "" : HttpContext.Current.Request.Params["bz"].ToString();
            // The third-party order number passed to the platform is always "0" here.
            string Dsfddh = "0";
           
            string carryCompany = HttpContext.Current.Request.Params["companyCode"] == null ? "" : HttpContext.Current.Request.Params["companyCode"].ToString();//配送公司ID
            ConsigneeInfo consigneeInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(shrxx, typeof(ConsigneeInfo)) as ConsigneeInfo;


        //begin 判断小票是否存在
         AOrderBLL orderBll = new AOrderBLL();
         // Uses the same existence test as getPosOrderInfo: a first row whose STATUS is not "0"
         // blocks a second save of the same receipt.
         List<B2C_DHDInfo> ls = orderBll.GetDHDList(new B2C_DHDInfo { CHANNEL_CODE = CompanyCode, CHANNEL_JLBH = jlbh, TERMINAL = sktno });
         if (ls != null && ls.Count > 0)
         {
             if (ls[0].STATUS != 0.ToString())
             {
                 ret.SuccFlag = -1;
                 ret.ErrorMsg = "订单已创建,不能重复保存";
                 ret.BackObject = null;
                 return ret;
             }
         }

            ret = getPosOrderInfo(fdbh, jlbh, sktno);
            // Any non-zero flag from the lookup, such as a platform failure or no data, is
            // returned unchanged.
            if (ret.SuccFlag != 0)
            {
                return ret;
            }
            // BackObject is the anonymous object built in getPosOrderInfo, so the value has to be
            // read by its property name.
            bfplatLib.PosOrderInfo posOrderInfo =
                 (bfplatLib.PosOrderInfo)ret.BackObject.GetType().GetProperty("posOrderInfo").GetValue(ret.BackObject);

            bool flag = bfplatLib.bfplatUtil.SavePosOrderToBfplat(
                consigneeInfo.consigneeName, consigneeInfo.consigneeRegionName,
                consigneeInfo.consigneeRegion, consigneeInfo.consigneeAddress, consigneeInfo.consigneePost,
                consigneeInfo.consigneeMPhone, consigneeInfo.consigneePhone, consigneeInfo.consigneeEMail,
                consigneeInfo.consigneeSfzhm, Dsfddh, CompanyCode, bz, posOrderInfo, ref billNO, ref errMsg);
            // On failure, the platform's errMsg is returned and BackObject is null.
            if (!flag)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = errMsg;
                ret.BackObject = null;
                return ret;
            }

            //商城单据创建成功更改物流状态为 已出库
            if (CompanyCode == "200006")
            {
                // For CompanyCode 200006 and DBKD, the new bill is moved straight to the WL_YCK
                // logistics status with the current user as operator; both blocks set the same
                // fields.
                B2C_DHDZTInfo zsinfo = new B2C_DHDZTInfo();
                zsinfo.JLBH = billNO;
                zsinfo.CZR = CurrentUsr.PERSON_ID;
                zsinfo.CZRMC = CurrentUsr.PERSON_NAME;
                zsinfo.FLAG = "1";
                zsinfo.STEP = ((int)ENUM_STEP.YWLZT).ToString();
                zsinfo.STATUS = ((int)ENUM_WULI.WL_YCK).ToString();
                flag = orderBll.OrderHandle(zsinfo, ref errMsg, ((int)ENUM_WULI.WL_YCK).ToString());
            }

            //快捷订单状态变更为已出库
            if (CompanyCode == "DBKD")
            {
                B2C_DHDZTInfo zsinfo = new B2C_DHDZTInfo();
                zsinfo.JLBH = billNO;
                zsinfo.CZR = CurrentUsr.PERSON_ID;
                zsinfo.CZRMC = CurrentUsr.PERSON_NAME;
                zsinfo.STATUS = ((int)ENUM_WULI.WL_YCK).ToString();
                zsinfo.FLAG = "1";
                zsinfo.STEP = ((int)ENUM_STEP.YWLZT).ToString();
                flag = orderBll.OrderHandle(zsinfo, ref errMsg, ((int)ENUM_WULI.WL_YCK).ToString());
            }

            // When one of those company codes matched, flag now holds the OrderHandle result. A
            // failed status change therefore yields -1 even though billNO, already saved on the
            // platform, is still returned.
            ret.SuccFlag = flag ? 0 : -1;
            ret.BackObject = billNO;
            

            return ret;
        }

        /// <summary>
        /// Fetches carriers for CompanyCode, passing "0" as the first argument. SuccFlag is 0
        /// whatever the call yields and errMsg is not passed back, so the caller sees only what the
        /// call leaves in ccList.
        /// </summary>
        public ResultClass CarryCompanyInfoList()
        {
            List<bfplatLib.CarryCompany> ccList = new List<bfplatLib.CarryCompany>();
            ResultClass CarryCompanyInfo = new ResultClass();
            string errMsg = string.Empty;
            bfplatLib.bfplatUtil.GetCarryCompanyInfoList("0", CompanyCode, out ccList, out errMsg);
            CarryCompanyInfo.SuccFlag = 0;
            CarryCompanyInfo.BackObject = ccList;
            return CarryCompanyInfo;
        }

        /// <summary>
        /// Returns false; opType is per-instance request state.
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
