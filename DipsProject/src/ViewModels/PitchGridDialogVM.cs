/*
 * Binds a pitch grid tool entity to an edit dialog. The pole's trend and plunge are held in two
 * angle view models built from the entity's model, and the color is read and written straight
 * through ent.Model. Any change to either angle pushes a freshly built model to the entity's
 * SourceEdited callback. Graphical edits arrive through GraphicallyEdited and are written into the
 * angle view models while that push is detached. Dispose removes all three subscriptions.
 */
using System.ComponentModel;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsData.BearingData;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsAPI.TrendPlunge;

namespace DipsProject.ViewModels
{
    public class PitchGridDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
    {
        #region Properties

        /// <summary>
        /// Shared with the graphics side: its Model supplies the starting values and the color, and
        /// its two callbacks carry edits in each direction.
        /// </summary>
        private readonly TempPitchGridToolEntity ent;

        #endregion

        #region Constructors

        public PitchGridDialogVM(TempPitchGridToolEntity ent)
        {
            this.ent = ent;

            TrendAngleVM = new AngleVM(ent.Model.Pole.Trend, CompassTrendAngleValidator.Instance);
            PlungeAngleVM = new AngleVM(ent.Model.Pole.Plunge, UpperAndLowerHemispherePlungeAngleValidator.Instance);

            this.ent.GraphicallyEdited += OnGraphicallyEdited;

            // Any PropertyChanged on either angle, whatever the property name, pushes a whole
            // model to the entity.
            TrendAngleVM.PropertyChanged += OnSourceUpdated;
            PlungeAngleVM.PropertyChanged += OnSourceUpdated;
            showHelpButton = true;
        }
        #endregion

        #region Overrides

        public override string DefaultTitle => "Edit Pitch Grid Tool";

        #endregion

        public Color EntityColor
        {
            get => ent.Model.Color;
            // The lambda writes the new color into ent.Model. Color changes do not reach
            // SourceEdited, because only the angle view models are hooked.
            set => SetProperty<PitchGridToolEntityInfo, Color>(ent.Model.Color, value,
              ent.Model, (m, v) =>
              {
                  ent.Model.Color = v;
              });
        }

        public AngleVM TrendAngleVM { get; }
        public AngleVM PlungeAngleVM { get; }

        //get the current state of the ViewModel, which is the model used to persist between dialogs
        //Used primarily for interchanging temp objects
        public PitchGridToolEntityInfo GetModel()
        {
            // Built fresh on each call. The name is fixed, visibility comes from the entity, and
            // the color and pole come from the dialog's current state.
            return new PitchGridToolEntityInfo()
            {
                Name = "Pitch Grid",
                IsVisible = ent.IsVisible,
                Color = EntityColor,
                Pole = new TrendPlunge
                {
                    Trend = TrendAngleVM.GetModel(),
                    Plunge = PlungeAngleVM.GetModel()
                }
            };
        }

        #region Source Update Methods

        /// <summary>
        /// Unhooking OnSourceUpdated stops a graphical edit from being sent straight back to the
        /// entity as a source edit. The handlers removed here are the ones on the trend and
        /// plunge angle models' PropertyChanged.
        /// </summary>
        private void OnGraphicallyEdited(TrendPlunge pole)
        {
            TrendAngleVM.PropertyChanged -= OnSourceUpdated;
            PlungeAngleVM.PropertyChanged -= OnSourceUpdated;

            // The pole arrives in radians and is converted for the trend-plunge convention. Item1
            // is used as the trend and Item2 as the plunge, both in degrees.
            var val = SphericalConverter.ConvertFromTrendPlunge(new DipsData.BearingData.TrendPlunge(pole.Trend.AngleRadians, pole.Plunge.AngleRadians), eOrientationConvention.TrendPlungeOrientation);

            TrendAngleVM.AngleDegrees = val.Item1;
            PlungeAngleVM.AngleDegrees = val.Item2;

            TrendAngleVM.PropertyChanged += OnSourceUpdated;
            PlungeAngleVM.PropertyChanged += OnSourceUpdated;
        }

        private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
        {
            ent.SourceEdited?.Invoke(GetModel());
        }
        #endregion

        /// <summary>
        /// Undoes the constructor's subscriptions so the entity's event no longer references this
        /// view model.
        /// </summary>
        public void Dispose()
        {
            ent.GraphicallyEdited -= OnGraphicallyEdited;

            TrendAngleVM.PropertyChanged -= OnSourceUpdated;
            PlungeAngleVM.PropertyChanged -= OnSourceUpdated;
        }

    }
}
