<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderKDPH_Pad_New.OrderKDPH_Pad_New" %>
<html>
<head id="Head1" runat="server"></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
