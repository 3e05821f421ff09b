<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderRefund.OrderItemRefund_h" %>
