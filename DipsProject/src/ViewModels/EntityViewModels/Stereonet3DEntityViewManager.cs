/*
 * Keeps, for each 3D stereonet view, one visibility record per entity for six kinds of entity,
 * held in six lists on the view object itself. Each kind gets one ViewEntityStateTrackedSetHelper,
 * built from the shared view set, the matching entity set from the EntityManager, a name builder,
 * and lambdas that get, replace, add and remove the record whose reference equals a given entity.
 * Each helper also gets a protobuf deep clone and the undo/redo manager. Sets and folds each back
 * two helpers, so one set or fold entity has two independent records per view. AddStereonet3DView
 * and RemoveStereonet3DView hand a view to all six helpers in turn.
 */
using AppAPI;
using DipsAPI;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System.Linq;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// The six public helpers are readonly and assigned only in the constructor, so callers share these
/// exact instances for the life of the manager.
/// </summary>
public class Stereonet3DEntityViewManager
{
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, PlaneEntityInfo, PlaneEntityVisibility> Stereonet3DViewUserPlaneEntityVisibilities;
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, OrientationDataSet, TraverseEntityVisibility> Stereonet3DViewTraversesEntityVisibilities;
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, SetEntityInfo, SetWindowEntityVisibility> Stereonet3DViewSetWindowEntityVisibilities;
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, SetEntityInfo, SetEntityVisibility> Stereonet3DViewMeanSetPlaneEntityVisibilities;
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, FoldEntityInfo, FoldWindowEntityVisibility> Stereonet3DViewFoldWindowEntityVisibilities;
    public readonly ViewEntityStateTrackedSetHelper<Stereonet3DView, FoldEntityInfo, FoldEntityVisibility> Stereonet3DViewFoldEntityVisibilities;

    /// <summary>
    /// All six helpers receive the same stereonet3DViews set. defaultFactory is read inside the add
    /// lambdas, so default options are fetched each time a record is created.
    /// </summary>
    public Stereonet3DEntityViewManager(EntityManager entityManager, DefaultFactory defaultFactory, IUndoRedoManager undoRedoManager, StateTrackedSet<Stereonet3DView> stereonet3DViews)
    {
        // The name lambda uses only the view's ViewName and ignores the entity. The getter uses
        // First, which throws InvalidOperationException when the view has no record equal to the
        // entity reference.
        Stereonet3DViewUserPlaneEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, PlaneEntityInfo, PlaneEntityVisibility>(
            stereonet3DViews,
            entityManager.UserPlanes,
            (a, b) => $"{a.ViewName} User Plane Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().UserPlaneEntityVisibilities.First(v => v.PlaneEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                // FindIndex returns -1 when no record matches, and list[-1] throws
                // ArgumentOutOfRangeException. Replacing therefore needs an existing record, and
                // the new value takes the old one's position in the list.
                var list = protoRefA.Value().UserPlaneEntityVisibilities;
                var index = list.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) => {
                // A new record starts visible, with the factory's default UserPlaneEntityOptions
                // and a reference to the given entity.
                var newEntity = new PlaneEntityVisibility
                {
                    IsVisible = true,
                    Options = defaultFactory.GetDefault<UserPlaneEntityOptions>(),
                    PlaneEntityReference = protoRefB
                };
                // Add does not look for an existing record. Adding the same entity twice leaves
                // two entries, and the getter and remover then act only on the first of them.
                protoRefA.Value().UserPlaneEntityVisibilities.Add(newEntity); 
            },
            (protoRefA, protoRefB) => {
                var list = protoRefA.Value().UserPlaneEntityVisibilities;
                var index = list.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                // As with the replacer, a missing record gives index -1, and RemoveAt(-1) throws.
                // Removal therefore assumes the entity was added to this view earlier.
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);


        // Traverse records are keyed by OrientationDataSet entities and matched through
        // TraverseEntityReference. Apart from that, the lambdas follow the user-plane pattern.
        Stereonet3DViewTraversesEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, OrientationDataSet, TraverseEntityVisibility>(
            stereonet3DViews,
            entityManager.OrientationDataSets,
            (a, b) => $"{a.ViewName} Traverse Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().TraverseEntityVisibilities.First(v => v.TraverseEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().TraverseEntityVisibilities;
                var index = list.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) =>
            {
                // New traverse records start visible with default TraverseEntityOptions.
                var newEntity = new TraverseEntityVisibility
                {
                    IsVisible = true,
                    Options = defaultFactory.GetDefault<TraverseEntityOptions>(),
                    TraverseEntityReference = protoRefB
                };
                protoRefA.Value().TraverseEntityVisibilities.Add(newEntity); 
            },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().TraverseEntityVisibilities;
                var index = list.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);

