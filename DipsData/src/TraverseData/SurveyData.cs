/*
 * Turns survey readings, each a bearing plus a distance along the hole, into a desurveyed polyline
 * of 3D vertices carrying cumulative distance. The polyline is built once, in the constructor. The
 * endpoint method applies each reading's bearing up to the next reading, while the midpoint method
 * centers each bearing on its reading. ComputeLocation interpolates along the vertices and
 * extrapolates past either end, GetSegmentTrendPlunge returns the bearing for a distance, and
 * GetPolylineBetweenDistances samples the vertices in a range. ValidateSurveyFile checks the
 * ordering rules the builders assume.
 */
using DipsData.BearingData;

namespace DipsData.TraverseData;

public class SurveyData
{
    public SurveyData(eDesurveyOption desurveyOption, Vector3D collarLocation, IList<SurveyDataPoint> surveyFile)
    {
        DesurveyOption = desurveyOption;
        CollarLocation = collarLocation;
        SurveyFile = surveyFile.ToList();

        // The stored readings and option must be set before this runs. An empty reading list makes
        // either builder index element 0 and throw here.
        DesurveyTraversePath = computeTraversePath().ToList();
    }

    public Vector3D CollarLocation { get; }
    public IReadOnlyList<SurveyDataPoint> SurveyFile { get; }
    public eDesurveyOption DesurveyOption { get; }
    public IReadOnlyList<DeSurveyDataPoint> DesurveyTraversePath { get; }

    /// <summary>
    /// Last() throws on an empty path.
    /// </summary>
    public double TraverseLength => DesurveyTraversePath.Last().Distance;

    private IList<DeSurveyDataPoint> computeTraversePath()
    {
        //Special case for 1-pt segment
        if (SurveyFile.Any() && SurveyFile.Count < 2)
        {
            // A single reading gives a straight segment from the collar of that reading's
            // distance; the end point lies that distance along the reading's bearing.
            return new List<DeSurveyDataPoint>
            {
                new(CollarLocation, SurveyFile.First().Bearing, 0),
                new(CollarLocation + SurveyFile.First().Distance * SurveyFile.First().Bearing.GetVector3D(), SurveyFile.First().Bearing, SurveyFile.First().Distance),
            };
        }

        // Any option other than LINEAR_ENDPOINTS, which here means LINEAR_MIDPOINTS, takes the
        // midpoint path.
        if (DesurveyOption != eDesurveyOption.LINEAR_ENDPOINTS)
        {
            return computeTraversePathLinearAtMidPoints(CollarLocation, SurveyFile);
        }

        return computeTraversePathLinearAtEndPoints(CollarLocation, SurveyFile);
    }

    /// <summary>
    /// Produces N vertices for N readings, and the step from reading i to i+1 follows bearing i.
    /// For example, readings at 0 (east) and 10 (north) put vertex 1 at collar + 10·east, and that
    /// vertex carries the north bearing.
    /// </summary>
    private static IList<DeSurveyDataPoint> computeTraversePathLinearAtEndPoints(
        Vector3D collarLocation,
        IReadOnlyList<SurveyDataPoint> surveyFile)
    {
        var result = new List<DeSurveyDataPoint>(surveyFile.Count)
        {
            new(collarLocation, surveyFile[0].Bearing, 0)
        };

        var totalDist = 0.0;

        var currentPt = collarLocation;

        for (var i = 0; i < surveyFile.Count - 1; i++)
        {
            var unitLocation_i = surveyFile[i].Bearing.GetVector3D();
            var extensionDist_i = surveyFile[i + 1].Distance - surveyFile[i].Distance;
            currentPt += extensionDist_i * unitLocation_i;
            totalDist += extensionDist_i;
            result.Add(new DeSurveyDataPoint(currentPt, surveyFile[i + 1].Bearing, totalDist));
        }

        return result;
    }

