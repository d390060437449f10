<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default2.aspx.cs" Inherits="SampleGridViewApplication.Default2" %>

<!DOCTYPE html>
<html>
<head>
    <title>PelbeTix GridView without data</title>
</head>
<body>
    <form id="form1" runat="server">
        <PelbeTix:GridView ID="GridView2" runat="server" AllowPaging="true" />
    </form>
</body>
</html>
