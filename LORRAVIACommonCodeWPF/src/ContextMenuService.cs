/*
 * Shows a DevExpress popup menu at the mouse pointer, either for a list of menu models or for a
 * provider that supplies them; ShowContextMenuFor only fetches the items and delegates. Items are
 * converted one by one. An optional Escape key hook is installed through delegates the caller
 * supplies, and both the caller's callback and the hook's removal are tied to the menu's Closed
 * event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using System.Linq;
using System.Windows.Controls.Primitives;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode_WPF
{
    public class ContextMenuService
    {
        public static void ShowContextMenu(System.Collections.Generic.IEnumerable<ContextMenuItemModel> menuItems, UIElement owner, Action? onClosed = null, Action<EventHandler<KeyEventArgs>>? subscribeToKeyboard = null, Action<EventHandler<KeyEventArgs>>? unsubscribeFromKeyboard = null)
        {
            // Null or empty input shows nothing, and onClosed is not called.
            if (menuItems == null || !menuItems.Any())
                return;

            var popupMenu = new PopupMenu();

            foreach (var menuItem in menuItems)
            {
                if (!menuItem.IsVisible)
                    continue;

                if (menuItem.IsSeparator)
                {
                    popupMenu.Items.Add(new BarItemSeparator());
                }
                else
                {
                    var barItem = ContextMenuItemConverter.ConvertToBarItem(menuItem);
                    if (barItem != null)
                    {
                        popupMenu.Items.Add(barItem);
                    }
                }
            }

            // If every item was hidden or failed to convert, nothing opens and onClosed never
            // fires; a list made only of separators still opens.
            if (popupMenu.Items.Count > 0)
            {
                popupMenu.PlacementTarget = owner;
                popupMenu.Placement = PlacementMode.Mouse;
                // With StaysOpen false, a click outside the menu closes it.
                popupMenu.StaysOpen = false;

                EventHandler<KeyEventArgs>? keyHandler = null;
                // The hook is installed only when both delegates are given, so it can be removed
                // again when the menu closes.
                if (subscribeToKeyboard != null && unsubscribeFromKeyboard != null)
                {
                    keyHandler = (s, e) =>
                    {
                        if (e.Key == Key.Escape && popupMenu.IsOpen)
                        {
                            popupMenu.IsOpen = false;
                            // Setting Handled tells the caller's event source that the menu
                            // consumed this Escape.
                            e.Handled = true;
                        }
                    };
                    subscribeToKeyboard(keyHandler);
                }

                if (onClosed != null)
                {
                    popupMenu.Closed += (s, e) => onClosed();
                }

                popupMenu.Closed += (s, e) =>
                {
                    if (keyHandler != null && unsubscribeFromKeyboard != null)
                    {
                        unsubscribeFromKeyboard(keyHandler);
                    }
                };

                popupMenu.IsOpen = true;
            }
        }

        public static void ShowContextMenuFor(IContextMenuProvider provider, UIElement owner, Action? onClosed = null, Action<EventHandler<KeyEventArgs>>? subscribeToKeyboard = null, Action<EventHandler<KeyEventArgs>>? unsubscribeFromKeyboard = null)
        {
            if (provider == null)
                return;

            var menuItems = provider.GetContextMenuItems();
            ShowContextMenu(menuItems, owner, onClosed, subscribeToKeyboard, unsubscribeFromKeyboard);
        }
    }
}
