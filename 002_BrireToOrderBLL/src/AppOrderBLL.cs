using BrireTo.Order.EntifyModel;
using BFLog.bflog;
using System.Web;
using BrireTo.order.model;
using Biz;
using BrireTo.Order.Model;
using B2C.Business;
using BrireTo.Order.BLL.AsyncBll;
using bfdevelop;
using B2C.Model.Order;
using B2C.merchants.companymanage;
using B2C.merchants.erpuser.business;
using static B2C.ITH.HighLight.Model;
using Newtonsoft.Json;
using CY.Tools.Json;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// Order logic for mobile app orders; shared behaviour comes from AOrderBLL and BaseBLL.
    /// </summary>
    public class AppOrderBLL : AOrderBLL
    {
        /// <summary>
        /// Adds no setup beyond what the base classes do.
        /// </summary>
        public AppOrderBLL()
        {

        }
    }
}
