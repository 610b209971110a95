/*
 * Builds and registers the view-related commands of the application: theme switching, creating
 * stereonet, rosette and rock mass views, the display options window, copying a view image, tiling
 * and closing. CreateCommands wraps each command, generated by the CommunityToolkit RelayCommand
 * attribute, in a UI command model keyed by the generated property's name. Every command is gated
 * by IsIdleState and works on the project of the view that avr reports as active. Commands that
 * change the project either append a default view to one of its collections or combine several
 * option SetState calls into one named action, and most bracket that work between SetOperation and
 * SetIdleState on the operation manager.
 */
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Themes;
using LORRAVIA.IconLibrary;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using AppAPI;
using System.IO;
using System.Windows.Input;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using System.Linq;
using CommandManager = LORRAVIA.CommonCode.CommandManager;

namespace DipsProject;

public sealed partial class ViewCommands : CommandList
{
   /// <summary>
   /// Shows every message box and dialog used here: the dark mode confirmation, the error boxes for
   /// missing 3D support, the symbolic options dialog and the grouped display options window.
   /// </summary>
   private IDialogLauncher dialogLauncher;
   /// <summary>
   /// Optional; when it is null, or when one of its delegates is null, the two tile commands do
   /// nothing.
   /// </summary>
   private ITileViews? tileViews;
   /// <summary>
   /// Optional probe for OpenGL. NewStereonet3DView treats a null probe as unsupported, so without
   /// it a 3D stereonet can never be created.
   /// </summary>
   private readonly Func<(bool supported, string? errorMessage)>? checkOpenGLSupport;

