/*
 * Drives a popup for recording or editing code violations, tied to a case, a plan review or an
 * inspection. InitView reads the keys passed in and saves them as state values. It points the
 * bound violated-code component at its case, then opens either the record page (new violations) or
 * the edit page (existing key). On the record page, InitialLoad runs OnClickSearch to fill the
 * gdSearch grid with code violations valid for the case type. SaveViolatedCode then inserts one
 * violated code per selected row, or updates the loaded one, inside a named transaction. After a
 * successful insert, the saved rows are appended to a state-held DataTable shown in
 * gdCodeViolation.
 */
#region

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.CDR.CaseFramework;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Summary description for ViolatedCodePopup.
    /// </summary>
    public class ViolatedCodePopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region Constructor

        /// <summary>
        /// Needs no setup of its own, because the components are created in SetDefaultValues each
        /// time a view is processed.
        /// </summary>
        public ViolatedCodePopupApplet() : base()
        {
        }

        #endregion Constructor

        #region Variables

        /// <summary>
        /// ID under which the single bound violated-code component is stored in CompList; it is
        /// also the ID registered for the page in GetMainBusObjPageCollection.
        /// </summary>
        private const string m_VIOLATEDCODE = "ViolatedCode";

        /// <summary>
        /// ID of the code-violation collection in CompList that OnClickSearch loads as the search
        /// results.
        /// </summary>
        private const string m_CODEVIOLATIONS = "CodeViolations";

        private const string m_GRID_ID = "gViolatedCode";

        /// <summary>
        /// State key that records which modal page InitView opened ("RECORDCODEVIOLATIONS" or
        /// "VIOLATEDCODEPOPUP"); InitialLoad reads it to decide whether to search automatically.
        /// </summary>
        private string m_SVCURRENTPAGE = "CurrentPage";

        /// <summary>
        /// State key holding the DataTable of violations saved so far in this popup, which
        /// SynchronizeCodeViolationDataTable builds on and binds to gdCodeViolation.
        /// </summary>
        private string m_SVLATESTSAVEDCODEVIOLATIONS = "CodeViolationDataTable";

        #endregion Variables

        /// <summary>
        /// Codes passed into the error Results this applet builds, so a caller can tell a general
        /// failure, a missing resource string and a missing grid control apart.
        /// </summary>
        public struct AppletResultCodes
        {
            public static long FAILEDOperation = 0;
            public static long UNABLEToReadResource = 1;
            public static long NOTFOUNDControl = 2;
        }

        /// <summary>
        /// Relative URL of the edit page for this applet, built under the shared PagePath.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/ViolatedCodePopup.aspx";
            }
        }

        /// <summary>
        /// Session key made unique to this applet instance by prefixing its InstanceId;
        /// OnCloseCondition removes it from the session when the popup closes.
        /// </summary>
        protected string SessionPopupSource
        {
            get
            {
                return ((Welririx.Core.Context)(VContext)).InstanceId + "_SOURCE";
            }
        }

        #region Life Cycle

        // this method is called before a view is processed
        // every property of the applet should be reset each
        // time a view is processed unless the property does
        // not need to be changed each time the view is processed
        // either because it doesn't change, or because it's processed
        // one time (such as manually setting a button click event)
        protected override Welririx.Core.Result SetDefaultValues()
        {
            // Starts as Success so that an exception thrown inside base.SetDefaultValues leaves a
            // result to return after the error box is shown.
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            try
            {
                res = base.SetDefaultValues();

                if (res.IsSuccess)
                {
                    // The list is cleared before adding, so each processed view starts with a new
                    // ViolatedCode and CodeViolationCollection instead of ones left from a
                    // previous request.
                    res = CompList.Clear();
                    if (res.IsSuccess)
                    {
                        CompList.Add(NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", CurrentUser), m_VIOLATEDCODE);
                        CompList.Add(NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationCollection", CurrentUser), m_CODEVIOLATIONS);
                    }
                }
            }
            catch (System.Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        /// <summary>
        /// Remove any keys that are saved in the state engine.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Every key this applet writes with SaveStateValue is cleared here, so a later use of
            // the popup does not pick up the previous violation key, associated record or
            // saved-violations table.
            base.CleanUpStateSettings();
            ClearStateValue("CaseInspectionCodeViolationKey");
            ClearStateValue("AssociatedKey");
            ClearStateValue("AssociatedType");
            ClearStateValue(m_SVCURRENTPAGE);
            ClearStateValue(m_SVLATESTSAVEDCODEVIOLATIONS);
        }

        /// <summary>
        /// Registers ViolatedCodePopup.aspx with the ViolatedCode business object under the same
        /// m_VIOLATEDCODE ID used in CompList, so that page binds to that component.
        /// </summary>
        public override Welririx.Core.Result GetMainBusObjPageCollection(out Welririx.UI.Web.BusObjPageCollection BusObjColl)
        {
            BusObjColl = new Welririx.UI.Web.BusObjPageCollection();

            BusObjColl.Add(new Welririx.UI.Web.BusObjPageItem("ViolatedCodePopup.aspx", "Welririx.CDR.CodeEnforcement.ViolatedCode", m_VIOLATEDCODE));
            return Welririx.Core.Result.Success;
        }

        /// <summary>
        /// This method is called when the event is added to the command collection
        /// </summary>
        /// <param name="oInputObject">oInputObject is expected to be an ArrayList of the code violation key, the associated key and the associated type</param>
        public override Welririx.Core.Result InitView(object oInputObject)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            try
            {
                // The input is read by position: [0] violation key (0 means add new), [1] key of
                // the associated record, [2] associated type. A non-numeric key makes int.Parse
                // throw, and the catch below shows it in an error box.
                System.Collections.ArrayList input = (System.Collections.ArrayList)oInputObject;
                int nCaseInspectionCodeViolationKey = int.Parse(input[0].ToString());
                int nAssociatedKey = int.Parse(input[1].ToString());
                string strAssociatedType = input[2].ToString();
                // All three values are saved to state because later requests, such as
                // SaveViolatedCode, read the violation key back from state rather than from event
                // parameters.
                SaveStateValue("CaseInspectionCodeViolationKey", nCaseInspectionCodeViolationKey);
                SaveStateValue("AssociatedKey", nAssociatedKey);
                SaveStateValue("AssociatedType", strAssociatedType);

                IViolatedCode vlCode = (IViolatedCode)CompList.GetByID(m_VIOLATEDCODE);
                // CompareTo is case-sensitive here, so only the exact strings "CASE" and "REVIEW"
                // pick those branches; any other value, including lower case, is treated as an
                // inspection key.
                if (strAssociatedType.CompareTo("CASE") == 0)    // From Case
                {
                    vlCode.Case.CaseKey = nAssociatedKey;
                }
                else if (strAssociatedType.CompareTo("REVIEW") == 0)    // From Plan Review
                {
                    // A review or an inspection is loaded first because only the loaded record
                    // knows its case key, which is then copied onto the violated code so that
                    // OnClickSearch can read the case type.
                    vlCode.ReviewKey.ReviewKey = nAssociatedKey;
                    vlCode.ReviewKey.LoadByKey();
                    vlCode.Case.CaseKey = vlCode.ReviewKey.Case.CaseKey;
                }
                else  //From Inspection
                {
                    vlCode.Inspection.CaseInspectionKey = nAssociatedKey;
                    vlCode.Inspection.Load();
                    vlCode.Case.CaseKey = vlCode.Inspection.Case.CaseKey;
                }

                // A key of 0 means a new violation: the date defaults to now and the larger Record
                // Code Violations page opens, where the user picks codes from a search grid.
                if (nCaseInspectionCodeViolationKey == 0)    // Add new code violation
                {
                    vlCode.ViolationDateTime = System.DateTime.Now;

                    // Open Record Code Violations.
                    res += OpenModalWindow(PagePath + "/RecordCodeViolations.aspx", 886, 886, "Record Code Violations");
                    // The page marker is stored only when the window opened, so InitialLoad runs
                    // the automatic search only in that case.
                    if (res.IsSuccess)
                        SaveStateValue(m_SVCURRENTPAGE, "RECORDCODEVIOLATIONS");
                }
                else
                {
                    // A non-zero key loads that existing violation and opens the edit page; if
                    // loading fails, the error is shown and no window opens.
                    vlCode.CaseInspectionCodeViolationKey = nCaseInspectionCodeViolationKey;
                    res = vlCode.LoadByKey();
                    if (res.IsSuccess)
                    {
                        res = OpenModalWindow(PagePath + "/ViolatedCodePopup.aspx", 800, 636, "Edit Code Violation");
                        if (res.IsSuccess)
                            SaveStateValue(m_SVCURRENTPAGE, "VIOLATEDCODEPOPUP");
                    }
                    else
                        OpenErrorBox(res);
                }
            }
            catch (System.Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        protected override Welririx.Core.Result InitialLoad()
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            try
            {
                // Searches automatically only after base.InitialLoad succeeds and the page marker
                // is "RECORDCODEVIOLATIONS" in any letter case. A missing marker (null) or the
                // edit-page marker skips the search.
                res = base.InitialLoad();
                // After Opening the modal Record Code Violations view, automatically search code violations.
                if (res.IsSuccess && GetStateValue(m_SVCURRENTPAGE) != null && ((string)GetStateValue(m_SVCURRENTPAGE)).ToUpper().Equals("RECORDCODEVIOLATIONS"))
                    res += OnClickSearch();
            }
            catch (System.Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        #endregion Life Cycle

        #region Event Handlers

        /// <summary>
        /// Passes "Save&amp;Close" as the route, which SaveViolatedCode reads as obj[0] to close
        /// the popup after an insert. If the gdSearch grid is not found, nothing happens and
        /// Success is returned.
        /// </summary>
        public Welririx.Core.Result OnClickRecordCodeViolationSaveAndClose()
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            Welririx.UI.Web.Controls.GridState cvGrid = GetControlValue("gdSearch") as Welririx.UI.Web.Controls.GridState;
            if (cvGrid != null)
            {
                // Requires at least one selected search row; otherwise a validation message is
                // attached to the decorated gdSearch control and nothing is saved.
                if (cvGrid.SelectedRows.Count > 0)
                    res += SaveViolatedCode("Save&Close");
                else
                    res += DisplayMessage("GridEntryMustBeSelected", GetDecoratedName("gdSearch"));
            }
            return res;
        }

        #endregion Event Handlers

        #region Client Event Methods

        /// <summary>
        /// obj is only read when inserting, and only obj[0] as the route. For an update, the popup
        /// closes after a successful commit regardless of obj.
        /// </summary>
        public Welririx.Core.Result SaveViolatedCode(params object[] obj)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            try
            {
                //gets data from SV instead of from the parameters because please do not include parameters in save button click events
                //it passes the processing off to the view server because that's how button click properties are intended to be used.

                bool bInsert = false;
                // The key comes from state saved by InitView; 0 selects the insert path. If the
                // state value is missing, the unboxing cast throws and the catch shows the error.
                int nCaseInspectionCodeViolationKey = (int)GetStateValue("CaseInspectionCodeViolationKey");

                // Failed page validation returns Success without saving, so the page stays open
                // showing the validation messages.
                if (!ValidatePageControls())
                    return res;

                IViolatedCode vlCode = (IViolatedCode)CompList.GetByID(m_VIOLATEDCODE);
                // A missing component means the CompList built for this session is gone, so the
                // user is told the session expired and the view closes.
                if (vlCode == null)
                    return HandleSessionExpiration();

                if (nCaseInspectionCodeViolationKey == 0)
                    bInsert = true;

                ICodeViolationCollection tempCodeViolations = null;

                string strTransName = "SaveViolatedCode";
                // Every later step runs under this one named transaction, and the same name must
                // be passed to CommitTransaction or RollBackTransaction.
                res = vlCode.BeginTransaction(strTransName);

                if (res.IsSuccess)
                {
                    // Defaults to the empty string so the Equals check below is safe when no route
                    // was passed.
                    string strRouteTo = NullDefault.StringDefault;
                    if (bInsert)
                    {
                        if (obj != null && obj.Length > 0)
                            strRouteTo = Converter.CastToString(obj[0]);

                        // Insert path: each selected search row becomes a separate violated-code
                        // record. tempCodeViolations receives the rows' grid values for the
                        // saved-violations grid.
                        res += RecordViolationCode(vlCode, out tempCodeViolations);
                    }
                    else
                    {
                        res += vlCode.Update();
                    }
                    if (res.IsSuccess)
                    {
                        // The case's next state is processed only after the commit succeeds. The
                        // popup closes only for Save&Close or an update, so a plain insert keeps
                        // it open for recording more violations.
                        res += vlCode.CommitTransaction(strTransName);
                        if (res.IsSuccess)
                            res += vlCode.Case.ProcessNextState();
                        if (res.IsSuccess)
                            if (strRouteTo.Equals("Save&Close") || !bInsert)
                                CloseModalView();
                    }
                    else
                        res += vlCode.RollBackTransaction(strTransName);

                    // The saved-violations table is extended only after the whole save succeeded,
                    // so a rolled-back insert never shows up in gdCodeViolation.
                    if (res.IsSuccess)
                    {
                        if (bInsert)
                        {
                            if (tempCodeViolations != null)
                                res += SynchronizeCodeViolationDataTable(tempCodeViolations, vlCode.Location);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        /// <summary>
        /// Builds one new ViolatedCode per selected gdSearch row from the values bound on the form.
        /// It inserts each record with Add and collects a CodeViolation per row holding that row's
        /// cell values. Once any step fails, res stops later rows and cells from being processed.
        /// </summary>
        private Welririx.Core.Result RecordViolationCode(Welririx.CDR.CodeEnforcement.IViolatedCode objBindedViolatedCode, out Welririx.CDR.CodeEnforcement.ICodeViolationCollection objTempCodeViolations)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            // Created through ServerApplication rather than CompList, so this collection only
            // lives for the current save and is handed back to the caller.
            objTempCodeViolations = (ICodeViolationCollection)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationCollection", CurrentUser);

            Welririx.UI.Web.Controls.GridState cvGrid = GetControlValue("gdSearch") as Welririx.UI.Web.Controls.GridState;
            if (cvGrid != null)
            {
                if (cvGrid.SelectedRows.Count > 0)
                {
                    Welririx.UI.Web.Controls.GridState.GridRowCollection cvCollection = cvGrid.SelectedRows;

                    if (objTempCodeViolations != null)
                    {
                        System.Collections.ArrayList arrSelectedCodes = new System.Collections.ArrayList();
                        foreach (Welririx.UI.Web.Controls.GridState.GridRow selectedRow in cvCollection)
                        {
                            if (res.IsSuccess)
                            {
                                Welririx.CDR.CodeEnforcement.IViolatedCode interimViol = (Welririx.CDR.CodeEnforcement.IViolatedCode)NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", CurrentUser);
                                Welririx.CDR.CodeEnforcement.ICodeViolation tempCodeViol = (Welririx.CDR.CodeEnforcement.ICodeViolation)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.CodeViolation", CurrentUser);

                                if (interimViol != null && tempCodeViol != null)
                                {
                                    // CopyFrom takes the values the user entered on the form.
                                    // Inspection, ReviewKey and ViolationStatus are then assigned
                                    // directly onto the copy, so each inserted record gets the
                                    // same associations as the bound object.
                                    res += interimViol.CopyFrom(objBindedViolatedCode);
                                    interimViol.Inspection = objBindedViolatedCode.Inspection;
                                    interimViol.ReviewKey = objBindedViolatedCode.ReviewKey;
                                    interimViol.ViolationStatus = objBindedViolatedCode.ViolationStatus;
                                    // Cells are matched by their column Bind name. The "Code"
                                    // column sets the violation code and inserts the record. Every
                                    // cell, including Code, is also copied by name onto
                                    // tempCodeViol, so grid column binds must match CodeViolation
                                    // property names.
                                    foreach (Welririx.UI.Web.Controls.GridState.GridCell gridCell in selectedRow.Cells)
                                    {
                                        if (res.IsSuccess)
                                        {
                                            string strCellBinder = gridCell.Column.Bind;
                                            if (strCellBinder.Equals("Code"))
                                            {
                                                interimViol.ViolationCode.Code = Converter.CastToString(gridCell.Value);
                                                res += interimViol.Add();
                                                if (res.IsSuccess)
                                                    arrSelectedCodes.Add(gridCell.Value);
                                            }
                                            res += tempCodeViol.SetProperty(strCellBinder, gridCell.Value);
                                        }
                                    }
                                    res += objTempCodeViolations.Add(tempCodeViol);
                                }
                            }
                        }
                        if (res.IsSuccess)
                            res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSelectMultipleGridRows(cvGrid.ID, arrSelectedCodes, false));

                        // Comments are cleared on the bound object after the records are built, so
                        // the next batch recorded in the same popup starts with an empty comment.
                        objBindedViolatedCode.Comments = NullDefault.StringDefault;
                    }
                }
                else
                    res += DisplayMessage("GridEntryMustBeSelected", GetDecoratedName("gdSearch"));
            }
            return res;
        }

        /// <summary>
        /// Appends the just-saved violations to the table of violations saved so far and binds it
        /// to gdCodeViolation. The table is created with its eight columns and saved to state on
        /// the first save. Later saves read it back from state and add to it.
        /// </summary>
        private Welririx.Core.Result SynchronizeCodeViolationDataTable(Welririx.CDR.CodeEnforcement.ICodeViolationCollection objTempCodeViolations, string sLocation)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            if (objTempCodeViolations != null)
            {
                System.Data.DataTable dtCodeViolationAdded = null;
                if (GetStateValue(m_SVLATESTSAVEDCODEVIOLATIONS) != null)
                    dtCodeViolationAdded = (System.Data.DataTable)GetStateValue(m_SVLATESTSAVEDCODEVIOLATIONS);
                else
                {
                    dtCodeViolationAdded = new System.Data.DataTable();
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedCodeViol", typeof(string)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedCVGrp", typeof(string)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedDescription", typeof(string)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedCodeViolText", typeof(string)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedLocation", typeof(string)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedEffDate", typeof(System.DateTime)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedExpDate", typeof(System.DateTime)));
                    dtCodeViolationAdded.Columns.Add(new System.Data.DataColumn("gcSavedRecordCounter", typeof(int)));
                    SaveStateValue(m_SVLATESTSAVEDCODEVIOLATIONS, dtCodeViolationAdded);
                }
                try
                {
                    // The record counter continues from the rows already present. For example,
                    // with 3 earlier rows and 2 new violations, the new rows get counters 3 and 4,
                    // so counters stay unique and in insert order.
                    int nUpdateRecord = dtCodeViolationAdded.Rows.Count;
                    foreach (Welririx.CDR.CodeEnforcement.ICodeViolation codeViolation in objTempCodeViolations)
                    {
                        // Values must follow the column order defined above: code, group code,
                        // description, code text, location, effective date, expiry date, counter.
                        // sLocation is the bound violated code's location, shared by every row of
                        // one save.
                        dtCodeViolationAdded.Rows.Add(new object[] { codeViolation.Code,
                                                                    codeViolation.CodeViolationGroup.Code,
                                                                    codeViolation.Description,
                                                                    codeViolation.CodeText,
                                                                    sLocation,
                                                                    codeViolation.EffectiveDate,
                                                                    codeViolation.ExpireDate,
                                                                    nUpdateRecord});
                        nUpdateRecord++;
                    }
                    res += BindGridToDataTable("gdCodeViolation", ref dtCodeViolationAdded);
                }
                catch (System.Exception exc)
                {
                    // A failure while adding rows or binding is turned into an Error result with
                    // the FAILEDOperation code instead of an exception.
                    res += new Welririx.Core.Result(this, AppletResultCodes.FAILEDOperation, Welririx.Core.ResultSeverity.Error, exc.Message + " in LoadPaymentBatches().");
                }
            }
            return res;
        }

        /// <summary>
        /// Looks for the grid first as a server-side Grid control and then as GridState held in
        /// control values, and adds the table to whichever is found. If neither exists, an Error
        /// result with NOTFOUNDControl is returned.
        /// </summary>
        private Welririx.Core.Result BindGridToDataTable(string strGridID, ref System.Data.DataTable dtDataSource)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;

            Welririx.UI.Web.Controls.Grid testGrid = FindControl(strGridID) as Welririx.UI.Web.Controls.Grid;
            if (testGrid != null)
                res += testGrid.AddData(dtDataSource);
            else
            {
                Welririx.UI.Web.Controls.GridState gsTestGrid = GetControlValueContaining(strGridID) as Welririx.UI.Web.Controls.GridState;
                if (gsTestGrid != null)
                    res += gsTestGrid.AddData(dtDataSource);
                else
                    res += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, Welririx.Core.ResultSeverity.Error, "Found null Control " + strGridID + " in BindGridToDataTable().");
            }
            return res;
        }

        /// <summary>
        /// Loads the local string for p_strMsgID and shows it. With an empty control ID it is a
        /// message box; otherwise it is a validation message on that control. A missing resource or
        /// a failed display adds an Error result with its own code.
        /// </summary>
        private Welririx.Core.Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            string strDisplay = Welririx.Core.Business.NullDefault.StringDefault;
            res += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref strDisplay, this, p_strMsgID, new string[0]);
            if (res.IsSuccess)
            {
                if (p_strControlID.Equals(NullDefault.StringDefault))
                    res += OpenMessageBox(strDisplay, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Information);
                else
                    res += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetValidationMsg(p_strControlID, strDisplay));

                if (!res.IsSuccess)
                    res += new Welririx.Core.Result(this, AppletResultCodes.FAILEDOperation, Welririx.Core.ResultSeverity.Error, "DisplayMessage() failed.");
            }
            else
                res += new Welririx.Core.Result(this, AppletResultCodes.UNABLEToReadResource, Welririx.Core.ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            return res;
        }

        /// <summary>
        /// Clears the component list and drops this instance's session popup-source entry before
        /// closing the modal view, so no bound objects or session data stay behind after the popup
        /// closes.
        /// </summary>
        public Welririx.Core.Result OnCloseCondition()
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            CompList.Clear();
            if (VContext.Session[SessionPopupSource] != null)
            {
                VContext.Session.Remove(SessionPopupSource);
            }

            res = CloseModalView(true, true);
            return res;
        }

        /// <summary>
        /// Loads m_CODEVIOLATIONS with the code violations that match the search boxes. When the
        /// effective-only checkbox is on or absent, it also limits them to dates in force today. It
        /// always limits them to the violation groups allowed for the case's type, then refreshes
        /// gdSearch.
        /// </summary>
        public Welririx.Core.Result OnClickSearch()
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            Welririx.Core.Result PriRes = Welririx.Core.Result.Success;
            string sServiceName = "CDR.CodeEnforcement";
            string sCodeViolationTable = "CodeViolation";

            Welririx.CDR.CodeEnforcement.ICodeViolationCollection codeViolations = (Welririx.CDR.CodeEnforcement.ICodeViolationCollection)CompList.GetByID(m_CODEVIOLATIONS);
            if (codeViolations != null)
            {
                Welririx.Core.Data.DBOperativeCollection SCRestriction = new Welririx.Core.Data.DBOperativeCollection();

                if (SCRestriction != null)
                {
                    // The main restriction always begins with a non-null Code; every condition
                    // added below joins it.
                    SCRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".Code", Welririx.Core.Data.ComparisonOperator.IsNotNull, "null"));

                    string strCodeVioltCode = Converter.CastToString(GetControlValue("ebCodeViol"));
                    string strCodeVioltDesc = Converter.CastToString(GetControlValue("ebDescription"));
                    string strCodeVioltGrp = Converter.CastToString(GetControlValue("ebCVGroup"));

                    // Each text box adds a condition only when not empty. Input containing % or ?
                    // becomes a Like match with ? changed to _, and anything else is an exact
                    // Equal. For example, "12?4%" becomes Like "12_4%", while "1204" becomes Equal
                    // "1204".
                    if (!strCodeVioltCode.Equals(NullDefault.StringDefault) && strCodeVioltCode.CompareTo("") != 0)
                    {
                        Welririx.Core.Data.ComparisonOperator comp = Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual;

                        if (strCodeVioltCode.IndexOf("%") > -1 || strCodeVioltCode.IndexOf("?") > -1)
                        {
                            strCodeVioltCode = strCodeVioltCode.Replace("?", "_");
                            comp = Welririx.Core.Data.ComparisonOperator.Like;
                        }
                        else
                            comp = Welririx.Core.Data.ComparisonOperator.Equal;

                        SCRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".Code", comp, strCodeVioltCode));
                    }

                    if (!strCodeVioltDesc.Equals(NullDefault.StringDefault) && strCodeVioltDesc.CompareTo("") != 0)
                    {
                        Welririx.Core.Data.ComparisonOperator comp = Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual;

                        if (strCodeVioltDesc.IndexOf("%") > -1 || strCodeVioltDesc.IndexOf("?") > -1)
                        {
                            strCodeVioltDesc = strCodeVioltDesc.Replace("?", "_");
                            comp = Welririx.Core.Data.ComparisonOperator.Like;
                        }
                        else
                            comp = Welririx.Core.Data.ComparisonOperator.Equal;

                        SCRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".Description", comp, strCodeVioltDesc));
                    }

                    if (!strCodeVioltGrp.Equals(NullDefault.StringDefault) && strCodeVioltGrp.CompareTo("") != 0)
                    {
                        Welririx.Core.Data.ComparisonOperator comp = Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual;

                        if (strCodeVioltGrp.IndexOf("%") > -1 || strCodeVioltGrp.IndexOf("?") > -1)
                        {
                            strCodeVioltGrp = strCodeVioltGrp.Replace("?", "_");
                            comp = Welririx.Core.Data.ComparisonOperator.Like;
                        }
                        else
                            comp = Welririx.Core.Data.ComparisonOperator.Equal;

                        SCRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.Code", comp, strCodeVioltGrp));
                    }

                    string strKeyOfCheckbox = GetDecoratedName("ckEffectiveOnly");
                    // A null decorated name, meaning no such checkbox, counts as checked, so date
                    // filtering is on unless the checkbox exists and is cleared.
                    if (strKeyOfCheckbox == null || (bool)GetControlValue(strKeyOfCheckbox))
                    {
                        // Each of the four nests accepts a row when the date is null or lies on
                        // the right side of today. An empty effective or expiry date therefore
                        // counts as open-ended, for both the violation and its group.
                        Welririx.Core.Data.DBOperativeCollection effectiveDate = new Welririx.Core.Data.DBOperativeCollection();
                        effectiveDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".EffectiveDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                        effectiveDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".EffectiveDate", Welririx.Core.Data.ComparisonOperator.LessThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                        SCRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(effectiveDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));

                        Welririx.Core.Data.DBOperativeCollection expireDate = new Welririx.Core.Data.DBOperativeCollection();
                        expireDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".ExpireDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                        expireDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".ExpireDate", Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                        SCRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(expireDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));

                        Welririx.Core.Data.DBOperativeCollection cVGrpEffDate = new Welririx.Core.Data.DBOperativeCollection();
                        cVGrpEffDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.EffectiveDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                        cVGrpEffDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.EffectiveDate", Welririx.Core.Data.ComparisonOperator.LessThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                        SCRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(cVGrpEffDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));

                        Welririx.Core.Data.DBOperativeCollection cVGrpExpDate = new Welririx.Core.Data.DBOperativeCollection();
                        cVGrpExpDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.ExpireDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                        cVGrpExpDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.ExpireDate", Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                        SCRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(cVGrpExpDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));
                    }

                    //This code is to only select codeviolation groups which are valid for the case type.
                    IViolatedCode vlCode = (IViolatedCode)CompList.GetByID(m_VIOLATEDCODE);
                    if (vlCode != null)
                    {
                        string strCase = "Case";
                        // The case key was set in InitView; its case type decides which violation
                        // groups are allowed.
                        int nCaseType = vlCode.Case.CaseType.CaseTypeKey;

                        Welririx.Core.Data.DBOperativeCollection sbCaseTypeRestriction = new Welririx.Core.Data.DBOperativeCollection();
                        Welririx.Core.Data.DBOperativeCollection dRetCollection = new Welririx.Core.Data.DBOperativeCollection();

                        // First query: from CaseTypeCodeViolationGroup, return only the group code
                        // for rows linked to this case type, optionally limited below to links in
                        // force today.
                        sbCaseTypeRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup." + strCase + "Type." + strCase + "TypeKey", Welririx.Core.Data.ComparisonOperator.Equal, nCaseType));

                        //To return all valid codeviolation groups of this case type.
                        dRetCollection.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.CodeViolationGroup.Code"));

                        if (strKeyOfCheckbox == null || (bool)GetControlValue(strKeyOfCheckbox))
                        {
                            Welririx.Core.Data.DBOperativeCollection caseTypeEffDate = new Welririx.Core.Data.DBOperativeCollection();
                            caseTypeEffDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.EffectiveDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                            caseTypeEffDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.EffectiveDate", Welririx.Core.Data.ComparisonOperator.LessThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                            sbCaseTypeRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(caseTypeEffDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));

                            Welririx.Core.Data.DBOperativeCollection caseTypeExpDate = new Welririx.Core.Data.DBOperativeCollection();
                            caseTypeExpDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.ExpireDate", Welririx.Core.Data.ComparisonOperator.IsNull, "null"));
                            caseTypeExpDate.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.ExpireDate", Welririx.Core.Data.ComparisonOperator.GreaterThanOrEqual, Welririx.Core.ServerApplication.GetDateToday()));
                            sbCaseTypeRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(caseTypeExpDate, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));
                        }

                        Welririx.Core.Data.DataSource ds = new Welririx.Core.Data.DataSource();

                        if (ds != null)
                        {
                            Welririx.Core.Data.SchemaLoader schLoader = Welririx.Core.ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());
                            Welririx.Core.Data.CDBSchema schema = null;
                            // Schema failures only show a message and do not stop the search;
                            // ds.Init then decides whether the group query runs.
                            PriRes = schLoader.GenerateSchemaByCommonID(sServiceName, strCase + "TypeCodeViolationGroup." + strCase + "Type", ref schema);

                            if (!PriRes.IsSuccess)
                                OpenMessageBox("Unable to Generate Schema.");

                            PriRes = schLoader.AddToSchemaByCommonID(sServiceName, strCase + "TypeCodeViolationGroup.CodeViolationGroup", ref schema);
                            if (!PriRes.IsSuccess)
                                OpenMessageBox("Unable to Generate Schema.");

                            PriRes = ds.Init(schema, CurrentUser.GetProvider());

                            if (PriRes.IsSuccess)
                            {
                                Welririx.Core.Data.Paging.DataSetPager dsCVGroup = null;
                                PriRes = ds.Select_AsSingleTable(dRetCollection, sbCaseTypeRestriction, null, ref dsCVGroup);
                                // The same collection is cleared and reused to hold one Equal
                                // condition per allowed group code, joined by Or. Without the
                                // Clear, the case-type conditions of the first query would be
                                // mixed into that list.
                                sbCaseTypeRestriction.Clear();

                                if (PriRes.IsSuccess && !PriRes.IsNoDataFound)
                                {
                                    //These CodeViolationGroup code will to used to get all valid code violations.
                                    foreach (System.Data.DataRow drCode in dsCVGroup.Tables[0].Rows)
                                    {
                                        string strCVGCode = (string)drCode[0];
                                        sbCaseTypeRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.Code", Welririx.Core.Data.ComparisonOperator.Equal, strCVGCode));
                                    }
                                    SCRestriction.Add(new Welririx.Core.Data.IDOpNestCollection(sbCaseTypeRestriction, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));
                                }
                                else
                                    SCRestriction.Add(new Welririx.Core.Data.IDOperativeByCommonID(sServiceName, sCodeViolationTable + ".CodeViolationGroup.Code", Welririx.Core.Data.ComparisonOperator.Equal, ""));
                            }
                            else
                                OpenMessageBox("Unable to intialize the data source.");
                        }
                    }

                    // The load runs whether or not the group lookup succeeded, and gdSearch is
                    // refreshed only after a successful load.
                    res = codeViolations.Load(SCRestriction);
                    if (res.IsSuccess)
                        res += SetCodeViolationTypeGridStateProperty("gdSearch");
                }
            }
            return res;
        }

        /// <summary>
        /// Refreshes the GridState of one of the two known grids, gdSearch or gdCodeViolation. Any
        /// other ID, or a grid not found in control values, leaves res as Success.
        /// </summary>
        private Welririx.Core.Result SetCodeViolationTypeGridStateProperty(string strGridID)
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            switch (strGridID)
            {
                case "gdSearch":
                    Welririx.UI.Web.Controls.GridState gsSearch = GetControlValue(strGridID) as Welririx.UI.Web.Controls.GridState;
                    if (gsSearch != null)
                        res += gsSearch.Refresh(true);
                    break;

                case "gdCodeViolation":
                    Welririx.UI.Web.Controls.GridState gsCodeViolation = GetControlValue(strGridID) as Welririx.UI.Web.Controls.GridState;
                    if (gsCodeViolation != null)
                        res += gsCodeViolation.Refresh(true);
                    break;
            }
            return res;
        }

        /// <summary>
        /// Shows the expiry message and closes the view only if the message box could be opened;
        /// otherwise the failed result is returned and the view stays open.
        /// </summary>
        protected Welririx.Core.Result HandleSessionExpiration()
        {
            Welririx.Core.Result res = Welririx.Core.Result.Success;
            res = OpenMessageBox("Your session has expired. Restart this process.");
            if (res.IsSuccess)
                res = CloseView();

            return res;
        }

        #endregion Client Event Methods
    }
}
