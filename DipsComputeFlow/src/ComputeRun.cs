using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;
namespace DipsComputeFlow;

/// <summary>
/// Base class for poles compute runs, which are a sequence of reactive
/// computations hosting the computational pipeline to compute the 
/// navigational data used to navigate the dips plots and stereoplots.
/// </summary>
public abstract class ComputeRun: IDisposable
{

    /// <summary>
    /// Use this call to fetch the compute poles provider.
    /// </summary>
    /// <returns></returns>
    public abstract DynamicValue<IPolesProvider> GetPolesProviderDV();

    protected ComputeRun() { }

    protected void InitializeFromPolesProvider(DynamicValue<IPolesProvider> polesProvider)
    {
        // Order matters: Intersections reads outputs from Sets and UserPlanes, so both must exist
        // first.
        Sets = new ComputeSets(polesProvider);
        Folds = new ComputeFolds(polesProvider);
        UserPlanes = new ComputeUserPlanes();
        Intersections = new ComputeIntersections(polesProvider, Sets.SetAssociationOutput, Sets.SetList, Sets.UnweightedSetStatisticsOutputs, Sets.WeightedSetStatisticsOutputs, UserPlanes.UserPlaneList);
    }

    /// <summary>
    /// Steps are awaited one after another because intersections depend on set results computed
    /// just before.
    /// </summary>
    public virtual async Task ComputeAll()
    {



        // All sets
        await Sets.ComputeAllSetsAsync();

        // All Folds.
        await Folds.ComputeAllFoldsAsync();

        // All intersections.
        await Intersections.ComputeAllIntersectionsAsync();

    }

    /// <summary>
    /// Homogenous set dta sliced across multidimensional variables space and filtered.
    /// </summary>
    public ComputeSets Sets { get; private set; }

    /// <summary>
    /// Definition of folds as localized concentrations of constant attribute data
    /// within the poles set.
    /// </summary>
    public ComputeFolds Folds { get; private set; }

    /// <summary>
    /// List of possibly editable compute planes in the plot.
    /// </summary>
    public ComputeUserPlanes UserPlanes { get; private set; }

    /// <summary>
    /// Intersection data associated with sets and user planes.
    /// </summary>
    public ComputeIntersections Intersections { get; private set; }

    public virtual void Dispose()
    {
        Sets.Dispose();
        Folds.Dispose();
        UserPlanes.Dispose();
        Intersections.Dispose();
    }
}

/// <summary>
/// Compute pipeline for the base or unfiltered poles.
/// </summary>
public sealed class UnfilteredPolesComputeRun : ComputeRun
{
    /// <summary>
    /// Poles from traverses.
    /// </summary>
    public readonly ComputeTraverses Traverses;


    public UnfilteredPolesComputeRun(
        DynamicValue<double> minimumBiasAngle)
    {
        Traverses = new ComputeTraverses(minimumBiasAngle);
        // Traverses must be built first because the sets, folds and intersections read poles from
        // its provider.
        InitializeFromPolesProvider(Traverses.PolesProvider);
    }

    public override async Task ComputeAll()
    {
        // Traverses run first so the poles provider is current before sets, folds and
        // intersections compute.
        await Traverses.ComputeAllTraversesAsync();
        await base.ComputeAll();
        
        
    }

    public override DynamicValue<IPolesProvider> GetPolesProviderDV() =>
        Traverses.PolesProvider;

    public override void Dispose()
    {
        base.Dispose();
        Traverses.Dispose();
    }
}

/// <summary>
/// Compute pipeline for filtered poles.
/// </summary>
public sealed class FilteredPolesComputeRun : ComputeRun
{

    public FilteredPolesComputeRun(
        DynamicValue<IPolesProvider> filteredPolesProvider)
    {
        PolesProvider = filteredPolesProvider;
        // The provider is owned by the caller; Dispose here does not dispose it.
        InitializeFromPolesProvider(filteredPolesProvider);
    }

    public DynamicValue<IPolesProvider> PolesProvider { get; }

    public override DynamicValue<IPolesProvider> GetPolesProviderDV()=>
        PolesProvider;
}
