/*
 * Keeps eigenvector fold analyses for one poles provider up to date through cached compute tasks.
 * Two global best fits run over the provider's poles, one unweighted and one weighted. Each fold
 * in an ordered list also gets its own unweighted and weighted analysis, held in parallel lists at
 * the same index as the fold. InsertAt and RemoveAt keep the three lists aligned, and
 * ComputeAllFoldsAsync computes the global fits first and then the per-fold batches. Both nested
 * tasks pass their poles to Fold.ComputeFoldAnalysis and turn each eigenvector into a
 * Maybe<Plane>.
 */
using System.Collections.Immutable;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using LORRAVIA.CommonCode;

namespace DipsComputeFlow.Data;

public class ComputeFolds : IDisposable
{
    /// <summary>
    /// Kept so that per-fold tasks created later in InsertAt read from the same provider as the two
    /// global fits.
    /// </summary>
    private readonly DynamicValue<IPolesProvider> PolesProvider;
    public readonly CachedComputeTask<EigenVectorAnalysisResults> UnweightedGlobalBestFitPlaneOutput;
    public readonly CachedComputeTask<EigenVectorAnalysisResults> WeightedGlobalBestFitPlaneOutput;
    /// <summary>
    /// Index i here matches index i of both output lists; InsertAt and RemoveAt keep that
    /// alignment, while editing this list directly would break it.
    /// </summary>
    public readonly DynamicValueList<Fold, DynamicValue<Fold>> FoldList;

    public readonly DynamicValueList<FoldAnalysisResults, CachedComputeTask<FoldAnalysisResults>>
        UnweightedFoldAnalysisOutputs = [];

    public readonly DynamicValueList<FoldAnalysisResults, CachedComputeTask<FoldAnalysisResults>> WeightedFoldAnalysisOutputs =
        [];

    public ComputeFolds(DynamicValue<IPolesProvider> polesProvider)
    {
        // The weighted flag is a constant dynamic value, so each cache is fixed to one mode for
        // its whole life.
        this.UnweightedGlobalBestFitPlaneOutput =
            new CachedComputeTask<EigenVectorAnalysisResults>(
                new ComputeGlobalBestFit(polesProvider, DynamicValue.DynamicValueFromConstant(false)));
        this.WeightedGlobalBestFitPlaneOutput =
            new CachedComputeTask<EigenVectorAnalysisResults>(
                new ComputeGlobalBestFit(polesProvider, DynamicValue.DynamicValueFromConstant(true)));
        this.FoldList = [];
        this.PolesProvider = polesProvider;
    }

    public void InsertAt(int index, DynamicValue<Fold> fold)
    {
        // The same index is used for all three lists, so with folds [A, B], InsertAt(1, C) gives
        // [A, C, B] and puts C's two analysis caches at index 1.
        this.FoldList.Insert(index, fold);
        var unweightedOutputCache =
            new CachedComputeTask<FoldAnalysisResults>(
                new ComputeIndividualFoldAnalysis(this.PolesProvider, fold, DynamicValue.DynamicValueFromConstant(false)));
        this.UnweightedFoldAnalysisOutputs.Insert(index, unweightedOutputCache);
        var weightedOutputCache =
            new CachedComputeTask<FoldAnalysisResults>(
                new ComputeIndividualFoldAnalysis(this.PolesProvider, fold, DynamicValue.DynamicValueFromConstant(true)));
        this.WeightedFoldAnalysisOutputs.Insert(index, weightedOutputCache);
    }

    public void RemoveAt(int index)
    {
        this.FoldList.RemoveAt(index);
        // RemoveAt hands back the removed cached task, which is disposed here along with its
        // removal; the fold value itself is not disposed.
        this.UnweightedFoldAnalysisOutputs.RemoveAt(index).Dispose();
        this.WeightedFoldAnalysisOutputs.RemoveAt(index).Dispose();
    }

    public async Task ComputeAllFoldsAsync()
    {
        // Kick off both global-best-fit tasks, then wait for both:
        var globalBestFitTasks = new[]
        {
            this.UnweightedGlobalBestFitPlaneOutput.ComputeAsync(),
            this.WeightedGlobalBestFitPlaneOutput.ComputeAsync()
        };
        await Task.WhenAll(globalBestFitTasks);


        // Runs only after both global fits finish; the unweighted batch completes before the
        // weighted batch starts, and an empty fold list completes at once.
        await Task.WhenAll(this.UnweightedFoldAnalysisOutputs.Select(x => x.ComputeAsync()));
        await Task.WhenAll(this.WeightedFoldAnalysisOutputs.Select(x => x.ComputeAsync()));
    }

