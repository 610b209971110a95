using DipsProject;
using DipsProject.ViewModels;
using Xunit;

namespace Dips.Tests;

/// <summary>Job 8, the rosette: a new rosette view of a project bins its poles' strikes into leaves.</summary>
[Collection("Workspace")]
public class JobRosetteTests
{
    [Fact]
    public void ANewRosetteViewBinsThePolesStrikesIntoLeaves()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        // Seen from above, a pole trending T strikes T + 90 and T + 270. The last pole plunges 60, so its
        // plane dips 30, below the default least dip of 45, and is left out.
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (103, 30), (107, 30), (118, 20), (200, 60));
        try
        {
            ws.viewCommands!.NewRosetteViewCommand.Execute(null);
            var rosetteVM = Assert.IsType<DipsRosetteUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var rosette = Assert.IsType<RosetteEntity>(rosetteVM.RosetteFlatEntityList.First());
            JobOrientationDataTests.Computed(() => rosette.PlotResults.TotalQuantity == 3);

            // 36 leaves of 10 degrees each, named by their centre strikes: 193 and 197 fall in 190-200.
            Assert.Equal(36, rosette.LeafData.Count);
            var filled = rosette.LeafData.Where(l => l.Count > 0).ToDictionary(l => (int)Math.Round(l.CenterAngle * 180 / Math.PI), l => l.Count);
            Assert.Equal(new Dictionary<int, double> { [15] = 2, [25] = 1, [195] = 2, [205] = 1 }, filled);
            Assert.True(rosette.AutomaticScaling);
            Assert.Equal(1, rosette.NumPlanesPerCircleIncrement);
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
