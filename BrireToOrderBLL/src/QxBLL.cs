/*
 * Decides whether a person may use a menu function. A "runmode" app setting of "1" grants every
 * function; otherwise the data layer checks the person's menu permission.
 */
using System;
using System.Configuration;
using BrireTo.Order.Model;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using System.Data.SqlClient;
namespace BrireTo.Order.BLL
{
    /// <summary>
    /// 根据权限判断菜单功能是否可用的业务逻辑类QxBLL 继承了BaseBLL
    /// </summary>
    public class QxBLL : BaseBLL
    {
        private QxDAL baseDAL;
        /// <summary>
        /// 构造函数
        /// </summary>
        public QxBLL()
        {
            baseDAL = new QxDAL();
        }

          /// <summary>
        /// 判断是否可以使用当前的功能
        /// </summary>
          public bool EnableMsgItem(int PERSON_ID, int MsgID)
          {

              // A missing setting counts as "0", and surrounding whitespace is trimmed, so " 1 "
              // also grants access.
              string runMode = ConfigurationManager.AppSettings["runmode"] == null ? "0" : ConfigurationManager.AppSettings["runmode"].Trim().ToString();

              if (runMode == "1")
              {
                  return true;
              }

              return baseDAL.HasMenuQX(MsgID.ToString(), PERSON_ID.ToString());
          }
    }
}
