using System.Drawing;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using DipsProject;
using DipsStereonet.Contour;
using Xunit;

namespace Dips.Tests;

public class ContourTests
{
    private static readonly TrendPlunge Centre = new(120 * TestPoles.Deg, 40 * TestPoles.Deg);

    /// <summary>Nine poles within 5 degrees of 120/40 and six scattered ones of weight 2.</summary>
    private static readonly List<Pole> Poles = TestPoles.Cluster(120, 40, 5, 8)
        .Concat(new[] { (10.0, 20.0), (200, 60), (250, 10), (330, 80), (40, 50), (170, 5) }
            .Select(p => TestPoles.Pole(p.Item1, p.Item2, weight: 2)))
        .ToList();

    private static IContour Make(string kind, bool weighted) => kind == "Fisher"
        ? new FisherVectorDensityContour<Pole>(1, Poles, weighted)
        : new SchmidtVectorDensityContour<Pole>(1, Poles, weighted);

    [Theory]
    [InlineData("Fisher")]
    [InlineData("Schmidt")]
    public void Density_PeaksAtTheCluster(string kind)
    {
        var contour = Make(kind, false);

        var grid = from t in Enumerable.Range(0, 72)
                   from p in Enumerable.Range(0, 19)
                   select new TrendPlunge(t * 5 * TestPoles.Deg, p * 5 * TestPoles.Deg);
        var peak = grid.MaxBy(contour.ComputeQueryPoint)!;

        Assert.True(TestPoles.AngleDeg(peak, Centre) <= 5, $"peak at {peak.Trend / TestPoles.Deg}/{peak.Plunge / TestPoles.Deg}");
    }

    [Theory]
    // Count circle of 1 % has radius sqrt(0.02) rad = 8.1 degrees. Schmidt counts the nine cluster
    // poles in it: 9 / 15, or 9 / 21 when the six others weigh 2. Fisher adds 1 for the centre
    // pole and the table value at 5 degrees (index 15.43: 0.88626) for each of the other eight.
    [InlineData("Schmidt", false, 9.0 / 15)]
    [InlineData("Schmidt", true, 9.0 / 21)]
    [InlineData("Fisher", false, 0.53934)]
    [InlineData("Fisher", true, 0.38524)]
    public void Density_AtTheClusterCentre(string kind, bool weighted, double expected)
    {
        var contour = Make(kind, weighted);

        Assert.Equal(expected, contour.ComputeQueryPoint(Centre), 3);
        // Poles are axes: the opposite direction has the same density.
        Assert.Equal(expected, contour.ComputeQueryPoint(Centre.ReverseDirection()), 3);
    }

    /// <summary>An HSL colour table from mid grey to red keeps the lightness both ends share.</summary>
    [Fact]
    public void HslColours_FromGreyKeepItsLightness()
    {
        var options = new DipsAPI.ContourOptions { MinColor = Color.FromArgb(128, 128, 128), MaxColor = Color.Red, Intervals = 5, ColorInterpolationMethod = DipsAPI.eColorInterpolationMethod.HSLAcute };
        var interpolator = ContourInterpolatorFactory.BuildInterpolator(options, 0, 10);

        Assert.All(new[] { 3.0, 5, 7 }, v => Assert.Equal(0.5, interpolator.GetColor(v).GetBrightness(), 1));
    }

    [Fact]
    public void Quantitative_value_on_a_measured_direction_is_its_measured_value()
    {
        var contour = new QuantitativeContour(new (TrendPlunge, Maybe<double>, double)[]
        {
            (new TrendPlunge(45 * TestPoles.Deg, 30 * TestPoles.Deg), 5.0, 1),
            (new TrendPlunge(60 * TestPoles.Deg, 30 * TestPoles.Deg), 3.0, 1),
        });

        Assert.Equal(5.0, contour.ComputeQueryPoint(new TrendPlunge(45 * TestPoles.Deg, 30 * TestPoles.Deg)));
    }
}
