<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_CW.OrderJSDXNT.OrderJSDXNT_h" %>
