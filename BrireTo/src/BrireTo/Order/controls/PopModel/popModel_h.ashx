<%@ WebHandler Language="C#" Class="NORLATEC.Web.controls.PopModel.popModel_h" %>
