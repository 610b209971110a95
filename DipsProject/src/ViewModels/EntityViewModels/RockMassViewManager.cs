/*
 * Keeps, for every rock mass view, one visibility record per orientation data set (traverse) and
 * one per DFN realization template, stored in lists on the view itself. The constructor builds two
 * ViewEntityStateTrackedSetHelper instances from lambdas that find, replace, append and remove
 * list entries by matching entity references. Both helpers copy states with protobuf-net DeepClone
 * and share the view set and the undo/redo manager. AddRockMassView and RemoveRockMassView pass a
 * view to both helpers. RockMassDfnVisibility supplies DFN entries, whose defaults hold one
 * visible entry for each set of the template.
 */
using AppAPI;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using DipsAPI;
using DipsAPI.DipsModel;
using ProtoBuf;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// Updates traverse and DFN visibilities across all rock mass views
/// </summary>
public class RockMassViewManager
{
    // (rock mass views, OrientationDataSets)
    public readonly ViewEntityStateTrackedSetHelper<RockMassView, OrientationDataSet, TraverseEntityVisibility> RockMassViewTraversesEntityVisibilities;

    // (rock mass views, DFNRealizationTemplates)
    public readonly ViewEntityStateTrackedSetHelper<RockMassView, DFNRealizationTemplate, DFNRealizationTemplateEntityVisibility> RockMassViewDFNRealizationTemplateEntityVisibilities;

    /// <summary>
    /// Each helper pairs the shared rockMassViews set with one collection from entityManager and
    /// names its states from the view's ViewName; for example, a view named "North" gives "North
    /// Traverse Visibility Options" and "North DFN Visibility Options".
    /// </summary>
    public RockMassViewManager(EntityManager entityManager,  
        LORRAVIA.CommonCode.DefaultFactory defaultFactory, 
        IUndoRedoManager undoRedoManager, 
        StateTrackedSet<RockMassView> rockMassViews)
    {
        RockMassViewTraversesEntityVisibilities = new ViewEntityStateTrackedSetHelper<RockMassView, OrientationDataSet, TraverseEntityVisibility>(
            rockMassViews,
            entityManager.OrientationDataSets,
            stateNameBuilder: (RockMassView a, OrientationDataSet b) => $"{a.ViewName} Traverse Visibility Options",
            getState: (ProtoReference<RockMassView> protoRefA, ProtoReference<OrientationDataSet> protoRefB) =>
                GetTraverseEntityVisibilityOrDefault(defaultFactory, protoRefA, protoRefB),
            setState: (ProtoReference<RockMassView> protoRefA, ProtoReference<OrientationDataSet> protoRefB, TraverseEntityVisibility vis) =>
            {
                // setState expects the view to already hold an entry for the data set: FindIndex
                // returns -1 when nothing matches, and the list indexer then throws
                // ArgumentOutOfRangeException.
                var visList = protoRefA.Value().TraverseEntityVisibilities;
                var index = visList.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                visList[index] = vis;
            },
            addState: (ProtoReference<RockMassView> protoRefA, ProtoReference<OrientationDataSet> protoRefB) =>
            {
                // A new traverse entry starts visible with the factory's default
                // TraverseEntityOptions, the same values GetTraverseEntityVisibilityOrDefault
                // returns when no entry is stored.
                var vis = new TraverseEntityVisibility()
                {
                    IsVisible = true,
                    Options = defaultFactory.GetDefault<TraverseEntityOptions>(),
                    TraverseEntityReference = protoRefB,
                };
                protoRefA.Value().TraverseEntityVisibilities.Add(vis);
            },
            removeState: (ProtoReference<RockMassView> protoRefA, ProtoReference<OrientationDataSet> protoRefB) =>
            {
                var visList = protoRefA.Value().TraverseEntityVisibilities;
                int index = visList.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                // Removing a data set the view has no entry for does nothing, so a repeated
                // removal is harmless.
                if (index >= 0)
                {
                    visList.RemoveAt(index);
                }
            }, 
            cloneState: (x) => Serializer.DeepClone(x),
            undoRedoManager,
            null);

        // The DFN helper follows the traverse pattern, but reads and creates entries through
        // RockMassDfnVisibility, so each default entry also lists the template's sets.
        RockMassViewDFNRealizationTemplateEntityVisibilities = new ViewEntityStateTrackedSetHelper<RockMassView, DFNRealizationTemplate, DFNRealizationTemplateEntityVisibility>(
            rockMassViews,
            entityManager.DFNSetRealizationTemplates,
            stateNameBuilder: (RockMassView a, DFNRealizationTemplate b) => $"{a.ViewName} DFN Visibility Options",
            getState: (ProtoReference<RockMassView> protoRefA, ProtoReference<DFNRealizationTemplate> protoRefB) =>
                RockMassDfnVisibility.GetFromViewOrDefault(protoRefA, protoRefB),
            setState: (protoRefA, protoRefB, vis) =>
            {
                // As with traverses, replacement needs an existing entry for the template, or the
                // -1 index throws.
                var visList = protoRefA.Value().DFNRealizationTemplateEntityVisibilities;
                var index = visList.FindIndex(x => x.DFNRealizationTemplateReference.Equals(protoRefB));
                visList[index] = vis;
            },
            addState: (protoRefA, protoRefB) =>
            {
                protoRefA.Value().DFNRealizationTemplateEntityVisibilities.Add(
                    RockMassDfnVisibility.CreateDefaultForTemplate(protoRefB));
            },
            removeState: (protoRefA, protoRefB) =>
            {
                // The same -1 guard as the traverse removal makes a missing template a no-op.
                var visList = protoRefA.Value().DFNRealizationTemplateEntityVisibilities;
                int index = visList.FindIndex(x => x.DFNRealizationTemplateReference.Equals(protoRefB));
                if (index >= 0)
                {
                    visList.RemoveAt(index);
                }
            },
            cloneState: (x) => Serializer.DeepClone(x),
            undoRedoManager,
            null);
    }

