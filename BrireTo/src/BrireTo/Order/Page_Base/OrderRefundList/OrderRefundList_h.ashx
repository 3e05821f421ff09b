<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderRefundList.OrderRefundList_h" %>
