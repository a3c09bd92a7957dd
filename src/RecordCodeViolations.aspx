<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head><title>Record Code Violations</title></head>
<body>
<form runat="server">
    Code <wx:EditBox id="ebCodeViol" runat="server" />
    Description <wx:EditBox id="ebDescription" runat="server" />
    Group <wx:EditBox id="ebCVGroup" runat="server" />
    <wx:CheckBox id="ckEffectiveOnly" runat="server" Checked="true" Text="Effective only" />
    <wx:Grid id="gdSearch" runat="server" Component="CodeViolations" KeyField="Code">
        <wx:GridColumn id="gcCode" runat="server" Bind="Code" HeaderText="Code" />
        <wx:GridColumn id="gcCVGroup" runat="server" Bind="CodeViolationGroup.Code" HeaderText="Group" />
        <wx:GridColumn id="gcDescription" runat="server" Bind="Description" HeaderText="Description" />
        <wx:GridColumn id="gcCodeText" runat="server" Bind="CodeText" HeaderText="Code Text" />
        <wx:GridColumn id="gcEffectiveDate" runat="server" Bind="EffectiveDate" HeaderText="Effective Date" />
        <wx:GridColumn id="gcExpireDate" runat="server" Bind="ExpireDate" HeaderText="Expire Date" />
    </wx:Grid>
    Violation Date <wx:EditBox id="ebViolationDate" runat="server" Component="ViolatedCode" Bind="ViolationDateTime" />
    Location <wx:EditBox id="ebLocation" runat="server" Component="ViolatedCode" Bind="Location" />
    Status <wx:EditBox id="ebStatus" runat="server" Component="ViolatedCode" Bind="ViolationStatus.Code" />
    Status Date <wx:EditBox id="ebStatusDate" runat="server" Component="ViolatedCode" Bind="StatusDateTime" />
    Comments <wx:HTMLComments id="htmlComments" runat="server" Component="ViolatedCode" Bind="Comments" TextMode="MultiLine" />
    <wx:Grid id="gdCodeViolation" runat="server">
        <wx:GridColumn id="gcSavedCodeViol" runat="server" HeaderText="Code" />
        <wx:GridColumn id="gcSavedCVGrp" runat="server" HeaderText="Group" />
        <wx:GridColumn id="gcSavedDescription" runat="server" HeaderText="Description" />
        <wx:GridColumn id="gcSavedCodeViolText" runat="server" HeaderText="Code Text" />
        <wx:GridColumn id="gcSavedLocation" runat="server" HeaderText="Location" />
        <wx:GridColumn id="gcSavedEffDate" runat="server" HeaderText="Effective Date" />
        <wx:GridColumn id="gcSavedExpDate" runat="server" HeaderText="Expire Date" />
        <wx:GridColumn id="gcSavedRecordCounter" runat="server" HideAlways="true" />
    </wx:Grid>
</form>
</body>
</html>
