/*
 * Exposes each colour of an EntityColorOptions model as a bindable property for the entity colours
 * options dialog. Every getter reads the model passed to the constructor, and every setter hands
 * SetProperty the current value, the new value, the model and a lambda that stores the value on
 * it.
 */
using System;
using DipsAPI;

namespace DipsProject
{
    /// <summary>
    /// Flat editor for entity colours. Each property reads and writes this.model directly, with no
    /// separate edit copy. Restore and save are handled by SimpleModelEditorVM.
    /// </summary>
    public class EntityColorsOptionsDialogVM : SimpleModelEditorVM<EntityColorOptions>
    {
        /// <summary>
        /// Fixed caption returned through the base class's title override for this dialog.
        /// </summary>
        public override string DefaultTitle => "Entity Colors";

        /// <summary>
        /// All three arguments go to the base class unchanged, and this class keeps no extra state,
        /// so later reads of this.model see the same object the caller passed in.
        /// </summary>
        public EntityColorsOptionsDialogVM(
            EntityColorOptions model,
            Func<EntityColorOptions> restoreDefault,
            Action<EntityColorOptions> saveDefault) : base(model, restoreDefault, saveDefault)
        {
            // Set after the base constructor has run, so it replaces any icon the base may have
            // chosen.
            this.IconName = DipsIconLibraryMap.PresetPlane.Name;
        }

        /// <summary>
        /// Every colour property follows the same pattern. SetProperty raises a change notification
        /// and writes through the lambda to the matching model member.
        /// </summary>
        public System.Drawing.Color SetColor
        {
            // Reads the model member on every get, so no value is cached here.
            get => this.model.SetColor;
            // The model is passed as the target, so the lambda writes to its parameter m and
            // captures nothing from this view model.
            set => SetProperty(this.model.SetColor, value, this.model, (m, v) => m.SetColor = v);
        }

        public System.Drawing.Color UserPlane
        {
            get => this.model.UserPlane;
            set => this.SetProperty(this.model.UserPlane, value, this.model, (m, v) => m.UserPlane = v);
        }

        public System.Drawing.Color Variability
        {
            get => this.model.Variability;
            set => this.SetProperty(this.model.Variability, value, this.model, (m, v) => m.Variability = v);
        }

        public System.Drawing.Color Confidence
        {
            get => this.model.Confidence;
            set => this.SetProperty(this.model.Confidence, value, this.model, (m, v) => m.Confidence = v);
        }

        public System.Drawing.Color Fold
        {
            get => this.model.Fold;
            set => this.SetProperty(this.model.Fold, value, this.model, (m, v) => m.Fold = v);
        }

        public System.Drawing.Color GlobalMean
        {
            get => this.model.GlobalMean;
            set => this.SetProperty(this.model.GlobalMean, value, this.model, (m, v) => m.GlobalMean = v);
        }

        public System.Drawing.Color GlobalBestFit
        {
            get => this.model.GlobalBestFit;
            set => this.SetProperty(this.model.GlobalBestFit, value, this.model, (m, v) => m.GlobalBestFit = v);
        }

        public System.Drawing.Color Cone
        {
            get => this.model.Cone;
            set => this.SetProperty(this.model.Cone, value, this.model, (m, v) => m.Cone = v);
        }

        public System.Drawing.Color TrendLine
        {
            get => this.model.TrendLine;
            set => this.SetProperty(this.model.TrendLine, value, this.model, (m, v) => m.TrendLine = v);
        }

        public System.Drawing.Color PitchGrid
        {
            get => this.model.PitchGrid;
            set => this.SetProperty(this.model.PitchGrid, value, this.model, (m, v) => m.PitchGrid = v);
        }

        public System.Drawing.Color AnnotativeTools
        {
            get => this.model.AnnotativeTools;
            set => this.SetProperty(this.model.AnnotativeTools, value, this.model, (m, v) => m.AnnotativeTools = v);
        }

        public System.Drawing.Color MeasurementTools
        {
            get => this.model.MeasurementTools;
            // Last of the twelve colour properties. A new colour needs its own model member and
            // the same getter and setter pair, or the dialog cannot bind to it.
            set => this.SetProperty(this.model.MeasurementTools, value, this.model, (m, v) => m.MeasurementTools = v);
        }
    }
}
