/*
 * Modal popup that asks for a new code violation status: InitView opens its page in a 500 × 300
 * window, and OnClickOK reads the status, date and comment boxes and closes the window, handing
 * the three values back in that order.
 */
#region

using System;
using Welririx.Core;
using Welririx.Core.Business;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Popup that asks for the new status of the selected code violations. OK returns
    /// [status code, status date, comments] to the caller; an empty date is NullDefault.DateTimeDefault.
    /// </summary>
    public class CaseUpdateCodeViolationStatusApplet : Welririx.UI.Web.ChildVisualApplet
    {
        protected override string PageUrl
        {
            get { return PagePath + "/CaseUpdateCodeViolationStatus.aspx"; }
        }

        #region Life Cycle

        public override Result InitView()
        {
            Result res = Result.Success;
            try
            {
                res = OpenModalWindow(PageUrl, 500, 300, "Update Status");
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return res;
        }

        #endregion

        #region Event Handlers

        public Result OnClickOK()
        {
            Result res = Result.Success;
            try
            {
                string strStatus = Converter.CastToString(GetControlValue("ebStatusCode"));
                string strStatusDate = Converter.CastToString(GetControlValue("ebStatusDate"));
                string strComments = Converter.CastToString(GetControlValue("ebComments"));
                // An empty date becomes NullDefault.DateTimeDefault. Any other text goes through
                // DateTime.Parse; unparsable text throws, the catch shows an error box,
                // CloseModalView is never reached and Success is returned.
                DateTime datStatus = strStatusDate.Length == 0 ? NullDefault.DateTimeDefault : DateTime.Parse(strStatusDate);

                // The caller receives the values positionally, so their order here must match what
                // it reads.
                res = CloseModalView(strStatus, datStatus, strComments);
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
