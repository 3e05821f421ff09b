<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.CloudPrint.CloudPrint_h" %>
