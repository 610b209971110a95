/*
 * Hosts a DevExpress grid for a CoordinateDataGridVM and connects the view model's events to grid
 * actions. On load it subscribes select-all, cut, copy, paste and begin/end data update handlers,
 * then selects the first cell if there is data. Cut and Delete clear each selected cell through
 * ClearCellData, keyed by row handle and column header text, and then call UpdateGridData once.
 * Selection changes push row handles back into SelectedRows. Cell validation converts the typed
 * value to the column's data type, writes it into the row dictionary, and then asks the view
 * model's CellValidator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Export;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;
using DevExpress.XtraEditors.DXErrorProvider;

namespace LORRAVIA.CommonCode_WPF.View
{
    /// <summary>
    /// Interaction logic for CoordinateDataGridUC.xaml
    /// </summary>
    public partial class CoordinateDataGridUC : UserControl
    {
        public CoordinateDataGridUC()
        {
            InitializeComponent();

            // The view model is read from DataContext at load time; if DataContext is not a
            // CoordinateDataGridVM, nothing is wired.
            Loaded += CoordinateGrid_Loaded;
        }

        private void CoordinateGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is CoordinateDataGridVM vm)
            {
                vm.OnSelectAll += SelectAllCells;
                vm.OnCut += CutToClipboard;
                vm.OnCopy += CopyToClipboard;
                vm.OnPaste += PasteFromClipboard;
                vm.OnBeginDataUpdate += CoordinateDataGrid.BeginDataUpdate;
                vm.OnEndDataUpdate += CoordinateDataGrid.EndDataUpdate;

                // Sets the initial selection to the first column of row 0, but only when both rows
                // and columns exist.
                if (CoordinateDataGrid.VisibleRowCount > 0 && CoordinateDataGrid.Columns.Any())
                {
                    TableView.SelectCell(0, CoordinateDataGrid.Columns.First());
                }
            }
        }

        private void CoordinateGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is CoordinateDataGridVM vm)
            {
                // Replaces SelectedRows with a new collection of the selected row handles instead
                // of changing it in place.
                vm.SelectedRows = new ObservableCollection<int>(TableView.GetSelectedRows().Select(x => x.RowHandle));
            }
        }

        private void SelectAllCells()
        {
            CoordinateDataGrid.SelectAll();
        }

        private void CutToClipboard()
        {
            var cells = TableView.GetSelectedCells();

            // Copying happens before clearing, so the clipboard gets the original values.
            TableView.CopyCellsToClipboard(cells);

            if (DataContext is CoordinateDataGridVM vm)
            {
                foreach (var cell in cells)
                {
                    // The column header's text names the field to clear; a cell with no column
                    // passes null.
                    vm.ClearCellData(cell.RowHandle, cell.Column?.Header.ToString());
                }

                // Refreshes once after all cells are cleared rather than once per cell.
                vm.UpdateGridData();
            }
        }

        private void CopyToClipboard()
        {
            var cells = TableView.GetSelectedCells();

            TableView.CopyCellsToClipboard(cells);
        }

        private void PasteFromClipboard()
        {
            TableView.OnPaste();
        }

        private void TableView_OnClipboardRowPasting(object sender, ClipboardRowPastingEventArgs e)
        {
            // When the grid has no visible rows, a row is added so the pasted data has somewhere
            // to land.
            if (e.RowHandle >= 0 && CoordinateDataGrid.VisibleRowCount == 0)
            {
                if (DataContext is CoordinateDataGridVM vm)
                {
                    vm.AddRow();
                }
            }

            //cannot be allowed to append more rows than exist in the source data
            TableView.PasteMode = e.RowHandle >= CoordinateDataGrid.VisibleRowCount ? PasteMode.Single : PasteMode.Fill;
        }

        private void CoordinateDataGrid_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                var hitInfo = TableView.CalcHitInfo(e.OriginalSource as DependencyObject);

                // The clicked element is hit-tested. The panel button selects all cells, and a
                // column header selects that column's cells from the first to the last visible
                // row.
                if (hitInfo.HitTest == TableViewHitTest.PanelButton)
                {
                    SelectAllCells();
                }
                else if (hitInfo.HitTest == TableViewHitTest.Column)
                {
                    // Clears the existing selection first, so only the clicked column stays
                    // selected.
                    CoordinateDataGrid.UnselectAll();
                    var col = hitInfo.Column;
                    TableView.SelectCells(0, col, CoordinateDataGrid.VisibleRowCount - 1, col);
                }
            }
        }

        private void CoordinateDataGrid_OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Delete clears the selected cells the same way Cut does, but leaves the clipboard
            // untouched.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (DataContext is CoordinateDataGridVM vm)
                {
                    var cells = TableView.GetSelectedCells();
                    foreach (var cell in cells)
                    {
                        vm.ClearCellData(cell.RowHandle, cell.Column?.Header.ToString());
                    }

                    vm.UpdateGridData();
                }
            }
        }

        private void TableView_OnValidateCell(object sender, GridCellValidationEventArgs e)
        {
            // Validation runs only when the view model supplies a CellValidator; otherwise this
            // handler accepts every value.
            if (DataContext is CoordinateDataGridVM vm && vm.CellValidator is not null)
            {
                int rowHandle = e.RowHandle;
                // The column's DataContext must be a ColumnHeader carrying the header text and the
                // target DataType, or the cast throws.
                ColumnHeader header = (ColumnHeader)e.Column.DataContext;
                object converted;
                try
                {
                    // A format, cast or overflow failure marks the cell critically invalid with
                    // the exception message and returns before the row data is changed.
                    converted = Convert.ChangeType(e.Value, header.DataType);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    e.IsValid = false;
                    e.ErrorType = ErrorType.Critical;
                    e.ErrorContent = ex.Message;
                    return;
                }

                ((IDictionary<string, object>)vm.GridData[rowHandle])[header.Header] = converted;
                (bool valid, string error) = vm.CellValidator(header, rowHandle);
                // At this point the converted value is already in the row dictionary, and it stays
                // there even if CellValidator rejects it. A rejection marks the cell critical and
                // shows the validator's message.
                if (valid)
                {
                    return;
                }

                e.IsValid = false;
                e.ErrorType = ErrorType.Critical;
                e.ErrorContent = error;
            }
        }
    }
}
