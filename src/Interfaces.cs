/*
 * Contracts the applets program against. Each component interface extends IComponent; each
 * collection interface extends IReadOnlyComponent and IEnumerable, so callers load a collection
 * through it and then enumerate its items.
 */
#region

using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;

#endregion

namespace Welririx.CDR.CodeEnforcement
{
    #region Code violation groups and code violations

    /// <summary>
    /// Exposes only code and description; the group's effective and expire dates exist on
    /// CodeViolationGroup but are not reachable through this interface.
    /// </summary>
    public interface ICodeViolationGroup : IComponent
    {
        string Code { get; set; }
        string Description { get; set; }
    }

    /// <summary>
    /// Adds no members; callers load and enumerate it through the base interfaces.
    /// </summary>
    public interface ICodeViolationGroupCollection : IReadOnlyComponent, IEnumerable
    {
    }

    public interface ICodeViolation : IComponent
    {
        string Code { get; set; }
        ICodeViolationGroup CodeViolationGroup { get; set; }
        string Description { get; set; }
        string CodeText { get; set; }
        DateTime EffectiveDate { get; set; }
        DateTime ExpireDate { get; set; }
    }

    public interface ICodeViolationCollection : IReadOnlyComponent, IEnumerable
    {
        /// <summary>Code of the group whose code violations Load() lists.</summary>
        string CodeViolationGroup { get; set; }
        /// <summary>
        /// Load with restrictions takes extra database conditions on top of the group filter.
        /// </summary>
        Result Load(Welririx.Core.Data.DBOperativeCollection restrictions);
        /// <summary>
        /// Takes the item as object, so the compiler does not check that it is a code violation.
        /// </summary>
        Result Add(object codeViolation);
    }

    #endregion

    #region Case types

    public interface ICaseType : IComponent
    {
        /// <summary>
        /// Integer key; the link and case components reach the case type through it.
        /// </summary>
        int CaseTypeKey { get; set; }
        /// <summary>Name of the case type.</summary>
        string CaseType { get; set; }
    }

    public interface ICaseTypeCodeViolationGroup : IComponent
    {
        int CaseTypeCodeViolationGroupKey { get; set; }
        ICaseType CaseType { get; set; }
        /// <summary>
        /// Together with CaseType, this names the two ends of one link.
        /// </summary>
        ICodeViolationGroup CodeViolationGroup { get; set; }
    }

    public interface ICaseTypeCodeViolationGroupCollection : IReadOnlyComponent, IEnumerable
    {
        /// <summary>Code of the group whose case type links Load() lists.</summary>
        string CodeViolationGroup { get; set; }
    }

    #endregion

    #region Cases, inspections, reviews and violated codes

    public interface IStatusCode : IComponent
    {
        string Code { get; set; }
    }

    public interface ICase : IComponent
    {
        int CaseKey { get; set; }
        ICaseType CaseType { get; set; }
        IStatusCode CaseInfoStatus { get; set; }
        /// <summary>
        /// Moves the case on by its case status rule; the only behaviour these interfaces declare
        /// beyond properties and loading.
        /// </summary>
        Result ProcessNextState();
    }

    public interface IInspection : IComponent
    {
        int CaseInspectionKey { get; set; }
        ICase Case { get; set; }
    }

    public interface IReview : IComponent
    {
        int ReviewKey { get; set; }
        ICase Case { get; set; }
    }

    public interface IViolatedCode : IComponent
    {
        int CaseInspectionCodeViolationKey { get; set; }
        ICase Case { get; set; }
        IInspection Inspection { get; set; }
        /// <summary>
        /// Typed IReview despite its name.
        /// </summary>
        IReview ReviewKey { get; set; }
        ICodeViolation ViolationCode { get; set; }
        IStatusCode ViolationStatus { get; set; }
        DateTime ViolationDateTime { get; set; }
        DateTime StatusDateTime { get; set; }
        string Location { get; set; }
        string Comments { get; set; }
    }

    public interface IViolatedCodeCollection : IReadOnlyComponent, IEnumerable
    {
        /// <summary>Key of the case whose violated codes Load() lists.</summary>
        int Case { get; set; }
        /// <summary>
        /// Further filters beside Case; Inspection and ReviewKey take integer keys and
        /// ViolationCode a code string.
        /// </summary>
        int Inspection { get; set; }
        int ReviewKey { get; set; }
        string ViolationCode { get; set; }
    }

    #endregion
}
