/*
 * Keeps recently used files and folders in the registry through the base list and exposes them as
 * whole lists or by index.
 */
using LORRAVIA.CommonCode.Recent;
using LORRAVIA.CommonCode.Ribbons;

namespace DipsProject.Recent;

/// <summary>
/// Class which manages and offers services to store the most recently used files
/// </summary>
public sealed class DipsRecentFilesManager(int maxEntries)
    : RegistryRecentFileList(maxEntries, registryKeyPath, registryMaxEntriesValueName, registryFilePrefix, deleteCap), IRecentFileFolders
{
    private const string registryKeyPath = @"Software\Dallatix\Dips 9.0\MRU";
    private const string registryMaxEntriesValueName = "max";
    private const string registryFilePrefix = "File";
    private const int deleteCap = 16;

    public IReadOnlyList<string> GetRecentFiles() => Files;
    public IReadOnlyList<string> GetRecentFolders() => Folders;

    /// <summary>
    /// Out-of-range indexes return null instead of throwing, e.g. index 3 with three folders gives
    /// null.
    /// </summary>
    public string? GetRecentFolderName(int index) => (index < 0 || index >= Folders.Count) ? null : Folders[index];

    public string? GetRecentFileName(int index) => (index < 0 || index >= Files.Count) ? null : Files[index];
}
