<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_JXCS.OrderList.OrderExport" %>
