/*
 * Defines an app order business class that adds nothing to its AOrderBLL base.
 */
using BrireTo.Order.EntifyModel;
using System.Web;
using BrireTo.Order.Model;
using Newtonsoft.Json;

namespace BrireTo.Order.BLL
{
    public class AppOrderBLL : AOrderBLL
    {
        public AppOrderBLL()
        {

        }
    }
}
