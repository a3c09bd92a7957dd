<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:Grid id="grdViolatedCode" runat="server" Component="ViolatedCodes" KeyField="CaseInspectionCodeViolationKey">
    <wx:GridColumn id="gcInspKey" runat="server" Bind="Inspection.CaseInspectionKey" HeaderText="Inspection" />
    <wx:GridColumn id="gcReviewKey" runat="server" Bind="ReviewKey.ReviewKey" HeaderText="Review" />
    <wx:GridColumn id="gcCode" runat="server" Bind="ViolationCode.Code" HeaderText="Code" />
    <wx:GridColumn id="gcStatus" runat="server" Bind="ViolationStatus.Code" HeaderText="Status" />
    <wx:GridColumn id="gcViolationDate" runat="server" Bind="ViolationDateTime" HeaderText="Violation Date" />
    <wx:GridColumn id="gcStatusDate" runat="server" Bind="StatusDateTime" HeaderText="Status Date" />
    <wx:GridColumn id="gcLocation" runat="server" Bind="Location" HeaderText="Location" />
    <wx:GridColumn id="gcComments" runat="server" Bind="Comments" HeaderText="Comments" />
</wx:Grid>
<wx:TextTemplate id="ttUpdateStatus" runat="server" Text=" | " />
<wx:Label id="lblUpdateStatus" runat="server" Text="Update Status" />
