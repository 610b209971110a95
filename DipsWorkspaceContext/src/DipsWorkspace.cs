/*
 * Holds the Dips application workspace. The constructor builds the tool panes, the defaults and
 * template stores, the recent-files list, an empty first project, the command groups and ribbon,
 * and the selector view models that follow the active document view. Messenger handlers react to
 * new, open, save and modify messages. Opening goes in place when the current project is new and
 * untouched, and otherwise goes through a new process. Loading picks a reader by file extension,
 * builds a Project with its default views, runs compute and then restores the docking layout.
 * Saving writes the file, marks the top of the undo stack as the clean point and refreshes the
 * title and the recent list.
 */
using LORRAVIA.CommonCode;

using DipsAPI;
using AppAPI;
using CSharpFunctionalExtensions;
using DipsProject;
using DipsProject.ImportCSV;
using DipsProject.Recent;
using DipsProject.ViewModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CommunityToolkit.Mvvm.Messaging;

using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsWorkspaceContext;

/// <summary>
/// Most state read here, such as ActiveProject, ActiveDocumentView, DocumentViews, ribbonViewModel
/// and dialogLauncher, is inherited from Workspace; this class fills in the Dips-specific project,
/// commands and panes and overrides the base hooks.
/// </summary>
public class DipsWorkspace : Workspace, IActiveOpViewRetriever, ITileViews
{
   /// <summary>
   /// Replaced by a new ProjectViewManager each time CreateNewProjectWithViews builds a project, so
   /// it tracks the most recently built project; the first project built in the constructor assigns
   /// it.
   /// </summary>
   public ProjectViewManager p = null!;

