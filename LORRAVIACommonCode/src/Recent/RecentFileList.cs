using System;
using System.Collections.Generic;
using System.IO;

namespace LORRAVIA.CommonCode.Recent
{
    /// <summary>
    /// Manages a list of recently used files with automatic folder detection.
    /// Maintains both files and unique folder paths.
    /// </summary>
    public class RecentFileList

    {
        #region constants

        /// <summary>
        /// Default display width used by ShortenPathname.
        /// </summary>
        private const int DefaultShortenPathLength = 48;

        #endregion constants

        #region data

        /// <summary>Most-recent-first list of file full paths</summary>
        private readonly List<string> files = new List<string>();

        /// <summary>Most-recent-first list of unique folder paths (derived from files)</summary>
        private readonly List<string> uniqueFolders = new List<string>();

        /// <summary>Cache for folder duplicate checking (case-insensitive)</summary>
        private readonly HashSet<string> uniqueFoldersLower = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion data

        #region constructor

        /// <summary>
        /// Allocates a RecentFileList.
        /// </summary>
        /// <param name="maxEntries">the maximum number of recent files to track</param>
        public RecentFileList(int maxEntries)
        {
            // Zero or negative is rejected, because the trim in AddFileInternal needs room for at
            // least the newest entry.
            if (maxEntries <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxEntries));
            }

            MaxEntries = maxEntries;
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// Gets the maximum number of entries to track.
        /// </summary>
        public int MaxEntries { get; }

        /// <summary>
        /// Gets the list of recent file paths (most recent first).
        /// </summary>
        public IReadOnlyList<string> Files => files.AsReadOnly();

        /// <summary>
        /// Gets the list of unique folder paths (most recent first).
        /// </summary>
        public IReadOnlyList<string> Folders => uniqueFolders.AsReadOnly();

        /// <summary>
        /// Gets or sets a flag which indicates that the list structure has changed
        /// since the last time it was marked as 'current' by someone.
        /// It is the responsibility of the users of the class to set this when the 
        /// list changes and clear it when their stuff is up to date with respect to the 
        /// list. The class itself only sets it - it never clears it.
        /// </summary>
        public bool RebuildRecentFileList { get; set; }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Adds a file to the recent files list - moving it to the top of the recency list
        /// or adding it to the list if it isn't already there.
        /// </summary>
        public virtual void AddFile(string filePath)
        {
            // Blank input and paths that NormalizePath throws on are ignored silently, leaving the
            // list and the flag unchanged.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // If we're using an "intelligent" version of GetFullPath, fine .. we use that.
            // if not we just use GetFullPath because we can handle occasional exceptions here.
            string fullPath;

            try
            {
                fullPath = NormalizePath(filePath);
            }
            catch (Exception)
            {
                // Ignore invalid paths
                return;
            }

            // An earlier entry differing only in case is replaced, and the new spelling is kept.
            AddFileInternal(fullPath, updateFolders: true);
        }

        /// <summary>
        /// Clears all recent files and folders.
        /// </summary>
        public virtual void Clear()
        {
            files.Clear();
            uniqueFolders.Clear();
            uniqueFoldersLower.Clear();
            // The flag is set even when the list was already empty.
            RebuildRecentFileList = true;
        }

        /// <summary>
        /// Removes a file from the recent files list.
        /// </summary>
        public virtual void RemoveFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            string normalizedPath;

            try
            {
                normalizedPath = NormalizePath(filePath);
            }
            catch (Exception)
            {
                return;
            }

            // Comparison happens after normalization and ignores case. Folders and the flag change
            // only when something was removed.
            var removed = files.RemoveAll(f => string.Equals(f, normalizedPath, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                RebuildUniqueFolders();
                RebuildRecentFileList = true;
            }
        }

        #endregion public methods

        #region protected virtual methods

        /// <summary>
        /// Normalizes a file path for consistent storage and comparison.
        /// Override to provide e.g. smarter path normalization or different path formatting.
        /// (e.g. lowercase, roundtrip through a URI, etc.)
        /// </summary>
        protected virtual string NormalizePath(string filePath) => Path.GetFullPath(filePath);

        #endregion protected virtual methods

        #region protected helper methods

        /// <summary>
        /// Pass updateFolders false for bulk loads. The caller must then call RebuildUniqueFolders
        /// and set RebuildRecentFileList itself, as LoadFromRegistry does.
        /// </summary>
        protected void AddFileInternal(string fullPath, bool updateFolders)
        {
            // Remove existing occurrence (case-insensitive)
            files.RemoveAll(f => string.Equals(f, fullPath, StringComparison.OrdinalIgnoreCase));

            // Insert at beginning (most recent)
            files.Insert(0, fullPath);

            // Trim to max size
            if (files.Count > MaxEntries)
            {
                // With MaxEntries 5, inserting a sixth file drops the oldest, which is at index 5.
                files.RemoveRange(MaxEntries, files.Count - MaxEntries);
            }

            if (updateFolders)
            {
                RebuildUniqueFolders();
                RebuildRecentFileList = true;
            }
        }

