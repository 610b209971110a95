using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsStereonet.Drawing;

namespace Stereonet3D
{

    /// <summary>
    /// Converts analysis window boundaries into polylines that can be drawn, splitting any outline
    /// that crosses the horizon so that no segment jumps between hemispheres.
    /// </summary>
    public static class WindowDrawing3D
        {
            /// <summary>
            /// Returns an empty list when the window yields no samples. Curved windows are handled
            /// first; every other window falls back to a hemisphere split, or to one strip that is
            /// closed for circular windows.
            /// </summary>
            public static List<List<TrendPlunge>> BuildPolylinesForWindow(IPoleWindow window, int sampleCount = 1000)
            {
                // Small-circle / great-circle boundary
                WindowDrawing.GetWindowGeneric(window, sampleCount, out IList<TrendPlunge> boundaryPoints);

                var result = new List<List<TrendPlunge>>(6);
                // Guards against a null or empty sample list. The caller then receives no pieces
                // instead of an exception.
                if (boundaryPoints is null || boundaryPoints.Count is 0)
                    return result;

                // Curved windows need connector arcs as well as the split pieces, so they must be
                // handled before the generic wrapping test below.
                if (window is CurvedWindow)
                {
                    // Normalize to List once
                    var pts = boundaryPoints as List<TrendPlunge> ?? boundaryPoints.ToList();

                    // Decide topology:
                    // - Wrapping arc: touches both hemispheres
                    // - No wrap: constant-hemisphere arc
                    var (wraps, wrapSeamIndex, nEff) = AnalyzeCurvedBoundary(pts);

                    if (wraps)
                    {
                        // Wrapping arc: split by hemisphere + meridian connectors
                        return BuildCurvedWindowWrapping(pts);
                    }

                    // Non-wrapping arc on a single hemisphere:
                    // Build exactly two pieces [0..k] and [k+1..nEff-1], then connect endpoints along a
                    // pair of great circles chosen by trend proximity.
                    return BuildCurvedWindowNonWrapping(pts, nEff, wrapSeamIndex);
                }

                // A boundary that has samples clearly above and clearly below the horizon is split
                // into pieces. Without this, one strip would cut straight through the sphere.
                if (NeedsWrapping(boundaryPoints))
                {
                    var pieces = SplitByHemisphere(boundaryPoints);

                    for (int i = 0; i < pieces.Count; i++)
                    {
                        var piece = pieces[i];
                        // Pieces with fewer than two points cannot form a line segment, so they
                        // are skipped.
                        if (piece.Count < 2)
                            continue;

                        result.Add(piece);
                    }
                    return result;
                }


                // Close the circular loop explicitly so that it is drawn as a closed line strip.
                if (window is CircularWindow)
                {
                    // This mutates the list returned by GetWindowGeneric. Repeating the first
                    // sample closes the loop only because this point is reached once per call.
                    if (boundaryPoints.Count > 0)
                        boundaryPoints.Add(boundaryPoints[0]);
                }

                // When the boundary is already a List it is reused as is, so the caller shares the
                // window's sample list.
                result.Add(boundaryPoints as List<TrendPlunge> ?? boundaryPoints.ToList());
                return result;

            }

            // ---------------------------------------------------------------------
            // Local helpers
            // ---------------------------------------------------------------------

            private static void AddIfNonDegenerate(List<List<TrendPlunge>> outList, List<TrendPlunge> candidate)
            {
                // A line strip needs at least two vertices. Empty connector results signal "no
                // connector" and are dropped here.
                if (candidate.Count >= 2)
                    outList.Add(candidate);
            }

            /// <summary>
            /// Returns true only if some plunge exceeds +epsilon and some other plunge is below
            /// -epsilon. Samples inside the ±1e-6 band count as neither, so a boundary that only
            /// grazes the horizon does not wrap.
            /// </summary>
            private static bool NeedsWrapping(IList<TrendPlunge> points, double epsilon = 1e-06)
            {
                bool hasPositive = false;
                bool hasNegative = false;

                for (int i = 0; i < points.Count; i++)
                {
                    double plunge = points[i].Plunge;
                    if (plunge > epsilon)
                        hasPositive = true;
                    else if (plunge < -epsilon)
                        hasNegative = true;

                    // Exits early once both signs have been seen, because the remaining samples
                    // cannot change the result.
                    if (hasPositive && hasNegative)
                        return true;
                }

                return false;
            }

