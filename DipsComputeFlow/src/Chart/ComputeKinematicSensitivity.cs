/*
 * Counts how many poles or intersections fall inside the critical zone of a kinematic check as one
 * slope parameter is swept over a range. The four parameters are slope dip, slope dip direction,
 * friction angle and lateral limits, and the other three stay at their Current values during each
 * sweep. AngleSensitivityRange turns each range into sweep points that start with a zero count.
 * Each Compute...Results method walks its data once, builds an analysis per point and adds each
 * item's quantity to the points it is critical at. The factory methods wrap the matching
 * ComputeTask subclass, fed by DynamicValue inputs, in a CachedComputeTask.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using CSharpFunctionalExtensions;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsData.KinematicAnalysis;
using LORRAVIA.CommonCode;

namespace DipsComputeFlow.Chart;

public static class ComputeKinematicSensitivity
{
    /// <summary>
    /// Planar sliding and flexural toppling test poles from an IPolesProvider, while wedge sliding
    /// and direct toppling test intersections from an IIntersectionsProvider&lt;Planar&gt;. Each
    /// factory pairs its provider with the shared settings and the weighted flag.
    /// </summary>
    public static CachedComputeTask<KinematicSensitivityResults> CreatePlanarSlidingCachedComputeTask(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted)
    {
        return new CachedComputeTask<KinematicSensitivityResults>(
            new ComputeIndividualPlanarSlidingKinematicSensitivityAnalysis(polesProvider, settings, weighted));
    }

    public static CachedComputeTask<KinematicSensitivityResults> CreateWedgeSlidingCachedComputeTask(
        DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider,
        DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted)
    {
        return new CachedComputeTask<KinematicSensitivityResults>(
            new ComputeIndividualWedgeSlidingKinematicSensitivityAnalysis(intersectionsProvider, settings, weighted));
    }

    public static CachedComputeTask<KinematicSensitivityResults> CreateFlexuralTopplingCachedComputeTask(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted)
    {
        return new CachedComputeTask<KinematicSensitivityResults>(
            new ComputeIndividualFlexuralTopplingKinematicSensitivityAnalysis(polesProvider, settings, weighted));
    }

    public static CachedComputeTask<KinematicSensitivityResults> CreateDirectTopplingCachedComputeTask(
        DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider,
        DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted)
    {
        return new CachedComputeTask<KinematicSensitivityResults>(
            new ComputeIndividualDirectTopplingKinematicSensitivityAnalysis(intersectionsProvider, settings, weighted));
    }

    /// <summary>
    /// Each of the four task classes only forwards its three inputs to the base ComputeTask. Its
    /// ComputeFunction then passes them on to the matching static Compute...Results method in the
    /// order provider, settings, weighted.
    /// </summary>
    public class ComputeIndividualPlanarSlidingKinematicSensitivityAnalysis :
        ComputeTask<IPolesProvider, KinematicSensitivitySettings, bool, KinematicSensitivityResults>
    {
        public ComputeIndividualPlanarSlidingKinematicSensitivityAnalysis(DynamicValue<IPolesProvider> planeList,
            DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted) : base(planeList,
            settings, weighted)
        {
        }

        protected override KinematicSensitivityResults ComputeFunction(IPolesProvider polesProvider,
            KinematicSensitivitySettings settings, bool weighted)
        {
            return ComputePlanarSlidingKinematicSensitivityResults(polesProvider, settings, weighted);
        }
    }

    public class ComputeIndividualWedgeSlidingKinematicSensitivityAnalysis :
        ComputeTask<IIntersectionsProvider<Planar>, KinematicSensitivitySettings, bool, KinematicSensitivityResults>
    {
        public ComputeIndividualWedgeSlidingKinematicSensitivityAnalysis(
            DynamicValue<IIntersectionsProvider<Planar>> intersectionList,
            DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted) : base(intersectionList,
            settings, weighted)
        {
        }

        protected override KinematicSensitivityResults ComputeFunction(
            IIntersectionsProvider<Planar> intersectionsProvider, KinematicSensitivitySettings settings, bool weighted)
        {
            return ComputeWedgeSlidingKinematicSensitivityResults(intersectionsProvider, settings, weighted);
        }
    }

    public class ComputeIndividualFlexuralTopplingKinematicSensitivityAnalysis :
        ComputeTask<IPolesProvider, KinematicSensitivitySettings, bool, KinematicSensitivityResults>
    {
        public ComputeIndividualFlexuralTopplingKinematicSensitivityAnalysis(DynamicValue<IPolesProvider> planeList,
            DynamicValue<KinematicSensitivitySettings> settings, DynamicValue<bool> weighted) : base(planeList,
            settings, weighted)
        {
        }

        protected override KinematicSensitivityResults ComputeFunction(IPolesProvider polesProvider,
            KinematicSensitivitySettings settings, bool weighted)
        {
            return ComputeFlexuralTopplingKinematicSensitivityResults(polesProvider, settings, weighted);
        }
    }

    public class ComputeIndividualDirectTopplingKinematicSensitivityAnalysis :
        ComputeTask<IIntersectionsProvider<Planar>, KinematicSensitivitySettings, bool, KinematicSensitivityResults>
    {
        public ComputeIndividualDirectTopplingKinematicSensitivityAnalysis(
            DynamicValue<IIntersectionsProvider<Planar>> intersectionList, DynamicValue<KinematicSensitivitySettings> settings,
            DynamicValue<bool> weighted) : base(intersectionList, settings, weighted)
        {
        }

        protected override KinematicSensitivityResults ComputeFunction(
            IIntersectionsProvider<Planar> intersectionsProvider, KinematicSensitivitySettings settings, bool weighted)
        {
            return ComputeDirectTopplingKinematicSensitivityResults(intersectionsProvider, settings, weighted);
        }
    }


    /// <summary>
    /// Describes one parameter's sweep. Current is the value used while some other parameter is
    /// being swept, and From, To and Interval set the points used when this one is swept, but only
    /// if Apply is set.
    /// </summary>
    public readonly struct AngleSensitivityRange
    {
        /// <summary>
        /// When false, this parameter yields no sweep points, so its result list is empty. Its
        /// Current is still used by the other three sweeps.
        /// </summary>
        public readonly bool Apply;
        public readonly double Current;
        public readonly double From;
        public readonly double To;
        /// <summary>
        /// Interval only fixes how many whole steps fit between From and To; the actual spacing is
        /// the span divided by that count.
        /// </summary>
        public readonly double Interval;

        public AngleSensitivityRange(bool apply, double current, double from, double to, double interval)
        {
            Apply = apply;
            Current = current;
            From = from;
            To = to;
            Interval = interval;
        }

        /// <summary>
        /// Each returned point has the swept value as xAxis and 0 as yAxis. The Compute methods use
        /// that yAxis as the running critical quantity for the point.
        /// </summary>
        public (double xAxis, double yAxis)[] GetSensitivityValues()
        {
            // Copied to locals because a lambda inside a struct cannot use instance members of
            // this, and the Select below would otherwise need them.
            var from = From;
            var to = To;
            // The cast truncates toward zero, so a partial final interval is dropped rather than
            // added; a ratio that falls short of a whole number by rounding only (radians) counts
            // as whole.
            var numIntervals = (int)((to - from) / Interval + 1e-9);

            if (!Apply)
            {
                return Array.Empty<(double, double)>();
            }

            // Points are spaced evenly from From to To, both included. From 10, To 45, Interval 10
            // gives 3.5, truncated to 3 intervals, so the step widens to 35/3 and the points are
            // 10, 21.67, 33.33 and 45. From 0, To 90, Interval 15 gives seven points: 0, 15, …,
            // 90.
            return Enumerable.Range(0, numIntervals + 1)
                .Select(i => (from + i * (to - from) / numIntervals, 0D))
                .ToArray();
        }
    }

    /// <summary>
    /// Bundles the four ranges. Every Compute method reads all four Current values and sweeps each
    /// range in turn.
    /// </summary>
    public readonly struct KinematicSensitivitySettings
    {
        public readonly AngleSensitivityRange SlopeDip;
        public readonly AngleSensitivityRange SlopeDipDirection;
        public readonly AngleSensitivityRange FrictionAngle;
        public readonly AngleSensitivityRange LateralLimits;

        public KinematicSensitivitySettings(AngleSensitivityRange slopeDip,
            AngleSensitivityRange slopeDipDirection, AngleSensitivityRange frictionAngle,
            AngleSensitivityRange lateralLimits)
        {
            SlopeDip = slopeDip;
            SlopeDipDirection = slopeDipDirection;
            FrictionAngle = frictionAngle;
            LateralLimits = lateralLimits;
        }
    }

    /// <summary>
    /// Holds one parameter's sweep points with their accumulated critical quantities. It also holds
    /// the total quantity of all tested items, which is the denominator for percentages.
    /// </summary>
    public readonly struct IndividualKinematicSensitivityResults
    {
        private readonly IReadOnlyList<(double xAxis, double yAxis)> _xyData;
        /// <summary>
        /// Holds the same value in all four results of one computation: the sum of GetQuantity over
        /// every tested item, whether or not it was critical.
        /// </summary>
        public readonly double TotalVectors;

        public IndividualKinematicSensitivityResults(IReadOnlyList<(double xAxis, double yAxis)> xyData,
            double totalVectors)
        {
            _xyData = xyData;
            TotalVectors = totalVectors;
        }

        /// <summary>
        /// Scales each count by 100 over TotalVectors, so 3 critical out of a total of 12 gives 25.
        /// With no items the total is 0, and every value comes out as NaN, since 0.0 * 100 / 0 is
        /// NaN in double arithmetic.
        /// </summary>
        public IReadOnlyList<(double xAxis, double yAxis)> GetPercentCritical()
        {
            // Local copy, needed for the same lambda-in-struct reason as in GetSensitivityValues.
            var total = TotalVectors;
            return _xyData.Select(x => (x.xAxis, x.yAxis * 100 / total)).ToList();
        }

        /// <summary>
        /// Returns a new list holding the raw accumulated quantities rather than the stored list
        /// itself.
        /// </summary>
        public IReadOnlyList<(double xAxis, double yAxis)> GetNumberCritical()
        {
            return _xyData.Select(x => (x.xAxis, x.yAxis)).ToList();
        }
    }

    /// <summary>
    /// Holds four results, one per swept parameter, all with the same TotalVectors.
    /// </summary>
    public readonly struct KinematicSensitivityResults
    {
        public readonly IndividualKinematicSensitivityResults SlopeDip;
        public readonly IndividualKinematicSensitivityResults SlopeDipDirection;
        public readonly IndividualKinematicSensitivityResults FrictionAngle;
        public readonly IndividualKinematicSensitivityResults LateralLimits;

        public KinematicSensitivityResults(IndividualKinematicSensitivityResults slopeDip,
            IndividualKinematicSensitivityResults slopeDipDirection,
            IndividualKinematicSensitivityResults frictionAngle,
            IndividualKinematicSensitivityResults lateralLimits)
        {
            SlopeDip = slopeDip;
            SlopeDipDirection = slopeDipDirection;
            FrictionAngle = frictionAngle;
            LateralLimits = lateralLimits;
        }
    }

    /// <summary>
    /// Makes a single pass over the poles. Each pole's quantity is added to the total, then to
    /// every sweep point, across all four parameters, whose PlanarSlidingKinematicAnalysis puts the
    /// pole inside the critical zone. An analysis is built for each pole at each point, so the work
    /// grows with the number of poles times the total number of sweep points.
    /// </summary>
    public static KinematicSensitivityResults ComputePlanarSlidingKinematicSensitivityResults(
        IPolesProvider polesProvider, KinematicSensitivitySettings settings, bool weighted)
    {
        // Each array comes fresh from GetSensitivityValues with every yAxis at 0, so one call
        // never adds into another call's results.
        var slopeDipValues = settings.SlopeDip.GetSensitivityValues();
        var slopeDipDirValues = settings.SlopeDipDirection.GetSensitivityValues();
        var frictionAngleValues = settings.FrictionAngle.GetSensitivityValues();
        var lateralLimitValues = settings.LateralLimits.GetSensitivityValues();

        // Counts every pole, critical or not, so percentages are relative to the whole data set.
        var runningTotalPoles = 0D;

        foreach (Planar test in polesProvider.GetAllPoles())
        {
            // The weighted flag chooses which quantity GetQuantity returns. The same value feeds
            // both the total and the counts, so the two stay on the same basis.
            var numPoles = test.GetQuantity(weighted);
            runningTotalPoles += numPoles;

            // Varies slope dip only, with the other three parameters at Current. Example: a pole
            // of quantity 2 that is critical at dips 50 and 60 but not 40 leaves the array as
            // (40,0), (50,2), (60,2) and adds 2 to the total.
            for (var i = 0; i < slopeDipValues.Length; i++)
            {
                var f = new PlanarSlidingKinematicAnalysis(slopeDipValues[i].xAxis, settings.SlopeDipDirection.Current,
                    settings.FrictionAngle.Current, settings.LateralLimits.Current);

                if (f.PlanarSliding.IsPoleInsideCritical(test))
                {
                    // Updates the point in place because an array element is a variable. The tuple
                    // is a value type, so the same line written against a List element would not
                    // compile.
                    slopeDipValues[i].yAxis += numPoles;
                }
            }

            // Same pattern, with slope dip direction as the varied parameter. The friction angle
            // and lateral limit loops below follow it too.
            for (var i = 0; i < slopeDipDirValues.Length; i++)
            {
                var f = new PlanarSlidingKinematicAnalysis(settings.SlopeDip.Current, slopeDipDirValues[i].xAxis,
                    settings.FrictionAngle.Current, settings.LateralLimits.Current);

                if (f.PlanarSliding.IsPoleInsideCritical(test))
                {
                    slopeDipDirValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < frictionAngleValues.Length; i++)
            {
                var f = new PlanarSlidingKinematicAnalysis(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, frictionAngleValues[i].xAxis,
                    settings.LateralLimits.Current);

                if (f.PlanarSliding.IsPoleInsideCritical(test))
                {
                    frictionAngleValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < lateralLimitValues.Length; i++)
            {
                var f = new PlanarSlidingKinematicAnalysis(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    lateralLimitValues[i].xAxis);

                if (f.PlanarSliding.IsPoleInsideCritical(test))
                {
                    lateralLimitValues[i].yAxis += numPoles;
                }
            }
        }

        // Copies the arrays into lists for the results; all four results share the one running
        // total.
        return new KinematicSensitivityResults(
            new IndividualKinematicSensitivityResults(slopeDipValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(slopeDipDirValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(frictionAngleValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(lateralLimitValues.ToList(), runningTotalPoles));
    }

    /// <summary>
    /// Same scheme as the planar version, but it runs over intersections and uses
    /// WedgeSlidingKinematicAnalysis.
    /// </summary>
    public static KinematicSensitivityResults ComputeWedgeSlidingKinematicSensitivityResults(
        IIntersectionsProvider<Planar> intersectionsProvider, KinematicSensitivitySettings settings, bool weighted)
    {
        var slopeDipValues = settings.SlopeDip.GetSensitivityValues();
        var slopeDipDirValues = settings.SlopeDipDirection.GetSensitivityValues();
        var frictionAngleValues = settings.FrictionAngle.GetSensitivityValues();
        var lateralLimitValues = settings.LateralLimits.GetSensitivityValues();

        var runningTotalPoles = 0D;

        // Only the intersections passed on by Choose are tested; anything it filters out adds to
        // neither the total nor any point.
        foreach (var test in intersectionsProvider.GetAllIntersections().Choose())
        {
            var numPoles = test.GetQuantity(weighted);
            runningTotalPoles += numPoles;

            for (var i = 0; i < slopeDipValues.Length; i++)
            {
                var f = new WedgeSlidingKinematicAnalysis<Planar>(slopeDipValues[i].xAxis,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    settings.LateralLimits.Current);

                // An intersection counts once per point if it lies in either the both-joints zone
                // or the single-joint zone. The || stops after the first hit, so lying in both
                // zones does not add its quantity twice.
                if (f.WedgeSlidingBothJoints.IsIntersectionInsideCritical(test) ||
                    f.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(test))
                {
                    slopeDipValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < slopeDipDirValues.Length; i++)
            {
                var f = new WedgeSlidingKinematicAnalysis<Planar>(settings.SlopeDip.Current, slopeDipDirValues[i].xAxis,
                    settings.FrictionAngle.Current, settings.LateralLimits.Current);

                if (f.WedgeSlidingBothJoints.IsIntersectionInsideCritical(test) ||
                    f.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(test))
                {
                    slopeDipDirValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < frictionAngleValues.Length; i++)
            {
                var f = new WedgeSlidingKinematicAnalysis<Planar>(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, frictionAngleValues[i].xAxis,
                    settings.LateralLimits.Current);

                if (f.WedgeSlidingBothJoints.IsIntersectionInsideCritical(test) ||
                    f.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(test))
                {
                    frictionAngleValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < lateralLimitValues.Length; i++)
            {
                var f = new WedgeSlidingKinematicAnalysis<Planar>(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    lateralLimitValues[i].xAxis);

                if (f.WedgeSlidingBothJoints.IsIntersectionInsideCritical(test) ||
                    f.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(test))
                {
                    lateralLimitValues[i].yAxis += numPoles;
                }
            }
        }

        return new KinematicSensitivityResults(
            new IndividualKinematicSensitivityResults(slopeDipValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(slopeDipDirValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(frictionAngleValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(lateralLimitValues.ToList(), runningTotalPoles));
    }

    /// <summary>
    /// Same scheme as the planar version, with FlexuralTopplingKinematicAnalysis deciding whether a
    /// pole is critical.
    /// </summary>
    public static KinematicSensitivityResults ComputeFlexuralTopplingKinematicSensitivityResults(
        IPolesProvider polesProvider, KinematicSensitivitySettings settings, bool weighted)
    {
        var slopeDipValues = settings.SlopeDip.GetSensitivityValues();
        var slopeDipDirValues = settings.SlopeDipDirection.GetSensitivityValues();
        var frictionAngleValues = settings.FrictionAngle.GetSensitivityValues();
        var lateralLimitValues = settings.LateralLimits.GetSensitivityValues();

        var runningTotalPoles = 0D;

        foreach (Planar test in polesProvider.GetAllPoles())
        {
            var numPoles = test.GetQuantity(weighted);
            runningTotalPoles += numPoles;

            for (var i = 0; i < slopeDipValues.Length; i++)
            {
                var f = new FlexuralTopplingKinematicAnalysis(slopeDipValues[i].xAxis,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    settings.LateralLimits.Current);

                if (f.FlexuralToppling.IsPoleInsideCritical(test))
                {
                    slopeDipValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < slopeDipDirValues.Length; i++)
            {
                var f = new FlexuralTopplingKinematicAnalysis(settings.SlopeDip.Current, slopeDipDirValues[i].xAxis,
                    settings.FrictionAngle.Current, settings.LateralLimits.Current);

                if (f.FlexuralToppling.IsPoleInsideCritical(test))
                {
                    slopeDipDirValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < frictionAngleValues.Length; i++)
            {
                var f = new FlexuralTopplingKinematicAnalysis(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, frictionAngleValues[i].xAxis,
                    settings.LateralLimits.Current);

                if (f.FlexuralToppling.IsPoleInsideCritical(test))
                {
                    frictionAngleValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < lateralLimitValues.Length; i++)
            {
                var f = new FlexuralTopplingKinematicAnalysis(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    lateralLimitValues[i].xAxis);

                if (f.FlexuralToppling.IsPoleInsideCritical(test))
                {
                    lateralLimitValues[i].yAxis += numPoles;
                }
            }
        }

        return new KinematicSensitivityResults(
            new IndividualKinematicSensitivityResults(slopeDipValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(slopeDipDirValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(frictionAngleValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(lateralLimitValues.ToList(), runningTotalPoles));
    }

    /// <summary>
    /// Same scheme as the wedge version, over intersections chosen the same way.
    /// </summary>
    public static KinematicSensitivityResults ComputeDirectTopplingKinematicSensitivityResults(
        IIntersectionsProvider<Planar> intersectionsProvider,
        KinematicSensitivitySettings settings, bool weighted)
    {
        var slopeDipValues = settings.SlopeDip.GetSensitivityValues();
        var slopeDipDirValues = settings.SlopeDipDirection.GetSensitivityValues();
        var frictionAngleValues = settings.FrictionAngle.GetSensitivityValues();
        var lateralLimitValues = settings.LateralLimits.GetSensitivityValues();

        var runningTotalPoles = 0D;

        foreach (var test in intersectionsProvider.GetAllIntersections().Choose())
        {
            var numPoles = test.GetQuantity(weighted);
            runningTotalPoles += numPoles;

            for (var i = 0; i < slopeDipValues.Length; i++)
            {
                var f = new DirectTopplingKinematicAnalysis<Planar>(slopeDipValues[i].xAxis,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    settings.LateralLimits.Current);

                // Counts the intersection once if it lies in either the direct toppling zone or
                // the oblique toppling zone. The || keeps a hit in both zones from adding its
                // quantity twice.
                if (f.DirectToppling.IsIntersectionInsideCritical(test) ||
                    f.ObliqueToppling.IsIntersectionInsideCritical(test))
                {
                    slopeDipValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < slopeDipDirValues.Length; i++)
            {
                var f = new DirectTopplingKinematicAnalysis<Planar>(settings.SlopeDip.Current, slopeDipDirValues[i].xAxis,
                    settings.FrictionAngle.Current, settings.LateralLimits.Current);

                if (f.DirectToppling.IsIntersectionInsideCritical(test) ||
                    f.ObliqueToppling.IsIntersectionInsideCritical(test))
                {
                    slopeDipDirValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < frictionAngleValues.Length; i++)
            {
                var f = new DirectTopplingKinematicAnalysis<Planar>(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, frictionAngleValues[i].xAxis,
                    settings.LateralLimits.Current);

                if (f.DirectToppling.IsIntersectionInsideCritical(test) ||
                    f.ObliqueToppling.IsIntersectionInsideCritical(test))
                {
                    frictionAngleValues[i].yAxis += numPoles;
                }
            }

            for (var i = 0; i < lateralLimitValues.Length; i++)
            {
                var f = new DirectTopplingKinematicAnalysis<Planar>(settings.SlopeDip.Current,
                    settings.SlopeDipDirection.Current, settings.FrictionAngle.Current,
                    lateralLimitValues[i].xAxis);

                if (f.DirectToppling.IsIntersectionInsideCritical(test) ||
                    f.ObliqueToppling.IsIntersectionInsideCritical(test))
                {
                    lateralLimitValues[i].yAxis += numPoles;
                }
            }
        }

        return new KinematicSensitivityResults(
            new IndividualKinematicSensitivityResults(slopeDipValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(slopeDipDirValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(frictionAngleValues.ToList(), runningTotalPoles),
            new IndividualKinematicSensitivityResults(lateralLimitValues.ToList(), runningTotalPoles));
    }
}
