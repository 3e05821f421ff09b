/*
 * Backs an operator account screen: listing, loading, saving and deleting accounts (B2C_CZYInfo)
 * through ProductBLL, and supplying the menu list and department tree that get assigned to them.
 * Page_Load dispatches on "op". Save passes the account fields and four JSON assignment lists to
 * ProductBLL.SaveCZY in one call. Parent links for both trees come from trimming the last segment
 * off position or department codes. Results are ResultClass objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;

using System.Dynamic;
using Newtonsoft.Json;
using BaseUtilsNew;
using BrireTo.Order.BLL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.Page_Base.DefineDYYH
{
    public class DefineDYYH_h : BasePage_h
    {
        public override object Page_Load(HttpContext context)
        {
            string type = WebRequest.GetRequestParam("op");

            // Exact, case-sensitive op match; anything else gets a Requesterror result.
            switch (type)
            {
                case "getdata":
                    return GetData();
                case "getmenu":
                    return GetMenu();
                case "getbmtree":
                    return GetBmTree();
                case "savedata":
                    return SaveData(context);
                case "deldata":
                    return DelData();
                case "showdata":
                    return ShowData();
                default:
                    return new ResultClass { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
            }
        }

        /// <summary>
        /// Returns a page of accounts filtered by yhid and dlmc.
        /// </summary>
        private ResultClass GetData()
        {
            string p1 = WebRequest.GetRequestParam("rows");
            string p2 = WebRequest.GetRequestParam("page");

            string yhid = WebRequest.GetRequestParam("yhid");
            string dlmc = WebRequest.GetRequestParam("dlmc");

            int pagesize = -1, pageindex = -1;
            // TryParse sets its out value to 0 on failure, so the -1 starting values never
            // survive. A missing page gives index 0 without the decrement, page "3" gives 2, and a
            // missing rows gives size 0.
            if (Int32.TryParse(p2, out pageindex))
            { pageindex--; }
            Int32.TryParse(p1, out pagesize);
            int total;
            DataTable dt = new DataTable();
            ProductBLL pb = new ProductBLL();
            // total is filled through the out parameter.
            dt = pb.GetCZY(pagesize, pageindex, yhid, dlmc, out total);
            return new ResultClass { SuccFlag = 0, BackObject = new { total = total, rows = dt } };
        }


        /// <summary>
        /// Flattens the menus and adds each one's parent position for tree building.
        /// </summary>
        private ResultClass GetMenu()
        {
            DataTable dt = new DataTable();
            ProductBLL pb = new ProductBLL();
            dt = pb.GetMENU();
            var rows = from dr in dt.AsEnumerable()
                       select new
                       {
                           dr_MENUID = dr["MENUID"],
                           dr_NAME = dr["NAME"],
                           dr_POS = dr["POS"],
                           dr_parentpos = dr["POS"].ToString().Length > 2 ? dr["POS"].ToString().Substring(0, dr["POS"].ToString().Length - 2) : "0"
                       };
            return new ResultClass { SuccFlag = 0, BackObject = new { rows = rows } };
        }

        /// <summary>
        /// Builds a department list whose parent codes follow the segment lengths in the layout
        /// string from BFCONFIGBLL.GetBMConfig.
        /// </summary>
        private ResultClass GetBmTree()
        {
            CarryBLL bll = new CarryBLL();
            BFCONFIGBLL bfbll = new BFCONFIGBLL();
            DataTable dt = bll.getdata();
            string bmfs = bfbll.GetBMConfig();
            // Each character of bmfs is one digit giving a segment length, and the first is the
            // top-level length. A non-digit throws FormatException, and an empty bmfs throws on
            // Substring.
            int firstlength = Convert.ToInt16(bmfs.Substring(0, 1));
            var rows = from dr in dt.AsEnumerable()
                       select new
                       {
                           DEPTID = dr["DEPTID"],
                           BMDM = dr["BMDM"],
                           PARENTID = dr["BMDM"].ToString().Length > firstlength ? getpcode(dr["BMDM"].ToString(), bmfs) : "0",
                           DEPT_NAME = dr["DEPT_NAME"],
                           MJBZ = dr["MJBZ"]
                       };
            // bmfs goes back with the rows so the client has the same layout.
            return new ResultClass { SuccFlag = 0, BackObject = new { rows = rows, bmfs = bmfs } };
        }

        /// <summary>
        /// Drops the code's last segment by summing segment lengths until the sum equals the code
        /// length, then stepping back one segment. With bmfs "222" and code "0102", the sums are 2,
        /// then 4, which matches, so j falls back to 2 and the result is "01".
        /// </summary>
        private string getpcode(string code, string bmfs)
        {
            int j = 0;
            for (int i = 0; i < bmfs.Length; i++)
            {
                j += Convert.ToInt16(bmfs.Substring(i, 1));
                if (j == code.Length)
                {
                    j -= Convert.ToInt16(bmfs.Substring(i, 1));
                    break;
                }
            }
            // If no running sum equals the code length, j ends as the total of all segments.
            // Substring then throws ArgumentOutOfRangeException when that total exceeds the code
            // length.
            return code.Substring(0, j);
        }

        /// <summary>
        /// Returns true as soon as any row's bmdm is exactly two characters longer than dr's and
        /// starts with it, meaning dr has a direct child one two-character segment down; otherwise
        /// returns false.
        /// </summary>
        private bool isbmleafcode(DataRow dr, DataTable dt)
        {
            bool isleaf = false;
            foreach (DataRow row in dt.Rows)
            {
                string s1 = dr["bmdm"].ToString();
                string s2 = row["bmdm"].ToString();
                if (s1.Length == (s2.Length - 2) && s1 == s2.Substring(0, s1.Length))
                {
                    isleaf = true;
                    break;
                }
            }
            return isleaf;
        }

        private ResultClass SaveData(HttpContext context)
        {
            // Reads fields straight from context.Request instead of through
            // WebRequest.GetRequestParam.
            string ryid = context.Request["ryid"];
            string logname = context.Request["logname"];
            string name = context.Request["name"];
            string paswsd = context.Request["paswsd"];
            string type = context.Request["type"];
            string personid = context.Request["personid"];
            string json_FD = context.Request["json_FD"];
            string json_MN = context.Request["json_MN"];
            string json_BM = context.Request["json_BM"];
            string json_SB = context.Request["json_SB"];

            // The four assignment lists are deserialized before any of the checks below.
            List<B2C_CZYWLDWFDInfo> fdlist = JsonConvert.DeserializeObject(json_FD, typeof(List<B2C_CZYWLDWFDInfo>)) as List<B2C_CZYWLDWFDInfo>;
            List<B2C_CZYMENUInfo> menulist = JsonConvert.DeserializeObject(json_MN, typeof(List<B2C_CZYMENUInfo>)) as List<B2C_CZYMENUInfo>;
            List<B2C_CZYBMInfo> bmlist = JsonConvert.DeserializeObject(json_BM, typeof(List<B2C_CZYBMInfo>)) as List<B2C_CZYBMInfo>;
            List<B2C_CZYSBQXInfo> sblist = JsonConvert.DeserializeObject(json_SB, typeof(List<B2C_CZYSBQXInfo>)) as List<B2C_CZYSBQXInfo>;
            B2C_CZYInfo info = new B2C_CZYInfo();
            info.RYID = ryid;
            info.LOGNAME = logname;
            info.NAME = name;
            info.PASSWORD = paswsd;
            info.TYPE = type;
            info.PERSON_ID = personid;
            ProductBLL pb = new ProductBLL();
            string msg = "";
            string successid = "";
            // A type "0" account must be tied to a personid, or the save is refused with SuccFlag
            // -1.
            if (string.IsNullOrEmpty(personid) && type == "0")
            { return new ResultClass { SuccFlag = -1, ErrorMsg = "柜组用户必须是系统操作员" }; }
            // A type "1" account never keeps a personid; any value sent is cleared before saving.
            if (type == "1")
            { info.PERSON_ID = ""; }
            // SaveCZY returns the saved account id through successid and a failure reason through
            // msg; only a positive result counts as success.
            int j = pb.SaveCZY(info, fdlist, menulist, bmlist, sblist, ref successid, ref msg);
            if (j > 0)
            {
                return new ResultClass { SuccFlag = 0, BackObject = new { jg = j, ryid = successid } };
            }
            else
            {
                return new ResultClass { SuccFlag = -1, ErrorMsg = msg };
            }
        }
        /// <summary>
        /// SuccFlag is 0 regardless of outcome; the deleted count in BackObject is the real result.
        /// </summary>
        private ResultClass DelData()
        {
            string ryid = WebRequest.GetRequestParam("ryid");
            ProductBLL pb = new ProductBLL();
            int j = pb.DelCZY(ryid);
            return new ResultClass { SuccFlag = 0, BackObject = j };
        }
        /// <summary>
        /// Returns whatever ShowCZY gives for ryid, with SuccFlag 0.
        /// </summary>
        private ResultClass ShowData()
        {
            string ryid = WebRequest.GetRequestParam("ryid");
            ProductBLL pb = new ProductBLL();
            return new ResultClass { SuccFlag = 0, BackObject = pb.ShowCZY(ryid) };
        }
    }
}
