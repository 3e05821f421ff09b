/*
 * Serves order back-office work: it builds a full order view from several data-access queries,
 * passes simple calls through to the data layer, and runs the steps of the return and refund flow.
 * CheckthOrder, CancelthOrder, SurethOrder and TkSurethOrder each reload the order by record
 * number through a fresh AOrderBLL. Each then rejects DDLX "6" or the wrong STATUS and hands off
 * to a Set_* step that reports through the ref message. ZZthOrder instead checks the status of the
 * order that DHDBH points to. Set_DHD_QRSH confirms receipt, turns a payment table into an
 * ID-to-amount map for the data layer, then clears the order's lock fields. YHTkqr sends refunds
 * either to an external channel call or, in the key "57" branch, to the payment gateway, and
 * records the gateway's answer as a negative transaction row.
 */
using System;
using System.Data;
using System.Collections.Generic;


using BrireTo.Order.Model;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using System.Collections;
using CrmLib;
using BrireTo.XLlib;
using Newtonsoft.Json;
using BrireTo.SysParam;
using Newtonsoft.Json.Linq;
using AbroadBuyLib;

using System.Web;
using System.Drawing.Imaging;
using PaymentLib;
using PaymentLib.Wx;

namespace BrireTo.Order.BLL
{
    public partial class AOrderBLL : BaseBLL
    {
        #region 订单处理