            private static List<List<TrendPlunge>> SplitByHemisphere(IList<TrendPlunge> points)
            {
                var outList = new List<List<TrendPlunge>>();
                if (points.Count == 0)
                    return outList;

                int count = points.Count;
                // When the last sample repeats the first, the loop closure is dropped so that the
                // final piece does not end on a point from the opposite side.
                if (count >= 2 && AreSameBearing(points[0], points[count - 1], absoluteTolerance: 1e-8))
                    count--; // drop the duplicate closing sample

                int i = 0;
                while (i < count)
                {
                    // Plunge exactly 0 counts as the upper (+1) side here. This differs from
                    // NeedsWrapping, which uses an epsilon band.
                    var piece = new List<TrendPlunge>();

                    // Determine sign for this hemisphere segment
                    int seg = points[i].Plunge < 0.0 ? -1 : +1;

                    // Start the piece at the current point
                    piece.Add(points[i]);
                    i++;

                    // Consume all subsequent points of the same hemisphere
                    for (; i < count; i++)
                    {
                        int s = points[i].Plunge < 0.0 ? -1 : +1;
                        // The point that crosses is not added to this piece; it becomes the first
                        // point of the next piece, so the two pieces share no vertex.
                        if (s != seg)
                            break; // Hemisphere crossing here – this point starts the next piece
                        piece.Add(points[i]);
                    }

                    // Single-point runs, such as one stray sample across the horizon, are
                    // discarded.
                    if (piece.Count >= 2)
                        outList.Add(piece);
                }

                return outList;
            }

            private static bool AreSameBearing(
                TrendPlunge a,
                TrendPlunge b,
                double absoluteTolerance = 1.0e-8)
            {
                // Trends are compared directly with no wrap at 360, so 0 and 360 count as
                // different bearings.
                double dTrend = Math.Abs(a.Trend - b.Trend);
                double dPlunge = Math.Abs(a.Plunge - b.Plunge);

                // Enforce identical angles by definition (within epsilon robustness)
                return dTrend <= absoluteTolerance && dPlunge <= absoluteTolerance;
            }

            /// <summary>
            /// Builds steps+1 samples from start down to the horizon with the trend held fixed.
            /// With steps = 64 and plunge 30, the samples are 30, 29.53, … 0.
            /// </summary>
            private static List<TrendPlunge> BuildMeridianConnectorToHorizon(
                TrendPlunge start,     // must have plunge > 0 for meaningful vertical arc to 0
                int steps = 64)
            {
                // Vertical arc along the meridian (trend stays),
                // p(t) = (trend, plunge * (1 - t)) for t in [0,1] -> endpoint on horizon (0)
                var pts = new List<TrendPlunge>(steps + 1);

                // Nothing is drawn for a start on or below the horizon, because the connector only
                // runs downward to plunge 0.
                if (start.Plunge <= 0.0) // already at/below horizon
                    return pts;          // empty -> will be filtered out by caller

                double trendJ = start.Trend;
                double plungeI = start.Plunge;

                for (int k = 0; k <= steps; k++)
                {
                    double t = (double)k / steps;
                    double plunge = plungeI * (1.0 - t);  // reaches exactly 0 at t = 1
                    pts.Add(new TrendPlunge(trendJ, plunge));
                }
                return pts;
            }

            private static List<TrendPlunge> BuildGreatCircleConnectorBetween(
                TrendPlunge a,
                TrendPlunge b,
                int steps = 64)
            {
                var outPts = new List<TrendPlunge>(steps + 1);

                // Coincident endpoints return an empty list, which the caller then drops. This
                // avoids a zero-length great-circle segment.
                if (AreSameBearing(a, b))
                    return outPts; // caller filters out

                var p = PlaneDrawing.GetGreatCircleSphericalPointSegment(a, b);
                for (int k = 0; k <= steps; k++)
                {
                    double t = (double)k / steps;
                    outPts.Add(p(t));
                }

                return outPts;
            }