   /// <summary>
   /// Order matters: messages are registered first, the filter view model exists before the panes
   /// that wrap it, the providers exist before any Project uses them, and the project exists before
   /// the commands, ribbon and selectors that read it.
   /// </summary>
   public DipsWorkspace(IDialogLauncher dialogLauncher, Func<IProject, IList<IDocumentViewModel>> createDefaultViews, Func<APIImplementation> buildAPI, ILongActionHandler? longActionHandler = null, Func<(bool Supported, string Message)>? checkOpenGLSupport = null) : base(dialogLauncher, longActionHandler)
   {
       SubscribeDefaultMessages();

       this.CheckOpenGLSupport = checkOpenGLSupport;

       // Must exist before CreateToolPanes, because the Filter pane is built around this instance.
       activeFilterUCVM = new ActiveFilterUCVM(this, this);
       activeFilterUCVM.ActiveFilterChanged += OnActiveFilterChanged;

       CreateToolPanes();

       // When no factory is passed, AddNewDocumentViews keeps its inherited value.
       if (createDefaultViews is not null)
       {
           this.AddNewDocumentViews = createDefaultViews;
       }

       _ = WeakReferenceMessenger.Default.Send(new SystemInformationRequestMessage()).Response;

       // Defaults and every template kind share this one directory, each under its own subfolder
       // and file extension.
       string temporaryLocation = Persister.GetTemporaryFileDirectory(true);

       streamDefaultsProviderFactory = new StreamDefaultsProviderFactory(Path.Combine(temporaryLocation, "Defaults"));

       stereonet2DTemplatesProvider = new StreamTemplatesProvider<ProtoWithName<Stereonet2DPresetOptions>>(
           Path.Combine(temporaryLocation, "Stereonet2DViewTemplatesDips9"), ".stereonet2dviewtemplate",
           Dips9Stereonet2DViewTemplateFile.Write, Dips9Stereonet2DViewTemplateFile.Read);

       stereonet3DTemplatesProvider = new StreamTemplatesProvider<ProtoWithName<Stereonet3DPresetOptions>>(
            Path.Combine(temporaryLocation, "Stereonet3DViewTemplatesDips9"), ".stereonet3dviewtemplate",
            Dips9Stereonet3DViewTemplateFile.Write, Dips9Stereonet3DViewTemplateFile.Read);

       rosetteTemplatesProvider = new StreamTemplatesProvider<ProtoWithName<RosettePresetOptions>
          >(Path.Combine(temporaryLocation, "RosetteViewTemplatesDips9"), ".rosetteviewtemplate",
          Dips9RosetteViewTemplateFile.Write, Dips9RosetteViewTemplateFile.Read);

       // The CSV file API takes (template, stream) while the provider passes (stream, template),
       // so lambdas swap the arguments; the other providers take the read and write methods
       // directly.
       csvTemplatesProvider = new StreamTemplatesProvider<ProtoWithName<ImportCSVTemplate>>(
            Path.Combine(temporaryLocation, "CSVTemplatesDips9"), ".dipsimportcsvtpl", (stream, template) => ImportCSVTemplateFile.WriteFile(template, stream),
            stream => ImportCSVTemplateFile.ReadFile(stream));

       // The list is loaded before the ribbon is built below, so the recent menu starts filled.
       RecentFilesManager = new DipsRecentFilesManager(DipsRibbonCreator.MAX_NUM_RECENT_FILE);
       RecentFilesManager.LoadFromRegistry();

       ActiveProject = CreateNewProject();

       // Everything below needs a Dips project; with any other project type the constructor stops
       // here.
       if (activeDipsProject is null)
       {
           return;
       }

       // The project's first view becomes active, so the active-view dependent properties have a
       // value from the start.
       var docViews = DocumentViews.GetViewsForProject(activeDipsProject);
       if (docViews.Any()) ActiveDocumentView = docViews.First();


       ScriptingStatus = new ScriptingStatusVM(buildAPI);
       // A scripting server that fails to start (e.g. its port is taken) tells the user why.
       ScriptingStatus.ErrorHappened += message => this.dialogLauncher.ShowErrorMessageBox("Manage Scripting Server", message);

       // The dynamic value re-reads activeDipsProject whenever "ActiveProject" changes, so
       // commands follow project switches without being rebuilt.
       commandManager = new DipsCommandManager(WeakReferenceMessenger.Default, DynamicValue.DynamicValueFromINotifyProperty(this, "ActiveProject", () => activeDipsProject));

       // Must run before the filter commands are wired and before the ribbon is built, since both
       // read the command groups this creates.
       CreateCommandLists(commandManager);

       if (activeFilterUCVM is not null)
       {
           activeFilterUCVM.EditFiltersCommand = projectCommands?.FilterOptionsCommand;
           activeFilterUCVM.ClearFilterCommand = projectCommands?.ClearFiltersCommand;
       }

       // The undo/redo manager is passed as a method, not a value, so the ribbon asks for the
       // active view's manager each time it is needed.
       DipsRibbonCreator.CreateRibbon(ribbonViewModel, commandManager, GetCurrentUndoRedoManager, this, this.RecentFilesManager);

       if (ribbonViewModel is not null)
       {
           // RefreshRecentFilesMenu resets this item list whenever the recent menu is rebuilt.
           this.InitializeSearchBar(ribbonViewModel.GetAllItems());
       }

       // Both selectors are bound to the view models of the project active at this point.
       unitSelectorVM = new UnitSelectorVM(activeDipsProject.UnitsVM, this);
       reportingConventionSelectorVM = new ReportingConventionSelectorVM(activeDipsProject.ReportingConventionVM, this);

       // Each preset selector follows ActiveDocumentView on its own; loadPresetSelectorVM exposes
       // the one that matches the active view's content.
       stereonet2DPresetSelectorVM = new LoadPresetSelectorVM<Stereonet2DPresetOptions>(
           stereonet2DTemplatesProvider,
           DynamicValue.DynamicValueFromINotifyProperty(this,
               "ActiveDocumentView", () => this.ActiveDocumentView),
               this.OperationManager, "TemplateLoad");

       stereonet3DPresetSelectorVM = new LoadPresetSelectorVM<Stereonet3DPresetOptions>(
           stereonet3DTemplatesProvider,
           DynamicValue.DynamicValueFromINotifyProperty(this,
               "ActiveDocumentView", () => this.ActiveDocumentView), OperationManager, "TemplateLoad");

       rosettePresetSelectorVM = new LoadPresetSelectorVM<RosettePresetOptions>(
           rosetteTemplatesProvider,
           DynamicValue.DynamicValueFromINotifyProperty(this,
               "ActiveDocumentView", () => this.ActiveDocumentView), OperationManager, "TemplateLoad");

       // Chain: ActiveDocumentView maps to its content as a Maybe ITrendPlungeSource, which is
       // None when the view is null or its content is not a source; the outer value then follows
       // that source's "Orientation" property, so itp is None or the orientation the current
       // source reports.
       DynamicValue<Maybe<TrendPlunge>> itp =
           DynamicValue.DynamicValueFromDynamicMaybeINotify<ITrendPlungeSource, Maybe<TrendPlunge>>(
               DynamicValue.Map<IDocumentViewModel, Maybe<ITrendPlungeSource>>(
                   DynamicValue.DynamicValueFromINotifyProperty(this, "ActiveDocumentView", () => ActiveDocumentView),
                   dvm => dvm?.ContentViewModel is ITrendPlungeSource source
                       ? Maybe<ITrendPlungeSource>.From(source)
                       : Maybe<ITrendPlungeSource>.None),
               "Orientation",
               sourceMaybe => sourceMaybe.Bind(x => x.Orientation));
       stereonetMousePosition = new StereonetMousePositionVM(activeDipsProject.ReportingOrientationConvention, itp, this);
   }