        /// <summary>
        /// Builds the detail view of one order from several queries keyed by jlbh: header row,
        /// sibling orders, payments, coupons, items, print data and invoice. Every header field
        /// comes from Get_dhd's first row, so the order must exist; Rows[0] is read with no count
        /// check. Values are copied as strings through ToString, so DBNull columns become "".
        /// </summary>
        public OrderItemInfo GetOrderItem(string jlbh)
        {
            OrderItemInfo orderitem = new OrderItemInfo();
            orderitem.baseinfo = new BaseInfo();

            DataTable dt = baseDAL.Get_dhd(jlbh);
            orderitem.baseinfo.jlbh = jlbh;
            orderitem.baseinfo.dhrmc = dt.Rows[0]["DHRMC"].ToString();
            orderitem.baseinfo.dhrq = dt.Rows[0]["DHRQ"].ToString();
            orderitem.baseinfo.dhsl = dt.Rows[0]["DHSL"].ToString();
            orderitem.baseinfo.je = dt.Rows[0]["TOTAL_JE"].ToString();
            orderitem.baseinfo.total_je = dt.Rows[0]["XSZJE"].ToString();
            orderitem.baseinfo.fkqk = dt.Rows[0]["FKQK"].ToString();
            orderitem.baseinfo.fkrq = dt.Rows[0]["FKRQ"].ToString();
            orderitem.baseinfo.fkfs = dt.Rows[0]["FKFS"].ToString();
            orderitem.baseinfo.status = dt.Rows[0]["STATUS1"].ToString();
            orderitem.baseinfo.statusname = dt.Rows[0]["STATUS"].ToString();
            orderitem.baseinfo.scbz = dt.Rows[0]["SCBZ"].ToString();
            orderitem.baseinfo.gkbz = dt.Rows[0]["BZ"].ToString();
            orderitem.baseinfo.zzyy = dt.Rows[0]["MS"].ToString();
            orderitem.baseinfo.yjlbh = dt.Rows[0]["DHDBH"].ToString();
            orderitem.baseinfo.sd = dt.Rows[0]["SD"].ToString();
            orderitem.baseinfo.sdr = dt.Rows[0]["SDR"].ToString();
            orderitem.baseinfo.sdrq = dt.Rows[0]["SDRQ"].ToString();
            orderitem.baseinfo.psje = dt.Rows[0]["PSJE"].ToString();
            orderitem.baseinfo.mealfee = dt.Rows[0]["MEALFEE"].ToString();
            orderitem.baseinfo.ddzl = dt.Rows[0]["DDZL"].ToString();
            orderitem.baseinfo.terminal = dt.Rows[0]["TERMINAL"].ToString();

            // A non-empty DHDBH means this order points to a parent. The parent's group is then
            // listed, leaving out this order itself.
            if (dt.Rows[0]["DHDBH"].ToString() != "")//查是否有父单
            {
                DataTable dtfd = baseDAL.GetDHD_FdInfo(jlbh);
                string fd = "";
                // Joins the other record numbers with commas. Example: rows JLBH = "A" (this
                // order), "B", "C" give "B,C". If the only row is this order, fd stays "" and the
                // "未拆单" marker is used instead.
                foreach (DataRow var in dtfd.Rows)
                {
                    if (var["JLBH"].ToString() != jlbh)
                    {
                        if (fd == "")
                            fd = var["JLBH"].ToString();
                        else
                            fd += "," + var["JLBH"].ToString();
                    }
                }
                if (fd == "")
                    orderitem.baseinfo.otherjlbh = "未拆单";
                else
                    orderitem.baseinfo.otherjlbh = fd;
            }
            else
            {
                orderitem.baseinfo.otherjlbh = "未拆单";
            }

            orderitem.consigneeinfo = new ConsigneeInfo();
            orderitem.consigneeinfo.consigneeName = dt.Rows[0]["SHRMC"].ToString();
            orderitem.consigneeinfo.consigneeAddress = dt.Rows[0]["SHRADDRESS"].ToString();
            orderitem.consigneeinfo.consigneePost = dt.Rows[0]["SHRPOST"].ToString();
            orderitem.consigneeinfo.consigneeMPhone = dt.Rows[0]["SHRMPHONE"].ToString();
            orderitem.consigneeinfo.consigneePhone = dt.Rows[0]["SHRPHONE"].ToString();

            orderitem.carryinfo = new CarryInfo();
            orderitem.carryinfo.psqydm = dt.Rows[0]["PSQYDM"].ToString();
            orderitem.carryinfo.psqymc = dt.Rows[0]["PSQYMC"].ToString();
            orderitem.carryinfo.psfs = dt.Rows[0]["PSFSDM"].ToString();
            orderitem.carryinfo.psfsname = dt.Rows[0]["PSFS"].ToString();
            orderitem.carryinfo.ztdd = dt.Rows[0]["ZTDD"].ToString();
            orderitem.carryinfo.psgs = dt.Rows[0]["PSGS"].ToString();
            orderitem.carryinfo.psgssj = dt.Rows[0]["PSGSSJ"].ToString();
            orderitem.carryinfo.ydh = dt.Rows[0]["PSDJH"].ToString();
            orderitem.carryinfo.psrmc = dt.Rows[0]["PSRMC"].ToString();
            orderitem.carryinfo.psrdh = dt.Rows[0]["PSRDH"].ToString();

            //付款信息
            orderitem.paymentinfo = new OrderPaymentInfo();
            DataTable dtfkfs = null;
            // The DDLY value chooses the payment source. For "10" and "8", GetDHDFkfs returns the
            // order's payment rows as they are. For any other value, the rows of Get_FKFS are
            // extended with FKJE and FKQK columns, filled one row at a time below.
            string ddly = dt.Rows[0]["DDLY"].ToString();
            if (ddly == "10" || ddly == "8")
                dtfkfs = baseDAL.GetDHDFkfs(jlbh, "");
            else
            {
                dtfkfs = baseDAL.Get_FKFS(jlbh);
                dtfkfs.Columns.Add("FKJE");
                dtfkfs.Columns.Add("FKQK");
                string fkje = "";
                // One Get_FKFSJE query runs per payment-method row, keyed by that row's ID. The
                // first cell of the result becomes FKJE, or "" if nothing came back. FKQK is
                // copied from the header, so every row carries the same payment status.
                foreach (DataRow var in dtfkfs.Rows)
                {
                    DataTable dttemp = baseDAL.Get_FKFSJE(jlbh, var["ID"].ToString());
                    fkje = dttemp.Rows.Count > 0 ? dttemp.Rows[0][0].ToString() : "";
                    var["FKJE"] = fkje;
                    var["FKQK"] = orderitem.baseinfo.fkqk;
                }
            }
            orderitem.paymentinfo.dt_fkfs = dtfkfs;
            // Points, coupon amount, voucher number and pjh are always blank in this view; only
            // the coupon total below is computed.
            orderitem.paymentinfo.jf = "";
            orderitem.paymentinfo.qje = "";
            orderitem.paymentinfo.zqno = "";
            //添加优惠券信息

            orderitem.paymentinfo.dt_yhq = baseDAL.Get_YHQ(jlbh);
            decimal total_fk = 0;
            // Sums the fkje column of the coupon rows. Each value must parse as a decimal: an
            // empty or non-numeric cell throws FormatException. With no coupon rows, yhqje is "0".
            foreach (DataRow var in orderitem.paymentinfo.dt_yhq.Rows)
            {
                total_fk += decimal.Parse(var["fkje"].ToString());
            }
            orderitem.paymentinfo.yhqje = total_fk.ToString();
            orderitem.paymentinfo.pjh = "";

            //订单商品信息
            int recordcount = 0;
            // The array is sized by the recordcount that Get_DHDITEM hands back through ref, not
            // by dt_spxx.Rows.Count. The loop indexes rows 0..recordcount-1, so the table must
            // hold at least that many rows.
            DataTable dt_spxx = baseDAL.Get_DHDITEM(-1, -1, jlbh, ref recordcount);
            orderitem.spxxinfo = new SpxxInfo[recordcount];
            for (int i = 0; i < recordcount; i++)
            {
                orderitem.spxxinfo[i] = new SpxxInfo();
                orderitem.spxxinfo[i].sp_id = dt_spxx.Rows[i]["XSMSP_ID"].ToString();
                orderitem.spxxinfo[i].spcode = dt_spxx.Rows[i]["XSMSPCODE"].ToString();
                orderitem.spxxinfo[i].spname = dt_spxx.Rows[i]["SPNAME"].ToString();
                orderitem.spxxinfo[i].spsl = dt_spxx.Rows[i]["SPSL"].ToString();
                orderitem.spxxinfo[i].lsdj = dt_spxx.Rows[i]["LSDJ"].ToString();
                orderitem.spxxinfo[i].zkje = dt_spxx.Rows[i]["ZKJE"].ToString();
                orderitem.spxxinfo[i].cjj = dt_spxx.Rows[i]["CJJ"].ToString();
                orderitem.spxxinfo[i].ktsl = dt_spxx.Rows[i]["KTSL"].ToString();
                orderitem.spxxinfo[i].ytsl = dt_spxx.Rows[i]["YTSL"].ToString();
                orderitem.spxxinfo[i].xsje = dt_spxx.Rows[i]["XSJE"].ToString();
                orderitem.spxxinfo[i].fkje = dt_spxx.Rows[i]["FKJE"].ToString();
                orderitem.spxxinfo[i].yhje = dt_spxx.Rows[i]["YHJE"].ToString();
                orderitem.spxxinfo[i].bz = dt_spxx.Rows[i]["BZ"].ToString();
            }
            //单据打印
            orderitem.dyxxinfo = baseDAL.GetPrint(jlbh);
            DataTable dtfp = baseDAL.Get_fpxx(jlbh);
            orderitem.fpxxinfo = new InvoiceInfo();
            // With no invoice row, the view defaults to no invoice and status "0". With a row,
            // fp_status "0" means No and any other value means Yes. FPLX "0" selects DZFP and any
            // other value ZYFP. FPTT fills both the unit name and the title.
            if (dtfp.Rows.Count > 0)
            {
                orderitem.fpxxinfo.invoiceFlag =
                     dtfp.Rows[0]["fp_status"].ToString() == "0" ? InvoiceFlag.No : InvoiceFlag.Yes;
                orderitem.fpxxinfo.invoice_dwmc =
                    dtfp.Rows[0]["FPTT"].ToString();
                orderitem.fpxxinfo.invoice_nsrsbh =
                    dtfp.Rows[0]["Z_NSRSBH"].ToString();
                orderitem.fpxxinfo.invoiceContent =
                    dtfp.Rows[0]["FPNR"].ToString();
                orderitem.fpxxinfo.invoiceTitle =
                    dtfp.Rows[0]["FPTT"].ToString();
                orderitem.fpxxinfo.invoiceType =
                    dtfp.Rows[0]["FPLX"].ToString() == "0" ? InvoiceType.DZFP : InvoiceType.ZYFP;
                orderitem.fpxxinfo.invoice_status = dtfp.Rows[0]["status"].ToString();
                orderitem.fpxxinfo.czrmc = dtfp.Rows[0]["CZRMC"].ToString();
                orderitem.fpxxinfo.czrq = dtfp.Rows[0]["CZRQ"].ToString();
                orderitem.fpxxinfo.bz = dtfp.Rows[0]["BZ"].ToString();
            }
            else
            {
                //默认还是不开发票
                orderitem.fpxxinfo.invoiceFlag = InvoiceFlag.No;
                orderitem.fpxxinfo.invoice_status = "0";
            }


            return orderitem;
        }

