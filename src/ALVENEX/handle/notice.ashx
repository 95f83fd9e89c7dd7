<%@ WebHandler Language="C#" CodeBehind="notice.ashx.cs" Class="ALVENEX.handle.notice" %>
