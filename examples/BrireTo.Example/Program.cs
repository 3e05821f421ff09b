// Example: the callers of the business layer that no page reaches (a scheduler, a till, the shop front end and
// its payment callback, a voucher terminal, the back-office dashboard, a socket client). Given a job name and
// its inputs it creates the real classes, calls the entry of that job and prints what comes back.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using BrireTo.Order.BLL;
using BrireTo.Order.DAL;
using BrireTo.Order.EntifyModel;
using BrireTo.Order.Model;
using Newtonsoft.Json;

namespace BrireTo.Example
{
    /// <summary>
    /// Runs one job per process. Run is public, so a job can also be invoked in code with its
    /// arguments, which returns the JSON text.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Help text printed by Run's default case, one entry per job. The switch never reads it,
        /// so adding a case needs its own line here.
        /// </summary>
        private static readonly string[] Jobs =
        {
            "auto-cancel                      scheduler: cancel unpaid orders past their time",
            "auto-receipt                     scheduler: confirm receipt of shipped orders",
            "crm-submit | erp-submit | pay-queue   scheduler: queued CRM submits, ERP submits, payments",
            "pickup-notice                    scheduler: WeChat notice of orders ready for pickup",
            "customs-poll                     scheduler: customs status of cross-border orders",
            "sms-queue                        scheduler: send queued SMS",
            "dgzt                             scheduler: approve paid pickup orders (CRM, ERP, text the customer), confirm receipt of verified ones",
            "xcx-cancel                       scheduler: cancel unfinished till-channel orders (mini program, app, self pickup)",
            "make-xsjl                        scheduler: sales records of paid orders",
            "candao-pos                       scheduler: delivery-platform orders to the till system, then their sales records",
            "pos-xsjl                         scheduler: queued sales records to the till system",
            "pos-status                       scheduler: order statuses of till-channel orders to the till system",
            "cloud-print                      scheduler: queued cloud-print jobs to their printers",
            "yilian-token                     scheduler: access tokens of the YiLian cloud printers",
            "yilian-print                     scheduler: queued cloud-print jobs to the YiLian printers",
            "erp-xsjl                         scheduler: queued sales records to the ERP",
            "dingding                         scheduler: queued DingDing messages",
            "crm-items                        scheduler: queued member sales to the CRM",
            "crm-precheck                     scheduler: queued bills to the CRM to prepare checkout",
            "crm-confirm                      scheduler: queued bills to the CRM to confirm checkout",
            "crm-cent                         scheduler: queued sales records to the CRM for points",
            "model-data                       scheduler: queue the sales records for each configured API step",
            "deppon-trace                     scheduler: trace Deppon waybills, confirm receipt of signed ones",
            "pos-find <1|2|3> <receipt no.|phone|card>   till: orders to pay at the till",
            "pos-submit <posbillid> <hyid> <bmdm> <spid:qty:price:name>...   till: submit an order",
            "pos-pay <jlbh> <operator> <fkfs:amount:name>...   till: pay an order",
            "cart <hyid> <fdbh> <spid:qty>...  shop: fill a member's cart and price it",
            "tg-order <hyid> <cxdbh> <phone> <site> <fdbh> <spid:qty>   shop: put a group-buy product into the cart, submit the order",
            "tg-codes <jlbh>                  shop: issue the voucher codes of a paid group-buy order",
            "tg-verify <wldw> <ryid> <site> <code>...   terminal: verify voucher codes",
            "member-register <phone> <name> <password>",
            "member-login <phone> <password>",
            "member-address <hyid> <name> <phone> <address>",
            "member-orders <hyid> [status]    shop: the member's order list",
            "pay-callback <bankid> <payment no.> <cents> <bank serial>   gateway notice: order paid",
            "pay <hyid> <jlbh> <bankid> <openid> [card:pwd:amount]...   shop checkout: payment methods, gateway requests, is it paid?, card payment",
            "xl-card <card order> <order to pay> <amount per card> <refund no.>   stored-value cards: sell, balance, pay, refund",
            "erp <order> <return> <order to cancel> <till order> <till return> <style> <spid:barcode:price:new price>...   ERP products, stock, orders (config 904 = 1)",
            "erp-price <hyid> <fdbh> <spid:barcode:qty:price>...   ERP promotions and till prices of a cart",
            "crm <hyid> <card no.> <spid> <tmp order> <order> <return order> <fkfs:amount>   CRM member benefits (config 903 = 1)",
            "pending <personid>               dashboard: pending-task count",
            "socket <text>                    Socket_Fc exchange with a peer on 127.0.0.1:<SocketPort>",
            "cart-edit <hyid> <guest id> <fdbh> <ddly> <tpgg> <spid:qty[:jmspid:new qty|0 delete|- delete in all stores]>...   shop: voucher goods into a guest cart, merged at login, edited, checked",
            "member-centre <phone> <card no.> <old pwd> <new pwd> <openid> <address inx> <tpgg>   shop: cards, password, binding, gifts, default address, order counts",
            "sms-records <phone> <log jlbh>...   SMS records: resend, send the due ones, list records and templates",
            "product-page <hyid> <search> <e-card type> <spid[:cxdbh]>...   shop: product list and pages with their promotions",
            "till-checkout <hyid> <ddly> <jlbh> <skydm> <posbillid> [<zktype>:<inx>:<spid>:<discount>:<qty>]...   till: temporary order of the cart (with these promotion results), store hours, pre-submit, reprice and pay order jlbh",
            "terminal <logname> <pwd> <new pwd> <code | jlbh:pickup code | posbillid#fdbh:pickup code>...   voucher terminal: sign in, password, menu, verify codes, pickups (SMS to the member), verified list",
        };

