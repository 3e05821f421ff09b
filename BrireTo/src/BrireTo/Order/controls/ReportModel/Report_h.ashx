<%@ WebHandler Language="C#" Class="NORLATEC.Web.controls.ReportModel.Report_h" %>
