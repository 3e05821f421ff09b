<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderFP.OrderFP_h" %>