    public class ComputeIndividualFoldAnalysis(
        DynamicValue<IPolesProvider> polesProvider,
        DynamicValue<Fold> fold,
        DynamicValue<bool> weighted)
        : ComputeTask<IPolesProvider, Fold, bool, FoldAnalysisResults>(polesProvider,
            fold, weighted)
    {
        protected override FoldAnalysisResults ComputeFunction(IPolesProvider polesProvider, Fold fold, bool weighted)
        {
            var allPoles = polesProvider.GetAllPoles();
            // Narrows the analysis to the poles this fold reports as inside, unlike the global
            // fit, which uses every pole.
            fold.ComputePolesInside(allPoles, out var polesInside);
            // These placeholders exist because the analysis call takes ref arguments; that call
            // supplies the actual values.
            int numPoles = default, numEntries = default;
            Maybe<TrendPlunge>[] eigenVectors = default!;
            Maybe<double>[] eigenValues = default!;
            Maybe<double> woodcockS1S3 = default, woodcockK = default, woodcockC = default;
            Fold.ComputeFoldAnalysis(polesInside, weighted, ref numPoles, ref numEntries, ref eigenVectors,
                ref eigenValues, ref woodcockS1S3, ref woodcockK, ref woodcockC);

            // Eigenvectors that have a value become planes, and missing ones stay None, so the
            // plane array keeps the same length and order as the eigenvalue array.
            return new FoldAnalysisResults(
                fold,
                numEntries,
                numPoles,
                eigenVectors.Select(x => x.HasValue ? new Plane(x!.Value) : Maybe<Plane>.None)
                    .ToArray(),
                eigenValues,
                woodcockS1S3,
                woodcockK,
                woodcockC
            );
        }
    }

    public class ComputeGlobalBestFit(DynamicValue<IPolesProvider> polesProvider, DynamicValue<bool> weighted)
        : ComputeTask<IPolesProvider, bool, EigenVectorAnalysisResults>(polesProvider, weighted)

    {
        protected override EigenVectorAnalysisResults ComputeFunction(IPolesProvider polesProvider, bool weighted)
        {
            // All poles go into the analysis unfiltered, which gives the best fit over the whole
            // data set.
            var allPoles = polesProvider.GetAllPoles();
            int numPoles = default, numEntries = default;
            Maybe<TrendPlunge>[] eigenVectors = default!;
            Maybe<double>[] eigenValues = default!;
            Maybe<double> woodcockS1S3 = default, woodcockK = default, woodcockC = default;
            Fold.ComputeFoldAnalysis(allPoles, weighted, ref numPoles, ref numEntries, ref eigenVectors,
                ref eigenValues, ref woodcockS1S3, ref woodcockK, ref woodcockC);

            return new EigenVectorAnalysisResults(
                numEntries,
                numPoles,
                eigenVectors.Select(x => x.HasValue ? new Plane(x!.Value) : Maybe<Plane>.None)
                    .ToArray(),
                eigenValues,
                woodcockS1S3,
                woodcockK,
                woodcockC
            );
        }
    }

    /// <summary>
    /// Pairs the shared eigenvector result shape with the fold it was computed for.
    /// </summary>
    public readonly struct FoldAnalysisResults(
        Fold Fold,
        int numEntries,
        int numPoles,
        Maybe<Maybe<Plane>[]> eigenPlanes,
        Maybe<Maybe<double>[]> eigenValues,
        Maybe<double> woodcockS1S3,
        Maybe<double> woodcockK,
        Maybe<double> woodcockC)
    {
        public readonly Fold Fold = Fold;

        /// <summary>
        /// Built from the primary-constructor parameters, so per-fold and global results expose the
        /// same fields.
        /// </summary>
        public readonly EigenVectorAnalysisResults Results =
            new(numEntries, numPoles, eigenPlanes, eigenValues, woodcockS1S3, woodcockK, woodcockC);
    }

    public readonly struct EigenVectorAnalysisResults(
        int numEntries,
        int numPoles,
        Maybe<Maybe<Plane>[]> eigenPlanes,
        Maybe<Maybe<double>[]> eigenValues,
        Maybe<double> woodcockS1S3,
        Maybe<double> woodcockK,
        Maybe<double> woodcockC)
    {
        public readonly int NumEntries = numEntries;
        public readonly int NumPoles = numPoles;
        public readonly Maybe<Maybe<Plane>[]> EigenPlanes = eigenPlanes;
        public readonly Maybe<Maybe<double>[]> EigenValues = eigenValues;
        public readonly Maybe<double> WoodcockS1S3 = woodcockS1S3;
        public readonly Maybe<double> WoodcockK = woodcockK;
        public readonly Maybe<double> WoodcockC = woodcockC;
    }

    /// <summary>
    /// Each cached task is disposed before the list that holds it; FoldList is disposed as a list,
    /// and its fold values are not disposed one by one.
    /// </summary>
    public void Dispose()
    {
        UnweightedGlobalBestFitPlaneOutput.Dispose();
        WeightedGlobalBestFitPlaneOutput.Dispose();
        FoldList.Dispose();
        foreach (var item in UnweightedFoldAnalysisOutputs) item.Dispose();
        UnweightedFoldAnalysisOutputs.Dispose();
        foreach (var item in WeightedFoldAnalysisOutputs) item.Dispose();
        WeightedFoldAnalysisOutputs.Dispose();
    }
}