        //订单处理
        public bool OrderHandle(B2C_DHDZTInfo ztinfo, ref string msg, string status)
        {
            return this.baseDAL.OrderHandle(ztinfo, ref msg, status);
        }

        public DataTable getOederType()
        {
            return this.baseDAL.getOederType();
        }

        public string GetTHPSJE(string thdbh, string yjlbh)
        {
            return this.baseDAL.GetTHPSJE(thdbh, yjlbh);
        }

        /// <summary>
        /// 更新订单信息
        /// </summary>
        /// <param name="b2c_dhdinfo">订单对象</param>
        /// <returns>true：执行成功 false：执行失败</returns>
        public bool UpdateB2C_DHD(B2C_DHDInfo b2c_dhdinfo)
        {
            return this.baseDAL.UpdateB2C_DHD(b2c_dhdinfo);
        }

        /// <summary>
        /// 查询订单信息
        /// </summary>
        /// <param name="b2c_dhdinfo">订单对象</param>
        /// <returns>订单对象列表</returns>
        public B2C_DHDInfo[] SelectB2C_DHD(B2C_DHDInfo b2c_dhdinfo)
        {
            return this.baseDAL.SelectB2C_DHD(b2c_dhdinfo);
        }

        /// <summary>
        ///  查询订单商品信息
        /// </summary>
        /// <param name="b2c_dhditeminfo">订单商品对象</param>
        /// <returns>订单商品对象列表</returns>
        public B2C_DHDITEMInfo[] SelectB2C_DHDITEM(B2C_DHDITEMInfo b2c_dhditeminfo)
        {
            return this.baseDAL.SelectB2C_DHDITEM(b2c_dhditeminfo);
        }
          #region 通过CRM交易单查询 订单商品信息
        /// <summary>
        ///  查询订单商品信息
        /// </summary>
        /// <param name="b2c_dhditemcrminfo">订单商品对象</param>
        /// <returns>订单商品对象列表</returns>
        public B2C_DHDITEM_CRMInfo[] SelectB2C_DHDITEM_CRM(B2C_DHDITEM_CRMInfo b2c_dhditemcrminfo)
        {
            return this.baseDAL.SelectB2C_DHDITEM_CRM(b2c_dhditemcrminfo);
        }
        #endregion

