<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderKdChange.OrderKdChange_h" %>
