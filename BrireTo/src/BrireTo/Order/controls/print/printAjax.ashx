<%@ WebHandler Language="C#" Class="BrireTo.Order.controls.print.printAjax" %>
