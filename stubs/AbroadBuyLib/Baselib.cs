// Stand-in for the outside library AbroadBuyLib: the customs-declaration client of the cross-border
// logistics partners. No customs service can be reached here: a declaration applied is kept (in a file
// that every process sees, see Kept.cs; status "00", declared and not yet processed) under a new manifest
// number, can be queried by manifest number or order number, and closed (status "99"). Customs works on it
// meanwhile: after each query it moves one step further ("22" passed, then "24" released). A query answers
// its statuses so far, the latest first. Result "T" is success, "F" failure with the reason in ResultMsg and in rMsg.
using System;
using System.Collections.Generic;
using System.Linq;
using AbroadBuyLib.OrderModel;

namespace AbroadBuyLib
{
    public enum CompanyEnum { zhongwaiyun, zhengzhengzhiye, dongfangwutong, DingDone, ZhengPin }

    public class Baselib
    {
        internal class Decl { public string MftNo, OrderNo, Status, Result, LogisticsNo; public List<MftInfo> Past = new List<MftInfo>(); }
        internal class Saved { public List<Decl> Decls; public int Seq; }

        private static List<Decl> _decls = new List<Decl>();
        private static int _seq;
        private static readonly Kept<Saved> _kept = new Kept<Saved>("customs", new object(), () => new Saved { Decls = _decls, Seq = _seq }, s => { _decls = s.Decls; _seq = s.Seq; });
        private readonly CompanyEnum _company;

        public Baselib(CompanyEnum company)
        {
            _company = company;
        }

        public ReturnObj OrderApply(OrderInfo order, BaseInfo baseInfo, string cusdecl, ref string rMsg)
        {
            string err = CheckAccount(baseInfo);
            if (err == null) err = CheckOrder(order);
            using (_kept.Enter())
            {
                Decl old = err == null ? _decls.LastOrDefault(d => d.OrderNo == order.OrderNo && d.Status != "99") : null;
                if (old != null) err = "订单" + order.OrderNo + "已申报,申报单号" + old.MftNo;
                if (err != null) return Fail(err, ref rMsg);
                Decl decl = new Decl
                {
                    MftNo = _company.ToString().Substring(0, 2).ToUpper() + DateTime.Now.ToString("yyyyMMdd") + (++_seq).ToString("D6"),
                    OrderNo = order.OrderNo, Status = "00", Result = "提交成功未申报", LogisticsNo = ""
                };
                _decls.Add(decl);
                return Ok(decl, "申报成功", ref rMsg);
            }
        }

        public void OrderClose(OrderInfo order, BaseInfo baseInfo, string cusdecl, ref string rMsg)
        {
            string err = CheckAccount(baseInfo);
            using (_kept.Enter())
            {
                Decl decl = err == null ? Find(order) : null;
                if (err == null && decl == null) err = "申报单不存在:" + (order == null ? "" : order.MftNo);
                if (err == null && decl.Status == "99") err = "申报单" + decl.MftNo + "已关闭";
                if (err != null)
                {
                    rMsg = err;
                    return;
                }
                Step(decl, "99", "订单已关闭");
                rMsg = "";
            }
        }

        public ReturnObj OrderSrch(OrderInfo order, BaseInfo baseInfo, string status, ref string rMsg)
        {
            string err = CheckAccount(baseInfo);
            using (_kept.Enter())
            {
                Decl decl = err == null ? Find(order) : null;
                if (err == null && decl == null) err = "申报单不存在:" + (order == null ? "" : order.MftNo ?? order.OrderNo);
                if (err != null) return Fail(err, ref rMsg);
                ReturnObj answer = Ok(decl, "查询成功", ref rMsg);
                if (decl.Status == "00") Step(decl, "22", "海关审核通过");
                else if (decl.Status == "22") Step(decl, "24", "海关放行");
                return answer;
            }
        }

        private static void Step(Decl decl, string status, string result)
        {
            decl.Past.Insert(0, new MftInfo { Status = decl.Status, Result = decl.Result });
            decl.Status = status;
            decl.Result = result;
        }

        private static Decl Find(OrderInfo order)
        {
            if (order == null) return null;
            if (!string.IsNullOrEmpty(order.MftNo)) return _decls.LastOrDefault(d => d.MftNo == order.MftNo);
            return string.IsNullOrEmpty(order.OrderNo) ? null : _decls.LastOrDefault(d => d.OrderNo == order.OrderNo);
        }

        private static string CheckAccount(BaseInfo baseInfo)
        {
            return baseInfo == null || string.IsNullOrEmpty(baseInfo.UserName) ? "申报账号为空" : null;
        }

        private static string CheckOrder(OrderInfo order)
        {
            if (order == null || string.IsNullOrEmpty(order.OrderNo)) return "订单编号为空";
            if (order.Detail == null || order.Detail.Length == 0) return "订单" + order.OrderNo + "没有商品";
            if (order.Detail.Any(i => i == null || string.IsNullOrEmpty(i.ProductId) || i.Qty <= 0 || i.Amount < 0)) return "订单" + order.OrderNo + "商品信息不完整";
            if (string.IsNullOrEmpty(order.Idnum)) return "订单" + order.OrderNo + "收货人身份证号为空";
            if (order.Logistics == null || string.IsNullOrEmpty(order.Logistics.Consignee) || string.IsNullOrEmpty(order.Logistics.ConsigneeAddr))
                return "订单" + order.OrderNo + "收货人信息不完整";
            return null;
        }

        private static ReturnObj Ok(Decl d, string msg, ref string rMsg)
        {
            rMsg = "";
            return new ReturnObj
            {
                Returnhead = new ReturnHeadInfo { Result = "T", ResultMsg = msg, MftNo = d.MftNo },
                ReturnBody = new ReturnBodyInfo { MftNo = d.MftNo, LogisticsNo = d.LogisticsNo, MftInfos = new[] { new MftInfo { Status = d.Status, Result = d.Result } }.Concat(d.Past).ToArray() }
            };
        }

        private static ReturnObj Fail(string err, ref string rMsg)
        {
            rMsg = err;
            return new ReturnObj { Returnhead = new ReturnHeadInfo { Result = "F", ResultMsg = err, MftNo = "" } };
        }
    }
}
