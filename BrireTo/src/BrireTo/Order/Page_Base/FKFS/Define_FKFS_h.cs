/*
 * Serves the payment-method pages' AJAX calls: Page_Load reads the op request parameter, and
 * ReturnInfoStr maps it to one handler or answers an unknown op with a request-error result.
 * Handlers read their input from request parameters or JSON strings. Each creates its own FkfsBLL
 * and wraps the outcome in a ResultClass. Two reply styles coexist. Some handlers set SuccFlag (0
 * for success, 1 or -1 for failure) with ErrorMsg. SaveInfo, GetFKFS and GetYHQ never set SuccFlag
 * and instead report relFlag "1" or "0" inside BackObject. Saving a payment method also stores its
 * ERP mapping rows under the id that the save hands back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using System.Data;
using BrireTo.Order.Model;
using Newtonsoft.Json;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.Page_Base.FKFS
{
    public class Define_FKFS_h : BasePage_h
    {
        #region 全局变量
        private string opType = "";
        /// <summary>
        /// Fixed page size and index that ReturnInfoStr passes to GetB2C_FKFSList for the fklist
        /// op; the request cannot change them.
        /// </summary>
        private const int _pageSize = 20;
        private const int _pageIndex = 0;
        #endregion
        public override object Page_Load(System.Web.HttpContext context)
        {
            // op is passed straight to ReturnInfoStr; this class never sets the opType field.
            string _op = WebRequest.GetRequestParam("op");

            return ReturnInfoStr(_op);
        }

        /// <summary>
        /// Matches op case-sensitively against fixed strings, so e.g. getallskfs does not reach
        /// GetALLFKFS.
        /// </summary>
        private object ReturnInfoStr(string opType)
        {
            if (opType == "savehyjfcxd")
            {
                return SaveInfo();
            }
            else if (opType == "savefkfs")
            {
                return SaveFKFS();
            }
            else if (opType == "loadfkfsitme")
            {
                return LoadFkfsItem();
            }
            else if (opType == "fkfs")
            {
                return GetFKFS();
            }
            else if (opType == "getALLSKFS")
            {
                return GetALLFKFS();
            }
            else if (opType == "geterpskfs")
            {
                return GetErpskfs();
            }
            else if (opType == "fklist")
            {
                return GetB2C_FKFSList(_pageSize, _pageIndex);
            }
            else if (opType == "geterpdz")
            {
                return GetErpDZ();
            }

            else if (opType == "delete")
            {
                return DeleteInfo();
            }
            else if (opType == "initYHQ")
            {
                return initYHQ();
            }
            return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        /// <summary>
        /// 保存付款方式信息
        /// </summary>
        public ResultClass SaveInfo()
        {
            ResultClass result = new ResultClass();
            string _fkfs = System.Web.HttpContext.Current.Request.Params["fkfs"];
            string _relFlag = "";
            string _msgSucc = "1";
            string _msg = "";   
            FkfsBLL _bll = new FkfsBLL();
            object _info = null;
            try
            {           
                B2C_FKFSInfo _fkfsinfo = null;
                // The fkfs parameter holds the whole record as JSON; a malformed string throws and
                // lands in the catch with relFlag "0".
                _fkfsinfo = (B2C_FKFSInfo)JsonConvert.DeserializeObject(_fkfs, typeof(B2C_FKFSInfo));

                // An empty name sets the failure flag and message, and nothing is saved.
                if (_fkfsinfo != null && string.IsNullOrEmpty(_fkfsinfo.NAME))
                {
                    _msgSucc = "0";
                    _msg = "付款方式名称不能为空";
                }
                else
                    _bll.SaveB2C_FKFS(_fkfsinfo, ref _relFlag);
            }
            catch (Exception ex)
            {
                _msgSucc = "0";
                _msg = ex.Message;
            }
            // _info is never assigned above, so retInfo always carries an empty string.
            if (_info == null) { _info = ""; }
            result.BackObject = new { relFlag = _msgSucc, relMsg = _msg, retInfo = _info };
            return result;
        }

        /// <summary>
        /// 保存付款方式
        /// </summary>
        /// <returns></returns>
        public ResultClass SaveFKFS()
        {
            string _op = WebRequest.GetRequestParam("op");
            //接收erp对照信息
              string _erpdz =WebRequest.GetRequestParam("ERPDZ");
                    // ERPDZ goes through StrNoHtml before being parsed as JSON, and an empty
                    // result skips the mapping step.
                    _erpdz = _erpdz.StrNoHtml();
                    string _id = "";
                    DataTable _dt = null;
                    B2C_FKFSInfo fkfsInfo = new B2C_FKFSInfo();
                    // Fields come from separate request parameters, not from JSON; the id used for
                    // the mapping rows is the one SaveFKFSInfo writes into _id.
                    fkfsInfo.ID = WebRequest.GetRequestParam("ID");
                    fkfsInfo.NAME = WebRequest.GetRequestParam("NAME");
                    fkfsInfo.TYPE = WebRequest.GetRequestParam("TYPE");
                    fkfsInfo.ISSHOW = WebRequest.GetRequestParam("ISSHOW");
                    fkfsInfo.SXFBL = WebRequest.GetRequestParam("SXFBL");
                    fkfsInfo.ISYHQ = WebRequest.GetRequestParam("ISYHQ");
                    fkfsInfo.ZLBJ = WebRequest.GetRequestParam("ZLBJ");
                    fkfsInfo.YHQID = WebRequest.GetRequestParam("YHQID");
                    fkfsInfo.JYQBJ = WebRequest.GetRequestParam("JYQBJ");
                    fkfsInfo.MJBJ = WebRequest.GetRequestParam("MJBJ");
                    
               
                    try
                    {
                        if (_erpdz != "")
                        {
                            // The mapping JSON must be an array of objects with SHDM, ERPFKFS and
                            // ERPNAME; a missing column makes the row lookup below throw, which
                            // the catch reports with SuccFlag 1.
                            _dt = (DataTable)JsonConvert.DeserializeObject(_erpdz, typeof(DataTable));
                        }
                            // When NAME is empty, nothing is saved and the save fails.
                            if (fkfsInfo != null && !string.IsNullOrEmpty(fkfsInfo.NAME))
                            {
                                FkfsBLL fkfsbll = new FkfsBLL();                      
                                // The payment method is saved before any mapping row, so a failure
                                // while saving mappings leaves the method and the earlier mappings
                                // stored.
                                fkfsbll.SaveFKFSInfo(fkfsInfo, ref _id);
                                if (_dt != null)
                                {

                                    foreach (DataRow row in _dt.Rows)
                                    {
                                        B2C_FKFSDZInfo inFkfsdz = new B2C_FKFSDZInfo();
                                        inFkfsdz.SHDM = row["SHDM"].ToString();
                                        // Every mapping row is tied to the id just returned from
                                        // SaveFKFSInfo.
                                        inFkfsdz.B2CFKFS = _id;
                                        inFkfsdz.ERPFKFS = row["ERPFKFS"].ToString();
                                        inFkfsdz.ERPNAME = row["ERPNAME"].ToString();
                                        fkfsbll.SaveErpdz(inFkfsdz);
                                    }
                                }
                               
                            }
                            else
                            {
                                return new ResultClass { SuccFlag = 1, ErrorMsg = "付款方式名称不能为空" };
                            }
                       
                        // On success BackObject carries the id from SaveFKFSInfo.
                        return new ResultClass { SuccFlag = 0, BackObject = new { id = _id } };
                    }
                    catch (Exception ex)
                    {
                        return new ResultClass { SuccFlag = 1, ErrorMsg = ex.Message };
                    }
        }
        /// <summary>
        /// 获取付款方式信息
        /// </summary>
        public ResultClass GetFKFS()
        {
            ResultClass result = new ResultClass();
            string _id = "";
            string _relFlg = "1";
            string _relMsg = "";
            B2C_FKFSInfo _fkfsInfo = new B2C_FKFSInfo();
            List<B2C_FKFSInfo> _b2c = new List<B2C_FKFSInfo>();
            string _where = "";
            FkfsBLL _bll = new FkfsBLL();
            _id = HttpContext.Current.Request.Params["ID"];
            // A missing ID becomes an empty string and is set on the query entity passed to
            // ShowOneFKFSinfo.
            _id = _id == null ? "" : _id;
           
                try
                {
                    _fkfsInfo.ID = _id;
                    _b2c = _bll.ShowOneFKFSinfo(_fkfsInfo);
                }
                catch (Exception ex)
                {
                    // On an error b2c stays the empty list created above, and the message goes out
                    // with relFlag "0".
                    _relFlg = "0";
                    _relMsg = ex.Message;
                }
            
            
            if (_fkfsInfo == null) { _fkfsInfo = new B2C_FKFSInfo(); }
            // The where field is always returned empty.
            object _info = new { b2c = _b2c, where = _where };
            result.BackObject = new { relFlag = _relFlg, relMsg = _relMsg, retInfo = _info };
            return result;
        }
        /// <summary>
        /// 加载支付方式
        /// </summary>
        /// <returns></returns>
        public ResultClass GetALLFKFS()
        {
            ResultClass result = new ResultClass();

            DataTable  _b2c = new DataTable();
            FkfsBLL _bll = new FkfsBLL();

            try
            {
                _b2c = _bll.ShowAllFKFS();
            }
            catch (Exception ex)
            {
                return new ResultClass { SuccFlag = 1, ErrorMsg = ex.Message};
            }
            return new ResultClass { SuccFlag = 0, BackObject = _b2c };
        }
        /// <summary>
        /// 查询erp收款方式信息
        /// </summary>
        /// <returns></returns>
        public ResultClass GetErpskfs()
        {
            string erpshdm = WebRequest.GetRequestParam("erpshdm");
            FkfsBLL fkfsbll = new FkfsBLL();
            // erpshdm is passed unchanged; only a null table counts as failure, so an empty table
            // still returns SuccFlag 0, and failure carries no message.
            DataTable dt = fkfsbll.GetErpskfs(erpshdm);
            
            if (dt != null)
            {
                return new ResultClass { BackObject = dt, SuccFlag = 0 };
            }
            else
            {
                return new ResultClass { SuccFlag = 1 };
            }
        }
        /// <summary>
        /// 查询erp对照信息
        /// </summary>
        /// <returns></returns>
        public ResultClass GetErpDZ()
        {
            string id = WebRequest.GetRequestParam("ID");
            FkfsBLL fkfsbll = new FkfsBLL();
            // Same rule as GetErpskfs: ID is passed unchanged and only a null table gives SuccFlag
            // 1.
            DataTable dt = fkfsbll.GetErpDz(id);

            if (dt != null)
            {
                return new ResultClass { BackObject = dt, SuccFlag = 0 };
            }
            else
            {
                return new ResultClass { SuccFlag = 1 };
            }
        }
        /// <summary>
        /// 载入支付方式付款记录
        /// </summary>
        /// <returns></returns>
        private ResultClass LoadFkfsItem()
        {
            ResultClass _result = new ResultClass();
            FkfsBLL _detailbll = new FkfsBLL();
            List<B2C_FKFSITEMInfo> _ermaillist = new List<B2C_FKFSITEMInfo>();
            B2C_FKFSITEMInfo _entiy = new B2C_FKFSITEMInfo();
            string _id = WebRequest.GetRequestParam("ID");
            // Without an ID the entity keeps its default ID when passed to ShowOneFKFSItemInfo.
            if (!string.IsNullOrEmpty(_id))
            {
                _entiy.ID = _id;
            }

            _ermaillist = _detailbll.ShowOneFKFSItemInfo(_entiy);
            // total is the count of the returned list, not a separate count query, so it always
            // equals the list length.
            return new ResultClass { BackObject = new {list = _ermaillist, total = _ermaillist.Count } };
        }


        /// <summary>
        /// 取优惠券
        /// </summary>
        public ResultClass GetYHQ()
        {
            ResultClass result = new ResultClass();
            string _relFlg = "1";
            string _relMsg = "";
            object _info = null;
            try
            {
                FkfsBLL _bll = new FkfsBLL();
                YHQDEFInfo _entity = new YHQDEFInfo();
                // An empty YHQDEFInfo is the query entity; a null result becomes an empty string
                // in retInfo.
                List<YHQDEFInfo> _theList = _bll.GetYHQDEF(_entity);
                _info = _theList;
            }
            catch (Exception ex)
            {
                _relFlg = "0";
                _relMsg = ex.Message;
            }

            if (_info == null) { _info = ""; }
            result.BackObject = new { relFlag = _relFlg, relMsg = _relMsg, retInfo = _info };
            return result;
        }
        /// <summary>
        /// 初始化优惠券
        /// </summary>
        /// <returns></returns>
        public ResultClass initYHQ()
        {
            FkfsBLL fkfsbll = new FkfsBLL();
            // Only a null table gives SuccFlag 1; an empty table is still success.
            DataTable dt = fkfsbll.initYHQ();

            if (dt != null)
            {
                return new ResultClass { SuccFlag = 0, BackObject = dt };
            }
            else
            {
                return new ResultClass { SuccFlag = 1 };//没有数据
            }
        }

        /// <summary>
        /// 删除付款方式
        /// </summary>
        /// <returns></returns>
        public ResultClass DeleteInfo()
        {
            ResultClass result = new ResultClass();
            // SuccFlag starts at failure and turns to 0 only when DeleteB2C_FKFS returns true; an
            // empty ID skips the call and returns failure with an empty message.
            result.SuccFlag = 1;
            
            string msg = "";
            string id = WebRequest.GetRequestParam("ID");
            try
            {
                 
                //删除付款方式
                bool fkfsflag = false;
                if(!string.IsNullOrEmpty(id))
                {
                    FkfsBLL fkfsbll = new FkfsBLL();
                fkfsflag = fkfsbll.DeleteB2C_FKFS(id);
                }

                if (fkfsflag)
                {
                    result.SuccFlag = 0;
                }
                
            }
            catch (Exception ex)
            {
                // An exception keeps SuccFlag 1 and carries its message in ErrorMsg.
                msg = ex.Message;
            }
             result.ErrorMsg = msg;
            return result;
        }

        /// <summary>
        /// 查询付款方式主界面列表数据
        /// </summary>
        /// <param name="pageSize">页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <returns></returns>
        public ResultClass GetB2C_FKFSList(int pageSize, int pageIndex)
        {
            try
            {
                ResultClass result = new ResultClass();
                // Filters come from the request collection; the request key FKTYPE fills the
                // entity's TYPE, the others keep their names.
                string _ID = System.Web.HttpContext.Current.Request["ID"];
                string _VIP_KT_NAME = System.Web.HttpContext.Current.Request["NAME"];
                string _VIP_DJ_TYPE = System.Web.HttpContext.Current.Request["FKTYPE"];
                string _VIP_SFYX = System.Web.HttpContext.Current.Request["ISSHOW"];
                string _VIP_YXJ_IS = System.Web.HttpContext.Current.Request["YHQLX"];
                // Only values below -1 are replaced, so -1 passes through; with the 20 and 0
                // passed by ReturnInfoStr neither replacement happens.
                pageIndex = pageIndex < -1 ? 0 : pageIndex;
                pageSize = pageSize < -1 ? _pageSize : pageSize;
                B2C_FKFSInfo _entity = new B2C_FKFSInfo()
                {
                    ID = _ID,
                    NAME = _VIP_KT_NAME,
                    TYPE = _VIP_DJ_TYPE,
                    ISSHOW = _VIP_SFYX,
                    YHQLX = _VIP_YXJ_IS
                };

                int otalCount = 0;
                DataTable b2c_dtFkfs = null;

                FkfsBLL b2c_bllFkfs = new FkfsBLL();
                // ShowB2cFkfs fills otalCount by ref, which is returned as total alongside the
                // page of rows.
                b2c_dtFkfs = b2c_bllFkfs.ShowB2cFkfs(pageIndex, pageSize, _entity, ref otalCount);
                return new ResultClass { BackObject = new { total = otalCount, list = b2c_dtFkfs }, SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                // Errors here use SuccFlag -1, unlike SaveFKFS, GetALLFKFS and DeleteInfo, which
                // use 1.
                return new ResultClass { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