   /// <summary>
   /// Registers each command under the name of its generated command property, for example
   /// "ToggleDarkModeCommand", so callers can look commands up by nameof. Each model gets a label,
   /// two descriptive strings, an icon name and the command it runs. The dark mode entry is
   /// checkable, and its initial check state is read from ThemeControl once, when this method runs.
   /// </summary>
   public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
   {
      // application commands
      CommandManager.AddCommandToLookup(nameof(ToggleDarkModeCommand),
         new CheckableUICommandModel(ThemeControl.IsDarkMode(),
         nameof(ToggleDarkModeCommand), "Dark Mode", "Toggle dark mode",
         "Toggle dark mode", IconLibraryMap.DarkMode.Name, ToggleDarkModeCommand),
         lookup);

      // new view commands
      CommandManager.AddCommandToLookup(nameof(NewStereonet2DViewCommand),
         new UICommandModel(nameof(NewStereonet2DViewCommand),
         "New 2D Stereonet", "Create new 2D stereonet view", "Create new 2D stereonet view",
         DipsIconLibraryMap.NewStereonet2D.Name, NewStereonet2DViewCommand),
         lookup);

      // The four preset entries differ from the plain 2D entry only in the command they run, which
      // swaps the default view's PresetOptions before the view is appended.
      CommandManager.AddCommandToLookup(nameof(NewStereonet2DView_VectorPresetCommand),
         new UICommandModel(nameof(NewStereonet2DView_VectorPresetCommand),
         "New 2D Stereonet (Vector Plot)", "Vector preset",
         "Create new 2D stereonet view (with vector preset)",
         DipsIconLibraryMap.PresetVector.Name, NewStereonet2DView_VectorPresetCommand),
         lookup);

      CommandManager.AddCommandToLookup(nameof(NewStereonet2DView_ContourPresetCommand),
         new UICommandModel(nameof(NewStereonet2DView_ContourPresetCommand),
         "New 2D Stereonet (Contour Plot)", "Contour preset",
         "Create new 2D stereonet view (with contour preset)",
         DipsIconLibraryMap.PresetContour.Name, NewStereonet2DView_ContourPresetCommand),
         lookup);

      CommandManager.AddCommandToLookup(nameof(NewStereonet2DView_MajorPlanePresetCommand),
         new UICommandModel(nameof(NewStereonet2DView_MajorPlanePresetCommand),
         "New 2D Stereonet (Major Plane Plot)", "Major plane preset",
         "Create new 2D stereonet view (with major plane preset)",
         DipsIconLibraryMap.PresetPlane.Name, NewStereonet2DView_MajorPlanePresetCommand),
         lookup);

      // The symbolic preset reuses the vector preset icon.
      CommandManager.AddCommandToLookup(nameof(NewStereonet2DView_SymbolicPresetCommand),
         new UICommandModel(nameof(NewStereonet2DView_SymbolicPresetCommand),
         "New 2D Stereonet (Symbolic Plot)", "Symbolic preset",
         "Create new 2D stereonet view (with symbolic preset)",
         DipsIconLibraryMap.PresetVector.Name, NewStereonet2DView_SymbolicPresetCommand),
         lookup);

      CommandManager.AddCommandToLookup(nameof(NewStereonet3DViewCommand),
         new UICommandModel(nameof(NewStereonet3DViewCommand),
         "New 3D Stereonet", "Create new 3D stereonet view", "Create new 3D stereonet view",
         DipsIconLibraryMap.NewStereonet3D.Name, NewStereonet3DViewCommand),
         lookup);

      CommandManager.AddCommandToLookup(nameof(NewRosetteViewCommand),
         new UICommandModel(nameof(NewRosetteViewCommand),
         "New Rosette Plot", "Create new rosette plot", "Create new rosette plot",
         DipsIconLibraryMap.NewRosette.Name, NewRosetteViewCommand),
         lookup);

      CommandManager.AddCommandToLookup(nameof(NewRockMassViewCommand),
         new UICommandModel(nameof(NewRockMassViewCommand),
         "New Rock Mass", "Create new rock mass", "Create new rock mass",
         DipsIconLibraryMap.RockMassAdd.Name, NewRockMassViewCommand),
         lookup);

      // display command
      CommandManager.AddCommandToLookup(nameof(DisplayOptionsCommand),
         new UICommandModel(nameof(DisplayOptionsCommand),
         "Display Options", "Open display options", "Open display Options", IconLibraryMap.DisplayOptions.Name,
         DisplayOptionsCommand),
         lookup);

      // show commands
      CommandManager.AddCommandToLookup(nameof(CopyBitmapCommand),
         new UICommandModel(nameof(CopyBitmapCommand),
         "Copy Bitmap", "Copy the current view to clipboard", "Copy the current view to clipboard",
         IconLibraryMap.FileCopy.Name, CopyBitmapCommand),
         lookup);

      // tile commands
      CommandManager.AddCommandToLookup(nameof(TileVerticallyCommand),
         new UICommandModel(nameof(TileVerticallyCommand),
         "Tile Vertically", "Tile all windows vertically", "Tile all windows vertically",
         IconLibraryMap.WindowVertically.Name, TileVerticallyCommand),
         lookup);

      // Both tile entries delegate to the optional tileViews callbacks, so they can be listed even
      // when no tiling support was supplied.
      CommandManager.AddCommandToLookup(nameof(TileHorizontallyCommand),
         new UICommandModel(nameof(TileHorizontallyCommand),
         "Tile Horizontally", "Tile all windows horizontally", "Tile all windows horizontally",
         IconLibraryMap.WindowHorizontally.Name, TileHorizontallyCommand),
         lookup);

      // Close command
      CommandManager.AddCommandToLookup(nameof(CloseViewCommand),
         new UICommandModel(nameof(CloseViewCommand),
         "Close", "Close current view", "Close current view", IconLibraryMap.FileClose.Name,
         CloseViewCommand),
         lookup);
   }


