/*
 * Lists one checkbox per legend item of a 3D stereonet view and ties each to a show flag in the
 * view's preset options. Only Properties, Contours and Major Planes map to flags; any other title
 * reads as unchecked. GetLegendPreference serves for the initial state, for resyncing and for
 * outside callers alike. A toggle deep-clones the options, sets one flag and passes the copy to
 * setPresetOptions. A tracker on the view's preset options copies outside changes back into the
 * checkboxes without raising their events.
 */
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels.Legends;

public partial class Stereonet3DLegendOptionsDialogVM : DialogViewModelBase, ILegendOptionsDialog, IDisposable
{
    #region Fields
    private readonly Func<Stereonet3DPresetOptions> getPresetOptions;
    private readonly Action<Stereonet3DPresetOptions> setPresetOptions;
    private readonly ITrackableSetItem<Stereonet3DView> stereonet3DView;
    private readonly DynamicValueTracker<Stereonet3DPresetOptions> presetOptionsTracker;
    #endregion

    #region Properties

    public override string DefaultTitle => "Legend Options";

    public ObservableCollection<LegendOptionItemVM> LegendOptions { get; } = [];

    #endregion

    #region Constructors

    public Stereonet3DLegendOptionsDialogVM(
        Func<Stereonet3DPresetOptions> getPresetOptions,
        Action<Stereonet3DPresetOptions> setPresetOptions,
        ITrackableSetItem<Stereonet3DView> stereonet3DView,
        LegendViewModel legendViewModel)
    {
        this.getPresetOptions = getPresetOptions;
        this.setPresetOptions = setPresetOptions;
        this.stereonet3DView = stereonet3DView;

        // Create dynamic options based on actual legend items
        foreach (var legendItem in legendViewModel.LegendVMs)
        {
            // Titles come from the legend items and are bound to a flag only when they equal a
            // string in the switches below.
            LegendOptionItemVM option = CreateOptionItem(legendItem.Name);
            LegendOptions.Add(option);
        }

        // Subscribe to presetOptions changes
        var presetOptions = stereonet3DView.Map(r => r.PresetOptions);
        this.presetOptionsTracker = new(presetOptions.CachedDV(), _ =>
        {
            UpdateCheckboxesFromPresetOptions();
        });
    }

    #endregion

    #region Methods
    private LegendOptionItemVM CreateOptionItem(string legendTitle)
    {

        // The initial checked state is the current preset flag for this title.
        bool hasData = GetLegendPreference(legendTitle);

        bool isEnabled = true; // Always enabled for manual control

        var opt = new LegendOptionItemVM(
            name: legendTitle,
            isChecked: hasData,
            isEnabled: isEnabled
            );
        opt.IsCheckedChanged += (name, value) =>
        {
            SetLegendPreference(name, value);
        };
        return opt;
    }



    public bool GetLegendPreference(string legendTitle)
    {
        var preset = getPresetOptions();
        return legendTitle switch
        {
            "Properties" => preset.ShowPropertiesLegend,
            "Contours" => preset.ShowContoursLegend,
            "Major Planes" => preset.ShowMajorPlanesLegend,
            _ => false
        };
    }

    public void SetLegendPreference(string legendTitle, bool value)
    {
        // Cloned through protobuf so the object returned by getPresetOptions is never changed in
        // place.
        var preset = ProtoBuf.Serializer.DeepClone(getPresetOptions());
        switch (legendTitle)
        {
            case "Properties":
                preset.ShowPropertiesLegend = value;
                break;
            case "Contours":
                preset.ShowContoursLegend = value;
                break;
            case "Major Planes":
                preset.ShowMajorPlanesLegend = value;
                break;
        }
        // An unknown title matches no case, so an unchanged copy is still passed to
        // setPresetOptions.
        setPresetOptions(preset);
    }

    private void UpdateCheckboxesFromPresetOptions()
    {
        foreach (var option in LegendOptions)
        {
            bool currentPresetValue = GetLegendPreference(option.Name);
            // Only rows that differ are set, and SetWithoutTriggeringEvent keeps this from calling
            // SetLegendPreference again.
            if (option.IsChecked != currentPresetValue)
            {
                option.SetWithoutTriggeringEvent(currentPresetValue);
            }
        }
    }
    #endregion


    /// <summary>
    /// Stops the checkboxes from following later preset changes.
    /// </summary>
    public void Dispose() => presetOptionsTracker.Dispose();
}
