<%@ WebHandler Language="C#" CodeBehind="NewOrder.ashx.cs" Class="ALVENEX.handle.NewOrder" %>
