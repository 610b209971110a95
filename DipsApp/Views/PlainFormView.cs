using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using DevExpress.Xpf.Editors;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp.Views;

/// <summary>
/// The plain view of a view model that has no view of its own: a form over its public properties
/// and commands, built from its type when the data context is set. A command is a button, a flag
/// a check box, an enum a drop-down of its values, a text or number an edit box (read-only when
/// the property has no public setter; a spin editor held within the view model's rules when it
/// hands them out through IGetRulesForMember, as RangeFindingSpinEdit reads them), a colour an
/// edit box of its name or #RRGGBB with a swatch. A property that can be set to the items of a
/// list beside it, or to the values its type offers of itself (EnumViewModel's AllOptions), is a
/// drop-down of them (shown by their captions), followed by the chosen item's own form when it has
/// one (or holds a view model that has one). A list of items that carry their own tick is a column
/// of check boxes; a collection of items with editable properties is a grid whose cells are those
/// editors (or whose columns a list beside it describes), with buttons that add and delete rows
/// where the collection can grow, and whose rows show while their IsVisible holds; a list of rows
/// of values to read, or of dictionaries, a grid of those values; any other list a list box of its
/// items. Any other object is an expander, headed by its caption, that shows its view when opened
/// (its registered view, else this form).
/// A value that an editor refuses, or that the view model reports as an error, is marked on its
/// editor, and the dialog's window is told: BaseWindow hands that to the dialog view model's
/// HasViewValidationErrors, which keeps OK from closing until the value is mended.
/// </summary>
public class PlainFormView : UserControl
{
   /// <summary>Whether the form was built as a page of another dialog (see InPage).</summary>
   private bool page;

