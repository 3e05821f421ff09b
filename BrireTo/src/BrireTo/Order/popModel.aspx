<%@ Page Language="C#" AutoEventWireup="true" Inherits="NORLATEC.Web.popModel" %>
<html>
<head runat="server"><title id="title" runat="server"></title></head>
<body>
<form id="form1" runat="server">
<asp:HiddenField ID="hf_flag" runat="server" />
<asp:HiddenField ID="hf_Sql" runat="server" />
<asp:HiddenField ID="hf_Col" runat="server" />
<asp:HiddenField ID="hf_ReturnField" runat="server" />
<asp:HiddenField ID="hf_CheckState" runat="server" />
<asp:HiddenField ID="hf_DataSourceKey" runat="server" />
<asp:HiddenField ID="hf_params" runat="server" />
<asp:HiddenField ID="hid_pageurl" runat="server" />
<asp:HiddenField ID="hf_selectAllModel" runat="server" />
<asp:HiddenField ID="hf_selectAllCountModel" runat="server" />
</form>
</body>
</html>
