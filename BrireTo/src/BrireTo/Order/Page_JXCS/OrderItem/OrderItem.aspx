<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_JXCS.OrderItem.OrderItem" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<table id="tb_HDFKFS" runat="server"></table>
<input type="text" id="lblJf" runat="server" />
<input type="text" id="tb_pjh" runat="server" />
<div id="div_tip" runat="server"></div>
</form>
</body>
</html>
