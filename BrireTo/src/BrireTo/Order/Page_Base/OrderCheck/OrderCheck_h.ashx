<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderCheck.OrderCheck_h" %>
