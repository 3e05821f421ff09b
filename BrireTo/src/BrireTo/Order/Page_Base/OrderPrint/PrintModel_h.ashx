<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.OrderPrint.PrintModel_h" %>
