using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Docking;
using DipsProject;
using LORRAVIA.CommonCode;

namespace DipsApp.Views;

/// <summary>
/// The pole data grid: the processed data of its document (DipsDocumentViewModel.processedDataVM)
/// in a data grid, one column per processed-data column, each bound to its field of the rows;
/// refilled when the processed data's list changes. The grid shows the rows its applied filter
/// passes, again as the filter changes; in highlight mode (UseFormattingRulesInsteadOfFilter) it
/// shows every row, those the formatting rules pass highlighted. Its row selection is shared with
/// the project's other views through PoleGridSelection.
/// </summary>
public class PoleDataGridView : UserControl
{
   private readonly DataGrid grid = new() { AutoGenerateColumns = false, IsReadOnly = true };
   private ProcessedDataVM? data;
   private PoleGridSelection? selection;
   /// <summary>True while the view itself sets the rows or their selection: not the user's selection.</summary>
   private bool filling;

   public PoleDataGridView()
   {
      Content = grid;
      grid.LoadingRow += (_, e) => Highlight(e.Row);
      grid.SelectionChanged += (_, _) =>
      {
         if (!filling)
            selection?.Report(grid.SelectedItems);
      };
      Loaded += (_, _) =>
      {
         var document = FindDocument();
         if (selection == null && document != null && Window.GetWindow(this)?.DataContext is Workspace workspace)
            selection = new PoleGridSelection(document, workspace.DocumentViews, ShowSelection);
         Attach(document?.processedDataVM);
      };
      Unloaded += (_, _) => Attach(null);
   }

   private DipsDocumentViewModel? FindDocument()
   {
      // Logical parent first: a tab's content is drawn by its tab control, not under its tab
      // (DocumentPanel), which is only its logical parent.
      for (DependencyObject? node = this; node != null; node = LogicalTreeHelper.GetParent(node) ?? VisualTreeHelper.GetParent(node))
      {
         if (node is DocumentPanel { DataContext: DipsDocumentViewModel doc })
            return doc;
      }
      return null;
   }

   private void Attach(ProcessedDataVM? newData)
   {
      if (data != null)
      {
         data.PropertyChanged -= OnDataChanged;
         data.FormattingRules.CollectionChanged -= OnRulesChanged;
      }
      data = newData;
      if (data != null)
      {
         data.PropertyChanged += OnDataChanged;
         data.FormattingRules.CollectionChanged += OnRulesChanged;
      }
      Refill();
   }

   private void OnDataChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == "ListSource")
         Refill();
      else if (e.PropertyName == nameof(ProcessedDataVM.AppliedFilterStringForGrid))
         ShowRows();
   }

   private void OnRulesChanged(object? sender, NotifyCollectionChangedEventArgs e) => ShowRows();

   private void Refill()
   {
      grid.Columns.Clear();
      if (data != null)
      {
         // The rows are expando objects keyed by the columns' field names.
         foreach (var column in data.GetColumns())
            grid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.FieldName) });
      }
      ShowRows();
   }

   /// <summary>
   /// Fills the grid with the rows the applied filter passes (every row in highlight mode), made
   /// again so that each row's highlight is set anew, and shows the selected poles' rows selected.
   /// </summary>
   private void ShowRows()
   {
      filling = true;
      grid.ItemsSource = null;
      try
      {
         if (data != null)
            grid.ItemsSource = data.UseFormattingRulesInsteadOfFilter ? data.GetData() : data.GetDataFiltered();
      }
      catch (FormatException)
      {
         // A filter string that does not parse (the filter dialog takes any text) passes no row; a
         // throw here would end the program.
      }
      filling = false;
      ShowSelection();
   }

   private void ShowSelection()
   {
      if (selection == null)
         return;
      filling = true;
      var shown = grid.Items.Cast<object>().ToHashSet();
      grid.SelectedItems.Clear();
      foreach (var row in selection.SelectedRows.Where(shown.Contains))
         grid.SelectedItems.Add(row);
      filling = false;
   }

   /// <summary>In highlight mode a row that a highlight rule passes gets the highlight background.</summary>
   private void Highlight(DataGridRow row)
   {
      if (data is { UseFormattingRulesInsteadOfFilter: true } && row.Item is ExpandoObject item
          && data.FormattingRules.Any(rule => rule.Type == FormattingType.Highlight && data.GetEvaluator(rule.FilterString)(item)))
         row.Background = Brushes.Yellow;
      else
         row.ClearValue(DataGridRow.BackgroundProperty);
   }
}
