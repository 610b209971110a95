/*
 * Shows the line where two planes meet and keeps it in step with a temporary tool entity. Each
 * plane is a SphericalCoordinatesVM. When either plane's Bearing changes, the intersection is
 * recomputed, the four result properties are re-announced, and the rebuilt model goes to the
 * entity through SourceEdited. Edits made in the graphics arrive through GraphicallyEdited and are
 * applied to both planes with their handlers detached, so they are not sent back. Dispose removes
 * the subscriptions to the entity and to both planes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData;
using BearingData = DipsData.BearingData;
using LORRAVIA.CommonCode;
using System.ComponentModel;
using IntersectionData = DipsData.IntersectionData;

namespace DipsProject.ViewModels
{
    public class LineIntersectionCalculatorDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        public LineIntersectionCalculatorDialogVM(TempLineIntersectionCalculatorToolEntity ent,
            DynamicValue<eOrientationConvention> convention)
        {
            // Both planes start from the entity's stored poles, converted from the API types, and
            // share one convention instance.
            FirstPlane = new SphericalCoordinatesVM(DipsAPIConverterHelpers.ToData(ent.Model.Pole1), convention, true, true);
            SecondPlane = new SphericalCoordinatesVM(DipsAPIConverterHelpers.ToData(ent.Model.Pole2), convention, true, true);
            // The intersection is computed here, before any handler is attached, so Trend, Plunge
            // and the validity flags are already correct on first binding.
            _intersection = ComputeIntersection();
            this.ent = ent;

            this.ent = ent;
            // These subscriptions tie this object to the entity and the planes until Dispose
            // removes them.
            this.ent.GraphicallyEdited += OnGraphicallyEdited;
            FirstPlane.PropertyChanged += OnUpdateIntersection;
            SecondPlane.PropertyChanged += OnUpdateIntersection;

            showHelpButton = true;
        }

        #region Internal Members

        private readonly TempLineIntersectionCalculatorToolEntity ent;
        /// <summary>
        /// None when no intersection line comes back. Trend and Plunge then read 0, and
        /// IsIntersectionInvalid lets the view tell this apart from a real 0.
        /// </summary>
        private Maybe<BearingData.TrendPlunge> _intersection;

        #endregion

        #region Properties

        public override string DefaultTitle => "Line Intersection Calculator";

        public SphericalCoordinatesVM FirstPlane { get; set; }
        public SphericalCoordinatesVM SecondPlane { get; set; }

        public double Trend
        {
            // The stored value is in radians. It is converted to degrees and rounded with
            // Math.Round's default to-even rule; for example, 0.5 rad is about 28.65 degrees
            // before rounding.
            get => _intersection.HasValue
                ? Math.Round(DipsUtility.RadianToDegree(_intersection.Value.Trend), FPAngle.NumberOfDegreeDecimalPlaces)
                : 0;
        }

        public double Plunge
        {
            get => _intersection.HasValue
                ? Math.Round(DipsUtility.RadianToDegree(_intersection.Value.Plunge), FPAngle.NumberOfDegreeDecimalPlaces)
                : 0;
        }

        /// <summary>
        /// These two flags are always opposites and are raised together.
        /// </summary>
        public bool IsIntersectionValid => _intersection.HasValue;
        public bool IsIntersectionInvalid => _intersection.HasNoValue;

        #endregion

        #region Methods

        /// <summary>
        /// Builds a Planar from each plane's current trend and plunge and asks IntersectionData for
        /// their common line. A found bearing passes through GetCorrectedTrendPlunge, so only the
        /// corrected form is stored.
        /// </summary>
        private Maybe<BearingData.TrendPlunge> ComputeIntersection()
        {

            var intersection = IntersectionData.Intersection<BearingData.Planar>.ComputeIntersectionBearing(
                new BearingData.Planar(FirstPlane.Bearing.Trend, FirstPlane.Bearing.Plunge),
                new BearingData.Planar(SecondPlane.Bearing.Trend, SecondPlane.Bearing.Plunge));

            if (!intersection.HasValue)
                return Maybe<BearingData.TrendPlunge>.None;
            else
                return BearingData.TrendPlunge.GetCorrectedTrendPlunge(intersection.Value);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Only Bearing changes lead to a recompute and a write to the entity; other property
        /// changes are ignored.
        /// </summary>
        private void OnUpdateIntersection(object sender, PropertyChangedEventArgs e)
        {
            // Update the intersection bearing.
            if (e.PropertyName == nameof(SphericalCoordinatesVM.Bearing))
            {
                // The recompute comes before the notifications, so bindings that re-read Trend or
                // Plunge see the new result.
                _intersection = ComputeIntersection();

                // Raise property changed events.
                OnPropertyChanged(nameof(IsIntersectionValid));
                OnPropertyChanged(nameof(IsIntersectionInvalid));
                OnPropertyChanged(nameof(Trend));
                OnPropertyChanged(nameof(Plunge));

                // Call delegate to update the model, viewer, and undo stack.
                OnSourceUpdated(sender, e);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The name is fixed, color and visibility come from the entity's current model, and both
        /// poles come from the live bearings.
        /// </summary>
        public LineIntersectionCalculatorToolEntityInfo GetModel()
        {
            return new LineIntersectionCalculatorToolEntityInfo()
            {
                Color = ent.Model.Color,
                IsVisible = ent.Model.IsVisible,
                Name = "Line Intersection Calculator",
                Pole1 = DipsAPIConverterHelpers.ToAPI(FirstPlane.Bearing),
                Pole2 = DipsAPIConverterHelpers.ToAPI(SecondPlane.Bearing)
            };
        }

		/// <summary>
		/// Without detaching first, each Bearing assignment would run OnUpdateIntersection and send
		/// SourceEdited back to the entity that reported the change, once per plane.
		/// </summary>
		private void OnGraphicallyEdited((TrendPlunge, TrendPlunge) poles)
		{
			// 1) STOP existing handlers so updating Bearing won’t trigger recompute loops
			FirstPlane.PropertyChanged -= OnUpdateIntersection;
			SecondPlane.PropertyChanged -= OnUpdateIntersection;

			// 2) APPLY incoming poles into the view-models (no recompute yet)
			FirstPlane.Bearing = DipsAPIConverterHelpers.ToData(poles.Item1);
			SecondPlane.Bearing = DipsAPIConverterHelpers.ToData(poles.Item2);

			// 3) Recompute intersection in one place
			_intersection = ComputeIntersection();

			// 4) RE-SUBSCRIBE so user edits after this still update
			FirstPlane.PropertyChanged += OnUpdateIntersection;
			SecondPlane.PropertyChanged += OnUpdateIntersection;

			// 5) NOTIFY UI so computed labels refresh
			OnPropertyChanged(nameof(IsIntersectionValid));
			OnPropertyChanged(nameof(IsIntersectionInvalid));
			OnPropertyChanged(nameof(Trend));
			OnPropertyChanged(nameof(Plunge));
		}


		/// <summary>
		/// Call on Events that update source entity for editing. 
		/// </summary>
		private void OnSourceUpdated(object sender, PropertyChangedEventArgs e)
        {
            // With no subscriber, the null-conditional call does nothing and the edit is not
            // forwarded.
            ent.SourceEdited?.Invoke(GetModel());
        }

        public void Dispose()
        {
            // The entity's event holds a reference to this object, so removing the handler lets
            // the dialog be released while the entity remains.
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            FirstPlane.PropertyChanged -= OnUpdateIntersection;
            SecondPlane.PropertyChanged -= OnUpdateIntersection;
        }
        #endregion
    }
}
