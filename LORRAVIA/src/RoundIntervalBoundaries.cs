using System;

namespace LORRAVIA
{
    /// <summary>
    /// Chooses axis bounds and a uniform step for a fixed number of ticks.
    /// </summary>
    public class RoundIntervalBoundaries
    {
        /// @brief 
        /// Round the interval boundaries of the plot so it starts
        /// and ends on a round number and all intervals are uniform
        /// size.
        public static void roundIntervalBoundaries(ref double minv, ref double maxv, out double intervalSize, int intervalCount)
        {
            double minvo = minv;
            double maxvo = maxv;
            double eps, ln10, lnv, ivs, alignment;

            //  If min and max are too close together, the program doesn't 
            //  round them off correctly so they're just left as they are.

            // for very small ranges, still want the intervalSize to be finer
            double veryTinyDouble = (Math.Abs(maxv) + Math.Abs(minv)) * 1e-9;
            // Floors the tolerance at 1e-9 so ranges around zero still widen.
            if (veryTinyDouble < 1e-9)
                veryTinyDouble = 1e-9;

            ivs = (maxv - minv) / intervalCount;
            // A near-empty range is padded by the tolerance on both sides and used as is.
            if (Math.Abs(ivs) < veryTinyDouble)
            {
                maxv = maxv + veryTinyDouble;
                minv = minv - veryTinyDouble;
                ivs = (maxv - minv) / intervalCount;
                intervalSize = ivs;
                return;
            }

            //  ln10 is the alignment of the interval to the decimal point
            //  Alignment is always a power of 10, but can sometimes shift 
            //  decimal points.
            //
            if (ivs < 1)
                ln10 = Math.Pow(10, (int)(Math.Log10(ivs) - .99999));
            else
                ln10 = Math.Pow(10, (int)Math.Log10(ivs));
            eps = lnv = ivs / ln10;
            //
            //  Round lnv and ivs off to the nearest 2, 2.5, or 5.
            //  this produces a "nicer" looking axis.
            //  
            eps = (int)(2 * eps + 1) * .5;
            double ivsTop = (int)(2 * lnv + 2) * .5;
            ivs = eps * ln10;
            // ivsBottom is one half-step in real units, added on each retry.
            double ivsBottom = ivsTop * ln10 - ivs;
            //
            //      Now fix up the axis ruler marks
            //
            if (minv >= 0)
            {
                minv = (int)(minv / ivs) * ivs;
            }
            else
            {
                // Floors negative mins; plain truncation would round toward zero.
                minv = (int)(minv / ivs - .9999) * ivs;
            }
            alignment = minv + intervalCount * ivs;
            double previousAlignment = alignment;

            // Grows the step until the ticks from the rounded min reach maxv.
            while (alignment < maxv)
            {
                //
                //      Well, this guess at alignment was too low.  
                //      Fix it up
                //
                ivs += ivsBottom;
                alignment = minv + intervalCount * ivs;
                // the upper boundary must keep growing, otherwise keep the original range
                if (alignment <= previousAlignment)
                {
                    minv = minvo;
                    maxv = maxvo;
                    intervalSize = (maxv - minv) / intervalCount;
                    return;
                }
                previousAlignment = alignment;
            }
            maxv = alignment;
            intervalSize = ivs;
        }

        /// <summary>
        /// Picks a step from the 1-2-2.5-5 series at or above the raw step, then tries the next
        /// three larger candidates until the range covers maxv.
        /// </summary>
        public static void roundIntervalBoundaries2(ref double minv, ref double maxv, out double intervalSize, int intervalCount)
        {
            int iterOne, iterTwo, iterThree;
            double[] range = new double[] { 1, 2, 2.5, 5 };
            double[] binSize = new double[4];
            double binSizeTinyDouble, binSizeSmallest, newMin, newMax;
            bool found;

            double veryTinyDouble = 1e-9;
            binSizeTinyDouble = veryTinyDouble * (Math.Abs(maxv) + Math.Abs(minv));
            if (binSizeTinyDouble < veryTinyDouble)
                binSizeTinyDouble = veryTinyDouble;
            binSizeSmallest = (maxv - minv) / intervalCount;

            // Degenerate ranges are padded by the tolerance, as in roundIntervalBoundaries.
            if (Math.Abs(binSizeSmallest) < binSizeTinyDouble)
            {
                maxv = maxv + binSizeTinyDouble;
                minv = minv - binSizeTinyDouble;
                binSizeSmallest = (maxv - minv) / intervalCount;
                intervalSize = binSizeSmallest;
                return;
            }

            intervalSize = binSizeSmallest;
            double minExponent;
            if (binSizeSmallest < 1)
                minExponent = Math.Pow(10, (int)(Math.Log10(binSizeSmallest) - .99999));
            else
                minExponent = Math.Pow(10, (int)Math.Log10(binSizeSmallest));

            // Determine top interval size
            found = false;
            for (iterOne = 0; (!found) && (iterOne <= 1); iterOne++)
            {
                for (iterTwo = 0; (!found) && (iterTwo < 4); iterTwo++)
                {
                    if (range[iterTwo] * minExponent * Math.Pow(10, iterOne) >= binSizeSmallest)
                    {
                        for (iterThree = 0; iterThree < 4; iterThree++)
                        {
                            // Candidates that wrap past 5 move up one decade, e.g. starting at 5:
                            // 5, 10, 20, 25.
                            if (iterTwo + iterThree >= 4)
                            {
                                binSize[iterThree] = range[(iterTwo + iterThree) % 4] * minExponent * Math.Pow(10, iterOne + 1);
                            }
                            else
                            {
                                binSize[iterThree] = range[(iterTwo + iterThree) % 4] * minExponent * Math.Pow(10, iterOne);
                            }
                            found = true;
                        }
                    }
                }
            }

            for (iterOne = 0; iterOne < 4; iterOne++)
            {
                if (minv > 0)
                {
                    // minv == 0 takes the else branch: (int)(0 - .9999999) = 0, so it still
                    // floors.
                    newMin = binSize[iterOne] * (int)(minv / binSize[iterOne]);
                }
                else
                {
                    newMin = binSize[iterOne] * (int)(minv / binSize[iterOne] - .9999999);
                }

                newMax = newMin + intervalCount * binSize[iterOne];
                // If no candidate covers maxv, minv and maxv are left unchanged and intervalSize
                // stays at the raw step.
                if (newMax > maxv)
                {
                    minv = newMin;
                    maxv = newMax;
                    intervalSize = binSize[iterOne];
                    return;
                }
            }
        }
    }
}
