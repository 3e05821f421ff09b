/*
 * Wraps CarryDAL for the carrier pages: freight-rule sheets and their lines, carrier, company and
 * pickup lookups, express-sheet stored procedures, placing orders with express companies, tracking
 * text and bulk import of waybill numbers. Each CarryBLL owns one CarryDAL created in its
 * constructor. Saving and deleting a rule sheet runs BeginTransaction, the DAL call and
 * CommitTransaction on that DAL, with AbortTransaction on error. Most other methods pass straight
 * through to the DAL, while several report failure through a ref msg instead of throwing. The
 * DataTable helpers change the caller's table in place and also return it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using Newtonsoft.Json;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 承运商、运费规则单、快递单与快递跟踪的业务逻辑类CarryBLL 继承了BaseBLL
    /// </summary>
    public class CarryBLL : BaseBLL
    {
        /// <summary>
        /// One DAL per business object; the Begin/Commit/Abort calls below all act on this
        /// instance, so each transaction opens and closes within a single method.
        /// </summary>
        private CarryDAL baseDAL;

        public CarryBLL()
        {
            baseDAL = new CarryDAL();
        }

        #region 运费规则单

        public int GetCarryGzdCnt(B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            return baseDAL.GetCarryGzdCnt(info, ksrqe, jsrqe);
        }

        public DataTable GetCarrayGzTable(int pageSize, int pageIndex, B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            return baseDAL.GetCarrayGzTable(pageSize, pageIndex, info, ksrqe, jsrqe);
        }

        public B2C_CARRYGZDInfo GetCarrayGzInfo(string jlbh)
        {
            return baseDAL.GetCarrayGzInfo(jlbh);
        }

        /// <summary>
        /// 保存规则单及其明细(dt)，新单的单号由jlbh带回
        /// </summary>
        public bool SaveCarrayGzd(B2C_CARRYGZDInfo info, DataTable dt, ref string jlbh, ref string msg)
        {
            try
            {
                baseDAL.BeginTransaction();
                baseDAL.SaveCarrayGzd(info, dt);
                baseDAL.CommitTransaction();
                // jlbh is read back from info only after the commit, so it carries whatever number
                // the DAL wrote into info; on failure jlbh keeps the caller's value.
                jlbh = info.JLBH;
                return true;
            }
            catch (Exception ex)
            {
                baseDAL.AbortTransaction();
                msg = ex.Message;
                _log.Error("SaveCarrayGzd", info.JLBH, ex);
                // Unlike DeleteCarrayGzd, a failed save is rolled back and reported as false with
                // msg, not rethrown.
                return false;
            }
        }

        /// <summary>
        /// 审核、启动、终止：按单号更新所给的字段
        /// </summary>
        public bool UpdateCARRYGZDInfo(B2C_CARRYGZDInfo info)
        {
            // True when the DAL reports at least one affected row; exceptions are not caught here.
            return baseDAL.UpdateCARRYGZDInfo(info) > 0;
        }

        public bool DeleteCarrayGzd(string jlbh)
        {
            try
            {
                baseDAL.BeginTransaction();
                int cnt = baseDAL.DeleteCarrayGzd(jlbh);
                baseDAL.CommitTransaction();
                return cnt > 0;
            }
            catch (Exception ex)
            {
                baseDAL.AbortTransaction();
                _log.Error("DeleteCarrayGzd", jlbh, ex);
                // The rollback and log happen first, then the original exception reaches the
                // caller.
                throw;
            }
        }

        public DataTable GetCarryGzdItemTable(string jlbh)
        {
            return baseDAL.GetCarryGzdItemTable(jlbh);
        }

        public bool SaveCarryGzdItemInfo(B2C_CARRYGZDITEMInfo info, ref string msg)
        {
            // A line without a sheet number is rejected before any DAL call; null and "" both
            // fail.
            if (string.IsNullOrEmpty(info.JLBH))
            {
                msg = "无法获取单据号";
                return false;
            }
            try
            {
                return baseDAL.SaveCarryGzdItemInfo(info) > 0;
            }
            catch (Exception ex)
            {
                // The exception is turned into msg and false without being logged.
                msg = ex.Message;
                return false;
            }
        }

        public bool DeleteCarryGzdItemInfo(B2C_CARRYGZDITEMInfo info)
        {
            return baseDAL.DeleteCarryGzdItemInfo(info) > 0;
        }

        #endregion

        #region 承运商/快递公司/自提点/部门

        public DataTable GetCarryTable(string carryid, string carrymc)
        {
            return baseDAL.GetCarryTable(carryid, carrymc);
        }

        public List<B2C_CARRYCOMPANYInfo> GetCarryCompanyList(B2C_CARRYCOMPANYInfo info)
        {
            return baseDAL.GetCarryCompanyList(info);
        }

        public DataTable getphcompany(string ptype)
        {
            return baseDAL.getphcompany(ptype);
        }

        public List<B2C_ZTDDDEFInfo> GetZtddList(B2C_ZTDDDEFInfo info)
        {
            return baseDAL.GetZtddList(info);
        }

        public DataTable getdata()
        {
            return baseDAL.getdata();
        }

        #endregion

        #region 快递单、运费

        /// <summary>
        /// 把审核过的订单生成快递单(B2CAUTOMAKEEXPRESS)，出错时返回null并由msg带回
        /// </summary>
        public Proc_B2CAUTOMAKEEXPRESSInfo Proc_makekdd(Proc_B2CAUTOMAKEEXPRESSInfo info, ref string msg)
        {
            return baseDAL.ExecProc("B2CAUTOMAKEEXPRESS", info, ref msg);
        }

        /// <summary>
        /// 快递单实际运费(B2CCALCPSJESJ)，过程的错误信息也由msg带回
        /// </summary>
        public Proc_B2CCALCPSJESJInfo Proc_Calsjyf(Proc_B2CCALCPSJESJInfo info, ref string msg)
        {
            Proc_B2CCALCPSJESJInfo ret = baseDAL.ExecProc("B2CCALCPSJESJ", info, ref msg);
            // The literal text "null" counts as no error, like null or "". Any other text replaces
            // msg while ret is still returned, so the caller gets both the result and the error.
            if (ret != null && !string.IsNullOrEmpty(ret.V_ERRORMSG) && ret.V_ERRORMSG != "null")
            {
                msg = ret.V_ERRORMSG;
            }
            return ret;
        }

        /// <summary>
        /// 购物车/订单运费(B2CCALCCARTORDHDPSJE)，出错时返回null
        /// </summary>
        public Proc_B2CCALCCARTORDHDPSJEInfo Proc_Calyf(Proc_B2CCALCCARTORDHDPSJEInfo info, ref string msg)
        {
            return baseDAL.ExecProc("B2CCALCCARTORDHDPSJE", info, ref msg);
        }

        public void SaveCarrayDDZL(string kdjlbh, string ddzl, ref string msg)
        {
            try
            {
                baseDAL.SaveCarrayDDZL(kdjlbh, ddzl);
            }
            catch (Exception ex)
            {
                // msg is only written on failure, so a value the caller passed in survives a
                // successful save.
                msg = ex.Message;
            }
        }

        public void SaveCarrayCompanyInfo(string kdjlbh, string psgs, string ddzl, ref string msg)
        {
            try
            {
                baseDAL.SaveCarrayCompanyInfo(kdjlbh, psgs, ddzl);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
        }

        /// <summary>
        /// 快递单是否已向该快递公司下单
        /// </summary>
        public bool IsExpressSP(string kdjlbh, string psgs)
        {
            return baseDAL.IsExpressSP(kdjlbh, psgs);
        }

        /// <summary>
        /// 快递单是否已向快递公司下单
        /// </summary>
        public bool HasKDOrder(string kdjlbh)
        {
            // Same DAL check as IsExpressSP, but with a null company code.
            return baseDAL.IsExpressSP(kdjlbh, null);
        }

        /// <summary>
        /// 向快递公司下单(登记快递单的运单号)，失败原因由msg带回
        /// </summary>
        public void CreateOrder(string kdjlbh, string ddjlbh, string psgs, string companyCode, ref string msg)
        {
            try
            {
                // On success msg holds whatever text the DAL returns; on an exception it holds the
                // exception message, which is also logged.
                msg = baseDAL.CreateOrder(kdjlbh, ddjlbh, psgs, companyCode);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                _log.Error("CreateOrder", kdjlbh, psgs, ex);
            }
        }

        /// <summary>
        /// 已下单的快递单(行的JLBH)取回下单时的运单号
        /// </summary>
        public DataTable Refresh_ph_dt(string ksjlbh, DataTable dt, ref string msg)
        {
            try
            {
                // The table needs JLBH and PSDJH columns. An exception stops the loop, keeping
                // rows already updated and putting the message in msg.
                foreach (DataRow dr in dt.Rows)
                {
                    string psdjh = baseDAL.GetKdOrderPsdjh(dr["JLBH"].ToString());
                    // A null from the DAL leaves the row's current PSDJH as it was.
                    if (psdjh != null)
                    {
                        dr["PSDJH"] = psdjh;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return dt;
        }

        /// <summary>
        /// 快递跟踪：[0]运单号，[1]跟踪记录JSON(content/time，新的在前)；查无此单为null
        /// </summary>
        public string[] GetCarryInfo(string kdjkdm, string psdjh)
        {
            DataTable dt = baseDAL.GetExpressTrace(kdjkdm, psdjh);
            // Only the first row is used; with no rows the caller gets null rather than an empty
            // array.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            var list = new List<Dictionary<string, string>>();
            // DBNull.ToString() gives "", so a step whose date column is empty adds no entry. For
            // example, with PHRQ and FHRQ set but XDSJ empty, the list has two entries. updateTime
            // repeats time.
            Action<string, string> add = (time, content) => { if (time != "") list.Add(new Dictionary<string, string> { { "content", content }, { "time", time }, { "updateTime", time } }); };
            add(dr["PHRQ"].ToString(), "订单已配货");
            add(dr["XDSJ"].ToString(), "已向" + dr["MC"] + "下单，运单号：" + psdjh);
            add(dr["FHRQ"].ToString(), "已发货，由" + dr["MC"] + "承运，运单号：" + psdjh);
            // The entries are sorted descending by the time text as a string, not by parsed dates.
            return new string[] { psdjh, JsonConvert.SerializeObject(list.OrderByDescending(o => o["time"])) };
        }

        /// <summary>
        /// 导入订单(JLBH)的运单号(PSDJH)，每行结果写入ZT
        /// </summary>
        public void Update_KJG(ref DataTable dt, XTCZYInfo user)
        {
            // Adds ZT when the imported table lacks it, so every row can receive a result.
            if (!dt.Columns.Contains("ZT"))
            {
                dt.Columns.Add("ZT");
            }
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    // Zero affected rows reads as an unknown order. A per-row try keeps one
                    // failing row from stopping the rest, and such a failure is written to ZT
                    // without being logged.
                    dr["ZT"] = baseDAL.UpdateOrderPsdjh(dr["JLBH"].ToString(), dr["PSDJH"].ToString()) > 0 ? "导入成功" : "订单不存在";
                    // A null user is logged with an empty id.
                    _log.Info("Update_KJG", user == null ? "" : user.PERSON_ID, dr["JLBH"], dr["PSDJH"], dr["ZT"]);
                }
                catch (Exception ex)
                {
                    dr["ZT"] = ex.Message;
                }
            }
        }

        #endregion
    }
}
