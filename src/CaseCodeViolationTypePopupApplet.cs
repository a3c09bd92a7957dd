#region

using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Lookup popup of the code violation types. It lists the code violations; choosing one closes
    /// the popup with the grid state, whose selected key is the chosen code.
    /// </summary>
    public class CaseCodeViolationTypePopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region Constants

        private const string m_CODEVIOLATIONS = "CodeViolations";

        private const string m_GRID_ID = "gdCodeViolationTypes";

        #endregion

        protected override string PageUrl
        {
            get { return PagePath + "/CaseCodeViolationTypePopup.aspx"; }
        }

        #region Life Cycle

        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            try
            {
                res = base.SetDefaultValues();
                if (res.IsSuccess && CompList.GetByID(m_CODEVIOLATIONS) == null)
                    res = CompList.Add(NewComponent("Welririx.CDR.CodeEnforcement.CodeViolationCollection", CurrentUser), m_CODEVIOLATIONS);
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        /// <summary>
        /// Loads every code violation and opens the popup page, whose grid lists them.
        /// </summary>
        public override Result InitView(object oInputObject)
        {
            Result res = Result.Success;
            try
            {
                ICodeViolationCollection codeViolations = (ICodeViolationCollection)CompList.GetByID(m_CODEVIOLATIONS);
                res = codeViolations.Load();
                if (res.IsSuccess)
                    res = OpenModalWindow(PageUrl, 600, 400, "Code Violation Types");
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Closes the popup with the grid state of the chosen row. Without a chosen row the grid
        /// shows the GridEntryMustBeSelected message.
        /// </summary>
        public Result OnClickSelect()
        {
            Result res = Result.Success;
            try
            {
                GridState gsCodeViolations = GetControlValue(m_GRID_ID) as GridState;
                if (gsCodeViolations != null && gsCodeViolations.SelectedKey != null)
                    res = CloseModalView(gsCodeViolations);
                else
                {
                    string strMessage = NullDefault.StringDefault;
                    res = ServerApplication.Strings.LoadLocalString(ref strMessage, this, "GridEntryMustBeSelected");
                    if (res.IsSuccess)
                        res = SetValidationMessage(m_GRID_ID, strMessage);
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        #endregion
    }
}
