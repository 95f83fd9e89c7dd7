<%@ WebHandler Language="C#" CodeBehind="Checkingin.ashx.cs" Class="ALVENEX.handle.Checkingin" %>
