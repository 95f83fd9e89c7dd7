<%@ WebHandler Language="C#" CodeBehind="crmpeoples.ashx.cs" Class="ALVENEX.handle.crmperson" %>
