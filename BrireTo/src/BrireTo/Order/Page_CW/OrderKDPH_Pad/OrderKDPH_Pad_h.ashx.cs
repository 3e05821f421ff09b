/*
 * Handles one AJAX endpoint whose "op" parameter selects one of three actions.
 * "GetSuperMarketPHList" returns a DataTable of status-8 order headers. "GetSuperMarketPHListItem"
 * returns one order's line items. "PH" checks a verification code and then takes the order through
 * a fixed sequence: set step 3, report the shipment to the ERP, then confirm. Any failure after
 * step 3 sets the order back to step 8. All other inputs are read straight from the query string.
 */
using System;
using System.Web;
using System.Data;
namespace BrireTo.Order.Page_CW.OrderKDPH_Pad
{
    using BaseUtilsNew;
    using BrireTo.Order.BLL;
    using BrireTo.Order.EntifyModel;
    using BrireTo.Order.Model;
    public class OrderKDPH_Pad_h : BasePage_h
    {
        /// <summary>
        /// Holds the last "op" value read in Page_Load. An empty string falls through to the
        /// invalid-type result.
        /// </summary>
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {
            var pageIndex = System.Web.HttpContext.Current.Request.QueryString["pageIndex"];
            var pageSize = System.Web.HttpContext.Current.Request.QueryString["PageSize"];
            // A single box that takes either a phone number or an order number. The length check
            // below decides which field the value fills.
            var Mphone_Dhdbh = System.Web.HttpContext.Current.Request.QueryString["Mphone_Dhdbh"];
            var Dhdbhitem = System.Web.HttpContext.Current.Request.QueryString["Dhdbhitem"];
            var PH_dhdbh = System.Web.HttpContext.Current.Request.QueryString["PH_dhdbh"];
            var PH_Yzm = System.Web.HttpContext.Current.Request.QueryString["PH_Yzm"];
            String MPHONE = "";
            String JLBH = "";
            if (Mphone_Dhdbh != null)
            {
                // An 11-character value goes into JLBH, which is passed as ShowData's third
                // argument, so it sets itemInfo.SHRMPHONE. Any other length goes into MPHONE,
                // passed fourth, so it sets itemInfo.JLBH. A null value leaves both empty.
                if (Mphone_Dhdbh.Length == 11)
                {
                    JLBH = Mphone_Dhdbh;
                }
                else
                {
                    MPHONE = Mphone_Dhdbh;
                }
            }
            if (op == "GetSuperMarketPHList")
            {
                // Int32.Parse throws if pageIndex or PageSize is missing or not numeric. Nothing
                // in this method catches that exception.
                return ShowData(Int32.Parse(pageIndex), Int32.Parse(pageSize), JLBH, MPHONE);
            }
            else if (op == "GetSuperMarketPHListItem")
            {
                return ShowDataItem(Dhdbhitem);
            }
            else if (op == "PH")//增加配货功能
            {
                return ChaoshiPhSH(PH_dhdbh, PH_Yzm);
            }
            else
            {
                // Any unrecognised op, including a missing one, gets a Requesterror result rather
                // than an exception.
                return new ResultClass()
                {
                    SuccFlag = ResultType.Requesterror,
                    ErrorMsg = "无效type"
                };
            }
        }
        /// <summary>
        /// 获取超市配货头信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="PageSize"></param>
        /// <param name="SHRMPHONE"></param>
        /// <param name="dhdbh"></param>
        /// <returns></returns>
        public object ShowData(int pageIndex, int PageSize, string SHRMPHONE, string dhdbh)
        {
            PageSize = -1;

