<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.controls.DynamicReport_order.Export" %>
