using DevExpress.Xpf.Docking;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp;

/// <summary>The program's main window: its docking area holds the document views and the panels.</summary>
public partial class MainWindow : BaseWindow, IDockPanels
{
   public MainWindow()
   {
      InitializeComponent();
      // BaseWindow is made for dialogs and keeps them off the taskbar.
      ShowInTaskbar = true;
   }

   public DockLayoutManager? GetDockLayoutManager() => DockManager;

   public DocumentGroup? GetDocumentGroup() => Documents;
}
