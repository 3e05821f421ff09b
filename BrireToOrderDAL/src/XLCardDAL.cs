/*
 * Reads and writes the records that tie a continuation card to a bulk order, all keyed by JLBH,
 * through the data provider inherited from BaseDAL. Single-table methods either run parameterised
 * SQL that returns a DataTable, or pass an entity object to a DAO. They refuse blank keys by
 * returning null or 0 without touching the database. UpdateXLBuildCardB2C and UpdateXlkDHDZt build
 * on these methods: each looks up the status row for the same JLBH and STEP, then updates it if
 * found or inserts it otherwise. UpdateXlkDHDZt writes that status row only after its order status
 * update reports an affected row.
 */
using System;
using System.Linq;

using System.Data;
using BrireTo.Order.EntifyModel;
using DataProvider;
namespace BrireTo.Order.DAL
{
    public class XLCardDAL : BaseDAL
    {
        /// <summary>
        /// 查询大货单续联卡信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetDHD_XLKTable(string jlbh)
        {
            // A blank key returns null rather than an empty table, so callers must null-check
            // before reading Rows.
            if (string.IsNullOrEmpty(jlbh))
            {
                return null;
            }
            string sql = @"SELECT JLBH,BILLID,JZBJ FROM B2C_DHD_XLK WHERE JLBH=:JLBH";
            var para = new { JLBH = jlbh };
            var result = _dataProvider.ExecuteTable(sql, para);
            return result;
        }
        /// <summary>
        /// 添加大货单续联卡信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertDHD_XLKInfo(B2C_DHD_XLKInfo info)
        {
            // A missing key returns 0 without reaching the DAO, and callers that compare the
            // result with 0 read that as nothing written.
            if (info == null || string.IsNullOrEmpty(info.JLBH))
            {
                return 0;
            }
            var dao = _dataProvider.GetDao();
            return dao.Insert(info);
        }

        /// <summary>
        /// 更新大货单续联卡信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int UpdateDHD_XLKInfo(B2C_DHD_XLKInfo info)
        {
            // Same guard as InsertDHD_XLKInfo: a missing JLBH returns 0 and no update is
            // attempted.
            if (info == null || string.IsNullOrEmpty(info.JLBH))
            {
                return 0;
            }
            var dao = _dataProvider.GetDao();
            return dao.Update(info);
        }

        /// <summary>
        /// 查询大货单续联卡状态表
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetDHDXLKZTTable(string jlbh, string step, string flag)
        {
            if (string.IsNullOrEmpty(jlbh))
            {
                return null;
            }
            string sql = @"SELECT JLBH,STEP,CZR,CZRMC,CZRQ,FLAG,BZ FROM  B2C_DHDXLKZT WHERE JLBH=:JLBH";
            // A filter is appended only for a non-empty argument, and an empty argument is
            // replaced by "" so every property of the parameter object has a value. Example: step
            // "2" with flag null gives "WHERE JLBH=:JLBH AND STEP=:STEP", with FLAG set to "" but
            // not used in the SQL.
            if (!string.IsNullOrEmpty(step))
            {
                sql += " AND STEP=:STEP";
            }
            else
            {
                step = "";
            }
            if (!string.IsNullOrEmpty(flag))
            {
                sql += " AND FLAG=:FLAG";
            }
            else
            {
                flag = "";
            }
            var para = new
            {
                JLBH = jlbh,
                STEP = step,
                FLAG = flag
            };
            var result = _dataProvider.ExecuteTable(sql, para);
            return result;
        }

        /// <summary>
        /// 添加大货单续联卡状态信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertDHDXLKZTInfo(B2C_DHDXLKZTInfo info)
        {
            // A status row needs both JLBH and STEP, because the upserts below identify a row by
            // that pair; if either is blank the method returns 0.
            if (info == null || string.IsNullOrEmpty(info.JLBH)
                || string.IsNullOrEmpty(info.STEP))
            {
                return 0;
            }
            var dao = _dataProvider.GetDao();
            return dao.Insert(info);
        }

