/*
 * Builds the data for context menu entries. ContextMenuItemModel holds the text, command, icon
 * name, enablement, visibility and optional child items of one entry, and ContextMenuBuilder's
 * factory methods produce the common Edit, Delete, Copy, Cancel, Done and sub-menu entries with
 * standard labels. A separator is an item with empty text flagged IsSeparator.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA.CommonCode
{
    public static class ContextMenuBuilder
    {
        /// <summary>
        /// With a null or empty entityTypeName the label is just "Edit"; with "Point" it becomes
        /// "Edit Point". Delete and Copy follow the same rule.
        /// </summary>
        public static ContextMenuItemModel CreateEditItem(ICommand command, string? entityTypeName = null, string? iconName = null)
            => new ContextMenuItemModel(string.IsNullOrEmpty(entityTypeName) ? "Edit" : $"Edit {entityTypeName}", command, iconName);

        public static ContextMenuItemModel CreateDeleteItem(ICommand command, string? entityTypeName = null, string? iconName = null)
            => new ContextMenuItemModel(string.IsNullOrEmpty(entityTypeName) ? "Delete" : $"Delete {entityTypeName}", command, iconName);

        public static ContextMenuItemModel CreateCopyItem(ICommand command, string? entityTypeName = null, string? iconName = null)
            => new ContextMenuItemModel(string.IsNullOrEmpty(entityTypeName) ? "Copy" : $"Copy {entityTypeName}", command, iconName);

        public static ContextMenuItemModel CreateCancelItem(ICommand command, string? iconName = null)
            => new ContextMenuItemModel("Cancel", command, iconName);

        public static ContextMenuItemModel CreateDoneItem(ICommand command, string? iconName = null)
            => new ContextMenuItemModel("Done", command, iconName);

        /// <summary>
        /// The resulting item has no Command; its actions come from the child items.
        /// </summary>
        public static ContextMenuItemModel CreateSubMenuItem(string text, IEnumerable<ContextMenuItemModel> subItems, string? iconName = null)
            => new ContextMenuItemModel(text, subItems, iconName);
    }

    /// <summary>
    /// A model for a context menu item, which can be either a command or a separator.
    /// </summary>
    public class ContextMenuItemModel
    {

        public string Text { get; set; }
        public ICommand? Command { get; set; }
        public string? IconName { get; set; }
        public bool IsSeparator { get; set; }
        public IEnumerable<ContextMenuItemModel>? SubItems { get; set; }

        /// <summary>
        /// Both flags default to true, so an item is shown and enabled unless a caller clears them.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        public ContextMenuItemModel(string text, ICommand? command = null, string? iconName = null)
        {
            Text = text;
            Command = command;
            IconName = iconName;
        }

        public ContextMenuItemModel(string text, IEnumerable<ContextMenuItemModel> subItems, string? iconName = null)
        {
            Text = text;
            SubItems = subItems;
            IconName = iconName;
        }

        /// <summary>
        /// A separator has no command and empty text, and SubItems stays null.
        /// </summary>
        public static ContextMenuItemModel CreateSeparator() =>
            new ContextMenuItemModel(string.Empty) { IsSeparator = true };

    }
}
