using AppAPI;
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsApp;
using DipsProject;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>Sets of each window kind added to a project, their statistics and mean set planes on a 2D stereonet.</summary>
[Collection("Workspace")]
public class JobSetsTests
{
    internal static DipsAPI.TrendPlunge TP(double trend, double plunge) => new() { Trend = AngleData.FromDegrees(trend), Plunge = AngleData.FromDegrees(plunge) };

    /// <summary>A workspace as App makes it, its project holding a traverse of the given poles (trend, plunge in degrees).</summary>
    internal static (DipsWorkspace ws, Project project) WorkspaceWithPoles(object recipient, IDialogLauncher launcher, params (double trend, double plunge)[] poles)
    {
        // App answers these requests (the workspace as it starts, each dialog view model as it is made), unless another test's recipient has.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => { if (!m.HasReceivedResponse) m.Reply(new JobWorkspace.NoSystemInformation()); });
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => { if (!m.HasReceivedResponse) m.Reply(null!); });
        JobWorkspace.UiThread.Install(); // removed by JobWorkspace.Release
        // OpenGL is found, as App's check finds it on a machine with a graphics driver.
        var ws = DipsStart.CreateWorkspace(launcher, checkOpenGLSupport: () => (true, ""));
        var project = Assert.IsType<Project>(ws.ActiveProject);
        var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
        traverse.Name = "Test poles";
        traverse.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
        traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
        traverse.DiscontinuityList = poles.Select(p => new DiscontinuityData { Orientation1 = AngleData.FromDegrees(p.trend), Orientation2 = AngleData.FromDegrees(p.plunge), Quantity = 1 }).ToList();
        project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
        return (ws, project);
    }

    private static SetEntityInfo Set(string id, SetWindowEntityInfo window)
    {
        window.StatisticsSettings = new SetStatisticsSettings { OneStdDev = true };
        return new SetEntityInfo { ID = id, SetWindowEntityInfo = window };
    }

    [Fact]
    public void SetsOfEachWindowKindGiveTheStatisticsAndMeanPlaneOfThePolesInside()
    {
        // Five poles round each window's centre; a pole belongs to one set only.
        (double, double)[] Group(double t, double p) => [(t, p), (t + 5, p), (t - 5, p), (t, p + 5), (t, p - 5)];
        var centres = new[] { (120.0, 40.0), (210.0, 60.0), (30.0, 20.0), (300.0, 45.0) };
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = WorkspaceWithPoles(recipient, launcher, centres.SelectMany(c => Group(c.Item1, c.Item2)).Append((80.0, 5.0)).ToArray());
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);

            // Each set added starts the project's background compute; the next waits for its results.
            void Add(SetEntityInfo set)
            {
                project.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(set)).Do();
                var added = stereonet.SetManager.SetGroupEntity.ChildEntities.Last();
                JobWorkspace.UiThread.Wait(() => added.SetResults.Map(r => r.NumPoles).GetValueOrDefault() != 0, 100);
            }
            Add(Set("Circular", new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.Circular,
                CircularSetWindow = new DipsAPI.CircularWindow { ID = "Circular", Center = TP(120, 40), ConeAngle = AngleData.FromDegrees(15) },
            }));
            Add(Set("Curved", new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.Curved,
                CurvedSetWindow = new DipsAPI.CurvedWindow { ID = "Curved", FirstCorner = TP(190, 50), SecondCorner = TP(230, 70) },
            }));
            Add(Set("Freehand", new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.WrappedFreehand,
                WrappedFreehandSetWindow = new WrappedFreehandWindow
                {
                    ID = "Freehand",
                    PrimaryWindow = new DipsAPI.FreehandWindow { Polygon = [TP(15, 10), TP(45, 10), TP(45, 30), TP(15, 30)] },
                    SecondaryWindow = new DipsAPI.FreehandWindow(),
                },
            }));
            Add(Set("Cluster", new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.Cluster,
                ClusterSetWindow = new DipsAPI.ClusterWindow { ID = "Cluster", ClusterBearings = Group(300, 45).Select(p => TP(p.Item1, p.Item2)).ToList(), ClusterCenter = TP(300, 45) },
            }));

            Assert.Equal(4, stereonet.SetManager.SetWindowGroupEntity.ChildEntities.Count);
            var setEntities = stereonet.SetManager.SetGroupEntity.ChildEntities;
            Assert.Equal(new[] { "Circular", "Curved", "Freehand", "Cluster" }, setEntities.Select(s => s.Name));
            foreach (var (setEntity, centre) in setEntities.Zip(centres))
            {
                var results = setEntity.SetResults.GetValueOrThrow($"{setEntity.Name} has no results");
                Assert.True(results.NumPoles == 5, $"{setEntity.Name}: {results.NumPoles} poles, {results.NumEntries} entries");
                // The set plane's pole is the mean of its five poles: their centre within a degree.
                var mean = results.MeanSetPlane.GetValueOrThrow();
                Assert.True(TestPoles.AngleDeg(mean, new DipsData.BearingData.TrendPlunge(centre.Item1 * TestPoles.Deg, centre.Item2 * TestPoles.Deg)) < 1, $"{setEntity.Name}: mean {mean}");
                var stats = results.SetStatistics.GetValueOrThrow();
                Assert.True(stats.FisherK > 50, $"{setEntity.Name}: K {stats.FisherK}");
                Assert.Single(stats.VariabilityConfidenceAngles);
            }
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }
}
