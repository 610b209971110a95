using System;

namespace DipsData
{
    /// <summary>
    /// Fast implementation of trig functions using lookup tables with better than double precision of physical measurement error.
    /// </summary>
    public static class FPFastInverseTrigonometry
    {
        /// <summary>
        /// Near |x| = 1, asin grows steeply, so a uniform table in x loses angular resolution
        /// there. Beyond this bound the exact Math.Asin is used instead.
        /// </summary>
        const double _asinTableThreshold = 0.995;
        static private int _asinRresolution;
        static private FPAngle[] _asinLookupTable;

        static FPFastInverseTrigonometry()
        {
            InitializeLookupTables();
        }

        public static void InitializeLookupTables()
        {
            // The resolution must be set before the table is built, because the table size and the
            // lookup index both depend on it.
            _asinRresolution = computeAsinLookupTableResolution();
            _asinLookupTable = createAsinLookupTable(_asinRresolution);
        }

        /// <summary>
        /// Table is valid above:
        ///     (1+scale)*Math.Sin(Math.PI/180) - (+(1 + scale)*Math.Sin(Math.Asin((1 + scale)*Math.Sin(Math.PI/180)) - Math.PI/180)) &lt; small enough value
        /// As a rough guess, we have limits of about Math.Sin(89.9 deg)
        /// </summary>
        public static FPAngle FastAsin(double x)
        {
            if (Math.Abs(x) < _asinTableThreshold)
            {
                // Maps x in (-0.995, 0.995) to an index, where the middle entry is x = 0. The cast
                // truncates toward zero. As a result, the index is floored for positive x and
                // rounded up for negative x.
                return _asinLookupTable[(int)(_asinRresolution + (x  ) * _asinRresolution)];
            }
            else
            {
                return FPAngle.CreateFromRadians(Math.Asin(x));
            }
        }

        /// <summary>
        /// Table is valid above:
        ///     (1+scale)*Math.Sin(Math.PI/180) - (+(1 + scale)*Math.Sin(Math.Asin((1 + scale)*Math.Sin(Math.PI/180)) - Math.PI/180)) &lt; small enough value
        /// As a rough guess, we have limits of about x s.t. Asin(x/sqrt(1 + x^2)) >= 89.9 deg
        /// </summary>
        public static FPAngle FastAtan(double x)
        {
            // Uses atan(x) = asin(x / sqrt(1 + x^2)), which reuses the asin table. For a large
            // |x|, the argument tends to ±1 and goes through the exact path.
            return FastAsin(x / Math.Sqrt(1 + x * x));
        }


        /// <summary>
        /// Angles are returned unwrapped and may be negative, for example in the x&lt;0, y&lt;0
        /// branch. Read Value for [0, 360).
        /// </summary>
        public static FPAngle FastAtan2(double y, double x)
        {
            if (x > 0)
            {
                return FastAtan(y / x);
            }
            else if (x < 0)
            {
                if (y >= 0)
                {
                    return FastAtan(y / x) + FPAngle.ANGLE_180;
                }
                else
                {
                    return FastAtan(y / x) - FPAngle.ANGLE_180;
                }
            }
            else // x == 0
            {
                if (y > 0)
                {
                    return FPAngle.ANGLE_90;
                }
                else if (y < 0)
                {
                    return FPAngle.ANGLE_270;
                }
                else // y == 0
                {
                    return FPAngle.ANGLE_0;
                }
            }
        }

        private static FPAngle[] createAsinLookupTable(int scale)
        {
            int pos = scale;
            double step = 1 / ((double)pos);
            // Entries for x = -1 through 1, in steps of 1/scale, with the entry for x = 0 at index
            // pos.
            FPAngle[] asinTable = new FPAngle[2 * pos+1];            

            for (int i = -pos; i <= pos; i++)
            {
                double value = step * i;
                asinTable[pos + i] = FPAngle.CreateFromRadians(Math.Asin(value));
            }
            return asinTable;
        }

        private static int computeAsinLookupTableResolution()
        {
            // Picks the sin step that resolves half a hundredth of a degree at the threshold.
            // There the slope of asin is steepest within the table, so this step is sufficient
            // everywhere below it.
            double minResolutionInSin = _asinTableThreshold - Math.Sin(Math.Asin(_asinTableThreshold) - FPAngle.RadianPrecisionIncrement / 2.0);
            return (int)Math.Ceiling(1 / minResolutionInSin);
        }
    }
}
