using DipsData.BearingData;
using DipsData.BinningStrategy;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.IntersectionData
{
    public static class CachedBinnedIntersections
    {
        /// <summary>
        /// Averages intersection vectors per bin, weighted by quantity. Only bins with a positive
        /// total appear in the result.
        /// </summary>
        public static List<VectorBearing> GetBinnedIntersections(IEnumerable<Intersection<Planar>> intersections, ISphericalBinningStrategy<int> binningStrategy)
        {
            var vecArr = new aggregateHelper[binningStrategy.GetBinCount()];

            // Intersections with zero or negative quantity are skipped, so their bins stay empty
            // and are dropped.
            foreach(var intersection in intersections.Where(tp => tp.Quantity > 0))
            {
                var bin = binningStrategy.GetBin(intersection);
                // A ref to the array element, so Add changes the struct in place rather than a
                // copy.
                ref aggregateHelper vec = ref vecArr[bin];

                var vec3d = intersection.GetVector3D();
                // The vector components are scaled by quantity, and the quantity total goes into the
                // divisor below.
                vec.Add(vec3d.X * intersection.Quantity, vec3d.Y * intersection.Quantity, vec3d.Z * intersection.Quantity, intersection.Quantity, intersection.GetQuantity(true));
            }
            var computedResult = new List<VectorBearing>(4096);
            // Each mean is the component sum over qSum. The third value is the weighted quantity
            // divided by the plain quantity, so it is the mean weight per unit quantity.
            var resultVec = vecArr.Where(x => x.qSum > 0.0)
                .Select(x => new VectorBearing(new Vector3D(x.vecSumX / x.qSum, x.vecSumY / x.qSum, x.vecSumZ / x.qSum), x.qSum, x.qWSum / x.qSum));

            computedResult.AddRange(resultVec);
            return computedResult;
        }

        /// <summary>
        /// This data structure is used for helping to compute the binning of all intersections of all planes.
        /// It is a mutable struct so that bins can be accumulated in place without copies,
        /// which keeps both computation time and memory footprint low.
        /// </summary>
        private struct aggregateHelper
        {
            public double vecSumX = 0d;
            public double vecSumY = 0d;
            public double vecSumZ = 0d;
            public double qSum = 0d;
            public double qWSum = 0d;
            public aggregateHelper()
            {
            }

            public void Add(double vecSumX, double vecSumY, double vecSumZ, double qSum, double qWSum)
            {
                this.vecSumX += vecSumX;
                this.vecSumY += vecSumY;
                this.vecSumZ += vecSumZ;
                this.qSum += qSum;
                this.qWSum += qWSum;
            }
        }
    }
    
}
