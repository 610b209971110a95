using System.IO;
using DipsProject;
using DipsProject.ViewModels;
using Xunit;
using static Dips.Tests.JobOrientationDataTests;

namespace Dips.Tests;

/// <summary>
/// Job 11: weighting options, synthetic joints and the project summary, through the ribbon's
/// project commands on the workspace as App makes it.
/// </summary>
[Collection("Workspace")]
public class JobProjectToolsTests
{
    [Fact]
    public void TheMinimumBiasAngleCapsTheTerzaghiWeightOfAScanline()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobProjectTools-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            var commands = ws.projectCommands!;
            // A horizontal scanline trending north and a vertical joint striking north: the pole
            // is at right angles to the scanline, so its weight is the cap 1/sin(minimum bias).
            launcher.OnShow = vm =>
            {
                var set = ((OrientationDataDialogVM)vm).SelectedDataSet!;
                set.orientationDataType = OrientationDataTypeVM.LinearScanline;
                set.Orient1.AngleDegrees = 0; set.Orient2.AngleDegrees = 0;
                var row = set.BuildNewDiscontinuotyVM();
                row.Orient1 = 90; row.Orient2 = 90; row.Distance = 1;
                set.DiscontinutiyDatas.Add(row);
                vm.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            launcher.OnShow = vm =>
            {
                ((WeightingOptionsDialogVM)vm).MinimumBiasAngleVM.AngleDegrees = 30;
                vm.OkayAction();
            };
            commands.WeightingOptionsCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            Assert.Equal(30, project.WeightingSettings.Value.MinimumBiasAngle.Degrees, 6);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().SingleOrDefault() is { } p && Math.Abs(p.Weight - 2) < 1e-6);
        });
    }

    [Fact]
    public void SummaryAndSyntheticJointsChangeTheProject()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobProjectTools-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            var commands = ws.projectCommands!;
            launcher.OnShow = vm =>
            {
                ((ProjectSummaryDialogVM)vm).ProjectSummary.ProjectTitle = "Pit wall";
                vm.OkayAction();
            };
            commands.ProjectSummaryCommand.Execute(null);
            Assert.Equal("Pit wall", project.ProjectSummary.Value.ProjectTitle);

            launcher.OnShow = vm =>
            {
                var joints = ((SyntheticJointsDialogVM)vm).SyntheticJointsVM;
                joints.ApplyRandomJoints = true;
                joints.RandomJointQuantity = 25;
                vm.OkayAction();
            };
            commands.SyntheticJointsCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            var ods = Assert.Single(project.entityManager.OrientationDataSets.GetAllTrackedStates).Value;
            Assert.Equal(25, ods.DiscontinuityList!.Count);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == ods.DiscontinuityList.Count);
        });
    }
}
