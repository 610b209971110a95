using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using Xunit;

namespace Dips.Tests;

/// <summary>Poles made in degrees, and clusters of them, for the statistics, clustering and contour tests.</summary>
internal static class TestPoles
{
    public const double Deg = Math.PI / 180;

    public static Pole Pole(double trend, double plunge, double weight = 1) =>
        new(new TrendPlunge(trend * Deg, plunge * Deg), 1, weight, Maybe<Vector3D>.None, Maybe<double>.None);

    /// <summary>A pole at the centre and a ring of n poles at spread degrees from it, evenly round it.</summary>
    public static List<Pole> Cluster(double trend, double plunge, double spread, int n)
    {
        var centre = new TrendPlunge(trend * Deg, plunge * Deg);
        var offset = new TrendPlunge(trend * Deg, (plunge - spread) * Deg);
        var poles = new List<Pole> { Pole(trend, plunge) };
        for (int i = 0; i < n; i++)
        {
            var p = TrendPlunge.GetRotatedTrendPlunge(centre, 2 * Math.PI * i / n, offset)!;
            poles.Add(new Pole(p, 1, 1, Maybe<Vector3D>.None, Maybe<double>.None));
        }
        return poles;
    }

    public static double AngleDeg(TrendPlunge a, TrendPlunge b) => TrendPlunge.MeasureAngle(a, b, false) / Deg;
}

public class SetStatisticsTests
{
    private static readonly List<Pole> Set = TestPoles.Cluster(120, 40, 10, 8);

    [Fact]
    public void FisherStatistics_OfARingAroundItsCentre()
    {
        // Nine unit poles, eight of them 10 degrees off the centre: R = 1 + 8 cos 10 = 8.87846,
        // K = (N - 1) / (N - R) = 8 / 0.12154 = 65.823.
        var mean = SetStatistics.ComputeMeanPolePlane(Set, false).Value;
        Assert.True(TestPoles.AngleDeg(mean, TestPoles.Pole(120, 40)) < 0.05);
        Assert.Equal(65.82, SetStatistics.ComputeFisherK(Set, false).Value, 0.3);

        // 95 %: cos a = 1 + ln(0.05) / (R K) gives 5.804 degrees; cos v = 1 + ln(0.05) / K gives 17.352.
        Assert.Equal(5.804, SetStatistics.ComputeConfidenceAngle(Set, 95, false).Value / TestPoles.Deg, 0.02);
        Assert.Equal(17.352, SetStatistics.ComputeVariabilityAngle(Set, 95, false).Value / TestPoles.Deg, 0.05);
    }

    [Fact]
    public void FisherStatistics_WeightedMeanFollowsTheHeavyPole()
    {
        var poles = new List<Pole> { TestPoles.Pole(0, 30, weight: 3), TestPoles.Pole(0, 60, weight: 1) };

        // Unweighted the mean lies halfway; weighted 3 : 1 it is
        // atan((3 sin 30 + sin 60) / (3 cos 30 + cos 60)) = 37.37 degrees.
        Assert.Equal(45, SetStatistics.ComputeMeanPolePlane(poles, false).Value.Plunge / TestPoles.Deg, 0.05);
        Assert.Equal(37.37, SetStatistics.ComputeMeanPolePlane(poles, true).Value.Plunge / TestPoles.Deg, 0.05);
    }

    [Fact]
    public void FisherStatistics_NoneWithoutSpreadOrPoles()
    {
        var same = new List<Pole> { TestPoles.Pole(10, 20), TestPoles.Pole(10, 20) };
        Assert.True(SetStatistics.ComputeFisherK(same, false).HasNoValue);
        Assert.True(SetStatistics.ComputeConfidenceAngle(same, 95, false).HasNoValue);
        Assert.True(SetStatistics.ComputeMeanPolePlane(new List<Pole>(), false).HasNoValue);
    }

    [Theory]
    [InlineData(125, 45, true)]
    [InlineData(120, 52, true)]
    [InlineData(120, 55, false)]
    [InlineData(300, -40, false)]
    public void CircularWindow_HoldsPolesWithinItsCone(double trend, double plunge, bool inside)
    {
        var window = new CircularWindow(new TrendPlunge(120 * TestPoles.Deg, 40 * TestPoles.Deg), 12 * TestPoles.Deg);

        Assert.Equal(inside, window.IsPoleInside(TestPoles.Pole(trend, plunge)));
        Assert.All(Set, p => Assert.True(window.IsPoleInside(p)));
    }

    [Theory]
    [InlineData(5, 20, true)]     // across north
    [InlineData(350, 10, true)]   // on a corner
    [InlineData(180, 20, false)]
    [InlineData(5, 45, false)]
    public void CurvedWindow_SpansTrendAcrossNorthAndPlungeRange(double trend, double plunge, bool inside)
    {
        var a = new TrendPlunge(350 * TestPoles.Deg, 10 * TestPoles.Deg);
        var b = new TrendPlunge(20 * TestPoles.Deg, 40 * TestPoles.Deg);
        var pole = TestPoles.Pole(trend, plunge);

        Assert.Equal(inside, new CurvedWindow(a, b).IsPoleInside(pole));
        Assert.Equal(inside, new CurvedWindow(b, a).IsPoleInside(pole));
    }

    [Theory]
    [InlineData(120, 40, false, true)]
    [InlineData(120, 62, false, false)]
    [InlineData(300, 5, false, false)]
    [InlineData(300, 5, true, true)]
    public void FreehandWindow_HoldsPolesInsideItsPolygon(double trend, double plunge, bool wrapped, bool inside)
    {
        // A hexagon 20 degrees round the set, and a second one across the rim that counts only when wrapped.
        FreehandWindow Hexagon(double t, double p, bool w) =>
            new(TestPoles.Cluster(t, p, 20, 6).Skip(1).Cast<TrendPlunge>().ToList(), w);
        var window = new FreehandWindowWrapped(Hexagon(120, 40, false), Hexagon(300, 5, wrapped));

        Assert.Equal(inside, window.IsPoleInside(TestPoles.Pole(trend, plunge)));
        Assert.All(Set, p => Assert.True(window.PrimaryWindow.IsPoleInside(p)));
    }
}
