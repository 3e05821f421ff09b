<%@ WebHandler Language="C#" Class="LoginServiceLib.SignIn" %>
