<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Update Status</title></head>
<body>
<form runat="server">
    Status <wx:EditBox id="ebStatusCode" runat="server" />
    Status Date <wx:EditBox id="ebStatusDate" runat="server" />
    Comments <wx:HTMLComments id="ebComments" runat="server" TextMode="MultiLine" />
</form>
</body>
</html>