        // Set-window records hold no Options, only visibility and the set reference.
        Stereonet3DViewSetWindowEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, SetEntityInfo, SetWindowEntityVisibility>(
            stereonet3DViews,
            entityManager.Sets,
            (a, b) => $"{a.ViewName} Set Window Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().SetWindowEntityVisibilities.First(v => v.SetEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().SetWindowEntityVisibilities;
                var index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) =>
            {
                // The add lambda sets only IsVisible and SetEntityReference. Options are left at
                // whatever the record type's own initialiser gives.
                var newEntity = new SetWindowEntityVisibility
                {
                    IsVisible = true,
                    SetEntityReference = protoRefB
                };
                protoRefA.Value().SetWindowEntityVisibilities.Add(newEntity);
            },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().SetWindowEntityVisibilities;
                var index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);

        // This uses the same entityManager.Sets as the set-window helper, but a separate list,
        // MeanSetPlaneEntityVisibilities. Hiding a set's window leaves its mean plane untouched,
        // and the reverse holds too.
        Stereonet3DViewMeanSetPlaneEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, SetEntityInfo, SetEntityVisibility>(
            stereonet3DViews,
            entityManager.Sets,
            (a, b) => $"{a.ViewName} Mean Set Plane Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().MeanSetPlaneEntityVisibilities.First(v => v.SetEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().MeanSetPlaneEntityVisibilities;
                var index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) => {
                // Mean-plane records start visible with default SetEntityOptions.
                var newEntity = new SetEntityVisibility
                {
                    IsVisible = true,
                    Options = defaultFactory.GetDefault<SetEntityOptions>(),
                    SetEntityReference = protoRefB
                };
                protoRefA.Value().MeanSetPlaneEntityVisibilities.Add(newEntity);
            },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().MeanSetPlaneEntityVisibilities;
                var index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);

        // Fold-window records are keyed by fold entities and, like set windows, carry no Options.
        Stereonet3DViewFoldWindowEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, FoldEntityInfo, FoldWindowEntityVisibility>(
            stereonet3DViews,
            entityManager.Folds,
            (a, b) => $"{a.ViewName} Fold Window Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().FoldWindowEntityVisibilities.First(v => v.FoldEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().FoldWindowEntityVisibilities;
                var index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) =>
            {
                // Only IsVisible and FoldEntityReference are set here.
                var newEntity = new FoldWindowEntityVisibility
                {
                    IsVisible = true,
                    FoldEntityReference = protoRefB
                };
                protoRefA.Value().FoldWindowEntityVisibilities.Add(newEntity);
            },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().FoldWindowEntityVisibilities;
                var index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);

        // This helper's display name says "Fold Analysis", but its records live in
        // FoldEntityVisibilities. That list is separate from FoldWindowEntityVisibilities,
        // although both are keyed by the same fold entities.
        Stereonet3DViewFoldEntityVisibilities = new ViewEntityStateTrackedSetHelper<Stereonet3DView, FoldEntityInfo, FoldEntityVisibility>(
            stereonet3DViews,
            entityManager.Folds,
            (a, b) => $"{a.ViewName} Fold Analysis Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().FoldEntityVisibilities.First(v => v.FoldEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().FoldEntityVisibilities;
                var index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list[index] = vis;
            },
            (protoRefA, protoRefB) =>
            {
                // Fold records start visible with default FoldEntityOptions.
                var newEntity = new FoldEntityVisibility
                {
                    IsVisible = true,
                    Options = defaultFactory.GetDefault<FoldEntityOptions>(),
                    FoldEntityReference = protoRefB
                };
                protoRefA.Value().FoldEntityVisibilities.Add(newEntity);
            },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().FoldEntityVisibilities;
                var index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            x => Serializer.DeepClone(x),
            undoRedoManager);

    }

    /// <summary>
    /// Calls AddView on the six helpers in a fixed order. If one call throws, the helpers after it
    /// never see the view.
    /// </summary>
    public void AddStereonet3DView(ITrackableSetItem<Stereonet3DView> view)
    {
        Stereonet3DViewUserPlaneEntityVisibilities.AddView(view);
        Stereonet3DViewTraversesEntityVisibilities.AddView(view);
        Stereonet3DViewSetWindowEntityVisibilities.AddView(view);
        Stereonet3DViewMeanSetPlaneEntityVisibilities.AddView(view);
        Stereonet3DViewFoldWindowEntityVisibilities.AddView(view);
        Stereonet3DViewFoldEntityVisibilities.AddView(view);
    }

    /// <summary>
    /// Calls RemoveView on the same six helpers in the same order as AddStereonet3DView. An
    /// exception part way through leaves the later helpers still tracking the view.
    /// </summary>
    public void RemoveStereonet3DView(ITrackableSetItem<Stereonet3DView> view)
    {
        Stereonet3DViewUserPlaneEntityVisibilities.RemoveView(view);
        Stereonet3DViewTraversesEntityVisibilities.RemoveView(view);
        Stereonet3DViewSetWindowEntityVisibilities.RemoveView(view);
        Stereonet3DViewMeanSetPlaneEntityVisibilities.RemoveView(view);
        Stereonet3DViewFoldWindowEntityVisibilities.RemoveView(view);
        Stereonet3DViewFoldEntityVisibilities.RemoveView(view);
    }
}
