<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Code Violation Types</title></head>
<body>
<form runat="server">
    <wx:Grid id="gdCodeViolationTypes" runat="server" Component="CodeViolations" KeyField="Code">
        <wx:GridColumn id="gcCode" runat="server" Bind="Code" HeaderText="Code" />
        <wx:GridColumn id="gcCVGroup" runat="server" Bind="CodeViolationGroup.Code" HeaderText="Group" />
        <wx:GridColumn id="gcDescription" runat="server" Bind="Description" HeaderText="Description" />
    </wx:Grid>
</form>
</body>
</html>
