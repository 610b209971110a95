/*
 * Empty observable view model; it adds no state beyond ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject;

public class ProcessedDataGridViewModel : ObservableObject
{
    #region Constructors

    public ProcessedDataGridViewModel()
    {
    }
    #endregion
}
