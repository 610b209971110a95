/*
 * Mirrors the ShowCenterCross flag of shared 3D display options into an observable IsVisible. The
 * flag is copied at construction and kept in sync by a ValueChanged handler, which Dispose must
 * detach.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class CenterCrossEntity : ObservableObject, IVisibilityObject
{
    [ObservableProperty] private bool isVisible;
    private readonly DynamicValue<Stereonet3DDisplayOptions> displayOptions;

    public CenterCrossEntity(DynamicValue<Stereonet3DDisplayOptions> displayOptions)
    {
        this.displayOptions = displayOptions;
        this.displayOptions.ValueChanged += OnDisplayOptionsChanged;
        // Writes the field directly, so no notification fires during construction.
        isVisible = displayOptions.Value.ShowCenterCross;
    }

    private void OnDisplayOptionsChanged(Stereonet3DDisplayOptions options)
    {
        IsVisible = options.ShowCenterCross;
    }

    public string Name => "Center Cross";

    public void Dispose()
    {
        displayOptions.ValueChanged -= OnDisplayOptionsChanged;
    }
}
