/*
 * Draws the parameters of one random fracture for a DFN set. The position is uniform in an
 * axis-aligned region, and the orientation is either fixed, spread by a Fisher distribution, or
 * bootstrapped from measured borehole fractures. Pole rotation, scale and elongation come from the
 * set's DFNSampler. Every random draw uses the sampler's Random, so the order of the draws inside
 * Generate decides which numbers each property gets for a given seed.
 */
using DipsAPI.CoreTypes;
using DipsAPI;
using LDViewport;
using DipsAPI.DipsModel;
using DipsData.StatisticalAnalysis;

namespace DipsProject;

public static class DfnFractureSampling
{
    public static DfnFractureParams Generate(
        AABB region,
        DFNSetBaecherOptions options,
        DFNSampler dfnSampler)
    {
        // Each axis is min + span × u, with u in [0,1) drawn separately in X, Y, Z order; e.g. an
        // X range of 0 to 20 with u = 0.25 gives X = 5.
        var location = new LDViewport.Vector3(
            (float)(region.Min.X + (region.Max.X - region.Min.X) * dfnSampler.Random.NextDouble()),
            (float)(region.Min.Y + (region.Max.Y - region.Min.Y) * dfnSampler.Random.NextDouble()),
            (float)(region.Min.Z + (region.Max.Z - region.Min.Z) * dfnSampler.Random.NextDouble())
        );

        var dipDeg = options.Orientation.DipDeg;
        var dirDeg = options.Orientation.DirectionDeg;

        // Bootstrap uses one measured fracture plane as the mean and applies Options.Noise as the
        // Fisher concentration around it. Fisher with K1 <= 0 keeps the fixed dip and direction.
        if (options.Orientation.Distribution == OrientationDistribution.Bootstrap)
        {
            // Replaces the configured dip and direction with those of one measured fracture, which
            // then becomes the Fisher mean.
            SampleDipDirFromSelectedPolePlanes(dfnSampler, options.DataSource.Boreholes, out dipDeg, out dirDeg);
            var randomOrientation = DipsData.BearingData.DipDipDirection.GenerateRandomFisherPlane(dfnSampler.Random, dipDeg * (Math.PI / 180), dirDeg * (Math.PI / 180), options.Orientation.Noise);
            dipDeg = randomOrientation.Dip * (180 / Math.PI);
            dirDeg = randomOrientation.DipDirection * (180 / Math.PI);
        }
        else if (options.Orientation.Distribution == OrientationDistribution.Fisher && options.Orientation.K1 > 0)
        {
            // GenerateRandomFisherPlane takes and returns radians, so the degrees are converted in
            // and back out. Any other distribution, or Fisher with K1 not positive, keeps the
            // configured dip and direction unchanged.
            var dip = dipDeg * Math.PI / 180;
            var dir = dirDeg * Math.PI / 180;
            var randomOrientation = DipsData.BearingData.DipDipDirection.GenerateRandomFisherPlane(dfnSampler.Random, dip, dir, options.Orientation.K1);
            dipDeg = randomOrientation.Dip * (180 / Math.PI);
            dirDeg = randomOrientation.DipDirection * (180 / Math.PI);
        }

        // Object initializer members are evaluated in the order written, so pole rotation is drawn
        // before scale and scale before elongation, each advancing the shared Random. Reordering
        // them changes the values for the same seed. Sides and elongation angle are copied from
        // the options, not sampled.
        var result = new DfnFractureParams()
        {
            Location = new DipsAPI.CoreTypes.Vector3(location.X, location.Y, location.Z),
            DipDeg = dipDeg,
            DirectionDeg = dirDeg,
            PoleRotation = dfnSampler.RotationDistributionSample(options),
            Scale = dfnSampler.SizeDistributionSample(options),
            Elongation = dfnSampler.ElongationDistributionSample(options),
            ElongationAngle = options.Shape.Elongation.AngleDeg,
            Sides = options.Shape.Sides
        };

        return result;
    }

    /// <summary>
    /// Treats the fractures of all boreholes as one flattened list and maps a random index back to
    /// a borehole by subtracting each borehole's count in turn. E.g. counts 3 and 5 give 8 entries;
    /// index 5 skips the first borehole (5 ≥ 3), becomes 2, and picks the third fracture of the
    /// second borehole.
    /// </summary>
    private static void SampleDipDirFromSelectedPolePlanes(DFNSampler dfnSampler, List<DFNBorehole> boreholes, out double dipDeg, out double dirDeg)
    {
        dipDeg = 0;
        dirDeg = 0;
        var poleCount = boreholes.Select(x => x.Fractures.Count).Sum();
        // Random.Next() is never negative, so the remainder lies in [0, poleCount).
        var randomPoleIndex = dfnSampler.Random.Next() % poleCount;
        DFNFracture? selectedPole = null;
        foreach (var borehole in boreholes)
        {
            if (randomPoleIndex < borehole.Fractures.Count)
            {
                selectedPole = borehole.Fractures[randomPoleIndex];
                break;
            }

            randomPoleIndex -= borehole.Fractures.Count;
        }

        if (selectedPole == null)
            selectedPole = boreholes.First().Fractures[0]; // Fallback, should not happen

        dipDeg = selectedPole.DipDegrees;
        dirDeg = selectedPole.DipDirectionDegrees;
    }
}
