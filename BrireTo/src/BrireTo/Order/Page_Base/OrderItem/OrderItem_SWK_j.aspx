<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.Page_Base.OrderItem.OrderItem_SWK" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<input type="text" id="lblJf" runat="server" />
<div id="div_YHQ" runat="server"></div>
<input type="text" id="tb_pjh" runat="server" />
<div id="div_Content" runat="server"></div>
<div id="div_tip" runat="server"></div>
</form>
</body>
</html>
