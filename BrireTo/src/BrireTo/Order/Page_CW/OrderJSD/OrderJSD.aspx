<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_CW.OrderJSD.OrderJSD" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<input type="button" id="btn_qr" runat="server" />
<input type="button" id="btn_sh" runat="server" />
<input type="button" id="btn_dy" runat="server" />
<input type="button" id="btn_dy_zb" runat="server" />
<input type="button" id="btn_cx" runat="server" />
</form>
</body>
</html>
