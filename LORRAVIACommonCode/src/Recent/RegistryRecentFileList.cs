using System;
using Microsoft.Win32;

namespace LORRAVIA.CommonCode.Recent
{
    /// <summary>
    /// Extends RecentFileList to support load/save from Windows Registry.
    /// </summary>
    public class RegistryRecentFileList : RecentFileList
    {
        /// <summary>
        /// Values live under HKEY_CURRENT_USER at registryKeyPath: the count under maxValueName,
        /// and the files as prefix plus 1 to n, with index 1 the newest.
        /// </summary>
        public RegistryRecentFileList(
            int maxEntries,
            string registryKeyPath,
            string maxValueName = "max",
            string filePrefix = "File",
            int deleteCap = 16)
            : base(maxEntries)
        {
            // Empty or whitespace strings also throw ArgumentNullException. deleteCap is not
            // checked.
            if (string.IsNullOrWhiteSpace(registryKeyPath))
            {
                throw new ArgumentNullException(nameof(registryKeyPath));
            }

            if (string.IsNullOrWhiteSpace(maxValueName))
            {
                throw new ArgumentNullException(nameof(maxValueName));
            }

            if (string.IsNullOrWhiteSpace(filePrefix))
            {
                throw new ArgumentNullException(nameof(filePrefix));
            }

            RegistryKeyPath = registryKeyPath;
            RegistryMaxEntriesValueName = maxValueName;
            RegistryFilePrefix = filePrefix;
            DeleteCap = deleteCap;
        }

        /// <summary>
        /// Gets the registry key base name.
        /// </summary>
        public string RegistryKeyPath { get; }

        /// <summary>
        /// Gets the registry value name for max entries count.
        /// </summary>
        public string RegistryMaxEntriesValueName { get; }

        /// <summary>
        /// Gets the file registry value name prefix.
        /// </summary>
        public string RegistryFilePrefix { get; }

        /// <summary>
        /// Gets the maximum number of obsolete values to delete after a save.
        /// </summary>
        public int DeleteCap { get; }

        /// <summary>
        /// Loads recent files from the registry.
        /// </summary>
        public virtual void LoadFromRegistry()
        {
            // A missing key leaves the current list untouched; Clear runs only once the key
            // exists.
            using var key = Registry.CurrentUser?.OpenSubKey(RegistryKeyPath);
            if (key is null)
            {
                return;
            }

            // Clear existing data
            Clear();

            // Read file count
            var maxObj = key.GetValue(RegistryMaxEntriesValueName);
            // An absent or unparsable count falls back to MaxEntries. A larger stored count is
            // capped at MaxEntries, and zero or negative reads nothing.
            int count = MaxEntries;

            if (maxObj is int i)
            {
                count = i;
            }
            else if (maxObj is string s && int.TryParse(s, out var parsed))
            {
                count = parsed;
            }

            // Read files in reverse order (oldest first)
            for (int n = Math.Min(count, MaxEntries); n >= 1; n--)
            {
                var filename = key.GetValue($"{RegistryFilePrefix}{n}") as string;
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    try
                    {
                        var normalizedPath = NormalizePath(filename);
                        // The highest index is read first, and each insert goes to the front, so
                        // index 1 ends on top. Duplicates collapse, unreadable paths are skipped,
                        // and folders are rebuilt once afterwards.
                        AddFileInternal(normalizedPath, updateFolders: false);
                    }
                    catch
                    {
                        // Skip invalid paths
                    }
                }
            }

            RebuildUniqueFolders();
            RebuildRecentFileList = true;
        }

        /// <summary>
        /// Saves recent files to the registry.
        /// </summary>
        public virtual void SaveToRegistry()
        {
            // CreateSubKey creates the key when it is missing.
            using (var key = Registry.CurrentUser?.CreateSubKey(RegistryKeyPath))
            {
                if (key is null)
                {
                    return;
                }

                // Write max entries count
                key.SetValue(RegistryMaxEntriesValueName, MaxEntries, RegistryValueKind.DWord);

                // Write files (1-based index)
                int fileNum = 1;

                // The list is written newest first from index 1, matching the order
                // LoadFromRegistry expects.
                foreach (var file in Files)
                {
                    key.SetValue($"{RegistryFilePrefix}{fileNum}", file, RegistryValueKind.String);
                    fileNum++;
                }

                // Delete obsolete values between the end of the current number of tracked files and the deleteCap
                for (int n = fileNum; n <= DeleteCap; n++)
                {
                    // With 3 files and DeleteCap 16, values 4 to 16 are deleted; indices above
                    // DeleteCap are left as they are.
                    key.DeleteValue($"{RegistryFilePrefix}{n}", throwOnMissingValue: false);
                }
            }
        }
    }
}
