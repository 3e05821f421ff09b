<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderKdph.OrderKdph_h" %>
