namespace DipsLegacyFileReader.Data
{
    /// <summary>
    /// String fields default to null, not empty, so readers must handle a missing project info
    /// line.
    /// </summary>
    public struct ProjectSettingsInfo
    {
        // Project Settings

        // Whether there's a Quantity column
        public bool QuantityColumnExists = false;

        // Whether there's a Distance column
        public bool DistanceColumnExists = false;

        // Whether there's an X/Y/Z columns
        public bool XYZColumnExists = false;

        // Whether there's a Persistance column
        public bool PersistenceColumnExists = false;

        // 0: Metric
        // 1: Imperial
        public eUnits Units = eUnits.UNITS_METRIC;

        // Convergence/Declination (value from Setup > Project Settings > Declination)
        public double Declination = 0;

        // Minimum Bias Angle (value from Setup > Project Settings > Min Bias Angle)
        public double MinimumBiasAngle = 0;

        // 0: Linear at Ends
        // 1: Linear at Midpoint
        public eDesurveyMethod DesurveyMethod = eDesurveyMethod.DESURVEY_LINEAR_AT_ENDS;

        // Cone Plunge (value from Setup > Project settings > Cone plunge -ve downward)
        public bool CBHPlungeNegativeIsDown = false;

        // -1: Alpha/Beta
        // 0: Dip/dip direction (default)
        // 1: Strike (right-hand rule)
        // 2: Strike (left-hand rule)
        // 3: Trend/plunge
        public eDipsConvention Orientation = eDipsConvention.CONVENTION_DIP_DIPDIRECTION;

        // -1: Alpha/Beta
        // 0: Dip/dip direction (default)
        // 1: Strike (right-hand rule)
        // 2: Strike (left-hand rule)
        // 3: Trend/plunge
        public eDipsConvention Convention = eDipsConvention.CONVENTION_DIP_DIPDIRECTION;

        // Project Information
        public string ProjectTitle = null;

        // Mining method
        public string Analysis = null;

        // Project engineer
        public string Author = null;

        // Organization
        public string Company = null;

        // Project Info
        public string DateCreated = null;

        // Project Info
        public string Comments1 = null;

        // Project Info
        public string Comments2 = null;

        // Project Info
        public string Comments3 = null;

        // Project Info
        public string Comments4 = null;

        // Project Info
        public string Comments5 = null;

        /// <summary>
        /// Required for the field initializers; default(ProjectSettingsInfo) still yields Metric
        /// and Dip/Dip Direction because those enum members are 0.
        /// </summary>
        public ProjectSettingsInfo()
        {
        }

        /// <summary>
        /// Stored as int; 0 is Metric, 1 is Imperial.
        /// </summary>
        public enum eUnits : int
        {
            UNITS_METRIC,
            UNITS_IMPERIAL
        }

        public enum eDesurveyMethod : int
        {
            DESURVEY_LINEAR_AT_ENDS,
            DESURVEY_LINEAR_AT_MID
        }

        /// <summary>
        /// Alpha/Beta is -1 so Dip/Dip Direction sits at 0 and is the zero default; the rest follow
        /// as 1, 2, 3.
        /// </summary>
        public enum eDipsConvention : int
        {
            CONVENTION_ALPHA_BETA = -1,
            CONVENTION_DIP_DIPDIRECTION,
            CONVENTION_STRIKE_DIPR,
            CONVENTION_STRIKE_DIPL,
            CONVENTION_TREND_PLUNGE
        }
    }
}
