<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="account.aspx.cs" Inherits="ALVENEX.account" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>account</title></head>
<body>
    <form id="form1" runat="server">
        <input type="text" id="AF" runat="server" readonly="readonly" />
        <input type="text" id="name" runat="server" readonly="readonly" />
        <input type="text" id="logname" runat="server" readonly="readonly" />
        <asp:Button ID="logout" runat="server" Text="退出" OnClick="logout_Click" />
    </form>
</body>
</html>
