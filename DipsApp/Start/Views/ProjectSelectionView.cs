using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DipsProject.ImportRSLog;

namespace DipsApp.Views;

/// <summary>
/// The Import RSLog wizard's project page: the projects read in a grid, whose chosen row is the
/// page's project, the filter that hides those without test holes, and the chosen project's number
/// of test holes.
/// </summary>
public class ProjectSelectionView : UserControl
{
   public ProjectSelectionView()
   {
      DataContextChanged += (_, _) => Content = DataContext is ImportRSLogProjectSelectionVM page ? Build(page) : null;
   }

   private static FrameworkElement Build(ImportRSLogProjectSelectionVM page)
   {
      var rows = new ListCollectionView(page.ProjectList) { Filter = item => ProjectPage.IsShown(page, item) };
      ProjectPage.Join(page, rows.Refresh);
      var grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single, Margin = new Thickness(0, 4, 0, 4) };
      grid.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(ImportRSLogProjectSelectionVM.SelectedProject)));
      foreach (var (header, path) in new[] { ("Title", nameof(RSLogProject.Title)), ("Number", nameof(RSLogProject.Number)),
                                             ("Client", nameof(RSLogProject.ClientName)), ("Test Holes", nameof(RSLogProject.TotalTestholes)) })
         grid.Columns.Add(new DataGridTextColumn { Header = header, Binding = new Binding(path) });

      var filter = new CheckBox { Content = "Show only projects with test holes" };
      filter.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(ImportRSLogProjectSelectionVM.ShowOnlyProjectsWithTestHoles)));
      var count = new TextBlock();
      count.SetBinding(TextBlock.TextProperty, new Binding(nameof(ImportRSLogProjectSelectionVM.NumberOfTestHolesLabel)));

      var panel = new DockPanel();
      DockPanel.SetDock(filter, Dock.Top);
      DockPanel.SetDock(count, Dock.Bottom);
      panel.Children.Add(filter);
      panel.Children.Add(count);
      panel.Children.Add(grid);
      return panel;
   }
}

/// <summary>
/// What the project page's view does beside drawing it (no WPF type here): which projects it shows,
/// and joining the page's filter to them.
/// </summary>
public static class ProjectPage
{
   /// <summary>
   /// A project is shown unless the page shows only projects with test holes and it has none.
   /// </summary>
   public static bool IsShown(ImportRSLogProjectSelectionVM page, object item) =>
      !page.ShowOnlyProjectsWithTestHoles || item is RSLogProject { TotalTestholes: > 0 };

   /// <summary>
   /// The view's rows are refreshed (refresh) when the page's filter changes.
   /// </summary>
   public static void Join(ImportRSLogProjectSelectionVM page, Action refresh) => page.OnApplyFilter += refresh;
}
