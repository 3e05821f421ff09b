
/*
 * Serves a print page's data, chosen by op. It provides a paged list of orders to print, dropdown
 * data, a check of whether a document has print records, saving print records, and the GetHyBmQx
 * list as value/label pairs. Page_Load reads op with GetRequestParam, and ReturnInfoStr switches
 * on it. Each method reads its own request parameters and creates its own BLL objects, so calls
 * share nothing but opType. SavePrintRecord stores DJLX and JLBH, the same two values
 * CheckPrintRecord passes to GetPrintRecordCount.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using BaseUtilsNew;
using BrireTo.Order.Model;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebFileLoader;
using System.Linq;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrireTo.Order.Page_Base.OrderPrint
{
    /// <summary>
    /// PrintModel_h 的摘要说明
    /// </summary>
    public class PrintModel_h : BasePage_h
    {
        private string opType = "";
        public override object Page_Load(HttpContext context)
        {
            this.opType = BaseUtilsNew.WebRequest.GetRequestParam("op");
            return ReturnInfoStr(opType);
        }
        private object ReturnInfoStr(string opType)
        {
            object result = null;
            switch (opType)
            {
                case "getdglist":
                    result = GetGdList();
                    break;
                case "getddldata":
                    result = GetDDlData();
                    break;
                case "checkprint":
                    result = CheckPrintRecord();
                    break;
                case "saverecord":
                    result = SavePrintRecord();
                    break;
                case "getmd":
                    result = GetB2CMDList();
                    break;
                default:
                    result = new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "未知请求" };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps each GetHyBmQx row to { value = MDID, label = MDMC }. When the table is null or
        /// empty, BackObject is null rather than an empty list. SuccFlag is 0 in both cases.
        /// </summary>
        public ResultClass GetB2CMDList()
        {
            ResultClass result = new ResultClass();
            ProductBLL productBLL = new ProductBLL();
            DataTable dtResult = null;
            List<object> list = null;
            dtResult = productBLL.GetHyBmQx(-1, -1, "", "", CurrentUsr);
            if (dtResult != null && dtResult.Rows.Count != 0)
            {
                list = new List<object>();
                var data = from dr in dtResult.AsEnumerable() select new { value = dr["MDID"].ToString(), label = dr["MDMC"].ToString() };
                foreach (var dr in data)
                {
                    list.Add(dr);
                }
            }
            result.SuccFlag = 0;
            result.BackObject = list;
            return result;
        }

        /// <summary>
        /// Builds a B2C_DHDInfo filter from jlbh, shrmc, status, ztddid, deptid and FDBH, and a
        /// B2C_HYXXInfo filter from hymc and mphone. It asks PrintBLL for the count first and
        /// returns { total, rows } for a grid.
        /// </summary>
        public object GetGdList()
        {
            object result = new object();
            //单据类型 1快递2商品
            string jlbh = BaseUtilsNew.WebRequest.GetRequestParam("jlbh");
            string hymc = BaseUtilsNew.WebRequest.GetRequestParam("hymc");
            string mphone = BaseUtilsNew.WebRequest.GetRequestParam("mphone");
            string shrmc = BaseUtilsNew.WebRequest.GetRequestParam("shrmc");
            string status = BaseUtilsNew.WebRequest.GetRequestParam("status");
            string djlx = BaseUtilsNew.WebRequest.GetRequestParam("djlx");

            string hasprint = BaseUtilsNew.WebRequest.GetRequestParam("hasprint");
            string ztddid = BaseUtilsNew.WebRequest.GetRequestParam("ztddid");
            string pageNumber = BaseUtilsNew.WebRequest.GetRequestParam("page");
            string pageRows = BaseUtilsNew.WebRequest.GetRequestParam("rows");
            string deptid = BaseUtilsNew.WebRequest.GetRequestParam("deptid");

            string fdbh = BaseUtilsNew.WebRequest.GetRequestParam("FDBH");

            int pageIndex = 1;
            int pageSize = 15;
            // The defaults are page 1 and 15 rows, and the page is made zero-based, so page '2'
            // becomes index 1. Non-numeric values make Convert.ToInt32 throw, and nothing here
            // catches it.
            pageIndex = Convert.ToInt32(string.IsNullOrEmpty(pageNumber) ? "1" : pageNumber);
            pageIndex -= 1;
            pageSize = Convert.ToInt32(string.IsNullOrEmpty(pageRows) ? "15" : pageRows);
            PrintBLL printBLL = new PrintBLL();
            int count = 0;
            DataTable listTable = null;
            B2C_DHDInfo dhdsrch = new B2C_DHDInfo();
            dhdsrch.JLBH = jlbh;
            dhdsrch.SHRMC = shrmc;
            dhdsrch.STATUS = status;
            dhdsrch.ZTDD = ztddid;
            dhdsrch.DEPTID = deptid;
            dhdsrch.FDBH = fdbh;

            B2C_HYXXInfo hyxxsrch = new B2C_HYXXInfo();
            hyxxsrch.WOOL_NAME = hymc;
            hyxxsrch.MPHONE = mphone;
            count = printBLL.GetDhdPrintCount(dhdsrch, hyxxsrch, djlx, hasprint);
            // A zero count skips the table query and returns an empty DataTable, so the table
            // query runs only when there is something to list.
            if (count == 0)
            {
                listTable = new DataTable();
            }
            else
            {
                listTable = printBLL.GetDhdPrintTable(pageSize, pageIndex, dhdsrch, hyxxsrch, djlx, hasprint);
            }
            result = new { total = count, rows = listTable };
            return result;
        }

        /// <summary>
        /// 获取下拉菜单数据
        /// </summary>
        /// <returns></returns>
        public ResultClass GetDDlData()
        {
            ResultClass result = new ResultClass();
            string djtype = BaseUtilsNew.WebRequest.GetRequestParam("djtype");
            PrintBLL printBLL = new PrintBLL();
            InvoiceBLL invoiceBll = new InvoiceBLL();
            //单据列表
            List<object> djList = new List<object>();
            //投诉类型列表
            List<object> tsTypeList = new List<object>();
            //状态列表
            List<object> stateList = new List<object>();
            //获取单据列表
            DataTable dt = null;
            List<B2C_DEFINEInfo> defList = null;
            // All three sources are loaded before any is read. A null or empty source leaves its
            // list empty rather than failing the request.
            dt = printBLL.GetPrintDJ(djtype, "");
            defList = invoiceBll.GetB2C_DefineInfoList("100");
            DataTable statedt = printBLL.GetZTDD();
            if (dt != null && dt.Rows.Count != 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    djList.Add(new
                    {
                        DJLX = dt.Rows[i]["DJLX"].ToString(),//单据类型  xnk 虚拟卡
                        DJMC = dt.Rows[i]["DJMC"].ToString(),//单据类型名称  虚拟卡
                        DJTYPE = dt.Rows[i]["DJTYPE"].ToString(),//单据类型  1快递单  2自提单 3线下销售单
                        RPT_NAME = dt.Rows[i]["RPT_NAME"].ToString() //单据类型  所对应的打印报表 

                    });
                }
            }
            if (defList != null && defList.Count != 0)
            {
                for (int i = 0; i < defList.Count; i++)
                {
                    // Definition entries become { value = ID, label = MC }, the same shape as the
                    // status list below.
                    tsTypeList.Add(new
                    {
                        value = defList[i].ID,
                        label = defList[i].MC
                    });
                }
            }
            if (statedt != null && statedt.Rows.Count != 0)
            {
                for (int i = 0; i < statedt.Rows.Count; i++)
                {
                    stateList.Add(new
                    {
                        value = statedt.Rows[i]["ID"].ToString(),
                        label = statedt.Rows[i]["NAME"].ToString()
                    });
                }
            }
            result.SuccFlag = 0;
            // The client reads the three lists under djlist, tstypelist and statelist.
            result.BackObject = new { djlist = djList, tstypelist = tsTypeList, statelist = stateList };
            return result;
        }

        /// <summary>
        /// 检查单据是否已打印
        /// </summary>
        /// <returns></returns>
        public ResultClass CheckPrintRecord()
        {
            ResultClass result = new ResultClass();
            //单据类型
            string djlx = BaseUtilsNew.WebRequest.GetRequestParam("djlx");
            string jlbh = BaseUtilsNew.WebRequest.GetRequestParam("jlbh");
            int count = 0;
            PrintBLL printBLL = new PrintBLL();
            // flag is true when at least one print record exists for this djlx and jlbh pair, and
            // false when the count is 0.
            count = printBLL.GetPrintRecordCount(djlx, jlbh);
            result.SuccFlag = 0;
            result.BackObject = new { flag = count > 0 };
            return result;
        }

        /// <summary>
        /// 记录打印记录
        /// </summary>
        /// <returns></returns>
        public ResultClass SavePrintRecord()
        {
            ResultClass result = new ResultClass();
            //单据类型1快递单2商品单
            string djlx = BaseUtilsNew.WebRequest.GetRequestParam("djlx");
            //1自提单号：ZT2014030501 或 快递单ID，商品单ID
            string jlbh = BaseUtilsNew.WebRequest.GetRequestParam("jlbh");
            PrintBLL printBLL = new PrintBLL();
            // When either value is missing, nothing is saved and flag is reported as true.
            if (!string.IsNullOrEmpty(djlx) && !string.IsNullOrEmpty(jlbh))
            {
                // jlbh may hold several ids separated by commas, and each is saved as its own
                // record. 'A,B' saves two records, and flag is true only if the save counts add up
                // to 2. An empty piece, as in 'A,,B', is saved as a record too.
                string[] len = jlbh.Split(',');
                int count = 0;
                if (len != null && len.Length != 0)
                {
                    for (int i = 0; i < len.Length; i++)
                    {
                        // DYSJ holds DateTime.Now formatted with the server's current culture.
                        // CurrentUsr must be set here, because a null user makes this statement
                        // throw.
                        count += printBLL.SaveB2C_PrintInfo(new B2C_PRINTInfo()
                        {
                            DJLX = djlx,
                            JLBH = len[i],
                            DYSJ = DateTime.Now.ToString(),
                            DYR = this.CurrentUsr.PERSON_ID,
                            DYRMC = this.CurrentUsr.PERSON_NAME
                        });
                    }
                }
                result.BackObject = new { flag = count == len.Length };
            }
            else
            {
                result.BackObject = new { flag = true };
            }
            result.SuccFlag = 0;
            return result;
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
