/*
 * Business-layer logic for verifying group-buy voucher codes, changing operator passwords and
 * confirming order pickup. Most queries are passed through to one MTgVerifyDAL. TuanMyqVerify
 * checks and redeems a single code without an operator. TuanVerify and TuanVerify2 loop over a
 * list of codes for an operator, running permission, branch-participation, status and date checks,
 * and return one ResultClass per code. Redemption itself is done by the DAL's Proc_MakeTgqYzjl.
 * After a successful redemption TuanVerify2 also calls ReturnCuiHua, which credits FHJE through
 * the CRM to the member in DHR and either records that locally or queues it. PosDGZTYZ resolves an
 * order number from POSBILLID and FDBH and hands off to DGZTYZ, which checks the pickup code, runs
 * Proc_Dhdph and then sets the order to 配送完成.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using System.Data;
using BrireTo.Order.Model;
using BaseUtilsNew;
using ImageManager;

namespace BrireTo.Order.BLL
{
   public class MTgVerifyBLL:BaseBLL
    {
       /// <summary>
       /// Every public method here reads or writes through this one DAL instance, which the
       /// constructor creates.
       /// </summary>
       private MTgVerifyDAL baseDal;
       /// <summary>
       /// Read from ImageManager.ImageInfo.ImgWebIp once per instance, when the object is
       /// constructed.
       /// </summary>
       string imgwebip = ImageManager.ImageInfo.ImgWebIp;
       public MTgVerifyBLL()
       {
           baseDal = new MTgVerifyDAL();
       }
       public DataTable getPWD(string logname)
       {
           return baseDal.getPWD(logname);
       }
       /// <summary>
       /// 根据查询参数返回员工信息apply.tg
       /// </summary>
       /// <param name="logname">登录名</param>
       /// <param name="pwd">密码</param>
       /// <returns>员工info list</returns>
       public DataTable GetB2C_CZY(string logname, string pwd)
       {
           return baseDal.GetB2C_CZY(logname, pwd);
       }
       public DataTable GetMyqInfoList(string userId)
       {
           return baseDal.GetMyqInfoList(userId);
       }
       
       public DataTable GetB2C_CZYinfo(string logname, string pwd)
       {
           return baseDal.GetB2C_CZYinfo(logname, pwd);
       }
       public DataTable getCzySb(string ryid)
       {
           return baseDal.getCzySb(ryid);
       }
       public DataTable getAllCzy(string ryid)
       {
           return baseDal.getAllCzy(ryid);
       }

       /// <summary>
       /// 获取员工所属部门名称
       /// </summary>
       /// <param name="BMDM">部门代码</param>
       /// <returns></returns>
       public DataTable GetBMMC(string BMDM)
       {
           return baseDal.GetBMMC(BMDM);
       }

       /// <summary>
       /// 修改密码
       /// </summary>
       /// <param name="ryid">员工id</param>
       /// <param name="passWord">原密码</param>
       /// <param name="newPassWord">修改后密码</param>
       /// <param name="msg">输出错误提示</param>
       /// <returns></returns>
       public bool ModPassword(string ryid, string passWord, string newPassWord, out string msg)
       {
           // The old password is checked first, and UpdataCZY is called only if CheckCZY accepts
           // it. On success msg is set to an empty string; on either failure it carries the
           // reason.
           bool flag = baseDal.CheckCZY(ryid, passWord);

           if (flag == false)
           {
               msg = "ryid:" + ryid + "的原密码不正确";
               return false;
           }
           else
           {
               flag = baseDal.UpdataCZY(ryid, newPassWord);
               if (flag == false)
               {
                   msg = "修改失败";
                   return false;
               }
               else
               {
                   msg = "";
                   return true;
               } 
           }
       }

       /// <summary>
       /// 获得操作员拥有往来单位分店权限列表
       /// </summary>
       /// <param name="ryid">操作员id</param>
       /// <returns></returns>
       public DataTable GetWldwFd(string ryid)
       {
           return baseDal.GetWldwFd(ryid);
       }
       /// <summary>
       /// 团购券验证
       /// </summary>
       /// <param name="myqCode">验证码</param>
       /// <returns>bool</returns>
       public bool TuanMyqVerify(string myqCode, ref string rMsg)
       {
           // Only the code is set on the query object, so SelectTUANVERIFY2 looks the voucher up
           // by code alone, with no supplier filter. Only the first returned row is used.
           B2C_TUANVERIFYInfo info = new B2C_TUANVERIFYInfo() { VERIFY = myqCode };
           DataTable dt = baseDal.SelectTUANVERIFY2(info);
           if (dt != null && dt.Rows.Count > 0)
           {
               String tID = dt.Rows[0]["ID"].ToString();
               String wldwinx = dt.Rows[0]["WLDWINX"].ToString();
               String wldw = dt.Rows[0]["WLDW"].ToString();
               //此代金券的发放
               String cyTG = dt.Rows[0]["DHDBH"].ToString();
               //返回0为未验证 1为已验证 2为已过期 3为已失效
               string status = dt.Rows[0]["STATUS"].ToString();
               string KSRQ = dt.Rows[0]["KSRQ"].ToString();
               string JSRQ = dt.Rows[0]["JSRQ"].ToString();

               DataTable dtTgInfo = baseDal.GetCxdSpinfo(cyTG);

               // Only status "0" can be redeemed. Statuses "1" to "4" each return false with their
               // own message, and any other value falls through to the final return false with
               // rMsg left as the caller passed it.
               if (status == "0")
               {
                   string wldwinx2 = wldwinx;
                   // DateTime.Parse throws on a blank or unparseable JSRQ or KSRQ, and nothing
                   // here catches it. The voucher is usable only when KSRQ ≤ now ≤ JSRQ, with both
                   // ends inclusive.
                   DateTime ntime = DateTime.Parse(JSRQ);
                   if (DateTime.Parse(KSRQ).CompareTo(DateTime.Now) <= 0)
                   {
                       if (ntime.CompareTo(DateTime.Now) >= 0)
                       {
                           B2CMAKETGQXSJL mkinfo = new B2CMAKETGQXSJL();
                           mkinfo.v_ID = tID;
                           mkinfo.v_WLDWInx = wldwinx2;
                           // CZY is fixed to "-1" here, while the list-based methods pass the
                           // operator's ryid.
                           mkinfo.v_CZY = "-1";
                           mkinfo.v_YHMsg = "";
                           mkinfo.v_ErrorMsg = "";

                           // rMsg receives the DAL's out message. If the procedure returns null,
                           // that message is kept and the method ends at the final return false.
                           B2CMAKETGQXSJL outItems = baseDal.Proc_MakeTgqYzjl(mkinfo, out rMsg);
                           if (outItems != null)
                           {
                               // An empty v_ErrorMsg, or the literal text "null", counts as
                               // success. Otherwise the failure text shows v_YHMsg, not
                               // v_ErrorMsg.
                               if (string.IsNullOrEmpty(outItems.v_ErrorMsg) || outItems.v_ErrorMsg == "null")
                               {
                                   return true;
                               }
                               else
                               {
                                   rMsg = "无法记账,不能核销(" + outItems.v_YHMsg + ")";
                                   return false;
                               }
                           }
                       }
                       else
                       {
                           rMsg = "此验证码已过期!(" + KSRQ + "至" + JSRQ + ")";
                           return false;
                       }
                   }
                   else
                   {
                       rMsg = "此券还未到开始日期，不能使用!(" + KSRQ + "至" + JSRQ + ")";
                       return false;
                   }
               }
               else if (status == "1")
               {
                   rMsg = "此验证码已使用！";
                   return false;
               }
               else if (status == "2")
               {
                   rMsg = "此验证码已过期!";
                   return false;
               }
               else if (status == "3")
               {
                   rMsg = "此验证码已作废!";
                   return false;
               }
               else if (status == "4")
               {
                   rMsg = "此验证码已退货!";
                   return false;
               }

           }
           else
           {
               rMsg = "此验证码不存在！";
               return false;
           }
           return false;
       }
       /// <summary>
       /// 团购券验证to分店记账(不判断员工权限)
       /// </summary>
       /// <param name="ryid">员工ryid</param>
       /// <param name="list">验证码list</param>
       /// <returns>ResultClass列表</returns>
       public List<ResultClass> TuanVerify2(string ryid, List<string> list)
       {

           // Each code in list yields exactly one ResultClass, in input order. The early-exit
           // branches add theirs and continue, and every other path adds rc at the end of the loop
           // body. An empty list gives an empty result.
           List<ResultClass> returnlist = new List<ResultClass>();
           ResultClass rc = new ResultClass();
           B2C_TUANVERIFYInfo info = new B2C_TUANVERIFYInfo();
           B2C_TUANVERIFYInfo outinfo = new B2C_TUANVERIFYInfo();
           string msg = "";
           foreach (string verifyCode in list)
           {
               rc = new ResultClass();
               info = new B2C_TUANVERIFYInfo() { VERIFY = verifyCode };
               DataTable dt = baseDal.SelectTUANVERIFY2(info);
               if (dt != null && dt.Rows.Count > 0)
               {
                   String tID = dt.Rows[0]["ID"].ToString();
                   String wldwinx = dt.Rows[0]["WLDWINX"].ToString();
                   String wldw = dt.Rows[0]["WLDW"].ToString();
                   //此代金券的发放
                   String cyTG = dt.Rows[0]["DHDBH"].ToString();
                   //返回0为未验证 1为已验证 2为已过期 3为已失效
                   string status = dt.Rows[0]["STATUS"].ToString();
                   string KSRQ = dt.Rows[0]["KSRQ"].ToString();
                   string JSRQ = dt.Rows[0]["JSRQ"].ToString();

                   // Unlike TuanVerify, the supplier and branch come from the voucher row itself,
                   // so any operator with a B2C_CZYWLDWFD row for that pair may verify the code.
                   if (string.IsNullOrEmpty(wldwinx) || string.IsNullOrEmpty(wldw))
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "团购券没有指定供应商和分店,不能验证!";
                       returnlist.Add(rc);
                       continue;
                   }
                   else
                   {
                       // A null result from GetObject is treated as the operator having no
                       // permission for this supplier and branch.
                       if (((B2C_CZYWLDWFDInfo)baseDal.GetObject<B2C_CZYWLDWFDInfo>(new B2C_CZYWLDWFDInfo(ryid, wldw, wldwinx))) == null)
                       {
                           rc.SuccFlag = -1;
                           rc.ErrorMsg = "没有验证此验证码的权限";
                           returnlist.Add(rc);
                           continue;
                       }
                   }

                   // The full voucher row is reloaded by ID alone (info still holds the plain code).
                   info.ID = tID;//代金券更新记录条件
                   outinfo = baseDal.GetObject<B2C_TUANVERIFYInfo>(new B2C_TUANVERIFYInfo() { ID = tID });

                   // GetCytgfd lists the branches for the DHDBH of the reloaded row, and the
                   // voucher's WLDWINX must appear among them.
                   DataTable dtCytgfd = baseDal.GetCytgfd(outinfo.DHDBH);

                   // The filter is built by plain concatenation without quotes; for example,
                   // wldwinx "15" gives the expression WLDWINX=15.
                   DataRow[] drCytgfds = dtCytgfd.Select("WLDWINX=" + wldwinx);

                   if (drCytgfds.Length == 0)
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "该分店不参与此次团购!";
                       returnlist.Add(rc);
                       continue;
                   }

                   // The first row of this table supplies NAME, DDLY and JE for the success text,
                   // and FHJE and DHR for ReturnCuiHua. An empty table therefore throws on the
                   // success path, and that exception ends the whole loop.
                   DataTable dtTgInfo = baseDal.GetCxdSpinfo(outinfo.DHDBH);

                   if (status == "0")
                   {
                       string wldwinx2 = wldwinx;
                       //判断有效期
                       B2CMAKETGQXSJL mkinfo = new B2CMAKETGQXSJL();
                       mkinfo.v_ID = tID;
                       mkinfo.v_WLDWInx = wldwinx2;
                       mkinfo.v_CZY = ryid;
                       mkinfo.v_YHMsg = "";
                       mkinfo.v_ErrorMsg = "";
                       // This uses the same inclusive window as TuanMyqVerify, KSRQ ≤ now ≤ JSRQ.
                       // A parse failure throws out of the loop.
                       DateTime ntime = DateTime.Parse(JSRQ);
                       if (DateTime.Parse(KSRQ).CompareTo(DateTime.Now) <= 0)
                       {
                           if (ntime.CompareTo(DateTime.Now) >= 0)
                           {
                               // If the procedure returns null, rc keeps the values a new
                               // ResultClass starts with.
                               B2CMAKETGQXSJL outItems = baseDal.Proc_MakeTgqYzjl(mkinfo, out msg);
                               if (outItems != null)
                               {
                                   if (string.IsNullOrEmpty(outItems.v_ErrorMsg) || outItems.v_ErrorMsg == "null")
                                   {
                                       rc.SuccFlag = 0;
                                       // Example: NAME "A", DDLY "10" and JE 50 give
                                       // "套餐为A，金额:50元，验证通过". For DDLY "11" or "12" the amount part
                                       // is left out.
                                       rc.ErrorMsg = "套餐为" + dtTgInfo.Rows[0]["NAME"].ToString()
                                           + (dtTgInfo.Rows[0]["DDLY"].ToString() == "12" || dtTgInfo.Rows[0]["DDLY"].ToString() == "11" ? ""
                                           : ("，金额:" + dtTgInfo.Rows[0]["JE"] + "元"))
                                           + "，验证通过";
                                       // ReturnCuiHua runs only after a successful redemption,
                                       // using the DHDBH of the row that was looked up.
                                       msg = ReturnCuiHua(new ReturnCuihuaInfo() { CXDSPINFO = dtTgInfo, DHDJLBH = cyTG });
                                   }
                                   else
                                   {
                                       rc.SuccFlag = -1;
                                       rc.ErrorMsg = outItems.v_ErrorMsg;
                                   }
                               }
                           }
                           else
                           {
                               rc.SuccFlag = -1;
                               rc.ErrorMsg = "此验证码已过期!";
                           }
                       }
                       else
                       {
                           rc.SuccFlag = -1;
                           rc.ErrorMsg = "此券还未到开始日期，不能使用!(" + KSRQ + "至" + JSRQ + ")";
                       }
                   }
                   // These are separate ifs, but status holds a single value, so at most one of
                   // the five blocks runs. Any other value leaves rc as it was created.
                   if (status == "1")
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "此验证码已使用！";
                   }
                   if (status == "2")
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "此验证码已过期!";
                   }
                   if (status == "3")
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "此验证码已作废!";
                   }
                   if (status == "4")
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "此验证码已退货!";
                   }

               }
               else
               {
                   rc.SuccFlag = -1;
                   rc.ErrorMsg = "此验证码不存在！";
               }

               returnlist.Add(rc);
           }

           return returnlist;
       }

       /// <summary>
       /// 根据查询参数返回团购/代金券验证查询列表
       /// </summary>
       /// <param name="pageSize">每页显示行数</param>
       /// <param name="pageIndex">查询页数</param>
       /// <param name="parameter">查询参数，0：验证开始日期，1：验证结束日期，2：验证员操作日期查询条件，0：开始，1：结束</param>
       /// <param name="cnt">数据总行数</param>
       /// <returns></returns>
       public DataTable GetVerifyList(int pageSize, int pageIndex, string[] parameter,string ryid, ref int cnt)
       {
           // cnt is filled in by the DAL with the total row count, alongside the requested page.
           return baseDal.GetVerifyList(pageSize, pageIndex, parameter,ryid, ref cnt);
       }

       public string ReturnCuiHua(ReturnCuihuaInfo info)
       {
           // A blank FHJE counts as 0, which returns "" without calling the CRM. int.Parse throws
           // on a non-integer value such as "2.5".
           int jine = int.Parse(info.CXDSPINFO.Rows[0]["FHJE"].ToString() == "" ? "0" : info.CXDSPINFO.Rows[0]["FHJE"].ToString());
           if (jine == 0) { return ""; }

           int weihuaId = 0;
           string rmsg = "";

           ICrmBLL iCrmBLL = new CrmBLL();

           // The number from GetBHZT is taken before the CRM call. The same value is therefore
           // passed to AddCwFlower and also becomes the JLBH of the local B2C_HYJFBDD row.
           weihuaId = baseDal.GetBHZT("B2C_HYJFBDD");
           // The member is found by CRMHYID equal to DHR; if none is found, no local row is
           // written and an error is logged after the points have already been added.
           B2C_HYXXInfo huiyuaninfo = baseDal.GetObject<B2C_HYXXInfo>(new B2C_HYXXInfo() { CRMHYID = info.CXDSPINFO.Rows[0]["DHR"].ToString() });
           // DHR from the first product row is the CRM member id. Whatever the CRM writes into
           // rmsg is what the method returns, on success and on failure.
           if (iCrmBLL.AddCwFlower(info.CXDSPINFO.Rows[0]["DHR"].ToString(), weihuaId.ToString(), jine, "团购资格-加微花", ref rmsg))
           {
               if (huiyuaninfo == null)
               {
                   BaseBLL._log.Error("返还微花后未找到会员", new object[] { info.DHDJLBH.ToString(), weihuaId.ToString() });
               }
               else
               baseDal.InsertObject<B2C_HYJFBDDInfo>(new B2C_HYJFBDDInfo()
                   {
                       JLBH = weihuaId.ToString(),
                       BDR = huiyuaninfo.ID,
                       BDRMC = huiyuaninfo.NAME,
                       BDSJ = DateTime.Now.ToString("yyyy-MM-dd"),
                       BDYY = "返还微花",
                       DJLX = "3",
                       HYID = huiyuaninfo.ID,
                       JE = info.CXDSPINFO.Rows[0]["FHJE"].ToString(),
                       YDJH = info.DHDJLBH,
                       YHQID = "-1"
                   });
           }
           else
           {
               // When the CRM call fails, the order number is written to the MSMQ log as a
               // B2C_HYJFBDDInfo item. A failure to queue is only logged, and rmsg is still
               // returned.
               BaseBLL._log.Info("返还微花出错，写队列", new object[] { info.DHDJLBH.ToString() });
               
               bool flag = B2CMSMQBLL.InsertMsmqLog(info.DHDJLBH.ToString(), B2CMSMQType.B2C_HYJFBDDInfo,rmsg);
               if (flag == false)
               {
                   BaseBLL._log.Info("返还微花出错，写队列失败", new object[] { info.DHDJLBH.ToString(), rmsg });
               }
               BaseBLL._log.Error("订单提交时-全部付款出错",
               new object[] { info.DHDJLBH.ToString(), rmsg });
           }

           return rmsg;
       }
       /// <summary>
       /// 团购验证
       /// </summary>
       /// <param name="wldw">往来单位id</param>
       /// <param name="ryid">验证员工id</param>
       /// <param name="wldwinx">验证往来单位分店inx</param>
       /// <param name="list">验证码list</param>
       /// <returns>ResultClass列表</returns>
       public List<ResultClass> TuanVerify(string wldw, string ryid, string wldwinx, List<string> list)
       {

           // This differs from TuanVerify2 in several ways. The lookup is filtered by the caller's
           // wldw. Permission and branch participation are checked against the caller's wldw and
           // wldwinx rather than the row's values. The dates come from the reloaded row.
           // ReturnCuiHua is not called.
           List<ResultClass> returnlist = new List<ResultClass>();
           ResultClass rc = new ResultClass();
           B2C_TUANVERIFYInfo info = new B2C_TUANVERIFYInfo();
           B2C_TUANVERIFYInfo outinfo = new B2C_TUANVERIFYInfo();
           string msg = "";
           foreach (string verifyCode in list)
           {
               rc = new ResultClass();
               info = new B2C_TUANVERIFYInfo() { WLDW = wldw, VERIFY = verifyCode };
               DataTable dt = baseDal.SelectTUANVERIFY(info);
               if (dt != null && dt.Rows.Count > 0)
               {
                   String tID = dt.Rows[0]["ID"].ToString();
                   String wldwinx2 = dt.Rows[0]["WLDWINX"].ToString();
                   String wldw2 = dt.Rows[0]["WLDW"].ToString();
                   //此代金券的发放
                   String cyTG = dt.Rows[0]["DHDBH"].ToString();
                   //返回0为未验证 1为已验证 2为已过期 3为已失效
                   string status = dt.Rows[0]["STATUS"].ToString();

                   // The permission row is matched against the caller-supplied wldw and wldwinx.
                   if (((B2C_CZYWLDWFDInfo)baseDal.GetObject<B2C_CZYWLDWFDInfo>(new B2C_CZYWLDWFDInfo(ryid, wldw, wldwinx))) == null)
                   {
                       rc.SuccFlag = -1;
                       rc.ErrorMsg = "没有验证此验证码的权限";
                   }
                   else
                   {

                       info.ID = tID;//代金券更新记录条件
                       outinfo = baseDal.GetObject<B2C_TUANVERIFYInfo>(new B2C_TUANVERIFYInfo() { ID = tID });

                       DataTable dtCytgfd = baseDal.GetCytgfd(outinfo.DHDBH);

                       // Participation is tested with the caller's wldwinx, using the same
                       // unquoted filter expression as in TuanVerify2.
                       DataRow[] drCytgfds = dtCytgfd.Select("WLDWINX=" + wldwinx);

                       if (drCytgfds.Length == 0)
                       {
                           rc.SuccFlag = -1;
                           rc.ErrorMsg = "该分店不参与此次团购!";
                       }
                       else
                       {
                           DataTable dtTgInfo = baseDal.GetCxdSpinfo(outinfo.DHDBH);

                           // Status checks run only when the branch takes part, so permission and
                           // participation failures are reported ahead of any status message.
                           if (status == "0")
                           {
                               string wldwinx3 = wldwinx;
                               //判断有效期
                               B2CMAKETGQXSJL mkinfo = new B2CMAKETGQXSJL();
                               mkinfo.v_ID = tID;
                               mkinfo.v_WLDWInx = wldwinx3;
                               mkinfo.v_CZY = ryid;
                               mkinfo.v_YHMsg = "";
                               mkinfo.v_ErrorMsg = "";
                               // The start date and the end date are both checked, as in the other
                               // two methods.
                               DateTime ntime = DateTime.Parse(outinfo.JSRQ);
                               if (DateTime.Parse(outinfo.KSRQ).CompareTo(DateTime.Now) > 0)
                               {
                                   rc.SuccFlag = -1;
                                   rc.ErrorMsg = "此券还未到开始日期，不能使用!(" + outinfo.KSRQ + "至" + outinfo.JSRQ + ")";
                               }
                               else if (ntime.CompareTo(DateTime.Now) >= 0)
                               {
                                   // If the procedure returns null, rc keeps the values a new
                                   // ResultClass starts with, and the loop moves on.
                                   B2CMAKETGQXSJL outItems = baseDal.Proc_MakeTgqYzjl(mkinfo, out msg);
                                   if (outItems != null)
                                   {
                                       if (string.IsNullOrEmpty(outItems.v_ErrorMsg) || outItems.v_ErrorMsg == "null")
                                       {
                                           rc.SuccFlag = 0;
                                           rc.ErrorMsg = "套餐为" + dtTgInfo.Rows[0]["NAME"].ToString()
                                               + (dtTgInfo.Rows[0]["DDLY"].ToString() == "12" || dtTgInfo.Rows[0]["DDLY"].ToString() == "11" ? ""
                                               : ("，金额:" + dtTgInfo.Rows[0]["JE"] + "元"))
                                               + "，验证通过";
                                       }
                                       else
                                       {
                                           rc.SuccFlag = -1;
                                           rc.ErrorMsg = outItems.v_ErrorMsg;
                                       }
                                   }
                               }
                               else
                               {
                                   rc.SuccFlag = -1;
                                   rc.ErrorMsg = "此验证码已过期!";
                               }
                           }
                           if (status == "1")
                           {
                               rc.SuccFlag = -1;
                               rc.ErrorMsg = "此验证码已使用！";
                           }
                           if (status == "2")
                           {
                               rc.SuccFlag = -1;
                               rc.ErrorMsg = "此验证码已过期!";
                           }
                           if (status == "3")
                           {
                               rc.SuccFlag = -1;
                               rc.ErrorMsg = "此验证码已作废!";
                           }
                           if (status == "4")
                           {
                               rc.SuccFlag = -1;
                               rc.ErrorMsg = "此验证码已退货!";
                           }
                       }
                   }
               }
               else
               {
                   rc.SuccFlag = -1;
                   // This message covers both a code that does not exist and a code stored under a
                   // different WLDW, because the lookup filters on both.
                   rc.ErrorMsg = "此验证码不存在或不属于该供应商！";
               }

               returnlist.Add(rc);
           }

           return returnlist;
       }

       /// <summary>
       /// The NoteType is passed to NoteBLL.send as its integer value with an empty key, so the
       /// duplicate-send check in NoteBLL never applies here. A new NoteBLL is created on every
       /// call.
       /// </summary>
       public void SendNote(NoteType type, string phone, params string[] data)
       {
           NoteBLL bll = new NoteBLL();
           bll.send(phone, (int)type, data);
       }

       #region 商场管理员权限相关
       /// <summary>
       /// 商场管理员权限相关
       /// </summary>
       public DataTable getNav(string userid)
       {
           return baseDal.getNav(userid);
       }

       public DataTable GetjfdhOrder(string userid, string key)
       {
           return baseDal.GetjfdhOrder(userid, key);
       }

       #endregion

       /// <summary>
       /// 配送单跟踪
       /// </summary>
       public bool PosDGZTYZ(string jlbh, string yzm, string posbillid, string fdbh, Model.WldwInfo CurrentUsr, ref string rMsg)
       {
           // A non-empty jlbh is used directly, and posbillid and fdbh are ignored. Otherwise the
           // call is rejected only when both are empty; one of them may be blank.
           if (string.IsNullOrEmpty(jlbh))
           {
               if (string.IsNullOrEmpty(posbillid) && string.IsNullOrEmpty(fdbh))
               {
                   rMsg = "网站单号（JLBH）与 POSBILLID+FDBH 不能同时为空";
                   return false;
               }

               // The ERP order key joins the two values with "[#]"; for example, posbillid "P9"
               // and fdbh "03" give MPOSBH "P9[#]03".
               B2C_DHD_ERPInfo d = baseDal.GetObject<B2C_DHD_ERPInfo>(new B2C_DHD_ERPInfo() { MPOSBH = posbillid + "[#]" + fdbh });
               if (d == null)
               {
                   rMsg = "未能找到POSBILLID=" + posbillid + "+FDBH=" + fdbh + "的订单";
                   return false;
               }
               jlbh = d.JLBH;
           }
           return this.DGZTYZ(jlbh, yzm, CurrentUsr, ref rMsg);
       }

       /// <summary>
       /// 取货
       /// </summary>
       public bool DGZTYZ(string jlbh, string yzm, Model.WldwInfo CurrentUsr, ref string msg)
       {
           // canYz decides whether CurrentUsr.RYID may handle this order, and sets msg. A false
           // result returns at once with that msg.
           if (baseDal.canYz(jlbh, CurrentUsr.RYID, out msg))
           {
               // The pickup code must match an item row belonging to the same order.
               B2C_DHDITEMInfo B2CDHDITEMInfo = baseDal.GetObject<B2C_DHDITEMInfo>(new B2C_DHDITEMInfo() { YZM = yzm, JLBH = jlbh });
               if (B2CDHDITEMInfo == null)
               {
                   msg = "验证码错误";
                   return false;
               }
               AOrderBLL bll = new AOrderBLL();
               // Proc_Dhdph runs before the status change. Any non-empty msg after it counts as
               // failure, and OrderHandle is not reached.
               bll.Proc_Dhdph(new Proc_B2CPROCDHDPHInfo { V_JLBH = jlbh, V_YHMSG = "", V_ERRORMSG = "" }, ref msg);
               if (!string.IsNullOrEmpty(msg))
               {
                   return false;
               }

               // The status is DHDZT.配送完成 written as an integer string, with FLAG "1" and STEP
               // "5". OrderHandle receives the same status again as its third argument.
               B2C_DHDZTInfo B2CDHDZTInfo = new B2C_DHDZTInfo()
                 {
                     JLBH = jlbh,
                     CZR = CurrentUsr.RYID,
                     CZRMC = CurrentUsr.NAME,
                     STATUS = ((int)DHDZT.配送完成).ToString(),
                     FLAG = "1",
                     STEP = "5",
                 };

               if (bll.OrderHandle(B2CDHDZTInfo, ref msg, ((int)DHDZT.配送完成).ToString()))
               {
                   return true;
               }
               else
               {
                   return false;
               }
           }
           else
           {
               return false;
           }
       }

    }
}
