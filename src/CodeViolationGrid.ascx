<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:Grid id="grCVTypes" runat="server" Component="CodeViolationCollection" KeyField="Code">
    <wx:GridColumn id="gcCode" runat="server" Bind="Code" HeaderText="Code" />
    <wx:GridColumn id="gcStandardsGroup" runat="server" Bind="StandardsGroup" HeaderText="Standards Group" />
    <wx:GridColumn id="gcCodeSection" runat="server" Bind="CodeSection" HeaderText="Code Section" />
    <wx:GridColumn id="gcDescription" runat="server" Bind="Description" HeaderText="Description" />
    <wx:GridColumn id="gcBookYear" runat="server" Bind="BookYear" HeaderText="Book Year" />
    <wx:GridColumn id="gcCodeText" runat="server" Bind="CodeText" HeaderText="Code Text" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Bind="EffectiveDate" HeaderText="Effective Date" />
    <wx:GridColumn id="gcExpireDate" runat="server" Bind="ExpireDate" HeaderText="Expire Date" />
</wx:Grid>
