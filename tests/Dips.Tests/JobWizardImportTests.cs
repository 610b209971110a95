/*
 * Tests each import by giving the launcher an OnShow handler that works the wizard dialog page by
 * page when the import command shows it, then checks the project's orientation data sets once the
 * command returns. InFolder makes a fresh temporary folder and workspace, and hands the test a
 * Write function that puts input files there. Errors raised during the import are collected in
 * launcher.Errors, so the tests both assert on them and print them when Next or Finish fails. Xlsx
 * builds a one-sheet workbook from semicolon-separated text, so the import can read Excel input
 * without a spreadsheet library.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using DipsApp.Views;
using DipsProject;
using DipsAPI;
using DipsProject.ImportCSV;
using DipsProject.ImportRSLog;
using DipsProject.ViewModels;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Import CSV and Import RSLog driven as WizardUC drives them: from the page the wizard shows first,
/// through the wizard's own Next and Finish (the buttons enabled by each page), and, for RSLog, the
/// test-hole page joined as its view joins it.
/// </summary>
[Collection("Workspace")]
public class JobWizardImportTests
{
    /// <summary>
    /// A curved borehole: its survey page reads and checks its rows on Next (a row naming a traverse
    /// the traverse page did not read keeps the wizard on the page), and the survey becomes the hole's.
    /// </summary>
    [Fact]
    public void ImportCsvOfACurvedBoreholeThroughTheWizardsNextAndFinish()
    {
        // Write creates each input file inside the test's own folder and returns its full path,
        // which is then passed to the page's HandleOpenFileList.
        InFolder((Write, ws, project, launcher) =>
        {
            // OnShow runs for every dialog the import command shows, including the summary dialog
            // that follows the wizard.
            launcher.OnShow = vm =>
            {
                // Returning early on the summary dialog keeps the IsType assert below from failing
                // on it.
                if (vm is ImportSummaryDialogVM) return;
                var wizard = Assert.IsType<WizardUCVM>(vm);
                // Checks the page's CanNext first, as the wizard's Next button would, then that
                // Next actually moves on; on failure the message lists the launcher's errors.
                void Next() { Assert.True(wizard.SelectedItem!.CanNext); Assert.True(wizard.Next(), string.Join("\n", launcher.Errors)); }

                var settings = Assert.IsType<ImportCSVSettingsVM>(wizard.SelectedItem);
                // Picking the curved-borehole type adds a survey page between the traverse and
                // discontinuities pages; with the default type (as in the xlsx test) Next leads
                // from traverse straight to discontinuities.
                settings.selectedTraverseType = settings.traverseTypes.Single(t => t.orientationDataType == OrientationDataTypeVM.CurvedBoreholeTeleviewer);
                Next();
                var traverse = Assert.IsType<ImportCSVTraverseDataVM>(wizard.SelectedItem);
                traverse.selectedDelimiter = Delimiter.Semicolon;
                traverse.IncludeXYZ = traverse.IncludeComments = traverse.IncludeDeclination = false;
                traverse.HandleOpenFileList([Write("t.csv", "Name;Lat;Long;Elev\nBH1;49.2;-123.1;100\n")]);
                // Row 1 of each file is the header, so reading starts at row 2.
                traverse.startRow = 2;
                Next();
                var survey = Assert.IsType<ImportCSVSurveyDataVM>(wizard.SelectedItem);
                survey.selectedDelimiter = Delimiter.Semicolon;
                // The second survey row names BH2, which the traverse file never lists, so the
                // Next below must refuse.
                string surveyFile = Write("s.csv", "Hole;Distance;Trend;Plunge\nBH1;0;90;60\nBH2;30;100;55\n");
                survey.HandleOpenFileList([surveyFile]);
                survey.startRow = 2;
                // A refused Next returns false and leaves the same survey page selected.
                Assert.False(wizard.Next());
                Assert.Same(survey, wizard.SelectedItem);
                Assert.StartsWith("Invalid Traverse References: The following traverses are referenced in survey data but don't exist:\nBH2", Assert.Single(launcher.Errors));
                // Cleared so that the later Assert.Empty checks only errors from the rest of the
                // import.
                launcher.Errors.Clear();
                // The file is rewritten at the same path, without being added again, and the next
                // Next accepts it; so the page reads its rows when Next is pressed, not when the
                // file is added.
                File.WriteAllText(surveyFile, "Hole;Distance;Trend;Plunge\nBH1;0;90;60\nBH1;30;100;55\n");
                Next();
                var discontinuities = Assert.IsType<ImportCSVDiscontinuitiesDataVM>(wizard.SelectedItem);
                discontinuities.selectedDelimiter = Delimiter.Semicolon;
                discontinuities.IncludeXYZ = discontinuities.IncludePersistence = false;
                discontinuities.HandleOpenFileList([Write("d.csv", "Hole;Dip;DipDir;Qty;Distance\nBH1;40;120;1;5\nBH1;60;200;2;12\n")]);
                discontinuities.startRow = 2;
                // CanFinish is the last page's condition for the wizard's Finish button.
                Assert.True(discontinuities.CanFinish);
                Assert.True(wizard.Finish(), string.Join("\n", launcher.Errors));
            };
            ws.projectCommands!.ImportCSVCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            var bh1 = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single(s => s.Value.Name == "BH1").Value;
            Assert.Equal(eOrientationDataType.CurvedBoreholeTeleviewer, bh1.OrientationDataType);
            // Survey distances 0 and 30 come from the corrected survey file, and 5 and 12 from the
            // discontinuity rows, all now on BH1.
            Assert.Equal([0.0, 30.0], bh1.SurveyList.Select(s => s.Distance));
            Assert.Equal([5.0, 12.0], bh1.DiscontinuityList.Select(d => d.Distance));
        });
    }

    /// <summary>
    /// An Excel workbook on the discontinuities page: its first sheet is previewed and imported as a
    /// text file's rows are, without the formatted empty rows after its data, and its discontinuities
    /// become the traverse's poles.
    /// </summary>
    [Fact]
    public void ImportAnXlsxWorkbookThroughTheWizardsNextAndFinish()
    {
        InFolder((Write, ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                if (vm is ImportSummaryDialogVM) return;
                var wizard = Assert.IsType<WizardUCVM>(vm);
                // The settings page is left at its default type, so one Next goes to the traverse
                // page.
                Assert.True(wizard.Next());
                var traverse = Assert.IsType<ImportCSVTraverseDataVM>(wizard.SelectedItem);
                traverse.selectedDelimiter = Delimiter.Semicolon;
                traverse.IncludeXYZ = traverse.IncludeComments = traverse.IncludeDeclination = false;
                traverse.HandleOpenFileList([Write("t.csv", "Name;Lat;Long;Elev\nT1;49.2;-123.1;100\n")]);
                traverse.startRow = 2;
                Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                var discontinuities = Assert.IsType<ImportCSVDiscontinuitiesDataVM>(wizard.SelectedItem);
                discontinuities.IncludeXYZ = discontinuities.IncludePersistence = false;
                // Xlsx fills the empty file with a workbook: a header, two data rows, then two
                // rows of formatted empty cells. No delimiter is set here; the ';' only splits
                // cells inside Xlsx.
                discontinuities.HandleOpenFileList([Xlsx(Write("d.xlsx", ""), "Traverse;Dip;DipDir;Qty\nT1;40;120;1\nT1;65.5;200;2\n;;;\n;;;")]);
                discontinuities.startRow = 2;
                // Only the two data rows are mapped; the trailing formatted empty rows are
                // dropped.
                Assert.Equal(2, discontinuities.mappedColumnDataRows.Count);
                Assert.True(wizard.Finish(), string.Join("\n", launcher.Errors));
            };
            ws.projectCommands!.ImportCSVCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            var t1 = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single(s => s.Value.Name == "T1").Value;
            // Rounding to six places keeps floating error in the Degrees conversion from failing
            // the exact comparison with 40, 120, 65.5 and 200.
            Assert.Equal([(40.0, 120.0, 1.0), (65.5, 200.0, 2.0)], t1.DiscontinuityList.Select(d => (Math.Round(d.Orientation1.Degrees, 6), Math.Round(d.Orientation2.Degrees, 6), d.Quantity)));
            // Two poles, one per row, even though the second row has quantity 2.
            JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == 2);
        });
    }

    /// <summary>
    /// A file removed from the traverse page is read no more: the file added after it is the one
    /// previewed and imported.
    /// </summary>
    [Fact]
    public void ImportCsvReadsTheFileAddedAfterARemovedOne()
    {
        InFolder((Write, ws, project, launcher) =>
        {
            launcher.OnShow = vm =>
            {
                if (vm is ImportSummaryDialogVM) return;
                var wizard = Assert.IsType<WizardUCVM>(vm);
                Assert.True(wizard.Next());
                var traverse = Assert.IsType<ImportCSVTraverseDataVM>(wizard.SelectedItem);
                traverse.selectedDelimiter = Delimiter.Semicolon;
                traverse.IncludeXYZ = traverse.IncludeComments = traverse.IncludeDeclination = false;
                traverse.HandleOpenFileList([Write("wrong.csv", "Name;Lat;Long;Elev\nT8;49.2;-123.1;100\n")]);
                // Removes wrong.csv, the only file added so far, before t.csv is added.
                traverse.removeFileCommand.Execute(null);
                traverse.HandleOpenFileList([Write("t.csv", "Name;Lat;Long;Elev\nT9;49.2;-123.1;100\n")]);
                traverse.startRow = 2;
                Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                var discontinuities = Assert.IsType<ImportCSVDiscontinuitiesDataVM>(wizard.SelectedItem);
                discontinuities.selectedDelimiter = Delimiter.Semicolon;
                discontinuities.IncludeXYZ = discontinuities.IncludePersistence = false;
                discontinuities.HandleOpenFileList([Write("d.csv", "Traverse;Dip;DipDir;Qty\nT9;40;120;1\n")]);
                discontinuities.startRow = 2;
                Assert.True(wizard.Finish(), string.Join("\n", launcher.Errors));
            };
            ws.projectCommands!.ImportCSVCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            var names = project.entityManager.OrientationDataSets.GetAllTrackedStates.Select(s => s.Value.Name).ToList();
            Assert.Contains("T9", names);
            // T8 from the removed file must not reach the project, while T9 from the file added
            // after it must.
            Assert.DoesNotContain("T8", names);
        });
    }

    /// <summary>
    /// The test-hole page imports the test holes its view shows: a checked hole without
    /// discontinuities, hidden by the page's filter, is not imported; shown again when the filter
    /// is cleared, it is among the holes the page acts on. The project page's view hides a project
    /// without test holes until its filter is cleared.
    /// </summary>
    [Fact]
    public void ImportRSLogThroughTheWizardsNextAndFinishImportsTheTestHolesShown()
    {
        InFolder((Write, ws, project, launcher) =>
        {
            // Pit has BH1 with two discontinuities and BH2 with none; Quarry reports zero test
            // holes.
            string rslog = Write("log.json", """
            [{"project": {"id": "p1", "title": "Pit", "unitSystem": "Metric", "totalTestholes": 2},
              "boreholes": [{"name": "BH1", "verticalityType": "Simple Plumbness", "trendAzimuth": 90, "plunge": 60, "depth": 30,
                             "discontinuities": [{"depth": 5, "alpha": 40, "beta": 100}, {"depth": 9, "alpha": 70, "beta": 250}]},
                            {"name": "BH2", "verticalityType": "Simple Plumbness", "trendAzimuth": 0, "plunge": 90, "depth": 10}]},
             {"project": {"id": "p2", "title": "Quarry", "unitSystem": "Metric", "totalTestholes": 0}}]
            """);
            launcher.OnShow = vm =>
            {
                var wizard = Assert.IsType<WizardUCVM>(vm);
                var method = Assert.IsType<ImportRSLogImportMethodVM>(wizard.SelectedItem);
                method.ImportFromRSLogProjectFile = true;
                method.Filename = rslog;
                Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                var projects = Assert.IsType<ImportRSLogProjectSelectionVM>(wizard.SelectedItem);
                int projectsRefreshed = 0;
                // Joined as the view joins it; the callback counts list refreshes, and the single
                // filter toggle below produces exactly one.
                ProjectPage.Join(projects, () => projectsRefreshed++);
                // By default the filter hides Quarry, which has no test holes.
                Assert.Equal(["Pit"], projects.ProjectList.Where(p => ProjectPage.IsShown(projects, p)).Select(p => p.Title));
                projects.ShowOnlyProjectsWithTestHoles = false;
                Assert.Equal(["Pit", "Quarry"], projects.ProjectList.Where(p => ProjectPage.IsShown(projects, p)).Select(p => p.Title));
                Assert.Equal(1, projectsRefreshed);
                projects.SelectedProject = projects.ProjectList[0];
                Assert.True(projects.CanNext);
                Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                var holes = Assert.IsType<ImportRSLogTestHoleSelectionVM>(wizard.SelectedItem);
                int refreshed = 0;
                // Counts refreshes of the test-hole list: the two toggles below give 2.
                TestHolePage.Join(holes, () => refreshed++);

                holes.ShowOnlyTestHolesWithDiscontinuities = false;
                // With the filter off, BH2 shows beside BH1.
                Assert.Equal(["BH1", "BH2"], holes.GetFilteredData().OfType<TestHoleChecklistItemVM>().Select(h => h.Name));
                // Turning the filter back on hides BH2 again before Finish.
                holes.ShowOnlyTestHolesWithDiscontinuities = true;
                Assert.Equal(2, refreshed);
                // Both holes stay checked, yet only BH1 is imported, because the import acts only
                // on the holes the filtered view shows.
                Assert.True(holes.TestHoleList.All(h => h.IsChecked) && holes.CanFinish);
                Assert.True(wizard.Finish());
            };
            ws.projectCommands!.ImportRSLogCommand.Execute(null);
            // The import's summary arrives through launcher.Errors; "1 out of 1" counts only the
            // one shown hole.
            Assert.Equal("Import RSLog: 1 out of 1 orientation data sets were successfully imported.", Assert.Single(launcher.Errors));
            var imported = project.entityManager.OrientationDataSets.GetAllTrackedStates.Select(s => s.Value).Where(s => s.Name.StartsWith("BH")).ToList();
            Assert.Equal([5.0, 9.0], Assert.Single(imported, s => s.Name == "BH1").DiscontinuityList.Select(d => d.Distance));
            Assert.DoesNotContain(imported, s => s.Name == "BH2");
        });
    }

    /// <summary>
    /// A test hole surveyed by a verticality log, without a trend and plunge of its own, is imported
    /// as a curved borehole whose survey is its log, read alike in a culture writing decimal commas.
    /// </summary>
    [Fact]
    public void ImportRSLogOfAHoleWithAVerticalityLogTakesTheLogAsItsSurvey()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimal commas, so this checks that the log's "12.5" and "95.5" are still
        // read with a decimal point.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            InFolder((Write, ws, project, launcher) =>
            {
                // BH3 has no trendAzimuth or plunge, only a two-station verticality log with
                // distances 0 and 12.5.
                string rslog = Write("log.json", """
                [{"project": {"id": "p1", "title": "Pit", "unitSystem": "Metric", "totalTestholes": 1},
                  "boreholes": [{"name": "BH3", "verticalityType": "Verticality Survey", "depth": 30,
                                 "boreholeSurveys": [{"type": "Verticality Log", "data": {"dataObject": [
                                     {"distance": "0", "trend": "90", "plunge": "60"}, {"distance": "12.5", "trend": "95.5", "plunge": "58"}]}}],
                                 "discontinuities": [{"depth": 5, "alpha": 40, "beta": 100}]}]}]
                """);
                launcher.OnShow = vm =>
                {
                    var wizard = Assert.IsType<WizardUCVM>(vm);
                    var method = Assert.IsType<ImportRSLogImportMethodVM>(wizard.SelectedItem);
                    method.ImportFromRSLogProjectFile = true;
                    method.Filename = rslog;
                    Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                    var projects = Assert.IsType<ImportRSLogProjectSelectionVM>(wizard.SelectedItem);
                    projects.SelectedProject = projects.ProjectList[0];
                    Assert.True(wizard.Next(), string.Join("\n", launcher.Errors));
                    // Joined as its view joins it, with a no-op callback because refreshes are not
                    // counted here.
                    TestHolePage.Join(Assert.IsType<ImportRSLogTestHoleSelectionVM>(wizard.SelectedItem), () => { });
                    Assert.True(wizard.Finish());
                };
                ws.projectCommands!.ImportRSLogCommand.Execute(null);
                Assert.Equal("Import RSLog: 1 out of 1 orientation data sets were successfully imported.", Assert.Single(launcher.Errors));
                var bh3 = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single(s => s.Value.Name == "BH3").Value;
                Assert.Equal(eOrientationDataType.CurvedBoreholeTeleviewer, bh3.OrientationDataType);
                // The survey stations are the log's distances, 0 and 12.5 rather than 0 and 125,
                // which shows the decimal point was read under de-DE.
                Assert.Equal([0.0, 12.5], bh3.SurveyList.Select(s => s.Distance));
            });
        }
        finally
        {
            // Restored in finally so that a failing assert does not leave de-DE set for later
            // tests in the collection.
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Writes at path a workbook of one sheet (the fewest parts of a SpreadsheetML package) whose rows
    /// are the lines of rows, cells split at ';', numbers kept as numbers, an empty cell formatted
    /// but without a value.
    /// </summary>
    private static string Xlsx(string path, string rows)
    {
        // Disposing the archive writes the zip's central directory and closes the file, so the
        // workbook is complete before its path is returned.
        using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
        {
            // Each entry's writer is disposed before the next CreateEntry, since an archive in
            // Create mode allows only one open entry at a time.
            void Part(string name, string xml) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(xml); }
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", rels = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            // The workbook lists one sheet, named S, whose relationship id "s" is resolved by the
            // rels part below.
            Part("xl/workbook.xml", $"""<workbook xmlns="{main}" xmlns:r="{rels}"><sheets><sheet name="S" sheetId="1" r:id="s"/></sheets></workbook>""");
            // Maps id "s" to worksheets/sheet1.xml, the part written last.
            Part("xl/_rels/workbook.xml.rels", $"""<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="s" Type="{rels}/worksheet" Target="worksheets/sheet1.xml"/></Relationships>""");
            // An empty cell becomes <c s="0"/>, styled but with no value; text that parses as an
            // invariant number becomes a <v>; anything else becomes an inline string. So
            // "T1;65.5;200;2" gives one string cell and three numeric cells, and ";;;" gives four
            // empty styled cells.
            var cells = rows.Split('\n').Select(row => "<row>" + string.Concat(row.Split(';').Select(c =>
               c.Length == 0 ? """<c s="0"/>""" : double.TryParse(c, CultureInfo.InvariantCulture, out _) ? $"<c><v>{c}</v></c>" : $"""<c t="inlineStr"><is><t>{c}</t></is></c>""")) + "</row>");
            Part("xl/worksheets/sheet1.xml", $"""<worksheet xmlns="{main}"><sheetData>{string.Concat(cells)}</sheetData></worksheet>""");
        }
        // Returning the path lets a call wrap Write directly, as in Xlsx(Write("d.xlsx", ""),
        // ...).
        return path;
    }

    /// <summary>
    /// Runs test on a new workspace beside a new folder; its first argument writes a file there and
    /// answers the file's path.
    /// </summary>
    private static void InFolder(Action<Func<string, string, string>, DipsWorkspace, Project, JobWorkspace.Launcher> test)
    {
        // Each call gets a new, uniquely named folder, so tests do not share input files.
        string dir = Directory.CreateTempSubdirectory("JobWizard").FullName;
        // File.WriteAllText overwrites, which is what lets a test rewrite a file already added to
        // a page.
        string Write(string name, string text) { var f = Path.Combine(dir, name); File.WriteAllText(f, text); return f; }
        // The workspace's launcher file path is placed inside the same folder as the test's input
        // files.
        JobOrientationDataTests.WithWorkspace(Path.Combine(dir, "launcher-file"), (ws, project, launcher) => test(Write, ws, project, launcher));
        Directory.Delete(dir, true);
    }
}
