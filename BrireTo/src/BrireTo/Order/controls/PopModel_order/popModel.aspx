<%@ Page Language="C#" AutoEventWireup="true" Inherits="BrireTo.Order.controls.PopModel_order.popModel" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="cc1" %>
<%@ Register Assembly="MyControlsNew" Namespace="MyControlsNew" TagPrefix="cc2" %>
<html>
<head runat="server"><title id="title" runat="server"></title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:HiddenField ID="hf_flag" runat="server" />
<asp:HiddenField ID="hf_Sql" runat="server" />
<asp:HiddenField ID="hf_Col" runat="server" />
<asp:HiddenField ID="hf_ReturnField" runat="server" />
<asp:HiddenField ID="hf_CheckState" runat="server" />
<asp:HiddenField ID="hf_ReturnList" runat="server" />
<cc1:TabContainer ID="tabCon" runat="server">
<cc1:TabPanel ID="tabPanel1" runat="server">
<asp:Button ID="btn_query" runat="server" Text="查询" OnClick="btn_query_Click" />
<asp:Button ID="btnExit" runat="server" Text="退出" OnClick="Button1_Click" />
</cc1:TabPanel>
<cc1:TabPanel ID="tabPanel2" runat="server">
<asp:GridView ID="GridView1" runat="server" OnRowDataBound="GridView1_RowDataBound">
<Columns><asp:TemplateField><ItemTemplate><asp:Literal ID="lit_HtmlControl" runat="server" /></ItemTemplate></asp:TemplateField></Columns>
</asp:GridView>
<cc2:Pager ID="Pager1" runat="server" OnPageIndexChanging="Pager1_PageIndexChanging" />
<asp:Button ID="btnBack" runat="server" Text="返回" OnClick="btnBack_Click" />
</cc1:TabPanel>
</cc1:TabContainer>
</form>
</body>
</html>
