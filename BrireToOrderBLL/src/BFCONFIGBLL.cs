/*
 * Passes each configuration lookup straight to a BFCONFIGDAL created in the constructor. The class
 * adds logic only in GetSysSecretKey, which returns empty strings and skips the lookup when no
 * system key is given.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using BrireTo.Order.EntifyModel;
using BrireTo.Order.DAL;

namespace BrireTo.Order.BLL
{
    public class BFCONFIGBLL : BaseBLL
    {
        protected BFCONFIGDAL baseDal;

        public BFCONFIGBLL()
        {
            baseDal = new BFCONFIGDAL();
        }
        /// <summary>
        /// 获取静态配置表值
        /// </summary>
        /// <returns></returns>
        public List<B2C_BFCONFIGInfo> GetConfigList(B2C_BFCONFIGInfo info)
        {
            List<B2C_BFCONFIGInfo> list = new List<B2C_BFCONFIGInfo>();
            // The cast calls the BaseDAL generic GetObjectList, typed to the config entity, with
            // info passed through.
            list = ((BaseDAL)baseDal).GetObjectList<B2C_BFCONFIGInfo>(info);
            return list;
        }

        public DataTable GetConfig(string tempValue)
        {
            return baseDal.GetConfig(tempValue);
        }

        /// <summary>
        /// 获取币盟配置表
        /// </summary>
        /// <returns></returns>
        public string GetBMConfig()
        {
            return baseDal.GetBMConfig();
        }

        public void GetSysSecretKey(string sys_key, string interfaceId, out string Id, out string SecretKey)
        {
            // Out parameters must be set on every path, so empty strings are the result when
            // sys_key is null or empty.
            SecretKey = string.Empty;
            Id = string.Empty;

            if (!string.IsNullOrEmpty(sys_key))
            {
                // interfaceId is passed as given, even if empty.
                baseDal.GetSysSecretKey(sys_key, interfaceId, out Id, out SecretKey);
            }
        }

    }
}
