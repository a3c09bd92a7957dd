/*
 * Drives a web screen for maintaining code violation groups, the code violations in each group,
 * and the case types linked to each group. A tree lists the groups under a Root node. Expanding a
 * group node ("GROUP_" plus the code) adds a "Code Violations" child ("VCAT_") and a "Case Types"
 * child ("CCAT_"). Selecting one of those loads a shared collection filtered by the group code and
 * swaps the content area to the matching grid, while the group code is kept in state under
 * GroupInGridVar for the grid handlers. Group add and edit go through a modal page driven by the
 * "AddOrUpdate" state value, and each write runs inside a component transaction that is rolled
 * back when an Add, Update or Delete fails.
 */
#region

using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Applet behind the tree page and its grids. It relies on the VisualApplet hooks
    /// (SetDefaultValues, InitialLoad, AddGridRows, UpdateGridRows, CleanUpStateSettings) and on
    /// public handler methods whose names are passed as strings, for example as tree menu rules or
    /// as the modal close target.
    /// </summary>
    public class CaseCodeViolationManagerApplet : VisualApplet
    {
        #region Constants

        /// <summary>
        /// Keys under which SetDefaultValues registers components in CompList. Later handlers fetch
        /// the same instances back with CompList.GetByID, so a key changed here must match every
        /// lookup.
        /// </summary>
        private const string ID_CodeViolationGroup = "CodeViolationGroup";
        private const string ID_CodeViolationCollection = "CodeViolationCollection";
        private const string ID_CodeViolationGroupCollection = "CodeViolationGroupCollection";
        private const string ID_CaseTypeCodeViolationGroupCollection = "CaseTypeCodeViolationGroupCollection";
        /// <summary>
        /// State key holding the group code whose grid is currently shown. LoadGrid sets it,
        /// CloseGrid and CleanUpStateSettings clear it, OnDeleteCVGroup compares against it, and
        /// the case type handlers read it to link rows to the group.
        /// </summary>
        private const string ID_GroupInGridVar = "GroupInGridVar";        

        /// <summary>
        /// ID of the tree control. It is used both to read the selection (TreeSelectionState) and
        /// as the target of every tree command queued on the page.
        /// </summary>
        private const string ID_TreeControl = "trCodeViolationTree";
        private const string ID_RootNode = "";

        #endregion

        /// <summary>
        /// Constructor for CaseCodeViolationManagerApplet.
        /// </summary>
        public CaseCodeViolationManagerApplet()
        {
        }

        #region Overriden Properties

        /// <summary>
        /// Page shown by InitView: the tree page under the applet's PagePath.
        /// </summary>
        protected override string PageUrl
        {
            get { return PagePath + "/CaseCodeViolationManagerTree.aspx"; }
        }

        /// <summary>
        /// The session instance ID the source of the value needs to be saved as 
        /// so that the value can be set back to the original textbox if a value is
        /// selected
        /// </summary>
        protected string SessionPopupSource
        {
            // Session key made of this applet instance's ID plus "_SOURCE", so two open instances
            // do not share the slot. CaseCVTypePopup writes the calling control's ID here and
            // PopupClosed reads it and then removes it.
            get { return ((Context) VContext).InstanceId + "_SOURCE"; }
        }

        #endregion

        #region Protected 'Overridden' Methods

        /// <summary>
        /// Creates the components used by the applet and adds them to the component list.
        /// </summary>
        /// <returns>The result of the base initialization.</returns>
        protected override Result SetDefaultValues()
        {
            // Holds the base initialization result; the component creation below does not change
            // it.
            Result   res      = Result.Success;

            // Drops any "TypeKey" state value before the components are set up again.
            ClearStateValue("TypeKey");

            try
            {
                // The base defaults run first, before this applet registers its own components in
                // CompList.
                res = base.SetDefaultValues();
                
                //Create the CodeViolationGroup Collection component
                ICodeViolationGroupCollection   cvgc     = (ICodeViolationGroupCollection)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationGroupCollection", CurrentUser);

                // The component is added only when it was created and nothing is already
                // registered under the key. Without the lookup, a second pass could try to
                // register a second component under the same ID; with it, the instance that is
                // already there (and any data it has loaded) is kept.
                if (cvgc != null && CompList.GetByID(ID_CodeViolationGroupCollection) == null)
                {
                    CompList.Add(cvgc, ID_CodeViolationGroupCollection);
                }

                //Create the CodeViolationGroup component                
                ICodeViolationGroup     cvg      = (ICodeViolationGroup)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationGroup", CurrentUser);

                // Same guard for the single group component that the modal page edits and that the
                // update, delete and save handlers share.
                if (cvg != null && CompList.GetByID(ID_CodeViolationGroup) == null)
                {
                    CompList.Add(cvg, ID_CodeViolationGroup);
                }
                

                //Create a CodeViolation Collection component
                ICodeViolationCollection cvlc    = (ICodeViolationCollection)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationCollection", CurrentUser);

                // Same guard for the code violation collection. Its CodeViolationGroup filter, set
                // by LoadGrid, also decides which group new code violations join.
                if (cvlc != null && CompList.GetByID(ID_CodeViolationCollection) == null)
                {
                    CompList.Add(cvlc, ID_CodeViolationCollection);
                }


                //Create a CaseTypeCodeViolationGroup Collection component
                ICaseTypeCodeViolationGroupCollection ctcvg = (ICaseTypeCodeViolationGroupCollection)NewComponent("Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroupCollection");

                // Same guard for the case type link collection that backs the case types grid.
                if (ctcvg != null && CompList.GetByID(ID_CaseTypeCodeViolationGroupCollection) == null)
                {
                    CompList.Add(ctcvg, ID_CaseTypeCodeViolationGroupCollection);
                }

            }
            catch (Exception ex)
            {
                // An exception is shown in an error box and the base result is still returned.
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Clears the state values this applet adds (current page, group shown in the grid, add or
        /// update mode) after the base cleanup, so a later session starts with no grid group and no
        /// pending mode.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("CurrentPage");
            ClearStateValue(ID_GroupInGridVar);
            ClearStateValue("AddOrUpdate");           
        }

        /// <summary>
        /// Rows added in any grid whose ID contains "grCVTypes" are saved by OnCreateCVType; every
        /// other grid falls back to the base behaviour.
        /// </summary>
        protected override Result AddGridRows(GridState grid)
        {
            Result res = Result.Success;
            if (grid.ID.Contains("grCVTypes"))
            {
                res = OnCreateCVType(grid);
            }
            else
            {
                res = base.AddGridRows(grid);
            }
            return res;
        }

        /// <summary>
        /// Same routing for edited rows: "grCVTypes" grids go to OnUpdateCVType, everything else to
        /// the base.
        /// </summary>
        protected override Result UpdateGridRows(GridState gs)
        {
            Result res = Result.Success;

            if (gs.ID.Contains("grCVTypes"))
            {
                res = OnUpdateCVType(gs);
            }
            else
            {
                res = base.UpdateGridRows(gs);
            }
            return res;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Records the tree page as the current page so InitialLoad can tell it apart from the
        /// group modal, then shows the tree page.
        /// </summary>
        public override Result InitView()
        {
            SaveStateValue("CurrentPage", "CaseCodeViolationManagerTree.aspx");
            return SetViewPage(PageUrl);
        }

        /// <summary>
        /// After the base load succeeds, checks which page is loading. Only the group modal page
        /// ("CaseCodeViolationGroup.aspx") needs extra setup.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = Result.Success;
            try
            {
                res = base.InitialLoad();

                if (res.IsSuccess)
                {
                    object view = GetStateValue("CurrentPage");

                    // The type test also rules out a null state value, so the cast and Equals
                    // below never see null.
                    if ((view is string))
                    {
                        string tempView = (string)GetStateValue("CurrentPage");

                        if (tempView.Equals("CaseCodeViolationGroup.aspx"))
                        {
                            InitialLoadCVGroup();                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;            
        }

        /// <summary>
        /// In Update mode the group code box is disabled and made read only, because the code
        /// identifies the group that OnUpdateCVGroup loaded. In Add mode, or when no mode is
        /// stored, the box stays editable.
        /// </summary>
        private void InitialLoadCVGroup()
        {
            string addOrUpdate = (string)GetStateValue("AddOrUpdate");

            if (addOrUpdate != null && addOrUpdate.Equals("Update"))
            {
                EditBox ebCvGroup = (EditBox)FindControl("ebCvGroupCode");
                ebCvGroup.Enabled = false;
                ebCvGroup.ReadOnly = true;                
            }
        }

        /// <summary>
        ///  This method will be called when the relationship tree should be 
        ///  populated. This is called after all the CommandReceived and InitializeHistory 
        ///  have been called.
        /// </summary>
        public void MakeTree()
        {
            // Reads the tree selection. ActionNodeId is the node being expanded, and LoadChildren
            // decides from its ID which children to add.
            try
            {
                // When the control value is not a TreeSelectionState the cast gives null and
                // nothing is loaded.
                TreeSelectionState   tree     = GetControlValue(ID_TreeControl) as TreeSelectionState;

                if (tree != null)
                {
                    string actionNodeId = tree.ActionNodeId;
                    LoadChildren(actionNodeId);
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }            
        }

        /// <summary>
        /// Chooses what the content area shows from the prefix of the selected node ID. The three
        /// prefixes are different from each other, so at most one branch runs. A node with any
        /// other ID, such as Root, leaves the content area unchanged.
        /// </summary>
        public void LoadGrid()
        {
            try
            {
                //Get the node that was selected.
                TreeSelectionState  tree = GetControlValue(ID_TreeControl) as TreeSelectionState;

                if (tree != null)
                {
                    string  actionNodeId = tree.ActionNodeId;                    

                    // "CCAT_" is five characters, so Substring(5) gives the group code:
                    // "CCAT_FIRE" becomes "FIRE".
                    if (actionNodeId.StartsWith("CCAT_"))           //Load grid with associated Case Types
                    {
                        //Get CaseTypeCodeViolationGroup collection
                        ICaseTypeCodeViolationGroupCollection ctcvgc = (ICaseTypeCodeViolationGroupCollection)CompList.GetByID(ID_CaseTypeCodeViolationGroupCollection);

                        if (ctcvgc != null)
                        {
                            // Clearing first drops the rows of the group shown before, so the load
                            // returns only the links of this group.
                            ctcvgc.Clear();
                            ctcvgc.CodeViolationGroup = actionNodeId.Substring(5);
                            
                            ctcvgc.Load();
                            // The group code is stored so the case type grid handlers know which
                            // group new or edited rows belong to.
                            SaveStateValue(ID_GroupInGridVar, actionNodeId.Substring(5));

                            //Swap view to grid;
                            CmdSwapView swapCmd;
                            // Swaps the "uccCodeViolation" area to the case type grid, which binds
                            // to the collection just loaded.
                            SwapView("uccCodeViolation", PagePath + "/CaseTypeGrid.ascx", out swapCmd);                       
                        }
                        else
                        {
                            OpenMessageBox("Unable to get CaseTypeCodeViolationGroupCollection component.");
                        }
                    }

                    // Same flow for the code violations grid: "VCAT_FIRE" loads the violations of
                    // group "FIRE" into the shared collection.
                    if (actionNodeId.StartsWith("VCAT_"))   //Load grid with code violations
                    {
                        ICodeViolationCollection cvlc      = (ICodeViolationCollection)CompList.GetByID(ID_CodeViolationCollection);

                        if (cvlc != null)
                        {
                            cvlc.Clear();
                            // This filter stays on the collection after the load. OnCreateCVType
                            // reads it back as the group for new violations, and the reloads after
                            // saves restore it after Clear.
                            cvlc.CodeViolationGroup = actionNodeId.Substring(5);                            

                            cvlc.Load();
                            SaveStateValue(ID_GroupInGridVar, actionNodeId.Substring(5));

                            //Swap view to grid;
                            CmdSwapView swapCmd;
                            SwapView("uccCodeViolation", PagePath + "/CodeViolationGrid.ascx", out swapCmd);                                                                                                               
                        }
                        else
                        {
                            OpenMessageBox("Unable to get CodeViolationCollection component.");
                        }
                    }
                    
                    // Selecting a group node itself shows no grid, so the content area is blanked
                    // and the stored grid group is cleared.
                    if (actionNodeId.StartsWith("GROUP_"))
                    {
                        CloseGrid();
                    }              
                }                
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            
        }

        /// <summary>
        /// Callback run when the popup child applet closes. It acts only when the first argument is
        /// a GridState and the session still holds the source control ID. The key is removed before
        /// the value is written, so a second callback finds no key and does nothing. The selected
        /// key is converted to a string and written into the control that opened the popup. In
        /// every other case it returns Success and changes nothing.
        /// </summary>
        public Result PopupClosed(params object[] info)
        {
            if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null)
            {
                string baseControl = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
                GridState     grid        = info[0] as GridState;

                if (grid != null && grid.SelectedKey != null)
                {
                    return SetControlValue(baseControl, Converter.CastToString(grid.SelectedKey));
                }
            }
            return Result.Success;
        }

        #endregion


        #region Private Tree Methods

        /// <summary>
        ///  Load the node's children.  The node children just be loaded on demand.
        ///  This is due to the fact that there can be numerous children.  
        ///  So instead of loading all children at the beginning, they are loaded 
        ///  as the nodes are expanded.
        /// </summary>
        /// <param name="nodeId">The parent node.</param>
        private void LoadChildren(String nodeId)
        {
            // Children are loaded on demand. "Root" gets the group list and a "GROUP_" node gets
            // its two category nodes. Other IDs, including the "VCAT_" and "CCAT_" category nodes,
            // add nothing, because those nodes are already marked as having no more children.
            if (nodeId.Equals("Root"))
            {
                LoadRootNode(nodeId);
            }
            else if (nodeId.StartsWith("GROUP_"))
            {
                LoadGroupNode(nodeId);
            }
        }

        /// <summary>
        /// Root node loads the existing list of code violation groups.
        /// </summary>
        private Result LoadRootNode(string nodeId)
        {
            // Rebuilds the list of groups under the node it is given. The save and delete handlers
            // call it with "Root" to refresh the tree after a change.
            Result res = Result.Success;

            try
            {
                //Clear all nodes from target node
                Page.AddCommand(new CmdResetNode(ID_TreeControl, nodeId));

                // Uses the shared group collection from CompList. Clear removes the previous list
                // before Load reads the current groups.
                ICodeViolationGroupCollection cvgc = (ICodeViolationGroupCollection)CompList.GetByID(ID_CodeViolationGroupCollection);

                if (cvgc != null)
                {
                    cvgc.Clear();
                    //Load codeviolationgroup
                    res = cvgc.Load();
                    //Set tree node data
                    if (res.IsSuccess && res != Result.NoDataFound)
                    {
                        string strGroup;
                        string strDesc;
                        string strCode;            

                        foreach(ICodeViolationGroup cvg in cvgc)
                        {
                            strGroup = "";
                            strDesc = cvg.Description;
                            strCode = cvg.Code;

                            // The node text is "code - description", or only the code when the
                            // description is empty. For example, code "B1" with description
                            // "Blocked exit" gives "B1 - Blocked exit", and code "B1" with no
                            // description gives "B1".
                            if (strDesc.Length > 0)
                            {
                                strGroup = strCode + " - " + strDesc;
                            }
                            else
                            {
                                strGroup = strCode;
                            }

                            // res is overwritten for each group, so the value returned is the
                            // result of the last group added.
                            res = AddCodeViolationGroupToTree(strGroup, strCode);                            
                        }
                    }
                }
                else
                {
                    OpenMessageBox("Failed to create CodeViolationGroupCollection component.");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Clears the stored grid group and swaps the content area to a blank control. It is used
        /// when a group node is selected and when the group shown in the grid is deleted.
        /// </summary>
        private void CloseGrid()
        {
            ClearStateValue(ID_GroupInGridVar);
            CmdSwapView swapCmd;
            SwapView("uccCodeViolation", PagePath + "/Blank.ascx", out swapCmd);              
        }

        /// <summary>
        /// Appends one context menu entry. sRule is the name of the applet method that runs when
        /// the entry is picked; the callers pass OnUpdateCVGroup and OnDeleteCVGroup. nViewAccessId
        /// is stored on the command as its ViewAccessId. A failure is reported in an error box and
        /// the entry is not added.
        /// </summary>
        private void AddPopupMenuCommand(ref MenuCommandCollection commands, string sDisplayText, string sRule, int nViewAccessId)
        {
            try
            {
                MenuCommand command = new MenuCommand(sDisplayText, sRule);
                command.ViewAccessId = nViewAccessId;
                commands.Add(command);
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
        }

        /// <summary>
        /// Adds a group node under "Root" with ID "GROUP_" plus the group code and a folder icon,
        /// and attaches an open and a delete menu to it. For code "FIRE" the node ID is
        /// "GROUP_FIRE", and LoadGroupNode and the group menu handlers strip those six characters
        /// back off.
        /// </summary>
        private Result AddCodeViolationGroupToTree(string strGroup, string sNodeId)
        {
            Result res = Result.Success;
            
            //Add open node action for Open Code Violation Group        
            MenuCommandCollection commands = new MenuCommandCollection();
            AddPopupMenuCommand(ref commands, "Open Code Violation Group", "OnUpdateCVGroup", 30159);
            AddPopupMenuCommand(ref commands, "Delete Code Violation Group", "OnDeleteCVGroup", 30158);            

            // The menu command is built first but queued only after the node command has been
            // queued successfully, because it targets the node by its ID.
            CmdAddTreeContextMenuCommands cmd2 = new CmdAddTreeContextMenuCommands(ID_TreeControl, "GROUP_" + sNodeId, true, commands);
            
            //Command to add node
            res = Page.AddCommand(new CmdAddTreeNode(ID_TreeControl, "Root", "GROUP_" + sNodeId, strGroup, "folder"));
                
            if (res.IsSuccess)
            {
                res = Page.AddCommand(cmd2);
            }                
            
            return res;
        }

        /// <summary>
        /// Handles the expansion of a group node. It strips the six-character "GROUP_" prefix
        /// ("GROUP_FIRE" gives "FIRE") and then adds the two category children. The "Case Types"
        /// node is added only when adding the "Code Violations" node returned success.
        /// </summary>
        private Result LoadGroupNode(string nodeId)
        {
            Result res = Result.Success;

            try
            {
                //get CodeViolationGroup code
                string strCVGroupCd = nodeId.Substring(6, nodeId.Length - 6);
                    
                //Load associated violation codes
                res = AddCodeViolationCategoryNode(strCVGroupCd, nodeId);

                //Load associated case types
                if (res.IsSuccess)
                {
                    res = AddCaseCategoryNode(strCVGroupCd, nodeId);
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Adds the "Code Violations" child with ID "VCAT_" plus the group code, taken from nodeID
        /// by dropping "GROUP_". It is added only when the current user has access 17452; otherwise
        /// no child is added. The node has no icon.
        /// </summary>
        private Result AddCodeViolationCategoryNode(string code, string nodeID)
        {
            Result   res      = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(17452))
                {
                    TreeNodeWeb nodeVCat = new TreeNodeWeb("VCAT_" + nodeID.Substring(6), "Code Violations");
                    nodeVCat.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(ID_TreeControl, nodeID, nodeVCat, true));

                    //Create no more nodes command
                    Page.AddCommand(new CmdNoMoreTreeNodes(ID_TreeControl, "VCAT_" + nodeID.Substring(6)));
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            // res is never reassigned, so the result is Success even when the access check skips
            // the node or an exception was reported.
            return res;
        }

        /// <summary>
        /// Adds the "Case Types" child with ID "CCAT_" plus the group code, behind the same access
        /// check, and marks it as having no more children. Selecting it shows the case type grid
        /// through LoadGrid.
        /// </summary>
        private Result AddCaseCategoryNode(string code, string nodeID)
        {
            Result   res      = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(17452))
                {
                    TreeNodeWeb nodeCCat = new TreeNodeWeb("CCAT_" + nodeID.Substring(6), "Case Types");
                    nodeCCat.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(ID_TreeControl, nodeID, nodeCCat, true));

                    //Create no more nodes command
                    Page.AddCommand(new CmdNoMoreTreeNodes(ID_TreeControl, "CCAT_" + nodeID.Substring(6)));
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        #endregion

        #region Code Group Methods and Events


        /// <summary>
        /// Starts adding a new group. The shared group component is cleared so the modal page opens
        /// with empty fields, and "AddOrUpdate" is set to "Add", which SaveCVGroup and
        /// OnSaveCVGroup read to choose Add over Update. The modal page opens in a 500 by 310
        /// window.
        /// </summary>
        public Result OnCreateCVGroup()
        {
            Result res = Result.Success;

            try
            {
                //Get CodeViolationGroup component
                ICodeViolationGroup cvg = (ICodeViolationGroup)CompList.GetByID(ID_CodeViolationGroup);

                if (cvg != null)
                {
                    cvg.Clear();
                }

                SaveStateValue("CurrentPage", "BldgCodeViolationGroup.aspx");
                SaveStateValue("AddOrUpdate", "Add");

                res = OpenModalWindow((PagePath + "/CaseCodeViolationGroup.aspx"), 500, 310, "Code Violation Group");
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }


            return res;
        }

        /// <summary>
        /// Run from the "Open Code Violation Group" menu on a group node. It strips "GROUP_" from
        /// the node ID and loads that group into the shared component, so the modal page shows its
        /// values. The modal opens only when the group was found. Setting CurrentPage to the modal
        /// page and "AddOrUpdate" to "Update" makes InitialLoad lock the code box.
        /// </summary>
        public Result OnUpdateCVGroup()
        {
            Result res = Result.Success;

            try
            {
                //Get CodeViolationGroup component
                ICodeViolationGroup cvg = (ICodeViolationGroup)CompList.GetByID(ID_CodeViolationGroup);

                if (cvg != null)
                { 
                    cvg.Clear();
                    //Get selection from the tree
                    TreeSelectionState selection = GetControlValue(ID_TreeControl) as TreeSelectionState;
                    
                    if (selection != null)
                    {
                        // ActionNodeId is the group node the menu was opened on, for example
                        // "GROUP_FIRE", and Substring(6) gives "FIRE".
                        string  sCode = selection.ActionNodeId;
                        sCode=sCode.Substring(6);
                        cvg.Code = sCode;
                        res = cvg.Load();
                        if (res.IsSuccess && res != Result.NoDataFound)
                        {
                            SaveStateValue("CurrentPage", "CaseCodeViolationGroup.aspx");
                            SaveStateValue("AddOrUpdate", "Update");
                            res = OpenModalWindow((PagePath + "/CaseCodeViolationGroup.aspx"), 500, 310, "Code Violation Group");
                        }
                        else
                        {
                            OpenMessageBox("Could not load Code Violation Group " + sCode + ".");
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to get selection from the tree.");
                    }
                }
                else
                {
                    OpenMessageBox("Unable to get Code Violation Group from CompList.");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;           
        }

        /// <summary>
        /// Run from the "Delete Code Violation Group" menu. New collection components are created
        /// for the usage check instead of the shared ones, so the check leaves the filter and rows
        /// of the grid that is on screen unchanged.
        /// </summary>
        public Result OnDeleteCVGroup()
        {
            Result res = Result.Success;

            try
            {
                //Create Code Violation collection component    
                ICodeViolationCollection cvc = (ICodeViolationCollection)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationCollection", CurrentUser);

                //Create CaseTypeCodeViolationGroupCollection
                ICaseTypeCodeViolationGroupCollection ctcvg = (ICaseTypeCodeViolationGroupCollection)NewComponent("Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroupCollection", CurrentUser);

                if (cvc != null && ctcvg != null)
                {

                    //Get selection from the tree
                    TreeSelectionState selection = GetControlValue(ID_TreeControl) as TreeSelectionState;

                    if (selection != null)
                    {
                        string  sCode = selection.ActionNodeId;

                        sCode=sCode.Substring(6);

                        cvc.CodeViolationGroup = sCode;
                        ctcvg.CodeViolationGroup = sCode;
                        Result resCV = cvc.Load();
                        Result resTG = ctcvg.Load();

                        // Deletion is refused when either collection loaded at least one row for
                        // the group. Only when both loads found no data (or failed) does it go on
                        // to load the group and delete it.
                        if ((resCV.IsSuccess && !resCV.IsNoDataFound) || (resTG.IsSuccess && !resTG.IsNoDataFound))
                        {
                            OpenMessageBox("You cannot delete a Code Violation Group that has associated Code Violations, or Case Types.\n  Delete all associated Code Violations, and Case Types before deleting this Code Violation Group.");
                        }
                        else
                        {
                            ICodeViolationGroup cvg = (ICodeViolationGroup)CompList.GetByID(ID_CodeViolationGroup);

                            if (cvg != null)
                            {
                                cvg.Clear();
                                cvg.Code = sCode;
                                // The group is deleted only when it loads with data; if it is not
                                // found, nothing is deleted and no message is shown.
                                res = cvg.Load();

                                if (res.IsSuccess && res != Result.NoDataFound)
                                {
                                    cvg.BeginTransaction();
                                    res = cvg.Delete();

                                    // If the grid on screen belongs to the group being deleted, it
                                    // is closed before the commit or rollback, so this happens
                                    // whether or not the delete succeeded.
                                    if (sCode == (string)GetStateValue(ID_GroupInGridVar))
                                    {
                                        CloseGrid();
                                    }

                                    if (res.IsSuccess)
                                    {
                                        cvg.CommitTransaction();
                                        // After the commit the Root node is rebuilt, so the
                                        // deleted group's node disappears from the tree.
                                        LoadRootNode("Root");
                                        IsClean = true;
                                    }
                                    else
                                    {
                                        cvg.RollBackTransaction();
                                        OpenMessageBox("Unable to delete code violation group.");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to get selection from the tree.");
                    }
                }
                else
                {
                    OpenMessageBox("Failed to create collection component.");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }          

            return res;
        }

        /// <summary>
        /// Writes the shared group component that the modal page filled, inside a transaction. It
        /// calls Add when the mode is "Add" and Update in every other case, including when no mode
        /// is stored. On success it commits and rebuilds the tree; on failure it rolls back and
        /// shows a message.
        /// </summary>
        public Result SaveCVGroup()
        {
            Result res = Result.Success;
            try
            {                
                string       addOrUpdate  = (string)GetStateValue("AddOrUpdate");
                ICodeViolationGroup cvg          = (ICodeViolationGroup)CompList.GetByID(ID_CodeViolationGroup);

                if (cvg != null)
                {
                    cvg.BeginTransaction();

                    if (addOrUpdate != null && addOrUpdate.Equals("Add"))
                    {
                        res = cvg.Add();
                    }
                    else
                    {
                        res = cvg.Update();
                    }

                    if (res.IsSuccess)
                    {
                        cvg.CommitTransaction();
                        LoadRootNode("Root");
                        IsClean = true;
                    }
                    else
                    {
                        cvg.RollBackTransaction();
                        OpenMessageBox("Unable to add or update code violation group.");
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Save button handler of the group modal. In Add mode the trimmed code is looked up on a
        /// new component, and an existing group keeps the modal open with a message. Otherwise, and
        /// always in Update mode, it closes the modal with the name "SaveCVGroup", the method that
        /// performs the write.
        /// </summary>
        public Result OnSaveCVGroup()
        {
            Result res = Result.Success;

            try
            {
                string  addOrUpdate = (string)GetStateValue("AddOrUpdate");
                //check to see if Insert or update                
                if (addOrUpdate != null && addOrUpdate.Equals("Add"))
                {
                    ICodeViolationGroup cvg = (ICodeViolationGroup)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationGroup", null, CurrentUser);
                    string              code = (string)GetControlValue("ebCvGroupCode");
                    // Trimming makes the duplicate check ignore surrounding spaces: " FIRE " is
                    // checked as "FIRE".
                    code = code.Trim();

                    if (cvg != null)
                    {
                        cvg.Code = code;
                        res = cvg.Load();

                        if (res.IsSuccess && res != Result.NoDataFound)
                        {
                            OpenMessageBox("Code Violation Group " + code + " already exists.");
                        }
                        else
                        {
                            res = CloseModalView("SaveCVGroup");
                        }
                    }
                }
                else
                {
                    res = CloseModalView("SaveCVGroup");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }
        #endregion

        #region Code Type Methods and Events
        
        /// <summary>
        /// Saves new rows of the code violations grid. The length checks run first, and when they
        /// fail only the validation message is set. All rows share one transaction on a single
        /// CodeViolation component that is cleared and reused for each row. The transaction commits
        /// only when no row was rejected and the last Add succeeded; after a commit the collection
        /// is reloaded and the grid refreshed.
        /// </summary>
        public Result OnCreateCVType(GridState gridState)
        {
            Result   res           = Result.Success;
            string   invalidColID  = "";
            string   invalidMsg    = "";
            if (ValidateCodeViolationValues(gridState, ref invalidColID, ref invalidMsg, false))
            {
                try
                {
                    ICodeViolation cvt = (ICodeViolation)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolation", CurrentUser);
                    ICodeViolationCollection cvc = (ICodeViolationCollection)CompList.GetByID(ID_CodeViolationCollection);

                    if (cvt != null && cvc != null )
                    {
                        if (gridState != null || gridState.AddedRows.Count > 0)
                        {
                            res = cvt.BeginTransaction();

                            try
                            {
                                foreach (GridState.GridRow adRow in gridState.AddedRows)
                                {
                                    // The code is trimmed and used to look for an existing
                                    // violation. Only a NoDataFound result lets the row be added,
                                    // so an existing code is rejected instead of overwritten.
                                    string code = adRow.Cells["gcCode"].Value.ToString();
                                    code = code.Trim();
                                    cvt.Code = code;
                                    res = cvt.Load();

                                    if (res.IsSuccess && res == Result.NoDataFound)
                                    {
                                        cvt.Clear();
                                        // A new violation joins the group in the collection's
                                        // filter, which LoadGrid set from the selected "VCAT_"
                                        // node.
                                        cvt.CodeViolationGroup.Code = cvc.CodeViolationGroup;
                                        cvt.CodeViolationGroup = cvt.CodeViolationGroup;

                                        // Set properties
                                        foreach (GridState.GridCell cell in adRow.Cells)
                                        {
                                            // Each cell is written to the component property named
                                            // by its column's Bind. A NoDataFound result from
                                            // SetProperty marks that column as invalid and rolls
                                            // the transaction back.
                                            string propertyName = cell.Column.Bind;
                                            res = cvt.SetProperty(propertyName, cell.Value);


                                            if (res == Result.NoDataFound)
                                            {
                                                invalidColID = cell.Column.ID;
                                                invalidMsg = "Property on grid - " + propertyName + " is invalid ";

                                                cvt.RollBackTransaction();
                                                break;
                                            }

                                        }
                                        if (invalidColID.Length == 0)
                                        {
                                            res = cvt.Add();
                                            // Clearing after each Add leaves the component empty
                                            // for the next row, whose code is set before its own
                                            // lookup.
                                            cvt.Clear();
                                            if (!res.IsSuccess) break;
                                        }
                                    }
                                    else
                                    {
                                        // For a duplicate code the gcCode column is marked, but
                                        // the loop goes on to the next rows. Later new codes still
                                        // reach Add, yet the final check finds invalidColID set
                                        // and rolls the whole batch back, so nothing from the
                                        // batch is kept.
                                        invalidColID = "gcCode";
                                        invalidMsg = "Could not add code violation " + code + " because it already exists.";
                                    }
                                }


                                if (res.IsSuccess && invalidColID.Length == 0)
                                {
                                    res += cvt.CommitTransaction();

                                    string codeviolationgroup = cvc.CodeViolationGroup;
                                    cvc.Clear();
                                    cvc.CodeViolationGroup = codeviolationgroup;
                                    cvc.Load();
                                    gridState.Refresh(true);
                                }
                                else
                                {
                                    res += cvt.RollBackTransaction();
                                }
                            }
                            catch (Exception ex)
                            {
                                cvt.RollBackTransaction();
                                OpenErrorBox(ex);
                            }
                        }
                        else
                        {
                            OpenMessageBox("Could not find grid or new rows to add to grid");
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to create ICodeViolation or ICodeViolationCollection component.");
                    }
                }
                catch (Exception ex)
                {
                    OpenErrorBox(ex);
                }
            }

            // The message key is the grid ID, "!", and the column ID. A grid with ID "grCVTypes"
            // and a bad code gives "grCVTypes!gcCode".
            if (invalidColID.Length > 0)
            {
                SetValidationMessage(gridState.ID + "!" + invalidColID, invalidMsg);
            }
            return res;
        }


        /// <summary>
        /// Saves edited rows of the code violations grid with the same validation, one shared
        /// transaction and property binding as OnCreateCVType. Each row must match an existing
        /// code. Unlike the create path, the collection is reloaded and the grid refreshed after
        /// the commit and also after a rollback, so the grid goes back to the stored values when
        /// the batch fails.
        /// </summary>
        public Result OnUpdateCVType(GridState gridState)
        {
            Result   res           = Result.Success;
            string   invalidColID  = "";
            string   invalidMsg    = "";
            if (ValidateCodeViolationValues(gridState, ref invalidColID, ref invalidMsg, true))
            {
                try
                {
                    ICodeViolation cvt = (ICodeViolation)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolation", CurrentUser);
                    ICodeViolationCollection cvc = (ICodeViolationCollection)CompList.GetByID(ID_CodeViolationCollection);

                    if (cvt != null && cvc != null)
                    {
                        if (gridState != null || gridState.UpdatedRows.Count > 0)
                        {
                            res = cvt.BeginTransaction();

                            try
                            {
                                if (res.IsSuccess)
                                {
                                    foreach (GridState.GridRow upRow in gridState.UpdatedRows)
                                    {
                                        string   code  = upRow.Cells["gcCode"].Value.ToString();
                                        cvt.Code = code;
                                        res = cvt.Load();

                                        // Update needs the violation to exist. A code not found
                                        // marks gcCode and makes the batch roll back.
                                        if (res.IsSuccess && res != Result.NoDataFound)
                                        {
                                            foreach (GridState.GridCell cell in upRow.Cells)
                                            {
                                                string   propertyName = cell.Column.Bind;
                                                res = cvt.SetProperty(propertyName, cell.Value);


                                                if (res == Result.NoDataFound)
                                                {
                                                    invalidColID = cell.Column.ID;
                                                    invalidMsg = "Property on grid - " + propertyName + " is invalid ";

                                                    cvt.RollBackTransaction();
                                                    break;
                                                }
                                            }

                                            if (invalidColID.Length == 0)
                                            {
                                                res = cvt.Update();
                                                cvt.Clear();
                                                if (!res.IsSuccess) break;
                                            }
                                        }
                                        else
                                        {
                                            invalidColID = "gcCode";
                                            invalidMsg = "Could not update code violation " + code + " because it doesn't exists.";
                                        }
                                    }

                                    // Commits only when no column was marked and the last update
                                    // succeeded; otherwise it rolls back.
                                    if (res.IsSuccess && invalidColID.Length == 0)
                                    {
                                        res = cvt.CommitTransaction();
                                    }
                                    else
                                    {
                                        res += cvt.RollBackTransaction();
                                    }

                                    string codeviolationgroup = cvc.CodeViolationGroup;
                                    cvc.Clear();
                                    cvc.CodeViolationGroup = codeviolationgroup;
                                    cvc.Load();
                                    gridState.Refresh(true);
                                }

                            }
                            catch (Exception ex)
                            {
                                 cvt.RollBackTransaction();
                                 OpenErrorBox(ex);
                            }
                        }
                        else
                        {
                            OpenMessageBox("Could not find grid or updated rows in grid.");
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to create CodeViolation Component");
                    }
                }
                catch (Exception ex)
                {
                    OpenErrorBox(ex);
                }
            }

            if (invalidColID.Length > 0)
            {
                SetValidationMessage(gridState.ID + "!" + invalidColID, invalidMsg);
            }

            return res;
        }

        /// <summary>
        /// Checks the length of each cell in the added rows, or in the updated rows when isUpdate
        /// is true. The limits are 30 characters for gcCode, 300 for gcStandardsGroup,
        /// gcCodeSection and gcDescription, and 15 for gcBookYear. A code of 30 characters passes
        /// and one of 31 fails with "Length is greater than max 30 allowed." A null grid returns
        /// false with no column or message.
        /// </summary>
        private bool ValidateCodeViolationValues(GridState grid, ref string colID, ref string sErrorMsg, bool isUpdate)
        {
            
            bool result = false;
            string maxLength = "";
            colID = "";
            sErrorMsg = "";

            if (grid != null)
            {
                if (isUpdate)
                {
                    foreach (GridState.GridRow row in grid.UpdatedRows)
                    {
                        foreach (GridState.GridCell cell in row.Cells)
                        {
                            string cellValue = "";
                            if (cell.Column.ID == "gcCode")
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 30)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "30";
                                    // The break leaves only the loop over cells. Later rows are
                                    // still checked, so when several rows break a limit, colID and
                                    // maxLength end up describing the last offending row.
                                    break;
                                }
                            }
                            else if ((cell.Column.ID == "gcStandardsGroup") || (cell.Column.ID == "gcCodeSection") || (cell.Column.ID == "gcDescription"))
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 300)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "300";
                                    break;
                                }
                            }
                            else if (cell.Column.ID == "gcBookYear")
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 15)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "15";
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (GridState.GridRow row in grid.AddedRows)
                    {
                        foreach (GridState.GridCell cell in row.Cells)
                        {
                            string cellValue = "";
                            if (cell.Column.ID == "gcCode")
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 30)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "30";
                                    break;
                                }
                            }
                            else if ((cell.Column.ID == "gcStandardsGroup") || (cell.Column.ID == "gcCodeSection") || (cell.Column.ID == "gcDescription"))
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 300)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "300";
                                    break;
                                }
                            }
                            else if (cell.Column.ID == "gcBookYear")
                            {
                                cellValue = cell.Value.ToString();
                                if (cellValue.Length > 15)
                                {
                                    colID = cell.Column.ID;
                                    maxLength = "15";
                                    break;
                                }
                            }                            
                        }
                    }
                }

                // The grid passes only when no column was recorded; otherwise the message uses the
                // limit of the recorded column.
                if (colID.Length == 0)
                {
                    result = true;
                }
                else
                {
                    sErrorMsg = "Length is greater than max " + maxLength + " allowed.";
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes one code violation removed from the grid. Only the first key in DeletedKeys is
        /// used, as the code. The violation must load and must not be in use by other records; the
        /// delete then runs in its own transaction. After any attempt that loaded the violation,
        /// the collection is reloaded and the grid refreshed, so a blocked or failed delete shows
        /// the row again.
        /// </summary>
        public Result OnDeleteCVType()
        {
            Result res = Result.Success;
            ICodeViolationCollection cvc = (ICodeViolationCollection)CompList.GetByID(ID_CodeViolationCollection);
            if (cvc != null)
            {
                try
                {
                    GridState   grid = (GridState)GetControlValueContaining("grCVTypes");

                    if (grid != null || grid.DeletedKeys.Count >= 0)
                    {
                        string       code             = (string)grid.DeletedKeys[0];

                        string sCodeViolationGroup = (string)GetStateValue(ID_GroupInGridVar);


                        ICodeViolation cvt = (ICodeViolation)NewComponent("Welririx.CDR.CodeEnforcement.CodeViolation", CurrentUser);
                        cvt.Code = code;
                        res = cvt.Load();

                        // Any result other than NoDataFound lets it continue to the usage check.
                        if (!res.IsNoDataFound)
                        {
                            // The usage check comes before the transaction, so a violation that is
                            // in use never reaches Delete.
                            if (!isCodeViolationInUse(code))
                            {
                                res = cvt.BeginTransaction();
                                if (res.IsSuccess)
                                {
                                    try
                                    {
                                        res = cvt.Delete();

                                        if (res.IsSuccess)
                                        {
                                            cvt.CommitTransaction();
                                        }
                                        else
                                        {
                                            cvt.RollBackTransaction();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        cvt.RollBackTransaction();
                                        OpenErrorBox(ex);
                                    }
                                }
                            }
                            else
                            {
                                OpenMessageBox("Could not delete Code Violation " + code + ". Code Violation is in use by other records.");
                            }

                            // The group filter is saved before Clear and set again, so the reload
                            // stays on the same group.
                            string codeviolationgroup = cvc.CodeViolationGroup;
                            cvc.Clear();
                            cvc.CodeViolationGroup = codeviolationgroup;
                            cvc.Load();
                            grid.Refresh(true);
                        }
                        else
                        {
                            OpenMessageBox("Could not load CodeViolation that is being deleted.");
                        }
                    }
                    else
                    {
                        OpenMessageBox("Could not find grid or delete item from grid.");
                    }
                }
                catch (Exception ex)
                {
                    OpenErrorBox(ex);

                }
            }
            else
            {
                OpenMessageBox("Unable to get CodeViolationCollection.");
            }
            return res;
        }       

        /// <summary>
        /// Reports whether any violated code record uses the code. Any load result other than
        /// NoDataFound counts as in use. If the collection component cannot be created, it shows a
        /// message and also answers true, so callers block the delete.
        /// </summary>
        public bool isCodeViolationInUse(string Code)
        {
            bool result = false;
            IViolatedCodeCollection violatedCodes = (IViolatedCodeCollection)NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCodeCollection");
            
            if (violatedCodes != null)
            {
                violatedCodes.ViolationCode = Code;
                Result res = violatedCodes.Load();
                if (!res.IsNoDataFound)
                {
                    result = true; // Code is in use
                }

            }
            else
            {
                OpenMessageBox("Unable to get ViolatedCodeCollection.");
                result = true;
            }
            return result;
        }

        #endregion

        #region Case Type Methods and Events

        /// <summary>
        /// Saves new rows of the case types grid by linking each named case type to the group
        /// stored under GroupInGridVar. All rows share one transaction on a single link component
        /// that is cleared after each row. A case type name that does not exist gets a message and
        /// its row is skipped. When a cell maps to no property, the message is shown and the method
        /// rolls back and returns at once, without reloading the grid.
        /// </summary>
        public Result OnCreateCaseType()
        {
            Result res = Result.Success;

            try
            {
                ICaseTypeCodeViolationGroup tg = (ICaseTypeCodeViolationGroup)NewComponent("Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroup", CurrentUser);
                ICaseTypeCodeViolationGroupCollection tgc = (ICaseTypeCodeViolationGroupCollection)CompList.GetByID(ID_CaseTypeCodeViolationGroupCollection);

                if (tg != null && tgc != null)
                {

                    GridState grid = (GridState)GetControlValueContaining("grCaseTypes");

                    if (grid != null || grid.AddedRows.Count > 0)
                    {
                        res = tg.BeginTransaction();
                        try
                        {
                            foreach (GridState.GridRow row in grid.AddedRows)
                            {
                                string caseType = row.Cells["gcCaseType"].Value.ToString();
                                caseType = caseType.Trim();
                                tg.CaseType.CaseType = caseType;
                                // The trimmed name is looked up first, so a link is made only to a
                                // case type that exists.
                                res = tg.CaseType.Load();

                                if (res.IsSuccess && res != Result.NoDataFound)
                                {
                                    tg.CodeViolationGroup.Code = (string)GetStateValue(ID_GroupInGridVar);
                                    tg.CodeViolationGroup.Load();

                                    foreach (GridState.GridCell cell in row.Cells)
                                    {
                                        string propertyName = cell.Column.Bind;
                                        res = tg.SetProperty(propertyName, cell.Value);

                                        if (res == Result.NoDataFound)
                                        {
                                            OpenMessageBox("Property on grid - " + propertyName + " is invalid ");
                                            tg.RollBackTransaction();
                                            return res;
                                        }
                                    }

                                    //Add Case Type grid verification.
                                    int newCaseLinkGroupKey = GetCaseLinkGroupKey(tg.CaseType.CaseTypeKey, tg.CodeViolationGroup.Code);
                                    if (newCaseLinkGroupKey == 0)
                                    {
                                        res = tg.Add();
                                    }
                                    else
                                    {
                                        OpenMessageBox("Unable to add Case Type. The Case Type " + row.Cells["gcCaseType"].Value + " already exists in this Code Violation Group.");
                                    }
                                    tg.Clear();                                    
                                    if (!res.IsSuccess) break;

                                }
                                else
                                {
                                    OpenMessageBox("Could not add row because Case Type " + caseType + " does not exist.");
                                }

                            }

                            // The result here is from the last step run, so a failed Add breaks
                            // out of the loop and leads to a rollback.
                            if (res.IsSuccess)
                            {
                                res = tg.CommitTransaction();

                            }
                            else
                            {
                                res += tg.RollBackTransaction();
                            }

                            // The collection is reloaded from the stored group and the grid
                            // refreshed after both the commit and the rollback, so the grid shows
                            // what is stored.
                            tgc.Clear();
                            tgc.CodeViolationGroup = (string)GetStateValue(ID_GroupInGridVar);
                            tgc.Load();
  
                            grid.Refresh(true);
                                     
                        }
                        catch (Exception ex)
                        {
                            tg.RollBackTransaction();
                            OpenErrorBox(ex);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Could not find grid or new rows to add to grid");
                    }

                }
                else
                {
                        OpenMessageBox("Unable to create CaseTypeCodeViolationGroup or CaseTypeCodeViolationGroupCollection component.");  
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Saves edited rows of the case types grid. Each row's gcKey loads the existing link, and
        /// the case type named in the row is then looked up. The link is updated when that case
        /// type is not yet linked to the group, or is linked only through this same row. Missing
        /// links or case types get messages, and a cell that maps to no property rolls back and
        /// returns at once.
        /// </summary>
        public Result OnUpdateCaseType()
        {
            Result res = Result.Success;

            try
            {
                ICaseTypeCodeViolationGroup tg = (ICaseTypeCodeViolationGroup)NewComponent("Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroup", CurrentUser);
                ICaseTypeCodeViolationGroupCollection tgc = (ICaseTypeCodeViolationGroupCollection)CompList.GetByID(ID_CaseTypeCodeViolationGroupCollection);

                if (tg != null && tgc != null)
                {
                    GridState grid = (GridState)GetControlValueContaining("grCaseTypes");

                    if (grid != null || grid.UpdatedRows.Count > 0)
                    {
                        res = tg.BeginTransaction();
                        try
                        {
                            foreach (GridState.GridRow row in grid.UpdatedRows)
                            {
                                string caseType = row.Cells["gcCaseType"].Value.ToString();
                                tg.CaseTypeCodeViolationGroupKey = (int)row.Cells["gcKey"].Value;
                                res = tg.Load();

                                if (res.IsSuccess && !res.IsNoDataFound)
                                {
                                    // The loaded case type is cleared before the name from the row
                                    // is set, so the lookup finds the case type the user entered.
                                    tg.CaseType.Clear();
                                    caseType = caseType.Trim();
                                    tg.CaseType.CaseType = caseType;
                                    res = tg.CaseType.Load();

                                    if (res.IsSuccess && res != Result.NoDataFound)
                                    {
                                        tg.CodeViolationGroup.Code = (string)GetStateValue(ID_GroupInGridVar);
                                        tg.CodeViolationGroup.Load();

                                        foreach (GridState.GridCell cell in row.Cells)
                                        {
                                            string propertyName = cell.Column.Bind;
                                            res = tg.SetProperty(propertyName, cell.Value);

                                            if (res == Result.NoDataFound)
                                            {
                                                OpenMessageBox("Property on grid - " + propertyName + " is invalid ");
                                                tg.RollBackTransaction();
                                                return res;
                                            }
                                        }

                                        //Add Case Type grid verification.
                                        int newCaseLinkGroupKey = GetCaseLinkGroupKey(tg.CaseType.CaseTypeKey, tg.CodeViolationGroup.Code);
                                        // The row's own key is allowed, so saving a row whose case
                                        // type did not change passes. With gcKey 12, a lookup
                                        // result of 0 or 12 allows the update, while 15 means
                                        // another row already links that case type to this group.
                                        if (newCaseLinkGroupKey == 0 || newCaseLinkGroupKey == (int)row.Cells["gcKey"].Value)
                                        {
                                            res = tg.Update();
                                        }
                                        else
                                        {
                                            OpenMessageBox("Unable to change Case Type. The Case Type " + row.Cells["gcCaseType"].Value + " already exists in this Code Violation Group.");
                                        }
                                        tg.Clear();
                                        if (!res.IsSuccess) break;
                                    }
                                    else
                                    {
                                        OpenMessageBox("Could not update row because Case Type " + caseType + " does not exist.");
                                    }
                                }
                                else
                                {
                                    OpenMessageBox("Could not find CaseTypeCodeViolation with key: " + row.Cells["gcKey"].Value.ToString() + ".");
                                }
                            }

                            if (res.IsSuccess)
                            {
                                res = tg.CommitTransaction();

                            }
                            else
                            {
                                res += tg.RollBackTransaction();
                            }

                            tgc.Clear();
                            tgc.CodeViolationGroup = (string)GetStateValue(ID_GroupInGridVar);
                            tgc.Load();

                            grid.Refresh(true);

                        }
                        catch (Exception ex)
                        {
                            tg.RollBackTransaction();
                            OpenErrorBox(ex);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Could not find grid or new rows to add to grid");
                    }

                }
                else
                {
                    OpenMessageBox("Unable to create CaseTypeCodeViolationGroup or CaseTypeCodeViolationGroupCollection component.");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Finds the key of an existing link between a case type key and a group code on a new
        /// component, using LoadByID. Its callers treat a result of 0 as no such link.
        /// </summary>
        public int GetCaseLinkGroupKey(int typeKey, string cvGroup)
        {
            ICaseTypeCodeViolationGroup tg = (ICaseTypeCodeViolationGroup)NewComponent("Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroup", CurrentUser);
            tg.CodeViolationGroup.Code = cvGroup;
            tg.CodeViolationGroup = tg.CodeViolationGroup;
            tg.CaseType.CaseTypeKey = typeKey;
            tg.CaseType = tg.CaseType;
            tg.LoadByID();
            return tg.CaseTypeCodeViolationGroupKey;
        }    

        /// <summary>
        /// Opens the code violation type popup. When the popup closes, 
        /// PopupClosed sets the selected key back on the source control.
        /// </summary>        
        public Result CaseCVTypePopup()
        {
            // Opens the code violation type popup. The ID of the control that raised the event is
            // stored under the per-instance session key so that PopupClosed, given as the
            // callback, can write the picked key back into that control. The child applet receives
            // the argument array { true }.
            Result res = Result.Success;

            VContext.Session[SessionPopupSource] = VContext.SourceID;
            string appletName = "Welririx.CDR.CodeEnforcement.CaseCodeViolationTypePopupApplet";
            // the call back delegate
            EventDelegate popupClosedCallBack = new EventDelegate(PopupClosed);
            // the argument that will be passed to the child
            object[] args = new object[] {true};

            res = CallChildApplet(appletName, popupClosedCallBack, args);
            return res;
        }

        #endregion

    }
}
