/*
 * Shows the acute and obtuse angles between two planes and keeps them in step with a temporary
 * measure-angle tool entity. A Bearing change on either plane re-announces both angles and pushes
 * the rebuilt model to the entity through SourceEdited. Graphical edits arrive through
 * GraphicallyEdited and update both bearings with the plane handlers detached, so they are not
 * sent back. Dispose drops the subscriptions.
 */
using LORRAVIA.CommonCode;
using DipsAPI;
using System.ComponentModel;
using DipsAPI.CoreTypes;
using DipsData;

namespace DipsProject.ViewModels
{
    public class MeasureAngleDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        #region Private Members

		private readonly TempMeasureAngleToolEntity ent;
		#endregion

		#region Constructor
		public MeasureAngleDialogVM(TempMeasureAngleToolEntity ent, DynamicValue<eOrientationConvention> convention)
		{
			FirstPlane = new SphericalCoordinatesVM(
				DipsAPIConverterHelpers.ToData(ent.Model.Pole1), convention, true, true);
			SecondPlane = new SphericalCoordinatesVM(
				DipsAPIConverterHelpers.ToData(ent.Model.Pole2), convention, true, true);
			this.ent = ent;
			this.ent = ent;                 // store the instance for disposal/edits
			this.ent.GraphicallyEdited += OnGraphicallyEdited;

			FirstPlane.PropertyChanged += OnUpdateAngle;
			SecondPlane.PropertyChanged += OnUpdateAngle;
			showHelpButton = true;
		}

        #endregion

        #region Properties
        
        public override string DefaultTitle => "Measure Angle";

        public SphericalCoordinatesVM FirstPlane { get; set; }
        public SphericalCoordinatesVM SecondPlane { get; set; }

        /// <summary>
        /// Nothing is cached. Each read computes the angle in radians from the current bearings,
        /// converts it to degrees and rounds it, so notifying is enough to refresh the value.
        /// </summary>
        public double AcuteAngle => Math.Round(DipsUtility.RadianToDegree(MeasureAngleToolEntity.ComputeAcuteAngle(FirstPlane.Bearing, SecondPlane.Bearing)), FPAngle.NumberOfDegreeDecimalPlaces);
        public double ObtuseAngle => Math.Round(DipsUtility.RadianToDegree(MeasureAngleToolEntity.ComputeObtuseAngle(FirstPlane.Bearing, SecondPlane.Bearing)), FPAngle.NumberOfDegreeDecimalPlaces);

        #endregion

        #region Event Handlers

        /// <summary>
        /// Changes to properties other than Bearing are ignored.
        /// </summary>
        private void OnUpdateAngle(object sender, PropertyChangedEventArgs e)
        {
            // Update the angles.
            if (e.PropertyName == nameof(SphericalCoordinatesVM.Bearing))
            {
                OnPropertyChanged(nameof(AcuteAngle));
                OnPropertyChanged(nameof(ObtuseAngle));

                // Call delegate to update the model, viewer, and undo stack.
                OnSourceUpdated(sender, e);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The name is fixed, color and visibility come from the entity's model, and the poles come
        /// from the current bearings.
        /// </summary>
        public MeasureAngleToolEntityInfo GetModel()
        {
            return new MeasureAngleToolEntityInfo()
            {
                Color = ent.Model.Color,
                IsVisible = ent.Model.IsVisible,
                Name = "Measure Angle",
                Pole1 = DipsAPIConverterHelpers.ToAPI(FirstPlane.Bearing),
                Pole2 = DipsAPIConverterHelpers.ToAPI(SecondPlane.Bearing)
            };
        }

		/// <summary>
		/// The handlers are off while both bearings are assigned, so no SourceEdited is raised; the
		/// angle notifications at the end refresh the view instead.
		/// </summary>
		private void OnGraphicallyEdited((TrendPlunge, TrendPlunge) poles)
		{
			// Stop the handlers so updating the bearings doesn't feed back into the source entity
			FirstPlane.PropertyChanged -= OnUpdateAngle;
			SecondPlane.PropertyChanged -= OnUpdateAngle;

			FirstPlane.Bearing = DipsAPIConverterHelpers.ToData(poles.Item1);
			SecondPlane.Bearing = DipsAPIConverterHelpers.ToData(poles.Item2);

			FirstPlane.PropertyChanged += OnUpdateAngle;
			SecondPlane.PropertyChanged += OnUpdateAngle;

			OnPropertyChanged(nameof(AcuteAngle));
			OnPropertyChanged(nameof(ObtuseAngle));
		}


		/// <summary>
		/// Call on Events that update source entity for editing. 
		/// </summary>
		private void OnSourceUpdated(object sender, PropertyChangedEventArgs e)
        {
            // With no subscriber, the null-conditional call does nothing.
            ent.SourceEdited?.Invoke(GetModel());
        }

        public void Dispose()
        {
            // The entity's event keeps this object alive until the handler is removed here.
            ent.GraphicallyEdited -= OnGraphicallyEdited;

            this.PropertyChanged -= OnSourceUpdated;
            FirstPlane.PropertyChanged -= OnUpdateAngle;
            SecondPlane.PropertyChanged -= OnUpdateAngle;
        }

        #endregion
    }
}
