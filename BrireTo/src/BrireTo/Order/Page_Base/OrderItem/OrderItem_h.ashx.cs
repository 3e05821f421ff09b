/*
 * Answers the order-item page's ajax calls. BasePage_h.ProcessRequest checks that an operator is
 * signed in, then calls Page_Load, which reads "op" into opType, and ReturnInfoStr routes it to
 * one method per operation. Each method reads its own request parameters, usually the order number
 * jlbh, and calls AOrderBLL, or CarryBLL for tracking. The outcome is wrapped in a ResultClass,
 * which the base serializes as JSON: SuccFlag 0 on success, -1 with the BLL's error text on
 * failure, and Requesterror for an unknown op or a failed tracking lookup.
 */
using System;
using System.Data;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using Newtonsoft.Json;


namespace BrireTo.Order.Page_Base.OrderItem
{
    /// <summary>
    ///OrderItem_h 的摘要说明
    /// </summary>
    public class OrderItem_h : BasePage_h
    {
        /// <summary>
        /// Per-request state: Page_Load sets it before ReturnInfoStr reads it.
        /// </summary>
        private string opType = "";
        
        public override object Page_Load(HttpContext context)
        {
            // A missing "op" becomes "", which matches no branch and ends in the "无效type" error.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// Dispatches on opType; unknown ops return a request error.
        /// </summary>
        private object ReturnInfoStr(string op)
        {
            // The branches test the field opType rather than the op argument; they agree only
            // because Page_Load passes the field in.
            if (opType == "getOrder")
            {
                // A missing jlbh becomes "" and is passed to the BLL unchecked; this handler never
                // validates the order number.
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return ShowOrder(jlbh);
            }
            else if (opType == "getwuliu")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return ShowWuliu(jlbh);
            }
            else if (opType == "saveorder")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return SaveOrder(param);
            }
            else if (opType == "getczy")
            {
                // Needs no request parameters; the operator comes from the session via CurrentUsr.
                return Getczy();
            }
            else if (opType == "sd")
            {
                // issd must be "true" or "false", ignoring case; any other value makes
                // Boolean.Parse throw.
                Boolean issd = Boolean.Parse(HttpContext.Current.Request.Params["issd"] == null ? "false" : HttpContext.Current.Request.Params["issd"].ToString());
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return SD(issd, jlbh);
            }
            else if (opType == "xfyh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return XFYH(jlbh);
            }
            else if (opType == "qrsh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return Set_DHD_QRSH(jlbh);
            }
            else if (opType == "zz")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return Set_DHD_ZZ(jlbh);
            }
            else
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// 终止订单
        /// </summary>
        public ResultClass Set_DHD_ZZ(String jlbh)
        {
           
            AOrderBLL aOrderBLL = new AOrderBLL();
            string err = "";
            // err is filled by the BLL through ref and becomes ErrorMsg on failure; CurrentUsr and
            // CompanyCode both come from the m_AuthId credential.
            if (aOrderBLL.Set_DHD_ZZ(jlbh, CurrentUsr,true,CompanyCode, ref err))
            {
                // These results use the raw values 0 and -1 for SuccFlag rather than ResultType
                // members, as do the other BLL wrappers below.
                return new ResultClass() { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = err };
            }
        }

