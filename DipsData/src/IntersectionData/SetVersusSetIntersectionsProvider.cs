/*
 * Enumerates every intersection between a plane of the first list and a plane of the second, m·n
 * in all. They are numbered row by row, so index k = i·n + j pairs plane i of the first list with
 * plane j of the second. GetAllIntersections yields them in that same order, so a position in the
 * enumeration maps back to its plane pair.
 */
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.IntersectionData
{
    public class SetVersusSetIntersectionsProvider<T> : IIntersectionsProvider<T> where T : Planar
    {
        private readonly Dictionary<T, int> _plane2Index2;
        private readonly IList<T> _planeList1;
        private readonly IList<T> _planeList2;
        private readonly Dictionary<T, int> _plane2Index1;

        public SetVersusSetIntersectionsProvider(IList<T> planeList1, IList<T> planeList2)
        {
            _planeList1 = planeList1;
            _planeList2 = planeList2;
            // An empty list on either side gives a Count of 0.
            Count = _planeList1.Count * _planeList2.Count;
            // Maps each plane to its position in its list; Dictionary.Add throws if a list holds
            // the same plane twice.
            _plane2Index1 = new Dictionary<T, int>(_planeList1.Count);
            for (int i = 0; i < _planeList1.Count; i++)
            {
                _plane2Index1.Add(_planeList1[i], i);
            }
            _plane2Index2 = new Dictionary<T, int>(_planeList2.Count);
            for (int i = 0; i < _planeList2.Count; i++)
            {
                _plane2Index2.Add(_planeList2[i], i);
            }
        }

        public int Count { get; }

        public IEnumerable<Maybe<Intersection<T>>> GetAllIntersections()
        {
            for (int i = 0; i < _planeList1.Count; i++)
            {
                for (int j = 0; j < _planeList2.Count; j++)
                {
                    // Pairs without an intersection vector still yield None, which keeps each
                    // position aligned with its index.
                    yield return Intersection<T>.Create(_planeList1[i], _planeList2[j]);
                }
            }
        }

        public Maybe<Intersection<T>> GetIntersectionFromPlanePair(T plane1, T plane2)
        {
            return Intersection<T>.Create(plane1, plane2);
        }

        /// <summary>
        /// Returns the intersection from the intersection index. This applies only to intersections
        /// between planes of the first and second lists.
        /// </summary>
        /// <param name="intersectionIndex"></param>
        /// <returns></returns>
        public Maybe<Intersection<T>> GetIntersectionFromIntersectionIndex(int intersectionIndex)
        {
            var planeIndices = getPlaneIndicesFromIntersectionIndex(intersectionIndex, _planeList1.Count, _planeList2.Count);

            var plane1 = _planeList1[planeIndices.Item1];
            var plane2 = _planeList2[planeIndices.Item2];

            return Intersection<T>.Create(plane1, plane2);
        }

        private static int getIntersectionIndexFromPlaneIndices(int i, int j, int m, int n)
        {
            if (i < 0 || i >= m || j < 0 || j >= n)
            {
                throw new ArgumentOutOfRangeException("Indices i and j must be within the bounds of their respective lists.");
            }
            // For example, with n = 4 the pair (2,1) maps to 2·4 + 1 = 9.
            return i * n + j;
        }

        private static ValueTuple<int, int> getPlaneIndicesFromIntersectionIndex(int k, int m, int n)
        {
            // Bounds are checked first, and this check rejects every k when either list is empty.
            if (k < 0 || k >= m * n)
            {
                throw new ArgumentOutOfRangeException("Index k must be within the bounds of the total number of intersections.");
            }
            // Inverts the row-major mapping: with n = 4, k = 9 gives i = 2 and j = 9 − 8 = 1.
            int i = k / n; 
            int j = k - i * n; 
            return (i, j);
        }
    }
}
