/*
 * Drives the weighting, summary, synthetic-joint and rotate commands of the ribbon, each through
 * its dialog, on a workspace built by WithWorkspace. For each dialog, launcher.OnShow is set to a
 * callback that fills in the dialog's view model and presses OK, and the test then checks the
 * project's state or the pole grid. Rotation is checked by recording the file named in
 * OpenNewProcessMessage and reading that .dips9 directly.
 */
using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using DipsProject.ViewModels;
using Xunit;
using static Dips.Tests.JobOrientationDataTests;

namespace Dips.Tests;

/// <summary>
/// Weighting options, synthetic joints and the project summary, through the ribbon's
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
            JobScanlineTests.TypeScanline(ws, launcher, 0, 90, 90);
            // The pole has to be in the grid first, so that its weight is computed before the bias
            // angle changes and again after.
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 1);
            launcher.OnShow = vm =>
            {
                ((WeightingOptionsDialogVM)vm).MinimumBiasAngleVM.AngleDegrees = 30;
                vm.OkayAction();
            };
            commands.WeightingOptionsCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            // The angle is stored and read back in another unit, so it is compared to 6 decimal
            // places.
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
            // OnShow is replaced before each command, since each command opens a different dialog
            // type and the callback casts to it.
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
                // Exactly one orientation data set holds the 25 joints afterwards, and every joint
                // becomes one pole in the grid.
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

    [Fact]
    public void RotateDataOpensTheRotatedPolesAsANewProject()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobProjectTools-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            var commands = ws.projectCommands!;
            launcher.OnShow = vm =>
            {
                var set = ((OrientationDataDialogVM)vm).SelectedDataSet!;
                var row = set.BuildNewDiscontinuotyVM();
                // Read as dip 30 and dip direction 120, the row's pole is at plunge 90 − 30 = 60
                // and trend 120 + 180 = 300.
                row.Orient1 = 30; row.Orient2 = 120;
                set.DiscontinutiyDatas.Add(row);
                vm.OkayAction();
            };
            commands.OrientationDataCommand.Execute(null);
            Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles().Count() == 1);

            var opened = new List<string>();
            var recipient = new object();
            // Each OpenNewProcessMessage's file name is recorded, so the rotated project's file
            // can be read here without opening it in a workspace.
            WeakReferenceMessenger.Default.Register<OpenNewProcessMessage>(recipient, (_, m) => opened.Add(m.FileName));
            try
            {
                // A quarter turn clockwise about the vertical turns the pole (trend 300, plunge 60)
                // to trend 30; the new project holds the rotated poles as trend / plunge.
                launcher.OnShow = vm =>
                {
                    var rotate = (RotateDataDialogVM)vm;
                    rotate.RotationAxisTrendAngleVM.AngleDegrees = 0;
                    rotate.RotationAxisPlungeAngleVM.AngleDegrees = 90;
                    // About a vertical axis the plunge stays 60 and the trend turns by 90: 300 +
                    // 90 = 390, which wraps to 30.
                    rotate.CWRotationAngleVM.AngleDegrees = 90;
                    vm.OkayAction();
                };
                commands.RotateDataCommand.Execute(null);
                var file = Assert.Single(opened);
                // The file is read straight from disk, so the check does not depend on another
                // workspace opening it.
                var data = Dips9File.GetProjectData(file);
                var disc = Assert.Single(Assert.Single(data.orientationDataSets).Value().DiscontinuityList!);
                Assert.Equal(30, disc.Orientation1.Degrees, 6);
                Assert.Equal(60, disc.Orientation2.Degrees, 6);
                File.Delete(file);
            }
            finally
            {
                // Unregistering the recipient stops it from collecting messages sent by later
                // tests in the collection.
                WeakReferenceMessenger.Default.UnregisterAll(recipient);
            }
        });
    }
}
