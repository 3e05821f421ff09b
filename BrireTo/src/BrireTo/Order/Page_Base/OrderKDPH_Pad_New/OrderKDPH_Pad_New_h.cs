
/*
 * Handles requests dispatched by op. There are four operations: an order list, the item rows of
 * one order, a check of the signed-in user, and confirmation of an order with a verification code.
 * Page_Load stores op and calls ReturnInfoStr, which reads all parameters through
 * WebRequest.GetRequestParam and takes the operator id from CurrentUsr, empty when nobody is
 * signed in. That operator id scopes the list query and, in ChaoshiPhSH, is used to look up the
 * operator's name into the userinfo field, which the later status, ERP and receipt calls read.
 * Results are ResultClass objects, except item lists, which are a bare DataTable.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using BaseUtilsNew;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;

namespace BrireTo.Order.Page_Base.OrderKDPH_Pad_New
{
    /// <summary>
    /// OrderKDPH_Pad_New_h 的摘要说明
    /// </summary>
    public class OrderKDPH_Pad_New_h : BasePage_h
    {
        private string opType = "";
        /// <summary>
        /// ChaoshiPhSH fills this field with the operator's id and name for the current request. It
        /// is the identity passed to every later step of that method.
        /// </summary>
        public XTCZYInfo userinfo = new XTCZYInfo();
        public override object Page_Load(HttpContext context)
        {
            this.opType = context.Request.Params["op"] == null ? string.Empty : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string op)
        {


            string pageIndex =BaseUtilsNew.WebRequest.GetRequestParam("pageIndex");
            string PageSize =BaseUtilsNew.WebRequest.GetRequestParam("PageSize");
            string Mphone_Dhdbh = BaseUtilsNew.WebRequest.GetRequestParam("Mphone_Dhdbh");
            string Dhdbhitem = BaseUtilsNew.WebRequest.GetRequestParam("Dhdbhitem");
            string PH_dhdbh = BaseUtilsNew.WebRequest.GetRequestParam("PH_dhdbh");
            string PH_Yzm = BaseUtilsNew.WebRequest.GetRequestParam("PH_Yzm");


            string person_id = BaseUtilsNew.WebRequest.GetRequestParam("person_id");
            string token = BaseUtilsNew.WebRequest.GetRequestParam("token");


            string SHRMPHONE = "";
            // The whole Mphone_Dhdbh value is used as the search term without any length check. It
            // reaches ShowData as dhdbh and filters on JLBH.
            if (Mphone_Dhdbh != null)
            {
                SHRMPHONE = Mphone_Dhdbh;
               
            }
            // operatorId is empty when CurrentUsr is null. It is passed to the list, item and
            // confirm methods.
            string operatorId = CurrentUsr == null ? string.Empty : CurrentUsr.PERSON_ID;
            if (op == "Getvalidate")
            {
                return Validate(person_id,token);
            }

            else if (op == "GetSuperMarketPHList")
            {
                return ShowData(SHRMPHONE, operatorId);
            }
            else if (op == "GetSuperMarketPHListItem")
            {
                return ShowDataItem(Dhdbhitem, operatorId);
            }
            else if (op == "PH")
            {
                return ChaoshiPhSH(PH_dhdbh, PH_Yzm, operatorId);
            }
            else
            {
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }

        }


        /// <summary>
        /// Reports SuccFlag 0 only when a user is signed in and that user's PERSON_ID equals
        /// person_id. Any other case gives SuccFlag 1, including an exception, which is logged
        /// first.
        /// </summary>
        public  ResultClass Validate(string person_id,string token)
        { 
            ResultClass result = new ResultClass();
           
            try
            {
                if (CurrentUsr != null && CurrentUsr.PERSON_ID == person_id)
                {
                    result.SuccFlag = 0;
                }
                else
                {
                    result.SuccFlag = 1;
                }
                return result;

            }
            catch (Exception ex)
            {
                Log.Error("OrderKDPH_Pad_h.ashx-Validate-", ex);
                result.SuccFlag = 1;
                return result;
            }

        }

        /// <summary>
        /// Queries orders with STATUS '2' and JLBH set to the search term, scoped by person_id,
        /// with '1,3' as the last argument and -1 as the first two. A non-empty table is returned
        /// in BackObject with SuccFlag 0. A null or empty table gives SuccFlag 1 and the 没有相关的订单
        /// message. An exception gives SuccFlag 1 after logging.
        /// </summary>
        public ResultClass ShowData(string dhdbh, string person_id)
        {
            ResultClass result = new ResultClass();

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
                dhdInfo.STATUS = "2";
                dhdInfo.JLBH = dhdbh;

                DataTable dt = null;
                dt = dhdBll.kdph_Getdhd_CSPHHZD(-1, -1, dhdInfo, area, earliestTime, latestTime, ztddid, HZ, danju, scdb, szdz, dhly, person_id,"1,3");

                if (dt!=null&& dt.Rows.Count>0)
                {
                    result.SuccFlag = 0;
                    result.BackObject = dt;
                }
                else
                {
                    result.SuccFlag = 1;
                    result.ErrorMsg="没有相关的订单";
                   
                
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("OrderKDPH_Pad_h.ashx-ShowData-", ex);
                result.SuccFlag = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the item rows of one order filtered with STATUS '2', after running kdph_Getdhdsh
        /// on the same filter. An empty jlbh gives an empty DataTable without calling AOrderBLL.
        /// </summary>
        public object ShowDataItem(string jlbh,string person_id)
        {
            AOrderBLL dhdBll = new AOrderBLL();
            B2C_DHDInfo dhdInfo = new B2C_DHDInfo();
            dhdInfo.STATUS = "2";
            dhdInfo.JLBH = jlbh;
            DataTable dh = new DataTable();
            if (jlbh != "")
            {
                dhdBll.kdph_Getdhdsh(dhdInfo);
                dh = dhdBll.kdph_Getdhditem(dhdInfo);
                // Every row's SJJHSL is reset to '0' whatever the database returned, so a row read
                // with SJJHSL 4 is sent back as '0'.
                for (int i = 0; i < dh.Rows.Count; i++)
                {
                    dh.Rows[i]["SJJHSL"] = "0";
                }
            }
            return dh;
        }

        /// <summary>
        /// Confirms an order in this order: load the operator's name, compare the verification
        /// code, OrderHandle to POSOutbound, ErpOrderFaHuo, Set_DHD_QRSH, then setMSMQ_wx. A
        /// failure after the POSOutbound step sends the order to POSCancel. SuccFlag is 0 only when
        /// Set_DHD_QRSH succeeds.
        /// </summary>
        public ResultClass ChaoshiPhSH(string dhdbh, string yzm, string person_id)
        {
            ResultClass result = new ResultClass();
            result.SuccFlag = -1;
            Log.Info("超市配货", dhdbh);
            AOrderBLL aOrderBLL = new AOrderBLL();







            // person_id is the operatorId from ReturnInfoStr, so it is empty when nobody is signed
            // in. GetRyxx must return at least one row with a PERSON_NAME column. With no rows,
            // Rows[0] throws and the exception leaves this method with no ResultClass.
            DataTable infom = aOrderBLL.GetRyxx(person_id);


            userinfo.PERSON_ID = person_id;
            userinfo.PERSON_NAME = infom.Rows[0]["PERSON_NAME"].ToString();





            DataTable dt = new DataTable();
            string msg = "";

            string yzme = aOrderBLL.Get_CSPHHZD_YZM(dhdbh);

            // Any difference between the stored code and yzm stops here with SuccFlag -1, before
            // any status change.
            if (yzme != yzm)
            {
                result.SuccFlag = -1;
                result.ErrorMsg = dhdbh + "-验证码输入有误";
                return result;
            }

            if (!aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = userinfo == null ? "0" : userinfo.PERSON_ID, CZRMC = userinfo == null ? "" : userinfo.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSOutbound).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSOutbound).ToString()))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = dhdbh + "-此快递单发货失败，" + dhdbh + "订单状态更新失败";
                return result;
            }
            string res = "";
            if (!new ErpBLL().ErpOrderFaHuo(dhdbh, userinfo.PERSON_ID, userinfo.PERSON_NAME, out res))
            {
                aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = userinfo == null ? "0" : userinfo.PERSON_ID, CZRMC = userinfo == null ? "" : userinfo.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSCancel).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSCancel).ToString());
                result.ErrorMsg = res;
                return result;
            }
            // setMSMQ_wx is reached only after the receipt step succeeds, so an order moved to
            // POSCancel by the else branch does not reach it.
            if (aOrderBLL.Set_DHD_QRSH(dhdbh, userinfo, dt, ref msg))
            {
                aOrderBLL.setMSMQ_wx(dhdbh);
                result.SuccFlag = 0;
            }
            else
            {
                aOrderBLL.OrderHandle(new B2C_DHDZTInfo() { JLBH = dhdbh, CZR = userinfo == null ? "0" : userinfo.PERSON_ID, CZRMC = userinfo == null ? "" : userinfo.PERSON_NAME, STEP = Convert.ToInt32(DHD_Status.POSCancel).ToString() }, ref msg, Convert.ToInt32(DHD_Status.POSCancel).ToString());
            }
            // msg from the status and receipt calls is returned on success too.
            result.ErrorMsg = msg;
            return result;
        }

    }
}
