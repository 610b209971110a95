using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using DipsStereonet.Drawing;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using StereonetWPF;
using LineFormat = StereonetRender.SKRender.SKEntities.LineFormat;
using Planar = DipsData.BearingData.Planar;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsApp.Views;

/// <summary>
/// The 2D stereonet document: StereonetUserControl draws two layers made from the view model's
/// entities, the net and an entity layer holding, as SK entities, the visible contours (the
/// contour entity's binned results, filled between ten even levels), poles, intersections, user
/// planes, global mean and best-fit planes and traverse orientations. The projection follows the
/// view's projection mode and the vector mode its vector mode; the entities are refilled when the
/// poles' appearance, the entity list, an entity or the view model's settings change.
/// </summary>
public class Stereonet2DDocumentView : UserControl
{
   private readonly StereonetUserControl stereonet = new();
   private readonly ObservableCollection<IDrawLayerBase> layers = new();
   private readonly SKStereonetOverlayLayer overlay = new(new StereonetRender.SKRender.StereonetOverlaySettings(), (e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
   private readonly SKStereonetEntityLayer entities = new((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
   private DipsStereonet2DUCViewModel? vm;

   public Stereonet2DDocumentView()
   {
      Content = stereonet;
      stereonet.DrawLayers = layers;
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsStereonet2DUCViewModel);
   }

   private readonly List<INotifyPropertyChanged> watched = new();

   private void Attach(DipsStereonet2DUCViewModel? newVM)
   {
      if (vm != null)
      {
         vm.PropertyChanged -= OnViewModelChanged;
         vm.poleEntity.AppearanceInvalidated -= Refill;
         if (vm.FlatEntityList is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= OnEntitiesChanged;
      }
      vm = newVM;
      Watch();
      if (vm == null)
         return;
      vm.PropertyChanged += OnViewModelChanged;
      vm.poleEntity.AppearanceInvalidated += Refill;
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

   private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) => Refill();

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      Watch();
      Refill();
   }

   private void Refill()
   {
      if (vm == null)
         return;

      StereonetProjectionMode mode = vm.ProjectionModeValue;
      var method = mode?.ProjectionMethodDrawOption == eProjectionMethodDrawOption.EqualAngle
         ? StereographicProjection2D.eProjectionMethod.EQUAL_ANGLE
         : StereographicProjection2D.eProjectionMethod.EQUAL_AREA;
      var hemisphere = mode?.HemisphereDrawOption == eHemisphereDrawOption.Upper
         ? StereographicProjection2D.eProjectionHemisphere.UPPER_HEMISPHERE
         : StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE;
      stereonet.StereographicProjection = new LogicalToBearing(method, hemisphere);
      stereonet.VectorMode = vm.DipsDataVectorMode;

      entities.Clear();
      if (vm.contourEntity.IsVisible && vm.contourEntity.ContourResults.strategy is { } strategy)
      {
         var values = vm.contourEntity.ContourResults.values.ToDictionary(v => v.Item1, v => v.Item2);
         double max = values.Count > 0 ? values.Values.Max() : 0;
         if (max > 0)
         {
            var levels = Enumerable.Range(1, 10).Select(i => max * i / 11).ToList();
            entities.AddEntity(new SKBinningEntity<int>(strategy, bin => values.TryGetValue(bin, out double v) ? v : 0,
               v => Color.FromArgb(255, (int)(255 * Math.Clamp(v / max, 0, 1)), 64, (int)(255 * (1 - Math.Clamp(v / max, 0, 1)))),
               levels, drawLines: true, drawFill: true));
         }
      }
      if (vm.intersectionEntity.IsVisible)
      {
         entities.AddEntity(new SKMultiPoleEntity(vm.intersectionEntity.Intersections.Cast<TrendPlunge>().ToList(), eDrawingLayer.Intersections)
         {
            Icon = SKPoleEntity.SKPoleIcon.TriangleUpIcon, Color = Color.DarkGreen, ColorFill = Color.DarkGreen, Size = 3,
         });
      }
      foreach (var global in vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.Plane.HasValue))
         entities.AddEntity(new SKPlaneEntity(global.Plane.Value, new LineFormat(Color.DarkRed, 2), eDrawingLayer.GlobalPlanes));
      foreach (var traverse in vm.FlatEntityList.OfType<TraverseEntity>().Where(t => t.IsVisible))
      {
         foreach (var pole in traverse.TraverseOrientationPoles)
            entities.AddEntity(new SKPlaneEntity(new Planar(pole), new LineFormat(Color.DimGray, 1, Dash: true), eDrawingLayer.Traverses));
      }
      if (vm.poleEntity.IsVisible)
      {
         entities.AddEntity(new SKMultiPoleEntity(vm.poleEntity.GetAllPoles().ToList(), eDrawingLayer.Poles)
         {
            Icon = SKPoleEntity.SKPoleIcon.OIcon, Color = Color.Black, ColorFill = Color.Black, Size = 3,
         });
      }
      foreach (var plane in vm.FlatEntityList.OfType<PlaneEntity>().Where(p => p.IsVisible && p.UserPlane?.Pole != null))
      {
         var pole = new TrendPlunge(plane.UserPlane.Pole.Trend.AngleRadians, plane.UserPlane.Pole.Plunge.AngleRadians);
         entities.AddEntity(new SKPlaneEntity(new Planar(pole), new LineFormat(plane.color.Value, 2), eDrawingLayer.UserPlanes));
      }

      if (layers.Count == 0)
      {
         layers.Add(overlay);
         layers.Add(entities);
      }
   }
}