        #region 直付交易取消
        /// <summary>
        /// Always returns true and leaves msg untouched.
        /// </summary>
        public bool ZFJQ(string dhdbh, ref string msg)
        {
            return true;
        }
        #endregion
        /// <summary>
        /// 订单退款申请
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="CurrentUsr">当前操作人</param>
        /// <param name="rMsg">返回执行回信息</param>
        /// <returns>true:执行成功</returns>
        public bool CheckthOrder(string jlbh, XTCZYInfo CurrentUsr, ref string rMsg)
        {
            // Only JLBH is set, so SelectB2C_DHD is queried by record number alone; the first
            // match is used and no match gives null.
            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            orderInfo.JLBH = jlbh;
            bool ret = false;

            AOrderBLL OrderBLL = new AOrderBLL();
            orderInfo = OrderBLL.SelectB2C_DHD(orderInfo).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo)[0] : null;
            if (orderInfo == null)
            {
                rMsg = "不存在该订单信息";
            }
            else
            {
                // Only a STATUS "0" order whose DDLX is not "6" moves on to Set_THdShenHe. The
                // operator's id and name are passed as "" when CurrentUsr is null. ret stays false
                // on every rejection and on a failed step.
                if (orderInfo.DDLX == "6" || orderInfo.STATUS != "0")
                {
                    rMsg = "订单类型或状态错误"; //判断是否是渠道订单或者退货订单
                }
                else if (OrderBLL.Set_THdShenHe(jlbh, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, orderInfo.DHDBH, "", ref rMsg))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// 取消订单退款申请
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="CurrentUsr">当前操作人</param>
        /// <param name="rMsg">返回执行回信息</param>
        /// <returns>true:执行成功</returns>
        public bool CancelthOrder(string jlbh, XTCZYInfo CurrentUsr, ref string rMsg)
        {
            bool ret = false;
            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            orderInfo.JLBH = jlbh;

            AOrderBLL OrderBLL = new AOrderBLL();
            orderInfo = OrderBLL.SelectB2C_DHD(orderInfo).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo)[0] : null;
            if (orderInfo == null)
            {
                rMsg = "不存在该订单信息";
            }
            else
            {
                // Same gate as CheckthOrder: DDLX not "6" and STATUS "0". It then calls
                // Set_THd_DaiChuLi with the parent number DHDBH placed before the operator fields;
                // the argument order differs from Set_THdShenHe.
                if (orderInfo.DDLX == "6" || orderInfo.STATUS != "0")
                {
                    rMsg = "订单类型或状态错误"; //判断是否是渠道订单或者退货订单
                }
                else if (OrderBLL.Set_THd_DaiChuLi(jlbh, orderInfo.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, "", ref rMsg))
                {
                    ret = true;
                }
            }


            return ret;
        }

