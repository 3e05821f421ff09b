/*
 * Serves report requests over HTTP, choosing an action from the "op" request parameter in
 * Page_Load and answering with an object that the base handler returns to the caller. One branch
 * builds a year, quarter, month and topic tree of target-versus-actual lines from EchartManager
 * tables and returns it as a one-element JSON array. Another builds one of three fixed HTML
 * tables, picked by "optype", from EchartManager tables. The grid query path decrypts a SQL string
 * sent by the client, adds parameters, column filters and sort order, then returns one page of
 * rows with a total count and optional sum rows. The last branch saves a user's column layout
 * through LoginAuthorise and returns the updated settings.
 */
using BaseUtilsNew;
using NORLATEC.Manager;
using BrireTo.Order.BLL;
using BrireTo.Order.Manager;
using LoginServiceLib;
using Newtonsoft.Json;
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;

namespace NORLATEC.Web.controls.ReportModel
{
    /// <summary>
    /// Report_h 的摘要说明
    /// </summary>   
    public class Report_h : BrireTo.Order.BasePage_h, IHttpHandler, IRequiresSessionState
    {
        #region Echart报表
        #region 主方法
        /// <summary>
        /// PageLoad
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object Page_Load(HttpContext context)
        {
            // The "op" value is matched case-sensitively against the labels below, so "query" or
            // "Echartquery" fall through to the invalid-type result at the end.
            string type = WebRequest.GetRequestParam("op");

            switch (type)
            {

                // Grid data path: returns an anonymous total/rows/sumrows object on success, or a
                // ResultClass with SuccFlag -1 if anything throws.
                case "Query":
                    return QueryData();

                case "condition":
                    return GetConditionData();

                case "saveUserSetting":
                    return SaveUserSetting();
                // Returns the nested year tree built from seven EchartManager tables for the
                // requested YEAR.
                case "echartquery":
                    return EchartQuery();
                // Returns one of three HTML tables chosen by the "optype" parameter.
                case "specialChart":
                    return SpecialChart();
            }

            // Reached only when "op" is missing or matches none of the cases above.
            return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }
        #endregion
        #region 根据json文件路径读取并转换为json对象
        /// <summary>
        /// Reads a UTF-8 JSON file and hands back its content as an untyped object inside a
        /// ResultClass with SuccFlag 0; the streams are disposed by the nested using blocks even if
        /// parsing throws.
        /// </summary>
        public Object GetFileJson(string filepath)
        {
            using (FileStream filestream = new FileStream("D:\\new.json", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(filestream, Encoding.GetEncoding("utf-8")))
                {
                    // Deserializing with ObjType object makes Json.NET return its own token types
                    // (JObject, JArray and so on) rather than a typed model.
                    Object jsonclass = JsonStringToObj<Object>(sr.ReadToEnd());
                    ResultClass result = new ResultClass() { SuccFlag = 0, BackObject = jsonclass };
                    return result;
                }

            }
        }
        #endregion
        #region JSON与对象转换
        /// <summary>
        /// JSON 字符串 转换 JSON 对象 
        /// </summary>
        /// <typeparam name="ObjType">对象类型</typeparam>
        /// <param name="JsonString">YJSON 字符串</param>
        public static object JsonStringToObj<ObjType>(string JsonString) where ObjType : class
        {
            // Deserializes into the given reference type; a malformed string makes Json.NET throw,
            // and the exception is left to the caller.
            object model = JsonConvert.DeserializeObject<ObjType>(JsonString);
            return model;
        }
        #endregion
        #region Echart报表数据查询
        /// <summary>
        /// Builds a four-level tree: the year node holds four quarter nodes, each quarter holds
        /// three month nodes, and each month holds one topic node. Year and quarter lines come from
        /// two tables each, month lines from two tables, and topic lines from the size table.
        /// </summary>
        private object EchartQuery()
        {
            string year = WebRequest.GetRequestParam("YEAR");
            // An empty YEAR stops here with SuccFlag 1 before any database call is made.
            if (year == "")
            {
                return new ResultClass() { SuccFlag = 1, ErrorMsg = "请选择项目年度" };
            }
            // All seven queries below take the same year string, so every table describes the same
            // year.
            EchartManager manager = (EchartManager)GetManager(typeof(NORLATEC.Manager.EchartManager));
            DataTable yeardt = manager.ShowYearkpi(year);
            DataTable seasondt = manager.ShowSeasonkpi(year);
            DataTable yearmonthdt = manager.ShowYearmonthkpi(year);
            DataTable yearmonthtypedt = manager.ShowYearType(year);
            DataTable seasontypedt = manager.ShowSeasonType(year);
            DataTable yearmonthtypedt1 = manager.ShowYearmonthType(year);
            DataTable yearmonthsizedt = manager.ShowYearmonthSize(year);
            EchartModel ymmodel = new EchartModel();

