using CSharpFunctionalExtensions;
using DipsData.BearingData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.IntersectionData
{
    /// <summary>
    /// Enumerates every unordered pair of planes once, in the order i &lt; j, so n planes give
    /// n(n-1)/2 intersections.
    /// </summary>
    public class AllIntersectionsProvider<T> : IIntersectionsProvider<T> where T : Planar
    {
        private readonly Dictionary<T, int> _plane2Index;
        private readonly IList<T> _planeList;

        public AllIntersectionsProvider(IList<T> planeList)
        {
            _planeList = planeList;
            // With 0 or 1 planes this gives 0, so no pair exists.
            Count = _planeList.Count * (_planeList.Count - 1) / 2;
            _plane2Index = new Dictionary<T, int>(_planeList.Count);
            for (int i = 0; i < _planeList.Count; i++)
            {
                // Dictionary.Add throws on a duplicate plane, so the list must hold distinct
                // planes.
                _plane2Index.Add(_planeList[i], i);
            }
        }

        public int Count { get;}

        public IEnumerable<Maybe<Intersection<T>>> GetAllIntersections()
        {
            // The row-major order over i < j is the order that the index mapping below inverts.
            // Changing the loop breaks index lookups.
            for (int i = 0; i < _planeList.Count; i++)
            {
                for (int j = i + 1; j < _planeList.Count; j++)
                {
                    yield return Intersection<T>.Create(_planeList[i], _planeList[j]);
                }
            }
        }

        public Maybe<Intersection<T>> GetIntersectionFromPlanePair(T plane1, T plane2)
        {
            return Intersection<T>.Create(plane1, plane2);
        }

        /// <summary>
        /// Returns the intersection from the intersection index. This applies to all intersections of all planes
        /// in the list of planes.
        /// </summary>
        /// <param name="intersectionIndex"></param>
        /// <returns></returns>
        public Maybe<Intersection<T>> GetIntersectionFromIntersectionIndex(int intersectionIndex)
        {
            // Uses the dictionary count as n. It matches the list count only because duplicates
            // are rejected in the constructor.
            var planeIndices = getPlaneIndicesFromIntersectionIndex(intersectionIndex, _plane2Index.Count);

            var plane1 = _planeList[planeIndices.Item1];
            var plane2 = _planeList[planeIndices.Item2];

            return Intersection<T>.Create(plane1, plane2);
        }

        /// <summary>
        /// from https://math.stackexchange.com/questions/1631865/ordered-unique-pairs-indexing-from-0-n1/1633416#1633416,
        /// this function is a direct mapping from the indices of two planes to the index of their intersection.
        /// The intersection index corresponds directly to the list of all intersections when using the all intersections generator.
        /// 
        /// f(i,j) = (2n - i − 1)i/2 + (j − i − 1)
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static int getIntersectionIndexFromPlaneIndices(int i, int j, int n)
        {
            if (i >= j)
            {
                throw new ArgumentOutOfRangeException("Index i must be less than index j.");
            }
            // For example, n = 4, i = 1, j = 3 gives (8-1-1)*1/2 + 1 = 4. Pairs (0,1),(0,2),(0,3)
            // take 0..2 and (1,2) takes 3.
            return (2 * n - i - 1) * i / 2 + (j - i - 1);
        }

        /// <summary>
        /// From https://math.stackexchange.com/questions/1631865/ordered-unique-pairs-indexing-from-0-n1/1633416#1633416,
        /// this function is the inverse mapping of the one defined above (getIntersectionIndexFromPlaneIndices), i.e. it
        /// maps the intersection index to the indices of the planes that form the intersection. The intersection index corresponds 
        /// directly to the list of all intersections given by the all intersections generator.
        /// </summary>
        /// <param name="k"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static ValueTuple<int, int> getPlaneIndicesFromIntersectionIndex(int k, int n)
        {
            if (k < 0 || k >= n * (n - 1) / 2)
            {
                throw new ArgumentOutOfRangeException("Index k must be within the bounds of the total number of intersections.");
            }
            // Row i is the largest i whose starting offset is at most k. The truncating cast
            // floors it. For example, n = 4, k = 4 gives (7 - sqrt(49-32))/2 ≈ 1.44, so i = 1.
            int i = (int)((2d * n - 1d - Math.Sqrt((2d * n - 1d) * (2d * n - 1d) - 8d * k)) / 2d);
            // The column offset within row i, shifted by i+1. For example, k = 4, i = 1 gives 4 -
            // 3 + 2 = 3, so the pair is (1,3).
            int j = k - (2 * n - i - 1) * i / 2 + (i + 1);
            return (i, j);
        }
    }
}
