using System.ComponentModel;
using System.Windows.Controls;
using DipsProject;
using DipsProject.ViewModels;
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using StereonetWPF;
using DipsStereonet.Drawing;
using System.Collections.ObjectModel;

namespace DipsApp.Views;

/// <summary>
/// The rosette document: StereonetUserControl draws a rosette overlay layer holding one
/// SKRosetteLeafEntity for each leaf of the view model's rosette entity, scaled as the rosette's
/// circle increment and automatic scaling say, filled with the display options' fill colour. The
/// leaves are refilled when the rosette entity or the display options change.
/// </summary>
public class RosetteDocumentView : UserControl
{
   private readonly StereonetUserControl stereonet = new();
   private readonly ObservableCollection<IDrawLayerBase> layers = new();
   private readonly SKRosetteOverlayLayer leaves;
   private RosetteEntity? rosette;
   private DipsRosetteUCViewModel? viewModel;

   public RosetteDocumentView()
   {
      leaves = new SKRosetteOverlayLayer(new RosetteStereonetOverlaySettings(), (e, c) => e.DrawEnt(c), e => e.DrawableIsDirty,
         (e, c) => ((IHighlightableEnt<SKRenderContext>)e).DrawHighlight(c), e => ((IHighlightableEnt<SKRenderContext>)e).HighlightIsDirty,
         (_, _) => { }, e => e.DrawableIsDirty);
      stereonet.StereographicProjection = new LogicalToBearing(StereographicProjection2D.eProjectionMethod.EQUAL_AREA, StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE);
      stereonet.DrawLayers = layers;
      layers.Add(leaves);
      Content = stereonet;
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsRosetteUCViewModel);
   }

   private void Attach(DipsRosetteUCViewModel? vm)
   {
      if (rosette != null)
         rosette.PropertyChanged -= OnRosetteChanged;
      // The leaves take the fill colour of the rosette's display options.
      if (viewModel != null)
         viewModel.PropertyChanged -= OnViewModelChanged;
      viewModel = vm;
      if (viewModel != null)
         viewModel.PropertyChanged += OnViewModelChanged;
      rosette = vm?.RosetteFlatEntityList.OfType<RosetteEntity>().FirstOrDefault();
      if (rosette != null)
         rosette.PropertyChanged += OnRosetteChanged;
      Refill();
   }

   private void OnRosetteChanged(object? sender, PropertyChangedEventArgs e) => Refill();

   private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == nameof(DipsRosetteUCViewModel.RosetteDisplayOptions))
         Refill();
   }

   private void Refill()
   {
      var ents = (IEntDrawLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>)leaves;
      foreach (var ent in ents.Ents.ToList())
         ents.RemoveEntity(ent);
      if (rosette == null || !rosette.IsVisible || rosette.LeafData.Count == 0)
         return;

      // The leaves are bins of equal width about their centre angles.
      var centres = rosette.LeafData.Select(l => l.CenterAngle).OrderBy(a => a).ToList();
      double sweep = centres.Count > 1 ? centres.Zip(centres.Skip(1), (a, b) => b - a).Where(d => d > 0).DefaultIfEmpty(2 * Math.PI).Min() : 2 * Math.PI;
      double max = rosette.LeafData.Max(l => l.Count);
      var fill = viewModel?.RosetteDisplayOptions?.FillColor.ToSKColor() ?? SKColors.SteelBlue;
      foreach (var leaf in rosette.LeafData.Where(l => l.Count > 0))
      {
         float radius = RosetteDrawingUtils.CalculateRadiusOfRosetteLeaf(leaf.Count, rosette.NumPlanesPerCircleIncrement, rosette.AutomaticScaling, max);
         ents.AddEntity(new SKRosetteLeafEntity(radius, leaf.CenterAngle - sweep / 2, sweep, fill));
      }
   }
}
