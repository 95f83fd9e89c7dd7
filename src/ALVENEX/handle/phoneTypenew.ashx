<%@ WebHandler Language="C#" CodeBehind="phoneTypenew.ashx.cs" Class="ALVENEX.handle.phoneTypenew" %>
