using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsProject;
using LORRAVIA.CommonCode;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using Vector2D = DipsStereonet.Vector2D;

namespace DipsApp.Views;

/// <summary>
/// Joins a 2D stereonet document's selection manager to the view models: what is picked in the
/// view is sent as a SelectionChangedMessage (to the visibility tree and, in pole selection mode,
/// the pole grid), and a RequestSelectionInViewMessage (from the visibility tree or the grid) is
/// shown as selected. Each refill of the entities registers the views of what is drawn again and
/// keeps what was selected. What is under the right button offers its own context menu.
/// </summary>
public class Stereonet2DSelection
{
   private readonly SelectionManager2D selection;
   private List<ISelectableEntity2DView> views = new();

   public Stereonet2DSelection(SelectionManager2D selection)
   {
      this.selection = selection;
      selection.SelectionChanged = items => WeakReferenceMessenger.Default.Send(new SelectionChangedMessage(items));
      WeakReferenceMessenger.Default.Register<RequestSelectionInViewMessage>(this, (_, m) => selection.OnRequestSelection(m.Value));
   }

   /// <summary>
   /// Registers the selectable views of the view model's drawn entities, their SK entities in the
   /// selection layer; the poles are hit at the logical mouse position.
   /// </summary>
   public void Join(DipsStereonet2DUCViewModel vm, SKStereonetEntityLayer selected, Func<Maybe<Vector2D>> mouse)
   {
      var kept = selection.GetSelectedBusinessEntities().ToList();
      selection.ClearAllSelections(sendCallbacks: false);
      foreach (var view in views)
      {
         if (view is ISelectableCollectionView2D collection)
            selection.UnregisterSelectableCollectionView(collection);
         else
            selection.UnregisterSelectableEntityView(view);
      }

      views = Stereonet2DDrawing.SelectionViews(vm, selected, mouse);
      foreach (var view in views)
      {
         if (view is ISelectableCollectionView2D collection)
            selection.RegisterSelectableCollectionView(collection, selected);
         else
            selection.RegisterSelectableEntityView(view, selected);
      }
      selection.AddSelectableLayer(selected);
      selection.OnRequestSelection(kept);
   }

   /// <summary>
   /// The context menu of what is under the region (the right button's point): the topmost drawn
   /// entity that offers a menu with items, a placed user plane's, window's or tool's; none if
   /// nothing there does.
   /// </summary>
   public IContextMenuProvider? MenuAt<TContext>(IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext> region) =>
      selection.GetEntitiesForHitTesting()
         .Where(h => h.Entity != null && h.View.BusinessEntity is IContextMenuProvider && region.IsEntityInRegion(h.Entity))
         .Select(h => (IContextMenuProvider)h.View.BusinessEntity)
         .FirstOrDefault(m => m.GetContextMenuItems().Any());
}