        /// <summary>
        /// 确认收货
        /// </summary>
        public ResultClass Set_DHD_QRSH(String jlbh)
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            string err = "";
            // fkfs is required; if it is missing, ToString on null throws before the BLL is
            // called.
            DataTable fkfs = JsonConvert.DeserializeObject(HttpContext.Current.Request.Params["fkfs"].ToString(), typeof(DataTable)) as DataTable;
            // The deserialized payment table goes to the BLL as is; no column check happens here.
            if (aOrderBLL.Set_DHD_QRSH(jlbh, CurrentUsr, fkfs, ref err))
            {
                return new ResultClass() { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = err };
            }
        }

        public ResultClass XFYH(String jlbh)
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            string err = "";
            // Unlike the others, this call sends only the order number and company code, not the
            // operator.
            if (aOrderBLL.xfyh(jlbh,CompanyCode, ref err))
            {
                return new ResultClass() { SuccFlag = 0 };
            }
            else
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = err };
            }
        }

        /// <summary>
        /// issd carries the current lock state: true unlocks the order (SD "0", locker cleared) and
        /// false locks it for the current user with the current time.
        /// </summary>
        public ResultClass SD(Boolean issd, string jlbh)
        {
            // Only JLBH and the four lock fields are set on the new record, and that record is
            // what UpdateB2C_DHD receives.
            B2C_DHDInfo B2C_DHDInfo = new B2C_DHDInfo();
            AOrderBLL aOrderBLL = new AOrderBLL();
            B2C_DHDInfo.JLBH = jlbh;
            if (issd)
            {
                B2C_DHDInfo.SD = "0";
                B2C_DHDInfo.SDR = "";
                B2C_DHDInfo.SDRMC = "";
                B2C_DHDInfo.SDRQ = "";
            }
            else
            {
                B2C_DHDInfo.SD = "1";
                // CurrentUsr is re-read here, but ProcessRequest only reaches Page_Load after it
                // was non-null, so the operator normally exists.
                B2C_DHDInfo.SDR = CurrentUsr.PERSON_ID;
                B2C_DHDInfo.SDRMC = CurrentUsr.PERSON_NAME;
                // The lock time is text in the server culture's default date format, not a fixed
                // pattern.
                B2C_DHDInfo.SDRQ = DateTime.Now.ToString();
            }
            if (aOrderBLL.UpdateB2C_DHD(B2C_DHDInfo))
            {
                return new ResultClass() { SuccFlag = 0 };
            }
            else
            {
                // The message follows the requested action: unlocking fails with "解锁失败", locking
                // with "锁定失败".
                return new ResultClass() { SuccFlag = -1, ErrorMsg = issd ? "解锁失败" : "锁定失败" };
            }
        }

        public ResultClass Getczy()
        {
            // The whole operator object (id, name, RYID, type) is returned for the page to use.
            return new ResultClass() { SuccFlag = 0, BackObject = CurrentUsr };
        }

        public ResultClass SaveOrder(string param)
        {
            // param holds one JSON object; wrapping it in brackets turns it into a one-row array
            // so it can load as a DataTable.
            DataTable _DataTable = JsonConvert.DeserializeObject('[' + param + ']', typeof(DataTable)) as DataTable;
            string err = "";
            AOrderBLL aOrderBLL = new AOrderBLL();
            Boolean flag = false;
            ResultClass myret = new ResultClass();
            // For an empty param the text "[]" loads as a table with no rows, so saving is skipped
            // and flag stays false.
            if (_DataTable != null && _DataTable.Rows.Count != 0)
            {
                // Adding these columns throws if param already has a CZR or CZRMC key. Only row 0
                // is stamped, which matches the single wrapped object.
                _DataTable.Columns.Add("CZR", typeof(System.String));
                _DataTable.Columns.Add("CZRMC", typeof(System.String));
                _DataTable.Rows[0]["CZR"] = CurrentUsr.PERSON_ID;
                _DataTable.Rows[0]["CZRMC"] = CurrentUsr.PERSON_NAME;
                flag = aOrderBLL.SaveOrderItem(_DataTable, out err);
            }
            // In that skipped case err is still "", so the reply is SuccFlag -1 with an empty
            // ErrorMsg.
            myret.SuccFlag = flag ? 0 : -1;
            myret.ErrorMsg = flag ? "" : err;
            return myret;
        }

        public ResultClass ShowOrder(string jlbh)
        {
            AOrderBLL aOrderBLL = new AOrderBLL();
            try
            {
                // A BLL exception is caught here, so the client gets SuccFlag -1 with the message
                // instead of the base's Requesterror, and it is not logged.
                var dt=aOrderBLL.GetOrderItem(jlbh);
                return new ResultClass() { SuccFlag = 0, BackObject = dt };
            }
            catch (Exception ex)
            {
                return new ResultClass() { SuccFlag = -1, ErrorMsg = ex.Message };
            }
        }

        /// <summary>
        /// Builds an HTML table of courier tracking for the order. An empty string means no order
        /// row or no tracking data; "没有相关信息" means no waybill or courier code.
        /// </summary>
        public ResultClass ShowWuliu(string jlbh)
        {
            try
            {
                AOrderBLL aOrderBLL = new AOrderBLL();
                CarryBLL CarryBLL = new CarryBLL();
                DataTable dt = new DataTable();
                dt = aOrderBLL.Get_DDdetail(jlbh);
                string rethtml = "";
                // With no order row rethtml stays "", so the reply is success with an empty
                // string.
                if (dt.Rows.Count > 0)
                {
                    // Both the waybill number and the courier code must be non-empty before the
                    // courier service is queried; otherwise the fixed "no information" text is
                    // returned.
                    if (dt.Rows[0]["PSDJH"].ToString() != "" && dt.Rows[0]["KDJKDM"].ToString() != "")
                    {
                        // Index 1 of the result holds the JSON tracking records.
                        string[] _str = CarryBLL.GetCarryInfo(dt.Rows[0]["KDJKDM"].ToString(), dt.Rows[0]["PSDJH"].ToString());
                        System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                        kdjl[] goods = null;
                        // If the service returns null, or its JSON yields no array, rethtml stays
                        // "" and the call still reports success.
                        if (_str != null)
                        {
                            goods = JsonConvert.DeserializeObject(_str[1], typeof(kdjl[])) as kdjl[];
                            if (goods != null)
                            {
                                rethtml = @"<table class='result-info2'>
                                                    <thead>
                                                    <tr>
                                                    <th class='row1'>内容</th>
                                                    <th class='row1'>最新时间</th>
                                                    </tr>
                                                    </thead>
                                                    <tbody>";
                                foreach (kdjl itm in goods)
                                {
                                    // Courier text is HTML-encoded because it comes from an
                                    // outside service and is inserted into markup.
                                    rethtml = rethtml + " <tr>" +
                                                           "<td>" + HttpUtility.HtmlEncode(itm.content) + "</td>" +
                                                           "<td style='text-align:center;'>" + HttpUtility.HtmlEncode(itm.updateTime) + "</td>" +
                                                           "</tr>";
                                }
                                // The table is closed only after at least the header was written,
                                // so callers get either a complete table or "".
                                rethtml = rethtml + " </tbody> </table>";
                            }
                        }
                    }
                    else
                    {
                        rethtml = "没有相关信息";
                    }
                }
                return new ResultClass() { SuccFlag = 0, BackObject = rethtml };
            }
            catch (Exception ex)
            {
                // Every failure, including a bad tracking JSON, collapses to one fixed message;
                // the exception itself is neither returned nor logged.
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "获取物流信息失败" };
            }
        }
        /// <summary>
        /// This hides rather than overrides BasePage_h.IsReusable. ASP.NET reads the property
        /// through IHttpHandler, which BasePage_h implements, so its own value, also false, is the
        /// one used.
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