            /// <summary>
            /// Determines whether a **curved** boundary arc wraps the bottom and, if not, which
            /// sample index is the neighbor with the largest absolute plunge jump (the “seam” for
            /// non-wrapping arcs). The returned `nEff` is the effective loop length, dropping a
            /// duplicate closing sample when the arc is written as (0..nEff-1, 0).
            /// </summary>
            /// <param name="points">Curved boundary samples.</param>
            /// <returns>
            /// A tuple:
            /// - `wraps`: true if the arc touches both hemispheres
            /// - `wrapSeamIndex`: when non-wrapping, the index `k` in [0..nEff-2] of the
            ///    neighbor pair that has the maximum |Plunges(k+1) - Plunges(k)|
            /// - `nEff`: effective loop length after removing duplicate last sample if present
            /// </returns>
            private static (bool wraps, int wrapSeamIndex, int nEff) AnalyzeCurvedBoundary(List<TrendPlunge> points)
            {
                // nEff excludes a duplicate closing sample, so the seam search does not see a
                // spurious zero-delta last pair.
                int nEff = points.Count;
                if (nEff >= 2 && AreSameBearing(points[0], points[nEff - 1]))
                    nEff--; // treat [0..nEff-2] as the loop

                bool hasPositive = false, hasNegative = false;
                // When every adjacent delta is 0, the seam stays at index 0.
                int bestSeam = 0;
                double bestDelta = 0.0;

                const double eps = 1e-6; // tiny band to decide “touches” a hemisphere

                for (int i = 0; i < nEff; i++)
                {
                    double p = points[i].Plunge;

                    if (p > eps) hasPositive = true;
                    else if (p < -eps) hasNegative = true;

                    // neighbor delta to find the seam for a non-wrapping arc
                    if (i + 1 < nEff)
                    {
                        double d = Math.Abs(points[i + 1].Plunge - points[i].Plunge);
                        if (d > bestDelta) { bestDelta = d; bestSeam = i; }
                    }

                    // Once wrapping is proven the loop stops, so bestSeam only reflects the
                    // samples visited up to that point. It is used only when there is no wrap.
                    if (hasPositive && hasNegative)
                        break;
                }

                bool wraps = hasPositive && hasNegative;
                return (wraps, bestSeam, nEff);
            }

            /// <summary>
            /// Builds polylines for a **curved** boundary arc that does **not** wrap the bottom.
            /// Strategy:
            /// 1) Cut the effective loop at the point of maximum adjacent plunge jump (the seam),
            ///    producing exactly two arcs: [0..k] and [k+1..nEff-1].
            /// 2) For each arc, connect its **endpoints** using a great-circle segment sampled by
            ///    `GetGreatCircleSphericalPointSegment(...)`.
            /// 3) From the two candidate endpoint pairings ( (A,A′),(B,B′) vs (A,B′),(B,A′) ),
            ///    choose the one in which A is paired with the endpoint of closer trend.
            /// </summary>
            /// <param name="points">Curved boundary samples in order [0..N-1].</param>
            /// <param name="nEff">Effective loop length after dropping a duplicate last sample.</param>
            /// <param name="seamIndex">
            /// Index k in [0..nEff-2] identifying the largest adjacent plunge jump
            /// (between `k` and `k+1`); the arc cut will be [0..k] and [k+1..nEff-1].
            /// </param>
            private static List<List<TrendPlunge>> BuildCurvedWindowNonWrapping(
                List<TrendPlunge> points,
                int nEff,
                int seamIndex)
            {
                var outList = new List<List<TrendPlunge>>(4);

                // Ensure we actually have something meaningful
                if (nEff < 4)
                {
                    // Degenerate: add whatever we have
                    outList.Add(points.Take(nEff).ToList());
                    return outList;
                }

                // -------- 1) Force exactly two arcs via the seam (max adjacent plunge jump) --------
                // Arc A: [0..k]
                var arcA = new List<TrendPlunge>(seamIndex + 1);
                // If the seam is 0, arcA holds one point. It is then not added, but its single
                // point still serves as both of its endpoints for the connectors.
                for (int i = 0; i <= seamIndex; i++)
                    arcA.Add(points[i]);

                // Arc B: [k+1..nEff-1]
                var arcB = new List<TrendPlunge>(nEff - (seamIndex + 1));
                for (int i = seamIndex + 1; i < nEff; i++)
                    arcB.Add(points[i]);

                AddIfNonDegenerate(outList, arcA);
                AddIfNonDegenerate(outList, arcB);

                // Endpoints
                var A = arcA[0];
                var AB = arcA[arcA.Count - 1];
                var Aprime = arcB[0];
                var AB_ = arcB[arcB.Count - 1];

                // -------- 2) Pair bridges by trend proximity --------
                double d_A_vs_Ap = Math.Abs(Math.IEEERemainder(A.Trend - Aprime.Trend, 2 * Math.PI));
                double d_A_vs_AB_ = Math.Abs(Math.IEEERemainder(A.Trend - AB_.Trend, 2 * Math.PI));

                // Trends (in radians) are compared with wrapping at a full turn, so endpoints near
                // north pair across the shorter way.
                if (d_A_vs_Ap <= d_A_vs_AB_)
                {
                    // Pair A->A′ and B->B′
                    AddIfNonDegenerate(outList, BuildGreatCircleConnectorBetween(A, Aprime));
                    AddIfNonDegenerate(outList, BuildGreatCircleConnectorBetween(AB, AB_));
                }
                else
                {
                    // Pair A->B′ and B->A′
                    AddIfNonDegenerate(outList, BuildGreatCircleConnectorBetween(A, AB_));
                    AddIfNonDegenerate(outList, BuildGreatCircleConnectorBetween(AB, Aprime));
                }

                return outList;
            }

