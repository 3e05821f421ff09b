/*
 * Reads and writes member shipping addresses and member passwords by building SQL text and running
 * it through the inherited _dataProvider. Every caller value goes through Escape before it is
 * placed inside a quoted literal. Addresses are keyed by HYID plus INX, and MRSHRBJ marks the
 * default one. The save, default-setting and repair methods together aim to leave one default row
 * per member; GetSHDZINX numbers new rows from 0, while SaveUserAddress numbers them from 1.
 */
using BrireTo.Order.EntifyModel;
using System;
using System.Data;
namespace BrireTo.Order.DAL
{
	public class FrontMemberDal : BaseDAL
	{
		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal, so O'Neil
		/// becomes O''Neil; null becomes an empty string.
		/// </summary>
		private static string Escape(object value)
		{
			return value == null ? "" : value.ToString().Replace("'", "''");
		}
		public DataTable GetUserAddressList(string hyid)
		{
			if (string.IsNullOrEmpty(hyid))
			{
				return null;
			}
			// SFNAME joins the MC of the district rows whose CODE equals the first 2, 4 and 6
			// characters of SHRSF, so SHRSF 110105 looks up 11, 1101 and 110105. EDITKEY joins the
			// row's fields with '&'.
			string sql = "select HYID,INX,SHRMC,SHRADDRESS,SHRPOST,SHRPHONE,SHRMPHONE,MRSHRBJ,SHRSF,SFZHM,\r\n                         (HYID || '&' || INX||'&'||SHRMC||'&'||SHRSF||'&'||SHRADDRESS||'&'||SHRPOST||'&'||SHRPHONE||'&'||SHRMPHONE||'&'||SFZHM) EDITKEY,\r\n                         ((select MC from b2c_district where CODE = substr(S.SHRSF,0,2)) ||\r\n                         (select MC from b2c_district where CODE = substr(S.SHRSF,0,4)) ||\r\n                         (select MC from b2c_district where CODE = substr(S.SHRSF,0,6))) SFNAME\r\n                         from B2C_USERADDRESS S where HYID = '" + Escape(hyid) + "' order by inx";
			return this._dataProvider.ExecuteTable(sql);
		}
		/// <summary>
		/// Unlike the string overload, this returns an empty table rather than null when HYID is
		/// missing, and SFNAME puts '*' between the district names.
		/// </summary>
		public DataTable GetUserAddressList(B2C_USERADDRESSInfo info)
		{
			DataTable dt = new DataTable();
			string sql = "select HYID,INX,SHRMC,SHRADDRESS,SHRPOST,SHRPHONE,SHRMPHONE,MRSHRBJ,SHRSF,SFZHM,\r\n                         (HYID || '&' || INX||'&'||SHRMC||'&'||SHRSF||'&'||SHRADDRESS||'&'||SHRPOST||'&'||SHRPHONE||'&'||SHRMPHONE||'&'||SFZHM) EDITKEY,\r\n                         ((select MC from b2c_district where CODE = substr(S.SHRSF,0,2)) || '*' ||\r\n                         (select MC from b2c_district where CODE = substr(S.SHRSF,0,4)) || '*'  ||\r\n                         (select MC from b2c_district where CODE = substr(S.SHRSF,0,6))) SFNAME\r\n                         from B2C_USERADDRESS S where 1=1";
			if (string.IsNullOrEmpty(info.HYID))
			{
				return dt;
			}
			sql = sql + " and HYID='" + Escape(info.HYID) + "'";
			if (!string.IsNullOrEmpty(info.MRSHRBJ))
			{
				sql = sql + " and MRSHRBJ='" + Escape(info.MRSHRBJ) + "'";
			}
			if (!string.IsNullOrEmpty(info.INX))
			{
				sql = sql + " and INX='" + Escape(info.INX) + "'";
			}
			sql += " order by inx";
			dt = this._dataProvider.ExecuteTable(sql);
			return dt;
		}
		public DataTable GetDistrict(string code, string len)
		{
			// CHILDNUM counts the districts whose longer code starts with this row's code.
			string sql = "SELECT CODE,MC,HDFKBJ,ZONE,(SELECT COUNT(1) FROM b2c_district B WHERE B.CODE LIKE A.CODE || '%' AND length(b.code)>length(a.code)) CHILDNUM from B2C_DISTRICT A";
			DataTable dt = this._dataProvider.ExecuteTable(sql);
			// All districts are loaded, and then the rows are filtered in memory by trimmed code
			// length and code prefix.
			DataRow[] wheredr = dt.Select("len(trim(CODE))=" + len + " and CODE like '" + code + "%'");
			// Clone keeps the columns but no rows, so a caller gets an empty table with the same
			// schema when nothing matches.
			DataTable dt1 = dt.Clone();
			if (wheredr != null && wheredr.Length > 0)
			{
				dt1 = wheredr.CopyToDataTable<DataRow>();
			}
			return dt1;
		}
		public bool SaveUserAddress(B2C_USERADDRESSInfo info, ref string rmsg)
		{
			int isSuccess = 0;
			if (info != null)
			{
				if (string.IsNullOrEmpty(info.HYID))
				{
					rmsg = "会员ID为空";
					return false;
				}
				// A given INX that already exists is updated. Otherwise it is inserted, and it
				// becomes the default only when INX is "0".
				if (!string.IsNullOrEmpty(info.INX))
				{
					string csql = "SELECT * FROM B2C_USERADDRESS WHERE HYID='" + Escape(info.HYID) + "' and INX='" + Escape(info.INX) + "'";
					DataTable dt = this._dataProvider.ExecuteTable(csql);
					if (dt != null && dt.Rows.Count > 0)
					{
						isSuccess = this.UpdateObject<B2C_USERADDRESSInfo>(info);
					}
					else
					{
						if (info.INX == "0")
						{
							info.MRSHRBJ = "1";
						}
						else
						{
							info.MRSHRBJ = "0";
						}
						isSuccess = this.InsertObject<B2C_USERADDRESSInfo>(info);
					}
				}
				else
				{
					// With no INX, the next index is max+1, which is 1 for a member's first
					// address. That first row is then marked as the default; later rows keep
					// whatever MRSHRBJ the caller set.
					string sql = "SELECT nvl(max(INX),0)+1 FROM B2C_USERADDRESS WHERE HYID='" + Escape(info.HYID) + "'";
					DataTable dt2 = this._dataProvider.ExecuteTable(sql);
					if (dt2 != null && dt2.Rows.Count > 0)
					{
						if (dt2.Rows[0][0].ToString() == "1")
						{
							info.MRSHRBJ = "1";
						}
						info.INX = dt2.Rows[0][0].ToString();
					}
					isSuccess = this.InsertObject<B2C_USERADDRESSInfo>(info);
				}
				if (isSuccess > 0)
				{
					return true;
				}
				rmsg = "保存失败";
				return false;
			}
			else
			{
				rmsg = "info对象为null";
			}
			return false;
		}
		public int UpdateMorenAddress(B2C_USERADDRESSInfo info)
		{
			int result = 0;
			// The chosen row is set first and all the member's other rows are cleared next; the
			// result adds both affected-row counts.
			string sql = "UPDATE B2C_USERADDRESS SET MRSHRBJ=1 WHERE HYID='" + Escape(info.HYID) + "' and INX='" + Escape(info.INX) + "'";
			result += this._dataProvider.ExecuteNonQuery(sql, null);
			string sql2 = "UPDATE B2C_USERADDRESS SET MRSHRBJ=0 WHERE HYID='" + Escape(info.HYID) + "' and INX<>'" + Escape(info.INX) + "'";
			result += this._dataProvider.ExecuteNonQuery(sql2, null);
			return result;
		}
		public int ModifyMorenAddress(string hyid)
		{
			string cursql = "SELECT * FROM B2C_USERADDRESS WHERE HYID='" + Escape(hyid) + "'";
			DataTable dt2 = this._dataProvider.ExecuteTable(cursql);
			if (dt2 != null && dt2.Rows.Count > 0)
			{
				// Runs only when the member has addresses: if none is flagged, the lowest INX
				// becomes the default. The method returns 1 when no update is needed.
				cursql += " and MRSHRBJ=1";
				DataTable dt = this._dataProvider.ExecuteTable(cursql);
				if (dt != null && dt.Rows.Count == 0)
				{
					string sql = "UPDATE B2C_USERADDRESS SET MRSHRBJ=1 WHERE HYID='" + Escape(hyid) + "' and INX=(SELECT MIN(INX) FROM B2C_USERADDRESS WHERE HYID='" + Escape(hyid) + "')";
					return this._dataProvider.ExecuteNonQuery(sql, null);
				}
			}
			return 1;
		}
		public int GetSHDZINX(string hyid)
		{
			// With max INX 3 this gives 4, and with no rows it gives 0.
			string sql = "SELECT nvl(max(inx),-1)+1 FROM b2c_useraddress where hyid='" + Escape(hyid) + "'";
			return int.Parse(this._dataProvider.ExecuteTable(sql).Rows[0][0].ToString());
		}
		public void ChangePwd(string phone, string pwd)
		{
			if (string.IsNullOrEmpty(phone))
			{
				return;
			}
			// The password is stored through the database function ENCRYPT_3KEY_MODE with argument
			// 1 and matched by mphone; an empty phone does nothing.
			string sql = "update b2c_hyxx set pwd=pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('" + Escape(pwd) + "',1) where mphone='" + Escape(phone) + "'";
			this._dataProvider.ExecuteNonQuery(sql, null);
		}
		public int ChangePwd(string userid, string pastpwd, string newpwd)
		{
			if (string.IsNullOrEmpty(userid))
			{
				return 0;
			}
			// The old password goes through the same function and is compared with the stored
			// value inside SQL. An unknown id gives a null that never compares equal, so flag is
			// 0.
			string sql = "select count(1) as flag from dual where (select pwd pwd1 from b2c_hyxx where id='" + Escape(userid) + "')=(select pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('" + Escape(pastpwd) + "',1) pwd2 from dual)";
			DataRow row = this._dataProvider.ExecuteTable(sql).Rows[0];
			if (int.Parse(row["flag"].ToString()) == 1)
			{
				sql = "update b2c_hyxx set pwd=pg_encrypt_decrypt.ENCRYPT_3KEY_MODE('" + Escape(newpwd) + "',1) where id='" + Escape(userid) + "'";
				this._dataProvider.ExecuteNonQuery(sql, null);
				// Returns 1 only after the update runs, and 0 when the id is empty or the old
				// password does not match.
				return 1;
			}
			return 0;
		}
	}
}
