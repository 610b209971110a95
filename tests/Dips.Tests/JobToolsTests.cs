using System.Collections;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using Xunit;
using static Dips.Tests.JobOrientationDataTests;

namespace Dips.Tests;

/// <summary>
/// Each annotation tool is added on a 2D stereonet through the ribbon's annotation command
/// (its temp entity placed and finished as the view does, its dialog accepted), edited, copied and
/// deleted through the ribbon with the tool selected in the visibility tree, and undone and redone.
/// </summary>
[Collection("Workspace")]
public class JobToolsTests
{
    /// <summary>A kind of tool: its add command, how the view places it, its tracked set and entities,
    /// and for one kind a drag in its edit dialog and whether a stored tool shows that drag.</summary>
    private sealed record Kind(IRelayCommand Add, Action<object> Place, Func<int> Count, Func<int, object> Value, IList Entities,
        Action<object>? Drag, Func<object, bool>? Dragged);

    private static Kind K<T>(IRelayCommand add, StateTrackedSet<T> set, IList entities, Action<object> place, Action<object>? drag = null, Func<T, bool>? dragged = null)
        => new(add, place, () => set.GetAllTrackedStates.Count(), i => set.GetAllTrackedStates.ElementAt(i).Value!, entities,
            drag, dragged is null ? null : o => dragged((T)o));

    private static List<Vector2D> Points(int n) => Enumerable.Range(0, n).Select(i => new Vector2D { X = 0.1 * i, Y = 0.2 * (i % 2) }).ToList();

    private static Kind Of(string kind, AnnotationCommands c, ToolManager t) => kind switch
    {
        // The text tool has no Done: the view finishes it with Added(true) on the click that places it.
        "Text" => K(c.AddTextToolCommand, t.TextTools, t.TextToolGroupEntity.ChildEntities, e => ((TempTextToolEntity)e).Added!(true)),
        "Arrow" => K(c.AddArrowToolCommand, t.ArrowTools, t.ArrowToolGroupEntity.ChildEntities, e => ((TempArrowToolEntity)e).DoneCommand.Execute(null)),
        // The line's second point is dragged while its edit dialog is open, as the view reports it.
        "Line" => K(c.AddLineToolCommand, t.LineTools, t.LineToolGroupEntity.ChildEntities, e => ((TempLineToolEntity)e).DoneCommand.Execute(null),
            e => ((TempLineToolEntity)e).GraphicallyEdited!((((TempLineToolEntity)e).Model.AnchorPoint, new AnchorPoint { CoordinateOption = eAnchorCoordinateOption.Logical, LogicalPoint = new() { X = 0.3, Y = -0.4 } })),
            l => l.AnchorPointSecondary.LogicalPoint.X == 0.3 && l.AnchorPointSecondary.LogicalPoint.Y == -0.4),
        "Polyline" => K(c.AddPolylineToolCommand, t.PolylineTools, t.PolylineToolGroupEntity.ChildEntities, e =>
        {
            var p = (TempPolylineToolEntity)e; p.Model.Points = Points(3); p.DoneCommand.Execute(null);
        }),
        "Polygon" => K(c.AddPolygonToolCommand, t.PolygonTools, t.PolygonToolGroupEntity.ChildEntities, e =>
        {
            var p = (TempPolygonToolEntity)e; p.Model.Points = Points(4); p.GetVertexCount = () => p.Model.Points.Count;
            Assert.True(p.DoneCommand.CanExecute(null)); p.DoneCommand.Execute(null);
        }),
        "Rectangle" => K(c.AddRectangleToolCommand, t.RectangleTools, t.RectangleToolGroupEntity.ChildEntities, e =>
        {
            var r = (TempRectangleToolEntity)e; r.Model.FirstCorner = new() { X = -0.3, Y = -0.2 }; r.Model.SecondCorner = new() { X = 0.4, Y = 0.5 }; r.DoneCommand.Execute(null);
        }),
        "Ellipse" => K(c.AddEllipseToolCommand, t.EllipseTools, t.EllipseToolGroupEntity.ChildEntities, e =>
        {
            var r = (TempEllipseToolEntity)e; r.Model.FirstCorner = new() { X = -0.3, Y = -0.2 }; r.Model.SecondCorner = new() { X = 0.4, Y = 0.5 }; r.DoneCommand.Execute(null);
        }),
        "TrendLine" => K(c.AddTrendLineCommand, t.TrendLineTools, t.TrendLineToolGroupEntity.ChildEntities, e => ((TempTrendLineToolEntity)e).DoneCommand.Execute(null)),
        "PitchGrid" => K(c.AddPitchGridCommand, t.PitchGridTools, t.PitchGridToolGroupEntity.ChildEntities, e => ((TempPitchGridToolEntity)e).DoneCommand.Execute(null)),
        // The fixed angle cone: its first, modal dialog is accepted as the command runs; then the centre is placed.
        "Cone" => K(c.AddConeFixedAngleCommand, t.ConeTools, t.ConeToolGroupEntity.ChildEntities, e => ((TempConeToolEntity)e).DoneCommand.Execute(null)),
        "MeasureAngle" => K(c.AddMeasureAngleToolCommand, t.MeasureAngleTools, t.MeasureAngleToolGroupEntity.ChildEntities, e =>
        {
            var m = (TempMeasureAngleToolEntity)e; m.GetIsReadyToComplete = () => true; m.DoneCommand.Execute(null);
        }),
        "LineFromTwoPlanes" => K(c.AddLineFromTwoPlanesToolCommand, t.LineIntersectionCalculatorTools, t.LineIntersectionCalculatorToolGroupEntity.ChildEntities, e =>
        {
            var m = (TempLineIntersectionCalculatorToolEntity)e; m.GetIsReadyToComplete = () => true; m.DoneCommand.Execute(null);
        }),
        "PlaneFromTwoVectors" => K(c.AddPlaneFromTwoVectorsToolCommand, t.PlaneIntersectionCalculatorTools, t.PlaneIntersectionCalculatorToolGroupEntity.ChildEntities, e =>
        {
            var m = (TempPlaneIntersectionCalculatorToolEntity)e; m.GetIsReadyToComplete = () => true; m.DoneCommand.Execute(null);
        }),
        _ => throw new ArgumentException(kind),
    };

