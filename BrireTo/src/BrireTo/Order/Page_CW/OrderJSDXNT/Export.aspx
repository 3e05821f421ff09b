<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_CW.OrderJSDXNT.Export" %>
