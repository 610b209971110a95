/*
 * Binds the editable 2D stereonet display settings. Plain colours and toggles read and write the
 * base class's editCopy. The outer grid line, inner grid line and label font are edited through
 * child format view models built from the initial model. GetModel assembles a new options object
 * from both sources. Tick spacing and trend label mode are shown as option objects and converted
 * back to int and enum on write. Defaults are reloaded through the restore callback, and they are
 * saved through the save callback only after validation passes.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;

public class Stereonet2DDisplayOptionsVM : ValidateableVMBase<Stereonet2DDisplayOptions>, IHaveDefaults
{
    protected readonly Func<Stereonet2DDisplayOptions> restoreDefault;
    protected readonly Action<Stereonet2DDisplayOptions> saveDefault;

    public Stereonet2DDisplayOptionsVM(Stereonet2DDisplayOptions model, Func<Stereonet2DDisplayOptions> restoreDefault, Action<Stereonet2DDisplayOptions> saveDefault) : base(model, Validators.Stereonet2DDisplayOptionsValidator.Instance)
    {
        // The child view models start from the model's line and font settings; after this,
        // GetModel reads those three values only from the children.
        OuterGridLineVM = new ViewModels.AnnotativeTools.LineFormatVM(model.OuterGridLine);
        InnerGridLineVM = new ViewModels.AnnotativeTools.LineFormatVM(model.InnerGridLine);
        LabelFontVM = new ViewModels.AnnotativeTools.TextFormatVM(model.LabelsFont);
        this.restoreDefault = restoreDefault;
        this.saveDefault = saveDefault;
    }

    /// <summary>
    /// Returns a new object on every call instead of editCopy, so callers get a snapshot. Tick
    /// spacing is unwrapped to its int value and trend label mode to its enum value.
    /// </summary>
    public override Stereonet2DDisplayOptions GetModel()
    {
        return new Stereonet2DDisplayOptions()
        {
            BackgroundColor = BackgroundColor,
            InnerGridLine = InnerGridLineVM.GetModel(),
            LabelsFont = LabelFontVM.GetModel(),
            OuterGridLine = OuterGridLineVM.GetModel(),
            OuterTickSpacingInDegrees = OuterTickSpacingInDegrees.TickSpacingValue,
            ShowExteriorTicks = ShowExteriorTicks,
            StereonetColor = StereonetColor,
            TrendLabelMode = TrendLabelMode.enumValue,
            ShowCenterCross = ShowCenterCross,
            ShowCrosshairs = ShowCrosshairs,
            ShowPerimeterCircle = ShowPerimeterCircle
        };
    }

    public ViewModels.AnnotativeTools.LineFormatVM OuterGridLineVM { get; }
    public ViewModels.AnnotativeTools.LineFormatVM InnerGridLineVM { get; }
    public ViewModels.AnnotativeTools.TextFormatVM LabelFontVM { get; }

    /// <summary>
    /// SetProperty compares the new value with the stored one and, only when they differ, writes it
    /// through the lambda and raises change notification.
    /// </summary>
    public System.Drawing.Color StereonetColor {
        get => editCopy.StereonetColor;
        set => SetProperty(editCopy.StereonetColor, value, editCopy, (m, v) => m.StereonetColor = v);
    }
    public System.Drawing.Color BackgroundColor {
        get => editCopy.BackgroundColor;
        set => SetProperty(editCopy.BackgroundColor, value, editCopy, (m, v) => m.BackgroundColor = v);
    }
    public bool ShowCrosshairs {
        get => editCopy.ShowCrosshairs;
        set => SetProperty(editCopy.ShowCrosshairs, value, editCopy, (m, v) => m.ShowCrosshairs = v);
    }
    public bool ShowCenterCross {
        get => editCopy.ShowCenterCross;
        set => SetProperty(editCopy.ShowCenterCross, value, editCopy, (m, v) => m.ShowCenterCross = v);
    }
    public bool ShowExteriorTicks {
        get => editCopy.ShowExteriorTicks;
        set => SetProperty(editCopy.ShowExteriorTicks, value, editCopy, (m, v) => m.ShowExteriorTicks = v);
    }
    public bool ShowPerimeterCircle {
        get => editCopy.ShowPerimeterCircle;
        set => SetProperty(editCopy.ShowPerimeterCircle, value, editCopy, (m, v) => m.ShowPerimeterCircle = v);
    }
    /// <summary>
    /// Builds a new sequence of the ten fixed spacings on each read. OuterTickSpacingViewModel does
    /// not override Equals, so a selection matches an option only by being the same shared
    /// instance, which is what FromInt returns.
    /// </summary>
    public IEnumerable<OuterTickSpacingViewModel> OuterTickSpacingOptions => OuterTickSpacingViewModel.AllOptions();
    public OuterTickSpacingViewModel OuterTickSpacingInDegrees {
        // Values outside the ten fixed spacings read as the 10-degree default. For example, a
        // stored 7 reads as 10, and GetModel would then write 10.
        get => OuterTickSpacingViewModel.FromInt(editCopy.OuterTickSpacingInDegrees);
        set
        {
            // Writes directly and raises change notification even when the value is unchanged; it
            // expects a non-null option taken from OuterTickSpacingOptions.
            editCopy.OuterTickSpacingInDegrees = value.TickSpacingValue;
            OnPropertyChanged();
        }
    }

    public IEnumerable<TrendLabelModeVM> TrendLabelModes => EnumViewModel<eStereonetTrendLabelMode, TrendLabelModeVM>.AllOptions;
    public TrendLabelModeVM TrendLabelMode {
        // Converts the stored enum to its shared TrendLabelModeVM instance for the selection
        // binding.
        get => EnumViewModel<eStereonetTrendLabelMode, TrendLabelModeVM>.FromEnumValue(editCopy.TrendLabelMode);
        set
        {
            editCopy.TrendLabelMode = value.enumValue;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The child view models are get-only, so their values are copied field by field. The default's
    /// int spacing and enum label mode are wrapped back into option objects before they are
    /// assigned through the setters.
    /// </summary>
    public void restore_defaults()
    {
        var _default = restoreDefault.Invoke();

        InnerGridLineVM.LineWidth = _default.InnerGridLine.LineWidth;
        InnerGridLineVM.LineColor = _default.InnerGridLine.LineColor;

        OuterGridLineVM.LineWidth = _default.OuterGridLine.LineWidth;
        OuterGridLineVM.LineColor = _default.OuterGridLine.LineColor;
        OuterGridLineVM.LineWidth = _default.OuterGridLine.LineWidth;

        StereonetColor = _default.StereonetColor;
        BackgroundColor = _default.BackgroundColor;
        ShowCrosshairs = _default.ShowCrosshairs;
        ShowCenterCross = _default.ShowCenterCross;

        ShowExteriorTicks = _default.ShowExteriorTicks;
        ShowPerimeterCircle = _default.ShowPerimeterCircle;
        OuterTickSpacingInDegrees = OuterTickSpacingViewModel.FromInt(_default.OuterTickSpacingInDegrees);
        TrendLabelMode = EnumViewModel<eStereonetTrendLabelMode, TrendLabelModeVM>.FromEnumValue(_default.TrendLabelMode);

        LabelFontVM.TextColor = _default.LabelsFont.TextColor;
        LabelFontVM.FontSize = _default.LabelsFont.FontSize;
        LabelFontVM.FontName = _default.LabelsFont.FontName;
    }
    public void set_current_defaults()
    {
        // Saves only when validation reports valid. Otherwise it requests a dialog launcher
        // through the default WeakReferenceMessenger, which needs a registered recipient to
        // answer, and shows an error box.
        if(RunValidateModel().IsValid)
            saveDefault.Invoke(GetModel());
        else
            WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox("Save Current Defaults", "Invalid inputs. Cannot save current inputs as defaults.");
    }
}
