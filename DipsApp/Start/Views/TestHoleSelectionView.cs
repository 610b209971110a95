using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DipsProject.ImportRSLog;

namespace DipsApp.Views;

/// <summary>
/// The Import RSLog wizard's test-hole page: the test holes read for the chosen project in a grid,
/// each with its check box, the filter that hides those without discontinuities, and Select All and
/// Unselect All, which act on the rows shown. It hands the page the test holes that it shows, which
/// are the ones the page imports.
/// </summary>
public class TestHoleSelectionView : UserControl
{
   public TestHoleSelectionView()
   {
      DataContextChanged += (_, _) => Content = DataContext is ImportRSLogTestHoleSelectionVM page ? Build(page) : null;
   }

   private static FrameworkElement Build(ImportRSLogTestHoleSelectionVM page)
   {
      var rows = new ListCollectionView(page.TestHoleList) { Filter = item => TestHolePage.IsShown(page, item) };
      var grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, Margin = new Thickness(0, 4, 0, 4) };
      // A row whose tick was just clicked is still being edited, and the rows cannot be refreshed until it is committed.
      TestHolePage.Join(page, () => { grid.CommitEdit(DataGridEditingUnit.Row, true); rows.Refresh(); });
      grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Import", Binding = new Binding(nameof(TestHoleChecklistItemVM.IsChecked)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
      foreach (var (header, path) in new[] { ("Name", nameof(TestHoleChecklistItemVM.Name)), ("Verticality", nameof(TestHoleChecklistItemVM.Verticality)),
                                             ("Depth", nameof(TestHoleChecklistItemVM.Depth)), ("Discontinuities", nameof(TestHoleChecklistItemVM.DiscontinuityCount)),
                                             ("Investigation Date", nameof(TestHoleChecklistItemVM.InvestigationDate)) })
         grid.Columns.Add(new DataGridTextColumn { Header = header, Binding = new Binding(path), IsReadOnly = true });

      var filter = new CheckBox { Content = "Show only test holes with discontinuities" };
      filter.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(ImportRSLogTestHoleSelectionVM.ShowOnlyTestHolesWithDiscontinuities)));
      var buttons = new StackPanel { Orientation = Orientation.Horizontal };
      foreach (var (text, command) in new[] { ("Select All", nameof(ImportRSLogTestHoleSelectionVM.SelectAllCommand)), ("Unselect All", nameof(ImportRSLogTestHoleSelectionVM.UnselectAllCommand)) })
      {
         var button = new Button { Content = text, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(6, 2, 6, 2) };
         button.SetBinding(Button.CommandProperty, new Binding(command));
         buttons.Children.Add(button);
      }

      var panel = new DockPanel();
      DockPanel.SetDock(filter, Dock.Top);
      DockPanel.SetDock(buttons, Dock.Bottom);
      panel.Children.Add(filter);
      panel.Children.Add(buttons);
      panel.Children.Add(grid);
      return panel;
   }
}

/// <summary>
/// What the test-hole page's view does beside drawing it (no WPF type here): which test holes it
/// shows, and joining the page to them.
/// </summary>
public static class TestHolePage
{
   /// <summary>
   /// A test hole is shown unless the page shows only test holes with discontinuities and it has none.
   /// </summary>
   public static bool IsShown(ImportRSLogTestHoleSelectionVM page, object item) =>
      !page.ShowOnlyTestHolesWithDiscontinuities || item is TestHoleChecklistItemVM { DiscontinuityCount: > 0 };

   /// <summary>
   /// The view's rows are refreshed (refresh) when the page's filter changes, and the page gets the
   /// test holes shown, which Select All, Unselect All and the import act on.
   /// </summary>
   public static void Join(ImportRSLogTestHoleSelectionVM page, Action refresh)
   {
      page.OnApplyFilter += refresh;
      page.GetFilteredData = () => page.TestHoleList.Where(hole => IsShown(page, hole)).ToList();
   }
}
