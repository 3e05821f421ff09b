<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderItem.OrderItem_h" %>