    /// <summary>
    /// Produces N+1 vertices, and each reading's bearing covers half the gap before it and half the
    /// gap after it. For example, readings at 0, 10 and 30 give steps of 5, 5+10 = 15 and 10, for a
    /// total of 30. Needs at least two readings.
    /// </summary>
    private static IList<DeSurveyDataPoint> computeTraversePathLinearAtMidPoints(
        Vector3D collarLocation,
        IReadOnlyList<SurveyDataPoint> surveyFile)
    {
        var result = new List<DeSurveyDataPoint>(surveyFile.Count + 1)
        {
            new(collarLocation, surveyFile[0].Bearing, 0)
        };

        var totalDist = 0.0;

        var currentPt = collarLocation;

        {
            //Special case for i=0 because there is no previous segment:
            {
                // The first step covers half the first gap along the first bearing.
                var unitLocation_0 = surveyFile[0].Bearing.GetVector3D();
                var extensionDist_1 = (surveyFile[1].Distance - surveyFile[0].Distance) / 2;
                currentPt += extensionDist_1 * unitLocation_0;
                totalDist += extensionDist_1;
                result.Add(new DeSurveyDataPoint(currentPt, surveyFile[1].Bearing, totalDist));
            }

            //General case for i=1 to i=N-2
            for (var i = 1; i < surveyFile.Count - 1; i++)
            {
                // Spans half of the previous gap plus half of the next gap along bearing i.
                var unitLocation_i = surveyFile[i].Bearing.GetVector3D();
                var extensionDist_i = (surveyFile[i].Distance - surveyFile[i - 1].Distance) / 2 +
                                      (surveyFile[i + 1].Distance - surveyFile[i].Distance) / 2;
                currentPt += extensionDist_i * unitLocation_i;
                totalDist += extensionDist_i;
                result.Add(new DeSurveyDataPoint(currentPt, surveyFile[i + 1].Bearing, totalDist));
            }
        }

        ////Special case for i=N-1. Only apply if N > 1.
        {
            // The final step covers half the last gap along the last bearing, so the path ends at
            // the last reading's distance.
            var unitLocation_i = surveyFile[^1].Bearing.GetVector3D();
            var extensionDist_i = (surveyFile[^1].Distance - surveyFile[^2].Distance) / 2;
            currentPt += extensionDist_i * unitLocation_i;
            totalDist += extensionDist_i;
            result.Add(new DeSurveyDataPoint(currentPt, surveyFile[^1].Bearing, totalDist));
        }

        return result;
    }

    public Vector3D ComputeLocation(double distance)
    {
        if (distance == 0)
        {
            return CollarLocation;
        }

        if (distance < 0)
        {
            //extrapolate before collar.
            var fraction = distance / (DesurveyTraversePath[1].Distance - DesurveyTraversePath[0].Distance);
            return DesurveyTraversePath[0].Location + fraction * (DesurveyTraversePath[1].Location - DesurveyTraversePath[0].Location);
        }

        if (distance > TraverseLength)
        {
            //extrapolate beyond EOH.
            var d = distance - TraverseLength;
            // Continues straight along the last vertex's bearing.
            var unitLocationNeg1 = DesurveyTraversePath[^1].Bearing.GetVector3D();
            return DesurveyTraversePath[^1].Location + d * unitLocationNeg1;
        }
        {
            // Scans for the first segment whose closed interval contains the distance. A shared
            // vertex matches the earlier segment, which gives the same point either way.
            for (var i = 0; i < DesurveyTraversePath.Count - 1; i++)
            {
                var extensionDist_i = DesurveyTraversePath[i + 1].Distance - DesurveyTraversePath[i].Distance;
                if (distance >= DesurveyTraversePath[i].Distance && distance <= DesurveyTraversePath[i + 1].Distance)
                {
                    var alpha = (distance - DesurveyTraversePath[i].Distance) / extensionDist_i;
                    return DesurveyTraversePath[i].Location + alpha * (DesurveyTraversePath[i + 1].Location - DesurveyTraversePath[i].Location);
                }
            }
        }

        // Reached only when nothing matched, such as for a NaN distance, where every comparison is
        // false.
        return Vector3D.Origin;
    }

