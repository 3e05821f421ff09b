/*
 * Data access for freight-rule documents and their lines, carriers, express companies, pick-up
 * points, departments, waybills and the orders placed with express companies. The rule search
 * builds one WHERE clause and one bind object shared by the count and the paged query, so both see
 * the same rows. Saves pass entities through Clean first, which turns empty strings into null and
 * normalizes date strings. Some waybill updates use nvl so a null argument leaves the stored
 * column as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// 承运商、运费规则单(B2C_CARRYGZD/B2C_CARRYGZDITEM)、快递单(B2C_EXPRESS)及向快递公司下单的记录(B2C_EXPRESSKD)
    /// </summary>
    public class CarryDAL : BaseDAL
    {
        /// <summary>
        /// Property names Clean treats as dates; the property must also hold a string
        /// DateTime.TryParse accepts, otherwise its value is left unchanged.
        /// </summary>
        private static readonly string[] DateProps = { "KSRQ", "JSRQ", "DJSJ", "ZXSJ", "QDSJ", "ZZSJ" };

        /// <summary>空串的属性置为null(不写入、不作条件)，日期属性转为 yyyy-MM-dd HH:mm:ss</summary>
        private static T Clean<T>(T obj)
        {
            // Properties come from the static type T, so an object passed as a base type only has
            // the base type's properties cleaned.
            foreach (var p in typeof(T).GetProperties())
            {
                // Non-string properties give null here and are skipped by both branches.
                string v = p.GetValue(obj, null) as string;
                DateTime d;
                if (v == "") p.SetValue(obj, null, null);
                else if (v != null && Array.IndexOf(DateProps, p.Name) >= 0 && DateTime.TryParse(v, out d))
                    p.SetValue(obj, d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), null);
            }
            return obj;
        }

        private static string Col(DataRow dr, string name)
        {
            // Null for a missing column, DBNull or empty text, so SaveCarrayGzd can fall back to a
            // default or store null.
            return dr.Table.Columns.Contains(name) && dr[name] != DBNull.Value && dr[name].ToString() != "" ? dr[name].ToString() : null;
        }

        #region 运费规则单

        private static string GzdWhere(B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            // Starting with 1=1 lets each filter simply append " and ..." whichever ones are
            // present.
            string w = " where 1=1";
            if (!string.IsNullOrEmpty(info.JLBH)) w += " and G.JLBH=:JLBH";
            if (!string.IsNullOrEmpty(info.TITLE)) w += " and G.TITLE like '%'||:TITLE||'%'";
            if (!string.IsNullOrEmpty(info.STATUS)) w += " and G.STATUS=:STATUS";
            if (!string.IsNullOrEmpty(info.CARRYID)) w += " and G.CARRYID=:CARRYID";
            if (!string.IsNullOrEmpty(info.HYGPID)) w += " and G.HYGPID=:HYGPID";
            if (!string.IsNullOrEmpty(info.DQGRPID)) w += " and G.DQGRPID=:DQGRPID";
            // Date filters compare the day only: KSRQ and ksrqe bound the start date from below
            // and above, JSRQ and jsrqe the end date, each given as a yyyy-mm-dd string.
            if (!string.IsNullOrEmpty(info.KSRQ)) w += " and trunc(G.KSRQ)>=to_date(:KSRQ,'yyyy-mm-dd')";
            if (!string.IsNullOrEmpty(ksrqe)) w += " and trunc(G.KSRQ)<=to_date(:KSRQE,'yyyy-mm-dd')";
            if (!string.IsNullOrEmpty(info.JSRQ)) w += " and trunc(G.JSRQ)>=to_date(:JSRQ,'yyyy-mm-dd')";
            if (!string.IsNullOrEmpty(jsrqe)) w += " and trunc(G.JSRQ)<=to_date(:JSRQE,'yyyy-mm-dd')";
            return w;
        }

        private static object GzdBinds(B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            // Every bind name the WHERE clause can use is supplied, including those whose filter
            // was left out.
            return new { info.JLBH, info.TITLE, info.STATUS, info.CARRYID, info.HYGPID, info.DQGRPID, info.KSRQ, info.JSRQ, KSRQE = ksrqe, JSRQE = jsrqe };
        }

        public int GetCarryGzdCnt(B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            string sql = "select count(1) CNT from B2C_CARRYGZD G" + GzdWhere(info, ksrqe, jsrqe);
            // Same clause and binds as GetCarrayGzTable, so the count matches the rows that paging
            // walks through.
            return Convert.ToInt32(_dataProvider.ExecuteTable(sql, GzdBinds(info, ksrqe, jsrqe)).Rows[0]["CNT"]);
        }

        public DataTable GetCarrayGzTable(int pageSize, int pageIndex, B2C_CARRYGZDInfo info, string ksrqe, string jsrqe)
        {
            // STATUS 0 to 3 shows as unaudited, audited, started or ended; any other value gives a
            // null STATUSMC.
            string sql = @"select G.JLBH,G.TITLE,G.STATUS,decode(G.STATUS,0,'未审核',1,'已审核',2,'已启动',3,'已终止') STATUSMC,
                G.CARRYID,(select CARRYMC from B2C_CARRY where CARRYID=G.CARRYID) CARRYMC,G.HYGPID,G.DQGRPID,
                to_char(G.KSRQ,'yyyy-mm-dd') KSRQ,to_char(G.JSRQ,'yyyy-mm-dd') JSRQ,
                G.DJR,G.DJRMC,to_char(G.DJSJ,'yyyy-mm-dd hh24:mi:ss') DJSJ,G.ZXR,G.ZXRMC,to_char(G.ZXSJ,'yyyy-mm-dd hh24:mi:ss') ZXSJ,
                G.QDR,G.QDRMC,to_char(G.QDSJ,'yyyy-mm-dd hh24:mi:ss') QDSJ,G.ZZR,G.ZZRMC,to_char(G.ZZSJ,'yyyy-mm-dd hh24:mi:ss') ZZSJ
                from B2C_CARRYGZD G" + GzdWhere(info, ksrqe, jsrqe) + " order by G.JLBH desc";
            return _dataProvider.ExecuteTable(pageSize, pageIndex, sql, GzdBinds(info, ksrqe, jsrqe));
        }

        public B2C_CARRYGZDInfo GetCarrayGzInfo(string jlbh)
        {
            return GetObject(new B2C_CARRYGZDInfo { JLBH = jlbh });
        }

        /// <summary>保存规则单：无单号时取新单号插入，否则更新；dt不为null时以其行替换明细</summary>
        public void SaveCarrayGzd(B2C_CARRYGZDInfo info, DataTable dt)
        {
            var dao = _dataProvider.GetDao();
            // Clean runs first so an empty JLBH becomes null and takes the insert branch.
            Clean(info);
            if (info.JLBH == null)
            {
                info.JLBH = GetBHZT("B2C_CARRYGZD").ToString();
                dao.Insert(info);
            }
            else
            {
                dao.Update(info);
            }
            // A null table leaves the existing lines untouched; an empty table clears them.
            if (dt == null) return;
            // Lines are replaced wholesale: all old rows of the document are deleted and every row
            // of dt inserted.
            _dataProvider.ExecuteNonQuery("delete from B2C_CARRYGZDITEM where JLBH=:JLBH", new { info.JLBH });
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                // A row without INX gets its 1-based position, so the third row becomes "3";
                // missing SPGPID, JEXX or ZLXX are stored as null.
                dao.Insert(new B2C_CARRYGZDITEMInfo { JLBH = info.JLBH, INX = Col(dr, "INX") ?? (i + 1).ToString(), SPGPID = Col(dr, "SPGPID"), JEXX = Col(dr, "JEXX"), ZLXX = Col(dr, "ZLXX") });
            }
        }

        public int UpdateCARRYGZDInfo(B2C_CARRYGZDInfo info)
        {
            return _dataProvider.GetDao().Update(Clean(info));
        }

        public int DeleteCarrayGzd(string jlbh)
        {
            // Lines go first, then the header; the return value counts only deleted header rows.
            _dataProvider.ExecuteNonQuery("delete from B2C_CARRYGZDITEM where JLBH=:JLBH", new { JLBH = jlbh });
            return _dataProvider.ExecuteNonQuery("delete from B2C_CARRYGZD where JLBH=:JLBH", new { JLBH = jlbh });
        }

        public DataTable GetCarryGzdItemTable(string jlbh)
        {
            return _dataProvider.ExecuteTable("select JLBH,INX,SPGPID,JEXX,ZLXX from B2C_CARRYGZDITEM where JLBH=:JLBH order by INX", new { JLBH = jlbh });
        }

        /// <summary>保存一条明细：无序号时排在最后，有则更新(不存在时插入)</summary>
        public int SaveCarryGzdItemInfo(B2C_CARRYGZDITEMInfo info)
        {
            var dao = _dataProvider.GetDao();
            Clean(info);
            if (info.INX == null)
            {
                info.INX = _dataProvider.ExecuteTable("select nvl(max(INX),0)+1 INX from B2C_CARRYGZDITEM where JLBH=:JLBH", new { info.JLBH }).Rows[0]["INX"].ToString();
            }
            else if (IsExistObject(new B2C_CARRYGZDITEMInfo { JLBH = info.JLBH, INX = info.INX }))
            {
                return dao.Update(info);
            }
            // Reached for a new INX and for a given INX not stored yet.
            return dao.Insert(info);
        }

        public int DeleteCarryGzdItemInfo(B2C_CARRYGZDITEMInfo info)
        {
            return _dataProvider.GetDao().Delete(Clean(info));
        }

        #endregion

        #region 承运商/快递公司/自提点/部门

        public DataTable GetCarryTable(string carryid, string carrymc)
        {
            string sql = "select CARRYID,CARRYMC from B2C_CARRY where 1=1";
            if (!string.IsNullOrEmpty(carryid)) sql += " and CARRYID=:CARRYID";
            if (!string.IsNullOrEmpty(carrymc)) sql += " and CARRYMC like '%'||:CARRYMC||'%'";
            return _dataProvider.ExecuteTable(sql + " order by CARRYID", new { CARRYID = carryid, CARRYMC = carrymc });
        }

        public List<B2C_CARRYCOMPANYInfo> GetCarryCompanyList(B2C_CARRYCOMPANYInfo info)
        {
            return GetObjectList(Clean(info));
        }

        /// <summary>有效的快递公司，ptype为承运商时只取其下的</summary>
        public DataTable getphcompany(string ptype)
        {
            // A null YXBJ counts as not valid; ID is returned under the alias PSGSSJ, the column
            // name waybills and orders use for the actual company.
            string sql = "select ID PSGSSJ,MC,KDJKDM,CARRYID from B2C_CARRYCOMPANY where nvl(YXBJ,0)=1";
            if (!string.IsNullOrEmpty(ptype)) sql += " and CARRYID=:PTYPE";
            return _dataProvider.ExecuteTable(sql + " order by ID", new { PTYPE = ptype });
        }

        public List<B2C_ZTDDDEFInfo> GetZtddList(B2C_ZTDDDEFInfo info)
        {
            return GetObjectList(Clean(info));
        }

        public DataTable getdata()
        {
            return _dataProvider.ExecuteTable("select DEPTID,BMDM,DEPT_NAME,MJBZ from BM order by BMDM");
        }

        #endregion

        #region 快递单

        public T ExecProc<T>(string procName, T info, ref string msg) where T : class
        {
            try
            {
                return (T)_dataProvider.ExecuteProcedure(procName, typeof(T), info);
            }
            catch (Exception ex)
            {
                // Failures reach the caller through msg and a null result instead of an exception.
                msg = ex.Message;
                _log.Error(procName + " ERROR--", ex);
                return null;
            }
        }

        public int SaveCarrayDDZL(string kdjlbh, string ddzl)
        {
            // An empty weight is written as null, clearing the stored value.
            return _dataProvider.ExecuteNonQuery("update B2C_EXPRESS set DDZL=:DDZL where JLBH=:JLBH", new { DDZL = string.IsNullOrEmpty(ddzl) ? null : ddzl, JLBH = kdjlbh });
        }

        /// <summary>快递单及其订单记下实际快递公司(psgs为空或-1时不变)和重量</summary>
        public void SaveCarrayCompanyInfo(string kdjlbh, string psgs, string ddzl)
        {
            var p = new { PSGS = string.IsNullOrEmpty(psgs) || psgs == "-1" ? null : psgs, DDZL = string.IsNullOrEmpty(ddzl) ? null : ddzl, JLBH = kdjlbh };
            // nvl keeps the stored company or weight when its argument is null, so either one can
            // be updated alone.
            _dataProvider.ExecuteNonQuery("update B2C_EXPRESS set PSGSSJ=nvl(:PSGS,PSGSSJ),DDZL=nvl(:DDZL,DDZL) where JLBH=:JLBH", p);
            // Orders are matched by their waybill number KDJLBH and only take the company.
            _dataProvider.ExecuteNonQuery("update B2C_DHD set PSGSSJ=nvl(:PSGS,PSGSSJ) where KDJLBH=:JLBH", p);
        }

        /// <summary>快递单是否已向快递公司下单(psgs为空时任一快递公司)</summary>
        public bool IsExpressSP(string kdjlbh, string psgs)
        {
            string sql = "select count(1) CNT from B2C_EXPRESSKD where JLBH=:JLBH" + (string.IsNullOrEmpty(psgs) ? "" : " and PSGS=:PSGS");
            return Convert.ToInt32(_dataProvider.ExecuteTable(sql, new { JLBH = kdjlbh, PSGS = psgs }).Rows[0]["CNT"]) > 0;
        }

        /// <summary>向快递公司下单：以快递单的运单号登记(没有运单号时由快递公司按其接口代码和快递单号给出)，返回错误信息(成功为空)</summary>
        public string CreateOrder(string kdjlbh, string ddjlbh, string psgs, string companyCode)
        {
            // The two tables are joined without a condition between them, so a row comes back only
            // when both the waybill and the company exist.
            DataTable dt = _dataProvider.ExecuteTable("select E.PSDJH,C.MC,C.KDJKDM from B2C_EXPRESS E,B2C_CARRYCOMPANY C where E.JLBH=:JLBH and C.ID=:PSGS", new { JLBH = kdjlbh, PSGS = psgs });
            if (dt.Rows.Count == 0) return "快递单或快递公司不存在";
            string psdjh = dt.Rows[0]["PSDJH"].ToString();
            // Without a stored waybill number one is built from the company's interface code and
            // the waybill id padded to 10 digits: code "AB" and id "123" give "AB0000000123".
            if (psdjh == "") psdjh = dt.Rows[0]["KDJKDM"] + kdjlbh.PadLeft(10, '0');
            // Each call adds a row stamped with the database time, which GetKdOrderPsdjh and
            // GetExpressTrace use to find the latest order; the built number is not written back
            // to B2C_EXPRESS.
            _dataProvider.ExecuteNonQuery("insert into B2C_EXPRESSKD (JLBH,PSGS,PSDJH,DDJLBH,COMPANYCODE,XDSJ) values (:JLBH,:PSGS,:PSDJH,:DDJLBH,:COMPANYCODE,sysdate)",
                new { JLBH = kdjlbh, PSGS = psgs, PSDJH = psdjh, DDJLBH = ddjlbh, COMPANYCODE = companyCode });
            return "";
        }

        /// <summary>快递单最近一次下单登记的运单号，未下单为null</summary>
        public string GetKdOrderPsdjh(string kdjlbh)
        {
            DataTable dt = _dataProvider.ExecuteTable("select PSDJH from B2C_EXPRESSKD where JLBH=:JLBH order by XDSJ desc", new { JLBH = kdjlbh });
            // Rows are sorted newest first, so the first row is the latest order.
            return dt.Rows.Count == 0 ? null : dt.Rows[0]["PSDJH"].ToString();
        }

        /// <summary>按快递公司接口代码和运单号取快递单的配货、下单、发货时间</summary>
        public DataTable GetExpressTrace(string kdjkdm, string psdjh)
        {
            // The company is the actual one (PSGSSJ) when set, otherwise the planned PSGS; XDSJ is
            // the latest order time for the waybill.
            string sql = @"select C.MC,to_char(E.PHRQ,'yyyy-mm-dd hh24:mi:ss') PHRQ,to_char(E.FHRQ,'yyyy-mm-dd hh24:mi:ss') FHRQ,
                (select to_char(max(K.XDSJ),'yyyy-mm-dd hh24:mi:ss') from B2C_EXPRESSKD K where K.JLBH=E.JLBH) XDSJ
                from B2C_EXPRESS E,B2C_CARRYCOMPANY C where C.ID=nvl(E.PSGSSJ,E.PSGS) and C.KDJKDM=:KDJKDM and E.PSDJH=:PSDJH";
            return _dataProvider.ExecuteTable(sql, new { KDJKDM = kdjkdm, PSDJH = psdjh });
        }

        /// <summary>导入订单的运单号：订单及其快递单</summary>
        public int UpdateOrderPsdjh(string jlbh, string psdjh)
        {
            var p = new { JLBH = jlbh, PSDJH = psdjh };
            // The waybill is updated through the order's KDJLBH before the order itself; the
            // return value counts updated order rows only.
            _dataProvider.ExecuteNonQuery("update B2C_EXPRESS set PSDJH=:PSDJH where JLBH=(select KDJLBH from B2C_DHD where JLBH=:JLBH)", p);
            return _dataProvider.ExecuteNonQuery("update B2C_DHD set PSDJH=:PSDJH where JLBH=:JLBH", p);
        }

        #endregion
    }
}
