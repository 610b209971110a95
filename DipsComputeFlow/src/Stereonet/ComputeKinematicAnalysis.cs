/*
 * Counts how much of a pole set, and of a set of planar intersections, falls inside the critical
 * zones of kinematic slope checks, all driven by one settings struct. CreateCachedComputeTask
 * wires the same settings and weighting flag into two independent compute tasks, one over poles
 * and one over intersections, each wrapped in a CachedComputeTask. Each task's ComputeFunction
 * forwards to a static method. That method builds the analysis objects from the settings and walks
 * every item once. It adds each item's quantity to a running total and to every zone total whose
 * test the item passes.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsData.KinematicAnalysis;
using DipsData.PoleData;
using LORRAVIA.CommonCode;

#endregion

namespace DipsComputeFlow.Stereonet;

public static class ComputeKinematicAnalysis
{
    /// <summary>
    /// Returns a pair of tasks that share the settings and weighted inputs but read different
    /// providers, so each result is computed by its own task.
    /// </summary>
    public static (CachedComputeTask<PlanarResults> Planar, CachedComputeTask<IntersectionResults> Intersection)
        CreateCachedComputeTask(DynamicValue<IPolesProvider> polesProvider,
            DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider,
            DynamicValue<KinematicAnalysisSettings> settings, DynamicValue<bool> weighted)
    {
        CachedComputeTask<PlanarResults> planarResults = new(new ComputeIndividualPlanarKinematicAnalysis(polesProvider, settings, weighted));
        CachedComputeTask<IntersectionResults> intersectionResults =
            new(new ComputeIndividualIntersectionKinematicAnalysis(intersectionsProvider, settings, weighted));

        return (planarResults, intersectionResults);
    }

    /// <summary>
    /// Slope geometry and limits used by every kinematic test; value equality makes two settings
    /// with the same four numbers compare equal.
    /// </summary>
    public readonly struct KinematicAnalysisSettings(
        double slopeDip,
        double slopeDipDirection,
        double frictionAngle,
        double lateralLimits) : IEquatable<KinematicAnalysisSettings>
    {
        public readonly double SlopeDip = slopeDip;
        public readonly double SlopeDipDirection = slopeDipDirection;
        public readonly double FrictionAngle = frictionAngle;
        public readonly double LateralLimits = lateralLimits;

        /// <summary>
        /// Compares field by field with double.Equals, under which NaN equals NaN, so settings
        /// holding NaN still match each other.
        /// </summary>
        public bool Equals(KinematicAnalysisSettings other)
        {
            return (this.SlopeDip.Equals(other.SlopeDip)) &&
                   (this.SlopeDipDirection.Equals(other.SlopeDipDirection)) &&
                   (this.FrictionAngle.Equals(other.FrictionAngle)) &&
                   (this.LateralLimits.Equals(other.LateralLimits));
        }

        public override bool Equals(object? obj)
        {
            if (obj is KinematicAnalysisSettings other)
            {
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Combines the four field hashes with a seed of 17 and a multiplier of 23. Unchecked lets
        /// the arithmetic wrap on overflow instead of throwing in a checked build. Equal settings
        /// hash alike because the same fields feed Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = (hash * 23) + SlopeDip.GetHashCode();
                hash = (hash * 23) + SlopeDipDirection.GetHashCode();
                hash = (hash * 23) + FrictionAngle.GetHashCode();
                hash = (hash * 23) + LateralLimits.GetHashCode();
                return hash;
            }
        }
    }

    /// <summary>
    /// Quantity totals for the planar tests, each a sum of pole quantities, weighted or not as
    /// asked; TotalPoleQuantity sums every pole whether or not it passes any test.
    /// </summary>
    public readonly struct PlanarResults(
        double planarSliding,
        double planarSlidingNoLimits,
        double flexuralToppling,
        double baseTopplingSliding,
        double totalPoleQuantity)
    {
        public readonly double PlanarSliding = planarSliding;
        public readonly double PlanarSlidingNoLimits = planarSlidingNoLimits;
        public readonly double FlexuralToppling = flexuralToppling;
        public readonly double BaseTopplingSliding = baseTopplingSliding;
        public readonly double TotalPoleQuantity = totalPoleQuantity;
    }

    /// <summary>
    /// Quantity totals for the intersection tests, built the same way over the intersections that
    /// have a value.
    /// </summary>
    public readonly struct IntersectionResults(
        double wedgeSliding,
        double directToppling,
        double obliqueToppling,
        double totalIntersectionQuantity)
    {
        public readonly double WedgeSliding = wedgeSliding;
        public readonly double DirectToppling = directToppling;
        public readonly double ObliqueToppling = obliqueToppling;
        public readonly double TotalIntersectionQuantity = totalIntersectionQuantity;
    }

    /// <summary>
    /// Task adapter that hands the current poles, settings and weighting flag to
    /// ComputePlanarKinematicAnalysisResults.
    /// </summary>
    public class ComputeIndividualPlanarKinematicAnalysis(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<KinematicAnalysisSettings> settings,
        DynamicValue<bool> weighted)
        : ComputeTask<IPolesProvider, KinematicAnalysisSettings, bool, PlanarResults>(polesProvider, settings, weighted)
    {
        protected override PlanarResults ComputeFunction(IPolesProvider intersectionsProvider,
            KinematicAnalysisSettings kinematicAnalysisSettings, bool weighted)
        {
            return ComputePlanarKinematicAnalysisResults(intersectionsProvider,
                kinematicAnalysisSettings,
                weighted);
        }
    }

    /// <summary>
    /// Task adapter that hands the current intersections, settings and weighting flag to
    /// ComputeIntersectionKinematicAnalysisResults.
    /// </summary>
    public class ComputeIndividualIntersectionKinematicAnalysis(
        DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider,
        DynamicValue<KinematicAnalysisSettings> settings,
        DynamicValue<bool> weighted)
        : ComputeTask<IIntersectionsProvider<Planar>, KinematicAnalysisSettings, bool,
            IntersectionResults>(intersectionsProvider, settings, weighted)
    {
        protected override IntersectionResults ComputeFunction(IIntersectionsProvider<Planar> intersectionsProvider,
            KinematicAnalysisSettings kinematicAnalysisSettings, bool weighted)
        {
            return ComputeIntersectionKinematicAnalysisResults(intersectionsProvider,
                kinematicAnalysisSettings,
                weighted);
        }
    }

    /// <summary>
    /// Builds one analysis per test and makes a single pass over every pole. Each pole's quantity
    /// goes into the total and, independently, into each test it passes. One pole can therefore
    /// count in several results, and the zone totals need not add up to the total. With no poles
    /// every result is zero.
    /// </summary>
    public static PlanarResults ComputePlanarKinematicAnalysisResults(IPolesProvider polesProvider,
                                                                      KinematicAnalysisSettings kinematicAnalysisSettings,
                                                                      bool weighted)
    {
        PlanarSlidingKinematicAnalysis planarSliding = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            kinematicAnalysisSettings.LateralLimits);

        // Same test as above but with π/2 passed as the lateral limit in place of the configured
        // one; its count becomes PlanarSlidingNoLimits.
        PlanarSlidingKinematicAnalysis planarSlidingNoLimits = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            Math.PI / 2.0);

        FlexuralTopplingKinematicAnalysis flexuralToppling = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            kinematicAnalysisSettings.LateralLimits);

        // Only its base sliding and base toppling zones are used here, for the combined base
        // result.
        DirectTopplingKinematicAnalysis<Planar> baseTopplingSliding = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            kinematicAnalysisSettings.LateralLimits);

        double quantity = 0.0;
        // Accumulates the no-limits planar count, returned as PlanarSlidingNoLimits.
        double legacyQuantity = 0.0;
        double flexualTopplingQuantity = 0.0;
        double baseTopplingSlidingQuantity = 0.0;
        double totalQuantity = 0.0;

        foreach (PoleWithExtraData polePoint in polesProvider.GetAllPoles())
        {
            // Quantity of this pole as chosen by the weighted flag; for example poles of quantity
            // 1, 2 and 0.5 give a total of 3.5.
            double localQuantity = polePoint.GetQuantity(weighted);

            totalQuantity += localQuantity;

            if (planarSliding.PlanarSliding.IsPoleInsideCritical(polePoint))
            {
                quantity += localQuantity;
            }

            if (planarSlidingNoLimits.PlanarSliding.IsPoleInsideCritical(polePoint))
            {
                legacyQuantity += localQuantity;
            }

            if (flexuralToppling.FlexuralToppling.IsPoleInsideCritical(polePoint))
            {
                flexualTopplingQuantity += localQuantity;
            }

            // A pole inside both the base sliding and base toppling zones adds its quantity once,
            // because the two tests are joined with OR.
            if (baseTopplingSliding.BaseSliding.IsPoleInsideCritical(polePoint) ||
                baseTopplingSliding.BaseToppling.IsPoleInsideCritical(polePoint))
            {
                baseTopplingSlidingQuantity += localQuantity;
            }
        }

        return new PlanarResults(quantity, legacyQuantity, flexualTopplingQuantity, baseTopplingSlidingQuantity, totalQuantity);
    }

    /// <summary>
    /// Same single-pass counting as the planar method, over intersections. Direct and oblique
    /// toppling are tested separately, so an intersection inside both adds to both totals.
    /// </summary>
    public static IntersectionResults ComputeIntersectionKinematicAnalysisResults(
        IIntersectionsProvider<Planar>
            intersectionsProvider,
        KinematicAnalysisSettings
            kinematicAnalysisSettings, bool weighted)
    {
        WedgeSlidingKinematicAnalysis<Planar> wedgeSliding = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            kinematicAnalysisSettings.LateralLimits);

        DirectTopplingKinematicAnalysis<Planar> directToppling = new(kinematicAnalysisSettings.SlopeDip,
            kinematicAnalysisSettings.SlopeDipDirection,
            kinematicAnalysisSettings.FrictionAngle,
            kinematicAnalysisSettings.LateralLimits);

        double wedgeSlidingQuantity = 0.0;
        double directTopplingQuantity = 0.0;
        double obliqueTopplingQuantity = 0.0;
        double totalIntersectionQuantity = 0.0;

        // Intersections without a value are dropped before the loop, so they add to neither the
        // zone totals nor the total.
        IEnumerable<Intersection<Planar>> intersections =
            intersectionsProvider.GetAllIntersections().Where(x => x.HasValue).Select(x => x.Value);

        foreach (Intersection<Planar> intersectionPoint in intersections)
        {
            double localQuantity = intersectionPoint.GetQuantity(weighted);

            totalIntersectionQuantity += localQuantity;

            // Single-joint and both-joint wedge sliding are joined with OR, so an intersection in
            // either or both adds its quantity once.
            if (wedgeSliding.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(intersectionPoint) ||
                wedgeSliding.WedgeSlidingBothJoints.IsIntersectionInsideCritical(intersectionPoint))
            {
                wedgeSlidingQuantity += localQuantity;
            }

            if (directToppling.DirectToppling.IsIntersectionInsideCritical(intersectionPoint))
            {
                directTopplingQuantity += localQuantity;
            }

            if (directToppling.ObliqueToppling.IsIntersectionInsideCritical(intersectionPoint))
            {
                obliqueTopplingQuantity += localQuantity;
            }
        }

        return new IntersectionResults(wedgeSlidingQuantity, directTopplingQuantity, obliqueTopplingQuantity, totalIntersectionQuantity);
    }
}
