/*
 * Business-layer entry point for product display data and for operator permission administration,
 * built over a single ProductDAL. The constructor creates that DAL, and every public method
 * forwards to it. Most methods hand back the DAL's DataTable or value unchanged. A few reshape the
 * result: the price and promotion detail query maps the first row into a CxBjInfo, the promotion
 * queries go through the ConvertToModel helper into typed lists, and the image query turns stored
 * path templates into full URLs. No state is kept between calls other than the DAL instance.
 */
using System.Collections.Generic;
using System.Data;
using BrireTo.Order.DAL.Product;
using BrireTo.Order.Model;
using BrireTo.Order.EntifyModel;
using System.Web;
using BrireTo.Order.EntifyModel.View;

namespace BrireTo.Order.BLL
{
    public class ProductBLL : BaseBLL
    {
        /// <summary>
        /// Created once in the constructor and shared by every method of the instance; nothing else
        /// assigns it.
        /// </summary>
        private ProductDAL baseDAL;

        public ProductBLL()
        {
            baseDAL = new ProductDAL();
        }

        #region shangpin 

        #region Common

        /// <summary>
        /// 获取中转商品信息
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="spxsminfo"></param>
        /// <param name="cnt"></param>
        /// <returns></returns>
        public List<B2C_SPXSMInfo> GetB2CSpxsmList(int pageSize, int pageIndex, B2C_SPXSMInfo spxsminfo, ref int cnt)
        {
            // cnt is passed by reference so a value the DAL writes, alongside the requested page,
            // reaches the caller; pageSize and pageIndex are forwarded without any check here.
            return this.baseDAL.GetB2CSpxsmList(pageSize, pageIndex, spxsminfo, ref cnt);
        }

        #region 商品详情

        /// <summary>
        /// 商品详情 部分促销信息 保修信息
        /// </summary>
        /// <param name="spxsm_id"></param>
        /// <param name="hyid">会员id</param>
        /// <returns></returns>
        public CxBjInfo GetSpxsmBjCxInfo(string spxsm_id, string hyid)
        {
            // hyid is forwarded together with the product id. Only the first returned row is read,
            // and any further rows are ignored.
            DataTable dt = this.baseDAL.GetSpxsmBjCxInfo(spxsm_id,hyid);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Each column is read by name, so a result lacking any of these six columns throws
                // ArgumentException. DBNull values become empty strings through ToString.
                CxBjInfo info = new CxBjInfo(){
                    NEWJG=dt.Rows[0]["newlsdj"].ToString(),//最新零售单价
                    CXDBH = dt.Rows[0]["jlbh"].ToString(),//促销单编号
                    WTRMRKURL = dt.Rows[0]["WTRMRKURL"].ToString(),
                    TOPIMGURL = dt.Rows[0]["TOPIMGURL"].ToString(),
                    TOPIC = dt.Rows[0]["TOPIC"].ToString(),
                    WXYDBJ= dt.Rows[0]["WXYDBJ"].ToString()
                };
                return info;
            }
            // Callers must handle null, which covers both a null table and a table with no rows.
            return null;
        }

        #endregion

        #region 促销信息

        /// <summary>
        /// 商品详情 促销
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="spxsm_id"></param>
        /// <returns></returns>
        public List<CxResultInfo> GetSpxsmCxInfo(string userId, string spxsm_id)
        {
            DataTable dt = this.baseDAL.GetSpxsmCxInfo(userId, spxsm_id);
            // The promotion queries below share this shape: the DAL returns a DataTable and
            // ConvertToModel maps its rows into typed objects.
            return ConvertToModel<CxResultInfo>(dt);
        }

        /// <summary>
        /// 团购信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="cxdbh"></param>
        /// <param name="spxsm_id"></param>
        /// <returns></returns>
        public List<CxResultInfo> GetSpxsmTgCxInfo(string userId, string cxdbh, string spxsm_id)
        {
            DataTable dt = this.baseDAL.GetSpxsmTgCxInfo(userId, cxdbh,spxsm_id);
            // Differs from the two-argument overload further down only in also passing spxsm_id to
            // the DAL.
            return ConvertToModel<CxResultInfo>(dt);
        }

        /// <summary>
        /// 抢购信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="cxdbh"></param>
        /// <param name="spxsm_id"></param>
        /// <returns></returns>
        public List<CxResultInfo> GetSpxsmQgCxInfo(string userId, string cxdbh, string spxsm_id)
        {
            DataTable dt = this.baseDAL.GetSpxsmQgCxInfo(userId, cxdbh, spxsm_id);
            return ConvertToModel<CxResultInfo>(dt);
        }

        /// <summary>
        /// 团购商品信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="cxdbh"></param>
        /// <returns></returns>
        public List<CxResultInfo> GetSpxsmTgCxInfo(string userId, string cxdbh)
        {
            DataTable dt = this.baseDAL.GetSpxsmTgCxInfo(userId, cxdbh);
            return ConvertToModel<CxResultInfo>(dt);
        }

        /// <summary>
        /// 团购商品 楼层服饰
        /// </summary>
        /// <param name="spxsm_id"></param>
        /// <returns></returns>
        public List<TgSpFdInfo> GetTgSpFdInfo(string spxsm_id)
        {
            DataTable dt = this.baseDAL.GetB2C_CXDFD(spxsm_id);
            // Backed by the DAL's GetB2C_CXDFD query, with rows mapped into TgSpFdInfo.
            return ConvertToModel<TgSpFdInfo>(dt);
        }
        #endregion

