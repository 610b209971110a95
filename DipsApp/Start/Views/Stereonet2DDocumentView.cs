using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using CSharpFunctionalExtensions;
using DipsProject;
using LORRAVIA.CommonCode;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetWPF;

namespace DipsApp.Views;

/// <summary>
/// The 2D stereonet document: StereonetUserControl draws two layers made from the view model's
/// entities, the net and an entity layer holding the SK entities that Stereonet2DDrawing makes
/// from the visible entities. The projection follows the view's projection mode and the vector
/// mode its vector mode; the entities are refilled when the poles' appearance, the entity list,
/// an entity or the view model's settings change. The view model's image is drawn off-screen at
/// the size shown, the net in the view's display options. A third layer draws what is selected;
/// Stereonet2DSelection joins the control's selection manager to the view models. The control's
/// mouse handles (pressed, released, right button released) and the moves with the button down
/// place and edit the active preview through Stereonet2DPreview, whose Done and Cancel the right
/// button's context menu offers; with no preview, the right button offers the menu of what is
/// under it (a placed user plane's, window's or tool's) or, in pole selection, the pole selection's.
/// The bearing under the mouse, turned as the vector mode shows it, is the view model's orientation,
/// which the status bar shows.
/// </summary>
public class Stereonet2DDocumentView : UserControl
{
   private readonly StereonetUserControl stereonet = new();
   private readonly ObservableCollection<IDrawLayerBase> layers = new();
   private readonly SKStereonetOverlayLayer overlay = new(new StereonetRender.SKRender.StereonetOverlaySettings(), (e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
   private readonly SKStereonetEntityLayer entities = new((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
   // The selectable SK entities, drawn only as selected, over the entities.
   private readonly SKStereonetEntityLayer selected = new((e, c) => ((ISelectableEnt<SKRenderContext>)e).DrawSelected(c), e => ((ISelectableEnt<SKRenderContext>)e).SelectionIsDirty);
   private readonly Stereonet2DSelection selection;
   private DipsStereonet2DUCViewModel? vm;
   private Stereonet2DPreview? preview;

   public Stereonet2DDocumentView()
   {
      Content = stereonet;
      stereonet.DrawLayers = layers;
      selection = new(stereonet.SelectionManager2D);
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsStereonet2DUCViewModel);

      // The active preview's Done and Cancel, else the menu of what is under the mouse or the pole selection's.
      JoinMouse(this, stereonet, () => preview, region => preview?.Active != null ? preview.Menu : selection.MenuAt(region) ?? vm?.PoleSelectionContextMenuProvider);
      // The orientation under the mouse, in the view's projection and vector mode, for the status bar; none off the view.
      MouseMove += (_, _) => { if (vm != null) vm.Orientation = Stereonet2DDrawing.Orientation(vm, stereonet.MousePosition); };
      MouseLeave += (_, _) => { if (vm != null) vm.Orientation = Maybe<DipsData.BearingData.TrendPlunge>.None; };
   }

   /// <summary>
   /// Joins a net's mouse (the 2D stereonet's or the rosette's) to the preview that preview gives:
   /// the control's handles (pressed, released) and the moves with the button down place it at the
   /// mouse's bearing and logical point, and the right button's release shows the menu that menuAt
   /// gives for the point, if it has items; nothing is hovered while it shows.
   /// </summary>
   internal static void JoinMouse(UserControl view, StereonetUserControl stereonet, Func<Stereonet2DPreview?> preview,
      Func<IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, SelectionContext>, IContextMenuProvider?> menuAt)
   {
      void AtMouse(Action<Stereonet2DPreview, DipsData.BearingData.TrendPlunge, DipsStereonet.Vector2D> act)
      {
         if (preview() is { } p && stereonet.MousePosition.HasValue && stereonet.MousePositionLogical.HasValue)
            act(p, stereonet.MousePosition.Value, stereonet.MousePositionLogical.Value);
      }

      var point = new IsInRegionEnabledMode(IsInRegionEnabledMode.SelectionMode.Point);
      stereonet.DownHandle = new() { Mode = point };
      stereonet.SelectionHandle = new() { Mode = point };
      stereonet.ContextMenuHandle = new() { Mode = point };
      stereonet.DownHandle.RegionChanged += region => { if (region.HasValue) AtMouse((p, at, logical) => p.Press(at, logical)); };
      stereonet.SelectionHandle.RegionChanged += region => { if (region.HasValue) AtMouse((p, at, logical) => p.Release(at, logical)); };
      stereonet.ContextMenuHandle.RegionChanged += region =>
      {
         if (region.HasValue && menuAt(region.Value) is { } menu && menu.GetContextMenuItems().Any())
         {
            stereonet.IsContextMenuOpen = true;
            LORRAVIA.CommonCode_WPF.ContextMenuService.ShowContextMenuFor(menu, view, () => stereonet.IsContextMenuOpen = false);
         }
      };
      // The control has taken the mouse's position when its move reaches here.
      view.MouseMove += (_, e) => { if (e.LeftButton == MouseButtonState.Pressed) AtMouse((p, at, logical) => p.Drag(at, logical)); };
   }

   private readonly List<INotifyPropertyChanged> watched = new();

   private void Attach(DipsStereonet2DUCViewModel? newVM)
   {
      if (vm != null)
      {
         vm.PropertyChanged -= OnViewModelChanged;
         vm.poleEntity.AppearanceInvalidated -= Refill;
         vm.WriteImageToStreamCallback = null;
         if (vm.FlatEntityList is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= OnEntitiesChanged;
      }
      vm = newVM;
      Watch();
      preview?.Detach();
      preview = vm == null ? null : new Stereonet2DPreview(vm, Refill);
      if (vm == null)
         return;
      vm.PropertyChanged += OnViewModelChanged;
      vm.poleEntity.AppearanceInvalidated += Refill;
      var shown = vm;
      vm.WriteImageToStreamCallback = stream => Stereonet2DDrawing.WriteImage(shown, stream, Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight));
      if (vm.FlatEntityList is INotifyCollectionChanged list)
         list.CollectionChanged += OnEntitiesChanged;
      Refill();
   }

   /// <summary>Follows the property changes of the drawn entities.</summary>
   private void Watch()
   {
      foreach (var entity in watched)
         entity.PropertyChanged -= OnViewModelChanged;
      watched.Clear();
      if (vm == null)
         return;
      watched.AddRange(vm.FlatEntityList.OfType<INotifyPropertyChanged>()
         .Concat(new INotifyPropertyChanged[] { vm.poleEntity, vm.contourEntity, vm.intersectionEntity }).Distinct());
      foreach (var entity in watched)
         entity.PropertyChanged += OnViewModelChanged;
   }

   // The bearing under the mouse, set as it moves, changes nothing drawn.
   private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (sender != vm || e.PropertyName != nameof(DipsStereonet2DUCViewModel.Orientation))
         Refill();
   }

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      Watch();
      Refill();
   }

   private void Refill()
   {
      if (vm == null)
         return;

      stereonet.StereographicProjection = Stereonet2DDrawing.Projection(vm);
      stereonet.VectorMode = vm.DipsDataVectorMode;
      overlay.Settings = Stereonet2DDrawing.Overlay(vm);
      Stereonet2DDrawing.Fill(vm, entities);
      selection.Join(vm, selected, () => stereonet.MousePositionLogical);

      if (layers.Count == 0)
      {
         layers.Add(overlay);
         layers.Add(entities);
         layers.Add(selected);
      }
   }
}
