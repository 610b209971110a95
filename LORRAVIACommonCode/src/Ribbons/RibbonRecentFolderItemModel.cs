/*
 * Recent item variant that parses "OpenRecentFolder" names and reads its slot from the recent
 * folders list instead of the files list.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonRecentFolderItemModel : RibbonRecentFileItemModel
    {
        public RibbonRecentFolderItemModel(IRecentFileFolders rff, IUICommandModel uiCommand) : base(rff, uiCommand)
        {

        }
        protected override string prefixString { get { return "OpenRecentFolder"; } }

        protected override string GetRecentName(int zero_based_index)
        {
            return recentFileFolders?.GetRecentFolderName(zero_based_index);
        }
    }
}
