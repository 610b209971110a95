using System;

namespace DipsData
{
    /// <summary>
    /// Fast implementation of trig functions using lookup tables with better than double precision of physical measurement error.
    /// </summary>
    public static class FPFastTrigonometry
    {
        /// <summary>
        /// Indexed by FPAngle.Value, one entry per hundredth of a degree.
        /// </summary>
        static private double[] _sinLookupTable;
        static private double[] _cosLookupTable;

        static FPFastTrigonometry()
        {
            InitializeLookupTables();
        }

        /// <summary>
        /// This is public so the tables can be rebuilt. It must run before any lookup. The static
        /// constructor also runs it.
        /// </summary>
        public static void InitializeLookupTables()
        {
            _sinLookupTable = createSinLookupTable(FPAngle.DegreeScale);
            _cosLookupTable = createCosLookupTable(FPAngle.DegreeScale);
        }

        /// <summary>
        /// Sine implementation with double precision type i/o. 
        /// </summary>
        /// <param name="angle">Angle in radians</param>
        /// <returns>Double precision representation of sin(x).</returns>
        public static double FastSin(FPAngle angle)
        {
            // Value is always in [0, 36000), so the index cannot go out of the table's range.
            int valueAsIndex = angle.Value; // Automatically in [0, 360)*scale

            return _sinLookupTable[valueAsIndex];
        }

        /// <summary>
        /// Cosine implementation with double precision type i/o. 
        /// </summary>
        /// <param name="angle">Angle in Radians</param>
        /// <returns>Double precision representation of cos(x).</returns>
        public static double FastCos(FPAngle angle)
        {
            int valueAsIndex = angle.Value; // Automatically in [0, 360)*scale

            return _cosLookupTable[valueAsIndex];
        }

        private static double[] createSinLookupTable(int scale)
        {
            // For a scale of 100, there are 36000 steps, each 2PI/36000 apart. That is 0.01
            // degrees.
            int lookupTableLength = 360 * scale;
            double scaleFactor = 2 * Math.PI / lookupTableLength;
            // The last entry, for exactly 2PI, is never reached through FPAngle.Value, because
            // Value wraps 36000 to 0.
            double[] sinTable = new double[lookupTableLength + 1]; //Note that +1 accounts for angle = 2PI represented as angle = 0  with 360 * scale being total lookups sets to be computed.

            //Note that near boundary values for spikes will occur (e.g. theta = 360 deg) so resolution needs to be known, but will definitely be above double precision.
            for (int i = 0; i <= lookupTableLength; i++)
            {
                sinTable[i] = Math.Sin(scaleFactor * i);
            }

            return sinTable;
        }

        private static double[] createCosLookupTable(int scale)
        {
            int lookupTableLength = 360 * scale;
            double scaleFactor = 2 * Math.PI / lookupTableLength;
            double[] cosTable = new double[lookupTableLength + 1];//Note that +1 accounts for angle = 2PI represented as angle = 0  with 360 * scale being total lookups sets to be computed.

            //Note that near boundary values for spikes will occur (e.g. theta = 360 deg) so resolution needs to be known, but will definitely be above double precision.             
            for (int i = 0; i <= lookupTableLength; i++)
            {
                cosTable[i] = Math.Cos(i * scaleFactor);
            }
            return cosTable;
        }
    }
}
