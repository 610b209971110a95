using System.IO;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using Xunit;
using static Dips.Tests.JobOrientationDataTests;

namespace Dips.Tests;

/// <summary>
/// A linear scanline's joints keep their own orientations: a horizontal scanline trending 090
/// with a joint of dip 60 towards 270 has the joint's pole at 090/30, typed in the orientation
/// data dialog or read from a .dips8 project.
/// </summary>
[Collection("Workspace")]
public class JobScanlineTests
{
    private static void AssertPole(DipsProject.Project project)
    {
        Computed(() => project.PoleDataGridProcessedDataVM.GetAllPoles()?.Any() == true);
        var pole = project.PoleDataGridProcessedDataVM.GetAllPoles().First().GetPoleBearing();
        Assert.Equal((90.0, 30.0), (Math.Round(pole.Trend * 180 / Math.PI, 6), Math.Round(pole.Plunge * 180 / Math.PI, 6)));
    }

    /// <summary>Types, in the orientation data dialog, a horizontal scanline of the given trend with one joint (dip, dip direction) 1 m along it.</summary>
    internal static void TypeScanline(DipsWorkspaceContext.DipsWorkspace ws, JobWorkspace.Launcher launcher, double trend, double dip, double dipDirection)
    {
        launcher.OnShow = vm =>
        {
            var set = ((OrientationDataDialogVM)vm).SelectedDataSet!;
            set.orientationDataType = OrientationDataTypeVM.LinearScanline;
            set.Orient1.AngleDegrees = trend; set.Orient2.AngleDegrees = 0;
            var row = set.BuildNewDiscontinuotyVM();
            row.Orient1 = dip; row.Orient2 = dipDirection; row.Distance = 1;
            set.DiscontinutiyDatas.Add(row);
            vm.OkayAction();
        };
        ws.projectCommands!.OrientationDataCommand.Execute(null);
    }

    [Fact]
    public void ATypedScanlineKeepsItsJointsPoles()
    {
        WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobScanline-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            TypeScanline(ws, launcher, 90, 60, 270);
            Assert.Empty(launcher.Errors);
            AssertPole(project);
        });
    }

    [Fact]
    public void AScanlineOfADips8ProjectKeepsItsJointsPoles()
    {
        using var legacy = new LegacyFileTests();
        string file = legacy.Write(8, LegacyFileTests.MainText(8).Replace("Declination: 12.5", "Declination: 0")
            .Replace("1 Orientation: CONVENTION_TREND_PLUNGE", "1 Orientation: CONVENTION_DIP_DIPDIRECTION").Replace("1 Coord1: 30", "1 Coord1: 90").Replace("1 Coord2: 10", "1 Coord2: 0").Replace("1: 45\n1: 120", "1: 60\n1: 270"));
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(null!));
        JobWorkspace.UiThread.Install();
        var (ws, project, errors) = JobProjectFileTests.Open(file);
        try
        {
            Assert.Empty(errors);
            AssertPole(project);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient);
        }
    }
}
