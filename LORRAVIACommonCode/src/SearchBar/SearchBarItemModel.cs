namespace LORRAVIA.CommonCode.SearchBar
{
    /// <summary>
    /// The search bar as an item of the workspace's header bar.
    /// </summary>
    public class SearchBarItemModel : BaseHeaderItemModel
    {
        public SearchBarItemModel(SearchBarViewModel searchBarVM)
        {
            ResourceKey = "SearchBarHeaderItem";
            ToolTip = "Search commands";
            SearchBarVM = searchBarVM;
        }

        public SearchBarViewModel SearchBarVM { get; }

        /// <summary>
        /// Set to move the keyboard focus into the search bar.
        /// </summary>
        public bool isFocused
        {
            get => focused;
            set => SetProperty(ref focused, value);
        }

        private bool focused;
    }
}
