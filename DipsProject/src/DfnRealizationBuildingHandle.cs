/*
 * Builds a DFN realization one fracture per Step call. Each call samples parameters for the
 * current set, turns them into a polygon, optionally moves it inside the region, and appends its
 * triangles to the set's model. It then updates the set's intersection counts and total area. Once
 * the set's P10 or P32 stop rule is met, later calls move to the next set, and the call after the
 * last set marks the template synced and sets Finished. The Gen_ counters and lists live on the
 * template's objects and change in place. All sets draw from one Random seeded by the template.
 */
using DipsAPI;
using LDViewport;
using DipsAPI.DipsModel;
using DipsData.StatisticalAnalysis;

namespace DipsProject;

public partial class DfnRealizationBuildingHandle
{
    /// <summary>
    /// Holds one sampler per set, at the same index as template.Sets, and all of them share one
    /// Random.
    /// </summary>
    private DFNSampler[] _samplers;

    /// <summary>
    /// Index of the set now being filled; it equals Sets.Count once every set has met its stop
    /// rule.
    /// </summary>
    private int _currentDFNIndex;
    private List<int>[] _intersectionsPerIntervals;
    private DFNRealizationTemplate _template;
    public bool Finished { get; private set; } = false;

    /// <summary>
    /// Splits [0,1] into equal slices, one per set, and places progress inside the current slice by
    /// how close that set is to its stop target. E.g. 4 sets, index 1 and fraction 0.5 give 0.25 +
    /// 0.5 × 0.25 = 0.375. Once all sets are done the fraction stays 0 and the result is 1.
    /// </summary>
    public double GetProgress()
    {
        var minProgress = ((double)_currentDFNIndex) / _template.Sets.Count;
        var maxProgress = ((double)_currentDFNIndex + 1) / _template.Sets.Count;

        var fraction = 0.0;

        if (_currentDFNIndex < _template.Sets.Count)
        {
            var dfnSet = _template.Sets[_currentDFNIndex];
            switch (dfnSet.BaecherOptions.FractureIntensity.IntensityMeasure)
            {
                case IntensityMeasure.P10:
                {
                    switch (dfnSet.BaecherOptions.FractureIntensity.StopMode)
                    {
                        // Mirrors the stop rule that ends when any one interval reaches its count,
                        // so the largest ratio over all intervals is used.
                        case StopMode.First:
                        {
                            foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
                            {
                                foreach (var interval in borehole.Intervals)
                                {
                                    fraction = Math.Max(fraction, (double)interval.Gen_RealizationIntersectionCount /
                                        interval.ExistingIntersectionCount);
                                }
                            }

                            break;
                        }
                        // All intervals must reach their counts, so the mean ratio over the
                        // intervals is shown.
                        case StopMode.All:
                        {
                            var count = 0;
                            foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
                            {
                                foreach (var interval in borehole.Intervals)
                                {
                                    fraction += (double)interval.Gen_RealizationIntersectionCount /
                                                interval.ExistingIntersectionCount;
                                    count++;
                                }
                            }
                            fraction /= count;
                            break;
                        }
                        // Uses total generated intersections over total existing intersections for
                        // the whole data source.
                        case StopMode.Average:
                        {
                            fraction = (double)dfnSet.BaecherOptions.DataSource.Gen_TotalRealizationIntersectionCount /
                                       dfnSet.BaecherOptions.DataSource.TotalExistingIntersectionCount;
                            break;
                        }
                    }

                    break;
                }

                case IntensityMeasure.P32:
                {
                    // This ratio divides area by region volume, matching the stop check in Step.
                    fraction = dfnSet.BaecherOptions.FractureIntensity.Gen_TotalFractureArea / _template.Region.Volume() /
                        dfnSet.BaecherOptions.FractureIntensity.P32Target;
                    break;
                }
            }
        }

        return minProgress + fraction * (maxProgress - minProgress);
    }

