<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.CarryGZD.CarryGZDList1" %>
