/*
 * Drives the CSV and RSLog import wizards from the ribbon's import commands, setting
 * launcher.OnShow to a handler that fills the wizard pages' view models and calls their forward
 * and finish steps with CancelEventArgs as a user would. The first CSV import saves its settings
 * as a column template, which the second import then selects, so the two must run in this order
 * inside one workspace. The RSLog import adds a borehole to the same project, and the pole counts
 * accumulate across all three imports. Two smaller tests check the traverse page's column
 * numbering for another traverse type and an extra column's descriptor round trip through a grid
 * member name.
 */
using System.ComponentModel;
using System.IO;
using DipsAPI;
using DipsProject.ImportCSV;
using DipsProject.ImportRSLog;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A CSV file imported through the import wizard's pages as the ribbon's Import CSV command
/// opens them, first as a new file whose settings are saved as a column template (a row the
/// wizard's validation refuses is refused), then through that template; an RSLog file imported
/// through the Import RSLog wizard.
/// </summary>
[Collection("Workspace")]
public class JobImportTests
{
    [Fact]
    public void CsvWithColumnTemplateAndRSLogFileBecomePolesOfTheProject()
    {
        // Every file written by this test goes into this temporary subdirectory, which is removed
        // with its contents at the end.
        string dir = Directory.CreateTempSubdirectory("JobImport").FullName;
        // Writes the text to a file in the temporary directory and returns its full path, which is
        // what HandleOpenFileList takes.
        string Write(string name, string text) { var f = Path.Combine(dir, name); File.WriteAllText(f, text); return f; }
        // A GUID in "N" format makes the template name unique to this run; the finally block
        // removes only templates with this name.
        string template = $"Job import {Guid.NewGuid():N}";
        JobOrientationDataTests.WithWorkspace(Path.Combine(dir, "launcher-file"), (ws, project, launcher) =>
        {
            try
            {
                // First import: new file settings; traverse and discontinuity files with a header row, semicolon-delimited.
                launcher.OnShow = vm =>
                {
                    // The summary dialog is shown after the wizard; on this import it is told to
                    // save a template under the run's name, and the handler returns because it is
                    // not a wizard.
                    if (vm is ImportSummaryDialogVM summary) { summary.IsSavingTemplate = true; summary.NewTemplateName = template; return; }
                    var wizard = Assert.IsType<WizardUCVM>(vm);
                    // The traverse page is the wizard's second page, and the discontinuities page
                    // is taken as its last page.
                    var traverse = Assert.IsType<ImportCSVTraverseDataVM>(wizard.Pages[1]);
                    var discontinuities = Assert.IsType<ImportCSVDiscontinuitiesDataVM>(wizard.Pages[^1]);
                    traverse.selectedDelimiter = Delimiter.Semicolon;
                    // The chained assignment turns all three optional traverse column groups off,
                    // so only name, latitude, longitude and elevation are read.
                    traverse.IncludeXYZ = traverse.IncludeComments = traverse.IncludeDeclination = false;
                    traverse.HandleOpenFileList([Write("t1.csv", "Name;Lat;Long;Elev\nT1;49.2;-123.1;100\n")]);
                    // The header is the file's first line, so reading starts at the second line.
                    traverse.startRow = 2;
                    var next = new CancelEventArgs();
                    // A page that accepts its input leaves Cancel false; the launcher's errors are
                    // joined into the assertion message to show why it did not.
                    traverse.OnGoForward(next);
                    Assert.False(next.Cancel, string.Join("\n", launcher.Errors));

                    discontinuities.selectedDelimiter = Delimiter.Semicolon;
                    discontinuities.IncludeXYZ = discontinuities.IncludePersistence = false;
                    // The new single-parameter column is the last one in the list; it is named
                    // Roughness and mapped to the fifth delimited field, "Rough", counted from 1.
                    discontinuities.addSingleParameterCommand.Execute(null);
                    var custom = discontinuities.columns[^1];
                    custom.parameterName = "Roughness";
                    custom.assignedColumn1Based = 5;
                    // The second data row's dip is written with a letter O in place of a zero, so
                    // that cell is not a number.
                    string discFile = Write("d1.csv", "Traverse;Dip;DipDir;Qty;Rough\nT1;40;120;1;smooth\nT1;6O;200;2;rough\n");
                    discontinuities.HandleOpenFileList([discFile]);
                    discontinuities.startRow = 2;
                    var finish = new CancelEventArgs();
                    discontinuities.OnFinish(finish);
                    // The refused row sets Cancel and reports exactly one error naming the Dip
                    // column and the row.
                    Assert.True(finish.Cancel);
                    Assert.Equal("Error: Dip (°) is not numeric on row 2", Assert.Single(launcher.Errors));
                    // Clearing the errors keeps the Assert.Empty after the command from seeing the
                    // expected refusal.
                    launcher.Errors.Clear();
                    // The file is rewritten at the same path, so the page's file list still points
                    // at it and a second OnFinish reads the corrected dip.
                    File.WriteAllText(discFile, "Traverse;Dip;DipDir;Qty;Rough\nT1;40;120;1;smooth\nT1;60;200;2;rough\n");
                    finish = new CancelEventArgs();
                    discontinuities.OnFinish(finish);
                    Assert.False(finish.Cancel, string.Join("\n", launcher.Errors));
                };
                ws.projectCommands!.ImportCSVCommand.Execute(null);
                Assert.Empty(launcher.Errors);
                // The template saved through the summary dialog is now listed by the project's
                // template provider.
                Assert.Contains(project.CSVTemplatesProvider!.Templates, t => t.Name == template);

                // Second import: from the saved template, which brings the delimiter, header row and the Roughness column.
                launcher.OnShow = vm =>
                {
                    // The summary dialog is left at its defaults here, so this import saves no
                    // further template.
                    if (vm is ImportSummaryDialogVM) return;
                    var wizard = Assert.IsType<WizardUCVM>(vm);
                    var settings = Assert.IsType<ImportCSVSettingsVM>(wizard.Pages[0]);
                    // No delimiter or start row is set on this import's pages; the checks on T2's
                    // elevation, custom column and raw data show they came from the selected
                    // template.
                    settings.SelectedTemplate = settings.savedTemplates.Single(t => t.Name == template);
                    settings.IsImportFromTemplate = true;
                    var traverse = Assert.IsType<ImportCSVTraverseDataVM>(wizard.Pages[1]);
                    var discontinuities = Assert.IsType<ImportCSVDiscontinuitiesDataVM>(wizard.Pages[^1]);
                    traverse.HandleOpenFileList([Write("t2.csv", "Name;Lat;Long;Elev\nT2;49.3;-123.2;110\n")]);
                    var next = new CancelEventArgs();
                    traverse.OnGoForward(next);
                    discontinuities.HandleOpenFileList([Write("d2.csv", "Traverse;Dip;DipDir;Qty;Rough\nT2;30;10;1;planar\n")]);
                    var finish = new CancelEventArgs();
                    discontinuities.OnFinish(finish);
                    // Both the forward step and the finish step must have been accepted.
                    Assert.False(next.Cancel || finish.Cancel, string.Join("\n", launcher.Errors));
                };
                ws.projectCommands!.ImportCSVCommand.Execute(null);
                Assert.Empty(launcher.Errors);
                var sets = project.entityManager.OrientationDataSets.GetAllTrackedStates.Select(s => s.Value).ToList();
                var t2 = Assert.Single(sets, s => s.Name == "T2");
                Assert.Equal(110, t2.GlobalPosition.Elevation);
                Assert.Equal("Roughness", Assert.Single(t2.DiscontinuityExtraColumns.CustomColumns).Descriptor.DataName);
                Assert.Equal("planar", Assert.Single(t2.DiscontinuityList).ExtraData.RawData[0]);
                // Three discontinuities in all: two from d1.csv for T1 after the correction and
                // one from d2.csv for T2.
                Assert.Equal(3, sets.Where(s => s.Name is "T1" or "T2").Sum(s => s.DiscontinuityList.Count));
                // The processed pole grid is expected to reach three poles, one for each imported
                // discontinuity.
                JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == 3);

                // An RSLog project file: a plumb hole with two discontinuities and their extra columns.
                string rslog = Write("log.json", """
                    [{"project": {"id": "p1", "title": "Pit", "unitSystem": "Metric", "totalTestholes": 1},
                      "boreholes": [{"name": "BH1", "verticalityType": "Simple Plumbness", "trendAzimuth": 90, "plunge": 60, "depth": 30,
                        "discontinuities": [{"depth": 5, "alpha": 40, "beta": 100, "jconRMR76": "20", "defectType": "Joint"},
                                            {"depth": 9, "alpha": 70, "beta": 250, "jconRMR76": "10", "defectType": "Fault"}]}]}]
                    """);
                // The RSLog wizard's first three pages are taken as the import method, the project
                // selection and the test hole selection.
                launcher.OnShow = vm =>
                {
                    var wizard = Assert.IsType<WizardUCVM>(vm);
                    var method = Assert.IsType<ImportRSLogImportMethodVM>(wizard.Pages[0]);
                    var projects = Assert.IsType<ImportRSLogProjectSelectionVM>(wizard.Pages[1]);
                    var holes = Assert.IsType<ImportRSLogTestHoleSelectionVM>(wizard.Pages[2]);
                    method.ImportFromRSLogProjectFile = true;
                    method.Filename = rslog;
                    // The same CancelEventArgs is passed to both forward steps, so a Cancel set by
                    // either one remains true when it is checked.
                    var next = new CancelEventArgs();
                    method.OnGoForward(next);
                    // The file holds a single project, which Single requires and selects.
                    projects.SelectedProject = projects.ProjectList.Single();
                    projects.OnGoForward(next);
                    Assert.False(next.Cancel, string.Join("\n", launcher.Errors));
                    DipsApp.Views.TestHolePage.Join(holes, () => { });
                    holes.OnFinish(next);
                };
                ws.projectCommands!.ImportRSLogCommand.Execute(null);
                // Even a successful import reports through the launcher's message list: one
                // summary line counting the data sets imported.
                Assert.Equal("Import RSLog: 1 out of 1 orientation data sets were successfully imported.", Assert.Single(launcher.Errors));
                var bh1 = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single(s => s.Value.Name == "BH1").Value;
                // The first raw extra value of each BH1 discontinuity holds its jconRMR76 string,
                // in the file's order.
                Assert.Equal(["20", "10"], bh1.DiscontinuityList.Select(d => d.ExtraData.RawData[0]));
                // Five poles: the three CSV discontinuities plus the two from the borehole.
                JobOrientationDataTests.Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Count() == 5);
            }
            finally
            {
                // ToList copies the matches first, so the provider's collection is not enumerated
                // while templates are removed from it.
                foreach (var t in project.CSVTemplatesProvider!.Templates.Where(t => t.Name == template).ToList())
                    project.CSVTemplatesProvider.Remove(t);
            }
        });
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Choosing another traverse type numbers the traverse page's columns for that type, in the
    /// order of its example file (the orientation columns before Latitude), not at the old type's numbers.
    /// </summary>
    [Fact]
    public void ATraverseTypeWithOrientationNumbersItsColumnsInTurn()
    {
        // The launcher file path gets a fresh GUID-named location in the temp directory; this test
        // writes no data files.
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobImport-{Guid.NewGuid():N}"), (ws, project, launcher) =>
        {
            List<string> columns = [];
            launcher.OnShow = vm =>
            {
                var wizard = Assert.IsType<WizardUCVM>(vm);
                var settings = Assert.IsType<ImportCSVSettingsVM>(wizard.Pages[0]);
                // Choosing the linear scanline traverse type renumbers the traverse page's columns
                // before they are read.
                settings.selectedTraverseType = settings.traverseTypes.Single(t => t.orientationDataType == OrientationDataTypeVM.LinearScanline);
                // Each column is recorded as its 1-based number followed by its name, read after
                // the type change.
                columns = Assert.IsType<ImportCSVTraverseDataVM>(wizard.Pages[1]).columns.Select(c => $"{c.assignedColumn1Based} {c.parameterName}").ToList();
            };
            ws.projectCommands!.ImportCSVCommand.Execute(null);
            // Only the first six columns are compared: Trend and Plunge take 2 and 3, ahead of
            // Latitude at 4.
            Assert.Equal(["1 Traverse", "2 Trend", "3 Plunge", "4 Latitude", "5 Longitude", "6 Elevation"], columns.Take(6));
        });
    }

    /// <summary>
    /// Imported extra columns typed String, Integer or Double (RSLog, legacy files, a column added in
    /// the grid) keep their type through the grid's member name, so their cells are found again.
    /// </summary>
    [Theory]
    [InlineData(eDataType.String)]
    [InlineData(eDataType.Integer)]
    [InlineData(eDataType.Double)]
    public void AnExtraColumnKeepsItsTypeThroughTheGridsMemberName(eDataType type)
    {
        var descriptor = new DataDescriptor(new DataIdentifier("Defect Type"), type);
        // The descriptor is turned into a grid member name and parsed back; it must equal the
        // original, its data type included.
        Assert.Equal(descriptor, BindingStyleDynamicObjectCustomDataHelper.FromString(BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(descriptor)));
    }
}
