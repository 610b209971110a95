/*
 * Accepts a value only when, read as a number, it lies between Minimum and Maximum, both ends
 * included, and names that range in the error message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace LORRAVIA.CommonCode.ViewModel
{
    /// <summary>
    /// A number within [Minimum, Maximum], both ends included.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RangeClusiveAttribute : ValidationAttribute
    {
        public RangeClusiveAttribute(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }

        public override bool IsValid(object? value)
        {
            // Null counts as valid.
            if (value == null) return true;
            // Strings are parsed with '.' as the decimal point whatever the user's culture; text
            // that is no number makes Convert throw.
            double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // NaN fails both tests; with [0, 10], 10 passes and 10.01 fails.
            return number >= Minimum && number <= Maximum;
        }

        public override string FormatErrorMessage(string name) =>
            $"{name} must be between {Minimum} and {Maximum}.";
    }
}