            //年全年总目标
            ymmodel.name = year + "年";
            // Each row adds a "NAME目标：JH  实际：REAL" line, so the year node lists all yearly KPI
            // rows and then all yearly type rows, in query order.
            foreach (DataRow dr in yeardt.Rows)
            {
                ymmodel.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
            }
            foreach (DataRow dr in yearmonthtypedt.Rows)
            {
                ymmodel.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
            }
            //第一季度目标
            EchartModel quarter1 = new EchartModel();
            // The twelve month nodes and twelve topic nodes below start empty and are filled by
            // matching YEARMONTH. All topic nodes share the same label, so only their position
            // under a month tells them apart.
            quarter1.name = "第一季度";
            //第二季度目标
            EchartModel quarter2 = new EchartModel();
            quarter2.name = "第二季度";
            //第三季度目标
            EchartModel quarter3 = new EchartModel();
            quarter3.name = "第三季度";
            //第四季度目标
            EchartModel quarter4 = new EchartModel();
            quarter4.name = "第四季度";
            //第一月度目标
            EchartModel month1 = new EchartModel();
            month1.name = "一月";
            //第二月度目标
            EchartModel month2 = new EchartModel();
            month2.name = "二月";
            //第三月度目标
            EchartModel month3 = new EchartModel();
            month3.name = "三月";
            //第四月度目标
            EchartModel month4 = new EchartModel();
            month4.name = "四月";
            //第五月度目标
            EchartModel month5 = new EchartModel();
            month5.name = "五月";
            //第六月度目标
            EchartModel month6 = new EchartModel();
            month6.name = "六月";
            //第七月度目标
            EchartModel month7 = new EchartModel();
            month7.name = "七月";
            //第八月度目标
            EchartModel month8 = new EchartModel();
            month8.name = "八月";
            //第九月度目标
            EchartModel month9 = new EchartModel();
            month9.name = "九月";
            //第十月度目标
            EchartModel month10 = new EchartModel();
            month10.name = "十月";
            //第十一月度目标
            EchartModel month11 = new EchartModel();
            month11.name = "十一月";
            //第十二月度目标
            EchartModel month12 = new EchartModel();
            month12.name = "十二月";
            //1月主题
            EchartModel topic1 = new EchartModel();
            topic1.name = "活动内容项";
            //2月主题
            EchartModel topic2 = new EchartModel();
            topic2.name = "活动内容项";
            //3月主题
            EchartModel topic3 = new EchartModel();
            topic3.name = "活动内容项";
            //4月主题
            EchartModel topic4 = new EchartModel();
            topic4.name = "活动内容项";
            //5月主题
            EchartModel topic5 = new EchartModel();
            topic5.name = "活动内容项";
            //6月主题
            EchartModel topic6 = new EchartModel();
            topic6.name = "活动内容项";
            //7月主题
            EchartModel topic7 = new EchartModel();
            topic7.name = "活动内容项";
            //8月主题
            EchartModel topic8 = new EchartModel();
            topic8.name = "活动内容项";
            //9月主题
            EchartModel topic9 = new EchartModel();
            topic9.name = "活动内容项";
            //10月主题
            EchartModel topic10 = new EchartModel();
            topic10.name = "活动内容项";
            //11月主题
            EchartModel topic11 = new EchartModel();
            topic11.name = "活动内容项";
            //12月主题
            EchartModel topic12 = new EchartModel();
            topic12.name = "活动内容项";

