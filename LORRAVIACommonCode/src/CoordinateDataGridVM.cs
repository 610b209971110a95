using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// A table of coordinates for a grid view: one row object for each row, holding its cells
    /// under the column's Header text, so the view can bind and edit the cells by header. A cell
    /// that is cleared holds null. The view handles selection and the clipboard itself and wires
    /// the On... events to its grid.
    /// </summary>
    public class CoordinateDataGridVM : ObservableObject
    {
        private ObservableCollection<int> selectedRows = new();

        public CoordinateDataGridVM(IList<ColumnHeader> columns, IList<IList> rows, Func<ColumnHeader, int, (bool isValid, string errorMessage)>? cellValidator = null)
        {
            Columns = columns;
            CellValidator = cellValidator;
            foreach (var row in rows) GridData.Add(CreateRow(row));
        }

        public IList<ColumnHeader> Columns { get; }

        /// <summary>
        /// One row object for each row, its cells keyed by the column's Header.
        /// </summary>
        public ObservableCollection<object> GridData { get; } = new();

        /// <summary>
        /// Checks one cell (its column and row) after an edit; a false result rejects the edit
        /// with the message.
        /// </summary>
        public Func<ColumnHeader, int, (bool isValid, string errorMessage)>? CellValidator { get; set; }

        public ObservableCollection<int> SelectedRows
        {
            get => selectedRows;
            set => SetProperty(ref selectedRows, value);
        }

        public int RowCount => GridData.Count;

        public event Action? OnSelectAll;
        public event Action? OnCut;
        public event Action? OnCopy;
        public event Action? OnPaste;
        public event Action? OnBeginDataUpdate;
        public event Action? OnEndDataUpdate;

        public object? GetData(int row, int column) => GetData(row, Columns[column]);

        public object? GetData(int row, ColumnHeader column)
        {
            return Cells(row).TryGetValue(column.Header, out var value) ? value : null;
        }

        /// <summary>
        /// Appends a row holding each column's default value.
        /// </summary>
        public void AddRow()
        {
            GridData.Add(CreateRow(Columns.Select(c => c.DefaultValue).ToList()));
            OnPropertyChanged(nameof(RowCount));
        }

        /// <summary>
        /// Clears the cell under the column whose header reads so; an unknown header or row does
        /// nothing.
        /// </summary>
        public void ClearCellData(int row, string? header)
        {
            if (row < 0 || row >= GridData.Count || header == null) return;
            if (Columns.Any(c => c.Header == header)) Cells(row)[header] = null;
        }

        /// <summary>
        /// Tells the view that the rows have changed.
        /// </summary>
        public void UpdateGridData()
        {
            OnPropertyChanged(nameof(GridData));
            OnPropertyChanged(nameof(RowCount));
        }

        /// <summary>
        /// Replaces the rows with those of a CSV file picked by the user. A first line that does
        /// not read as data (a header line) is skipped; an empty cell reads as null.
        /// </summary>
        public void ImportCSV()
        {
            var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            if (launcher == null || !launcher.ShowOpenFileDialog(out var filenames, "CSV files (*.csv)|*.csv") || filenames.Count == 0) return;

            var rows = new List<IList>();
            foreach (var line in File.ReadLines(filenames[0]))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                var row = ParseRow(line.Split(','));
                if (row == null)
                {
                    if (rows.Count == 0) continue;
                    launcher.ShowErrorMessageBox("Import CSV", $"Cannot read the line \"{line}\".");
                    return;
                }
                rows.Add(row);
            }

            OnBeginDataUpdate?.Invoke();
            GridData.Clear();
            foreach (var row in rows) GridData.Add(CreateRow(row));
            OnEndDataUpdate?.Invoke();
            UpdateGridData();
        }

        /// <summary>
        /// Writes the headers and the rows to a CSV file picked by the user.
        /// </summary>
        public void ExportCSV()
        {
            var launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            if (launcher == null || !launcher.ShowSaveFileDialog("Coordinates.csv", "CSV files (*.csv)|*.csv", out var fileName)) return;

            var lines = new List<string> { string.Join(",", Columns.Select(c => c.Header)) };
            for (int r = 0; r < RowCount; r++)
            {
                lines.Add(string.Join(",", Columns.Select(c => Convert.ToString(GetData(r, c), CultureInfo.InvariantCulture))));
            }
            File.WriteAllLines(fileName, lines);
        }

        private IDictionary<string, object?> Cells(int row) => (IDictionary<string, object?>)GridData[row];

        private object CreateRow(IList values)
        {
            IDictionary<string, object?> row = new ExpandoObject();
            for (int i = 0; i < Columns.Count; i++)
            {
                row[Columns[i].Header] = i < values.Count ? values[i] : Columns[i].DefaultValue;
            }
            return row;
        }

        private IList? ParseRow(string[] texts)
        {
            var values = new object?[Columns.Count];
            for (int i = 0; i < Columns.Count; i++)
            {
                var text = i < texts.Length ? texts[i].Trim() : string.Empty;
                if (text.Length == 0) continue;
                try
                {
                    values[i] = Convert.ChangeType(text, Columns[i].DataType, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
                {
                    return null;
                }
            }
            return values;
        }
    }
}
