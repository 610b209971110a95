using CSharpFunctionalExtensions;
using DipsComputeFlow;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.TraverseData;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A traverse as DipsEngine builds one: spot-mapped planes (dip, dip direction in degrees,
/// quantity) processed through the traverse data with the current minimum bias angle.
/// </summary>
internal sealed class PlanesTraverse : ITraverseClosuredOverEverythingExceptBiasAngle
{
    private readonly SpotMappingTraverseData data;
    private readonly List<SpotMappingDiscontinuity> rows;

    public PlanesTraverse(ISpotMappingTraverse traverse, params (double dip, double dipDir, double quantity)[] planes)
    {
        data = new SpotMappingTraverseData("T", traverse, new TrendBearing(0));
        rows = planes.Select(p => new SpotMappingDiscontinuity(Flow.Pole(p.dip, p.dipDir), p.quantity, Maybe<Vector3D>.None, Maybe<double>.None)).ToList();
    }

    public ITraverseData Traverse => data;
    public IEnumerable<object> GetColumns() => [];
    public IEnumerable<PoleWithExtraData> GetPoles(double minBiasAngle) =>
        rows.Select(r => new PoleWithExtraData(data.ProcessPoleBearing(minBiasAngle, r)!, data, _ => Maybe<object>.None));
}

internal static class Flow
{
    public static double R(double degrees) => degrees * Math.PI / 180.0;
    public static double D(double radians) => radians * 180.0 / Math.PI;
    public static TrendPlunge Pole(double dip, double dipDir) => new DipDipDirection(R(dip), R(dipDir)).GetPoleBearing();
    public static DynamicValue<T> Const<T>(T value) => DynamicValue.DynamicValueFromConstant(value);

    /// <summary>Unit vector of a trend and plunge in degrees, x east, y north, z up.</summary>
    public static (double x, double y, double z) Vec(double trend, double plunge) =>
        (Math.Sin(R(trend)) * Math.Cos(R(plunge)), Math.Cos(R(trend)) * Math.Cos(R(plunge)), -Math.Sin(R(plunge)));

    /// <summary>A manager with one unfiltered traverse of the given planes, as DipsEngine.AddTraverse adds it.</summary>
    public static ComputeTaskManager<string> Manager(WriteableDynamicValue<double> bias, params (double, double, double)[] planes)
    {
        var manager = new ComputeTaskManager<string>(bias);
        manager.UnfilteredComputeRun.Traverses.AddTraverse(Const<ITraverseClosuredOverEverythingExceptBiasAngle>(new PlanesTraverse(new SpotMappingTraverse(), planes)), 0);
        return manager;
    }

    public static void AngleNear(double expectedDeg, double actualRad, double tol = 0.05) =>
        Assert.InRange(D(actualRad), expectedDeg - tol, expectedDeg + tol);

    /// <summary>Angle in degrees between two axes, sign ignored.</summary>
    public static double AxisAngle(TrendPlunge a, (double x, double y, double z) b)
    {
        var v = a.GetVector3D();
        return D(Math.Acos(Math.Min(1.0, Math.Abs(v.X * b.x + v.Y * b.y + v.Z * b.z))));
    }
}

public class ComputeFlowTests
{
    [Fact]
    public async Task TwoTraversesWeightPolesByBiasAngleAndRecomputeWhenItChanges()
    {
        var bias = new WriteableDynamicValue<double>(Flow.R(20));
        var manager = new ComputeTaskManager<string>(bias);
        var traverses = manager.UnfilteredComputeRun.Traverses;
        // A north-trending horizontal scanline (Terzaghi 1/cos) and a vertical scan plane facing north (1/sin).
        traverses.AddTraverse(Flow.Const<ITraverseClosuredOverEverythingExceptBiasAngle>(new PlanesTraverse(new ClinoruleTraverse(new Linear(0, 0)), (60, 180, 1), (80, 270, 2))), 0);
        traverses.AddTraverse(Flow.Const<ITraverseClosuredOverEverythingExceptBiasAngle>(new PlanesTraverse(new PlanarTraverse(new Planar(new TrendPlunge(0, 0))), (60, 180, 1), (80, 270, 3))), 1);

        await manager.ComputeUnfiltered();
        var poles = manager.UnfilteredComputeRun.GetPolesProviderDV().Value.GetAllPoles().ToList();
        // Pole 000/30 is 30° off the line (1/cos30) and 30° off the plane's normal (1/sin30); pole 090/10
        // is square to the line (capped at 1/sin20) and square to the normal (1).
        Assert.Equal(4, poles.Count);
        var expected = new[] { (1.0, 1 / Math.Cos(Flow.R(30))), (2.0, 1 / Math.Sin(Flow.R(20))), (1.0, 2.0), (3.0, 1.0) };
        foreach (var (quantity, weight) in expected)
        {
            Assert.Contains(poles, p => p.Quantity == quantity && Math.Abs(p.Weight - weight) < 1e-3 && Math.Abs(p.GetQuantity(true) - quantity * weight) < 3e-3);
        }

        // A larger bias angle caps both near-parallel poles at 1/sin40.
        bias.Value = Flow.R(40);
        await manager.ComputeUnfiltered();
        var reweighted = manager.UnfilteredComputeRun.GetPolesProviderDV().Value.GetAllPoles().ToList();
        Assert.Contains(reweighted, p => p.Quantity == 2.0 && Math.Abs(p.Weight - 1 / Math.Sin(Flow.R(40))) < 1e-3);
        Assert.Contains(reweighted, p => p.Quantity == 1.0 && p.Traverse is SpotMappingTraverseData && Math.Abs(p.Weight - 1 / Math.Sin(Flow.R(40))) < 1e-3 && ((SpotMappingTraverseData)p.Traverse).Traverse is PlanarTraverse);
    }

    private static readonly (double, double, double)[] TwoJointSets =
    [
        // set A around 45/180, set B around 80/090 with one pole wrapped to the opposite side, one stray pole
        (40, 180, 1), (50, 180, 2), (45, 170, 1),
        (80, 090, 1), (87, 270, 1), (75, 095, 1),
        (10, 045, 1),
    ];

    private static ComputeTaskManager<string> ManagerWithTwoSets(out DynamicValue<Set> setA, out DynamicValue<Set> setB)
    {
        var manager = Flow.Manager(new WriteableDynamicValue<double>(Flow.R(15)), TwoJointSets);
        setA = Flow.Const(new Set(new CircularWindow(Flow.Pole(45, 180), Flow.R(15))));
        setB = Flow.Const(new Set(new CircularWindow(Flow.Pole(80, 090), Flow.R(15))));
        var settings = Flow.Const(SetStatisticsSettings.OneTwoThreeStdDevWithCustomPercentage(true, false, false, false, 0));
        manager.SetInsertAt(0, setA, settings);
        manager.SetInsertAt(1, setB, settings);
        return manager;
    }

    [Fact]
    public async Task SetWindowsGiveAssociationsAndFisherStatistics()
    {
        var manager = ManagerWithTwoSets(out var setA, out var setB);
        await manager.ComputeUnfiltered();
        var sets = manager.UnfilteredComputeRun.Sets;

        var associations = sets.SetAssociationOutput.Value;
        Assert.Equal(3, associations.GetPolesInSet(setA.Value).Count());
        Assert.Equal(3, associations.GetPolesInSet(setB.Value).Count());
        var stray = manager.UnfilteredComputeRun.GetPolesProviderDV().Value.GetAllPoles().Single(p => Math.Abs(Flow.D(p.Plunge) - 80) < 0.1);
        Assert.True(associations.GetSetAssociation(stray).HasNoValue);

        // Fisher mean and K of set B, the wrapped pole (090/03) taken reversed (270/-03).
        var b = new[] { Flow.Vec(270, 10), Flow.Vec(270, -3), Flow.Vec(275, 15) };
        var sum = (x: b.Sum(v => v.x), y: b.Sum(v => v.y), z: b.Sum(v => v.z));
        var r = Math.Sqrt(sum.x * sum.x + sum.y * sum.y + sum.z * sum.z);
        var results = sets.GetResults(setB, false).Value;
        Assert.Equal(3, results.NumEntries);
        Assert.True(Flow.AxisAngle(results.MeanSetPlane.Value, (sum.x / r, sum.y / r, sum.z / r)) < 0.05);
        Assert.Equal((3 - 1) / (3 - r), results.SetStatistics.Value.FisherK, 0.05 * (3 - 1) / (3 - r));

        // Weighted statistics count set A's second pole twice.
        var weighted = sets.GetResults(setA, true).Value;
        Assert.Equal(4, weighted.NumPoles);
        Assert.Equal(3, weighted.NumEntries);
    }

    [Fact]
    public async Task IntersectionsOfTwoSetsFallOnTheCrossProductsOfTheirPoles()
    {
        var manager = ManagerWithTwoSets(out var setA, out var setB);
        await manager.ComputeUnfiltered();
        var intersections = manager.UnfilteredComputeRun.Intersections;

        var setVersusSet = intersections.AllSetVersusSetPoleIntersections.Value.GetAllIntersections().Choose().ToList();
        Assert.Equal(9, setVersusSet.Count);
        // Each line lies in both planes: square to both poles, in the lower hemisphere.
        foreach (var line in setVersusSet)
        {
            Assert.True(line.Plunge >= 0);
            Assert.InRange(Flow.AxisAngle(line, ToTuple(line.PlanePair.Item1)), 89.9, 90.0);
            Assert.InRange(Flow.AxisAngle(line, ToTuple(line.PlanePair.Item2)), 89.9, 90.0);
            Assert.Equal(line.PlanePair.Item1.GetQuantity(false) * line.PlanePair.Item2.GetQuantity(false), line.Quantity);
        }

        // The two mean set planes meet in one line, square to both mean poles.
        var means = intersections.UnweightedMeanSetPlaneIntersections.Value.GetAllIntersections().Choose().Single();
        var sets = manager.UnfilteredComputeRun.Sets;
        var expected = Cross(ToTuple(sets.GetResults(setA, false).Value.MeanSetPlane.Value), ToTuple(sets.GetResults(setB, false).Value.MeanSetPlane.Value));
        Assert.True(Flow.AxisAngle(means, expected) < 0.05);
        Assert.Equal(21, intersections.AllPoleIntersections.Value.Count);
    }

    private static (double, double, double) ToTuple(TrendPlunge t) => Flow.Vec(Flow.D(t.Trend), Flow.D(t.Plunge));

    private static (double x, double y, double z) Cross((double x, double y, double z) a, (double x, double y, double z) b)
    {
        var c = (x: a.y * b.z - a.z * b.y, y: a.z * b.x - a.x * b.z, z: a.x * b.y - a.y * b.x);
        var l = Math.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z);
        return (c.x / l, c.y / l, c.z / l);
    }

    [Fact]
    public async Task FoldPolesGiveTheFoldAxis()
    {
        // Bedding folded about an axis plunging 20 toward 090: the poles lie on the great circle square
        // to the axis. One pole off the girdle lies outside the fold window.
        var axis = Flow.Vec(90, 20);
        var u = Flow.Vec(270, 70);
        var v = Cross(axis, u);
        var planes = new List<(double, double, double)>();
        foreach (var theta in new[] { -50.0, -30, -10, 10, 30, 50 })
        {
            var c = Math.Cos(Flow.R(theta));
            var s = Math.Sin(Flow.R(theta));
            var p = (x: c * u.x + s * v.x, y: c * u.y + s * v.y, z: c * u.z + s * v.z);
            var tp = TrendPlunge.GetTrendPlungeFromVector3D(new Vector3D(p.x, p.y, p.z))!.EnsureBearingValidRange(false);
            var plane = DipDipDirection.ConstructFromPoleBearing(tp);
            planes.Add((Flow.D(plane.Dip), Flow.D(plane.DipDirection), 1));
        }
        planes.Add((70, 270, 5));
        var manager = Flow.Manager(new WriteableDynamicValue<double>(Flow.R(15)), planes.ToArray());
        manager.FoldInsertAt(0, Flow.Const(new Fold(new CircularWindow(new TrendPlunge(Math.PI * 1.5, Flow.R(70)), Flow.R(55)))));

        await manager.ComputeUnfiltered();
        var fold = manager.UnfilteredComputeRun.Folds.UnweightedFoldAnalysisOutputs[0].Value.Results;

        Assert.Equal(6, fold.NumEntries);
        var girdle = fold.EigenPlanes.Value.Last().Value;
        Assert.True(Flow.AxisAngle(girdle.GetPoleBearing(), axis) < 0.1);
        Assert.True(fold.WoodcockK.Value < 1.0);
        Assert.Equal(1.0, fold.EigenValues.Value.Sum(x => x.Value), 1e-9);
    }
    [Fact]
    public void JointFrequencyAndSpacingAlongATraverse()
    {
        // Joints at 0, 1, 2 (two of them) and 4 along a vertical hole.
        var joints = new List<(double, double)> { (0, 1), (1, 1), (2, 2), (4, 1) };
        Assert.Equal(new[] { (2.0, 1.0), (4.0, 1.5) },
            DipsComputeFlow.Chart.ComputeJointingAnalysis.ComputeJointFrequencyAnalysisResults(joints, new DipsComputeFlow.Chart.JointFrequencyAnalysisSettings(true, 2, 1, null!)));
        Assert.Equal(new[] { (2.0, 2.0), (3.0, 1.5), (4.0, 1.5) },
            DipsComputeFlow.Chart.ComputeJointingAnalysis.ComputeJointFrequencyAnalysisResults(joints, new DipsComputeFlow.Chart.JointFrequencyAnalysisSettings(false, 2, 1, null!)));
        Assert.Equal(1.25, DipsData.JointingAnalysis.JointFrequencyAnalysis.ComputeJointFrequencyBorehole(joints));

        var apparent = DipsData.JointingAnalysis.ApparentJointSpacingAnalysis.GetJointSpacings(joints).ToList();
        Assert.Equal(new[] { 0.0, 1.0, 1.0, 2.0 }, apparent.Select(x => x.Spacing).OrderBy(x => x));
        // A set dipping 60 meets the vertical hole at 60° to its pole: true spacing is half the apparent one.
        var hole = new BoreholeTeleviewerTraverse(new Linear(0, Math.PI / 2), new Vector3D(0, 0, 0), 10);
        var trueSpacing = DipsData.JointingAnalysis.TrueJointSpacingAnalysis.GetJointSpacings(joints, Flow.Pole(60, 90), hole, Flow.R(15)).ToList();
        Assert.Equal(new[] { 0.0, 0.5, 0.5, 1.0 }, trueSpacing.Select(x => Math.Round(x.Spacing, 3)).OrderBy(x => x));
    }

    /// <summary>
    /// Overlapping computes (each change starts the project's compute again): one that started
    /// before an input change and ends last does not put its older value in the cache.
    /// </summary>
    [Fact]
    public async Task ACachedComputeKeepsTheNewerValueWhenAnOlderComputeEndsLast()
    {
        var task = new GatedCompute();
        var cached = new CachedComputeTask<int>(task);
        var older = cached.ComputeAsync();
        // The older compute is the first to run (it starts on the pool, so a loaded machine could
        // run the newer one first, which would then wait at the gate for good).
        task.Started.Wait();
        task.Change();
        await cached.ComputeAsync();
        task.Gate.Set();
        await older;
        Assert.Equal((2, false), (cached.Value, cached.IsDirty));
    }

    /// <summary>
    /// A traverse edited while the traverses compute: the next compute brings in its new poles.
    /// </summary>
    [Fact]
    public async Task ATraverseEditedDuringTheComputeIsComputedAgainByTheNextOne()
    {
        var traverses = new ComputeTraverses(Flow.Const(Flow.R(15)));
        var first = new GatedTraverse(new PlanesTraverse(new SpotMappingTraverse(), (40, 180, 1)));
        var traverse = new WriteableDynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>(first);
        traverses.AddTraverse(traverse, 0);
        var compute = traverses.ComputeAllTraversesAsync();
        first.Started.Wait();
        traverse.Value = new PlanesTraverse(new SpotMappingTraverse(), (40, 180, 1), (80, 90, 1));
        first.Gate.Set();
        await compute;

        await traverses.ComputeAllTraversesAsync();
        Assert.Equal(2, traverses.PolesProvider.Value.GetAllPoles().Count());
    }

    /// <summary>Tells that its poles are being read and holds them back until the gate opens.</summary>
    private sealed class GatedTraverse(ITraverseClosuredOverEverythingExceptBiasAngle traverse) : ITraverseClosuredOverEverythingExceptBiasAngle
    {
        public ManualResetEventSlim Gate { get; } = new();
        public ManualResetEventSlim Started { get; } = new();
        public ITraverseData Traverse => traverse.Traverse;
        public IEnumerable<object> GetColumns() => traverse.GetColumns();
        public IEnumerable<PoleWithExtraData> GetPoles(double minBiasAngle)
        {
            Started.Set();
            Gate.Wait();
            return traverse.GetPoles(minBiasAngle);
        }
    }

    /// <summary>Counts its computes; the first tells that it started and waits at the gate.</summary>
    private sealed class GatedCompute : ComputeTask<int>
    {
        private int computes;
        public ManualResetEventSlim Gate { get; } = new();
        public ManualResetEventSlim Started { get; } = new();
        public override int ComputeSync()
        {
            int n = Interlocked.Increment(ref computes);
            if (n == 1) { Started.Set(); Gate.Wait(); }
            return n;
        }
        public void Change() => NotifyInputsChanged();
        public override void Dispose() { }
    }
}
