<%@ WebHandler Language="C#" CodeBehind="plan.ashx.cs" Class="ALVENEX.handle.plan" %>
