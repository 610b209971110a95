/*
 * Exports a project's 2D stereonet through the Export Image command and checks the image pixel by
 * pixel. Each test builds orientation data, opens a new 2D view, picks the lower hemisphere and
 * sets the entities or options under test, then waits for results through
 * `JobOrientationDataTests.Computed`. It points `WriteImageToStreamCallback` at
 * `Stereonet2DDrawing.WriteImage`, exports and decodes the file. `Pixel` computes where a
 * direction should be drawn, and `Near` looks for a matching colour around that point, so a test
 * can show a feature sits where the chosen projection puts it.
 */
using System.IO;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using SkiaSharp;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A project's poles, their contours and intersections on a new 2D stereonet, in the
/// projection chosen in the projection pane, exported as an image by the Export Image command.
/// </summary>
[Collection("Workspace")]
public class JobStereonet2DTests
{
    /// <summary>
    /// Width and height of the exported image in pixels, so the net is centred at 200,200 with a
    /// radius of 0.9 × 200 = 180.
    /// </summary>
    private const int Size = 400;

    /// <summary>Where a lower-hemisphere direction lands in the image: the net's radius is 0.9 of half the image.</summary>
    private static (int X, int Y) Pixel(eProjectionMethodDrawOption method, double trend, double plunge)
    {
        // `half` is half the angle from the vertical, in radians, so a vertical line (plunge 90)
        // gives 0 at the centre and a horizontal one gives 45°.
        double half = (90 - plunge) / 2 * Math.PI / 180, t = trend * Math.PI / 180;
        // Equal angle uses tan(half) and equal area uses √2·sin(half); both give 1 at plunge 0, so
        // the rim lies 180 px out. For 120/40, half is 25°: equal angle gives r ≈ 180 × 0.4663 ≈
        // 83.9 and equal area gives r ≈ 180 × 0.5977 ≈ 107.6.
        double r = 0.9 * Size / 2 * (method == eProjectionMethodDrawOption.EqualAngle ? Math.Tan(half) : Math.Sqrt(2) * Math.Sin(half));
        // North is up, so trend is measured clockwise from the image's −Y axis. With the 120/40
        // figures, equal angle lands at (273, 242) and equal area at (293, 254), about 23 px
        // apart.
        return ((int)Math.Round(Size / 2 + r * Math.Sin(t)), (int)Math.Round(Size / 2 - r * Math.Cos(t)));
    }

    /// <summary>
    /// True when any pixel in the square of side 2·reach+1 around `p` passes `test`; the default
    /// reach 4 checks 81 pixels and stops at the first match.
    /// </summary>
    private static bool Near(SKBitmap image, (int X, int Y) p, Func<SKColor, bool> test, int reach = 4)
    {
        for (int dx = -reach; dx <= reach; dx++)
            for (int dy = -reach; dy <= reach; dy++)
                if (test(image.GetPixel(p.X + dx, p.Y + dy))) return true;
        return false;
    }