   /// <summary>
   /// avr is passed to the base class, and every command reads the active view through it.
   /// </summary>
   public ViewCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher, ITileViews? tileViews = null,
      Func<(bool supported, string? errorMessage)>? checkOpenGLSupport = null) : base(avr)
   {
      this.dialogLauncher = dialogLauncher;
      this.tileViews = tileViews;
      this.checkOpenGLSupport = checkOpenGLSupport;
   }


   /// <summary>
   /// Does nothing when the active view has no Project, so the theme is not switched at all without
   /// an open project.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void ToggleDarkMode(object param)
   {
      Project? activeProject = avr.ActiveDocumentView?.Project as Project;
      if (activeProject is null)
         return;

      // Toggle dark mode.
      WeakReferenceMessenger.Default.Send(new ChangeThemeMessage(ThemeControl.IsDarkMode()
         ? ThemeControl.getLightTheme() : ThemeControl.getDarkTheme()));

      // Colors for 2D Stereonet
      System.Drawing.Color backgroundColor = ThemeControl.IsDarkMode()
         ? System.Drawing.Color.FromArgb(45, 45, 48) : System.Drawing.Color.White;
      // Both colors are read after the theme message has been sent, so they match whatever theme
      // is current once the message's recipients have run. For example, when dark mode is on, the
      // background is RGB (45, 45, 48) and text and lines are white.
      System.Drawing.Color textAndLineColor = ThemeControl.IsDarkMode()
         ? System.Drawing.Color.White : System.Drawing.Color.Black;

      // get latest proto refs
      // stereonet2D
      Stereonet2DDisplayOptions stereonet2Dopts = activeProject.Stereonet2DDisplayOptions.Value;
      // The stereonet background and the stereonet fill both take the background color.
      stereonet2Dopts.BackgroundColor = backgroundColor;
      stereonet2Dopts.StereonetColor = backgroundColor;
      stereonet2Dopts.OuterGridLine.LineColor = textAndLineColor;
      stereonet2Dopts.LabelsFont.TextColor = textAndLineColor;


      // stereonet3D
      Stereonet3DDisplayOptions stereonet3D = activeProject.Stereonet3DDisplayOptions.Value;
      // Only the background is set for the 3D stereonet; its other colors are left as they are.
      stereonet3D.BackgroundColor = backgroundColor;

      // Rosette display options
      RosettePlotDisplayOptions rosette = activeProject.RosettePlotDisplayOptions.Value;
      // Rosette options get the same four assignments as the 2D stereonet.
      rosette.BackgroundColor = backgroundColor;
      rosette.StereonetColor = backgroundColor;
      rosette.OuterGridLine.LineColor = textAndLineColor;
      rosette.LabelsFont.TextColor = textAndLineColor;

      // Rock Mass
      var rockMass = activeProject.RockMassDisplayOptions.Value;
      // Rock mass options have a single TextColor rather than separate grid line and label colors.
      rockMass.BackgroundColor = backgroundColor;
      rockMass.TextColor = textAndLineColor;

      // confirm dialog choice
      if (dialogLauncher.ShowYesNoMessageBox(
         "Dark Mode", "Do you want to adjust the display colors " +
         "of all open Stereonet 2D, Stereonet 3D, Rosette, and Rock Mass views to match the current theme?",
         out bool result, false))
      {
         // Only when the message box call returns true are the four changed option objects
         // committed. The four SetState calls are chained with Append into one action, named by
         // Rename and run by a single Do.
         activeProject
            .Stereonet2DDisplayOptions.SetState(stereonet2Dopts)
            .Append(activeProject.Stereonet3DDisplayOptions.SetState(stereonet3D))
            .Append(activeProject.RosettePlotDisplayOptions.SetState(rosette))
            .Append(activeProject.RockMassDisplayOptions.SetState(rockMass))
            .Rename("Adjust display options (dark mode)")
            .Do();
      }
   }

   /// <summary>
   /// The default 2D stereonet view comes from the project's default data factory. It is wrapped in
   /// a ProtoReference and appended to Stereonet2DViews, with the operation manager marked busy
   /// while that runs.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet2DView()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 2D view"));
         activeProject.Stereonet2DViews
            .Append(ProtoReference<Stereonet2DView>.Create(activeProject.DefaultDataFactory
               .GetDefault<Stereonet2DView>()))
            .Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Same flow as NewStereonet2DView, except that the vector preset is applied to the default
   /// view's PresetOptions before it is wrapped and appended.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet2DView_VectorPreset()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 2D view"));
         var view = activeProject.DefaultDataFactory.GetDefault<Stereonet2DView>();
         view.PresetOptions = StereonetCommands.ApplyVectorPreset(view.PresetOptions);
         activeProject.Stereonet2DViews.Append(ProtoReference<Stereonet2DView>.Create(view)).Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Same flow, applying the contour preset to PresetOptions before the append.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet2DView_ContourPreset()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 2D view"));
         var view = activeProject.DefaultDataFactory.GetDefault<Stereonet2DView>();
         view.PresetOptions = StereonetCommands.ApplyContourPreset(view.PresetOptions);
         activeProject.Stereonet2DViews.Append(ProtoReference<Stereonet2DView>.Create(view)).Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Same flow, applying the major plane preset to PresetOptions before the append.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet2DView_MajorPlanePreset()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 2D view"));
         var view = activeProject.DefaultDataFactory.GetDefault<Stereonet2DView>();
         view.PresetOptions = StereonetCommands.ApplyMajorPlanePreset(view.PresetOptions);
         activeProject.Stereonet2DViews.Append(ProtoReference<Stereonet2DView>.Create(view)).Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Unlike the other presets, this needs the active view to be a DipsDocumentViewModel with
   /// processed data, and it asks the user for symbolic settings before any view is created. It
   /// does nothing if either the project or the processed data is missing.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet2DView_SymbolicPreset()
   {
      var processedDataVM = (avr?.ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM;
      IProject? viewProject = avr.ActiveDocumentView?.Project;
      Project? activeProject = viewProject as Project;

      if (activeProject is not null && processedDataVM is not null)
      {
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 2D view"));
         // Starting analysis settings for the dialog, taken from the default data factory rather
         // than from any existing view.
         QualitativeQuantitativeAnalysisSettings q = activeProject.DefaultDataFactory.GetDefault<QualitativeQuantitativeAnalysisSettings>();

         // A new list built from the default legend symbols, so adding or removing entries in the
         // dialog leaves the defaults' own list unchanged.
         List<SymbolDisplaySetting> legendSymbolCollection = new(activeProject.DefaultSymbolicSettings.Defaults().LegendSymbols);

         // Handed to the dialog so it can fetch a fresh default SymbolicSettings each time it
         // resets.
         Func<SymbolicSettings> resetSymbolicSettings = () =>
         {
            return activeProject.DefaultDataFactory.GetDefault<SymbolicSettings>();
         };

         // The dialog also receives every pole from the processed data and the project's symbolic
         // defaults object.
         var dialogVM = new SymbolicOptionsDialogVM(
            q,
            legendSymbolCollection,
            processedDataVM,
            processedDataVM.GetAllPoles(),
            resetSymbolicSettings,
            activeProject.DefaultSymbolicSettings);

         // All remaining work runs when the dialog closes, so the operation set above stays active
         // until then. The view is created only when DialogResult is true, but idle state is
         // restored on both accept and cancel.
         dialogVM.Closing += (o, e) =>
         {
            if (dialogVM.DialogResult)
            {
               // A fresh default view is built at close time. The symbolic preset is applied
               // first, and then its analysis settings and legend symbols are replaced with the
               // dialog's results.
               Stereonet2DView view1 = activeProject.DefaultDataFactory.GetDefault<Stereonet2DView>();
               view1.PresetOptions = StereonetCommands.ApplySymbolicPreset(view1.PresetOptions);

               QualitativeQuantitativeAnalysisSettings q2 = dialogVM.QualQuantVM.GetModel();
               var legendSymbolCollection2 = dialogVM.GetLegendSymbols();

               view1.SymbolicSettings.QualitativeQuantitativeAnalysisSettings = q2;
               view1.SymbolicSettings.LegendSymbols = legendSymbolCollection2;

               activeProject.Stereonet2DViews.Append(ProtoReference<Stereonet2DView>.Create(view1)).Do();
            }
            avr?.OperationManager?.SetIdleState();
         };

         // Shows the dialog; nothing after this call depends on the user's choice, which is
         // handled entirely by the Closing handler.
         dialogLauncher.ShowDialog(dialogVM, false, false);
      }
   }

   /// <summary>
   /// The OpenGL probe runs before any operation is set, so a failed check leaves the operation
   /// manager untouched.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewStereonet3DView()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         // Check OpenGL support
         var checkSupport = checkOpenGLSupport;
         // A missing probe yields (false, null), which takes the unsupported branch with the
         // generic message.
         var (supported, errorMessage) = checkSupport != null
            ? checkSupport()
            : (false, null);
         if (!supported)
         {
            // A non-empty message from the probe is shown as is; only a null or empty one is
            // replaced by the generic driver text.
            string message = string.IsNullOrEmpty(errorMessage)
               ? "3D Stereonet views require OpenGL support, which is not available on this system.\n\n" +
                 "This typically occurs when:\n" +
                 "• Graphics drivers are outdated or missing\n" +
                 "• Graphics hardware does not support OpenGL\n\n" +
                 "Please update your graphics drivers and try again."
               : errorMessage!;
            dialogLauncher.ShowErrorMessageBox("3D Stereonet Not Available", message);
            return;
         }

         // Once the check passes, this follows the same append flow as the 2D view, using the
         // default 3D stereonet view.
         avr?.OperationManager?.SetOperation(new Operation("New stereonet 3D view"));
         activeProject.Stereonet3DViews
            .Append(ProtoReference<Stereonet3DView>.Create(activeProject.DefaultDataFactory
            .GetDefault<Stereonet3DView>()))
            .Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Takes a command parameter that is not used; the rosette view is always the factory default.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewRosetteView(object param)
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         avr?.OperationManager?.SetOperation(new Operation("New rosette view"));
         activeProject.RosetteViews.Append(ProtoReference<RosetteView>.Create(activeProject.DefaultDataFactory.GetDefault<RosetteView>())).Do();
         avr?.OperationManager?.SetIdleState();
      }
   }

   /// <summary>
   /// Support is read from the static LDViewport capability checker rather than from an injected
   /// probe. As with the 3D stereonet, a failure shows an error and returns before any operation is
   /// set.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void NewRockMassView()
   {
      if (avr.ActiveDocumentView?.Project is Project activeProject)
      {
         // Check 3D graphics support
         if (!LDViewport.ViewportCapabilityChecker.IsSupported)
         {
            // Shows the checker's ErrorDetails when it is present; otherwise it falls back to the
            // generic message.
            string message = string.IsNullOrEmpty(LDViewport.ViewportCapabilityChecker.ErrorDetails)
               ? "Rock Mass view requires 3D graphics support, which is not available on this system.\n\n" +
                 "This typically occurs when:\n" +
                 "• Graphics drivers are outdated or missing\n" +
                 "• Required GPU capabilities or extensions are not present\n\n" +
                 "Please update your graphics drivers and try again."
               : LDViewport.ViewportCapabilityChecker.ErrorDetails!;
            dialogLauncher.ShowErrorMessageBox("Rock Mass Not Available", message);
            return;
         }

         avr?.OperationManager?.SetOperation(new Operation("New rock mass"));
         // Unlike the other view commands, this appends nothing itself. It sends a message
         // carrying the project, and the message's recipients create the rock mass view.
         WeakReferenceMessenger.Default.Send(new CreateRockMassViewMessage(activeProject));
         avr?.OperationManager?.SetIdleState();
      }
   }


   /// <summary>
   /// Opens one grouped window with seven option pages. Each page is built from the project's
   /// current option value, a reset callback and a save-to-file callback for that page's stored
   /// defaults. Changes reach the project only if the window reports a positive DialogResult.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void DisplayOptions()
   {
      var viewProject = avr.ActiveDocumentView?.Project;
      Project? activeProject = viewProject as Project;

      if (activeProject is null)
         return;

      avr?.OperationManager?.SetOperation(new Operation("Display options"));

      // The reset callback first resets the stored defaults to the program defaults and then
      // returns them, so the page is refreshed from the reset values. The same pattern is repeated
      // for each page below.
      var kinematicDisplayOptionsDialogVM = new KinematicAnalysisDisplayOptionsDialogVM(
         activeProject.KinematicDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultKinematicAnalysisDisplayOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultKinematicAnalysisDisplayOptions.Defaults();
         },
         activeProject.DefaultKinematicAnalysisDisplayOptions.SaveDefaultsToFile);

      var stereonet2DDisplayOptionsDialogVM = new Stereonet2DDisplayOptionsDialogVM(
         activeProject.Stereonet2DDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultStereonet2DDisplayOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultStereonet2DDisplayOptions.Defaults();
         },
         activeProject.DefaultStereonet2DDisplayOptions.SaveDefaultsToFile);

      var stereonet3DDisplayOptionsDialogVM = new Stereonet3DDisplayOptionsDialogVM(
         activeProject.Stereonet3DDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultStereonet3DDisplayOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultStereonet3DDisplayOptions.Defaults();
         },
         activeProject.DefaultStereonet3DDisplayOptions.SaveDefaultsToFile);

      var generalSymbolDisplayOptionsDialogVM = new GeneralSymbolDisplayOptionsDialogVM(
         activeProject.GeneralSymbolDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultGeneralSymbolDisplayOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultGeneralSymbolDisplayOptions.Defaults();
         },
         activeProject.DefaultGeneralSymbolDisplayOptions.SaveDefaultsToFile);

      var entityColorOptionsDialogVM = new EntityColorsOptionsDialogVM(
         activeProject.EntityColorDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultEntityColorOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultEntityColorOptions.Defaults();
         },
         activeProject.DefaultEntityColorOptions.SaveDefaultsToFile);

      var rosetteDisplayOptionsVM = new RosettePlotDisplayOptionsDialogVM(
         activeProject.RosettePlotDisplayOptions.Value,
         () =>
         {
            activeProject.DefaultRosettePlotDisplayOptions.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultRosettePlotDisplayOptions.Defaults();
         },
         activeProject.DefaultRosettePlotDisplayOptions.SaveDefaultsToFile);

      var rockMassDisplayOptionsVM = new RockMassDisplayOptionsDialogVM(
         activeProject.RockMassDisplayOptions.Value,
         () =>
         {
            // Rock mass defaults may be null. In that case reset returns a new
            // RockMassDisplayOptions and save does nothing.
            activeProject.DefaultRockMassDisplayOptions?.ResetDefaultsToProgramDefaults();
            return activeProject.DefaultRockMassDisplayOptions?.Defaults() ?? new RockMassDisplayOptions();
         },
         (model) =>
         {
            activeProject.DefaultRockMassDisplayOptions?.SaveDefaultsToFile(model);
         });

      var dialogVM = new GroupedPropertyWindowVM("Display Options");
      dialogVM.DialogWidth = 750;
      dialogVM.DialogHeight = 600;
      dialogVM.DefaultsButtonVisible = true;

      // Pages are handed to the grouped window in this order, which differs from the order in
      // which they are committed below.
      var settingItems = new List<DialogViewModelBase>()
      {
         stereonet2DDisplayOptionsDialogVM,
         rosetteDisplayOptionsVM,
         stereonet3DDisplayOptionsDialogVM,
         rockMassDisplayOptionsVM,
         generalSymbolDisplayOptionsDialogVM,
         entityColorOptionsDialogVM,
         kinematicDisplayOptionsDialogVM
      };

      dialogLauncher.ShowGroupedProperties(settingItems, dialogVM, true, false);

      // DialogResult is read right after ShowGroupedProperties, so this relies on that call
      // returning only once the window has closed.
      if (dialogVM.DialogResult)
      {
         // All seven models are committed as one action named "Display Options". The rosette page
         // supplies its model through GetModel rather than Model.
         activeProject
            .KinematicDisplayOptions.SetState(kinematicDisplayOptionsDialogVM.Model)
            .Append(activeProject.Stereonet2DDisplayOptions.SetState(stereonet2DDisplayOptionsDialogVM.Model))
            .Append(activeProject.Stereonet3DDisplayOptions.SetState(stereonet3DDisplayOptionsDialogVM.Model))
            .Append(activeProject.EntityColorDisplayOptions.SetState(entityColorOptionsDialogVM.Model))
            .Append(activeProject.GeneralSymbolDisplayOptions.SetState(generalSymbolDisplayOptionsDialogVM.Model))
            .Append(activeProject.RosettePlotDisplayOptions.SetState(rosetteDisplayOptionsVM.GetModel))
            .Append(activeProject.RockMassDisplayOptions.SetState(rockMassDisplayOptionsVM.Model))
            .Rename("Display Options")
            .Do();
      }

      // Runs whether the window was accepted or cancelled, ending the operation set at the start.
      avr?.OperationManager?.SetIdleState();
   }

   /// <summary>
   /// Works only when the active view's content supports image capture; otherwise the command does
   /// nothing.
   /// </summary>
   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void CopyBitmap()
   {
      if (avr?.ActiveDocumentView?.ContentViewModel is not ISupportsImageCapture content)
         return;

      using MemoryStream memoryStream = new MemoryStream(content.EstimateImageCapacity());

      // When writing the image fails, nothing is sent to the clipboard.
      if (content.WriteImageToStream(memoryStream))
      {
         // Rewinds to the start so recipients read the image from its first byte rather than from
         // the end of the written data.
         memoryStream.Seek(0L, SeekOrigin.Begin);
         // WeakReferenceMessenger delivers synchronously, and the using declaration disposes the
         // stream when the method returns. Recipients therefore have to read the stream while they
         // handle the message.
         WeakReferenceMessenger.Default.Send(new ImageStreamToClipboardMessage(
            stream: memoryStream));
      }
   }

   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void TileVertically()
   {
      // Null-conditional on both the service and the delegate, so a missing tiling service does
      // nothing.
      tileViews?.TileVertically?.Invoke();
   }

   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void TileHorizontally()
   {
      tileViews?.TileHorizontally?.Invoke();
   }

   [RelayCommand(CanExecute = nameof(IsIdleState))]
   private void CloseView()
   {
      // Closes only views that are DocumentViewModel instances, by running their own CloseCommand
      // with a null parameter, so any checks in that command still apply.
      if (avr.ActiveDocumentView is DocumentViewModel cmdactive)
      {
         cmdactive.CloseCommand.Execute(null);
      }
   }
}
