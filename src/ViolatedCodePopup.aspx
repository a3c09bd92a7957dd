<%@ Page Language="C#" Inherits="Welririx.CDR.CodeEnforcement.ViolatedCodePopup" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Edit Code Violation</title></head>
<body>
<form id="frmViolatedCode" runat="server">
    <wx:NavigationBar id="NavigationBar1" runat="server" />
    <wx:GroupBox id="GroupBox1" runat="server">
        Code <wx:EditBox id="EditBox1" runat="server" Bind="ViolationCode.Code" ReadOnly="true" />
        Location <wx:EditBox id="EditBox2" runat="server" Bind="Location" />
        Violation Date <wx:EditBox id="EditBox3" runat="server" Bind="ViolationDateTime" />
        Status <wx:EditBox id="EditBox4" runat="server" Bind="ViolationStatus.Code" />
        Status Date <wx:EditBox id="EditBox5" runat="server" Bind="StatusDateTime" />
        Comments <wx:HTMLComments id="HTMLComments1" runat="server" Bind="Comments" TextMode="MultiLine" />
    </wx:GroupBox>
</form>
</body>
</html>
