/*
 * Backs the stereonet overlay dialog. The constructor copies a StereonetOverlaySettings and a
 * separate show flag into editable properties. GetModel builds a new settings object from the
 * edited color, option and custom trend/plunge. The show flag is not part of that object, so
 * callers read ShowStereonetOverlay on its own. IsCustom is derived from the flag and the selected
 * option, so both setters raise its change notification.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class StereonetOverlayDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
{
    private readonly StereonetOverlaySettings model;
    private bool showStereonetOverlay;
    /// <summary>
    /// The toolkit's source generator turns this field into the bindable EntityColor property used
    /// below.
    /// </summary>
    [ObservableProperty] private Color entityColor;
    private StereonetOverlayOptionVM selectedStereonetOverlayOption;

    public StereonetOverlayDialogVM(bool show, StereonetOverlaySettings settings)
    {
        model = settings;
        ShowStereonetOverlay = show;
        EntityColor = settings.Color;

        // Each angle is edited through its own validator: compass range for trend,
        // lower-hemisphere range for plunge.
        TrendAngleVM = new(settings.CustomOrientation.Trend, Validators.CompassTrendAngleValidator.Instance);
        PlungeAngleVM = new(settings.CustomOrientation.Plunge, Validators.LowerHemispherePlungeAngleValidator.Instance);

        SelectedStereonetOverlayOption = EnumViewModel<eStereonetOverlayOption, StereonetOverlayOptionVM>.FromEnumValue(model.Option);

        showHelpButton = true;
    }

    public override string DefaultTitle => "Stereonet Overlay";

    public StereonetOverlaySettings GetModel()
    {
        // Returns a fresh object, so the settings passed to the constructor stay unchanged unless
        // the caller stores this result.
        return new StereonetOverlaySettings
        {
            Color = EntityColor,
            Option = SelectedStereonetOverlayOption.enumValue,
            CustomOrientation = new TrendPlunge
            {
                Trend = TrendAngleVM.GetModel(),
                Plunge = PlungeAngleVM.GetModel()
            }
        };
    }

    public bool ShowStereonetOverlay
    {
        get => showStereonetOverlay;
        set
        {
            // SetProperty returns true only on an actual change, which is the only time the
            // derived IsCustom can differ.
            if (SetProperty(ref showStereonetOverlay, value))
                OnPropertyChanged(nameof(IsCustom));
        }
    }

    public AngleVM TrendAngleVM { get; }

    public AngleVM PlungeAngleVM { get; }

    public StereonetOverlayOptionVM SelectedStereonetOverlayOption
    {
        get => selectedStereonetOverlayOption;
        set
        {
            if (SetProperty(ref selectedStereonetOverlayOption, value))
                OnPropertyChanged(nameof(IsCustom));
        }
    }

    public IEnumerable<StereonetOverlayOptionVM> StereonetOverlayOptions => EnumViewModel<eStereonetOverlayOption, StereonetOverlayOptionVM>.AllOptions;

    public bool IsCustom => ShowStereonetOverlay && SelectedStereonetOverlayOption == StereonetOverlayOptionVM.Custom;
}

public class StereonetOverlayOptionVM : EnumViewModel<eStereonetOverlayOption, StereonetOverlayOptionVM>
{
    public static readonly StereonetOverlayOptionVM Polar = new(eStereonetOverlayOption.Polar, "Polar");
    public static readonly StereonetOverlayOptionVM Equatorial = new(eStereonetOverlayOption.Equatorial, "Equatorial");
    public static readonly StereonetOverlayOptionVM Custom = new(eStereonetOverlayOption.CustomOverlay, "Custom");

    /// <summary>
    /// The constructor is protected, so the three static instances above are the options this type
    /// creates for itself.
    /// </summary>
    protected StereonetOverlayOptionVM(eStereonetOverlayOption enumValue, string displayName)
        : base(enumValue, displayName) { }

    protected override StereonetOverlayOptionVM convertToSelf() => this;
}
