/*
 * Answers AJAX requests for the navigation sidebar, choosing a response from the op request value
 * once a current user is confirmed. The module op returns a one-element array in JavaScript
 * literal form that names the top-level module. The menu op returns a JSON object whose html field
 * holds an accordion panel with a fixed list of menu links and whose title field holds the panel
 * name. Both outputs are built from literal text; only the sysid appSetting and, on failure, the
 * user's name come from outside. A request with no user gets a nologin result instead, and any
 * other op value gets an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BaseUtilsNew;
using Newtonsoft.Json;
using BrireTo.Order;

using System.Configuration;
using System.Text;
using System.Web.Security;


namespace BrireTo.Order.Web
{
    /// <summary>
    /// Inherits BasePage for CurrentUsr and implements IRequiresSessionState, which gives the
    /// handler read and write access to session state during the request.
    /// </summary>
    public class menu : BasePage,IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Declared as an override, so this replaces the ProcessRequest inherited from BasePage for
        /// requests routed to this handler.
        /// </summary>
        public override void ProcessRequest(HttpContext context)
        {
            // The login check comes before op is read, so neither the module output nor the menu
            // output is produced without a current user.
            if (CurrentUsr == null)
            {
                // The client receives a serialized ResultClass with SuccFlag set to nologin and a
                // timeout message. The return keeps the switch from running.
                ResultClass result = new ResultClass { SuccFlag = ResultType.nologin, ErrorMsg = "超时咧!" };
                var resjsonexp = JsonConvert.SerializeObject(result);
                HttpContext.Current.Response.Write(resjsonexp);
                return;
            }
            // The HttpRequest indexer searches the query string, then form fields, cookies and
            // server variables, so op may arrive by GET or POST. A null or unmatched value hits no
            // case, and the response stays empty.
            string op = context.Request["op"];
            switch (op)
            {
                // GetModule catches its own exceptions, so this branch needs no try block.
                case "module":
                    {
                        string res = GetModule();
                        context.Response.Write(res);
                        break;
                    }
                case "menu":
                    {
                        // Clear discards anything already buffered in the response, so the body
                        // holds only the menu JSON or the error text.
                        context.Response.Clear();

                        try
                        {
                            context.Response.Write(GetMenus());
                        }
                        catch (Exception e)
                        {
                            // On failure the client gets plain text starting with Menu: followed
                            // by the exception message, rather than JSON. The full exception is
                            // written to the log under the MenuAjaxError key.
                            context.Response.Write("Menu:" + e.Message);
                            Log.Error("MenuAjaxError", e);
                        }
                        break;
                    }
            }         
        }


        /// <summary>
        /// Builds the sidebar panel as HTML: a header div holding the module name, then an
        /// accordionContent div wrapping one ul of li entries. The markup is returned serialized
        /// with JsonConvert as an object with html and title keys. Serializing it as a JSON string
        /// value escapes its double quotes, so the markup travels intact inside the JSON.
        /// </summary>
        public string GetMenus()
        {

            // A StringBuilder avoids creating a new string for each of the many entries appended
            // below.
            StringBuilder sb = new StringBuilder();

            // moduleName is used twice, inside the h2 header and as the title value of the
            // returned JSON, so changing it here updates both.
            string moduleName = "测试系统";
            string orgid = System.Configuration.ConfigurationManager.AppSettings["sysid"];

            // The accordionContent div opened at the end of this append stays open until the final
            // append closes it together with the ul, so opening and closing tags must stay
            // balanced.
            sb.Append("<div class=\"accordionHeader\"><h2><span>Folder</span>" + moduleName + "</h2></div><div class=\"accordionContent\" >");


            // This ul carries the classes tree and treeFolder. Every li below goes directly into
            // it, so the list is flat with no nested ul.
            sb.Append("<ul class=\"tree treeFolder\">");
            
// Each entry follows one pattern. The li title and the a rel both hold the numeric menu id, which
// also appears as the menuid query value. The href is an absolute URL to a page on a fixed host
// and port, the link has external and target navTab set, and the link text is the menu caption. To
// add or change an item, copy a whole line and update all three places where the id appears.
sb.Append("<li  title='4200348'><a parentlevel='01' href=\"http://localhost:50954/Page_Base/CXDGL/SPJGCXD/DefineSPTJCXD.aspx?menuid=4200348&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200348\" target=\"navTab\">特价促销单</a></li>");             
sb.Append("<li  title='4200161'><a parentlevel='11' href=\"http://localhost:50954//Page_Base/TG/DefineCXDJF2/DefineCXDJF2.aspx?menuid=4200161&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200161\" target=\"navTab\">花儿资格单处理</a></li>");             
sb.Append("<li  title='4200171'><a parentlevel='21' href=\"http://localhost:50954//Page_Base/TG/DefineCXDJF/DefineCXDJF.aspx?menuid=4200171&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200171\" target=\"navTab\">积分资格单处理</a></li>");             
// The numbers in the parentlevel position rise by ten per entry, 01, 11, 21 and so on up to 821,
// so they follow the order in which entries are appended.
sb.Append("<li  title='4200197'><a parentlevel='31' href=\"http://localhost:50954//Page_Base/TG/DefineCXD0/DefineCXD0.aspx?menuid=4200197&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200197\" target=\"navTab\">0元团购单处理</a></li>");             
sb.Append("<li  title='4200538'><a parentlevel='41' href=\"http://localhost:50954//Page_Base/OrderFP/OrderFP.aspx?menuid=4200538&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200538\" target=\"navTab\">订单发票处理</a></li>");             
sb.Append("<li  title='4200524'><a parentlevel='51' href=\"http://localhost:50954/Page_Base/CheckCost/CheckCost.aspx?menuid=4200524&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200524\" target=\"navTab\">订单运费查询</a></li>");             
sb.Append("<li  title='4200525'><a parentlevel='61' href=\"http://localhost:50954/Page_Base/TG/TGSJList/TGSJList.aspx?menuid=4200525&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200525\" target=\"navTab\">团购单查询</a></li>");             
sb.Append("<li  title='4200537'><a parentlevel='71' href=\"http://localhost:50954/Page_Base/OrderKdChange/OrderKdChange.aspx?menuid=4200537&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200537\" target=\"navTab\">订单修改快递信息</a></li>");             
sb.Append("<li  title='4200191'><a parentlevel='81' href=\"http://localhost:50954/Page_Base/TG/DefineTGSPSX/DefineTGSPSX.aspx?menuid=4200191&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200191\" target=\"navTab\">团购单商品显示顺序</a></li>");             
sb.Append("<li  title='4200549'><a parentlevel='91' href=\"http://localhost:50954/page_base/orderkdph_pad/orderkdph_pad.aspx?menuid=4200549&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200549\" target=\"navTab\">自提点取货验证</a></li>");             
// WebFrameBase.aspx serves several menus. They differ only in the type query value (1 here, and 5,
// 0, 3, 8 and 10 further down), with b2cbj added on some, so those values and menuid are what tell
// the entries apart.
sb.Append("<li  title='4200054'><a parentleve'101' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=1&menuid=4200054&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200054\" target=\"navTab\">分类菜单商标显示维护</a></li>");             
sb.Append("<li  title='4200059'><a parentlevel='111' href=\"http://localhost:50954/Page_Base/SPWH/SHSM/SHSM.aspx?menuid=4200059&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200059\" target=\"navTab\">配货退货说明维护</a></li>");             
sb.Append("<li  title='4200044'><a parentlevel='121' href=\"http://localhost:50954/Page_Base/CarryGZD/DefineCarryGZD.aspx?menuid=4200044&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200044\" target=\"navTab\">促销运费规则定义</a></li>");             
sb.Append("<li  title='4200045'><a parentlevel='131' href=\"http://localhost:50954/Page_Base/CarryGZD/CarryGZDList.aspx?menuid=4200045&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200045\" target=\"navTab\">促销运费规则查询</a></li>");             
sb.Append("<li  title='4200052'><a parentleve'141' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=5&menuid=4200052&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200052\" target=\"navTab\">文章内容定义</a></li>");             
sb.Append("<li  title='4200224'><a parentlevel='151' href=\"http://localhost:50954/Page_Base/SPWH/SPKSMList/SPKSMList.aspx?menuid=4200224&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200224\" target=\"navTab\">按款式码修改</a></li>");             
sb.Append("<li  title='4200297'><a parentlevel='161' href=\"http://localhost:50954/Page_Base/SPWH/LpkList/LpkList.aspx?menuid=4200297&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200297\" target=\"navTab\">礼品卡查询</a></li>");             
sb.Append("<li  title='4200210'><a parentlevel='171' href=\"http://localhost:50954/Page_Base/SPGL/DefineB2CSPFL/DefineB2CSPFL.aspx?menuid=4200210&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200210\" target=\"navTab\">商品显示分类定义</a></li>");             
sb.Append("<li  title='4200355'><a parentlevel='181' href=\"http://localhost:50954/Page_Base/CXDGL/SPMJCXD/DefineSPMJCXD.aspx?menuid=4200355&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200355\" target=\"navTab\">商品满减促销单</a></li>");             
sb.Append("<li  title='4200376'><a parentlevel='191' href=\"http://localhost:50954/Page_Base/CXDGL/JQZPCXD/DefineJQZPCXD.aspx?menuid=4200376&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200376\" target=\"navTab\">赠品促销单</a></li>");             
sb.Append("<li  title='4200227'><a parentlevel='201' href=\"http://localhost:50954//Page_Base/SPWH/SPPLBG/SPPLBG.aspx?menuid=4200227&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200227\" target=\"navTab\">批量修改销售码信息</a></li>");             
sb.Append("<li  title='4200336'><a parentlevel='211' href=\"http://localhost:50954/Page_Base/CXDGL/SPJGCXD/DefineSPJGCXD.aspx?menuid=4200336&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200336\" target=\"navTab\">商品价格促销单</a></li>");             
sb.Append("<li  title='4200312'><a parentlevel='221' href=\"http://localhost:50954/Page_Base/CXDGL/SPQGCXD/DefineSPQGCXD.aspx?menuid=4200312&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200312\" target=\"navTab\">抢购促销单</a></li>");             
sb.Append("<li  title='4200338'><a parentlevel='231' href=\"http://localhost:50954/Page_Base/CXDGL/SPZKCXD/DefineSPZKCXD.aspx?menuid=4200338&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200338\" target=\"navTab\">商品折扣促销单</a></li>");             
sb.Append("<li  title='4200007'><a parentlevel='241' href=\"http://localhost:50954/Page_Base/XTGL/SysParameter/SysParameter.aspx?menuid=4200007&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200007\" target=\"navTab\">B2C系统配置参数</a></li>");             
// OrderRefundList.aspx is likewise shared by five entries, each passing a different op value: zz
// here, then shenhe, shouhuo, tuikuan and chaxun further down.
sb.Append("<li  title='4200515'><a parentleve'251' href=\"http://localhost:50954/Page_Base/OrderRefundList/OrderRefundList.aspx?op=zz&menuid=4200515&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200515\" target=\"navTab\">退货单终止</a></li>");             
sb.Append("<li  title='4200298'><a parentlevel='261' href=\"http://localhost:50954/Page_Base/SPWH/ModifyLpkBj/ModifyLpkBj.aspx?menuid=4200298&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200298\" target=\"navTab\">礼品卡商品上下线</a></li>");             
sb.Append("<li  title='4200014'><a parentlevel='271' href=\"http://localhost:50954/Page_Base/NRGL/KeyWord/KeyWord.aspx?menuid=4200014&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200014\" target=\"navTab\">搜索关键字维护</a></li>");             
sb.Append("<li  title='4200053'><a parentleve'281' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=0&b2cbj=1&menuid=4200053&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200053\" target=\"navTab\">广告图片定义</a></li>");             
sb.Append("<li  title='4200039'><a parentlevel='291' href=\"http://localhost:50954/Page_Base/CARRY/DefineCARRY/DefineKDGZZ.aspx?menuid=4200039&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200039\" target=\"navTab\">运费标准定义</a></li>");             
sb.Append("<li  title='4200040'><a parentlevel='301' href=\"http://localhost:50954/Page_Base/CARRY/DefineCARRYCOMPANY/DefineCARRYCOMPANY.aspx?menuid=4200040&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200040\" target=\"navTab\">快递公司定义</a></li>");             
sb.Append("<li  title='4200041'><a parentlevel='311' href=\"http://localhost:50954/Page_Base/CARRY/DefineDQ/DefineDQ.aspx?menuid=4200041&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200041\" target=\"navTab\">配送地区定义</a></li>");             
sb.Append("<li  title='4200042'><a parentlevel='321' href=\"http://localhost:50954/Page_Base/CARRY/DefineCARRIAGE/DefineCARRIAGE.aspx?menuid=4200042&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200042\" target=\"navTab\">运费定义</a></li>");             
sb.Append("<li  title='4200043'><a parentlevel='331' href=\"http://localhost:50954/Page_Base/CARRY/DefineZTDDDEF/DefineZTDDDEF.aspx?menuid=4200043&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200043\" target=\"navTab\">自提地点定义</a></li>");             
sb.Append("<li  title='4200058'><a parentlevel='341' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPMSMODEL/DefineSPMSMODEL_p.aspx?menuid=4200058&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200058\" target=\"navTab\">商品描述模板定义</a></li>");             
sb.Append("<li  title='4200049'><a parentlevel='351' href=\"http://localhost:50954/Page_Base/FKFS/Srch_B2C_FKFS.aspx?menuid=4200049&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200049\" target=\"navTab\">付款方式定义</a></li>");             
sb.Append("<li  title='4200055'><a parentleve'361' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=3&menuid=4200055&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200055\" target=\"navTab\">商品显示位置维护</a></li>");             
sb.Append("<li  title='4200051'><a parentlevel='371' href=\"http://localhost:50954/Page_Base/NRGL/WebFrame/DefineWebFrame.aspx?menuid=4200051&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200051\" target=\"navTab\">页面框架定义</a></li>");             
sb.Append("<li  title='4200050'><a parentlevel='381' href=\"http://localhost:50954/Page_Base/FKFS/Srch_B2C_FKFS.aspx?menuid=4200050&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200050\" target=\"navTab\">付款方式查询</a></li>");             
sb.Append("<li  title='4200078'><a parentlevel='391' href=\"http://localhost:50954/Page_Base/NRGL/DefineSEO/DefineSEO.aspx?menuid=4200078&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200078\" target=\"navTab\">SEO维护</a></li>");             
sb.Append("<li  title='4200203'><a parentlevel='401' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPSX.aspx?menuid=4200203&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200203\" target=\"navTab\">商品属性定义</a></li>");             
sb.Append("<li  title='4200206'><a parentlevel='411' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPFL/DefineSPFL.aspx?menuid=4200206&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200206\" target=\"navTab\">商品经营分类定义</a></li>");             
sb.Append("<li  title='4200207'><a parentlevel='421' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPSB/DefineSPSB.aspx?menuid=4200207&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200207\" target=\"navTab\">商品商标定义</a></li>");             
sb.Append("<li  title='4200291'><a parentlevel='431' href=\"http://localhost:50954/Page_Base/SPWH/DefineLPK/DefineLPK.aspx?menuid=4200291&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200291\" target=\"navTab\">礼品卡商品录入</a></li>");             
// Besides menuid, a few entries pass one extra fixed query value to their page, such as zcsp here
// and hsfs on the stock entry a few lines below.
sb.Append("<li  title='4200101'><a parentleve'441' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPXX/DefineSPXX.aspx?zcsp=3&menuid=4200101&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200101\" target=\"navTab\">虚拟团购商品录入</a></li>");             
sb.Append("<li  title='4200293'><a parentlevel='451' href=\"http://localhost:50954/Page_Base/SPWH/ModifyLpkBj/ModifyLpkBj.aspx?menuid=4200293&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200293\" target=\"navTab\">礼品卡商品修改</a></li>");             
sb.Append("<li  title='4200225'><a parentlevel='461' href=\"http://localhost:50954/Page_Base/SPWH/CreateSPXSM/CreateSPXSM.aspx?menuid=4200225&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200225\" target=\"navTab\">销售码商品录入</a></li>");             
sb.Append("<li  title='4200226'><a parentlevel='471' href=\"http://localhost:50954/Page_Base/SPWH/SPXSMList/SPXSMList.aspx?menuid=4200226&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200226\" target=\"navTab\">销售码修改</a></li>");             
sb.Append("<li  title='4200242'><a parentleve'481' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=8&menuid=4200242&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200242\" target=\"navTab\">商品分类显示位置定义</a></li>");             
sb.Append("<li  title='4200256'><a parentleve'491' href=\"http://localhost:50954/Page_Base/SPWH/LYSPXSMKC/LYSPXSMKC.aspx?hsfs=3&menuid=4200256&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200256\" target=\"navTab\">联营商品库存</a></li>");             
sb.Append("<li  title='4200060'><a parentlevel='501' href=\"http://localhost:50954/Page_Base/SPWH/SPCX/DefineSPCX.aspx?menuid=4200060&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200060\" target=\"navTab\">商品促销水印</a></li>");             
sb.Append("<li  title='4200180'><a parentlevel='511' href=\"http://localhost:50954/Page_Base/TG/DefineWLDW/DefineWLDW.aspx?menuid=4200180&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200180\" target=\"navTab\">团购商家定义</a></li>");             
sb.Append("<li  title='4200276'><a parentlevel='521' href=\"http://localhost:50954//Page_Base/SPWH/SPPrint/SPPrint.aspx?menuid=4200276&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200276\" target=\"navTab\">商品导出</a></li>");             
sb.Append("<li  title='4200319'><a parentlevel='531' href=\"http://localhost:50954/Page_Base/SPGL/DefineSPGROUP/DefineSPGROUP.aspx?menuid=4200319&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200319\" target=\"navTab\">商品组定义</a></li>");             
sb.Append("<li  title='4200329'><a parentlevel='541' href=\"http://localhost:50954/Page_Base/HYGL/DefineHyGroup/DefineHyGroup.aspx?menuid=4200329&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200329\" target=\"navTab\">会员组定义</a></li>");             
sb.Append("<li  title='4200185'><a parentlevel='551' href=\"http://localhost:50954/Page_Base/TG/DefineCXD/DefineCXD.aspx?menuid=4200185&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200185\" target=\"navTab\">团购单处理</a></li>");             
sb.Append("<li  title='4200015'><a parentlevel='561' href=\"http://localhost:50954//Page_Base/TG/B2CMDDY/B2CMDDY.aspx?menuid=4200015&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200015\" target=\"navTab\">定义门店</a></li>");             
sb.Append("<li  title='4200563'><a parentlevel='571' href=\"http://localhost:50954/Page_Base/DefineDYYH/DefineDYYH.aspx?menuid=4200563&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200563\" target=\"navTab\">验证人员及权限</a></li>");             
sb.Append("<li  title='4200334'><a parentlevel='581' href=\"http://localhost:50954/Page_Base/SPGL/SpGroupList/SpGroupList.aspx?menuid=4200334&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200334\" target=\"navTab\">商品组查询</a></li>");             
sb.Append("<li  title='4200343'><a parentlevel='591' href=\"http://localhost:50954/Page_Base/CXDGL/SPJGCXD/SPJGCXDList.aspx?menuid=4200343&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200343\" target=\"navTab\">促销单查询</a></li>");             
sb.Append("<li  title='4200347'><a parentlevel='601' href=\"http://localhost:50954/Page_Base/HYGL/HyGroupList/HyGroupList.aspx?menuid=4200347&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200347\" target=\"navTab\">会员组查询</a></li>");             
sb.Append("<li  title='4200368'><a parentlevel='611' href=\"http://localhost:50954/Page_Base/CARRY/DefineDQGROUP/DefineDQGROUP.aspx?menuid=4200368&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200368\" target=\"navTab\">地区组定义</a></li>");             
sb.Append("<li  title='4200115'><a parentlevel='621' href=\"http://localhost:50954//Page_Base/TG/DefineB2C_SQ/DefineB2C_SQ.aspx?menuid=4200115&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200115\" target=\"navTab\">商圈定义</a></li>");             
sb.Append("<li  title='4200182'><a parentlevel='631' href=\"http://localhost:50954/Page_Base/TG/DefineWLDWSITE/DefineWLDWSITE.aspx?menuid=4200182&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200182\" target=\"navTab\">团购商家位置定义</a></li>");             
sb.Append("<li  title='4200409'><a parentlevel='641' href=\"http://localhost:50954/Page_Base/HYGL/CONSULT/CONSULT.aspx?menuid=4200409&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200409\" target=\"navTab\">会员咨询答复</a></li>");             
sb.Append("<li  title='4200421'><a parentlevel='651' href=\"http://localhost:50954/Page_Base/HYGL/DefineJFCXD.aspx?menuid=4200421&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200421\" target=\"navTab\">积分促销管理</a></li>");             
// This is the only entry routed to the report folder. It names the report to open through the page
// query value instead of a separate aspx file.
sb.Append("<li  title='4200438'><a parentleve'661' href=\"http://localhost:50954/report/ReportModel.aspx?page=BBParamForm_SrchHYJFCXD&menuid=4200438&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200438\" target=\"navTab\">积分促销单查询</a></li>");             
sb.Append("<li  title='4200445'><a parentlevel='671' href=\"http://localhost:50954//Page_Base/HYGL/COMMENT/B2CCOMMENT.aspx?menuid=4200445&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200445\" target=\"navTab\">顾客评价审核</a></li>");             
sb.Append("<li  title='4200503'><a parentlevel='681' href=\"http://localhost:50954/Page_Base/OrderInput/OrderInput.aspx?menuid=4200503&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200503\" target=\"navTab\">电话订单录入</a></li>");             
// OrderList.aspx is shared by the entries with op values xfyh, zz, qrsh, yishouhuo and chaxun,
// which follow here and further down.
sb.Append("<li  title='4200505'><a parentleve'691' href=\"http://localhost:50954/Page_Base/OrderList/OrderList.aspx?op=xfyh&menuid=4200505&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200505\" target=\"navTab\">缺货订单</a></li>");             
sb.Append("<li  title='4200507'><a parentleve'701' href=\"http://localhost:50954/Page_Base/OrderList/OrderList.aspx?op=zz&menuid=4200507&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200507\" target=\"navTab\">订单终止</a></li>");             
sb.Append("<li  title='4200508'><a parentlevel='711' href=\"http://localhost:50954/Page_Base/OrderCheck/OrderCheck.aspx?menuid=4200508&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200508\" target=\"navTab\">订单审核</a></li>");             
sb.Append("<li  title='4200509'><a parentlevel='721' href=\"http://localhost:50954/Page_Base/OrderKdph/OrderKdph.aspx?menuid=4200509&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200509\" target=\"navTab\">订单配货</a></li>");             
sb.Append("<li  title='4200512'><a parentleve'731' href=\"http://localhost:50954/Page_Base/OrderList/OrderList.aspx?op=qrsh&menuid=4200512&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200512\" target=\"navTab\">订单确认收货</a></li>");             
sb.Append("<li  title='4200514'><a parentleve'741' href=\"http://localhost:50954/Page_Base/OrderList/OrderList.aspx?op=yishouhuo&menuid=4200514&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200514\" target=\"navTab\">退货申请</a></li>");             
sb.Append("<li  title='4200516'><a parentleve'751' href=\"http://localhost:50954/Page_Base/OrderRefundList/OrderRefundList.aspx?op=shenhe&menuid=4200516&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200516\" target=\"navTab\">退货单审核</a></li>");             
sb.Append("<li  title='4200517'><a parentleve'761' href=\"http://localhost:50954/Page_Base/OrderRefundList/OrderRefundList.aspx?op=shouhuo&menuid=4200517&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200517\" target=\"navTab\">退货单收货确认</a></li>");             
sb.Append("<li  title='4200518'><a parentleve'771' href=\"http://localhost:50954/Page_Base/OrderRefundList/OrderRefundList.aspx?op=tuikuan&menuid=4200518&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200518\" target=\"navTab\">退货单退款确认</a></li>");             
sb.Append("<li  title='4200519'><a parentleve'781' href=\"http://localhost:50954/Page_Base/OrderList/OrderList.aspx?op=chaxun&menuid=4200519&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200519\" target=\"navTab\">订单查询</a></li>");             
sb.Append("<li  title='4200520'><a parentleve'791' href=\"http://localhost:50954/Page_Base/OrderRefundList/OrderRefundList.aspx?op=chaxun&menuid=4200520&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200520\" target=\"navTab\">退货单查询</a></li>");             
sb.Append("<li  title='4200523'><a parentlevel='801' href=\"http://localhost:50954/Page_Base/OrderPrint/PrintModel.aspx?menuid=4200523&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200523\" target=\"navTab\">订单打印</a></li>");             
sb.Append("<li  title='4200345'><a parentlevel='811' href=\"http://localhost:50954/Page_Base/CXDGL/SPKJCXD/DefineSPKJCXD.aspx?menuid=4200345&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200345\" target=\"navTab\">微砍价</a></li>");             
// Entries appear in the panel in the order they are appended, so inserting a line at a given
// position places that menu item there.
sb.Append("<li  title='4200061'><a parentleve'821' href=\"http://localhost:50954/Page_Base/NRGL/WebFrameEdit/WebFrameBase/WebFrameBase.aspx?type=10&b2cbj=1&menuid=4200061&ck=&PERSON_ID=0\" external=\"true\" rel=\"4200061\" target=\"navTab\">商标图片定义</a></li>");



            // Closes the ul opened for the tree and the accordionContent div opened after the
            // header.
            sb.Append("</ul></div>");
            
            // Output shape: {"html":"<div class=\"accordionHeader\">…","title":"测试系统"}, with the
            // inner double quotes escaped by the serializer.
            return JsonConvert.SerializeObject(new Dictionary<string, string> { { "html", sb.ToString() }, { "title", moduleName } });
        }

        // 获取页面的一级级菜单标题

        public string GetModule()
        {

            // Builds the top-level module list in JavaScript object-literal form, with unquoted
            // keys and single-quoted values. This is not strict JSON, so a strict JSON parser
            // would reject it.
            StringBuilder sb = new StringBuilder();
            // The bracket is opened before the try, so the catch below must clear the builder
            // rather than append to it.
            sb.Append("[");

            try
            {
                string orgid = System.Configuration.ConfigurationManager.AppSettings["sysid"];

                // modulename is a fixed caption, separate from the 测试系统 title that GetMenus
                // returns.
                string modulename = "测试管理";


                // With sysid set to 42, the item reads { id: 'a42', pId:'42', name: '测试管理',title:
                // '42',level:'1'}. The id is the org id prefixed with a, while pId and title
                // repeat the org id.
                sb.Append("{ id: 'a" + orgid + "', pId:'" + orgid + "', name: '" + modulename + "',title: '" + orgid + "',level:'1'},\r\n");

                // The closing bracket must be appended before the replacements below, because the
                // pattern they search for includes it.
                sb.Append("]");

                 // Each item ends with a comma and CRLF so that further items could follow in the
                 // same format. Replacing ",\r\n]" with "]" strips that separator after the last
                 // item, and removing the remaining \n characters leaves the text on one line.
                 sb.Replace(",\r\n]", "]");
                 sb.Replace("\n", "");

            }
            catch (Exception)
            {
                // If building the list throws, a fixed one-item array naming the current user is
                // returned instead, with the name in double quotes, id 1 and pId 0. When called
                // from ProcessRequest, CurrentUsr has already been checked for null.
                string str = "[{ id: 1, pId: 0, name: \"" + CurrentUsr.PERSON_NAME + "\" ,title:\"1\"}]";
                // Clear runs first because the builder may already hold the opening bracket and
                // part of the item.
                sb.Clear();
                sb.Append(str);
            }

            return sb.ToString();
        }
        

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for another request, so
        /// each request gets a new object.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
