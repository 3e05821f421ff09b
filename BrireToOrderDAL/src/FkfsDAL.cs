/*
 * Reads and writes payment-method data on an Oracle database: payment methods and their items, the
 * bank chosen for an order, coupon definitions, store records, ERP payment-method mappings and
 * split-payment records. Some methods build SQL text and run it through the inherited
 * _dataProvider. Others pass entity objects to the provider's ExecuteObject or to a DAO from
 * GetDao. Text values joined into SQL go through Escape first. The paged list methods first run a
 * count over the same conditions, return the total through a ref parameter, and then fetch the
 * requested page.
 */
using BrireTo.Order.EntifyModel;
using DataProvider;
using System;
using System.Collections.Generic;
using System.Data;
namespace BrireTo.Order.DAL
{
	public class FkfsDAL : BaseDAL
	{
		/// <summary>
		/// Doubles every single quote so the value stays inside a quoted SQL literal; for example,
		/// O'Neil becomes O''Neil. A null value gives an empty string, so the filter compares
		/// against ''.
		/// </summary>
		private static string Escape(object value)
		{
			return value == null ? "" : value.ToString().Replace("'", "''");
		}
		public DataTable MakeMobileBankTable()
		{
			// Builds each image path from the config rows with jlbh 301 and 302, joined by '//'
			// and followed by FKFS/<ID>.jpg. Oracle's || treats a null as empty, so a missing
			// config row drops that part of the path. Only rows with isshow=1 and type=3 are
			// returned, ordered by inx.
			string sql = "select ID,NAME MC,'http://'||(select CUR_VAL from b2c_bfconfig where jlbh=301) || '//' || (select CUR_VAL from b2c_bfconfig where jlbh=302)||'//'||'FKFS/' || ID || '.jpg' img_Dir,ZFTYPE from B2c_fkfs where isshow=1 and type =3 order by inx";
			return this._dataProvider.ExecuteTable(sql);
		}
		public DataTable GetB2C_FKFSITEMDt(string BankId)
		{
			// BankId is bound through the :ID parameter, taken from the property of the anonymous
			// object, and is not concatenated into the SQL.
			string sql = "select * from  B2C_FKFSITEM where id=:ID";
			return this._dataProvider.ExecuteTable(sql, new
			{
				ID = BankId
			});
		}
		public void Pay_FKFS_BANK(B2C_DHDFKFS_BANKInfo bankinfo)
		{
			// Deletes the stored row for the same order (DHDBH) and bank (BANKID) before
			// inserting, so saving again replaces that row. The delete template also sets STATUS
			// to "0".
			this._dataProvider.ExecuteObject(DataProvider.SQLType.Delete, new B2C_DHDFKFS_BANKInfo
			{
				BANKID = bankinfo.BANKID,
				DHDBH = bankinfo.DHDBH,
				STATUS = "0"
			});
			this._dataProvider.ExecuteObject(DataProvider.SQLType.Insert, bankinfo);
		}
		public DataTable GetB2CDHDFKFSBank(string dhdbh)
		{
			DataProvider.ExcuteReturn exreturn = this._dataProvider.ExecuteObject(DataProvider.SQLType.Select, new B2C_DHDFKFS_BANKInfo
			{
				DHDBH = dhdbh
			});
			return exreturn.ResultDt;
		}
		public void UpdateB2CDHDFKFS_BankStatus(string dhdbh, string bankid, string zfdbh, string status)
		{
			B2C_DHDFKFS_BANKInfo obj = new B2C_DHDFKFS_BANKInfo
			{
				BANKID = bankid,
				DHDBH = dhdbh,
				ZFDBH = zfdbh,
				STATUS = status
			};
			this._dataProvider.ExecuteObject(DataProvider.SQLType.Update, obj);
		}
		/// <summary>
		/// When fkfstype is a comma list such as "1,3", the caller's object gets TYPE set to each
		/// entry in turn. One query runs per entry and the results are appended in list order, so a
		/// repeated entry repeats its rows. Afterwards the object's TYPE holds the last entry.
		/// </summary>
		public List<B2C_FKFSInfo> GetFkfsList(B2C_FKFSInfo b2c_fkfsinfo, string fkfstype)
		{
			List<B2C_FKFSInfo> result = new List<B2C_FKFSInfo>();
			DataProvider.DAO dao = this._dataProvider.GetDao();
			object[] list;
			if (!string.IsNullOrEmpty(fkfstype))
			{
				for (int i = 0; i < fkfstype.Split(new char[]
				{
					','
				}).Length; i++)
				{
					b2c_fkfsinfo.TYPE = fkfstype.Split(new char[]
					{
						','
					})[i];
					list = dao.SelectList(b2c_fkfsinfo);
					object[] array = list;
					for (int j = 0; j < array.Length; j++)
					{
						// The as cast yields null for an element of another type, and that null is
						// still added to the list.
						B2C_FKFSInfo m = array[j] as B2C_FKFSInfo;
						result.Add(m);
					}
				}
			}
			else
			{
				list = dao.SelectList(b2c_fkfsinfo);
				object[] array = list;
				for (int j = 0; j < array.Length; j++)
				{
					B2C_FKFSInfo m = array[j] as B2C_FKFSInfo;
					result.Add(m);
				}
			}
			return result;
		}
		public List<YHQDEFInfo> GetYHQDEF(YHQDEFInfo b2c_fkfsinfo)
		{
			List<YHQDEFInfo> result = new List<YHQDEFInfo>();
			DataProvider.DAO dao = this._dataProvider.GetDao();
			object[] list = dao.SelectList(b2c_fkfsinfo);
			object[] array = list;
			for (int i = 0; i < array.Length; i++)
			{
				YHQDEFInfo m = array[i] as YHQDEFInfo;
				result.Add(m);
			}
			return result;
		}
		public DataTable initYHQ()
		{
			string sql = "SELECT YHQID,YHQMC FROM YHQDEF ORDER BY YHQID";
			return this._dataProvider.ExecuteTable(sql, null);
		}
		public List<B2C_MDDYInfo> GetMDDY(B2C_MDDYInfo mddy)
		{
			List<B2C_MDDYInfo> result = new List<B2C_MDDYInfo>();
			DataProvider.DAO dao = this._dataProvider.GetDao();
			object[] list = dao.SelectList(mddy);
			object[] array = list;
			for (int i = 0; i < array.Length; i++)
			{
				B2C_MDDYInfo m = array[i] as B2C_MDDYInfo;
				result.Add(m);
			}
			return result;
		}
		/// <summary>
		/// The count query and the page query share sqlcon. The order by is appended only after
		/// counting. Oracle returns the unquoted alias cnt as CNT, so the row is read as "CNT".
		/// Note that the paging overload takes pagesize before pageindex.
		/// </summary>
		public DataTable ShowB2cFkfs(int pageindex, int pagesize, B2C_FKFSInfo fkinfo, ref int count)
		{
			string sqlc = "select f.id,\r\n                               f.NAME,\r\n                               f.TYPE FKTYPE,\r\n                               f.ISSHOW,          \r\n                               f.TARGET,\r\n                               f.SXFBL,\r\n                               f.URL,                                    \r\n                               f.ISYHQ,\r\n                               f.JYQBJ, \r\n                               f.yhqid,        \r\n                               f.FTLX,\r\n                               f.YHQLX,\r\n                               (SELECT YHQMC FROM YHQDEF Y WHERE f.yhqid=Y.YHQID) YHQMC     \r\n                          from b2c_fkfs f\r\n                          where 1=1 ";
			string sqlcnt = "select count(1) cnt from b2c_fkfs f where 1=1 ";
			string sqlcon = "";
			if (fkinfo != null)
			{
				if (!string.IsNullOrEmpty(fkinfo.ID))
				{
					sqlcon += " and f.id='" + Escape(fkinfo.ID) + "'";
				}
				if (!string.IsNullOrEmpty(fkinfo.NAME))
				{
					sqlcon = sqlcon + " and  f.name like '%" + Escape(fkinfo.NAME) + "%'";
				}
				if (!string.IsNullOrEmpty(fkinfo.TYPE))
				{
					sqlcon = sqlcon + " and f.type='" + Escape(fkinfo.TYPE) + "'";
				}
				if (!string.IsNullOrEmpty(fkinfo.ISSHOW))
				{
					sqlcon = sqlcon + " and f.isshow='" + Escape(fkinfo.ISSHOW) + "'";
				}
				if (!string.IsNullOrEmpty(fkinfo.YHQLX))
				{
					sqlcon = sqlcon + " and f.yhqlx='" + Escape(fkinfo.YHQLX) + "'";
				}
			}
			count = Convert.ToInt32(this._dataProvider.ExecuteTable(sqlcnt + sqlcon).Rows[0]["CNT"]);
			sqlcon += " order by id ";
			return this._dataProvider.ExecuteTable(pagesize, pageindex, sqlc + sqlcon, null);
		}
		public DataTable getallfkfs()
		{
			string sqls = "SELECT id,name FROM B2C_FKFS ORDER BY ID";
			return this._dataProvider.ExecuteTable(sqls, null);
		}
		public List<B2C_FKFSInfo> GetB2C_FKFS(B2C_FKFSInfo b2c_fkfsinfo)
		{
			List<B2C_FKFSInfo> result = new List<B2C_FKFSInfo>();
			DataProvider.DAO dao = this._dataProvider.GetDao();
			object[] list = dao.SelectList(b2c_fkfsinfo);
			object[] array = list;
			for (int i = 0; i < array.Length; i++)
			{
				B2C_FKFSInfo m = array[i] as B2C_FKFSInfo;
				result.Add(m);
			}
			return result;
		}
		public List<B2C_FKFSITEMInfo> GetB2C_FKFSItemInfo(B2C_FKFSITEMInfo info)
		{
			List<B2C_FKFSITEMInfo> result = new List<B2C_FKFSITEMInfo>();
			DataProvider.DAO dao = this._dataProvider.GetDao();
			object[] list = dao.SelectList(info);
			object[] array = list;
			for (int i = 0; i < array.Length; i++)
			{
				B2C_FKFSITEMInfo m = array[i] as B2C_FKFSITEMInfo;
				result.Add(m);
			}
			return result;
		}
		/// <summary>
		/// Deletes the payment method by ID, then its ERP mapping rows by B2CFKFS, through one DAO.
		/// Any exception is swallowed and reported as false.
		/// </summary>
		public bool DeleteB2C_FKFS(string id)
		{
			bool result;
			try
			{
				B2C_FKFSInfo fkinfo = new B2C_FKFSInfo();
				B2C_FKFSDZInfo dzinfo = new B2C_FKFSDZInfo();
				fkinfo.ID = id;
				dzinfo.B2CFKFS = id;
				DataProvider.DAO dao = this._dataProvider.GetDao();
				dao.Delete(fkinfo);
				dao.Delete(dzinfo);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// An empty ID means a new record: a number is drawn from GetBHZT with the key
		/// "B2C_HYJFCXD", then the record is inserted. Otherwise the record is updated, and jlbh
		/// keeps the ID that was passed in. The int returned is whatever Insert or Update returned.
		/// </summary>
		public int SaveB2C_FKFS(B2C_FKFSInfo info, out string jlbh)
		{
			int isSuccess = 0;
			jlbh = info.ID;
			DataProvider.DAO dao = this._dataProvider.GetDao();
			if (string.IsNullOrEmpty(info.ID))
			{
				info.ID = this.GetBHZT("B2C_HYJFCXD").ToString();
				jlbh = info.ID;
				isSuccess = dao.Insert(info);
			}
			else
			{
				isSuccess = dao.Update(info);
			}
			return isSuccess;
		}
		/// <summary>
		/// Works like SaveB2C_FKFS, but draws new numbers under "B2C_FKFS" and sets infoid after
		/// either branch.
		/// </summary>
		public int SaveFKFSInfo(B2C_FKFSInfo info, out string infoid)
		{
			int isSuccess = 0;
			DataProvider.DAO dao = this._dataProvider.GetDao();
			if (string.IsNullOrEmpty(info.ID))
			{
				info.ID = this.GetBHZT("B2C_FKFS").ToString();
				isSuccess = dao.Insert(info);
			}
			else
			{
				isSuccess = dao.Update(info);
			}
			infoid = info.ID;
			return isSuccess;
		}
		/// <summary>
		/// _yinfo identifies the existing mapping and info carries the new values. If any row
		/// matches _yinfo, rows with _yinfo's SHDM and B2CFKFS get info's ERPFKFS and ERPNAME.
		/// Otherwise info is inserted as a new row.
		/// </summary>
		public int SaveErpDz(B2C_FKFSDZInfo info, B2C_FKFSDZInfo _yinfo)
		{
			DataProvider.DAO dao = this._dataProvider.GetDao();
			int isSuccess = dao.SelectCnt(_yinfo);
			int result = 0;
			string sql = "";
			if (isSuccess > 0)
			{
				sql = string.Concat(new string[]
				{
					"UPDATE B2C_FKFSDZ SET ERPFKFS='",
					Escape(info.ERPFKFS),
					"',ERPNAME='",
					Escape(info.ERPNAME),
					"' WHERE SHDM='",
					Escape(_yinfo.SHDM),
					"' AND B2CFKFS='",
					Escape(_yinfo.B2CFKFS),
					"'"
				});
				result = this._dataProvider.ExecuteNonQuery(sql, null);
			}
			else
			{
				result = dao.Insert(info);
			}
			return result;
		}
		public int GetB2C_DHDFKFSCnt(B2C_DHDFKFSInfo info)
		{
			DataProvider.DAO dao = this._dataProvider.GetDao();
			return dao.SelectCnt(info);
		}
		public int InsertB2C_DHDFKFInfo(B2C_DHDFKFSInfo info)
		{
			// Returns 0 without touching the database when info is null or when JLBH or FKFS is
			// empty.
			if (info == null || string.IsNullOrEmpty(info.JLBH) || string.IsNullOrEmpty(info.FKFS))
			{
				return 0;
			}
			DataProvider.DAO dao = this._dataProvider.GetDao();
			return dao.Insert(info);
		}
		public DataTable GetJFDHList(int pageSize, int pageIndex, string crmmdid, string dhdbh, string status, ref int cnt)
		{
			// The joins to SPXSM and B2C_MDDY are inner joins, so redemption records with no
			// matching product or store are left out of both the count and the page.
			string sql = "select D.DHDBH,D.CRMMDID,M.MDMC,D.JF,D.XSMSP_ID,S.NAME AS SPNAME,to_char(D.DHSJ,'yyyy-mm-dd hh24:mi:ss') DHSJ,D.STATUS FROM B2C_JFDHJL D,SPXSM S,B2C_MDDY M WHERE 1=1";
			sql += " and D.XSMSP_ID=S.XSMSP_ID AND D.CRMMDID =M.CRMMDID";
			if (!string.IsNullOrEmpty(crmmdid))
			{
				sql = sql + " and D.CRMMDID='" + Escape(crmmdid) + "'";
			}
			if (!string.IsNullOrEmpty(dhdbh))
			{
				sql = sql + " and D.DHDBH='" + Escape(dhdbh) + "'";
			}
			if (!string.IsNullOrEmpty(status))
			{
				sql = sql + " and D.STATUS='" + Escape(status) + "'";
			}
			// The count wraps the filtered query as a subquery. If no row comes back, cnt keeps
			// the value the caller passed in.
			DataTable dt = this._dataProvider.ExecuteTable("SELECT COUNT(1) FROM (" + sql + ")");
			if (dt != null && dt.Rows.Count > 0)
			{
				cnt = int.Parse(dt.Rows[0][0].ToString());
			}
			return this._dataProvider.ExecuteTable(pageSize, pageIndex, sql, null);
		}
		public DataTable GetFZJLList(int pageSize, int pageIndex, string wldw, string wldwmc, string dhdbh, string shqk, string fkrq_s, string fkrq_e, ref int cnt)
		{
			// GYSFZJEMX joins each item of the record as WLDWMC(amount元), using the fm999990.9999
			// format, through wm_concat. Because D is inner-joined to B2C_FZJLITEM M, a record
			// with several items yields one row per item.
			string sql = "SELECT D.JLBH,\r\n                         D.DHDBH,\r\n                         D.GYSHJJE,\r\n                         D.PTYLJE,\r\n                         (SELECT wm_concat(I.WLDWMC || '(' ||\r\n                         to_char(I.GYSJE, 'fm999990.9999') || '元)') \r\n                         FROM B2C_FZJLITEM I\r\n                         WHERE I.JLBH = D.JLBH) GYSFZJEMX,\r\n                         to_char(D.DJSJ,'yyyy-mm-dd hh24:mi:ss') DJSJ,\r\n                         to_char(D.SHRQ,'yyyy-mm-dd hh24:mi:ss') SHRQ,\r\n                         D.CWSHR,\r\n                         D.YHPCH\r\n                         FROM B2C_FZJL D,B2C_FZJLITEM M,B2C_DHD B\r\n                         WHERE\r\n                         D.JLBH=M.JLBH AND D.DHDBH=B.JLBH";
			if (!string.IsNullOrEmpty(wldw))
			{
				sql = sql + " and M.wldw='" + Escape(wldw) + "'";
			}
			if (!string.IsNullOrEmpty(wldwmc))
			{
				sql = sql + " and M.wldwmc like '%" + Escape(wldwmc) + "%'";
			}
			if (!string.IsNullOrEmpty(dhdbh))
			{
				sql = sql + " and d.dhdbh='" + Escape(dhdbh) + "'";
			}
			if (!string.IsNullOrEmpty(shqk))
			{
				sql = sql + " and D.STATUS='" + Escape(shqk) + "'";
			}
			if (!string.IsNullOrEmpty(fkrq_s))
			{
				// fkrq_s and fkrq_e must be strings in yyyy-mm-dd hh24:mi:ss form for to_date to
				// parse them. Both bounds are inclusive.
				sql = sql + " and b.fkrq>= to_date('" + Escape(fkrq_s) + "','yyyy-mm-dd hh24:mi:ss')";
			}
			if (!string.IsNullOrEmpty(fkrq_e))
			{
				sql = sql + " and b.fkrq<= to_date('" + Escape(fkrq_e) + "','yyyy-mm-dd hh24:mi:ss')";
			}
			sql += " order by d.jlbh desc";
			// The count subquery keeps the order by that was appended above.
			DataTable dt = this._dataProvider.ExecuteTable("SELECT COUNT(1) FROM (" + sql + ")");
			if (dt != null && dt.Rows.Count > 0)
			{
				cnt = int.Parse(dt.Rows[0][0].ToString());
			}
			return this._dataProvider.ExecuteTable(pageSize, pageIndex, sql, null);
		}
		public void FZSH(string jlbhlist, string name)
		{
			string sql = "";
			if (!string.IsNullOrEmpty(jlbhlist))
			{
				List<string> items = new List<string>();
				// Splits the comma list and trims spaces and surrounding single quotes, then skips
				// empty parts and re-quotes each value; for example, "'A1', B2" becomes 'A1','B2'.
				foreach (string item in jlbhlist.Split(new char[]
				{
					','
				}))
				{
					string jlbh = item.Trim().Trim(new char[]
					{
						'\''
					});
					if (jlbh.Length > 0)
					{
						items.Add("'" + Escape(jlbh) + "'");
					}
				}
				// Marks the listed records with status 1, sets shrq to the database's sysdate, and
				// records name as CWSHR.
				sql += "update b2c_fzjl set status=1,shrq=sysdate,CWSHR='" + Escape(name) + "' where jlbh in (" + string.Join(",", items) + ")";
			}
			// When jlbhlist is empty, sql is still "" at this point and is passed to
			// ExecuteNonQuery as is.
			this._dataProvider.ExecuteNonQuery(sql, null);
		}
		public DataTable GetErpDz(string fkfsid)
		{
			// The (+) outer joins keep every payment method even when it has no mapping; SHDM,
			// SKFSMC and SKFSID are then null.
			string sql = "SELECT B.ID B2CFKFS,D.SHDM,E.SKFSMC,E.SKFSID FROM B2C_FKFS B, ERP_SKFS E, B2C_FKFSDZ D WHERE B.ID=D.B2CFKFS(+) AND D.ERPFKFS=E.SKFSID(+) AND D.SHDM=E.SHDM(+)";
			if (!string.IsNullOrEmpty(fkfsid))
			{
				sql = sql + " AND B.ID='" + Escape(fkfsid) + "'";
			}
			return this._dataProvider.ExecuteTable(sql, null);
		}
		public DataTable GetErpskfs(string shdm)
		{
			// Without shdm, every ERP payment method is returned.
			string sql = "SELECT SKFSID,SKFSMC FROM ERP_SKFS";
			if (!string.IsNullOrEmpty(shdm))
			{
				sql = sql + " WHERE SHDM='" + Escape(shdm) + "'";
			}
			return this._dataProvider.ExecuteTable(sql, null);
		}
	}
}
