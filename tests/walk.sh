#!/bin/bash
# Walks the site: signs in, requests every page and every handler op with no other parameters, and prints
# one line per URL: status, size, first 80 chars of the body (for an ASP.NET error: exception, message, first frame).
# It changes data: run it on a fresh database (scripts/start.sh makes one).
# Usage: tests/walk.sh [base URL]   (default http://127.0.0.1:8080)
base="${1:-http://127.0.0.1:8080}"; base="${base%/}"
jar=$(mktemp); out=$(mktemp); trap 'rm -f "$jar" "$out"' EXIT
curl -s -c "$jar" -o /dev/null "$base/login.ashx?logname=admin&password=admin"
get() {
  local code size text
  code=$(curl -s -b "$jar" -c "$jar" -o "$out" -w '%{http_code}' --max-time 60 "$base/$1")
  size=$(stat -c %s "$out")
  if [ "$code" != 200 ] && grep -qi '<title>' "$out"; then
    # ASP.NET error page: exception type, message and the first frame
    text=$(sed -n '/<body>/,/<!--/p' "$out" | sed 's/<[^>]*>//g; s/&lt;[^&]*&gt;//g' | grep -v '^\s*$' |
      sed -n '2,3p;/^ *at /{p;q}' | tr -s ' \r\n' '   ')
    text="${text:0:150}"
  else
    text=$(tr '\r\n\t' '   ' <"$out")
  fi
  [ "$code" = 200 ] && text="${text:0:80}"
  printf '%s %7s %-60s %s\n' "$code" "$size" "$1" "$text"
}
pages="Page_Base/CarryGZD/CarryGZDList.aspx Page_Base/CarryGZD/DefineCarryGZD.aspx Page_Base/CheckCost/CheckCost.aspx
Page_Base/CloudPrint/CloudPrint.aspx Page_Base/DefineUser/DefineDYYH.aspx Page_Base/DefineDYYH/DefineDYYH.aspx
Page_Base/DefineKJGCARRY/DefineKJGCARRY.aspx Page_Base/FKFS/Define_FKFS.aspx Page_Base/FKFS/Srch_B2C_FKFS.aspx
Page_Base/OrderCheck/OrderCheck.aspx Page_Base/OrderFP/OrderFP.aspx Page_Base/OrderFP/OrderFPItem.aspx
Page_Base/OrderInput/PosOrderInput.aspx Page_Base/OrderInput/orderinput.aspx Page_Base/OrderInput/OrderInput.aspx
Page_Base/OrderItem/OrderItem.aspx Page_Base/OrderItem/OrderItem_SWK_j.aspx Page_Base/OrderItem/OrderItem_XNK_j.aspx
Page_Base/OrderKDPH_Pad/OrderKDPH_Pad.aspx page_base/orderkdph_pad/orderkdph_pad.aspx
Page_Base/OrderKDPH_Pad_New/OrderKDPH_Pad_New.aspx Page_Base/OrderKdChange/OrderKdChange.aspx
Page_Base/OrderKdph/OrderKdph.aspx Page_Base/OrderList/OrderExport.aspx Page_Base/OrderList/OrderList.aspx
Page_Base/OrderList/OrderList_SWK.aspx Page_Base/OrderList/OrderList_XNK.aspx Page_Base/OrderPrint/PrintModel.aspx
Page_Base/OrderRefund/OrderItemRefund.aspx Page_Base/OrderRefundItem/OrderRefundItem.aspx
Page_Base/OrderRefundList/OrderRefundList.aspx Page_Base/OrderYFDR/OrderYFDR.aspx Page_CW/OrderCheck/OrderCheck.aspx
Page_CW/OrderJSD/OrderJSD.aspx Page_CW/OrderJSDXNT/Export.aspx Page_CW/OrderJSDXNT/OrderJSDXNT.aspx
Page_CW/OrderKDPH_Pad/OrderKDPH_Pad.aspx Page_CW/OrderKdph/OrderKdph.aspx Page_JXCS/OrderItem/OrderItem.aspx
Page_JXCS/OrderList/OrderExport.ashx Page_JXCS/OrderList/OrderList.aspx Print/PrintTest.aspx ReportFile.aspx
Web/index.aspx controls/DynamicReport_order/Export.aspx controls/PopModel_order/popAjax.aspx
controls/PopModel_order/popModel.aspx controls/PopModel_order/reportAjax.aspx PRJ_BASE/usercontrols/Exprot.aspx
report/ReportModel.aspx StiPrintTemplateEngine.aspx popModel.aspx"
# handler  dispatch-parameter  ops ("-" = no op)
handlers="Page_Base/CarryGZD/CarryGZDList1.ashx op getcarrygzdlist getcarrytable
Page_Base/CarryGZD/DefineCarryGZD_h.ashx op defcarrygzd shcarrygzd qdcarrygzd zzcarrygzd delcarrygzd showcarrygzdone savecarrygzditem delcarrygzditem gzditemtable getcarrytable
Page_Base/CheckCost/CheckCost_h.ashx op GetCheckCostlist
Page_Base/CloudPrint/CloudPrint.ashx op getlist UpdatePrintSTATUS
Page_Base/DefineDYYH/DefineDYYH_h.ashx op getdata getmenu getbmtree savedata deldata showdata
Page_Base/DefineKJGCARRY/DefineKJGCARRY_h.ashx opType inputdata savedata
Page_Base/FKFS/Define_FKFS_h.ashx op fklist fkfs loadfkfsitme getALLSKFS savefkfs savehyjfcxd delete geterpskfs geterpdz initYHQ
Page_Base/OrderCheck/OrderCheck_h.ashx op getlist checkorders cancelorders getOederType getMDList
Page_Base/OrderFP/OrderFP_h.ashx op srchFP ordersh splistsh update savefpinfo
Page_Base/OrderInput/OrderInput_h.ashx op showshrxx showshopcart addtoCart updateselbj updatecart deletecart proccart procyf JieSuanInfo submit
Page_Base/OrderInput/PosOrderInput_h.ashx op getmd getposorderinfo SaveOrder CarryCompanyInfoList procyf JieSuanInfo
Page_Base/OrderItem/OrderItem_h.ashx op getOrder getwuliu getczy sd saveorder xfyh qrsh zz
Page_Base/OrderKDPH_Pad/OrderKDPH_Pad_h.ashx op GetSuperMarketPHList GetSuperMarketPHListItem PH
Page_Base/OrderKDPH_Pad_New/OrderKDPH_Pad_New_h.ashx op Getvalidate GetSuperMarketPHList GetSuperMarketPHListItem PH
Page_Base/OrderKdChange/OrderKdChange_h.ashx op ddcx save getkdcompany
Page_Base/OrderKdph/OrderKdph_h.ashx op makekdd srch ordersh orderitem initprint ph phsh savejhr savejhsl ppkdd save calyf fh checkprint saveprint
Page_Base/OrderList/OrderList_h.ashx op getlist getshdm getghsmc getspsb getMDList
Page_Base/OrderPrint/PrintModel_h.ashx op getdglist getddldata checkprint saverecord getmd
Page_Base/OrderRefund/OrderItemRefund_h.ashx op show thsq sd getczy
Page_Base/OrderRefundItem/OrderRefundItem_h.ashx op getthOrder ok cancel sure tksure zz uploadtp showtp
Page_Base/OrderRefundList/OrderRefundList_h.ashx op gettksql
Page_Base/OrderYFDR/OrderYFDR_h.ashx type SaveData GetORDERYFDRD CheckData DeleteData GetPerson_id
Page_CW/OrderCheck/OrderCheck.ashx op getlist checkorders getOederType
Page_CW/OrderJSD/OrderJSD_h.ashx type show&bj=0 show&bj=1 show&bj=2 show&bj=3 showmx&bj=1 showmx&bj=4 showshmx qr sh cx xntgjlbh
Page_CW/OrderJSDXNT/OrderJSDXNT_h.ashx op jsdwshlist jsdyshlist jsditemmx jsdfkfsmmx querenitem check makejsd sjlist fdlist bmlist
Page_CW/OrderKDPH_Pad/OrderKDPH_Pad_h.ashx op GetSuperMarketPHList GetSuperMarketPHListItem PH
Page_CW/OrderKdph/OrderKdph_h.ashx op makekdd srch ordersh orderitem initprint ph phsh savejhr savejhsl ppkdd save calyf fh checkprint saveprint
Page_JXCS/OrderItem/OrderItem_h.ashx op getOrder getwuliu getczy sd saveorder agree reject xfyh qrsh zz
Page_JXCS/OrderList/OrderList_h.ashx op getlist getshdm getghsmc getspsb
Print/PrintModelTest.ashx - -
Web/menu.ashx op module menu
controls/DynamicReport_order/Report.ashx op Query
controls/print/printAjax.ashx - -
BF_ddl.ashx type getfd getryxx getsqldata getcompany getphcompany
PRJ_BASE/usercontrols/BF_DropMenu/DropMenuList_h.ashx type showdata getonedata getbmfs
controls/PopModel/popModel_h.ashx op Query condition
controls/ReportModel/Report_h.ashx op Query condition saveUserSetting echartquery specialChart"
for u in $pages; do get "$u"; done
later=""   # deleting ops run last: with no key some of them empty a whole table (the operators too)
while read -r u par ops; do
  if [ "$par" = - ]; then get "$u"; else for o in $ops; do
    case "${o,,}" in del*) later="$later $u?$par=$o";; *) get "$u?$par=$o";; esac; done; fi
done <<<"$handlers"
for u in $later; do get "$u"; done
