<%@ WebHandler Language="C#" Class="BrireTo.Order.Web.menu" %>