   /// <summary>
   /// WeakReferenceMessenger keeps only a weak reference to this recipient. Registering the same
   /// message type twice for one recipient throws, so this runs once, from the constructor.
   /// </summary>
   private void SubscribeDefaultMessages()
   {
       // The reply is null when the active view is not a DipsDocumentViewModel.
       WeakReferenceMessenger.Default.Register<ActiveDocumentViewRequestMessage>(this,
           (r, m) => m.Reply(activeDipsDocumentViewModel));

       WeakReferenceMessenger.Default.Register<NewFileMessage>(this,
           (r, m) => OnNewFileMessage(m));

       WeakReferenceMessenger.Default.Register<OpenFileMessage>(this,
           (r, m) => OnOpenFileMessage(m));

       WeakReferenceMessenger.Default.Register<SaveFileMessage>(this,
          (r, m) => SaveFileMessage(m));

       WeakReferenceMessenger.Default.Register<ProjectIsModifiedChangedMessage>(this,
           (r, m) => OnProjectIsModifiedChanged(m));

       // Replies with the handler given to the constructor, which may be null.
       WeakReferenceMessenger.Default.Register<LongActionHandlerRequestMessage>(this,
           (r, m) => m.Reply(longActionHandler));

       WeakReferenceMessenger.Default.Register<CreateRockMassViewMessage>(this,
           (r, m) => OnCreateRockMassViewMessage(m));

   }

   /// <summary>
   /// The modified flag is shown only through DocTitle, so only that property is raised.
   /// </summary>
   private void OnProjectIsModifiedChanged(ProjectIsModifiedChangedMessage message)
   {
       OnPropertyChanged(nameof(DocTitle));
   }

   /// <summary>
   /// The project comes from the message, so the view is added to that project whether or not it is
   /// the active one.
   /// </summary>
   private void OnCreateRockMassViewMessage(CreateRockMassViewMessage message)
   {
       var project = message.Project;
       var rockMassViewRef = ProtoReference<RockMassView>.Create(new RockMassView
       {
           ViewName = "Rock Mass",
           // Its legend shows from the start, as the other views' default presets show theirs.
           PresetOptions = new RockMassPresetOptions { ShowLegend = true, ShowPropertiesLegend = true, ShowDfnLegend = true },
           // The view shows its pole planes from the start, in a colour both backgrounds show.
           PolePlanesOptions = new PolePlanesOptions { IsVisible = true, Color = System.Drawing.Color.Gray },
       });

       project.RockMassViews
           .Append(rockMassViewRef)
           .Do();
   }

   /// <summary>
   /// With a project open, the current one is left alone and a new process is requested with an
   /// empty file name.
   /// </summary>
   private void OnNewFileMessage(NewFileMessage message)
   {
       if (ActiveProject == null)
       {
           // No project to save, just create a new one
           var newProject = CreateNewProject();
           ActiveProject = newProject;
           return;
       }

       // create new process
       WeakReferenceMessenger.Default.Send(new OpenNewProcessMessage(createNewProcess: true, filename: string.Empty));
   }

   /// <summary>
   /// A project that has a file location or any undo or redo history is kept, and the file goes to
   /// a new process; a new, untouched project is replaced in place.
   /// </summary>
   private void OnOpenFileMessage(OpenFileMessage message)
   {
       if (IsAnySavedOrModifiedProjectOpen())
       {
           WeakReferenceMessenger.Default.Send(new OpenNewProcessMessage(createNewProcess: false, filename: message.FileName));
       }
       else
       {
           // Open in current process. This prevents complications if a user opens an empty project then opens a different file.
           CreateNewProjectFromFile(message.FileName);
       }
   }

