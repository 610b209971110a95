using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using DipsProject;
using DipsProject.ViewModels;
using Stereonet3D;
using Stereonet3D.GL3DEntities;
using Planar = DipsData.BearingData.Planar;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsApp.Views;

/// <summary>
/// The 3D stereonet document: hosts Stereonet3D (its OpenGL control) and adds to it, as GL
/// entities, the view model's visible poles, intersections, user planes, global mean and best-fit
/// planes and traverse orientations. The entities are made again when the poles' appearance, the
/// entity list or an entity changes; the control's GL resources are released when the view is
/// unloaded.
/// </summary>
public class Stereonet3DDocumentView : UserControl
{
   private readonly Stereonet3D.Stereonet3D stereonet = new();
   private readonly List<I3DEntity> added = new();
   private readonly List<INotifyPropertyChanged> watched = new();
   private DipsStereonet3DUCViewModel? vm;

   public Stereonet3DDocumentView()
   {
      Content = stereonet;
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsStereonet3DUCViewModel);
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
         vm.poleEntity.AppearanceInvalidated -= Refill;
         if (vm.FlatEntityList is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= OnEntitiesChanged;
      }
      vm = newVM;
      Watch();
      if (vm != null)
      {
         vm.poleEntity.AppearanceInvalidated += Refill;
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
         .Concat(new INotifyPropertyChanged[] { vm, vm.poleEntity, vm.intersectionEntity }).Distinct());
      foreach (var entity in watched)
         entity.PropertyChanged += OnEntityChanged;
   }

   private void OnEntityChanged(object? sender, PropertyChangedEventArgs e) => Refill();

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      Watch();
      Refill();
   }

   private void Refill()
   {
      foreach (var entity in added)
      {
         stereonet.RemoveEntity(entity);
         entity.Dispose();
      }
      added.Clear();
      if (vm == null)
         return;

      if (vm.poleEntity.IsVisible)
         Add(new GL3DPoleEntity(vm.poleEntity.GetAllPoles().ToList()) { Color = Color.Black });
      if (vm.intersectionEntity.IsVisible)
         Add(new GL3DPoleEntity(vm.intersectionEntity.Intersections.Cast<TrendPlunge>().ToList()) { Color = Color.DarkGreen });

      var userPlanes = vm.FlatEntityList.OfType<PlaneEntity>().Where(p => p.IsVisible && p.UserPlane?.Pole != null)
         .Select(p => new Planar(new TrendPlunge(p.UserPlane.Pole.Trend.AngleRadians, p.UserPlane.Pole.Plunge.AngleRadians))).ToList();
      if (userPlanes.Count > 0)
         Add(new GL3DPlaneEntity(userPlanes, Color.Blue));
      var globalPlanes = vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.Plane.HasValue).Select(g => (Planar)g.Plane.Value).ToList();
      if (globalPlanes.Count > 0)
         Add(new GL3DPlaneEntity(globalPlanes, Color.DarkRed));
      var traverses = vm.FlatEntityList.OfType<TraverseEntity>().Where(t => t.IsVisible).SelectMany(t => t.TraverseOrientationPoles).Select(p => new Planar(p)).ToList();
      if (traverses.Count > 0)
         Add(new GL3DPlaneEntity(traverses, Color.DimGray));
   }

   private void Add(I3DEntity entity)
   {
      stereonet.AddEntity(entity);
      added.Add(entity);
   }
}
