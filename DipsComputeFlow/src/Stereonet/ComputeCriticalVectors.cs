/*
 * Holds two cached kinematic-analysis tasks, one planar and one for intersections, built together
 * from the same poles, intersections, settings and weighting inputs, and offers ways to recompute
 * them. The async path runs both at once, while the blocking methods push the work onto the thread
 * pool and wait for it. Each cached task recomputes only when it is marked dirty.
 */
using static DipsComputeFlow.Stereonet.ComputeKinematicAnalysis;

using DipsComputeFlow.Data;
using DipsData.BearingData;
using LORRAVIA.CommonCode;
using DipsData.IntersectionData;

namespace DipsComputeFlow.Stereonet;


/// <summary>
/// Computes the kinematic analysis results and distance to the critical 
/// line for each bin in a stereoplot to compute a numeric critical line
/// contour field, for any planar or intersection mismatch measure. Use
/// the appropriate contour type.
/// </summary>
public class ComputeCriticalVectors : IDisposable
{
    public readonly CachedComputeTask<PlanarResults> PlanarKATask;
    public readonly CachedComputeTask<IntersectionResults> IntersectionKATask;

    public ComputeCriticalVectors(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<IIntersectionsProvider<Planar>> intersectionsProvider,
        DynamicValue<KinematicAnalysisSettings> settings,
        DynamicValue<bool> weighted)
    {
        (CachedComputeTask<PlanarResults> planarKATask, CachedComputeTask<IntersectionResults> intersectionKATask) = ComputeKinematicAnalysis.CreateCachedComputeTask(polesProvider, intersectionsProvider, settings, weighted);
        PlanarKATask = planarKATask;
        IntersectionKATask = intersectionKATask;
    }

    public async Task ComputeAllAsync()
    {
        // Both computes start before anything is awaited, so they overlap, and each returns at
        // once if its cache is clean.
        var tasks = new[]
        {
            PlanarKATask.ComputeAsync(),
            IntersectionKATask.ComputeAsync()
        };
        await Task.WhenAll(tasks);
    }

    public void ComputePlanar()
    {

        // Starting the compute inside Task.Run means its continuations do not need the caller's
        // synchronization context while this thread blocks on GetResult.
        Task.Run(() => PlanarKATask.ComputeAsync()).GetAwaiter().GetResult();
    }

    public void ComputeIntersection()
    {
        Task.Run(() => IntersectionKATask.ComputeAsync()).GetAwaiter().GetResult();
    }

    public void ComputeAll()
    {
        Task.Run(() =>
        {
            var tasks = new[]
            {
                PlanarKATask.ComputeAsync(),
                IntersectionKATask.ComputeAsync()
            };
            return Task.WhenAll(tasks);
        }).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        PlanarKATask?.Dispose();
        IntersectionKATask?.Dispose();
    }
}