   /// <summary>
   /// The clean point is the ID of the newest undo entry, or Guid.Empty when the stack is empty;
   /// with three entries it is the ID at index 2. The undo manager then refreshes the modified
   /// state against it.
   /// </summary>
   private void SaveFileMessage(SaveFileMessage message)
   {
       // Only act if the project is a Dips project, do nothing otherwise
       if (ActiveProject is Project activeProject)
       {
           // Capture the current docking layout (if available) before saving
           var layoutXml = CaptureLayoutXml?.Invoke();

           Dips9File.WriteFile(activeProject, message.fileName, layoutXml);
           activeProject.FilePath = message.fileName;

           int count = activeProject.UndoRedoManager.UndoStack.Count;
           activeProject.CleanActionID = count > 0 ? activeProject.UndoRedoManager.UndoStack[count - 1].ID : Guid.Empty;
           activeProject.UndoRedoManager.RefreshModifiedState();

           // Update project title to match the saved file name
           activeProject.Title = Path.GetFileNameWithoutExtension(message.fileName);
           OnPropertyChanged(nameof(DocTitle));

           // RefreshRecentFilesMenu also saves the list to the registry.
           RecentFilesManager.AddFile(message.fileName);
           RefreshRecentFilesMenu();
       }
   }

   /// <summary>
   /// Returns true to let the window close and false to keep it open. Each save path sends a
   /// SaveFileMessage that this workspace's own SaveFileMessage handler receives, and the messenger
   /// runs it within the Send call.
   /// </summary>
   public bool PromptToSaveBeforeClosing()
   {
       // A one-shot flag. It is cleared on first use, so only the next close skips the prompt, and
       // that close returns true.
       if (ForceCloseWithoutPrompting)
       {
           ForceCloseWithoutPrompting = false;
           return true;
       }

       // Only prompt Save Changes? for a Dips Project
       if (ActiveProject is Project project && project.IsModified)
       {
           // includeCancel lets cancelled report a third choice. Cancel returns false. No
           // returns true without saving.
           bool yesPressed = dialogLauncher.ShowYesNoMessageBox("Unsaved Changes", $"Save changes for file \"{project.Title}\"?", out bool cancelled, includeCancel: true);

           // Cancel pressed
           if (cancelled)
           {
               return false;
           }

           if (yesPressed)
           {
               // The extension test ignores case, so "a.DIPS9" saves in place while ".dips8" and
               // other older formats go through the format-change dialog.
               if (!string.IsNullOrEmpty(project.FilePath))
               {
                   if (!string.Equals(Path.GetExtension(project.FilePath), ".dips9", StringComparison.OrdinalIgnoreCase))
                   {
                       // If the file is not in Dips9 format, save with a new extension .dips9.
                       dialogLauncher.ShowErrorMessageBox("Format Change Required", "This file uses an older format and will be saved as a new Dips 9 file (.dips9).\nYour original file will remain unchanged as a backup.");

                       if (dialogLauncher.ShowSaveFileDialog(project.Title, "Dips File|*.dips9", out string fileName))
                       {
                           // The saved version is recorded only when a new .dips9 file name is
                           // chosen; saving in place leaves it unchanged.
                           project.FileSavedVersion = DipsFile.Header.fileVersion.ToString();
                           WeakReferenceMessenger.Default.Send(new SaveFileMessage(fileName!));
                       }
                       else
                       {
                           // User cancelled the save, so don't close
                           return false;
                       }
                   }
                   else
                   {
                       // .dips9 file, save to the current path
                       WeakReferenceMessenger.Default.Send(new SaveFileMessage(project.FilePath!));
                   }
               }
               else
               {
                   // The file is a new project with no file path, prompt for save
                   if (dialogLauncher.ShowSaveFileDialog(project.Title, "Dips File|*.dips9", out string fileName))
                   {
                       project.FileSavedVersion = DipsFile.Header.fileVersion.ToString();
                       WeakReferenceMessenger.Default.Send(new SaveFileMessage(fileName!));
                   }
                   else
                   {
                       // User cancelled the save, so don't close
                       return false;
                   }
               }
           }
       }

       return true;
   }

   /// <summary>
   /// Read and cleared by PromptToSaveBeforeClosing.
   /// </summary>
   public bool ForceCloseWithoutPrompting { get; set; }

