/*
 * Backs the order-review page. Page_Load stores the op parameter, and ReturnInfoStr dispatches it
 * to listing orders awaiting review, approving or cancelling a batch of order numbers, or loading
 * order types and the store list. Approval runs each order through a fixed chain. Depending on
 * DDLY and configuration, that chain starts with an Alipay step and an order submission, then runs
 * a member check, an ERP check and, for one channel, a platform check, and ends with the status
 * change through AOrderBLL.OrderHandle. Approval and cancellation both stop at the first order
 * that fails, reporting SuccFlag -1 with the message in ErrorMsg.
 */
using System;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using System.Data;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using BrireTo.Order.EntifyModel;
using System.Configuration;

namespace BrireTo.Order.Page_Base.OrderCheck
{
    public class OrderCheck_h : BasePage_h
    {
        #region 全局变量
        private string opType = "";
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        #endregion
        public override object Page_Load(System.Web.HttpContext context)
        {
            // Stores op in the opType field, with a missing parameter as an empty string;
            // ReturnInfoStr compares that field rather than its argument, which holds the same
            // value.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {
            if (opType == "getlist")
            {
                // param is a JSON OrderSrchInfo; an absent param becomes an empty string.
                string _param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return GetOrderList(_pageSize, _pageIndex, _param);
            }
            else if (opType == "checkorders")
            {
                string _checkjlbhs = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                return CheckOrder(_checkjlbhs);
            }
            else if (opType == "cancelorders")
            {
                string _cancelOrders = HttpContext.Current.Request.Params["jlbhs"] == null ? "" : HttpContext.Current.Request.Params["jlbhs"].ToString();
                return CancelOrder(_cancelOrders);
            }
            else if (opType == "getOederType")
            {
                return getOederType();
            }
            else if (opType == "getMDList")//获取门店列表
            {
                return GetB2CMDList();
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// 查询待审核订单页面列表数据
        /// </summary>
        /// <param name="pageSize">显示行数</param>
        /// <param name="pageIndex">页码</param>
        /// <returns></returns>
        public ResultClass GetOrderList(int pageSize, int pageIndex, string param)
        {
            // Only a page size below -1 is replaced; with the constant 20 it stays 20.
            pageSize = pageSize < -1 ? _pageSize : pageSize;
            OrderSrchInfo _osrch = Newtonsoft.Json.JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
            // The pageIndex argument is overwritten by PAGE from the search JSON.
            pageIndex = _osrch.PAGE;

            if (!string.IsNullOrEmpty(_osrch.DHRQ_E))
            {
                // Parsing happens outside the try, so an unparsable end date throws out of the
                // handler instead of returning SuccFlag -1; an end of day D at midnight becomes
                // midnight of D+1, written back in the server culture's format.
                DateTime _endTime = DateTime.Parse(_osrch.DHRQ_E);
                _osrch.DHRQ_E = _endTime.AddDays(1).ToString();
            }

            try
            {
                AOrderBLL _orderBll = new AOrderBLL();
                // Count and page come from two separate calls with the same criteria and user.
                int _total = _orderBll.GetOrderCheckCount(_osrch, CurrentUsr);
                DataTable _dt = _orderBll.GetOrderCheckList(pageSize, pageIndex, _osrch, CurrentUsr);
                return new ResultClass { BackObject = new { total = _total, list = _dt }, SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }


        public ResultClass GetB2CMDList()
        {
            ResultClass result = new ResultClass();
            ProductBLL productBll = new ProductBLL();
            DataTable dt = null;
            // The store list comes from ProductBLL.GetHyBmQx for the current user and is returned
            // with SuccFlag 0 even when null.
            dt = productBll.GetHyBmQx(-1, -1, "", "", CurrentUsr);


            result.SuccFlag = 0;
            result.BackObject = dt;
            return result;
        }

        /// <summary>
        /// 订单审核
        /// </summary>
        /// <param name="_jlbhs">订单编号</param>
        /// <returns></returns>
        public ResultClass CheckOrder(string _jlbhs)
        {
            // jlbhs must be a JSON array of order numbers; an empty array is rejected before any
            // order is touched.
            string[] _jlbhArray = Newtonsoft.Json.JsonConvert.DeserializeObject(_jlbhs, typeof(string[])) as string[];
            string _msg = "";
            AOrderBLL _abll = new AOrderBLL();
            ResultClass result = new ResultClass();
            if (_jlbhArray.Length == 0)
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "请先选择一条记录";
                return result;
            }

            try
            {
                bool _targetFlag = false;
                // Orders are handled one at a time in array order; the first failure returns at
                // once, so orders earlier in the array keep every step already done.
                for (int i = 0; i < _jlbhArray.Length; i++)
                {
                    //是否是跨境购订单
                    B2C_DHDInfo _dhdInfo = new B2C_DHDInfo();
                    _dhdInfo.JLBH = _jlbhArray[i];
                    // Takes the first record found for the number; no match makes the index throw,
                    // which the catch turns into SuccFlag -1.
                    _dhdInfo = _abll.SelectB2C_DHD(_dhdInfo)[0];
                    if (_dhdInfo.DDLY == "5")
                    {

                        // The extra steps run only when DDLY is "5" and the kjg app setting equals
                        // szml; a missing setting reads as empty and skips them.
                        string kjg = System.Configuration.ConfigurationSettings.AppSettings["kjg"] == null ? "" : System.Configuration.ConfigurationSettings.AppSettings["kjg"].ToString();

                        if (kjg != "" && kjg == "szml")
                        {
                            // Reads HWGFS from the first row of Get_hwgFkfsxx; an empty table
                            // throws here.
                            string _hwgfs = _abll.Get_hwgFkfsxx(_jlbhArray[i]).Rows[0]["HWGFS"].ToString();

                            // Both numbers stay empty when the Alipay step below is skipped and
                            // are passed to Hwg_Order_apply that way.
                            string _orderid = ""; string _paymenttransactionid = "";
                            // The Alipay step runs only for HWGFS "02", and is skipped once
                            // isAlipayacquire reports true for the order.
                            if (_hwgfs == "02" && !_abll.isAlipayacquire(_jlbhArray[i]))
                            {

                                if (_abll.alipay_acquire(_jlbhArray[i], ref _msg, ref _orderid, ref _paymenttransactionid))
                                {
                                    // Success is logged as step "0" with the two returned numbers
                                    // joined by |; a failure returns without writing a log entry.
                                    _abll.InsertB2C_DHDKJZT(_jlbhArray[i], "0", true, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, "支付宝报关接口成功|" + _orderid + "|" + _paymenttransactionid);

                                }
                                else
                                {
                                    result.SuccFlag = -1;
                                    result.ErrorMsg = "订单" + _jlbhArray[i] + "支付宝提交错误：" + _msg;
                                    return result;
                                }
                            }

                            // On a retry, if Alipay was already declared, Hwg_Order_apply reads
                            // the numbers kept with its step.
                            if (!_abll.IsHwgStatus(_jlbhArray[i]))
                            {
                                // Both outcomes are logged as step "1", with a true or false flag
                                // and, on failure, the returned message.
                                if (_abll.Hwg_Order_apply(_jlbhArray[i], _orderid, _paymenttransactionid, ref _msg))
                                {
                                    _abll.InsertB2C_DHDKJZT(_jlbhArray[i], "1", true, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, "海外购订单提交");
                                }
                                else

                                {
                                    _abll.InsertB2C_DHDKJZT(_jlbhArray[i], "1", false, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, _msg);
                                    result.SuccFlag = -1;
                                    result.ErrorMsg = "订单" + _jlbhArray[i] + "跨境购提交错误：" + _msg;
                                    return result;
                                }
                            }
                        }
                    }
                    //会员审核
                    CrmBLL _crmbll = new CrmBLL();
                    // The member check runs for every order, after the extra steps when they
                    // apply.
                    if (!_crmbll.CrmOrderCheck(_jlbhArray[i], ref _msg))
                    { result.SuccFlag = -1; result.ErrorMsg = _msg; return result; }


                    //erp审核
                    ErpBLL _erpbll = new ErpBLL();
                    // ErpOrderCheck sets _msg through out, replacing any earlier message.
                    if (!_erpbll.ErpOrderCheck(_jlbhArray[i], out _msg))
                    { result.SuccFlag = -1; result.ErrorMsg = _msg; return result; }


                    // Orders with CHANNEL_CODE "200006" also go through CanDaoOrderCheck, keyed by
                    // CHANNEL_JLBH and CompanyCode.
                    if (_dhdInfo.CHANNEL_CODE == "200006")
                    {

                        if (!bfplatLib.bfplatUtil.CanDaoOrderCheck(new bfplatLib.CandDaoOrderCheckRequest { orderId = _dhdInfo.CHANNEL_JLBH }, CompanyCode, ref _msg))
                        {
                            result.SuccFlag = -1; result.ErrorMsg = _msg; return result;
                        }
                    }
                    {
                        // This block is not an else of the channel check: every order that passed
                        // the checks above reaches the status update.
                        B2C_DHDZTInfo _en = new B2C_DHDZTInfo();
                        _en.JLBH = _jlbhArray[i];
                        _en.CZR = CurrentUsr.PERSON_ID;
                        _en.CZRMC = CurrentUsr.PERSON_NAME;
                        _en.FLAG = "1";
                        _en.STEP = "1";
                        _en.STATUS = "1";

                        {
                            AOrderBLL bll = new AOrderBLL();
                            // FLAG, STEP and STATUS are all "1", and OrderHandle gets "1" as its
                            // last argument; a false result stops the batch with its message.
                            _targetFlag = bll.OrderHandle(_en, ref _msg, "1");
                            if (!_targetFlag)
                            {
                                result.SuccFlag = -1;
                                result.ErrorMsg = _msg;
                                return result;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                result.SuccFlag = -1; result.ErrorMsg = ex.Message; return result;
            }
            // SuccFlag 0 is set only after every order has gone through all steps.
            result.SuccFlag = 0;
            return result;
        }


        /// <summary>
        /// 订单取消
        /// </summary>
        /// <param name="jlbhStr">订单编号</param>
        /// <returns></returns>
        private ResultClass CancelOrder(string jlbhStr)
        {
            // Same input rule as CheckOrder: a JSON array of order numbers, with an empty array
            // rejected.
            string[] _jlbhArray = Newtonsoft.Json.JsonConvert.DeserializeObject(jlbhStr, typeof(string[])) as string[];
            string _msg = "";
            AOrderBLL _abll = new AOrderBLL();
            ResultClass result = new ResultClass();
            if (_jlbhArray.Length == 0)
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "请先选择一条记录";
                return result;
            }

            try
            {
                for (int i = 0; i < _jlbhArray.Length; i++)
                {
                    // Each order goes through Set_DHD_ZZ with true and CompanyCode; the first
                    // failure returns the order number followed by the message, and orders before
                    // it stay as Set_DHD_ZZ left them.
                    if (!_abll.Set_DHD_ZZ(_jlbhArray[i], CurrentUsr, true, CompanyCode, ref _msg))
                    {
                        return new ResultClass { SuccFlag = -1, ErrorMsg = "取消失败,单号:" + _jlbhArray[i] + _msg };
                    }
                }
            }
            catch (Exception ex)
            {
                result.SuccFlag = -1; result.ErrorMsg = ex.Message; return result;
            }
            result.SuccFlag = 0;
            return result;
        }
        /// <summary>
        /// 获取订单类型
        /// </summary>
        /// <returns></returns>
        private ResultClass getOederType()
        {
            AOrderBLL abll = new AOrderBLL();
            // Returns AOrderBLL.getOederType with SuccFlag 0; an exception is not caught here.
            return new ResultClass { SuccFlag = 0, BackObject = abll.getOederType() };
        }
    }


}
