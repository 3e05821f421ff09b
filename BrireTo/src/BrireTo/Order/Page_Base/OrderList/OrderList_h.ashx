<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderList.OrderList_h" %>
