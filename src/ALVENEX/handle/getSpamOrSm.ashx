<%@ WebHandler Language="C#" CodeBehind="getSpamOrSm.ashx.cs" Class="ALVENEX.handle.getSpamOrSm" %>
