namespace DipsLegacyFileReader.Data
{
    /// <summary>
    /// All angles default to 0, so an unset slope reads as trend 0, plunge 0.
    /// </summary>
    public struct KinematicInfo
    {
        // DA - Slope Dd - Direction
        public double SlopeTrend = 0;

        // DA - Slope Dr - Dip
        public double SlopePlunge = 0;

        // DA - Fr - Friction angle
        public double FrictionAngle = 0;

        // DA - Lat - Lateral limits
        public double LateralLimits = 0;

        // DA - 1st trend value after Slope Dd - Direction. (I'll call it Uncorrected dip direction as it's idetical to Ud: parameter)
        public double UncorrectedDipDirection = 0;

        /// <summary>
        /// Parameterless constructor runs the zero initializers; default(KinematicInfo) gives the
        /// same zeros.
        /// </summary>
        public KinematicInfo()
        {
        }
    }
}
