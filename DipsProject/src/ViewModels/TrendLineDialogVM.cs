/*
 * Links a trend line edit dialog to a temporary trend line entity, keeping the dialog and the
 * graphic in step both ways. Edits made on the graphic arrive through GraphicallyEdited and set
 * the angle in degrees. Any property change on the angle view model rebuilds a
 * TrendLineToolEntityInfo and passes it to the entity's SourceEdited callback. Dispose removes
 * both handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsAPI.CoreTypes;
using LORRAVIA.CommonCode;
using DipsProject.Validators;

namespace DipsProject.ViewModels
{
    public class TrendLineDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        private readonly TempTrendLineToolEntity ent;

        public TrendLineDialogVM(TempTrendLineToolEntity ent)
        {
            this.ent = ent;
            TrendAngleVM = new AngleVM(ent.Model.Trend, CompassTrendAngleValidator.Instance);
            this.ent = ent;
            this.ent.GraphicallyEdited += OnGraphicallyEdited;
            TrendAngleVM.PropertyChanged += OnSourceUpdated;

            showHelpButton = true;
        }

        public override string DefaultTitle => "Edit Trend Line";

        public Color EntityColor
        {
            get => ent.Model.Color;
            // The color is written straight onto the entity's model, and GetModel reads it back
            // from there.
            set => SetProperty(ent.Model.Color, value, ent.Model, (m, v) => ent.Model.Color = v);
        }

        public AngleVM TrendAngleVM { get; }

        public TrendLineToolEntityInfo GetModel()
        {
            // Each call builds a new info with a fixed name and with the entity's visibility at
            // that moment.
            var info = new TrendLineToolEntityInfo();
            info.Name = "Trend Line";
            info.Color = EntityColor;
            info.IsVisible = ent.IsVisible;
            info.Trend = TrendAngleVM.GetModel();
            return info;
        }
        private void OnGraphicallyEdited(AngleData trend)
        {
            // Only the degrees are taken from the trend that arrives from the graphic.
            TrendAngleVM.AngleDegrees = trend.Degrees;
        }
        private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
        {
            // Every property change on the angle sends, whatever the property's name. If
            // SourceEdited is null, nothing is sent.
            ent.SourceEdited?.Invoke(GetModel());
        }

        public void Dispose()
        {
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            TrendAngleVM.PropertyChanged -= OnSourceUpdated;
        }
    }
}
