/*
 * Holds plain data carriers for submitting an order with member and payment details and its
 * product lines, plus thin BLL classes that forward to DAL classes. B2CMSMQBLL keeps a B2C message
 * log. InsertMsmqLog stores a JSON copy of any object under a new record number with type, time,
 * host name and status "0". UpdateMsmqLog marks a row as status "1" with the handler's details.
 * GetMSMQLogList reads rows back by type. The two writers return false on an exception instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using BrireTo.Order.Model;
using BrireTo.Order.DAL;

using System.Data;
using System.Web.Services;
using BrireTo.Order.EntifyModel;
using Newtonsoft.Json;
using System.Net;

namespace BrireTo.Order.BLL
{

    public class CrmOrderSubmitInfo
    {
        //支付信息
        public string userId;
        public string crmHyid;
        public string crmHykNo;
        public string jlbh;
        public bool IsPaymentOnLine;

        public string qwFKfs;   //支付方式
        public List<ProductDiscount> productMemberDiscountList;
        public PaymentInfo orderPaymentInfo;
    }
    public class CrmProductInfo
    {
        public string productInx; //商品在订单里的序号 001开始
        public string orderSubInx; //订单子项序号，001开始
        public string productId;  //erp商品Id
        public string productNum; //购买数量
        public string productAmount; //应付金额
        public string productFdbh;   //分店编号
    }

    /// <summary>
    /// DCL待处理任务
    /// </summary>
    public class DCLRWBLL : BaseBLL
    {
        protected static BFLogFactory.LogWriter _log;
        private DCLRWDAL baseDal;
        public DCLRWBLL()
        {
            baseDal = new DCLRWDAL();
        }

        /// <summary>
        /// 获取待处理任务表
        /// </summary>
        /// <param name="personid"></param>
        /// <returns></returns>
        public System.Data.DataTable get_dcl(string personid)
        {
            return baseDal.get_dcl(personid);
        }
    }
    public class DropDownMenuBLL : BaseBLL
    {
        private DropDownMenuDAL baseDAL = new DropDownMenuDAL(null);
        protected string _rMsg;
        protected static BFLogFactory.LogWriter _log;
        /// <summary>
        ///查询下拉菜单所需数据表 
        /// </summary>
        /// <returns></returns>
        public DataTable Get_DDM_DT(string level, string levelrule, string name, string code, string id, string tablename, string likestr, bool isAuthorizeUse, string authorizeCode, string userid)
        {
            return baseDAL.Get_DDM_DT(level, levelrule, name, code, id, tablename, likestr, isAuthorizeUse, authorizeCode, userid);
        }
    }

    /// <summary>
    /// B2C消息队列表BLL
    /// </summary>
    public class B2CMSMQBLL : BaseBLL
    {
        /// <summary>
        /// One static DAL is shared by every call of the static methods below.
        /// </summary>
        private static MSMQDAL baseDAL = new MSMQDAL();

        /// <summary>
        /// 加入队列
        /// </summary>
        public static bool InsertMsmqLog(object value, B2CMSMQType type, string bz)
        {
            try
            {
                // A fresh record number for the B2C_MSMQLOG table becomes the row's JLBH.
                int newId = baseDAL.GetBHZT("B2C_MSMQLOG");
                // The IP column receives the host name from Dns.GetHostName, not an address.
                string ip = Dns.GetHostName();

                B2C_MSMQLOGInfo info = new B2C_MSMQLOGInfo()
                {
                    JLBH = newId.ToString(),
                    TYPE = type.ToString(),
                    VALUE = JsonConvert.SerializeObject(value),
                    DJSJ = DateTime.Now.ToString(),
                    IP = ip,
                    BZ = bz,
                    STATUS = "0"
                };
                // The DAL's result is returned as is; any exception is logged and reported as
                // false.
                bool rst = baseDAL.InsertMSMQLog(info);
                return rst;
            }
            catch (Exception ex)
            {
                _log.Error("加入队列失败", ex);
                return false;
            }
        }
        /// <summary>
        /// 处理完毕
        /// </summary>
        public static bool UpdateMsmqLog(string jlbh, string clr, string clrmc, string clbz)
        {
            try
            {
                // Only the fields that mark the row handled are set. JLBH selects the row, STATUS
                // "1" marks it done, and the handler id, name, note and time are recorded.
                B2C_MSMQLOGInfo info = new B2C_MSMQLOGInfo()
                {
                    JLBH = jlbh,
                    CZR = clr,
                    CZRMC = clrmc,
                    CZBZ = clbz,
                    STATUS = "1",
                    CZSJ = DateTime.Now.ToString()
                };
                bool rst = baseDAL.UpdateMSMQLogStatus(info);
                return rst;
            }
            catch (Exception ex)
            {
                _log.Error("更新处理标记失败", ex);
                return false;
            }
        }

        public static List<B2C_MSMQLOGInfo> GetMSMQLogList(B2CMSMQType type)
        {
            // The enum name is the type filter, the same text InsertMsmqLog writes into TYPE.
            return baseDAL.GetMSMQLogList(type.ToString()); ;
        }
    }
}
