/*
 * Builds a fresh database from the module's schema script, seeds the records the module reads but
 * does not own (status codes, case types, case 1 with an inspection and a review, one case status
 * rule), then drives the applets through an AppletHost and prints each step's Result and the
 * commands it sent. Control values are posted first and only take effect when the next event is
 * raised, so each Post precedes the Raise that reads it. The run goes through the group manager
 * (groups, the code violations grid, case type links), then the violated code grid contained in a
 * case viewer and in an inspection viewer, and finally renders one page through PageHost. Every
 * helper acts on the shared s_host, which is replaced whenever a new contained grid is started,
 * and on s_db, which lives for the whole run.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using Welririx.CDR.CodeEnforcement;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement.Example
{
    /// <summary>
    /// Does the host's part: makes a database from the schema, adds the records that other modules
    /// own, runs one pass through the module as a user would and prints what came back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Host that Step, Post and Rows all go through; reassigned for each contained grid, so the
        /// helpers always act on the most recent one.
        /// </summary>
        private static AppletHost s_host;
        /// <summary>
        /// Database for the whole run; disposed when the using block in Main ends.
        /// </summary>
        private static DatabaseProvider s_db;

        public static void Main(string[] args)
        {
            // Walks up from the base directory until a folder holds src/CodeEnforcement.sql; that
            // src folder then serves as the web root for views and the schema. If no ancestor
            // holds it, GetDirectoryName eventually returns null and Path.Combine throws
            // ArgumentNullException.
            string strWebRoot = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(strWebRoot, "src", "CodeEnforcement.sql")))
                strWebRoot = Path.GetDirectoryName(strWebRoot.TrimEnd('/'));
            strWebRoot = Path.Combine(strWebRoot, "src");
            // The first argument, when given, names the database file; otherwise a fixed file in
            // the temp folder is used.
            string strDbPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "code-enforcement-example.db");
            // Deleting first makes each run start from an empty database; File.Delete does nothing
            // when the file is absent.
            File.Delete(strDbPath);

            using (s_db = new DatabaseProvider(strDbPath))
            {
                // The schema must run before any insert below, since they all target its tables.
                s_db.RunScript(File.ReadAllText(Path.Combine(strWebRoot, "CodeEnforcement.sql")));
                // OPEN and VIOLATION are the two statuses the rule below links; CORRECTED is the
                // status posted later when a violation's status is updated.
                s_db.Execute("INSERT INTO StatusCode (Code, Description) VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)", "OPEN", "Open", "VIOLATION", "Violation found", "CORRECTED", "Corrected");
                // Only Housing and Commercial exist as case types, so linking "Farm" later
                // exercises a name with no case type row.
                s_db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0), (@p1)", "Housing", "Commercial");
                // Case 1 has case type 1 and status OPEN; "Case" is quoted because CASE is an SQL
                // keyword.
                s_db.Execute("INSERT INTO \"Case\" (CaseType, CaseInfoStatus) VALUES (@p0, @p1)", 1, "OPEN");
                // Inspection 1 and review 1 both point at case 1; inspection 1 is the key the
                // inspection viewer's grid is opened with.
                s_db.Execute("INSERT INTO Inspection (\"Case\") VALUES (@p0)", 1);
                s_db.Execute("INSERT INTO Review (\"Case\") VALUES (@p0)", 1);
                // The only case status rule: case type 1 moves from OPEN to VIOLATION.
                // Case.ProcessNextState looks rules up, and the status of case 1 is printed after
                // a violation is saved.
                s_db.Execute("INSERT INTO CaseStatusRule (CaseType, Status, NextStatus) VALUES (@p0, @p1, @p2)", 1, "OPEN", "VIOLATION");
                User user = new User(s_db).Grant(17452);
                // The host only knows the web root and the user here; no applet runs until Start.
                s_host = new AppletHost(strWebRoot, user);

                Console.WriteLine("== Code violation group manager");
                Step("Open the manager", () => s_host.Start<CaseCodeViolationManagerApplet>());
                // Create, post and save: the two posts fill the group editor before OnSaveCVGroup
                // reads them.
                Step("Add group ZN", () => s_host.Raise("OnCreateCVGroup"));
                Post("ebCvGroupCode", "ZN");
                Post("ebCvGroupDescription", "Zoning");
                Step("Save group ZN", () => s_host.Raise("OnSaveCVGroup"));
                // Saves a second group with code ZN to show how a duplicate code is answered; the
                // same editor is then posted TMP and saved again.
                Step("Add group ZN again", () => s_host.Raise("OnCreateCVGroup"));
                Post("ebCvGroupCode", "ZN");
                Step("Save the duplicate", () => s_host.Raise("OnSaveCVGroup"));
                Post("ebCvGroupCode", "TMP");
                Step("Save group TMP instead", () => s_host.Raise("OnSaveCVGroup"));
                // A posted tree selection names the node that the next MakeTree or LoadGrid reads;
                // node names are used as they stand.
                Post("trCodeViolationTree", new TreeSelectionState("Root"));
                Step("List the groups", () => s_host.Raise("MakeTree"));
                Post("trCodeViolationTree", new TreeSelectionState("GROUP_ZN"));
                Step("Expand group ZN", () => s_host.Raise("MakeTree"));
                Step("Edit group ZN", () => s_host.Raise("OnUpdateCVGroup"));
                Post("ebCvGroupDescription", "Zoning and land use");
                Step("Save group ZN", () => s_host.Raise("OnSaveCVGroup"));
                // TMP is selected first because OnDeleteCVGroup acts on the selected tree node.
                Post("trCodeViolationTree", new TreeSelectionState("GROUP_TMP"));
                Step("Delete group TMP", () => s_host.Raise("OnDeleteCVGroup"));

                Console.WriteLine("== Code violations and case types of group ZN");
                Post("trCodeViolationTree", new TreeSelectionState("VCAT_ZN"));
                Step("Open the code violations of ZN", () => s_host.Raise("LoadGrid"));
                // The grid state is kept in a local so several rows can be posted to it before one
                // save.
                GridState grid = s_host.Grid("grCVTypes");
                // ZN-100 fills all four columns; ZN-200 below leaves code text and effective date
                // empty.
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-100" }, { "gcDescription", "Fence too high" }, { "gcCodeText", "Fences may not exceed 6 ft." }, { "gcEffectiveDate", "2020-01-01" } });
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-200" }, { "gcDescription", "Junk vehicle" } });
                Step("Save ZN-100 and ZN-200", () => s_host.SaveGrid("grCVTypes"));
                Rows("grCVTypes");
                // Posts ZN-100 a second time to show how a duplicate code in the grid is answered.
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-100" } });
                Step("Save ZN-100 again", () => s_host.SaveGrid("grCVTypes"));
                // Rows of this grid are addressed by their code ("ZN-200"), while rows of
                // grCaseTypes are addressed by an integer link key.
                grid.PostUpdated("ZN-200", new Hashtable { { "gcDescription", "Inoperable vehicle in yard" } });
                Step("Edit ZN-200", () => s_host.SaveGrid("grCVTypes"));
                Rows("grCVTypes");
                // The row is only marked deleted here; the delete happens when OnDeleteCVType
                // reads the mark.
                grid.PostDeleted("ZN-200");
                Step("Delete ZN-200", () => s_host.Raise("OnDeleteCVType"));
                Rows("grCVTypes");
                // Raises the lookup from the gcCode column of grCVTypes, opening
                // CaseCodeViolationTypePopupApplet.
                Step("Look up a code violation type from gcCode", () => s_host.RaiseFrom("grCVTypes!gcCode", "CaseCVTypePopup"));
                // The popup's OnClickSelect closes it only when its grid has a selected key; with
                // none it shows the GridEntryMustBeSelected message instead.
                s_host.Grid("gdCodeViolationTypes").PostSelected("ZN-100");
                Step("Choose ZN-100", () => s_host.Raise("OnClickSelect"));
                Post("trCodeViolationTree", new TreeSelectionState("CCAT_ZN"));
                Step("Open the case types of ZN", () => s_host.Raise("LoadGrid"));
                // The link steps run, in order: Housing, Housing again (duplicate), Farm (no such
                // case type), link 1 moved to Commercial, Housing with an effective date of 2021,
                // and link 1 moved back to Housing. Each result is printed.
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Housing" } });
                Step("Link case type Housing", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Housing" } });
                Step("Link case type Housing again", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Farm" } });
                Step("Link case type Farm", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostUpdated(1, new Hashtable { { "gcCaseType", "Commercial" } });
                Step("Re-link link 1 to Commercial", () => s_host.Raise("OnUpdateCaseType"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Housing" }, { "gcEffectiveDate", "2021-01-01" } });
                Step("Link case type Housing from 2021", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostUpdated(1, new Hashtable { { "gcCaseType", "Housing" } });
                Step("Re-link link 1 to Housing", () => s_host.Raise("OnUpdateCaseType"));
                Rows("grCaseTypes");
                // Selecting the group node and loading again closes the grid opened under CCAT_ZN.
                Post("trCodeViolationTree", new TreeSelectionState("GROUP_ZN"));
                Step("Close the grid on group ZN", () => s_host.Raise("LoadGrid"));

                Console.WriteLine("== Code violations of case 1, seen from its case viewer");
                // Grants the four action paths under View Code Violations that the contained
                // grid's access checks look up.
                foreach (string strAction in new[] { "Add", "Update", "Delete", "View Code Violations" })
                    user.Grant("CDR/Code Enforcement/Case/View Case/View Code Violations/" + strAction);
                // Status-specific rights are granted for OPEN and VIOLATION only, which makes 4 ×
                // 2 = 8 paths; CORRECTED, the status posted later, gets none.
                foreach (string strAction in new[] { "Add", "Update", "Delete", "View" })
                    foreach (string strStatus in new[] { "OPEN", "VIOLATION" })
                        user.Grant("CDR/Code Enforcement/Status Codes/Case/View Case/View Code Violations/" + strAction + "/Status/" + strStatus);
                // The viewer's delegate carries the BaseAccessPath the grants above start with;
                // Viewer adds no handlers, so calls to it are only recorded in Calls.
                AppletDelegate viewer = Viewer("CASEVIEWER");
                // A new host keeps the contained grid's commands and controls apart from those of
                // the manager run.
                s_host = new AppletHost(strWebRoot, user);
                // Key 1 is case 1, seeded above.
                Step("Open the grid of case 1", () => s_host.StartContained<ViolatedCodeGridApplet>(viewer, 1));
                Step("Record Code Violations", () => s_host.Raise("AddViolatedCode"));
                Rows("gdSearch");
                // The pattern is posted as it stands and is read by OnClickSearch.
                Post("ebCodeViol", "ZN-?%");
                Step("Search ZN-?%", () => s_host.Raise("OnClickSearch"));
                Rows("gdSearch");
                // Selection, location and status must all be posted before SaveViolatedCode reads
                // them.
                s_host.Grid("gdSearch").PostSelected("ZN-100");
                Post("ebLocation", "Backyard");
                Post("ebStatus", "OPEN");
                Step("Save ZN-100", () => s_host.Raise("SaveViolatedCode"));
                Rows("gdCodeViolation");
                // Reads the status straight from the database to show whether saving the violation
                // moved case 1 on by the seeded rule.
                Console.WriteLine("   case 1 status: " + s_db.Scalar("SELECT CaseInfoStatus FROM \"Case\" WHERE CaseKey = @p0", 1));
                // PostSelected with no key clears the selection, so the next step runs with no row
                // selected.
                s_host.Grid("gdSearch").PostSelected();
                Step("Save & Close with no row selected", () => s_host.Raise("OnClickRecordCodeViolationSaveAndClose"));
                Step("Close", () => s_host.Raise("OnCloseCondition"));
                Rows("grdViolatedCode");
                // The argument 1 is passed to EditViolatedCode and names violation 1.
                Step("Edit violation 1", () => s_host.Raise("EditViolatedCode", 1));
                // Prints the two edit boxes to show what the edit loaded before EditBox2 is
                // overwritten.
                Console.WriteLine("   EditBox1 = " + s_host.Value("EditBox1") + ", EditBox2 = " + s_host.Value("EditBox2"));
                Post("EditBox2", "Front yard");
                Step("Save violation 1", () => s_host.Raise("SaveViolatedCode"));
                Rows("grdViolatedCode");
                // First run without a selection, then again with row 1 selected, to show both
                // answers.
                Step("Update status with no row selected", () => s_host.Raise("OnClickUpdateStatus"));
                s_host.Grid("grdViolatedCode").PostSelected(1);
                Step("Update status of violation 1", () => s_host.Raise("OnClickUpdateStatus"));
                // These three boxes belong to CaseUpdateCodeViolationStatusApplet; its OnClickOK
                // parses the date with DateTime.Parse and hands code, date and comments back.
                Post("ebStatusCode", "CORRECTED");
                Post("ebStatusDate", "2026-12-01");
                Post("ebComments", "Fence lowered");
                Step("OK", () => s_host.Raise("OnClickOK"));
                Rows("grdViolatedCode");
                // Records ZN-100 once more for case 1; the row with key 2 is then marked deleted
                // and removed by DeleteViolatedCode.
                Step("Record ZN-100 again and close", () => s_host.Raise("AddViolatedCode"));
                s_host.Grid("gdSearch").PostSelected("ZN-100");
                Step("Save & Close", () => s_host.Raise("OnClickRecordCodeViolationSaveAndClose"));
                Rows("grdViolatedCode");
                s_host.Grid("grdViolatedCode").PostDeleted(2);
                Step("Delete violation 2", () => s_host.Raise("DeleteViolatedCode"));
                Rows("grdViolatedCode");
                // Lists, in order, the handler names the grid called on its parent delegate.
                Console.WriteLine("   parent delegate calls: " + string.Join(", ", viewer.Calls));

                Console.WriteLine("== Code violations of inspection 1, seen from its inspection viewer");
                // Same flow from an inspection viewer; key 1 here is inspection 1 rather than case
                // 1.
                AppletDelegate inspectionViewer = Viewer("CASEINSPECTIONVIEWER");
                s_host = new AppletHost(strWebRoot, user);
                Step("Open the grid of inspection 1", () => s_host.StartContained<ViolatedCodeGridApplet>(inspectionViewer, 1));
                Step("Record Code Violations", () => s_host.Raise("AddViolatedCode"));
                s_host.Grid("gdSearch").PostSelected("ZN-100");
                Post("ebLocation", "Garage");
                Step("Save & Close", () => s_host.Raise("OnClickRecordCodeViolationSaveAndClose"));
                Rows("grdViolatedCode");
                Console.WriteLine("   parent delegate calls: " + string.Join(", ", inspectionViewer.Calls));

                Console.WriteLine("== ViolatedCodePopup.aspx rendered through ASP.NET");
                // Renders the page from the web root and prints the resulting markup.
                Console.WriteLine(PageHost.Create(strWebRoot).Render("ViolatedCodePopup.aspx"));
            }
        }

        /// <summary>
        /// Only stores the value on the current host and echoes it; no event runs.
        /// </summary>
        private static void Post(string strControl, object value)
        {
            s_host.Post(strControl, value);
            Console.WriteLine("   post " + strControl + " = " + value);
        }

        /// <summary>The delegate of a viewer of the case that hosts the code violation grid.</summary>
        private static AppletDelegate Viewer(string strAppletId)
        {
            AppletDelegate viewer = new AppletDelegate(strAppletId);
            // The grid reads these delegate properties; the user grants above all start with this
            // BaseAccessPath.
            viewer.Properties["BaseAccessPath"] = "CDR/Code Enforcement/Case/View Case/";
            viewer.Properties["AccessType"] = "InfoViewer";
            return viewer;
        }

        /// <summary>Prints the rows that a grid shows.</summary>
        private static void Rows(string strGrid)
        {
            // Each row is printed as "column id=value" pairs, values converted with
            // Converter.CastToString.
            foreach (GridState.GridRow row in s_host.Grid(strGrid).Rows)
                Console.WriteLine("   | " + string.Join(" | ", row.Cells.Select(c => c.Column.ID + "=" + Converter.CastToString(c.Value))));
        }

        /// <summary>Runs one step and prints its result and the commands it sent back.</summary>
        private static void Step(string strTitle, Func<Result> step)
        {
            // The host's command list grows over the host's whole life, so the count taken before
            // the step limits printing to the commands this step added.
            int nFrom = s_host.Commands.Count;
            Result res = step();
            Console.WriteLine("-- " + strTitle + ": " + res);
            for (int i = nFrom; i < s_host.Commands.Count; i++)
                Console.WriteLine("   " + s_host.Commands[i]);
        }
    }
}
