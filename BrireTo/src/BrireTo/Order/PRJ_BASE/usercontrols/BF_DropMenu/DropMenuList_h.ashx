<%@ WebHandler Language="C#" Class="NORLATEC.Web.PRJ_BASE.usercontrols.BF_DropMenu.DropMenuList_h" %>
