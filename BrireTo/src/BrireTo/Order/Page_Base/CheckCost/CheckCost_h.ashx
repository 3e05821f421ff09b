<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.CheckCost.CheckCost_h" %>
