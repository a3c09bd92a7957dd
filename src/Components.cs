/*
 * Business components and collections of the module, each a typed view over its base class's named
 * values. Scalar properties go through GetString, GetDate or GetInt and SetValue. Properties
 * holding another component go through GetChild and SetChild. Collections name their item class by
 * a moniker string and keep load filters through GetFilter and SetFilter. Case is the only class
 * with logic of its own: ProcessNextState, which moves a case on by a case status rule.
 */
#region

using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.CDR.CaseFramework;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    // Each component is stored in the table of its class name (CodeEnforcement.sql); a property
    // that holds another component stores that component's key in its column.

    #region Code violation groups and code violations

    public class CodeViolationGroup : BusinessComponent, ICodeViolationGroup
    {
        public string Code { get { return GetString("Code"); } set { SetValue("Code", value); } }
        public string Description { get { return GetString("Description"); } set { SetValue("Description", value); } }
        public DateTime EffectiveDate { get { return GetDate("EffectiveDate"); } set { SetValue("EffectiveDate", value); } }
        public DateTime ExpireDate { get { return GetDate("ExpireDate"); } set { SetValue("ExpireDate", value); } }
    }

    public class CodeViolationGroupCollection : BusinessCollection, ICodeViolationGroupCollection
    {
        /// <summary>
        /// The moniker is the item class's full type name as a string; the compiler does not check
        /// it, so it must follow any rename or namespace move of CodeViolationGroup.
        /// </summary>
        protected override string ItemMoniker { get { return "Welririx.CDR.CodeEnforcement.CodeViolationGroup"; } }
    }

    public class CodeViolation : BusinessComponent, ICodeViolation
    {
        public string Code { get { return GetString("Code"); } set { SetValue("Code", value); } }
        /// <summary>
        /// Returns the group as a component; the cast fails if the child is not an
        /// ICodeViolationGroup.
        /// </summary>
        public ICodeViolationGroup CodeViolationGroup { get { return (ICodeViolationGroup)GetChild("CodeViolationGroup"); } set { SetChild("CodeViolationGroup", value); } }
        public string StandardsGroup { get { return GetString("StandardsGroup"); } set { SetValue("StandardsGroup", value); } }
        public string CodeSection { get { return GetString("CodeSection"); } set { SetValue("CodeSection", value); } }
        public string Description { get { return GetString("Description"); } set { SetValue("Description", value); } }
        public string CodeText { get { return GetString("CodeText"); } set { SetValue("CodeText", value); } }
        public string BookYear { get { return GetString("BookYear"); } set { SetValue("BookYear", value); } }
        public DateTime EffectiveDate { get { return GetDate("EffectiveDate"); } set { SetValue("EffectiveDate", value); } }
        public DateTime ExpireDate { get { return GetDate("ExpireDate"); } set { SetValue("ExpireDate", value); } }
    }

    public class CodeViolationCollection : BusinessCollection, ICodeViolationCollection
    {
        protected override string ItemMoniker { get { return "Welririx.CDR.CodeEnforcement.CodeViolation"; } }
        /// <summary>
        /// The filter is held as an object by the base class; the getter converts it back with
        /// Converter.CastToString.
        /// </summary>
        public string CodeViolationGroup { get { return Converter.CastToString(GetFilter("CodeViolationGroup")); } set { SetFilter("CodeViolationGroup", value); } }
    }

    #endregion

    #region Case types

    public class CaseType : BusinessComponent, ICaseType
    {
        /// <summary>
        /// Key of the case type; Case and CaseTypeCodeViolationGroup reach the type through this
        /// component, and ProcessNextState passes this key to the rule lookup.
        /// </summary>
        public int CaseTypeKey { get { return GetInt("CaseTypeKey"); } set { SetValue("CaseTypeKey", value); } }
        // A member cannot share its class's name, so the name is reached through ICaseType.
        string ICaseType.CaseType { get { return GetString("CaseType"); } set { SetValue("CaseType", value); } }
    }

    public class CaseTypeCodeViolationGroup : BusinessComponent, ICaseTypeCodeViolationGroup
    {
        public int CaseTypeCodeViolationGroupKey { get { return GetInt("CaseTypeCodeViolationGroupKey"); } set { SetValue("CaseTypeCodeViolationGroupKey", value); } }
        /// <summary>
        /// A link pairs one case type with one code violation group; the dates bound the period the
        /// link covers.
        /// </summary>
        public ICaseType CaseType { get { return (ICaseType)GetChild("CaseType"); } set { SetChild("CaseType", value); } }
        public ICodeViolationGroup CodeViolationGroup { get { return (ICodeViolationGroup)GetChild("CodeViolationGroup"); } set { SetChild("CodeViolationGroup", value); } }
        public DateTime EffectiveDate { get { return GetDate("EffectiveDate"); } set { SetValue("EffectiveDate", value); } }
        public DateTime ExpireDate { get { return GetDate("ExpireDate"); } set { SetValue("ExpireDate", value); } }
    }

    public class CaseTypeCodeViolationGroupCollection : BusinessCollection, ICaseTypeCodeViolationGroupCollection
    {
        protected override string ItemMoniker { get { return "Welririx.CDR.CodeEnforcement.CaseTypeCodeViolationGroup"; } }
        /// <summary>
        /// Filter by group, so Load lists only the links of that group.
        /// </summary>
        public string CodeViolationGroup { get { return Converter.CastToString(GetFilter("CodeViolationGroup")); } set { SetFilter("CodeViolationGroup", value); } }
    }

    #endregion

    #region Cases, inspections, reviews and violated codes

    public class StatusCode : BusinessComponent, IStatusCode
    {
        /// <summary>
        /// Only the code is exposed; Case.ProcessNextState changes a status by rewriting this code.
        /// </summary>
        public string Code { get { return GetString("Code"); } set { SetValue("Code", value); } }
    }

    public class Case : BusinessComponent, ICase
    {
        public int CaseKey { get { return GetInt("CaseKey"); } set { SetValue("CaseKey", value); } }
        public ICaseType CaseType { get { return (ICaseType)GetChild("CaseType"); } set { SetChild("CaseType", value); } }
        /// <summary>
        /// Holds the status component; ProcessNextState reads its Code and writes the next one into
        /// it.
        /// </summary>
        public IStatusCode CaseInfoStatus { get { return (IStatusCode)GetChild("CaseInfoStatus"); } set { SetChild("CaseInfoStatus", value); } }

        /// <summary>
        /// Moves the case to the next status that a case status rule names for its case type and
        /// status; where no rule matches, the case keeps its status.
        /// </summary>
        public Result ProcessNextState()
        {
            Result res = Result.Success;
            try
            {
                // Reloads the case by its key first, so the case type and status used for the rule
                // come from the stored row.
                res = LoadByKey();
                // When no row has the key, nothing changes and the no-data result from LoadByKey
                // is returned.
                if (res.IsSuccess && !res.IsNoDataFound)
                {
                    string strNextStatus;
                    // Looks up the rule for this case type key and current status code; a rule hit
                    // gives the next status in strNextStatus.
                    Result resRule = CaseWorkflow.GetNextStatus(m_user, CaseType.CaseTypeKey, CaseInfoStatus.Code, out strNextStatus);
                    // On a hit the case is updated; on a miss (success with no data) res keeps the
                    // LoadByKey result and the status stays; on a failure that failure is
                    // returned. With the seeded rule, a type 1 case in OPEN moves to VIOLATION,
                    // and one already in VIOLATION finds no rule and keeps it.
                    if (resRule.IsSuccess && !resRule.IsNoDataFound)
                    {
                        CaseInfoStatus.Code = strNextStatus;
                        res = Update();
                    }
                    else if (!resRule.IsSuccess)
                        res = resRule;
                }
            }
            catch (Exception e)
            {
                // Exceptions are turned into a failed Result for the caller instead of
                // propagating.
                res = Result.FromException(this, e);
            }
            return res;
        }
    }

    public class Inspection : BusinessComponent, IInspection
    {
        public int CaseInspectionKey { get { return GetInt("CaseInspectionKey"); } set { SetValue("CaseInspectionKey", value); } }
        /// <summary>
        /// The inspection points at its case, as Review does below.
        /// </summary>
        public ICase Case { get { return (ICase)GetChild("Case"); } set { SetChild("Case", value); } }
    }

    public class Review : BusinessComponent, IReview
    {
        public int ReviewKey { get { return GetInt("ReviewKey"); } set { SetValue("ReviewKey", value); } }
        public ICase Case { get { return (ICase)GetChild("Case"); } set { SetChild("Case", value); } }
    }

    public class ViolatedCode : BusinessComponent, IViolatedCode
    {
        public int CaseInspectionCodeViolationKey { get { return GetInt("CaseInspectionCodeViolationKey"); } set { SetValue("CaseInspectionCodeViolationKey", value); } }
        public ICase Case { get { return (ICase)GetChild("Case"); } set { SetChild("Case", value); } }
        public IInspection Inspection { get { return (IInspection)GetChild("Inspection"); } set { SetChild("Inspection", value); } }
        /// <summary>
        /// Despite the name, this property holds the review component itself.
        /// </summary>
        public IReview ReviewKey { get { return (IReview)GetChild("ReviewKey"); } set { SetChild("ReviewKey", value); } }
        /// <summary>
        /// The code violation that was found; paired with ViolationStatus, which holds its current
        /// status.
        /// </summary>
        public ICodeViolation ViolationCode { get { return (ICodeViolation)GetChild("ViolationCode"); } set { SetChild("ViolationCode", value); } }
        public IStatusCode ViolationStatus { get { return (IStatusCode)GetChild("ViolationStatus"); } set { SetChild("ViolationStatus", value); } }
        public DateTime ViolationDateTime { get { return GetDate("ViolationDateTime"); } set { SetValue("ViolationDateTime", value); } }
        public DateTime StatusDateTime { get { return GetDate("StatusDateTime"); } set { SetValue("StatusDateTime", value); } }
        public string Location { get { return GetString("Location"); } set { SetValue("Location", value); } }
        public string Comments { get { return GetString("Comments"); } set { SetValue("Comments", value); } }
    }

    public class ViolatedCodeCollection : BusinessCollection, IViolatedCodeCollection
    {
        protected override string ItemMoniker { get { return "Welririx.CDR.CodeEnforcement.ViolatedCode"; } }
        /// <summary>
        /// Integer filters are read back with Converter.CastToInt; Case, Inspection and ReviewKey
        /// each restrict Load to the violated codes of one parent.
        /// </summary>
        public int Case { get { return Converter.CastToInt(GetFilter("Case")); } set { SetFilter("Case", value); } }
        public int Inspection { get { return Converter.CastToInt(GetFilter("Inspection")); } set { SetFilter("Inspection", value); } }
        public int ReviewKey { get { return Converter.CastToInt(GetFilter("ReviewKey")); } set { SetFilter("ReviewKey", value); } }
        /// <summary>
        /// The only string filter: restricts Load to one code violation.
        /// </summary>
        public string ViolationCode { get { return Converter.CastToString(GetFilter("ViolationCode")); } set { SetFilter("ViolationCode", value); } }
    }

    #endregion
}
