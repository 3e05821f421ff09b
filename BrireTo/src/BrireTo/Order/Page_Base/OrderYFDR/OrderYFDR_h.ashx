<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderYFDR.OrderYFDR_h" %>