    /// <summary>
    /// Each projection is run with the other as a control, so a feature drawn in the wrong
    /// projection fails one of the negative checks.
    /// </summary>
    [Theory]
    [InlineData(eProjectionMethodDrawOption.EqualAngle, eProjectionMethodDrawOption.EqualArea)]
    [InlineData(eProjectionMethodDrawOption.EqualArea, eProjectionMethodDrawOption.EqualAngle)]
    public void PolesContoursAndIntersectionsAreExportedInTheChosenProjection(eProjectionMethodDrawOption method, eProjectionMethodDrawOption other)
    {
        // A fresh temporary path per run; `Export` decodes whatever the command wrote there.
        string file = Path.Combine(Path.GetTempPath(), $"JobStereonet2D-{Guid.NewGuid():N}.png");
        JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
        {
            // Five poles plunging 40 towards 120 and five towards 240: their planes meet along a
            // line plunging 30.8 towards north.
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            // Both conventions are trend/plunge, so `Orientation1` and `Orientation2` below are
            // the pole's trend and plunge in degrees.
            traverse.OrientationConvention = traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList = Enumerable.Repeat(120.0, 5).Concat(Enumerable.Repeat(240.0, 5))
                .Select(t => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(t), Orientation2 = AngleData.FromDegrees(40), Quantity = 1 }).ToList();
            // `Do()` carries out the append, putting the ten poles into the project before the
            // view is opened.
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();

            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var pane = ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<ProjectionPaneViewModel>().Single();
            pane.SelectedHemisphere = HemisphereDrawOptionVM.Lower; // a new view shows the upper hemisphere
            // Maps the enum parameter onto the pane's own option objects.
            pane.SelectedProjectionMethod = method == eProjectionMethodDrawOption.EqualAngle ? ProjectionMethodDrawOptionsVM.EqualAngle : ProjectionMethodDrawOptionsVM.EqualArea;
            // Intersections are hidden by default for this check; showing all pole intersections
            // makes the 120 and 240 groups yield the line near 0/30.8.
            stereonet.intersectionEntity.IsVisible = true;
            stereonet.intersectionEntity.SelectedIntersectionType = IntersectionTypeVM.AllPoleIntersections;
            // The document view draws its view model's image so; the command asks for it.
            stereonet.WriteImageToStreamCallback = stream => Stereonet2DDrawing.WriteImage(stereonet, stream, Size, Size);
            // Runs the export, requires that no error was reported and that the decoded image is
            // 400 px wide.
            SKBitmap Export()
            {
                ws.fileCommands!.ExportImageCommand.Execute(null);
                Assert.Empty(launcher.Errors);
                var image = SKBitmap.Decode(file);
                Assert.Equal(Size, image.Width);
                return image;
            }
            // The export must wait until all ten poles and at least one intersection exist, or the
            // image could be drawn before they are computed.
            JobOrientationDataTests.Computed(() => stereonet.poleEntity.GetAllPoles().Count() == 10 && stereonet.intersectionEntity.Intersections.Any());

            using (var image = Export())
            {
                // Pole symbols are tested as near-black: every channel below 60.
                static bool Dark(SKColor c) => c.Red < 60 && c.Green < 60 && c.Blue < 60;
                // The intersections' default symbol: a circle with a blue border.
                static bool Blue(SKColor c) => c.Blue > 150 && c.Red < 80 && c.Green < 80;
                foreach (var trend in new[] { 120.0, 240.0 })
                {
                    Assert.True(Near(image, Pixel(method, trend, 40), Dark), $"no pole at {trend}");
                    // The narrower reach of 2 (a 5×5 square) keeps the negative check clear of the
                    // real symbol about 23 px away.
                    Assert.False(Near(image, Pixel(other, trend, 40), Dark, 2), $"a pole where the other projection puts {trend}");
                }
                // The intersection's expected place is trend 0, plunge 30.8, as the data comment
                // derives.
                Assert.True(Near(image, Pixel(method, 0, 30.8), Blue), "no intersection");
                Assert.False(Near(image, Pixel(other, 0, 30.8), Blue, 2), "an intersection where the other projection puts it");
            }

            // Contours are switched on only after the first export, so that image held only poles
            // and intersections.
            stereonet.contourEntity.IsVisible = true;
            // Waits for at least one contour bin with a positive value before exporting again.
            JobOrientationDataTests.Computed(() => stereonet.contourEntity.ContourResults.values.Any(v => v.Item2 > 0));
            using (var image = Export())
            {
                // Contour fill near the poles is tested as reddish: red above 150, blue below 120.
                static bool Contour(SKColor c) => c.Red > 150 && c.Blue < 120;
                foreach (var trend in new[] { 120.0, 240.0 })
                    Assert.True(Near(image, Pixel(method, trend, 40), Contour, 8), $"no contour about {trend}");
                // 300/20 is far from both clusters, so it must still show the net's pure white
                // background.
                Assert.Equal(SKColors.White, image.GetPixel(Pixel(method, 300, 20).X, Pixel(method, 300, 20).Y));
            }
        });
    }

    /// <summary>
    /// A set of a freehand window shows its window, its mean pole and its variability cone, and a
    /// fold shows its best fit plane (the girdle of its poles) in the exported image.
    /// </summary>
    [Fact]
    public void SetMeanPoleConeWindowAndFoldPlaneAreExported()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobStereonet2D-{Guid.NewGuid():N}.png");
        JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
        {
            // Five poles about 120/40 for the set; five on the girdle of a fold about a horizontal
            // north-south axis (poles plunging towards 090).
            (double, double)[] poles = [(120, 40), (125, 40), (115, 40), (120, 45), (120, 35), (90, 10), (90, 25), (90, 55), (90, 70), (90, 85)];
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.OrientationConvention = traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList = poles.Select(p => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(p.Item1), Orientation2 = AngleData.FromDegrees(p.Item2), Quantity = 1 }).ToList();
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<ProjectionPaneViewModel>().Single().SelectedHemisphere = HemisphereDrawOptionVM.Lower;

            // Builds a freehand polygon from (trend, plunge) degree pairs through
            // `JobSetsTests.TP`.
            static FreehandWindow Window(params (double, double)[] corners) => new() { Polygon = corners.Select(c => JobSetsTests.TP(c.Item1, c.Item2)).ToList() };
            // Set and window share magenta so one colour test finds both the mean pole and the
            // window outline; `OneStdDev` alone gives the single variability angle read below.
            project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
            {
                ID = "S", Color = System.Drawing.Color.Magenta, SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    SetWindowType = eSetWindowType.WrappedFreehand, Color = System.Drawing.Color.Magenta, StatisticsSettings = new SetStatisticsSettings { OneStdDev = true },
                    WrappedFreehandSetWindow = new WrappedFreehandWindow { ID = "S", PrimaryWindow = Window((100, 30), (140, 30), (140, 50), (100, 50)), SecondaryWindow = new() },
                },
            })).Do();
            // The fold window spans trends 80–100 and plunges 5–88, enclosing the five poles at
            // trend 090 and none of the set's.
            project.entityManager.Folds.Append(ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo
            {
                ID = "F", Color = System.Drawing.Color.Cyan, FoldWindowEntityInfo = new FoldWindowEntityInfo { Color = System.Drawing.Color.Cyan, WrappedFreehandFoldWindow = new WrappedFreehandWindow { ID = "F", PrimaryWindow = Window((80, 5), (100, 5), (100, 88), (80, 88)), SecondaryWindow = new() } },
            })).Do();
            var set = stereonet.SetManager.SetGroupEntity.ChildEntities.Single();
            var fold = stereonet.FlatEntityList.OfType<FoldEntity>().Single();
            // Mean pole, cones, fold and fold plane are each switched on here; the export below
            // checks each of them.
            set.IsVisible = set.ShowPole = set.ShowVariabilityCones = fold.IsVisible = fold.ShowPlane = true;
            stereonet.FlatEntityList.OfType<FreehandSetWindowEntity>().Single().IsVisible = true;
            set.VariabilityConeColor = System.Drawing.Color.Orange;
            // Needs the set's statistics and the fold's eigenplanes before the cone angle can be
            // read or the image drawn.
            JobOrientationDataTests.Computed(() => set.SetResults.HasValue && set.SetResults.Value.SetStatistics.HasValue && fold.FoldResults.Results.EigenPlanes.HasValue);
            // The angle is in radians; the cone is looked for this many degrees below the mean
            // pole.
            double cone = set.SetResults.Value.SetStatistics.Value.VariabilityConfidenceAngles.Single().VariabilityAngle * 180 / Math.PI;

            stereonet.WriteImageToStreamCallback = stream => Stereonet2DDrawing.WriteImage(stereonet, stream, Size, Size);
            ws.fileCommands!.ExportImageCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            using var image = SKBitmap.Decode(file);
            var method = eProjectionMethodDrawOption.EqualAngle; // a new view's projection
            static bool Magenta(SKColor c) => c.Red > 200 && c.Blue > 200 && c.Green < 80;
            // Reach 1 keeps the mean-pole check on the symbol itself rather than the window
            // outline 10–15° away.
            Assert.True(Near(image, Pixel(method, 120, 40), Magenta, 1), "no mean pole");
            Assert.True(Near(image, Pixel(method, 100, 50), Magenta, 2), "no freehand set window");
            // Orange: strong red, mid green and low blue.
            Assert.True(Near(image, Pixel(method, 120, 40 + cone), c => c.Red > 200 && c.Green is > 120 and < 210 && c.Blue < 90, 2), "no variability cone");
            // The girdle through poles at trend 090 is the vertical east–west plane, which also
            // passes through 270/30, away from every pole; the plane is tested there as cyan.
            Assert.True(Near(image, Pixel(method, 270, 30), c => c.Red < 80 && c.Green > 180 && c.Blue > 180, 2), "no fold plane");
        });
    }

    /// <summary>
    /// The properties legend's Vector Count is the poles' quantity total, weighted while weighting
    /// is applied, with the number of rows it comes from.
    /// </summary>
    [Fact]
    public void VectorCountShowsTheQuantityTotalWithItsEntries()
    {
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobStereonet2D-{Guid.NewGuid():N}.png"), (ws, project, launcher) =>
        {
            // Five rows of quantity 1, 1, 1, 1, 2 on a horizontal scanline trending north; each pole
            // plunges 60 towards 180, 60 from the scanline, so its Terzaghi weight is 2.
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            // A linear scanline traverse, so each pole gets a Terzaghi weight from its angle to
            // the scanline.
            traverse.OrientationDataType = eOrientationDataType.LinearScanline;
            traverse.Orient1 = traverse.Orient2 = AngleData.FromDegrees(0);
            traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList = new[] { 1, 1, 1, 1, 2 }.Select(q => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(180), Orientation2 = AngleData.FromDegrees(60), Quantity = q, Distance = 1 }).ToList();
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var legend = Assert.IsType<DipsProject.ViewModels.Legends.Stereonet2DPropertiesLegendVM>(stereonet.LegendVM.LegendVMs.Single(l => l.Name == "Properties").LegendContent);
            var row = legend.PropertyVMs.Single(r => r.PropertyName == "Vector Count");
            // Unweighted, the count is 1+1+1+1+2 = 6 from five rows.
            JobOrientationDataTests.Computed(() => row.PropertyValue == "6 (5 entries)");
            stereonet.ApplyWeighting = true;
            // With weighting, each quantity is doubled (weight 2), giving 12, and the rows stay at
            // 5.
            JobOrientationDataTests.Computed(() => row.PropertyValue == "12 (5 entries)");
        });
    }

    /// <summary>
    /// The contours are drawn as the contour options and the legend's key say: the densest bin in
    /// the key's top range colour, the key's levels after a change of Intervals, no fill in Lines mode,
    /// no fill above a custom maximum unless Fill values > maximum is on.
    /// </summary>
    [Fact]
    public void ContoursAreDrawnInTheLegendsLevelsAndColours()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobStereonet2D-{Guid.NewGuid():N}.png");
        JobOrientationDataTests.WithWorkspace(file, (ws, project, launcher) =>
        {
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.OrientationConvention = traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            // Three trends times two plunges per cluster: twelve poles in two tight groups about
            // 120/40 and 240/40.
            traverse.DiscontinuityList = new[] { 118.0, 120, 122, 238, 240, 242 }.SelectMany(t => new[] { 38.0, 42 }.Select(p => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(t), Orientation2 = AngleData.FromDegrees(p), Quantity = 1 })).ToList();
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<ProjectionPaneViewModel>().Single().SelectedHemisphere = HemisphereDrawOptionVM.Lower;
            var contours = stereonet.contourEntity;
            (contours.IsVisible, stereonet.poleEntity.IsVisible) = (true, false);
            var key = Assert.IsType<DipsProject.ViewModels.Legends.ContourLegendVM>(stereonet.LegendVM.LegendVMs.Single(l => l.Name == "Contours").LegendContent).DensityConcentrations;
            JobOrientationDataTests.Computed(() => key.Count > 0);
            // The centre of the densest bin is where the top colour of the key should be drawn.
            var peak = contours.ContourResults.strategy.GetBinCenter(contours.ContourResults.values.MaxBy(v => v.Item2).Item1);
            // Equal angle is a new view's projection; the bin centre's radians are turned into
            // degrees for `Pixel`.
            var (x, y) = Pixel(eProjectionMethodDrawOption.EqualAngle, peak.Trend * 180 / Math.PI, peak.Plunge * 180 / Math.PI);
            stereonet.WriteImageToStreamCallback = stream => Stereonet2DDrawing.WriteImage(stereonet, stream, Size, Size);
            // Exports again and returns only the pixel at the peak.
            SKColor Drawn()
            {
                ws.fileCommands!.ExportImageCommand.Execute(null);
                using var image = SKBitmap.Decode(file);
                return image.GetPixel(x, y);
            }
            // `SKColor` cast to `uint` packs ARGB, matching `Color.ToArgb` once read as `int`.
            Assert.Equal(key[^1].Color.ToArgb(), (int)(uint)Drawn());

            var options = contours.PoleVectorDensityContourOptions;
            (options.Intervals, options.ContourMode) = (5, eContourMode.Lines);
            // The changed options are assigned back so the entity takes them.
            contours.PoleVectorDensityContourOptions = options;
            // The legend's lower bounds must be the very levels the drawing contours at.
            Assert.Equal(key.Select(k => k.MinValue), Stereonet2DDrawing.ContourLevels(contours).Levels);
            Assert.Equal(5, key.Count);
            // In Lines mode nothing is filled, so the peak shows background.
            Assert.Equal(SKColors.White, Drawn());

            // A custom range below the peak leaves the net's background above its maximum, unless Fill values > maximum is on.
            double peakValue = contours.ContourResults.values.Max(v => v.Item2) * ContourEntity.BIN_SCALING_VALUE;
            // A range from a quarter to half of the peak leaves the peak above the maximum.
            options.CustomRange = new CustomRange { ApplyCustomRange = true, Min = peakValue / 4, Max = peakValue / 2 };
            (options.ContourMode, options.FillAboveMaximum) = (eContourMode.Filled, false);
            contours.PoleVectorDensityContourOptions = options;
            Assert.Equal(SKColors.White, Drawn());
            options.FillAboveMaximum = true;
            contours.PoleVectorDensityContourOptions = options;
            // With Fill values > maximum on, the peak takes the key's top colour again.
            Assert.Equal(key[^1].Color.ToArgb(), (int)(uint)Drawn());
            Assert.Empty(launcher.Errors);
        });
    }
}
