<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_CW.OrderKdph.OrderKdph_h" %>
