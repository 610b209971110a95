/*
 * Checks and tidies a window polygon drawn on the sphere, whose vertices are trend/plunge
 * directions and whose edges are great-circle arcs. GetFirstSelfIntersectionWithIndices tests
 * pairs of edges that share no endpoint with TryGetArcIntersection, which in turn relies on
 * IsPointOnArc. The returned crossing and its edge indices feed GetSimplifiedClosedWindowPolygon,
 * which keeps only the loop between the crossing edges. IsValidPolygon and
 * RemoveNeighbouringCoincidentPoints deal with degenerate vertex lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using DipsData.BearingData;

namespace DipsData.FeatureAnalysis
{
    public static class WindowValidator
    {
        /// <summary>
        /// Records where two edges cross. Edge k runs from vertex k to vertex k + 1, wrapping to
        /// vertex 0 in a closed polygon.
        /// </summary>
        public class SphericalIntersection
        {
            public SphericalIntersection(TrendPlunge point, int edgeAIndex, int edgeBIndex)
            {
                Point = point;
                EdgeAIndex = edgeAIndex;
                EdgeBIndex = edgeBIndex;
            }

            public TrendPlunge Point { get; }
            public int EdgeAIndex { get; }
            public int EdgeBIndex { get; }
        }

        public static Maybe<SphericalIntersection> GetFirstSelfIntersectionWithIndices(
            IList<TrendPlunge> windowPolygon, bool isClosed)
        {
            int n = windowPolygon.Count;
            // With three or fewer vertices, every pair of edges shares an endpoint, so no crossing
            // can be found.
            if (n < 4)
            {
                return Maybe<SphericalIntersection>.None;
            }

            for (int i = 0; i < n; i++)
            {
                int i1 = (i + 1) % n;  // End of segment i
                // An open polygon has no closing edge from the last vertex back to the first, so
                // both loops stop one edge short.
                if (!isClosed && i + 1 >= windowPolygon.Count)
                {
                    break;
                }

                Vector3D a1 = windowPolygon[i].GetVector3D();
                Vector3D a2 = windowPolygon[i1].GetVector3D();

                for (int j = 0; j < n; j++)
                {
                    int j1 = (j + 1) % n;  // End of segment j
                    if (!isClosed && j + 1 >= windowPolygon.Count)
                    {
                        break;
                    }

                    // Skip if segments share an endpoint
                    if (i == j || i == j1 || i1 == j)
                    {
                        continue;
                    }

                    Vector3D b1 = windowPolygon[j].GetVector3D();
                    Vector3D b2 = windowPolygon[j1].GetVector3D();

                    if (TryGetArcIntersection(a1, a2, b1, b2, out Vector3D? intersection))
                    {
                        if (intersection.HasValue)
                        {
                            TrendPlunge intersectionPoint = TrendPlunge.GetTrendPlungeFromVector3D(intersection.Value);
                            return new SphericalIntersection(intersectionPoint, i, j);
                        }
                    }
                }
            }

            return Maybe<SphericalIntersection>.None;
        }

        private static bool TryGetArcIntersection(
            Vector3D a1, Vector3D a2,
            Vector3D b1, Vector3D b2,
            out Vector3D? intersection,
            double tolerance = 1e-10)
        {
            intersection = null;

            // Normalize all arc endpoints first
            a1 = a1.Normalize();
            a2 = a2.Normalize();
            b1 = b1.Normalize();
            b2 = b2.Normalize();

            // Check if any arc is too short
            if ((a2 - a1).Length() < tolerance || (b2 - b1).Length() < tolerance)
            {
                return false;
            }

            // Get the two planes' normal vectors
            Vector3D n1 = (a1.Cross(a2)).Normalize();
            Vector3D n2 = (b1.Cross(b2)).Normalize();

            // If planes are parallel (including anti-parallel), there's no unique intersection
            if (Math.Abs(n1.Dot(n2)) > 1 - tolerance)
            {
                return false;
            }

            // Find potential intersection points
            Vector3D pointA = (n1.Cross(n2)).Normalize();
            Vector3D pointB = -1 * pointA;

            // Check if either intersection point lies on both arcs
            if (IsPointOnArc(a1, a2, pointA) && IsPointOnArc(b1, b2, pointA))
            {
                intersection = pointA;
                return true;
            }
            else if (IsPointOnArc(a1, a2, pointB) && IsPointOnArc(b1, b2, pointB))
            {
                intersection = pointB;
                return true;
            }

            return false;
        }

        public static bool IsPointOnArc(Vector3D start, Vector3D end, Vector3D point, double tolerance = 1e-6)
        {
            // Normalize vectors
            start = start.Normalize();
            end = end.Normalize();
            point = point.Normalize();

            // Check if point lies on the great circle plane
            Vector3D planeN = (start.Cross(end)).Normalize();
            if (Math.Abs(point.Dot(planeN)) > tolerance)
            {
                return false;
            }

            // Check if angles sum correctly
            double totalAngle = Vector3D.MeasureAngle(start, end, false);
            // A zero-angle arc defines no span, so no point is accepted on it.
            if (totalAngle == 0)
            {
                return false;
            }
            double angle1 = Vector3D.MeasureAngle(start, point, false);
            double angle2 = Vector3D.MeasureAngle(point, end, false);
            
            // A point between start and end splits the arc angle exactly, while a point beyond
            // either end makes angle1 + angle2 exceed it. The difference is taken relative to the
            // arc angle, so the tolerance scales with the arc.
            return Math.Abs(angle1 + angle2 - totalAngle) / totalAngle < tolerance;
        }

        public static List<TrendPlunge> GetSimplifiedClosedWindowPolygon(IList<TrendPlunge> windowPolygon, SphericalIntersection intersectionInfo)
        {
            // The crossing point becomes the first vertex, replaced by ReverseDirection() when its
            // plunge is below zero.
            List<TrendPlunge> simplifiedPoints = new List<TrendPlunge>() {
                intersectionInfo.Point.PlungeBearing < PlungeBearing.ANGLE_0 ? intersectionInfo.Point.ReverseDirection() : intersectionInfo.Point
            };

            // Keeps vertices EdgeAIndex + 1 through EdgeBIndex, from the end of the first crossing
            // edge to the start of the second. For example, crossing edges 1 and 4 give [X, p2,
            // p3, p4]. If EdgeBIndex is not above EdgeAIndex, only X is returned.
            for (int i = intersectionInfo.EdgeAIndex + 1; i <= intersectionInfo.EdgeBIndex; i++)
            {
                simplifiedPoints.Add(windowPolygon[i]);
            }

            return simplifiedPoints;
        }

        public static bool IsValidPolygon(IList<TrendPlunge> windowPolygon)
        {
            // Distinct uses TrendPlunge equality, so [A, B, A, B] fails despite having four
            // entries.
            return windowPolygon.Count >= 3 && windowPolygon.Distinct().Count() >= 3; // after removing duplicates, require 3 points to define a window.
        }

        public static List<TrendPlunge> RemoveNeighbouringCoincidentPoints(IList<TrendPlunge> windowPolygon)
        {
            if (windowPolygon.Count == 0)
            {
                return new List<TrendPlunge>();
            }

            List<TrendPlunge> sanitisedPoints = new List<TrendPlunge>();

            for (int i = 0; i < windowPolygon.Count; i++)
            {
                TrendPlunge current = windowPolygon[i];
                // Example: [A, A, B, A] keeps the second A and B, giving [A, B]. A single point
                // equals itself as its own successor, so it yields an empty list.
                TrendPlunge next = windowPolygon[(i + 1) % windowPolygon.Count];
                
                // Compares values, so equal but separate instances count as coincident. Each
                // point is compared with its successor, and the last with the first.
                if (!current.Equals(next))
                {
                    sanitisedPoints.Add(current);
                }
            }

            return sanitisedPoints;
        }
    }
}
