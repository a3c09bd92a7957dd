// Stand-in for the case framework (Welririx.CDR.CaseFramework): the case workflow that
// Case.ProcessNextState asks for the next status. Not the maker's code; written from the module's calls.
using System;
using Welririx.Core;

namespace Welririx.CDR.CaseFramework
{
    public static class CaseWorkflow
    {
        /// <summary>
        /// The next status that a case status rule names for a case type and status; NoDataFound
        /// when no rule matches.
        /// </summary>
        public static Result GetNextStatus(User user, int nCaseTypeKey, string strStatus, out string strNextStatus)
        {
            object next = user.GetProvider().Scalar("SELECT NextStatus FROM CaseStatusRule WHERE CaseType = @p0 AND Status = @p1", nCaseTypeKey, strStatus);
            strNextStatus = next == null || next is DBNull ? null : (string)next;
            return strNextStatus == null ? Result.NoDataFound : Result.Success;
        }
    }
}
