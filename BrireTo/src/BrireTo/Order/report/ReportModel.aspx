<%@ Page Language="C#" AutoEventWireup="true" Inherits="NORLATEC.Web.ReportModel" %>
<html>
<head runat="server"><title id="title" runat="server"></title></head>
<body>
<form id="form2" runat="server">
<asp:HiddenField ID="hf_flag" runat="server" />
<asp:HiddenField ID="hf_Sql" runat="server" />
<asp:HiddenField ID="hf_Col" runat="server" />
<asp:HiddenField ID="hf_LinkMenuInfo" runat="server" />
<asp:HiddenField ID="hf_ReturnField" runat="server" />
<asp:HiddenField ID="hf_CheckState" runat="server" />
<asp:HiddenField ID="hf_ReturnList" runat="server" />
<asp:HiddenField ID="hf_DataSourceKey" runat="server" />
<asp:HiddenField ID="hf_params" runat="server" />
<asp:HiddenField ID="hid_pageurl" runat="server" />
<div id="pageframe" runat="server"></div>
</form>
</body>
</html>