   /// <summary>
   /// A missing file is removed from the recent list and reported, and the current project stays
   /// open. Otherwise the current project is closed before loading, and any exception from loading
   /// or building is reported in a message box.
   /// </summary>
   public void CreateNewProjectFromFile(string filename)
   {
       if(!File.Exists(filename))
       {
           RecentFilesManager.RemoveFile(filename);
           RefreshRecentFilesMenu();
           dialogLauncher.ShowErrorMessageBox("Open File", $"Failed to open file.\n{filename}");
           return;
       }

       if (ActiveProject != null)
       {
           // force close project without prompting
           DocumentViews.CloseProject(ActiveProject);
       }
       try
       {
           // The file's base name is the project name and, when the loaded summary has no title,
           // the title as well.
           var title = Path.GetFileNameWithoutExtension(filename);
           var projectData = LoadFile(filename);
           if (projectData is not null &&
               projectData.Value.projectSummary is not null &&
               string.IsNullOrEmpty(projectData.Value.projectSummary.ProjectTitle))
           {
               projectData.Value.projectSummary.ProjectTitle = title;
           }

           // Check if the file contains 3D views when OpenGL is not supported
           if (projectData is not null && projectData.Value.stereonet3DViews?.Count > 0)
           {
               // With no OpenGL check the file is treated as unsupported with no details, so the
               // message ends with the generic driver advice. With one view the text reads "1 3D
               // Stereonet view", and with two it reads "2 3D Stereonet views". The load goes on
               // in both cases.
               var (isOpenGLSupported, detailMessage) = CheckOpenGLSupport?.Invoke() ?? (false, null);
               if (!isOpenGLSupported)
               {
                   int stereonet3DCount = projectData.Value.stereonet3DViews.Count;
                   string details = !string.IsNullOrEmpty(detailMessage)
                       ? $"\n\nDetails:\n{detailMessage}"
                       : "\n\nPlease update your graphics drivers or use a system with OpenGL support.";
                   dialogLauncher.ShowErrorMessageBox("3D Views Unavailable",
                       $"This file contains {stereonet3DCount} 3D Stereonet view{(stereonet3DCount > 1 ? "s" : "")} " +
                       $"which cannot be displayed on this system.{details}\n\n" +
                       "The 3D views have been preserved in the file and can be viewed on a compatible system.");
               }
           }

           // The title goes in the parameter named filename, which becomes the project name.
           ActiveProject = CreateNewProjectWithViews(projectData, title);

           if (ActiveProject is Project proj)
           {
               var views = DocumentViews.GetViewsForProject(proj).ToList();
               if (views.Any()) ActiveDocumentView = views.First();
               proj.RunCompute(); // Run compute after setting up the project and its views.
               OnPropertyChanged("DocTitle");

               // FilePath is set after compute and the title refresh, and the operation manager is
               // then set idle.
               proj.FilePath = filename;
               proj.operationManager.SetIdleState();
               RecentFilesManager.AddFile(filename);
               RefreshRecentFilesMenu();

               // Restore docking layout after project and views are fully loaded
               if (projectData is not null && projectData.Value.viewStateLayoutXml is { } layoutXml)
               {
                   RestoreLayoutXml?.Invoke(layoutXml);
               }
           }

       }
       catch (Exception e)
       {
           dialogLauncher.ShowErrorMessageBox("Open File", $"{e.Message}");
       }
   }

   /// <summary>
   /// Any exception thrown here, including the IOException from FileTypeFromExtension, reaches the
   /// catch in CreateNewProjectFromFile and is shown to the user.
   /// </summary>
   private static ProjectData? LoadFile(string filename)
   {
       eFileType fileType = FileTypeFromExtension(filename);
       if (fileType == eFileType.LegacyDipsFile)
       {
           return DipsLegacyFile.SetDataToProject(filename);
       }
       if (fileType == eFileType.ShapeMetriXFile)
       {
           return ShapeMetriXDipsFile.GetProjectData(filename);
       }
       if (fileType == eFileType.Dips9File)
       {
           return Dips9File.GetProjectData(filename);
       }
       throw new IOException($"Unexpected Dips file extension.\n{filename}");
   }

   /// <summary>
   /// Comparison is exact and case-sensitive: "a.dips9" loads, while "a.DIPS9" gets the
   /// not-valid-extension error. ".dip" and ".dwp" get their own message about version 5.0 and
   /// older files.
   /// </summary>
   private static eFileType FileTypeFromExtension(string filename)
   {
       var ext = Path.GetExtension(filename);
       if (ext == ".dips8" || ext == ".dips7" || ext == ".dips6")
       {
           return eFileType.LegacyDipsFile;
       }
       if (ext == ".3gdps")
       {
           return eFileType.ShapeMetriXFile;
       }
       if (ext == ".dips9")
       {
           return eFileType.Dips9File;
       }
       if (ext == ".dip" || ext == ".dwp")
       {
           throw new IOException($"Could not load the file. Dips version 5.0 and older files are no longer supported.\n{filename}");
       }
       throw new IOException($"Could not load the file. Not a valid Dips extension.\n{filename}");
   }

