using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsApp.Views;
using DipsComputeFlow.Data;
using DipsData.PoleData;
using DipsProject;
using DipsProject.ViewModels;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Selection in the 2D stereonet: a pole clicked in the view is the selection the view models get
/// (the pole grid in pole selection mode), and a plane selected in the visibility tree is shown as
/// selected in the view.
/// </summary>
[Collection("Workspace")]
public class JobSelectionTests
{
    private const int Size = 400;

    /// <summary>The control's click region: the entities are drawn into a pick window of 8 pixels about the point.</summary>
    private sealed class Click(PointSelectionDrawContextBuilder pick) : IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, object?>
    {
        public PointRegion GetRegion() => new() { PointSize = pick.Width, X = pick.XPos, Y = pick.YPos };
        public object? GetContext() => null;
        public bool IsEntityInRegion(IDrawableEntity<SKRenderContext> entity) => pick.IsEntitySelected(entity);
    }

    [Fact]
    public void APoleClickedIsTheSelectionAndAPlaneSelectedInTheTreeIsShownSelected()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (120, 40), (240, 40), (300, 60));
        var manager = new SelectionManager2D();
        var join = new Stereonet2DSelection(manager);
        var buffer = Marshal.AllocHGlobal(64);
        try
        {
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var document = Assert.IsType<DipsDocumentViewModel>(ws.ActiveDocumentView);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(document.ContentViewModel);
            ws.stereonetCommands!.AddUserPlanesCommand.Execute(null);
            Assert.Single(stereonet.FlatEntityList.OfType<TempPlaneEntity>()).DoneCommand.Execute(null);
            Assert.IsType<UserPlaneDialogVM>(Assert.Single(launcher.Shown)).OkayAction();
            JobOrientationDataTests.Computed(() => stereonet.poleEntity.GetAllPoles().Count() == 3);
            IReadOnlyList<PoleWithExtraData>? grid = null;
            document.processedDataVM.RequestGridSelectionCallback = poles => grid = poles;
            stereonet.IsPoleSelectionModeActive = true;

            // The view's entities are made and joined as the document view does, the mouse on the
            // pole plunging 40 towards 240; the click selects the topmost view hit there.
            var pole = stereonet.poleEntity.GetAllPoles().OfType<PoleWithExtraData>().Single(p => Math.Abs(p.Trend - 240 * Math.PI / 180) < 1e-6);
            var projection = Stereonet2DDrawing.Projection(stereonet);
            var at = projection.T2ToT1(pole);
            var selected = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
            join.Join(stereonet, selected, () => Maybe.From(at));
            int x = (int)(Size / 2 + at.X * Size / 2 * 0.25), y = (int)(Size / 2 - at.Y * Size / 2 * 0.25);
            var click = new Click(new PointSelectionDrawContextBuilder(Size, Size, 0.25f, buffer, projection.T2ToT1, stereonet.DipsDataVectorMode, x + 4, y + 4, 8, 8));
            // The control's hit test: the topmost view hit, collections hit-testing themselves.
            (ISelectableEntity2DView, IDrawableEntity<SKRenderContext>?, object?) Hit()
            {
                foreach (var (drawn, hitView) in manager.GetEntitiesForHitTesting())
                {
                    if (drawn is null && ((ISelectableCollectionView2D)hitView).HitTest(click) is ({ } business, var hitDrawable))
                        return (hitView, hitDrawable, business);
                    if (drawn is not null && click.IsEntityInRegion(drawn))
                        return (hitView, drawn, hitView.BusinessEntity);
                }
                throw new InvalidOperationException("nothing under the click");
            }
            var (view, drawable, entity) = Hit();
            manager.HandleEntitySelection(view, false, entity, drawable);

            Assert.Same(pole, Assert.Single(grid!));
            Assert.True(Assert.IsType<SKPoleEntity>(drawable).IsSelected);
            // A refill of the view keeps the selection.
            join.Join(stereonet, selected, () => Maybe.From(at));
            Assert.Same(pole, Assert.Single(manager.GetSelectedBusinessEntities()));

            var tree = ws.LeftPaneItems.Select(p => p.ContentViewModel).OfType<VisibilityTreeViewModel>().Single();
            var plane = Assert.Single(stereonet.FlatEntityList.OfType<PlaneEntity>());
            tree.SelectedTreeItems.Add(plane);
            Assert.Same(plane, Assert.Single(manager.GetSelectedBusinessEntities()));
            Assert.True(Assert.Single(selected.Ents.OfType<SKPlaneEntity>()).IsSelected);
            Assert.DoesNotContain(selected.Ents.OfType<SKPoleEntity>(), p => p.IsSelected);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
            JobWorkspace.Release(ws, recipient, launcher, join);
        }
    }

    /// <summary>
    /// A pole hovered in the view loses its highlight once its view is reported as no longer
    /// hovered.
    /// </summary>
    [Fact]
    public void AHoveredPoleIsNoLongerHighlightedWhenItsViewIsLeft()
    {
        var pole = new Pole(new DipsData.BearingData.TrendPlunge(1, 0.5), 1, 1, Maybe<DipsData.BearingData.Vector3D>.None, Maybe<double>.None);
        var drawn = new SKPoleEntity(pole, eDrawingLayer.Poles);
        var view = new PoleCollectionSelectionView(new() { [pole] = (drawn, new SKPlaneEntity(pole, new LineFormat(System.Drawing.Color.Red), eDrawingLayer.SetPlanes)) },
            () => Maybe<DipsStereonet.Vector2D>.None, null);
        using var manager = new SelectionManager2D();

        manager.HandleEntityHover(view, drawn, true);
        Assert.True(drawn.IsHighlight);
        manager.HandleEntityHover(view, null, false);
        Assert.False(drawn.IsHighlight);
    }

    /// <summary>
    /// The pole grid and a 2D stereonet in pole selection mode share their selection: rows selected
    /// in the grid are selected in the view, and poles selected in the view are the grid's selected
    /// rows, until the mode is left.
    /// </summary>
    [Fact]
    public void ThePoleGridAndThe2DStereonetShareTheirSelection()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher, (120, 40), (240, 40), (300, 60));
        var manager = new SelectionManager2D();
        var join = new Stereonet2DSelection(manager);
        try
        {
            // The grid view joins as it is loaded, before the stereonet is opened.
            var gridDocument = ws.DocumentViews.OfType<DipsDocumentViewModel>().Single(d => d.ContentViewModel is ProcessedDataGridViewModel);
            int shown = 0;
            var gridSelection = new PoleGridSelection(gridDocument, ws.DocumentViews, () => shown++);
            ws.viewCommands!.NewStereonet2DViewCommand.Execute(null);
            var stereonet = Assert.IsType<DipsStereonet2DUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            JobOrientationDataTests.Computed(() => stereonet.poleEntity.GetAllPoles().Count() == 3);
            join.Join(stereonet, new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty), () => Maybe<DipsStereonet.Vector2D>.None);
            stereonet.IsPoleSelectionModeActive = true;
            var poles = stereonet.poleEntity.GetAllPoles().OfType<PoleWithExtraData>().ToList();
            var rows = poles.Select(project.PoleDataGridProcessedDataVM.GetGridRowFromPole).ToList();

            gridSelection.Report(new[] { rows[0], rows[2] });
            Assert.Equal(new HashSet<object>([poles[0], poles[2]]), manager.GetSelectedBusinessEntities().ToHashSet());

            // What a click in the view sends.
            WeakReferenceMessenger.Default.Send(new SelectionChangedMessage([poles[1]]));
            Assert.Equal(1, shown);
            Assert.Same(rows[1], Assert.Single(gridSelection.SelectedRows));

            stereonet.IsPoleSelectionModeActive = false;
            Assert.Empty(gridSelection.SelectedRows);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher, join);
        }
    }
}
