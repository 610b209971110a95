// Stands in for DevExpress.Xpf.Grid's columns and cell data: a column names the field it shows
// (a property of the row, or a key when the row is a string-keyed dictionary), and each cell is
// shown by a CellContentPresenter holding an EditGridCellData for its row and column.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>How a column is sized when its Width is left unset.</summary>
    public enum BestFitArea
    {
        None,
        /// <summary>To fit both the header and the cells.</summary>
        All
    }

    /// <summary>What a column's values are compared by when the rows are ordered by it.</summary>
    public enum ColumnSortMode
    {
        Value,
        DisplayText
    }

    /// <summary>What a column's values are matched by when the rows are filtered by it.</summary>
    public enum ColumnFilterMode
    {
        Value,
        DisplayText
    }

    /// <summary>
    /// One column of a grid or tree list. It is a logical child of its control, so it sees the
    /// control's DataContext unless it was generated for an item of ColumnsSource (then that item
    /// is its DataContext).
    /// </summary>
    public class ColumnBase : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(ColumnBase), new PropertyMetadata(null, OnLayoutChanged));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ColumnBase), new PropertyMetadata(null, OnLayoutChanged));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register(nameof(Width), typeof(DataGridLength), typeof(ColumnBase), new PropertyMetadata(DataGridLength.Auto, OnLayoutChanged));

        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(ColumnBase), new PropertyMetadata(false, OnLayoutChanged));

        public static readonly DependencyProperty CellTemplateSelectorProperty =
            DependencyProperty.Register(nameof(CellTemplateSelector), typeof(DataTemplateSelector), typeof(ColumnBase), new PropertyMetadata(null, OnLayoutChanged));

        private BaseEditSettings? _editSettings;

        internal event EventHandler? LayoutChanged;

        public string FieldName
        {
            get => (string)GetValue(FieldNameProperty);
            set => SetValue(FieldNameProperty, value);
        }

        /// <summary>The header text; the FieldName when not set.</summary>
        public object Header
        {
            get => GetValue(HeaderProperty) ?? FieldName;
            set => SetValue(HeaderProperty, value);
        }

        public DataGridLength Width
        {
            get => (DataGridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        /// <summary>Picks the template of each cell; it is handed the cell's EditGridCellData.</summary>
        public DataTemplateSelector CellTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(CellTemplateSelectorProperty);
            set => SetValue(CellTemplateSelectorProperty, value);
        }

        /// <summary>The editor the cells are edited with; a text box when not set.</summary>
        public BaseEditSettings? EditSettings
        {
            get => _editSettings;
            set
            {
                if (_editSettings != null)
                    RemoveLogicalChild(_editSettings);
                _editSettings = value;
                if (value != null)
                    AddLogicalChild(value);
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>With an unset Width, All sizes the column to its header and cells.</summary>
        public BestFitArea BestFitArea { get; set; }

        /// <summary>Ordering by the column compares its displayed text (DisplayText) or its values.</summary>
        public ColumnSortMode SortMode { get; set; }

        /// <summary>Filtering by the column matches its displayed text (DisplayText) or its values.</summary>
        public ColumnFilterMode FilterMode { get; set; }

        protected override System.Collections.IEnumerator LogicalChildren =>
            _editSettings == null ? base.LogicalChildren : new object[] { _editSettings }.GetEnumerator();

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((ColumnBase)d).LayoutChanged?.Invoke(d, EventArgs.Empty);

        /// <summary>The cell's value: the row's property of that name, or its entry under that key.</summary>
        internal object? GetValue(object? row)
        {
            if (row == null || string.IsNullOrEmpty(FieldName))
                return null;
            if (row is IDictionary<string, object> dict)
                return dict.TryGetValue(FieldName, out object? v) ? v : null;
            return TypeDescriptor.GetProperties(row)[FieldName]?.GetValue(row);
        }

        /// <summary>
        /// Writes the cell's value, converted to the type of the property or of the value already
        /// held (so "1.5" typed into a cell of doubles is stored as 1.5).
        /// </summary>
        internal void SetValue(object? row, object? value)
        {
            if (row == null || string.IsNullOrEmpty(FieldName))
                return;
            if (row is IDictionary<string, object> dict)
            {
                dict.TryGetValue(FieldName, out object? old);
                dict[FieldName] = ConvertTo(value, old?.GetType());
                return;
            }
            PropertyDescriptor? property = TypeDescriptor.GetProperties(row)[FieldName];
            if (property != null && !property.IsReadOnly)
                property.SetValue(row, ConvertTo(value, property.PropertyType));
        }

        private static object? ConvertTo(object? value, Type? type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s && s.Length == 0 && (Nullable.GetUnderlyingType(type) != null || !target.IsValueType))
                return null;
            if (target.IsEnum)
                return value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value);
            return value is IConvertible ? Convert.ChangeType(value, target, CultureInfo.CurrentCulture) : value;
        }
    }

    /// <summary>A column of a GridControl.</summary>
    public class GridColumn : ColumnBase
    {
    }

    /// <summary>A column of a TreeListControl.</summary>
    public class TreeListColumn : ColumnBase
    {
    }

    public class ColumnCollection : ObservableCollection<ColumnBase>
    {
    }

    /// <summary>
    /// One row of a grid or tree list: the data item (Row), its row handle (its index in the
    /// grid's items; for a tree list, in the list of shown nodes) and, for a tree list, its level
    /// and whether its children are shown.
    /// </summary>
    public class RowData : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isChecked;

        internal RowData(object row, int level)
        {
            Row = row;
            Level = level;
        }

        public object Row { get; }

        public int RowHandle { get; internal set; }

        public int Level { get; }

        public bool HasChildren { get; internal set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
                ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The check box state shown when the tree list view shows check boxes.</summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        internal event EventHandler? ExpandedChanged;

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// What a cell shows: its row, column and value. Value follows the row's property changes
    /// and writes back to the row.
    /// </summary>
    public class EditGridCellData : INotifyPropertyChanged
    {
        internal EditGridCellData(RowData rowData, ColumnBase column)
        {
            RowData = rowData;
            Column = column;
            if (rowData.Row is INotifyPropertyChanged inpc)
                PropertyChangedEventManager.AddHandler(inpc, OnRowPropertyChanged, string.Empty);
        }

        public RowData RowData { get; }

        public object Row => RowData.Row;

        public ColumnBase Column { get; }

        public object? Value
        {
            get => Column.GetValue(Row);
            set
            {
                Column.SetValue(Row, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == Column.FieldName)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>A selected cell: its row handle and column.</summary>
    public class GridCell
    {
        public GridCell(int rowHandle, ColumnBase column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }

        public ColumnBase Column { get; }
    }

    /// <summary>The row of a grid or tree list; RowStyle styles it.</summary>
    public class RowControl : DataGridRow
    {
    }

    /// <summary>The presenter of one cell's content; its Content and DataContext are the cell's EditGridCellData.</summary>
    public class CellContentPresenter : ContentPresenter
    {
    }
}