   /// <summary>
   /// False for no project or for a non-Dips project. A fresh empty project with no edits also
   /// gives false, so the next open replaces it in place.
   /// </summary>
   private bool IsAnySavedOrModifiedProjectOpen()
   {
       if (ActiveProject != null)
       {
           if (ActiveProject is Project dipsActiveProject)
           {
               return !dipsActiveProject.IsNewNoLocation
                   || dipsActiveProject.UndoRedoManager.UndoStack.Any()
                   || dipsActiveProject.UndoRedoManager.RedoStack.Any();
           }
       }
       return false;
   }

   /// <summary>
   /// Null when there is no project or the project is not a Dips Project.
   /// </summary>
   public Project? activeDipsProject => ActiveProject as Project;

   protected override IProject CreateNewProject()
   {
       // Create an Empty Dips Project
       return CreateNewProjectWithViews(new ProjectData());
   }

   /// <summary>
   /// With no name given, the name counts the projects open before this one: with none open it is
   /// "Project 1". Each view the factory returns is registered for the project, and p is replaced.
   /// </summary>
   private Project CreateNewProjectWithViews(ProjectData? projectData, string? filename = null)
   {
       Project project = new(filename ?? $"Project {DocumentViews.GetCurrentProjects().Count() + 1}", 
            projectData,
            streamDefaultsProviderFactory,
            stereonet2DTemplatesProvider,
            stereonet3DTemplatesProvider,
            rosetteTemplatesProvider,
            csvTemplatesProvider);

       IList<IDocumentViewModel>? docs = AddNewDocumentViews?.Invoke(project);
       if (docs is not null && docs.Count > 0)
       {
         foreach (var doc in docs)
         {
            DocumentViews.AddProjectView(project, doc);
         }
       }
       
       p = new ProjectViewManager(project, this);

       return project;
   }

   /// <summary>
   /// Uses the project of the active view rather than ActiveProject, and is null when there is no
   /// view or its project is not a Dips Project.
   /// </summary>
   private IUndoRedoManager? GetCurrentUndoRedoManager() => ((ActiveDocumentView?.Project as Project)?.UndoRedoManager);

   /// <summary>
   /// Null until the command manager exists.
   /// </summary>
   protected override IUICommandModel? GetHelpCommand() => commandManager?.Commands["HelpCommand"];

   public override IOperationManager? OperationManager => activeDipsProject?.operationManager;

   public ReportingConventionSelectorVM reportingConventionSelectorVM { get; }

   public UnitSelectorVM unitSelectorVM { get; }

   /// <summary>
   /// Null for views with no presets. OnActiveDocumentViewChanged raises its change so bindings
   /// switch selectors.
   /// </summary>
   public ILoadPresetSelectorVM? loadPresetSelectorVM =>
       activeDipsDocumentViewModel?.ContentViewModel switch
       {
           DipsStereonet2DUCViewModel => stereonet2DPresetSelectorVM,
           DipsStereonet3DUCViewModel => stereonet3DPresetSelectorVM,
           DipsRosetteUCViewModel => rosettePresetSelectorVM,
           _ => null,
       };

   public DipsRecentFilesManager RecentFilesManager { get; }

   private void RefreshRecentFilesMenu()
   {
       // The list is saved as it changes, so that the next start's LoadFromRegistry lists it.
       RecentFilesManager.SaveToRegistry();
       // During construction nothing is rebuilt until the command manager exists; afterwards the
       // ribbon menu and the search bar's item list are rebuilt together.
       if (commandManager != null)
       {
           DipsRibbonCreator.RefreshRecentMenu(ribbonViewModel, commandManager, RecentFilesManager);
           searchBarVM?.setAllItemsList(ribbonViewModel!.GetAllItems());
       }
   }

   public OperationInfoVM? operationInfoVM => activeDipsProject?.operationInfoVM;

   public StereonetMousePositionVM stereonetMousePosition { get; }

