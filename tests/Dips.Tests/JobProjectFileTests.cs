/*
 * Saves a new project built in code, with orientation data, a set, a plane, a fold, a filter, a 2D
 * view and a text tool, as .dips9 through Save As, then opens the file in a second workspace and
 * checks each item came back. Open is shared with other test classes; it builds a fresh workspace
 * on the same launcher path, runs the Open command and hands back that workspace, its project and
 * the errors the launcher collected, leaving the caller to unregister the returned workspace.
 */
using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsApp;
using DipsProject;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A new project saved as .dips9 and opened again through FileCommands keeps its
/// orientation data, traverses, sets, planes, folds, filters, tools and views.
/// </summary>
[Collection("Workspace")]
public class JobProjectFileTests
{
    /// <summary>
    /// Converts degrees to the radians TrendPlunge takes, so Deg(60, 30) gives trend π/3 ≈ 1.047
    /// and plunge π/6 ≈ 0.524.
    /// </summary>
    private static TrendPlunge Deg(double trend, double plunge) => TrendPlunge.FromRadianTrendPlunge(trend * Math.PI / 180, plunge * Math.PI / 180);

    /// <summary>Opens <paramref name="file"/> in a fresh workspace through the Open command.</summary>
    internal static (DipsWorkspace ws, Project project, List<string> errors) Open(string file, Action<DipsWorkspace>? beforeOpen = null)
    {
        // The launcher holds the file's path, so the Open command reads the file the caller saved.
        var launcher = new JobWorkspace.Launcher(file);
        JobWorkspace.UiThread.Install(); // the caller's, or removed when its test ends
        var ws = DipsStart.CreateWorkspace(launcher);
        // The hook runs after the workspace is made but before the file is opened, so a caller can
        // set up the workspace first.
        beforeOpen?.Invoke(ws);
        ws.fileCommands!.OpenFileCommand.Execute(null);
        // Only the launcher is unregistered here; the returned workspace stays registered, and
        // callers unregister it themselves once done, as this class does with fresh.
        WeakReferenceMessenger.Default.UnregisterAll(launcher);
        return (ws, (Project)ws.ActiveProject!, launcher.Errors);
    }

    [Fact]
    public void SavedProjectOpensWithItsContent()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobProjectFile-{Guid.NewGuid():N}.dips9");
        var recipient = new object();
        // Dialogs ask for system information through the messenger, and with no answer registered
        // the request would go unanswered.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        // App answers the dialogs' help page request; no help pages here.
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        // Saving and opening both go through this one path, so the file written by Save As is the
        // one read back by Open.
        var launcher = new JobWorkspace.Launcher(file);
        JobWorkspace.UiThread.Install();
        try
        {
            var ws = DipsStart.CreateWorkspace(launcher);
            var p = (Project)ws.ActiveProject!;
            var traverse = p.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.Name = "Scanline A";
            traverse.DiscontinuityList = [
                new DiscontinuityData { Orientation1 = new AngleData(1.0), Orientation2 = new AngleData(0.5), Quantity = 1 },
                new DiscontinuityData { Orientation1 = new AngleData(2.0), Orientation2 = new AngleData(0.7), Quantity = 2 }];
            p.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            p.entityManager.Sets.Append(ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
            {
                ID = "Set 1",
                SetWindowEntityInfo = new SetWindowEntityInfo
                {
                    SetWindowType = eSetWindowType.Circular,
                    CircularSetWindow = new CircularWindow { ID = "Set 1", Center = Deg(60, 30), ConeAngle = new AngleData(0.3) },
                    StatisticsSettings = new SetStatisticsSettings { OneStdDev = true },
                },
            })).Do();
            p.entityManager.UserPlanes.Append(ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo
            {
                Plane = new DipsAPI.Plane { ID = "Plane 1", Pole = Deg(120, 40), Quantity = 1, Weight = 1 },
            })).Do();
            p.entityManager.Folds.Append(ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo
            {
                ID = "Fold 1",
                FoldWindowEntityInfo = new FoldWindowEntityInfo
                {
                    WrappedFreehandFoldWindow = new WrappedFreehandWindow
                    {
                        ID = "Fold 1",
                        PrimaryWindow = new FreehandWindow { Polygon = [Deg(10, 20), Deg(40, 20), Deg(25, 50)] },
                        SecondaryWindow = new FreehandWindow(),
                    },
                },
            })).Do();
            p.dataFilterManager.DataFilters.Append(ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "Dip > 60" })).Do();
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            // The new view is the last tracked one, and the text tool is attached to that view.
            var view = p.Stereonet2DViews.GetAllTrackedStates.Last();
            var text = p.DefaultDataFactory.GetDefault<TextToolEntityInfo>();
            text.Name = "Note";
            text.Text = "bench 3";
            p.stereonet2DEntityViewManager.Stereonet2DViewTextTools.GetStateTrackedSet(view).Append(ProtoReference<TextToolEntityInfo>.Create(text)).Do();
            // The view count is taken before saving and compared after opening, so any default
            // views count on both sides.
            int views = p.Stereonet2DViews.GetAllTrackedStates.Count();

            ws.fileCommands!.SaveFileAsCommand.Execute(null);
            // The saving workspace is unregistered so that only the opened project's workspace
            // answers requests from here on.
            WeakReferenceMessenger.Default.UnregisterAll(ws);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);

            var (fresh, q, errors) = Open(file);
            // Errors from saving are checked on the first launcher; errors from opening come back
            // separately from Open.
            Assert.Empty(launcher.Errors);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            var t = Assert.Single(q.entityManager.OrientationDataSets.GetAllTrackedStates, x => x.Value.Name == "Scanline A").Value;
            Assert.Equal([1.0, 2.0], t.DiscontinuityList!.Select(d => d.Orientation1.AngleRadians));
            Assert.Equal("Set 1", Assert.Single(q.entityManager.Sets.GetAllTrackedStates).Value.SetWindowEntityInfo.GetID());
            // The trend goes out and back in radians, so it is compared to 6 decimal places rather
            // than exactly.
            Assert.Equal(120, Assert.Single(q.entityManager.UserPlanes.GetAllTrackedStates).Value.Plane.Pole.Trend.Degrees, 6);
            Assert.Equal(3, Assert.Single(q.entityManager.Folds.GetAllTrackedStates).Value.FoldWindowEntityInfo.WrappedFreehandFoldWindow.PrimaryWindow.Polygon.Count);
            Assert.Contains(q.dataFilterManager.DataFilters.GetAllTrackedStates, x => x.Value.FilterString == "Dip > 60");
            // Comparing counts alone would pass even if the views were reordered, so the text tool
            // is also looked for on the last view.
            Assert.Equal(views, q.Stereonet2DViews.GetAllTrackedStates.Count());
            var qView = q.Stereonet2DViews.GetAllTrackedStates.Last();
            Assert.Equal("bench 3", Assert.Single(q.stereonet2DEntityViewManager.Stereonet2DViewTextTools.GetStateTrackedSet(qView).GetAllTrackedStates).Value.Text);
            WeakReferenceMessenger.Default.UnregisterAll(fresh);
        }
        finally
        {
            // Cleanup runs even when an assertion fails, so the UI thread, the recipient's
            // handlers and the temp file do not leak into later tests.
            JobWorkspace.UiThread.End();
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            File.Delete(file);
        }
    }
}
