<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderKDPH_Pad.OrderKDPH_Pad" %>
<html>
<head id="Head1" runat="server"></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
