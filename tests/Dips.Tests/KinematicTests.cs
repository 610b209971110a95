/*
 * Each kinematic zone is probed with poles or intersection lines set just either side of its
 * limits. The critical-vector and sensitivity computes are then run on small sets of planes, and
 * their counts are compared with what the zones give. The two theories build an analysis per mode
 * string and ask its zone directly. The facts first await ComputeUnfiltered, so that
 * UnfilteredComputeRun holds the run, and then hand its pole and intersection providers to the
 * compute tasks.
 */
using CSharpFunctionalExtensions;
using DipsComputeFlow.Chart;
using DipsComputeFlow.Stereonet;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsData.KinematicAnalysis;
using LORRAVIA.CommonCode;
using Xunit;
using static Dips.Tests.Flow;

namespace Dips.Tests;

/// <summary>
/// A slope dipping 60 toward 180 with a friction angle of 30 and lateral limits of 20.
/// </summary>
public class KinematicTests
{
    /// <summary>
    /// Every analysis below is built from these four values, so the angles in the data are read
    /// against them. Planar dips must fall between 30 and 60, and the lateral window is 20 either
    /// side of 180, or of 000 for toppling.
    /// </summary>
    private static readonly double SlopeDip = R(60), SlopeDipDirection = R(180), Friction = R(30), Limits = R(20);

    /// <summary>
    /// Dip 45 lies between 30 and 60, while 25 and 65 fall outside it. Dip direction 195 and 164
    /// are 15 and 16 off 180, and 205 and 155 are 25 off.
    /// </summary>
    [Theory]
    // planar sliding: steeper than friction, flatter than the slope, within 20 of 180
    [InlineData("planar", 45, 180, true)]
    [InlineData("planar", 35, 180, true)]
    [InlineData("planar", 25, 180, false)]
    [InlineData("planar", 55, 180, true)]
    [InlineData("planar", 65, 180, false)]
    [InlineData("planar", 45, 195, true)]
    [InlineData("planar", 45, 205, false)]
    [InlineData("planar", 45, 164, true)]
    [InlineData("planar", 45, 155, false)]
    [InlineData("planarNoLimits", 45, 205, true)]
    [InlineData("planarNoLimits", 45, 240, false)]
    // flexural toppling: into the slope, pole below the 30° slip limit plane, within 20 of 000
    [InlineData("flexural", 70, 0, true)]
    [InlineData("flexural", 65, 0, true)]
    [InlineData("flexural", 55, 0, false)]
    [InlineData("flexural", 70, 15, true)]
    [InlineData("flexural", 70, 25, false)]
    [InlineData("flexural", 45, 180, false)]
    // base planes of toppling blocks
    [InlineData("baseToppling", 20, 90, true)]
    [InlineData("baseToppling", 35, 90, false)]
    [InlineData("baseSliding", 40, 180, true)]
    [InlineData("baseSliding", 20, 180, false)]
    public void PolesOnEitherSideOfEachLimit(string mode, double dip, double dipDirection, bool critical)
    {
        var pole = new Planar(Pole(dip, dipDirection));
        // The default arm is the "baseSliding" case. Passing Math.PI / 2 as the limits widens the
        // window to 90 either side, so 205 becomes critical.
        var zone = mode switch
        {
            "planar" => new PlanarSlidingKinematicAnalysis(SlopeDip, SlopeDipDirection, Friction, Limits).PlanarSliding,
            "planarNoLimits" => new PlanarSlidingKinematicAnalysis(SlopeDip, SlopeDipDirection, Friction, Math.PI / 2).PlanarSliding,
            "flexural" => new FlexuralTopplingKinematicAnalysis(SlopeDip, SlopeDipDirection, Friction, Limits).FlexuralToppling,
            "baseToppling" => new DirectTopplingKinematicAnalysis<Planar>(SlopeDip, SlopeDipDirection, Friction, Limits).BaseToppling,
            _ => new DirectTopplingKinematicAnalysis<Planar>(SlopeDip, SlopeDipDirection, Friction, Limits).BaseSliding,
        };
        Assert.Equal(critical, zone.IsPoleInsideCritical(pole));
    }

    /// <summary>
    /// The slope's apparent dip toward 240 is atan(tan 60 cos 60) = 40.9, so a line plunging 35
    /// there daylights and one plunging 45 does not. For toppling, within 60 of the vertical means
    /// a plunge of at least 30 (25 fails). Oblique toppling needs a plunge above 60 (65 passes, 55
    /// fails), and a trend of 15 lies inside the limits.
    /// </summary>
    [Theory]
    // wedge sliding on both planes: plunge above friction, daylighting in the face
    [InlineData("wedgeBoth", 180, 45, true)]
    [InlineData("wedgeBoth", 180, 25, false)]
    [InlineData("wedgeBoth", 180, 65, false)]
    [InlineData("wedgeBoth", 240, 35, true)]
    [InlineData("wedgeBoth", 240, 45, false)]
    // on one plane: below friction, between the slope and the friction plane great circles
    [InlineData("wedgeSingle", 240, 20, true)]
    [InlineData("wedgeSingle", 240, 12, false)]
    [InlineData("wedgeSingle", 180, 25, false)]
    [InlineData("wedgeSingle", 240, 35, false)]
    // direct toppling: into the slope within 20 of 000, within 60 of the vertical
    [InlineData("direct", 0, 40, true)]
    [InlineData("direct", 0, 25, false)]
    [InlineData("direct", 15, 65, true)]
    [InlineData("direct", 25, 40, false)]
    [InlineData("direct", 180, 40, false)]
    // oblique toppling: outside the limits but within 90 of 000, within 30 of the vertical
    [InlineData("oblique", 25, 65, true)]
    [InlineData("oblique", 25, 55, false)]
    [InlineData("oblique", 15, 65, false)]
    [InlineData("oblique", 100, 65, false)]
    public void IntersectionsOnEitherSideOfEachLimit(string mode, double trend, double plunge, bool critical)
    {
        // The two planes only fill the intersection's slots; the cases vary only the line's trend
        // and plunge.
        var plane = new Planar(0, 0);
        var line = new Intersection<Planar>(R(trend), R(plunge), plane, plane);
        var wedge = new WedgeSlidingKinematicAnalysis<Planar>(SlopeDip, SlopeDipDirection, Friction, Limits);
        var toppling = new DirectTopplingKinematicAnalysis<Planar>(SlopeDip, SlopeDipDirection, Friction, Limits);
        var zone = mode switch
        {
            "wedgeBoth" => wedge.WedgeSlidingBothJoints,
            "wedgeSingle" => wedge.WedgeSlidingSingleJoint,
            "direct" => toppling.DirectToppling,
            _ => toppling.ObliqueToppling,
        };
        Assert.Equal(critical, zone.IsIntersectionInsideCritical(line));
    }

