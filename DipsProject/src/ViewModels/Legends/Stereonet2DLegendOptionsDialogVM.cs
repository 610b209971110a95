/*
 * Lists one checkbox per legend item of a 2D stereonet view and ties each to a show flag in the
 * view's preset options. Six titles map to flags: Properties, Symbols, Contours, Major Planes,
 * Major Plane Intersections and Kinematic Analysis; any other title reads as unchecked. Toggling a
 * checkbox deep-clones the options, sets one flag and passes the copy to setPresetOptions. A
 * tracker on the view's preset options copies outside changes back into the checkboxes without
 * raising their events.
 */
using CsvHelper;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels.Legends;

public partial class Stereonet2DLegendOptionsDialogVM : DialogViewModelBase, ILegendOptionsDialog, IDisposable
{
    #region Fields
    private readonly Func<Stereonet2DPresetOptions> getPresetOptions;
    private readonly Action<Stereonet2DPresetOptions> setPresetOptions;
    private readonly ITrackableSetItem<Stereonet2DView> stereonet2DView;
    private readonly DynamicValueTracker<Stereonet2DPresetOptions> presetOptionsTracker;
    #endregion

    #region Properties

    public override string DefaultTitle => "Legend Options";

    public ObservableCollection<LegendOptionItemVM> LegendOptions { get; } = [];

    #endregion

    #region Constructors

    public Stereonet2DLegendOptionsDialogVM(
        Func<Stereonet2DPresetOptions> getPresetOptions,
        Action<Stereonet2DPresetOptions> setPresetOptions,
        ITrackableSetItem<Stereonet2DView> stereonet2DView,
        LegendViewModel legendViewModel)
    {
        this.getPresetOptions = getPresetOptions;
        this.setPresetOptions = setPresetOptions;
        this.stereonet2DView = stereonet2DView;

        // Create dynamic options based on actual legend items
        foreach (var legendItem in legendViewModel.LegendVMs)
        {
            // Titles come from the legend items, so they are bound to a flag only when they equal
            // one of the strings in the switches below.
            var option = CreateOptionItem(legendItem.Name);
            LegendOptions.Add(option);
        }

        // Subscribe to presetOptions changes
        var presetOptions = stereonet2DView.Map(r => r.PresetOptions);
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
        bool hasData = GetPresetValue(legendTitle);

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


    /// <summary>
    /// Public lookup with the same mapping as GetPresetValue, so a new title has to be added to
    /// both, and to SetLegendPreference.
    /// </summary>
    public bool GetLegendPreference(string legendTitle)
    {
        var preset = getPresetOptions();
        return legendTitle switch
        {
            "Properties" => preset.ShowPropertiesLegend,
            "Symbols" => preset.ShowSymbolsLegend,
            "Contours" => preset.ShowContoursLegend,
            "Major Planes" => preset.ShowMajorPlanesLegend,
            "Major Plane Intersections" => preset.ShowMajorIntersectionsLegend,
            "Kinematic Analysis" => preset.ShowKinematicAnalysisLegend,
            _ => false
        };
    }

    /// <summary>
    /// Used for each row's initial state and when the rows are resynced from the preset options.
    /// </summary>
    private bool GetPresetValue(string legendTitle)
    {
        var presetOptions = getPresetOptions();
        return legendTitle switch
        {
            "Properties" => presetOptions.ShowPropertiesLegend,
            "Symbols" => presetOptions.ShowSymbolsLegend,
            "Contours" => presetOptions.ShowContoursLegend,
            "Major Planes" => presetOptions.ShowMajorPlanesLegend,
            "Major Plane Intersections" => presetOptions.ShowMajorIntersectionsLegend,
            "Kinematic Analysis" => presetOptions.ShowKinematicAnalysisLegend,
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
            case "Symbols":
                preset.ShowSymbolsLegend = value;
                break;
            case "Contours":
                preset.ShowContoursLegend = value;
                break;
            case "Major Planes":
                preset.ShowMajorPlanesLegend = value;
                break;
            case "Major Plane Intersections":
                preset.ShowMajorIntersectionsLegend = value;
                break;
            case "Kinematic Analysis":
                preset.ShowKinematicAnalysisLegend = value;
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
            // Rows that already match are skipped; the rest are set without raising
            // IsCheckedChanged, so this does not write the options back.
            bool currentPresetValue = GetPresetValue(option.Name);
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
