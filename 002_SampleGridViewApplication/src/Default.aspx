<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="SampleGridViewApplication.Default" %>

<!DOCTYPE html>
<html>
<head>
    <title>PelbeTix GridView Sample</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <PelbeTix:GridView ID="gvBRAVALINPagerName" runat="server" AllowPaging="true" PageSize="10"
            AutoGenerateColumns="false" AutoGenerateSelectButton="true"
            CustomPagerSettingsMode="BRAVALINPager" ShowTableTitle="true" TableTitle="Staff">
            <SelectedRowStyle BackColor="LightSteelBlue" />
            <Columns>
                <asp:BoundField DataField="NAME" HeaderText="Name" />
                <asp:BoundField DataField="DEPARTMENT" HeaderText="Department" />
                <asp:BoundField DataField="CITY" HeaderText="City" />
                <asp:BoundField DataField="SALARY" HeaderText="Salary" />
            </Columns>
        </PelbeTix:GridView>
    </form>
</body>
</html>
