<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderInput.OrderInput_h" %>
