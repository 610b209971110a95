/*
 * Turns a tree of context menu models into DevExpress bar items. Models with sub-items become
 * submenus built by recursion, and the rest become buttons bound to the model's command. Icons are
 * resolved by name through VectorIcoImageConverter at a size of 24. Only children are checked for
 * visibility here, so filtering hidden top-level items is left to the caller.
 */
using System;
using System.Linq;
using System.Text;
using DevExpress.Xpf.Bars;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode_WPF
{
    public static class ContextMenuItemConverter
    {
        public static BarItem? ConvertToBarItem(ContextMenuItemModel? model)
        {
            // Separators and null both yield null, so callers that want separators add them
            // themselves.
            if (model == null || model.IsSeparator)
                return null;

            // An empty sub-item list counts as a leaf, so the model becomes a button.
            if (model.SubItems != null && model.SubItems.Any())
            {
                var barSubItem = new BarSubItem
                {
                    Content = model.Text,
                    IsEnabled = model.IsEnabled
                };

                SetIcon(barSubItem, model.IconName);

                foreach (var subModel in model.SubItems)
                {
                    // A hidden child is dropped together with its whole subtree.
                    if (!subModel.IsVisible)
                        continue;

                    if (subModel.IsSeparator)
                    {
                        barSubItem.Items.Add(new BarItemSeparator());
                    }
                    else
                    {
                        var subBarItem = ConvertToBarItem(subModel);
                        if (subBarItem != null)
                        {
                            barSubItem.Items.Add(subBarItem);
                        }
                    }
                }

                return barSubItem;
            }
            else
            {
                var barButtonItem = new BarButtonItem
                {
                    Content = model.Text
                };

                if (model.Command != null)
                {
                    barButtonItem.Command = model.Command;
                    // The button is enabled only when the command can execute with a null
                    // parameter and the model flag is set. The handler re-evaluates both
                    // conditions whenever the command raises CanExecuteChanged, reading IsEnabled
                    // afresh each time.
                    barButtonItem.IsEnabled = model.Command.CanExecute(null) && model.IsEnabled;

                    model.Command.CanExecuteChanged += (sender, args) =>
                    {
                        barButtonItem.IsEnabled = model.Command.CanExecute(null) && model.IsEnabled;
                    };
                }
                else
                {
                    barButtonItem.IsEnabled = model.IsEnabled;
                }

                SetIcon(barButtonItem, model.IconName);

                return barButtonItem;
            }
        }

        /// <summary>
        /// If the icon cannot be resolved, whether by an exception or a non-image result, the item
        /// is left without a glyph.
        /// </summary>
        private static void SetIcon(BarItem barItem, string? iconName)
        {
            if (!string.IsNullOrEmpty(iconName))
            {
                try
                {
                    var converter = new VectorIcoImageConverter();
                    var imageSource = converter.Convert(iconName, typeof(System.Windows.Media.ImageSource), "24", System.Globalization.CultureInfo.CurrentCulture) as System.Windows.Media.ImageSource;
                    if (imageSource != null)
                    {
                        barItem.Glyph = imageSource;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
