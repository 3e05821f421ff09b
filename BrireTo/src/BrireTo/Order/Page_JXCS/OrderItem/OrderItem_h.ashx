<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_JXCS.OrderItem.OrderItem_h" %>
