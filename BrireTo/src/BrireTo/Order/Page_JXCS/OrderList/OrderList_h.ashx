<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_JXCS.OrderList.OrderList_h" %>
