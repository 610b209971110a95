using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.Input;
using DipsApp.Views;
using DevExpress.Xpf.Docking;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp;

/// <summary>
/// The program's main window: the ribbon on top, the workspace's tool panes on the left, and its
/// docking area holding the document views and the panels. Each document view is a tab whose
/// content is the view's content view model, drawn by the view registered for its type.
/// </summary>
public partial class MainWindow : BaseWindow, IDockPanels
{
   private Workspace? workspace;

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
      SelectActiveDocument();
   }

   private void OnDocumentViewsChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      // The collection raises resets as well as adds and removes: the tabs are matched to it.
      var docs = workspace!.DocumentViews.ToList();
      foreach (var panel in Documents.Items.OfType<DocumentPanel>().Where(p => !docs.Contains(p.DataContext)).ToList())
         DockManager.DockController.Close(panel);
      foreach (var doc in docs.Where(d => !Documents.Items.OfType<DocumentPanel>().Any(p => p.DataContext == d)))
         AddDocumentPanel(doc);
      SelectActiveDocument();
   }

   private void AddDocumentPanel(IDocumentViewModel doc)
   {
      var panel = DockManager.DockController.AddDocumentPanel(Documents);
      panel.DataContext = doc;
      // The docking layout saved with a project names its panels by their views' state ids.
      panel.Name = (doc as DipsProject.DipsDocumentViewModel)?.ViewStateId ?? string.Empty;
      panel.SetBinding(DocumentPanel.CaptionProperty, new Binding(nameof(DocumentViewModel.Title)));
      var content = new ContentControl { ContentTemplateSelector = ViewTemplateSelector.Instance };
      content.SetBinding(ContentControl.ContentProperty, new Binding(nameof(IDocumentViewModel.ContentViewModel)));
      panel.Content = content;
      panel.CloseCommand = new RelayCommand(() => workspace!.DocumentViews.CloseDocumentView(doc));
   }

   private void OnWorkspacePropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == nameof(Workspace.ActiveDocumentView))
         SelectActiveDocument();
   }

   private void SelectActiveDocument()
   {
      var panel = Documents.Items.OfType<DocumentPanel>().FirstOrDefault(p => p.DataContext == workspace?.ActiveDocumentView);
      if (panel != null && !Equals(Documents.SelectedItem, panel))
         DockManager.Activate(panel);
   }

   private void OnDocumentTabChanged(object sender, SelectionChangedEventArgs e)
   {
      if (e.OriginalSource == Documents && workspace != null && Documents.SelectedItem is DocumentPanel { DataContext: IDocumentViewModel doc } && workspace.ActiveDocumentView != doc)
         workspace.ActiveDocumentView = doc;
   }
}
