/*
 * Each test builds a workspace with poles through JobSetsTests.WorkspaceWithPoles and opens a 2D
 * stereonet view, then sets launcher.OnShow to a handler that edits the shown dialog's view model
 * into a state its checks refuse and calls OkayAction. The command under test is executed
 * afterwards, so the handler runs while that dialog is shown. The checks then read back
 * DialogResult, the launcher's error list and the project's tracked collections. The finally
 * blocks hand the same workspace, recipient and launcher to JobWorkspace.Release.
 */
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// What a dialog's view models refuse keeps the dialog open on OK: the chart settings that their
/// validators refuse, and a set's name that its dialog's name check refuses.
/// </summary>
[Collection("Workspace")]
public class JobDialogChecksTests
{
    /// <summary>
    /// Each kind's dialog is given one refused setting: zero bins for the histogram and cumulative
    /// plots, and no Y column for the scatter plot.
    /// </summary>
    [Theory]
    [InlineData("Histogram")]
    [InlineData("Cumulative")]
    [InlineData("Scatter")]
    public void ChartSettingsThatTheValidatorRefusesOpenNoChart(string kind)
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (10, 20), (30, 40));
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            // Holds the view model the launcher showed, so DialogResult can be read once Execute
            // has returned; if no dialog were shown it would stay null and the shown! dereference
            // would throw.
            DialogViewModelBase? shown = null;
            launcher.OnShow = vm =>
            {
                shown = vm;
                switch (vm)
                {
                    // Zero is outside the range named in the expected error, "between 1 and 500",
                    // so the bin count is refused.
                    case HistogramPlotDialogVM h: h.HistogramPlotVM.NumBins = 0; break;
                    case CumulativePlotDialogVM c: c.CumulativePlotVM.NumBins = 0; break;
                    case ScatterPlotDialogVM s: s.SelectedColumnY = null; break;
                }
                // OkayAction runs the dialog's checks; a refusal leaves DialogResult false and
                // adds one message to launcher.Errors.
                vm.OkayAction();
            };
            var commands = ws.projectCommands!;
            (kind switch { "Histogram" => commands.Statistics_HistogramCommand, "Cumulative" => commands.Statistics_CumulativeCommand, _ => commands.Statistics_ScatterCommand }).Execute(null);

            Assert.False(shown!.DialogResult);
            // Assert.Single requires exactly one error message, and the expected text depends on
            // the kind.
            Assert.Contains(kind == "Scatter" ? "must not be empty" : "between 1 and 500", Assert.Single(launcher.Errors));
            // All three chart collections are checked, so a refused dialog of one kind may not add
            // a view of any other kind either.
            Assert.Empty(project.HistogramChartViews.GetAllTrackedStates);
            Assert.Empty(project.CumulativeChartViews.GetAllTrackedStates);
            Assert.Empty(project.ScatterChartViews.GetAllTrackedStates);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    [Fact]
    public void ASetRenamedLikeAnotherIsRefusedAndANewNameTaken()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (120, 40), (300, 45));
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            // The new stereonet becomes the active document's content view model, and its
            // SetManager holds the set windows edited below.
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            foreach (var (id, centre) in new[] { ("Set A", JobSetsTests.TP(120, 40)), ("Set B", JobSetsTests.TP(300, 45)) })
                project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                {
                    ID = id,
                    SetWindowEntityInfo = new SetWindowEntityInfo
                    {
                        SetWindowType = eSetWindowType.Circular,
                        CircularSetWindow = new DipsAPI.CircularWindow { ID = id, Center = centre, ConeAngle = AngleData.FromDegrees(10) },
                        StatisticsSettings = new SetStatisticsSettings(),
                    },
                })).Do();
            // Set B was appended second, so its window is taken as the last child of the set
            // window group.
            var windowB = Assert.IsType<CircularSetWindowEntity>(stereonet.SetManager.SetWindowGroupEntity.ChildEntities.Last());

            var results = new List<bool>();
            launcher.OnShow = vm =>
            {
                var dialog = Assert.IsType<CircularSetWindowDialogVM>(vm);
                // "set a" differs from "Set A" only in case and is refused; the same dialog is
                // then given "Set C", which is accepted, so one refusal leaves the dialog usable.
                foreach (var name in new[] { "set a", "Set C" })
                {
                    dialog.Name = name;
                    dialog.OkayAction();
                    results.Add(dialog.DialogResult);
                }
            };
            windowB.EditSetCommand.Execute(null);

            Assert.Equal(new[] { false, true }, results);
            Assert.Equal("Edit Circular Set Window: Name must be unique.", Assert.Single(launcher.Errors));
            // Set A keeps its name and the edited set, formerly Set B, now carries "Set C", in
            // their original order.
            Assert.Equal(new[] { "Set A", "Set C" }, project.entityManager.Sets.GetAllTrackedStates.Select(s => s.Value.ID));
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
