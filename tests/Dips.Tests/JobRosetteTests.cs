using System.Drawing;
using System.IO;
using DipsAPI;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using SkiaSharp;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A new rosette view of a project bins its poles' strikes into leaves, on a net
/// drawn as its display options say.
/// </summary>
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

    /// <summary>
    /// Display Options → Rosette applied as the dialog applies them: the view model tells its view,
    /// whose net, on screen and in an exported image, takes the labels, ticks, font and colours.
    /// </summary>
    [Fact]
    public void TheRosettesNetIsDrawnAsItsDisplayOptionsSay()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (103, 30));
        try
        {
            ws.viewCommands!.NewRosetteViewCommand.Execute(null);
            var rosetteVM = Assert.IsType<DipsRosetteUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var changed = new List<string?>();
            rosetteVM.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            var options = project.RosettePlotDisplayOptions.Value;
            (options.TrendLabelMode, options.ShowExteriorTicks, options.OuterTickSpacingInDegrees, options.BackgroundColor) = (eStereonetTrendLabelMode.Degrees, false, 30, Color.FromArgb(255, 20, 30, 40));
            options.LabelsFont = new TextFormat { FontName = "Courier", FontSize = 10, TextColor = Color.Red };
            project.RosettePlotDisplayOptions.SetState(options).Do();
            Assert.Contains(nameof(DipsRosetteUCViewModel.RosetteDisplayOptions), changed);

            var net = RosetteDrawing.Overlay(rosetteVM);
            Assert.Equal((true, false, false, 12, "Courier", Color.Red.ToArgb()),
                (net.DegreeLabels, net.NSEWLabels, net.showOuterTicks, net.numberOfTickDivisions, net.LabelsFontName, net.LabelsFontColor.ToArgb()));
            using var stream = new MemoryStream();
            Assert.True(RosetteDrawing.WriteImage(rosetteVM, stream, 100, 100));
            stream.Position = 0;
            using var image = SKBitmap.Decode(stream);
            Assert.Equal(new SKColor(20, 30, 40), image.GetPixel(0, 0));
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
