using System.ComponentModel;
using System.Windows.Controls;
using DipsProject;
using DipsProject.ViewModels;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetWPF;
using System.Collections.ObjectModel;

namespace DipsApp.Views;

/// <summary>
/// The rosette document: StereonetUserControl draws the rosette overlay layer that
/// RosetteDrawing fills with the leaves of the view model's rosette entity. The leaves are
/// refilled when the rosette entity or the display options change. The view model's image is
/// drawn off-screen at the size shown.
/// </summary>
public class RosetteDocumentView : UserControl
{
   private readonly StereonetUserControl stereonet = new();
   private readonly ObservableCollection<IDrawLayerBase> layers = new();
   private readonly SKRosetteOverlayLayer leaves = RosetteDrawing.NewLayer();
   private RosetteEntity? rosette;
   private DipsRosetteUCViewModel? viewModel;

   public RosetteDocumentView()
   {
      stereonet.StereographicProjection = RosetteDrawing.Projection();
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
      {
         viewModel.PropertyChanged -= OnViewModelChanged;
         viewModel.WriteImageToStreamCallback = null;
      }
      viewModel = vm;
      if (viewModel != null)
      {
         viewModel.PropertyChanged += OnViewModelChanged;
         var shown = viewModel;
         viewModel.WriteImageToStreamCallback = stream => RosetteDrawing.WriteImage(shown, stream, Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight));
      }
      rosette = RosetteDrawing.Rosette(vm);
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

   private void Refill() => RosetteDrawing.Fill(viewModel, leaves);
}
