using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORRAVIA.CommonCode.Ribbons;

namespace DipsApp;

/// <summary>
/// Draws the workspace's ribbon model in plain WPF: the application menu (MenuItems) as a File
/// menu, then one tab per ribbon tab of every category, each holding its groups and their
/// commands. A contextual tab shows only while its IsVisible is set; an item with sub-items is a
/// menu (a drop-down with a button always, its list following the item's, as the undo and redo
/// histories change), a check item a toggle button; every item runs itself as the command, and is
/// enabled only while the item says it is (its command can run), asked again whenever that
/// command's can-run state changes. An item that stands for a control of the program's own (a
/// selector shown in the ribbon) is drawn by the given factory.
/// </summary>
public static class RibbonView
{
   public static FrameworkElement Create(RibbonViewModel ribbon, Func<RibbonItemModel, FrameworkElement?>? controls = null)
   {
      var panel = new DockPanel();

      var menu = new Menu();
      var file = new MenuItem { Header = "_File" };
      foreach (var item in ribbon.MenuItems)
         file.Items.Add(CreateMenuItem(item));
      menu.Items.Add(file);
      DockPanel.SetDock(menu, Dock.Top);
      panel.Children.Add(menu);

      var tabs = new TabControl();
      foreach (var tab in ribbon.Categories.SelectMany(c => c.Tabs))
      {
         var groups = new WrapPanel();
         foreach (var group in tab.Groups)
         {
            var items = new WrapPanel();
            foreach (var item in group.Commands)
               items.Children.Add(controls?.Invoke(item) ?? CreateItem(item));
            groups.Children.Add(new GroupBox { Header = group.Name, Content = items, Margin = new Thickness(2) });
         }
         var tabItem = new TabItem { Header = tab.Name, Content = groups, DataContext = tab };
         if (tab is RibbonContextualTabModel)
            tabItem.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(RibbonContextualTabModel.IsVisible)) { Converter = new BooleanToVisibilityConverter() });
         tabs.Items.Add(tabItem);
      }
      panel.Children.Add(tabs);
      return panel;
   }

   private static FrameworkElement CreateItem(RibbonItemModel item)
   {
      FrameworkElement element;
      if (item is RibbonSeparatorItemModel)
         return new Separator();
      if (Children(item).Count > 0 || item is RibbonDropdownWithButtonItemModel)
      {
         var menu = new Menu();
         menu.Items.Add(CreateMenuItem(item));
         element = menu;
      }
      else if (item is RibbonCheckItemModel)
      {
         var toggle = Runs(new System.Windows.Controls.Primitives.ToggleButton { Command = item, Margin = new Thickness(2) }, item);
         toggle.SetBinding(ContentControl.ContentProperty, new Binding(nameof(RibbonItemModel.Caption)));
         toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(RibbonCheckItemModel.IsChecked)) { Mode = BindingMode.OneWay });
         element = toggle;
      }
      else
      {
         var button = Runs(new Button { Command = item, Margin = new Thickness(2), Padding = new Thickness(4, 2, 4, 2) }, item);
         button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(RibbonItemModel.Caption)));
         element = button;
      }
      element.DataContext = item;
      element.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(RibbonItemModel.IsCommandVisible)) { Converter = new BooleanToVisibilityConverter() });
      return element;
   }

   /// <summary>The sub-items of a drop-down or popup item.</summary>
   private static IList<RibbonItemModel> Children(RibbonItemModel item) => item switch
   {
      RibbonDropdownItemModel dropdown => dropdown.Commands,
      RibbonPopupFileItemModel popup => popup.Commands,
      _ => item.searchableChildren?.OfType<RibbonItemModel>().ToList() ?? new List<RibbonItemModel>(),
   };

   private static MenuItem CreateMenuItem(RibbonItemModel item)
   {
      var menuItem = new MenuItem { DataContext = item };
      menuItem.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding(nameof(RibbonItemModel.Caption)));
      if (Children(item).Count > 0 || item is RibbonDropdownWithButtonItemModel)
      {
         // A drop-down with a button keeps its own action: a header with sub-items only opens them,
         // so the item's own command comes first among them.
         if (item is RibbonDropdownWithButtonItemModel or RibbonDropdownWithButtonCheckItemModel)
         {
            var own = Runs(new MenuItem { Command = item }, item);
            own.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding(nameof(RibbonItemModel.Caption)));
            menuItem.Items.Add(own);
         }
         int first = menuItem.Items.Count;
         void Fill()
         {
            while (menuItem.Items.Count > first)
               menuItem.Items.RemoveAt(first);
            foreach (var child in Children(item))
               menuItem.Items.Add(CreateMenuItem(child));
         }
         Fill();
         // The undo and redo items rebuild their lists as actions are taken: the menu follows them.
         if (item is RibbonDropdownItemModel dropdown)
            dropdown.Commands.CollectionChanged += (_, _) => Fill();
      }
      else
      {
         Runs(menuItem, item).Command = item;
      }
      return menuItem;
   }

   /// <summary>
   /// The item's CanExecute always answers true; whether its command can run is its IsEnabled,
   /// which changes as the command's CanExecuteChanged tells.
   /// </summary>
   private static T Runs<T>(T element, RibbonItemModel item) where T : FrameworkElement
   {
      element.IsEnabled = item.IsEnabled;
      if (item.uiCommand?.relayCommand is { } command)
         command.CanExecuteChanged += (_, _) => element.IsEnabled = item.IsEnabled;
      return element;
   }
}
