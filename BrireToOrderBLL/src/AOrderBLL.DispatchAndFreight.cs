/*
 * Handles AOrderBLL's order cancel and review, order center, Meituan refunds, courier picking and
 * shipping, and freight import sheets. Most methods hand their arguments straight to baseDAL
 * (orders) or baseDal (queries). The refund methods first call the channel's URL and only then
 * write a status row through OrderHandle. Shipping writes step 3 after the procedure succeeds. The
 * freight import save, check and delete build a new OrderYFDRDAL on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.EntifyModel.Auto;
using BrireTo.Order.Model;
using Newtonsoft.Json.Linq;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// AOrderBLL calls of the pages and of other business classes: most hand on to the order data layer
    /// (baseDAL: OrderDAL, baseDal: OrderQueryDAL); the freight import batches go through OrderYFDRDAL.
    /// </summary>
    public partial class AOrderBLL
    {
        #region 订单取消/审核
        /// <summary>取消订单</summary>
        public bool cancledhd(string jlbh, string czr, string czrmc, bool isht, ref string msg)
        {
            // Any positive count from setdhdcancel is a success. A count of zero or less fills msg
            // with the order number.
            if (baseDAL.setdhdcancel(jlbh, czr, czrmc, isht) > 0) return true;
            msg = "订单" + jlbh + "取消失败";
            return false;
        }

        /// <summary>待审核订单</summary>
        public DataTable B2CDHD_DSH()
        {
            return baseDAL.B2CDHD_DSH();
        }

        /// <summary>
        /// The grid needs both the count and the page, so pass the same info and operator to both
        /// methods so the total describes the same rows.
        /// </summary>
        public int GetOrderCheckCount(OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            return baseDAL.GetOrderCheckCount(info, CurrentUsr);
        }

        public DataTable GetOrderCheckList(int pageSize, int pageIndex, OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            return baseDAL.GetOrderCheckList(pageSize, pageIndex, info, CurrentUsr);
        }
        #endregion

        #region 订单中心
        public DataTable Get_DDdetail(string jlbh)
        {
            return baseDAL.Get_DDdetail(jlbh);
        }

        public bool SaveOrderItem(DataTable dt, out string msg)
        {
            // Clearing msg first means the out parameter always has a value, even when the DAL
            // leaves it untouched.
            msg = "";
            return baseDAL.SaveOrderItem(dt, ref msg);
        }

        public DataTable getPrintmb(string tplname)
        {
            return baseDAL.getPrintmb(tplname);
        }

        public List<B2C_DHDInfo> GetDHDList(B2C_DHDInfo info)
        {
            return baseDAL.GetObjectList(info);
        }

        /// <summary>订单的取货验证码</summary>
        public string GetOrderYZM(string jlbh)
        {
            return baseDAL.Get_CSPHHZD_YZM(jlbh);
        }
        #endregion

        #region 美团退款
        /// <summary>同意退款: 以平台订单号 code 调用渠道接口 url, 成功后订单终止</summary>
        public bool AGREE(string code, string url, string jlbh)
        {
            return MTRefundOperate(code, url, jlbh, "5", "5", "同意退款");
        }

        /// <summary>驳回退款: 以平台订单号 code 调用渠道接口 url, 记录驳回, 订单状态不变</summary>
        public bool REJECT(string code, string url, string jlbh)
        {
            // A null status makes zt.STATUS fall back to the step "10", and OrderHandle receives
            // null as its status argument.
            return MTRefundOperate(code, url, jlbh, "10", null, "驳回退款");
        }

        private bool MTRefundOperate(string code, string url, string jlbh, string step, string status, string bz)
        {
            string msg = "";
            try
            {
                using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // Example: for ".../refund" and code "123" the URL becomes
                    // ".../refund?order_id=123". For a URL that already has "?app=1" it becomes
                    // "...?app=1&order_id=123". The code is escaped, and a null code becomes
                    // empty.
                    string ret = wc.DownloadString(url + (url.Contains("?") ? "&" : "?") + "order_id=" + Uri.EscapeDataString(code ?? ""));
                    // A reply whose "data" is missing or not "ok" is logged raw and returns false.
                    // A reply that is not JSON makes Parse throw, which the catch below logs.
                    if ((string)JObject.Parse(ret)["data"] != "ok")
                    {
                        _log.Error("美团" + bz + "失败", jlbh, ret);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("美团" + bz + "失败", jlbh, ex);
                return false;
            }
            // The status row is written only after the channel accepted. The operator is recorded
            // as "-1" with the platform's name.
            var zt = new B2C_DHDZTInfo { JLBH = jlbh, STEP = step, FLAG = "1", STATUS = status ?? step, CZR = "-1", CZRMC = "美团", BZ = bz };
            // The result is OrderHandle's, so false here can follow a channel call that already
            // succeeded.
            return baseDAL.OrderHandle(zt, ref msg, status);
        }
        #endregion

        #region 快递配货发货
        public int GetOrderKDPHCount(OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            return baseDAL.GetOrderKDPHCount(info, CurrentUsr);
        }

        public DataTable GetOrderKDPHList(OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            // info.ROWS and info.PAGE become the page size and page index.
            return baseDAL.GetOrderKDPHList(info.ROWS, info.PAGE, info, CurrentUsr);
        }

        public int getOrderKdChangeCount(OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            return baseDAL.getOrderKdChangeCount(info, CurrentUsr);
        }

        public DataTable getOrderKdChangeList(OrderSrchInfo info, XTCZYInfo CurrentUsr)
        {
            return baseDAL.getOrderKdChangeList(info.ROWS, info.PAGE, info, CurrentUsr);
        }

        public DataTable getkdcompany()
        {
            return baseDAL.getkdcompany();
        }

        public int Save_kdchange(string psdjh, string psgssj, string kdjlbh)
        {
            return baseDAL.Save_kdchange(psdjh, psgssj, kdjlbh);
        }

        public DataTable kdph_Getdhdsh(B2C_DHDInfo info)
        {
            return baseDAL.kdph_Getdhdsh(info);
        }

        public DataTable kdph_Getdhditem(B2C_DHDInfo info)
        {
            return baseDAL.kdph_Getdhditem(info);
        }

        public bool UpdateB2C_DHDITEM(B2C_DHDITEMInfo info)
        {
            return baseDAL.UpdateB2C_DHDITEM(info);
        }

        public bool Save_jhr(string kdjlbh, string jhr, string jhrmc)
        {
            return baseDAL.Save_jhr(kdjlbh, jhr, jhrmc);
        }

        /// <summary>
        /// The parameter order (psgssj, psdjh) is the reverse of Save_kdchange's, so check the
        /// order at each call.
        /// </summary>
        public int Save_Kdd_Dhd(string psgssj, string psdjh, string kdjlbh)
        {
            return baseDAL.Save_Kdd_Dhd(psgssj, psdjh, kdjlbh);
        }

        public int Save_Kdd_Express(string psgssj, string psdjh, string psjesj, string ddzl, string kdjlbh, string pch)
        {
            return baseDAL.Save_Kdd_Express(psgssj, psdjh, psjesj, ddzl, kdjlbh, pch);
        }

        public bool SaveB2cexpressFhr(string kdjlbh, string psr, string psrdh)
        {
            return baseDAL.SaveB2cexpressFhr(kdjlbh, psr, psrdh);
        }

        public int Set_KddPeiHuo_EXPRESS(string jlbh, int iZxrId, string sZxrMc)
        {
            return baseDAL.Set_KddPeiHuo_EXPRESS(jlbh, iZxrId, sZxrMc);
        }

        public string isOrderCanFaHuo(string kdjlbh)
        {
            return baseDAL.isOrderCanFaHuo(kdjlbh);
        }

        /// <summary>订单配货</summary>
        public Proc_B2CPROCDHDPHInfo Proc_Dhdph(Proc_B2CPROCDHDPHInfo phinfo, ref string msg)
        {
            return baseDAL.Proc_Dhdph(phinfo, ref msg);
        }

        /// <summary>订单发货, 发货人记入订单状态表(步骤3)</summary>
        public Proc_B2CPROCDHDFHInfo Proc_Dhdfh(Proc_B2CPROCDHDFHInfo fhinfo, string czr, string czrmc, ref string msg)
        {
            var ret = baseDAL.Proc_Dhdfh(fhinfo, ref msg);
            // The procedure may return its error as the text "null", which counts as no error
            // here. OrderHandle's result is not checked, ret is returned either way, and msg may
            // hold OrderHandle's message.
            if (ret != null && (string.IsNullOrEmpty(ret.V_ERRORMSG) || ret.V_ERRORMSG == "null"))
            {
                // The order number is taken from the input fhinfo, not from ret.
                baseDAL.OrderHandle(new B2C_DHDZTInfo { JLBH = fhinfo.V_JLBH, STEP = "3", FLAG = "1", STATUS = "3", CZR = czr, CZRMC = czrmc }, ref msg, null);
            }
            return ret;
        }
        #endregion

        #region 运费导入单
        public DataTable GetYFDRD(string jlbh)
        {
            // baseDal, with a lower-case l, is the query layer, distinct from baseDAL.
            return baseDal.GetYFDRD(jlbh);
        }

        public DataTable GetYFDRDITEM(string jlbh)
        {
            return baseDal.GetYFDRDITEM(jlbh);
        }

        public string IsExistYFDRDITEM(string psdjh)
        {
            return baseDal.IsExistYFDRDITEM(psdjh);
        }

        public string IsExistYFDRDChecked(string jlbh)
        {
            return baseDal.IsExistYFDRDChecked(jlbh);
        }

        /// <summary>保存运费导入单, 新单的编号经 jlbh 返回</summary>
        public bool SaveYFDRD(B2C_DHDYFDRDInfo head, B2C_DHDYFDRDITEMInfo[] items, XTCZYInfo CurrentUsr, ref string jlbh)
        {
            string msg = "";
            // The DAL's message stays local, so callers see only the bool. The ref jlbh carries
            // the new number back.
            return new OrderYFDRDAL().SaveYFDRD(head, items, ref jlbh, ref msg);
        }

        /// <summary>审核运费导入单</summary>
        public bool CheckYFDRD(string jlbh, XTCZYInfo CurrentUsr, ref string msg)
        {
            // CurrentUsr must not be null, because its PERSON_ID and PERSON_NAME are recorded as
            // the checker.
            return new OrderYFDRDAL().CheckYFDRD(jlbh, CurrentUsr.PERSON_ID, CurrentUsr.PERSON_NAME, ref msg);
        }

        public void DeleteYFDRD(string jlbh)
        {
            new OrderYFDRDAL().DeleteYFDRD(jlbh);
        }
        #endregion
    }
}
