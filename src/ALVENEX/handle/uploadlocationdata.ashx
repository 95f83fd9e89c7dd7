<%@ WebHandler Language="C#" CodeBehind="uploadlocationdata.ashx.cs" Class="ALVENEX.handle.uploadlocationdata" %>
