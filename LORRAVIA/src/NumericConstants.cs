using System;
namespace LORRAVIA
{
    /// <summary>
    /// The epsilon equals the double machine epsilon, 2^-52.
    /// </summary>
    public class NumericConstants
    {
        // clone the utilities epsilon constant to decouple utilities from utilities_ocaml
        public const double UTILITYEPSILONCLONE = 2.220446049250313e-16;

        public static readonly double GoldenRatio = (1 + Math.Sqrt(5)) / 2;

        /// <summary>
        /// Absolute distance, in the model's length units.
        /// </summary>
        public const double DISTANCE_TOLERANCE = 1.0E-5;

    }
}
