/*
 * Works out the value range used for quantitative binning and builds text labels for each bin and
 * for the two out-of-range buckets. GetDataRange either takes the user's custom range or scans the
 * selected column across the poles. The label methods read bin bounds from the binning helper's
 * strategy. In logarithmic mode they show each bound as a base-10 exponent with one decimal place.
 */
using DipsAPI;
using DipsComputeFlow.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.Helpers
{
    /// <summary>
    /// Helper for generating bin labels for quantitative analysis data.
    /// </summary>
    public static class QuantitativeBinLabelHelper
    {
        /// <summary>
        /// Gets the actual data range from poles, or custom range if specified.
        /// </summary>
        public static (double min, double max) GetDataRange(
            QualitativeQuantitativeAnalysisSettings settings,
            IEnumerable<PoleWithExtraData> poles,
            IColumnVM selectedColumn)
        {
            // In logarithmic mode the custom Min and Max are held as exponents, so they are raised
            // to powers of ten. For example, Min 1 and Max 3 give (10, 1000).
            if (settings.CustomRange.ApplyCustomRange)
            {
                if (settings.Logarithmic)
                {
                    return (Math.Pow(10, settings.CustomRange.Min), Math.Pow(10, settings.CustomRange.Max));
                }
                return (settings.CustomRange.Min, settings.CustomRange.Max);
            }

            var values = new List<double>();
            foreach (var pole in poles)
            {
                // Only double or nullable double columns contribute values; any other column type
                // adds nothing. Non-positive values are skipped in logarithmic mode because their
                // logarithm is undefined.
                if (selectedColumn is IColumnVM<double> doubleCol)
                {
                    var value = doubleCol.GetDataFromPole(pole);
                    if (!settings.Logarithmic || value > 0)
                        values.Add(value);
                }
                else if (selectedColumn is IColumnVM<double?> nullableCol)
                {
                    var value = nullableCol.GetDataFromPole(pole);
                    if (value.HasValue)
                    {
                        if (!settings.Logarithmic || value > 0)
                            values.Add(value.Value);
                    }
                }
            }

            // If nothing usable was collected (no poles, all nulls, all non-positive in log mode,
            // or a non-numeric column), the result is (NaN, NaN). Calling Min on an empty list
            // would throw instead.
            if (values.Count == 0)
                return (double.NaN, double.NaN);

            return (values.Min(), values.Max());
        }

        /// <summary>
        /// Generates bin labels for quantitative analysis based on the binning strategy.
        /// </summary>
        public static List<string> GenerateBinLabels(
            QuantitativeBinningHelper binningHelper,
            bool logarithmic)
        {
            var labels = new List<string>();

            // With no binning strategy the returned list is empty.
            if (binningHelper.BinningStrategy != null)
            {
                var allBins = binningHelper.BinningStrategy.GetAllBins();
                // Bins are sorted by index so labels come out in ascending order whatever order
                // GetAllBins returns.
                foreach (var binIndex in allBins.OrderBy(b => b))
                {
                    var (lowerBound, upperBound) = binningHelper.BinningStrategy.GetBinRange(binIndex);
                    // In log mode a bin from 10 to 100 is labelled "1.0 - 2.0".
                    var lower = logarithmic ? Math.Log10(lowerBound) : lowerBound;
                    var upper = logarithmic ? Math.Log10(upperBound) : upperBound;
                    labels.Add($"{lower:F1} - {upper:F1}");
                }
            }

            return labels;
        }

        /// <summary>
        /// Generates the label for values below the minimum range (index 0).
        /// </summary>
        public static string GenerateBelowMinLabel(double rangeMin, bool logarithmic)
        {
            // For example, rangeMin 100 in logarithmic mode gives "< 2.0", and 5 in linear mode
            // gives "< 5.0".
            var displayMin = logarithmic ? Math.Log10(rangeMin) : rangeMin;
            return $"< {displayMin:F1}";
        }

        /// <summary>
        /// Generates the label for values above the maximum range (last index).
        /// </summary>
        public static string GenerateAboveMaxLabel(double rangeMax, bool logarithmic)
        {
            var displayMax = logarithmic ? Math.Log10(rangeMax) : rangeMax;
            return $"> {displayMax:F1}";
        }
    }
}
