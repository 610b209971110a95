using System.IO;
using AppAPI;
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using DipsProject.ViewModels;
using DipsProject.ViewModels.Legends;
using LORRAVIA.Charting;
using Xunit;

namespace Dips.Tests;

/// <summary>Kinematic analysis on a 2D stereonet (per set as the report and the legend count it, per failure mode as the legend does) and the kinematic sensitivity chart.</summary>
[Collection("Workspace")]
public class JobKinematicTests
{
    /// <summary>A set of the poles within 8° of the given pole.</summary>
    private static void AddCircularSet(Project project, string id, double trend, double plunge) =>
        project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
        {
            ID = id,
            SetWindowEntityInfo = new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.Circular,
                CircularSetWindow = new DipsAPI.CircularWindow { ID = id, Center = JobSetsTests.TP(trend, plunge), ConeAngle = AngleData.FromDegrees(8) },
                StatisticsSettings = new DipsAPI.SetStatisticsSettings(),
            },
        })).Do();

    [Fact]
    public void PlanarSlidingCountsThePlanesSteeperThanFrictionDippingOutOfTheSlope()
    {
        // The project's default slope dips 70 towards 0: planes dipping 45 towards it slide, planes dipping 10 do not.
        (double, double)[] Group(double t, double p) => [(t, p), (t + 3, p), (t - 3, p), (t, p + 3), (t, p - 3)];
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var path = Path.Combine(Path.GetTempPath(), $"JobKinematic-{Guid.NewGuid():N}.csv");
        var launcher = new JobWorkspace.Launcher(path);
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Group(180, 45).Concat(Group(180, 80)).ToArray());
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            foreach (var (id, plunge) in new[] { ("Steep", 45.0), ("Flat", 80.0) })
            {
                AddCircularSet(project, id, 180, plunge);
                ui.Until(() => true, 200); // the background compute that each set starts
            }
            var kinematic = stereonet.KinematicAnalysisEntity;
            kinematic.IsVisible = true;
            kinematic.FailureMode = FailureModeOptionVM.PlanarSliding;

            ui.Until(() => stereonet.GetPerSetCriticalStatsForReport().Values.Sum(v => v.Total) == 10);
            var stats = stereonet.GetPerSetCriticalStatsForReport();
            Assert.True(stats.Count == 2, string.Join("; ", stats.Select(kv => $"{kv.Key}={kv.Value}")));
            Assert.Equal(new[] { (5, 5), (0, 5) }, stats.Values.Select(v => (v.Critical, v.Total)));

            // Selected in the visibility tree, the analysis is the Properties pane's, which offers its
            // export of the critical planes: the five that slide, in the Planar Sliding column.
            var panes = ws.LeftPaneItems.Select(p => p.ContentViewModel).ToList();
            panes.OfType<VisibilityTreeViewModel>().Single().SelectedTreeItems.Add(kinematic);
            var shown = Assert.IsType<KinematicAnalysisEntity>(panes.OfType<PropertiesPaneViewModel>().Single().PropertiesVM);
            shown.ExportCriticalPlanesCommand.Execute(null);
            Assert.Equal(5, File.ReadLines(path).Count(line => line.Split(',') is { Length: 15 } fields && fields[11] == "Sliding"));
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
            File.Delete(path);
        }
    }

    [Fact]
    public void TheLegendShowsTheAnalysisSetOnTheRibbonWithItsCountsPerSet()
    {
        // The slope dips 60 towards 090, friction 30, lateral limits 20. Set East (planes dipping 42-48 towards 087-093) slides
        // whole, set Steep (dipping 72-78, steeper than the slope) not at all; of the three planes in no set only the one
        // dipping 35 towards 105 slides (one dips 45 towards 130, beyond the limits, one 20, below friction): 6 of 13 in all.
        (double, double)[] Group(double t, double p) => [(t, p), (t + 3, p), (t - 3, p), (t, p + 3), (t, p - 3)];
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, [.. Group(270, 45), .. Group(270, 15), (285, 55), (310, 45), (270, 70)]);
        try
        {
            ui.Until(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 13);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            foreach (var (id, plunge) in new[] { ("East", 45.0), ("Steep", 15.0) })
            {
                AddCircularSet(project, id, 270, plunge);
                var added = stereonet.SetManager.SetGroupEntity.ChildEntities.Last();
                ui.Until(() => added.SetResults.Map(r => r.NumPoles).GetValueOrDefault() == 5);
            }

            ws.stereonetCommands!.SlopeKinematicAnalysisCommand.Execute(null);
            var dialog = Assert.IsType<KinematicAnalysisDialogVM>(launcher.Shown.Single());
            dialog.ApplyKinematicAnalysis = true;
            dialog.SelectedFailureModeOption = FailureModeOptionVM.PlanarSliding;
            dialog.SlopeDipVM.AngleDegrees = 60;
            dialog.SlopeDipDirectionVM.AngleDegrees = 90;
            dialog.FrictionAngleVM.AngleDegrees = 30;
            dialog.LateralLimitsVM.AngleDegrees = 20;
            dialog.OkayAction();

            var item = stereonet.LegendVM.LegendVMs.Single(l => l.Name == "Kinematic Analysis");
            var legend = Assert.IsType<KinematicAnalysisLegendVM>(item.LegendContent);
            string Rows() => string.Join("; ", legend.Items.ToList().Select(i => $"{i.Name} {i.Critical}/{i.Total} {i.PercentCritical:F0}%"));
            const string expected = "All 6/13 46%; East 5/5 100%; Steep 0/5 0%";
            ui.Until(() => Rows() == expected); // the analysis runs in the background
            Assert.Equal(expected, Rows());
            Assert.Equal(("Planar sliding", "60", "90", "30", "20"), (legend.KinematicAnalysisMode, legend.SlopeDip, legend.SlopeDipDirection, legend.FrictionAngle, legend.LateralLimits));
            Assert.True(stereonet.LegendVM.IsVisible && item.IsVisible);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    [Theory]
    // Planes dipping 60 towards 330, 030, 150 and 210, one dipping 80 towards 180 and one dipping 10 towards 0 (poles below):
    // of their 15 intersections only 0/56 slides as a wedge out of the slope (dipping 70 towards 0) and only 180/56 topples into it.
    [InlineData("WedgeSliding", "All 1/15 7%")]
    [InlineData("FlexuralToppling", "All 1/6 17%")]
    [InlineData("DirectToppling", "Direct Toppling 1/15 7%; Oblique Toppling 0/15 0%; Base Plane (All) 1/6 17%")]
    public void EachFailureModeCountsItsCriticalPolesOrIntersectionsInTheLegend(string mode, string expected)
    {
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, [(150, 30), (210, 30), (330, 30), (30, 30), (0, 10), (180, 80)]);
        try
        {
            ui.Until(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 6);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            stereonet.intersectionEntity.SelectedIntersectionType = IntersectionTypeVM.AllPoleIntersections;
            stereonet.KinematicAnalysisEntity.IsVisible = true;
            stereonet.KinematicAnalysisEntity.FailureMode = EnumViewModel<eFailureModeOption, FailureModeOptionVM>.FromEnumValue(Enum.Parse<eFailureModeOption>(mode));
            var legend = Assert.IsType<KinematicAnalysisLegendVM>(stereonet.LegendVM.LegendVMs.Single(l => l.Name == "Kinematic Analysis").LegendContent);

            string Rows() => string.Join("; ", legend.Items.ToList().Select(i => $"{i.Name} {i.Critical}/{i.Total} {i.PercentCritical:F0}%"));
            ui.Until(() => Rows() == expected); // the analysis runs in the background
            Assert.Equal(expected, Rows());
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    [Fact]
    public void TheCriticalIntersectionsExportWritesEachPlanesDipUnderDipAndItsDipDirectionUnderDipDirection()
    {
        // Planes dipping 60 towards 330 and 030 meet in the line 0/56, which slides as a wedge on both out of the slope (dipping 70 towards 0).
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var path = Path.Combine(Path.GetTempPath(), $"JobKinematic-{Guid.NewGuid():N}.csv");
        var launcher = new JobWorkspace.Launcher(path) { ThrowOnError = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, [(150, 30), (210, 30)]);
        try
        {
            ui.Until(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 2);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            stereonet.intersectionEntity.SelectedIntersectionType = IntersectionTypeVM.AllPoleIntersections;
            stereonet.KinematicAnalysisEntity.IsVisible = true;
            stereonet.KinematicAnalysisEntity.FailureMode = FailureModeOptionVM.WedgeSliding;
            var legend = Assert.IsType<KinematicAnalysisLegendVM>(stereonet.LegendVM.LegendVMs.Single(l => l.Name == "Kinematic Analysis").LegendContent);
            ui.Until(() => legend.Items.ToList().Any(i => i.Critical == 1)); // the analysis runs in the background

            stereonet.KinematicAnalysisEntity.ExportCriticalIntersectionsCommand.Execute(null);
            var lines = File.ReadLines(path).ToList();
            var header = lines.Single(line => line.StartsWith("Trend")).Split(',');
            var row = lines.Single(line => line.EndsWith("Sliding Both Planes")).Split(',');
            string Field(string name) => row[Array.IndexOf(header, name)];
            Assert.Equal(("60", "60"), (Field("Plane 1 Dip (°)"), Field("Plane 2 Dip (°)")));
            Assert.Equal(new[] { "30", "330" }, new[] { Field("Plane 1 Dip Direction (°)"), Field("Plane 2 Dip Direction (°)") }.Order());
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
            File.Delete(path);
        }
    }

    [Theory]
    // Lateral limits are swept only in the modes that have them: choosing one of those keeps the sweep the user ticked, and so
    // does opening the dialog again on the settings it gave; choosing another clears it.
    [InlineData("PlanarSliding", true)]
    [InlineData("FlexuralToppling", true)]
    [InlineData("DirectToppling", true)]
    [InlineData("PlanarSlidingNoLimits", false)]
    [InlineData("WedgeSliding", false)]
    public void TheSensitivityDialogKeepsTheLateralLimitsSweepOnlyInTheModesThatHaveLimits(string mode, bool kept)
    {
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
        var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (180, 45));
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            ws.stereonetCommands!.SlopeKinematicSensitivityCommand.Execute(null);
            var dialog = Assert.IsType<KinematicSensitivityAnalysisDialogVM>(launcher.Shown.Single());
            dialog.KinematicSensitivityVM.LateralLimits.IsChecked = true;
            dialog.SelectedFailureModeOption = EnumViewModel<eFailureModeOption, FailureModeOptionVM>.FromEnumValue(Enum.Parse<eFailureModeOption>(mode));
            Assert.Equal(kept, dialog.GetModel().LateralLimits.Apply);

            var reopened = new KinematicSensitivityAnalysisDialogVM(dialog.GetModel(), []);
            Assert.Equal(kept, reopened.GetModel().LateralLimits.Apply);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    [Fact]
    public void TheSensitivityChartSweepsSlopeDipAndFrictionEachAboutItsCurrentValue()
    {
        // Planes dipping 71.5 and 31.5 towards the slope's 0 slide while flatter than the slope and steeper than friction; the one dipping 80 towards 180 never does.
        using var ui = new JobWorkspace.UiThread();
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, [(180, 18.5), (180, 58.5), (0, 10)]);
        try
        {
            ui.Until(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 3);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);

            // The ribbon's command shows its settings modelessly (70 +- 3 and 30 +- 3 by 1); the user ticks two sweeps and presses OK after.
            ws.stereonetCommands!.SlopeKinematicSensitivityCommand.Execute(null);
            var dialog = Assert.IsType<KinematicSensitivityAnalysisDialogVM>(launcher.Shown.Single());
            dialog.KinematicSensitivityVM.SlopeDip.IsChecked = true;
            dialog.KinematicSensitivityVM.FrictionAngle.IsChecked = true;
            dialog.OkayAction();

            var chart = Assert.IsType<DipsKinematicSensitivityChartUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var series = chart.chartViewModel.seriesDataSource.Cast<ChartSeries>().ToDictionary(s => s.SeriesOptions.SeriesName,
                s => string.Join(" ", s.dataSource!.Cast<ChartDoubleData>().Select(p => $"{p.Argument:F0}:{p.Value:F0}")));
            Assert.Equal(new Dictionary<string, string>
            {
                ["Slope Dip"] = "67:33 68:33 69:33 70:33 71:33 72:67 73:67",
                ["Friction Angle"] = "27:33 28:33 29:33 30:33 31:33 32:0 33:0",
            }, series);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
