<%@ Page Language="C#" AutoEventWireup="true" Inherits="NORLATEC.Web.PRJ_BASE.usercontrols.Exprot" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
