using System.Windows;

namespace DipsApp;

/// <summary>The program's start: creates the main window and shows it.</summary>
public partial class App : Application
{
   protected override void OnStartup(StartupEventArgs e)
   {
      base.OnStartup(e);
      MainWindow = new MainWindow();
      MainWindow.Show();
   }
}
