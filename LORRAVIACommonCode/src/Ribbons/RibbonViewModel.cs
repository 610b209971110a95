/*
 * Holds the ribbon's categories, menu items, quick access items and page header items as
 * observable collections, and walks the category, tab, group and command tree built from them. Two
 * collectors flatten that tree into lists of searchable commands, each descending by a different
 * route, and a name lookup searches such a list depth first. UpdateContextual refreshes tab and
 * group visibility for a given object and then selects the first tab. UpdateIcons re-adds every
 * group's commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonViewModel : ObservableObject
    {
        public virtual ObservableCollection<CategoryModel> Categories { get; } = new ObservableCollection<CategoryModel>();
        public virtual ObservableCollection<RibbonItemModel> MenuItems { get; } = new ObservableCollection<RibbonItemModel>();
        public virtual ObservableCollection<QuickAccessItemModel> QuickAccessItems { get; } = new ObservableCollection<QuickAccessItemModel>();
        public virtual ObservableCollection<RibbonItemModel> PageHeaderItems { get; } = new ObservableCollection<RibbonItemModel>();

        public RibbonViewModel()
        {
        }

        /// <summary>
        /// A whole level is appended before any child is visited, so for items [A, B] where A has
        /// children [A1] the list ends as A, B, A1; deeper levels follow the same rule. Null or
        /// empty input adds nothing.
        /// </summary>
        public static void recursivelyGetSearchableItems(List<ISearchableUICommand> listToReturn, IList<ISearchableUICommand> items)
        {
            if (listToReturn is null || items is null || items.Count == 0)
            {
                return;
            }

            listToReturn.AddRange(items);

            foreach (ISearchableUICommand item in items)
            {
                if (item.searchableChildren?.Count > 0)
                {
                    recursivelyGetSearchableItems(listToReturn, item.searchableChildren);
                }
            }
        }

        /// <summary>
        /// Unlike GetSearchableUICommands, this starts with MenuItems and follows
        /// searchableChildren of every group command rather than only popup dropdowns.
        /// </summary>
        public IList<ISearchableUICommand> GetAllItems()
        {
            List<ISearchableUICommand> returnList = new List<ISearchableUICommand>();

            returnList.AddRange(MenuItems);

            foreach (CategoryModel category in Categories)
            {
                foreach (RibbonTabModel tab in category.Tabs)
                {
                    foreach (RibbonTabGroupModel group in tab.Groups)
                    {
                        returnList.AddRange(group.Commands);
                        foreach (RibbonItemModel command in group.Commands)
                        {
                            recursivelyGetSearchableItems(returnList, command.searchableChildren);
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Pokes the control to update its Icon from the delegates. n.b uses laziness so need to destroy the cache of all Controls
        /// </summary>
        public void UpdateIcons()
        {
            foreach (CategoryModel category in Categories)
            {
                foreach (RibbonTabModel tab in category.Tabs)
                {
                    foreach (RibbonTabGroupModel group in tab.Groups)
                    {
                        // The snapshot is taken before group.Clear() so the same commands are
                        // still at hand to be added back in their original order.
                        List<RibbonItemModel> temp = group.Commands.ToList();
                        group.Clear();
                        group.AddRange(temp);
                    }
                }
            }
        }

        public void UpdateContextual(object dvm)
        {
            foreach (CategoryModel category in Categories)
            {
                foreach (RibbonTabModel tab in category.Tabs)
                {
                    if (tab is IContextuallyVisible contextuallyVisibleTab)
                    {
                        contextuallyVisibleTab.UpdateVisibility(dvm);
                    }
                    foreach(RibbonTabGroupModel group in tab.Groups)
                    {
                        if (group is IContextuallyVisible contextuallyVisibleGroup)
                        {
                            contextuallyVisibleGroup.UpdateVisibility(dvm);
                        }
                    }
                }
            }
            // This runs after all visibility updates; when there are no categories or the first
            // category has no tabs, nothing is selected.
            RibbonTabModel selectableTab = Categories?.FirstOrDefault()?.Tabs?.FirstOrDefault() ?? null;

            if (selectableTab is not null)
            {
                selectableTab.IsTabSelected = true;
            }
        }

        /// <summary>
        /// Only popup items that are RibbonDropdownItemModel instances are expanded; their commands
        /// are added and then searched again, so a dropdown inside a dropdown contributes its
        /// commands too.
        /// </summary>
        private void recursiveAddPopupItems(List<ISearchableUICommand> returnList, IList<RibbonItemModel> commands)
        {
            foreach (RibbonItemModel item in commands)
            {
                if (item.isPopup)
                {
                    if (item is RibbonDropdownItemModel dropdown)
                    {
                        returnList.AddRange(dropdown.Commands);
                        recursiveAddPopupItems(returnList, dropdown.Commands);
                    }
                }
            }
        }

        /// <summary>
        /// Get back a list of the searchable UICommands that we expose
        /// </summary>
        public IList<ISearchableUICommand> GetSearchableUICommands()
        {
            // Menu items, quick access items and page header items are left out; only group
            // commands and the contents of their popup dropdowns are collected.
            List<ISearchableUICommand> returnList = new List<ISearchableUICommand>();

            foreach (CategoryModel category in Categories)
            {
                foreach (RibbonTabModel tab in category.Tabs)
                {
                    foreach (RibbonTabGroupModel group in tab.Groups)
                    {
                        returnList.AddRange(group.Commands);

                        recursiveAddPopupItems(returnList, group.Commands);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Depth first: each command is tested before its children, and the first whose uiCommand
        /// name equals the string exactly (ordinal, case-sensitive) is returned; a command with a
        /// null uiCommand never matches.
        /// </summary>
        private ISearchableUICommand? recursiveSearchRibbon(string uiCommandString, IList<ISearchableUICommand> commands)
        {
            foreach (ISearchableUICommand icommand in commands)
            {
                if (icommand.uiCommand?.Name == uiCommandString)
                {
                    return icommand;
                }

                if (icommand.searchableChildren?.Count > 0)
                {
                    ISearchableUICommand? returnhit = recursiveSearchRibbon(uiCommandString, icommand.searchableChildren);
                    if (returnhit is not null)
                    {
                        return returnhit;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Because the search stops at the first name match, null comes back when that match is not
        /// a RibbonItemModel, even if a later command of that type has the same name.
        /// </summary>
        public RibbonItemModel? GetRibbonItemModel(string uicommandID, IList<ISearchableUICommand> commands)
        {
            if (recursiveSearchRibbon(uicommandID, commands) is RibbonItemModel found)
            {
                return found;
            }

            return null;
        }

    }
}
