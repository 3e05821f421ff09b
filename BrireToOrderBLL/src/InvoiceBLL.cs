/*
 * Reads the basic-data table used for invoices and printing by passing the requested type through
 * to a BaseDAL made by the constructor.
 */
using System.Collections.Generic;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 发票/打印用的基础数据
    /// </summary>
    public class InvoiceBLL
    {
        private BaseDAL baseDAL = null;

        public InvoiceBLL()
        {
            baseDAL = new BaseDAL();
        }

        /// <summary>
        /// 基础数据表(B2C_DEFINE)，type为null是所有类型，没有时为null
        /// </summary>
        public List<B2C_DEFINEInfo> GetB2C_DefineInfoList(string type)
        {
            return baseDAL.GetB2C_DefineInfoList(type);
        }
    }
}