        /// <summary>
        /// Folders are rebuilt from scratch in file order, so they stay most-recent-first and
        /// shrink when files drop off.
        /// </summary>
        protected virtual void RebuildUniqueFolders()
        {
            uniqueFolders.Clear();
            uniqueFoldersLower.Clear();

            foreach (var file in files)
            {
                var dir = Path.GetDirectoryName(file);
                if (string.IsNullOrEmpty(dir))
                {
                    continue;
                }

                // Check if parent folder name matches file name
                var fileNameNoExt = Path.GetFileNameWithoutExtension(file);
                var lastSeparator = dir.LastIndexOf(Path.DirectorySeparatorChar);
                // When the last folder has the same name as the file, its parent is listed
                // instead; C:\Work\Report\Report.docx lists C:\Work.
                if (lastSeparator >= 0 && string.Equals(dir.Substring(lastSeparator + 1), fileNameNoExt, StringComparison.OrdinalIgnoreCase))
                {
                    var parentInfo = Directory.GetParent(dir);
                    if (parentInfo is not null)
                    {
                        dir = parentInfo.FullName;
                    }
                }

                // The first spelling seen wins, and later case variants of the same folder are
                // skipped.
                var dirLower = dir.ToLowerInvariant();
                if (!uniqueFoldersLower.Contains(dirLower))
                {
                    uniqueFolders.Add(dir);
                    uniqueFoldersLower.Add(dirLower);
                }
            }
        }

        #endregion protected helper methods

        #region static methods

        /// <summary>
        /// Shorten a pathname for display purposes. This is a static method that can be used
        /// independently of the RecentFileList class. Provided here so that apps can use it to prepare
        /// display of the MRU list or menuitem texts.
        /// </summary>
        public static string ShortenPathname(string pathname, int maxLength = DefaultShortenPathLength)
        {
            // Null gives an empty string, and paths within maxLength are returned unchanged.
            if (string.IsNullOrEmpty(pathname) || pathname.Length <= maxLength)
            {
                return pathname ?? string.Empty;
            }

            string result = Path.GetPathRoot(pathname) ?? string.Empty;
            // A root longer than 3 characters, such as \\server\share, is returned without a
            // trailing separator, so one is added here. "C:\" already ends with one. Adding it
            // also makes the Substring below skip that separator.
            if (result.Length > 3)
            {
                result += Path.DirectorySeparatorChar;
            }

            // Both separator kinds split the path, but the output rejoins with
            // DirectorySeparatorChar, and the ellipsis always uses a backslash.
            string[] parts = pathname.Substring(result.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            int len;

            // Only a single component follows the root
            if (parts.Length == 1)
            {
                // With maxLength 10, "C:\abcdefghijkl" becomes "C:\abcd...". Names of 5 characters
                // or fewer are returned whole, even when over the limit.
                if (parts[0].Length > 5)
                {
                    if (result.Length + 6 >= maxLength)
                    {
                        return $"{result}{parts[0].Substring(0, 3)}...";
                    }

                    return $"{pathname.Substring(0, maxLength - 3)}...";
                }

                return pathname;
            }

            // The filename alone does not fit: keep the root and shorten the filename
            if (result.Length + 4 + parts[^1].Length > maxLength)
            {
                result += "...\\";
                len = parts[^1].Length;
                if (len < 6)
                {
                    return result + parts[^1];
                }

                if (result.Length + 6 >= maxLength)
                {
                    len = 3;
                }
                else
                {
                    len = maxLength - result.Length - 3;
                }

                return $"{result}{parts[^1].Substring(0, len)}...";
            }

            // With a single folder, the whole folder is replaced by the ellipsis.
            if (parts.Length == 2)
            {
                return $"{result}...\\{parts[1]}";
            }

            // Need to collapse the leading paths in several phases
            int longest = 0, longestLess = 0;
            // Finds the longest folder, the first one on ties; the filename is excluded.
            // longestLess is its index.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (parts[i].Length > longest)
                {
                    longestLess = i;
                    longest = parts[i].Length;
                }
            }

            // The estimate starts as the length with the longest folder replaced by "...". For
            // "C:\aa\bbbbbbbb\cc\file.txt" (26 characters) at maxLength 20, it starts at 21. The
            // loop then collapses "aa" too, giving "C:\...\cc\file.txt".
            int remainingToBeat = pathname.Length - longest + 3;
            int secondPart = longestLess + 1;
            while (remainingToBeat > maxLength)
            {
                if (longestLess > 0)
                {
                    // Each pass collapses the folder just before the range first. It checks the
                    // limit again before collapsing the one just after.
                    remainingToBeat -= parts[--longestLess].Length - 1;
                }

                // Keep shortening path components while the result is too long and while there is
                // something to collapse. Only collapse one on the front to one on the end before
                // proceeding with the longest collapse.
                if (remainingToBeat <= maxLength)
                {
                    break;
                }

                if (secondPart < parts.Length - 1)
                {
                    remainingToBeat -= parts[secondPart++].Length - 1;
                }

                // If no more items to collapse then get out of the loop
                if (longestLess == 0 && secondPart == parts.Length - 1)
                {
                    // Both ends are exhausted, so the result may still exceed maxLength.
                    break;
                }
            }

            // Build the string - whether a shortened version or not.
            for (int i = 0; i < longestLess; result += $"{parts[i]}{Path.DirectorySeparatorChar}", i++) { }

            // Folders before longestLess and from secondPart onward are kept; everything between
            // becomes the ellipsis.
            result += "...\\";

            for (int i = secondPart; i < parts.Length - 1; result += $"{parts[i]}{Path.DirectorySeparatorChar}", i++) { }

            return result + parts[^1];
        }

        #endregion static methods
    }
}
