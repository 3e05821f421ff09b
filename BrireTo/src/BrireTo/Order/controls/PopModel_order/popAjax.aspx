<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.controls.PopModel_order.popAjax" %>