        /// <summary>
        /// Prints either Run's text or the exception's type and message. The exit code is 0 in both
        /// cases, so only the printed text shows whether a job failed.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                Console.WriteLine(Run(args));
            }
            catch (Exception ex)
            {
                Console.WriteLine("failed: " + ex.GetType().Name + ": " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// a[0] names the job and the other arguments are its inputs by position. A missing
        /// argument throws IndexOutOfRangeException, which Main prints. Each case sets r and may
        /// fill m and jlbh, and the three are serialized together at the end.
        /// </summary>
        public static string Run(params string[] a)
        {
            // This call runs first for every invocation, including the job listing, using the
            // WeiXinApiUrl app setting.
            WeiXinApi.WeiXinServer.Start(ConfigurationManager.AppSettings["WeiXinApiUrl"]);
            // m and jlbh start empty, so the printed JSON always has both keys. r has no initial
            // value, so every case must assign it before its break.
            string m = "", jlbh = "";
            object r;
            // With no arguments the switch value is "", which falls to the default and lists the
            // jobs.
            switch (a.Length == 0 ? "" : a[0])
            {
                // The scheduler jobs take no input. Each prints what its static entry returns,
                // with any text it left in m.
                case "auto-cancel": r = AutoServiceBLL.S_AutoCancleOrder(ref m); break;
                case "auto-receipt": r = AutoServiceBLL.S_AutoOrderSH(ref m); break;
                case "crm-submit": r = AutoServiceBLL.S_AutoCrmOrderSubmit(ref m); break;
                case "erp-submit": r = AutoServiceBLL.S_AutoErpOrderSubmit(ref m); break;
                case "pay-queue": r = AutoServiceBLL.S_AutoOrderPayment(ref m); break;
                case "pickup-notice": r = AutoServiceBLL.S_AutoZTWeiXin(ref m); break;
                case "customs-poll": r = AutoServiceBLL.S_AutoSrchHwg(ref m); break;
                case "sms-queue": r = NoteBLL.S_AutoNoteSend(ref m); break;
                case "dgzt": r = AutoServiceBLL.AutoRunDGZT(ref m); break;
                case "xcx-cancel": r = AutoServiceBLL.AutoRunXcxOrderShenHe(ref m); break;
                case "make-xsjl": r = AutoServiceBLL.AutoRunMakeXsjl(ref m); break;
                case "candao-pos": r = AutoServiceBLL.AutoRunCanDaoSavePosXsjl(ref m); break;
                case "pos-xsjl": r = AutoServiceBLL.AutoSavePosXsjl(ref m); break;
                case "pos-status": r = AutoServiceBLL.AutoSendOrderStatusToPos(ref m); break;
                case "cloud-print": r = AutoServiceBLL.AutoSendPrintMsgToCloud(ref m); break;
                case "yilian-token": r = AutoServiceBLL.AutoGetYiLianToken(ref m); break;
                case "yilian-print": r = AutoServiceBLL.AutoSendYiLianPrintMsgToCloud(ref m); break;
                case "erp-xsjl": r = AutoServiceBLL.AutoSendXsjlToErp(ref m); break;
                case "dingding": r = AutoServiceBLL.AutoSendDingDingMsg(ref m); break;
                case "crm-items": r = AutoServiceBLL.AutoSendCrmItems(ref m); break;
                case "crm-precheck": r = AutoServiceBLL.AutoSendCrmPreChckOutBillItems(ref m); break;
                case "crm-confirm": r = AutoServiceBLL.AutoSendCrmConfirmChckOutBillItems(ref m); break;
                case "crm-cent": r = AutoServiceBLL.AutoCalCrSaleBillCent(ref m); break;
                case "model-data": r = AutoServiceBLL.AutoRunModelData(ref m); break;
                case "deppon-trace": r = AutoServiceBLL.AutoGetDepponOrderTrace(ref m); break;
                // a[1] chooses the search kind (1, 2 or 3) and a[2] is the value searched for. The
                // third argument is always "0".
                case "pos-find": r = new PosOrderBLL().GetPosOrder(a[1], a[2], "0", ref m); break;
                case "pos-submit":
                    // Each line argument is spid:qty:price:name. INX counts from 1 and a[3] is the
                    // department code of every line. XSJE is qty × price to two places, for
                    // example "2" and "3.5" give "7.00". Prices are parsed with the current
                    // culture.
                    r = new PosOrderBLL().PosSubmitOrder(new PosOrderInfo
                    {
                        POSBILLID = a[1], HYID = a[2], CZYID = "-1", CZYMC = "POS",
                        SPLIST = a.Skip(4).Select(Fields).Select((f, i) => new PosOrderSpInfo { INX = (i + 1).ToString(), ERPBMDM = a[3], XSMSP_ID = f[0],
                            SPSL = f[1], LSDJ = f[2], XSJE = (decimal.Parse(f[1]) * decimal.Parse(f[2])).ToString("F2"), SPNAME = f[3], ZKJE = "0", HTZKJE = "0", MJJE = "0", YHJE = "0" }).ToList()
                    }, ref jlbh, ref m);
                    break;
                case "pos-pay":
                    // The operator code a[2] fills both SKYDM and CZYID. Each payment argument is
                    // fkfs:amount:name, and the payment time is DateTime.Now in the current
                    // culture's text form.
                    r = new PosOrderBLL().PosOrderPayment2(new PosOrderPaymentInfo2
                    {
                        JLBH = a[1], SKYDM = a[2], CZYID = a[2], CZYMC = "POS", FKQK = "1", FKRQ = DateTime.Now.ToString(),
                        FKFSLIST = a.Skip(3).Select(Fields).Select(f => new PosOrderFkfsInfo { ERPFKFS = f[0], FKJE = f[1], FKFSNAME = f[2] }).ToList()
                    }, ref m);
                    break;
                case "cart":
                    var cart = new ShopCartBLL();
                    // Each argument is spid:qty, with the quantity parsed as float. All lines use
                    // store a[2] and are marked selected (selFlag 1); productInx counts from 1.
                    int added = cart.AddProductToShopCart(a[1], a.Skip(3).Select(Fields).Select((f, i) => new ShopCartProductInfo { productId = f[0], productNum = float.Parse(f[1]), fdbh = a[2], productInx = (i + 1).ToString(), selFlag = 1 }).ToList(), out m);
                    cart.Refreshcart(a[1]);
                    // The calls run in this order: add, refresh, apply promotions for source "0",
                    // then read the lines and the total.
                    bool promotion = cart.ExecB2CProcCXD(a[1], "0");
                    List<ShopCartProductInfoOutData> lines;
                    // The out number from the line query lands in jlbh and is printed with the
                    // result.
                    cart.GetShopcartProductList(a[1], 0, out lines, out jlbh);
                    r = new { added, promotion, lines, total = cart.GetSpZJE(a[1], "0") };
                    break;
                case "tg-order":
                    // the shop puts the product of the group-buy into the cart (order source of its CXFS, as OrderSubmit derives it), then submits
                    var tgcx = new ProductBLL().GetSpxsmTgCxInfo(a[1], a[2]);
                    // The order source comes from the promotion's CXFS: 17→"6", 18→"11", 19→"12",
                    // anything else→"1". When there is no promotion row ddly is null, but it is
                    // parsed only when there is exactly one row.
                    string ddly = tgcx.Select(c => c.CXFS == "17" ? "6" : c.CXFS == "18" ? "11" : c.CXFS == "19" ? "12" : "1").FirstOrDefault();
                    var tg = Fields(a[6]);
                    // With anything other than exactly one promotion row, nothing is added and
                    // inCart is 0, so the order below is still submitted.
                    int inCart = tgcx.Count != 1 ? 0 : new ShopCartBLL("").AddProductToShopCart(a[1], new ShopCartProductInfo { productId = tg[0], productNum = float.Parse(tg[1]),
                        fdbh = a[5], productInx = "1", selFlag = 1, productType = int.Parse(ddly), CxJLBH = a[2] }, out m);
                    // A nonzero result from the add is printed in place of a submit. Zero goes on
                    // to OrderSubmit with member, promotion, phone and site.
                    r = inCart != 0 ? inCart : new XNOrderBLL("").OrderSubmit(a[1], a[2], a[3], a[4], null, "", out jlbh, out m);
                    break;
                // The codes are issued first and listed after, so the list includes what this call
                // issued. Each call uses its own new instance.
                case "tg-codes": r = new { issued = new XNOrderBLL("").TGQProcess(a[1]), codes = new XNOrderBLL("").GetTgqCodeList(a[1]) }; break;
                case "tg-verify": r = new MTgVerifyBLL().TuanVerify(a[1], a[2], a[3], a.Skip(4).ToList()); break;
                case "member-register":
                    var hyxx = new HyxxDAL();
                    // An existing phone stops the job, with r false and a message.
                    if (hyxx.CheckExist(a[1], "", "") > 0) { m = "手机号已注册"; r = false; break; }
                    // The member's ID is a new number from GetBHZT. The phone also serves as
                    // WOOL_NAME.
                    jlbh = hyxx.GetBHZT("B2C_HYXX").ToString();
                    r = hyxx.InsertB2C_Hyxx(new B2C_HYXXInfo { ID = jlbh, MPHONE = a[1], NAME = a[2], WOOL_NAME = a[1], TMPBJ = "0" }) > 0;
                    // The password is set by phone right after the insert, whether or not the
                    // insert reported a row.
                    new FrontMemberDal().ChangePwd(a[1], a[3]);
                    break;
                case "member-login":
                    var login = new HyxxDAL().UserLogin(a[1], "", "", "", a[2]);
                    // Only exactly one row counts as a sign-in. The assignment inside the argument
                    // puts the member ID in jlbh, and the login is then logged.
                    if (login.Rows.Count == 1) new HyxxDAL().UpdateMemberLoginLog(jlbh = login.Rows[0]["ID"].ToString());
                    else m = "手机号或密码错误";
                    r = login;
                    break;
                case "member-address":
                    r = new FrontMemberDal().SaveUserAddress(new B2C_USERADDRESSInfo { HYID = a[1], SHRMC = a[2], SHRMPHONE = a[3], SHRADDRESS = a[4] }, ref m);
                    // On success jlbh holds the member's address count, not a record number.
                    if ((bool)r) jlbh = new FrontMemberDal().GetUserAddressList(a[1]).Rows.Count.ToString();
                    break;
                case "member-orders":
                    int cnt = 0;
                    // Page size "10" from offset "0"; the status filter is a[2] when given, else
                    // "". The total count comes back in cnt and is printed as jlbh.
                    r = new FrontOrderDAL("").GetOrderList(a[1], "", "", "", a.Length > 2 ? a[2] : "", "", "", "10", "0", "", ref cnt);
                    jlbh = cnt.ToString();
                    break;
                case "pay-callback":
                    // Simulates a successful gateway notice. a[3] is the amount in cents and must
                    // parse as int; a[1] picks the bank whose handler runs.
                    r = new FrontPaymentBLL("").GetCall(new PaymentLib.CallBackInfo
                    {
                        Type = PaymentLib.SuccessType.Success, OrderNumber = a[2], OrderAmount = int.Parse(a[3]), Qid = a[4], RespTime = DateTime.Now
                    }, a[1]);
                    break;
                case "pay":
                    var fp = new FrontPaymentBLL("");
                    var fpd = new FrontPaymentDAL();
                    // Je is in cents: DHDJE × 100 cast to int drops the fraction, so 12.345 gives
                    // 1234. Only the first row of the payment query is read.
                    var bill = new PaymentLib.PayInfo { OrderNumber = a[2], OrderTime = DateTime.Now, Ip = "127.0.0.1", SpName = fp.GetDHD_SPNAME(a[2], a[1]),
                        Je = (int)(decimal.Parse(fp.GetDHDFkqkinfo(a[1], a[2]).Rows[0]["DHDJE"].ToString()) * 100) };
                    string appStr, jsStr, bankMsg;
                    // The members are evaluated in the order written. m is overwritten by each
                    // call that takes it, so only the last message survives.
                    r = new
                    {
                        methods = fp.MakeBankTable(false), items = fpd.GetFKFSITEM(a[3]), promotions = fpd.GetFkfsCxInfo(a[2], ""), payOnline = fp.IsOrderPaymentStatus(a[2]),
                        request = fp.Pay(bill, a[3]), app = fp.WxPayApp1(bill, a[3], out appStr, out m) ? appStr : m, jsapi = fp.WxPayApp2(bill, a[3], a[4], out jsStr, out m) ? jsStr : m,
                        notice = fp.HasPay(new System.IO.MemoryStream(Encoding.UTF8.GetBytes("out_trade_no=" + a[2] + "&total_fee=" + bill.Je)), a[3]),
                        sch = fp.SchPay(a[2]), check = fp.checkbankpay(a[2], out bankMsg), fkqk = fp.checkdhdfkqk(a[2]),
                        cards = a.Length > 5 && fp.XlPayment(a[2], a.Skip(5).Select(Fields).Select(f => new XLInfo { cardNo = f[0], cardPwd = f[1], cardAmount = f[2] }).ToList(), ref m)
                    };
                    break;
                case "xl-card":
                    var xl = new XLCardBLL();
                    // Sells the cards of card order a[1]. The numbers below are rebuilt from the
                    // order's own rows.
                    bool sold = xl.XLBuildCard(a[1], out m);
                    // the cards sold: the card system numbers them type + sale no. + index; the password is the last 6 digits
                    string sale = new XLCardDAL().GetDHD_XLKTable(a[1]).Rows.Cast<System.Data.DataRow>().Select(d => d["BILLID"].ToString()).FirstOrDefault();
                    // Each item row is repeated SPSL times, with the decimal quantity truncated to
                    // int. The index counts across all rows. With type "7" and sale "300", two
                    // cards become "7300001" and "7300002", with passwords "300001" and "300002".
                    // With no sale the list is empty.
                    var cards = new OrderDAL("").GetB2cDhdItemDzkFk(a[1]).Rows.Cast<System.Data.DataRow>().Where(d => sale != null).SelectMany(d => Enumerable.Repeat(d["DZKLX"].ToString(), (int)decimal.Parse(d["SPSL"].ToString())))
                        .Select((t, i) => t + sale + (i + 1).ToString("D3")).Select(c => new CardPaymentInfo { CardNo = c, CardPwd = c.Substring(c.Length - 6), PayMoney = a[3] }).ToList();
                    // Each card's balance is queried three times: before payment, after payment
                    // and after the refund. Each entry is the balance or the error text.
                    Func<object> balances = () => cards.Select(c => { string b, e; return xl.XLCardSearchBalance(c.CardNo, c.CardPwd, out b, out e) ? b : e; }).ToList();
                    var before = balances();
                    CardPayResultInfo paid;
                    CardPayRefundResultInfo refunded;
                    // Every card pays the same amount a[3] against order a[2], from till "001".
                    bool pays = xl.CardPayMent(CardType.星联卡, new CardPayParamInfo { OrderBillId = a[2], PosId = "001", PayCardList = cards }, out paid);
                    var after = balances();
                    // The refund runs only when the payment succeeded. It reverses exactly the
                    // cards the payment returned, under the new bill number a[4].
                    bool refunds = pays && xl.CardPayRefund(CardType.星联卡, new CardPayRefundParamInfo { OldOrderBillId = a[2], NewOrderBillId = a[4], PosId = "001", PayCardList = paid.ResultCardList }, out refunded);
                    // The order is marked sent (status "3", by operator "-1") only when the sale
                    // succeeded.
                    r = new { sold, cards = cards.Select(c => c.CardNo), before, pays, payMsg = paid.Msg, after, refunds, end = balances(), sent = sold && xl.UpdateXlkDHDZt(a[1], "3", "-1", "系统", "卡已寄出", "1") };
                    break;
                case "crm":
                    var crm = new CrmBLL();
                    var steps = new List<object>();
                    // Records the step's name, result and current message, then clears m.
                    // Arguments are evaluated before the lambda runs, so each entry carries that
                    // call's own message.
                    Action<string, object> step = (n, x) => { steps.Add(new { n, x, m }); m = ""; };
                    // a[7] is fkfs:amount and is split twice. The job uses a single payment line.
                    var crmPays = new List<orderFkfs> { new orderFkfs { fkfsId = Fields(a[7])[0], fkje = decimal.Parse(Fields(a[7])[1]) } };
                    string crmBill = "", decMoney = "";
                    decimal dec = 0;
                    float cent = 0;
                    int flowers = 0;
                    List<CrmLib.Result.CrmPromBillItemDesc> rules;
                    // a[3] is the product whose rules are queried; the result is null when the
                    // query fails.
                    step("SearchArticlePromRule", crm.SearchArticlePromRule(int.Parse(a[1]), 1, "1", "1", "", a[3], out m, out rules) ? rules : null);
                    var discounts = crm.CalcMemberDiscount(a[4], a[1], "1", ref m);
                    step("CalcMemberDiscount", discounts);
                    // crmBill and dec are filled by ref and printed beside the voucher result.
                    // crmBill then feeds the next step.
                    step("QueryCrmValidVoucher", new { voucher = crm.QueryCrmValidVoucher(a[4], a[1], a[2], discounts, ref crmBill, ref dec, ref m), crmBill, dec });
                    step("CalcTmpdhdMemberDec", crm.CalcTmpdhdMemberDec(a[4], crmBill, crmPays, ref decMoney, ref m) ? decMoney : null);
                    // a[1] serves as both the shop member ID and the CRM member ID, and a[5] is
                    // the order submitted.
                    step("CrmOrderSubmit", crm.CrmOrderSubmit(new CrmOrderSubmitInfo { userId = a[1], crmHyid = a[1], crmHykNo = a[2], jlbh = a[5], IsPaymentOnLine = true, qwFKfs = crmPays[0].fkfsId, productMemberDiscountList = discounts }, ref m));
                    step("CalcMemberDec", crm.CalcMemberDec(a[5], crmPays, ref m));
                    step("CrmOrderPayment", crm.CrmOrderPayment(a[5], ref m));
                    // -1 in the output marks a failed lookup, which sets it apart from a real
                    // balance of 0. The same holds for flowers below.
                    step("GetUserCent", crm.GetUserCent(a[1], ref cent, ref m) ? cent : -1);
                    step("PayCwCent", crm.PayCwCent(a[1], a[5], 1, a[4], "积分抵扣", ref m));
                    step("AddCwFlower", crm.AddCwFlower(a[1], a[5], 3, "赠送", ref m));
                    step("PayCwFlower", crm.PayCwFlower(a[1], a[5], 1, "鲜花抵扣", ref m));
                    step("GetCwFlower", crm.GetCwFlower(a[1], ref flowers, ref m) ? flowers : -1);
                    // The coupon runs to 30 days from today. The order number a[5] must parse as
                    // int here.
                    step("UpdateVipCoupon", crm.UpdateVipCoupon(a[1], "1", 5, DateTime.Today.AddDays(30).ToString(), int.Parse(a[5]), ref m));
                    // a[6] is the return order refunded against order a[5].
                    step("CrmOrderRefund", crm.CrmOrderRefund(a[6], a[5], a[1], a[2], ref m));
                    step("CrmOrderRefundPament", crm.CrmOrderRefundPament(a[6], a[5], a[1], a[2], ref m));
                    step("IsCancelCrmOrder", crm.IsCancelCrmOrder(a[5], ref m));
                    step("CRMCancelOrder", crm.CRMCancelOrder(a[5], ref m));
                    r = steps;
                    break;
                case "erp":
                    var erp = new ErpBLL();
                    var till = new SuperMarkErpPosBLL();
                    // The line looked up by order number a[1] supplies SHDM, FDBH and ERPBMDM for
                    // every ERP call below. If none is found, the first use throws and Main prints
                    // it.
                    var line = new OrderDAL("").GetObject(new B2C_DHDITEMInfo { JLBH = a[1] });
                    // Each argument is spid:barcode:price:new price.
                    var codes = a.Skip(7).Select(Fields).ToList();
                    var erpSteps = new List<object>();
                    Action<string, object> did = (n, x) => { erpSteps.Add(new { n, x, m }); m = ""; };
                    object found;
                    List<DpXsmInfo> xsm;
                    List<Erplib.ProductInfo> erpInfo;
                    Erplib.R_PosCouponCommit coupon;
                    Erplib.R_PosCouponCancel undone;
                    did("SaveSPXSM", erp.SaveSPXSM(line.SHDM, line.FDBH, a[6], line.ERPBMDM, codes.Select(f => new Erplib.SPXSMInfo { XSMSP_ID = f[0], BARCODE = f[1], LSDJ = f[2] }).ToList(), out m));
                    // found is reused by the three queries, and each step records its value right
                    // after the call.
                    did("GetKSMInfos", erp.GetKSMInfos(a[6], line.ERPBMDM, "", line.FDBH, line.SHDM, out found, out m) ? found : null);
                    did("GetXSMInfos", erp.GetXSMInfos(a[6], line.ERPBMDM, "", line.FDBH, line.SHDM, out found, out m) ? found : null);
                    did("GetSPSXInfos", erp.GetSPSXInfos(a[6], line.ERPBMDM, "", line.FDBH, line.SHDM, out found, out m) ? found : null);
                    did("ChangeSPLSDJ", erp.ChangeSPLSDJ(codes.Select(f => new Erplib.ChangeSPLSDJInfo { XSMSP_ID = f[0], LSDJ = f[3] }).ToList(), line.SHDM, out m));
                    did("GetXSMInfoList", erp.GetXSMInfoList(a[6], line.ERPBMDM, "", line.FDBH, line.SHDM, out xsm, out m) ? xsm : null);
                    did("GetErpProductInfo", erp.GetErpProductInfo(codes.Select(f => new PromotionProductErpInfo { XSMSP_ID = f[0], ERPSP_ID = f[0], BARCODE = f[1], FDBH = line.FDBH, SHDM = line.SHDM, BMDM = line.ERPBMDM }).ToList(), out erpInfo, out m) ? erpInfo : null);
                    // Order a[1] goes through submit, stock, payment and refund check. Return a[2]
                    // is submitted and paid; order a[3] is submitted and then cancelled.
                    did("ErpOrderSubmit", erp.ErpOrderSubmit(a[1], false, out m));
                    did("ErpGetStock", erp.ErpGetStock(a[1], out m));
                    did("ErpOrderPayment", erp.ErpOrderPayment(a[1], "-1", "系统", out m));
                    did("IsRefundErpOrder", erp.IsRefundErpOrder(a[1], out m));
                    did("ErpRefundOrderSubmit", erp.ErpRefundOrderSubmit(a[2], "-1", "系统", out m));
                    did("ErpRefundOrderPayment", erp.ErpRefundOrderPayment(a[2], "-1", "系统", out m));
                    did("ErpOrderSubmit", erp.ErpOrderSubmit(a[3], false, out m));
                    did("IsCancelErpOrder", erp.IsCancelErpOrder(a[3], out m));
                    did("ErpOrderCancel", erp.ErpOrderCancel(a[3], "-1", "系统", out m));
                    did("till ErpOrderSubmit", till.ErpOrderSubmit(a[4], out m));
                    // The coupon commit for till order a[4] yields coupon, or null on failure.
                    did("till PosCouponCommit", till.PosCouponCommit(a[4], new List<Erplib.P_PosCouponCommitInfo> { new Erplib.P_PosCouponCommitInfo { couponType = 1, balanceField = 5 } }, out coupon, out m) ? coupon : null);
                    // The cancel reuses the commit's transId and serverBillId. It is skipped,
                    // recording false, when no coupon came back.
                    did("till PosCouponCancel", coupon != null && till.PosCouponCancel(new Erplib.P_PosCouponCancel { fdbh = line.FDBH, transId = coupon.transId, serverBillId = coupon.serverBillId, transMoney = 5 }, out undone, out m));
                    did("till ErpOrderPayment", till.ErpOrderPayment(a[4], "-1", "系统", out m));
                    did("till ErpRefundOrderSubmit", till.ErpRefundOrderSubmit(a[5], "-1", "系统", out m));
                    did("till ErpRefundOrderPayment", till.ErpRefundOrderPayment(a[5], "-1", "系统", out m));
                    r = erpSteps;
                    break;
                case "erp-price":
                    var cxd = new ErpCxdBLL();
                    var goods = a.Skip(3).Select(Fields).ToList();
                    List<Erplib.ProductInfo> erpGoods;
                    // Each argument is spid:barcode:qty:price, and a[2] is the shop for every
                    // product.
                    cxd.GetErpProductInfoList(goods.Select(f => new Erplib.ConProductInfo { shopId = a[2], productId = f[0], barCode = f[1] }).ToList(), out erpGoods, out m);
                    var promotions = goods.Select(f =>
                    {
                        var dis = new Erplib.ProductDisInfo { shopId = a[2], productId = f[0], productPrice = decimal.Parse(f[3]) };
                        Erplib.ProductDisResultInfo single;
                        Erplib.ProductDis2ResultInfo volume;
                        Erplib.ProductDisAndDisResultInfo other;
                        string e1, e2, e3;
                        // Each of the three ERP calls signals success with 0. Any other return
                        // records null for that kind.
                        return new { single = cxd.GetErpProductDis(dis, out single, out e1) == 0 ? single : null, volume = cxd.GetErpProductDis2(dis, out volume, out e2) == 0 ? volume : null,
                            other = cxd.GetErpProductDisAndDis(new Erplib.ProductDisAndDisInfo { shopId = a[2], productId = f[0] }, out other, out e3) == 0 ? other : null };
                    }).ToList();
                    // productInx counts from 0 here, unlike the cart jobs. productAmount is qty ×
                    // price, so 3 at 2.50 gives 7.50.
                    var prom = new PromotionBLL(goods.Select((f, i) => new PromotionProductInfo { productId = f[0], productCode = f[0], barcode = f[1], productInx = i.ToString(), fdbh = a[2],
                        productNum = decimal.Parse(f[2]), productPrice = decimal.Parse(f[3]), productAmount = decimal.Parse(f[2]) * decimal.Parse(f[3]) }).ToList(), a[1], "1");
                    decimal lowest = 0;
                    // CalcProm runs before the result lists are read, in member order. first and
                    // lowest use only the first product; lowest is null when the price lookup
                    // fails.
                    r = new { erpGoods, promotions, calc = prom.CalcProm(), result = prom.GetPromotionReultInfoList(), first = prom.GetPromotionReultInfoList(goods[0][0], a[2]),
                        lowest = prom.GetErpProductPrice(goods[0][0], a[2], ref lowest) ? lowest : (decimal?)null };
                    break;
                case "pending": r = new DCLRWBLL().get_dcl(a[1]); break;
                case "socket": r = SocketExchange(a[1], out m); break;
                case "cart-edit":
                    var sc = new ShopCartBLL("1");
                    var edits = a.Skip(6).Select(Fields).ToList();
                    // Products go first into the guest cart a[2], with productType taken from the
                    // source a[4]. UpdateCart then carries them into member a[1].
                    int inGuestCart = sc.AddDbProductToShopCart(a[2], edits.Select((f, i) => new ShopCartProductInfo { productId = f[0], productNum = float.Parse(f[1]), fdbh = a[3], productInx = (i + 1).ToString(), selFlag = 1, productType = int.Parse(a[4]) }).ToList(), out m);
                    sc.UpdateCart(a[1], a[2]);
                    // Only entries whose fourth field is a new quantity are edited. "", "0" and
                    // "-" are left to the deletes.
                    var edited = edits.Where(f => f[3] != "" && f[3] != "0" && f[3] != "-").Select(f => sc.EditShopCartProductNum(a[1], f[2], f[3], a[4], a[3])).ToList();
                    // "0" entries are deleted by jmspid + "_" + store, for example "123_01". "-"
                    // entries are joined by commas, or "-1" when none, and deleted in all stores.
                    // Because of &&, the second delete runs only when the first returns true.
                    bool deleted = sc.DeleteShopCartProduct(a[1], edits.Where(f => f[3] == "0").Select(f => f[2] + "_" + a[3]).ToArray())
                        && sc.DeleteShopCartProductAll(a[1], string.Join(",", edits.Where(f => f[3] == "-").Select(f => f[2]).DefaultIfEmpty("-1")));
                    bool selected = sc.SelProduct("1", a[1], "", a[4], a[3], "");
                    sc.Refreshcart(a[1]);
                    string xg = "", yf = "";
                    bool hwg = a[4] == "5";   // the bonded-goods checks of a bonded (DDLY 5) cart
                    // When the source is not 5, the bonded checks are skipped and show 0, false or
                    // null.
                    r = new { inGuestCart, edited, deleted, selected, count = sc.GetCartSpsl(a[1], a[4], a[5]), bags = sc.GetShopPackageList(a[1]), psfs = sc.JudgeProductPsfs(a[1], a[4]), md = sc.JudgeProductMd(a[1], a[4]),
                        ptAndHwg = sc.JudgePtAndHwg(a[1]), hwgJe = hwg ? sc.JudgeHwgJe(a[1]) : 0, hwgCk = hwg && sc.JudgeHwgCK(a[1]), hwgSj = hwg ? sc.JudgeHwgSJ(a[1], "") : null, hwgDpdj = hwg && sc.JudgeCartHwgDPDJ(a[1]),
                        cxxg = sc.GetSpCXXG_Result(a[1], ref xg), xg, yfpd = sc.GetSpYFPD_Result(a[1], ref yf), yf, gifts = sc.GetSpCxxx(a[1], a[4]), kj = sc.GetKJCxxx(a[1], a[4]) };
                    break;
                case "member-centre":
                    var hy = new HyxxDAL();
                    var me = hy.CheckExist(a[1], "", "", "");
                    // The phone must pass CheckPhone and match exactly one member row.
                    if (!hy.CheckPhone(a[1]) || me.Rows.Count != 1) { m = "手机号未注册"; r = false; break; }
                    // The member ID goes to both hyid and jlbh; the CRM id drives the gifts below.
                    string hyid = jlbh = me.Rows[0]["ID"].ToString(), crmhyid = me.Rows[0]["CRMHYID"].ToString();
                    var fm = new FrontMemberDal();
                    // The member-table password change runs only when FrontMemberDal's change
                    // returns exactly 1.
                    bool pwd = fm.ChangePwd(hyid, a[3], a[4]) == 1 && hy.ChangePwd(hyid, a[4], ref m);
                    // An openid already bound records 0; otherwise the insert's result is kept.
                    int bound = hy.get_qqinfo(a[5], "1") != null ? 0 : hy.InsertB2c_OtherLog(new B2C_OTHERLOGInfo { OPENID = a[5], TYPE = "1" });
                    int jfbd = 0, today = new HyjfcxdDAL().CanSendByCnt(hyid, "0");
                    // Gifts are sent only when today's count is 0.
                    bool sent = today == 0 && hy.Send_JFAndYHQ(crmhyid, "1", ref jfbd, ref m);
                    // moren is the sum of the two update counts.
                    int moren = fm.UpdateMorenAddress(new B2C_USERADDRESSInfo { HYID = hyid, INX = a[6] }) + fm.ModifyMorenAddress(hyid);
                    var fo = new FrontOrderDAL("1");
                    int tgCnt = 0, jfCnt = 0;
                    r = new { cards = hy.GetHyxxByCRMHYK_NO(1, a[2]), cardName = hy.GetVipCardName(a[2]), byPhone = hy.GetCardByUserPhone(a[1], a[2]), pwd, bound, today, sent, jfbd,
                        promotions = new HyjfcxdDAL().GetHyjfcxd(crmhyid, 1), moren, addresses = fm.GetUserAddressList(hyid), statusCnt = fo.GetOrderStatusCnt(hyid), dcl = fo.GetDclOrderCount(hyid),
                        tg = fo.GetOrderList_tg("10", "0", "", hyid, a[7], ref tgCnt, "img/"), tgCnt, jf = fo.GetOrderList_jf("10", "0", "", hyid, a[7], ref jfCnt, "img/"), jfCnt, detail = fo.GetOrderDetail("", hyid, "") };
                    break;
                case "sms-records":
                    var note = new NoteBLL();
                    int records;
                    // Each log number is resent on its own and carries its own message.
                    var resent = a.Skip(2).Select(j => { string nm = ""; return new { j, ok = note.resend(j, ref nm), nm }; }).ToList();
                    r = new { resent, sent = note.AutoSend(ref m), list = note.GetRecord(0, 20, "", a[1], "", "", out records), records, templates = note.GetNOTEDEF() };
                    break;
                case "product-page":
                    var pb = new ProductBLL();
                    int listed = 0;
                    // First page of 10, searched by product code a[2]. The total comes back in
                    // listed.
                    var list = pb.GetB2CSpxsmList(10, 0, new B2C_SPXSMInfo { SPCODE = a[2] }, ref listed);
                    r = new { list, found = listed, cards = pb.GetECARDLX(a[3], ""), pages = a.Skip(4).Select(Fields).Select(f =>
                    {
                        string code = pb.SPENCRYPT(f[0]), id = pb.SPDECRYPT(code);   // the page's link carries the encrypted id
                        // f[1] is the promotion number, or "" when the argument had no ":" part,
                        // because Fields pads the missing fields.
                        return new { code, id, bj = pb.GetSpxsmBjCxInfo(id, a[1]), cx = pb.GetSpxsmCxInfo(a[1], id), tg = pb.GetSpxsmTgCxInfo(a[1], f[1], id),
                            qg = pb.GetSpxsmQgCxInfo(a[1], f[1], id), fd = pb.GetTgSpFdInfo(id) };
                    }).ToList() };
                    break;
                case "till-checkout":
                    var depts = new DropDownMenuBLL().Get_DDM_DT("", "", "DEPT_NAME", "BMDM", "DEPTID", "BM", "", false, "", "");
                    var ao = new AOrderBLL();
                    // member may be null. The ?. accesses then pass nulls for the CRM fields
                    // instead of throwing.
                    var member = ao.GetObject(new B2C_HYXXInfo { ID = a[1] });
                    string tmp = "", fdbh = "", hours = "", pm = "";
                    // Each argument is zkType:inx:spid:discount:qty. Enum.Parse accepts the member
                    // name or its number, and every entry is typed 打折类型. The temporary order is
                    // built inside the session that holds these results.
                    bool made = InRequest(a.Skip(6).Select(Fields).Select(f => new PromotionResultInfo { zkType = (BrireTo.SysParam.EnumDiscountType)Enum.Parse(typeof(BrireTo.SysParam.EnumDiscountType), f[0]),
                        productInx = f[1], productId = f[2], productDec = f[3], promProductNum = f[4], promType = BrireTo.SysParam.CxType.打折类型 }).ToList(),
                        () => ao.GenTmpOrder(a[1], member?.CRMHYID, member?.CRMHYK_NO, member?.VIPTYPE, a[2], out tmp, out m));
                    // Without a temporary order the job stops with r false.
                    if (!made) { r = false; break; }
                    ao.GetOrderFdbh(tmp, true, ref fdbh);
                    bool open = ao.StoreHours(tmp, StoreHoursType.OpenTime_NoDeliveryTime, ref hours);
                    // The submit info is set before PrepareOrderSubmit runs. a[2] is cast to the
                    // order-source enum by number.
                    ao.SetOrderSubmitInfo = new OrderSubmitInfo { userInfo = new UserInfo { UserId = a[1], CRMHyid = member?.CRMHYID, Hyk_No = member?.CRMHYK_NO }, enumDdly = (BrireTo.SysParam.EnumOrderDdly)int.Parse(a[2]) };
                    var prep = new Erplib.R_PosPreparePayInfo();
                    Erplib.R_PosCouponCommit coupons;
                    // Prepare may replace tmp through ref, and the coupon commit, with no coupons,
                    // then uses that number.
                    int prepared = ao.PrepareOrderSubmit(ref tmp, ref prep, out m), couponed = ao.PosCouponCommit(tmp, new List<Erplib.P_PosCouponCommitInfo>(), out coupons, out m);
                    var orderLines = ao.GetObjectList(new B2C_DHDITEMInfo { JLBH = a[3] });
                    // Reprices order a[3] with a zero QTZKJE on every line.
                    bool repriced = ao.SaveDpOrderWebDis(a[3], orderLines.Select(i => new QOrderItemInfo { INX = i.INX, QTZKJE = "0" }).ToList(), ref m);
                    // Amounts go to the till in cents with no decimals: XSJE 12.5 becomes "1250",
                    // and a null ZKJE counts as "0".
                    bool tillPaid = new PosOrderBLL().PosOrderPaymentList(new List<PosOrderPaymentInfo> { new PosOrderPaymentInfo { JLBH = a[3], POSBILLID = a[5], FDBH = fdbh, SKTNO = "", SKYDM = a[4], FKQK = "1",
                        FKRQ = DateTime.Now.ToString(), XSJLlIST = orderLines.Select(i => new PosOrderXsjlInfo { XSMSP_ID = i.SP_ID, XSJE = (decimal.Parse(i.XSJE) * 100).ToString("F0"), ZKJE = (decimal.Parse(i.ZKJE ?? "0") * 100).ToString("F0") }).ToList() } }, ref pm);
                    r = new { depts, tmp, tmpLines = ao.GetObjectList(new B2C_TMPDHDITEM2Info { JLBH = tmp }), fdbh, open, hours, prepared, couponed, repriced, paid = tillPaid, pm };
                    break;
                case "terminal":
                    var tv = new MTgVerifyBLL();
                    // Signs in by logname and password. No row stops the job with r false.
                    var staff = tv.GetB2C_CZYinfo(a[1], a[2]);
                    if (staff.Rows.Count == 0) { m = "用户名或密码错误"; r = false; break; }
                    var clerk = new WldwInfo { RYID = staff.Rows[0]["RYID"].ToString(), NAME = staff.Rows[0]["NAME"].ToString() };
                    // Changes the password from a[2] to a[3].
                    bool newPwd = tv.ModPassword(clerk.RYID, a[2], a[3], out m);
                    // Arguments without ":" are plain voucher codes. Those with ":" are handled
                    // below as pickups.
                    var verified = tv.TuanVerify2(clerk.RYID, a.Skip(4).Where(c => !c.Contains(":")).ToList());
                    var pickups = a.Skip(4).Where(c => c.Contains(":")).Select(Fields).Select(f =>
                    {
                        // "posbillid#fdbh:code" goes to the till pickup check, for example
                        // "5001#02:778899" gives bill 5001, store 02 and code 778899. "jlbh:code"
                        // goes to the shop order check.
                        string pmsg = "", no = f[0].Split('#')[0];
                        bool ok = f[0].Contains("#") ? tv.PosDGZTYZ("", f[1], no, f[0].Split('#')[1], clerk, ref pmsg) : tv.DGZTYZ(no, f[1], clerk, ref pmsg);
                        // The SMS goes only for a verified shop order, not a till one, to the
                        // receiver phone of the order.
                        var order = ok && !f[0].Contains("#") ? new AOrderBLL().GetObject(new B2C_DHDInfo { JLBH = no }) : null;
                        if (order != null) tv.SendNote((NoteType)0, order.SHRMPHONE, "订单" + no + "已取货");
                        return new { code = f[0], ok, pmsg };
                    }).ToList();
                    int vcnt = 0;
                    // The verified list is the first 10, with the first filter fixed to "3".
                    r = new { who = tv.getPWD(a[1]), staff, newPwd, nav = tv.getNav(clerk.RYID), verified, pickups, list = tv.GetVerifyList(10, 0, new[] { "3", "", "", "" }, clerk.RYID, ref vcnt), vcnt };
                    break;
                default: return "jobs:\n  " + string.Join("\n  ", Jobs);
            }
            // The result, the last message and jlbh are printed together as indented JSON.
            return JsonConvert.SerializeObject(new { result = r, msg = m, jlbh }, Formatting.Indented);
        }

        private static string[] Fields(string s)
        {
            // Padding with three ":" ensures at least four fields, so f[0]..f[3] never throw.
            // "12:3" splits into "12", "3" and empty strings.
            return (s + ":::").Split(':');
        }

        /// <summary>Sends text through Socket_Fc to a peer on 127.0.0.1 (started here) that answers each frame with
        /// "ECHO:" and the text received, and reads the answer frame back.</summary>
        private static string SocketExchange(string text, out string msg)
        {
            // The port comes from the SocketPort setting; int.Parse throws when it is missing.
            int port = int.Parse(ConfigurationManager.AppSettings["SocketPort"]);
            // The listener is started before the client connects, so the connect finds it.
            var peer = new TcpListener(IPAddress.Loopback, port);
            peer.Start();
            var t = new Thread(() =>
            {
                try
                {
                    // The peer thread accepts a single connection and answers one frame.
                    using (var c = peer.AcceptSocket())
                    {
                        // The header is 18 characters. Characters 8–9 give the check field length
                        // and 10–17 the body length. A header ending "0800000011" means an 11-byte
                        // body and an 8-byte check.
                        string head = Encoding.Default.GetString(Read(c, 18));
                        int size = int.Parse(head.Substring(10, 8)), check = int.Parse(head.Substring(8, 2));
                        // Both sides use Encoding.Default. The answer is "ECHO:" followed by the
                        // body received.
                        byte[] answer = Encoding.Default.GetBytes("ECHO:" + Encoding.Default.GetString(Read(c, size)));
                        // The check field is read and dropped, so the whole frame is consumed
                        // before replying.
                        Read(c, check);
                        // The reply uses the same layout: eight header characters, "08" as check
                        // length, the body length in 8 digits, the body, then an 8-character check
                        // field.
                        c.Send(Encoding.Default.GetBytes("BFCRMXML08" + answer.Length.ToString("D8")).Concat(answer).Concat(Encoding.Default.GetBytes("12345678")).ToArray());
                    }
                }
                catch (Exception) { }   // the client closed without a frame
            });
            t.Start();
            var fc = new Socket_Fc();
            // Because of &&, send happens only after a connect and receive only after a send.
            bool ok = fc.Socket_Connet("127.0.0.1", port) && fc.Socket_Send(text) && fc.Socket_Receive();
            // On success msg joins the received header top and check with "|". Otherwise it is
            // Socket_Fc's receive error text.
            msg = ok ? fc.Get_Receive_Top() + "|" + fc.Get_Receive_Check() : Socket_Fc.Error_Recieve;
            fc.Socket_Close();
            // Waits at most 5 seconds for the peer thread before stopping the listener.
            t.Join(5000);
            peer.Stop();
            return fc.Get_Receive_Xml();
        }

        /// <summary>
        /// Receive can return fewer bytes than asked, so the loop continues until size bytes
        /// arrive. A return of 0 means the other side closed, and that throws.
        /// </summary>
        private static byte[] Read(Socket c, int size)
        {
            byte[] b = new byte[size];
            for (int got = 0, n; got < size; got += n)
                if ((n = c.Receive(b, got, size - got, SocketFlags.None)) == 0) throw new SocketException();
            return b;
        }

        /// <summary>Runs a call inside the shop page's request, whose session holds the promotion results the page
        /// worked out. The context is made without its constructor, which on Mono would switch the process to the
        /// configuration of a web application; so it has no request, and the call's classes are made before.</summary>
        private static T InRequest<T>(List<PromotionResultInfo> promotions, Func<T> call)
        {
            // Sets the static HttpContext.Current, so code reading the current session during
            // call() finds this one.
            HttpContext.Current = (HttpContext)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(HttpContext));
            // A new in-process session named "example" with a 20-minute timeout, marked new and
            // not read-only.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // The promotion results are stored under this key before call() runs.
            HttpContext.Current.Session["__promotionReultInfoList__"] = promotions;
            try
            {
                return call();
            }
            finally
            {
                // Cleared in finally, so later code sees no context even when the call throws.
                HttpContext.Current = null;
            }
        }
    }
}
