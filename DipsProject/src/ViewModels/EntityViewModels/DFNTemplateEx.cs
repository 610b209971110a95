/*
 * Prepares DFN realization templates from observed scanline poles. Poles are gathered from a named
 * set or data filter and kept only if their traverse object belongs to a tracked orientation data
 * set. They are then limited to the template's box region, grouped by traverse name and reduced to
 * one pole per depth. AdjustTemplateIfDirty uses these groups to blank unknown set or filter names
 * and drop boreholes with no matching scanline. It also clips each interval to the scanline's pole
 * depth span and refills each interval's polyline section and intersection count. Other helpers
 * compute centreline arc length, a P32 estimate from traverse weights, and sorted index bounds for
 * a depth interval.
 */
using CsvHelper;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsAPI.DipsModel;
using DipsComputeFlow;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.PoleData;
using DipsData.TraverseData;
using LDViewport;
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LORRAVIA.CommonCode;
using Vector3 = DipsAPI.CoreTypes.Vector3;

namespace DipsProject.ViewModels.EntityViewModels;

public static class DFNTemplateEx
{
    /// <summary>Chordal length and depth offset from pole depths only (no transects, helices, or boreholes).</summary>
    public static (double chordalLength, double depthStart) ComputeLengthAndDepthStartFromPoles(IReadOnlyList<PoleWithExtraData> poles)
    {
        // Poles without a Distance are ignored. For depths 3, 7 and 5 the result is (4, 3): extent
        // 7 minus 3, starting at the minimum.
        List<double> ds = poles.Where(p => p.Distance.HasValue).Select(p => p.Distance!.Value).ToList();
        if (ds.Count == 0)
            return (0, 0);
        // A single measured depth gives a zero-length span located at that depth.
        if (ds.Count == 1)
            return (0, ds[0]);
        double minD = ds.Min();
        double extent = ds.Max() - minD;
        // Spans below 1e-9 are treated as zero length, so poles at coincident depths collapse to a
        // point at their shared depth.
        if (extent < 1e-9)
            return (0, minD);
        return (extent, minD);
    }

    /// <summary>
    /// Borehole centreline for [depthStart, depthEnd] of the named scanline;
    /// a degenerate two-point line at the origin when no borehole traverse is found.
    /// </summary>
    public static List<Vector3> GetPolylineSectionForInterval(Project project, string scanlineName, double depthStart, double depthEnd)
    {
        // The fallback is two copies of the origin, so PolylineArcLength of the fallback is 0.
        Vector3 z = new Vector3(0, 0, 0);
        // Only the first orientation data set whose name matches exactly (ordinal, case-sensitive)
        // is used.
        OrientationDataSet? ods = project.entityManager.OrientationDataSets.GetAllTrackedStates
            .Select(ts => ts.Value)
            .FirstOrDefault(ts => string.Equals(ts.Name, scanlineName, StringComparison.Ordinal));
        if (ods == null)
            return new List<Vector3> { z, z };

        var ti = DipsEngine.GetTraverseDataFromOrientationDataSet(ods, DipsEngine.unitsForType);
        var traverse = ti?.Traverse;
        // A missing traverse, or any traverse that is not a borehole (for example spot mapping),
        // yields the degenerate origin line.
        if (traverse?.Traverse is not IBoreholeTraverse bh)
            return new List<Vector3> { z, z };

        var raw = bh.GetPolylineBetweenDepths(depthStart, depthEnd);
        // Each point is rebuilt as the DipsAPI Vector3 alias so callers get the API type.
        return raw.Select(v => new Vector3(v.X, v.Y, v.Z)).ToList();
    }

    public static double ComputeArcLengthBetweenDepths(Project project, string scanlineName, double depthStart, double depthEnd)
    {
        // When no borehole is found the two coincident origin points make this return 0.
        List<Vector3> pts = GetPolylineSectionForInterval(project, scanlineName, depthStart, depthEnd);
        return PolylineArcLength(pts);
    }

