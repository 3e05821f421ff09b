<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.DefineDYYH.DefineDYYH_h" %>
