/*
 * Three possible answers to an update offer: download, notify later, or never show again.
 */
namespace LORRAVIA.CommonCode.CheckForUpdates;
public enum UpdateOptionsResult
{
    DOWNLOAD,
    NOTIFY_LATER,
    DONT_SHOW_AGAIN
}
