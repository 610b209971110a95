using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode.SearchBar
{
    /// <summary>
    /// Finds ribbon commands by the words typed in the search bar. Every typed word must begin a
    /// word of the item's caption, alternate caption or tags (case ignored), in any order. An item
    /// without a caption is never found, and a command reached from several places is listed
    /// once. The help command stays offered beside the results.
    /// </summary>
    public partial class SearchBarViewModel : ObservableObject
    {
        private static readonly char[] WordSeparators = { ' ', '\t', '-', '/', '(', ')', ',', '.', '&' };

        private IList<ISearchableUICommand> allItems;

        public SearchBarViewModel(IList<ISearchableUICommand> allItems, IUICommandModel helpCommand)
        {
            this.allItems = allItems ?? new List<ISearchableUICommand>();
            HelpCommand = helpCommand;
        }

        public IUICommandModel HelpCommand { get; }

        public ObservableCollection<ISearchableUICommand> Results { get; } = new();

        [ObservableProperty]
        private string searchText = string.Empty;

        partial void OnSearchTextChanged(string value) => UpdateResults();

        /// <summary>
        /// Replaces the searched items, e.g. after the ribbon's recent-file menu is rebuilt, and
        /// searches them again for the current text.
        /// </summary>
        public void setAllItemsList(IList<ISearchableUICommand> items)
        {
            allItems = items ?? new List<ISearchableUICommand>();
            UpdateResults();
        }

        public IList<ISearchableUICommand> Search(string text)
        {
            var queryWords = Words(text);
            var found = new List<ISearchableUICommand>();
            if (queryWords.Count == 0) return found;

            var seenCommands = new HashSet<IUICommandModel>();
            foreach (var item in allItems)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Caption)) continue;
                if (item.uiCommand != null && seenCommands.Contains(item.uiCommand)) continue;

                var itemWords = Words(item.Caption)
                    .Concat(Words(item.AlternateCaption))
                    .Concat(item.tags?.SelectMany(Words) ?? Enumerable.Empty<string>())
                    .ToList();

                if (queryWords.All(q => itemWords.Any(w => w.StartsWith(q, StringComparison.OrdinalIgnoreCase))))
                {
                    found.Add(item);
                    if (item.uiCommand != null) seenCommands.Add(item.uiCommand);
                }
            }
            return found;
        }

        /// <summary>
        /// Runs a found item's command when it can run, and empties the search bar.
        /// </summary>
        [RelayCommand]
        private void ExecuteItem(ISearchableUICommand item)
        {
            var command = item?.uiCommand?.relayCommand;
            if (command != null && command.CanExecute(null)) command.Execute(null);
            SearchText = string.Empty;
        }

        private void UpdateResults()
        {
            Results.Clear();
            foreach (var item in Search(SearchText)) Results.Add(item);
        }

        private static IList<string> Words(string text)
        {
            return string.IsNullOrWhiteSpace(text)
                ? new List<string>()
                : text.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