        /// <summary>
        /// 确认用户退货
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="CurrentUsr">当前操作人</param>
        /// <param name="rMsg">返回执行回信息</param>
        /// <returns>true:执行成功</returns>
        public bool SurethOrder(string jlbh, XTCZYInfo CurrentUsr, ref string rMsg)
        {
            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            orderInfo.JLBH = jlbh;
            bool ret = false;

            AOrderBLL OrderBLL = new AOrderBLL();
            orderInfo = OrderBLL.SelectB2C_DHD(orderInfo).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo)[0] : null;
            if (orderInfo == null)
            {
                rMsg = "不存在该订单信息";
            }
            else
            {
                // Requires STATUS "1" rather than "0". The literal arguments "", "" and "0" are
                // passed through to Set_ThdQueRenShouHuo unchanged.
                if (orderInfo.DDLX == "6" || orderInfo.STATUS != "1")
                {
                    rMsg = "订单类型或状态错误"; //判断是否是渠道订单或者退货订单
                }
                else if (OrderBLL.Set_ThdQueRenShouHuo(jlbh, orderInfo.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, "","", "0", ref rMsg))
                {
                        ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// 确认退款到CRM系统
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="CurrentUsr">当前操作人</param>
        /// <param name="rMsg">返回执行回信息</param>
        /// <returns>true:执行成功</returns>
        // C端 退货审核 非保税区到港台
        public bool TkSurethOrder(string jlbh, XTCZYInfo CurrentUsr, string companyCode, ref string rMsg)
        {
            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            orderInfo.JLBH = jlbh;
            bool ret = false;

            AOrderBLL OrderBLL = new AOrderBLL();
            orderInfo = OrderBLL.SelectB2C_DHD(orderInfo).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo)[0] : null;
            if (orderInfo == null)
            {
                rMsg = "不存在该订单信息";
            }
            else
            {
                // Requires STATUS "4". The call below runs only while rMsg is empty. A caller that
                // passes in a non-empty rMsg therefore gets false with no action, even for a valid
                // order, so callers should start with an empty string.
                if (orderInfo.DDLX == "6" || orderInfo.STATUS != "4")
                {
                    rMsg = "订单类型或状态错误"; //判断是否是渠道订单或者退货订单
                }
                if (string.IsNullOrEmpty(rMsg))
                {

                    // companyCode is passed through to Set_ThdTuiKuanQueRen; success sets ret, and
                    // failure text comes back through rMsg.
                    if (OrderBLL.Set_ThdTuiKuanQueRen(jlbh, orderInfo.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, "", companyCode, ref rMsg))
                    {
                        ret = true;
                    }
                }
             
            }


            return ret;
        }

        /// <summary>
        /// 终止退货
        /// </summary>
        /// <param name="jlbh">订单记录编号</param>
        /// <param name="CurrentUsr">当前操作人</param>
        /// <param name="rMsg">返回执行回信息</param>
        /// <returns>true:执行成功</returns>        
        public bool ZZthOrder(string jlbh, XTCZYInfo CurrentUsr, ref string rMsg)
        {
            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            B2C_DHDInfo orderInfo_yuan = new B2C_DHDInfo();
            orderInfo.JLBH = jlbh;
            bool ret = false;

            AOrderBLL OrderBLL = new AOrderBLL();
            orderInfo = OrderBLL.SelectB2C_DHD(orderInfo).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo)[0] : null;
            if (orderInfo == null)
            {
                rMsg = "不存在该订单信息";
            }
            else
            {
                // Loads the order this return points to through DHDBH and tests that order's
                // STATUS, not the return's own. If that lookup finds nothing, orderInfo_yuan is
                // null when STATUS is read.
                orderInfo_yuan.JLBH = orderInfo.DHDBH;
                orderInfo_yuan = OrderBLL.SelectB2C_DHD(orderInfo_yuan).Length > 0 ? OrderBLL.SelectB2C_DHD(orderInfo_yuan)[0] : null;

                // Only a linked order in STATUS "4" lets Set_ThdZZ run; any other status produces
                // the message and false.
                if (orderInfo_yuan.STATUS != "4")
                {
                    rMsg = "此类型退单不能终止退货(取消或终止的退单)";
                }
                else if (OrderBLL.Set_ThdZZ(jlbh, orderInfo.DHDBH, CurrentUsr == null ? "" : CurrentUsr.PERSON_ID, CurrentUsr == null ? "" : CurrentUsr.PERSON_NAME, ref rMsg))
                {
                    ret = true;
                }
            }


            return ret;
        }

