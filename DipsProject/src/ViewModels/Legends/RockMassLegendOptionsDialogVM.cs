/*
 * Shows one checkbox per legend item of a rock mass view and writes each toggle into the view's
 * preset options. A checkbox's state is read through getPresetOptions. A toggle goes through
 * SetLegendPreference, which deep-clones the options, changes one flag and passes the copy to
 * setPresetOptions. A tracker on the view's preset options pushes outside changes back into the
 * checkboxes without raising their events, so the two stay in step without looping. Only the
 * Properties and DFNs titles map to flags; other items show unchecked and their toggles are
 * dropped.
 */
using DipsAPI;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels.Legends;

public partial class RockMassLegendOptionsDialogVM : DialogViewModelBase, ILegendOptionsDialog, IDisposable
{
    #region Fields
    private readonly Func<RockMassPresetOptions> getPresetOptions;
    private readonly Action<RockMassPresetOptions> setPresetOptions;
    private readonly ITrackableSetItem<RockMassView> rockMassView;
    private readonly DynamicValueTracker<RockMassPresetOptions> presetOptionsTracker;
    #endregion

    #region Properties

    public override string DefaultTitle => "Legend Options";

    public ObservableCollection<LegendOptionItemVM> LegendOptions { get; } = [];

    #endregion

    #region Constructors

    public RockMassLegendOptionsDialogVM(
        Func<RockMassPresetOptions> getPresetOptions,
        Action<RockMassPresetOptions> setPresetOptions,
        ITrackableSetItem<RockMassView> rockMassView,
        LegendViewModel legendViewModel)
    {
        this.getPresetOptions = getPresetOptions;
        this.setPresetOptions = setPresetOptions;
        this.rockMassView = rockMassView;

        // Create dynamic options based on actual legend items
        foreach (var legendItem in legendViewModel.LegendVMs)
        {
            // One row per legend item, in the legend's order, keyed by the item's name for the
            // preference lookups.
            LegendOptions.Add(CreateOptionItem(legendItem.Name));
        }

        var presetOptions = rockMassView.Map(r => r.PresetOptions);
        this.presetOptionsTracker = new(presetOptions.CachedDV(), _ =>
        {
            UpdateCheckboxesFromPresetOptions();
        });
    }

    #endregion

    #region Methods
    private LegendOptionItemVM CreateOptionItem(string legendTitle)
    {
        var opt = new LegendOptionItemVM(
            name: legendTitle,
            isChecked: GetLegendPreference(legendTitle),
            isEnabled: true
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
        // Titles are matched against the constants shared with RockMassLegendManager, and any
        // other title reads as false.
        return legendTitle switch
        {
            RockMassLegendManager.PROPERTIES_LEGEND_TITLE => preset.ShowPropertiesLegend,
            RockMassLegendManager.DFN_LEGEND_TITLE => preset.ShowDfnLegend,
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
            case RockMassLegendManager.PROPERTIES_LEGEND_TITLE:
                preset.ShowPropertiesLegend = value;
                break;
            case RockMassLegendManager.DFN_LEGEND_TITLE:
                preset.ShowDfnLegend = value;
                break;
            default:
                // An unknown title returns before setPresetOptions, so it causes no write.
                return;
        }

        setPresetOptions(preset);
    }

    private void UpdateCheckboxesFromPresetOptions()
    {
        foreach (var option in LegendOptions)
        {
            bool currentPresetValue = GetLegendPreference(option.Name);
            // Only rows that differ are touched, and SetWithoutTriggeringEvent keeps this from
            // calling SetLegendPreference again.
            if (option.IsChecked != currentPresetValue)
            {
                option.SetWithoutTriggeringEvent(currentPresetValue);
            }
        }
    }
    #endregion


    public void Dispose() => presetOptionsTracker.Dispose();
}
