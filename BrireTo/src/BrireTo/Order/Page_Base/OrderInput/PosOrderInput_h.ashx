<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderInput.PosOrderInput_h" %>
