// Stands in for DevExpress.Xpf.Grid's GridControl and TreeListControl: each hosts a WPF DataGrid
// whose rows are RowData items and whose cells are made from the control's columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Whether columns are made for the item type's properties that no column shows yet.</summary>
    public enum AutoGenerateColumnsMode
    {
        /// <summary>
        /// DevExpress's AutoGenerateColumnsMode also has KeepOld and RemoveOld, which this stub
        /// lacks.
        /// </summary>
        None,
        AddNew
    }

    /// <summary>Whether single rows, several rows or cells can be selected.</summary>
    public enum MultiSelectMode
    {
        /// <summary>
        /// DevExpress's MultiSelectMode also has MultipleRow; this stub has only None, Row and
        /// Cell.
        /// </summary>
        None,
        Row,
        Cell
    }

    /// <summary>
    /// What a grid and a tree list share: the items, the columns (given, generated from
    /// ColumnsSource, or made for the items' properties), the view, selection and the deferral of
    /// updates while data changes.
    /// </summary>
    public abstract class DataControlBase : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.Register(nameof(ColumnsSource), typeof(IEnumerable), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnColumnsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

        public static readonly DependencyProperty ColumnGeneratorTemplateProperty =
            DependencyProperty.Register(nameof(ColumnGeneratorTemplate), typeof(DataTemplate), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).GenerateColumnsFromSource()));

        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register(nameof(ShowBorder), typeof(bool), typeof(DataControlBase), new PropertyMetadata(true, (d, e) => ((DataControlBase)d).Grid.BorderThickness = new Thickness((bool)e.NewValue ? 1 : 0)));

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnSelectedItemsChanged(e.OldValue as IList, e.NewValue as IList)));

        internal readonly InnerDataGrid Grid;
        private readonly List<ColumnBase> _generatedColumns = new List<ColumnBase>();
        private readonly List<ColumnBase> _autoColumns = new List<ColumnBase>();
        private DataViewBase? _view;
        private int _updateDepth;
        private bool _rebuildPending;
        private AutoGenerateColumnsMode _autoGenerateColumns;
        /// <summary>
        /// Row is the default here, so several rows can be selected from the start, while
        /// DevExpress's SelectionMode defaults to None.
        /// </summary>
        private MultiSelectMode _selectionMode = MultiSelectMode.Row;
        private bool _syncingSelection;

        protected DataControlBase()
        {
            Grid = new InnerDataGrid(this);
            Content = Grid;
            Columns.CollectionChanged += OnColumnsChanged;
            Grid.SelectedCellsChanged += (_, _) => SelectionChanged?.Invoke(this, new RoutedEventArgs());
            Grid.SelectedCellsChanged += (_, _) => WriteSelectedItems();
            ApplySelectionMode();
        }

        /// <summary>Raised when the selected cells or rows change.</summary>
        public event RoutedEventHandler? SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// The items of the selected rows: the rows the user selects are written to the list bound
        /// here, and the rows of the items its owner puts in it are shown selected.
        /// </summary>
        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public ColumnCollection Columns { get; } = new ColumnCollection();

        /// <summary>Items for each of which a column is made from ColumnGeneratorTemplate, with the item as its DataContext.</summary>
        public IEnumerable ColumnsSource
        {
            get => (IEnumerable)GetValue(ColumnsSourceProperty);
            set => SetValue(ColumnsSourceProperty, value);
        }

        /// <summary>A template whose content is the column to make for an item of ColumnsSource.</summary>
        public DataTemplate ColumnGeneratorTemplate
        {
            get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty);
            set => SetValue(ColumnGeneratorTemplateProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        /// <summary>AddNew makes a column for each simple-typed property of the items that no column shows.</summary>
        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get => _autoGenerateColumns;
            set
            {
                _autoGenerateColumns = value;
                Rebuild();
            }
        }

        /// <summary>Generated columns get readable headers: "CanBeDeleted" becomes "Can Be Deleted".</summary>
        public bool EnableSmartColumnsGeneration { get; set; }

        public MultiSelectMode SelectionMode
        {
            get => _selectionMode;
            set
            {
                _selectionMode = value;
                ApplySelectionMode();
            }
        }

        /// <summary>The view; GridControl and TreeListControl expose it as their View.</summary>
        internal DataViewBase? ViewCore
        {
            get => _view;
            set
            {
                if (_view != null)
                {
                    _view.DataControl = null;
                    RemoveLogicalChild(_view);
                }
                _view = value;
                if (_view != null)
                {
                    AddLogicalChild(_view);
                    _view.DataControl = this;
                }
                Rebuild();
            }
        }

        /// <summary>The number of rows shown.</summary>
        public virtual int VisibleRowCount => Rows.Count;

        internal IReadOnlyList<RowData> Rows { get; private set; } = Array.Empty<RowData>();

        internal IEnumerable<ColumnBase> AllColumns => Columns;

        protected override IEnumerator LogicalChildren =>
            new object[] { Grid }.Concat(AllColumns).Concat(_view == null ? Enumerable.Empty<object>() : new object[] { _view }).GetEnumerator();

        public void SelectAll() => Grid.SelectAllCells();

        public void UnselectAll() => Grid.UnselectAllCells();

        /// <summary>Holds back redrawing while the data changes; EndDataUpdate shows the data as it then is.</summary>
        public void BeginDataUpdate() => _updateDepth++;

        public void EndDataUpdate()
        {
            if (_updateDepth > 0)
                _updateDepth--;
            if (_updateDepth == 0)
                Rebuild();
        }

        /// <summary>The rows to show for the items, in order.</summary>
        internal abstract IEnumerable<RowData> BuildRows(IEnumerable? items);

        /// <summary>Reads the items again and remakes the rows, keeping the selected cells where they still exist.</summary>
        internal void Rebuild()
        {
            if (_updateDepth > 0)
            {
                _rebuildPending = true;
                return;
            }
            _rebuildPending = false;

            UpdateAutoColumns();

            var selected = Grid.SelectedCells.Select(c => ((c.Item as RowData)?.RowHandle ?? -1, c.Column)).ToList();
            // Rows follow the source order exactly and nothing is sorted, filtered or grouped, so
            // a column's SortMode and FilterMode have no effect in this stub, unlike in
            // DevExpress.
            var rows = BuildRows(ItemsSource).ToList();
            for (int i = 0; i < rows.Count; i++)
                rows[i].RowHandle = i;
            Rows = rows;
            // Remaking the rows is no selection of the user's: a bound SelectedItems keeps its items.
            _syncingSelection = true;
            try
            {
                Grid.ItemsSource = rows;

                foreach (var (handle, column) in selected)
                {
                    if (handle >= 0 && handle < rows.Count && column != null && Grid.Columns.Contains(column))
                        Grid.SelectedCells.Add(new DataGridCellInfo(rows[handle], column));
                }
            }
            finally
            {
                _syncingSelection = false;
            }
            ShowSelectedItems();
        }

        private void OnSelectedItemsChanged(IList? oldValue, IList? newValue)
        {
            Follow(oldValue, newValue, OnSelectedItemsListChanged);
            ShowSelectedItems();
        }

        /// <summary>Moves the handler from the changes of the collection given before to those of the one given now.</summary>
        private static void Follow(object? oldValue, object? newValue, EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            if (oldValue is INotifyCollectionChanged oldIncc)
                CollectionChangedEventManager.RemoveHandler(oldIncc, handler);
            if (newValue is INotifyCollectionChanged newIncc)
                CollectionChangedEventManager.AddHandler(newIncc, handler);
        }

        private void OnSelectedItemsListChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_syncingSelection)
                ShowSelectedItems();
        }

        /// <summary>Selects the rows of the items in SelectedItems, and only those.</summary>
        private void ShowSelectedItems()
        {
            if (SelectedItems is not IList items)
                return;
            _syncingSelection = true;
            try
            {
                Grid.UnselectAllCells();
                foreach (var row in Rows.Where(r => items.Contains(r.Row)))
                    foreach (var column in Grid.Columns)
                        Grid.SelectedCells.Add(new DataGridCellInfo(row, column));
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        /// <summary>Puts the items of the rows the user selected in SelectedItems.</summary>
        private void WriteSelectedItems()
        {
            if (_syncingSelection || SelectedItems is not IList items)
                return;
            _syncingSelection = true;
            try
            {
                items.Clear();
                foreach (object item in Grid.SelectedCells.Select(c => c.Item).OfType<RowData>().Select(r => r.Row).Distinct())
                    items.Add(item);
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        private void ApplySelectionMode()
        {
            switch (_selectionMode)
            {
                case MultiSelectMode.None:
                    Grid.SelectionMode = DataGridSelectionMode.Single;
                    Grid.SelectionUnit = DataGridSelectionUnit.FullRow;
                    break;
                case MultiSelectMode.Row:
                    Grid.SelectionMode = DataGridSelectionMode.Extended;
                    Grid.SelectionUnit = DataGridSelectionUnit.FullRow;
                    break;
                case MultiSelectMode.Cell:
                    Grid.SelectionMode = DataGridSelectionMode.Extended;
                    Grid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
                    break;
            }
        }

        private void OnItemsSourceChanged(IEnumerable? oldValue, IEnumerable? newValue)
        {
            Follow(oldValue, newValue, OnItemsChanged);
            Rebuild();
        }

        internal void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void OnColumnsSourceChanged(IEnumerable? oldValue, IEnumerable? newValue)
        {
            Follow(oldValue, newValue, OnColumnsSourceItemsChanged);
            GenerateColumnsFromSource();
        }

        private void OnColumnsSourceItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => GenerateColumnsFromSource();

        /// <summary>Remakes the generated columns; they stand in Columns after the columns given in XAML.</summary>
        private void GenerateColumnsFromSource()
        {
            foreach (var column in _generatedColumns)
                Columns.Remove(column);
            _generatedColumns.Clear();

            if (ColumnsSource != null && ColumnGeneratorTemplate != null)
            {
                foreach (object item in ColumnsSource)
                {
                    // The template's root is the column, or a ContentControl holding it.
                    object content = ColumnGeneratorTemplate.LoadContent();
                    if (content is ContentControl holder)
                    {
                        content = holder.Content;
                        holder.Content = null;
                    }
                    if (content is ColumnBase column)
                    {
                        column.DataContext = item;
                        _generatedColumns.Add(column);
                        Columns.Add(column);
                    }
                }
            }
        }

        private void UpdateAutoColumns()
        {
            var wanted = new List<string>();
            if (_autoGenerateColumns == AutoGenerateColumnsMode.AddNew)
            {
                object? first = BuildRows(ItemsSource).FirstOrDefault()?.Row;
                if (first != null && first is not IDictionary)
                {
                    foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(first))
                    {
                        Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        if ((t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime))
                            && p.IsBrowsable && !Columns.Except(_autoColumns).Any(c => c.FieldName == p.Name))
                            wanted.Add(p.Name);
                    }
                }
            }
            if (wanted.SequenceEqual(_autoColumns.Select(c => c.FieldName)))
                return;

            foreach (var column in _autoColumns)
                Columns.Remove(column);
            _autoColumns.Clear();
            foreach (string name in wanted)
            {
                var column = NewAutoColumn();
                column.FieldName = name;
                column.Header = EnableSmartColumnsGeneration ? Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ") : name;
                _autoColumns.Add(column);
                Columns.Add(column);
            }
        }

        internal abstract ColumnBase NewAutoColumn();

        private void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ColumnBase column in e.OldItems)
                    DetachColumn(column);
            if (e.NewItems != null)
                foreach (ColumnBase column in e.NewItems)
                    AttachColumn(column);
            SyncGridColumns();
        }

        private void AttachColumn(ColumnBase column)
        {
            AddLogicalChild(column);
            column.LayoutChanged += OnColumnLayoutChanged;
        }

        private void DetachColumn(ColumnBase column)
        {
            column.LayoutChanged -= OnColumnLayoutChanged;
            RemoveLogicalChild(column);
        }

        private void OnColumnLayoutChanged(object? sender, EventArgs e) => SyncGridColumns();

        /// <summary>Remakes the DataGrid's columns from the control's columns, in order.</summary>
        internal void SyncGridColumns()
        {
            Grid.Columns.Clear();
            bool first = true;
            foreach (var column in AllColumns)
            {
                Grid.Columns.Add(new CellColumn(this, column, first));
                first = false;
            }
        }

        internal CellColumn? AdapterOf(ColumnBase column) => Grid.Columns.OfType<CellColumn>().FirstOrDefault(c => c.Source == column);

        /// <summary>The content of a cell of the first column besides its value: in a tree list, the indent, expander and check box.</summary>
        internal virtual FrameworkElement DecorateFirstCell(RowData row, FrameworkElement content) => content;
    }

    /// <summary>The DataGrid inside a grid or tree list; its rows are RowControls.</summary>
    internal sealed class InnerDataGrid : DataGrid
    {
        internal InnerDataGrid(DataControlBase owner)
        {
            Owner = owner;
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            // Row handles are positions in the items, so the rows keep the items' order.
            CanUserSortColumns = false;
            // Columns can't be dragged to new places either, while DevExpress lets the user move
            // columns by default.
            CanUserReorderColumns = false;
            GridLinesVisibility = DataGridGridLinesVisibility.All;
        }

        internal DataControlBase Owner { get; }

        protected override DependencyObject GetContainerForItemOverride() => new RowControl();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RowControl;
    }

    /// <summary>The DataGrid column made for a grid or tree list column.</summary>
    internal sealed class CellColumn : DataGridColumn
    {
        private readonly DataControlBase _owner;
        private readonly bool _isFirst;

        internal CellColumn(DataControlBase owner, ColumnBase source, bool isFirst)
        {
            _owner = owner;
            _isFirst = isFirst;
            Source = source;
            Header = source.Header;
            // A column with a CellTemplateSelector is never editable in this stub, while
            // DevExpress still edits such cells through the template's editor unless ReadOnly is
            // set.
            IsReadOnly = source.ReadOnly || source.CellTemplateSelector != null;
            Width = source.Width.IsAuto && source.BestFitArea == BestFitArea.All ? DataGridLength.Auto : source.Width;
        }

        internal ColumnBase Source { get; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (dataItem is not RowData row)
                return new TextBlock();

            var data = new EditGridCellData(row, Source);
            var presenter = new CellContentPresenter { Content = data, DataContext = data };
            if (Source.CellTemplateSelector != null)
            {
                presenter.ContentTemplateSelector = Source.CellTemplateSelector;
            }
            else
            {
                string path = nameof(EditGridCellData.Value);
                if (Source.EditSettings is ComboBoxEditSettings combo && !string.IsNullOrEmpty(combo.DisplayMember))
                    path += "." + combo.DisplayMember;
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                text.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
                presenter.ContentTemplate = new DataTemplate { VisualTree = text };
            }
            return _isFirst ? _owner.DecorateFirstCell(row, presenter) : presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (dataItem is not RowData row)
                return new TextBlock();

            var data = new EditGridCellData(row, Source);
            FrameworkElement editor;
            if (Source.EditSettings is ComboBoxEditSettings combo)
            {
                // The chosen item itself becomes the cell value; DevExpress writes the item's
                // ValueMember value instead when ValueMember is set.
                editor = new ComboBox
                {
                    ItemsSource = combo.ItemsSource,
                    DisplayMemberPath = combo.DisplayMember,
                    SelectedItem = data.Value
                };
            }
            else
            {
                editor = new TextBox
                {
                    Text = Convert.ToString(data.Value, System.Globalization.CultureInfo.CurrentCulture),
                    BorderThickness = new Thickness(0),
                    Padding = new Thickness(0)
                };
            }
            editor.Tag = data;
            return _isFirst ? _owner.DecorateFirstCell(row, editor) : editor;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            FrameworkElement editor = FindEditor(editingElement);
            editor.Focus();
            if (editor is TextBox box)
                box.SelectAll();
            else if (editor is ComboBox combo)
                combo.IsDropDownOpen = true;
            return null!;
        }

        /// <summary>
        /// Hands the edited value to the view's ValidateCell; a value found invalid (or a
        /// validation that throws) keeps the cell in editing, marked with the error. A valid value
        /// is written to the row.
        /// </summary>
        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            FrameworkElement editor = FindEditor(editingElement);
            if (editor.Tag is not EditGridCellData data)
                return true;

            object? value = editor is ComboBox combo ? combo.SelectedItem : ((TextBox)editor).Text;
            var args = new GridCellValidationEventArgs(data.RowData.RowHandle, Source, value, data.Row);
            try
            {
                (_owner.ViewCore as TableView)?.RaiseValidateCell(args);
                if (args.IsValid)
                    data.Value = value;
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                args.IsValid = false;
                args.ErrorContent = ex.Message;
            }

            if (args.IsValid)
                return true;

            editor.ToolTip = args.ErrorContent;
            if (editor is Control control)
            {
                control.BorderThickness = new Thickness(1);
                control.BorderBrush = args.ErrorType switch
                {
                    XtraEditors.DXErrorProvider.ErrorType.Information => Brushes.SteelBlue,
                    XtraEditors.DXErrorProvider.ErrorType.Warning => Brushes.Orange,
                    _ => Brushes.Red
                };
            }
            return false;
        }

        private static FrameworkElement FindEditor(FrameworkElement element)
        {
            if (element.Tag is EditGridCellData)
                return element;
            if (element is Panel panel)
                return panel.Children.OfType<FrameworkElement>().LastOrDefault(c => c.Tag is EditGridCellData) ?? element;
            return element;
        }
    }

    /// <summary>A grid of the items of ItemsSource, one row each, shown and edited through a TableView.</summary>
    public class GridControl : DataControlBase
    {
        public GridControl()
        {
            Grid.HeadersVisibility = DataGridHeadersVisibility.All;
        }

        /// <summary>How the rows are shown.</summary>
        public TableView? View
        {
            get => ViewCore as TableView;
            set => ViewCore = value;
        }

        /// <summary>The number of items, read from the source each time so that an item just added counts at once.</summary>
        public override int VisibleRowCount => ItemsSource switch
        {
            null => 0,
            ICollection c => c.Count,
            IEnumerable e => e.Cast<object>().Count()
        };

        internal override IEnumerable<RowData> BuildRows(IEnumerable? items) =>
            items == null ? Enumerable.Empty<RowData>() : items.Cast<object>().Select(item => new RowData(item, 0));

        internal override ColumnBase NewAutoColumn() => new GridColumn();
    }

    /// <summary>
    /// A tree of the items of ItemsSource and their children (read from the TreeListView's
    /// ChildNodesPath), shown as indented rows that expand and collapse.
    /// </summary>
    public class TreeListControl : DataControlBase
    {
        private readonly Dictionary<object, bool> _expanded = new Dictionary<object, bool>();
        private readonly Dictionary<object, bool> _checked = new Dictionary<object, bool>();

        public TreeListControl()
        {
            Grid.HeadersVisibility = DataGridHeadersVisibility.Column;
        }

        /// <summary>How the rows are shown.</summary>
        public TreeListView? View
        {
            get => ViewCore as TreeListView;
            set => ViewCore = value;
        }

        private TreeListView? TreeView => View;

        internal override ColumnBase NewAutoColumn() => new TreeListColumn();

        internal override IEnumerable<RowData> BuildRows(IEnumerable? items)
        {
            var rows = new List<RowData>();
            if (items != null)
                AddRows(items, 0, rows);
            return rows;
        }

        private void AddRows(IEnumerable items, int level, List<RowData> rows)
        {
            foreach (object item in items)
            {
                IEnumerable? children = ChildrenOf(item);
                var row = new RowData(item, level)
                {
                    HasChildren = children != null && children.Cast<object>().Any()
                };
                object key = KeyOf(item);
                row.IsExpanded = _expanded.TryGetValue(key, out bool expanded) && expanded;
                row.IsChecked = _checked.TryGetValue(key, out bool isChecked) && isChecked;
                row.ExpandedChanged += (_, _) =>
                {
                    _expanded[key] = row.IsExpanded;
                    Dispatcher.BeginInvoke(new Action(Rebuild));
                };
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(RowData.IsChecked))
                        _checked[key] = row.IsChecked;
                };
                rows.Add(row);

                if (children is INotifyCollectionChanged incc)
                {
                    CollectionChangedEventManager.RemoveHandler(incc, OnItemsChanged);
                    CollectionChangedEventManager.AddHandler(incc, OnItemsChanged);
                }
                if (row.IsExpanded && children != null)
                    AddRows(children, level + 1, rows);
            }
        }

        private IEnumerable? ChildrenOf(object item)
        {
            string? path = TreeView?.ChildNodesPath;
            if (string.IsNullOrEmpty(path))
                return null;
            return TypeDescriptor.GetProperties(item)[path]?.GetValue(item) as IEnumerable;
        }

        /// <summary>Nodes are told apart by the KeyFieldName value when set, so expansion survives items being remade.</summary>
        private object KeyOf(object item)
        {
            // KeyFieldName only tells nodes apart here; DevExpress uses it with ParentFieldName to
            // build the tree from a flat list, which this stub never does.
            string? keyField = TreeView?.KeyFieldName;
            if (!string.IsNullOrEmpty(keyField) && TypeDescriptor.GetProperties(item)[keyField]?.GetValue(item) is object key)
                return key;
            return item;
        }

        internal void SetAllExpanded(bool expanded)
        {
            void Walk(IEnumerable? items)
            {
                if (items == null)
                    return;
                foreach (object item in items)
                {
                    IEnumerable? children = ChildrenOf(item);
                    if (children != null && children.Cast<object>().Any())
                    {
                        _expanded[KeyOf(item)] = expanded;
                        Walk(children);
                    }
                }
            }
            Walk(ItemsSource);
            Rebuild();
        }

        internal override FrameworkElement DecorateFirstCell(RowData row, FrameworkElement content)
        {
            var panel = new DockPanel { Margin = new Thickness(row.Level * 16, 0, 0, 0) };

            var expander = new ToggleButton
            {
                Width = 16,
                Height = 16,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Focusable = false,
                Visibility = row.HasChildren ? Visibility.Visible : Visibility.Hidden
            };
            expander.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RowData.IsExpanded)) { Source = row, Mode = BindingMode.TwoWay });
            expander.SetBinding(ContentControl.ContentProperty, new Binding(nameof(RowData.IsExpanded)) { Source = row, Converter = new ExpanderGlyphConverter() });
            DockPanel.SetDock(expander, Dock.Left);
            panel.Children.Add(expander);

            if (TreeView?.ShowCheckboxes == true)
            {
                var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) };
                check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RowData.IsChecked)) { Source = row, Mode = BindingMode.TwoWay });
                DockPanel.SetDock(check, Dock.Left);
                panel.Children.Add(check);
            }

            panel.Children.Add(content);
            return panel;
        }

        private sealed class ExpanderGlyphConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is true ? "\u25BE" : "\u25B8";

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }
}
