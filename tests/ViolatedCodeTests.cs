/*
 * Tests the violated code grid applet contained in a parent viewer, along with the applets it
 * opens: the record popup and its search, the edit popup, the status update window, and delete.
 * Each site is seeded with two cases and their violations. Rights are access paths built from two
 * prefixes, and each status right ends in the case status it covers. Viewer builds the parent
 * delegate, whose applet id decides which record's violations the grid lists and whose Calls the
 * tests read. The last test renders the edit page through ASP.NET in this process.
 */
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
    public class ViolatedCodeTests
    {
        /// <summary>
        /// A right is this prefix followed by Add, Update, Delete or View Code Violations.
        /// </summary>
        private const string m_BASE = "CDR/Code Enforcement/Case/View Case/View Code Violations/";
        /// <summary>
        /// Each status right is this prefix, an action, then /Status/ and the case status it
        /// covers.
        /// </summary>
        private const string m_STATUS = "CDR/Code Enforcement/Status Codes/Case/View Case/View Code Violations/";

        /// <summary>
        /// Case 1 (Housing, OPEN) with inspection 1 and review 1, case 2 (Commercial, OPEN); group ZN
        /// linked to Housing with ZN-1 in force and ZN-2 expired, group FR linked to Commercial with
        /// FR-1; a rule moves Housing cases from OPEN to VIOLATION; violated code 1 on the case, 2 on
        /// the inspection, 3 on the review.
        /// </summary>
        private static TestSite NewSite(params object[] rights)
        {
            // In the new database, keys follow insert order: cases 1 and 2, inspection 1, review
            // 1, and violated codes 1 to 3, which the tests use as plain numbers.
            TestSite site = new TestSite(rights);
            site.Db.Execute("INSERT INTO StatusCode (Code) VALUES (@p0), (@p1), (@p2)", "OPEN", "VIOLATION", "CORRECTED");
            site.Db.Execute("INSERT INTO CaseType (CaseType) VALUES (@p0), (@p1)", "Housing", "Commercial");
            site.Db.Execute("INSERT INTO \"Case\" (CaseType, CaseInfoStatus) VALUES (@p0, @p1), (@p2, @p3)", 1, "OPEN", 2, "OPEN");
            site.Db.Execute("INSERT INTO Inspection (\"Case\") VALUES (@p0)", 1);
            site.Db.Execute("INSERT INTO Review (\"Case\") VALUES (@p0)", 1);
            site.Db.Execute("INSERT INTO CaseStatusRule (CaseType, Status, NextStatus) VALUES (@p0, @p1, @p2)", 1, "OPEN", "VIOLATION");
            site.Db.Execute("INSERT INTO CodeViolationGroup (Code) VALUES (@p0), (@p1)", "ZN", "FR");
            site.Db.Execute("INSERT INTO CaseTypeCodeViolationGroup (CaseType, CodeViolationGroup) VALUES (@p0, @p1), (@p2, @p3)", 1, "ZN", 2, "FR");
            // ZN-2 has a past expire date, so it drops out of a search for codes in force.
            site.Db.Execute("INSERT INTO CodeViolation (Code, CodeViolationGroup, Description, ExpireDate) VALUES "
                + "(@p0, @p1, @p2, NULL), (@p3, @p4, @p5, @p6), (@p7, @p8, @p9, NULL)", "ZN-1", "ZN", "Fence", "ZN-2", "ZN", "Shed", "2001-01-01 00:00:00", "FR-1", "FR", "Exit");
            // The first comment holds a doubled break; the status test expects it as a single
            // break in front of the appended text.
            site.Db.Execute("INSERT INTO ViolatedCode (\"Case\", Inspection, ReviewKey, ViolationCode, Comments) VALUES "
                + "(@p0, NULL, NULL, @p1, @p2), (@p3, @p4, NULL, @p5, NULL), (@p6, NULL, @p7, @p8, NULL)", 1, "ZN-1", "Seen<br><br>Told", 1, 1, "ZN-1", 1, 1, "ZN-2");
            return site;
        }

        private static TestSite FullRights()
        {
            // Grants all four actions, but status rights only for OPEN, so they no longer apply
            // once a case moves to another status, as the new-key test shows.
            return NewSite(m_BASE + "Add", m_BASE + "Update", m_BASE + "Delete", m_BASE + "View Code Violations",
                m_STATUS + "Add/Status/OPEN", m_STATUS + "Update/Status/OPEN", m_STATUS + "Delete/Status/OPEN", m_STATUS + "View/Status/OPEN");
        }

        private static AppletDelegate Viewer(string strAppletId)
        {
            // The applet id picks the record: CASEVIEWER lists all three of case 1's violations,
            // the inspection viewer only key 2, and the review viewer only key 3.
            AppletDelegate parent = new AppletDelegate(strAppletId);
            parent.Properties["BaseAccessPath"] = "CDR/Code Enforcement/Case/View Case/";
            parent.Properties["AccessType"] = "InfoViewer";
            return parent;
        }

        private static string Keys(GridState grid)
        {
            // Joins row keys in grid order, e.g. "1,2,3".
            return string.Join(",", grid.Rows.Select(r => r.Key));
        }

        private static string Status(TestSite site, int nCase)
        {
            return (string)site.Scalar("SELECT CaseInfoStatus FROM \"Case\" WHERE CaseKey = @p0", nCase);
        }

        [Fact]
        public void GridListsTheRecordsViolationsWithTheParentsRights()
        {
            using (TestSite site = FullRights())
            {
                AppletDelegate parent = Viewer("CASEVIEWER");
                site.Host.StartContained<ViolatedCodeGridApplet>(parent, 1);
                VisualApplet applet = site.Host.Current;
                GridState grid = site.Host.Grid("grdViolatedCode");
                Assert.Equal("1,2,3", Keys(grid));
                Assert.True(grid.CanAdd && grid.CanEdit && grid.CanDelete);
                Assert.Contains("ShowControl(grdViolatedCode, True)", site.Commands());
                // The case viewer's parent gets SetStatusAfterReload, while the inspection
                // viewer's parent gets ReloadCaseCodeViolationsGrid.
                Assert.Equal(new[] { "SetStatusAfterReload" }, parent.Calls);
                Assert.True(applet.FindControl("ttUpdateStatus").Visible);
            }
            using (TestSite site = FullRights())
            {
                AppletDelegate parent = Viewer("CASEINSPECTIONVIEWER");
                site.Host.StartContained<ViolatedCodeGridApplet>(parent, 1);
                VisualApplet applet = site.Host.Current;
                Assert.Equal("2", Keys(site.Host.Grid("grdViolatedCode")));
                Grid grid = (Grid)applet.FindControl("grdViolatedCode");
                // An inspection grid always hides the review key column and keeps the inspection
                // key column.
                Assert.True(grid.Columns.Single(c => c.ID == "gcReviewKey").HideAlways);
                Assert.False(grid.Columns.Single(c => c.ID == "gcInspKey").HideAlways);
                Assert.Equal(new[] { "ReloadCaseCodeViolationsGrid" }, parent.Calls);
                Assert.False(applet.FindControl("ttUpdateStatus").Visible);
            }
            // Rights for Add and for status VIOLATION alone, while case 1 is OPEN, give no add,
            // edit or delete, and the grid is hidden.
            using (TestSite site = NewSite(m_BASE + "Add", m_STATUS + "Add/Status/VIOLATION"))
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEREVIEWVIEWER"), 1);
                GridState grid = site.Host.Grid("grdViolatedCode");
                Assert.Equal("3", Keys(grid));
                Assert.False(grid.CanAdd || grid.CanEdit || grid.CanDelete);
                Assert.Contains("ShowControl(grdViolatedCode, False)", site.Commands());
            }
        }

        [Fact]
        public void NewKeyReloadsTheGridAndItsRights()
        {
            using (TestSite site = FullRights())
            {
                // Violated code 4 belongs to case 2; moving case 2 to VIOLATION after the start
                // takes it outside the OPEN rights.
                site.Db.Execute("INSERT INTO ViolatedCode (\"Case\", ViolationCode) VALUES (@p0, @p1)", 2, "FR-1");
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                site.Db.Execute("UPDATE \"Case\" SET CaseInfoStatus = @p0 WHERE CaseKey = @p1", "VIOLATION", 2);
                // LoadKey hands the open grid case 2, which reloads both its rows and its rights.
                site.Host.LoadKey(2);
                GridState grid = site.Host.Grid("grdViolatedCode");
                Assert.Equal("4", Keys(grid));
                Assert.False(grid.CanEdit);
                Assert.EndsWith("ShowControl(grdViolatedCode, False)\nSetControlAttribute(lblUpdateStatus, Visible, False)", site.Commands());
            }
        }

        [Fact]
        public void RecordCodeViolationsSearchesCodesValidForTheCaseType()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                site.Host.Raise("AddViolatedCode");
                Assert.IsType<ViolatedCodePopupApplet>(site.Host.Current);
                Assert.Contains("OpenModalWindow(/RecordCodeViolations.aspx, Record Code Violations)", site.Commands());
                GridState search = site.Host.Grid("gdSearch");
                // The first search lists codes in force from groups linked to case 1's type,
                // Housing: ZN-1, but neither the expired ZN-2 nor FR-1 of the Commercial group.
                Assert.Equal("ZN-1", Keys(search));

                site.Host.Post("ckEffectiveOnly", false);
                site.Host.Raise("OnClickSearch");
                Assert.Equal("ZN-1,ZN-2", Keys(search));

                // ? and % work as patterns: ZN-? matches both ZN codes, and Sh% narrows the
                // description to Shed.
                site.Host.Post("ebCodeViol", "ZN-?");
                site.Host.Post("ebDescription", "Sh%");
                site.Host.Raise("OnClickSearch");
                Assert.Equal("ZN-2", Keys(search));

                site.Host.Post("ebCodeViol", "ZN-2");
                site.Host.Post("ebDescription", "Shed");
                site.Host.Post("ebCVGroup", "ZN");
                site.Host.Raise("OnClickSearch");
                Assert.Equal("ZN-2", Keys(search));

                // FR-1 exists, but its group is linked only to Commercial, so nothing is found for
                // case 1.
                site.Host.Post("ebCodeViol", "FR-1");
                site.Host.Post("ebDescription", "");
                site.Host.Post("ebCVGroup", "");
                site.Host.Raise("OnClickSearch");
                Assert.Equal("", Keys(search));
            }
        }

        [Fact]
        public void SavingSelectedCodesStoresThemListsThemAndMovesTheCaseStatus()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                site.Host.Raise("AddViolatedCode");
                site.Host.Raise("OnClickRecordCodeViolationSaveAndClose");
                // Saving with no row chosen is refused with a message on the search grid.
                Assert.EndsWith("ValidationMsg(gdSearch, Select at least one row of the grid.)", site.Commands());

                site.Host.Post("ckEffectiveOnly", false);
                site.Host.Raise("OnClickSearch");
                site.Host.Grid("gdSearch").PostSelected("ZN-1", "ZN-2");
                site.Host.Post("ebLocation", "Backyard");
                site.Host.Post("ebStatus", "OPEN");
                // Stores one row per chosen code with the posted location and status, keeps the
                // popup open, and lists the saved rows by position, 0 and 1.
                site.Host.Raise("SaveViolatedCode");
                Assert.Equal("ZN-1|Backyard|OPEN,ZN-2|Backyard|OPEN", string.Join(",", site.Db.Query(
                    "SELECT ViolationCode || '|' || Location || '|' || ViolationStatus FROM ViolatedCode WHERE CaseInspectionCodeViolationKey > @p0", new object[] { 3 })
                    .Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
                Assert.Equal("0,1", Keys(site.Host.Grid("gdCodeViolation")));
                Assert.Equal("ZN-2", site.Host.Grid("gdCodeViolation").Rows[1].Cells["gcSavedCodeViol"].Value);
                // The Housing rule moves case 1 from OPEN to VIOLATION.
                Assert.Equal("VIOLATION", Status(site, 1));

                site.Host.Grid("gdSearch").PostSelected("ZN-1");
                site.Host.Raise("OnClickRecordCodeViolationSaveAndClose");
                Assert.IsType<ViolatedCodeGridApplet>(site.Host.Current);
                // Save and close stores ZN-1 again as key 6, returns to the grid, and lists the
                // three new rows.
                Assert.Equal("1,2,3,4,5,6", Keys(site.Host.Grid("grdViolatedCode")));
            }
        }

        [Fact]
        public void ViolationsRecordedFromAnInspectionOrReviewBelongToItAndItsCase()
        {
            foreach (string strViewer in new[] { "CASEINSPECTIONRECORDRESULT", "CASEREVIEWRECORDRESULT" })
            {
                using (TestSite site = FullRights())
                {
                    AppletDelegate parent = Viewer(strViewer);
                    site.Host.StartContained<ViolatedCodeGridApplet>(parent, 1);
                    site.Host.Raise("AddViolatedCode");
                    site.Host.Grid("gdSearch").PostSelected("ZN-1");
                    site.Host.Raise("OnClickRecordCodeViolationSaveAndClose");
                    // Row 4 keeps case 1 and gets key 1 of the inspection or review; the text
                    // joins case, review and inspection, with '' standing for NULL.
                    Assert.Equal(strViewer.Contains("INSPECTION") ? "1||1" : "1|1|", site.Scalar(
                        "SELECT \"Case\" || '|' || IFNULL(ReviewKey, '') || '|' || IFNULL(Inspection, '') FROM ViolatedCode WHERE CaseInspectionCodeViolationKey = @p0", 4));
                    // The grid lists the parent's own earlier violation next to the new one.
                    Assert.Equal(strViewer.Contains("INSPECTION") ? "2,4" : "3,4", Keys(site.Host.Grid("grdViolatedCode")));
                    Assert.Equal("ReloadCaseCodeViolationsGrid", parent.Calls.Last());
                    Assert.Equal("VIOLATION", Status(site, 1));
                }
            }
        }

        [Fact]
        public void CaseWithoutAMatchingRuleKeepsItsStatus()
        {
            using (TestSite site = FullRights())
            {
                // Case 2 is Commercial, and the only status rule is for Housing.
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 2);
                site.Host.Raise("AddViolatedCode");
                site.Host.Grid("gdSearch").PostSelected("FR-1");
                site.Host.Raise("OnClickRecordCodeViolationSaveAndClose");
                Assert.Equal(1L, site.Scalar("SELECT COUNT(*) FROM ViolatedCode WHERE \"Case\" = @p0", 2));
                Assert.Equal("OPEN", Status(site, 2));
            }
        }

        [Fact]
        public void EditShowsTheViolationAndStoresTheChange()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                // The location changes in the database after the grid has loaded, so the popup's
                // value is expected to come from the stored row.
                site.Db.Execute("UPDATE ViolatedCode SET Location = @p0 WHERE CaseInspectionCodeViolationKey = @p1", "Front", 2);
                // EditViolatedCode takes the violated code key as its argument.
                site.Host.Raise("EditViolatedCode", 2);
                Assert.Contains("OpenModalWindow(/ViolatedCodePopup.aspx, Edit Code Violation)", site.Commands());
                Assert.Equal("ZN-1", site.Host.Value("EditBox1"));
                Assert.Equal("Front", site.Host.Value("EditBox2"));

                site.Host.Post("EditBox2", "Side yard");
                site.Host.Raise("SaveViolatedCode");
                Assert.Equal("Side yard", site.Scalar("SELECT Location FROM ViolatedCode WHERE CaseInspectionCodeViolationKey = @p0", 2));
                Assert.IsType<ViolatedCodeGridApplet>(site.Host.Current);
                // Row 1 of the reloaded grid is key 2.
                Assert.Equal("Side yard", site.Host.Grid("grdViolatedCode").Rows[1].Cells["gcLocation"].Value);
            }
        }

        [Fact]
        public void CloseLeavesNoSessionEntry()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                site.Host.Raise("AddViolatedCode");
                ViolatedCodePopupApplet popup = (ViolatedCodePopupApplet)site.Host.Current;
                // The test plants the entry the popup keys by its instance id, to check that
                // closing removes it.
                site.Host.Session[popup.VContext.InstanceId + "_SOURCE"] = "ebCodeViol";
                site.Host.Raise("OnCloseCondition");
                Assert.IsType<ViolatedCodeGridApplet>(site.Host.Current);
                Assert.True(popup.IsClosed);
                Assert.Empty(site.Host.Session);
            }
        }

        [Fact]
        public void DeleteRemovesTheFirstDeletedKey()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                // PostDeleted marks key 2, and only that row is removed.
                site.Host.Grid("grdViolatedCode").PostDeleted(2);
                site.Host.Raise("DeleteViolatedCode");
                Assert.Equal("1,3", Keys(site.Host.Grid("grdViolatedCode")));
                Assert.Equal(2L, site.Scalar("SELECT COUNT(*) FROM ViolatedCode"));
            }
        }

        [Fact]
        public void UpdateStatusSetsEverySelectedViolationAndAppendsComments()
        {
            using (TestSite site = FullRights())
            {
                site.Host.StartContained<ViolatedCodeGridApplet>(Viewer("CASEVIEWER"), 1);
                site.Host.Raise("OnClickUpdateStatus");
                // With no rows chosen, the request is refused with a validation message on the
                // grid.
                Assert.EndsWith("ValidationMsg(grdViolatedCode, Select at least one row of the grid.)", site.Commands());

                site.Host.Grid("grdViolatedCode").PostSelected(1, 2);
                site.Host.Raise("OnClickUpdateStatus");
                Assert.IsType<CaseUpdateCodeViolationStatusApplet>(site.Host.Current);
                site.Host.Post("ebStatusCode", "CORRECTED");
                site.Host.Post("ebStatusDate", "2026-03-04");
                site.Host.Post("ebComments", "Fixed");
                // OK sets status and date on both chosen rows and appends the new comment after a
                // double break; row 3 is left alone.
                site.Host.Raise("OnClickOK");

                // Sorting by the joined text puts the Seen row first; row 3's NULL status makes
                // its whole text NULL, which joins as an empty item and leaves the trailing comma.
                Assert.Equal("CORRECTED|2026-03-04 00:00:00|Seen<br>Told<br><br>Fixed,CORRECTED|2026-03-04 00:00:00|Fixed,", string.Join(",", site.Db.Query(
                    "SELECT ViolationStatus || '|' || StatusDateTime || '|' || Comments FROM ViolatedCode ORDER BY 1 DESC", new object[0])
                    .Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
                Assert.Equal("VIOLATION", Status(site, 1));
                Assert.Equal("CORRECTED", site.Host.Grid("grdViolatedCode").Rows[0].Cells["gcStatus"].Value);
            }
        }

        [Fact]
        public void EditPageRendersThroughAspNet()
        {
            using (TestSite site = new TestSite())
            {
                // Create builds an ASP.NET application host over the src web root, whose bin
                // folder must hold the needed assemblies; the site supplies only its WebRoot here.
                string strHtml = PageHost.Create(site.WebRoot).Render("ViolatedCodePopup.aspx");
                Assert.Contains("<title>Edit Code Violation</title>", strHtml);
                Assert.Contains("id=\"EditBox2\"", strHtml);
                Assert.Contains("id=\"HTMLComments1\"", strHtml);
            }
        }
    }
}
