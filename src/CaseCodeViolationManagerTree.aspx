<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Code Violation Groups</title></head>
<body>
<form runat="server">
    <wx:Tree id="trCodeViolationTree" runat="server" />
    <wx:UserControlContainer id="uccCodeViolation" runat="server" />
</form>
</body>
</html>