    [Fact]
    public async Task CriticalVectorsCountThePolesAndIntersectionsOfTheRun()
    {
        // The planes match theory rows: 45/180 slides, 45/205 slides only without limits, 70/000
        // topples flexurally and 20/090 is a toppling base.
        var manager = Manager(new WriteableDynamicValue<double>(R(15)), (45, 180, 1), (45, 205, 1), (70, 0, 1), (20, 90, 1));
        await manager.ComputeUnfiltered();
        var run = manager.UnfilteredComputeRun;
        var settings = Const(new ComputeKinematicAnalysis.KinematicAnalysisSettings(SlopeDip, SlopeDipDirection, Friction, Limits));
        // The compute is disposed at the end of the test, and ComputeAll must run before
        // PlanarKATask and IntersectionKATask are read.
        using var critical = new ComputeCriticalVectors(run.GetPolesProviderDV(), run.Intersections.AllPoleIntersections, settings, Const(false));
        critical.ComputeAll();

        var planar = critical.PlanarKATask.Value;
        Assert.Equal(4, planar.TotalPoleQuantity);
        Assert.Equal(1, planar.PlanarSliding);
        Assert.Equal(2, planar.PlanarSlidingNoLimits);
        Assert.Equal(1, planar.FlexuralToppling);
        Assert.Equal(2, planar.BaseTopplingSliding);

        // Four poles give 6 intersection pairs, and Choose keeps only the Maybe values that hold
        // one. The expected wedge count is recounted from those lines with the two wedge zones
        // rather than fixed.
        var lines = run.Intersections.AllPoleIntersections.Value.GetAllIntersections().Choose().ToList();
        var wedge = new WedgeSlidingKinematicAnalysis<Planar>(SlopeDip, SlopeDipDirection, Friction, Limits);
        var intersection = critical.IntersectionKATask.Value;
        Assert.Equal(6, intersection.TotalIntersectionQuantity);
        Assert.Equal(lines.Count(l => wedge.WedgeSlidingBothJoints.IsIntersectionInsideCritical(l) || wedge.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(l)), intersection.WedgeSliding);
        Assert.True(intersection.WedgeSliding > 0);
    }

    [Fact]
    public async Task SensitivityVariesSlopeDipAndFrictionAndCountsCriticalPoles()
    {
        // Five planes dip toward 180 at 35 to 75. Sweeping the slope dip 40 to 80 in steps of 10
        // admits one more plane each step (1 to 5). At a slope of 60, friction 20 and 30 leave 35,
        // 45 and 55 critical (3), while friction 40 leaves 45 and 55 (2, that is 40 %).
        var manager = Manager(new WriteableDynamicValue<double>(R(15)), (35, 180, 1), (45, 180, 1), (55, 180, 1), (65, 180, 1), (75, 180, 1));
        await manager.ComputeUnfiltered();
        var sweep = new ComputeKinematicSensitivity.KinematicSensitivitySettings(
            new ComputeKinematicSensitivity.AngleSensitivityRange(true, SlopeDip, R(40), R(80), R(10)),
            new ComputeKinematicSensitivity.AngleSensitivityRange(false, SlopeDipDirection, 0, 0, 1),
            new ComputeKinematicSensitivity.AngleSensitivityRange(true, Friction, R(20), R(40), R(10)),
            new ComputeKinematicSensitivity.AngleSensitivityRange(false, Limits, 0, 0, 1));
        // The dip direction and lateral limit ranges are switched off, so no lateral limit points
        // are made.
        var task = ComputeKinematicSensitivity.CreatePlanarSlidingCachedComputeTask(manager.UnfilteredComputeRun.GetPolesProviderDV(), Const(sweep), Const(false));
        await task.ComputeAsync();

        Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, task.Value.SlopeDip.GetNumberCritical().Select(x => x.yAxis));
        Assert.Equal(new double[] { 3, 3, 2 }, task.Value.FrictionAngle.GetNumberCritical().Select(x => x.yAxis));
        Assert.Equal(40.0, task.Value.FrictionAngle.GetPercentCritical()[2].yAxis, 9);
        Assert.Empty(task.Value.LateralLimits.GetNumberCritical());
    }
}
