<%@ WebHandler Language="C#" CodeBehind="phoneType.cs" Class="ALVENEX.handle.phoneType" %>