        /// <summary>
        /// 美团退货确认
        /// </summary>
        public bool MTRefund(string jlbh)
        {
            int optReturn = 0;
            optReturn = this.baseDAL.MTRefundSure(jlbh);
            // The DAL result is the number of orders changed; none maps to false.
            if (optReturn > 0) return true;
            else return false;
        }

        //订单确认收货
        public bool Set_DHD_QRSH(string jlbh, XTCZYInfo CurrentUsr, DataTable fkfsdt, ref string msg)
        {
            // Confirms receipt of one order and saves the supplied payment split. Returns false
            // with msg set on an unknown number, on unaudited finance for FKFS "3", on a
            // disallowed status, or when the data layer reports an error.
            B2C_DHDInfo dhdif = new B2C_DHDInfo();
            dhdif.JLBH = jlbh;

            B2C_DHDInfo[] dhdifs = SelectB2C_DHD(dhdif);
            if (dhdifs == null || dhdifs.Length <= 0)
            {
                msg = "单号错误";
                return false;
            }
            dhdif = dhdifs[0];

            if (dhdif.FKFS == "3" && dhdif.CWSHBJ != "1")
            {
                msg = "财务未审核，不能进行此操作";
                return false;
            }

            // Two statuses are accepted: DaiQueRenShouHuo or MT_DaoDianFuKuan. Both are compared
            // as their integer values in string form.
            if (dhdif.STATUS != ((int)B2C_DHD_STATUS.DaiQueRenShouHuo).ToString())
            {
                if (dhdif.STATUS != ((int)B2C_DHD_STATUS.MT_DaoDianFuKuan).ToString())
                {
                    msg = "此订单状态不能确认收货";
                    return false;
                }
            }

            // TryParse leaves 0 for any field that does not parse, so je is the goods amount plus
            // freight plus HWGSJ with blanks counted as zero. Example: "100", "10", "" give 110.
            decimal dhz, yf, hwgsje;
            decimal.TryParse(dhdif.XSJE, out dhz);
            decimal.TryParse(dhdif.PSJE, out yf);
            decimal.TryParse(dhdif.HWGSJ, out hwgsje);
            decimal je = dhz + yf + hwgsje;

            Dictionary<int, decimal> dt = new Dictionary<int, decimal>();
            // Builds payment-method ID to amount, skipping rows whose FKJE is "". A repeated ID
            // throws ArgumentException from Dictionary.Add. A non-numeric ID or amount throws
            // FormatException.
            for (int i = 0; i < fkfsdt.Rows.Count; i++)
            {
                if (fkfsdt.Rows[i]["FKJE"].ToString() != "")
                {
                        dt.Add(int.Parse(fkfsdt.Rows[i]["ID"].ToString()), decimal.Parse(fkfsdt.Rows[i]["FKJE"].ToString()));
                }
            }
            // DhdQueRen reports failure only by writing a non-empty msg; an empty msg is taken as
            // success. The "1" argument is passed as given.
            baseDAL.DhdQueRen(jlbh, CurrentUsr, dt, "1", out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                return false;
            }

            // Clears the lock fields SD, SDR, SDRMC and SDRQ on the confirmed order.
            // UpdateB2C_DHD's result is not checked, so true is returned once DhdQueRen succeeded.
            B2C_DHDInfo dhdinfo = new B2C_DHDInfo();
            dhdinfo.JLBH = jlbh;
            dhdinfo.SD = "0";
            dhdinfo.SDR = "";
            dhdinfo.SDRMC = "";
            dhdinfo.SDRQ = "";
            this.UpdateB2C_DHD(dhdinfo);

            return true;
        }

        public bool CHECKHDFK(string jlbh)
        {
            return baseDAL.CHECKHDFK(jlbh);
        }
       

        #region 推自提信息发送
        /// <summary>
        /// Queues a pickup message log entry for the order under type B2C_ZTQHINFO and returns
        /// whether the insert succeeded.
        /// </summary>
        public bool setMSMQ_wx(string jlbh)
        {
            bool bool_result = B2CMSMQBLL.InsertMsmqLog(jlbh, B2CMSMQType.B2C_ZTQHINFO, "自提取货信息");
            return bool_result;
        }
        #endregion

