using System.Web;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using Newtonsoft.Json;

namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 订单系统BLL基类
    /// </summary>
    public partial class AOrderBLL : BaseBLL
    {
    }
}
