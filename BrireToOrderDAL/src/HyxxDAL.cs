/*
 * Reads and writes the B2C_HYXX table and its related address, store, promotion and award tables.
 * Queries are built as SQL strings with named :parameters, bound from anonymous objects and run
 * through the inherited _dataProvider. Entity reads and writes go through DAO objects or the
 * inherited GetObject, InsertObject and IsExistObject helpers. Several lookups use only one
 * credential, in this order: MPHONE, then Email (upper-cased on both sides), then HykNo, then
 * Wool_name. The Send_JFAndYHQ overloads check each promotion row with JudgeIsBelongByGrp and
 * write B2C_HYJFBDD rows, while CanSendJF, CanSendJF_1 and ExitSendJFToday count those rows
 * against limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using BrireTo.Order.EntifyModel;
using DataProvider;

namespace BrireTo.Order.DAL
{
    /// <summary>
    /// Uses _dataProvider, _rMsg, GetObject, InsertObject, IsExistObject and GetBHZT without
    /// declaring them, so they come from BaseDAL. Some methods catch exceptions and report them
    /// through _rMsg or a ref/out message. Others let exceptions reach the caller.
    /// </summary>
    public class HyxxDAL : BaseDAL
    {
        /// <summary>
        /// Builds a count query and a paged row query with the same WHERE clauses, so cnt matches
        /// the rows being paged. Returns null and sets _rMsg when the condition object is null or
        /// any step throws. Otherwise it returns a list, which is empty when nothing matches.
        /// </summary>
        public List<B2C_HYXXInfo> GetHyxxList(int pageSize, int pageIndex, B2C_HYXXInfo oB2cHyxxInfo, ref int cnt)
        {
            try
            {
                if (oB2cHyxxInfo == null)
                {
                    this._rMsg = "条件对象是空值";
                    return null;
                }
                List<B2C_HYXXInfo> lst = new List<B2C_HYXXInfo>();
                B2C_HYXXInfo tmpB = new B2C_HYXXInfo();
                string sql = "select ID,WOOL_NAME,NAME,MPHONE,PHONE,TMPBJ,CRMHYK_NO,SEX,CRMHYID,VIPTYPE,SFZHM,EMAIL,JF,OPENID,CDNR,DRSJ from B2C_HYXX where 1=1 ";
                string cntSql = "select count(1) from B2C_HYXX where 1=1 ";
                if (oB2cHyxxInfo != null && !string.IsNullOrEmpty(oB2cHyxxInfo.ID))
                {
                    sql += " and ID =:ID";
                    cntSql += " and ID =:ID";
                }
                // A single WOOL_NAME value is matched three ways. It can appear anywhere in
                // WOOL_NAME, start NAME, or equal MPHONE exactly. For example, "138" matches a
                // WOOL_NAME containing 138, a NAME starting with 138, or an MPHONE that is exactly
                // 138.
                if (!string.IsNullOrEmpty(oB2cHyxxInfo.WOOL_NAME))
                {
                    sql += " and (WOOL_NAME like '%'||:WOOL_NAME1||'%' or NAME like :WOOL_NAME2||'%' or MPHONE=:WOOL_NAME3)";
                    cntSql += " and (WOOL_NAME like '%'||:WOOL_NAME1||'%' or NAME like :WOOL_NAME2||'%' or MPHONE=:WOOL_NAME3)";
                }
                if (!string.IsNullOrEmpty(oB2cHyxxInfo.MPHONE))
                {
                    sql += " and MPHONE=:MPHONE";
                    cntSql += " and MPHONE=:MPHONE";
                }
                // Each placeholder needs its own property, so the same WOOL_NAME value is bound
                // three times, as WOOL_NAME1, WOOL_NAME2 and WOOL_NAME3. The object carries all
                // five values even when their clauses were not appended.
                var param = new
                {
                    ID = oB2cHyxxInfo.ID,
                    WOOL_NAME1 = oB2cHyxxInfo.WOOL_NAME,
                    WOOL_NAME2 = oB2cHyxxInfo.WOOL_NAME,
                    WOOL_NAME3 = oB2cHyxxInfo.WOOL_NAME,
                    MPHONE = oB2cHyxxInfo.MPHONE
                };
                // cnt is passed by ref and only assigned when the count query returns a row. In
                // any other case the caller's value is left unchanged.
                DataTable tabletem = this._dataProvider.ExecuteTable(cntSql, param); //取会员总数
                if (tabletem != null && tabletem.Rows.Count > 0)
                {
                    // count(1) always returns a single row, and its first cell holds the total
                    // that matches the filters.
                    cnt = int.Parse(tabletem.Rows[0][0].ToString());
                }
                // The page size and page index are passed straight to the provider's paged
                // overload together with the filtered SQL.
                DataTable temp = this._dataProvider.ExecuteTable(pageSize, pageIndex, sql, param);//取对象
                if (temp != null)
                {
                    foreach (DataRow r in temp.Rows)
                    {
                        // Each column is read with ToString, so a database NULL becomes an empty
                        // string rather than null on the entity.
                        tmpB = new B2C_HYXXInfo
                        {
                            ID = r["ID"].ToString(),
                            WOOL_NAME = r["WOOL_NAME"].ToString(),
                            NAME = r["NAME"].ToString(),
                            MPHONE = r["MPHONE"].ToString(),
                            PHONE = r["PHONE"].ToString(),
                            TMPBJ = r["TMPBJ"].ToString(),
                            CRMHYID = r["CRMHYID"].ToString(),
                            CRMHYK_NO = r["CRMHYK_NO"].ToString(),
                            SEX = r["SEX"].ToString(),
                            VIPTYPE = r["VIPTYPE"].ToString(),
                            SFZHM = r["SFZHM"].ToString(),
                            EMAIL = r["EMAIL"].ToString(),
                            JF = r["JF"].ToString(),
                            OPENID = r["OPENID"].ToString(),
                            CDNR = r["CDNR"].ToString(),
                            DRSJ = r["DRSJ"].ToString()
                        };

                        lst.Add(tmpB);
                    }
                }

                return lst;
            }
            catch (Exception ex)
            {
                this._rMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// A flag of 1 filters by CRMHYK_NO, and any other flag value filters by MPHONE. The same
        /// empty-value and exception handling as GetHyxxList applies. The SELECT leaves out OPENID,
        /// CDNR and DRSJ, so those properties keep their defaults on the returned entities.
        /// </summary>
        public List<B2C_HYXXInfo> GetHyxxByCRMHYK_NO(int flag, string value)
        {
            try
            {
                //会员号1，手机2，
                if (string.IsNullOrEmpty(value))
                {
                    this._rMsg = "条件对象是空值";
                    return null;
                }
                List<B2C_HYXXInfo> lst = new List<B2C_HYXXInfo>();
                B2C_HYXXInfo tmpB = new B2C_HYXXInfo();
                string sql = "select ID,WOOL_NAME,NAME,MPHONE,PHONE,TMPBJ,CRMHYK_NO,SEX,CRMHYID,VIPTYPE,SFZHM,EMAIL,JF from B2C_HYXX where 1=1 ";
                DataTable temp = null;
                if (flag == 1)
                {
                    sql += " and CRMHYK_NO=:CRMHYK_NO";
                    // Both branches pass -1 as the page size and page index to the same overload
                    // that GetHyxxList uses for paging.
                    temp = this._dataProvider.ExecuteTable(-1, -1, sql, new { CRMHYK_NO = value });
                }
                else
                {
                    sql += " and MPHONE=:MPHONE";
                    temp = this._dataProvider.ExecuteTable(-1, -1, sql, new { MPHONE = value });
                }

                if (temp != null)
                {
                    foreach (DataRow r in temp.Rows)
                    {
                        tmpB = new B2C_HYXXInfo
                        {
                            ID = r["ID"].ToString(),
                            WOOL_NAME = r["WOOL_NAME"].ToString(),
                            NAME = r["NAME"].ToString(),
                            MPHONE = r["MPHONE"].ToString(),
                            PHONE = r["PHONE"].ToString(),
                            TMPBJ = r["TMPBJ"].ToString(),
                            CRMHYID = r["CRMHYID"].ToString(),
                            CRMHYK_NO = r["CRMHYK_NO"].ToString(),
                            SEX = r["SEX"].ToString(),
                            VIPTYPE = r["VIPTYPE"].ToString(),
                            SFZHM = r["SFZHM"].ToString(),
                            EMAIL = r["EMAIL"].ToString(),
                            JF = r["JF"].ToString()
                        };
                        lst.Add(tmpB);
                    }
                }

                return lst;

            }
            catch (Exception ex)
            {
                this._rMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Joins b2c_vipdef to b2c_hyxx on viptype. For a card number, it returns the card type,
        /// the b2c_vipdef name and the b2c_hyxx id.
        /// </summary>
        public DataTable GetVipCardName(string crmhyk_no)
        {
            string sql = "select A.viptype, A.name,B.id from b2c_vipdef A,b2c_hyxx B where A.viptype = B.viptype and B.crmhyk_no=:CRMHYK_NO";
            return _dataProvider.ExecuteTable(sql, new { CRMHYK_NO = crmhyk_no });
        }

        public DataTable GetZzFd()
        {
            // Returns rows from B2C_MDDY where XSBJ is 1 and LAT, LNG and ZZSKTNO are all present.
            // MDMC is renamed FDMC and ERPMDID is renamed FDBH. DISTINCT merges rows that are
            // identical across the selected columns.
            string sql = "select DISTINCT MDMC FDMC,ERPMDID as FDBH,SHDM,LAT,LNG,YYSJ1,YYSJ2,ADDRESS from B2C_MDDY WHERE XSBJ=1 AND LNG IS NOT NULL AND LAT IS NOT NULL AND ZZSKTNO IS NOT NULL ";
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable GetMd()
        {
            // Returns every b2c_mddy row, sorted by mdid.
            string sql = "select mddm,mdmc,address,zip,phone,kfphone,cz,email from b2c_mddy order by mdid";
            return _dataProvider.ExecuteTable(sql);
        }

        public DataTable GetShrxxList(string hyid, string mrbj)
        {
            // For each address, the SFMC subquery joins, with wm_concat, the names of the district
            // whose code is the full code or its 2-, 4- or 6-character prefix. Oracle treats
            // substr start 0 as 1. For code 110105 the prefixes are 11, 1101 and 110105. The
            // commas from wm_concat are replaced with underscores, and the subquery has no ORDER
            // BY.
            string sql = @"select u.hyid ID,
                               INX,
                               SHRMC,
                               SHRSF,
                               (select replace(wm_concat(mc), ',', '_')
                                  from b2c_district
                                 where code = d.code
                                    or code = substr(d.code, 0, 2)
                                    or code = substr(d.code, 0, 4)
                                    or code = substr(d.code, 0, 6)) SFMC,
                               SHRADDRESS,
                               SHRPOST,
                               SHRPHONE,
                               SHRMPHONE
                          from b2c_useraddress u, b2c_district d
                         where u.shrsf = d.code ";
            if (!string.IsNullOrEmpty(hyid))
            {
                sql += " and u.hyid=:HYID ";
            }
            // When mrbj is "0", the query filters on MRSHRBJ and sorts by inx. Any other non-empty
            // mrbj only filters. An empty mrbj adds no MRSHRBJ clause at all.
            if (!string.IsNullOrEmpty(mrbj) && mrbj == "0")
            {
                sql += " and MRSHRBJ=:MRBJ ";
                sql += " order by inx "; 
            }
            else if (!string.IsNullOrEmpty(mrbj))
            {
                sql += " and MRSHRBJ=:MRBJ ";
            }           

            // Both HYID and MRBJ are always bound, even when their clauses were not appended.
            DataTable temTable = _dataProvider.ExecuteTable(sql,new { HYID=hyid, MRBJ=mrbj});
            return temTable;
        }

        public bool Save_Address(B2C_USERADDRESSInfo userAInfo, ref string msg)
        {
            // Builds a probe entity that carries only HYID and counts matching rows with
            // DAO.SelectCnt. The count runs outside the try block, so its exceptions reach the
            // caller.
            DAO dao = new DAO(this._dataProvider);
            B2C_USERADDRESSInfo userInfo = new B2C_USERADDRESSInfo();
            userInfo.HYID = userAInfo.HYID;
            int cnt = dao.SelectCnt(userInfo);
            try
            {
                // Inserts only when the count is zero. The method returns true both after an
                // insert and when a row already exists and nothing is written. msg is set only
                // when the insert throws.
                if (cnt == 0)
                {
                    dao.Insert(userAInfo);
                }
                return true;
            }
            catch (Exception exp)
            {
                msg = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 获得人员信息中的特定职业的员工
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="key">查询键</param>
        /// <param name="rydm">员工代码</param>
        /// <returns></returns>
        public DataTable GetRyxxIndexOfType(string type, string key,string rydm)
        {
            // Filters ryxx by work_type. The RYDM clause is added whenever key differs from the
            // empty string, and that includes a null key.
            string sql = "select * from ryxx where work_type=:WORK_TYPE";
            if (key != "")
            {
                sql = sql + " and rydm=:RYDM";
               
            }
            return _dataProvider.ExecuteTable(sql, new { WORK_TYPE = type, RYDM = key });
        }

        /// <summary>
        /// 检查是否都是网站会员
        /// </summary>
        /// <param name="MPHONE"></param>
        /// <param name="Email"></param>
        /// <param name="HykNo"></param>
        /// <param name="Wool_name"></param>
        /// <param name="rmsg"></param>
        /// <returns></returns>
        public bool AllZFHYK(string MPHONE, string Email, string HykNo, string Wool_name, ref string rmsg)
        {
            // Uses the same credential order as the login lookups. Grouping by status returns one
            // row per distinct stored status, so a null status and a -1 status form two groups,
            // even though both display as -1.
            string sql = "select nvl(status,-1) from b2c_hyxx where 1=1 ";
            if (!string.IsNullOrEmpty(MPHONE))
            {
                sql += " and MPHONE=:MPHONE";
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                Email = Email.ToUpper();
                sql += " and upper(EMAIL)=:EMAIL";
            }
            else if (!string.IsNullOrEmpty(HykNo))
            {
                sql += " and  CRMHYK_NO=:HYKNO";
            }
            else
            {
                sql += " and WOOL_NAME=:WOOL_NAME";
            }
            sql += " group by status";
            DataTable t = _dataProvider.ExecuteTable(sql, new { MPHONE = MPHONE, EMAIL = Email, HYKNO = HykNo, WOOL_NAME = Wool_name });
            // Returns true and sets rmsg only when exactly one status group exists and it shows
            // -1. For example, statuses {null, null} give one row "-1" and return true. Statuses
            // {-1, 0}, or no matching rows, return false.
            if (t.Rows.Count == 1 && t.Rows[0][0].ToString() == "-1")
            {
                rmsg = "您已是网站会员，但卡号信息异常，请携带有效身份证件到客服中心查询，给您带来的不便，敬请谅解。";
                return true;
            }
            else
            {
                return false;
            }
        }



        public int UpdateDr(string id, string drsj)
        {
            // The scsj is null condition means only the first call sets scsj, and later calls
            // update nothing and return 0. The value comes from the drsj string, which must match
            // yyyy-mm-dd hh24:mi:ss.
            string sql = "update b2c_hyxx set scsj=to_date(:DRSJ,'yyyy-mm-dd hh24:mi:ss') where id=:ID and scsj is null";
            return _dataProvider.ExecuteNonQuery(sql, new { DRSJ = drsj, ID = id });
        }

        public int UpdateDj(string id, string djsj)
        {
            // nvl turns a null drcs into 0 before adding 1, so the first call stores 1. drsj is
            // overwritten on every call.
            string sql = "update b2c_hyxx set drcs=nvl(drcs,0)+1, drsj=to_date(:DJSJ,'yyyy-mm-dd hh24:mi:ss') where id=:ID";
            return _dataProvider.ExecuteNonQuery(sql, new { DJSJ = djsj, ID = id });
        }

        /// <summary>
        /// Combines UpdateDr and UpdateDj. scsj is set first from the application's current clock,
        /// and only if it is still null. The returned count comes only from the second statement,
        /// and the first statement's count is discarded.
        /// </summary>
        public int UpdateDr_Dj(string id, string drsj)
        {
            string sql = "update b2c_hyxx set drcs=nvl(drcs,0)+1, drsj=to_date(:DRSJ,'yyyy-mm-dd hh24:mi:ss') where id=:ID";
            string sql1 = "update b2c_hyxx set scsj=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss') where id=:ID and scsj is null";
            _dataProvider.ExecuteNonQuery(sql1, new { ID = id });
            return _dataProvider.ExecuteNonQuery(sql, new { DRSJ = drsj, ID = id });
        }

        //根据各种方式获取Card
        public DataTable GetCardByUserLogName(string MPHONE, string Email, string HykNo, string Wool_name, string pwd)
        {
            // NVL(B.STATUS,0) != -1 keeps rows whose status is null. This join uses B.HYKTYPE,
            // whereas GetVipCardName joins on viptype.
            string strSql = "SELECT A.VIPTYPE,b.crmhyk_no,A.NAME,B.ID,B.MPHONE,B.DRSJ,B.SCSJ,'' BINDSTATUS FROM B2C_VIPDEF A,B2C_HYXX B  WHERE  A.VIPTYPE=B.HYKTYPE AND NVL(B.STATUS,0)!=-1";
            if (!string.IsNullOrEmpty(MPHONE))
            {
                strSql += " and b.MPHONE=:MPHONE";
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                Email = Email.ToUpper();
                strSql += " and upper(b.EMAIL)=:EMAIL";
            }
            else if (!string.IsNullOrEmpty(HykNo))
            {
                strSql += " and  b.CRMHYK_NO=:HYKNO";
            }
            else
            {
                strSql += " and b.WOOL_NAME=:WOOL_NAME";
            }
            // The password clause is added only when pwd is non-empty. The input goes through
            // PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PWD,1), and the result is compared with the
            // stored pwd, which ChangePwd writes with the same function.
            if (!string.IsNullOrEmpty(pwd))
            {
                strSql += " and b.pwd=PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PWD,1)";
            }

            return this._dataProvider.ExecuteTable(strSql, new { MPHONE = MPHONE, EMAIL = Email, HYKNO = HykNo, WOOL_NAME = Wool_name, PWD = pwd });
        }
        
        /// <summary>
        /// 新增一个手机验证码绑定，
        /// </summary>
        public DataTable GetCardByUserPhone(string phone, string crmhyk_no)
        {
            // Keeps rows whose status is null or non-negative. Phone and card number are each
            // optional and are combined with AND. When both are empty, every such row is returned.
            string strSql = "SELECT b.crmhyk_no,B.ID,B.MPHONE,b.wool_name, B.DRSJ,B.SCSJ,b.email  FROM B2C_HYXX B  WHERE  NVL(b.STATUS,0)>=0";
            if (!string.IsNullOrEmpty(phone))
            {
                strSql += " and b.MPHONE=:MPHONE";
            }
            if (!string.IsNullOrEmpty(crmhyk_no))
            {
                strSql += " and b.crmhyk_no=:CRMHYK_NO";
            }
            return this._dataProvider.ExecuteTable(strSql, new { MPHONE = phone, CRMHYK_NO = crmhyk_no });
        }

        public DataTable UserLogin(string MPHONE, string Email, string HykNo, string Wool_name, string pwd)
        {
            StringBuilder sbSql = new StringBuilder();
            // Unlike GetCardByUserLogName, the password clause at the end is always appended,
            // whatever value pwd has.
            sbSql.Append("select A.CDNR,A.id,A.Email,A.wool_name,A.name,A.CRMHYID,A.HYKTYPE AS vipType,A.scsj,A.crmhyk_no,A.TMPBJ,A.MPHONE,A.OPENID from b2c_hyxx A where nvl(status,0)>=0 ");
            if (!string.IsNullOrEmpty(MPHONE))
            {
                sbSql.Append(" and a.MPHONE=:MPHONE");
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                Email = Email.ToUpper();
                sbSql.Append(" and upper(a.EMAIL)=:EMAIL");
            }
            else if (!string.IsNullOrEmpty(HykNo))
            {
                sbSql.Append(" and  a.CRMHYK_NO=:HYKNO");
            }
            else
            {
                sbSql.Append(" and a.WOOL_NAME=:WOOL_NAME");
            }
            sbSql.Append(" and A.pwd=PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PWD,1)");

            return this._dataProvider.ExecuteTable(sbSql.ToString(), new { MPHONE = MPHONE, EMAIL = Email, HYKNO = HykNo, WOOL_NAME = Wool_name, PWD = pwd });
        }

        //获取B2C_HYXXInfo 如进口
        public List<B2C_HYXXInfo> Get_HyxxInfo(B2C_HYXXInfo Info)
        {
            // Passes Info to DAO.SelectList, which uses it as the query template. Each result is
            // cast with as, so any object that is not a B2C_HYXXInfo becomes a null entry in the
            // list.
            List<B2C_HYXXInfo> ls = new List<B2C_HYXXInfo>();
            DAO dao = this._dataProvider.GetDao();
            object[] OS = dao.SelectList(Info);
            foreach (object Oid in OS)
            {
                ls.Add(Oid as B2C_HYXXInfo);

            }
            return ls;
        }

        /// <summary>
        /// 检查登录输入凭证是否存在
        /// </summary>
        /// <param name="MPHONE"></param>
        /// <param name="Email"></param>
        /// <param name="HykNo"></param>
        /// <param name="Wool_name"></param>
        /// 
        /// <returns>大于1表示多个会员,1表示存在，0：表示不存在</returns>
        public int CheckExist(string MPHONE, string Email, string HykNo, string Wool_name, 
            string crmhyk_no,out string outMsg,out B2C_HYXXInfo info)
        {
            // Returns the number of matching rows for the chosen credential, optionally also
            // narrowed by crmhyk_no. On exactly one match, info is loaded in full by ID through
            // Get_HyxxInfo. On several matches, info is null and outMsg gets a fixed message.
            outMsg = string.Empty;
            int cnt = 0;
            string sql = "SELECT * FROM B2C_HYXX WHERE 1=1 and nvl(STATUS,0)>=0 ";
            // These locals keep only the credential chosen below. The retry then uses that single
            // credential, and email keeps its original case because it is copied before ToUpper.
            string mphone = "";
            string email = "";
            string crmhyk = "";
            string woolname = "";
            if (!string.IsNullOrEmpty(MPHONE))
            {
                mphone = MPHONE;
                sql += " and MPHONE=:MPHONE";
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                email = Email;
                Email = Email.ToUpper();
                sql += " and upper(EMAIL)=:EMAIL";
            }
            else if (!string.IsNullOrEmpty(HykNo))
            {
                crmhyk = HykNo;
                sql += " and  CRMHYK_NO=:HYKNO";
            }
            else
            {
                woolname = Wool_name;
                sql += " and WOOL_NAME=:WOOL_NAME";
            }
            // When the chosen credential is HykNo, both clauses test the CRMHYK_NO column, so a
            // row must equal both values.
            if (!string.IsNullOrEmpty(crmhyk_no))
            {
                sql += " and  CRMHYK_NO=:CRMHYK_NO";
            }
            DataTable dt = this._dataProvider.ExecuteTable(sql, new { MPHONE = MPHONE, EMAIL = Email, HYKNO = HykNo, WOOL_NAME = Wool_name, CRMHYK_NO = crmhyk_no });

            if (dt.Rows.Count == 1)
            {
                B2C_HYXXInfo Entiy = new B2C_HYXXInfo();
                Entiy.ID = dt.Rows[0]["ID"].ToString();
                info = this.Get_HyxxInfo(Entiy)[0];
                cnt = 1;
            }
            else if (dt.Rows.Count > 1)
            {
                cnt = dt.Rows.Count;
                info = null;
                outMsg = "该手机对应多张卡,请用会员卡或或昵称邮件登录";
            }
            else
            {
                info = null;
                // When nothing matched and a crmhyk_no was given, the lookup is retried once with
                // the same credential and no crmhyk_no. For example, a phone plus a card number
                // that no row has together falls back to the phone alone. The retry passes "", so
                // the recursion stops there.
                if (!string.IsNullOrEmpty(crmhyk_no))
                {
                    return CheckExist(mphone, email, crmhyk, woolname, "", out outMsg, out info);
                }
            }
            return cnt;
        }

        /// <summary>
        /// Uses the same credential order and status filter as the overload above, but returns the
        /// matching rows themselves instead of a count.
        /// </summary>
        public DataTable CheckExist(string MPHONE, string Email, string HykNo, string Wool_name)
        {
            string sql = "SELECT * FROM B2C_HYXX WHERE 1=1 and nvl(STATUS,0)>=0 ";          
            
            if (!string.IsNullOrEmpty(MPHONE))
            {

                sql += " and MPHONE=:MPHONE";
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                Email = Email.ToUpper();
                sql += " and upper(EMAIL)=:EMAIL";
            }
            else if (!string.IsNullOrEmpty(HykNo))
            {
                sql += " and  CRMHYK_NO=:HYKNO";
            }
            else
            {
                sql += " and WOOL_NAME=:WOOL_NAME";
            }
            DataTable dt = this._dataProvider.ExecuteTable(sql, new { MPHONE = MPHONE, EMAIL = Email, HYKNO = HykNo, WOOL_NAME = Wool_name });

            return dt;
           
        }


        /// <summary>
        /// Counts B2C_HYXX rows with no status filter, unlike the other CheckExist overloads. The
        /// order is MPHONE, then Email compared in upper case, then Wool_name as the fallback.
        /// </summary>
        public int CheckExist(string MPHONE, string Email, string Wool_name)
        {
            string sql = "SELECT count(1) cnt FROM B2C_HYXX WHERE 1=1 ";
            bool flg = false;
            if (!string.IsNullOrEmpty(MPHONE))
            {
                flg = true;            
                sql += " and MPHONE=:MPHONE";
            }
            else if (!string.IsNullOrEmpty(Email))
            {
                flg = true;             
                Email = Email.ToUpper();
                sql += " and upper(EMAIL)=:EMAIL";
            }
            else
            {
                flg = true;
                sql += " and WOOL_NAME=:WOOL_NAME";
            }

            if (flg == true)
            {
                DataTable dt = this._dataProvider.ExecuteTable(sql, new { MPHONE = MPHONE, EMAIL = Email, WOOL_NAME = Wool_name });
                // count(1) yields a single row, and its first cell is converted to the returned
                // count.
                return Convert.ToInt32(dt.Rows[0][0].ToString());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 检查手机号是否已经绑定过账号
        /// </summary>
        /// <param name="phone"></param>
        /// <returns>已经绑定返回true</returns>
        public bool CheckPhone(string phone)
        {
            // The placeholder is spelled :PMHONE, so the anonymous property must use the same name
            // for the binding to match. Rows whose status is null or non-negative count as bound.
            string strSql = "select * from b2c_hyxx where mphone=:PMHONE and nvl(status,0)>=0";
            var param=new
            {
                PMHONE=phone
            };
            var dt = _dataProvider.ExecuteTable(strSql,param);
            if (dt.Rows.Count>0)
            {
                return true;
            }
            return false;
        }

        public bool ChangePwd(string id, string pwd,ref string msg)
        {
            try
            {
                // Encrypts with the same function used for password comparisons and stamps PWDRQ
                // with SYSDATE, which makes isFirstLogin return false afterwards. Returns true
                // only when at least one row was updated, and false with msg set when the update
                // throws.
                var strSql = @"UPDATE B2C_HYXX  SET PWD=PG_ENCRYPT_DECRYPT.ENCRYPT_3KEY_MODE(:PWD,1),PWDRQ=SYSDATE WHERE ID=:ID ";
                var param = new { 
                    PWD = pwd,
                    ID = id
                };
                return _dataProvider.ExecuteNonQuery(strSql,param)>0;
            }
            catch(Exception exp)
            {
                msg = exp.Message;
                return false;
            }
        }

        /// <summary> 新增b2c_hyxx
        /// 插入b2c_hyxx
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type">类别1登录</param>
        /// <returns></returns>
        public int SaveB2C_HYXX(B2C_HYXXInfo info, string type)
        {
            // Inserts only when info.ID is non-empty and type is "1". Every other combination
            // calls DAO.Update, including an empty ID. Returns the count from the DAO.
            int cnt = 0;
            DAO dao = this._dataProvider.GetDao();
            if (!string.IsNullOrEmpty(info.ID)&&type=="1")
            {
                cnt = dao.Insert(info);
            }
            else
            {
                cnt = dao.Update(info);
            }
            return cnt;
        }

        public  int InsertB2C_Hyxx(B2C_HYXXInfo info)
        {int cnt = 0;
            DAO dao= this._dataProvider.GetDao();
            cnt = dao.Insert(info);
            return cnt;
        }

        /// <summary>
        /// 登录记录
        /// </summary>
        /// <param name="hyid"></param>
        /// <returns></returns>
        public int UpdateMemberLoginLog(string hyid)
        {
            // Adds a new row with the given id as ID and the database time on each call, so
            // repeated logins accumulate rows.
            string sql = "insert into B2C_HYXXDRJL (ID,DRSJ) values(:ID,sysdate)";
            return this._dataProvider.ExecuteNonQuery(sql, new { ID = hyid });
        }
        
        /// <summary>
        /// 会员绑定(赠送积分或者优惠券)
        /// </summary>
        /// <param name="crmhyid">会员卡ID</param>
        /// <param name="cxlx">类型0注册1绑定</param>
        /// <returns></returns>
        public bool Send_JFAndYHQ(string crmhyid, string cxlx,ref int jfbd_jlbh,ref string rMsg)
        {
            // Loads the B2C_HYXX row for crmhyid, then reads the items of every promotion whose
            // date window contains SYSDATE, with STATUS 2 and the given CXLX. Returns true with
            // rMsg empty when no promotion applies. Any exception returns false with rMsg set.
            rMsg = "";
            try
            {
                var tabInfo = GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { CRMHYID = crmhyid });

                string strSql = @" SELECT A.HYGROUPID,B.* FROM B2C_HYJFCXD A ,B2C_HYJFCXDITEM B WHERE A.JLBH=B.JLBH AND  A.KSRQ<=SYSDATE AND A.JSRQ>=SYSDATE AND A.STATUS=2 AND A.CXLX=:CXLX";
                DataTable tabitem = _dataProvider.ExecuteTable(strSql, new { CXLX = cxlx });
                if (tabitem.Rows.Count == 0)
                {
                    rMsg = "";
                    return true;
                }
                string jlbh = string.Empty;
                foreach (DataRow item in tabitem.Rows)
                {
                    // A row is a JF grant when YHQID is empty or "-1". In that case the reason
                    // name comes from get_jfname and YHQID is stored empty. Otherwise the reason
                    // name comes from get_yhjname.
                    bool isJf = string.IsNullOrEmpty(item["YHQID"].ToString()) || item["YHQID"].ToString().Equals("-1");
                    jlbh = item["JLBH"].ToString();
                    if (JudgeIsBelongByGrp(crmhyid, item["HYGROUPID"].ToString()))
                    {                       
                        // A new number is taken before the existence check, so jfbd_jlbh changes
                        // even for items that end up not being inserted. After the loop it holds
                        // the last number taken.
                        jfbd_jlbh = GetBHZT("B2C_HYJFBDD");
                        var detailForm = new B2C_HYJFBDDInfo
                        {
                            JLBH = jfbd_jlbh.ToString(),
                            BDR = tabInfo.ID,
                            BDRMC = tabInfo.NAME,
                            BDSJ = DateTime.Now.ToString("yyyy-MM-dd"),
                            BDYY = isJf ? get_jfname(cxlx) : get_yhjname(item["YHQID"].ToString()),//获得绑定原因名称
                            DJLX = "0",//绑定
                            HYID = tabInfo.ID,
                            JE = item["JE"].ToString(),
                            YDJH = jlbh,
                            YHQID = isJf ? "" : item["YHQID"].ToString()
                        };
                        if (!IsExistObject(new B2C_HYJFBDDInfo() { YDJH = jlbh, DJLX = "0", HYID = tabInfo.ID }))
                        {//防止工作流多次循环
                            InsertObject(detailForm);
                        }
                    }
                }
                return true;
            }
            catch (Exception exp)
            {
                rMsg = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 会员绑定(赠送积分或者优惠券)
        /// </summary>
        /// <param name="crmhyid">会员卡ID</param>
        /// <param name="cxlx">类型0注册1绑定</param>
        /// <returns></returns>
        public bool Send_JFAndYHQ(string crmhyid, string cxlx,string jlbh,string yhqid, ref int jfbd_jlbh, ref string yxq_e,ref string rMsg)
        {
            // Differs from the overload above in four ways. It accepts promotions with STATUS 1,
            // can narrow them by YHQID and JLBH, has no duplicate guard, and returns the last
            // matched item's YXQ_E in yxq_e. Every item that passes the group check inserts a row.
            rMsg = "";
            try
            {
                var tabInfo = GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { CRMHYID = crmhyid });

                string strSql = @" SELECT A.HYGROUPID,B.* FROM B2C_HYJFCXD A ,B2C_HYJFCXDITEM B WHERE A.JLBH=B.JLBH AND  A.KSRQ<=SYSDATE AND A.JSRQ>=SYSDATE AND A.STATUS=1 AND A.CXLX=:CXLX";
                if (!string.IsNullOrEmpty(yhqid))
                {//通过优惠券ID发送积分
                    strSql += " AND B.YHQID=:YHQID";
                }
                if (!string.IsNullOrEmpty(jlbh))
                {
                    strSql += " AND B.JLBH=:JLBH";
                }

                DataTable tabitem = _dataProvider.ExecuteTable(strSql, new { CXLX = cxlx, YHQID = yhqid, JLBH = jlbh });
                if (tabitem.Rows.Count == 0)
                {
                    rMsg = "";
                    return true;
                }
                string jlbh1 = string.Empty;
                B2C_HYJFBDDInfo detailForm;
                foreach (DataRow item in tabitem.Rows)
                {
                    bool isJf = string.IsNullOrEmpty(item["YHQID"].ToString()) || item["YHQID"].ToString().Equals("-1");//是否积分
                    jlbh1 = item["JLBH"].ToString();
                    if (JudgeIsBelongByGrp(crmhyid, item["HYGROUPID"].ToString()))
                    {
                        jfbd_jlbh = GetBHZT("B2C_HYJFBDD");
                        detailForm = new B2C_HYJFBDDInfo
                        {
                            JLBH = jfbd_jlbh.ToString(),
                            BDR = tabInfo.ID,//绑定人为会员ID
                            BDRMC = tabInfo.NAME == "" ? tabInfo.WOOL_NAME : tabInfo.NAME,
                            BDSJ = DateTime.Now.ToString("yyyy-MM-dd"),
                            BDYY = isJf ? get_jfname(cxlx) : get_YhqMc(item["YHQID"].ToString()),//获得绑定原因名称
                            DJLX = "0",//绑定
                            HYID = tabInfo.ID,
                            JE = (decimal.Parse(item["JE"].ToString())*decimal.Parse(item["CNT"].ToString())).ToString(),
                            YDJH=jlbh1,//原单据号为绑定单据
                            YHQID = isJf ? "" : item["YHQID"].ToString()
                        };
                        yxq_e = item["YXQ_E"].ToString();//优惠券有效期
                        InsertObject(detailForm);
                    }
                }
                return true;
            }
            catch (Exception exp)
            {
                rMsg = exp.Message;
                return false;
            }
        }

        public bool isFirstLogin(string hyid)
        {
            // Returns true while PWDRQ is empty, which means ChangePwd has not yet been run for
            // this row.
            var hyxx = GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { ID = hyid });
            return string.IsNullOrEmpty(hyxx.PWDRQ);
        }

        /// <summary>
        /// Reloads the B2C_HYXX row for crmhyid on each call, then reads the items of the group
        /// whose STATUS is 2. It tests VIPTYPE first, then ZCBJ, then HYID, and stops at the first
        /// test that finds a matching item. Send_JFAndYHQ calls it once per promotion row.
        /// </summary>
        private bool JudgeIsBelongByGrp(string crmhyid, string hrgroupid)
        {
            B2C_HYXXInfo hyInfo = GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo { CRMHYID = crmhyid });

            string strSql = "SELECT B.* FROM B2C_HYGROUP A ,B2C_HYGROUPITEM B WHERE A.JLBH=B.JLBH AND A.STATUS=2 AND A.JLBH=:JLBH";
            DataTable temp = _dataProvider.ExecuteTable(strSql, new { JLBH = hrgroupid });
            bool flg = false;
            //先判断会员类型
            if (!flg && !string.IsNullOrEmpty(hyInfo.VIPTYPE))
            {
                // The value is placed unquoted into a DataTable.Select filter expression. For
                // example, VIPTYPE "3" gives the filter "VIPTYPE=3".
                flg = temp.Select("VIPTYPE=" + hyInfo.VIPTYPE).Length > 0;
            }
            //再判断会员属性
            if (!flg && !string.IsNullOrEmpty(hyInfo.ZCBJ))
            {
                flg = temp.Select("ZCBJ=" + hyInfo.ZCBJ).Length > 0;
            }
            //最后判断会员ID
            if (!flg)
            {
                flg = temp.Select("HYID=" + hyInfo.ID).Length > 0;
            }
            return flg;
        }

        /// <summary>
        /// 获得积分来源
        /// </summary>
        /// <param name="jftype"></param>
        /// <returns></returns>
        private string get_jfname(string jftype)
        {
            // Returns the MC of the type-53 b2c_define row with this id. The fallback text is
            // returned unless exactly one row matches, so zero or several rows both give the
            // fallback.
            string sql = "select MC from b2c_define where type =53 and id=:ID";
            DataTable t = _dataProvider.ExecuteTable(sql,new { ID = jftype });
            if (t.Rows.Count == 1)
            {
                return t.Rows[0][0].ToString();
            }
            return "未定义来源";
        }

        private string get_yhjname(string yhqid)
        {
            // Looks up the name in yhqdef by YHQID, with the same exactly-one-row rule as
            // get_jfname.
            string sql = "select YHJMC from yhqdef where  YHQID=:YHQID";
            DataTable t = _dataProvider.ExecuteTable(sql,new { YHQID = yhqid });
            if (t.Rows.Count == 1)
            {
                return t.Rows[0][0].ToString();
            }
            return "未定义来源";
        }

        private string get_YhqMc(string yhqid)
        {//此处优惠券不在yhqdef中
            // Reads NAME from B2C_FKFS instead of yhqdef, with the same exactly-one-row rule. The
            // second Send_JFAndYHQ overload uses it.
            string sql = "select NAME from B2C_FKFS where  YHQID=:YHQID";
            DataTable t = _dataProvider.ExecuteTable(sql,new { YHQID = yhqid });
            if (t.Rows.Count == 1)
            {
                return t.Rows[0][0].ToString();
            }
            return "未定义来源";
        }

        /// <summary>
        /// 用于绑定qq微信等
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public B2C_OTHERLOGInfo get_qqinfo(string openid,string type)
        {
            // Uses OPENID and TYPE as the DAO.SelectList template and returns the first result, or
            // null when there are none. Results are cast with as, like in Get_HyxxInfo.
            B2C_OTHERLOGInfo info = new B2C_OTHERLOGInfo();
            info.OPENID = openid;
            info.TYPE = type;
            List<B2C_OTHERLOGInfo> ls = new List<B2C_OTHERLOGInfo>();
            DAO dao = this._dataProvider.GetDao();
            object[] OS = dao.SelectList(info);
            foreach (object Oid in OS)
            {
                ls.Add(Oid as B2C_OTHERLOGInfo);
            }
            if (ls.Count > 0)
            {
                return ls[0];
            }
            return null;
        }

        public int UpdateB2c_OtherLog(B2C_OTHERLOGInfo info)
        {
            int cnt = 0;
            DAO dao = this._dataProvider.GetDao();           
            // Returns the row count reported by DAO.Update for this entity.
            cnt = dao.Update(info);
            return cnt;
        }

        public int InsertB2c_OtherLog(B2C_OTHERLOGInfo info)
        {
            int cnt = 0;
            DAO dao = this._dataProvider.GetDao();
            // Returns the row count reported by DAO.Insert for this entity.
            cnt = dao.Insert(info);
            return cnt;
        }

        /// <summary>
        /// 获得卡类型名称
        /// </summary>
        /// <param name="viptype"></param>
        /// <returns></returns>
        public string GetVipTypeName(string viptype)
        {
            // Returns the NAME of the first matching b2c_vipdef row, or an empty string when there
            // is none.
            string strSql = @"select NAME from b2c_vipdef where viptype=:VIPTYPE";
            DataTable temp = _dataProvider.ExecuteTable(strSql, new { VIPTYPE = viptype });
            if (temp.Rows.Count > 0)
            {
                return temp.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// 判断是否发送积分
        /// </summary>
        /// <param name="JLBH">积分促销单号</param>
        ///  /// <param name="crmhyid">会员ID</param>
        /// <param name="jftype">积分类型1注册获取 0获取 1线上 2线下</param>
        /// <returns></returns>
        public bool CanSendJF(string JLBH,string crmhyid,string jftype)
        {
            // Returns false when JLBH is empty or the promotion row is not found exactly once. A
            // maxcount or hymaxcount of 0 means that limit is not checked. For example, maxcount
            // 100 with 100 rows already sent returns false.
            bool result = true;
            if (string.IsNullOrEmpty(JLBH))
            {
                return false;
            }
            // The per-member limit is read from HYCOUNT under the alias hymaxcount. Sent rows are
            // counted by YDJH, once in total and once for this HYID, with crmhyid bound as HYID.
            string strSql = @"select   nvl(maxcount,0) MAXCOUNT,nvl(HYCOUNT,0) hymaxcount from b2c_hyjfcxd where jlbh=:JLBH";
            string strSql1 = @"select count(1) from b2c_hyjfbdd where YDJH=:JLBH";//积分或优惠券发送总数量
            string strSql2 = @"select count(1) from b2c_hyjfbdd where YDJH=:JLBH and hyid=:HYID";//会员已领取的积分或优惠券
            DataTable dt = _dataProvider.ExecuteTable(strSql, new { JLBH = JLBH });
            DataTable dt1 = _dataProvider.ExecuteTable(strSql1, new { JLBH = JLBH });
            DataTable dt2 = _dataProvider.ExecuteTable(strSql2, new { JLBH = JLBH, HYID = crmhyid });
            if (dt.Rows.Count == 1)
            {
                int maxcount = int.Parse(dt.Rows[0]["MAXCOUNT"].ToString());//积分或优惠券发送总数
                int hymaxcount = int.Parse(dt.Rows[0]["hymaxcount"].ToString());//单个会员最大同一优惠券接收数量
                int cntSend = int.Parse(dt1.Rows[0][0].ToString());//已发送总数
                int cntHySend = int.Parse(dt2.Rows[0][0].ToString());//会员已发送数量
                if (cntSend >= maxcount && maxcount > 0)
                {
                    result = false;
                }
                if (cntHySend >= hymaxcount && hymaxcount > 0)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            // For jftype 0, 1, 7 or 8, a single qualifying row from today already blocks the send,
            // even when the count limits allow it.
            switch (jftype)
            {
                case "0":
                case "1":
                case "7":
                case "8":
                    if (ExitSendJFToday(crmhyid, JLBH) >= 1)
                    {
                        result = false;
                    }
                    break;
            }
            return result;
        }//end fun

      
        /// <summary>
        /// 判断是否发送积分首次登录优惠券
        /// </summary>
        /// <param name="JLBH">积分促销单号</param>
        ///  /// <param name="crmhyid">会员ID</param>
        /// <param name="jftype">积分类型1注册获取 0获取 1线上 2线下</param>
        /// <returns></returns>
        public bool CanSendJF_1(string JLBH, string crmhyid, string jftype)
        {
            // Differs from CanSendJF in three ways. It reads the hymaxcount column, counts sent
            // rows by cxdbh, and subtracts 1 from both counts before comparing. With maxcount 100,
            // 100 sent rows still pass and 101 are refused. The same-day check only blocks at 2 or
            // more.
            bool result = true;
            if (string.IsNullOrEmpty(JLBH))
            {
                return false;
            }
            string strSql = @"select   nvl(maxcount,0) maxcount,nvl(hymaxcount,0) hymaxcount from b2c_hyjfcxd where jlbh=:JLBH";
            string strSql1 = @"select count(1) from b2c_hyjfbdd where cxdbh=:JLBH";//积分或优惠券发送总数量
            string strSql2 = @"select count(1) from b2c_hyjfbdd where cxdbh=:JLBH and hyid=:HYID";//会员已领取的积分或优惠券
            DataTable dt = _dataProvider.ExecuteTable(strSql, new { JLBH = JLBH });
            DataTable dt1 = _dataProvider.ExecuteTable(strSql1, new { JLBH = JLBH });
            DataTable dt2 = _dataProvider.ExecuteTable(strSql2, new { JLBH = JLBH, HYID = crmhyid });
            if (dt.Rows.Count == 1)
            {
                int maxcount = int.Parse(dt.Rows[0]["MAXCOUNT"].ToString());//积分或优惠券发送总数
                int hymaxcount = int.Parse(dt.Rows[0]["HYMAXCOUNT"].ToString());//单个会员最大同一优惠券接收数量
                int cntSend = int.Parse(dt1.Rows[0][0].ToString());//已发送总数
                int cntHySend = int.Parse(dt2.Rows[0][0].ToString());//会员已发送数量
                if ((cntSend-1) >= maxcount && maxcount > 0)
                {
                    result = false;
                }
                if ((cntHySend-1) >= hymaxcount && hymaxcount > 0)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            switch (jftype)
            {
                case "0":
                case "1":
                case "7":
                case "8":
                    if (ExitSendJFToday(crmhyid, JLBH) >=2)
                    {
                        result = false;
                    }
                    break;
            }
            return result;
        }//end fun

        /// <summary>
        /// 判断指定的会员今天是否发送了指定的积分促销单
        /// </summary>
        /// <param name="userId">会员ID</param>
        /// <param name="jlbh"></param>
        /// <returns>0表示没有发送，非0表示已经发送</returns>
        public int ExitSendJFToday(string userId, string jlbh)
        {
            // Counts this member's B2C_HYJFBDD rows from today with djlx 1, linked to the
            // promotion through ydjh and dated within the promotion's ksrq–jsrq range.
            // Send_JFAndYHQ writes DJLX "0", so the rows it inserts are not counted here.
            string strSql = "select count(1) as cont from B2C_HYJFBDD A,B2C_HYJFCXD B where "
                + " trunc(a.bdsj)=trunc(sysdate) and  a.hyid=:HYID "
                + " and B.ksrq <= A.bdsj and A.djlx=1 and B.jsrq >=A.bdsj "
                + " and a.ydjh=b.jlbh and B.jlbh=:JLBH";
            
            int returnR = 0;
            DataTable temp = _dataProvider.ExecuteTable(strSql, new { HYID = userId, JLBH = jlbh });
            // count(1) always returns one row, so Rows[0] exists.
            returnR = int.Parse(temp.Rows[0]["cont"].ToString());
            return returnR;
        }

        /// <summary>
        /// 获得优惠券列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetYhqList()
        {
            // Returns the TYPE 2 items of active promotions (STATUS 1, date window containing
            // sysdate) that have a matching B2C_FKFS row. Items with no FKFS row are left out by
            // the inner join.
            string strSql = "select I.JLBH,I.YHQID,I.JE,I.YXQ_B,I.YXQ_E,C.CXLX,I.TYPE,C.HYGROUPID,F.NAME from b2c_hyjfcxditem i,b2c_hyjfcxd c,B2C_FKFS F where c.jlbh=i.jlbh AND I.YHQID=F.YHQID and I.TYPE=2 AND c.ksrq<=sysdate and c.jsrq>=sysdate and c.status=1";
            return _dataProvider.ExecuteTable(strSql);
        }

        /// <summary>
        /// 获取crm登录昨天间断错误次数
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public int GetCrmLogonWrongCnt(string code)
        {
            // An empty code skips the query and returns 0. Otherwise it counts rows whose djsj
            // falls between today's midnight, inclusive, and tomorrow's midnight, exclusive.
            int cnt = 0;
            if (!string.IsNullOrEmpty(code))
            {
                string strSql = @" select count(1) cnt from B2C_CRMLOGON_WRONG where code =:CODE and djsj>=to_date(to_char(sysdate,'yyyy-mm-dd'),'yyyy-mm-dd') and djsj<to_date(to_char(sysdate+1,'yyyy-mm-dd'),'yyyy-mm-dd')";
                DataTable temp = _dataProvider.ExecuteTable(strSql, new { CODE = code });
                cnt = int.Parse(temp.Rows[0][0].ToString());
            }

            return cnt;
        }

        /// <summary>
        /// 用户签到集合
        /// </summary>
        /// <param name="UserId">用户id</param>
        /// <param name="yearmonth">yyyy-MM格式为年月如2015-05</param>
        /// <returns></returns>
        public DataTable GetSign(string UserId, string yearmonth)
        {
            // Returns null when either argument is empty. Otherwise it returns one row per djlx 8
            // record, formatted as yyyy-mm-dd, so a day with two records appears twice.
            if (string.IsNullOrEmpty(UserId) || string.IsNullOrEmpty(yearmonth))
            {
                return null;
            }
            // The lower bound uses a strict >, so a record stamped exactly at midnight on the
            // month's first day falls outside. The upper bound is the first instant of the
            // following month.
            string strSql = @"select to_char(bdsj,'yyyy-mm-dd') yearmonth
                              from b2c_hyjfbdd
                             where djlx = 8
                               and hyid = :HYID
                               and bdsj > to_date(:YEARMONTH1, 'yyyy-mm')
                               and bdsj < add_months(to_date(:YEARMONTH2, 'yyyy-mm'), 1)";
            // The month string is bound twice, as YEARMONTH1 and YEARMONTH2, because each
            // placeholder in the SQL has its own name.
            return _dataProvider.ExecuteTable(strSql, new { HYID = UserId, YEARMONTH1 = yearmonth, YEARMONTH2 = yearmonth });
        }
        public string GetZqd(string UserId)
        {
            // Returns null for an empty id. Otherwise it returns the total count of djlx 8 rows
            // for the member, as a string.
            if (string.IsNullOrEmpty(UserId))
            {
                return null;
            }
            string sql = @" select count(1)
                               from b2c_hyjfbdd
                              where djlx = 8
                               and hyid = :HYID";
            return _dataProvider.ExecuteTable(sql, new { HYID = UserId }).Rows[0][0].ToString();
        }

        /// <summary>
        /// 获得提货凭证的条目信息
        /// </summary>
        /// <param name="jlbh"></param>
        /// <returns></returns>
        public DataTable GetNoteDefItem(string jlbh)
        {
            // Returns every B2C_NOTEITEM row that has the given jlbh, or an empty table when none
            // match.
            string sql = "select * from  B2C_NOTEITEM where jlbh=:JLBH";
            return _dataProvider.ExecuteTable(sql, new { JLBH = jlbh });
        }
    }
}
