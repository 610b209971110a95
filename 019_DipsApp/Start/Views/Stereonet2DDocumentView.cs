using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using DipsProject;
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
/// the size shown. A third layer draws what is selected; Stereonet2DSelection joins the control's
/// selection manager to the view models.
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

   public Stereonet2DDocumentView()
   {
      Content = stereonet;
      stereonet.DrawLayers = layers;
      selection = new(stereonet.SelectionManager2D);
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsStereonet2DUCViewModel);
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

      stereonet.StereographicProjection = Stereonet2DDrawing.Projection(vm);
      stereonet.VectorMode = vm.DipsDataVectorMode;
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
