/*
 * Answers order-page requests by reading the "op" request parameter and routing it to one handler,
 * which gets the record number "jlbh" and, for some operations, a JSON row table, a lock flag or a
 * refund code and URL. Each handler creates its own AOrderBLL (ShowWuliu also a CarryBLL for
 * courier tracking), makes one business call and wraps the outcome in a ResultClass: SuccFlag 0 on
 * success, -1 with a message on failure. CurrentUsr and CompanyCode from the base page give the
 * operator and company to the calls that need them. No state is kept between requests except
 * opType, which Page_Load must set before dispatching.
 */
using System;
using System.Web;
using BrireTo.Order;
using BrireTo.Order.Model;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using System.Data;
using BaseUtilsNew;
using WebFileLoader;
using Newtonsoft.Json;
namespace BrireTo.Order.Page_JXCS.OrderItem
{
    /// <summary>
    /// OrderItem_h 的摘要说明
    /// </summary>
    public class OrderItem_h : BasePage_h
    {
        /// <summary>
        /// Operation name of the current request, set by Page_Load; ReturnInfoStr compares against
        /// this field and not its op argument, so the two must stay in step.
        /// </summary>
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            // A missing "op" becomes the empty string, which matches no branch and ends in the
            // request-error result at the bottom of ReturnInfoStr.
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        /// <summary>
        /// 处理接收到的信息，返回值用来响应前台
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private object ReturnInfoStr(string op)
        {
            // Each branch reads its own parameters from the current request, with the empty string
            // standing in for missing ones; the comparisons are exact and case-sensitive, so
            // "GetOrder" would not match.
            if (opType == "getOrder")
            {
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
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return SaveOrder(jlbh, param);
            }
            else if (opType == "getczy")
            {
                return Getczy();
            }
            else if (opType == "sd")
            {
                // A missing issd defaults to "false", which means lock; a value bool.Parse cannot
                // read (anything but true/false, in any case, with surrounding blanks allowed)
                // throws, and nothing in this class catches it.
                bool issd = bool.Parse(HttpContext.Current.Request.Params["issd"] == null ? "false" : HttpContext.Current.Request.Params["issd"].ToString());
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return this.SD(issd, jlbh);
            }
            else if (opType == "agree")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string opurl = HttpContext.Current.Request.Params["opurl"] == null ? "" : HttpContext.Current.Request.Params["opurl"].ToString();
                string code = HttpContext.Current.Request.Params["code"] == null ? "" : HttpContext.Current.Request.Params["code"].ToString();
                return this.AGREE(code, opurl, jlbh);
            }
            else if (opType == "reject")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                string opurl = HttpContext.Current.Request.Params["opurl"] == null ? "" : HttpContext.Current.Request.Params["opurl"].ToString();
                string code = HttpContext.Current.Request.Params["code"] == null ? "" : HttpContext.Current.Request.Params["code"].ToString();
                return this.REJECT(code, opurl, jlbh);
            }
            else if (opType == "xfyh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return XFYH(jlbh);
            }
            else if (opType == "qrsh")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                // The qrsh operation is served by setMTRefund, which takes only the record number.
                return setMTRefund(jlbh);
            }
            else if (opType == "zz")
            {
                string jlbh = HttpContext.Current.Request.Params["jlbh"] == null ? "" : HttpContext.Current.Request.Params["jlbh"].ToString();
                return this.Set_DHD_ZZ(jlbh);
            }
            else
            {
                // Any unrecognised op, the empty one included, returns a request-error ResultClass
                // with the message 无效type instead of throwing.
                return new ResultClass()
                {
                    SuccFlag = ResultType.Requesterror,
                    ErrorMsg = "无效type"
                };
            }
        }

        /// <summary>
        /// Passes the current user, a fixed true flag and the company code to the business method;
        /// when it returns false, the text it wrote into strMsg is sent back as the error.
        /// </summary>
        public ResultClass Set_DHD_ZZ(string jlbh)
        {
            AOrderBLL ab = new AOrderBLL();

            var strMsg = "";

            if (ab.Set_DHD_ZZ(jlbh, CurrentUsr, true, CompanyCode, ref strMsg))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = strMsg
                };
            }
        }

        public ResultClass Set_DHD_QRSH(string jlbh)
        {
            AOrderBLL ab = new AOrderBLL();

            var strMsg = "";

            // The "fkfs" parameter must be a JSON array that Json.NET can turn into a DataTable;
            // if it is absent, ToString on null throws before the business call.
            var table = JsonConvert.DeserializeObject(
                    HttpContext.Current.Request.Params["fkfs"].ToString(), typeof(DataTable)) as DataTable;

            if (ab.Set_DHD_QRSH(jlbh, CurrentUsr, table, ref strMsg))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = strMsg
                };
            }
        }

        public ResultClass XFYH(string jlbh)
        {
            AOrderBLL ab = new AOrderBLL();

            var strMsg = "";

            // The business method reports its reason for failure through strMsg, which is relayed
            // to the client unchanged.
            if (ab.xfyh(jlbh, CompanyCode, ref strMsg))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = strMsg
                };
            }
        }

        /// <summary>
        /// Builds a B2C_DHDInfo holding only JLBH and the four lock fields and hands it to
        /// UpdateB2C_DHD. issd true clears the lock (SD "0", blank locker fields), while false sets
        /// SD "1" and stamps the current user's id and name and the server's local time, formatted
        /// by the current culture.
        /// </summary>
        public ResultClass SD(bool issd, string jlbh)
        {
            B2C_DHDInfo doc = new B2C_DHDInfo();
            AOrderBLL ab = new AOrderBLL();

            doc.JLBH = jlbh;

            if (issd)//归还
            {
                doc.SD = "0";
                doc.SDR = "";
                doc.SDRMC = "";
                doc.SDRQ = "";
            }
            else
            {
                doc.SD = "1";
                doc.SDR = CurrentUsr.PERSON_ID;
                doc.SDRMC = CurrentUsr.PERSON_NAME;
                doc.SDRQ = DateTime.Now.ToString();
            }

            if (ab.UpdateB2C_DHD(doc))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = issd ? "解锁失败" : "锁定失败"
                };
            }
        }

        /// <summary>
        /// 获取操作员
        /// </summary>
        /// <returns></returns>
        public ResultClass Getczy()
        {
            // Returns the whole CurrentUsr object as BackObject, so the client reads operator
            // details from the result.
            return new ResultClass()
            {
                SuccFlag = 0,
                BackObject = CurrentUsr
            };
        }

        #region 工具方法

        #region 订单处理方法
        /// <summary>
        /// 保存订单ERP编码
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public ResultClass SaveOrder(string jlbh, string param)
        {
            // param must be JSON for an array of row objects; malformed JSON throws here,
            // uncaught. Whatever UpdateMeituanSP returns becomes SuccFlag as is, so success and
            // failure codes come from the business layer.
            DataTable dt = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            AOrderBLL ab = new AOrderBLL();
            return new ResultClass()
            {
                SuccFlag = ab.UpdateMeituanSP(jlbh, dt)
            };
        }
        /// <summary>
        /// 展示订单信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public ResultClass ShowOrder(string jlbh)
        {
            AOrderBLL ab = new AOrderBLL();
            try
            {
                // Any exception from the lookup becomes SuccFlag -1 with the exception's own
                // message, so database errors reach the client as text.
                var dt = ab.GetOrderItem(jlbh);
                return new ResultClass()
                {
                    SuccFlag = 0,
                    BackObject = dt
                };
            }
            catch (Exception ex)
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = ex.Message
                };
            }
        }
        /// <summary>
        /// 显示物流信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public ResultClass ShowWuliu(string jlbh)
        {
            try
            {
                var aOrderBll = new AOrderBLL();
                var carryBll = new CarryBLL();
                var table = new DataTable();
                // Only the first detail row is used, and it must have PSDJH and KDJKDM columns.
                table = aOrderBll.Get_DDdetail(jlbh);
                var wuliuinf = "";
                // Outcomes: no rows leaves the empty string; a blank PSDJH or KDJKDM gives 没有相关信息;
                // otherwise an HTML table is built when the tracking lookup returns data, and the
                // empty string remains when re or the parsed array is null.
                if (table.Rows.Count > 0)
                {
                    if (table.Rows[0]["PSDJH"].ToString() != "" && table.Rows[0]["KDJKDM"].ToString() != "")
                    {
                        // The arguments go courier interface code first, then tracking number;
                        // element 1 of the returned array is the part parsed as the JSON list of
                        // kdjl records.
                        var re = carryBll.GetCarryInfo(table.Rows[0]["KDJKDM"].ToString(), table.Rows[0]["PSDJH"].ToString());
                        //解析json
                        if (re != null)
                        {
                            var wuliu = JsonConvert.DeserializeObject(re[1], typeof(kdjl[])) as kdjl[];
                            if (wuliu != null)
                            {
                                wuliuinf = "<table class='result-info2'>\r\n                                                    <thead>\r\n                                                    <tr>\r\n                                                    <th class='row1'>内容</th>\r\n                                                    <th class='row1'>最新时间</th>\r\n                                                    </tr>\r\n                                                    </thead>\r\n                                                    <tbody>";
                                foreach (kdjl wldt in wuliu)
                                {
                                    // One table row is appended per record, in array order, with
                                    // content and time HTML-encoded because they come from the
                                    // courier response.
                                    wuliuinf = wuliuinf + " <tr>\r\n                                                           <td>" + HttpUtility.HtmlEncode(wldt.content) + "</td>\r\n                                                           <td style='text-align:center;'>" + HttpUtility.HtmlEncode(wldt.time) + "</td>\r\n                                                           </tr>";
                                }
                                wuliuinf += " </tbody> </table>";
                            }
                        }
                    }
                    else
                    {
                        wuliuinf = "没有相关信息";
                    }
                }
                return new ResultClass()
                {
                    SuccFlag = 0,
                    BackObject = wuliuinf
                };
            }
            catch (Exception ex)
            {
                // Failures in the lookup, parsing or markup building all give the same fixed
                // message; the exception detail is dropped.
                return new ResultClass()
                {
                    SuccFlag = BaseUtilsNew.ResultType.Requesterror,
                    ErrorMsg = "获取物流信息失败"
                };
            }
        }
        #endregion

        /// <summary>
        /// Reports the handler as not reusable; opType is per-instance state, so sharing one
        /// instance between concurrent requests would mix their operation names.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region 美团订单处理方法

        public ResultClass setMTRefund(string jlbh)
        {
            var aOrder = new AOrderBLL();
            // MTRefund returns only a boolean, so every failure reports the same 更新状态出错 message.
            if (aOrder.MTRefund(jlbh))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = "更新状态出错"
                };
            }
        }

        /// <summary>
        /// 同意退款
        /// </summary>
        /// <param name="code"></param>
        /// <param name="url"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public ResultClass AGREE(string code, string url, string jlbh)
        {
            var aOrder = new AOrderBLL();
            // Code, URL and record number are forwarded unchanged; any cause of failure is reduced
            // to 退款失败.
            if (aOrder.AGREE(code, url, jlbh))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = "退款失败"
                };
            }
        }

        /// <summary>
        /// 驳回退款
        /// </summary>
        /// <param name="code"></param>
        /// <param name="url"></param>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public ResultClass REJECT(string code, string url, string jlbh)
        {
            var aOrder = new AOrderBLL();
            // As with AGREE, the business call gives only true or false, so every rejection
            // failure shows 驳回退款失败.
            if (aOrder.REJECT(code, url, jlbh))
            {
                return new ResultClass()
                {
                    SuccFlag = 0
                };
            }
            else
            {
                return new ResultClass()
                {
                    SuccFlag = -1,
                    ErrorMsg = "驳回退款失败"
                };
            }
        }
        #endregion
    }
}
