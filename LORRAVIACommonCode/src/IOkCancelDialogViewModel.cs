/*
 * Exposes OK and cancel relay commands for a dialog view model.
 */
using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode
{
    public interface IOkCancelDialogViewModel
    {
        IRelayCommand OkayCommand { get; }
        IRelayCommand CancelCommand { get; }
    }
}
