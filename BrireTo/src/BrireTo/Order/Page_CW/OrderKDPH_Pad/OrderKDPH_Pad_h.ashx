<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_CW.OrderKDPH_Pad.OrderKDPH_Pad_h" %>
