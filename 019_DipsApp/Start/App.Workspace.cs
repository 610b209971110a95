using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using DipsProject;
using LORRAVIA.CommonCode_WPF;
using LORRAVIA.CommonCode_WPF.View;
using Stereonet3D;

namespace DipsApp;

public partial class App
{
   partial void StartWorkspace(MainWindow mainWindow, DialogService dialogService, string[] args)
   {
      ViewRegistration.Register(dialogService, Resources);

      var workspace = DipsStart.CreateWorkspace(dialogService,
         new ProgressWindowHandler(LORRAVIAProgressWindow.create_new),
         () => (OpenGLCapabilityChecker.IsSupported, OpenGLCapabilityChecker.ErrorDetails));

      // A new or opened project that must not replace the one in use starts another copy of the
      // program, given the file to open when there is one.
      WeakReferenceMessenger.Default.Register<OpenNewProcessMessage>(this, (_, m) => StartNewProcess(m.FileName));
      WeakReferenceMessenger.Default.Register<ExitProgramMessage>(this, (_, _) => mainWindow.Close());
      mainWindow.Closing += (_, e) => e.Cancel = !workspace.PromptToSaveBeforeClosing();

      if (args.Length > 0)
         workspace.CreateNewProjectFromFile(args[0]);

      mainWindow.ShowWorkspace(workspace);
   }

   private static void StartNewProcess(string? fileName)
   {
      var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
      if (!string.IsNullOrEmpty(fileName))
         start.ArgumentList.Add(fileName);
      Process.Start(start);
   }
}
