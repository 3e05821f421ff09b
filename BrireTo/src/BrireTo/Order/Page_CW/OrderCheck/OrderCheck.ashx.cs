/*
 * Order review. The OrderCheck page only loads its scripts, and OrderCheck_h answers the page's
 * requests by dispatching on "op". For "getlist", JSON search criteria are parsed into
 * OrderSrchInfo, the end date is pushed one day later, and AOrderBLL returns a count and one page
 * inside ResultClass.BackObject. For "checkorders", a JSON array of record numbers is processed in
 * order: optional cross-border submissions, a CRM check, an ERP check, then a status change to
 * reviewed, stopping at the first failure. Once every order passes, one stored-procedure call
 * generates express orders. CurrentUsr supplies the operator id and name throughout.
 */
using BaseUtilsNew;
using BrireTo.Order.Model;
using System;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using BrireTo.Order.BLL;
using WebFileLoader;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.Page_CW.OrderCheck
{
    /// <summary>
    /// 订单审核
    /// </summary>
    public partial class OrderCheck : BasePage_p
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the dropdown control, the EasyUI datagrid detail-view script and the
            // page's own script.
            InitJs(PageFile.BfDdl, "controls/easyui/datagrid-detailview.js", "Page_CW/OrderCheck/OrderCheck_j.js");
        }
    }

    public class OrderCheck_h : BasePage_h
    {
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        private string opType = "";

        /// <summary>
        /// 动态处理数据
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);

        }

        /// <summary>
        /// 返回json
        /// </summary>
        /// <returns></returns>
        private object ReturnInfoStr(string op)
        {
            // Branches on the opType field set by Page_Load, not on the op argument. Both hold the
            // same value, because Page_Load passes opType in.
            if (opType == "getlist")
            {
                // param carries OrderSrchInfo as JSON. When it is missing, an empty string is
                // passed on, which Newtonsoft deserializes to null.
                string param = System.Web.HttpContext.Current.Request.Params["param"] == null ? "" : System.Web.HttpContext.Current.Request.Params["param"].ToString();

                // Paging comes from the grid's page and rows; without them the class constants apply.
                int pageIndex = _pageIndex;
                int pageSize = _pageSize;
                int page;
                // page=2, rows=20 gives index 1, size 20. A missing or non-numeric value leaves
                // the defaults 0 and 20.
                if (int.TryParse(System.Web.HttpContext.Current.Request.Params["page"], out page))
                    pageIndex = page - 1;
                int rows;
                if (int.TryParse(System.Web.HttpContext.Current.Request.Params["rows"], out rows))
                    pageSize = rows;
                return GetOrderList(pageSize, pageIndex, param);
            }
            else if (opType == "checkorders")
            {
                // jlbhs is expected to be a JSON array of record-number strings.
                string jlbhs = System.Web.HttpContext.Current.Request.Params["jlbhs"] == null ? "" : System.Web.HttpContext.Current.Request.Params["jlbhs"].ToString();

                return CheckOrder(jlbhs);
            }
            else if (opType == "getOederType")
            {
                return getOederType();
            }
            else
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        public ResultClass GetOrderList(int pageSize, int pageIndex, string param)
        {
            // Same clamp as the cloud-print handler: only values below -1 are replaced.
            pageIndex = pageIndex < -1 ? 0 : pageIndex;
            pageSize = pageSize < -1 ? _pageSize : pageSize;
            OrderSrchInfo _srchInfo = JsonConvert.DeserializeObject(param, typeof(BrireTo.Order.Model.OrderSrchInfo)) as OrderSrchInfo;
            //添加搜索一天

            if (!string.IsNullOrEmpty(_srchInfo.DHRQ_E))
            {
                // DateTime.Parse throws on an unparseable end date. This happens before the try
                // block, so the exception leaves the method. The shifted date is written back with
                // the server culture's default format.
                DateTime dt = DateTime.Parse(_srchInfo.DHRQ_E);//进行变换时间
                _srchInfo.DHRQ_E = dt.AddDays(1).ToString();
            }
            try
            {
                AOrderBLL orderBll = new AOrderBLL();
                // Both BLL calls receive the same criteria and CurrentUsr, so the total and the
                // page come from one filtered set.
                int count = orderBll.GetOrderCheckCount(_srchInfo, CurrentUsr);
                DataTable goodsDtyp = orderBll.GetOrderCheckList(pageSize, pageIndex, _srchInfo, CurrentUsr);

                // The total/rows pair travels inside BackObject with SuccFlag 0; failures carry
                // SuccFlag -1 and the exception message.
                return new ResultClass() { BackObject = new { total = count, rows = goodsDtyp }, SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass() { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }

        public ResultClass CheckOrder(string _jlbhs)
        {
            // An empty array returns -1 with a prompt before any BLL work starts.
            string[] _Codes = JsonConvert.DeserializeObject(_jlbhs, typeof(string[])) as string[];
            string returnMessage = "";
            AOrderBLL aOrderBLL = new AOrderBLL();
            ResultClass resultPrice = new ResultClass();
            if (_Codes.Length == 0)
            {
                resultPrice.SuccFlag = -1;
                resultPrice.ErrorMsg = "请先选择一条记录";
                return resultPrice;
            }
            try
            {
                bool Result = true;
                // Orders are handled one after another, and the first failure returns immediately.
                // Earlier orders in the array have then already passed every step, including the
                // status change, and the express-order step after the loop does not run.
                for (int i = 0; i < _Codes.Length; i++)
                {
                    B2C_DHDInfo _B2C_DHDInfo = new B2C_DHDInfo();
                    _B2C_DHDInfo.JLBH = _Codes[i];
                    // Loads the order by JLBH and takes the first match; its DDLY decides whether
                    // the cross-border steps run.
                    _B2C_DHDInfo = aOrderBLL.SelectB2C_DHD(_B2C_DHDInfo)[0];

                    // The cross-border steps run only when DDLY is "5" and the kjg app setting
                    // equals "szml". The setting is re-read for every order.
                    if (_B2C_DHDInfo.DDLY == "5")
                    {
                        string kjg = System.Configuration.ConfigurationSettings.AppSettings["kjg"] == null ? "" : System.Configuration.ConfigurationSettings.AppSettings["kjg"].ToString();//是否为跨境购
                        if (kjg != "" && kjg == "szml")
                        {
                            DataTable fkfszfb_datatable = aOrderBLL.Get_hwgFkfsxx(_Codes[i]);
                            // HWGFS is taken from the first row that Get_hwgFkfsxx returns for
                            // this order.
                            string hwgfs = fkfszfb_datatable.Rows[0]["HWGFS"].ToString();//业务类型
                            string alipay_hwbh = "";
                            string alipay_seqno = "";
                            // The Alipay step runs only when HWGFS is "02" and isAlipayacquire
                            // returns false. On success, alipay_acquire fills alipay_hwbh and
                            // alipay_seqno by ref.
                            if (hwgfs == "02" && !aOrderBLL.isAlipayacquire(_Codes[i]))//支付宝
                            {
                                if (aOrderBLL.alipay_acquire(_Codes[i], ref returnMessage, ref alipay_hwbh, ref alipay_seqno))
                                {
                                    // Logs a KJZT record of type "0" marked successful, with the
                                    // two returned values appended after "|" separators.
                                    aOrderBLL.InsertB2C_DHDKJZT(_Codes[i], "0", true, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, "支付宝报关接口成功|" + alipay_hwbh + "|" + alipay_seqno);
                                }
                                else
                                {
                                    resultPrice.SuccFlag = -1;
                                    resultPrice.ErrorMsg = "订单" + _Codes[i] + "支付宝提交错误：" + returnMessage;
                                    return resultPrice;
                                }
                            }
                            // Runs when IsHwgStatus returns false. It passes the Alipay values,
                            // which stay empty strings if the Alipay step was skipped. Success and
                            // failure are both logged as type "1", and a failure stops the whole
                            // request.
                            if (!aOrderBLL.IsHwgStatus(_Codes[i]))//海外购
                            {
                                if (aOrderBLL.Hwg_Order_apply(_Codes[i], alipay_hwbh, alipay_seqno, ref returnMessage))
                                {
                                    aOrderBLL.InsertB2C_DHDKJZT(_Codes[i], "1", true, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, "海外购订单提交");
                                }
                                else
                                {
                                    aOrderBLL.InsertB2C_DHDKJZT(_Codes[i], "1", false, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, returnMessage);
                                    resultPrice.SuccFlag = -1;
                                    resultPrice.ErrorMsg = "订单" + _Codes[i] + "跨境购提交错误：" + returnMessage;
                                    return resultPrice;
                                }
                            }
                        }
                    }
                    //审核前请求crm优惠券需要修改的数据量
                    CrmBLL bll = new CrmBLL();
                    // returnMessage is shared by every step. CrmOrderCheck takes it by ref, and on
                    // failure its text is returned as the error.
                    if (!bll.CrmOrderCheck(_Codes[i], ref returnMessage))//crm数据更改，用于将虚拟积分改为使用
                    {
                        resultPrice.SuccFlag = -1;
                        resultPrice.ErrorMsg = returnMessage;
                        return resultPrice;
                    }

                    //进行erp手册调整
                    ErpBLL erpBll = new ErpBLL();
                    // ErpOrderCheck uses out, so it always overwrites whatever message the earlier
                    // steps left.
                    if (!erpBll.ErpOrderCheck(_Codes[i], out returnMessage))
                    {
                        resultPrice.SuccFlag = -1;
                        resultPrice.ErrorMsg = returnMessage;
                        return resultPrice;
                    }

                    #region     订单审核
                    // Builds the status change: the operator comes from CurrentUsr, STATUS is
                    // OrderStatus.YSH as an integer string, FLAG is "1" and STEP is "3".
                    // OrderHandle also receives the same target status separately.
                    B2C_DHDZTInfo _B2C_DHDZTInfo = new B2C_DHDZTInfo();
                    _B2C_DHDZTInfo.JLBH = _Codes[i];
                    _B2C_DHDZTInfo.CZR = CurrentUsr.PERSON_ID;
                    _B2C_DHDZTInfo.CZRMC = CurrentUsr.PERSON_NAME;
                    _B2C_DHDZTInfo.STATUS = ((int)OrderStatus.YSH).ToString();
                    _B2C_DHDZTInfo.FLAG = "1";
                    _B2C_DHDZTInfo.STEP = "3";
                    AOrderBLL orderBll = new AOrderBLL();
                    Result = orderBll.OrderHandle(_B2C_DHDZTInfo, ref returnMessage, ((int)OrderStatus.YSH).ToString());
                    if (!Result)
                    {
                        resultPrice.SuccFlag = -1;
                        resultPrice.ErrorMsg = returnMessage;
                        return resultPrice;
                    }
                    #endregion
                }

                #region 1
                //通过审核自动生成快递单
                CarryBLL carryBLL = new CarryBLL();
                // Runs once per request, after every order in the array has passed review.
                Proc_B2CAUTOMAKEEXPRESSInfo pB2CAUTOMAKEEXPRESSInfo = new Proc_B2CAUTOMAKEEXPRESSInfo();

                BFCONFIGBLL bFCONFIGBLL = new BFCONFIGBLL();
                B2C_BFCONFIGInfo _B2C_BFCONFIGInfo = new B2C_BFCONFIGInfo();
                pB2CAUTOMAKEEXPRESSInfo.V_KDJLBH = "";
                // CUR_VAL of the config records keyed "1501" and "1502" feeds V_MAXNUMBER and
                // V_LIMITNUM. Indexing [0] requires both records to exist.
                _B2C_BFCONFIGInfo.JLBH = "1501";
                pB2CAUTOMAKEEXPRESSInfo.V_MAXNUMBER = bFCONFIGBLL.GetConfigList(_B2C_BFCONFIGInfo)[0].CUR_VAL;
                _B2C_BFCONFIGInfo.JLBH = "1502";
                pB2CAUTOMAKEEXPRESSInfo.V_LIMITNUM = bFCONFIGBLL.GetConfigList(_B2C_BFCONFIGInfo)[0].CUR_VAL;
                pB2CAUTOMAKEEXPRESSInfo.V_MSG = "";
                pB2CAUTOMAKEEXPRESSInfo = carryBLL.Proc_makekdd(pB2CAUTOMAKEEXPRESSInfo, ref returnMessage);
                // returnMessage is the same variable the loop used, so any non-empty value here is
                // returned as a failure, whichever call left it.
                if (!string.IsNullOrEmpty(returnMessage))
                {
                    return new ResultClass() { ErrorMsg = returnMessage, SuccFlag = -1 };
                }

                // A literal "null" in V_MSG is treated like an empty message.
                if (!string.IsNullOrEmpty(pB2CAUTOMAKEEXPRESSInfo.V_MSG) && pB2CAUTOMAKEEXPRESSInfo.V_MSG != "null")
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = pB2CAUTOMAKEEXPRESSInfo.V_MSG };
                }

                #endregion
            }
            catch (Exception ex)
            {
                // An exception at any point returns -1 with its message. Orders already reviewed
                // earlier in the loop keep their new status.
                resultPrice.SuccFlag = -1;
                resultPrice.ErrorMsg = ex.Message;
                return resultPrice;
            }
            // Success is reported only after every order and the express-order step have passed.
            resultPrice.SuccFlag = 0;
            return resultPrice;
            
        }

        /// <summary>
        /// Wraps the order types from AOrderBLL in a successful ResultClass.
        /// </summary>
        private ResultClass getOederType()
        {
            AOrderBLL orderBll = new AOrderBLL();
            return new ResultClass() { SuccFlag = 0, BackObject = orderBll.getOederType() };
        }
    }
}
