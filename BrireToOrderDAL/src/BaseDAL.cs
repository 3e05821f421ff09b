/*
 * Base class for the order data-access classes. The constructor reads an m_AuthId value from the
 * request or its cookie and derives a company code from it. It looks up that company's connection
 * settings and gets one IDataProvider. Every derived class uses that provider for SQL, stored
 * procedures and template-based object CRUD. The transaction methods pass straight through to the
 * provider, and Dispose releases it only when no transaction is open, so a caller that begins a
 * transaction must commit or abort it on the same instance. SqlValue is the shared helper that
 * turns values into quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

using DataProvider;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using BaseUtilsNew;
using BFLogFactory;

namespace BrireTo.Order.DAL
{
    public class BaseDAL : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and shared by every query, DAO call and transaction call
        /// made on this instance; derived classes use it directly.
        /// </summary>
        protected readonly IDataProvider _dataProvider;

        /// <summary>
        /// Static, so one writer is shared by all instances of all derived classes; the constructor
        /// creates it only while it is still null.
        /// </summary>
        protected static LogWriter _log;
        protected int _flag;
        /// <summary>
        /// Exposed through ErrorMsg; derived classes set it when an operation fails, as
        /// ErpOrderDAL.ErpOrderHandle does.
        /// </summary>
        protected String _rMsg;
        protected String _rSQL;

        private string _sxbj;
        /// <summary>
        /// 接口的总部编码
        /// </summary>
        public string SXBJ
        {
            get { return _sxbj; }
            set { _sxbj = value; }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get { return _rMsg; } }

        public BaseDAL()
        {
            if (_log == null)
            {
                _log = new LogWriter("Order");
            }
            // The request parameter is read first and the cookie only when the parameter is empty.
            // Outside an HTTP request both give an empty string, which leaves companyCode empty
            // and passes a null ConfigInfo to DBHelper.
            var authId = HttpContext.Current == null ? "" : HttpContext.Current.Request["m_AuthId"];
                if (String.IsNullOrEmpty(authId))
                {
                    authId = HttpContext.Current == null ? "" : (HttpContext.Current.Request.Cookies["m_AuthId"] == null ? "" : HttpContext.Current.Request.Cookies["m_AuthId"].Value);
                }
                var companyCode = string.Empty;
                if (!String.IsNullOrEmpty(authId))
                {
                    try
                    {
                        var s = new Security();
                        // Every '#' is removed before decryption, and the company code is the text
                        // before the first '#' of the decrypted result.
                        companyCode = (DES.DesDecrypt(authId.Replace("#", ""), "YOUR_DES_KEY")).Split('#')[0];
                    }
                    catch
                    {
                        // If anything in the decryption or split throws, a fixed non-empty code is
                        // used instead, so the configuration lookup below still runs with that
                        // code.
                        companyCode = "-9999999";
                    }
                }

                ConfigInfo configInfo = null;
                // The lookup runs only for a non-empty company code, using the sysid app setting.
                // If CfgUtils returns null, configInfo stays null.
                if (!string.IsNullOrEmpty(companyCode))
                {
                    var msg = string.Empty;
                    var sysId = System.Configuration.ConfigurationManager.AppSettings["sysid"];                    
                    var confInfo = CfgUtils.GetConfigInfoList(companyCode, sysId, out msg);
                    if (confInfo != null)
                    {
                        // Copies the fetched entry into the ConfigInfo shape DBHelper takes; the
                        // database type is passed as its string form.
                        configInfo = new ConfigInfo
                        {
                            companyCode = companyCode,
                            CONN_STR = confInfo.connStr,
                            DB_TYPE = confInfo.dbType.ToString(),
                            ID = confInfo.sysid,
                            MC = confInfo.userName,
                            PWD = confInfo.password
                        };
                    }
                }

            // configInfo is null when there is no auth id or no configuration was found; which
            // provider is returned then is decided inside DBHelper.
            _dataProvider = DBHelper.GetDataProvider(configInfo);

        }

        /// <summary>
        /// 转为SQL字符串常量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string SqlValue(object value)
        {
            // Wraps the value in single quotes and doubles any embedded quote, so O'Neil becomes
            // 'O''Neil'. Convert.ToString turns null into an empty string, so null becomes ''.
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        /// <summary>
        /// 启动事务
        /// </summary>
        public void BeginTransaction()
        {
            _dataProvider.BeginTransaction();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTransaction()
        {
            _dataProvider.CommitTransaction();
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void AbortTransaction()
        {
            _dataProvider.AbortTransaction();
        }

        /// <summary>
        /// 更新子件号
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        public int GetBHZT(string tblName)
        {
            // Delegates to the static overload with this instance's provider.
            return UpdateBHZT(tblName, _dataProvider);
        }

        /// <summary>
        /// 更新子件号
        /// </summary>
        /// <param name="TblName"></param>
        /// <returns></returns>
        public static int UpdateBHZT(string TblName, IDataProvider dataProvider)
        {
            // Sends the upper-cased table name as the VARCHAR2 input and parses the NUMBER output
            // p_JLBH as the result. For example, 'b2c_dhd' is sent as 'B2C_DHD'. int.Parse throws
            // if the output comes back empty or non-numeric.
            var returnCount = -1;
            var tableName = TblName.ToUpper();
            var info = new BHZTProPramsInfo();
            info.p_JLBH = "";
            info.p_TBLNAME = tableName;
            // The provider's result is cast back to this parameter class, and its p_JLBH holds the
            // procedure's output.
            var retInfo = (BHZTProPramsInfo)dataProvider.ExecuteProcedure("B2CUpdateBHZT", typeof(BHZTProPramsInfo), info);
            returnCount = int.Parse(retInfo.p_JLBH);
            return returnCount;
        }

        /// <summary>
        /// 数据库存储过程输入输出参数
        /// </summary>
        [Serializable]
        public class BHZTProPramsInfo
        {
            /// <summary>
            /// Backing fields for the procedure parameters. The attributes on the properties mark
            /// p_TBLNAME as a VARCHAR2 input and p_JLBH as a NUMBER output, with the output carried
            /// as a string.
            /// </summary>
            private string _tablename;//表名
            private string _jlbh;

            public BHZTProPramsInfo()
            {
            }

            #region Parameter
            /// <summary>
            /// 表名
            /// </summary>     
            [ParameterDirection("Input"), OracleDbType("VARCHAR2")]
            public string p_TBLNAME
            {
                get { return _tablename; }
                set { _tablename = value; }
            }

            /// <summary>
            /// 记录编号
            /// </summary>     
            [OracleDbType("NUMBER"), ParameterDirection("Output")]
            public string p_JLBH
            {
                get { return _jlbh; }
                set { _jlbh = value; }
            }
            #endregion
        }


        /// <summary>
        /// 根据对象和where条件获取集合
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public T GetObject<T>(T obj) where T : class
        {
            // obj acts as the query template for SelectList. The first element returned is used,
            // so with several matches the rest are ignored, and null is returned when nothing
            // matches.
            T retObj = default(T);
            var serv = _dataProvider.GetDao();
            var list = serv.SelectList(obj);
            if (list != null && list.Length > 0)
            {
                retObj = list[0] as T;
            }
            return retObj;
        }

        /// <summary>
        /// 根据对象和where条件获取集合
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public List<T> GetObjectList<T>(T obj) where T : class
        {
            // Runs the same template query as GetObject but keeps every element in the order
            // SelectList returns them. Each is converted with as T.
            var retList = new List<T>();
            var serv = _dataProvider.GetDao();
            var objList = serv.SelectList(obj);
            foreach (var item in objList)
            {
                retList.Add(item as T);
            }
            return retList;
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsExistObject<T>(T obj) where T : class
        {
            bool isExist = false;
            // True exactly when the template query in GetObject yields a non-null first element.
            var retObj = GetObject<T>(obj);
            if (retObj != null)
            {
                isExist = true;
            }
            return isExist;
        }

        /// <summary>
        /// 插入对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int InsertObject<T>(T obj) where T : class
        {
            var retCount = 0;
            var serv = _dataProvider.GetDao();
            // Returns the count the DAO reports for the insert; UpdateObject and DeleteObject
            // below do the same for update and delete.
            retCount = serv.Insert(obj);
            return retCount;
        }

        /// <summary>
        /// 更新对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int UpdateObject<T>(T obj) where T : class
        {
            var retCount = 0;
            var serv = _dataProvider.GetDao();
            retCount = serv.Update(obj);
            return retCount;
        }

        /// <summary>
        /// 删除对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int DeleteObject<T>(T obj) where T : class
        {
            var retCount = 0;
            var serv = _dataProvider.GetDao();
            retCount = serv.Delete(obj);
            return retCount;
        }

        /// <summary>
        /// 获取基础数据表所有，type为null是所有类型
        /// </summary>
        /// <returns></returns>
        public List<B2C_DEFINEInfo> GetAllB2C_DefineList()
        {
            // Delegates with a null type, so the TYPE property of the query template is left
            // unset.
            return this.GetB2C_DefineInfoList(null);
        }

        /// <summary>
        /// 获取基础数据表,type为null是所有类型
        /// </summary>
        /// <returns></returns>
        public List<B2C_DEFINEInfo> GetB2C_DefineInfoList(string type)
        {
            try
            {
                var serv = _dataProvider.GetDao();
                // Queries with a template whose only set property is TYPE. An empty or null result
                // gives null rather than an empty list, so callers must check for null.
                var list = (B2C_DEFINEInfo[])serv.SelectList(new B2C_DEFINEInfo { TYPE = type });
                return list != null && list.Length > 0 ? list.ToList() : null; 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Dispose()
        {
            // The provider is released only when no transaction is open. Disposing during a
            // transaction leaves the provider as it is, ready for a commit or abort.
            if (!_dataProvider.IsTransaction)
            {
                _dataProvider.DisposeObject();
            }
        }
    }
}
