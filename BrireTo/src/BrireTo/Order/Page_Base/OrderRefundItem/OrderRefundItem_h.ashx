<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderRefundItem.OrderRefundItem_h" %>
