<%@ Page Language="C#" AutoEventWireup="true" Inherits="NORLATEC.Web.StiPrintTemplateEngine" %>
<%@ Register Assembly="Stimulsoft" Namespace="Stimulsoft.Report.Web" TagPrefix="cc1" %>
<html>
<head runat="server"></head>
<body>
<form id="form1" runat="server">
<cc1:StiWebViewer ID="StiWebViewer1" runat="server" />
</form>
</body>
</html>
