<%@ WebHandler Language="C#" Class="BrireTo.Order.Page_Base.FKFS.Define_FKFS_h" %>
