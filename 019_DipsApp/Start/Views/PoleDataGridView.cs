using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Docking;
using DipsProject;

namespace DipsApp.Views;

/// <summary>
/// The pole data grid: the processed data of its document (DipsDocumentViewModel.processedDataVM)
/// in a data grid, one column per processed-data column, each bound to its field of the rows;
/// refilled when the processed data's list changes.
/// </summary>
public class PoleDataGridView : UserControl
{
   private readonly DataGrid grid = new() { AutoGenerateColumns = false, IsReadOnly = true };
   private ProcessedDataVM? data;

   public PoleDataGridView()
   {
      Content = grid;
      Loaded += (_, _) => Attach(FindDocument()?.processedDataVM);
      Unloaded += (_, _) => Attach(null);
   }

   private DipsDocumentViewModel? FindDocument()
   {
      for (DependencyObject? node = this; node != null; node = VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node))
      {
         if (node is DocumentPanel { DataContext: DipsDocumentViewModel doc })
            return doc;
      }
      return null;
   }

   private void Attach(ProcessedDataVM? newData)
   {
      if (data != null)
         data.PropertyChanged -= OnDataChanged;
      data = newData;
      if (data != null)
         data.PropertyChanged += OnDataChanged;
      Refill();
   }

   private void OnDataChanged(object? sender, PropertyChangedEventArgs e)
   {
      if (e.PropertyName == "ListSource")
         Refill();
   }

   private void Refill()
   {
      grid.Columns.Clear();
      grid.ItemsSource = null;
      if (data == null)
         return;
      // The rows are expando objects keyed by the columns' field names.
      foreach (var column in data.GetColumns())
         grid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.FieldName) });
      grid.ItemsSource = data.GetData();
   }
}
