/*
 * Drives the case code violation manager applet through an AppletHost over a new SQLite database.
 * Each test seeds groups, code violations and case types, then selects a tree node by posting
 * trCodeViolationTree and raising LoadGrid. It then posts added, updated or deleted grid rows and
 * raises the save or event handler. A node id joins a prefix to a group code, and the prefix picks
 * the view: VCAT_ gives the code violation grid, CCAT_ the case type grid, and GROUP_ a blank
 * view. Results are read from the last command sent, from the grid's cells and from SQL run
 * directly on the database.
 */
using System.Collections;
using System.Linq;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
    public class ManagerGridTests
    {
        /// <summary>Groups A1 and B2, code violation V1 in A1, case types Housing (linked to A1) and Commercial.</summary>
        private static TestSite OpenManager()
        {
            // 17452 is the right under which ManagerGroupTests sees the category nodes appear
            // under a group.
            TestSite site = new TestSite(17452);
            site.Db.Execute("INSERT INTO CodeViolationGroup (Code, Description) VALUES (@p0, @p1), (@p2, @p3)", "A1", "Zoning", "B2", "Fire");
            site.Db.Execute("INSERT INTO CodeViolation (Code, CodeViolationGroup, Description) VALUES (@p0, @p1, @p2)", "V1", "A1", "Fence too high");
            site.Db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0), (@p1)", "Housing", "Commercial");
            // Case type key 1 is Housing, the first case type inserted into the new database, so
            // only Housing starts out linked to A1 and Commercial (key 2) stays free.
            site.Db.Execute("INSERT INTO CaseTypeCodeViolationGroup (CaseType, CodeViolationGroup) VALUES (@p0, @p1)", 1, "A1");
            site.Host.Start<CaseCodeViolationManagerApplet>();
            return site;
        }

        private static void OpenNode(TestSite site, string strNode)
        {
            // The selection is posted first so that the tree state is among the control values
            // when LoadGrid runs, since Raise itself passes no node.
            site.Host.Post("trCodeViolationTree", new TreeSelectionState(strNode));
            site.Host.Raise("LoadGrid");
        }

        private static string Cells(GridState grid, string strColumn)
        {
            // Joins one column's cell values in row order: rows V1 and V2 give "V1,V2", and an
            // empty grid gives an empty string.
            return string.Join(",", grid.Rows.Select(r => r.Cells[strColumn].Value));
        }

        private static Hashtable Row(params string[] pairs)
        {
            Hashtable values = new Hashtable();
            // Reads the arguments as name, value pairs, so Row("gcCode", "F3") gives the single
            // entry gcCode = F3; an odd count makes pairs[i + 1] run past the end and throw.
            for (int i = 0; i < pairs.Length; i += 2)
                values[pairs[i]] = pairs[i + 1];
            return values;
        }

        [Fact]
        public void LoadGridSwapsInTheGridOfTheNode()
        {
            using (TestSite site = OpenManager())
            {
                OpenNode(site, "VCAT_A1");
                // EndsWith on the joined command text checks that the swap is the last command
                // LoadGrid sent.
                Assert.EndsWith("SwapView(uccCodeViolation, /CodeViolationGrid.ascx)", site.Commands());
                Assert.Equal("V1", Cells(site.Host.Grid("grCVTypes"), "gcCode"));

                OpenNode(site, "CCAT_A1");
                Assert.EndsWith("SwapView(uccCodeViolation, /CaseTypeGrid.ascx)", site.Commands());
                // After the switch, the earlier grid's value is expected to be gone, so no stale
                // code violation rows stay posted beside the case type grid.
                Assert.Null(site.Host.Value("grCVTypes"));
                Assert.Equal("Housing", Cells(site.Host.Grid("grCaseTypes"), "gcCaseType"));

                OpenNode(site, "GROUP_A1");
                Assert.EndsWith("SwapView(uccCodeViolation, /Blank.ascx)", site.Commands());
                Assert.Null(site.Host.Value("grCaseTypes"));
            }
        }

        [Fact]
        public void AddedRowsAreStoredUnderTheGroupOrNoneOfTheBatch()
        {
            using (TestSite site = OpenManager())
            {
                // B2 starts with no code violations, so each count below is exactly what the save
                // left behind.
                OpenNode(site, "VCAT_B2");
                GridState grid = site.Host.Grid("grCVTypes");
                grid.PostAdded(Row("gcCode", "F1", "gcDescription", "Blocked exit", "gcBookYear", "2024"));
                // Only this row breaks the 300-character limit, yet the zero count shows that the
                // valid F1 was not kept either.
                grid.PostAdded(Row("gcCode", "F2", "gcDescription", new string('x', 301)));
                site.Host.SaveGrid("grCVTypes");
                Assert.EndsWith("ValidationMsg(grCVTypes!gcDescription, Length is greater than max 300 allowed.)", site.Commands());
                Assert.Equal(0L, site.Scalar("SELECT COUNT(*) FROM CodeViolation WHERE CodeViolationGroup = @p0", "B2"));

                grid.PostAdded(Row("gcCode", "F3"));
                // V1 is already stored under A1, so a code is refused even when it belongs to
                // another group, and F3 goes with the batch.
                grid.PostAdded(Row("gcCode", "V1"));
                site.Host.SaveGrid("grCVTypes");
                Assert.EndsWith("ValidationMsg(grCVTypes!gcCode, Could not add code violation V1 because it already exists.)", site.Commands());
                Assert.Equal(0L, site.Scalar("SELECT COUNT(*) FROM CodeViolation WHERE CodeViolationGroup = @p0", "B2"));

                // The second " F5" is stored untrimmed and fails its add; F6 after it must not commit the batch.
                grid.PostAdded(Row("gcCode", " F5"));
                grid.PostAdded(Row("gcCode", " F5"));
                grid.PostAdded(Row("gcCode", "F6"));
                Assert.False(site.Host.SaveGrid("grCVTypes").IsSuccess);
                Assert.Equal(0L, site.Scalar("SELECT COUNT(*) FROM CodeViolation WHERE CodeViolationGroup = @p0", "B2"));

                grid.PostAdded(Row("gcCode", "F1", "gcDescription", "Blocked exit", "gcBookYear", "2024"));
                grid.PostAdded(Row("gcCode", "F2"));
                site.Host.SaveGrid("grCVTypes");
                // Once a batch passes, F1 is stored under B2, the group of the opened node,
                // together with its posted book year.
                Assert.Equal("B2", site.Scalar("SELECT CodeViolationGroup FROM CodeViolation WHERE Code = @p0 AND BookYear = @p1", "F1", "2024"));
                Assert.Equal("F1,F2", Cells(grid, "gcCode"));
            }
        }

        [Fact]
        public void UpdatedRowsAreStored()
        {
            using (TestSite site = OpenManager())
            {
                OpenNode(site, "VCAT_A1");
                // PostUpdated addresses the row by its key V1 and posts only the changed columns.
                site.Host.Grid("grCVTypes").PostUpdated("V1", Row("gcCodeSection", "12.4", "gcDescription", "Fence over 6 ft"));
                site.Host.SaveGrid("grCVTypes");
                // The SQLite || operator reads three columns as one scalar; the group stays A1
                // because no group column was posted.
                Assert.Equal("12.4|Fence over 6 ft|A1", site.Scalar("SELECT CodeSection || '|' || Description || '|' || CodeViolationGroup FROM CodeViolation WHERE Code = @p0", "V1"));

                // The rollback of a refused row keeps the row's result instead of reporting success.
                site.Host.Grid("grCVTypes").PostUpdated("V1", Row("gcCode", "V7"));
                // V7 has no stored row, so the save reports no data found and the message names
                // V7.
                Assert.True(site.Host.SaveGrid("grCVTypes").IsNoDataFound);
                Assert.EndsWith("ValidationMsg(grCVTypes!gcCode, Could not update code violation V7 because it doesn't exists.)", site.Commands());
            }
        }

        [Fact]
        public void DeleteIsRefusedWhileAViolatedCodeUsesTheCode()
        {
            using (TestSite site = OpenManager())
            {
                // The ViolatedCode row puts V1 in use while V2 stays unused; both are seeded
                // before the node opens so the grid holds both.
                site.Db.Execute("INSERT INTO CodeViolation (Code, CodeViolationGroup) VALUES (@p0, @p1)", "V2", "A1");
                site.Db.Execute("INSERT INTO ViolatedCode (ViolationCode) VALUES (@p0)", "V1");
                OpenNode(site, "VCAT_A1");

                site.Host.Grid("grCVTypes").PostDeleted("V1");
                site.Host.Raise("OnDeleteCVType");
                Assert.EndsWith("MessageBox(Could not delete Code Violation V1. Code Violation is in use by other records., Information)", site.Commands());

                site.Host.Grid("grCVTypes").PostDeleted("V2");
                site.Host.Raise("OnDeleteCVType");
                // After V2 is deleted the grid is reloaded and the table keeps only V1.
                Assert.Equal("V1", Cells(site.Host.Grid("grCVTypes"), "gcCode"));
                Assert.Equal(1L, site.Scalar("SELECT COUNT(*) FROM CodeViolation"));
            }
        }

        [Fact]
        public void CaseTypesAreLinkedByNameOnceEach()
        {
            using (TestSite site = OpenManager())
            {
                OpenNode(site, "CCAT_A1");
                GridState grid = site.Host.Grid("grCaseTypes");
                grid.PostAdded(Row("gcCaseType", "Farm"));
                site.Host.Raise("OnCreateCaseType");
                Assert.EndsWith("MessageBox(Could not add row because Case Type Farm does not exist., Information)", site.Commands());

                // Housing was linked to A1 by OpenManager, so linking it again is refused.
                grid.PostAdded(Row("gcCaseType", "Housing"));
                site.Host.Raise("OnCreateCaseType");
                Assert.EndsWith("MessageBox(Unable to add Case Type. The Case Type Housing already exists in this Code Violation Group., Information)", site.Commands());

                // The padded name still finds Commercial, so names are matched after surrounding
                // spaces are trimmed.
                grid.PostAdded(Row("gcCaseType", " Commercial ", "gcEffectiveDate", "2026-01-01"));
                site.Host.Raise("OnCreateCaseType");
                Assert.Equal("Housing,Commercial", Cells(grid, "gcCaseType"));
                // Appending '' turns the stored date into text so it compares with a string; 2 is
                // Commercial's key.
                Assert.Equal("2026-01-01 00:00:00", site.Scalar("SELECT EffectiveDate || '' FROM CaseTypeCodeViolationGroup WHERE CaseType = @p0 AND CodeViolationGroup = @p1", 2, "A1"));
            }
        }

        [Fact]
        public void ALinkMovesToAnotherCaseTypeButNotOntoALinkedOne()
        {
            using (TestSite site = OpenManager())
            {
                // Farm becomes case type 3, and link 2 ties Commercial to A1 beside link 1 for
                // Housing.
                site.Db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0)", "Farm");
                site.Db.Execute("INSERT INTO CaseTypeCodeViolationGroup (CaseType, CodeViolationGroup) VALUES (@p0, @p1)", 2, "A1");
                OpenNode(site, "CCAT_A1");
                GridState grid = site.Host.Grid("grCaseTypes");

                grid.PostUpdated(1, Row("gcCaseType", "Commercial"));
                site.Host.Raise("OnUpdateCaseType");
                Assert.EndsWith("MessageBox(Unable to change Case Type. The Case Type Commercial already exists in this Code Violation Group., Information)", site.Commands());

                int nFrom = site.Host.Commands.Count;
                grid.PostUpdated(1, Row("gcExpireDate", "2027-01-01"));
                site.Host.Raise("OnUpdateCaseType");
                // Posting only an expire date keeps link 1's own case type, which must not count
                // as a duplicate of itself.
                Assert.DoesNotContain("MessageBox", site.Commands(nFrom));

                grid.PostUpdated(1, Row("gcCaseType", "Farm"));
                site.Host.Raise("OnUpdateCaseType");
                Assert.Equal("Farm,Commercial", Cells(grid, "gcCaseType"));
                // Link 1 now holds Farm, key 3, and still has the expire date from the previous
                // update.
                Assert.Equal("3|2027-01-01 00:00:00", site.Scalar("SELECT CaseType || '|' || ExpireDate FROM CaseTypeCodeViolationGroup WHERE CaseTypeCodeViolationGroupKey = @p0", 1));
            }
        }

        [Fact]
        public void LookupPopupWritesTheChosenCodeIntoTheControlThatRaisedIt()
        {
            using (TestSite site = OpenManager())
            {
                OpenNode(site, "VCAT_A1");
                // RaiseFrom sets the source id to the cell grCVTypes!gcCode, which is where the
                // chosen code is expected to land.
                site.Host.RaiseFrom("grCVTypes!gcCode", "CaseCVTypePopup");
                // The popup is now the newest open applet, so the following posts and events go to
                // it.
                Assert.IsType<CaseCodeViolationTypePopupApplet>(site.Host.Current);
                Assert.Equal("V1", Cells(site.Host.Grid("gdCodeViolationTypes"), "gcCode"));

                site.Host.Raise("OnClickSelect");
                Assert.EndsWith("ValidationMsg(gdCodeViolationTypes, Select at least one row of the grid.)", site.Commands());

                site.Host.Grid("gdCodeViolationTypes").PostSelected("V1");
                site.Host.Raise("OnClickSelect");
                // Choosing V1 closes the popup, which makes the manager current again, and leaves
                // no session entries behind.
                Assert.IsType<CaseCodeViolationManagerApplet>(site.Host.Current);
                Assert.Equal("V1", site.Host.Value("grCVTypes!gcCode"));
                Assert.Empty(site.Host.Session);
            }
        }
    }
}
