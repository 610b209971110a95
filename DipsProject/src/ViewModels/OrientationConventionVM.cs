using DipsAPI;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Provides an ordered collection of all discontinuity orientation options for user selection.
    /// </summary>
    public class OrientationConventionVM : EnumViewModel<eOrientationConvention, OrientationConventionVM>
    {
        // Names of orientations depend on the convention.

        // dipdipdirection    dip             dip direction (empty)
        // strikeright_dip strike (right)    dip            (empty)
        // strikeleft_dip  strike (left)     dip            (empty)
        // trendplunge     trend             plunge         (empty)
        // orientation     orient 1          orient 2       orient 3
        // orient123       orient 1          (empty)        (empty)
        // surveydata      trend             plunge         (empty)
        // alphabeta       alpha             beta           (empty)

        public static readonly OrientationConventionVM DipDipDirectionOrientation = new(eOrientationConvention.DipDipDirectionOrientation, "Dip / Dip direction", "Dip", "Dip Direction");
        public static readonly OrientationConventionVM StrikeRightDipOrientation = new(eOrientationConvention.StrikeRightDipOrientation, "Strike (right) / Dip", "Strike (right)", "Dip");
        public static readonly OrientationConventionVM StrikeLeftDipOrientation = new(eOrientationConvention.StrikeLeftDipOrientation, "Strike (left) / Dip", "Strike (left)", "Dip");
        public static readonly OrientationConventionVM TrendPlungeOrientation = new(eOrientationConvention.TrendPlungeOrientation, "Trend / Plunge", "Trend", "Plunge");
        /// <summary>
        /// This is the only convention with three parameters, so only here is hasOrient3 true.
        /// </summary>
        public static readonly OrientationConventionVM Orient123Orientation = new(eOrientationConvention.Orient123Orientation, "Orient 1 / Orient 2 / Orient 3", "Orient1", "Orient2", "Orient3");
        /// <summary>
        /// Only one parameter is given, so both hasOrient2 and hasOrient3 are false.
        /// </summary>
        public static readonly OrientationConventionVM Orient1SurveyDataOrientation = new(eOrientationConvention.Orient1SurveyDataOrientation, "Orient 1 / Survey data", "Orient1");
        /// <summary>
        /// The labels match Trend / Plunge, but this is a separate enum value with its own entry.
        /// </summary>
        public static readonly OrientationConventionVM SurveyDataOrientation = new(eOrientationConvention.SurveyDataOrientation, "Survey Data", "Trend", "Plunge");
        public static readonly OrientationConventionVM AlphaBetaOrientation = new(eOrientationConvention.AlphaBetaOrientation, "Alpha / Beta", "Alpha", "Beta");


        /// <summary>
        /// A missing second or third name is stored as an empty string, never as null. hasOrient2
        /// and hasOrient3 read an empty name as no parameter; for example, Trend / Plunge has two
        /// parameters.
        /// </summary>
        protected OrientationConventionVM(eOrientationConvention enumValue, string name, string orient1Name, string orient2Name = null, string orient3Name = null) : base(enumValue, name)
        {
            this.Name = name;
            this.Orient1Name = orient1Name;
            this.Orient2Name = orient2Name ?? string.Empty;
            this.Orient3Name = orient3Name ?? string.Empty;
        }

        #region Implementation

        /// <summary>
        /// The base class needs the concrete type, and each instance serves as its own view model.
        /// </summary>
        protected override OrientationConventionVM convertToSelf()
        {
            return this;
        }

        #endregion

        #region Exposed Members

        /// <summary>
        /// The name of the orientation convention.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The name of the first orientation parameter.
        /// </summary>
        public string Orient1Name { get; }

        /// <summary>
        /// <para>
        /// The name of the second orientation parameter. 
        /// </para>
        /// <para>
        /// If the second orientation is <c>null</c> or empty, the orientation has only one parameter.
        /// </para>
        /// </summary>
        public string Orient2Name { get; }

        /// <summary>
        /// <para>
        /// The name of the third orientation parameter. 
        /// </para>
        /// <para>
        /// If the third orientation is <c>null</c> or empty, the orientation has only two parameters.
        /// </para>
        /// </summary>
        public string Orient3Name { get; }

        /// <summary>
        /// <c>True</c> if the Orientation has 2 parameters; <c>false</c> otherwise.
        /// </summary>
        public bool hasOrient2 => !string.IsNullOrEmpty(this.Orient2Name);

        /// <summary>
        /// <c>True</c> if the Orientation has 3 parameters; <c>false</c> otherwise.
        /// </summary>
        public bool hasOrient3 => !string.IsNullOrEmpty(this.Orient3Name);

        #endregion
    }
}
