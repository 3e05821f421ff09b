/*
 * Handles requests for the express-bill change page. Page_Load stores op in opType, and
 * ReturnInfoStr dispatches to a search (ddcx), a batch save (save) or a company list
 * (getkdcompany); anything else gets a Requesterror. The search turns a JSON filter into a count
 * and a row table from AOrderBLL. The save writes each posted row through Save_kdchange and stops
 * at the first failed row.
 */
using System;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using BrireTo.Order.Model;
using BaseUtilsNew;
using BrireTo.Order.BLL;
/// <summary>
/// OrderKdChange_h 的摘要说明
/// </summary>
namespace BrireTo.Order.Page_Base.OrderKdChange
{
    public class OrderKdChange_h : BasePage_h
    {
        private string opType = "";
        private const int _pageSize = 10;
        private const int _pageIndex = 0;

        public override object Page_Load(HttpContext context)
        {
            opType = context.Request.Params["op"] == null ? "" : context.Request.Params["op"].ToString();
            return ReturnInfoStr(opType);
        }

        private object ReturnInfoStr(string op)
        {
            if (opType == "ddcx")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                string num = HttpContext.Current.Request.Params["num"] == null ? "" : HttpContext.Current.Request.Params["num"].ToString();
                return DDCX(param, num);
            }
            else if (opType == "save")
            {
                string param = HttpContext.Current.Request.Params["param"] == null ? "" : HttpContext.Current.Request.Params["param"].ToString();
                return Order_Save(param);
            }
            
            else if (opType == "getkdcompany")
            {
                return getkdcompany();
            }
            else
                return new ResultClass() { SuccFlag = ResultType.Requesterror, ErrorMsg = "无效type" };
        }

        /// <summary>
        /// Searches with a JSON OrderSrchInfo filter and returns both the total count and the rows,
        /// each from its own BLL call on the same filter. Any exception is caught and returned as
        /// SuccFlag -1 with its message.
        /// </summary>
        public ResultClass DDCX(string param, string num)
        {
            try
            {
                OrderSrchInfo _OrderSrchInfo = JsonConvert.DeserializeObject(param, typeof(OrderSrchInfo)) as OrderSrchInfo;
                if (!string.IsNullOrEmpty(_OrderSrchInfo.PCH))
                {
                    _OrderSrchInfo.PCH = _OrderSrchInfo.PCH.Replace("-", "");
                    // When a batch number is given, dashes are removed and num is appended
                    // left-padded with zeros to five characters. For example, PCH "A-12" with num
                    // "7" becomes "A1200007". A num longer than five characters is appended
                    // unchanged, and an empty num adds "00000".
                    string PSDJH = num.PadLeft(5, '0');
                    _OrderSrchInfo.PCH = _OrderSrchInfo.PCH + PSDJH;
                }
                AOrderBLL bll = new AOrderBLL();
                int count = bll.getOrderKdChangeCount(_OrderSrchInfo, CurrentUsr == null ? null : CurrentUsr);
                System.Data.DataTable dt = bll.getOrderKdChangeList(_OrderSrchInfo, CurrentUsr == null ? null : CurrentUsr);

                return new ResultClass() { BackObject = new { count = count, dt = dt }, SuccFlag = 0 };
            }
            catch (Exception ex)
            {
                return new ResultClass() { ErrorMsg = ex.Message, SuccFlag = -1 };
            }
           
        }

        /// <summary>
        /// Expects a JSON array of rows with KDJLBH, PSDJH and PSGSSJ columns and saves them in
        /// order. The first row whose Save_kdchange result is 0 or less ends the loop with an error
        /// naming its KDJLBH; every row before it has already been passed to Save_kdchange. Unlike
        /// DDCX, exceptions from parsing or a missing column are not caught here.
        /// </summary>
        public ResultClass Order_Save(string param)
        {
            DataTable _DataTable = JsonConvert.DeserializeObject(param, typeof(DataTable)) as DataTable;
            string err = "";
            string jslbh = "";
            string psdjh = "";
            string psgs = "";
            AOrderBLL aOrderBLL = new AOrderBLL();
            for (int i = 0; i < _DataTable.Rows.Count; i++)
            {
                jslbh = _DataTable.Rows[i]["KDJLBH"].ToString();
                psdjh = _DataTable.Rows[i]["PSDJH"].ToString();
                psgs = _DataTable.Rows[i]["PSGSSJ"].ToString();
                if (aOrderBLL.Save_kdchange(psdjh, psgs, jslbh) <= 0)
                {
                    return new ResultClass() { SuccFlag = -1, ErrorMsg = "快递单" + jslbh + "保存失败" };
                }
            }
           
                return new ResultClass() { SuccFlag = 0 };
            
        }

        /// <summary>
        /// Returns an anonymous object with the company table under dt, not a ResultClass like the
        /// other actions.
        /// </summary>
        public object getkdcompany()
        {
            AOrderBLL bll = new AOrderBLL();
            DataTable dt = bll.getkdcompany();
            return new { dt = dt };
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
