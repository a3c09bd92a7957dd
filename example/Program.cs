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
        private static AppletHost s_host;
        private static DatabaseProvider s_db;

        public static void Main(string[] args)
        {
            string strWebRoot = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(strWebRoot, "src", "CodeEnforcement.sql")))
                strWebRoot = Path.GetDirectoryName(strWebRoot.TrimEnd('/'));
            strWebRoot = Path.Combine(strWebRoot, "src");
            string strDbPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "code-enforcement-example.db");
            File.Delete(strDbPath);

            using (s_db = new DatabaseProvider(strDbPath))
            {
                s_db.RunScript(File.ReadAllText(Path.Combine(strWebRoot, "CodeEnforcement.sql")));
                s_db.Execute("INSERT INTO StatusCode (Code, Description) VALUES ('OPEN', 'Open'), ('VIOLATION', 'Violation found'), ('CORRECTED', 'Corrected')");
                s_db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0)", "Housing");
                s_db.Execute("INSERT INTO \"Case\" (CaseType, CaseInfoStatus) VALUES (1, 'OPEN')");
                s_db.Execute("INSERT INTO Inspection (\"Case\") VALUES (1)");
                s_db.Execute("INSERT INTO Review (\"Case\") VALUES (1)");
                s_db.Execute("INSERT INTO CaseStatusRule (CaseType, Status, NextStatus) VALUES (1, 'OPEN', 'VIOLATION')");
                User user = new User(s_db).Grant(17452);
                s_host = new AppletHost(strWebRoot, user);

                Console.WriteLine("== Code violation group manager");
                Step("Open the manager", () => { s_host.Start<CaseCodeViolationManagerApplet>(); return Result.Success; });
                Step("Add group ZN", () => s_host.Raise("OnCreateCVGroup"));
                Post("ebCvGroupCode", "ZN");
                Post("ebCvGroupDescription", "Zoning");
                Step("Save group ZN", () => s_host.Raise("OnSaveCVGroup"));
                Step("Add group ZN again", () => s_host.Raise("OnCreateCVGroup"));
                Post("ebCvGroupCode", "ZN");
                Step("Save the duplicate", () => s_host.Raise("OnSaveCVGroup"));
                Post("ebCvGroupCode", "TMP");
                Step("Save group TMP instead", () => s_host.Raise("OnSaveCVGroup"));
                Post("trCodeViolationTree", new TreeSelectionState("Root"));
                Step("List the groups", () => s_host.Raise("MakeTree"));
                Post("trCodeViolationTree", new TreeSelectionState("GROUP_ZN"));
                Step("Expand group ZN", () => s_host.Raise("MakeTree"));
                Step("Edit group ZN", () => s_host.Raise("OnUpdateCVGroup"));
                Post("ebCvGroupDescription", "Zoning and land use");
                Step("Save group ZN", () => s_host.Raise("OnSaveCVGroup"));
                Post("trCodeViolationTree", new TreeSelectionState("GROUP_TMP"));
                Step("Delete group TMP", () => s_host.Raise("OnDeleteCVGroup"));

                Console.WriteLine("== Code violations and case types of group ZN");
                Post("trCodeViolationTree", new TreeSelectionState("VCAT_ZN"));
                Step("Open the code violations of ZN", () => s_host.Raise("LoadGrid"));
                GridState grid = s_host.Grid("grCVTypes");
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-100" }, { "gcDescription", "Fence too high" }, { "gcCodeText", "Fences may not exceed 6 ft." }, { "gcEffectiveDate", "2020-01-01" } });
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-200" }, { "gcDescription", "Junk vehicle" } });
                Step("Save ZN-100 and ZN-200", () => s_host.SaveGrid("grCVTypes"));
                Rows("grCVTypes");
                grid.PostAdded(new Hashtable { { "gcCode", "ZN-100" } });
                Step("Save ZN-100 again", () => s_host.SaveGrid("grCVTypes"));
                grid.PostUpdated("ZN-200", new Hashtable { { "gcDescription", "Inoperable vehicle in yard" } });
                Step("Edit ZN-200", () => s_host.SaveGrid("grCVTypes"));
                Rows("grCVTypes");
                grid.PostDeleted("ZN-200");
                Step("Delete ZN-200", () => s_host.Raise("OnDeleteCVType"));
                Rows("grCVTypes");
                Step("Look up a code violation type from gcCode", () => s_host.RaiseFrom("grCVTypes!gcCode", "CaseCVTypePopup"));
                s_host.Grid("gdCodeViolationTypes").PostSelected("ZN-100");
                Step("Choose ZN-100", () => s_host.Raise("OnClickSelect"));
                Post("trCodeViolationTree", new TreeSelectionState("CCAT_ZN"));
                Step("Open the case types of ZN", () => s_host.Raise("LoadGrid"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Housing" } });
                Step("Link case type Housing", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Housing" } });
                Step("Link case type Housing again", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostAdded(new Hashtable { { "gcCaseType", "Farm" } });
                Step("Link case type Farm", () => s_host.Raise("OnCreateCaseType"));
                s_host.Grid("grCaseTypes").PostUpdated(1, new Hashtable { { "gcEffectiveDate", "2021-01-01" } });
                Step("Re-link Housing from 2021", () => s_host.Raise("OnUpdateCaseType"));
                Rows("grCaseTypes");
            }
        }

        private static void Post(string strControl, object value)
        {
            s_host.Post(strControl, value);
            Console.WriteLine("   post " + strControl + " = " + value);
        }

        /// <summary>Prints the rows that a grid shows.</summary>
        private static void Rows(string strGrid)
        {
            foreach (GridState.GridRow row in s_host.Grid(strGrid).Rows)
                Console.WriteLine("   | " + string.Join(" | ", row.Cells.Select(c => c.Column.ID + "=" + Converter.CastToString(c.Value))));
        }

        /// <summary>Runs one step and prints its result and the commands it sent back.</summary>
        private static void Step(string strTitle, Func<Result> step)
        {
            int nFrom = s_host.Commands.Count;
            Result res = step();
            Console.WriteLine("-- " + strTitle + ": " + res);
            for (int i = nFrom; i < s_host.Commands.Count; i++)
                Console.WriteLine("   " + s_host.Commands[i]);
        }
    }
}