   /// <summary>
   /// Null when no filter is applied or its string is empty; a filter string "Dip &gt; 40" gives
   /// "Filtered: Dip &gt; 40".
   /// </summary>
   public string? ActiveFilter
   {
       get
       {
           var activeFilter = (ActiveDocumentView as DipsDocumentViewModel)?.processedDataVM?.AppliedFilter?.Value().FilterString;
           return string.IsNullOrEmpty(activeFilter) ? null : $"Filtered: {activeFilter}";
       }
   }

   public ScriptingStatusVM ScriptingStatus { get; }

   /// <summary>
   /// The filter argument is not used; the ActiveFilter getter reads the filter again from the
   /// active view.
   /// </summary>
   private void OnActiveFilterChanged(DataFilter? filter)
   {
       OnPropertyChanged("ActiveFilter");
   }

   public DipsDocumentViewModel? activeDipsDocumentViewModel => ActiveDocumentView as DipsDocumentViewModel;

   /// <summary>
   /// Raises change for every property derived from the active view, updates the ribbon's
   /// contextual items and broadcasts the change. The message's value is null when the active view
   /// is not a Dips view.
   /// </summary>
   protected override void OnActiveDocumentViewChanged()
   {
       base.OnActiveDocumentViewChanged();
       OnPropertyChanged(nameof(processedDataVM));
       OnPropertyChanged(nameof(loadPresetSelectorVM));
       OnPropertyChanged(nameof(ActiveFilter));
       OnPropertyChanged(nameof(operationInfoVM));
       ribbonViewModel!.UpdateContextual(activeDipsDocumentViewModel);
       WeakReferenceMessenger.Default.Send(new ActiveDocumentViewChangedMessage(activeDipsDocumentViewModel!));
   }

   public override string AppString => "Dips";

   public ProcessedDataVM? processedDataVM => activeDipsDocumentViewModel?.processedDataVM;

   /* *************************************************************
    // COMMAND LISTS 
    ************************************************************* */

   public ProjectCommands? projectCommands { get; private set; }
   public ViewCommands? viewCommands { get; private set; }
   public FileCommands? fileCommands { get; private set; }
   public StereonetCommands? stereonetCommands { get; private set; }
   public ChartCommands? chartCommands { get; private set; }
   public HelpCommands? helpCommands { get; private set; }
   public AnnotationCommands? annotationCommands { get; private set; }
   public DeveloperCommands? developerCommands { get; private set; }
   public ScriptingCommands? scriptingCommands { get; private set; }

   /// <summary>
   /// Each group adds its commands to the shared command dictionary. FileCommands is given the
   /// recent-files manager before its commands are created, and ScriptingCommands uses
   /// ScriptingStatus, which the constructor sets before calling this.
   /// </summary>
   public override void CreateCommandLists(CommandManager commandManager)
   {
       projectCommands = new ProjectCommands(this, dialogLauncher);
       projectCommands.CreateCommands(commandManager.Commands);

       fileCommands = new FileCommands(this, this.dialogLauncher);
       fileCommands.SetRecentFilesManager(this.RecentFilesManager);
       fileCommands.CreateCommands(commandManager.Commands);

       stereonetCommands = new StereonetCommands(this, this.dialogLauncher, longActionHandler);
       stereonetCommands.CreateCommands(commandManager.Commands);

       chartCommands = new ChartCommands(this, this.dialogLauncher);
       chartCommands.CreateCommands(commandManager.Commands);

       viewCommands = new ViewCommands(this, this.dialogLauncher, this, CheckOpenGLSupport);
       viewCommands.CreateCommands(commandManager.Commands);

       annotationCommands = new AnnotationCommands(this, this.dialogLauncher);
       annotationCommands.CreateCommands(commandManager.Commands);

       helpCommands = new HelpCommands(this, this.dialogLauncher);
       helpCommands.CreateCommands(commandManager.Commands);

       scriptingCommands = new ScriptingCommands(this, this.dialogLauncher, ScriptingStatus);
       scriptingCommands.CreateCommands(commandManager.Commands);

       developerCommands = new DeveloperCommands(this, this.dialogLauncher);
       developerCommands.CreateCommands(commandManager.Commands);
   }

   private ActiveFilterUCVM? activeFilterUCVM { get; set; }

