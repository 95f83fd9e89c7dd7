<%@ WebHandler Language="C#" CodeBehind="totalcount.cs" Class="ALVENEX.handle.totalcount" %>
