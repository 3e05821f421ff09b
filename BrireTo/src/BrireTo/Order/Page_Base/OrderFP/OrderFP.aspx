<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderFP.OrderFP" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
