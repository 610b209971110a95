using System.Windows;

namespace DipsApp;

public partial class MainWindow : Window
{
   public MainWindow()
   {
      InitializeComponent();
   }
}