   public PlainFormView()
   {
      DataContextChanged += (_, _) => Show();
      // Once in its window's tree, the form knows whether it is a page of another dialog.
      Loaded += (_, _) =>
      {
         if (InPage() != page)
            Show();
      };
      AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>((_, _) => ReportErrors()));
   }

   private void Show()
   {
      page = InPage();
      Content = Build(DataContext, page);
      ReportErrors();
   }

   /// <summary>
   /// Whether the form shows a dialog as a page of another dialog's view (Display Options' Entity
   /// Colours in GroupedPropertyWindow), whose window shows the OK and Cancel that act.
   /// </summary>
   private bool InPage()
   {
      if (DataContext is not DialogViewModelBase)
         return false;
      for (var parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
      {
         if (parent is FrameworkElement { DataContext: DialogViewModelBase outer } && outer != DataContext)
            return true;
      }
      return false;
   }

   /// <summary>
   /// Tells the dialog's window whether an editor in it holds a refused value, counted afresh each
   /// time, so editors that a rebuilt form dropped count no more.
   /// </summary>
   private void ReportErrors()
   {
      if (Window.GetWindow(this) is BaseWindow window)
         window.HasValidationError = HasError(window);
   }

   private static bool HasError(DependencyObject element) =>
      Validation.GetHasError(element)
      || Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(element)).Any(i => HasError(VisualTreeHelper.GetChild(element, i)));

   private static FrameworkElement? Build(object? vm, bool page)
   {
      if (vm is null)
         return null;

      var form = new Grid { Margin = new Thickness(4) };
      form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      form.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      var buttons = new WrapPanel();

      void AddRow(string label, FrameworkElement editor)
      {
         int row = form.RowDefinitions.Count;
         form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
         var text = new TextBlock { Text = label, Margin = new Thickness(2, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
         Grid.SetRow(text, row);
         Grid.SetRow(editor, row);
         Grid.SetColumn(editor, 1);
         editor.Margin = new Thickness(2);
         form.Children.Add(text);
         form.Children.Add(editor);
      }

      var properties = Properties(vm.GetType());
      foreach (var property in properties)
      {
         // A page's OK and Cancel are left to the window of the dialog it is a page of.
         if (page && property.GetGetMethod()!.GetBaseDefinition().DeclaringType == typeof(DialogViewModelBase))
            continue;
         if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
         {
            buttons.Children.Add(CommandButton(property));
            continue;
         }
         // A list whose items another property chooses, or that describes another list's columns, is shown through that property or list.
         if (properties.Any(p => ChoiceSource(p, properties) == property || ColumnsOf(p, properties) == property))
            continue;

         // A value that may be any object is no text: unless a list beside it offers its choices, it is shown as the object it holds.
         FrameworkElement? editor = property.PropertyType == typeof(object) && ChoiceSource(property, properties) is null
            ? Editor(property, vm, properties)
            : ValueEditor(property, vm.GetType(), properties) ?? Editor(property, vm, properties);
         if (editor is null)
            continue;
         AddRow(Label(property.Name), editor);
         if (ChoiceSource(property, properties) != null && HasForm(property.PropertyType))
            AddRow(string.Empty, Nested(property));
      }

      var panel = new DockPanel();
      DockPanel.SetDock(buttons, Dock.Bottom);
      panel.Children.Add(buttons);
      // A long form scrolls, its commands staying in view.
      panel.Children.Add(new ScrollViewer { Content = form, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
      return panel;
   }

   /// <summary>
   /// The properties a form shows. Those of a dialog's frame (its title, icon, header items, result
   /// and validation state, which the window shows or keeps) are left out; its OK and Cancel stay,
   /// unless it is an OK/Cancel dialog, whose window shows them below the form. Those of a wizard
   /// page's frame (its header, description, buttons and the page it goes to, which the wizard
   /// shows or follows) are left out too, and so is a command that needs its parameter (one that a
   /// column header's menu hands the column), since a button would send it nothing.
   /// </summary>
   private static IReadOnlyList<PropertyInfo> Properties(Type type) =>
      type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
          .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
          .Where(p => p.GetGetMethod()!.GetBaseDefinition().DeclaringType != typeof(DialogViewModelBase)
                      || (typeof(ICommand).IsAssignableFrom(p.PropertyType) && !typeof(IOkCancelDialogViewModel).IsAssignableFrom(type)))
          .Where(p => !(typeof(IWizardPageBase).IsAssignableFrom(type) && typeof(IWizardPageBase).GetProperty(p.Name) != null))
          .Where(p => !p.PropertyType.GetInterfaces().Append(p.PropertyType).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRelayCommand<>)))
          .ToList();

   private static bool IsWritable(PropertyInfo property) => property.CanWrite && property.GetSetMethod() != null;

   /// <summary>A flag, an enum, a text, a number or a colour (or one that may be missing).</summary>
   private static bool IsValue(Type type)
   {
      type = Nullable.GetUnderlyingType(type) ?? type;
      return type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || type.IsEnum || type == typeof(System.Drawing.Color);
   }

   /// <summary>The type of a list's items (object when the list does not say); null for a text or anything that is no list.</summary>
   private static Type? ItemType(Type type)
   {
      if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type))
         return null;
      var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
         ? type
         : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
      return enumerable?.GetGenericArguments()[0] ?? typeof(object);
   }

   /// <summary>
   /// The list beside a property whose items it takes: a property that can be set to the items
   /// of a list of the same view model chooses among them (Columns and SelectedColumnX); one that
   /// may hold any object, among the items of a list of any objects (PreviewResultsSetComboItems).
   /// Of several such lists, the one named after the property (orientationConventions) is taken.
   /// </summary>
   private static PropertyInfo? ChoiceSource(PropertyInfo property, IReadOnlyList<PropertyInfo> siblings)
   {
      if (!IsWritable(property) || IsValue(property.PropertyType) || ItemType(property.PropertyType) != null)
         return null;
      bool any = property.PropertyType == typeof(object);
      var lists = siblings.Where(list => ItemType(list.PropertyType) is { } item && !IsValue(item)
                                         && (any ? item == typeof(object) && typeof(IEnumerable<object>).IsAssignableFrom(list.PropertyType)
                                                 : item != typeof(object) && property.PropertyType.IsAssignableFrom(item))).ToList();
      return lists.FirstOrDefault(list => string.Equals(list.Name, property.Name + "s", StringComparison.OrdinalIgnoreCase)) ?? lists.FirstOrDefault();
   }

   /// <summary>The values a type offers of itself, as EnumViewModel's AllOptions.</summary>
   private static PropertyInfo? OwnOptions(Type type) =>
      type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
          .FirstOrDefault(p => p.GetIndexParameters().Length == 0 && typeof(IEnumerable<>).MakeGenericType(type).IsAssignableFrom(p.PropertyType));

   /// <summary>
   /// The list that describes the columns of a list of rows named ...Data or ...Datas: the one
   /// beside it named like it with Columns ("SurveyDatas", "SurveyColumns"), else one named
   /// Columns, whose items name each cell by FieldName or Header.
   /// </summary>
   private static PropertyInfo? ColumnsOf(PropertyInfo rows, IReadOnlyList<PropertyInfo> siblings)
   {
      string name = rows.Name;
      string stem = name.EndsWith("Datas") ? name[..^5] : name.EndsWith("Data") ? name[..^4] : string.Empty;
      if (stem.Length == 0)
         return null;
      return new[] { stem + "Columns", "Columns" }
         .Select(n => siblings.FirstOrDefault(p => p.Name == n))
         .FirstOrDefault(p => p != null && ItemType(p.PropertyType) is { } item && (Key(item) != null) && !siblings.Any(s => ChoiceSource(s, siblings) == p));
   }

   private static PropertyInfo? Key(Type column) =>
      column.GetProperties().FirstOrDefault(p => p.Name == "FieldName" && p.PropertyType == typeof(string))
      ?? column.GetProperties().FirstOrDefault(p => p.Name == "Header" && p.PropertyType == typeof(string));

   /// <summary>
   /// An object has a form of its own when it holds something to edit or a command, itself or in a
   /// view model that it holds (PredefinedSymbolVM's symbolDisplaySetting).
   /// </summary>
   private static bool HasForm(Type type, bool nested = true) =>
      Properties(type).Any(p => IsWritable(p) || typeof(ICommand).IsAssignableFrom(p.PropertyType)
                                || (nested && ItemType(p.PropertyType) is null && typeof(INotifyPropertyChanged).IsAssignableFrom(p.PropertyType) && HasForm(p.PropertyType, false)));

   /// <summary>
   /// The property path shown for an item in a list or drop-down: its text caption, else that of the
   /// value it stands for, one of those the value's type offers of itself (DistributionFilterChecklistItemVM's
   /// Distribution.DisplayName).
   /// </summary>
   private static string? Caption(Type type) =>
      TextCaption(type)
      ?? (type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .FirstOrDefault(p => !IsWritable(p) && p.PropertyType.IsClass && p.PropertyType != typeof(string) && OwnOptions(p.PropertyType) != null) is { } value
          && TextCaption(value.PropertyType) is { } caption ? $"{value.Name}.{caption}" : null);

   /// <summary>
   /// A text named DisplayName, Name, DisplayText, HeaderWithUnit or Header, else one named as a name
   /// or title (DFNSetVm's NameUndoRedo, SymbolItemVM's ItemName, CSVColumnSetupVM's parameterName,
   /// MajorPlanesSectionVM's SectionTitle), but not a field's key (FieldName).
   /// </summary>
   private static string? TextCaption(Type type)
   {
      var texts = type.GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();
      return new[] { "DisplayName", "Name", "DisplayText", "HeaderWithUnit", "Header" }.FirstOrDefault(texts.Contains)
         ?? texts.FirstOrDefault(n => n.StartsWith("Name") || (n.EndsWith("Name") && n != "FieldName") || n.EndsWith("Title"));
   }

   /// <summary>
   /// Shows the items of a list or drop-down by their caption: the item type's, or for a list of any
   /// objects (the DFN wizard's sets and its Whole DFN entry) each item's own, else its text.
   /// </summary>
   private static void ShowCaptions(ItemsControl list, Type itemType)
   {
      if (itemType != typeof(object))
      {
         list.DisplayMemberPath = Caption(itemType) ?? string.Empty;
         return;
      }
      var text = new FrameworkElementFactory(typeof(TextBlock));
      text.SetBinding(TextBlock.TextProperty, new Binding { Mode = BindingMode.OneWay, Converter = new ItemCaption() });
      list.ItemTemplate = new DataTemplate { VisualTree = text };
   }

   /// <summary>An item's caption, or its text when it has none.</summary>
   private sealed class ItemCaption : IValueConverter
   {
      public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
         value is null ? null
         : Caption(value.GetType()) is { } path ? path.Split('.').Aggregate((object?)value, (item, name) => item?.GetType().GetProperties().First(p => p.Name == name).GetValue(item))
         : value.ToString();

      public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
   }

   /// <summary>
   /// An item that is a row of values to read (ImportSummaryItem's ItemType and Count, the Edit
   /// Filters dialog's fields by Caption and FieldName): neither a caption nor a text of its own
   /// names it, and it holds values.
   /// </summary>
   private static bool IsRecord(Type type) =>
      !IsValue(type) && Caption(type) is null && type.GetMethod(nameof(ToString), Type.EmptyTypes)?.DeclaringType == typeof(object)
      && Properties(type).Any(p => IsValue(p.PropertyType));

   /// <summary>The tick of an item that carries one: its only editable property besides its caption is a flag.</summary>
   private static PropertyInfo? Tick(Type type)
   {
      var editable = Properties(type).Where(p => IsWritable(p) && p.Name != Caption(type)).ToList();
      return editable.Count == 1 && editable[0].PropertyType == typeof(bool) ? editable[0] : null;
   }

   private static Binding Bind(string path, BindingMode mode) =>
      new(path) { Mode = mode, ValidatesOnExceptions = true, NotifyOnValidationError = true };

   private static Button CommandButton(PropertyInfo property)
   {
      var button = new Button { Content = Label(property.Name), Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
      button.SetBinding(Button.CommandProperty, new Binding(property.Name));
      return button;
   }

   /// <summary>
   /// The editor of one value of an object of the owner type, in a form or in a grid's cell: a
   /// command, a choice among the items of a list beside it, a flag, an enum, a text or a number;
   /// null for anything else.
   /// </summary>
   private static FrameworkElement? ValueEditor(PropertyInfo property, Type ownerType, IReadOnlyList<PropertyInfo> siblings)
   {
      Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
      bool writable = IsWritable(property);
      var mode = writable ? BindingMode.TwoWay : BindingMode.OneWay;

      if (typeof(ICommand).IsAssignableFrom(type))
         return CommandButton(property);
      if (ChoiceSource(property, siblings) is { } source)
      {
         var choice = new ComboBox();
         ShowCaptions(choice, ItemType(source.PropertyType)!);
         choice.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(source.Name) { Mode = BindingMode.OneWay });
         choice.SetBinding(Selector.SelectedItemProperty, Bind(property.Name, mode));
         return choice;
      }
      if (type == typeof(bool))
      {
         var check = new CheckBox { IsEnabled = writable, VerticalAlignment = VerticalAlignment.Center };
         check.SetBinding(ToggleButton.IsCheckedProperty, Bind(property.Name, mode));
         return check;
      }
      if (writable && type.IsClass && type != typeof(string) && OwnOptions(type) is { } options)
      {
         var choice = new ComboBox { ItemsSource = (IEnumerable?)options.GetValue(null), DisplayMemberPath = Caption(type) ?? string.Empty };
         choice.SetBinding(Selector.SelectedItemProperty, Bind(property.Name, mode));
         return choice;
      }
      if (type == typeof(System.Drawing.Color))
         return ColourEditor(property.Name, mode, writable);
      if (type.IsEnum)
      {
         var combo = new ComboBox { ItemsSource = Enum.GetValues(type), IsEnabled = writable };
         combo.SetBinding(Selector.SelectedItemProperty, Bind(property.Name, mode));
         return combo;
      }
      if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || (type == typeof(object) && writable))
      {
         if (writable && type.IsValueType && typeof(IGetRulesForMember).IsAssignableFrom(ownerType))
         {
            // RangeFindingSpinEdit takes its limits from the rules of the property it is bound to,
            // and refuses a number beyond them.
            var spin = new RangeFindingSpinEdit { AllowNullInput = property.PropertyType != type };
            spin.SetBinding(SpinEdit.EditValueProperty, Bind(property.Name, mode));
            return spin;
         }
         var text = new TextBox { IsReadOnly = !writable };
         text.SetBinding(TextBox.TextProperty, Bind(property.Name, mode));
         return text;
      }
      return null;
   }

   /// <summary>The editor of a list or of an object held by the view model.</summary>
   private static FrameworkElement? Editor(PropertyInfo property, object vm, IReadOnlyList<PropertyInfo> siblings)
   {
      Type type = property.PropertyType;
      if (ItemType(type) is { } itemType)
      {
         if (ColumnsOf(property, siblings) is null && Tick(itemType) is { } tick)
         {
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ToggleButton.IsCheckedProperty, Bind(tick.Name, BindingMode.TwoWay));
            check.SetBinding(ContentControl.ContentProperty, new Binding(Caption(itemType) ?? "."));
            check.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            var ticks = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = check } };
            ticks.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
            return new ScrollViewer { Content = ticks, MaxHeight = 160, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
         }
         // A list that says nothing of its items (Edit Filters' FilterSource) may hold dictionaries too.
         if (ColumnsOf(property, siblings) is null && (typeof(IDictionary<string, object>).IsAssignableFrom(itemType)
                                                       || (itemType == typeof(object) && property.GetValue(vm) is IEnumerable rows && rows.Cast<object>().FirstOrDefault() is IDictionary<string, object>)))
            return KeyedRows(property);
         bool collection = typeof(ICollection).IsAssignableFrom(type) || type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
         if ((collection && (ColumnsOf(property, siblings) != null || HasForm(itemType))) || IsRecord(itemType))
            return Rows(property, itemType, vm, siblings);
         var list = new ListBox { MaxHeight = 160 };
         ShowCaptions(list, itemType);
         list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
         return list;
      }
      if ((type.IsClass || type.IsInterface) && !typeof(Delegate).IsAssignableFrom(type))
         return Nested(property);
      return null;
   }

   /// <summary>
   /// An object's view in an expander headed by its caption (else its row's label). It is built only
   /// when opened, so a view model that refers back to its owner does not build forms without end; it
   /// follows the object the property holds.
   /// </summary>
   private static FrameworkElement Nested(PropertyInfo property)
   {
      var expander = new Expander { Header = Label(property.Name) };
      expander.SetBinding(FrameworkElement.DataContextProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
      if (Caption(property.PropertyType) is { } caption)
         expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(caption) { Mode = BindingMode.OneWay });
      expander.Expanded += (_, _) =>
      {
         if (expander.Content != null)
            return;
         var view = new ContentControl { ContentTemplateSelector = ViewTemplateSelector.Instance };
         view.SetBinding(ContentControl.ContentProperty, new Binding());
         expander.Content = view;
      };
      return expander;
   }

   /// <summary>
   /// A list of rows as a grid whose cells are live editors: the editors of the rows' values (and
   /// the values of a model a row holds, to read), or one text cell for each column that the list of
   /// column descriptions beside it names. A row shows while its IsVisible holds (a legend's
   /// PropertyItemVM), unless that is the tick of a visibility object (an entity shown or hidden in
   /// its view), which stays a cell. Rows are added where the list can grow and its owner or row type
   /// makes a row, and deleted there too.
   /// </summary>
   private static FrameworkElement Rows(PropertyInfo property, Type itemType, object vm, IReadOnlyList<PropertyInfo> siblings)
   {
      var grid = new DataGrid
      {
         AutoGenerateColumns = false, IsReadOnly = true, CanUserSortColumns = false, MaxHeight = 260,
         HeadersVisibility = DataGridHeadersVisibility.Column,
      };
      grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
      // Focus in a cell's editor selects its row, so that Delete Row knows the row meant.
      grid.GotKeyboardFocus += (_, e) =>
      {
         if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(grid, source) is DataGridRow row)
            grid.SelectedItem = row.Item;
      };

      var rowProperties = Properties(itemType);
      var shown = typeof(IVisibilityObject).IsAssignableFrom(itemType) ? null : rowProperties.FirstOrDefault(p => p.Name == "IsVisible" && p.PropertyType == typeof(bool));
      if (shown != null)
         grid.RowStyle = new Style(typeof(DataGridRow)) { Setters = { new Setter(UIElement.VisibilityProperty, new Binding(shown.Name) { Converter = new BooleanToVisibilityConverter() }) } };

      if (ColumnsOf(property, siblings) is { } columnsProperty && columnsProperty.GetValue(vm) is IEnumerable columns)
         DescribedColumns(grid, columns);
      else
      {
         foreach (var cell in rowProperties.Where(p => p != shown))
         {
            if (IsValue(cell.PropertyType) || (cell.PropertyType == typeof(object) && IsWritable(cell))
                || typeof(ICommand).IsAssignableFrom(cell.PropertyType) || ChoiceSource(cell, rowProperties) != null)
               grid.Columns.Add(new CellColumn(_ => ValueEditor(cell, itemType, rowProperties)) { Header = Label(cell.Name) });
            else
            {
               foreach (var field in ModelValues(cell.PropertyType))
                  grid.Columns.Add(new CellColumn(_ => ModelValue(cell, field)) { Header = Label(field.Name) });
            }
         }
      }

      var make = RowMaker(vm, itemType);
      if (make is null || property.GetValue(vm) is not IList { IsReadOnly: false, IsFixedSize: false })
         return grid;

      void Changed(IList list, object? item)
      {
         if (list is not INotifyCollectionChanged)
            grid.Items.Refresh();
         grid.SelectedItem = item;
         if (item != null)
            grid.ScrollIntoView(item);
      }
      var add = new Button { Content = "Add Row", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
      add.Click += (_, _) =>
      {
         if (property.GetValue(vm) is not IList list)
            return;
         var row = make();
         if (row != null)
            list.Add(row);
         Changed(list, row);
      };
      var delete = new Button { Content = "Delete Row", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
      delete.Click += (_, _) =>
      {
         if (property.GetValue(vm) is not IList list)
            return;
         foreach (var row in grid.SelectedItems.Cast<object>().ToList())
            list.Remove(row);
         Changed(list, null);
      };
      var panel = new DockPanel();
      var rowButtons = new StackPanel { Orientation = Orientation.Horizontal };
      rowButtons.Children.Add(add);
      rowButtons.Children.Add(delete);
      DockPanel.SetDock(rowButtons, Dock.Bottom);
      panel.Children.Add(rowButtons);
      panel.Children.Add(grid);
      return panel;
   }

   /// <summary>
   /// A list of rows that are dictionaries (the CSV wizard's preview of a file and of its mapped
   /// values, the example layouts) as a grid to read, with a column for each key of its rows that
   /// holds values (or nothing), not objects (the PoleDataVM that Edit Filters' rows keep for the
   /// filter); the columns follow the list as it is replaced.
   /// </summary>
   private static FrameworkElement KeyedRows(PropertyInfo property)
   {
      var grid = new DataGrid
      {
         AutoGenerateColumns = false, IsReadOnly = true, CanUserSortColumns = false, MaxHeight = 260,
         HeadersVisibility = DataGridHeadersVisibility.Column,
      };
      grid.TargetUpdated += (_, _) =>
      {
         grid.Columns.Clear();
         foreach (var key in (grid.ItemsSource?.OfType<IDictionary<string, object>>() ?? [])
                     .SelectMany(row => row.Where(entry => entry.Value is null || IsValue(entry.Value.GetType())).Select(entry => entry.Key)).Distinct().ToList())
            grid.Columns.Add(new DataGridTextColumn { Header = key, Binding = new Binding { Path = new PropertyPath("(0)", new EntryDescriptor(key)), Mode = BindingMode.OneWay } });
      };
      grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay, NotifyOnTargetUpdated = true });
      return grid;
   }

   /// <summary>
   /// The values that a model without properties holds in its public fields (SymbolLegendItemVM's
   /// SymbolInfo, a SymbolDisplaySetting), which no binding's path reaches.
   /// </summary>
   private static IEnumerable<FieldInfo> ModelValues(Type type) =>
      type.IsClass && type != typeof(string) && type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Length == 0
         ? type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => IsValue(f.FieldType))
         : [];

   /// <summary>A value that a row's model holds in a field, to read: a colour as its name with a swatch, else its text.</summary>
   private static FrameworkElement ModelValue(PropertyInfo model, FieldInfo field)
   {
      FrameworkElement cell;
      if ((Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType) == typeof(System.Drawing.Color))
         cell = ColourEditor(".", BindingMode.OneWay, writable: false);
      else
      {
         var text = new TextBox { IsReadOnly = true };
         text.SetBinding(TextBox.TextProperty, new Binding { Mode = BindingMode.OneWay });
         cell = text;
      }
      cell.SetBinding(FrameworkElement.DataContextProperty, new Binding(model.Name) { Mode = BindingMode.OneWay, Converter = new FieldValue(field) });
      return cell;
   }

   /// <summary>The value of one field of a model.</summary>
   private sealed class FieldValue(FieldInfo field) : IValueConverter
   {
      public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is null ? null : field.GetValue(value);

      public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
   }

   /// <summary>
   /// A colour as a text box (its name, or #RRGGBB) with a swatch of it beside; a text that names
   /// no colour is refused.
   /// </summary>
   private static FrameworkElement ColourEditor(string path, BindingMode mode, bool writable)
   {
      var swatch = new Border { Width = 16, Margin = new Thickness(0, 0, 4, 0), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray };
      swatch.SetBinding(Border.BackgroundProperty, new Binding(path) { Mode = BindingMode.OneWay, Converter = new ColourText(swatch: true) });
      var binding = Bind(path, mode);
      binding.Converter = new ColourText(swatch: false);
      var text = new TextBox { IsReadOnly = !writable };
      text.SetBinding(TextBox.TextProperty, binding);
      var panel = new DockPanel();
      panel.Children.Add(swatch);
      panel.Children.Add(text);
      return panel;
   }

   /// <summary>
   /// A System.Drawing colour as text (its name, else #RRGGBB, or #AARRGGBB when not opaque) and
   /// back, or as the brush of its swatch.
   /// </summary>
   private sealed class ColourText(bool swatch) : IValueConverter
   {
      public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
      {
         if (value is not System.Drawing.Color colour)
            return swatch ? null : string.Empty;
         if (swatch)
            return new SolidColorBrush(colour.ToMediaColor());
         return colour.IsNamedColor ? colour.Name
            : colour.A == 255 ? $"#{colour.R:X2}{colour.G:X2}{colour.B:X2}"
            : $"#{colour.A:X2}{colour.R:X2}{colour.G:X2}{colour.B:X2}";
      }

      /// <summary>Empty text clears a colour that may be missing; a text that names no colour throws, which the binding shows as a refused value.</summary>
      public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
      {
         string text = ((string?)value ?? string.Empty).Trim();
         if (text.Length == 0 && Nullable.GetUnderlyingType(targetType) != null)
            return null;
         if (text.StartsWith('#') && text.Length is 7 or 9)
         {
            uint argb = System.Convert.ToUInt32(text[1..], 16);
            return System.Drawing.Color.FromArgb(unchecked((int)(text.Length == 7 ? argb | 0xFF000000 : argb)));
         }
         var named = System.Drawing.Color.FromName(text);
         return named.IsKnownColor ? named : throw new FormatException($"'{text}' is no colour: give a name or #RRGGBB.");
      }
   }

   /// <summary>
   /// How a list's owner makes a new row: a public method without parameters named Build... or
   /// Create... that returns one, one named AddRow that appends it itself (the row then is null),
   /// else the row type's public constructor without parameters.
   /// </summary>
   private static Func<object?>? RowMaker(object owner, Type itemType)
   {
      var methods = owner.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.GetParameters().Length == 0).ToList();
      if (itemType != typeof(object) && methods.FirstOrDefault(m => (m.Name.StartsWith("Build") || m.Name.StartsWith("Create")) && itemType.IsAssignableFrom(m.ReturnType)) is { } build)
         return () => build.Invoke(owner, null);
      if (methods.FirstOrDefault(m => m.Name == "AddRow" && m.ReturnType == typeof(void)) is { } addRow)
         return () => { addRow.Invoke(owner, null); return null; };
      if (!itemType.IsAbstract && !itemType.IsInterface && itemType != typeof(object) && itemType.GetConstructor(Type.EmptyTypes) is { IsPublic: true })
         return () => Activator.CreateInstance(itemType);
      return null;
   }

   /// <summary>
   /// One text cell for each column description, bound to the row's member (or, for a row that is
   /// a dictionary, its entry) that the description names; its header shows the description's
   /// header and offers the description's commands, and it is shown while the description's
   /// IsVisible holds. The columns follow the descriptions as they are added, removed or renamed.
   /// </summary>
   private static void DescribedColumns(DataGrid grid, IEnumerable descriptions)
   {
      void Rebuild()
      {
         grid.Columns.Clear();
         foreach (var description in descriptions.Cast<object>())
         {
            var type = description.GetType();
            var key = Key(type)!;
            if (description is INotifyPropertyChanged notifying)
            {
               notifying.PropertyChanged -= Renamed;
               notifying.PropertyChanged += Renamed;
            }
            var header = new TextBlock();
            string headerPath = new[] { "HeaderWithUnit", "Header" }.FirstOrDefault(n => type.GetProperty(n)?.PropertyType == typeof(string)) ?? key.Name;
            header.SetBinding(TextBlock.TextProperty, new Binding(headerPath) { Source = description });
            var commands = Properties(type).Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && p.GetValue(description) != null).ToList();
            if (commands.Count > 0)
            {
               header.ContextMenu = new ContextMenu();
               foreach (var command in commands)
                  header.ContextMenu.Items.Add(new MenuItem { Header = Label(command.Name), Command = (ICommand)command.GetValue(description)!, CommandParameter = description });
            }
            string name = (string?)key.GetValue(description) ?? string.Empty;
            var column = new CellColumn(row =>
            {
               var text = new TextBox();
               var path = row is IDictionary<string, object> ? new PropertyPath("(0)", new EntryDescriptor(name)) : new PropertyPath(name);
               text.SetBinding(TextBox.TextProperty, new Binding { Path = path, Mode = BindingMode.TwoWay, ValidatesOnExceptions = true, NotifyOnValidationError = true });
               return text;
            }) { Header = header };
            if (type.GetProperty("IsVisible")?.PropertyType == typeof(bool))
               BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, new Binding("IsVisible") { Source = description, Converter = new BooleanToVisibilityConverter() });
            grid.Columns.Add(column);
         }
      }
      void Renamed(object? sender, PropertyChangedEventArgs e)
      {
         if (sender != null && e.PropertyName == Key(sender.GetType())?.Name)
            Rebuild();
      }
      if (descriptions is INotifyCollectionChanged changing)
         changing.CollectionChanged += (_, _) => Rebuild();
      Rebuild();
   }

   /// <summary>A grid column whose cells are made from their rows; the cells are live editors, so the grid never enters its own edit mode.</summary>
   private sealed class CellColumn(Func<object, FrameworkElement?> make) : DataGridColumn
   {
      protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => make(dataItem) ?? new TextBlock();

      protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);
   }

   /// <summary>
   /// One entry of a row that is a dictionary (a CoordinateDataGridVM row), as a binding's
   /// property: text typed there is taken in the type of the value it replaces.
   /// </summary>
   private sealed class EntryDescriptor(string key) : PropertyDescriptor(key, null)
   {
      public override Type ComponentType => typeof(IDictionary<string, object>);
      public override Type PropertyType => typeof(object);
      public override bool IsReadOnly => false;
      public override bool CanResetValue(object component) => false;
      public override void ResetValue(object component) { }
      public override bool ShouldSerializeValue(object component) => false;

      public override object? GetValue(object? component) =>
         component is IDictionary<string, object> row && row.TryGetValue(Name, out var value) ? value : null;

      public override void SetValue(object? component, object? value)
      {
         if (component is not IDictionary<string, object> row)
            return;
         row.TryGetValue(Name, out var old);
         // Empty text clears the cell; a text that does not read as the old value's type throws,
         // which the binding shows as a refused value.
         row[Name] = value is not string text ? value!
            : text.Length == 0 ? null!
            : old is null or string ? text : Convert.ChangeType(text, old.GetType(), CultureInfo.CurrentCulture);
      }
   }

   /// <summary>"ShowLegendCommand" reads "Show Legend", "isWeighted" reads "Is Weighted".</summary>
   private static string Label(string name)
   {
      if (name.EndsWith("Command") && name.Length > "Command".Length)
         name = name[..^"Command".Length];
      var text = new System.Text.StringBuilder();
      for (int i = 0; i < name.Length; i++)
      {
         char c = name[i];
         if (i == 0)
            c = char.ToUpperInvariant(c);
         else if (char.IsUpper(c) && !char.IsUpper(name[i - 1]))
            text.Append(' ');
         text.Append(c == '_' ? ' ' : c);
      }
      return text.ToString();
   }
}
