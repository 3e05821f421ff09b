<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.CarryGZD.CarryGZDList" %>
<html>
<head runat="server"></head>
<body>
<form id="form" runat="server">
</form>
</body>
</html>
