/*
 * Rounds or truncates a double to significant digits, scaling by a power of ten taken from its
 * decimal exponent; zero returns 0, since its logarithm is undefined.
 */
using System;

namespace LORRAVIA
{
    public class RoundDouble
    {
        public static double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // Example: 1234.5 with 2 digits gives scale 10^4, and 0.12345 rounds to 0.12, so the
            // result is 1200.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }

        public static double TruncateToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1 - digits);
            return scale * Math.Truncate(d / scale);
        }
    }
}