   /// <summary>
   /// Builds five left panes: Filter, Visibility, Properties, Projection and Chart Properties.
   /// Visibility and Properties hide for chart and data-grid views, Projection shows only for 2D
   /// stereonets, and Chart Properties shows only for charts and starts hidden. The variable is
   /// reused for each pane after the first.
   /// </summary>
   private void CreateToolPanes()
  {
      LeftPaneItems.Add(
          new PaneViewModel("Filter", string.Empty, activeFilterUCVM) 
          {  
            PaneHeight = "Auto",
          }
      );

      PaneViewModel spreadsheetvm = new PaneViewModel("Visibility", string.Empty, new VisibilityTreeViewModel());
      LeftPaneItems.Add(spreadsheetvm);
      spreadsheetvm.ActiveDocumentChanged +=
          (ActiveDocumentViewChangedMessage m, PaneViewModel pvm) =>
              pvm.IsVisible = m.Value?.ContentViewModel is not (DipsChartViewModel or ProcessedDataGridViewModel);

      spreadsheetvm = new PaneViewModel("Properties", string.Empty, new PropertiesPaneViewModel());
      spreadsheetvm.ActiveDocumentChanged +=
          (m, pvm) => pvm.IsVisible = m.Value?.ContentViewModel is not (DipsChartViewModel or ProcessedDataGridViewModel);
      LeftPaneItems.Add(spreadsheetvm);

      spreadsheetvm = new PaneViewModel(
              "Projection",
              string.Empty,
              new ProjectionPaneViewModel()
          )
      { PaneHeight = "Auto" };
      spreadsheetvm.ActiveDocumentChanged +=
          (m, pvm) =>
              pvm.IsVisible = m.Value?.ContentViewModel is DipsStereonet2DUCViewModel;
      LeftPaneItems.Add(spreadsheetvm);

      spreadsheetvm = new PaneViewModel(
              "Chart Properties",
              string.Empty,
              new ChartPropertiesPaneViewModel()
          )
      { IsVisible = false };
      spreadsheetvm.ActiveDocumentChanged +=
          (m, pvm) => pvm.IsVisible = m.Value?.ContentViewModel is DipsChartViewModel;
      LeftPaneItems.Add(spreadsheetvm);
  }

   /// <summary>
   /// Reads the same isShowing field as IsShowing; IsShowing's setter changes the value and raises
   /// change for both names.
   /// </summary>
   public bool WindowShowingBinding
   {
       get
       {
           return isShowing;
       }
       set
       {
           OnPropertyChanged(nameof(WindowShowingBinding));
       }
   }

   protected bool isShowing = true;

   public bool IsShowing
   {
       get
       {
           return isShowing;
       }

       set
       {
           isShowing = value;
           this.OnPropertyChanged(nameof(IsShowing));
           this.OnPropertyChanged(nameof(WindowShowingBinding));
       }
   }

   // Callback to capture the current docking layout as XML for persistence
   public Func<byte[]>? CaptureLayoutXml { get; set; }

   // Callback to restore docking layout from XML after loading a project
   public Action<byte[]>? RestoreLayoutXml { get; set; }

   // Tile action callbacks
   public Action? TileVertically { get; set; }
   /// <summary>
   /// Given by ITileViews; the workspace only holds these delegates.
   /// </summary>
   public Action? TileHorizontally { get; set; }

   /// <summary>
   /// Set only in the constructor; read when a file with 3D views is loaded and passed to
   /// ViewCommands.
   /// </summary>
   public Func<(bool Supported, string Message)>? CheckOpenGLSupport { get; }

   /// <summary>
   /// Built once in the constructor and passed to every Project that CreateNewProjectWithViews
   /// builds, so all projects share the same defaults and template folders.
   /// </summary>
   private readonly StreamDefaultsProviderFactory streamDefaultsProviderFactory;
   private readonly LoadPresetSelectorVM<Stereonet2DPresetOptions> stereonet2DPresetSelectorVM;
   private readonly LoadPresetSelectorVM<Stereonet3DPresetOptions> stereonet3DPresetSelectorVM;
   private readonly LoadPresetSelectorVM<RosettePresetOptions> rosettePresetSelectorVM;
   private readonly StreamTemplatesProvider<ProtoWithName<Stereonet2DPresetOptions>> stereonet2DTemplatesProvider;
   private readonly StreamTemplatesProvider<ProtoWithName<Stereonet3DPresetOptions>> stereonet3DTemplatesProvider;
   private readonly StreamTemplatesProvider<ProtoWithName<RosettePresetOptions>> rosetteTemplatesProvider;
   private readonly StreamTemplatesProvider<ProtoWithName<ImportCSVTemplate>> csvTemplatesProvider;
}
