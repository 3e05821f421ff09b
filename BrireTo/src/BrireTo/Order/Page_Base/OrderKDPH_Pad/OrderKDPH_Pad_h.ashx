<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderKDPH_Pad.OrderKDPH_Pad_h" %>
