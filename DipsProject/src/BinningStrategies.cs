using DipsData;
using DipsData.BinningStrategy;

namespace DipsProject
{
    /// <summary>
    /// Represents the category and index of a bin that a single data point fits into.
    /// </summary>
    public record BinResult(BinCategory Category, int BinIndex = -1);

    /// <summary>
    /// Handles the quantitative binning calculations for histograms and cumulative charts
    /// </summary>
    public class QuantitativeBinningHelper
    {
        /// <summary>
        /// Holds the caller's min rather than the effective one, so values between a non-positive
        /// min and 0.001 still go through the below-min test and land in Other.
        /// </summary>
        private readonly double min;
        private readonly double max;
        private readonly bool logarithmic;
        private readonly double effectiveMin;
        private readonly bool hasValidLogRange;
        private readonly HistogramBinningStrategy binningStrategy;

        /// <summary>
        /// Constructor for the QuantitativeBinningHelper class, sets up the bin ranges for all categories
        /// (BelowMin, AboveMax, Other, and all of the normal parameter bins), with a specified min, max, and number of bins.
        /// Handles the special case for when logarithmic is true: if min <= 0, the effective min will be set to 0.001
        /// to calculate the log for the normal parameter bins.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="numBins"></param>
        public QuantitativeBinningHelper(double min, double max, int numBins, bool logarithmic)
        {
            this.min = min;
            this.max = max;
            this.logarithmic = logarithmic;
            this.effectiveMin = min;
            this.hasValidLogRange = true;

            if (logarithmic)
            {
                // For logarithmic scale, if min is <= 0, quantify values <= 0 as "Other" instead of "Below Min"
                // Use 0.001 as the effective minimum for creating the bin ranges
                if (effectiveMin <= 0) 
                {
                    // For example, min = -5 with max = 100 builds log bins over 0.001 to 100; a
                    // log scale has no bins at or below zero.
                    effectiveMin = 0.001;
                }

                // If max is <= 0, we can't create a valid histogram binning strategy
                if (max <= 0)
                {
                    // With a non-positive max there is no positive span to bin, so the strategy
                    // stays null and every value is reported as Other.
                    hasValidLogRange = false;
                }
            }

            // Only create the binning strategy if we have a valid range
            if (hasValidLogRange)
            {
                // Create the histogram binning strategy using the effective minimum and existing max.
                binningStrategy = new HistogramBinningStrategy(effectiveMin, max, numBins, logarithmic);
            }
        }

        /// <summary>
        /// Indicates whether the binning strategy has a valid range for logarithmic scaling.
        /// </summary>
        public bool HasValidLogRange => hasValidLogRange;

        /// <summary>
        /// Gets the underlying histogram binning strategy used for quantitative binning.
        /// Will be null if HasValidLogRange is false.
        /// </summary>
        public HistogramBinningStrategy BinningStrategy => binningStrategy;

        /// <summary>
        /// Alternative binning method that accepts a nullable double value and returns a BinResult object.
        /// </summary>
        /// <param name="value">The nullable double value to categorize.</param>
        /// <returns>A BinResult object containing the bin category and index.</returns>
        public BinResult CategorizeValue(double? value)
        {
            // If the value is null, assign it "Other" bin category
            if (value == null)
            {
                return new BinResult(BinCategory.Other);
            }

            return CategorizeValue(value.Value);
        }

        /// <summary>
        /// Determines which bin category a single data point with a double value fits into.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>A BinResult object containing the bin category and index.</returns>
        public BinResult CategorizeValue(double value)
        {
            // Special handling for logarithmic scale with invalid values
            if (logarithmic && value <= 0)
            {
                // The logarithm of zero or a negative value is undefined, so these are Other even
                // when they lie inside min and max.
                return new BinResult(BinCategory.Other);
            }

            // If logarithmic but the range is invalid (max <= 0), all valid values should be "Other"
            if (logarithmic && !hasValidLogRange && value > 0)
            {
                return new BinResult(BinCategory.Other);
            }

            // If value is less than the minimum
            if (value < min) 
            {
                // For logarithmic with min <= 0, the effective min was 0.001, but since this is less than min,
                // we need to assign it to "Other" instead of "Below Min" for the case where the user defined min <= 0.
                if (logarithmic && min <= 0)
                {
                    // With min <= 0 only positive values reach this point and none are below min,
                    // so this branch only fires for a min that is itself NaN.
                    return new BinResult(BinCategory.Other);
                }

                // On a linear scale, or a log scale with a positive min, a value under min is
                // genuinely below the range.
                return new BinResult(BinCategory.BelowMin);
            }

            // If value is greater than the max
            if (value > max) 
            {
                return new BinResult(BinCategory.AboveMax);
            }

            // Otherwise, find the bin index using the binning strategy
            if (!hasValidLogRange || binningStrategy == null)
            {
                // The range checks above compare against the caller's min and max, so this only
                // guards the null strategy left behind when the log range is invalid.
                return new BinResult(BinCategory.Other);
            }

            // The strategy was built over effectiveMin to max, so any value reaching here is
            // inside the span it covers.
            int binIndex = binningStrategy.GetBin(value);

            return new BinResult(BinCategory.NormalBin, binIndex);
        }
    }
}
