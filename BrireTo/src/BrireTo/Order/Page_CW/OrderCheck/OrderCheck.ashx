<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_CW.OrderCheck.OrderCheck_h" %>
