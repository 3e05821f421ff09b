<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderList.OrderExport" %>