    private static double PolylineArcLength(IReadOnlyList<Vector3> pts)
    {
        // Fewer than two points means no segments, so the length is 0.
        if (pts == null || pts.Count < 2)
            return 0;
        double sum = 0;
        for (int i = 1; i < pts.Count; i++)
        {
            var a = pts[i - 1];
            var b = pts[i];
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double dz = b.Z - a.Z;
            // Adds the straight segment length; for example (0,0,0) to (3,4,0) adds 5.
            sum += Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        return sum;
    }

    public static int CalculateIntersectionCountForInterval(IList<PoleWithExtraData> poles, double depthStart, double depthEnd, bool includeDepthEnd)
    {
        if (poles == null || poles.Count == 0)
            return 0;
        // Depthless poles are dropped; whether a pole exactly at depthEnd counts is decided by
        // CountBetweenDepths from includeDepthEnd.
        List<double> poleDepths = poles.Where(p => p.Distance.HasValue).Select(p => p.Distance!.Value).ToList();
        return DFNBorehole.CountBetweenDepths(poleDepths, depthStart, depthEnd, includeDepthEnd);
    }

    /// <param name="includeDepthEnd">Must match <see cref="CalculateIntersectionCountForInterval"/> for the same interval.</param>
    public static double CalculateP32ChilisEstimate(IList<PoleWithExtraData> poles, double depthStart, double depthEnd, bool includeDepthEnd, double minBiasAngleRad)
    {
        // The divisor is the depth span of the interval, not the arc length of the centreline.
        double ch = depthEnd - depthStart;
        // A zero-length interval returns 0 instead of dividing by zero.
        if (Math.Abs(ch) < 1e-15 || poles == null || poles.Count == 0)
            return 0;
        double sum = 0;
        foreach (PoleWithExtraData p in poles)
        {
            if (!p.Distance.HasValue)
                continue;
            // This uses the same interval membership test that CountBetweenDepths is given, so the
            // estimate and the count cover the same poles when includeDepthEnd matches.
            if (!DipsAPI.DipsModel.DFNBorehole.DepthIsInInterval(p.Distance.Value, depthStart, depthEnd, includeDepthEnd))
                continue;
            // Example: two poles with weights 1.5 and 2.5 in the interval 0 to 4 give (1.5 + 2.5)
            // / 4 = 1.0.
            sum += ChiliIncrement(p, minBiasAngleRad);
        }
        return sum / ch;
    }

    private static double ChiliIncrement(PoleWithExtraData pole, double minBiasAngleRad)
    {
        // A pole whose Traverse is not ITraverseData contributes no weight.
        if (pole.Traverse is not ITraverseData td)
            return 0;
        switch (td.Traverse)
        {
            case IBoreholeTraverse bh:
                // Distance is non-null here because the caller skips poles without a Distance.
                return bh.GetWeight(pole, pole.Distance!.Value, minBiasAngleRad);
            case ISpotMappingTraverse sm:
                return sm.GetWeight(pole, minBiasAngleRad);
            default:
                return 0;
        }
    }

    public static bool TryGetPoleIndicesBetweenDepths(IList<PoleWithExtraData> poles, double depthStart, double depthEnd, out (int i, int j) indices)
        => TryGetPoleIndicesBetweenDepthsImpl(poles, depthStart, depthEnd, out indices);

    /// <summary>
    /// Clips a DFN borehole interval to the scanline's observed pole depth range so intervals never exceed the scanline extent.
    /// Returns false when the clipped span is empty; the caller should skip that interval.
    /// </summary>
    private static bool TryClipIntervalToScanlineDepthExtent(double intervalStart, double intervalEnd,
        double extentStart, double extentEnd, out double clippedStart, out double clippedEnd)
    {
        // Example: interval 2 to 10 against extent 4 to 8 gives 4 to 8 and true; interval 9 to 12
        // gives 9 to 8 and false.
        clippedStart = Math.Max(intervalStart, extentStart);
        clippedEnd = Math.Min(intervalEnd, extentEnd);
        // The strict comparison rejects spans that only touch the extent, so zero-length results
        // are reported as empty.
        return clippedEnd > clippedStart;
    }

    public static List<(OrientationDataSet set, List<PoleWithExtraData> poles)> GetFilteredScanlinePoleData(Project project, AABB filterRegion, BaecherOptionsFilterMethod filterMethod, string setOrFilterName)
    {
        // A filter method other than the two handled cases leaves source null, and an empty list
        // is returned.
        List<PoleWithExtraData>? source = null;
        switch (filterMethod)
        {
            case BaecherOptionsFilterMethod.ExistingSets:
                source = GetPolesFromSet(setOrFilterName, project);
                break;
            case BaecherOptionsFilterMethod.Filter:
                source = GetPolesFromFilter(setOrFilterName, project);
                break;
        }
        if (source == null)
            return new List<(OrientationDataSet set, List<PoleWithExtraData> poles)>();
        // The region filter runs before grouping, so scanline depth extents later reflect only
        // poles inside the template box.
        source = FilterPolesInsideRegion(source, filterRegion);
        return GroupScanlinesByPoles(source, project).Where(sp => sp.poles.Count > 0).ToList();
    }

    public static void AdjustTemplateIfDirty(Project project, DFNRealizationTemplate template)
    {
        // Any status other than Synced is treated as dirty and rebuilds every set.
        if (template.SyncStaus == DFNSyncStatus.Synced)
            return;
        foreach (DFNSetRealizationTemplate set in template.Sets)
        {
            // A filter name with no matching data filter is blanked; GetPolesFromFilter treats a
            // blank name as the unfiltered pole set.
            if (project.dataFilterManager.DataFilters.GetAllTrackedStates.All((Func<ITrackableSetItem<DataFilter>, bool>)(f => f.GetValueRaw().Name != set.BaecherOptions.DataSource.FilterName)))
                set.BaecherOptions.DataSource.FilterName = "";
            // The set name is compared against set IDs; GetPolesFromSet treats a blank name as all
            // poles.
            if (project.entityManager.Sets.GetAllTrackedStates.All((Func<ITrackableSetItem<SetEntityInfo>, bool>)(s => s.GetValueRaw().ID != set.BaecherOptions.DataSource.SetName)))
                set.BaecherOptions.DataSource.SetName = "";

            // The blanking above must run first so that stale names fall back to all poles here
            // instead of yielding an empty list.
            List<(OrientationDataSet Item1, List<PoleWithExtraData> Item2)> scanlinePoles = GetFilteredScanlinePoleData(project, template.Region, set.BaecherOptions.DataSource.Method, set.BaecherOptions.DataSource.Method == BaecherOptionsFilterMethod.Filter ? set.BaecherOptions.DataSource.FilterName : set.BaecherOptions.DataSource.SetName);
            // ToList takes a snapshot so boreholes can be removed from the collection without
            // modifying it while it is being enumerated.
            foreach (DFNBorehole bh in set.BaecherOptions.DataSource.Boreholes.Where<DFNBorehole>((Func<DFNBorehole, bool>)(bh => scanlinePoles.All((Func<(OrientationDataSet, List<PoleWithExtraData>), bool>)(od => od.Item1.Name != bh.Name)))).ToList<DFNBorehole>())
                set.BaecherOptions.DataSource.Boreholes.Remove(bh);

            var scanlineDepthExtent = new Dictionary<string, (double start, double end)>(StringComparer.Ordinal);
            var poleMapByScanline = new Dictionary<string, IList<PoleWithExtraData>>(StringComparer.Ordinal);
            foreach ((OrientationDataSet Item1, List<PoleWithExtraData> Item2) in scanlinePoles)
            {
                // Unnamed scanlines are skipped, so no borehole can take an extent or pole list
                // from them.
                string sn = Item1.Name ?? "";
                if (sn.Length == 0)
                    continue;
                var (chordLen, depthStart) = ComputeLengthAndDepthStartFromPoles(Item2);
                // The extent runs from the minimum to the maximum pole depth. A single pole gives
                // a zero-length extent, and the clip step then removes every interval of that
                // borehole.
                double depthEnd = depthStart + chordLen;
                scanlineDepthExtent[sn] = (depthStart, depthEnd);
                poleMapByScanline[sn] = Item2;
            }

            foreach (DFNBorehole borehole in set.BaecherOptions.DataSource.Boreholes)
            {
                string bn = borehole.Name ?? "";
                poleMapByScanline.TryGetValue(bn, out var poleList);
                bool hasExtent = scanlineDepthExtent.TryGetValue(bn, out var ext);

                // Walking backwards lets RemoveAt delete an interval without shifting the indices
                // still to be visited.
                for (int k = borehole.Intervals.Count - 1; k >= 0; k--)
                {
                    DFNBoreholeInterval dfnBoreholeInterval = borehole.Intervals[k];
                    if (hasExtent)
                    {
                        if (!TryClipIntervalToScanlineDepthExtent(
                                dfnBoreholeInterval.DepthStart, dfnBoreholeInterval.DepthEnd,
                                ext.start, ext.end,
                                out double clippedStart, out double clippedEnd))
                        {
                            borehole.Intervals.RemoveAt(k);
                            continue;
                        }
                        dfnBoreholeInterval.DepthStart = clippedStart;
                        dfnBoreholeInterval.DepthEnd = clippedEnd;
                    }
                    else if (dfnBoreholeInterval.DepthStart >= dfnBoreholeInterval.DepthEnd)
                    {
                        // Without a scanline extent, intervals are kept unclipped and only
                        // inverted or empty ones are removed.
                        borehole.Intervals.RemoveAt(k);
                    }
                }

                // lastIdx is taken after removals, so only the final remaining interval is counted
                // with its end depth included.
                var lastIdx = borehole.Intervals.Count - 1;
                for (int i = 0; i < borehole.Intervals.Count; i++)
                {
                    DFNBoreholeInterval dfnBoreholeInterval = borehole.Intervals[i];
                    // The borehole's name is used as the scanline name to find the centreline.
                    dfnBoreholeInterval.PolylineSection = GetPolylineSectionForInterval(project, bn, dfnBoreholeInterval.DepthStart, dfnBoreholeInterval.DepthEnd);
                    // A borehole with no matching pole list gets a count of 0.
                    dfnBoreholeInterval.ExistingIntersectionCount = poleList == null ? 0 : CalculateIntersectionCountForInterval(poleList, dfnBoreholeInterval.DepthStart, dfnBoreholeInterval.DepthEnd, i == lastIdx);
                }
            }

            // The total is recomputed from the intervals that survive clipping across all
            // remaining boreholes.
            set.BaecherOptions.DataSource.TotalExistingIntersectionCount = set.BaecherOptions.DataSource.Boreholes.SelectMany(bh => bh.Intervals).Sum(iv => iv.ExistingIntersectionCount);
        }
    }

    /// <summary>
    /// Orientation data types whose traverses may serve as DFN pole sources.
    /// </summary>
    public static bool IncludeTraverseInRockMassView(eOrientationDataType t)
    {
        // Every orientation data type of this data model is accepted.
        return t switch
        {
            _ => true,
        };
    }

    /// <summary>
    /// The overload reads the orientation data type from the traverse's current value.
    /// </summary>
    public static bool IncludeTraverseInRockMassView(this EntityManager.TraverseInfo info)
        => IncludeTraverseInRockMassView(info.TraverseDV.Value.OrientationDataType);

    private static HashSet<object> GetValidDfnTraverseSources(Project project)
    {
        // The set holds the traverse objects themselves; poles are matched against them with
        // Contains on their Traverse reference.
        var valid = new HashSet<object>();
        foreach (ITrackableSetItem<OrientationDataSet> ods in project.entityManager.OrientationDataSets.GetAllTrackedStates)
        {
            if (!IncludeTraverseInRockMassView(ods.Value.OrientationDataType))
                continue;
            // Orientation data sets with no entry in ProtoRef2TraverseCV contribute no traverse.
            if (!project.dipsEngine.ProtoRef2TraverseCV.TryGetValue(ods.GetProtoReference(), out DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>? td))
                continue;
            if (td.Value.Traverse is { } traverse)
                valid.Add(traverse);
        }
        return valid;
    }

    private static List<PoleWithExtraData> FilterPolesByValidDfnTraverses(IEnumerable<PoleWithExtraData> poles, Project project)
    {
        var validTraverses = GetValidDfnTraverseSources(project);
        var filtered = new List<PoleWithExtraData>();
        foreach (PoleWithExtraData p in poles)
        {
            // Poles with no traverse are always excluded.
            if (p.Traverse == null)
                continue;
            if (validTraverses.Contains(p.Traverse))
                filtered.Add(p);
        }
        return filtered;
    }

    /// <summary>
    /// Empty <paramref name="setName"/> means entire unfiltered pole set;
    /// otherwise only poles belonging to the named dips set.
    /// </summary>
    private static List<PoleWithExtraData> GetPolesFromSet(string setName, Project project)
    {
        DipsEngine engine = project.dipsEngine;
        SetAssociations? unfilteredSetAssociation = engine.unfilteredSetAssociationCV.Value;
        // When an unfiltered set association exists, membership comes from GetPolesInSet.
        // Otherwise every pole is checked against its own set association below.
        if (unfilteredSetAssociation != null && setName != "")
        {
            DipsData.FeatureAnalysis.Set? selectedSet = engine.GetSetList().FirstOrDefault(s =>
                s is SetWithID sw && string.Equals(sw.ID, setName, StringComparison.Ordinal));
            // An unknown set ID yields an empty list rather than falling back to all poles.
            if (selectedSet == null)
                return new List<PoleWithExtraData>();
            return FilterPolesByValidDfnTraverses(unfilteredSetAssociation.GetPolesInSet(selectedSet, true).OfType<PoleWithExtraData>().ToList(), project);
        }

        List<DipsData.FeatureAnalysis.Set> sets = engine.GetSetList().ToList();
        DipsData.FeatureAnalysis.Set? selected = null;
        if (setName != "")
        {
            selected = sets.FirstOrDefault(s => s is SetWithID swb && swb.ID == setName);
            if (selected == null)
                return new List<PoleWithExtraData>();
        }

        var list = new List<PoleWithExtraData>();
        // With no set name, selected stays null and every PoleWithExtraData is kept.
        foreach (Pole p in engine.GetPolesForFilter(null))
        {
            if (selected == null || engine.GetSetAssociation(p) == selected)
            {
                if (p is PoleWithExtraData pwe)
                    list.Add(pwe);
            }
        }
        return FilterPolesByValidDfnTraverses(list, project);
    }

    /// <summary>
    /// Null, empty or none filter means the unfiltered pole set;
    /// otherwise the project's processed poles that match the named filter.
    /// </summary>
    public static List<PoleWithExtraData> GetPolesFromFilter(string? filterName, Project project)
    {
        List<PoleWithExtraData> result;
        // A null, empty or "{none}" name selects every PoleWithExtraData from the unfiltered pole
        // list.
        if (string.IsNullOrEmpty(filterName) || string.Equals(filterName, "{none}", StringComparison.Ordinal))
        {
            result = new List<PoleWithExtraData>();
            foreach (Pole p in project.dipsEngine.GetPolesForFilter(null))
            {
                if (p is PoleWithExtraData pwe)
                    result.Add(pwe);
            }
        }
        else
        {
            DataFilter? filter = project.dataFilterManager.DataFilters.GetAllTrackedStates
                .FirstOrDefault(ts => string.Equals(ts.Value.Name, filterName, StringComparison.Ordinal))?.Value;
            // An unknown filter name gives an empty list, unlike a blank name, which gives all
            // poles.
            if (filter == null)
                return new List<PoleWithExtraData>();
            IEnumerable<IPlanarInfo>? processed = project.PoleDataGridProcessedDataVM.GetFilteredProcessedPoles(filter.FilterString);
            if (processed == null)
                return new List<PoleWithExtraData>();
            // Each processed row contributes its PlanarInfo pole.
            result = processed.Select(p => p.PlanarInfo).ToList();
        }

        return FilterPolesByValidDfnTraverses(result, project);
    }

    private static List<PoleWithExtraData> FilterPolesInsideRegion(IReadOnlyList<PoleWithExtraData> poles, AABB aabb)
    {
        // Corners are reordered on each axis, so a box given with Min and Max swapped still works;
        // all bounds are inclusive.
        double minX = Math.Min(aabb.Min.X, aabb.Max.X);
        double maxX = Math.Max(aabb.Min.X, aabb.Max.X);
        double minY = Math.Min(aabb.Min.Y, aabb.Max.Y);
        double maxY = Math.Max(aabb.Min.Y, aabb.Max.Y);
        double minZ = Math.Min(aabb.Min.Z, aabb.Max.Z);
        double maxZ = Math.Max(aabb.Min.Z, aabb.Max.Z);
        var list = new List<PoleWithExtraData>();
        foreach (PoleWithExtraData p in poles)
        {
            // Poles without a location are excluded from the region.
            if (!p.Location.TryGetValue(out Vector3D loc))
                continue;
            if (loc.X >= minX && loc.X <= maxX && loc.Y >= minY && loc.Y <= maxY && loc.Z >= minZ && loc.Z <= maxZ)
                list.Add(p);
        }
        return list;
    }

    private static List<PoleWithExtraData> DeduplicatePolesOnePerDepth(List<PoleWithExtraData> poles)
    {
        // Depths are compared by exact double equality, so the first pole at each depth wins,
        // while nearly equal depths are all kept.
        var seen = new HashSet<double>();
        var result = new List<PoleWithExtraData>(poles.Count);
        foreach (PoleWithExtraData p in poles)
        {
            if (!p.Distance.HasValue)
            {
                // Poles without a depth are always kept.
                result.Add(p);
                continue;
            }
            var d = p.Distance.Value;
            if (seen.Add(d))
                result.Add(p);
        }
        return result;
    }

    private static List<(OrientationDataSet set, List<PoleWithExtraData> poles)> GroupScanlinesByPoles(List<PoleWithExtraData> poles, Project project)
    {
        // Poles are grouped by the traverse's name, compared ordinally, not by the traverse
        // object.
        var polesByTraverse = new Dictionary<string, List<PoleWithExtraData>>(StringComparer.Ordinal);
        foreach (PoleWithExtraData p in poles)
        {
            if (p.Traverse is not ITraverseData t)
                continue;
            if (!polesByTraverse.TryGetValue(t.Name, out List<PoleWithExtraData>? list))
            {
                list = new List<PoleWithExtraData>();
                polesByTraverse[t.Name] = list;
            }
            list.Add(p);
        }

        // Output order follows the tracked orientation data sets. Traverse names with no data set
        // are dropped, and two data sets sharing a name would each get the same pole group.
        return project.entityManager.OrientationDataSets.GetAllTrackedStates
            .Where(ts => polesByTraverse.ContainsKey(ts.Value.Name))
            .Select(ts => ts.Value)
            .ToList()
            .Select(t => (t, DeduplicatePolesOnePerDepth(polesByTraverse[t.Name])))
            .ToList();
    }

    private static bool TryGetPoleIndicesBetweenDepthsImpl(IList<PoleWithExtraData> poles, double depthStart, double depthEnd,
        out (int i, int j) indices)
    {
        // Both indices are -1 whenever false is returned.
        indices.i = indices.j = -1;
        // Empty or reversed intervals fail before any depths are read.
        if (depthEnd - depthStart <= 0 || poles == null || poles.Count == 0)
            return false;

        List<double> depths = new List<double>();
        foreach (PoleWithExtraData p in poles)
        {
            if (p.Distance.HasValue)
                depths.Add(p.Distance.Value);
        }

        if (depths.Count == 0)
            return false;

        // Sorting ascending is required by the binary search in LowerBoundSorted.
        depths.Sort();
        // i is the first depth at or above depthStart and j the first at or above depthEnd, so [i,
        // j) holds depths in [depthStart, depthEnd). For depths 1, 3, 5 and 7 with the interval 3
        // to 6, i is 1 and j is 3, selecting 3 and 5.
        indices.i = LowerBoundSorted(depths, depthStart);
        indices.j = LowerBoundSorted(depths, depthEnd);
        return true;
    }

    private static int LowerBoundSorted(List<double> sorted, double x)
    {
        int lo = 0, hi = sorted.Count;
        while (lo < hi)
        {
            // Computing mid this way keeps lo + hi from overflowing int.
            int mid = lo + (hi - lo) / 2;
            if (sorted[mid] >= x)
                hi = mid;
            else
                lo = mid + 1;
        }

        // The result is sorted.Count when every value is below x, and 0 when every value is at or
        // above it.
        return lo;
    }
}
