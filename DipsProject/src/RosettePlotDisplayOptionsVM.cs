/*
 * Backs a dialog that edits rosette plot display options: colours, exterior ticks, outer tick
 * spacing, trend label mode, two grid line formats and the label font. Scalar settings live in
 * editCopy through the property setters. Grid lines and font live in their own LineFormatVM and
 * TextFormatVM, and GetModel merges both into a new options object. Tick spacing and trend label
 * mode are stored in the model as an int and an enum, shown as selection view models, and
 * converted on every get and set. RosettePlotDisplayOptionsDialogVM wraps the view model with a
 * title, an icon and a validation entry point.
 */
using DipsAPI;
using System;
using System.Collections.Generic;
using DipsProject.Validators;
using System.Drawing;
using DipsProject.ViewModels.AnnotativeTools;
using FluentValidation.Results;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject
{
    public class RosettePlotDisplayOptionsVM : ValidateableVMBase<RosettePlotDisplayOptions>, IHaveDefaults
    {
        protected readonly Func<RosettePlotDisplayOptions> restoreDefault;
        protected readonly Action<RosettePlotDisplayOptions> saveDefault;
        
        /// <summary>
        /// The nested line and font view models are built once from the incoming model and never
        /// replaced, since their properties are get-only.
        /// </summary>
        public RosettePlotDisplayOptionsVM(RosettePlotDisplayOptions model, Func<RosettePlotDisplayOptions> restoreDefault, Action<RosettePlotDisplayOptions> saveDefault) : base(model, RosettePlotDisplayOptionsValidator.Instance)
        {
            this.OuterGridLineVM = new LineFormatVM(model.OuterGridLine);
            this.InnerGridLineVM = new LineFormatVM(model.InnerGridLine);
            this.LabelFontVM = new TextFormatVM(model.LabelsFont);
            this.restoreDefault = restoreDefault;
            this.saveDefault = saveDefault;
        }

        /// <summary>
        /// TickSpacingValue and enumValue turn the selection view models back into the int and enum
        /// the model stores.
        /// </summary>
        public override RosettePlotDisplayOptions GetModel() => new RosettePlotDisplayOptions()
        {
            BackgroundColor = this.BackgroundColor,
            FillColor = this.FillColor,
            InnerGridLine = this.InnerGridLineVM.GetModel(),
            LabelsFont = this.LabelFontVM.GetModel(),
            OuterGridLine = this.OuterGridLineVM.GetModel(),
            OuterTickSpacingInDegrees = this.OuterTickSpacingInDegrees.TickSpacingValue,
            ShowExteriorTicks = this.ShowExteriorTicks,
            StereonetColor = this.StereonetColor,
            TrendLabelMode = this.TrendLabelMode.enumValue
        };
        
        public LineFormatVM OuterGridLineVM { get; }
        public LineFormatVM InnerGridLineVM { get;}
        
        public TextFormatVM LabelFontVM { get; }

        public Color FillColor
        {
            get => editCopy.FillColor;
            set => SetProperty(editCopy.FillColor, value, editCopy, (m, v) => m.FillColor = v);
        }

        public Color StereonetColor
        {
            get => editCopy.StereonetColor;
            set => SetProperty(editCopy.StereonetColor, value, editCopy, (m, v) => m.StereonetColor = v);
        }

        public Color BackgroundColor
        {
            get => editCopy.BackgroundColor;
            set => SetProperty(editCopy.BackgroundColor, value, editCopy, (m, v) => m.BackgroundColor = v);
        }

        public bool ShowExteriorTicks
        {
            get => editCopy.ShowExteriorTicks;
            set => SetProperty(editCopy.ShowExteriorTicks, value, editCopy, (m, v) => m.ShowExteriorTicks = v);
        }

        /// <summary>
        /// Recomputed on each read from AllOptions; this is the list the tick spacing selector
        /// offers.
        /// </summary>
        public IEnumerable<OuterTickSpacingViewModel> OuterTickSpacingOptions => OuterTickSpacingViewModel.AllOptions();

        public OuterTickSpacingViewModel OuterTickSpacingInDegrees
        {
            // Maps the stored int to a selection object on each read through FromInt, rather than
            // keeping a cached selection.
            get => OuterTickSpacingViewModel.FromInt(editCopy.OuterTickSpacingInDegrees);
            // Writes straight to editCopy and raises the change notice by hand rather than through
            // SetProperty, so a notice goes out even when the same spacing is picked again. A null
            // value throws here, because its TickSpacingValue is read first.
            set
            {
                editCopy.OuterTickSpacingInDegrees = value.TickSpacingValue;
                this.OnPropertyChanged("OuterTickSpacingInDegrees");
            }
        }

        /// <summary>
        /// The choices come from the base enum wrapper's AllOptions for eStereonetTrendLabelMode.
        /// </summary>
        public IEnumerable<TrendLabelModeVM> TrendLabelModes => EnumViewModel<DipsAPI.eStereonetTrendLabelMode, TrendLabelModeVM>.AllOptions;

        public TrendLabelModeVM TrendLabelMode
        {
            get => TrendLabelModeVM.FromEnumValue(editCopy.TrendLabelMode);
            // Follows the tick spacing pattern: enumValue goes into editCopy, and then an
            // unconditional change notice is raised.
            set
            {
                editCopy.TrendLabelMode = value.enumValue;
                this.OnPropertyChanged("TrendLabelMode");
            }
        }

        /// <summary>
        /// Copies defaults member by member, including each field of both grid lines and the label
        /// font, so the nested view models keep their identity while taking the stored values. Tick
        /// spacing and trend mode are first turned back into selection objects, so their setters
        /// receive the types they expect.
        /// </summary>
        public void restore_defaults()
        {
            var defaults = this.restoreDefault();
            InnerGridLineVM.LineWidth = defaults.InnerGridLine.LineWidth;
            InnerGridLineVM.LineColor = defaults.InnerGridLine.LineColor;
            OuterGridLineVM.LineWidth = defaults.OuterGridLine.LineWidth;
            OuterGridLineVM.LineColor = defaults.OuterGridLine.LineColor;
            OuterGridLineVM.LineWidth = defaults.OuterGridLine.LineWidth;
            FillColor = defaults.FillColor;
            StereonetColor = defaults.StereonetColor;
            BackgroundColor = defaults.BackgroundColor;
            ShowExteriorTicks = defaults.ShowExteriorTicks;
            OuterTickSpacingInDegrees = OuterTickSpacingViewModel.FromInt(defaults.OuterTickSpacingInDegrees);
            TrendLabelMode = TrendLabelModeVM.FromEnumValue(defaults.TrendLabelMode);
            LabelFontVM.TextColor = defaults.LabelsFont.TextColor;
            LabelFontVM.FontSize = defaults.LabelsFont.FontSize;
            LabelFontVM.FontName = defaults.LabelsFont.FontName;
        }

        /// <summary>
        /// Saves only if RunValidateModel passes. Otherwise it fetches a launcher through the
        /// messenger and shows an error box, and nothing is stored.
        /// </summary>
        public void set_current_defaults()
        {
            var result = this.RunValidateModel();
            if (result.IsValid)
            {
                this.saveDefault(this.GetModel());
            }
            else
            {
                var launcher = CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
                launcher.ShowErrorMessageBox("Save Current Defaults", "Invalid inputs. Cannot save current inputs as defaults.");
            }
        }
    }

    /// <summary>
    /// Dialog wrapper that supplies the title and icon, owns the options view model, and offers
    /// validation of the current edits.
    /// </summary>
    public class RosettePlotDisplayOptionsDialogVM : DialogViewModelBase
    {
        public override string DefaultTitle => "Rosette Plot";

        private readonly RosettePlotDisplayOptionsVM modelVM;
        
        public RosettePlotDisplayOptionsDialogVM(RosettePlotDisplayOptions model, Func<RosettePlotDisplayOptions> restoreDefault, Action<RosettePlotDisplayOptions> saveDefault)
        {
            this.IconName = DipsIconLibraryMap.PresetRosette.Name;
            this.modelVM = new RosettePlotDisplayOptionsVM(model, restoreDefault, saveDefault);
        }

        public override object ViewModel => modelVM;

        /// <summary>
        /// A property despite its name; each read rebuilds the model from the options view model.
        /// </summary>
        public RosettePlotDisplayOptions GetModel => this.modelVM.GetModel();
        /// <summary>
        /// An iterator that yields a single result from validating a freshly built model. The
        /// validator runs only when the sequence is enumerated, and runs again on each enumeration.
        /// </summary>
        public IEnumerable<ValidationResult> Validate()
        {
            yield return RosettePlotDisplayOptionsValidator.Instance.Validate(this.modelVM.GetModel());
        }
    }
}
