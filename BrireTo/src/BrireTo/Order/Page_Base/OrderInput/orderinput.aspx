<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderInput.OrderInput" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<span id="Label1" runat="server"></span>
</form>
</body>
</html>
