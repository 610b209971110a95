using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.JointingAnalysis;
using DipsData.TraverseData;
using Xunit;

namespace Dips.Tests;

public class JointingTests
{
    private const double Deg = TestPoles.Deg;

    [Theory]
    // [0,1]: pieces .05 .25 .05 .65 -> .9; [.5,1.5]: .5 .04 .46 -> .96; [1,2]: .04 .46 .05 .05 .4 -> .86.
    [InlineData(new[] { 0, 0.05, 0.3, 0.35, 1.0, 1.04, 1.5, 1.55, 1.6, 2.0 }, 1.0, 0.5, new[] { 0.9, 0.96, 0.86 })]
    // Steps of 0.1 do not add up exactly; the last window still ends on the last distance (0.9).
    [InlineData(new[] { 0, 0.45, 0.5, 0.9 }, 0.3, 0.1, new[] { 1, 1, 0.25 / 0.3, 0.25 / 0.3, 0.2 / 0.3, 1, 1 })]
    public void MovingIntervalRQD_CountsPiecesAtLeastTheCutoff(double[] distances, double interval, double step, double[] expected)
    {
        var rqd = new MovingIntervalRQDAnalysis(interval, step).GetRQDIntervals(distances, 0.1);

        Assert.Equal(expected.Length, rqd.Count);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.Equal(interval + i * step, rqd[i].Distance, 1e-9);
            Assert.Equal(expected[i], rqd[i].RQD, 1e-9);
        }
    }

    [Theory]
    // A clinorule line trending 30: relative trends are turned by 30, weight = 1 / cos(pole to line).
    [InlineData(0, 0, 1.0)]
    [InlineData(30, 0, 1.1547)]     // 30 degrees off the line
    [InlineData(60, 0, 2.0)]        // 60 degrees off
    [InlineData(0, 60, 2.0)]
    [InlineData(90, 0, 3.8637)]     // square to the line: capped at 1 / sin 15
    public void TerzaghiWeight_OfAScanline(double trend, double plunge, double weight)
    {
        var traverse = new SpotMappingTraverseData("T1", new ClinoruleTraverse(new Linear(30 * Deg, 0)), new TrendBearing(0));

        var pole = traverse.ProcessPoleBearing(15 * Deg, Discontinuity(trend, plunge));

        Assert.Equal(weight, pole.Weight, 3);
        Assert.Equal((trend + 30) * Deg, pole.Trend, 3);
    }

    [Theory]
    // A horizontal mapped surface: weight = 1 / sin(pole to surface normal), capped at 1 / sin 15.
    [InlineData(45, 0, 1.0)]
    [InlineData(45, 60, 2.0)]
    [InlineData(45, 70, 2.9238)]
    [InlineData(45, 80, 3.8637)]
    public void TerzaghiWeight_OfAMappedSurface(double trend, double plunge, double weight)
    {
        var traverse = new SpotMappingTraverseData("S1", new PlanarTraverse(new Planar(0, 90 * Deg)), new TrendBearing(0));

        Assert.Equal(weight, traverse.ProcessPoleBearing(15 * Deg, Discontinuity(trend, plunge)).Weight, 3);
    }

    private static SpotMappingDiscontinuity Discontinuity(double trend, double plunge) =>
        new(new TrendPlunge(trend * Deg, plunge * Deg), 1, Maybe<Vector3D>.None, Maybe<double>.None);
}
