<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:Grid id="grCaseTypes" runat="server" Component="CaseTypeCodeViolationGroupCollection" KeyField="CaseTypeCodeViolationGroupKey">
    <wx:GridColumn id="gcCaseType" runat="server" Bind="CaseType.CaseType" HeaderText="Case Type" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Bind="EffectiveDate" HeaderText="Effective Date" />
    <wx:GridColumn id="gcExpireDate" runat="server" Bind="ExpireDate" HeaderText="Expire Date" />
    <wx:GridColumn id="gcKey" runat="server" Bind="CaseTypeCodeViolationGroupKey" HideAlways="true" />
</wx:Grid>
