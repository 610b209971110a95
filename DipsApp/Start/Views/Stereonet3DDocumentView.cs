using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using DipsProject;
using Stereonet3D;

namespace DipsApp.Views;

/// <summary>
/// The 3D stereonet document: hosts Stereonet3D (its OpenGL control), adds to it the GL entities
/// of the view model's scene (Stereonet3DDrawing: contours, poles, intersections, planes, set and
/// fold windows, sets and folds, with their cones, ticks, envelopes and labels, overlay, axes,
/// centre cross and directional arrows) and gives it the display options' background colour. The
/// entities are made again when the poles' appearance, the entity list, an entity (its colour or
/// options), a window or set group or the view model (its display
/// options, vector mode) changes, once after a burst of changes (a recompute); the control's GL
/// resources are released when the view is unloaded, and the entities made again when it is
/// loaded again.
/// </summary>
public class Stereonet3DDocumentView : UserControl
{
   private readonly Stereonet3D.Stereonet3D stereonet = new();
   private readonly List<I3DEntity> added = new();
   private readonly List<INotifyPropertyChanged> watched = new();
   private DipsStereonet3DUCViewModel? vm;
   private bool refillPending;

   public Stereonet3DDocumentView()
   {
      Content = stereonet;
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsStereonet3DUCViewModel);
      // A tab switch or tiling unloads and loads the view again with the same data context.
      Loaded += (_, _) =>
      {
         if (vm == null)
            Attach(DataContext as DipsStereonet3DUCViewModel);
      };
      Unloaded += (_, _) =>
      {
         Attach(null);
         stereonet.Cleanup();
      };
   }

   private void Attach(DipsStereonet3DUCViewModel? newVM)
   {
      if (vm != null)
      {
         vm.poleEntity.AppearanceInvalidated -= RefillLater;
         if (vm.FlatEntityList is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= OnEntitiesChanged;
      }
      vm = newVM;
      Watch();
      if (vm != null)
      {
         vm.poleEntity.AppearanceInvalidated += RefillLater;
         if (vm.FlatEntityList is INotifyCollectionChanged list)
            list.CollectionChanged += OnEntitiesChanged;
      }
      Refill();
   }

   private void Watch()
   {
      foreach (var entity in watched)
         entity.PropertyChanged -= OnEntityChanged;
      watched.Clear();
      if (vm == null)
         return;
      watched.AddRange(vm.FlatEntityList.OfType<INotifyPropertyChanged>()
         .Concat(new INotifyPropertyChanged[] { vm, vm.poleEntity, vm.intersectionEntity, vm.setWindowGroupEntity, vm.setGroupEntity, vm.foldWindowGroupEntity, vm.bestFitFoldPlaneGroupEntity }).Distinct());
      foreach (var entity in watched)
         entity.PropertyChanged += OnEntityChanged;
   }

   private void OnEntityChanged(object? sender, PropertyChangedEventArgs e) => RefillLater();

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      Watch();
      RefillLater();
   }

   /// <summary>A recompute changes several entities at once: the scene (its contour textures) is made once, after it.</summary>
   private void RefillLater()
   {
      if (refillPending)
         return;
      refillPending = true;
      Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
      {
         refillPending = false;
         Refill();
      }));
   }

   private void Refill()
   {
      // The entities' GL objects belong to the control's context, which another GL view on this
      // thread may have left not current (MakeCurrent trusts its note of the last context made
      // current, which another view's render does not update).
      stereonet.EnsureContextAfterModalOperation();
      foreach (var entity in added)
      {
         stereonet.RemoveEntity(entity);
         entity.Dispose();
      }
      added.Clear();
      if (vm == null)
         return;

      var scene = Stereonet3DDrawing.Build(vm);
      stereonet.SetBackgroundColor(scene.Background);
      foreach (var entity in Stereonet3DDrawing.Entities(scene))
         Add(entity);
   }

   private void Add(I3DEntity entity)
   {
      stereonet.AddEntity(entity);
      added.Add(entity);
   }
}
