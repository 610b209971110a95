// Stands in for DevExpress.Xpf.Grid's TableView and TreeListView (how a GridControl or
// TreeListControl shows its rows: selection, clipboard, cell validation, hit testing, expanding
// nodes) and their event arguments, on the control's inner WPF DataGrid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Export;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Grid
{
    /// <summary>The part of a view shared by table and tree list views: the control it shows and the style of its rows.</summary>
    public abstract class DataViewBase : FrameworkContentElement
    {
        public static readonly DependencyProperty RowStyleProperty =
            DependencyProperty.Register(nameof(RowStyle), typeof(Style), typeof(DataViewBase), new PropertyMetadata(null, (d, e) => ((DataViewBase)d).ApplyRowStyle()));

        private DataControlBase? _dataControl;

        /// <summary>The style of the rows (RowControl); its bindings see the RowData, whose Row is the item.</summary>
        public Style RowStyle
        {
            get => (Style)GetValue(RowStyleProperty);
            set => SetValue(RowStyleProperty, value);
        }

        internal DataControlBase? DataControl
        {
            get => _dataControl;
            set
            {
                _dataControl = value;
                ApplyRowStyle();
            }
        }

        private void ApplyRowStyle()
        {
            if (_dataControl != null)
                _dataControl.Grid.RowStyle = RowStyle;
        }

        private protected DataGrid? Grid => _dataControl?.Grid;
    }

    /// <summary>Where a point of a TableView falls.</summary>
    public enum TableViewHitTest
    {
        None,
        /// <summary>The button at the top left corner, above the row indicators.</summary>
        PanelButton,
        /// <summary>A column header.</summary>
        Column,
        /// <summary>The indicator at the start of a row.</summary>
        RowIndicator,
        /// <summary>A data cell.</summary>
        RowCell
    }

    public class TableViewHitInfo
    {
        internal TableViewHitInfo(TableViewHitTest hitTest, ColumnBase? column, int rowHandle)
        {
            HitTest = hitTest;
            Column = column;
            RowHandle = rowHandle;
        }

        public TableViewHitTest HitTest { get; }

        /// <summary>The column hit, for a header or a cell.</summary>
        public ColumnBase? Column { get; }

        /// <summary>The row hit, or -1.</summary>
        public int RowHandle { get; }
    }

    public class ClipboardRowPastingEventArgs : EventArgs
    {
        public ClipboardRowPastingEventArgs(int rowHandle, IReadOnlyList<string> values)
        {
            RowHandle = rowHandle;
            Values = values;
        }

        /// <summary>The grid row the clipboard row goes to; it may be beyond the last row.</summary>
        public int RowHandle { get; }

        /// <summary>The clipboard row's values, one for each column from the first pasted into.</summary>
        public IReadOnlyList<string> Values { get; }
    }

    public class GridCellValidationEventArgs : EventArgs
    {
        public GridCellValidationEventArgs(int rowHandle, ColumnBase column, object? value, object row)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
            Row = row;
        }

        public int RowHandle { get; }

        public ColumnBase Column { get; }

        /// <summary>The value entered, before it is written to the row.</summary>
        public object? Value { get; }

        public object Row { get; }

        /// <summary>Set false to refuse the value; the cell stays in editing with ErrorContent shown.</summary>
        public bool IsValid { get; set; } = true;

        public ErrorType ErrorType { get; set; } = ErrorType.Critical;

        public object? ErrorContent { get; set; }
    }

    /// <summary>
    /// Shows a GridControl's items as a table of cells: cell selection, copying and pasting
    /// tab-separated text, and validation of edited cells.
    /// </summary>
    public class TableView : DataViewBase
    {
        /// <summary>Raised for each clipboard row before it is pasted; the handler may set PasteMode.</summary>
        public event EventHandler<ClipboardRowPastingEventArgs>? ClipboardRowPasting;

        /// <summary>Raised when an edited cell is committed, before its value is written to the row.</summary>
        public event EventHandler<GridCellValidationEventArgs>? ValidateCell;

        /// <summary>Whether the clipboard row now being pasted is written (Fill) or pasting stops (Single).</summary>
        public PasteMode PasteMode { get; set; } = PasteMode.Fill;

        internal void RaiseValidateCell(GridCellValidationEventArgs args) => ValidateCell?.Invoke(this, args);

        /// <summary>Selects just the one cell and makes it the current cell.</summary>
        public void SelectCell(int rowHandle, ColumnBase column)
        {
            if (Grid == null)
                return;
            Grid.UnselectAllCells();
            if (CellInfo(rowHandle, column) is DataGridCellInfo cell)
            {
                Grid.SelectedCells.Add(cell);
                Grid.CurrentCell = cell;
            }
        }

        /// <summary>Adds to the selection the block of cells between the two corners.</summary>
        public void SelectCells(int startRowHandle, ColumnBase startColumn, int endRowHandle, ColumnBase endColumn)
        {
            if (Grid == null || DataControl == null)
                return;
            var columns = Grid.Columns.OfType<CellColumn>().ToList();
            int c1 = columns.FindIndex(c => c.Source == startColumn), c2 = columns.FindIndex(c => c.Source == endColumn);
            if (c1 < 0 || c2 < 0)
                return;
            int r1 = Math.Max(0, Math.Min(startRowHandle, endRowHandle)), r2 = Math.Min(DataControl.Rows.Count - 1, Math.Max(startRowHandle, endRowHandle));
            for (int r = r1; r <= r2; r++)
            {
                for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++)
                {
                    var cell = new DataGridCellInfo(DataControl.Rows[r], columns[c]);
                    if (!Grid.SelectedCells.Contains(cell))
                        Grid.SelectedCells.Add(cell);
                }
            }
        }

        /// <summary>The selected cells, by row and then by column position.</summary>
        public IList<GridCell> GetSelectedCells()
        {
            if (Grid == null)
                return new List<GridCell>();
            return Grid.SelectedCells
                .Where(c => c.Item is RowData && c.Column is CellColumn)
                .Select(c => (row: (RowData)c.Item, column: (CellColumn)c.Column))
                .OrderBy(c => c.row.RowHandle).ThenBy(c => c.column.DisplayIndex)
                .Select(c => new GridCell(c.row.RowHandle, c.column.Source))
                .ToList();
        }

        /// <summary>The rows with at least one selected cell, in order.</summary>
        public IList<RowData> GetSelectedRows()
        {
            if (Grid == null)
                return new List<RowData>();
            return Grid.SelectedCells.Select(c => c.Item).OfType<RowData>().Distinct().OrderBy(r => r.RowHandle).ToList();
        }

        /// <summary>
        /// Puts the cells' values on the clipboard as text: a line for each row, the values of a
        /// row separated by tabs, with an empty field for an unselected cell inside the block.
        /// </summary>
        public void CopyCellsToClipboard(IEnumerable<GridCell> cells)
        {
            if (DataControl == null || Grid == null)
                return;
            var list = cells.ToList();
            if (list.Count == 0)
                return;
            var columns = Grid.Columns.OfType<CellColumn>().OrderBy(c => c.DisplayIndex).Select(c => c.Source).ToList();
            var used = columns.Where(c => list.Any(cell => cell.Column == c)).ToList();
            var text = new StringBuilder();
            foreach (var row in list.GroupBy(c => c.RowHandle).OrderBy(g => g.Key))
            {
                object item = DataControl.Rows[row.Key].Row;
                text.Append(string.Join("\t", used.Select(col =>
                    row.Any(cell => cell.Column == col) ? Convert.ToString(col.GetValue(item), System.Globalization.CultureInfo.CurrentCulture) : string.Empty)));
                text.Append("\r\n");
            }
            Clipboard.SetText(text.ToString());
        }

        /// <summary>
        /// Pastes the clipboard's tab-separated text from the current cell on: each clipboard row
        /// goes to the next grid row, after ClipboardRowPasting (which may add rows and sets
        /// PasteMode). Each value is validated like an edited cell and written if valid.
        /// </summary>
        public void OnPaste()
        {
            if (DataControl == null || Grid == null || !Clipboard.ContainsText())
                return;
            var lines = Clipboard.GetText().Replace("\r\n", "\n").Split('\n').ToList();
            if (lines.Count > 0 && lines[^1].Length == 0)
                lines.RemoveAt(lines.Count - 1);

            var columns = Grid.Columns.OfType<CellColumn>().OrderBy(c => c.DisplayIndex).ToList();
            var start = Grid.CurrentCell.IsValid ? Grid.CurrentCell : Grid.SelectedCells.FirstOrDefault();
            int startRow = (start.Item as RowData)?.RowHandle ?? 0;
            int startColumn = start.Column is CellColumn sc ? columns.IndexOf(sc) : 0;

            DataControl.BeginDataUpdate();
            try
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    int rowHandle = startRow + i;
                    var values = lines[i].Split('\t');
                    PasteMode = PasteMode.Fill;
                    ClipboardRowPasting?.Invoke(this, new ClipboardRowPastingEventArgs(rowHandle, values));
                    if (PasteMode == PasteMode.Single)
                        break;

                    object? item = DataControl.ItemsSource?.Cast<object>().ElementAtOrDefault(rowHandle);
                    if (item == null)
                        break;
                    for (int v = 0; v < values.Length && startColumn + v < columns.Count; v++)
                    {
                        CellColumn column = columns[startColumn + v];
                        if (column.IsReadOnly)
                            continue;
                        var args = new GridCellValidationEventArgs(rowHandle, column.Source, values[v], item);
                        try
                        {
                            RaiseValidateCell(args);
                            if (args.IsValid)
                                column.Source.SetValue(item, values[v]);
                        }
                        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
                        {
                            // A value that cannot be taken leaves the cell as it was.
                        }
                    }
                }
            }
            finally
            {
                DataControl.EndDataUpdate();
            }
        }

        /// <summary>Finds what the element (as from a mouse event's OriginalSource) is part of.</summary>
        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            for (DependencyObject? d = element; d != null && d != DataControl; d = Parent(d))
            {
                switch (d)
                {
                    case DataGridColumnHeader header:
                        return header.Column is CellColumn column
                            ? new TableViewHitInfo(TableViewHitTest.Column, column.Source, -1)
                            : new TableViewHitInfo(TableViewHitTest.None, null, -1);
                    case Button button when button.Command == DataGrid.SelectAllCommand:
                        return new TableViewHitInfo(TableViewHitTest.PanelButton, null, -1);
                    case DataGridRowHeader rowHeader:
                        return new TableViewHitInfo(TableViewHitTest.RowIndicator, null, (rowHeader.DataContext as RowData)?.RowHandle ?? -1);
                    case DataGridCell cell:
                        return new TableViewHitInfo(TableViewHitTest.RowCell, (cell.Column as CellColumn)?.Source, (cell.DataContext as RowData)?.RowHandle ?? -1);
                }
            }
            return new TableViewHitInfo(TableViewHitTest.None, null, -1);
        }

        private static DependencyObject? Parent(DependencyObject d) =>
            d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);

        private DataGridCellInfo? CellInfo(int rowHandle, ColumnBase column)
        {
            if (DataControl == null || rowHandle < 0 || rowHandle >= DataControl.Rows.Count)
                return null;
            CellColumn? adapter = DataControl.AdapterOf(column);
            return adapter == null ? null : new DataGridCellInfo(DataControl.Rows[rowHandle], adapter);
        }
    }

    /// <summary>
    /// Shows a TreeListControl's items as a tree: children come from the ChildNodesPath property
    /// of each item, nodes are told apart by KeyFieldName, and check boxes are shown on request.
    /// </summary>
    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty ShowCheckboxesProperty =
            DependencyProperty.Register(nameof(ShowCheckboxes), typeof(bool), typeof(TreeListView), new PropertyMetadata(false, (d, e) => ((TreeListView)d).Refresh()));

        private string? _childNodesPath;
        private string? _keyFieldName;

        public bool ShowCheckboxes
        {
            get => (bool)GetValue(ShowCheckboxesProperty);
            set => SetValue(ShowCheckboxesProperty, value);
        }

        /// <summary>The name of the items' property that holds their children.</summary>
        public string? ChildNodesPath
        {
            get => _childNodesPath;
            set
            {
                _childNodesPath = value;
                Refresh();
            }
        }

        /// <summary>The name of the items' property that identifies a node.</summary>
        public string? KeyFieldName
        {
            get => _keyFieldName;
            set
            {
                _keyFieldName = value;
                Refresh();
            }
        }

        /// <summary>The view computes no totals, so there is no summary row to show.</summary>
        public bool ShowTotalSummary { get; set; }

        public void ExpandAllNodes() => (DataControl as TreeListControl)?.SetAllExpanded(true);

        public void CollapseAllNodes() => (DataControl as TreeListControl)?.SetAllExpanded(false);

        private void Refresh()
        {
            if (DataControl != null)
            {
                DataControl.SyncGridColumns();
                DataControl.Rebuild();
            }
        }
    }
}
