using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using BFLogFactory;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Base of the business classes: the shared logger, the order-source keys and the site switches
    /// read from appSettings ("IsUserErpPosPromotion" and "IsSaasVersion" on at "1", "testmodel" on at "TRUE").
    /// </summary>
    public class BaseBLL
    {
        protected static LogWriter _log;

        /// <summary>接口的总部编码 (handed to the DAL)</summary>
        public string SXBJ { get; set; }

        /// <summary>订单来源</summary>
        public string DDLY { get; set; }

        public BaseBLL()
        {
            if (_log == null)
            {
                _log = new LogWriter("Order");
            }
        }

        /// <summary>是否调用erp/pos/促销接口</summary>
        protected bool IsUserErpPosPromotion { get { return ConfigurationManager.AppSettings["IsUserErpPosPromotion"] == "1"; } }

        protected bool IsSaasVersion { get { return ConfigurationManager.AppSettings["IsSaasVersion"] == "1"; } }

        protected bool Testmodel { get { return (ConfigurationManager.AppSettings["testmodel"] ?? "").ToUpper() == "TRUE"; } }

        /// <summary>解密加密存放的参数值</summary>
        protected string Decrypt(string value)
        {
            return BaseUtilsNew.Security.Decrypt_DC(value);
        }

        /// <summary>DataTable 的行转为对象: 列名与属性名(不分大小写)对应</summary>
        protected List<T> ConvertToModel<T>(DataTable dt) where T : new()
        {
            var list = new List<T>();
            if (dt == null) return list;
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                foreach (var p in typeof(T).GetProperties())
                {
                    if (!p.CanWrite || !dt.Columns.Contains(p.Name) || dr[p.Name] == DBNull.Value) continue;
                    Type pt = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    p.SetValue(t, pt.IsEnum ? Enum.Parse(pt, dr[p.Name].ToString()) : Convert.ChangeType(dr[p.Name], pt), null);
                }
                list.Add(t);
            }
            return list;
        }
    }
}