            //月度分类目标拼接
            foreach (DataRow dr in yearmonthdt.Rows)
            {
                // Characters 5 and 6 of YEARMONTH pick the month, so "202403" gives "03" and goes
                // to month3. A value shorter than six characters makes Substring throw, and a
                // two-digit part outside 01 to 12 matches no branch and the row is dropped.
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "01")
                {
                    month1.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "02")
                {
                    month2.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "03")
                {
                    month3.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "04")
                {
                    month4.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "05")
                {
                    month5.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "06")
                {
                    month6.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "07")
                {
                    month7.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "08")
                {
                    month8.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "09")
                {
                    month9.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "10")
                {
                    month10.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "11")
                {
                    month11.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "12")
                {
                    month12.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
            }
            // Same month routing as the loop above, so a month node lists its KPI lines first and
            // its type lines after them.
            foreach (DataRow dr in yearmonthtypedt1.Rows)
            {
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "01")
                {
                    month1.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "02")
                {
                    month2.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "03")
                {
                    month3.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "04")
                {
                    month4.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "05")
                {
                    month5.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "06")
                {
                    month6.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "07")
                {
                    month7.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "08")
                {
                    month8.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "09")
                {
                    month9.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "10")
                {
                    month10.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "11")
                {
                    month11.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "12")
                {
                    month12.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
            }
            // Topic lines use a different format, "NAME档期：QS  天数：DAYS", and are routed by month in
            // the same way.
            foreach (DataRow dr in yearmonthsizedt.Rows)
            {
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "01")
                {
                    topic1.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "02")
                {
                    topic2.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "03")
                {
                    topic3.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "04")
                {
                    topic4.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "05")
                {
                    topic5.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "06")
                {
                    topic6.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "07")
                {
                    topic7.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "08")
                {
                    topic8.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "09")
                {
                    topic9.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "10")
                {
                    topic10.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "11")
                {
                    topic11.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
                if (dr["YEARMONTH"].ToString().Substring(4, 2) == "12")
                {
                    topic12.description.Add(dr["NAME"].ToString() + "档期：" + dr["QS"].ToString() + "  天数：" + dr["DAYS"].ToString());
                }
            }
            //季度分类目标拼接
            foreach (DataRow dr in seasondt.Rows)
            {
                // Quarter tables carry the quarter number itself in YEARMONTH, compared as the
                // exact strings "1" to "4". A padded value such as "01" matches nothing.
                if (dr["YEARMONTH"].ToString() == "1")
                {
                    quarter1.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "2")
                {
                    quarter2.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "3")
                {
                    quarter3.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "4")
                {
                    quarter4.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
            }
            // Type rows are appended after the KPI rows already added to each quarter.
            foreach (DataRow dr in seasontypedt.Rows)
            {
                if (dr["YEARMONTH"].ToString() == "1")
                {
                    quarter1.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "2")
                {
                    quarter2.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "3")
                {
                    quarter3.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
                if (dr["YEARMONTH"].ToString() == "4")
                {
                    quarter4.description.Add(dr["NAME"].ToString() + "目标：" + dr["JH"].ToString() + "  实际：" + dr["REAL"].ToString());
                }
            }
            //数据判空
            if (topic1.description.Count < 1)
            {
                // Every node without any line gets one placeholder line, so the client always
                // receives a non-empty description list. This has to run before the nesting below,
                // but only because it reads the counts; nesting copies no data.
                topic1.description.Add("暂未定义数据");
            }
            if (topic2.description.Count < 1)
            {
                topic2.description.Add("暂未定义数据");
            }
            if (topic3.description.Count < 1)
            {
                topic3.description.Add("暂未定义数据");
            }
            if (topic4.description.Count < 1)
            {
                topic4.description.Add("暂未定义数据");
            }
            if (topic5.description.Count < 1)
            {
                topic5.description.Add("暂未定义数据");
            }
            if (topic6.description.Count < 1)
            {
                topic6.description.Add("暂未定义数据");
            }
            if (topic7.description.Count < 1)
            {
                topic7.description.Add("暂未定义数据");
            }
            if (topic8.description.Count < 1)
            {
                topic8.description.Add("暂未定义数据");
            }
            if (topic9.description.Count < 1)
            {
                topic9.description.Add("暂未定义数据");
            }
            if (topic10.description.Count < 1)
            {
                topic10.description.Add("暂未定义数据");
            }
            if (topic11.description.Count < 1)
            {
                topic11.description.Add("暂未定义数据");
            }
            if (topic12.description.Count < 1)
            {
                topic12.description.Add("暂未定义数据");
            }
            if (month1.description.Count < 1)
            {
                month1.description.Add("暂未定义数据");
            }
            if (month2.description.Count < 1)
            {
                month2.description.Add("暂未定义数据");
            }
            if (month3.description.Count < 1)
            {
                month3.description.Add("暂未定义数据");
            }
            if (month4.description.Count < 1)
            {
                month4.description.Add("暂未定义数据");
            }
            if (month5.description.Count < 1)
            {
                month5.description.Add("暂未定义数据");
            }
            if (month6.description.Count < 1)
            {
                month6.description.Add("暂未定义数据");
            }
            if (month7.description.Count < 1)
            {
                month7.description.Add("暂未定义数据");
            }
            if (month8.description.Count < 1)
            {
                month8.description.Add("暂未定义数据");
            }
            if (month9.description.Count < 1)
            {
                month9.description.Add("暂未定义数据");
            }
            if (month10.description.Count < 1)
            {
                month10.description.Add("暂未定义数据");
            }
            if (month11.description.Count < 1)
            {
                month11.description.Add("暂未定义数据");
            }
            if (month12.description.Count < 1)
            {
                month12.description.Add("暂未定义数据");
            }
            if (quarter1.description.Count < 1)
            {
                quarter1.description.Add("暂未定义数据");
            }
            if (quarter2.description.Count < 1)
            {
                quarter2.description.Add("暂未定义数据");
            }
            if (quarter3.description.Count < 1)
            {
                quarter3.description.Add("暂未定义数据");
            }
            if (quarter4.description.Count < 1)
            {
                quarter4.description.Add("暂未定义数据");
            }
            if (ymmodel.description.Count < 1)
            {
                ymmodel.description.Add("暂未定义数据");
            }
            //年度分类目标拼接
            month1.children.Add(topic1);
            // Nesting follows the calendar: quarter1 holds months 1 to 3, quarter2 months 4 to 6,
            // and so on. Each node is added exactly once, so the tree has 1 + 4 + 12 + 12 = 29
            // nodes.
            month2.children.Add(topic2);
            month3.children.Add(topic3);
            month4.children.Add(topic4);
            month5.children.Add(topic5);
            month6.children.Add(topic6);
            month7.children.Add(topic7);
            month8.children.Add(topic8);
            month9.children.Add(topic9);
            month10.children.Add(topic10);
            month11.children.Add(topic11);
            month12.children.Add(topic12);
            quarter1.children.Add(month1);
            quarter1.children.Add(month2);
            quarter1.children.Add(month3);
            quarter2.children.Add(month4);
            quarter2.children.Add(month5);
            quarter2.children.Add(month6);
            quarter3.children.Add(month7);
            quarter3.children.Add(month8);
            quarter3.children.Add(month9);
            quarter4.children.Add(month10);
            quarter4.children.Add(month11);
            quarter4.children.Add(month12);
            ymmodel.children.Add(quarter1);
            ymmodel.children.Add(quarter2);
            ymmodel.children.Add(quarter3);
            ymmodel.children.Add(quarter4);
            //输出
            string result = Newtonsoft.Json.JsonConvert.SerializeObject(ymmodel, Newtonsoft.Json.Formatting.Indented);
            // Wrapping the serialized year node in brackets and parsing it back turns BackObject
            // into a JSON array with the single year node, for example [{"name":"2024年",...}].
            object resultjson = JsonStringToObj<object>("[" + result + "]");
            return new ResultClass() { SuccFlag = 0, BackObject = resultjson };

        }
        #endregion
        #region 特殊报表
        /// <summary>
        /// Returns HTML markup as a string in BackObject. An optype other than "1", "2" or "3"
        /// skips every block and returns SuccFlag 0 with an empty string.
        /// </summary>
        private object SpecialChart()
        {
            string type = WebRequest.GetRequestParam("optype");
            //除却超市以外的活动内容复盘
            StringBuilder sb = new StringBuilder("");
            // Type 1 needs a record number (JLBH) and three tables: the project header, the
            // planning rows and the execution rows. Their row counts set the spans of the dynamic
            // column groups.
            if (type == "1")
            {
                string row = WebRequest.GetRequestParam("JLBH");
                if (row == "")
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "必须录入一个记录编号" };
                }
                EchartManager manager = (EchartManager)GetManager(typeof(NORLATEC.Manager.EchartManager));
                DataTable projectdt = manager.ShowHDMC(row);
                DataTable qhgzdt = manager.ShowQHGZ(row);
                DataTable zxlddt = manager.ShowZXLD(row);
                int qhgzcount = qhgzdt.Rows.Count;
                int zxldcount = zxlddt.Rows.Count;
                // All three tables must have at least one row, because Rows[0] of the project,
                // planning and execution tables is read further down for the name, the dates and
                // the R_WEIGHT values.
                if (projectdt.Rows.Count < 1 || qhgzcount < 1 || zxldcount < 1)
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "没有要查询的数据" };
                }
                // Text columns are HTML-encoded before they go into the markup, while dates,
                // scores and numbers are inserted as they are.
                sb.AppendLine("<table  cellpadding=1 cellspacing=1 border=1 style=\"background:rgb(241,244,247);\" > ");
                sb.AppendLine("<tr><th>活动名称:</th><th colspan=17>" + HttpUtility.HtmlEncode(projectdt.Rows[0]["PROJECT"].ToString()) + "</th> </tr>");
                sb.AppendLine("<tr><th>活动日期:</th><th colspan=17>" + projectdt.Rows[0]["KSRQ"] + "至" + projectdt.Rows[0]["JSRQ"] + "</th> </tr>");
                // The header row spans 1 + 6 + 3 + qhgzcount + (zxldcount + 2) columns. The extra
                // 2 in the execution group are for the two settlement columns added after the
                // execution names.
                sb.AppendLine("<tr><th rowspan=3>类项</th><th colspan=6>总体效果评估</th><th colspan=3>商品策略</th><th colspan=" + qhgzcount + ">企划工作</th><th colspan=" + (zxldcount + 2) + ">乙方执行</th>  </tr>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<th colspan=3>业绩</th><th colspan=3>客流</th>    <th rowspan=2>预期按要求参与商户数</th><th rowspan=2>实际按要求参与商户数</th> <th rowspan=2>实际按要求商户参与占比</th>");
                // One header cell per planning row and then one per execution row, in query order.
                // The CONTENT and SCORE rows below repeat the same order so each column lines up.
                foreach (DataRow dr in qhgzdt.Rows)
                {
                    sb.AppendLine("<th rowspan=2>" + HttpUtility.HtmlEncode(dr["NAME"].ToString()) + "</th>");
                }
                foreach (DataRow dr in zxlddt.Rows)
                {
                    sb.AppendLine("<th rowspan=2>" + HttpUtility.HtmlEncode(dr["NAME"].ToString()) + "</th>");
                }
                sb.AppendLine("<th rowspan=2 colspan=2> 乙方款项结算a=（g2*m2+g5*m5）/35*100</th>");
                sb.AppendLine(" </tr><tr><th>目标业绩</th><th>实际业绩</th><th>完成率(x)</th><th>目标客流</th><th>实际客流</th><th>完成率(y)</th></tr>  ");
                sb.AppendLine("<tr><th> 评分依据元素</th><th>200</th><th>100</th><th>0.5</th><th>300</th><th>60</th><th>0.2</th><th>1000</th><th>800</th><th>0.8</th>");

