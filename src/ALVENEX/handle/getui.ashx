<%@ WebHandler Language="C#" CodeBehind="getui.ashx.cs" Class="ALVENEX.handle.getui" %>
