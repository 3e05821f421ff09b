<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Web.index" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="lblUserName" runat="server" />
</form>
</body>
</html>
