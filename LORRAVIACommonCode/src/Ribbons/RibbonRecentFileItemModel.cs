/*
 * File menu item tied to one slot of the recent files list, chosen by the number in its command
 * name. Caption, alternate caption and visibility are all recomputed on each read by parsing that
 * name and asking the recent list for the entry. The item therefore follows changes to the list
 * without being rebuilt.
 */
using LORRAVIA.CommonCode.Recent;
using System;
using System.Linq;

namespace LORRAVIA.CommonCode.Ribbons
{
    public class RibbonRecentFileItemModel : RibbonFileItemModel
    {
        protected IRecentFileFolders recentFileFolders;
        /// <summary>
        /// The empty caption passed to the base is never shown, because the Caption getter below is
        /// overridden.
        /// </summary>
        public RibbonRecentFileItemModel(IRecentFileFolders rff, IUICommandModel uiCommand) : base(uiCommand, String.Empty)
        {
            this.recentFileFolders = rff;
        }

        /// <summary>
        /// The item is visible only when there is a recent entry for it.
        /// </summary>
        public override bool isCommandVisiblility()
        {
            return !String.IsNullOrEmpty(GetFullRecentPath());
        }

        public override string Caption
        {
            get
            {
                String fullname = GetFullRecentPath();
                if(String.IsNullOrEmpty(fullname))
                {
                    return String.Empty;
                }
                // Long paths are shortened against a limit of 48 for display, while
                // AlternateCaption keeps the full path.
                return RecentFileList.ShortenPathname(fullname, 48);
            }
        }

        public override string AlternateCaption
        {
            get
            {
                if(String.IsNullOrEmpty(GetFullRecentPath()))
                {
                    return String.Empty;
                }
                return GetFullRecentPath();
            }
        }

        protected string GetFullRecentPath()
        {

            // Example: name "OpenRecentFile3UICommand" with prefix "OpenRecentFile" (14 chars)
            // gives numStr "3UICommand", "UICommand" found at 1, number 3 and entry index 2.
            if (!String.IsNullOrEmpty(uiCommand?.Name))
            {
                int index = uiCommand.Name.IndexOf(prefixString);
                if (index != -1)
                {
                    // The text is cut from the prefix length, not from where the prefix was found,
                    // so the prefix must start the name.
                    String numStr = uiCommand.Name.Substring(prefixString.Length, uiCommand.Name.Length - prefixString.Length);
                    index = numStr.IndexOf("UICommand");
                    int scrapNum;
                    if (index != -1 && int.TryParse(numStr.Substring(0, index), out scrapNum))
                    {
                        return GetRecentName(scrapNum - 1);
                    }
                }
            }
            // Null when the command or its name is missing or the name does not fit the pattern,
            // which leaves the item hidden with an empty caption.
            return null;
        }

        /// <summary>
        /// Overridden by the folder item to read the folder list; yields null when no recent list
        /// was given.
        /// </summary>
        protected virtual string GetRecentName(int zero_based_index)
        {
            return recentFileFolders?.GetRecentFileName(zero_based_index);
        }

        /// <summary>
        /// This parses out the number from the end of the string, replies -1 if it can't
        /// because the criteria are not followed.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int ParseRecentFileName(string name, String prefixString)
        {
            // Same parsing as GetFullRecentPath, but it returns the one-based number itself, e.g.
            // "OpenRecentFolder12UICommand" with prefix "OpenRecentFolder" gives 12, and a name
            // without the prefix or the digits gives -1.
            if (!string.IsNullOrEmpty(name))
            {
                int? index = name?.IndexOf(prefixString);
                if (index.HasValue && index != -1)
                {
                    String numStr = name?.Substring(prefixString.Length, name.Length - prefixString.Length);
                    index = numStr?.IndexOf("UICommand");
                    int scrapNum;
                    if (index.HasValue && index != -1 && int.TryParse(numStr?.Substring(0, index.Value), out scrapNum))
                    {
                        return scrapNum;
                    }
                }
            }
            return -1;
        }



        /// <summary>
        /// Drives the parsing; derived types override it to match their own command names.
        /// </summary>
        protected virtual string prefixString { get { return "OpenRecentFile"; } }
    }
}
