/*
 * Holds an editable copy of kinematic analysis settings as individually observable properties,
 * alongside visibility, vector mode and entity mode. The constructor copies each settings member
 * into its field. GetSettings builds a fresh KinematicAnalysisSettings from the current property
 * values, so setting a property here does not write back to the settings object passed in.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class TempKinematicAnalysisEntity : ObservableObject, IVisibilityObject, IGraphicallyEditableObject
    {
        [ObservableProperty]
        private bool isVisible;
        [ObservableProperty]
        private bool isParentVisible = true;
        [ObservableProperty]
        private eFailureModeOption failureModeOption;
        [ObservableProperty]
        private AngleData slopeDip;
        [ObservableProperty]
        private AngleData slopeDipDirection;
        [ObservableProperty]
        private AngleData frictionAngle;
        [ObservableProperty]
        private AngleData lateralLimits;
        [ObservableProperty]
        private eVectorMode vectorMode;
        /// <summary>
        /// The constructor does not set this, so it starts at the enum's default.
        /// </summary>
        [ObservableProperty]
        private eEntityMode entityMode;

        public TempKinematicAnalysisEntity(bool isVisible, KinematicAnalysisSettings settings, eVectorMode vectorMode)
        {
            // The fields are assigned directly, so no PropertyChanged events fire during
            // construction.
            this.isVisible = isVisible;
            failureModeOption = settings.FailureModeOption;
            slopeDip = settings.SlopeDip;
            slopeDipDirection = settings.SlopeDipDirection;
            frictionAngle = settings.FrictionAngle;
            lateralLimits = settings.LateralLimits;
            this.vectorMode = vectorMode;
        }

        public string Name => "Kinematic Analysis (Preview)";

        public KinematicAnalysisSettings GetSettings()
        {
            // Only the five analysis members go into the result; visibility, vector mode and
            // entity mode are not included.
            return new KinematicAnalysisSettings()
            {
                FailureModeOption = FailureModeOption,
                SlopeDip = SlopeDip,
                SlopeDipDirection = SlopeDipDirection,
                FrictionAngle = FrictionAngle,
                LateralLimits = LateralLimits,
            };
        }
    }
}
