<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Code Violation Group</title></head>
<body>
<form runat="server">
    Code <wx:EditBox id="ebCvGroupCode" runat="server" Component="CodeViolationGroup" Bind="Code" MaxLength="30" />
    Description <wx:EditBox id="ebCvGroupDescription" runat="server" Component="CodeViolationGroup" Bind="Description" />
</form>
</body>
</html>
