<%@ WebHandler Language="C#" Class="BrireTo.Order.controls.DynamicReport_order.Report" %>
