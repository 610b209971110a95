using System.IO;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject;
using DipsProject.Scripting;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Themes;
using LORRAVIA.CommonCode.KeyboardShortcuts;
using LORRAVIA.CommonCode_WPF.KeyboardShortcuts;

namespace DipsApp;

/// <summary>
/// What the program gives its workspace: the default views of a new project, the scripting API
/// over the program's own service implementations, and the workspace made from them. It holds no
/// WPF type, so the workspace can be made the same way where WPF does not run.
/// </summary>
public static class DipsStart
{
   public const string PoleDataGridViewStateId = "ViewStateID_PoleDataGrid";

   /// <summary>
   /// The workspace as App makes it, with the dialog launcher, long-action handler and OpenGL
   /// check given; the dialog launcher also answers DialogLauncherRequestMessage. The system
   /// information (SystemInformationRequestMessage), which the workspace asks for as it starts, is
   /// answered by whoever makes it (App). The scripting API is built when the scripting server starts, over this
   /// workspace and the synchronization context of the thread that made it.
   /// </summary>
   public static DipsWorkspace CreateWorkspace(IDialogLauncher dialogLauncher, ILongActionHandler? longActionHandler = null, Func<(bool Supported, string Message)>? checkOpenGLSupport = null)
   {
      // View models that are not handed the dialog launcher ask the messenger for it.
      if (!WeakReferenceMessenger.Default.IsRegistered<DialogLauncherRequestMessage>(dialogLauncher))
         WeakReferenceMessenger.Default.Register<DialogLauncherRequestMessage>(dialogLauncher, (r, m) => m.Reply((IDialogLauncher)r));

      // The image that the export-image command has a view draw is written to the file it names.
      if (!WeakReferenceMessenger.Default.IsRegistered<ExportImageToFileMessage>(dialogLauncher))
         WeakReferenceMessenger.Default.Register<ExportImageToFileMessage>(dialogLauncher, (r, m) =>
         {
            if (!ImageFile.Write(m.Stream, m.FilePath))
               ((IDialogLauncher)r).ShowErrorMessageBox("Export Error", $"The image cannot be written as {Path.GetExtension(m.FilePath)}.");
         });

      // Chart in Excel: the chart's data is written to a spreadsheet file (CSV) in the temp folder,
      // which the system opens in the program it gives that kind of file (Excel where installed).
      if (!WeakReferenceMessenger.Default.IsRegistered<ExportChartToExcelMessage>(dialogLauncher))
         WeakReferenceMessenger.Default.Register<ExportChartToExcelMessage>(dialogLauncher, (r, m) =>
            ProcessHelper.StartProcess(ChartData.WriteCsv(m.chartViewModel.chartViewModel)));

      // The help command opens the help page the message names (the start page for none).
      if (!WeakReferenceMessenger.Default.IsRegistered<LaunchHelpPageMessage>(dialogLauncher))
         WeakReferenceMessenger.Default.Register<LaunchHelpPageMessage>(dialogLauncher, (r, m) =>
         {
            string page = ((IDialogLauncher)r).helpPageRetriever.get_help_page(m.Name);
            if (File.Exists(page))
               ProcessHelper.StartProcess(page);
            else
               ((IDialogLauncher)r).ShowErrorMessageBox("Help", $"The help page {page} is not installed.");
         });

      // Dark Mode: the theme the command asks for becomes the current one, which the command then
      // reads to colour the views.
      if (!WeakReferenceMessenger.Default.IsRegistered<ChangeThemeMessage>(dialogLauncher))
         WeakReferenceMessenger.Default.Register<ChangeThemeMessage>(dialogLauncher, (_, m) => ThemeControl.ChangeTheme(m.Value));

      // The licence data, which the help commands ask for as they are made, comes from the
      // licence stand-in.
      if (!WeakReferenceMessenger.Default.IsRegistered<LicenseDataRequestMessage>(UnlicensedData.Instance))
         WeakReferenceMessenger.Default.Register<LicenseDataRequestMessage>(UnlicensedData.Instance, (r, m) => m.Reply((ILicenseData)r));
      // The licensed features ask the feature gate, which the licence stand-in answers: refused.
      if (!WeakReferenceMessenger.Default.IsRegistered<FeatureGateRequestMessage>(UnlicensedFeatureGate.Instance))
         WeakReferenceMessenger.Default.Register<FeatureGateRequestMessage>(UnlicensedFeatureGate.Instance, (r, m) => m.Reply((IFeatureGate)r));
      // Check for Updates asks the update service that the environment variable DIPS_UPDATE_URL
      // names (stubs/UpdateService here, on 127.0.0.1).
      if (Environment.GetEnvironmentVariable("DIPS_UPDATE_URL") is { Length: > 0 } updates)
         LORRAVIA.CommonCode.CheckForUpdates.WebURL.CHECK_FOR_UPDATE_URL = $"{updates.TrimEnd('/')}/checkforupdate/";

      SynchronizationContext? mainContext = SynchronizationContext.Current;
      DipsWorkspace? workspace = null;
      workspace = new DipsWorkspace(dialogLauncher, CreateDefaultViews, () => BuildAPI(workspace!, mainContext), longActionHandler, checkOpenGLSupport);
      return workspace;
   }

