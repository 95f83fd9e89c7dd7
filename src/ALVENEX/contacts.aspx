<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="contacts.aspx.cs" Inherits="ALVENEX.contacts" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>contacts</title></head>
<body>
    <div id="tagContent0" runat="server"></div>
    <div id="tagContent1" runat="server"></div>
    <div id="tagContent2" runat="server"></div>
</body>
</html>
