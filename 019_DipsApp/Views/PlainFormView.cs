using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DipsApp.Views;

/// <summary>
/// The plain view of a view model that has no view of its own: a form over its public properties
/// and commands, built from its type when the data context is set. A command is a button, a flag
/// a check box, an enum a drop-down of its values, a text or number an edit box (read-only when
/// the property has no public setter), a list a list box of its items, and any other object an
/// expander that shows the same form for it when opened.
/// </summary>
public class PlainFormView : UserControl
{
   public PlainFormView()
   {
      DataContextChanged += (_, _) => Content = Build(DataContext);
   }

   private static FrameworkElement? Build(object? vm)
   {
      if (vm is null)
         return null;

      var form = new Grid { Margin = new Thickness(4) };
      form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      form.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      var buttons = new WrapPanel();

      foreach (var property in vm.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                  .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null))
      {
         if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
         {
            var button = new Button { Content = Label(property.Name), Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            button.SetBinding(Button.CommandProperty, new Binding(property.Name));
            buttons.Children.Add(button);
            continue;
         }

         FrameworkElement? editor = Editor(property);
         if (editor is null)
            continue;
         int row = form.RowDefinitions.Count;
         form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
         var label = new TextBlock { Text = Label(property.Name), Margin = new Thickness(2, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
         Grid.SetRow(label, row);
         Grid.SetRow(editor, row);
         Grid.SetColumn(editor, 1);
         editor.Margin = new Thickness(2);
         form.Children.Add(label);
         form.Children.Add(editor);
      }

      var panel = new DockPanel();
      DockPanel.SetDock(buttons, Dock.Bottom);
      panel.Children.Add(buttons);
      panel.Children.Add(form);
      return panel;
   }

   private static FrameworkElement? Editor(PropertyInfo property)
   {
      Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
      bool writable = property.CanWrite && property.GetSetMethod() != null;
      var mode = writable ? BindingMode.TwoWay : BindingMode.OneWay;

      if (type == typeof(bool))
      {
         var check = new CheckBox { IsEnabled = writable, VerticalAlignment = VerticalAlignment.Center };
         check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(property.Name) { Mode = mode });
         return check;
      }
      if (type.IsEnum)
      {
         var combo = new ComboBox { ItemsSource = Enum.GetValues(type), IsEnabled = writable };
         combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(property.Name) { Mode = mode });
         return combo;
      }
      if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
      {
         var text = new TextBox { IsReadOnly = !writable };
         text.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
         return text;
      }
      if (typeof(IEnumerable).IsAssignableFrom(type))
      {
         var list = new ListBox { MaxHeight = 160 };
         list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
         return list;
      }
      if (type.IsClass || type.IsInterface)
      {
         // The nested form is built only when opened, so a view model that refers back to its
         // owner does not build forms without end.
         var expander = new Expander { Header = type.Name };
         expander.SetBinding(FrameworkElement.DataContextProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
         expander.Expanded += (_, _) => expander.Content ??= new PlainFormView { DataContext = expander.DataContext };
         return expander;
      }
      return null;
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
