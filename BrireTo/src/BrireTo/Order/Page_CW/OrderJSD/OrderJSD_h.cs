/*
 * Answers tree and action requests for settlement documents (jlbh), choosing the work from the
 * "type" and "bj" request parameters. "show" builds node objects one level at a time: level 0
 * gives document or group nodes, 1 departments, 2 days and 3 orders. Each node carries jlbh, bmdm,
 * jzrq or dhdbh, which the client sends back to ask for the next level or for details through
 * "showmx". The "qr", "sh", "cx" and "del" actions first check a permission with EnableMsgItem.
 * Every method creates its own OrderJsdBLL, so no state is shared between calls, and an unmatched
 * type or level returns null.
 */
using DataProvider;
using BaseUtilsNew;
using BFLogFactory;
using BrireTo.Order.BLL;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Web;

namespace BrireTo.Order.Page_CW.OrderJSD
{
    public class OrderJSD_h : BasePage_h
    {
        public override object Page_Load(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // "bj" is the level of the node being expanded or detailed; it is only read by the
            // "show" and "showmx" branches.
            var level = WebRequest.GetRequestParam("bj");

            var type = WebRequest.GetRequestParam("type");
            var code = WebRequest.GetRequestParam("code");
            var jlbh = WebRequest.GetRequestParam("jlbh");
            var dhdbh = WebRequest.GetRequestParam("dhdbh");
            var jzrq = WebRequest.GetRequestParam("jzrq");
            var bmdm = WebRequest.GetRequestParam("bmdm");

            // For "show" and "showmx", a level with no matching case falls to break and then to
            // the null return at the end.
            switch (type)
            {
                case "show":
                    switch (level)
                    {
                        case "0":
                            return GetJSD(code);
                        case "1":
                            return GetBm(code, jlbh);
                        case "2":
                            return GetDay(code, jlbh, bmdm);
                        case "3":
                            return GetDHD(code, jlbh, jzrq, bmdm);
                    }
                    break;
                case "qr":
                    return QR();
                case "showmx":
                    switch (level)
                    {
                        case "1":
                            return GetJSDMX(jlbh);
                        case "2":
                            // Level 2 passes a null jzrq so only bmdm narrows the query, while
                            // level 1 relies on both optional arguments staying null.
                            return GetJSDMX(jlbh, null, bmdm);
                        case "3":
                            return GetJSDMX(jlbh, jzrq, bmdm);
                        case "4":
                            // Level 4 is the only level that needs dhdbh, because it details one
                            // order rather than a settlement-wide slice.
                            return GetDHDMX(jlbh, dhdbh);
                    }
                    break;
                case "showshmx":
                    return ShowSHMX(jlbh);
                case "cx": return dhd_cx(jlbh, dhdbh);
                case "sh": return jsd_sh(jlbh);
                case "del": return jsd_del(jlbh);
                case "xntgjlbh":return xntgjlbh(jlbh);
            }
            return null;
        }
        /// <summary>
        /// An empty or null lookup result is reported as SuccFlag -1 with an order-not-found
        /// message; otherwise the found value is returned in BackObject with SuccFlag 0.
        /// </summary>
        private Object xntgjlbh(string jlbh)
        {
            var result = new BaseUtilsNew.ResultClass();
            OrderJsdBLL pBLL = new OrderJsdBLL();
            var xntgjlbh = pBLL.xntgjlbh(jlbh);
            if (string.IsNullOrEmpty(xntgjlbh))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "未找到订单";
            }
            else
            {
                result.SuccFlag = 0;
                result.BackObject = xntgjlbh;
            }
            return result;
        }
        /// <summary>
        /// The payment table d2 is returned only when d1 has rows, and a null d2 becomes an empty
        /// DataTable. With no detail rows, every field is an empty string, so the client can test
        /// state against "1".
        /// </summary>
        private Object ShowSHMX(string jlbh)
        {
            OrderJsdBLL pBLL = new OrderJsdBLL();
            var d1 = pBLL.GetJsdShMx(jlbh);
            var d2 = pBLL.GetJsdShFkfs(jlbh);
            if (d1 != null && d1.Rows.Count > 0)
                return new { state = "1", mx = d1, fkdx = d2 == null ? new DataTable() : d2 };
            else
                return new { state = "", mx = "", fkdx = "" };
        }
        /// <summary>
        /// Permission 4201002 is checked before any data call; on failure the BLL's errmsg is
        /// appended to a fixed prefix.
        /// </summary>
        private Object jsd_del(string jlbh)
        {
            var result = new ResultClass();
            OrderJsdBLL pBLL = new OrderJsdBLL();
            if (!EnableMsgItem(4201002))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            string errmsg = "";
            bool state = pBLL.DelJsd(jlbh, out errmsg);
            if (state)
                result.SuccFlag = 0;
            else
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "审核失败：" + errmsg;
            }
            return result;
        }

        /// <summary>
        /// Order of guards: permission 4201004, then a non-empty jlbh, then the BLL call, which
        /// records CurrentUsr.PERSON_ID as the acting person.
        /// </summary>
        private Object jsd_sh(string jlbh)
        {
            var result = new BaseUtilsNew.ResultClass();
            OrderJsdBLL pBLL = new OrderJsdBLL();
            if (!EnableMsgItem(4201004))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            if (string.IsNullOrEmpty(jlbh))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "数据丢失";
                return result;
            }
            string errmsg = "";
            bool state = pBLL.jsd_sh(jlbh, CurrentUsr.PERSON_ID, out errmsg);
            if (state)
                result.SuccFlag = 0;
            else
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "审核失败：" + errmsg;
            }
            return result;
        }
        /// <summary>
        /// Uses permission 4201003, the same id as QR. Both keys are required, and because dhd_cx
        /// returns only a bool, a failure carries a fixed message.
        /// </summary>
        private Object dhd_cx(string jlbh, string dhdbh)
        {
            var result = new BaseUtilsNew.ResultClass();
            OrderJsdBLL pBLL = new OrderJsdBLL();
            if (!EnableMsgItem(4201003))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "没有操作权限";
                return result;
            }
            if (string.IsNullOrEmpty(jlbh) || string.IsNullOrEmpty(dhdbh))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "参数缺失";
                return result;
            }
            bool state = pBLL.dhd_cx(jlbh, dhdbh);
            if (state)
                result.SuccFlag = 0;
            else
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "撤销失败";
            }
            return result;
        }


        /// <summary>
        /// Returns null whenever the order has no detail rows, even if getdhdfkfs found payment
        /// rows. state "4" tells the client which level the data belongs to.
        /// </summary>
        private Object GetDHDMX(string jlbh, string dhdbh)
        {
            OrderJsdBLL pBll = new OrderJsdBLL();
            var dt = pBll.GetDHDMX(jlbh, dhdbh);//定货单明细
            var dt1 = pBll.getdhdfkfs(jlbh, dhdbh);
            if (dt != null && dt.Rows.Count > 0)
                return new { state = "4", mx = dt, fkdx = dt1 == null ? new DataTable() : dt1 };
            return null;
        }
        /// <summary>
        /// Callers narrow the query by level: level 1 passes only jlbh, level 2 adds bmdm and level
        /// 3 adds jzrq. The same filters go to the virtual-transfer, detail and payment queries, so
        /// the three tables describe the same slice.
        /// </summary>
        private Object GetJSDMX(string jlbh, string jzrq = null, string bmdm = null)
        {
            OrderJsdBLL pBll = new OrderJsdBLL();
            bool isZjs = pBll.IsXntgJsd(jlbh);
            // Starts as an empty table so that xntgMx is never null when IsXntgJsd is false and
            // GetXntgMx is not called.
            var dt3 = new DataTable();//虚拟调货明细
            if (isZjs)
            {
                dt3 = pBll.GetXntgMx(jlbh, jzrq, bmdm);//虚拟调货明细
            }
            var dt = pBll.GetJsdMx(jlbh, jzrq, bmdm); //结算单明细
            var dt1 = pBll.GetJsdFkfs(jlbh, jzrq, bmdm);
            // A result is built only when the main detail table has rows. Null payment or
            // virtual-transfer tables are replaced by empty ones so the client always gets arrays.
            if (dt != null && dt.Rows.Count > 0)
                return new { isXntg = isZjs, state = "1", mx = dt, fkdx = dt1 == null ? new DataTable() : dt1, xntgMx = dt3 == null ? new DataTable() : dt3 };
            return null;
        }
        /// <summary>
        /// The permission check comes before the request body is read. The selected rows arrive as
        /// JSON in "sel_obj" and go to the BLL as one DataTable.
        /// </summary>
        private Object QR()
        {
            var result = new ResultClass();
            if (!EnableMsgItem(4201003))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "没有操作权限";
                return result;
            }

            string jsonData = WebRequest.GetRequestParam("sel_obj");//JSON数据
            if (string.IsNullOrEmpty(jsonData))
            {
                result.SuccFlag = -1;
                result.ErrorMsg = "没有数据";
                return result;
            }
            else
            {
                // The value is URL-decoded before parsing; a value that was not encoded passes
                // through unless it contains % sequences or plus signs.
                jsonData = HttpUtility.UrlDecode(jsonData);
                try
                {
                    // Json.NET reads a JSON array of row objects into a DataTable. Malformed JSON
                    // throws and reaches the catch below, which logs the decoded JSON.
                    var data = JsonConvert.DeserializeObject<DataTable>(jsonData);
                    if (data == null || data.Rows.Count == 0)
                    {
                        result.SuccFlag = -1;
                        result.ErrorMsg = "没有数据";
                        return result;
                    }

                    OrderJsdBLL pBLL = new OrderJsdBLL();
                    string message = "";
                    // The BLL's message is shown to the client unchanged when confirmation fails.
                    bool state = pBLL.QR(data, out message);
                    if (state)
                        result.SuccFlag = 0;
                    else
                    {
                        result.SuccFlag = -1;
                        result.ErrorMsg = message;
                    }

                }
                catch (Exception ex)
                {
                    result.SuccFlag = -1;
                    result.ErrorMsg = "操作引发异常";
                    Log.Error("结算单确认-BrireTo.Order.Page_CW.OrderJSD.OrderJSD_h.ashx", new { data = jsonData, ex = ex });
                }
                return result;
            }
        }
        /// <summary>
        /// Returns the same list that GetJSD uses, built for the current user and the "ytqx"
        /// request parameter.
        /// </summary>
        private String GetYtList()
        {
            OrderJsdBLL pBLL = new OrderJsdBLL();                   
            string ytqx = WebRequest.GetRequestParam("ytqx");
            string value = pBLL.GetYtList(CurrentUsr.PERSON_ID, ytqx);
            return value;
        }
        /// <summary>
        /// Builds the level 0 nodes. jkyt is the comma-separated list from GetYtList, and it is
        /// also used as the filter for the history or current query.
        /// </summary>
        private object GetJSD(string code)
        {
            object result = null;
            OrderJsdBLL pBLL = new OrderJsdBLL();
            DataTable dt = null;

            string PERSON_ID = CurrentUsr.PERSON_ID;
            string ytqx = WebRequest.GetRequestParam("ytqx");
            // Lower-casing makes "HIS" and "his" choose the same branch. A code other than "his"
            // or "now" leaves result null.
            code = code.ToLower();
            var jkyt = pBLL.GetYtList(PERSON_ID, ytqx);
            if (code == "his")
            {
                dt = pBLL.GetHisJSD(jkyt);
                #region
                // With history rows and a non-empty jkyt, level 1 document nodes are merged with
                // one level -1 group node for each jkyt entry.
                if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrEmpty(jkyt))
                {
                    var hisJsd = from q in dt.AsEnumerable()
                             select new
                             {
                                 tag = "his_" + q["jlbh"].ToString(),
                                 name = "his_" + q["ytmc"].ToString(),
                                 level = "1",
                                 jlbh = q["jlbh"].ToString(),
                                 dhdbh = "",
                                 details = "结算单号:" + q["jlbh"].ToString() + " 生成日:" + q["jsrq"].ToString(),
                                 hasDetail = "false",
                                 hasChildren = "true",
                                 isParent = "true"
                             };
                    // Both projections have the same property names, types and order, so they
                    // share one anonymous type and Union can compare them by value. Repeated
                    // entries, such as "A,A", therefore give a single group node, and getytmc runs
                    // twice for each entry.
                    result = hisJsd.Union(from q in jkyt.Split(',').AsEnumerable()
                                          select new
                                          {
                                              tag = "his_" + pBLL.getytmc(q),
                                              name = "his",
                                              level = "-1",
                                              jlbh = "",
                                              dhdbh = "",
                                              details = pBLL.getytmc(q),
                                              hasDetail = "false",
                                              hasChildren = "true",
                                              isParent = "true"
                                          });
                }
                else if (dt != null && dt.Rows.Count > 0 && string.IsNullOrEmpty(jkyt))
                {
                    // History rows but no jkyt: only document nodes are returned, with no group
                    // nodes.
                    result = from q in dt.AsEnumerable()
                             select new
                             {
                                 tag = "his_" + q["jlbh"].ToString(),
                                 name = "his_" + q["ytmc"].ToString(),
                                 level = "1",
                                 jlbh = q["jlbh"].ToString(),
                                 dhdbh = "",
                                 details = "结算单号:" + q["jlbh"].ToString() + " 生成日:" + q["jsrq"].ToString(),
                                 hasDetail = "false",
                                 hasChildren = "true",
                                 isParent = "true"
                             };
                }
                else if ((dt == null || dt.Rows.Count == 0) && !string.IsNullOrEmpty(jkyt))
                {
                    // No history rows but a non-empty jkyt: only the group nodes are returned.
                    // When both are empty, result stays null.
                    result = from q in jkyt.Split(',').AsEnumerable()
                             select new
                             {
                                 tag = "his_" + pBLL.getytmc(q),
                                 name = "his",
                                 level = "-1",
                                 jlbh = "",
                                 dhdbh = "",
                                 details = pBLL.getytmc(q),
                                 hasDetail = "false",
                                 hasChildren = "true",
                                 isParent = "true"
                             };
                }
                #endregion
            }
            // Current documents get isParent "false" and no group nodes. A row whose nochecked
            // column is "0" produces a node that is both unchecked and disabled.
            if (code == "now")
            {
                dt = pBLL.GetNowJSD(jkyt);
                #region
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = from q in dt.AsEnumerable()
                             select new
                             {
                                 tag = "now_" + q["jlbh"].ToString(),
                                 code = "now",
                                 level = "1",
                                 jlbh = q["jlbh"].ToString(),
                                 dhdbh = "",
                                 details = q["ytmc"].ToString(),
                                 hasDetail = "false",
                                 hasChildren = "true",
                                 isParent = "false",
                                 nochecked = (q["nochecked"].ToString() == "0"),
                                 chkDisabled = (q["nochecked"].ToString() == "0")
                             };
                }
                #endregion
            }
            return result;

        }
        /// <summary>
        /// Level 1 expansion, with one node for each department row. bmdm is carried so that the
        /// level 2 request (GetDay) can send it back. bisHis is true when code starts with "his",
        /// which matches the "his_" tags built in GetJSD.
        /// </summary>
        private Object GetBm(string code, string jlbh)
        {
            OrderJsdBLL pBLL = new OrderJsdBLL();

            var dt = pBLL.GetJsdByBm(jlbh);
            var result = from q in dt.AsEnumerable()
                         select new
                         {
                             // The tag joins the parent code and the department name, so two
                             // departments with the same name under one code get the same tag.
                             tag = code + "_" + q["DEPT_NAME"].ToString(),
                             code = code,
                             level = "2",
                             jlbh = jlbh,
                             dhdbh = "",
                             details = q["DEPT_NAME"].ToString() + "结算金额:" + q["JSJE"].ToString(),
                             hasDetail = "false",
                             hasChildren = "true",
                             bmdm = q["BMDM"].ToString(),
                             bisHis = code.StartsWith("his"),
                             nochecked = (q["nochecked"].ToString() == "0"),
                             chkDisabled = (q["nochecked"].ToString() == "0")
                         };
            return result;
        }
        /// <summary>
        /// Level 2 expansion, with one node for each JZRQ row of the department. Both bm and the
        /// row's jzrq are copied onto the node for the level 3 request (GetDHD).
        /// </summary>
        private Object GetDay(string code, string jlbh, string bm)
        {
            OrderJsdBLL pBLL = new OrderJsdBLL();
            var dt = pBLL.GetJsdByDay(jlbh, bm);

            var result = from q in dt.AsEnumerable()
                         select new
                         {
                             tag = code + "_" + q["JZRQ"].ToString(),
                             code = code,
                             level = "3",
                             jlbh = jlbh,
                             dhdbh = "",
                             details = q["JZRQ"].ToString() + "结算金额:" + q["JSJE"].ToString(),
                             hasDetail = "false",
                             hasChildren = "true",
                             bmdm = bm,
                             jzrq = q["JZRQ"].ToString(),
                             bisHis = code.StartsWith("his"),
                             nochecked = (q["nochecked"].ToString() == "0"),
                             chkDisabled = (q["nochecked"].ToString() == "0")
                         };
            return result;
        }
        /// <summary>
        /// Level 3 expansion, with one leaf node (hasChildren "false") for each order. Here the
        /// checkbox state comes from the "checked" column, unlike the "nochecked" column used at
        /// the upper levels.
        /// </summary>
        public Object GetDHD(string code, string jlbh, string jzrq, string bm)
        {
            OrderJsdBLL pBLL = new OrderJsdBLL();
            var dt = pBLL.GetjsdByDHD(jlbh, jzrq, bm);

            var result = from q in dt.AsEnumerable()
                         select new
                         {
                             tag = code + "_" + q["dhdbh"].ToString(),
                             code = code,
                             level = "4",
                             jlbh = jlbh,
                             dhdbh = q["dhdbh"].ToString(),
                             details = "订单:" + q["dhdbh"].ToString() + "结算金额:" + q["jsje"].ToString(),
                             hasDetail = "false",
                             hasChildren = "false",
                             jzrq = jzrq,
                             bisHis = code.StartsWith("his"),
                             nochecked = q["checked"].ToString() == "1",//0表示要打钩，1表示不需要打钩
                             chkDisabled = q["checked"].ToString() == "1",//0表示可以编辑，1表示不可编辑
                         };
            return result;
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Parses PERSON_ID as an int, so a non-numeric id throws FormatException instead of
        /// returning false. Delete uses 4201002, confirm and cancel use 4201003, and audit uses
        /// 4201004.
        /// </summary>
        public bool EnableMsgItem(int msg_id)
        {
            QxBLL pBLL = new QxBLL();
            return pBLL.EnableMsgItem(int.Parse(CurrentUsr.PERSON_ID), msg_id);
        }
    }
}
