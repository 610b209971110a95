/*
 * Mirrors the ShowAxes flag of shared 3D display options into an observable IsVisible. The flag is
 * copied at construction and kept in sync by a handler that Dispose detaches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class AxesEntity : ObservableObject, IVisibilityObject
{
    [ObservableProperty] private bool isVisible;
    private readonly DynamicValue<Stereonet3DDisplayOptions> displayOptions;

    public AxesEntity(DynamicValue<Stereonet3DDisplayOptions> displayOptions)
    {
        this.displayOptions = displayOptions;
        this.displayOptions.ValueChanged += OnDisplayOptionsChanged;
        // Writes the field directly, so no change notification fires during construction.
        isVisible = displayOptions.Value.ShowAxes;
    }

    private void OnDisplayOptionsChanged(Stereonet3DDisplayOptions options)
    {
        IsVisible = options.ShowAxes;
    }

    public string Name => "3D Axes";

    public void Dispose()
    {
        displayOptions.ValueChanged -= OnDisplayOptionsChanged;
    }
}
