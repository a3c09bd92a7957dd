/*
 * Shows and maintains the code violations attached to a case, an inspection or a review in one
 * grid. InitViewEx works out from the parent applet's ID which of the three record types it
 * serves. It stores that type and the key in state as "AssociatedType" and "AssociatedKey", and it
 * loads the case component. Every later method reads those two values back, so InitViewEx must run
 * first. InitialLoad and LoadPrimaryComponent reload the violation collection and then apply
 * access rights to the grid. Add and edit open a popup child applet with
 * ReloadViolatedCodeCollection as its callback. Delete and status updates act on the grid's
 * deleted or selected rows and then reload the grid.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Grid applet rendered through the ViolatedCodeGrid.ascx control. Its components live in
	/// CompList, and its per-view data lives in applet state.
	/// </summary>
	public class ViolatedCodeGridApplet : Welririx.UI.Web.ContainedVisualApplet
	{
		#region Private Constants

		/// <summary>
		/// CompList ID under which the violated code collection component is registered and looked
		/// up.
		/// </summary>
		private const string   m_VIOLATEDCODE = "ViolatedCodes";
		/// <summary>
		/// Server ID of the grid. Client IDs carry a prefix, so several lookups match on this value
		/// as a suffix.
		/// </summary>
		private const string m_GRID_ID = "grdViolatedCode";
		/// <summary>
		/// CompList ID used to look up the case component. It is the same string as ASSOCTYPE_CASE,
		/// which SetDefaultValues uses to register that component.
		/// </summary>
		private const string m_CASE = "CASE";

		/// <summary>
		/// Action flag for GetGridCellData: 1 reads the grid's added rows, and any other value
		/// reads its updated rows.
		/// </summary>
		private const int m_nActionAdd = 1;
		private const int m_nActionUpd = 2;

		/// <summary>
		/// State key under which m_GridNamesList is saved and restored between requests.
		/// </summary>
		private const string m_GridNames = "GridNames";
		private const string m_CASEMONIKER = "Welririx.CDR.CodeEnforcement.Case";
		private const string m_REVIEWMONIKER = "Welririx.CDR.CodeEnforcement.Review";
		private const string m_INSPECTIONMONIKER = "Welririx.CDR.CodeEnforcement.Inspection";
		/// <summary>
		/// Associated type values stored under "AssociatedType". They select the case, inspection
		/// or review path in LoadCaseComponent and ReloadViolatedCodeCollection.
		/// </summary>
		private const string ASSOCTYPE_CASE = "CASE";
		private const string ASSOCTYPE_INSP = "INSPECTION";
		private const string ASSOCTYPE_REVIEW = "REVIEW";


		#endregion Private Constants

		#region Private Fields

		/// <summary>
		/// Client IDs of grids seen in InitialLoad. GetGridID and SetViolatedCodeGridStateProperty
		/// find grid state in them by suffix, and the list is kept in state across postbacks.
		/// </summary>
		private System.Collections.ArrayList m_GridNamesList;
		#endregion Private Fields

		#region Protected Properties

		protected override string PageUrl 
		{
			get 
			{
				return PagePath + "/ViolatedCodeGrid.ascx";
			}
		}

		#endregion Protected Properties

		#region Protected Methods
		/// <summary>
		/// Creates the grid name list even when the base call fails. It registers the two
		/// components only on success, so a failed base leaves CompList without them.
		/// </summary>
		protected override Welririx.Core.Result SetDefaultValues()
		{
			Welririx.Core.Result result = base.SetDefaultValues();
			this.m_GridNamesList   = new System.Collections.ArrayList();
			if (result.IsSuccess)
			{
				// Setup components
				this.CompList.Add(this.NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCodeCollection", CurrentUser), m_VIOLATEDCODE);
				this.CompList.Add(this.NewComponent(m_CASEMONIKER, CurrentUser), ASSOCTYPE_CASE);
			}
			return result;
		}

		/// <summary>
		/// Removes this applet's three state values so a new view does not inherit the previous
		/// record's type, key or grid names.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// Clear state session parameters
			base.CleanUpStateSettings();
			this.ClearStateValue(m_GridNames);
			this.ClearStateValue("AssociatedType");
			this.ClearStateValue("AssociatedKey");
		}

		protected override Welririx.Core.Result RetrieveStateSettings()
		{
			Welririx.Core.Result result = base.RetrieveStateSettings();
			this.m_GridNamesList = (System.Collections.ArrayList)GetStateValue(m_GridNames);

			return result;
		}

		/// <summary>
		/// Saves the grid name list on every save, final or not, so entries added in InitialLoad
		/// survive to the next request.
		/// </summary>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			this.SaveStateValue(m_GridNames, this.m_GridNamesList);
		}

        /// <summary>
        /// The type comes from substrings of the upper-cased parent applet ID. For example, a
        /// parent ID "CaseReviewViewerX" contains "CASEREVIEWVIEWER" and yields REVIEW. An ID
        /// matching no pattern leaves the type empty, and LoadCaseComponent then reports it as
        /// invalid.
        /// </summary>
        public override Welririx.Core.Result InitViewEx(object key, Welririx.UI.Web.Controls.UserControlContainer ucc)
        {
            Welririx.Core.Result result = Result.Success;
            // Determine whether it is to show code violations from case, inspection or review
            string strAssociatedType = "";
            string strParentAppletID = ParentDelegate.AppletID;
            if (strParentAppletID.ToUpper().IndexOf("CASEINSPECTIONRECORDRESULT") != -1
                || strParentAppletID.ToUpper().IndexOf("CASEINSPECTIONVIEWER") != -1)
            {
                strAssociatedType = ASSOCTYPE_INSP;
            }
            else if (strParentAppletID.ToUpper().IndexOf("CASEREVIEWRECORDRESULT") != -1
                || strParentAppletID.ToUpper().IndexOf("CASEREVIEWVIEWER") != -1)
            {
                strAssociatedType = ASSOCTYPE_REVIEW;
            }
            else if (strParentAppletID.ToUpper().IndexOf("CASEVIEWER") != -1)
            {
                strAssociatedType = ASSOCTYPE_CASE;
            }
            // Stored before loading so that later requests, which only read state, see the same
            // type.
            SaveStateValue("AssociatedType", strAssociatedType);

            // A failure to load the case is returned together with the result of base.InitViewEx.
            result = LoadCaseComponent((int)key, strAssociatedType);
            // The key is stored even when the case load failed, so the reload in InitialLoad still
            // has a value to read.
            this.SaveStateValue("AssociatedKey", (int)key);
            // The base result is added to the case-load result, so a failure from either one shows
            // in the returned result.
            result += base.InitViewEx(key, ucc);
            return result;
        }
		#endregion Protected Methods

		#region Private Methods

        /// <summary>
        /// Finds the case key for the associated record and loads the case component with it. For
        /// example, with type INSPECTION and key 42, an inspection with CaseInspectionKey 42 is
        /// loaded, its Case.CaseKey is copied onto the case component, and the case is then loaded.
        /// If the case component is not in CompList, nothing is loaded and Success is returned.
        /// </summary>
        private Welririx.Core.Result LoadCaseComponent(int key, string AssociatedType)
        {
            Welririx.Core.Result result = Result.Success;
            Welririx.CDR.CodeEnforcement.ICase cmpCase = (Welririx.CDR.CodeEnforcement.ICase)this.CompList.GetByID(m_CASE);
            if (cmpCase != null)
            {
                // Clearing first keeps values from a previously loaded case from mixing with the
                // new one.
                cmpCase.Clear();
                if (AssociatedType.Equals(ASSOCTYPE_INSP))
                {
                    // A fresh inspection component is created on every call and used only to read
                    // its case key.
                    Welririx.CDR.CodeEnforcement.IInspection cmpInspection = (Welririx.CDR.CodeEnforcement.IInspection)NewComponent(m_INSPECTIONMONIKER);
                    if (cmpInspection != null)
                    {
                        cmpInspection.CaseInspectionKey = key;
                        result = cmpInspection.LoadByKey();
                        // On no data the case key stays cleared, but the result is still a
                        // success, so the case LoadByKey below still runs.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            cmpCase.CaseKey = cmpInspection.Case.CaseKey;
                        }
                    }
                }
                else if (AssociatedType.Equals(ASSOCTYPE_REVIEW))
                {
                    Welririx.CDR.CodeEnforcement.IReview cmpReview = (Welririx.CDR.CodeEnforcement.IReview)this.NewComponent(m_REVIEWMONIKER);
                    if (cmpReview != null)
                    {
                        cmpReview.ReviewKey = key;
                        result = cmpReview.LoadByKey();
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            cmpCase.CaseKey = cmpReview.Case.CaseKey;
                        }
                    }
                }
                else if (AssociatedType.Equals(ASSOCTYPE_CASE))
                {
                    // For a case, the passed key is already the case key.
                    cmpCase.CaseKey = key;
                }
                else
                {
                    // An empty or unknown type lands here. The error result makes the check below
                    // skip the case load.
                    string   sErrMsg = String.Format("An invalid Associated Type {0} was passed into the LoadCaseComponent() method.", AssociatedType);
                    result = result + new Result(ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, sErrMsg);
                }

                // Load case component
                if (result.IsSuccess)
                {
                    result = result + cmpCase.LoadByKey();
                }
            }
            return result;
        }

		/// <summary>
		/// Hides the column that does not apply to the record type, reloads the collection when a
		/// key is stored, and applies access rights. It also records the grid's client ID for later
		/// lookups.
		/// </summary>
		protected override Welririx.Core.Result InitialLoad()
		{
			Welririx.Core.Result result = base.InitialLoad();
            string strParentID = ParentDelegate.AppletID;
            ICase componentCase = (ICase)this.CompList.GetByID(m_CASE);
            Welririx.UI.Web.Controls.Grid grdViolateCode = (Welririx.UI.Web.Controls.Grid)this.FindControl(m_GRID_ID);
			if (grdViolateCode != null)
			{
                string sAssociatedType = GetStateValue("AssociatedType").ToString();
                // A review hides the inspection key column, and an inspection hides the review key
                // column. The loop stops at the first match, and a case keeps both columns.
                if (sAssociatedType != null && sAssociatedType != ASSOCTYPE_CASE)
                {
                    foreach (Welririx.UI.Web.Controls.GridColumn gcol in grdViolateCode.Columns)
                    {
                        // Hide unnecessary columns
                        if (sAssociatedType == ASSOCTYPE_REVIEW && gcol.ID == "gcInspKey" || sAssociatedType == ASSOCTYPE_INSP && gcol.ID == "gcReviewKey")
                        {
                            gcol.HideAlways = true;
                            break;
                        }
                    }
                }

				// check ParentDelegate
				if (ParentDelegate!=null)
				{
					// Key stored by InitViewEx.
					int	nKey = (int)GetStateValue("AssociatedKey");

					// If primary key exists, the page functions as an info viewer.
					if (nKey > 0)
					{
						// With a key of 0 or less, the collection is not loaded and the grid stays
						// empty.
						result	+= ReloadViolatedCodeCollection();
					}
					
					// Perform Access Rights checks
					if (result.IsSuccess)
					{
						// Passing true makes SetAccessControl handle the separator through the
						// server control found with FindControl.
						result	+= this.SetAccessControl(true);
					}
				}
				
				// Each call appends the client ID, so repeated initial loads can add the same name
				// more than once. Suffix lookups take the first match.
				if (m_GridNamesList != null && grdViolateCode.ClientID.Length > 0)
				{
					m_GridNamesList.Add(grdViolateCode.ClientID);
				}
			}
			return result;
		}


		/// <summary>
		/// Refreshes the view for the current PrimaryKey. It reloads the case, stores PrimaryKey as
		/// the associated key, reloads the collection and re-applies access rights.
		/// </summary>
		protected override Welririx.Core.Result LoadPrimaryComponent()
		{
            Welririx.Core.Result result = Welririx.Core.Result.Success;
            IViolatedCodeCollection cmpViolateCodeCollection = (IViolatedCodeCollection)CompList.GetByID(m_VIOLATEDCODE);
            string strAssociatedType = GetStateValue("AssociatedType").ToString();

            // Refresh Case record
            result += LoadCaseComponent((int)PrimaryKey, strAssociatedType);

            if (result.IsSuccess && cmpViolateCodeCollection != null)
            {
                // Save the associated record key to the state
                this.SaveStateValue("AssociatedKey", PrimaryKey);

                // Refresh the violated code collection
                result += ReloadViolatedCodeCollection();
            }

			// Perform Access Rights checks
            if (result.IsSuccess)
            {
                // Passing false makes the separator visibility be set through control attributes
                // rather than a found control.
                result += this.SetAccessControl(false);
            }

			return result;
		}



        /// <summary>
        /// Sets the grid's add, edit and delete flags and its visibility from two access paths per
        /// right. One is the parent's base path plus "View Code Violations/", and the other is a
        /// status path ending in the case's status code. For example, with AccessType
        /// "ReviewViewer", base "A/" and status "OPEN", CanAdd checks "A/View Code Violations/Add"
        /// together with "CDR/Code Enforcement/Status Codes/Review/View Review/View Code
        /// Violations/Add/Status/OPEN".
        /// </summary>
        private Welririx.Core.Result SetAccessControl(bool IsInitialLoad)
        {
            Welririx.Core.Result result = Result.Success;

            string strAssociatedType = GetStateValue("AssociatedType").ToString();
            Welririx.CDR.CodeEnforcement.ICase cmpCase = (Welririx.CDR.CodeEnforcement.ICase)CompList.GetByID(m_CASE);
            if (cmpCase != null)
            {
                // Get accecss rights from the grid state
                Welririx.UI.Web.Controls.GridState grdState = null;
                // Uses the grid's own state when the control exists. Otherwise it uses the posted
                // control value whose name contains the grid ID.
                Welririx.UI.Web.Controls.Grid grid = (Welririx.UI.Web.Controls.Grid)this.FindControl(GetDecoratedName(m_GRID_ID));
                if (grid == null)
                {
                    grdState = (Welririx.UI.Web.Controls.GridState)GetControlValueContaining(m_GRID_ID);
                }
                else
                {
                    grdState = grid.State;
                }
                if (grdState != null)
                {
                    string sBaseAccPath = (string)GetDelegateProperty(ParentDelegate, "BaseAccessPath");
                    // Without a base access path no rights are evaluated, and the grid flags keep
                    // whatever values they already had.
                    if (sBaseAccPath != null)
                    {
                        sBaseAccPath += "View Code Violations/";
                        string sAccessType = (string)GetDelegateProperty(ParentDelegate, "AccessType");
                        string sPathAccParentApplet = "";
                        string sPathAccStatus = "";

                        // An AccessType matching no case leaves both prefixes empty. The checks
                        // then run on bare paths such as "Add" and "Add/Status/OPEN".
                        switch (sAccessType)
                        {
                            case "InfoViewer":
                                sPathAccParentApplet = sBaseAccPath;
                                sPathAccStatus = "CDR/Code Enforcement/Status Codes/Case/View Case/View Code Violations/";
                                break;
                            case "RecordResult":
                                sPathAccParentApplet = sBaseAccPath;
                                sPathAccStatus = "CDR/Code Enforcement/Status Codes/Inspection/Record Inspection Results/View Code Violations/";
                                break;
                            case "InspectionViewer":
                                sPathAccParentApplet = sBaseAccPath;
                                sPathAccStatus = "CDR/Code Enforcement/Status Codes/Inspection/View Inspection/View Code Violations/";
                                break;
                            case "ReviewViewer":
                                sPathAccParentApplet = sBaseAccPath;
                                sPathAccStatus = "CDR/Code Enforcement/Status Codes/Review/View Review/View Code Violations/";
                                break;
                            case "ReviewRecordResult":
                                sPathAccParentApplet = sBaseAccPath;
                                sPathAccStatus = "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Code Violations/";
                                break;
                        }

                        grdState.CanAdd = CurrentUser.HaveAccRight(
                            sPathAccParentApplet + "Add",
                            sPathAccStatus + "Add/Status/" + cmpCase.CaseInfoStatus.Code);
                        grdState.CanEdit = CurrentUser.HaveAccRight(
                            sPathAccParentApplet + "Update",
                            sPathAccStatus + "Update/Status/" + cmpCase.CaseInfoStatus.Code);
                        grdState.CanDelete = CurrentUser.HaveAccRight(
                            sPathAccParentApplet + "Delete",
                            sPathAccStatus + "Delete/Status/" + cmpCase.CaseInfoStatus.Code);

                        // The first path here is the base path plus "View Code Violations/View
                        // Code Violations", because the prefix already ends with "View Code
                        // Violations/".
                        result = result + this.ShowControl(this.GetDecoratedName(m_GRID_ID),
                            CurrentUser.HaveAccRight(
                            sPathAccParentApplet + "View Code Violations",
                            sPathAccStatus + "View/Status/" + cmpCase.CaseInfoStatus.Code));
                    }

                    // On initial load the separator is a server control that can be hidden
                    // directly. On later loads only its posted control name is available, so it is
                    // toggled through an attribute.
                    if (IsInitialLoad)
                    {
                        // Hide Separator if button not visible
                        Welririx.UI.Web.Controls.TextTemplate ttUpdateStatus = (Welririx.UI.Web.Controls.TextTemplate)FindControl("ttUpdateStatus");
                        // For a case, the separator is hidden only when editing is not allowed.
                        // For a review or an inspection, it is hidden always.
                        if (strAssociatedType != null && strAssociatedType.Equals(ASSOCTYPE_CASE) && !grdState.CanEdit && ttUpdateStatus != null)
                        {
                            ttUpdateStatus.Visible = false;
                        }
                        else if (strAssociatedType.Equals(ASSOCTYPE_REVIEW) || strAssociatedType.Equals(ASSOCTYPE_INSP))
                        {
                            ttUpdateStatus.Visible = false;
                        }
                    }
                    else
                    {
                        // Hide/Show Separator based on button disable status
                        string sUpdateStatusControlName = GetControlName("lblUpdateStatus");
                        // For a case, the update-status label is shown exactly when the grid
                        // allows editing.
                        if (strAssociatedType != null && strAssociatedType.Equals(ASSOCTYPE_CASE) && !sUpdateStatusControlName.Equals(NullDefault.StringDefault))
                        {
                            if (!grdState.CanEdit)
                            {
                                SetControlAttribute(sUpdateStatusControlName, "Visible", false);
                            }
                            else
                            {
                                SetControlAttribute(sUpdateStatusControlName, "Visible", true);
                            }
                        }
                    }
                }
            }

            return result;
        }

		public override Welririx.Core.Result OnValidate()
		{
			return base.OnValidate();
		}


		/// <summary>
		/// Opens the violation popup with arguments [0, associated key, associated type].
		/// EditViolatedCode passes the selected row's key in the first slot instead of 0.
		/// ReloadViolatedCodeCollection is handed to the popup as its callback delegate.
		/// </summary>
		public Welririx.Core.Result AddViolatedCode()
		{
			Welririx.Core.Result result	= Result.Success;
			try
			{
				int nKey = 0;
                int nPrimaryKey = (int)GetStateValue("AssociatedKey");
                string sAssociatedType = GetStateValue("AssociatedType").ToString();

				System.Collections.ArrayList arrayListArgs = new System.Collections.ArrayList();
				arrayListArgs.Add(nKey);
				arrayListArgs.Add(nPrimaryKey);
				arrayListArgs.Add(sAssociatedType);

                result = CallChildApplet("Welririx.CDR.CodeEnforcement.ViolatedCodePopupApplet", new Welririx.UI.Web.Events.EventDelegate(ReloadViolatedCodeCollection), arrayListArgs);
			}
			catch	(System.Exception expn)
			{
				// The exception is shown in an error box, and the method still returns Success.
				OpenErrorBox(expn);
			}
			return result;
		}

		public Welririx.Core.Result EditViolatedCode(params object[] keys)
		{
			Welririx.Core.Result result	= Result.Success;
			try
			{
				// The first key must parse as an int. Otherwise a FormatException is caught below
				// and shown.
				int nKey = Int32.Parse(keys[0].ToString());
                int nPrimaryKey = (int)GetStateValue("AssociatedKey");
                string sAssociatedType = GetStateValue("AssociatedType").ToString();

				System.Collections.ArrayList arrayListArgs = new System.Collections.ArrayList();
				arrayListArgs.Add(nKey);
				arrayListArgs.Add(nPrimaryKey);
				arrayListArgs.Add(sAssociatedType);

                result = CallChildApplet("Welririx.CDR.CodeEnforcement.ViolatedCodePopupApplet", new Welririx.UI.Web.Events.EventDelegate(ReloadViolatedCodeCollection), arrayListArgs);
			}
			catch	(System.Exception expn)
			{
				OpenErrorBox(expn);
			}
			return result;
		}

		/// <summary>
		/// Deletes the first row the grid marks as deleted. It loads that violation, deletes it
		/// inside a named transaction and commits, then reloads the grid. If the delete fails, the
		/// rollback result is added and the method returns at once.
		/// </summary>
		public Welririx.Core.Result DeleteViolatedCode()
		{
			Welririx.Core.Result result	= Result.Success;
            
            try
			{
                string grdControlName = this.GetControlName(m_GRID_ID);
                Welririx.UI.Web.Controls.GridState grdState = this.GetControlValue(grdControlName) as Welririx.UI.Web.Controls.GridState;

                // Only the first deleted key is processed, even if the grid state lists several.
                int nKey  = Int32.Parse(grdState.DeletedKeys[0].ToString());
                IViolatedCode componentViolatedCode = (IViolatedCode)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", null, CurrentUser);
                // load the ViolatedCode
                componentViolatedCode.CaseInspectionCodeViolationKey = nKey;
                result = componentViolatedCode.LoadByKey();

                // if(ViolatedCode is loaded) delete the ViolatedCode
                if(result.IsSuccess && result.Code != Result.NoDataFound.Code)
                {
                    string strTransName = "DeleteViolatedCode";
                    result = componentViolatedCode.BeginTransaction(strTransName);
                    if(result.IsSuccess)
                    {
                        result = componentViolatedCode.Delete();
                        if(result.IsSuccess)
                        {
                            result = componentViolatedCode.CommitTransaction(strTransName);
                            if (result.IsSuccess)
                            {
                                result = ReloadViolatedCodeCollection();
                            }
                        }
                        else
                        {
                            result = result + componentViolatedCode.RollBackTransaction(strTransName);
                            return result;
                        }

                    }
				}
            }
			catch(Exception expn)
			{
				OpenErrorBox(expn);
			}
            return result;
		}

		/// <summary>
		/// Clears the collection and sets its filter from the associated type: Case for CASE,
		/// ReviewKey for REVIEW, and Inspection for anything else, including an empty type. It then
		/// loads the collection and refreshes the grid, then notifies the parent. For example,
		/// REVIEW with key 7 loads by ReviewKey 7, and the parent's "ReloadCaseCodeViolationsGrid"
		/// is called unless a bool argument was passed.
		/// </summary>
		public Welririx.Core.Result ReloadViolatedCodeCollection(params object[] keys)
		{
            Welririx.Core.Result result = Result.Success;
            int nPrimaryKey = ((int)GetStateValue("AssociatedKey"));
            string sAssociatedType = GetStateValue("AssociatedType").ToString();
			try
			{
				// Load violated code collection
				IViolatedCodeCollection cmpViolateCodeCollection = (IViolatedCodeCollection)this.CompList.GetByID(m_VIOLATEDCODE);
				// A missing collection means the applet's components are gone, so the user is told
				// the session expired and the view closes.
				if (cmpViolateCodeCollection == null)
				{
					return HandleSessionExpiration();
				}
				result = cmpViolateCodeCollection.Clear();

                if (result.IsSuccess)
                {
                    if (sAssociatedType.CompareTo(ASSOCTYPE_CASE) == 0)
                    {
                        cmpViolateCodeCollection.Case = nPrimaryKey;
                    }
                    else if (sAssociatedType.CompareTo(ASSOCTYPE_REVIEW) == 0)
                    {
                        cmpViolateCodeCollection.ReviewKey = nPrimaryKey;
                    }
                    else
                    {
                        cmpViolateCodeCollection.Inspection = nPrimaryKey;
                    }

                    result = cmpViolateCodeCollection.Load();
                    // The grid state is refreshed only when rows were found.
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        result = SetViolatedCodeGridStateProperty();
                    }
                }

                if (result.IsSuccess)
                {
                    if (sAssociatedType.CompareTo(ASSOCTYPE_INSP) == 0 || sAssociatedType.CompareTo(ASSOCTYPE_REVIEW) == 0)
                    {
                        // A bool passed as first argument means the call did not come from this applet's
                        // own event handling, hence the parent grid need not be reloaded.

                        if (!(keys != null && keys.Length > 0 && keys[0] is bool))
                        {
                            this.CallParentDelegate("ReloadCaseCodeViolationsGrid");
                        }
                    }
                    else if (sAssociatedType.CompareTo(ASSOCTYPE_CASE) == 0)
                    {
                        // Show status related to the current set of code violations for this case.
                        this.CallParentDelegate("SetStatusAfterReload");
                    }
                }


            }
			catch (System.Exception expn)
			{
				OpenErrorBox(expn);
			}
            return result;
		}

		/// <summary>
		/// Requires at least one selected row. It then opens the status popup with
		/// UpdateCodeViolationStatus as its callback. Otherwise it shows a validation message on
		/// the grid.
		/// </summary>
		public Welririx.Core.Result OnClickUpdateStatus()
		{
			Welririx.Core.Result result = Result.Success;

			Welririx.UI.Web.Controls.GridState grdState = this.GetControlValue(this.GetDecoratedName(m_GRID_ID)) as Welririx.UI.Web.Controls.GridState;
            if (grdState != null && grdState.SelectedRows.Count > 0)
            {
                result = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseUpdateCodeViolationStatusApplet",
                    new Welririx.UI.Web.Events.EventDelegate(UpdateCodeViolationStatus));
            }
            else
            {
                result += DisplayMessage("GridEntryMustBeSelected", this.GetDecoratedName(m_GRID_ID));
            }

			return result;
		}

		/// <summary>
		/// Expects obj as [status code, DateTime, comments], and a non-DateTime in obj[1] makes the
		/// cast throw. Each selected row's violation is loaded, given the new status, date and
		/// comments, and updated. After all rows succeed, the case's next state is processed and
		/// the grid is reloaded.
		/// </summary>
		public Welririx.Core.Result UpdateCodeViolationStatus(params object[] obj)
		{
			Welririx.Core.Result result = Result.Success;

			if (obj != null && obj.Length > 0)
			{
                Welririx.UI.Web.Controls.GridState grdState = this.GetControlValue(this.GetDecoratedName(m_GRID_ID)) as Welririx.UI.Web.Controls.GridState;
                if (grdState != null && grdState.SelectedRows.Count > 0)
                {
                    Welririx.UI.Web.Controls.GridState.GridRowCollection arrRow = grdState.SelectedRows;

                    // One component is reused for every row and cleared before each load.
                    Welririx.CDR.CodeEnforcement.IViolatedCode cmpViolateCode = (IViolatedCode)NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", CurrentUser);
                    if (cmpViolateCode != null)
                    {
                        if (result.IsSuccess)
                        {
                            foreach (Welririx.UI.Web.Controls.GridState.GridRow gridCurRow in arrRow)
                            {
                                // The loop stops at the first failure. Rows updated before it stay
                                // updated.
                                if (!result.IsSuccess)
                                {
                                    break;
                                }
                                result = result + cmpViolateCode.Clear();
                                // The row's violation key is read from the cell with internal
                                // column ID "CaseInspectionCodeViolationKey".
                                cmpViolateCode.CaseInspectionCodeViolationKey = Converter.CastToInt(gridCurRow.Cells.GetByInternalColumnID("CaseInspectionCodeViolationKey").Value);
                                result = result + cmpViolateCode.LoadByKey();
                                if (result.IsSuccess)
                                {
                                    string strStatus = Converter.CastToString(obj[0]);
                                    DateTime datStatus = (DateTime)obj[1];
                                    string strComments = Converter.CastToString(obj[2]);
                                    if (!strStatus.Equals(NullDefault.StringDefault))
                                    {
                                        cmpViolateCode.ViolationStatus.Code = strStatus;
                                    }
                                    if (!datStatus.Equals(NullDefault.DateTimeDefault))
                                    {
                                        cmpViolateCode.StatusDateTime = datStatus;
                                    }
                                    // Existing comments are collapsed and the new text appended.
                                    // For example, "A<br><br>B" plus "C" gives "A<br>B<br><br>C".
                                    // When the existing comments equal the default, they are
                                    // replaced by the new text outright.
                                    if (!cmpViolateCode.Comments.Equals(NullDefault.StringDefault))
                                    {
                                        if (!strComments.Equals(NullDefault.StringDefault))
                                        {
                                            cmpViolateCode.Comments = cmpViolateCode.Comments.Replace("<br><br>", "<br>") + "<br><br>" + strComments;
                                        }
                                    }
                                    else
                                    {
                                        cmpViolateCode.Comments = strComments;
                                    }
                                    result = result + cmpViolateCode.Update();
                                }
                            }
                            if (result.IsSuccess)
                            {
                                // Process Next State - as defined by the rules
                                result = result + cmpViolateCode.Case.ProcessNextState();
                                if (result.IsSuccess)
                                {
                                    // Code Violations Collection & Grid Reload
                                    result = result + this.ReloadViolatedCodeCollection();
                                }
                            }
                        }
                        else
                        {
                            result = result + new Result(ResultCodesApplet.NOTBEGINTransaction, ResultSeverity.Error, "Fail to begin transaction in UpdateCodeViolationStatus() function");
                        }
                    }
                }
			}
			return result;
		}

		// Message Box Notification Utility
		private Welririx.Core.Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Welririx.Core.Result result = Result.Success;
			string	strMessage = NullDefault.StringDefault;
			result	+= ServerApplication.Strings.LoadLocalString(ref strMessage, this, p_strMsgID);
			if (result.IsSuccess)
			{
				if (p_strControlID.Equals(Welririx.Core.Business.NullDefault.StringDefault))
					result = result + OpenMessageBox(strMessage, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.esError);
				else
				{
					result = result + Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetValidationMsg(p_strControlID, strMessage));
				}
				if(! result.IsSuccess)
				{
					result = result + new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "DisplayMessage() failed.");
				}
			}
			else
			{
				result = result + new Result(this, ResultCodesApplet.UNABLEToReadResource, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
			}
			return result;
		}

		// Get client cell data from XGrid Control collection
		private string GetGridCellData(string sBind, string sGridName, int nActionFlag)
		{
			string sData = "";
			string strGridName = "";
			if (sGridName != null && sGridName.Length > 0)
			{
				strGridName = GetGridID(sGridName);

				if (strGridName != null)
				{
					Welririx.UI.Web.Controls.GridState grdViolateCode = this.GetControlValue(strGridName) as Welririx.UI.Web.Controls.GridState;
					if (grdViolateCode != null)
					{
                        Welririx.UI.Web.Controls.GridState.GridRowCollection arrRows = null;
						if (nActionFlag == m_nActionAdd)
							arrRows = grdViolateCode.AddedRows;
						else
							arrRows = grdViolateCode.UpdatedRows;

						if (arrRows.Count == 1)
						{
							foreach (Welririx.UI.Web.Controls.GridState.GridCell col in arrRows[0].Cells)
							{
								if ( col.Column.ID != null && col.Column.Bind.CompareTo(sBind) == 0)
								{
									sData = col.Value.ToString();
									break;
								}
							}
						}
					}
				}

			}
			return sData;
		}

		// Get XGrid ID in client DOM environment 
		private string GetGridID(string sGridID)
		{
			string strName = "";
			foreach(object obj in this.m_GridNamesList)
			{
				strName = (string)obj;
				if (strName.EndsWith(sGridID))	break;
			}
			return strName;
		}

		// Handle Session Expiration Error
		protected Welririx.Core.Result HandleSessionExpiration()
		{
			Welririx.Core.Result result	= Result.Success;

			result = OpenMessageBox("Your session has expired. Restart this process.");
			if (result.IsSuccess)
			{
				result = CloseView();
			}
			return result;
		}

		// Refresh Violated Code Collection in Client Side
		private Welririx.Core.Result SetViolatedCodeGridStateProperty()
		{
			Welririx.Core.Result result	= Result.Success;

			try
			{
                string sGridName = "";
                foreach (object obj in this.m_GridNamesList)
                {
                    string strName = obj.ToString();
                    if (strName != null && strName.EndsWith(m_GRID_ID))
                    {
                        sGridName = strName;
                        Welririx.UI.Web.Controls.GridState grdFound = this.GetControlValue(strName) as Welririx.UI.Web.Controls.GridState;
                        if (grdFound != null)
                        {
                            grdFound.Refresh(true);
                        }
                        break;
                    }
                }

                if (sGridName != "")
                {
                    Welririx.UI.Web.Controls.GridState grdState = this.GetControlValue(sGridName) as Welririx.UI.Web.Controls.GridState;
                    if (grdState != null)
                    {
                        grdState.Refresh(true);
                    }
                }
			}
			catch (Exception expn)
			{
				OpenErrorBox(expn);
			}
            
			return result;
		}

        // Get control name with given name
        private string GetControlName(string sName)
        {
            string sCtlName = "";
            System.Collections.IDictionaryEnumerator ide = this.VContext.ControlValues.GetEnumerator();
            if (ide != null)
            {
                while (ide.MoveNext())
                {
                    if (ide.Key.ToString().EndsWith(sName))
                    {
                        sCtlName = ide.Key.ToString();
                        break;
                    }
                }
            }
            return sCtlName;
        }

		#endregion Private Methods

		/// <summary>
		/// Numeric codes passed to the Result constructors of this applet. They are static fields,
		/// not constants.
		/// </summary>
		public struct ResultCodesApplet
		{
			public static long NOTBEGINTransaction = 0;
			public static long FAILEDOperation = 1;
			public static long UNABLEToReadResource = 2;
			public static long NULLComplist = 3;
		}
	}
}
