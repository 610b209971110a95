/*
 * Ties one document's content view model to the processed data it shows. It also adds
 * pole-selection coordination for a 2D stereonet, visibility objects, a rock mass caption hint and
 * teardown. One constructor builds the processed data from a filter through the project; the other
 * reuses an instance the caller supplies. InitializeCoordination only has an effect once
 * ContentViewModel holds a DipsStereonet2DUCViewModel. Dispose releases the coordinator first and
 * then the content view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.BearingData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.ViewModels.Legends;
using DipsStereonet;
using LORRAVIA.CommonCode;
using System.Collections.Generic;

namespace DipsProject;

public class DipsDocumentViewModel : DocumentViewModel, ViewModels.IProvideVisibiltyObjects, System.IDisposable
{
    /// <summary>
    /// Identifier supplied by the caller and set once in either constructor.
    /// </summary>
    public string ViewStateId { get; }

    // Shared pole selection handling for the Stereonet 2D view
    private PoleSelectionCoordinator? _poleSelectionCoordinator;

    /// <summary>
    /// Shared view name strings; changing one changes the text everywhere it is read.
    /// </summary>
    public static readonly string STEREONET_2D_VIEW_NAME = "Stereonet 2D";
    public static readonly string STEREONET_3D_VIEW_NAME = "Stereonet 3D";
    public static readonly string STEREONET_VIEW_POLE_DATA_GRID = "Pole Data Grid";
    public static readonly string ROSETTE_VIEW_NAME = "Rosette";
    public static readonly string ROCK_MASS_VIEW_NAME = "Rock Mass";
    public static readonly string QUALITATIVE_QUANTITATIVE_CHART_VIEW_NAME = "Qualitative/Quantitative";
    public static readonly string KINEMATIC_SENSITIVITY_CHART_VIEW_NAME = "Kinematic Sensitivity";
    public static readonly string JOINT_SPACING_CHART_VIEW_NAME = "Joint Spacing";
    public static readonly string JOINT_FREQUENCY_CHART_VIEW_NAME = "Joint Frequency";
    public static readonly string RQD_CHART_VIEW_NAME = "RQD Analysis";
    public static readonly string HISTOGRAM_CHART_VIEW_NAME = "Histogram";
    public static readonly string CUMULATIVE_CHART_VIEW_NAME = "Cumulative";
    public static readonly string SCATTER_CHART_VIEW_NAME = "Scatter";

    public DipsDocumentViewModel(Project project, string name, string iconKey, SettableState<AppAPI.ProtoReference<DataFilter>> activeFilter, string viewStateID) : base(project, name, iconKey)
    {
        // The project builds a fresh ProcessedDataVM from the active filter state, so this
        // document's data follows that filter.
        this.processedDataVM = project.CreateProcessedDataVM(activeFilter);
        
        // Clear ProjectTitle for new documents
        this.ShowProjectTitle = false;
        ViewStateId = viewStateID;
    }

    public DipsDocumentViewModel(Project project, string name, string iconKey, ProcessedDataVM processedDataVM, string viewStateID) : base(project, name, iconKey)
    {
        // Reuses the caller's ProcessedDataVM, so several documents can hold the same instance.
        this.processedDataVM = processedDataVM;
        
        // Clear ProjectTitle for new documents
        this.ShowProjectTitle = false;
        ViewStateId = viewStateID;
    }

    public ProcessedDataVM processedDataVM { get; }

    /// <summary>
    /// Called after the view is created.
    /// Safe to initialize WPF coordination logic here.
    /// </summary>
    public void InitializeCoordination()
    {
        // Safe to initialize WPF coordination logic here
        if (this.ContentViewModel is DipsStereonet2DUCViewModel stereonet2DVm)
        {
            // The coordinator gets both the 2D view model and this document's processed data, and
            // becomes that view model's context menu provider.
            _poleSelectionCoordinator = new PoleSelectionCoordinator(stereonet2DVm, this.processedDataVM);
            stereonet2DVm.PoleSelectionContextMenuProvider = _poleSelectionCoordinator;
        }
    }

    public System.Collections.Generic.IList<LORRAVIA.CommonCode.IVisibilityObject> GetVisibilityObjects()
    {
        // Get visibility objects from the content view model if it implements the interface
        if (ContentViewModel is IProvideVisibiltyObjects visibilityProvider)
        {
            // Delegates to the content view model; otherwise a new empty list is returned on each
            // call.
            return visibilityProvider.GetVisibilityObjects();
        }

        // Return empty list if content view model doesn't provide visibility objects
        return new System.Collections.Generic.List<LORRAVIA.CommonCode.IVisibilityObject>();
    }

    /// <summary>
    /// Computed on every read, so bindings only see a change after
    /// RaiseRockMassCaptionStaleAuxBindings raises a notification for it.
    /// </summary>
    public bool RockMassCaptionStaleAuxVisible => ContentViewModel is RockMassUCViewModel rockMassVm && rockMassVm.ShowDfnOutOfSyncTabHint;

    public string RockMassCaptionStaleAuxTooltip => "DFN is out of sync with the model data. Regenerate the DFN to sync.";

    internal void RaiseRockMassCaptionStaleAuxBindings()
    {
        // Call this whenever the rock mass view model's hint flag changes, since nothing else
        // notifies for the computed property.
        OnPropertyChanged(nameof(RockMassCaptionStaleAuxVisible));
    }

    public void Dispose()
    {
        _poleSelectionCoordinator?.Dispose();
        
        // The content view model is disposed only if it implements IDisposable.
        if (ContentViewModel is System.IDisposable disposableViewModel)
        {
            disposableViewModel.Dispose();
        }
    }
}
