/*
 * A pane view model with an active flag and its content view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    public interface IPaneViewViewModel
    {
        bool IsActive { get; set; }
        object ContentViewModel { get; }
    }
}
