/*
 * Handles the create, approve, start, stop, delete and view actions for a carry record
 * (B2C_CARRYGZDInfo keyed by JLBH) and its item rows, plus item save/delete/list and the carry
 * table, dispatched on the "op" parameter. A new record gets status "0", approval moves it to "1",
 * start to "2" and stop writes "3". Approve and start first count records with the expected prior
 * status and refuse when there are none; stop has no such check, and delete allows only "0". Most
 * actions return a ResultClass whose SuccFlag 0 only means the request ran, with the outcome in
 * BackObject.jg and a self_msg on refusal. Operator stamps come from CurrentUsr.
 */
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace BrireTo.Order.Page_Base.CarryGZD
{
    public class DefineCarryGZD_h : BasePage_h
    {
        /// <summary>
        /// Assigned in Page_Load; ReturnInfoStr works from its parameter of the same name.
        /// </summary>
        string opType = "";
        public override object Page_Load(HttpContext context)
        {   
            opType = WebRequest.GetRequestParam("op");

          return  ReturnInfoStr(opType);
        }
        /// <summary>
        /// Exact, case-sensitive op match; anything else, a missing op included, yields a
        /// Requesterror result.
        /// </summary>
        private  object ReturnInfoStr(string opType)
        {
            object ret = null;
            if (opType == "defcarrygzd")
            {
                ret = DefineCarryGzd();
            }
            else if (opType == "shcarrygzd")
            {
                ret = CheckeCarryGzd();
            }
            else if(opType == "qdcarrygzd")
            {
                ret = StartCarryGzd();
            }
            else if( opType == "zzcarrygzd")
            {
                ret = StopCarryGzd();
            }
            else if (opType == "delcarrygzd")
            {
                ret = DeleteCarryGzd();
            }
            else if (opType == "showcarrygzdone")
            {
                ret = ShowCarryGzd();
            }
            else if (opType == "savecarrygzditem")
            {
                ret = SaveCarryGzdItem();
            }
            else if (opType == "delcarrygzditem")
            {
                ret = DeleteCarryGzdItem();
            }
            else if (opType == "gzditemtable")
            {
                ret = ShowCarryGzdItem();
            }else if(opType == "getcarrytable")
            {
                ret = GetCarryTable();
            }
            else
            {
                ret = new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "未知请求" };
            }

            return ret;
        }
        
        /// <summary>
        /// Saves a record header together with its item rows in one CarryBLL.SaveCarrayGzd call.
        /// </summary>
        public ResultClass DefineCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string gzdinfo = WebRequest.GetRequestParam("info");
            string dtitems = WebRequest.GetRequestParam("dtitem");

            CarryBLL cb = new CarryBLL();

            // Both payloads arrive as URL-encoded JSON and are decoded before deserializing.
            gzdinfo = HttpUtility.UrlDecode(gzdinfo);
            dtitems = HttpUtility.UrlDecode(dtitems);

            try
            {
                bool checkj = false;
                string self_msg = "";
                string jlbh = "";

                // With no header payload nothing is saved: checkj stays false and the reply is jg
                // false with an empty self_msg.
                if (!string.IsNullOrEmpty(gzdinfo))
                {
                    B2C_CARRYGZDInfo info = (B2C_CARRYGZDInfo)JsonConvert.DeserializeObject(gzdinfo,typeof(B2C_CARRYGZDInfo));
                    DataTable dt = null;

                    // Item rows are optional; without them a null table goes to the BLL.
                    if (!string.IsNullOrEmpty(dtitems))
                    {
                        dt = JsonConvert.DeserializeObject(dtitems, typeof(DataTable)) as DataTable;
                    }

                    // An empty JLBH marks a new record, so the registering user and time are
                    // stamped and status starts at "0"; an existing record keeps whatever the
                    // client sent. DateTime.Now.ToString() here follows the server culture, unlike
                    // the fixed "yyyy/MM/dd HH:mm:ss" format the other actions use.
                    if (string.IsNullOrEmpty(info.JLBH))
                    {
                        info.DJR = CurrentUsr.PERSON_ID;
                        info.DJRMC = CurrentUsr.PERSON_NAME;
                        info.DJSJ = DateTime.Now.ToString();
                        info.STATUS = "0";
                    }

                    // The BLL hands back the record number through jlbh, which is returned on
                    // success, and a refusal reason through self_msg.
                    checkj = cb.SaveCarrayGzd(info, dt, ref jlbh, ref self_msg);
                }

                // SuccFlag 0 only says the call completed; the client must read jg for the
                // outcome.
                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true,
                        jlbh = jlbh
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }
            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;

        }
        /// <summary>
        /// Approves a record by moving its status from "0" to "1" and stamping the approver.
        /// </summary>
        public ResultClass CheckeCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");
            CarryBLL cb = new CarryBLL();

            try
            {
                bool checkj = false;
                string self_msg = "";
                int count = 0;


                // An empty jlbh ends here with a message and no database access.
                if (string.IsNullOrEmpty(jlbh))
                {
                    self_msg = "无法获取单据号";
                }
                else
                {
                    B2C_CARRYGZDInfo info = new B2C_CARRYGZDInfo();
                    info.JLBH = jlbh;
                    info.ZXR = CurrentUsr.PERSON_ID;
                    info.ZXRMC = CurrentUsr.PERSON_NAME;
                    info.ZXSJ = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    info.STATUS = "1";

                    // scon is a filter, not an update: there must be at least one record with this
                    // JLBH and status "0" before approval goes ahead.
                    B2C_CARRYGZDInfo scon = new B2C_CARRYGZDInfo();
                    scon.JLBH = jlbh;
                    scon.STATUS = "0";

                    count = cb.GetCarryGzdCnt(scon, "", "");

                    // Zero matches means the record is missing or already past "0", so the update
                    // is refused with a message.
                    if (count > 0)
                    {
                        checkj = cb.UpdateCARRYGZDInfo(info);
                    }
                    else
                    {
                        self_msg = "当前单据状态不可以审核";
                    }

                }

                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }

            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;

        }

        /// <summary>
        /// Starts an approved record with the same count-then-update pattern as approval, requiring
        /// status "1" and writing "2" with the starter's stamps.
        /// </summary>
        public ResultClass StartCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");
            CarryBLL cb = new CarryBLL();

            try
            {
                bool checkj = false;
                string self_msg = "";
                int count = 0;


                if (string.IsNullOrEmpty(jlbh))
                {
                    self_msg = "无法获取单据号";
                }
                else
                {
                    B2C_CARRYGZDInfo info = new B2C_CARRYGZDInfo();
                    info.JLBH = jlbh;
                    info.QDR = CurrentUsr.PERSON_ID;
                    info.QDRMC = CurrentUsr.PERSON_NAME;
                    info.QDSJ = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    info.STATUS = "2";

                    B2C_CARRYGZDInfo scon = new B2C_CARRYGZDInfo();
                    scon.JLBH = jlbh;
                    scon.STATUS = "1";

                    count = cb.GetCarryGzdCnt(scon, "", "");

                    if (count > 0)
                    {
                        checkj = cb.UpdateCARRYGZDInfo(info);
                    }
                    else
                    {
                        self_msg = "当前单据状态不可以启动";
                    }

                }

                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }

            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;
        }
        /// <summary>
        /// Stops a record by writing status "3" with the stopper's stamps.
        /// </summary>
        public ResultClass StopCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");
            CarryBLL cb = new CarryBLL();

            try
            {
                bool checkj = false;
                string self_msg = "";

                // Unlike approve and start, no prior-status count is made; the update runs for any
                // non-empty jlbh.
                if (string.IsNullOrEmpty(jlbh))
                {
                    self_msg = "无法获取单据号";
                }
                else
                {
                    B2C_CARRYGZDInfo info = new B2C_CARRYGZDInfo();
                    info.JLBH = jlbh;
                    info.ZZR = CurrentUsr.PERSON_ID;
                    info.ZZRMC = CurrentUsr.PERSON_NAME;
                    info.ZZSJ = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    info.STATUS = "3";


                    checkj = cb.UpdateCARRYGZDInfo(info);

                }

                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }

            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Deletes a record, allowed only while its status is "0".
        /// </summary>
        public ResultClass DeleteCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");

            CarryBLL cb = new CarryBLL();

            try
            {
                bool checkj = false;
                string self_msg = "";

                if (string.IsNullOrEmpty(jlbh))
                {
                    self_msg = "无法获取单据号";
                }
                else
                {
                    // The record is loaded only to read its status.
                    B2C_CARRYGZDInfo info = cb.GetCarrayGzInfo(jlbh);

                    // Only a loaded record whose status is not "0" blocks deletion; a null lookup
                    // falls through to the delete call.
                    if (info != null && info.STATUS != "0")
                    {
                        self_msg = "单据当前状态的无法删除";
                    }
                    else
                    {
                        checkj = cb.DeleteCarrayGzd(jlbh);
                    }
                }

                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }

            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg =  ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Returns one record's header rows by JLBH, reusing the list query with -1 for both paging
        /// arguments.
        /// </summary>
        public ResultClass ShowCarryGzd()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");
            CarryBLL cb = new CarryBLL();

            try
            {

                DataTable dt = null;

                // With an empty jlbh the query is skipped and BackObject is null, still with
                // SuccFlag 0.
                if (!string.IsNullOrEmpty(jlbh))
                {
                    B2C_CARRYGZDInfo info = new B2C_CARRYGZDInfo();
                    info.JLBH = jlbh;
                    dt = cb.GetCarrayGzTable(-1,-1, info, "", "");
                }

                ret.SuccFlag = 0;
                ret.BackObject = dt;
            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Adds or updates one item row from URL-encoded JSON.
        /// </summary>
        public ResultClass SaveCarryGzdItem()
        {
            ResultClass ret = new ResultClass();
            string info = WebRequest.GetRequestParam("info");
            info = HttpUtility.UrlDecode(info);
            CarryBLL cb = new CarryBLL();

            // Requires a logged-in user; without one the reply is SuccFlag 101 with a re-login
            // message, and nothing is parsed.
            if (CurrentUsr != null)
            {
                try
                {
                    bool checkj = false;
                    string self_msg = "";

                    if (!string.IsNullOrEmpty(info))
                    {
                        B2C_CARRYGZDITEMInfo dinfo = (B2C_CARRYGZDITEMInfo)JsonConvert.DeserializeObject(info, typeof(B2C_CARRYGZDITEMInfo));

                        // When checkj comes back false, self_msg carries the BLL's reason to the
                        // client.
                        checkj = cb.SaveCarryGzdItemInfo(dinfo, ref self_msg);
                    }
                    else
                    {
                        self_msg = "无法获取数据";
                    }

                    ret.SuccFlag = 0;
                    if (checkj)
                    {
                        ret.BackObject = new
                        {
                            jg = true
                        };
                    }
                    else
                    {
                        ret.BackObject = new
                        {
                            jg = false,
                            self_msg = self_msg
                        };
                    }

                }
                catch (Exception ex)
                {
                    ret.SuccFlag = -1;
                    ret.ErrorMsg = ex.Message;
                }
            }
            else
            {
                ret.SuccFlag = 101;
                ret.ErrorMsg = "请重新登录";
            }

            return ret;
        }

        /// <summary>
        /// Deletes one item row, identified by the record number plus the inx, spgpid, jexx and
        /// zlxx values.
        /// </summary>
        public ResultClass DeleteCarryGzdItem()
        {
            ResultClass ret = new ResultClass();
            string jlbh = WebRequest.GetRequestParam("jlbh");
            string inx = WebRequest.GetRequestParam("inx");
            string spgpid = WebRequest.GetRequestParam("spgpid");
            string jexx = WebRequest.GetRequestParam("jexx");
            string zlxx = WebRequest.GetRequestParam("zlxx");

            CarryBLL cb = new CarryBLL();

            try
            {
                // checkj starts true and acts as a gate: only a missing jlbh clears it, and the
                // other keys may be empty.
                bool checkj = true;
                string self_msg = "";

                if (string.IsNullOrEmpty(jlbh))
                {
                    self_msg = "无法获取单据号";
                    checkj = false;
                }

                if (checkj)
                {

                    B2C_CARRYGZDITEMInfo info = new B2C_CARRYGZDITEMInfo();
                    info.JLBH = jlbh;
                    info.INX = inx;
                    info.SPGPID = spgpid;
                    info.JEXX = jexx;
                    info.ZLXX = zlxx;

                    // This result becomes the reply's jg.
                    checkj = cb.DeleteCarryGzdItemInfo(info);
                }


                ret.SuccFlag = 0;
                if (checkj)
                {
                    ret.BackObject = new
                    {
                        jg = true
                    };
                }
                else
                {
                    ret.BackObject = new
                    {
                        jg = false,
                        self_msg = self_msg
                    };
                }

            }
            catch (Exception ex)
            {
                ret.SuccFlag = -1;
                ret.ErrorMsg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Lists a record's item rows as { total, rows } rather than as a ResultClass.
        /// </summary>
        public object ShowCarryGzdItem()
        {
            object ret = null;
            string jlbh = WebRequest.GetRequestParam("jlbh");

            CarryBLL cb = new CarryBLL();

            try
            {

                // jlbh is not checked for emptiness; whatever the BLL returns for it is used.
                DataTable dt = cb.GetCarryGzdItemTable(jlbh);

                // A null or empty result is replaced with an empty table, so total is 0 and rows
                // is never null.
                if (dt == null || dt.Rows.Count == 0)
                {
                    dt = new DataTable();
                }

                ret = new { total = dt.Rows.Count, rows = dt };
            }
            catch (Exception ex)
            {
                ret = new ResultClass { SuccFlag = -1, ErrorMsg = ex.Message };
            }

            return ret;
        }

        /// <summary>
        /// Returns the full carry table, or null when it has no rows; an exception becomes SuccFlag
        /// -1.
        /// </summary>
        public object GetCarryTable()
        {
            object ret = null;
            CarryBLL cb = new CarryBLL();
            try
            {
                DataTable dt = cb.GetCarryTable(null, null);

                if(dt != null && dt.Rows.Count != 0)
                {
                    ret = dt;
                }
                
            }
            catch (Exception ex)
            {
                ret = new ResultClass { SuccFlag = -1, ErrorMsg = ex.Message };
            }
            return ret;
        }
    }


    /// <summary>
    /// Page shell that only registers the editor's script files on load.
    /// </summary>
    public class DefineCarryGZD : BasePage_p
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitJs( PageFile.BfDdl ,PageFile.OpenPage, PageFile.EasyuiExtension, "Page_Base/CarryGZD/DefineCarryGZD.js");
        }
    }
}
