using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using DipsAPI;
using DipsData.BearingData;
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
/// entities, the net (its overlay settings) and an entity layer holding the visible poles and user
/// planes as SK entities. The projection follows the view's projection mode and the vector mode
/// its vector mode; the layers are refilled when the poles' appearance, the entity list or the
/// view model's settings change.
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
      if (vm == null)
         return;
      vm.PropertyChanged += OnViewModelChanged;
      vm.poleEntity.AppearanceInvalidated += Refill;
      if (vm.FlatEntityList is INotifyCollectionChanged list)
         list.CollectionChanged += OnEntitiesChanged;
      Refill();
   }

   private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) => Refill();

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e) => Refill();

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