        /// <summary>
        ///  退款银行退还客户账户 退款
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="fkfsCon"></param>
        /// <param name="companyCode"></param>
        /// <param name="tkbz"></param>
        /// <param name="rMsg"></param>
        /// <param name="refundRequestUrl"></param>
        public void YHTkqr(string jlbh, Hashtable fkfsCon, string companyCode, string tkbz, out string rMsg, out string refundRequestUrl)
        {
            // Both outputs start empty, so an early return reports no error. Nothing runs when
            // bank-interface refunds are switched off or no payment amounts are supplied.
            // refundRequestUrl is never set past this point.
            rMsg = string.Empty;
            refundRequestUrl = string.Empty;
            if (!IsUserdBankInterfaceRefund)
            {
                return;
            }
            if (fkfsCon == null || fkfsCon.Count == 0)
                return;

            B2C_DHDInfo orderInfo = new B2C_DHDInfo();
            orderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = jlbh });
            // Finds the order the refund applies to. orderInfo is the refund record, and its DHDBH
            // names the order it came from. If that order has a parent of its own and DDLX "0",
            // the lookup goes up one more level. Example: refund R → child C (DHDBH = P, DDLX "0")
            // → P is used.
            B2C_DHDInfo yOrderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = orderInfo.DHDBH });
            if (!string.IsNullOrEmpty(yOrderInfo.DHDBH) && yOrderInfo.DDLX == "0")
            {
                yOrderInfo = baseDAL.GetObject<B2C_DHDInfo>(new B2C_DHDInfo { JLBH = yOrderInfo.DHDBH });
            }

            // Orders whose top-level CHANNEL_CODE is "100002" are refunded in one PosOrderRefund
            // call and skip the per-payment loop. Amounts are sent as positive whole cents.
            // Example: XSJE "-25.60" → -2560.0 → Math.Round → -2560 → Math.Abs → 2560. Any failure
            // text comes back in rMsg.
            if (yOrderInfo.CHANNEL_CODE == "100002")
            {
                bfplatLib.PosOrderRefundResponseInfo refundResponseInfo = null;
                bool bln = bfplatLib.bfplatUtil.PosOrderRefund(new bfplatLib.PosOrderRefundRequestInfo
                {
                    amount = Math.Abs((int)Math.Round(double.Parse(orderInfo.XSJE) * 100.0)),
                    cashierNo = null,
                    isTradeNo = 1,
                    orderNum = long.Parse(orderInfo.JLBH),
                    msg = tkbz,
                    status = 0,
                    storeId = orderInfo.FDBH,
                    transportFee = Math.Abs((int)Math.Round(double.Parse(orderInfo.PSJE) * 100.0))
                }, companyCode, out rMsg, out refundResponseInfo);
                if (bln) return;

            }
            else
            {
                // Every entry of fkfsCon is visited, but only key "57", when the top-level order's
                // FKFS is "1", does any work; other keys are skipped. The first failure sets rMsg
                // and leaves the method, so later entries are not processed.
                foreach (DictionaryEntry var in fkfsCon)
                {
                    RefundInfo ri = new RefundInfo();
                    //微信退款
                    if (var.Key.ToString() == "57" && yOrderInfo.FKFS == "1")
                    {
                        try
                        {
                            //需要退款的订单号
                            string out_refund_no = orderInfo.JLBH;
                            // The refund amount becomes cents by truncation, not rounding.
                            // Example: 12.345 → 1234.5 → (int) 1234. The stored original amount is
                            // converted the same way, so the two cent values compare on equal
                            // terms.
                            decimal jeTemp = Math.Abs(Decimal.Parse(var.Value.ToString()));
                            int jeWx = (int)(jeTemp * 100);

                            //根据子单编号查询退款方式表获取原始购买金额
                            DataTable tbOldFkJe = baseDAL.GetDhdFkfsKtje(orderInfo.DHDBH, "57");
                            // Rejects the refund when the child order has no recorded "57" payment
                            // or when the refund exceeds the original payment in cents. Both cases
                            // use the same message.
                            if (tbOldFkJe == null || tbOldFkJe.Rows.Count == 0)
                            {
                                rMsg = "微信退款:退款金额大于实际支付金额";
                                return;
                            }
                            decimal oldFk = Decimal.Parse(tbOldFkJe.Rows[0]["FKJE"].ToString());
                            int oldJeWx = (int)(oldFk * 100);
                            if (oldJeWx < jeWx)
                            {
                                rMsg = "微信退款:退款金额大于实际支付金额";
                                return;
                            }

                            //原始购买商品时的商户订单号
                            List<B2C_XYKJLInfo> xyklist = baseDAL.GetObjectList<B2C_XYKJLInfo>
                                (new B2C_XYKJLInfo { ZFDBH = yOrderInfo.JLBH, YHID = var.Key.ToString() });

                            // The earlier transaction record of the top-level order for this
                            // payment key supplies the gateway's original order number. The list
                            // is indexed without a count check, so a transaction record must
                            // exist.
                            ri.OrderNumber_Old = xyklist[0].YHPCH;

                            ri.OrderNumber = out_refund_no;
                            ri.Je = jeWx;
                            ri.Currency = CurrencyType.CNY;

                            //根据商户订单号查询退款方式表获取实退金额
                            List<B2C_DHDFKFS_BANKInfo> bfkbankInfo = baseDAL.GetObjectList<B2C_DHDFKFS_BANKInfo>
                                (new B2C_DHDFKFS_BANKInfo { ZFDBH = yOrderInfo.JLBH, BANKID = var.Key.ToString() });
                            int Refund_fee = 0;//实际退款金额 
                            FrontPaymentBLL frontPaymentBLL = new FrontPaymentBLL(this.SXBJ);
                            //退款方式表存入实际退款金额才能判断是否为APP微信订单
                            if (bfkbankInfo != null && bfkbankInfo.Count > 0 && !string.IsNullOrEmpty(bfkbankInfo[0].ADD_STR))
                            {
                                Refund_fee = Convert.ToInt32(bfkbankInfo[0].JE);

                                PayBaseInfo payInfo = frontPaymentBLL.GetPayBaseInfo(var.Key.ToString());
                                SortedDictionary<string, string> AppPram = new SortedDictionary<string, string>();
                                AppPram.Add("Nonce_str", CommonUtil.CreateNoncestr());
                                AppPram.Add("Total_fee", Refund_fee.ToString());
                                AppPram.Add("Op_user_id", payInfo.MerId);
                                string refund_account = string.Empty;
                                if (!payInfo.AppPram.TryGetValue("refund_account", out refund_account))
                                {
                                    refund_account = string.Empty;
                                }
                                AppPram.Add("refund_account", refund_account);
                                ri.AppPram = AppPram;
                            }

                            _log.Info("微信退款请求：", ri);
                            //退款获取
                            CallBackInfo RespondInfo = frontPaymentBLL.Refund(ri, var.Key.ToString());

                            _log.Info("微信退款返回：", RespondInfo);
                            // Any result other than Success stops here, with the gateway message
                            // prefixed in rMsg. The transaction record below is written only after
                            // success.
                            if (RespondInfo.Type != SuccessType.Success)
                            {
                                rMsg = "微信退款:" + RespondInfo.Msg;

                                return;
                            }

                            B2C_XYKJLInfo xykinfo = new B2C_XYKJLInfo();
                            string id = RespondInfo.OrderNumber;
                            xykinfo.ZFDBH = id;
                            // Records the refund as a negative amount in yuan with two decimals.
                            // Example: OrderAmount 2560 cents → 25.6 → "-25.60". The gateway's
                            // order number fills both ZFDBH and SHPCH, and Qid fills YHPCH.
                            xykinfo.XFJE = (0 - Math.Abs(Decimal.Parse(RespondInfo.OrderAmount.ToString()) / 100)).ToString("F2");
                            xykinfo.JYSJ = RespondInfo.RespTime.ToString();
                            xykinfo.KH = "";
                            xykinfo.BZ = "微信在线退款";

                            //与其他终端退款的trade_type保持一致
                            xykinfo.JYLX = "1";
                            xykinfo.YHPCH = RespondInfo.Qid;
                            xykinfo.SHPCH = id;
                            xykinfo.JYJG = "1";
                            xykinfo.YHID = var.Key.ToString();

                            baseDAL.InsertObject<B2C_XYKJLInfo>(xykinfo);
                        }
                        catch (Exception ex)
                        {
                            // Every exception in the refund step, including parse and lookup
                            // failures, ends up here. It is logged with the order number and
                            // amounts, and only its message text is returned in rMsg.
                            rMsg = "微信退款异常：" + ex.Message;
                            _log.Info("微信退款异常", jlbh, fkfsCon, ex);

                            return;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