    /// <summary>
    /// Does one unit of work. Callers keep calling until Finished is true, and GetProgress can be
    /// read between calls.
    /// </summary>
    public void Step()
    {
        // Reached on the call after the last set met its target; this call generates no fracture.
        if (_currentDFNIndex >= _template.Sets.Count)
        {
            _template.SyncStaus = DFNSyncStatus.Synced;
            Finished = true;
            return;
        }

        var dfnSet = _template.Sets[_currentDFNIndex];
        var dfnSampler = _samplers[_currentDFNIndex];

        // Drawing parameters advances the shared Random, so the number of steps an earlier set
        // takes changes the numbers a later set sees.
        var generatedParams = DfnFractureSampling.Generate(_template.Region, dfnSet.BaecherOptions, dfnSampler);

        var shape = ShapeGenerator.GenerateShape(
            generatedParams.Sides,
            new Vector3((float)generatedParams.Location.X, (float)generatedParams.Location.Y, (float)generatedParams.Location.Z),
            generatedParams.DipDeg,
            generatedParams.DirectionDeg,
            generatedParams.PoleRotation,
            generatedParams.Scale,
            generatedParams.Elongation,
            generatedParams.ElongationAngle);

        // For the MoveInside strategy, translate the whole polygon back into the realization
        // region while preserving its shape: each axis uses the shortest valid correction when the polygon can
        // fit inside the region, otherwise the polygon is centred on the region along that axis.
        if (dfnSet.BaecherOptions.NearBorderStrategy is NearBorderStrategy.MoveInside)
        {
            EnsureShapeIsInsideRegionByMoving(shape, _template.Region);
        }

        // Runs after the optional move, so the mesh, the intersection tests and the area all use
        // the final vertex positions.
        AddShapeToTriangleSoup(dfnSet.Gen_Model, shape);

        // Parameters are stored before the stop check, so the fracture that meets the target is
        // kept.
        dfnSet.Gen_Fractures.Add(generatedParams);

        // A polygon crossing several intervals counts once for each of them and adds to the data
        // source total each time.
        foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
        {
            foreach (var interval in borehole.Intervals)
            {
                if (DFNShapePolylineIntersection.CheckIntersection(shape, interval.PolylineSection))
                {
                    interval.Gen_RealizationIntersectionCount++;
                    dfnSet.BaecherOptions.DataSource.Gen_TotalRealizationIntersectionCount++;
                }
            }
        }

        dfnSet.BaecherOptions.FractureIntensity.Gen_TotalFractureArea += ShapeGenerator.GetPolygonArea(shape);

        dfnSet.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount++;

        var hasMetRealization = false;
        switch (dfnSet.BaecherOptions.FractureIntensity.IntensityMeasure)
        {
            case IntensityMeasure.P10:
            {
                switch (dfnSet.BaecherOptions.FractureIntensity.StopMode)
                {
                    case StopMode.First:
                    {
                        hasMetRealization = CheckAnyIntervalMetRealization(dfnSet);
                        break;
                    }
                    case StopMode.All:
                    {
                        hasMetRealization = CheckAllIntervalsMetRealization(dfnSet);
                        break;
                    }
                    case StopMode.Average:
                    {
                        hasMetRealization = CheckAverageOfIntervalsMetRealization(dfnSet);
                        break;
                    }
                }

                break;
            }
            case IntensityMeasure.P32:
            {
                var minRegionVolume = _template.Region.Volume();
                // P32 is fracture area per unit volume; e.g. 500 area units in a region of volume
                // 1000 give 0.5, which stops a set whose target is 0.5.
                hasMetRealization = dfnSet.BaecherOptions.FractureIntensity.Gen_TotalFractureArea / minRegionVolume >= dfnSet.BaecherOptions.FractureIntensity.P32Target;
                break;
            }
        }

        // If the target is not met, the same set is sampled again on the next call.
        if (hasMetRealization)
            _currentDFNIndex++;
    }

    private static void EnsureShapeIsInsideRegionByMoving(List<Vector3> shape, AABB region)
    {
        // Returns the shift along one axis. It is zero if the span already fits, the smallest
        // shift onto the nearer bound if the span sticks out on one side, or a shift that centres
        // the span when it is wider than the region. E.g. region [0,10] and span [8,12] give -2,
        // moving the span to [6,10]; span [-2,13] gives -0.5, centring it at 5.
        static float FitAxis(float shapeMin, float shapeMax, float regionMin, float regionMax)
        {
            var lowerTranslation = regionMin - shapeMin;
            var upperTranslation = regionMax - shapeMax;
            if (lowerTranslation > upperTranslation)
                return (regionMin + regionMax - shapeMin - shapeMax) / 2;
            if (lowerTranslation > 0)
                return lowerTranslation;
            if (upperTranslation < 0)
                return upperTranslation;
            return 0;
        }

        if (shape == null || shape.Count == 0) return;

        // Builds the bounding box of the vertices component by component.
        var min = shape[0];
        var max = shape[0];

        for (int i = 1; i < shape.Count; i++)
        {
            var p = shape[i];
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }

        var moveDir = new Vector3(
            FitAxis(min.X, max.X, region.Min.X, region.Max.X),
            FitAxis(min.Y, max.Y, region.Min.Y, region.Max.Y),
            FitAxis(min.Z, max.Z, region.Min.Z, region.Max.Z));

        // Skips the pass when the shift is negligible. Otherwise it updates the vertices in the
        // caller's list, which Step then uses.
        if (moveDir.LengthSquared() < 1e-12f) return;

        for (int i = 0; i < shape.Count; i++)
        {
            shape[i] += moveDir;
        }
    }

