<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.DefineKJGCARRY.DefineKJGCARRY_h" %>
