using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// User planes and folds as the ribbon adds them on the active 2D stereonet: the preview is placed,
/// named in its dialog and joins the project; the view draws the user plane as its options ask,
/// and not while its group is unticked.
/// </summary>
[Collection("Workspace")]
public class JobPlanesTests
{
    [Fact]
    public void AUserPlaneAndAFoldAreAddedOnAStereonet()
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        JobWorkspace.UiThread.Install(); // removed by JobWorkspace.Release
        var ws = DipsStart.CreateWorkspace(launcher);
        try
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            ws.stereonetCommands!.AddUserPlanesCommand.Execute(null);
            // The user places the preview plane on the stereonet, then names it in the dialog.
            var preview = Assert.Single(stereonet.FlatEntityList.OfType<DipsProject.ViewModels.TempPlaneEntity>());
            preview.DoneCommand.Execute(null);
            var dialog = Assert.IsType<DipsProject.ViewModels.UserPlaneDialogVM>(Assert.Single(launcher.Shown));
            dialog.Name = "Bedding";
            dialog.OkayAction();
            var plane = Assert.Single(project.entityManager.UserPlanes.GetAllTrackedStates).Value;
            Assert.Equal("Bedding", plane.Plane.ID);
            Assert.Empty(stereonet.FlatEntityList.OfType<DipsProject.ViewModels.TempPlaneEntity>());

            // The view draws its great circle in its colour while its Show Plane is on, and none then.
            var userPlane = Assert.Single(stereonet.FlatEntityList.OfType<DipsProject.ViewModels.PlaneEntity>());
            var layer = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
            IEnumerable<SKPlaneEntity> Circles() { Stereonet2DDrawing.Fill(stereonet, layer); return layer.Ents.OfType<SKPlaneEntity>().Where(e => e.DrawingLayer == eDrawingLayer.UserPlanes); }
            Assert.Equal(userPlane.Color, Assert.Single(Circles()).LineFormat.LineColor);
            // Unticking the User Planes group in the Visibility pane hides it, ticking it shows it again.
            stereonet.userPlaneGroupEntity.IsVisible = false;
            Assert.Empty(Circles());
            stereonet.userPlaneGroupEntity.IsVisible = true;
            Assert.Single(Circles());
            userPlane.ShowPlane = false;
            Assert.Empty(Circles());

            // A fold: its first window is drawn, then both are set in the fold dialog.
            ws.stereonetCommands.AddFoldAnalysisCommand.Execute(null);
            stereonet.FlatEntityList.OfType<DipsProject.ViewModels.TempWindowEntity>().First().DoneCommand.Execute(null);
            var foldDialog = Assert.IsType<DipsProject.ViewModels.FreehandFoldWindowDialogVM>(launcher.Shown[^1]);
            foldDialog.Name = "Anticline";
            foldDialog.OkayAction();
            Assert.Equal("Anticline", Assert.Single(project.entityManager.Folds.GetAllTrackedStates).Value.ID);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// A 2D stereonet view kept without a record for a user plane, as a file written elsewhere may
    /// hold it, gets one, shown, when the view records are built.
    /// </summary>
    [Fact]
    public void AViewWithoutARecordForAUserPlaneGetsOneShown()
    {
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobPlanes-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            var pole = TrendPlunge.FromRadianTrendPlunge(2, 0.7);
            project.entityManager.UserPlanes.Append(ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo { Plane = new DipsAPI.Plane { ID = "Bedding", Pole = pole, Quantity = 1, Weight = 1 } })).Do();
            var views = new StateTrackedSet<Stereonet2DView>("Views", [ProtoReference<Stereonet2DView>.Create(project.DefaultDataFactory.GetDefault<Stereonet2DView>())], x => x, x => x.ViewName, project.UndoRedoManager);
            var records = new Stereonet2DEntityViewManager(project.entityManager, project.DefaultDataFactory, project.UndoRedoManager, views);
            var record = records.Stereonet2DViewUserPlaneEntityVisibilities.GetSettableState(views.GetAllTrackedStates.Single(), project.entityManager.UserPlanes.GetAllTrackedStates.Single());
            Assert.True(record.Value.IsVisible);
        });
    }
}
