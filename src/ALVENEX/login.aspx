<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login.aspx.cs" Inherits="ALVENEX.login" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>login</title></head>
<body>
    <form id="form1" runat="server">
        <input type="text" id="logname" runat="server" />
        <input type="password" id="password" runat="server" />
        <asp:Button ID="signin" runat="server" Text="登录" OnClick="signin_Click" />
        <span id="msg" runat="server"></span>
    </form>
</body>
</html>