    /// Builds a triangle mesh for the fracture as a fan around the average of its vertices and appends it
    /// to the model.
    private static void AddShapeToTriangleSoup(TriangleSoup model, List<Vector3> shape)
    {
        if (model == null || shape == null || shape.Count < 3) return;

        // Offsets the indices by the current point count so the triangles refer to this fracture's
        // points, with the centre stored first.
        var startIndex = model.Points.Count;
        var center = Vector3.Zero;
        for (int i = 0; i < shape.Count; i++)
        {
            center += shape[i];
        }

        center /= shape.Count;

        model.Points.Add(new DipsAPI.CoreTypes.Vector3(center.X, center.Y, center.Z));
        for (int i = 0; i < shape.Count; i++)
        {
            var point = shape[i];
            model.Points.Add(new DipsAPI.CoreTypes.Vector3(point.X, point.Y, point.Z));
        }

        // Adds one triangle per edge as (centre, vertex i, vertex i+1), wrapping at the end. E.g.
        // 4 vertices starting at index 10 give (10,11,12), (10,12,13), (10,13,14), (10,14,11), so
        // the winding follows the polygon's vertex order.
        for (int i = 0; i < shape.Count; i++)
        {
            var a = startIndex;
            var b = startIndex + 1 + i;
            var c = startIndex + 1 + ((i + 1) % shape.Count);
            model.TriangleIndices.Add(a);
            model.TriangleIndices.Add(b);
            model.TriangleIndices.Add(c);
        }
    }

    /// <summary>
    /// Returns true as soon as one interval has as many generated intersections as measured ones.
    /// </summary>
    private bool CheckAnyIntervalMetRealization(DFNSetRealizationTemplate dfnSet)
    {
        foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
        {
            foreach (var interval in borehole.Intervals)
            {
                if (interval.Gen_RealizationIntersectionCount >= interval.ExistingIntersectionCount)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false as soon as any interval falls short, and true when there are no intervals.
    /// </summary>
    private bool CheckAllIntervalsMetRealization(DFNSetRealizationTemplate dfnSet)
    {
        foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
        {
            foreach (var interval in borehole.Intervals)
            {
                if (interval.Gen_RealizationIntersectionCount < interval.ExistingIntersectionCount)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Compares sums of intersections per unit interval length, so shorter intervals weigh more.
    /// E.g. intervals of length 2 and 10 with 4 and 10 measured give 2 + 1 = 3; generated counts of
    /// 2 and 10 give 1 + 1 = 2, so the target is not yet met.
    /// </summary>
    private bool CheckAverageOfIntervalsMetRealization(DFNSetRealizationTemplate dfnSet)
    {
        var existingCount = 0.0;
        var realizationCount = 0.0;

        foreach (var borehole in dfnSet.BaecherOptions.DataSource.Boreholes)
        {
            foreach (var interval in borehole.Intervals)
            {
                existingCount += interval.ExistingIntersectionCount / (interval.DepthEnd - interval.DepthStart);
                realizationCount += interval.Gen_RealizationIntersectionCount / (interval.DepthEnd - interval.DepthStart);
            }
        }

        return realizationCount >= existingCount;
    }

    /// <summary>
    /// Creates one Random from template.Seed and one sampler per set, in set order. Because the
    /// samplers share it, the whole sequence across all sets is fixed by the seed and the settings.
    /// </summary>
    public DfnRealizationBuildingHandle(DFNRealizationTemplate template)
    {
        _template = template;

        var rand = new Random(template.Seed);

        _samplers = new DFNSampler[template.Sets.Count];

        for (int i = 0; i < template.Sets.Count; i++)
        {
            var dfnSet = template.Sets[i];

            _samplers[i] = new DFNSampler(rand, dfnSet.BaecherOptions);
        }

        Finished = false;
    }
}
