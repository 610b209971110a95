using System.Windows;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp;

/// <summary>
/// The program's start: creates the main window, the dialog service that docks its panels in
/// that window, the workspace (Start/App.Workspace.cs) and shows them. The first argument, when
/// given, is a project file to open.
/// </summary>
public partial class App : Application
{
   protected override void OnStartup(StartupEventArgs e)
   {
      base.OnStartup(e);
      var mainWindow = new MainWindow();
      MainWindow = mainWindow;
      var dialogService = new DialogService(mainWindow, new HelpPageRetriever());
      StartWorkspace(mainWindow, dialogService, e.Args);
      mainWindow.Show();
   }

   /// <summary>Creates the workspace and hands it to the window (Start/App.Workspace.cs).</summary>
   partial void StartWorkspace(MainWindow mainWindow, DialogService dialogService, string[] args);
}
