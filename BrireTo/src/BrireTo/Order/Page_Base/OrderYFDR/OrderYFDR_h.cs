/*
 * Serves the requests of the freight-import document page. Page_Load reads the "type" request
 * parameter and hands the request to a save, query, audit, delete or current-user handler, and
 * each handler returns a ResultClass. Every handler builds its own AOrderBLL and passes it either
 * the record number or deserialized JSON. Nothing is kept between calls except CurrentUsr, which
 * supplies the operator for the edit stamps and for auditing. Saving checks every item's PSDJH
 * before it writes the header and items together. Auditing refuses a record that is reported as
 * already audited before it calls CheckYFDRD.
 */
using System;
using System.Web;
using BaseUtilsNew;
using Newtonsoft.Json;
using BrireTo.Order.EntifyModel.Auto;
using System.Data;
using BrireTo.Order.BLL;
namespace BrireTo.Order.Page_Base.OrderYFDR
{
    public class OrderYFDR_h : BasePage_h
    {
        /// <summary>
        /// Matching on type is exact and case-sensitive. A missing or unknown type returns SuccFlag
        /// 1, which differs from the 0 and -1 that the handlers use. The context argument is passed
        /// through, but none of the handlers below reads it.
        /// </summary>
        public override object Page_Load(HttpContext context)
        {
            object result = null;
            string type = WebRequest.GetRequestParam("type");
            switch (type)
            {
                case "SaveData":
                    result = SaveData(context);
                    return result;
                case "GetORDERYFDRD":
                    result = ShowData(context);
                    return result;
                case "CheckData":
                    result = CheckData(context);
                    return result;
                case "DeleteData":
                    result = DeleteData(context);
                    return result;
                case "GetPerson_id":
                    result = GetRYXX(context);
                    return result;
            }
            return new ResultClass { SuccFlag = 1, ErrorMsg = "无效的type！" };
        }
        /// <summary>
        /// 获取人员信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ResultClass GetRYXX(HttpContext context)
        {
            // BackObject carries CurrentUsr.PERSON_ID, the user's ID, not the person's name.
            string person_name = CurrentUsr.PERSON_ID;
            return new ResultClass { SuccFlag = 0, BackObject = person_name };
        }
        /// <summary>
        /// 查询运费导入单数据
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ResultClass ShowData(HttpContext context)
        {
            // This handler reads the lower-case key jlbh, while save, audit and delete read JLBH.
            string jlbh = WebRequest.GetRequestParam("jlbh");
            if (string.IsNullOrEmpty(jlbh))
            {
                // An empty number returns SuccFlag 0 with an error message and a null BackObject,
                // so callers must check ErrorMsg as well as the flag.
                return new ResultClass { ErrorMsg = ("jlbh不能为空"), SuccFlag = 0, BackObject = null };
            }
            try
            {
                AOrderBLL objABLL = new AOrderBLL();
                // The header and the items come from two separate queries by the same number. They
                // are wrapped in one anonymous object with the properties dtmain and dtitem.
                DataTable dtmain = objABLL.GetYFDRD(jlbh);
                DataTable dtitem = objABLL.GetYFDRDITEM(jlbh);
                return new ResultClass { SuccFlag = 0, BackObject = new { dtmain, dtitem } };
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace, and that message is
                // also passed on to the caller.
                Log.Error("运费导入单查询数据", new object[] { ex.Message });
                return new ResultClass
                {
                    ErrorMsg = "获取数据时出错：" + ex.Message,
                    SuccFlag = -1,
                    BackObject = null
                };
            }
        }
        /// <summary>
        /// 运费导入单
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ResultClass SaveData(HttpContext context)
        {
            // An empty JLBH means a new document. Otherwise JLBH names the document being edited.
            // SaveYFDRD receives JLBH by ref, so it can set the number of a new document.
            string JLBH = WebRequest.GetRequestParam("JLBH");
            string DHDYFDRD = WebRequest.GetRequestParam("YFDRD", BaseUtilsNew.FormatType.SerialData);
            string DHDYFDRDITEM = WebRequest.GetRequestParam("YFDRDITEM", BaseUtilsNew.FormatType.SerialData);
            //反序列化
            B2C_DHDYFDRDInfo jb = JsonConvert.DeserializeObject(DHDYFDRD, typeof(B2C_DHDYFDRDInfo)) as B2C_DHDYFDRDInfo;
            // Deserialization and these stamps run before the try block, so an exception raised
            // here is not turned into a ResultClass by this method.
            if (string.IsNullOrEmpty(JLBH))//新增
            {
                jb.DJR = CurrentUsr.PERSON_ID;
                jb.DJRMC = CurrentUsr.PERSON_NAME;
                // DateTime.Now.ToString() follows the server's current culture, so the stored text
                // format depends on that setting.
                jb.DJSJ = DateTime.Now.ToString();
            }
            else//修改
            {
                jb.GXR = CurrentUsr.PERSON_ID;
                jb.GXRMC = CurrentUsr.PERSON_NAME;
                jb.GXSJ = DateTime.Now.ToString();
            }
            // The status is set on every save, both new and edit, so editing a finished document
            // puts it back to the unfinished state.
            jb.STATUS = "0";//保存后为未完成状态
            B2C_DHDYFDRDITEMInfo[] DHDYFDRDITEM_LIST = JsonConvert.DeserializeObject(DHDYFDRDITEM, typeof(B2C_DHDYFDRDITEMInfo[])) as B2C_DHDYFDRDITEMInfo[];
            AOrderBLL OrderBLL = new AOrderBLL();
            try
            {
                string errors = "";
                // Every item is checked before anything is written. The first PSDJH for which
                // IsExistYFDRDITEM returns non-empty text ends the save with that text in the
                // message, so nothing is saved. A null item array throws inside the try block and
                // ends in the generic save-failure result.
                foreach (B2C_DHDYFDRDITEMInfo item in DHDYFDRDITEM_LIST)
                {
                    string shxx = OrderBLL.IsExistYFDRDITEM(item.PSDJH);
                    if (!string.IsNullOrEmpty(shxx))
                    {
                        string error = "不存在" + shxx + "的运单号";
                        return new ResultClass
                        {
                            SuccFlag = -1,
                            ErrorMsg = error
                        };
                    }
                }
                //保存
                bool flag = OrderBLL.SaveYFDRD(jb, DHDYFDRDITEM_LIST, this.CurrentUsr, ref JLBH);
                // On success, property a of BackObject holds JLBH as left by SaveYFDRD, which
                // returns a new document's number to the client. Property b is always empty.
                if(flag)
                {
                    return new ResultClass { SuccFlag = 0, BackObject = new { a = JLBH , b = ""} };
                }
                else
                {
                    Log.Error("运费导入单保存报错", new object[] { errors });
                    return new ResultClass
                    {
                        SuccFlag = -1,
                        ErrorMsg = errors
                    };
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the client only receives a fixed
                // failure message.
                Log.Error("运费导入单保存", ex);
                return new ResultClass
                {
                    SuccFlag = -1,
                    ErrorMsg = "保存失败"
                };
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ResultClass DeleteData(HttpContext context)
        {
            // The same JLBH key as in the save handler identifies the document to delete. As in
            // ShowData, an empty value returns SuccFlag 0 together with an error message.
            string pzbh = WebRequest.GetRequestParam("JLBH");
            if (string.IsNullOrEmpty(pzbh))
            {
                return new ResultClass { ErrorMsg = ("JLBH不能为空"), SuccFlag = 0, BackObject = null };
            }
            AOrderBLL objABLL = new AOrderBLL();
            try
            {
                // No result from DeleteYFDRD is checked. Success is reported whenever the call
                // does not throw, and the number is echoed back in BackObject.
                objABLL.DeleteYFDRD(pzbh);
                return new ResultClass { BackObject = pzbh, ErrorMsg = "删除成功!", SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                Log.Error("运费导入单删除数据", new object[] { ex.Message });
                return new ResultClass
                {
                    ErrorMsg = "删除数据时出错：" + ex.Message,
                    SuccFlag = -1
                };
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private ResultClass CheckData(HttpContext context)
        {
            string pzbh = WebRequest.GetRequestParam("JLBH");
            if (string.IsNullOrEmpty(pzbh))
            {
                return new ResultClass { ErrorMsg = ("JLBH不能为空"), SuccFlag = 0, BackObject = null };
            }
            AOrderBLL objABLL = new AOrderBLL();
            try{
                string errors = "";

                // Empty text from IsExistYFDRDChecked lets the audit go ahead. Any other text
                // names what is already audited and is placed into the error message.
                string shxx = objABLL.IsExistYFDRDChecked(pzbh);
                if (!string.IsNullOrEmpty(shxx))
                {
                    string error = "已存在已审核的" + shxx;
                    return new ResultClass
                    {
                        SuccFlag = -1,
                        ErrorMsg = error
                    };
                }
                else
                {
                    // CheckYFDRD receives the current user and fills errors by ref. A false result
                    // returns that text with SuccFlag -1 and the number in BackObject.
                    if (objABLL.CheckYFDRD(pzbh, CurrentUsr, ref errors))
                    {
                        return new ResultClass { BackObject = pzbh, ErrorMsg = "审核成功!", SuccFlag = 0 };
                    }
                    else
                    {
                        return new ResultClass { BackObject = pzbh, ErrorMsg = errors, SuccFlag = -1 };
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either BLL call end here. The message is logged and also shown
                // to the caller after the audit-failure prefix.
                Log.Error("运费导入单审核数据CheckData", new object[] { ex.Message });
                return new ResultClass
                {
                    ErrorMsg = "审核失败：" + ex.Message,
                    SuccFlag = -1
                };
            }
        }
    }
}
