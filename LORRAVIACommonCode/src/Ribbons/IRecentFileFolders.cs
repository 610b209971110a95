/*
 * Looks up the names of recent folders and files by index.
 */
namespace LORRAVIA.CommonCode.Ribbons
{
    public interface IRecentFileFolders
    {
        string GetRecentFolderName(int index);
        string GetRecentFileName(int index);
    }
}
