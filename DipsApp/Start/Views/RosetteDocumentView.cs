using System.Collections.Specialized;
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
/// RosetteDrawing fills with the leaves of the view model's rosette entity and its annotation
/// tools. The layer is refilled when the rosette entity, the entity list, a tool or the display
/// options change. The view model's image is drawn off-screen at the size shown. The control's
/// mouse handles and the moves with the button down place the active tool preview through
/// Stereonet2DPreview, as on the 2D stereonet, whose Done and Cancel the right button's context
/// menu offers.
/// </summary>
public class RosetteDocumentView : UserControl
{
   private readonly StereonetUserControl stereonet = new();
   private readonly ObservableCollection<IDrawLayerBase> layers = new();
   private readonly SKRosetteOverlayLayer leaves = RosetteDrawing.NewLayer();
   private RosetteEntity? rosette;
   private DipsRosetteUCViewModel? viewModel;
   private Stereonet2DPreview? preview;
   private readonly List<INotifyPropertyChanged> watched = new();

   public RosetteDocumentView()
   {
      stereonet.StereographicProjection = RosetteDrawing.Projection();
      stereonet.DrawLayers = layers;
      layers.Add(leaves);
      Content = stereonet;
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsRosetteUCViewModel);

      Stereonet2DDocumentView.JoinMouse(this, stereonet, () => preview, _ => preview?.Menu);
   }

   private void Attach(DipsRosetteUCViewModel? vm)
   {
      if (rosette != null)
         rosette.PropertyChanged -= OnRosetteChanged;
      // The net and the leaves take the rosette's display options.
      if (viewModel != null)
      {
         viewModel.PropertyChanged -= OnViewModelChanged;
         viewModel.WriteImageToStreamCallback = null;
         if (viewModel.RosetteFlatEntityList is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= OnEntitiesChanged;
      }
      viewModel = vm;
      preview?.Detach();
      preview = vm == null ? null : new Stereonet2DPreview(vm, Refill);
      if (viewModel != null)
      {
         viewModel.PropertyChanged += OnViewModelChanged;
         var shown = viewModel;
         viewModel.WriteImageToStreamCallback = stream => RosetteDrawing.WriteImage(shown, stream, Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight));
         if (viewModel.RosetteFlatEntityList is INotifyCollectionChanged list)
            list.CollectionChanged += OnEntitiesChanged;
      }
      rosette = RosetteDrawing.Rosette(vm);
      if (rosette != null)
         rosette.PropertyChanged += OnRosetteChanged;
      Watch();
      Refill();
   }

   private void OnRosetteChanged(object? sender, PropertyChangedEventArgs e) => Refill();

   /// <summary>Follows the property changes of the entities besides the rosette (the tools).</summary>
   private void Watch()
   {
      foreach (var entity in watched)
         entity.PropertyChanged -= OnRosetteChanged;
      watched.Clear();
      if (viewModel == null)
         return;
      watched.AddRange(viewModel.RosetteFlatEntityList.OfType<INotifyPropertyChanged>().Where(e => e != rosette));
      foreach (var entity in watched)
         entity.PropertyChanged += OnRosetteChanged;
   }

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      Watch();
      Refill();
   }

   private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == nameof(DipsRosetteUCViewModel.RosetteDisplayOptions))
         Refill();
   }

   private void Refill() => RosetteDrawing.Fill(viewModel, leaves);
}
