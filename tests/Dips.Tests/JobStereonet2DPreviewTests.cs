using System.IO;
using CSharpFunctionalExtensions;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using DipsProject.ViewModels.AnnotativeTools;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Themes;
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using Xunit;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace Dips.Tests;

/// <summary>
/// Placing on the 2D stereonet: what the ribbon's commands ask the user to place is placed with the
/// mouse as the document view hands it on (Stereonet2DPreview), finished by the Done of the
/// preview's context menu, and edited through its dialog (a corner dragged in Edit mode); what is
/// clicked in the view can be edited; the view's display options are drawn.
/// </summary>
[Collection("Workspace")]
public class JobStereonet2DPreviewTests
{
   /// <summary>A new 2D stereonet showing the lower hemisphere, and its previews joined as the document view joins them.</summary>
   private static (DipsStereonet2DUCViewModel, Stereonet2DPreview) Open(DipsWorkspace ws)
   {
      ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
      var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
      ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<ProjectionPaneViewModel>().Single().SelectedHemisphere = HemisphereDrawOptionVM.Lower;
      return (stereonet, new Stereonet2DPreview(stereonet, () => { }));
   }

   /// <summary>The mouse over a direction (degrees): its logical point and the bearing the control reads there.</summary>
   private static void Mouse(DipsStereonet2DUCViewModel stereonet, Action<TrendPlunge, DipsStereonet.Vector2D> act, double trend, double plunge)
   {
      var projection = Stereonet2DDrawing.Projection(stereonet);
      var logical = projection.T2ToT1(new TrendPlunge(trend * TestPoles.Deg, plunge * TestPoles.Deg));
      act(projection.T1ToT2(logical), logical);
   }

   private static void Done(Stereonet2DPreview preview) =>
      Assert.Single(preview.Menu!.GetContextMenuItems(), i => i.Text == "Done").Command!.Execute(null);

   private static SetEntity AddedSet(DipsStereonet2DUCViewModel stereonet)
   {
      var set = Assert.Single(stereonet.SetManager.SetGroupEntity.ChildEntities);
      JobWorkspace.UiThread.Wait(() => set.SetResults.Map(r => r.NumPoles).GetValueOrDefault() != 0, 100);
      return set;
   }

   private static readonly (double, double)[] Poles = [(120, 40), (125, 40), (115, 40), (120, 45), (120, 35), (240, 40), (300, 60), (120, 70)];

