/*
 * Checks the group side of the case code violation manager: building the tree from the root and
 * from a group node, and adding, editing and deleting groups in the group window. OpenManager
 * seeds A1 with a description and B2 without one, and it asserts that the applet starts. Raise
 * posts a tree selection before each event. Most checks take the command count before an action
 * and then compare only the commands sent after it.
 */
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
    public class ManagerGroupTests
    {
        private static void OpenManager(TestSite site)
        {
            // B2 gets a NULL description so the tree label of a group without one can be checked.
            site.Db.Execute("INSERT INTO CodeViolationGroup (Code, Description) VALUES (@p0, @p1), (@p2, NULL)", "A1", "Zoning", "B2");
            Assert.True(site.Host.Start<CaseCodeViolationManagerApplet>().IsSuccess);
        }

        private static void Raise(TestSite site, string strNode, string strEvent)
        {
            site.Host.Post("trCodeViolationTree", new TreeSelectionState(strNode));
            site.Host.Raise(strEvent);
        }

        [Fact]
        public void MakeTreeOnRootListsEachGroupWithItsMenu()
        {
            using (TestSite site = new TestSite())
            {
                OpenManager(site);
                int nFrom = site.Host.Commands.Count;
                Raise(site, "Root", "MakeTree");
                // A group's label is its code and description joined by " - ", or only the code
                // when the description is NULL, as the B2 node shows.
                Assert.Equal("ResetNode(trCodeViolationTree, Root)\n"
                    + "AddTreeNode(trCodeViolationTree, Root, GROUP_A1, A1 - Zoning, folder)\n"
                    + "AddTreeContextMenuCommands(trCodeViolationTree, GROUP_A1, [Open Code Violation Group -> OnUpdateCVGroup, Delete Code Violation Group -> OnDeleteCVGroup])\n"
                    + "AddTreeNode(trCodeViolationTree, Root, GROUP_B2, B2, folder)\n"
                    + "AddTreeContextMenuCommands(trCodeViolationTree, GROUP_B2, [Open Code Violation Group -> OnUpdateCVGroup, Delete Code Violation Group -> OnDeleteCVGroup])",
                    site.Commands(nFrom));
            }
        }

        [Fact]
        public void MakeTreeOnGroupAddsCategoriesOnlyWithAccess()
        {
            // Only the site granted 17452 gets the two category nodes under a group; the site with
            // no rights, below, sends no command at all.
            using (TestSite site = new TestSite(17452))
            {
                OpenManager(site);
                int nFrom = site.Host.Commands.Count;
                Raise(site, "GROUP_A1", "MakeTree");
                Assert.Equal("AddTreeNode(trCodeViolationTree, GROUP_A1, VCAT_A1, Code Violations, none)\n"
                    + "NoMoreTreeNodes(trCodeViolationTree, VCAT_A1)\n"
                    + "AddTreeNode(trCodeViolationTree, GROUP_A1, CCAT_A1, Case Types, none)\n"
                    + "NoMoreTreeNodes(trCodeViolationTree, CCAT_A1)", site.Commands(nFrom));
            }
            using (TestSite site = new TestSite())
            {
                OpenManager(site);
                int nFrom = site.Host.Commands.Count;
                Raise(site, "GROUP_A1", "MakeTree");
                Assert.Equal("", site.Commands(nFrom));
            }
        }

        [Fact]
        public void AddGroupStoresItAndRefusesAStoredCode()
        {
            using (TestSite site = new TestSite())
            {
                OpenManager(site);
                site.Host.Raise("OnCreateCVGroup");
                Assert.Contains("OpenModalWindow(/CaseCodeViolationGroup.aspx, Code Violation Group)", site.Commands());
                // Adding starts with an enabled, empty code box, unlike editing, which locks it.
                Assert.True(((EditBox)site.Host.Current.FindControl("ebCvGroupCode")).Enabled);
                Assert.Equal("", site.Host.Value("ebCvGroupCode"));

                site.Host.Post("ebCvGroupCode", "A1");
                int nFrom = site.Host.Commands.Count;
                site.Host.Raise("OnSaveCVGroup");
                // A1 is already stored, so the save sends a single message box and nothing else.
                Assert.Equal("MessageBox(Code Violation Group A1 already exists., Information)", site.Commands(nFrom));

                site.Host.Post("ebCvGroupCode", "C3");
                site.Host.Post("ebCvGroupDescription", "Fire");
                nFrom = site.Host.Commands.Count;
                site.Host.Raise("OnSaveCVGroup");
                Assert.Equal("Fire", site.Scalar("SELECT Description FROM CodeViolationGroup WHERE Code = @p0", "C3"));
                // A successful save closes the modal view and rebuilds the tree from Root, which
                // lists the new group with its label.
                Assert.StartsWith("CloseModalView(SaveCVGroup)\nResetNode(trCodeViolationTree, Root)", site.Commands(nFrom));
                Assert.Contains("GROUP_C3, C3 - Fire", site.Commands(nFrom));
            }
        }

        [Fact]
        public void EditGroupLocksTheCodeAndStoresTheDescription()
        {
            using (TestSite site = new TestSite())
            {
                OpenManager(site);
                Raise(site, "GROUP_A1", "OnUpdateCVGroup");
                EditBox ebCode = (EditBox)site.Host.Current.FindControl("ebCvGroupCode");
                // The code is shown both disabled and read-only, so the save can only change the
                // description.
                Assert.False(ebCode.Enabled);
                Assert.True(ebCode.ReadOnly);
                Assert.Equal("A1", site.Host.Value("ebCvGroupCode"));
                Assert.Equal("Zoning", site.Host.Value("ebCvGroupDescription"));

                site.Host.Post("ebCvGroupDescription", "Zoning and land use");
                site.Host.Raise("OnSaveCVGroup");
                Assert.Equal("Zoning and land use", site.Scalar("SELECT Description FROM CodeViolationGroup WHERE Code = @p0", "A1"));
            }
        }

        [Fact]
        public void DeleteGroupIsRefusedWhileItHasCodeViolationsOrCaseTypes()
        {
            using (TestSite site = new TestSite())
            {
                OpenManager(site);
                // C3 has no dependent rows; A1 gets code violation V1 and B2 a link to case type
                // 1.
                site.Db.Execute("INSERT INTO CodeViolationGroup (Code) VALUES (@p0)", "C3");
                site.Db.Execute("INSERT INTO CodeViolation (Code, CodeViolationGroup) VALUES (@p0, @p1)", "V1", "A1");
                site.Db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0)", "Housing");
                site.Db.Execute("INSERT INTO CaseTypeCodeViolationGroup (CaseType, CodeViolationGroup) VALUES (@p0, @p1)", 1, "B2");

                foreach (string strCode in new[] { "A1", "B2" })
                {
                    int nFrom = site.Host.Commands.Count;
                    Raise(site, "GROUP_" + strCode, "OnDeleteCVGroup");
                    // Either kind of dependent row blocks the delete, and the group row stays.
                    Assert.StartsWith("MessageBox(You cannot delete a Code Violation Group", site.Commands(nFrom));
                    Assert.Equal(1L, site.Scalar("SELECT COUNT(*) FROM CodeViolationGroup WHERE Code = @p0", strCode));
                }

                // C3 has no dependents, so it is deleted.
                Raise(site, "GROUP_C3", "OnDeleteCVGroup");
                Assert.Equal(0L, site.Scalar("SELECT COUNT(*) FROM CodeViolationGroup WHERE Code = @p0", "C3"));
            }
        }
    }
}
