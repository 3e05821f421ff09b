/*
 * Reads and writes rows of the B2C_MSMQLOG table through the inherited _dataProvider. Inserts and
 * updates pass the whole B2C_MSMQLOGInfo object to ExecuteObject and report success only when at
 * least one row was affected. The list query returns entries with status 0, oldest djsj first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.EntifyModel;
using DataProvider;
using System.Data.SqlClient;

namespace BrireTo.Order.DAL
{
    public class MSMQDAL : BaseDAL
    {
        /// <summary>
        /// 写MSMQ队列
        /// </summary>
        /// <param name="msmqLogInfo"></param>
        /// <returns></returns>
        public bool InsertMSMQLog(B2C_MSMQLOGInfo msmqLogInfo)
       {
            ExcuteReturn result = _dataProvider.ExecuteObject(DataProvider.SQLType.INSERT, msmqLogInfo); 
            // A count of zero yields false.
            return  result.EffectRowsCount > 0; 
        }

        /// <summary>
        /// 更新MSMQ队列
        /// </summary>
        /// <param name="msmqLogInfo"></param>
        /// <returns></returns>
        public bool UpdateMSMQLogStatus(B2C_MSMQLOGInfo msmqLogInfo)
        {
            ExcuteReturn result = _dataProvider.ExecuteObject(DataProvider.SQLType.UPDATE, msmqLogInfo);
            return result.EffectRowsCount > 0;
        }

        /// <summary>
        /// 读取MSMQ队列
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<B2C_MSMQLOGInfo> GetMSMQLogList(string type)
        {
            B2C_MSMQLOGInfo[] msmqLogInfoArray = _dataProvider.ExecuteList(-1, -1, typeof(B2C_MSMQLOGInfo),
                "select * From B2C_MSMQLOG where status=0 "
                + (string.IsNullOrEmpty(type) ? "" : " and type='" + type.Replace("'", "''") + "'") +
                " order by djsj asc", null) as B2C_MSMQLOGInfo[];
            return msmqLogInfoArray.ToList();
        }  
    }
}
