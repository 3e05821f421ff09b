/*
 * Serves one web endpoint for the express-waybill picking workflow and selects an operation from
 * the "op" request parameter. It covers generating waybills, searching, picking, pick review,
 * filling waybill numbers in bulk, saving, freight calculation, saving pickers and pick
 * quantities, shipping, and print records. Page_Load stores the operation in opType, and
 * ReturnInfoStr reads the remaining request parameters and calls one handler, which returns a
 * ResultClass with SuccFlag 0 or -1 and an ErrorMsg. Order_Ph moves orders from CanPh to Ph,
 * Order_Phsh moves them from Ph to PhCheck, and Order_Fh will not ship until quantities are saved
 * (Save_JHSL) and status is "8". Most batch handlers read a JSON DataTable from "param" and stop
 * at the first failing row without undoing earlier rows.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using MyControlsNew;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace BrireTo.Order.Page_Base.OrderKdph
{
    /// <summary>
    /// 快递单打印
    /// </summary>
    public class OrderKdph_h : BasePage_h
    {
        //每页大小
        private const int _pageSize = 10;
        private const int _pageIndex = 0;
        /// <summary>
        /// Holds the "op" value for the current request. Page_Load sets it before ReturnInfoStr
        /// runs, and ReturnInfoStr branches on this field rather than on its own argument.
        /// </summary>
        private string opType = "";

        public override object Page_Load(HttpContext context)
        {
            // A missing "op" parameter becomes an empty string, which matches no branch and
            // produces the Requesterror result.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// Every branch reads its own parameters from HttpContext.Current.Request and turns a
        /// missing one into "". Handlers therefore receive empty strings, never null, and must
        /// treat "" as the absent value.
        /// </summary>
        private object ReturnInfoStr(string op)
        {            
            //生成快递单
            if (opType == "makekdd")
            {
                return Makekdd();
            }
            //初始化打印模版
            else if (opType == "initprint")
            {
                // Any type other than "ph", "phsh" or "phqd", including an empty one, gets the
                // second template set in Init_Print.
                string type = HttpContext.Current.Request.Params["type"] == null ? "" : HttpContext.Current.Request.Params["type"].ToString();
                return Init_Print(type);
            }
            //查询
            else if (opType == "srch")
            {
                // "num" is appended to the batch number as a zero-padded suffix inside PH_Srch, so
                // it only has an effect when the search model carries a PCH.
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string num = HttpContext.Current.Request.Params["num"] == null ? "" : HttpContext.Current.Request.Params["num"].ToString();
                return PH_Srch(param, num);
            }
            //配货
            else if (opType == "ph")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return Order_Ph(param);
            }
            //配货审核
            else if (opType == "phsh")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();
                return Order_Phsh(param, psgs);
            }
            //批量补充快递单
            else if (opType == "ppkdd")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string ksjlbh = HttpContext.Current.Request.Params["ksjlbh"] == null ? "" : HttpContext.Current.Request.Params["ksjlbh"].ToString();
                // The start and end waybill numbers are strings here. Ppkdd parses them as long
                // values and uses them only when the express record has no carrier order yet.
                string ydh_s = HttpContext.Current.Request.Params["ydh_s"] == null ? "" : HttpContext.Current.Request.Params["ydh_s"].ToString();
                string ydh_e = HttpContext.Current.Request.Params["ydh_e"] == null ? "" : HttpContext.Current.Request.Params["ydh_e"].ToString();
                // qd and hz are the text written before and after each generated number, as in qd
                // + number + hz.
                string qd = HttpContext.Current.Request.Params["qd"] == null ? "" : HttpContext.Current.Request.Params["qd"].ToString();
                string hz = HttpContext.Current.Request.Params["hz"] == null ? "" : HttpContext.Current.Request.Params["hz"].ToString();

                return Ppkdd(param, ksjlbh, ydh_s, ydh_e, qd, hz);
            }
            //保存
            else if (opType == "save")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();

                return Order_Save(param, psgs);
            }
            //计算运费
            else if (opType == "calyf")
            {
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();
                // ddzl is the total weight and district the destination. Both go unchanged into
                // the freight procedure in Calyf.
                string ddzl = HttpContext.Current.Request.Params["ddzl"] == null ? "" : HttpContext.Current.Request.Params["ddzl"].ToString();
                string district = HttpContext.Current.Request.Params["district"] == null ? "" : HttpContext.Current.Request.Params["district"].ToString();

                return Calyf(psgs,ddzl,district);
            }
            //保存拣货人
            else if (opType == "savejhr")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string jhrid = HttpContext.Current.Request.Params["jhrid"] == null ? "" : HttpContext.Current.Request.Params["jhrid"].ToString();
                string jhrmc = HttpContext.Current.Request.Params["jhrmc"] == null ? "" : HttpContext.Current.Request.Params["jhrmc"].ToString();

                return Save_JHR(param,jhrid,jhrmc);
            }
            //获取配货订单审核数据
            else if (opType == "ordersh")
            {
                // jlbhs may contain tab characters. GetPhOrderSh and GetPhOrderItem strip them
                // before the string is used as the record-number filter.
                string jlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                string status = HttpContext.Current.Request.Params["status"] == null ? "" : HttpContext.Current.Request.Params["status"].ToString();

                return GetPhOrderSh(jlbhs,status);
            }
            //获取订单详情
            else if (opType == "orderitem")
            {
                string jlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                string status = HttpContext.Current.Request.Params["status"] == null ? "" : HttpContext.Current.Request.Params["status"].ToString();

                return GetPhOrderItem(jlbhs, status);
            }
            //保存实际拣货数量
            else if (opType == "savejhsl")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();

                return Save_JHSL(param);
            }
            //发货
            else if (opType == "fh")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();

                return Order_Fh(param, psgs);
            }
            //打印校验
            else if (opType == "checkprint")
            {
                // djlx selects the document type of the print record, so the same jlbh can have
                // separate print records for different document types.
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string djlx= HttpContext.Current.Request.Params["djlx"] == null ? "" : HttpContext.Current.Request.Params["djlx"].ToString();

                return CheckPrint(jlbh,djlx);
            }

            //打印保存
            else if (opType == "saveprint")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string djlx = HttpContext.Current.Request.Params["djlx"] == null ? "" : HttpContext.Current.Request.Params["djlx"].ToString();
                return SavePrint(jlbh, djlx);
            }
            else
            {
                // Any opType not matched above ends here, including an empty one.
                return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }
        }

        /// <summary>
        /// 生成快递单
        /// </summary>
        /// <returns></returns>
        public ResultClass Makekdd()
        {
            //业务处理
            CarryBLL bll = new CarryBLL();
            // Runs a stored procedure that generates express waybills automatically. Two
            // configuration values (keys "1501" and "1502") set the batch sizes, and both fall
            // back to "10" when the configuration has no row.
            Proc_B2CAUTOMAKEEXPRESSInfo proc = new Proc_B2CAUTOMAKEEXPRESSInfo();
            
            //获取快递单单号参数
            BFCONFIGBLL configbll = new BFCONFIGBLL();
            B2C_BFCONFIGInfo configinfo = new B2C_BFCONFIGInfo();
            string outResult = "";

            // An empty V_KDJLBH is passed as the input waybill number, so the procedure is not
            // limited to one waybill.
            proc.V_KDJLBH = "";
            //每页生成订单单数
            configinfo.JLBH = "1501";
            // Only the first matching configuration row is used, and its CUR_VAL is passed on as
            // text without any numeric check.
            List<B2C_BFCONFIGInfo> clist = configbll.GetConfigList(configinfo);
            string maxnum = "10";
            if (clist != null && clist.Count > 0)
            {
                maxnum = clist[0].CUR_VAL;
            }
            proc.V_MAXNUMBER = maxnum;

            //每次生成快递单页数
            configinfo.JLBH = "1502";
            clist = configbll.GetConfigList(configinfo);
            string limitnum = "10";
            if (clist != null && clist.Count > 0)
            {
                limitnum = clist[0].CUR_VAL;
            }
            proc.V_LIMITNUM = limitnum;

            proc.V_MSG = "";

            proc = bll.Proc_makekdd(proc, ref outResult);
            // A non-empty outResult means the call itself failed, and it is checked before the
            // procedure's own message.
            if(!string.IsNullOrEmpty(outResult))
            {
                return new ResultClass { ErrorMsg = outResult, SuccFlag = -1 };
            }
            // The procedure can report "no message" as the literal text "null", so that value
            // counts as success just like an empty string.
            if(!string.IsNullOrEmpty(proc.V_MSG) && proc.V_MSG!="null")
            {
                 return new ResultClass { SuccFlag = -1,ErrorMsg=proc.V_MSG };
            }

            return new ResultClass { SuccFlag = 0 };
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="param"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public ResultClass PH_Srch(string param, string num)
        {
            // Searches picking orders. Any exception, including a JSON parse failure of "param",
            // is turned into SuccFlag -1 with the exception message.
            try
            {
                OrderSrchInfo model = JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
                // Hyphens are removed from the batch number and num is left-padded to five digits
                // and appended. For example, PCH "AB-12" with num "7" becomes "AB12" + "00007" =
                // "AB1200007". A num longer than five characters is appended unchanged.
                if(!string.IsNullOrEmpty(model.PCH))
                {
                    model.PCH = model.PCH.Replace("-","");
                    string numstr = num.PadLeft(5, '0');
                    model.PCH += numstr;
                }
                AOrderBLL bll = new AOrderBLL();
                // The total count comes from a separate query, so it is not limited to the rows in
                // dt.
                int count = bll.GetOrderKDPHCount(model, CurrentUsr);
                DataTable dt = bll.GetOrderKDPHList(model, CurrentUsr);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Rows whose DDJLBH lists more than five comma-separated order numbers are
                        // rewrapped into lines of five for display. Rows with five or fewer are
                        // left as they are.
                        if (dt.Rows[i]["DDJLBH"].ToString().Split(',').Length > 5)
                        {
                            string ddjlbh = dt.Rows[i]["DDJLBH"].ToString();
                            dt.Rows[i]["DDJLBH"] = "";
                            string[] ddjlbhs = ddjlbh.Split(',');
                            string tmp = "";
                            int count_tmp = 0;
                            foreach (string tmp_ddjlbh in ddjlbhs)
                            {
                                // A line is flushed only when a sixth entry arrives. With entries
                                // a..g this gives "a,b,c,d,e,\nf,g," before the trim below. Each
                                // flushed line keeps its trailing comma before the newline.
                                if (count_tmp == 5)
                                {
                                    dt.Rows[i]["DDJLBH"] += tmp + "\n";
                                    count_tmp = 0;
                                    tmp = "";
                                }

                                tmp += tmp_ddjlbh + ",";
                                count_tmp++;
                            }
                            dt.Rows[i]["DDJLBH"] += tmp; 

                            // Only the final trailing comma is dropped, giving "a,b,c,d,e,\nf,g".
                            // Order_Ph, Order_Phsh and Order_Fh remove "\n" from DDJLBH, which
                            // turns this back into the plain list "a,b,c,d,e,f,g".
                            dt.Rows[i]["DDJLBH"]=dt.Rows[i]["DDJLBH"].ToString().Substring(0,dt.Rows[i]["DDJLBH"].ToString().Length-1) ;
                        }
                    }
                }

                return (new ResultClass
                {
                    BackObject = new
                    {
                        count = count,
                        data = dt
                    },
                    SuccFlag = 0
                });
            }
            catch (Exception e)
            {
                return new ResultClass { ErrorMsg = e.Message, SuccFlag = -1 };
            }
        }


        /// <summary>
        /// 打印模板初始化
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public ResultClass Init_Print(string type)
        {
            // Picks the template document types by screen. The "ph", "phsh" and "phqd" screens
            // share "1,2", and every other value uses "3,4,5".
            if (type == "ph")
            {
                return InitPrint("1,2");
            }
            else if(type == "phsh")
            {
                return InitPrint("1,2");
            }
            else if (type == "phqd")
            {
                return InitPrint("1,2");
            }
            else
            {
                return InitPrint("3,4,5");
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="djtype"></param>
        /// <returns></returns>
        public ResultClass InitPrint(string djtype)
        {
            // The comma-separated djtype string goes unchanged to Get_print, and its result is
            // returned as BackObject.
            AOrderBLL bll = new AOrderBLL();
            return new ResultClass { SuccFlag = 0, BackObject = bll.Get_print(djtype) };
        }

        /// <summary>
        /// 配货
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultClass Order_Ph(string param)
        {
            // Each row of param stands for one express record: JLBH is the express number and
            // DDJLBH the comma-separated orders inside it. An empty table returns "未选择订单".
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string kdjlbh = "";
            string jlbh = "";
            string outResult = "";

            AOrderBLL bll = new AOrderBLL();
            List<B2C_DHDInfo> list = new List<B2C_DHDInfo>();
            B2C_DHDInfo info = new B2C_DHDInfo();

            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Newlines and tabs added by PH_Srch's display wrapping are removed, so that
                    // splitting on commas gives bare order numbers.
                    kdjlbh = dt.Rows[i]["DDJLBH"].ToString().Trim().Replace("\n", "").Replace("\t", "");
                    jlbh = dt.Rows[i]["JLBH"].ToString();

                    #region 判断是否可配货
                    // Every order of the waybill must be in CanPh status before anything is
                    // written for that row. The first one that is not returns an error, but rows
                    // already processed in earlier iterations keep their changes.
                    for (int n = 0; n < kdjlbh.Split(',').Length; n++)
                    {
                        info.JLBH = kdjlbh.Split(',')[n];
                        // The same info object is reused for each lookup, with only JLBH set. Only
                        // the first returned record is examined.
                        list = bll.GetDHDList(info);

                        if (list[0].STATUS != ((int)OrderStatus.CanPh).ToString())
                        {
                            return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单配货失败，" + kdjlbh + "订单状态不可配货" };
                        }
                    }
                    #endregion

                    #region 订单快递单配货
                    // Marks the express record as picked, using the current user, or 0 and "" when
                    // no user is logged in. A result of zero or less aborts the batch.
                    if (bll.Set_KddPeiHuo_EXPRESS(jlbh, CurrentUsr == null ? 0 : int.Parse(CurrentUsr.PERSON_ID), CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME) <= 0)
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此订单配货失败，更新B2C_EXPRESS失败" };
                    }
                    #endregion

                    //订单配货
                    B2C_DHDZTInfo ztinfo = new B2C_DHDZTInfo();
                    // Moves each order of the waybill to Ph status with FLAG "1" and STEP "4". A
                    // failure after some orders were updated leaves those orders changed.
                    for (int n = 0; n < kdjlbh.Split(',').Length; n++)
                    {
                        ztinfo.JLBH = kdjlbh.Split(',')[n];
                        ztinfo.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                        ztinfo.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                        ztinfo.STATUS = ((int)OrderStatus.Ph).ToString();
                        ztinfo.FLAG = "1";
                        ztinfo.STEP = "4";

                        if (bll.OrderHandle(ztinfo, ref outResult, ((int)OrderStatus.Ph).ToString()) == false)
                        {
                            return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单配货失败，" + kdjlbh + "订单状态更新失败" };
                        }
                    }
                    Log.Info("配货成功", new object[] { kdjlbh});
                }

                return new ResultClass { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "未选择订单" };
            }
        }


        /// <summary>
        /// 配货审核
        /// </summary>
        /// <returns></returns>
        public ResultClass Order_Phsh(string param,string psgs)
        {
            // Pick review for each waybill row. Each order must be in Ph status. The method then
            // runs the pick procedure, chooses a carrier, may create a carrier order, saves the
            // carrier and weight, sets PhCheck status, and for one delivery mode sends an SMS.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string kdjlbh = "";
            string jlbh = "";
            string jeszl = "";
            string outResult = "";

            AOrderBLL bll = new AOrderBLL();
            List<B2C_DHDInfo> list = new List<B2C_DHDInfo>();
            B2C_DHDInfo info = new B2C_DHDInfo();

            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    kdjlbh = dt.Rows[i]["DDJLBH"].ToString().Trim().Replace("\n", "").Replace("\t", "");
                    jlbh = dt.Rows[i]["JLBH"].ToString();
                    // DDSJZL, the row's actual weight, is saved against the express record of
                    // every order in the row.
                    jeszl = dt.Rows[i]["DDSJZL"].ToString();

                    #region 判断是否可配货审核
                    for (int n = 0; n < kdjlbh.Split(',').Length; n++)
                    {
                        list = bll.GetDHDList(new B2C_DHDInfo { JLBH = kdjlbh.Split(',')[n] });

                        // info is replaced by the stored order record, so later steps use its
                        // KDJLBH, PSGS, PSFS, ZTDD and phone rather than row values.
                        info = list[0];
                        
                        if (info.STATUS != ((int)OrderStatus.Ph).ToString())
                        {
                            return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单配货审核失败，" + kdjlbh + "订单状态不可配货审核" };
                        }

                        #region  快递单拆单判断
                        Proc_B2CPROCDHDPHInfo model = new Proc_B2CPROCDHDPHInfo();
                        model.V_JLBH = info.JLBH;
                        model.V_YHMSG = "";
                        model.V_ERRORMSG = "";
                        // The outcome of the pick procedure is read only from outResult. Any
                        // non-empty text aborts the review for this waybill.
                        bll.Proc_Dhdph(model, ref outResult);
                        if (outResult != "")
                        {
                            return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单配货审核失败，" + kdjlbh + "订单配货过程错误："+outResult };
                        }
                        #endregion
                        
                        #region 快递公司判断是否配货完成
                        // Carrier choice: a non-empty psgs request parameter always wins.
                        // Otherwise PSGSSJ is used when set, falling back to PSGS. When both are
                        // set, PSGSSJ overrides PSGS.
                        string tmppsgs = "";
                        if (string.IsNullOrEmpty(psgs))
                        {
                            if (!string.IsNullOrEmpty(info.PSGS))
                            {
                                tmppsgs = info.PSGS;
                            }

                            if (!string.IsNullOrEmpty(info.PSGSSJ))
                            {
                                tmppsgs = info.PSGSSJ;
                            }
                        }
                        else
                        {
                            tmppsgs = psgs;
                        }
                        #endregion
                          
                        #region 快递公司接口调用
                        /*订单配货审核*/
                        CarryBLL carbll = new CarryBLL();
                        /*保存订单总重量*/
                        carbll.SaveCarrayDDZL(info.KDJLBH, jeszl, ref outResult);
                        //快递公司判断
                        if (tmppsgs == "11073"||tmppsgs=="200006" || tmppsgs== "506")
                        {
                            //调用是否已经下单判断
                            if (!carbll.IsExpressSP(info.KDJLBH, tmppsgs))/*是否已经下单过*/
                            {
                                /*调用下单接口*/
                                carbll.CreateOrder(info.KDJLBH,info.JLBH, tmppsgs, CompanyCode,ref outResult);
                                // For the three listed carrier codes, a carrier order is created
                                // only if IsExpressSP reports none yet. A creation error aborts
                                // the batch.
                                if (!string.IsNullOrEmpty(outResult))
                                {
                                    return new ResultClass { SuccFlag = -1, ErrorMsg = "快递单" + info.KDJLBH + outResult + "\r\n" };
                                }
                            }
                        }
                        /*保存快递公司*/
                        carbll.SaveCarrayCompanyInfo(info.KDJLBH, tmppsgs, jeszl, ref outResult);                        
                        #endregion

                        #region 快递单配货审核
                        // Review completion is recorded as PhCheck status with STEP "8". Order_Fh
                        // later requires the order's STATUS to be "8" before shipping.
                        B2C_DHDZTInfo ztinfo = new B2C_DHDZTInfo();
                        ztinfo.JLBH = info.JLBH;
                        ztinfo.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                        ztinfo.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                        ztinfo.STATUS = ((int)OrderStatus.PhCheck).ToString();
                        ztinfo.FLAG = "1";
                        ztinfo.STEP = "8";

                        if (bll.OrderHandle(ztinfo, ref outResult, ((int)OrderStatus.PhCheck).ToString()) == false)
                        {
                            return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单配货审核失败，" + kdjlbh + "订单状态更新失败" };
                        }

                        //发送短信
                        if (info.PSFS == "1" && info.ZTDD != "")
                        {
                            // SMS failures are only logged, so the status change above stays in
                            // place and the batch goes on.
                            try
                            {
                                NoteBLL notebll = new NoteBLL();
                                string moblie = info.SHRMPHONE;
                                string days = "1";
                                string dz = "";
                                string qhm = "";
                                BFCONFIGBLL configbll = new BFCONFIGBLL();
                                DataTable cdt = configbll.GetConfig("1602");
                                // The pickup deadline defaults to 1 day and can be replaced by the
                                // first row of configuration "1602".
                                if (ztinfo != null && cdt.Rows.Count > 0)
                                {
                                    days = cdt.Rows[0]["CUR_VAL"].ToString();
                                }
                                CarryBLL carrybll = new CarryBLL();
                                List<B2C_ZTDDDEFInfo> zlist = carrybll.GetZtddList(new B2C_ZTDDDEFInfo { ID = info.ZTDD });
                                if (zlist != null && zlist.Count > 0)
                                {
                                    dz = zlist[0].ADDRESS;
                                }

                                qhm = bll.GetOrderYZM(info.JLBH);

                                // The message carries the order number, the deadline date as
                                // yyyy-MM-dd (today plus days, so "3" means three days from now),
                                // the code from GetOrderYZM, and the pickup address. An empty
                                // string is used when no address record is found.
                                notebll.send(moblie, info.JLBH, (int)SendType.OrderReady, new string[] { info.JLBH, DateTime.Now.AddDays(int.Parse(days)).ToString("yyyy-MM-dd"), qhm, dz });
                            }
                            catch (Exception e)
                            {
                                Log.Error("配货审核发短信",new object[]{info.JLBH,e});
                            }
                        }
                        #endregion
                    }
                    #endregion
                }

                return new ResultClass { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = "未选择订单" };
            }
        }

        /// <summary>
        /// 批量更新快递单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultClass Ppkdd(string param,string ksjlbh,string ydh_s,string ydh_e,string qd,string hz)
        {
            // Fills waybill numbers (PSDJH) into the submitted rows and returns the table without
            // saving it. If the express record ksjlbh already has a carrier order, the table is
            // refreshed from the carrier instead.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            CarryBLL bll = new CarryBLL();
            string outResult = "";
            if (bll.HasKDOrder(ksjlbh))
            {
                dt = bll.Refresh_ph_dt(ksjlbh, dt, ref outResult);
                if (!string.IsNullOrEmpty(outResult))
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = outResult };
                }
            }
            else
            {
                // Both range ends are needed for the sequential fill, and an empty one returns an
                // error before any parsing.
                if (ydh_s == "" || ydh_e == "")
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "请输入起止运单号" };
                }

                // The start is parsed as a long, so leading zeros are lost: "00123" yields "123".
                long ydh = long.Parse(ydh_s);

                // The end number is exclusive, and rows beyond the range are left unchanged. With
                // ydh_s "1000", ydh_e "1003", qd "X", hz "Y" and five rows, rows 0–2 get "X1000Y",
                // "X1001Y" and "X1002Y", and rows 3–4 keep their values.
                for (int i = 0; (i < dt.Rows.Count)&&(ydh<long.Parse(ydh_e)); ydh++, i++)
                {
                    dt.Rows[i]["PSDJH"]=qd+ydh.ToString()+hz;
                }
            }

            return (new ResultClass {
                SuccFlag=0,
                BackObject=dt
            });
        }

        /// <summary>
        /// 配货单保存
        /// </summary>
        /// <param name="param"></param>
        /// <param name="psgs"></param>
        /// <returns></returns>
        public ResultClass Order_Save(string param,string psgs)
        {
            // Saves waybill data for each row: the order-side and express-side waybill records, an
            // optional carrier order, and the sender details. A save returning zero or less stops
            // the loop, but carrier-order errors are collected and reported after all rows.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string jlbh = "";
            string pch = "";
            string ddzl = "";
            string psje = "";
            string psdjh = "";
            string psrmc = "";
            string psrdh = "";
            AOrderBLL bll = new AOrderBLL();
            string msg = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                jlbh = dt.Rows[i]["JLBH"].ToString();
                pch = dt.Rows[i]["PCH"].ToString();
                ddzl = dt.Rows[i]["DDSJZL"].ToString();
                psje = dt.Rows[i]["PSJESJ"].ToString();
                psdjh = dt.Rows[i]["PSDJH"].ToString();
                psrmc = dt.Rows[i]["PSRMC"].ToString();
                psrdh = dt.Rows[i]["PSRDH"].ToString();
                // The same psgs carrier applies to every row of the batch.
                if (bll.Save_Kdd_Dhd(psgs, psdjh, jlbh) <= 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "快递单" + jlbh + "保存失败" };
                }

                if (bll.Save_Kdd_Express(psgs, psdjh, psje, ddzl, jlbh, pch) <= 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "快递单" + jlbh + "保存失败" };
                }

                //快递单下单
                if (psgs == "11073"||psgs=="200006")
                {
                    CarryBLL cabll = new CarryBLL();
                    if (!cabll.IsExpressSP(jlbh, psgs))
                    {
                        string outResult = "";
                        cabll.CreateOrder(jlbh, dt.Rows[i]["DDJLBH"].ToString(), psgs,CompanyCode, ref outResult);
                        if (!string.IsNullOrEmpty(outResult))
                        {
                            // Errors are appended with a line break, so several failing rows
                            // produce one multi-line message and SuccFlag -1 even though the other
                            // rows were saved.
                            msg = msg+"快递单" + jlbh + outResult + "\r\n";
                        }
                    }
                }

                bll.SaveB2cexpressFhr(jlbh, psrmc, psrdh);
            }

            if (!string.IsNullOrEmpty(msg))
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = msg };
            }

            return new ResultClass { SuccFlag = 0 };
        }

        /// <summary>
        /// 计算运费
        /// </summary>
        /// <param name="psgs"></param>
        /// <param name="ddzl"></param>
        /// <returns></returns>
        public ResultClass Calyf(string psgs,string ddzl,string district)
        {
            // Computes freight with a stored procedure from carrier, total weight and district.
            // The amount comes back in V_PSJE as text and is returned as BackObject.
            CarryBLL bll = new CarryBLL();
            string outResult = "";
            Proc_B2CCALCPSJESJInfo info = new Proc_B2CCALCPSJESJInfo();
            info.V_DISTRICT = district;
            info.V_PSGS = psgs;
            info.V_SUMZL = ddzl;
            info.V_YHMSG = "";
            info.V_ERRORMSG = "";
            info.V_PSJE = "";

            info=bll.Proc_Calsjyf(info, ref outResult);
            // Only outResult is checked. V_YHMSG and V_ERRORMSG from the procedure are not looked
            // at.
            if(!string.IsNullOrEmpty(outResult))
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = outResult};
            }

            return new ResultClass { SuccFlag = 0, BackObject = info.V_PSJE };
        }

        /// <summary>
        /// 保存拣货人
        /// </summary>
        /// <param name="param"></param>
        /// <param name="jhrid"></param>
        /// <param name="jhrmc"></param>
        /// <returns></returns>
        public ResultClass Save_JHR(string param, string jhrid, string jhrmc)
        {
            // Assigns the same picker id and name to the JLBH of every submitted row. The first
            // failure returns an error, and rows already saved stay saved.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            AOrderBLL bll = new AOrderBLL();
            
            string jlbh = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                jlbh = dt.Rows[i]["JLBH"].ToString();
                if (!bll.Save_jhr(jlbh, jhrid, jhrmc))
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "订单保存拣货人失败" };
                }
            }

            return new ResultClass { SuccFlag = 0 };
        }

        /// <summary>
        /// 获取配货订单审核数据
        /// </summary>
        /// <param name="jlbhs"></param>
        /// <returns></returns>
        public ResultClass GetPhOrderSh(string jlbhs,string status)
        {
            // Tabs are removed and the whole string, which may list several numbers, is passed as
            // the JLBH filter along with status. The result table is returned as is.
            jlbhs = jlbhs.Replace("\t","");
            B2C_DHDInfo info = new B2C_DHDInfo();
            info.JLBH = jlbhs;
            info.STATUS = status;

            AOrderBLL bll = new AOrderBLL();
            DataTable dt = new DataTable();
            dt = bll.kdph_Getdhdsh(info);
            return new ResultClass { SuccFlag = 0, BackObject = dt };
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="jlbhs"></param>
        /// <returns></returns>
        public ResultClass GetPhOrderItem(string jlbhs, string status)
        {
            // Uses the same tab stripping and filter as GetPhOrderSh, but returns the order item
            // rows instead of the review rows.
            jlbhs = jlbhs.Replace("\t", "");
            B2C_DHDInfo info = new B2C_DHDInfo();
            info.JLBH = jlbhs;
            info.STATUS = status;

            AOrderBLL bll = new AOrderBLL();
            DataTable dt = new DataTable();
            dt = bll.kdph_Getdhditem(info);
            return new ResultClass { SuccFlag = 0, BackObject = dt };
        }

        /// <summary>
        /// 保存实际拣货数量
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultClass Save_JHSL(string param)
        {
            // Saves actual pick quantities for each item row, then updates the shortage flag of
            // the affected orders. Order_Fh refuses to ship while that flag is empty.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            AOrderBLL bll = new AOrderBLL();
            string tmp = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The checks parse SJJHSL and SPSL as integers, and an empty THSL counts as 0.
                int sjjhsl = int.Parse(dt.Rows[i]["SJJHSL"].ToString());
                // Picked quantity may not exceed ordered minus returned. With SPSL 10 and THSL 3,
                // up to 7 is accepted and 8 is rejected. Rows before the rejected one are already
                // updated.
                if ((int.Parse(dt.Rows[i]["SPSL"].ToString())-(int.Parse(string.IsNullOrEmpty(dt.Rows[i]["THSL"].ToString())?"0": dt.Rows[i]["THSL"].ToString()))) < sjjhsl)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "拣货数量大于商品数量" };
                }

                B2C_DHDITEMInfo info = new B2C_DHDITEMInfo();
                info.JLBH = dt.Rows[i]["JLBH"].ToString();
                info.INX = dt.Rows[i]["INX"].ToString();
                info.SUBINX = dt.Rows[i]["SUBINX"].ToString();
                info.SJJHSL = sjjhsl.ToString();

                bll.UpdateB2C_DHDITEM(info);

                // One JLBH is added for each item row, so an order with several items appears
                // several times, as in "A,A,B". The trailing comma is cut off below.
                tmp += dt.Rows[i]["JLBH"].ToString() + ',';
            }
            tmp=tmp.Substring(0,tmp.Length-1);

            bll.UpdateDhdQhbj(tmp);

            return new ResultClass { SuccFlag = 0 };
        }


        /// <summary>
        /// 发货
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultClass Order_Fh(string param,string psgs)
        {
            // Ships each waybill row. It first checks every order in DDJLBH, then requires a
            // waybill number and isOrderCanFaHuo. It then saves the waybill records, sets each
            // order to SentGoods, updates the express record and sender, and finally runs the
            // shipping procedure for each order. The first failure returns, and earlier rows and
            // steps are not undone.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string kdjlbh = "";
            string jlbh = "";
            string pch = "";
            string ddzl = "";
            string psje = "";
            string psdjh = "";
            string psrmc = "";
            string psrdh = "";
            string[] jlbhs=null;
            string outResult = "";

            AOrderBLL bll = new AOrderBLL();
            B2C_DHDInfo dhdinfo = new B2C_DHDInfo();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                kdjlbh = dt.Rows[i]["DDJLBH"].ToString().Replace("\n", "").Replace("\t", "");
                jlbhs=kdjlbh.Split(',');

                #region 判断订单缺货和配货审核
                foreach (string tmp_jlbh in jlbhs)
                {
                    dhdinfo = new B2C_DHDInfo();
                    dhdinfo.JLBH = tmp_jlbh;
                    // Only the first matching order record is checked.
                    dhdinfo = bll.SelectB2C_DHD(dhdinfo)[0];

                    // An empty QHBJ means Save_JHSL has not run for this order, and "1" marks a
                    // shortage. Either one blocks shipping for the whole batch.
                    if (dhdinfo.QHBJ == "")
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = tmp_jlbh + " 请先保存拣货数量，发货失败" };
                    }

                    if (dhdinfo.QHBJ == "1")
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = tmp_jlbh + " 缺货，发货失败" };
                    }

                    // "8" is the status written by the review step in Order_Phsh, so unreviewed
                    // orders cannot be shipped.
                    if (dhdinfo.STATUS != "8")
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = tmp_jlbh + " 没有配货审核，发货失败" };
                    }
                }
                #endregion

                pch = dt.Rows[i]["PCH"].ToString();
                ddzl = dt.Rows[i]["DDSJZL"].ToString();
                psje = dt.Rows[i]["PSJESJ"].ToString();
                psdjh = dt.Rows[i]["PSDJH"].ToString();
                psrmc = dt.Rows[i]["PSRMC"].ToString();
                psrdh = dt.Rows[i]["PSRDH"].ToString();

                //运单号修改为必填
                if (psdjh == "")
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "发货失败，请先填写运单号" };
                }

                jlbh = dt.Rows[i]["JLBH"].ToString();

                #region 判断订单是否可发货

                // A non-empty string from isOrderCanFaHuo is the reason shipping is refused, and
                // it is returned as the error message.
                string tmp=bll.isOrderCanFaHuo(jlbh);

                if(tmp!="")
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = tmp };
                }
                #endregion

                // Only the carrier code before the first '$' is used. "abc$xyz" gives "abc", and a
                // value with no '$' is used whole.
                if (bll.Save_Kdd_Dhd(psgs.Split('$')[0], psdjh, jlbh) <= 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "发货失败：快递单" + jlbh + "保存失败" };
                }

                if (bll.Save_Kdd_Express(psgs.Split('$')[0], psdjh, psje, ddzl, jlbh, pch) <= 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "发货失败：快递单" + jlbh + "保存失败" };
                }

                #region 快递单拆分和处理
                //订单发货
                foreach (string tmp_jlbh in jlbhs)
                {
                    // Each order of the waybill is set to SentGoods with FLAG "1" and STEP "3". If
                    // a later order fails, the earlier ones stay updated.
                    B2C_DHDZTInfo ztinfo = new B2C_DHDZTInfo();
                    ztinfo.JLBH = tmp_jlbh;
                    ztinfo.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                    ztinfo.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                    ztinfo.STATUS = ((int)OrderStatus.SentGoods).ToString();
                    ztinfo.FLAG = "1";
                    ztinfo.STEP = "3";

                    if (bll.OrderHandle(ztinfo, ref outResult, ((int)OrderStatus.SentGoods).ToString()) == false)
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单发货失败，" + tmp_jlbh + "订单状态更新失败" };
                    }
                }
                #endregion

                #region 快递配货发货
                if (bll.Set_KddPeiHuo_EXPRESS(jlbh, CurrentUsr == null ? 0 : int.Parse(CurrentUsr.PERSON_ID), CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME) <= 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此订单发货失败，更新B2C_EXPRESS失败" };
                }
                #endregion
                bll.SaveB2cexpressFhr(jlbh, psrmc, psrdh);

                #region 调用发货存储

                // One procedure object is reused and replaced by each call's return value. Its
                // input fields are reset for every order, so nothing carries over from the
                // previous order.
                Proc_B2CPROCDHDFHInfo proc = new Proc_B2CPROCDHDFHInfo();
                foreach (string tmp_jlbh in jlbhs)
                {
                    proc.V_JLBH = tmp_jlbh;
                    proc.V_YHMSG = "";
                    proc.V_ERRORMSG = "";

                    proc = bll.Proc_Dhdfh(proc,CurrentUsr.PERSON_ID,CurrentUsr.PERSON_NAME, ref outResult);
                    if (outResult != "")
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = jlbh + "-此快递单发货失败，" + tmp_jlbh + "订单发货过程错误："+outResult };
                    }
                }
                #endregion
            }

            return new ResultClass { SuccFlag = 0 };
        }

        /// <summary>
        /// 记录打印
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="djlx"></param>
        /// <returns></returns>
        public ResultClass CheckPrint(string jlbh,string djlx)
        {
            // Reports whether a print record exists for this number and document type. Both
            // outcomes use SuccFlag 0 with BackObject true or false, so the caller must read
            // BackObject.
            AOrderBLL bll = new AOrderBLL();
            DataTable dt = bll.Get_printrecord(djlx, jlbh);
            if (dt != null && dt.Rows.Count > 0)
            {
                return new ResultClass { SuccFlag = 0, BackObject = true };
            }
            else
            {
                return new ResultClass { SuccFlag = 0, BackObject = false };
            }
        }

        /// <summary>
        /// 打印保存
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="djlx"></param>
        /// <returns></returns>
        public ResultClass SavePrint(string jlbh, string djlx)
        {
            // Writes one print record for each comma-separated number, with the current user (or
            // empty values) and the current local time as text. A zero result stops the loop, and
            // records already written stay.
            AOrderBLL bll = new AOrderBLL();
            B2C_PRINTInfo info = new B2C_PRINTInfo();
            foreach (string jlbhs in jlbh.Split(','))
            {
                info.JLBH = jlbhs;
                info.DJLX = djlx;
                info.DYR = CurrentUsr == null ? "" : CurrentUsr.PERSON_ID;
                info.DYRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                info.DYSJ = DateTime.Now.ToString();
                if (bll.SavePrint(info) == 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "订单" + jlbhs + "保存打印记录失败" };
                }
            }

            return new ResultClass { SuccFlag = 0 };
        }


    }
}