        /// <summary>
        /// 更新大货单续联卡状态信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int UpdateDHDXLKZTInfo(B2C_DHDXLKZTInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.JLBH)
                || string.IsNullOrEmpty(info.STEP))
            {
                return 0;
            }
            var dao = _dataProvider.GetDao();
            return dao.Update(info);
        }

        /// <summary>
        /// 查询大货单续联卡已付信息数
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public int GetDHDFKFS_XLKCnt(string jlbh, string cardNo)
        {
            // Unlike the other lookups, this one does not check jlbh; an empty cardNo drops the
            // card filter and counts every row for the JLBH.
            int count = 0;
            string sql = @"select  count(1)  from B2C_DHDFKFS_XLK where JLBH=:JLBH ";
            if (!string.IsNullOrEmpty(cardNo))
            {
                sql += " AND CARDNO=:CARDNO";
            }
            else
            {
                cardNo = "";
            }
            var param = new
            {
                JLBH = jlbh,
                CARDNO = cardNo
            };
            DataTable dt = _dataProvider.ExecuteTable(sql, param);
            // The count is read from the first cell of the first row; if there is no table or no
            // row, the method returns 0.
            if (dt != null && dt.Rows.Count != 0)
            {
                count = int.Parse(dt.Rows[0][0].ToString());
            }
            return count;
        }

        /// <summary>
        /// 插入支付方式已续联
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public int InsertB2C_DHDFKFS_XLKInfo(B2C_DHDFKFS_XLKInfo info)
        {
            // Requires both JLBH and CARDNO, the same pair GetDHDFKFS_XLKCnt filters on; otherwise
            // it returns 0.
            if (info == null || string.IsNullOrEmpty(info.JLBH)
                || string.IsNullOrEmpty(info.CARDNO))
            {
                return 0;
            }
            var dao = _dataProvider.GetDao();
            return dao.Insert(info);
        }

        /// <summary>
        /// 更新续联卡信息
        /// </summary>
        /// <param name="jlbh">记录编号</param>
        /// <param name="step">步骤</param>
        /// <param name="czr">操作人</param>
        /// <param name="czrmc">操作人名称</param>
        /// <param name="bz">备注</param>
        /// <param name="flag">flag</param>
        /// <param name="saleCardNo">销售的续联卡流水号</param>
        /// <returns></returns>
        public bool UpdateXLBuildCardB2C(string jlbh, string step, string czr, string czrmc,
            string bz, string flag, string saleCardNo)
        {
            //构建续联卡状态表
            B2C_DHDXLKZTInfo dhdztInfo = new B2C_DHDXLKZTInfo()
            {
                JLBH = jlbh,
                STEP = step,
                CZR = czr,
                CZRMC = czrmc,
                CZRQ = DateTime.Now.ToString(),
                FLAG = (flag == "1") ? "1" : "0",
                BZ = bz
            };
            //构建续联卡表
            B2C_DHD_XLKInfo xlkInfo = new B2C_DHD_XLKInfo()
            {
                JLBH = jlbh,
                BILLID = saleCardNo,
                JZBJ = (flag == "1") ? "1" : "0"
            };

            //查询状态表记录
            DataTable dztDT = GetDHDXLKZTTable(jlbh, step, "");
            // Passing "" leaves FLAG out of the query, so the existence check matches on JLBH and
            // STEP only. For example, an existing row for step "3" with FLAG "0" is updated to the
            // new flag instead of gaining a second row. Both objects store any flag other than "1"
            // as "0".
            if (dztDT != null && dztDT.Rows.Count != 0)
            {
                UpdateDHDXLKZTInfo(dhdztInfo);
            }
            else
            {
                InsertDHDXLKZTInfo(dhdztInfo);
            }

            // The card record is only updated, never inserted, and only when a sale card number is
            // given, so this method does not create a B2C_DHD_XLK row for a JLBH that has none.
            if (!string.IsNullOrEmpty(saleCardNo))
            {
                UpdateDHD_XLKInfo(xlkInfo);
            }
            // Returns true whatever the update and insert calls returned, including 0 from their
            // guards.
            return true;
        }

        /// <summary>
        /// 冲正成功 更新大货单状态和日志
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="step"></param>
        /// <param name="czr"></param>
        /// <param name="bz"></param>
        /// <returns></returns>
        public bool UpdateXlkDHDZt(string jlbh, string step, string czr, string czrmc,
            string bz, string flag)
        {
            bool isSuccess = false;
            B2C_DHDInfo info = new B2C_DHDInfo()
            {
                JLBH = jlbh,
                STATUS = step
            };

            var dao = _dataProvider.GetDao();
            // Sets the order's STATUS to the step value; if the DAO reports no affected row, the
            // method skips the status log and returns false.
            isSuccess = dao.Update(info) > 0;

            if (isSuccess)
            {
                //构建状态表对象
                B2C_DHDXLKZTInfo dztInfo = new B2C_DHDXLKZTInfo()
                {
                    JLBH = jlbh,
                    STEP = step,
                    CZR = czr,
                    CZRMC = czrmc,
                    CZRQ = DateTime.Now.ToString(),
                    FLAG = flag,
                    BZ = bz
                };
                //查询状态表记录
                DataTable dztDT = GetDHDXLKZTTable(jlbh, step, "");
                // Same upsert as UpdateXLBuildCardB2C, except that flag is stored exactly as
                // passed, with no "1"/"0" mapping, and the result of this write becomes the return
                // value.
                if (dztDT != null && dztDT.Rows.Count != 0)
                {
                    isSuccess = UpdateDHDXLKZTInfo(dztInfo) > 0;
                }
                else
                {
                    isSuccess = InsertDHDXLKZTInfo(dztInfo) > 0;
                }
            }

            return isSuccess;
        }
    }
}
