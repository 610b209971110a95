/*
 * Exposes an export relay command for a visibility object.
 */
namespace LORRAVIA.CommonCode
{
    public interface IExportableVisibilityObject
    {
        CommunityToolkit.Mvvm.Input.IRelayCommand ExportCommand { get; }
    }
}