                foreach (DataRow dr in qhgzdt.Rows)
                {
                    sb.AppendLine("<th>" + HttpUtility.HtmlEncode(dr["CONTENT"].ToString()) + "</th>");
                }
                foreach (DataRow dr in zxlddt.Rows)
                {
                    sb.AppendLine("<th>" + HttpUtility.HtmlEncode(dr["CONTENT"].ToString()) + "</th>");
                }
                sb.AppendLine("<th >满意度</th><th>扣款</th></tr>");
                sb.AppendLine("<tr><th rowspan=2>评分标准</th><th colspan=3 rowspan=2>g1＝50</th><th colspan=3 rowspan=2>g2＝20</th><th colspan=3 rowspan=2>g3=80</th>");
                foreach (DataRow dr in qhgzdt.Rows)
                {
                    sb.AppendLine("<th>得分<=" + dr["SCORE"].ToString() + "</th>");
                }
                foreach (DataRow dr in zxlddt.Rows)
                {
                    sb.AppendLine("<th>得分<=" + dr["SCORE"].ToString() + "</th>");
                }
                sb.AppendLine("<th rowspan=2>70≤g5＜80不合格</th><th rowspan=2>3%-5%</th></tr>  ");
                // Compute("SUM(SCORE)") totals each group's SCORE column. The total is shown as g4
                // for planning rows and g5 for execution rows.
                sb.AppendLine("<tr><th colspan=" + qhgzcount + ">g4=" + qhgzdt.Compute("SUM(SCORE)", "") + "</th><th colspan=" + zxldcount + ">g5=" + zxlddt.Compute("SUM(SCORE)", "") + "</th></tr> ");
                sb.AppendLine(" <tr><th>评分</th><th colspan=3 ></th><th colspan=3 ></th><th colspan=3 ></th><th colspan=" + qhgzcount + " ></th><th colspan=" + zxldcount + " ></th><th rowspan=2>80≤g5＜95合格</th><th rowspan=2>1%-3%</th></tr>   ");
                // Only the first row's R_WEIGHT is shown and used for each group.
                sb.AppendLine("<tr><th >权重</th><th colspan=3 >m1=30%</th><th colspan=3 >m2=20%</th><th colspan=3 >m3=20%</th><th colspan=" + qhgzcount + " >m4=" + qhgzdt.Rows[0]["R_WEIGHT"].ToString() + "%</th><th colspan=" + zxldcount + " >m5=" + zxlddt.Rows[0]["R_WEIGHT"].ToString() + "%</th></tr> ");
                // Total score = 35 + planning score sum × first planning R_WEIGHT / 100 +
                // execution score sum × first execution R_WEIGHT / 100. For example, planning sum
                // 40 with weight 20 adds 8, and execution sum 60 with weight 30 adds 18, giving
                // 61.
                decimal sum = Convert.ToDecimal(35) + Convert.ToDecimal(qhgzdt.Compute("SUM(SCORE)", "")) * Convert.ToDecimal(qhgzdt.Rows[0]["R_WEIGHT"]) / 100 + Convert.ToDecimal(zxlddt.Compute("SUM(SCORE)", "")) * Convert.ToDecimal(zxlddt.Rows[0]["R_WEIGHT"]) / 100;
                // The formula cell spans the nine fixed score columns plus both dynamic groups, so
                // with 2 planning and 3 execution rows it spans 14 columns.
                sb.AppendLine("<tr><th rowspan=2 >总得分</th><th colspan=" + (zxldcount + qhgzcount + 9) + " >计算公式：总得分=" + sum + "</th><th rowspan=2>95≤g5≤100超预期</th><th rowspan=2>不扣款</th></tr>  ");
                sb.AppendLine("<tr><th colspan=" + (zxldcount + qhgzcount + 9) + " ></th></tr>  </table>");
            }
            #region 客流销售指标复盘
            // Type 2 needs both YEAR and SEASON and lists one row per record from ShowJDTZ,
            // followed by a total row.
            if (type == "2")
            {
                string year = WebRequest.GetRequestParam("YEAR");
                string season = WebRequest.GetRequestParam("SEASON");
                if (year == "" || season == "")
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "必须录入年份和季度" };
                }
                EchartManager manager = (EchartManager)GetManager(typeof(NORLATEC.Manager.EchartManager));
                DataTable dt = manager.ShowJDTZ(year, season);
                int count = dt.Rows.Count;
                if (count < 1)
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "没有要查询的数据" };
                }
                sb.AppendLine("<table class=\"datagrid\" cellpadding=1 cellspacing=1 border=1 style=\"background:rgb(241,244,247);width: 1110px;\"><tr><th>推广阶段</th><th>起止时间</th><th>推广主题或重点</th><th>推广目的</th><th>类别</th><th>细项</th><th>名称</th><th>规格/频次</th><th>发布时间</th><th>季初预算</th><th>季中调整预算</th><th>调整后预算</th><th>合同或执行金额</th><th>差异</th><th>费用调整及差异原因说明(详细)</th></tr>");
                // The first two leading cells span count + 2 rows and the next two span count + 1,
                // so they cover the data rows plus the total row as the table is laid out.
                sb.AppendLine(" <tr><th rowspan=" + (count + 2) + ">第" + season + "季度</th><th rowspan=" + (count + 2) + "></th><th rowspan=" + (count + 1) + "></th><th rowspan=" + (count + 1) + "></th></tr>");
                decimal cje = 0;
                decimal mje = 0;
                decimal zje = 0;
                // Each row also adds its CJE, MJE and ZJE values to the running totals.
                // Convert.ToDecimal throws on DBNull or non-numeric text, and nothing in this
                // method catches that.
                foreach (DataRow dr in dt.Rows)
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<th>" + HttpUtility.HtmlEncode(dr["NAME"].ToString()) + "</th>");
                    sb.AppendLine("<th></th>");
                    sb.AppendLine("<th></th>");
                    sb.AppendLine("<th></th>");
                    sb.AppendLine("<th>" + dr["SHRQ"].ToString() + "</th>");
                    sb.AppendLine("<th>" + dr["CJE"].ToString() + "</th>");
                    sb.AppendLine("<th>" + dr["MJE"].ToString() + "</th>");
                    sb.AppendLine("<th>" + dr["ZJE"].ToString() + "</th>");
                    sb.AppendLine("<th></th>");
                    sb.AppendLine("<th></th>");
                    sb.AppendLine("<th>" + HttpUtility.HtmlEncode(dr["REASON"].ToString()) + "</th>");
                    sb.AppendLine("</tr>");
                    cje = cje + Convert.ToDecimal(dr["CJE"]);
                    mje = mje + Convert.ToDecimal(dr["MJE"]);
                    zje = zje + Convert.ToDecimal(dr["ZJE"]);
                }
                // The total row spans the first seven columns and then shows the three sums, for
                // example CJE 10 + 5 gives 15.
                sb.AppendLine(" <tr><th colspan=7>合计</th><th>" + cje + "</th><th>" + mje + "</th><th>" + zje + "</th><th></th><th></th><th></th></tr>");
                sb.AppendLine("</table>");
            }
            #endregion
            #region 分析简报与费用执行
            // Type 3 needs a record number (JLBH). The project name and dates come from the first
            // ShowZJFX row, and every row becomes one expense line.
            if (type == "3")
            {
                string row = WebRequest.GetRequestParam("JLBH");
                if (row == "")
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "必须录入一个记录编号" };
                }
                EchartManager manager = (EchartManager)GetManager(typeof(NORLATEC.Manager.EchartManager));
                DataTable dt = manager.ShowZJFX(row);
                int count = dt.Rows.Count;
                if (count < 1)
                {
                    return new ResultClass() { SuccFlag = 1, ErrorMsg = "没有要查询的数据" };
                }
                sb.AppendLine("<table  cellpadding=1 cellspacing=1 border=1 style=\"background:rgb(241,244,247);width: 1110px;\" > ");
                sb.AppendLine("<tr><th>活动名称:</th><th colspan=7>" + HttpUtility.HtmlEncode(dt.Rows[0]["PROJECT"].ToString()) + "</th> </tr>");
                sb.AppendLine("<tr><th>活动日期:</th><th colspan=7>" + dt.Rows[0]["KSRQ"] + "至" + dt.Rows[0]["JSRQ"] + "</th> </tr>");
                sb.AppendLine("<tr><th rowspan=3>客流及销售指标</th><th></th><th >指标设定</th><th >实际数据</th><th >完成率</th><th >上年同期数据</th><th>同比增长</th></tr> ");
                // The indicator rows hold fixed text; they take no values from the query.
                sb.AppendLine("<tr><th>客流(万人次)</th><th >200</th><th >100</th><th >0.5</th><th >50</th><th>1</th></tr> ");
                sb.AppendLine("<tr><th>销售(万元)</th><th >1000</th><th >200</th><th >0.2</th><th >100</th><th>1</th></tr> ");
                sb.AppendLine("<tr><th colspan=5>费用执行</th><th colspan=2>分析简报</th></tr> ");
                sb.AppendLine("<tr><th>费用明细</th><th >费用预算（万元）</th><th >实际执行金额（万元）</th><th >上年实际执行金额（万元）</th><th >费效比</th><th>亮点</th><th>贡献及效果</th></tr> ");
                decimal je = 0;
                decimal usej = 0;
                decimal usej1 = 0;
                for (int i = 0; i < count; i++)
                {
                    sb.AppendLine("<tr>");//行开始
                    sb.AppendLine("<th>" + HttpUtility.HtmlEncode(dt.Rows[i]["NAME"].ToString()) + "</th>");
                    sb.AppendLine("<th>" + dt.Rows[i]["JE"].ToString() + "</th>");
                    sb.AppendLine("<th>" + dt.Rows[i]["USE_JE"].ToString() + "</th>");
                    sb.AppendLine("<th>" + dt.Rows[i]["USE_JE"].ToString() + "</th>");
                    // Only the first expense row adds the cell that spans count + 1 rows, covering
                    // every expense row and the total row after them. Adding it again would shift
                    // the columns of later rows.
                    if (i == 0)
                    {
                        sb.AppendLine("<th rowspan=" + (count + 1) + "></th>");
                    }
                    sb.AppendLine("<th></th><th></th></tr>  ");
                    // Sums feed the total row. As in type 2, a DBNull or non-numeric amount makes
                    // Convert.ToDecimal throw.
                    je = je + Convert.ToDecimal(dt.Rows[i]["JE"]);
                    usej = usej + Convert.ToDecimal(dt.Rows[i]["USE_JE"]);
                    usej1 = usej1 + Convert.ToDecimal(dt.Rows[i]["USE_JE"]);
                }
                sb.AppendLine("<tr><th>合计</th><th >" + je + "</th><th >" + usej + "</th><th >" + usej1 + "</th><th colspan=2 style=\"text-align:left;\">备注</th></tr>   ");
                sb.AppendLine("<tr><th rowspan=2>总结分析说明</th><th colspan=6 style=\"text-align:left;\">客流提升/下降原因（问题说明）:</th></tr>    <tr><th colspan=6 style=\"text-align:left;\">销售提升/下降原因（问题说明）:</th></tr>");
                sb.AppendLine("<tr><th rowspan=2>费效比合理范围</th><th colspan=6 style=\"text-align:left;\">培育期（开业三年内）<br>可租面积【 ≦ 5万㎡】：<br>1）优良：费效比<2%     2）合理：费效比2%-3%       3）异常：费效比>3%<br>可租面积【＞ 5万㎡】：<br>1）优良：费效比<1.8%   2）合理：费效比1.8%-2.8%   3）异常：费效比>2.8%</th></tr>    <tr><th colspan=6 style=\"text-align:left;\">成熟期（营收与支出持平，进入盈利阶段）<br>可租面积【 ≦ 5万㎡】：<br>1）优良：费效比<1.5%    2）合理：1.5%-2.5%     3）异常：费效比>2.5%<br>可租面积【＞5万㎡】：<br>1）优良：费效比<1.2%    2）合理：1.2%-2.2%     3）异常：费效比>2.2%</th></tr>    ");
            }
            #endregion
            // Only one of the three blocks can match, so sb holds that block's table or stays
            // empty.
            return new ResultClass() { SuccFlag = 0, BackObject = sb.ToString() };
        }
        #endregion
        #endregion
        #region "报表查询取数"

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns></returns>
        private object QueryData()
        {
            // Any exception from here to the end is logged and turned into SuccFlag -1 with a
            // generic template message, so callers never see the raw error.
            try
            {
                string page = WebRequest.GetRequestParam("page");
                string rows = WebRequest.GetRequestParam("rows");
                // The SQL arrives encrypted and URL-encoded; it is decoded and decrypted below
                // before any parameters are applied.
                string sql = WebRequest.GetRequestParam("sql");  //通过类SPELTAR_XXX中XXXXX获取查询SQL语句
                string sort = WebRequest.GetRequestParam("sort");
                string order = WebRequest.GetRequestParam("order");
                string jsonParams = WebRequest.GetRequestParam("params");
                string colFilterParams = WebRequest.GetRequestParam("col_filter_params");
                string groupsumcolumn = WebRequest.GetRequestParam("groupsumcolumn");

                // "page" is 1-based and becomes a 0-based page index, so page=3 with rows=20 gives
                // startIndex 2 and count 20. If either is missing, the defaults are page index 0
                // and 20 rows, and non-numeric text makes Convert.ToInt32 throw into the catch.
                int startIndex = string.IsNullOrEmpty(page) ? 0 : Convert.ToInt32(page) - 1;
                int count = string.IsNullOrEmpty(rows) ? 20 : Convert.ToInt32(rows);
                if (!string.IsNullOrEmpty(groupsumcolumn))//(对range进行分页)
                {
                    // When a group-sum column is requested, both values become -1 and are passed
                    // to GetData instead of a page window.
                    startIndex = -1;
                    count = -1;
                }
                if (string.IsNullOrEmpty(sql))
                {
                    // A missing SQL string returns an empty DataTable rather than the
                    // total/rows/sumrows shape.
                    Log.Info("ReportModel.Report_h-QueryData无法获取sql");
                    return new DataTable();
                }
                // Decoding must run in this order before Security.Decrypt_DC: UrlDecode turns '+'
                // into a space and '%2b' into '+', and the last replace turns any '%2b' still left
                // after decoding into '+'.
                sql = sql.Replace("%20", "+");
                sql = System.Web.HttpUtility.UrlDecode(sql);  //解码URL
                sql = sql.Replace("%2b", "+");  //有%符号bug
                sql = Security.Decrypt_DC(sql, null);

                // Both JSON strings are URL-decoded here but are only parsed later, by AnalyseSQL
                // and by Json.NET.
                jsonParams = System.Web.HttpUtility.UrlDecode(jsonParams);   //解码URL
                colFilterParams = System.Web.HttpUtility.UrlDecode(colFilterParams);
                ControlerBLL conBLL = new ControlerBLL();
                // Request parameters are merged into the SQL first, and AnalyseSQLQx is then
                // applied to that result, so it sees the SQL with parameters already filled in.
                sql = conBLL.AnalyseSQL(sql, jsonParams);
                sql = AnalyseSQLQx(sql);
                if (!string.IsNullOrEmpty(colFilterParams))
                {
                    // Wrapping the query as a subquery lets each filter clause refer to the output
                    // column names. "where 1=1" lets every clause be added with a leading " and ".
                    sql = "select * from (" + sql + ") where 1=1";
                    List<ColumnFilterParam> list = new List<ColumnFilterParam>();
                    // A null or empty list leaves the wrapped query with only "where 1=1", which
                    // returns the same rows.
                    list = JsonConvert.DeserializeObject<List<ColumnFilterParam>>(colFilterParams);
                    if (list != null && list.Count > 0)
                        foreach (ColumnFilterParam p in list)
                        {
                            sql = sql + " and " + conBLL.MakeSQLParamValue(p);
                        }

                }


                // Sorting is added only when both "sort" and "order" are present. They are comma
                // lists matched by position, for example sort "A.NAME,B" and order "asc,DESC" give
                // " order  by A.NAME asc,B DESC".
                if (!string.IsNullOrEmpty(sort) && !string.IsNullOrEmpty(order))
                {
                    string[] sortList = sort.Split(',');
                    string[] orderList = order.Split(',');
                    string sqlOrder = "";
                    if (sortList.Length > 0 && IsSafeSort(sortList, orderList))
                    {
                        sqlOrder = " order  by ";
                        for (int i = 0; i < sortList.Length; i++)
                        {
                            sqlOrder = sqlOrder + sortList[i] + " " + orderList[i] + ",";
                        }
                        // Drops the trailing comma left by the loop.
                        sqlOrder = sqlOrder.Substring(0, sqlOrder.Length - 1);
                    }
                    if (string.IsNullOrEmpty(sqlOrder))
                    {
                        sqlOrder = ") ";
                    }
                    sql = sql + sqlOrder;
                }


                // "table" names another request field, and that field's raw value is passed to
                // GetData together with the name.
                string table = HttpContext.Current.Request["table"];
                object o = HttpContext.Current.Request[table];
                // The total count runs on the final SQL, so it reflects filters and permissions
                // but not paging.
                string totalCount = conBLL.GetDataCount(sql);

                DataTable tcTable = null;
                // Only one page (or everything when both window values are -1) comes back in
                // dtPage. tcTable is passed by reference for GetData to fill and is not used
                // afterwards in this method.
                DataTable dtPage = conBLL.GetData(table, o, sql, startIndex, count, false, ref tcTable);//用于报表格式化数据

                //根据首列和合计字段，生成合计行
                string firstColumn = WebRequest.GetRequestParam("firstColumn");
                string sumallcolumn = WebRequest.GetRequestParam("sumallcolumn");
                string sumpagecolumn = WebRequest.GetRequestParam("sumpagecolumn");

                string[] sumpagecolumnArray = null;
                string[] sumallcolumnArray = null;

                DataTable dtSumColumn = new DataTable();
                // Sum columns are upper-cased to match firstColumn, which labels the sum rows and
                // is removed from both sum lists. For example, with firstColumn "NAME",
                // "name,amt,qty" becomes "AMT,QTY".
                firstColumn = firstColumn.ToUpper();
                dtSumColumn.Columns.Add(firstColumn);

                if (!string.IsNullOrEmpty(sumpagecolumn))
                {
                    sumpagecolumn = sumpagecolumn.ToUpper().Replace(firstColumn + ",", "").Replace("," + firstColumn, "").Replace(firstColumn, "");
                    if (!string.IsNullOrEmpty(sumpagecolumn))
                    {
                        // Empty entries are removed, so leftover commas such as ",AMT" do not
                        // create a blank column.
                        sumpagecolumnArray = sumpagecolumn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < sumpagecolumnArray.Length; i++)
                        {
                            dtSumColumn.Columns.Add(sumpagecolumnArray[i]);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sumallcolumn))
                {
                    sumallcolumn = sumallcolumn.ToUpper().Replace(firstColumn + ",", "").Replace("," + firstColumn, "").Replace(firstColumn, "");
                    if (!string.IsNullOrEmpty(sumallcolumn))
                    {
                        sumallcolumnArray = sumallcolumn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < sumallcolumnArray.Length; i++)
                        {

                            //上面已经添加过的列名不再添加

                            if (sumpagecolumnArray != null && sumpagecolumnArray.Where(c => c.Equals(sumallcolumnArray[i])).Count() > 0)
                            {
                                continue;
                            }

                            dtSumColumn.Columns.Add(sumallcolumnArray[i]);

                        }
                    }
                }

                //1、计算本页合计
                if (sumpagecolumnArray != null && sumpagecolumnArray.Length > 0)
                {
                    DataRow drSumPage = dtSumColumn.NewRow();
                    drSumPage[firstColumn] = "本页合计：";
                    foreach (string pcolumn in sumpagecolumnArray)
                    {
                        // Page sums are computed in memory from the rows of this page. Empty cells
                        // count as 0, so "1.5", "" and "2" give 3.5, and non-numeric text makes
                        // decimal.Parse throw into the catch. With no page rows, every sum is "0".
                        drSumPage[pcolumn] = dtPage != null && dtPage.Rows.Count > 0 ? dtPage.AsEnumerable().Sum(dr => (string.IsNullOrEmpty(dr[pcolumn].ToString()) ? 0 : decimal.Parse(dr[pcolumn].ToString()))).ToString() : "0";
                    }

                    dtSumColumn.Rows.Add(drSumPage);
                }

                //2、计算全部合记
                if (sumallcolumnArray != null && sumallcolumnArray.Length > 0)
                {
                    // Totals over all rows come from the database through GetSums on the full SQL,
                    // not from dtPage. A null or empty result makes every total "0".
                    DataRow drSumAll = dtSumColumn.NewRow();
                    drSumAll[firstColumn] = "总合计：";
                    DataTable dtSum = conBLL.GetSums(sql, sumallcolumnArray);
                    foreach (string acolum in sumallcolumnArray)
                        drSumAll[acolum] = dtSum == null || dtSum.Rows.Count == 0 ? "0" : dtSum.Rows[0][acolum].ToString();

                    dtSumColumn.Rows.Add(drSumAll);

                }

                // total is the unpaged count, rows is the current page, and sumrows holds at most
                // two rows: page sums first, then total sums.
                var result = new { total = totalCount, rows = dtPage, sumrows = dtSumColumn };
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("ReportModel.Report_h-QueryData", ex);
                return new ResultClass() { SuccFlag = -1, ErrorMsg = "模板解析错误,请检查定义" };
            }
        }

        /// <summary>
        /// 校验排序字段和排序方向
        /// </summary>
        private static bool IsSafeSort(string[] sortList, string[] orderList)
        {
            // Each sort field needs a direction at the same position. Extra directions are allowed
            // but ignored.
            if (orderList.Length < sortList.Length)
            {
                return false;
            }
            // A field may contain only letters, digits, underscores and dots, with surrounding
            // spaces. A direction must be asc or desc in any case. One bad entry rejects the whole
            // list.
            Regex columnReg = new Regex(@"^\s*[\w\.]+\s*$");
            Regex directionReg = new Regex(@"^\s*(asc|desc)\s*$", RegexOptions.IgnoreCase);
            for (int i = 0; i < sortList.Length; i++)
            {
                if (!columnReg.IsMatch(sortList[i]) || !directionReg.IsMatch(orderList[i]))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 表格列和顺序修改保存
        /// <summary>
        /// 保存更改后的列和顺序
        /// </summary>
        /// <returns></returns>
        private object SaveUserSetting()
        {
            // The result starts at -1, so a failed save returns -1 without a message, while a
            // missing menuid returns -1 with "参数空".
            ResultClass backResult = new ResultClass();
            backResult.SuccFlag = -1;
            string menuid = WebRequest.GetRequestParam("menuid");
            string column = WebRequest.GetRequestParam("column");
            // The column layout is HTML-decoded before it is stored.
            column = HttpUtility.HtmlDecode(column);

            if (string.IsNullOrEmpty(menuid))
            {
                backResult.SuccFlag = -1;
                backResult.ErrorMsg = "参数空";
            }
            else
            {
                // The setting is stored per session and per company code, using the same two keys
                // that the read-back call below uses.
                bool result = LoginAuthorise.SaveUserSetting(CurrentSessionID, menuid, column, BrireTo.Order.ConfigUtils.GetCompanyCode());

                if (result)
                {
                    backResult.SuccFlag = 0;
                    // On success the full current settings are returned, not only the saved menu's
                    // entry.
                    backResult.BackObject = LoginAuthorise.GetUserSetting(CurrentSessionID, BrireTo.Order.ConfigUtils.GetCompanyCode());//返回最新的用户设置
                }

            }

            return backResult;
        }
        #endregion
    }
}
