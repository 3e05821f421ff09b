/*
 * Serves the order picking, audit, shipping and printing steps as one HTTP endpoint. Page_Load
 * stores the "op" request value in opType, and ReturnInfoStr uses it to pick an operation, reading
 * that operation's other parameters from the request. Most operations deserialize a JSON "param"
 * into a DataTable or OrderSrchInfo and call AOrderBLL, CarryBLL or BFCONFIGBLL. Each wraps its
 * outcome in a ResultClass with SuccFlag 0 for success and -1 for failure. Orders move through the
 * steps in order: Order_Ph needs OrderStatus.YSH and sets YPL; Order_Phsh needs YPL and sets YPH;
 * Save_JHSL records picked quantities; Order_Fh then requires status "8" and a QHBJ value before
 * setting CFH.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using Newtonsoft.Json;
using BaseUtilsNew;
using Stimulsoft.Report;


using Stimulsoft.Report.Web;
using Log = BFLogFactory.LogFactory;

using BrireTo.Order.EntifyModel;
namespace BrireTo.Order.Page_CW.OrderKdph
{
    /// <summary>
    /// The operator id and name written into status, picker and print records come from the
    /// inherited CurrentUsr; when it is null, most methods fall back to id 0 or "0" and an empty
    /// name.
    /// </summary>
    public class OrderKdph_h : BasePage_h
    {

        private const int _pageSize = 10;
        private const int _pageIndex = 0;

        /// <summary>
        /// Holds the operation code for the current request; Page_Load must set it before
        /// ReturnInfoStr reads it.
        /// </summary>
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            // A missing "op" becomes an empty string, which matches no branch and ends in the
            // Requesterror result.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            // The value is also passed as op, but ReturnInfoStr tests the opType field, so the two
            // must agree.
            return ReturnInfoStr( opType);
        }
        /// <summary>
        /// Dispatches on opType through a chain of string comparisons. Every request parameter it
        /// reads is turned into "" when absent, so the called methods never receive null for these
        /// arguments.
        /// </summary>
        private object ReturnInfoStr(string op)
        {
            if (opType == "makekdd")
            {
                // Takes no request parameters; its limits come from configuration entries instead.
                return Makekdd();
            }
            else
                if (opType == "initprint")
                {
                    // "ph", "phsh" and "phqd" select one set of print types, and any other value,
                    // including "", selects another; see Init_Print.
                    string type = HttpContext.Current.Request.Params["type"] == null ? "" : HttpContext.Current.Request.Params["type"].ToString();
                    return Init_Print(type);
                }
                else
                    if (opType == "srch")
                    {
                        string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                        string num = HttpContext.Current.Request.Params["num"] == null ? "" : HttpContext.Current.Request.Params["num"].ToString();
                        // num is zero-padded and appended to the batch number inside PH_Srch.
                        return PH_Srch(param, num);
                    }
                    else
                        if (opType == "ph")
                        {
                            string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                            // param is a JSON array of express rows, each carrying JLBH and a
                            // DDJLBH list of order ids.
                            return Order_Ph(param);
                        }
                        else
                            if (opType == "phsh")
                            {
                                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                return Order_Phsh(param);
                            }
                            else
                                if (opType == "ppkdd")
                                {
                                    string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                    string ksjlbh = HttpContext.Current.Request.Params["ksjlbh"] == null ? "" : HttpContext.Current.Request.Params["ksjlbh"].ToString();
                                    string ydh_s = HttpContext.Current.Request.Params["ydh_s"] == null ? "" : HttpContext.Current.Request.Params["ydh_s"].ToString();
                                    string ydh_e = HttpContext.Current.Request.Params["ydh_e"] == null ? "" : HttpContext.Current.Request.Params["ydh_e"].ToString();
                                    string qd = HttpContext.Current.Request.Params["qd"] == null ? "" : HttpContext.Current.Request.Params["qd"].ToString();
                                    string hz = HttpContext.Current.Request.Params["hz"] == null ? "" : HttpContext.Current.Request.Params["hz"].ToString();
                                    // ydh_s and ydh_e bound a numeric range of waybill numbers,
                                    // and qd and hz are text placed before and after each
                                    // generated number.
                                    return Ppkdd(param, ksjlbh, ydh_s, ydh_e, qd, hz);
                                }
                                else
                                    if (opType == "save")
                                    {
                                        string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                        string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();
                                        // psgs is passed through unchanged here, whereas Order_Fh
                                        // uses only the part before its first '$'.
                                        return Order_Save(param, psgs);
                                    }
                                    else
                                        if (opType == "calyf")
                                        {
                                            string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();
                                            string ddzl = HttpContext.Current.Request.Params["ddzl"] == null ? "" : HttpContext.Current.Request.Params["ddzl"].ToString();
                                            string district = HttpContext.Current.Request.Params["district"] == null ? "" : HttpContext.Current.Request.Params["district"].ToString();
                                            // Returns only the computed amount, not a saved
                                            // record.
                                            return Calyf(psgs, ddzl, district);
                                        }
                                        else
                                            if (opType == "savejhr")
                                            {
                                                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                                string jhrid = HttpContext.Current.Request.Params["jhrid"] == null ? "" : HttpContext.Current.Request.Params["jhrid"].ToString();
                                                string jhrmc = HttpContext.Current.Request.Params["jhrmc"] == null ? "" : HttpContext.Current.Request.Params["jhrmc"].ToString();
                                                // The same jhrid and jhrmc are applied to every row
                                                // in param.
                                                return Save_JHR(param, jhrid,jhrmc);
                                            }
                                            else
                                                if (opType == "ordersh")
                                                {
                                                    string jlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                                                    string status = HttpContext.Current.Request.Params["status"] == null ? "" : HttpContext.Current.Request.Params["status"].ToString();
                                                    // jlbhs and status become the JLBH and STATUS
                                                    // filters of a B2C_DHDInfo query.
                                                    return GetPhOrderSh(jlbhs, status);
                                                }
                                                else
                                                    if (opType == "orderitem")
                                                    {
                                                        string jlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                                                        string status = HttpContext.Current.Request.Params["status"] == null ? "" : HttpContext.Current.Request.Params["status"].ToString();
                                                        return GetPhOrderItem(jlbhs, status);
                                                    }
                                                    else
                                                        if (opType == "savejhsl")
                                                        {
                                                            string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                                            // Must succeed before Order_Fh, which rejects orders
                                                            // whose QHBJ is still empty.
                                                            return Save_JHSL(param);
                                                        }
                                                        else
                                                            if (opType == "fh")
                                                            {
                                                                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                                                                string psgs = HttpContext.Current.Request.Params["psgs"] == null ? "" : HttpContext.Current.Request.Params["psgs"].ToString();
                                                                // Performs the final checks and status changes for
                                                                // shipping.
                                                                return Order_Fh(param, psgs);
                                                            }
                                                            else
                                                                if (opType == "checkprint")
                                                                {
                                                                    string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                                                                    string djlx = HttpContext.Current.Request.Params["djlx"] == null ? "" : HttpContext.Current.Request.Params["djlx"].ToString();
                                                                    // Reports whether a print record already exists for
                                                                    // the document and its type.
                                                                    return CheckPrint(jlbh, djlx);
                                                                }
                                                                else
                                                                if (opType == "saveprint")
                                                                {
                                                                    string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                                                                    string djlx = HttpContext.Current.Request.Params["djlx"] == null ? "" : HttpContext.Current.Request.Params["djlx"].ToString();
                                                                    // jlbh may hold several comma-separated ids, and one
                                                                    // record is saved per id.
                                                                    return SavePrint(jlbh, djlx);
                                                                }
                                                                else
                                                                    return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// Allocates express records through CarryBLL.Proc_makekdd, with two limits read from
        /// configuration entries "1501" and "1502". Each GetConfigList result is indexed at [0], so
        /// both entries are assumed to exist. Failure is reported through two channels: retMsg for
        /// the call itself and the procedure's returned V_MSG.
        /// </summary>
        public ResultClass Makekdd()
        {
            CarryBLL bll = new CarryBLL();
            Proc_B2CAUTOMAKEEXPRESSInfo getIdInfo = new Proc_B2CAUTOMAKEEXPRESSInfo();
            BFCONFIGBLL congBLL = new BFCONFIGBLL();
            B2C_BFCONFIGInfo bfconfig = new B2C_BFCONFIGInfo();
            string retMsg = "";
            getIdInfo.V_KDJLBH = "";
            bfconfig.JLBH = "1501";
            // CUR_VAL of entry "1501" becomes V_MAXNUMBER and that of "1502" becomes V_LIMITNUM.
            getIdInfo.V_MAXNUMBER = congBLL.GetConfigList(bfconfig)[0].CUR_VAL;
            bfconfig.JLBH = "1502";
            getIdInfo.V_LIMITNUM = congBLL.GetConfigList(bfconfig)[0].CUR_VAL;
            getIdInfo.V_MSG = "";
            // The returned object replaces getIdInfo, so V_MSG below is the procedure's output,
            // not the "" set above.
            getIdInfo = bll.Proc_makekdd(getIdInfo, ref retMsg);
            if (!string.IsNullOrEmpty(retMsg))
            {
                return new ResultClass() { ErrorMsg = retMsg, SuccFlag=-1 };
            }
            // A literal "null" text is treated the same as no message.
            if (!string.IsNullOrEmpty(getIdInfo.V_MSG) && getIdInfo.V_MSG != "null")
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = getIdInfo.V_MSG }; 
            }
            return new ResultClass() { SuccFlag = 0 };
        }
        /// <summary>
        /// Searches express rows for the current user, returning the total count together with the
        /// rows. The multi-valued DDJLBH column is reformatted for display. Any exception,
        /// including one from JSON parsing, becomes a -1 result carrying the exception message.
        /// </summary>
        public ResultClass PH_Srch(string param, string num)
        {
            try
            {
                OrderSrchInfo orderInfo = JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
                // The batch number is rebuilt from its dashes-free form plus num padded to five
                // digits; for example PCH "AB-12" with num "7" becomes "AB1200007". An empty PCH
                // leaves num unused.
                if (!string.IsNullOrEmpty(orderInfo.PCH))
                {
                    orderInfo.PCH = orderInfo.PCH.Replace("-", "");
                    string num1 = num.PadLeft(5, '0');
                    orderInfo.PCH = orderInfo.PCH + num1;
                }
                AOrderBLL dalA = new AOrderBLL();

                // Count and list are fetched by two separate calls with the same filter and user.
                int count = dalA.GetOrderKDPHCount(orderInfo, CurrentUsr);
                DataTable dt = dalA.GetOrderKDPHList(orderInfo, CurrentUsr);

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only cells with more than five ids are rewritten, so a cell with exactly
                        // five is left as it is.
                        if (dt.Rows[i]["DDJLBH"].ToString().Split(',').Length > 5)
                        {
                            string ddjlbh = dt.Rows[i]["DDJLBH"].ToString();
                            dt.Rows[i]["DDJLBH"] = "";
                            string[] ddjlbhs = ddjlbh.Split(',');
                            string ddjlbhTemp = "";
                            int num2 = 0;
                            // Splits the ids into groups of five on separate lines. For
                            // "a,b,c,d,e,f,g" the fifth id completes "a,b,c,d,e,", which is
                            // flushed with "\n" when "f" arrives; then "f,g," is appended and the
                            // final trailing comma is cut off, giving "a,b,c,d,e,\nf,g". Order_Ph,
                            // Order_Phsh and Order_Fh remove "\n" again, restoring a plain comma
                            // list.
                            foreach (string value in ddjlbhs)
                            {
                                if (num2 == 5)
                                {
                                    dt.Rows[i]["DDJLBH"] = dt.Rows[i]["DDJLBH"] + ddjlbhTemp + "\n";
                                    num2 = 0;
                                    ddjlbhTemp = "";
                                }
                                ddjlbhTemp = ddjlbhTemp + value + ",";
                                num2++;
                            }
                            dt.Rows[i]["DDJLBH"] = dt.Rows[i]["DDJLBH"] + ddjlbhTemp;
                            dt.Rows[i]["DDJLBH"] = dt.Rows[i]["DDJLBH"].ToString().Substring(0, dt.Rows[i]["DDJLBH"].ToString().Length - 1);
                        }
                    }
                }
                return new ResultClass() { BackObject = new { count = count, dt = dt }, SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass() { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }
        /// <summary>
        /// Maps the client's page type to the print document types passed to InitPrint. Only the
        /// fallback branch gives "3,4,5".
        /// </summary>
        public ResultClass Init_Print(string type)
        {
            if (type == "ph")
            {
                return InitPrint("1,2");
            }
            else
                if (type == "phsh")
                {
                    return InitPrint("1,2");
                }
                else
                    if (type == "phqd")
                    {
                        return InitPrint("1,2");
                    }
                    else
                    {
                        return InitPrint("3,4,5");
                    }
        }
        /// <summary>
        /// Returns whatever Get_print yields for the comma-separated type list, without checking
        /// it.
        /// </summary>
        public ResultClass InitPrint(string djtype)
        {
            AOrderBLL dalA = new AOrderBLL();
            dynamic PrntType = dalA.Get_print(djtype);
            return new ResultClass { SuccFlag = 0, BackObject = PrntType };
        }

        /// <summary>
        /// Marks the orders behind each selected express row as picked. For each row it first
        /// confirms that every listed order is in OrderStatus.YSH, then updates the express record
        /// through Set_KddPeiHuo_EXPRESS, then moves each order to YPL with step "4". It stops at
        /// the first failure, and rows handled before that are not undone by this method.
        /// </summary>
        public ResultClass Order_Ph(string param)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string jlbhs = "";
            string kjddjlbh = "";
            string retmsg = "";
            AOrderBLL dalA = new AOrderBLL();
            List<B2C_DHDInfo> dhdP = new List<B2C_DHDInfo>();
            // Reused for every lookup; only JLBH is set, so each query filters on the order id
            // alone.
            B2C_DHDInfo temp = new B2C_DHDInfo();
            if (data.Rows.Count > 0)
            {
                for (int i = 0; i < data.Rows.Count; i++)//一行表明是一个快递单，状态一致就可以配货
                {
                    // Tabs, newlines and surrounding spaces are stripped so that the list
                    // reformatted by PH_Srch splits into bare ids.
                    jlbhs = data.Rows[i]["DDJLBH"].ToString().Trim().Replace("\n", "").Replace("\t", "");
                    kjddjlbh = data.Rows[i]["JLBH"].ToString();
                    for (int j = 0; j < jlbhs.Split(',').Length; j++)
                    {
                        {
                            temp.JLBH = jlbhs.Split(',')[j];
                            // Only the first returned record is checked, so a lookup that returns
                            // nothing makes [0] throw.
                            dhdP = dalA.GetDHDList(temp);
                            // Every order in the row is checked before anything in that row is
                            // changed.
                            if (dhdP[0].STATUS != ((int)OrderStatus.YSH).ToString())
                            {
                                return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此快递单配货失败，" + jlbhs + "订单状态不可配货" };
                            }
                        }
                    }

                    // PERSON_ID is parsed with int.Parse, so it must be numeric whenever
                    // CurrentUsr is present.
                    if (dalA.Set_KddPeiHuo_EXPRESS(kjddjlbh, CurrentUsr == null ? 0 : int.Parse(CurrentUsr.PERSON_ID), CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME) <= 0)
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此订单配货失败，更新B2C_EXPRESS失败" };
                    }
                    {
                        B2C_DHDZTInfo zt = new B2C_DHDZTInfo();
                        {
                            //先不调用存储过程处理商品数量，配货时再让用户输入拣货数量

                            for (int j = 0; j < jlbhs.Split(',').Length; j++)
                            {
                                zt.JLBH = jlbhs.Split(',')[j];
                                zt.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                                zt.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                                // The target status is given both on the record and as the third
                                // argument to OrderHandle.
                                zt.STATUS = ((int)OrderStatus.YPL).ToString();
                                zt.FLAG = "1";
                                zt.STEP = "4";
                                if (!dalA.OrderHandle(zt, ref retmsg, ((int)OrderStatus.YPL).ToString()))
                                {
                                    return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此快递单配货失败，" + jlbhs + "订单状态更新失败" };
                                }
                            }
                            // Logged once per express row, with the whole id list.
                            Log.Info("配货成功", jlbhs);
                        }


                    }
                }
                return new ResultClass() { SuccFlag = 0 };
            }
            else
                return new ResultClass() { SuccFlag = -1, ErrorMsg = "未选择订单" };
        }
        /// <summary>
        /// Audits the picking of each express row's orders. For every order it checks status YPL,
        /// runs the Proc_Dhdph procedure, sets status YPH with step "5" and, for pick-up orders,
        /// sends an SMS. Unlike Order_Ph, the check and the changes happen order by order, so a
        /// later order with the wrong status stops the run after earlier ones have already
        /// advanced.
        /// </summary>
        public ResultClass Order_Phsh(string param)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string jlbhs = "";
            string kjddjlbh = "";
            string retmsg = "";
            AOrderBLL dalA = new AOrderBLL();
            List<B2C_DHDInfo> dhdh = new List<B2C_DHDInfo>();
            B2C_DHDInfo temp = new B2C_DHDInfo();
            if (data.Rows.Count > 0)
            {
                #region 循环订单信息
                for (int i = 0; i < data.Rows.Count; i++)//一行表明是一个快递单，状态一致就可以配货
                {
                    // Strips the line breaks that PH_Srch inserts between groups of five ids.
                    jlbhs = data.Rows[i]["DDJLBH"].ToString().Trim().Replace("\n", "").Replace("\t", "");
                    kjddjlbh = data.Rows[i]["JLBH"].ToString();
                    for (int j = 0; j < jlbhs.Split(',').Length; j++)
                    {
                        {
                            dhdh = dalA.GetDHDList(new B2C_DHDInfo { JLBH = jlbhs.Split(',')[j] });
                            // The full order record is kept because PSFS, ZTDD, SHRMPHONE and JLBH
                            // are needed later for the SMS.
                            temp = dhdh[0];
                            if (temp.STATUS != ((int)OrderStatus.YPL).ToString())
                            {
                                return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此快递单配货审核失败，" + jlbhs + "订单状态不可配货审核" };
                            }
                            Proc_B2CPROCDHDPHInfo procph = new Proc_B2CPROCDHDPHInfo();
                            procph.V_JLBH = temp.JLBH;
                            procph.V_YHMSG = "";
                            procph.V_ERRORMSG = "";
                            dalA.Proc_Dhdph(procph, ref retmsg);
                            // Any text left in retmsg by the procedure call counts as a failure.
                            if (retmsg != "")
                            {
                                return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此快递单配货审核失败，" + jlbhs + "订单配货过程错误：" + retmsg };
                            }
                            {
                                B2C_DHDZTInfo zt = new B2C_DHDZTInfo();
                                zt.JLBH = temp.JLBH;
                                zt.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                                zt.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                                zt.STATUS = ((int)OrderStatus.YPH).ToString();
                                zt.FLAG = "1";
                                zt.STEP = "5";
                                if (!dalA.OrderHandle(zt, ref retmsg, ((int)OrderStatus.YPH).ToString()))
                                {
                                    return new ResultClass() { SuccFlag = -1, ErrorMsg = kjddjlbh + "-此快递单配货审核失败，" + jlbhs + "订单状态更新失败" };
                                }

                                #region 配货完成发送短信，19-02-13
                                // An SMS is sent only when PSFS is "1" and a pick-up point id is
                                // present.
                                if (temp.PSFS == "1" && temp.ZTDD != "")
                                {
                                    // Any exception while building or sending the SMS is only
                                    // logged, so the audit result stays successful.
                                    try
                                    {
                                        NoteBLL notebll = new NoteBLL();
                                        //发送
                                        string tel = temp.SHRMPHONE;
                                        string count = "1";
                                        string ztdddz = "";
                                        string yzm = "";
                                        //设置自提日期
                                        BFCONFIGBLL bfBLL = new BFCONFIGBLL();
                                        // The CUR_VAL of entry "1602" replaces the default of one
                                        // day when the entry exists.
                                        DataTable dt = bfBLL.GetConfig("1602");
                                        if (zt != null && dt.Rows.Count > 0)
                                        {
                                            count = dt.Rows[0]["CUR_VAL"].ToString();
                                        }

                                        //查找自提点信息
                                        CarryBLL cbll = new CarryBLL();
                                        // The first matching pick-up point supplies the address;
                                        // with no match the address stays "".
                                        List<B2C_ZTDDDEFInfo> ztdList = cbll.GetZtddList(new B2C_ZTDDDEFInfo { ID = temp.ZTDD });
                                        if (ztdList != null && ztdList.Count > 0)
                                        {
                                            ztdddz = ztdList[0].ADDRESS;
                                        }

                                        yzm = dalA.GetOrderYZM(temp.JLBH);
                                        // The template values are the order id, today plus count
                                        // days as yyyy-MM-dd (count "3" gives the date three days
                                        // ahead), the order's code from GetOrderYZM and the
                                        // pick-up address. count must parse as an integer.
                                        notebll.send(tel, temp.JLBH, (int)SmsType.OrderDBOver, new string[] { temp.JLBH, DateTime.Now.AddDays(int.Parse(count)).ToString("yyyy-MM-dd"), yzm, ztdddz });
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("配货审核发短信", temp.JLBH, ex);
                                    }
                                }
                                #endregion

                            }
                        }
                    }
                }
                #endregion 
                return new ResultClass() { SuccFlag = 0 };
            }
            else
                return new ResultClass() { SuccFlag = -1, ErrorMsg = "未选择订单" };
        }
        /// <summary>
        /// Fills in waybill numbers for the rows sent by the client and returns the table without
        /// saving it. When HasKDOrder finds express data for ksjlbh, the rows are refreshed from
        /// it. Otherwise numbers are generated from the given range.
        /// </summary>
        public ResultClass Ppkdd(string param, string ksjlbh, string ydh_s, string ydh_e, string qd, string hz)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            CarryBLL bll = new CarryBLL();
            string retmsg = "";
            if (bll.HasKDOrder(ksjlbh))
            {
                // A non-empty retmsg means the refresh failed, and the table is discarded.
                data = bll.Refresh_ph_dt(ksjlbh, data, ref retmsg);
                if (!string.IsNullOrEmpty(retmsg))
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = retmsg };
                }
            }
            else
            {
                // Both bounds are required, but only when numbers have to be generated.
                if (ydh_s == "" || ydh_e == "")
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "请输入起止运单号" };
                }
                else
                {
                    // Both bounds must parse as long; other text throws and is not caught here.
                    long ydhs = long.Parse(ydh_s);//ydh_s,ydh_e
                    //批量自动生成快递单
                    for (int i = 0; i < data.Rows.Count && ydhs < long.Parse(ydh_e); ydhs++, i++)
                    {
                        data.Rows[i]["PSDJH"] = qd + ydhs.ToString() + hz;
                    }
                }

            }
            return new ResultClass() { SuccFlag = 0, BackObject = data };
        }

        /// <summary>
        /// Saves each row's waybill data in two writes: the order link through Save_Kdd_Dhd, then
        /// the express record through Save_Kdd_Express. Rows are processed in order, and the first
        /// write that reports zero or fewer affected records stops the run, leaving earlier rows
        /// saved.
        /// </summary>
        public ResultClass Order_Save(string param, string psgs)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string jlbhs = "";
            string pch = "";
            string sumzl = "";
            string sumyf = "";
            string psdjh = "";

            AOrderBLL dalA = new AOrderBLL();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // The row's JLBH, PCH, DDSJZL, PSJESJ and PSDJH columns must all exist, or the
                // indexer throws.
                jlbhs = data.Rows[i]["JLBH"].ToString();
                pch = data.Rows[i]["PCH"].ToString();
                sumzl = data.Rows[i]["DDSJZL"].ToString();
                sumyf = data.Rows[i]["PSJESJ"].ToString();
                psdjh = data.Rows[i]["PSDJH"].ToString();
                if (dalA.Save_Kdd_Dhd(psgs, psdjh, jlbhs) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "快递单" + jlbhs + "保存失败" };
                }
                if (dalA.Save_Kdd_Express(psgs, psdjh, sumyf, sumzl, jlbhs, pch) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "快递单" + jlbhs + "保存失败" };
                }
            }
            return new ResultClass() { SuccFlag = 0 };
        }
        /// <summary>
        /// Computes a delivery amount through the Proc_Calsjyf procedure from the carrier, the
        /// weight and the district. The result is returned as the V_PSJE text, and any retmsg turns
        /// it into a failure.
        /// </summary>
        public ResultClass Calyf(string psgs, string ddzl, string district)
        {
            CarryBLL bll = new CarryBLL();
            string retmsg = "";
            Proc_B2CCALCPSJESJInfo calyfInfo = new Proc_B2CCALCPSJESJInfo();
            calyfInfo.V_DISTRICT = district;
            calyfInfo.V_PSGS = psgs;
            calyfInfo.V_SUMZL = ddzl;
            calyfInfo.V_YHMSG = "";
            calyfInfo.V_ERRORMSG = "";
            calyfInfo.V_PSJE = "";
            // Output fields are read from the returned object, so the assignment is needed.
            calyfInfo = bll.Proc_Calsjyf(calyfInfo, ref retmsg);
            if (!string.IsNullOrEmpty(retmsg))
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = retmsg };
            }
            else
            {
                return new ResultClass() { SuccFlag = 0, BackObject = calyfInfo.V_PSJE };
            }
        }
        /// <summary>
        /// Records the picker on each express row's KDJLBH. Rows are saved in order and the first
        /// failure stops the loop, leaving earlier rows updated.
        /// </summary>
        public ResultClass Save_JHR(string param, string jhrid,string jhrmc)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            AOrderBLL bll = new AOrderBLL();
            string kddjlbh = "";
            for (int i = 0; i < data.Rows.Count; i++)
            {
                kddjlbh = data.Rows[i]["KDJLBH"].ToString();
                if (!bll.Save_jhr(kddjlbh, jhrid, jhrmc))
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = kddjlbh+ "订单保存拣货人失败" };
                }
            }

            return new ResultClass() { SuccFlag = 0 };
        }
        /// <summary>
        /// Returns the audit view for the given ids and status. Tabs are removed because the ids
        /// may come from cells copied out of a table. The result is always SuccFlag 0.
        /// </summary>
        public ResultClass GetPhOrderSh(string jlbhs, string status)
        {
            jlbhs = jlbhs.Replace("\t", "");
            B2C_DHDInfo item = new B2C_DHDInfo() { JLBH = jlbhs, STATUS = status };
            AOrderBLL bll = new AOrderBLL();
            DataTable dt = new DataTable();
            // The empty DataTable created above is replaced by the query result.
            dt = bll.kdph_Getdhdsh(item);
            return new ResultClass() { SuccFlag = 0, BackObject = dt };
        }
        /// <summary>
        /// Same input handling as GetPhOrderSh, but it returns the item-level rows from
        /// kdph_Getdhditem.
        /// </summary>
        public ResultClass GetPhOrderItem(string jlbhs, string status)
        {
            jlbhs = jlbhs.Replace("\t", "");
            B2C_DHDInfo item = new B2C_DHDInfo() { JLBH = jlbhs, STATUS = status };
            AOrderBLL bll = new AOrderBLL();
            DataTable dt = new DataTable();
            dt = bll.kdph_Getdhditem(item);
            return new ResultClass() { SuccFlag = 0, BackObject = dt };
        }
        /// <summary>
        /// Saves the picked quantity SJJHSL for each order item and then updates the QHBJ flag of
        /// the affected orders, which Order_Fh checks. Rows are validated and written one at a
        /// time, so a rejected row leaves earlier rows already updated. At least one row is
        /// expected, because the trailing comma is trimmed with length minus one.
        /// </summary>
        public ResultClass Save_JHSL(string param)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            AOrderBLL bll = new AOrderBLL();
            string jlbh = "";
            int sjjhsl = 0;
            // One item object is reused, and all four key and value fields are overwritten on each
            // pass.
            B2C_DHDITEMInfo item = new B2C_DHDITEMInfo();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                sjjhsl = int.Parse(data.Rows[i]["SJJHSL"].ToString());

                // The picked quantity may not exceed SPSL minus THSL, with an empty THSL counted
                // as 0. For example, SPSL 5 and THSL 2 allow at most 3, so a value of 4 is
                // rejected.
                if ((int.Parse(data.Rows[i]["SPSL"].ToString()) - int.Parse(string.IsNullOrEmpty(data.Rows[i]["THSL"].ToString()) ? "0" : data.Rows[i]["THSL"].ToString())) < sjjhsl)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "拣货数量大于商品数量" };
                }
                item.JLBH = data.Rows[i]["JLBH"].ToString();
                item.INX = data.Rows[i]["INX"].ToString();
                item.SUBINX = data.Rows[i]["SUBINX"].ToString();
                item.SJJHSL = sjjhsl.ToString();
                bll.UpdateB2C_DHDITEM(item);
                // An order with several items appears several times in this list.
                jlbh = jlbh + data.Rows[i]["JLBH"].ToString() + ',';
            }
            jlbh = jlbh.Substring(0, jlbh.Length - 1);
            bll.UpdateDhdQhbj(jlbh);
            return new ResultClass() { SuccFlag = 0 };
        }
        /// <summary>
        /// Ships each express row. Every order listed in DDJLBH must have a non-empty QHBJ that is
        /// not "1" and a STATUS of "8". The row then needs a waybill number and must pass
        /// isOrderCanFaHuo before its data is saved. After that, each order is set to CFH with step
        /// "6", the express record is updated, and Proc_Dhdfh runs for each order. The first
        /// failure stops the run, leaving earlier rows shipped.
        /// </summary>
        public ResultClass Order_Fh(string param, string psgs)
        {
            DataTable data = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string jlbhs = "";
            string msg = "";
            string pch = "";
            string sumzl = "";
            string sumyf = "";
            string psdjh = "";
            AOrderBLL bll = new AOrderBLL();
            string[] jlbharr = null;
            for (int i = 0; i < data.Rows.Count; i++)//一行表明是一个快递单，状态一致就可以配货
            {
                jlbhs = data.Rows[i]["DDJLBH"].ToString().Replace("\n", "").Replace("\t", "");
                jlbharr = jlbhs.Split(',');
                foreach (string jlbh in jlbharr)
                {
                    B2C_DHDInfo dhd = new B2C_DHDInfo();
                    dhd.JLBH = jlbh;
                    dhd = bll.SelectB2C_DHD(dhd)[0];
                    // An empty QHBJ means Save_JHSL has not yet recorded quantities for this
                    // order.
                    if (dhd.QHBJ == "")
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbh + " 请先保存拣货数量，发货失败" };
                    }
                    if (dhd.QHBJ == "1")
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbh + " 缺货，发货失败" };
                    }
                    if (dhd.STATUS != "8")
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbh + " 没有配货审核，发货失败" };
                    }
                }
                pch = data.Rows[i]["PCH"].ToString();
                sumzl = data.Rows[i]["DDSJZL"].ToString();
                sumyf = data.Rows[i]["PSJESJ"].ToString();
                psdjh = data.Rows[i]["PSDJH"].ToString();
                // This check runs only after all the order checks for the row have passed.
                if (psdjh == "")
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "发货失败，请先填写运单号" };
                }
                // From here jlbhs holds the express record's own JLBH, not the order list, so
                // later messages name the express record.
                jlbhs = data.Rows[i]["JLBH"].ToString();
                msg = bll.isOrderCanFaHuo(jlbhs);
                if (msg != "")
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = msg };
                }
                // Only the part of psgs before the first '$' is used; "12$x" gives "12".
                if (bll.Save_Kdd_Dhd(psgs.Split('$')[0], psdjh, jlbhs) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "发货失败：快递单" + jlbhs + "保存失败" };
                }
                if (bll.Save_Kdd_Express(psgs.Split('$')[0], psdjh, sumyf, sumzl, jlbhs, pch) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "发货失败：快递单" + jlbhs + "保存失败" };
                }

                #region 调用发货
                // Status changes come before the express update and the shipping procedure.
                foreach (string jlbh in jlbharr)
                {
                    B2C_DHDZTInfo zt = new B2C_DHDZTInfo();
                    zt.JLBH = jlbh;
                    zt.CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID;
                    zt.CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                    zt.STATUS = ((int)OrderStatus.CFH).ToString();
                    zt.FLAG = "1";
                    zt.STEP = "6";
                    if (!bll.OrderHandle(zt, ref msg, ((int)OrderStatus.CFH).ToString()))
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbhs + "-此快递单发货失败，" + jlbh + "订单状态更新失败" };
                    }
                }

                if (bll.Set_KddPeiHuo_EXPRESS(jlbhs, CurrentUsr == null ? 0 : int.Parse(CurrentUsr.PERSON_ID), CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbhs + "-此订单发货失败，更新B2C_EXPRESS失败" };
                }
                Proc_B2CPROCDHDFHInfo dhdfh = new Proc_B2CPROCDHDFHInfo();
                foreach (string jlbh in jlbharr)
                {
                    dhdfh.V_JLBH = jlbh;
                    dhdfh.V_YHMSG = "";
                    dhdfh.V_ERRORMSG = "";
                    // Unlike the earlier steps, this call reads CurrentUsr without a null
                    // fallback.
                    dhdfh = bll.Proc_Dhdfh(dhdfh, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, ref msg);
                    // msg is shared with the earlier calls; here a non-empty value after the
                    // procedure is treated as its error.
                    if (msg != "")
                    {
                        return new ResultClass() { SuccFlag = -1, ErrorMsg = jlbhs + "-此快递单发货失败，" + jlbh + "订单发货过程错误：" + msg };
                    }
                }
                #endregion
            }
            return new ResultClass() { SuccFlag = 0 };
        }

        /// <summary>
        /// Returns true in BackObject when Get_printrecord finds at least one row for the type and
        /// id; a null table counts as not printed. SuccFlag is always 0.
        /// </summary>
        public ResultClass CheckPrint(string jlbh, string djlx)
        {
            AOrderBLL bll = new AOrderBLL();
            DataTable dt = bll.Get_printrecord(djlx, jlbh);
            if (dt != null && dt.Rows.Count > 0)
            {
                return new ResultClass { SuccFlag = 0, BackObject = true };
            }
            return new ResultClass { SuccFlag = 0, BackObject = false };
        }

        /// <summary>
        /// Writes one print record per comma-separated id, stamped with the current user and the
        /// current local time as DateTime.ToString() text, so its format follows the server
        /// culture. It stops when SavePrint returns 0, leaving records for earlier ids saved.
        /// </summary>
        public ResultClass SavePrint(string jlbh, string djlx)
        {
            AOrderBLL bll = new AOrderBLL();
            B2C_PRINTInfo print = new B2C_PRINTInfo();
            // The same print object is reused, and every field is set again on each pass.
            foreach (string temp in jlbh.Split(','))
            {
                print.JLBH = temp;
                print.DJLX = djlx;
                print.DYR = CurrentUsr == null ? "" : CurrentUsr.PERSON_ID;
                print.DYRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME;
                print.DYSJ = DateTime.Now.ToString();
                if (bll.SavePrint(print) == 0)
                {
                    return new ResultClass { SuccFlag = -1, ErrorMsg = "订单" + temp + "保存打印记录失败" };
                }
            }
            return new ResultClass { SuccFlag = 0 };
        }

    }
}