        #region 商品图片
        /// <summary>
        ///  获取商品图片
        /// </summary>
        /// <param name="xsmsp_id"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public List<string> GetSpxsmImageList(string xsmsp_id, string size)
        {
            // The method returns this list in every case, so a null or empty table yields an empty
            // list rather than null.
            List<string> list = new List<string>();
            DataTable dt = this.baseDAL.GetSpxsmTp(xsmsp_id, size,false);
            // Base path prefixed to every stored PATH. It is fetched even when the table turns out
            // to be empty.
            string webPath = this.baseDAL.GetPicWebpath();
            // A null or empty size keeps only rows whose TPGG column is exactly M. Any other size
            // keeps every row the DAL returned.
            bool needM = string.IsNullOrEmpty(size);

            if (dt != null && dt.Rows.Count != 0)
            {
                if (needM)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr["TPGG"].ToString() == "M")
                        {
                            string str = dr["PATH"].ToString();
                            // PATH is used as a format template. With size empty or null, its {0}
                            // placeholder is filled with nothing, so img_{0}.jpg becomes webPath +
                            // img_.jpg. A PATH with stray braces throws FormatException.
                            list.Add(webPath + string.Format(str, size));
                        }
                    }
                }
                else
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string str = dr["PATH"].ToString();
                        // With size L, a PATH of img_{0}.jpg becomes webPath + img_L.jpg. URLs are
                        // added in table order.
                        list.Add(webPath + string.Format(str, size));
                    }
                }
            }

            return list;
        }
        #endregion
        #region 自定义查询

        public DataTable GetSpxsmByZcbj(int pageSize, int pageIndex, string zcsp, B2C_SPXSMInfo info)
        {
            // Returns the DAL's table as is, with no mapping to a model.
            return baseDAL.GetSpxsmByZcbj(pageSize, pageIndex, zcsp, info);
        }

        //通过(FDBH和barcode)查询 JMP_ID
        public DataTable GetSpxsmJmp_idAndFdbhIndexOfBarcode(string fdbh,string barcode)
        {
            return baseDAL.GetSpxsmJmp_idAndFdbhIndexOfBarcode(fdbh, barcode);
        }

        public DataTable GetECARDLX(string dzklx,string cardtype)
        {
            return baseDAL.GetECARDLX(dzklx, cardtype);
        }

        public string SPENCRYPT(string id)
        {
            // Both directions of this pair run in the DAL, and this layer adds no transformation
            // of its own.
            return baseDAL.SPENCRYPT(id);
        }

        public string SPDECRYPT(string encryptedString)
        {
            return baseDAL.SPDECRYPT(encryptedString);
        }
        #endregion
        
        #endregion
        #endregion

        #region 系统管理 操作员权限设置

        /// <summary>
        /// 查询操作员信息
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="pi"></param>
        /// <param name="yhid">账号</param>
        /// <param name="dlmc">登录名称</param>
        /// <param name="rownum"></param>
        /// <returns></returns>
        public DataTable GetCZY(int ps, int pi, string yhid, string dlmc, out int rownum)
        {
            // rownum is an out parameter, so the DAL assigns it before returning along with the
            // page of ps rows at index pi.
            return baseDAL.GetCZY(ps, pi, yhid, dlmc, out rownum);
        }

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <returns></returns>
        public DataTable GetMENU()
        {
            return baseDAL.GetMENU();
        }

        /// <summary>
        /// 加载已授权部门,,起始层为选择的门店  bll
        /// </summary>
        /// <returns></returns>
        public DataTable GetBmTreeBll()
        {
            return baseDAL.GetBmTreeDal();
        }

        /// <summary>
        /// 保存操作员
        /// </summary>
        /// <param name="info"></param>
        /// <param name="fdinfos"></param>
        /// <param name="mninfos"></param>
        /// <param name="bminfos"></param>
        /// <param name="sbinfos"></param>
        /// <param name="RYID"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int SaveCZY(B2C_CZYInfo info,
                           List<B2C_CZYWLDWFDInfo> fdinfos,
                           List<B2C_CZYMENUInfo> mninfos,
                           List<B2C_CZYBMInfo> bminfos,
                           List<B2C_CZYSBQXInfo> sbinfos,
            ref string RYID,
            ref string msg)
        {
            // The operator and its four related lists go to the DAL in one call. RYID and msg are
            // passed by reference so values the DAL writes reach the caller, and the int result is
            // whatever the DAL returns.
            return baseDAL.SaveCZY(info, fdinfos, mninfos, bminfos, sbinfos, ref RYID, ref msg);
        }

        /// <summary>
        /// 查询操作员详情  多个表
        /// </summary>
        /// <param name="ryid"></param>
        /// <returns></returns>
        public object ShowCZY(string ryid)
        {
            // Typed as object, so callers must cast to whatever ProductDAL.ShowCZY builds.
            return baseDAL.ShowCZY(ryid);
        }

        /// <summary>
        /// 删除操作员
        /// </summary>
        /// <param name="ryid"></param>
        /// <returns></returns>
        public int DelCZY(string ryid)
        {
            // The DAL's int result is returned without interpretation.
            return baseDAL.DelCZY(ryid);
        }

        /// <summary>
        /// 会员部门权限
        /// </summary>
        /// <returns></returns>
        public DataTable GetHyBmQx(int pagesize, int pageindex, string mdid, string mdmc, XTCZYInfo CurrentUsr)
        {
            // CurrentUsr is passed whole to the DAL together with the paging values and the mdid
            // and mdmc filters.
            return baseDAL.GetHyBmQx(pagesize, pageindex, mdid, mdmc, CurrentUsr);
        }
        #endregion
    }
}
