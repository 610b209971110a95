 /*
  * Exposes hemisphere and projection-method choices for whichever stereonet view is active,
  * following the active document through messenger notifications. The constructor subscribes to
  * two messages. An active-view change replaces the document and stereonet references and
  * re-announces both selections. A projection-mode change re-announces them only when it comes
  * from the current stereonet. The two selection properties read from and write to the stereonet's
  * ProjectionModeValue, so they keep no state of their own.
  */
 using System.Collections.Generic;
 using CommunityToolkit.Mvvm.Messaging;
 using DipsAPI;
 using LORRAVIA.CommonCode;
 using CommunityToolkit.Mvvm.ComponentModel;

 namespace DipsProject.ViewModels
 {
     public partial class ProjectionPaneViewModel : ObservableObject
     {
         #region default model stuff
         [ObservableProperty]
         private IDocumentViewModel documentViewModel;
         #endregion

         #region mvvm custom stuff

         [ObservableProperty] private DipsStereonet2DUCViewModel activeStereonetViewModel;

         public ProjectionPaneViewModel()
         {
             // WeakReferenceMessenger holds the recipient weakly, so these registrations do not
             // keep the pane alive.
             WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (r, m) => OnActiveDocumentViewChangedMessage(m));
             WeakReferenceMessenger.Default.Register<ProjectionModeChangedMessage>(this, (r, m) => OnProjectionModeChanged(m));
         }

         private void OnActiveDocumentViewChangedMessage(ActiveDocumentViewChangedMessage m)
         {
             DocumentViewModel = m.Value;
             // If the message value is null or its content is not a DipsStereonet2DUCViewModel,
             // this becomes null and both selections then read as null.
             ActiveStereonetViewModel = m.Value?.ContentViewModel as DipsStereonet2DUCViewModel;
             // Both selections are computed from ActiveStereonetViewModel, so they are announced
             // by hand after it changes.
             OnPropertyChanged(nameof(SelectedHemisphere));
             OnPropertyChanged(nameof(SelectedProjectionMethod));
         }

         private void OnProjectionModeChanged(ProjectionModeChangedMessage m)
         {
             // Compares references through object, so messages from stereonets other than the
             // active one are ignored.
             if (m.ContentViewModel == (object)ActiveStereonetViewModel)
             {
                 OnPropertyChanged(nameof(SelectedHemisphere));
                 OnPropertyChanged(nameof(SelectedProjectionMethod));
             }
         }

         public IEnumerable<HemisphereDrawOptionVM> HemisphereDrawOptions => EnumViewModel<eHemisphereDrawOption, HemisphereDrawOptionVM>.AllOptions;
         public IEnumerable<ProjectionMethodDrawOptionsVM> ProjectionMethodDrawOptions => EnumViewModel<eProjectionMethodDrawOption, ProjectionMethodDrawOptionsVM>.AllOptions;

         public HemisphereDrawOptionVM? SelectedHemisphere
         {
             // Yields null when there is no active stereonet or its projection mode is null.
             get => ActiveStereonetViewModel?.ProjectionModeValue is { } pm ? EnumViewModel<eHemisphereDrawOption, HemisphereDrawOptionVM>.FromEnumValue(pm.HemisphereDrawOption) : null;
             set
             {
                 // Null values, or no active stereonet or mode, leave everything unchanged.
                 if (value != null && ActiveStereonetViewModel?.ProjectionModeValue is { } pm)
                 {
                     // Replaces the whole mode and carries over the other option, e.g. choosing a
                     // hemisphere keeps the current projection method; this setter raises no
                     // change notification itself.
                     ActiveStereonetViewModel.ProjectionModeValue = new StereonetProjectionMode
                     {
                         HemisphereDrawOption = value.enumValue,
                         ProjectionMethodDrawOption = pm.ProjectionMethodDrawOption
                     };
                 }
             }
         }

         public ProjectionMethodDrawOptionsVM? SelectedProjectionMethod
         {
             // Mirrors SelectedHemisphere, reading the projection method from the same mode
             // object.
             get => ActiveStereonetViewModel?.ProjectionModeValue is { } pm ? EnumViewModel<eProjectionMethodDrawOption, ProjectionMethodDrawOptionsVM>.FromEnumValue(pm.ProjectionMethodDrawOption) : null;
             set
             {
                 if (value != null && ActiveStereonetViewModel?.ProjectionModeValue is { } pm)
                 {
                     // Keeps the current hemisphere and swaps in only the chosen projection
                     // method.
                     ActiveStereonetViewModel.ProjectionModeValue = new StereonetProjectionMode
                     {
                         HemisphereDrawOption = pm.HemisphereDrawOption,
                         ProjectionMethodDrawOption = value.enumValue
                     };
                 }
             }
         }
         
         #endregion
     }
 }
