<%@ WebHandler Language="C#" Class="NORLATEC.Web.BF_ddl" %>