            try
            {
                var aOrder = new AOrderBLL();

                B2C_DHDInfo itemInfo = new B2C_DHDInfo();
                string sKDFS = "0";

                string sCKDM = "";
                string sCMC = "";
                string sKHDM = "";
                string sKHMC = "";
                string SSFQY = "";
                string SYH = "";
                string sBMID = "";

                // Only orders with status "8" are listed.
                itemInfo.STATUS = "8";
                itemInfo.SHRMPHONE = SHRMPHONE;
                itemInfo.JLBH = dhdbh;
                string sWLGS = "";

                DataTable itemTable = null;

                // The query is always called with -1, -1 for its first two arguments, whatever
                // page values were requested. The other filters are empty strings, except sKDFS
                // "0", the current user's PERSON_ID and a final "1".
                itemTable = aOrder.kdph_Getdhd_CSPHHZD(-1, -1, itemInfo,
                sCKDM, sCMC, sKHDM, sKHMC, sKDFS,
                SSFQY, SYH, sBMID, sWLGS, CurrentUsr.PERSON_ID.ToString(),"1");

                return itemTable;
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and the caller receives null instead of a
                // table.
                Log.Error("OrderKDPH_Pad_h.ashx-ShowData-", ex);
            }
            return null;
        }
        /// <summary>
        /// 获取超市配货明细
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public object ShowDataItem(string jlbh)
        {
            var aOrder = new AOrderBLL();

            B2C_DHDInfo itemInfo = new B2C_DHDInfo();

            itemInfo.STATUS = "8";
            itemInfo.JLBH = jlbh;
            DataTable dt = new DataTable();
            // An empty jlbh returns a new DataTable with no columns or rows. A null jlbh is not
            // equal to "", so it still reaches the queries.
            if (jlbh != "")
            {
                // kdph_Getdhdsh runs before the items are read, and its return value is ignored.
                aOrder.kdph_Getdhdsh(itemInfo);
                dt = aOrder.kdph_Getdhditem(itemInfo);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A DBNull cell converts to an empty string, so both null and blank SJJHSL
                    // cells take the SPSL value. For example, SPSL 5 with an empty SJJHSL gives
                    // SJJHSL 5.
                    if (string.IsNullOrEmpty(dt.Rows[i]["SJJHSL"].ToString()))
                    {
                        dt.Rows[i]["SJJHSL"] = dt.Rows[i]["SPSL"];
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// 超市配货
        /// </summary>
        /// <param name="dhdbh"></param>
        /// <param name="yzm"></param>
        /// <returns></returns>
        public BaseUtilsNew.ResultClass ChaoshiPhSH(string dhdbh, string yzm)
        {
            var result = new ResultClass();

            // -1 marks failure. Only a successful Set_DHD_QRSH changes it to 0.
            result.SuccFlag = -1;
            Log.Info("超市配货", dhdbh);

            var aOrder = new AOrderBLL();
            var detailpsdjh = new DataTable();
            string msg = "";

            string yzmOld = aOrder.Get_CSPHHZD_YZM(dhdbh);

            // The code is compared by exact string equality, so case and whitespace must match the
            // stored code.
            if (yzmOld != yzm) {
                result.SuccFlag = -1;
                result.ErrorMsg = dhdbh + "-验证码输入有误";
                return result;
            }

            // STEP "3" is the step this method advances the order to; the rollbacks below set "8"
            // instead.
            B2C_DHDZTInfo status = new B2C_DHDZTInfo
            {
                JLBH = dhdbh,
                CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID,
                CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME,
                STEP = "3"
            };

            //设置为已发货且更新订单状态
            if (!aOrder.OrderHandle(status, ref msg, 3.ToString()))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = dhdbh + "-" + dhdbh + "订单状态更新失败";
                return result;
            }

            string json = "";
            var erpBLL = new ErpBLL();
            // The ERP shipment call fills json with its response, which becomes the error message
            // if the call fails.
            var flag = erpBLL.ErpOrderFaHuo(dhdbh, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, out json);

            if (!flag)
            {
                //设置回退
                status.STEP = "8";
                aOrder.OrderHandle(status, ref msg, 8.ToString());
                result.ErrorMsg = json;
                return result;
            }

            // An empty detailpsdjh table is passed in.
            flag = aOrder.Set_DHD_QRSH(dhdbh, CurrentUsr, detailpsdjh, ref msg);

            if (flag)
            {
                result.SuccFlag = 0;
            }
            else
            {
                //设置回退
                B2C_DHDZTInfo status1 = new B2C_DHDZTInfo
                {
                    JLBH = dhdbh,
                    CZR = CurrentUsr == null ? "0" : CurrentUsr.PERSON_ID,
                    CZRMC = CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME,
                    STEP = "8"
                };
                aOrder.OrderHandle(status1, ref msg, 8.ToString());
            }
            // ErrorMsg is set to whatever message the last OrderHandle or Set_DHD_QRSH call left,
            // even when SuccFlag is 0.
            result.ErrorMsg = msg;

            return result;
        }
    }
}
