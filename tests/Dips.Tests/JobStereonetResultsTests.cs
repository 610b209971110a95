using AppAPI;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using Xunit;
using static Dips.Tests.JobSetsTests;

namespace Dips.Tests;

/// <summary>
/// Results on a 2D stereonet: the Angle tool's acute and obtuse angles, the statistics chosen for
/// the sets of a cluster analysis, and the poles of a filter chosen after a fold is deleted.
/// </summary>
[Collection("Workspace")]
public class JobStereonetResultsTests
{
    /// <summary>Runs test on a workspace whose project holds the poles, with a new 2D stereonet open.</summary>
    private static void WithStereonet(JobWorkspace.Launcher launcher, (double, double)[] poles, Action<DipsWorkspaceContext.DipsWorkspace, Project, DipsStereonet2DUCViewModel> test)
    {
        var recipient = new object();
        var (ws, project) = WorkspaceWithPoles(recipient, launcher, poles);
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            test(ws, project, Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel));
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>Poles 250/30 and 040/10 are 130.68° apart: the acute angle between them is 49.32°.</summary>
    [Fact]
    public void TheAngleToolsAcuteAngleIsTheSmaller()
    {
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
        launcher.OnShow = vm => vm.OkayAction();
        WithStereonet(launcher, [], (ws, project, stereonet) =>
        {
            ws.annotationCommands!.AddMeasureAngleToolCommand.Execute(null);
            var temp = (TempMeasureAngleToolEntity)stereonet.TempEntityTracker.ActiveTempEntity!;
            temp.Model.Pole1 = TP(250, 30);
            temp.Model.Pole2 = TP(40, 10);
            temp.GetIsReadyToComplete = () => true;
            temp.DoneCommand.Execute(null);
            var tool = Assert.Single(stereonet.ToolManager.MeasureAngleToolGroupEntity.ChildEntities);
            Assert.Equal((49.32, 130.68), (Math.Round(tool.AcuteAngle * 180 / Math.PI, 2), Math.Round(tool.ObtuseAngle * 180 / Math.PI, 2)));
        });
    }

    /// <summary>A cluster analysis with "1 std dev" ticked in its dialog gives sets with that statistic.</summary>
    [Fact]
    public void ClusterSetsHaveTheStatisticsChosenInTheDialog()
    {
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
        launcher.OnShow = vm =>
        {
            ((ManualClusterAnalysisVM)vm).SetStatistics.OneStdv = true;
            vm.OkayAction();
        };
        WithStereonet(launcher, [(120, 40), (125, 40), (115, 45), (300, 20), (305, 25), (295, 20)], (ws, project, stereonet) =>
        {
            JobOrientationDataTests.Computed(() => stereonet.poleEntity.GetAllPoles().Count() == 6);
            ws.stereonetCommands!.ManualClusterAnalysisCommand.Execute(null);
            var centres = (TempClusterCentersPlacementEntity)stereonet.TempEntityTracker.ActiveTempEntity!;
            centres.ClusterCenters.AddRange([new(120 * Math.PI / 180, 40 * Math.PI / 180), new(300 * Math.PI / 180, 20 * Math.PI / 180)]);
            centres.FinishPlacementCommand.Execute(null);
            var sets = project.entityManager.Sets.GetAllTrackedStates.Select(s => s.Value.SetWindowEntityInfo.StatisticsSettings.OneStdDev).ToList();
            Assert.Equal([true, true], sets);
        });
    }

    /// <summary>A fold deleted from the stereonet no longer follows its results: choosing a filter afterwards computes without it.</summary>
    [Fact]
    public void AFilterIsChosenAfterAFoldIsDeleted()
    {
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
        (double, double)[] girdle = [(90, 10), (90, 25), (90, 55), (90, 70), (90, 85)];
        WithStereonet(launcher, girdle, (ws, project, stereonet) =>
        {
            static FreehandWindow Window(params (double, double)[] corners) => new() { Polygon = corners.Select(c => TP(c.Item1, c.Item2)).ToList() };
            project.entityManager.Folds.Append(ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo
            {
                ID = "F", FoldWindowEntityInfo = new FoldWindowEntityInfo { WrappedFreehandFoldWindow = new WrappedFreehandWindow { ID = "F", PrimaryWindow = Window((80, 5), (100, 5), (100, 88), (80, 88)), SecondaryWindow = new() } },
            })).Do();
            var fold = stereonet.FlatEntityList.OfType<FoldEntity>().Single();
            JobOrientationDataTests.Computed(() => fold.FoldResults.Results.EigenPlanes.HasValue);
            stereonet.FlatEntityList.OfType<FreehandFoldWindowEntity>().Single().DeleteCommand.Execute(null);
            Assert.Empty(project.entityManager.Folds.GetAllTrackedStates);

            project.dataFilterManager.DataFilters.Append(ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "[Dip] > 60" })).Do();
            var pane = Assert.IsType<ActiveFilterUCVM>(ws.LeftPaneItems.OfType<PaneViewModel>().First().ContentViewModel);
            pane.SelectedFilter = Assert.Single(pane.FilterItems);
            JobOrientationDataTests.Computed(() => stereonet.poleEntity.GetAllPoles().Count() == 2);
        });
    }
}