    /// <summary>
    /// Returns the first stored entry whose reference matches, as the list's own object. When none
    /// matches, the new default is returned without being added to the view, so a read never
    /// changes the view's list.
    /// </summary>
    private static TraverseEntityVisibility GetTraverseEntityVisibilityOrDefault(
        LORRAVIA.CommonCode.DefaultFactory defaultFactory,
        ProtoReference<RockMassView> protoRefA,
        ProtoReference<OrientationDataSet> protoRefB)
    {
        foreach (var vis in protoRefA.Value().TraverseEntityVisibilities)
        {
            if (vis.TraverseEntityReference.Equals(protoRefB))
            {
                return vis;
            }
        }

        // If it doesn't exist, create a default traverse visibility
        return new TraverseEntityVisibility()
        {
            IsVisible = true,
            Options = defaultFactory.GetDefault<TraverseEntityOptions>(),
            TraverseEntityReference = protoRefB,
        };
    }

    /// <summary>
    /// Registers the view with the traverse helper first and the DFN helper second.
    /// </summary>
    public void AddRockMassView(ITrackableSetItem<RockMassView> view)
    {
        RockMassViewTraversesEntityVisibilities.AddView(view);
        RockMassViewDFNRealizationTemplateEntityVisibilities.AddView(view);
    }

    /// <summary>
    /// Unregisters in the same order as AddRockMassView registers.
    /// </summary>
    public void RemoveRockMassView(ITrackableSetItem<RockMassView> view)
    {
        RockMassViewTraversesEntityVisibilities.RemoveView(view);   
        RockMassViewDFNRealizationTemplateEntityVisibilities.RemoveView(view);
    }
}

/// <summary>
/// Backs the DFN helper's getState and addState lambdas, so stored entries and read-time defaults
/// are built the same way.
/// </summary>
internal static class RockMassDfnVisibility
{
    internal static DFNRealizationTemplateEntityVisibility CreateDefaultForTemplate(ProtoReference<DFNRealizationTemplate> templateRef)
    {
        var template = templateRef.Value();
        var setVisibilities = new List<DFNSetRealizationTemplateEntityVisibility>();
        // A template reference that resolves to null, or a template with no Sets, still yields an
        // entry with an empty set list; a template with three sets yields three visible set
        // entries at 0 percent transparency.
        if (template?.Sets != null)
        {
            foreach (var set in template.Sets)
            {
                setVisibilities.Add(new DFNSetRealizationTemplateEntityVisibility
                {
                    IsVisible = true,
                    DFNSetRealizationTemplateReference = ProtoReference<DFNSetRealizationTemplate>.Create(set),
                    TransparencyPercent = 0
                });
            }
        }

        return new DFNRealizationTemplateEntityVisibility
        {
            IsVisible = true,
            DFNRealizationTemplateReference = templateRef,
            DFNSetRealizationTemplateEntityVisibilities = setVisibilities,
            TransparencyPercent = 0
        };
    }

    /// <summary>
    /// Returns the first matching entry stored on the view, otherwise a default from
    /// CreateDefaultForTemplate that is not stored.
    /// </summary>
    internal static DFNRealizationTemplateEntityVisibility GetFromViewOrDefault(
        ProtoReference<RockMassView> viewRef,
        ProtoReference<DFNRealizationTemplate> templateRef)
    {
        foreach (var vis in viewRef.Value().DFNRealizationTemplateEntityVisibilities)
        {
            if (vis.DFNRealizationTemplateReference.Equals(templateRef))
            {
                return vis;
            }
        }

        return CreateDefaultForTemplate(templateRef);
    }
}
