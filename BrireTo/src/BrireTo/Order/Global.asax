<%@ Application Language="C#" Inherits="BrireTo.Order.Global" %>