   /// <summary>
   /// Binds the shortcuts of the file menu's and the ribbon's commands (their gesture texts, or
   /// those the shortcut editor saved beside the program's templates) through the key helper, and
   /// opens the editor on them when the Keyboard Shortcuts command asks for it.
   /// </summary>
   public static void BindKeyboardShortcuts(DipsWorkspace workspace, IDialogLauncher dialogLauncher, IKeyHelper keyHelper)
   {
      var menu = workspace.ribbonViewModel.GetAllItems();
      var shortcuts = new List<IKeyboardShortcut>();
      string settingsFile = Path.Combine(Persister.GetTemporaryFileDirectory(), "KeyboardShortcuts.txt");
      var defaults = KeyboardShortcutHelper.AssignShortcuts(true, menu, keyHelper, shortcuts, settingsFile);
      WeakReferenceMessenger.Default.Register<KeyboardShortcutsMessage>(workspace, (_, _) =>
         dialogLauncher.ShowDialog(new EditKeyboardShortcutsViewModel(menu, shortcuts, defaults, keyHelper, settingsFile)));
   }

   /// <summary>
   /// A new project opens on its pole data grid, which shows the processed data of the project's
   /// own grid filter; the project's stereonets, rosettes and charts get their views from the
   /// workspace's view manager.
   /// </summary>
   public static IList<IDocumentViewModel> CreateDefaultViews(IProject project)
   {
      if (project is not Project dipsProject)
         return new List<IDocumentViewModel>();

      var grid = new DipsDocumentViewModel(dipsProject, DipsDocumentViewModel.STEREONET_VIEW_POLE_DATA_GRID, string.Empty,
         dipsProject.PoleDataGridProcessedDataVM, PoleDataGridViewStateId)
      {
         ContentViewModel = new ProcessedDataGridViewModel(),
      };
      return new List<IDocumentViewModel> { grid };
   }

   /// <summary>
   /// The scripting API of APIDef's definition, answered by the program's service
   /// implementations; they reach the workspace's project on the given main context.
   /// </summary>
   public static APIImplementation BuildAPI(Workspace workspace, SynchronizationContext? mainContext) =>
      new APIImplementation(APIDef.GetDef(),
         new ProjectService(workspace, mainContext!),
         new ProcessedDataQueryService(workspace, mainContext!),
         new DataFilterService(workspace, mainContext),
         new DefaultProviderService(workspace, mainContext!),
         new FoldService(workspace, mainContext!),
         new SetService(workspace, mainContext!),
         new TraverseService(workspace, mainContext!),
         new UserPlaneService(workspace, mainContext!),
         new AppService(mainContext!),
         new Stereonet2DService(workspace, mainContext!),
         new HistogramChartService(workspace, mainContext!),
         new CumulativeChartService(workspace, mainContext!),
         new ScatterChartService(workspace, mainContext!),
         new QualitativeQuantitativeChartService(workspace, mainContext!),
         new Stereonet3DService(workspace, mainContext!),
         new RosetteService(workspace, mainContext!),
         new JointFrequencyChartService(workspace, mainContext!),
         new JointSpacingChartService(workspace, mainContext!),
         new RQDAnalysisChartService(workspace, mainContext!),
         new KinematicSensitivityChartService(workspace, mainContext!));
}
