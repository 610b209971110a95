using StereonetRender.BaseRender;
using StereonetRender.SKRender;

namespace DipsApp.Views;

/// <summary>
/// One selectable entity of the 2D stereonet document (a plane, a set's or a fold's plane): the
/// view model's entity and the SK entities it is picked by, which are drawn as selected while it
/// is selected.
/// </summary>
public class EntitySelectionView2D : ISelectableEntity2DView
{
   private readonly List<IDrawableEntity<SKRenderContext>> drawables;

   public EntitySelectionView2D(object businessEntity, IEnumerable<IDrawableEntity<SKRenderContext>> drawables)
   {
      BusinessEntity = businessEntity;
      this.drawables = drawables.ToList();
   }

   public object BusinessEntity { get; }

   public IEnumerable<IDrawableEntity<SKRenderContext>> GetSelectableEntities() => drawables;

   public void OnEntitySelected(bool isSelected, object? businessEntity = null, IDrawableEntity<SKRenderContext>? drawableEntity = null)
   {
      foreach (var drawable in drawables.OfType<ISelectableEnt<SKRenderContext>>())
         drawable.IsSelected = isSelected;
   }
}
