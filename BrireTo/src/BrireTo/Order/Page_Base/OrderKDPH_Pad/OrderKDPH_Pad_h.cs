/*
 * Answers requests chosen by the op parameter, returning plain objects from Page_Load. There are
 * three operations: an order list filtered with STATUS '8', the item rows of one order, and
 * confirmation of one order with a verification code. Page_Load stores op and calls ReturnInfoStr,
 * which reads every query-string value up front and dispatches to ShowData, ShowDataItem or
 * ChaoshiPhSH. Each of those creates its own AOrderBLL, so requests share nothing beyond opType.
 * Confirmation is an ordered chain of status, ERP and receipt calls, and a failure after the first
 * status change writes a POSCancel step back.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web;
using System.Web.Services;

namespace BrireTo.Order.Page_Base.OrderKDPH_Pad
{
    /// <summary>
    /// OrderKDPH_Pad_h 的摘要说明
    /// </summary>
    public class OrderKDPH_Pad_h : BasePage_h
    {
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            // A missing op becomes an empty string, which matches no branch in ReturnInfoStr and
            // so gets the Requesterror result.
            this.opType = context.Request.Params["op"] == null ? string.Empty : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {


            // Every value is read from the query string only, so parameters sent in a form body
            // are not seen here.
            string pageIndex = HttpContext.Current.Request.QueryString["pageIndex"];
            string PageSize = HttpContext.Current.Request.QueryString["PageSize"];
            string Mphone_Dhdbh = HttpContext.Current.Request.QueryString["Mphone_Dhdbh"];
            string Dhdbhitem = HttpContext.Current.Request.QueryString["Dhdbhitem"];
            string PH_dhdbh = HttpContext.Current.Request.QueryString["PH_dhdbh"];
            string PH_Yzm = HttpContext.Current.Request.QueryString["PH_Yzm"];
            string SHRMPHONE = "";
            string dhdbh = "";
            // The search box is split by length: an 11-character value goes to dhdbh and any other
            // length goes to SHRMPHONE. ShowData declares these two parameters in the opposite
            // order, so the 11-character value lands in dhdInfo.SHRMPHONE and other values land in
            // dhdInfo.JLBH. For example, '12345678901' filters on SHRMPHONE. A missing value
            // leaves both filters empty.
            if (Mphone_Dhdbh != null)
            {
                if (Mphone_Dhdbh.Length == 11)
                {
                    dhdbh = Mphone_Dhdbh;
                }
                else
                {
                    SHRMPHONE = Mphone_Dhdbh;
                }
            }
            if (op == "GetSuperMarketPHList")
            {
                // pageIndex and PageSize must both be integer strings here. int.Parse throws on
                // null or non-numeric text, and no try block surrounds this call.
                return ShowData(int.Parse(pageIndex), int.Parse(PageSize), dhdbh, SHRMPHONE);
            }
            else if (op == "GetSuperMarketPHListItem")
            {
                return ShowDataItem(Dhdbhitem);
            }
            else if (op == "PH")
            {
                return ChaoshiPhSH(PH_dhdbh, PH_Yzm);
            }
            else
            {
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }

        }
        /// <summary>
        /// Builds a B2C_DHDInfo filter with STATUS '8' and the two search values, then returns the
        /// DataTable from kdph_Getdhd_CSPHHZD. The query is scoped by the current user's PERSON_ID,
        /// with '1' as its last argument and -1 as its first two arguments whatever the caller
        /// sent. Any exception, including one from a null CurrentUsr, is logged and null is
        /// returned.
        /// </summary>
        public object ShowData(int pageIndex, int PageSize, string SHRMPHONE, string dhdbh)
        {
            PageSize = -1;
            try
            {
                AOrderBLL dhdBll = new AOrderBLL();
                B2C_DHDInfo dhdInfo = new B2C_DHDInfo();
                string HZ = "0";
                string szdz = "";
                string area = "";
                string danju = "";
                string earliestTime = "";
                string latestTime = "";
                string scdb = "";
                string ztddid = "";
                string dhly = "";
                dhdInfo.STATUS = "8";
                dhdInfo.SHRMPHONE = SHRMPHONE;
                dhdInfo.JLBH = dhdbh;
                
                DataTable dt = null;
                dt = dhdBll.kdph_Getdhd_CSPHHZD(-1, -1, dhdInfo, area, earliestTime, latestTime, ztddid,HZ, danju, scdb, szdz, dhly, CurrentUsr.PERSON_ID.ToString(),"1");


                return dt;
            }
            catch (Exception ex)
            {
                Log.Error("OrderKDPH_Pad_h.ashx-ShowData-", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the item rows of one order filtered with STATUS '8'. kdph_Getdhdsh runs first on
        /// the same filter. An empty jlbh returns an empty DataTable without calling AOrderBLL.
        /// </summary>
        public object ShowDataItem(string jlbh)
        {
            AOrderBLL dhdBll = new AOrderBLL();
            B2C_DHDInfo dhdInfo = new B2C_DHDInfo();
            dhdInfo.STATUS = "8";
            dhdInfo.JLBH = jlbh;
            DataTable dh = new DataTable();
            if (jlbh != "")
            {
                dhdBll.kdph_Getdhdsh(dhdInfo);
                dh = dhdBll.kdph_Getdhditem(dhdInfo);
                for (int i = 0; i < dh.Rows.Count; i++)
                {
                    // Rows with an empty SJJHSL take their SPSL value. A row with SJJHSL empty and
                    // SPSL 5 is returned with SJJHSL 5, and rows that already have a value keep
                    // it.
                    if (string.IsNullOrEmpty(dh.Rows[i]["SJJHSL"].ToString()))
                    {
                        dh.Rows[i]["SJJHSL"] = dh.Rows[i]["SPSL"];
                    }
                }
            }
            return dh;
        }

        /// <summary>
        /// Confirms one order in four steps, each needing the previous one to succeed: the
        /// verification code check, OrderHandle to the POSOutbound step, ErpOrderFaHuo, then
        /// Set_DHD_QRSH. SuccFlag stays -1 unless the last step succeeds, when it becomes 0.
        /// </summary>
        public ResultClass ChaoshiPhSH(string dhdbh, string yzm)
        {
            ResultClass result = new ResultClass();
            result.SuccFlag = -1;
            Log.Info("超市配货", dhdbh);
            AOrderBLL aOrderBLL = new AOrderBLL();
            DataTable dt = new DataTable();
            string msg = "";

            
            string yzmDb = Convert.ToString(aOrderBLL.Get_CSPHHZD_YZM(dhdbh));
            // An empty code is rejected even when the stored code is also empty. Otherwise the
            // code must equal the stored value exactly.
            if (string.IsNullOrEmpty(yzm) || yzm != yzmDb)
            {
                result.ErrorMsg = dhdbh + "-验证码错误";
                return result;
            }

            // CZR and CZRMC fall back to '0' and '' when nobody is signed in. The step is recorded
            // as the integer text of DHD_Status.POSOutbound.
            if (!aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID, CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSOutbound).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSOutbound).ToString()))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = dhdbh + "-此快递单发货失败，" + dhdbh + "订单状态更新失败";
                return result;
            }
            string res = "";
            // If the ERP shipment fails, the order is moved to the POSCancel step and the ERP
            // message res is returned. The outcome of that cancel call does not change the
            // response.
            if (!new ErpBLL().ErpOrderFaHuo(dhdbh, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, out res))
            {
                aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID, CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSCancel).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSCancel).ToString());
                result.ErrorMsg = res;
                return result;
            }
            if (aOrderBLL.Set_DHD_QRSH(dhdbh, CurrentUsr, dt, ref msg))
            {
                result.SuccFlag = 0;
            }
            else
            {
                // A failed Set_DHD_QRSH also moves the order to the POSCancel step.
                aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID, CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSCancel).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSCancel).ToString());
            }
            // msg, filled by the OrderHandle and Set_DHD_QRSH calls, is returned on success as
            // well as on failure.
            result.ErrorMsg = msg;
            return result;
        }

    }
}
