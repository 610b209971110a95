/*
 * Builds the kinematic analysis legend: the slope, friction and lateral limit settings as
 * whole-degree text, plus rows of critical and total counts with percentages. The constructor
 * stores its sources and subscribes to entity property changes, critical status changes, set
 * collection changes and two dynamic values, then calls UpdateAll once. A settings or failure mode
 * change refreshes both the text properties and the rows. Every other trigger only rebuilds Items.
 * Dispose removes the three event handlers added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;

using DipsProject.ViewModels.EntityViewModels;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsComputeFlow.Stereonet;
using DipsData.PoleData;
using DipsData.FeatureAnalysis;
using DipsAPI;

using DipsData.IntersectionData;

namespace DipsProject.ViewModels.Legends;

public partial class KinematicAnalysisLegendVM : ObservableObject, IDisposable
{
    private readonly PoleEntity poleEntity;
    private readonly KinematicAnalysisEntity kinematicAnalysisEntity;
    private readonly CriticalVectorTracker criticalVectorTracker;
    private readonly SetManager setManager;

    private readonly DynamicValue<SetAssociations> setAssociations;
    private readonly DynamicValue<bool> isWeighted;
    private readonly DynamicValue<ComputeSets> setsDV;
    private readonly DynamicValue<IPolesProvider> polesProviderDV;
    private readonly DynamicValue<IIntersectionsProvider<Planar>> intersectionsProviderDV;

    private readonly DynamicValueTracker<SetAssociations> setAssociationsTracker;
    private readonly DynamicValueTracker<bool> isWeightedTracker;

    public KinematicAnalysisLegendVM(
        PoleEntity poleEntity,
        KinematicAnalysisEntity kinematicAnalysisEntity,
        CriticalVectorTracker criticalVectorTracker,
        SetManager setManager,
        DynamicValue<SetAssociations> setAssociations,
        DynamicValue<bool> isWeighted,
        DynamicValue<ComputeSets> setsDV,
        DynamicValue<IPolesProvider> polesProviderDV,
        DynamicValue<IIntersectionsProvider<Planar>> intersectionsProviderDV)
    {
        this.poleEntity = poleEntity;
        this.kinematicAnalysisEntity = kinematicAnalysisEntity;
        this.criticalVectorTracker = criticalVectorTracker;
        this.setManager = setManager;
        this.setAssociations = setAssociations;
        this.isWeighted = isWeighted;
        this.setsDV = setsDV;
        this.polesProviderDV = polesProviderDV;
        this.intersectionsProviderDV = intersectionsProviderDV;

        Items = new ObservableCollection<KinematicAnalysisItemVM>();

        // Per-set counts depend on the set associations and on weighting, so a change to either
        // rebuilds the rows.
        setAssociationsTracker = new DynamicValueTracker<SetAssociations>(
            setAssociations, _ => UpdateItems(), false);
        isWeightedTracker = new DynamicValueTracker<bool>(
            isWeighted, _ => UpdateItems(), false);

        kinematicAnalysisEntity.PropertyChanged += OnKinematicAnalysisEntityPropertyChanged;

        // The tracker may be null. In that case UpdateItems always leaves Items empty.
        if (criticalVectorTracker != null)
        {
            criticalVectorTracker.CriticalStatusChanged += OnCriticalStatusChanged;
        }

        setManager.SetGroupEntity.ChildEntities.CollectionChanged += OnSetCollectionChanged;

        // Fills the text properties and rows before the legend is first shown.
        UpdateAll();
    }

    public ObservableCollection<KinematicAnalysisItemVM> Items { get; }

    private void OnKinematicAnalysisEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only these two property names trigger a refresh. Changes to other entity properties are
        // ignored.
        if (e.PropertyName == "settings" || e.PropertyName == "FailureMode")
            UpdateAll();
    }

    private void OnCriticalStatusChanged() => UpdateItems();

    private void OnSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateItems();

    private void UpdateAll()
    {
        UpdateSettings();
        UpdateItems();
    }

    private void UpdateSettings()
    {
        // The F0 format rounds each angle to a whole number, so a slope dip of 35.6 degrees shows
        // as "36".
        KinematicAnalysisSettings settings = kinematicAnalysisEntity.settings.Value;
        eFailureModeOption failureMode = settings.FailureModeOption;

        KinematicAnalysisMode = kinematicAnalysisEntity.FailureMode.DisplayName;
        SlopeDip = $"{settings.SlopeDip.Degrees:F0}";
        SlopeDipDirection = $"{settings.SlopeDipDirection.Degrees:F0}";
        FrictionAngle = $"{settings.FrictionAngle.Degrees:F0}";
        LateralLimits = $"{settings.LateralLimits.Degrees:F0}";
        // Lateral limits are hidden for planar sliding without limits and for wedge sliding, and
        // shown for every other mode.
        ShowLateralLimits = failureMode != eFailureModeOption.PlanarSlidingNoLimits
                         && failureMode != eFailureModeOption.WedgeSliding;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "<Pending>")]
    private void UpdateItems()
    {
        // Clearing first means Items ends up empty when the tracker is null or analysis is
        // disabled. The null-conditional compared with true treats a null tracker as disabled.
        Items.Clear();

        if (criticalVectorTracker?.IsKinematicAnalysisEnabled != true) return;

        // Direct toppling adds three summary rows plus per-set rows prefixed "Base Plane". The
        // planar and flexural modes add one "All" row plus per-set rows. Any other mode, wedge
        // sliding included, uses intersection results and adds no per-set rows.
        switch (kinematicAnalysisEntity.settings.Value.FailureModeOption)
        {
            case eFailureModeOption.DirectToppling:
                ComputeKinematicAnalysis.IntersectionResults interRes = criticalVectorTracker.IntersectionResults;
                AddItem("Direct Toppling",
                    interRes.DirectToppling, interRes.TotalIntersectionQuantity);
                AddItem("Oblique Toppling",
                    interRes.ObliqueToppling, interRes.TotalIntersectionQuantity);
                AddItem("Base Plane (All)",
                    criticalVectorTracker.PlanarResults.BaseTopplingSliding,
                    criticalVectorTracker.PlanarResults.TotalPoleQuantity);
                AddPerSetItems(ComputePerSetCriticalStats(), "Base Plane");
                break;

            case eFailureModeOption.PlanarSliding:
                AddItem("All",
                    criticalVectorTracker.PlanarResults.PlanarSliding,
                    criticalVectorTracker.PlanarResults.TotalPoleQuantity);
                AddPerSetItems(ComputePerSetCriticalStats());
                break;

            case eFailureModeOption.PlanarSlidingNoLimits:
                AddItem("All",
                    criticalVectorTracker.PlanarResults.PlanarSlidingNoLimits,
                    criticalVectorTracker.PlanarResults.TotalPoleQuantity);
                AddPerSetItems(ComputePerSetCriticalStats());
                break;

            case eFailureModeOption.FlexuralToppling:
                AddItem("All",
                    criticalVectorTracker.PlanarResults.FlexuralToppling,
                    criticalVectorTracker.PlanarResults.TotalPoleQuantity);
                AddPerSetItems(ComputePerSetCriticalStats());
                break;

            default:
                AddItem("All",
                    criticalVectorTracker.IntersectionResults.WedgeSliding,
                    criticalVectorTracker.IntersectionResults.TotalIntersectionQuantity);
                break;
        }
    }

    private Dictionary<string, (string Name, int Critical, int Total)> ComputePerSetCriticalStats()
    {
        // A missing ComputeSets value or set list is passed as an empty sequence rather than null.
        return poleEntity.ComputePerSetCriticalStats(
            setManager,
            setAssociations.Value,
            isWeighted.Value,
            setsDV.Value?.SetList?.Value ?? Enumerable.Empty<Set>());
    }

    private void AddItem(string name, double critical, double total)
    {
        // Counts may be fractional, for example when weighted, so they are rounded half away from
        // zero before the percentage is taken. For example, critical 12.5 and total 40.4 become 13
        // and 40, giving 32.5 percent. A total that rounds to zero gives 0 percent instead of
        // dividing by zero.
        int criticalInt = (int)Math.Round(critical, MidpointRounding.AwayFromZero);
        int totalInt = (int)Math.Round(total, MidpointRounding.AwayFromZero);
        double percentage = totalInt > 0 ? criticalInt * 100.0 / totalInt : 0;

        Items.Add(new KinematicAnalysisItemVM(name, criticalInt, totalInt, percentage));
    }

    private void AddPerSetItems(
        Dictionary<string, (string Name, int Critical, int Total)> setIdToStats,
        string prefix = null)
    {
        // Sets with a zero total are skipped. With a prefix, a set named "J1" is labelled "Base
        // Plane (J1)". Rows are sorted by label, and the tuple's first element becomes the row
        // name.
        foreach (var (name, critical, total, percentage) in setIdToStats
                     .Where(kvp => kvp.Value.Total > 0)
                     .Select(kvp =>
                     {
                         string label = prefix != null
                             ? $"{prefix} ({kvp.Value.Name})"
                             : kvp.Value.Name;
                         double percentage = kvp.Value.Total > 0
                             ? kvp.Value.Critical * 100.0 / kvp.Value.Total
                             : 0;
                         return (label, kvp.Value.Critical, kvp.Value.Total, percentage);
                     })
                     .OrderBy(s => s.Item1))
        {
            Items.Add(new KinematicAnalysisItemVM(name, critical, total, percentage));
        }
    }


    /// <summary>
    /// The generated properties raise change notifications. They stay empty until UpdateSettings
    /// runs in the constructor.
    /// </summary>
    [ObservableProperty]
    private string kinematicAnalysisMode = "";

    [ObservableProperty]
    private string slopeDip = "";

    [ObservableProperty]
    private string slopeDipDirection = "";

    [ObservableProperty]
    private string frictionAngle = "";

    [ObservableProperty]
    private string lateralLimits = "";

    /// <summary>
    /// This default applies only until UpdateSettings sets it from the failure mode.
    /// </summary>
    [ObservableProperty]
    private bool showLateralLimits = true;


    /// <summary>
    /// Detaches from the entity, the tracker and the set collection, so those sources no longer
    /// call back into this object.
    /// </summary>
    public void Dispose()
    {
        kinematicAnalysisEntity.PropertyChanged -= OnKinematicAnalysisEntityPropertyChanged;
        if (criticalVectorTracker != null)
            criticalVectorTracker.CriticalStatusChanged -= OnCriticalStatusChanged;
        setManager.SetGroupEntity.ChildEntities.CollectionChanged -= OnSetCollectionChanged;
    }
}
