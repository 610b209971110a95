using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.Input;
using DipsApp.Views;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Layout.Core;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp;

/// <summary>
/// The program's main window: the ribbon on top with the workspace's header items (the search bar)
/// in the window's header, the workspace's tool panes on the left, its status bar at the bottom,
/// and its docking area holding the document views and the panels. Each document view is a tab whose
/// content is the view's content view model, drawn by the view registered for its type, with the
/// legend of a stereonet, rosette or rock-mass view beside it. Tile
/// Vertically and Tile Horizontally give each document view a group of its own beside the first.
/// </summary>
public partial class MainWindow : BaseWindow, IDockPanels
{
   private Workspace? workspace;
   /// <summary>The document views' panels, in the documents group or tiled beside it.</summary>
   private readonly List<DocumentPanel> panels = new();

   public MainWindow()
   {
      InitializeComponent();
      // BaseWindow is made for dialogs and keeps them off the taskbar.
      ShowInTaskbar = true;
      Documents.SelectionChanged += OnDocumentTabChanged;
   }

   public DockLayoutManager? GetDockLayoutManager() => DockManager;

   public DocumentGroup? GetDocumentGroup() => Documents;

   /// <summary>
   /// Shows the workspace: its ribbon (with the program's own ribbon controls from the given
   /// factory), tool panes and document views.
   /// </summary>
   public void ShowWorkspace(Workspace ws, Func<RibbonItemModel, FrameworkElement?>? ribbonControls = null)
   {
      workspace = ws;
      DataContext = ws;
      RibbonHost.Content = RibbonView.Create(ws.ribbonViewModel, ribbonControls);
      // The search bar, in the window's header beside the ribbon, in the style its ResourceKey names.
      HeaderItemsSource = ws.HeaderItems;

      foreach (var pane in ws.LeftPaneItems.OfType<PaneViewModel>())
      {
         var expander = new Expander { Header = pane.Name, IsExpanded = true, DataContext = pane, Content = new ContentControl { Content = pane.ContentViewModel, ContentTemplateSelector = ViewTemplateSelector.Instance } };
         expander.SetBinding(VisibilityProperty, new Binding(nameof(PaneViewModel.IsVisible)) { Converter = new BooleanToVisibilityConverter() });
         ToolPanes.Children.Add(expander);
      }

      foreach (var doc in ws.DocumentViews)
         AddDocumentPanel(doc);
      ws.DocumentViews.CollectionChanged += OnDocumentViewsChanged;
      ws.PropertyChanged += OnWorkspacePropertyChanged;
      if (ws is ITileViews tiles)
      {
         tiles.TileVertically = () => Tile(DockType.Right);
         tiles.TileHorizontally = () => Tile(DockType.Bottom);
      }
      SelectActiveDocument();
   }

   /// <summary>
   /// Lays the document views out in equal parts, side by side (Right) or one above another
   /// (Bottom): the first stays in the documents group, each other goes into a group of its own
   /// after it. Views tiled before go back into the documents group first.
   /// </summary>
   private void Tile(DockType side)
   {
      foreach (var panel in panels.Where(p => p.Parent != Documents).ToList())
      {
         DockManager.DockController.Close(panel);
         DockManager.DockController.Dock(panel, Documents, DockType.Fill);
      }
      var tiled = Documents.Items.OfType<DocumentPanel>().Where(panels.Contains).ToList();
      // Docked from the last: the k-th of n takes 1/(k-1) beside the documents group's 1 of what
      // the later ones left, which is k/n, so each ends with 1/n.
      for (int k = tiled.Count; k >= 2; k--)
      {
         tiled[k - 1].ItemWidth = new GridLength(1.0 / (k - 1), GridUnitType.Star);
         DockManager.DockController.Dock(tiled[k - 1], Documents, side);
      }
      SelectActiveDocument();
   }

   private void OnDocumentViewsChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      // The collection raises resets as well as adds and removes: the tabs are matched to it.
      var docs = workspace!.DocumentViews.ToList();
      foreach (var panel in panels.Where(p => !docs.Contains(p.DataContext)).ToList())
      {
         DockManager.DockController.Close(panel);
         panels.Remove(panel);
      }
      foreach (var doc in docs.Where(d => !panels.Any(p => p.DataContext == d)))
         AddDocumentPanel(doc);
      SelectActiveDocument();
   }

   private void AddDocumentPanel(IDocumentViewModel doc)
   {
      var panel = DockManager.DockController.AddDocumentPanel(Documents);
      panels.Add(panel);
      panel.DataContext = doc;
      // The docking layout saved with a project names its panels by their views' state ids.
      panel.Name = (doc as DipsProject.DipsDocumentViewModel)?.ViewStateId ?? string.Empty;
      panel.SetBinding(DocumentPanel.CaptionProperty, new Binding(nameof(DocumentViewModel.Title)));
      var content = new ContentControl { ContentTemplateSelector = ViewTemplateSelector.Instance };
      content.SetBinding(ContentControl.ContentProperty, new Binding(nameof(IDocumentViewModel.ContentViewModel)));
      // A tiled view, alone in its group, becomes the active one when clicked.
      content.PreviewMouseDown += (_, _) => workspace!.ActiveDocumentView = doc;
      // Beside it, the legend of a document that has one.
      var legend = new ContentControl { Content = LegendView.Of(doc.ContentViewModel), ContentTemplateSelector = ViewTemplateSelector.Instance };
      DockPanel.SetDock(legend, Dock.Right);
      panel.Content = new DockPanel { Children = { legend, content } };
      panel.CloseCommand = new RelayCommand(() => workspace!.DocumentViews.CloseDocumentView(doc));
   }

   private void OnWorkspacePropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == nameof(Workspace.ActiveDocumentView))
         SelectActiveDocument();
   }

   private void SelectActiveDocument()
   {
      var panel = panels.FirstOrDefault(p => p.DataContext == workspace?.ActiveDocumentView);
      if (panel != null && !panel.IsSelected)
         DockManager.Activate(panel);
   }

   private void OnDocumentTabChanged(object sender, SelectionChangedEventArgs e)
   {
      if (e.OriginalSource == Documents && workspace != null && Documents.SelectedItem is DocumentPanel { DataContext: IDocumentViewModel doc } && workspace.ActiveDocumentView != doc)
         workspace.ActiveDocumentView = doc;
   }
}