            /// <summary>
            /// Emits the hemisphere pieces, then vertical connectors from the endpoints of the
            /// first upper piece and of the first lower piece down to the horizon.
            /// </summary>
            private static List<List<TrendPlunge>> BuildCurvedWindowWrapping(
               List<TrendPlunge> points)
            {
                var outList = new List<List<TrendPlunge>>(6);

                // split into hemisphere pieces, then add meridian connectors
                var pieces = SplitByHemisphere(points);
                for (int i = 0; i < pieces.Count; i++)
                {
                    var piece = pieces[i];
                    if (piece.Count < 2) continue;
                    outList.Add(piece);
                }

                // crossing endpoints on horizon (orientation-invariant)
                List<TrendPlunge> topBoundary = null;
                List<TrendPlunge> bottomBoundary = null;

                for (int i = 0; i < pieces.Count; i++)
                {
                    var seg = pieces[i];
                    if (seg.Count == 0) continue;

                    // A piece whose first sample has plunge 0 is classified as upper, in line with
                    // SplitByHemisphere.
                    if (seg[0].Plunge >= 0.0)
                    {
                        if (topBoundary == null) topBoundary = seg;
                    }
                    else
                    {
                        if (bottomBoundary == null) bottomBoundary = seg;
                    }
                }

                if (topBoundary != null && topBoundary.Count > 0)
                {
                    AddIfNonDegenerate(outList, BuildMeridianConnectorToHorizon(topBoundary[0]));
                    AddIfNonDegenerate(outList, BuildMeridianConnectorToHorizon(topBoundary[topBoundary.Count - 1]));
                }
                if (bottomBoundary != null && bottomBoundary.Count > 0)
                {
                    // Lower-hemisphere endpoints are reversed so their plunge becomes positive.
                    // The connector is then built on the opposite trend.
                    var r0 = bottomBoundary[0].ReverseDirection();
                    var r1 = bottomBoundary[bottomBoundary.Count - 1].ReverseDirection();

                    // After reversal, endpoints that do not lie above the horizon are skipped,
                    // because BuildMeridianConnectorToHorizon would return empty for them anyway.
                    if (r0.Plunge > 0.0)
                        AddIfNonDegenerate(outList, BuildMeridianConnectorToHorizon(r0));

                    if (r1.Plunge > 0.0)
                        AddIfNonDegenerate(outList, BuildMeridianConnectorToHorizon(r1));
                }

                return outList;
            }


        }
}
