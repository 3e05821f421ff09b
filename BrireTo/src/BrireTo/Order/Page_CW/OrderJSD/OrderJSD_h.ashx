<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_CW.OrderJSD.OrderJSD_h" %>
