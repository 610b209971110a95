using System.IO;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using SkiaSharp;
using Xunit;

namespace Dips.Tests;

/// <summary>A rosette view exported as an image by the Export Image command.</summary>
[Collection("Workspace")]
public class JobRosetteExportTests
{
    private const int Size = 400;

    [Fact]
    public void TheRosetteIsExportedWithItsLeaves()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobRosetteExport-{Guid.NewGuid():N}.png");
        JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
        {
            // Poles trending 103 to 109 and 116, 118 strike 13 to 19 and 26, 28 degrees (and the
            // opposite way): four planes in the 10-20 leaf, two in 20-30.
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.OrientationConvention = traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList = new[] { (103.0, 30.0), (105.0, 30.0), (107.0, 30.0), (109.0, 30.0), (116.0, 20.0), (118.0, 20.0) }
                .Select(p => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(p.Item1), Orientation2 = AngleData.FromDegrees(p.Item2), Quantity = 1 }).ToList();
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();

            ws.viewCommands!.NewRosetteViewCommand.Execute(null);
            var rosetteVM = Assert.IsType<DipsRosetteUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var rosette = Assert.IsType<RosetteEntity>(rosetteVM.RosetteFlatEntityList.First());
            JobOrientationDataTests.Computed(() => rosette.PlotResults.TotalQuantity == 6);
            // The document view draws its view model's image so; the command asks for it.
            rosetteVM.WriteImageToStreamCallback = stream => RosetteDrawing.WriteImage(rosetteVM, stream, Size, Size);
            ws.fileCommands!.ExportImageCommand.Execute(null);
            Assert.Empty(launcher.Errors);

            using var image = SKBitmap.Decode(file);
            Assert.Equal(Size, image.Width);
            // The net's radius is 0.9 of half the image; automatic scaling makes the 4-plane leaf
            // reach 0.8 of it and the 2-plane leaf 0.4.
            SKColor At(double strike, double r) => image.GetPixel(
                (int)Math.Round(Size / 2 + 0.9 * Size / 2 * r * Math.Sin(strike * Math.PI / 180)),
                (int)Math.Round(Size / 2 - 0.9 * Size / 2 * r * Math.Cos(strike * Math.PI / 180)));
            var fill = rosetteVM.RosetteDisplayOptions.FillColor;
            bool Filled(SKColor c) => Math.Abs(c.Red - fill.R) < 8 && Math.Abs(c.Green - fill.G) < 8 && Math.Abs(c.Blue - fill.B) < 8;
            Assert.NotEqual(SKColors.White, new SKColor(fill.R, fill.G, fill.B));
            foreach (var strike in new[] { 15.0, 195.0 })
            {
                Assert.True(Filled(At(strike, 0.7)), $"no leaf at {strike}");
                Assert.False(Filled(At(strike, 0.9)), $"the leaf at {strike} reaches past 0.8");
                Assert.True(Filled(At(strike + 10, 0.3)), $"no leaf at {strike + 10}");
                Assert.False(Filled(At(strike + 10, 0.5)), $"the leaf at {strike + 10} reaches past 0.4");
            }
            Assert.Equal(SKColors.White, At(105, 0.3));
        });
    }
}
