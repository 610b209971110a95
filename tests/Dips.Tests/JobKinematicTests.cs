using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using DipsProject.ViewModels;
using Xunit;

namespace Dips.Tests;

/// <summary>Job 7: kinematic analysis on a 2D stereonet, counted per set as the report counts it.</summary>
[Collection("Workspace")]
public class JobKinematicTests
{
    [Fact]
    public void PlanarSlidingCountsThePlanesSteeperThanFrictionDippingOutOfTheSlope()
    {
        // The project's default slope dips 70 towards 0: planes dipping 45 towards it slide, planes dipping 10 do not.
        (double, double)[] Group(double t, double p) => [(t, p), (t + 3, p), (t - 3, p), (t, p + 3), (t, p - 3)];
        var recipient = new object();
        var launcher = new JobSetsTests.QuietLauncher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Group(180, 45).Concat(Group(180, 80)).ToArray());
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            foreach (var (id, plunge) in new[] { ("Steep", 45.0), ("Flat", 80.0) })
            {
                project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                {
                    ID = id,
                    SetWindowEntityInfo = new SetWindowEntityInfo
                    {
                        SetWindowType = eSetWindowType.Circular,
                        CircularSetWindow = new DipsAPI.CircularWindow { ID = id, Center = JobSetsTests.TP(180, plunge), ConeAngle = AngleData.FromDegrees(8) },
                        StatisticsSettings = new DipsAPI.SetStatisticsSettings(),
                    },
                })).Do();
                Thread.Sleep(200); // the background compute that each set starts
            }
            var kinematic = stereonet.KinematicAnalysisEntity;
            kinematic.IsVisible = true;
            kinematic.FailureMode = FailureModeOptionVM.PlanarSliding;

            Dictionary<string, (string Pretty, int Critical, int Total)> stats = new();
            for (int i = 0; i < 100; i++)
            {
                stats = stereonet.GetPerSetCriticalStatsForReport();
                if (stats.Values.Sum(v => v.Total) == 10) break;
                Thread.Sleep(50);
            }
            Assert.True(stats.Count == 2, string.Join("; ", stats.Select(kv => $"{kv.Key}={kv.Value}")));
            Assert.Equal(new[] { (5, 5), (0, 5) }, stats.Values.Select(v => (v.Critical, v.Total)));
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(ws);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
        }
    }
}