   [Fact]
   public void ACircularSetWindowPressedAtAPoleAndDraggedHoldsThePolesWithinItsCone()
   {
      var recipient = new object();
      var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
      var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Poles);
      try
      {
         var (stereonet, preview) = Open(ws);
         ws.stereonetCommands!.AddCircularSetWindowCommand.Execute(null);
         // Pressed at the pole plunging 40 towards 120, released 15 degrees below it.
         Mouse(stereonet, preview.Press, 120, 40);
         Mouse(stereonet, preview.Drag, 120, 50);
         Mouse(stereonet, preview.Release, 120, 55);
         var layer = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
         Stereonet2DDrawing.Fill(stereonet, layer);
         Assert.Single(layer.Ents.OfType<SKPolygonEntity>());

         Done(preview);
         var dialog = Assert.IsType<CircularSetWindowDialogVM>(Assert.Single(launcher.Shown));
         Assert.Equal(15, dialog.ConeAngleVM.AngleDegrees, 3);
         dialog.OkayAction();
         Assert.Equal(5, AddedSet(stereonet).SetResults.Value.NumPoles);
         Assert.Null(stereonet.TempEntityTracker.ActiveTempEntity);
         Assert.True(ws.stereonetCommands.AddCircularSetWindowCommand.CanExecute(null));
      }
      finally
      {
         JobWorkspace.Release(ws, recipient, launcher);
      }
   }

   /// <summary>
   /// The corners of a freehand set window imported in its Edit Coordinates dialog reach the
   /// window's preview and so the set saved; a row left with an empty cell is dropped from the
   /// corners, as OK closes the dialog.
   /// </summary>
   [Theory]
   [InlineData(false)]
   [InlineData(true)]
   public void AFreehandSetWindowKeepsTheCornersImportedInEditCoordinates(bool withAnEmptyCell)
   {
      var csv = Path.Combine(Path.GetTempPath(), $"JobPreview-{Guid.NewGuid():N}.csv");
      var recipient = new object();
      var launcher = new JobWorkspace.Launcher(csv) { ThrowOnError = true };
      var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Poles);
      try
      {
         var (stereonet, preview) = Open(ws);
         (double, double)[] corners = [(100, 30), (140, 30), (140, 50), (100, 50)];
         var convention = project.ReportingOrientationConvention.Value;
         var lines = corners.Select(c => SphericalConverter.ConvertFromTrendPlunge(new TrendPlunge(c.Item1 * TestPoles.Deg, c.Item2 * TestPoles.Deg), convention))
            .Select(c => FormattableString.Invariant($"{c.Item1},{c.Item2}")).ToList();
         if (withAnEmptyCell)
            lines.Insert(2, "120,");
         File.WriteAllLines(csv, lines);
         launcher.OnShow = vm =>
         {
            if (vm is EditCoordinatesDialogVM edit)
            {
               edit.GridVM.ImportCSV();
               edit.OkayAction();
            }
         };

         ws.stereonetCommands!.AddFreehandSetWindowCommand.Execute(null);
         Mouse(stereonet, preview.Press, 200, 10);
         Mouse(stereonet, preview.Release, 200, 10);
         Done(preview);
         var dialog = Assert.IsType<FreehandSetWindowDialogVM>(Assert.Single(launcher.Shown));
         dialog.EditCoordinatesPrimaryWindowCommand.Execute(null);
         dialog.OkayAction();

         var saved = Assert.Single(project.entityManager.Sets.GetAllTrackedStates).Value.SetWindowEntityInfo.WrappedFreehandSetWindow.PrimaryWindow.Polygon;
         Assert.Equal(corners, saved.Select(c => (Math.Round(c.Trend.Degrees, 6), Math.Round(c.Plunge.Degrees, 6))));
         Assert.Equal(5, AddedSet(stereonet).SetResults.Value.NumPoles);
      }
      finally
      {
         JobWorkspace.Release(ws, recipient, launcher);
         File.Delete(csv);
      }
   }

   /// <summary>
   /// A user plane placed by a click at its pole and a trend line by a click at its trend, then
   /// each clicked in the view as the control's selection manager takes the click, can be edited
   /// and deleted from the ribbon.
   /// </summary>
   [Fact]
   public void AUserPlaneAndATrendLinePlacedByClicksAndClickedInTheViewCanBeEditedAndDeleted()
   {
      var recipient = new object();
      var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
      var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Poles);
      var manager = new SelectionManager2D();
      var join = new Stereonet2DSelection(manager);
      try
      {
         var (stereonet, preview) = Open(ws);
         var commands = ws.stereonetCommands!;
         commands.AddUserPlanesCommand.Execute(null);
         Mouse(stereonet, preview.Press, 240, 30);
         Mouse(stereonet, preview.Release, 240, 30);
         Done(preview);
         Assert.IsType<UserPlaneDialogVM>(Assert.Single(launcher.Shown)).OkayAction();
         var plane = Assert.Single(stereonet.FlatEntityList.OfType<PlaneEntity>());
         Assert.True(TestPoles.AngleDeg(plane.Plane.GetPoleBearing(), new TrendPlunge(240 * TestPoles.Deg, 30 * TestPoles.Deg)) < 0.01);

         var tools = ws.annotationCommands!;
         tools.AddTrendLineCommand.Execute(null);
         Mouse(stereonet, preview.Press, 300, 20);
         Mouse(stereonet, preview.Release, 300, 20);
         Done(preview);
         Assert.IsType<TrendLineDialogVM>(launcher.Shown[1]).OkayAction();
         var trendLine = Assert.Single(stereonet.ToolManager.TrendLineToolGroupEntity.ChildEntities);
         Assert.Equal(300, trendLine.Tool.Trend.Degrees, 6);

         var selected = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
         join.Join(stereonet, selected, () => Maybe<DipsStereonet.Vector2D>.None);
         void Click(object entity)
         {
            var (drawn, view) = manager.GetEntitiesForHitTesting().First(h => h.Item2.BusinessEntity == entity);
            manager.HandleEntitySelection(view, false, entity, drawn);
         }
         Assert.False(commands.EditUserPlaneCommand.CanExecute(null));
         Click(plane);
         Assert.True(commands.EditUserPlaneCommand.CanExecute(null));
         Assert.True(commands.DeleteUserPlaneCommand.CanExecute(null));
         Click(trendLine);
         Assert.False(commands.EditUserPlaneCommand.CanExecute(null));
         Assert.True(tools.EditToolCommand.CanExecute(null));
         Assert.True(tools.DeleteToolCommand.CanExecute(null));
      }
      finally
      {
         JobWorkspace.Release(ws, recipient, launcher, join);
      }
   }

   /// <summary>
   /// A polygon tool's corners are added by presses; once Done has opened its dialog (Edit mode), a
   /// press beside a corner takes that corner and the drag moves it, and the tool saved has its three
   /// corners with the one moved.
   /// </summary>
   [Fact]
   public void APolygonToolsCornerIsDraggedInEditMode()
   {
      var recipient = new object();
      var launcher = new JobWorkspace.Launcher { ThrowOnError = true };
      var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Poles);
      try
      {
         var (stereonet, preview) = Open(ws);
         ws.annotationCommands!.AddPolygonToolCommand.Execute(null);
         foreach (var trend in new[] { 0.0, 120, 240 })
         {
            Mouse(stereonet, preview.Press, trend, 30);
            Mouse(stereonet, preview.Release, trend, 30);
         }
         Done(preview);
         var dialog = Assert.IsType<PolygonToolDialogVM>(Assert.Single(launcher.Shown));
         Mouse(stereonet, preview.Press, 125, 35);
         Mouse(stereonet, preview.Drag, 120, 50);
         Mouse(stereonet, preview.Release, 120, 60);
         dialog.OkayAction();

         var projection = Stereonet2DDrawing.Projection(stereonet);
         var expected = new[] { (0, 30), (120, 60), (240, 30) }.Select(c => projection.T2ToT1(new TrendPlunge(c.Item1 * TestPoles.Deg, c.Item2 * TestPoles.Deg)));
         var points = Assert.Single(stereonet.ToolManager.PolygonTools.GetAllTrackedStates).Value.Points;
         Assert.Equal(expected.Select(p => (Math.Round(p.X, 9), Math.Round(p.Y, 9))), points.Select(p => (Math.Round(p.X, 9), Math.Round(p.Y, 9))));
      }
      finally
      {
         JobWorkspace.Release(ws, recipient, launcher);
      }
   }

   [Fact]
   public void TheExportedImageOfADarkModeViewHasTheDarkBackground()
   {
      var file = Path.Combine(Path.GetTempPath(), $"JobPreview-{Guid.NewGuid():N}.png");
      var recipient = new object();
      var launcher = new JobWorkspace.Launcher(file) { ThrowOnError = true, Answer = true };
      var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, Poles);
      try
      {
         var (stereonet, _) = Open(ws);
         ws.viewCommands!.ToggleDarkModeCommand.Execute(null);
         stereonet.WriteImageToStreamCallback = stream => Stereonet2DDrawing.WriteImage(stereonet, stream, 200, 200);
         ws.fileCommands!.ExportImageCommand.Execute(null);
         using var image = SKBitmap.Decode(file);
         var dark = new SKColor(45, 45, 48);
         Assert.Equal(dark, image.GetPixel(2, 2));
         Assert.Equal(dark, image.GetPixel(100, 60));
      }
      finally
      {
         ThemeControl.ChangeTheme(ThemeControl.getLightTheme());
         JobWorkspace.Release(ws, recipient, launcher);
         File.Delete(file);
      }
   }
}
