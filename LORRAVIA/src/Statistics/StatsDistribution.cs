using System.ComponentModel;

namespace LORRAVIA
{
    public enum StatsDistributionType
    {
        [Description("None")] None,
        [Description("Normal")] Normal,
        [Description("Uniform")] Uniform,
        [Description("Triangular")] Triangular,
        [Description("Beta")] Beta,
        [Description("Exponential")] Exponential,
        [Description("Lognormal")] Lognormal,
        [Description("Gamma")] Gamma,
    }

    /// <summary>
    /// The statistical spread of one property: a distribution around the mean, with the minimum
    /// and maximum kept relative to the mean (min = mean - relative min, max = mean + relative
    /// max), so moving the mean moves the bounds with it.
    /// </summary>
    public class StatsDistribution
    {
        public StatsDistributionType dist = StatsDistributionType.None;
        public double mean;
        public double stdv;
        private double relative_min;
        private double relative_max;
        public bool isInUse;

        /// <summary>Name of the property this distribution belongs to.</summary>
        public string prop_name;
        public Unit.UnitType unitType;
        /// <summary>Range allowed for the property's values.</summary>
        public double rangeMin;
        public double rangeMax;
        /// <summary>The object holding the property, whose stats map keeps its settings.</summary>
        public IRFCStatsProperty backing_class;

        public StatsDistribution()
        {
        }

        public StatsDistribution(StatsDistribution other)
        {
            dist = other.dist;
            mean = other.mean;
            stdv = other.stdv;
            relative_min = other.relative_min;
            relative_max = other.relative_max;
            isInUse = other.isInUse;
            prop_name = other.prop_name;
            unitType = other.unitType;
            rangeMin = other.rangeMin;
            rangeMax = other.rangeMax;
            backing_class = other.backing_class;
        }

        public double min => mean - relative_min;
        public double max => mean + relative_max;

        public double get_relative_min() => relative_min;
        public double get_relative_max() => relative_max;
        public void set_relative_min(double value) { relative_min = value; }
        public void set_relative_max(double value) { relative_max = value; }

        /// <summary>
        /// Clears the fitted values (mean, spread, bounds, in-use flag) and keeps the distribution
        /// type and what the distribution belongs to.
        /// </summary>
        public void Reset()
        {
            mean = 0;
            stdv = 0;
            relative_min = 0;
            relative_max = 0;
            isInUse = false;
        }
    }
}
