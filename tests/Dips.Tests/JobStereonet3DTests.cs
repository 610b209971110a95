using System.ComponentModel;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsApp.Views;
using DipsProject;
using Xunit;
using Color = System.Drawing.Color;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace Dips.Tests;

/// <summary>
/// The 3D stereonet of a project with contours, a set and a user plane: the scene its view draws
/// holds the contour levels' textures, the set's window, mean plane, confidence cone and labels, the
/// user plane as its options ask, the poles as the vector mode shows them, and what the changed
/// display options ask for.
/// </summary>
[Collection("Workspace")]
public class JobStereonet3DTests
{
    /// <summary>A direction's texel in a contour texture (the lower-hemisphere equal-angle net).</summary>
    private static int Texel(double trend, double plunge)
    {
        double r = Math.Tan((90 - plunge) / 2 * TestPoles.Deg), t = trend * TestPoles.Deg;
        int u = (int)((r * Math.Sin(t) + 1) / 2 * Stereonet3DDrawing.ContourTextureSize);
        int v = (int)((r * Math.Cos(t) + 1) / 2 * Stereonet3DDrawing.ContourTextureSize);
        return v * Stereonet3DDrawing.ContourTextureSize + u;
    }

    [Fact]
    public void ContoursASetAUserPlaneVectorModeAndDisplayOptionsMakeTheViewsScene()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (120, 40), (125, 40), (115, 40), (120, 45), (120, 35), (300, 70));
        try
        {
            ws.viewCommands!.NewStereonet3DViewCommand.Execute(null);
            var view = Assert.IsType<DipsStereonet3DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            view.contourEntity.IsVisible = true;
            project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
            {
                ID = "S", Color = Color.Magenta, SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    SetWindowType = eSetWindowType.Circular, Color = Color.Magenta, StatisticsSettings = new SetStatisticsSettings { OneStdDev = true },
                    CircularSetWindow = new DipsAPI.CircularWindow { ID = "S", Center = JobSetsTests.TP(120, 40), ConeAngle = AngleData.FromDegrees(15) },
                },
            })).Do();
            project.entityManager.UserPlanes.Append(ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo
            {
                Color = Color.Orange, Plane = new DipsAPI.Plane { ID = "P", Pole = JobSetsTests.TP(30, 20), Quantity = 1, Weight = 1 },
            })).Do();
            var set = view.setGroupEntity.ChildEntities.Single();
            set.IsVisible = set.ShowPlane = set.ShowConfidenceCones = set.ShowPoleLabel = set.ShowPlaneLabel = view.setWindowGroupEntity.ChildEntities.Single().IsVisible = true;
            var plane = view.FlatEntityList.OfType<DipsProject.ViewModels.PlaneEntity>().Single();
            (plane.IsVisible, plane.ShowPlane, plane.ShowPole) = (true, false, true);
            JobOrientationDataTests.Computed(() => view.contourEntity.ContourResults.values.Any(v => v.Item2 > 0) && set.SetResults.HasValue && set.SetResults.Value.MeanSetPlane.HasValue && set.SetResults.Value.SetStatistics.HasValue);

            // The display options as the Display Options dialog applies them; the view refills on the change.
            var changed = new List<string?>();
            view.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            var options = project.Stereonet3DDisplayOptions.Value;
            (options.ShowAxes, options.ShowCenterCross, options.ShowDirectionalArrows, options.BackgroundColor) = (true, false, false, Color.FromArgb(255, 20, 30, 40));
            project.Stereonet3DDisplayOptions.SetState(options).Do();
            Assert.Contains(nameof(DipsStereonet3DUCViewModel.DisplayOptions), changed);

            var scene = Stereonet3DDrawing.Build(view);
            Assert.Equal((true, false, false, Color.FromArgb(255, 20, 30, 40)), (scene.Axes, scene.CenterCross, scene.DirectionalArrows, scene.Background));
            // The contour options' ten levels as in the 2D view: the lowest (white) covers the whole
            // net, the highest (red) the cluster's peak.
            Assert.Equal(10, scene.ContourLevels.Count);
            Assert.True(scene.ContourLevels[0][4 * Texel(120, 40) + 3] > 200);
            Assert.Equal([255, 255, 255, 255], scene.ContourLevels[0].AsSpan(4 * Texel(30, 10), 4).ToArray());
            var top = scene.ContourLevels[9].AsSpan(4 * Texel(120, 40), 4).ToArray();
            Assert.True(top[3] > 200 && top[0] > 200 && top[2] < 60, $"highest level at the peak: {string.Join(",", top)}");
            // With a custom range below the peak and Fill values > maximum off, no level's texture covers the peak.
            var contourOptions = view.contourEntity.PoleVectorDensityContourOptions;
            double peakValue = view.contourEntity.ContourResults.values.Max(v => v.Item2) * DipsProject.ViewModels.ContourEntity.BIN_SCALING_VALUE;
            (contourOptions.CustomRange, contourOptions.FillAboveMaximum) = (new CustomRange { ApplyCustomRange = true, Min = peakValue / 4, Max = peakValue / 2 }, false);
            view.contourEntity.PoleVectorDensityContourOptions = contourOptions;
            Assert.All(Stereonet3DDrawing.Build(view).ContourLevels, level => Assert.True(level[4 * Texel(120, 40) + 3] < 50));
            Assert.Contains(scene.Outlines, o => o.Color.ToArgb() == Color.Magenta.ToArgb() && o.Points.Count > 50);
            var mean = Assert.Single(scene.Planes, p => p.Color.ToArgb() == Color.Magenta.ToArgb()).Planes.Single();
            Assert.True(TestPoles.AngleDeg(mean, new TrendPlunge(120 * TestPoles.Deg, 40 * TestPoles.Deg)) < 2, $"mean plane {mean}");
            Assert.Equal(6, scene.Poles[0].Poles.Count);
            // The confidence cone about the mean pole in its colour, and the set's name at its pole and dip vector.
            var cone = Assert.Single(scene.Lines);
            double angle = set.SetResults.Value.SetStatistics.Value.VariabilityConfidenceAngles.Single().ConfidenceAngle / TestPoles.Deg;
            Assert.Equal(set.ConfidenceConeColor, cone.Color);
            Assert.All(cone.Points, p => Assert.Equal(angle, TestPoles.AngleDeg(p, mean), 0.05));
            var labels = scene.Labels.Where(l => l.Text == "S").ToList();
            Assert.Equal([Color.Magenta, Color.Magenta], labels.Select(l => l.Color));
            Assert.Equal(90, TestPoles.AngleDeg(labels[0].At, labels[1].At), 0.1);
            // The user plane without its great circle, its pole in its colour.
            Assert.DoesNotContain(scene.Planes, p => p.Color.ToArgb() == Color.Orange.ToArgb());
            var pole = Assert.Single(scene.Poles, p => p.Color.ToArgb() == Color.Orange.ToArgb()).Poles.Single();
            Assert.True(TestPoles.AngleDeg(pole, new TrendPlunge(30 * TestPoles.Deg, 20 * TestPoles.Deg)) < 0.1, $"user plane's pole {pole}");

            // Dip vector mode shows each pole at its dip vector (120/40 at 300/50) and hides the windows.
            view.VectorMode.SetState(eVectorMode.Dip).Do();
            scene = Stereonet3DDrawing.Build(view);
            Assert.Contains(scene.Poles[0].Poles, p => TestPoles.AngleDeg(p, new TrendPlunge(300 * TestPoles.Deg, 50 * TestPoles.Deg)) < 0.1);
            Assert.Empty(scene.Outlines);
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
