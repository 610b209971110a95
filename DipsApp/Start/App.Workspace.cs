using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DipsApp.Views;
using DipsWorkspaceContext;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode_WPF;
using LORRAVIA.CommonCode_WPF.KeyboardShortcuts;
using LORRAVIA.CommonCode_WPF.View;
using Stereonet3D;

namespace DipsApp;

public partial class App
{
   partial void StartWorkspace(MainWindow mainWindow, DialogService dialogService, string[] args)
   {
      ViewRegistration.Register(dialogService, Resources);

      // What the program's parts ask the messenger for: the system information, the clipboard and
      // the help pages.
      var systemInformation = new SystemInformation(string.Empty, File.GetLastWriteTimeUtc(typeof(App).Assembly.Location));
      var clipboard = new LORRAVIA.CommonCode_WPF.Clipboard();
      WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(this, (_, m) => m.Reply(systemInformation));
      WeakReferenceMessenger.Default.Register<ClipboardRequestMessage>(this, (_, m) => m.Reply(clipboard));
      // The copy commands put a view's image (a PNG stream) on the clipboard as a bitmap, a chart's
      // data as text.
      WeakReferenceMessenger.Default.Register<ImageStreamToClipboardMessage>(this, (_, m) =>
         clipboard.SetData(DataFormats.Bitmap, BitmapFrame.Create(m.stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad)));
      WeakReferenceMessenger.Default.Register<CopyChartDataToClipboardMessage>(this, (_, m) => clipboard.SetText(ChartData.Text(m.chartViewModel.chartViewModel)));
      WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(this, (_, m) => m.Reply(dialogService.helpPageRetriever));

      var workspace = DipsStart.CreateWorkspace(dialogService,
         new ProgressWindowHandler(LORRAVIAProgressWindow.create_new),
         () => (OpenGLCapabilityChecker.IsSupported, OpenGLCapabilityChecker.ErrorDetails));

      // A new or opened project that must not replace the one in use starts another copy of the
      // program, given the file to open when there is one.
      WeakReferenceMessenger.Default.Register<OpenNewProcessMessage>(this, (_, m) => StartNewProcess(m.FileName));
      WeakReferenceMessenger.Default.Register<ExitProgramMessage>(this, (_, _) => mainWindow.Close());
      // A script may hide and show the window, and close the program without the prompt to save.
      bool forceExit = false;
      WeakReferenceMessenger.Default.Register<HideProgramMessage>(this, (_, _) => mainWindow.Hide());
      WeakReferenceMessenger.Default.Register<ShowProgramMessage>(this, (_, _) => { mainWindow.Show(); mainWindow.Activate(); });
      WeakReferenceMessenger.Default.Register<ForceExitProgramMessage>(this, (_, _) => { forceExit = true; mainWindow.Close(); });
      mainWindow.Closing += (_, e) => e.Cancel = !forceExit && !workspace.PromptToSaveBeforeClosing();

      // The ribbon's selectors show the workspace's selector view models, the preset selector the
      // one that follows the active view.
      mainWindow.ShowWorkspace(workspace, item => item switch
      {
         RibbonReportingConventionUserControlItem => new ContentControl { Content = workspace.reportingConventionSelectorVM, ContentTemplateSelector = ViewTemplateSelector.Instance },
         RibbonLoadPresetUserControlItem => PresetSelector(workspace),
         _ => null,
      });
      DipsStart.BindKeyboardShortcuts(workspace, dialogService, new KeyHelper(mainWindow));

      // The docking layout is saved with the project and restored once its views are shown, so
      // the file given is opened after the window shows the workspace.
      workspace.CaptureLayoutXml = () =>
      {
         using var stream = new MemoryStream();
         mainWindow.DockManager.SaveLayoutToStream(stream);
         return stream.ToArray();
      };
      workspace.RestoreLayoutXml = layout => mainWindow.DockManager.RestoreLayoutFromStream(new MemoryStream(layout));
      if (args.Length > 0)
         workspace.CreateNewProjectFromFile(args[0]);
   }

   private static FrameworkElement PresetSelector(DipsWorkspace workspace)
   {
      var selector = new ContentControl { ContentTemplateSelector = ViewTemplateSelector.Instance };
      selector.SetBinding(ContentControl.ContentProperty, new Binding(nameof(DipsWorkspace.loadPresetSelectorVM)) { Source = workspace });
      return selector;
   }

   private static void StartNewProcess(string? fileName)
   {
      var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
      if (!string.IsNullOrEmpty(fileName))
         start.ArgumentList.Add(fileName);
      Process.Start(start);
   }
}