    public Linear GetSegmentTrendPlunge(double distance)
    {
        if (distance < 0)
        {
            return DesurveyTraversePath[0].Bearing;
        }

        if (distance > TraverseLength)
        {
            // In both builders, the vertex at index N−1 carries the last reading's bearing.
            return DesurveyTraversePath[SurveyFile.Count - 1].Bearing;
        }

        for (var i = 0; i < DesurveyTraversePath.Count - 1; i++)
        {
            if (distance >= DesurveyTraversePath[i].Distance && distance <= DesurveyTraversePath[i + 1].Distance)
            {
                // The segment index selects the reading whose bearing the builders applied along
                // that segment.
                return SurveyFile[i].Bearing;
            }
        }

        return new Linear(TrendBearing.ANGLE_0, PlungeBearing.ANGLE_0);
    }

    /// <summary>
    /// One reading: a bearing and its distance from the collar.
    /// </summary>
    public struct SurveyDataPoint
    {
        public Linear Bearing;
        public double Distance;

        public SurveyDataPoint(Linear bearing, double distance)
        {
            Bearing = bearing;
            Distance = distance;
        }
    }

    /// <summary>
    /// One desurveyed vertex. The builders assign each vertex the bearing of the next reading.
    /// </summary>
    public struct DeSurveyDataPoint
    {
        public Linear Bearing;
        public double Distance;
        public Vector3D Location;

        public DeSurveyDataPoint(Vector3D location, Linear bearing, double distance)
        {
            Location = location;
            Bearing = bearing;
            Distance = distance;
        }
    }

    public enum eDesurveyOption
    {
        LINEAR_ENDPOINTS,
        LINEAR_MIDPOINTS,
    }

    /// <summary>
    ///     Return an ordered list of Location points representing a polyline from
    ///     depthStart to depthEnd, that includes any major changes in orientation.
    /// </summary>
    public List<Vector3D> GetPolylineBetweenDistances(double depthStart, double depthEnd)
    {
        // If no data, just return empty
        if (DesurveyTraversePath.Count == 0)
        {
            return new List<Vector3D>();
        }

        // Make sure start < end for clarity
        var start = Math.Min(depthStart, depthEnd);
        var end = Math.Max(depthStart, depthEnd);

        // If start == end, just return a single point
        if (Math.Abs(end - start) < 1e-12)
        {
            // Start and end within 1e-12 of each other yield a single point.
            var singlePt = ComputeLocation(start);
            return new List<Vector3D> { singlePt };
        }

        // Gather all distance breakpoints strictly within (start, end)
        var breakpoints = new List<double> { start };
        foreach (var pathPoint in DesurveyTraversePath)
        {
            // Only add if it's strictly between start and end
            if (pathPoint.Distance > start && pathPoint.Distance < end)
            {
                // Interior vertices are included so the polyline follows every bend between start
                // and end.
                breakpoints.Add(pathPoint.Distance);
            }
        }

        breakpoints.Add(end);
        breakpoints.Sort();

        // Compute location for each breakpoint
        var results = new List<Vector3D>(breakpoints.Count);
        Vector3D? lastAdded = null;

        foreach (var d in breakpoints)
        {
            var loc = ComputeLocation(d);

            // Skips a point within 1e-9 of the last point added, for example where consecutive
            // path vertices coincide.
            if ((lastAdded.HasValue && lastAdded.Value.DistanceTo(loc) < 1e-9) == false)
            {
                results.Add(loc);
                lastAdded = loc;
            }
        }

        return results;
    }

    /// <summary>
    /// The constructor does not call this check itself.
    /// </summary>
    public static bool ValidateSurveyFile(IList<SurveyDataPoint> surveyFile)
    {
        //Special case: Need at least 2 survey points. We can add a point to the end in the case that we only have 1.
        if (surveyFile.Count < 2)
        {
            return false;
        }

        //Special case: First distance must be 0.
        if (surveyFile[0].Distance != 0)
        {
            return false;
        }

        //Special case: surveys must be sorted.
        if (surveyFile.OrderBy(s => s.Distance).SequenceEqual(surveyFile) == false)
        {
            return false;
        }

        //Special case: surveys must not have duplicate published distances.
        if (surveyFile.Select(s => s.Distance).Distinct().Count() < surveyFile.Count)
        {
            return false;
        }

        return true;
    }
}
