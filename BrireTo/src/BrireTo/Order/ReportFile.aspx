<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.ReportFile" %>
