<%@ WebHandler Language="C#" Class="BrireTo.Order.Print.PrintModelTest" %>