    [Theory]
    [InlineData("Text")] [InlineData("Arrow")] [InlineData("Line")] [InlineData("Polyline")] [InlineData("Polygon")]
    [InlineData("Rectangle")] [InlineData("Ellipse")] [InlineData("TrendLine")] [InlineData("PitchGrid")] [InlineData("Cone")]
    [InlineData("MeasureAngle")] [InlineData("LineFromTwoPlanes")] [InlineData("PlaneFromTwoVectors")]
    public void AToolIsAddedEditedCopiedDeletedAndUndoneAndRedone(string name)
        => WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobTools-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            launcher.OnShow = vm => vm.OkayAction();
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var c = ws.annotationCommands!;
            var kind = Of(name, c, stereonet.ToolManager);
            var tree = ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<VisibilityTreeViewModel>().Single();
            var undo = ws.projectCommands!.UndoCommand;
            var redo = ws.projectCommands!.RedoCommand;

            Assert.True(kind.Add.CanExecute(null));
            kind.Add.Execute(null);
            kind.Place(stereonet.TempEntityTracker.ActiveTempEntity!);
            Assert.Equal(1, kind.Count());
            Assert.Null(stereonet.TempEntityTracker.ActiveTempEntity);
            var tool = Assert.IsAssignableFrom<IVisibilityObject>(Assert.Single(kind.Entities));

            // Selected in the visibility tree: the ribbon's edit opens the tool's dialog, accepted.
            tree.SelectedTreeItems.Add(tool);
            launcher.OnShow = vm => { kind.Drag?.Invoke(stereonet.TempEntityTracker.ActiveTempEntity!); vm.OkayAction(); };
            Assert.True(c.EditToolCommand.CanExecute(null));
            c.EditToolCommand.Execute(null);
            Assert.Null(stereonet.TempEntityTracker.ActiveTempEntity);
            bool Dragged() => kind.Dragged?.Invoke(kind.Value(0)) ?? true;
            Assert.True(Dragged());
            Assert.True(tool.IsVisible);
            // The properties pane hides it.
            tool.IsVisible = false;
            Assert.False(tool.IsVisible);

            c.CopyToolCommand.Execute(null);
            Assert.Equal(2, kind.Count());
            c.DeleteToolCommand.Execute(null);
            Assert.Equal(1, kind.Count());

            // Undo takes back the delete, the copy, the hiding, the edit and the add, one step each;
            // redo does them again. Each step: the tools left, whether the first is shown and still dragged.
            void Step(IRelayCommand command, int count, bool? visible, bool dragged = true)
            {
                Assert.True(command.CanExecute(null));
                command.Execute(null);
                Assert.Equal(count, kind.Count());
                Assert.Equal(count, kind.Entities.Count);
                if (visible is bool v) Assert.Equal(v, ((IVisibilityObject)kind.Entities[0]!).IsVisible);
                if (count == 1 && kind.Dragged is not null) Assert.Equal(dragged, Dragged());
            }
            Step(undo, 2, null); Step(undo, 1, false); Step(undo, 1, true); Step(undo, 1, true, dragged: false); Step(undo, 0, null);
            Step(redo, 1, true, dragged: false); Step(redo, 1, true); Step(redo, 1, false); Step(redo, 2, null); Step(redo, 1, false);
            Assert.False(redo.CanExecute(null));
        });

    [Fact]
    public void TheLineFromTwoPlanesDialogShowsTheCompassTrendOfTheLineWhereTheTypedPlanesMeet()
        => WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobTools-{Guid.NewGuid():N}.csv"), (ws, project, launcher) =>
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            LineIntersectionCalculatorDialogVM? dialog = null;
            launcher.OnShow = vm => dialog = (LineIntersectionCalculatorDialogVM)vm;
            ws.annotationCommands!.AddLineFromTwoPlanesToolCommand.Execute(null);
            var temp = (TempLineIntersectionCalculatorToolEntity)stereonet.TempEntityTracker.ActiveTempEntity!;
            temp.GetIsReadyToComplete = () => true;
            temp.DoneCommand.Execute(null);

            // The planes typed dip 60 towards 240 and 300 (poles 060/30 and 120/30): they meet in the line plunging 56.3 towards 270.
            dialog!.FirstPlane.Bearing = new DipsData.BearingData.TrendPlunge(60 * TestPoles.Deg, 30 * TestPoles.Deg);
            dialog.SecondPlane.Bearing = new DipsData.BearingData.TrendPlunge(120 * TestPoles.Deg, 30 * TestPoles.Deg);
            Assert.Equal(270, dialog.Trend, 1);
            Assert.Equal(56.3, dialog.Plunge, 1);
        });
}
