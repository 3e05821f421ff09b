<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderKDPH_Pad_New.OrderKDPH_Pad_New_h" %>
