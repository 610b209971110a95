/*
 * Builds undo-tracked collections of sets, user planes, traverses, folds and DFN realization
 * templates from loaded project data, using empty lists when a collection is missing. It then
 * keeps the engine and the views in step with those collections. When a tracked set reports an add
 * or remove at an index, the matching handler updates the engine and an index-aligned list of info
 * records. Each record pairs the item with its color or body states, and the handler then raises
 * EntityAdded or EntityRemoved. Default names and ID numbers are derived from the IDs currently
 * tracked.
 */
using System.Drawing;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// The info lists stay aligned with the tracked sets because only the handlers registered in the
/// constructor insert into or remove from them.
/// </summary>
public class EntityManager
{
    /// <summary>
    /// Keyed by the set window's ID; like the other entity sets except the DFN templates, its
    /// constructor is handed the engine's RunComputeAll.
    /// </summary>
    public readonly StateTrackedSet<DipsAPI.SetEntityInfo> Sets;
    public readonly StateTrackedSet<DipsAPI.PlaneEntityInfo> UserPlanes;
    public readonly OrientationDataSetStateTrackedSet OrientationDataSets;
    public readonly StateTrackedSet<DipsAPI.FoldEntityInfo> Folds;
    public readonly StateTrackedSet<DipsAPI.DipsModel.DFNRealizationTemplate> DFNSetRealizationTemplates;

    /// <summary>
    /// Each sub-state factory yields, per tracked item, a SettableState that reads and writes one
    /// color inside that item; these are stored in the info records.
    /// </summary>
    private readonly SettableSubState<DipsAPI.SetEntityInfo, Color> setWindowColor;
    private readonly SettableSubState<DipsAPI.SetEntityInfo, Color> meanSetPlaneColor;
    private readonly SettableSubState<DipsAPI.PlaneEntityInfo, Color> userPlaneColor;
    private readonly SettableSubState<DipsAPI.FoldEntityInfo, Color> foldColor;
    private readonly SettableSubState<DipsAPI.FoldEntityInfo, Color> foldWindowColor;

    /// <summary>
    /// These two colors fall back to DarkGreen and DarkBlue when the project data carries none.
    /// </summary>
    public readonly SettableState<Color> GlobalMeanPlaneColor;
    public readonly SettableState<Color> GlobalBestFitPlaneColor;
    private readonly SettableSubState<DipsAPI.OrientationDataSet, DipsAPI.OrientationDataSet> traverse;

    private readonly DipsEngine dipsEngine;

    public EntityManager(ProjectData? projectData, DipsEngine dipsEngine, Project p, IUndoRedoManager undoRedoManager)
    {
        this.dipsEngine = dipsEngine;

        // Color is a value type, so the identity clone function v => v already gives each undo
        // step an independent copy.
        setWindowColor = SettableSubState<DipsAPI.SetEntityInfo, Color>.Build("Set Window Color", x => x.SetWindowEntityInfo.Color, (x,v)=>x.SetWindowEntityInfo.Color=v, v=>v, undoRedoManager);
        foldColor = SettableSubState<DipsAPI.FoldEntityInfo, Color>.Build("Best Fit Fold Plane Color", x => x.Color, (x, v) => x.Color = v, v => v, undoRedoManager);
        foldWindowColor = SettableSubState<DipsAPI.FoldEntityInfo, Color>.Build("Fold Window Color", x => x.FoldWindowEntityInfo.Color, (x, v) => x.FoldWindowEntityInfo.Color = v, v => v, undoRedoManager);
        meanSetPlaneColor = SettableSubState<DipsAPI.SetEntityInfo, Color>.Build("Mean Set Plane Color", x => x.Color, (x, v) => x.Color = v, v => v, undoRedoManager);
        userPlaneColor = SettableSubState<DipsAPI.PlaneEntityInfo, Color>.Build("User Plane Color", x => x.Color, (x, v) => x.Color = v, v => v, undoRedoManager);

        // If projectData, displayOptions or EntityColorOptions is null, or the stored color is
        // absent, the chain falls back to the default.
        var globalMeanColorValue = projectData?.displayOptions?.EntityColorOptions?.GlobalMean ?? Color.DarkGreen;
        var globalBestFitColorValue = projectData?.displayOptions?.EntityColorOptions?.GlobalBestFit ?? Color.DarkBlue;
        // The state reads and writes the captured local variable, so the current global color
        // lives in this closure and is reachable only through the state.
        GlobalMeanPlaneColor = new StateTrackedModelHelper<Color>("Global Mean Plane Color", () => globalMeanColorValue, x => globalMeanColorValue = x, x => x, undoRedoManager);
        GlobalBestFitPlaneColor = new StateTrackedModelHelper<Color>("Global Best Fit Plane Color", () => globalBestFitColorValue, x => globalBestFitColorValue = x, x => x, undoRedoManager);
        // The getter deep-copies the whole traverse, so each undo step holds its own protobuf copy
        // rather than the tracked traverse itself, and the clone function passes that copy on as
        // it is; the setter copies every field of the new body into the tracked traverse, which the
        // set goes on holding.
        traverse = SettableSubState<DipsAPI.OrientationDataSet, DipsAPI.OrientationDataSet>.Build("Traverse", x => ProtoBuf.Serializer.DeepClone(x), (x, v) => { foreach (var field in typeof(DipsAPI.OrientationDataSet).GetFields()) field.SetValue(x, field.GetValue(v)); }, v => v, undoRedoManager);

        // Each collection starts from the project's list, deep-copies items with protobuf when
        // snapshotting, and keys user planes by Plane.ID, sets by window ID, traverses by Name and
        // folds by the freehand fold window ID.
        UserPlanes = new StateTrackedSet<DipsAPI.PlaneEntityInfo>("User Planes", projectData?.userPlanes ?? [], x => ProtoBuf.Serializer.DeepClone(x), x => x.Plane.ID, undoRedoManager, dipsEngine.RunComputeAll);
        Sets = new StateTrackedSet<DipsAPI.SetEntityInfo>("Set Windows", projectData?.sets ?? [], x =>  ProtoBuf.Serializer.DeepClone(x), x => x.SetWindowEntityInfo.GetID(), undoRedoManager, dipsEngine.RunComputeAll);
        OrientationDataSets = new OrientationDataSetStateTrackedSet("Traverses", projectData?.orientationDataSets ?? [], x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager, dipsEngine.RunComputeAll);
        Folds = new StateTrackedSet<DipsAPI.FoldEntityInfo>("Folds", projectData?.folds ?? [], x => ProtoBuf.Serializer.DeepClone(x), x => x.FoldWindowEntityInfo.WrappedFreehandFoldWindow.ID, undoRedoManager, dipsEngine.RunComputeAll);
        // Templates use their own clone routine and are keyed by Name, with a null name mapped to
        // the empty string. No compute callback is passed for them.
        DFNSetRealizationTemplates = new StateTrackedSet<DipsAPI.DipsModel.DFNRealizationTemplate>("DFN Set Realization Templates", projectData?.dfnSetRealizationTemplates ?? [], DFNRealizationTemplateOps.DeepClonePreservingBigData, x => x.Name ?? "", undoRedoManager);

        // Sync up the data sharer with the set windows and user planes. Since we've loaded a project, we need
        // to add all the set windows and user planes to the data sharer.
        TrackableSet.TrackSet(UserPlanes, UserPlaneAdded, UserPlaneRemoved);
        TrackableSet.TrackSet(Sets, SetWindowAdded, SetWindowRemoved);
        // Registers only a removal callback on the project for sets, passing null for the add
        // side.
        Sets.TrackSetInAction(null, p.HandleDeleteSet);

        TrackableSet.TrackSet(OrientationDataSets, TraverseAdded, TraverseRemoved);
        // Traverses get the same removal-only hook on the project as sets.
        OrientationDataSets.TrackSetInAction(null, p.HandleDeleteTraverse);

        TrackableSet.TrackSet(Folds, FoldWindowAdded, FoldWindowRemoved);
    }

    /// <summary>
    /// Writes through the returned state go through the deep-copy getter and field-copy setter
    /// above. The traverse object held by the set stays the same instance while its contents
    /// change.
    /// </summary>
    public SettableState<DipsAPI.OrientationDataSet> GetTraverseBodyState(ITrackableSetItem<DipsAPI.OrientationDataSet> item) => traverse.GetSettableSubState(item);

    /// <summary>
    /// Delegates directly to the engine; no caching or filtering happens here.
    /// </summary>
    public IEnumerable<DipsData.PoleData.Pole> GetPolesForFilter(ProtoReference<DipsAPI.DataFilter> filter)
    {
        return dipsEngine.GetPolesForFilter(filter);
    }

    /// <summary>
    /// The name is computed from Value.ID of every set tracked at call time.
    /// </summary>
    public string GetNextUniqueDefaultSetName() => NameGenerationHelper.GetNextUniqueDefaultName("Set", this.Sets.GetAllTrackedStates.Select(x => x.Value.ID));
    /// <summary>
    /// Returns the "Set" prefix and the next number separately, both derived from the same tracked
    /// IDs as the name.
    /// </summary>
    public Tuple<string, int> GetNextUniqueDefaultSetIDTuple() => new("Set", NameGenerationHelper.GetNextUniqueDefaultIDNumber("Set", this.Sets.GetAllTrackedStates.Select(x => x.Value.ID)));

    /// <summary>
    /// Holds one SetInfo per tracked set at the same index the tracked set reports to the handlers.
    /// </summary>
    readonly List<SetInfo> index2SetInfo = [];
    public IReadOnlyList<SetInfo> SetInfos => index2SetInfo;

    /// <summary>
    /// The engine receives the set before the record is inserted and EntityAdded fires, so
    /// listeners find it already in the engine.
    /// </summary>
    private void SetWindowAdded(ITrackableSetItem<DipsAPI.SetEntityInfo> newItem, int ind)
    {
        dipsEngine.AddSet(newItem, ind);
        var info = new SetInfo(newItem, setWindowColor.GetSettableSubState(newItem), meanSetPlaneColor.GetSettableSubState(newItem));
        AddSetWindowAndSetResultsToAllViews(info, ind);
    }

    /// <summary>
    /// Removal runs in the reverse order from adding: views drop the record first, then the engine
    /// removes the set.
    /// </summary>
    private void SetWindowRemoved(ITrackableSetItem<DipsAPI.SetEntityInfo> oldItem, int ind)
    {
        RemoveWindowAndSetResultsFromAllViews(ind);
        dipsEngine.RemoveSet(oldItem, ind);
    }

    private void AddSetWindowAndSetResultsToAllViews(SetInfo setInfo, int ind)
    {
        index2SetInfo.Insert(ind, setInfo);
        this.EntityAdded?.Invoke(setInfo, ind);
    }

    /// <summary>
    /// Broadcasts a null active properties view model, then raises EntityRemoved while the record
    /// is still at ind. Removing it first would hand listeners the next record, or fail at the last
    /// index.
    /// </summary>
    private void RemoveWindowAndSetResultsFromAllViews(int ind)
    {
        WeakReferenceMessenger.Default.Send(new LORRAVIA.CommonCode.ActivePropertiesViewModelChangedMessage(null));

        // Finally, and most importantly, fire the entity removed.
        this.EntityRemoved?.Invoke(this.index2SetInfo[ind], ind);

        index2SetInfo.RemoveAt(ind);
    }

    /// <summary>
    /// Built from the ID of every fold tracked at call time.
    /// </summary>
    public string GetNextUniqueDefaultFoldName() => NameGenerationHelper.GetNextUniqueDefaultName("Fold", this.Folds.GetAllTrackedStates.Select(x => x.Value.ID));

    readonly List<FoldInfo> index2FoldInfo = [];
    public IReadOnlyList<FoldInfo> FoldInfos => index2FoldInfo;
    
    /// <summary>
    /// The engine gets the fold first; the record then carries the window color and best-fit plane
    /// color states, in that order.
    /// </summary>
    private void FoldWindowAdded(ITrackableSetItem<DipsAPI.FoldEntityInfo> newItem, int ind)
    {
        dipsEngine.AddFold(newItem, ind);

        var info = new FoldInfo(newItem, foldWindowColor.GetSettableSubState(newItem), foldColor.GetSettableSubState(newItem));
        AddFoldToAllViews(info, ind);
    }

    /// <summary>
    /// Same order as sets: views first, then the engine.
    /// </summary>
    private void FoldWindowRemoved(ITrackableSetItem<DipsAPI.FoldEntityInfo> oldItem, int ind)
    {
        RemoveFoldFromAllViews(ind);
        dipsEngine.RemoveFold(oldItem, ind);
    }

    private void AddFoldToAllViews(FoldInfo foldInfo, int ind)
    {
        index2FoldInfo.Insert(ind, foldInfo);
        this.EntityAdded?.Invoke(foldInfo, ind);
    }

    /// <summary>
    /// The record at ind must still be present when EntityRemoved reads it, so RemoveAt comes last.
    /// </summary>
    private void RemoveFoldFromAllViews(int ind)
    {
        WeakReferenceMessenger.Default.Send(new LORRAVIA.CommonCode.ActivePropertiesViewModelChangedMessage(null));

        // Finally, and most importantly, fire the entity removed.
        this.EntityRemoved?.Invoke(this.index2FoldInfo[ind], ind);

        index2FoldInfo.RemoveAt(ind);
    }

    /// <summary>
    /// User plane names are drawn from Plane.ID rather than a top-level ID.
    /// </summary>
    public string GetNextUniqueDefaultUserPlaneName() => NameGenerationHelper.GetNextUniqueDefaultName("Plane", this.UserPlanes.GetAllTrackedStates.Select(x => x.Value.Plane.ID));

    readonly List<UserPlaneInfo> index2UserPlaneInfo = [];
    public IReadOnlyList<UserPlaneInfo> UserPlaneInfos => index2UserPlaneInfo;
    
    /// <summary>
    /// A user plane has a single color state, taken from the plane entity's own Color.
    /// </summary>
    private void UserPlaneAdded(ITrackableSetItem<DipsAPI.PlaneEntityInfo> newItem, int ind)
    {
        dipsEngine.AddUserPlane(newItem, ind);
        var CV = userPlaneColor.GetSettableSubState(newItem);
        var info = new UserPlaneInfo(newItem, CV);
        AddUserPlaneToAllViews(info, ind);
    }

    /// <summary>
    /// Views are cleared before the engine drops the plane, matching sets and folds.
    /// </summary>
    private void UserPlaneRemoved(ITrackableSetItem<DipsAPI.PlaneEntityInfo> oldItem, int ind)
    {
        RemoveUserPlaneFromAllViews(ind);
        dipsEngine.RemoveUserPlane(oldItem, ind);
    }

    private void AddUserPlaneToAllViews(UserPlaneInfo userPlaneInfo, int ind)
    {
        index2UserPlaneInfo.Insert(ind, userPlaneInfo);
        this.EntityAdded?.Invoke(userPlaneInfo, ind);
    }

    private void RemoveUserPlaneFromAllViews(int ind)
    {
        WeakReferenceMessenger.Default.Send(new LORRAVIA.CommonCode.ActivePropertiesViewModelChangedMessage(null));

        // Finally, and most importantly, fire the entity removed.
        this.EntityRemoved?.Invoke(this.index2UserPlaneInfo[ind], ind);
        // Runs only after listeners have seen the removed record.
        index2UserPlaneInfo.RemoveAt(ind);
    }

    /// <summary>
    /// Aligned by index with OrientationDataSets, like the other info lists.
    /// </summary>
    readonly List<TraverseInfo> index2TraverseInfo = [];
    /// <summary>
    /// Returns a fresh copy on each access, so a caller's list does not follow later adds or
    /// removes. The other *Infos properties expose the live list.
    /// </summary>
    public IReadOnlyList<TraverseInfo> TraversesInfos => index2TraverseInfo.ToList();

    /// <summary>
    /// Listeners receive a SetInfo, FoldInfo, UserPlaneInfo or TraverseInfo and that record's index
    /// within its own kind's list. They must check the type before using the index.
    /// </summary>
    public Action<object, int>? EntityAdded;
    public Action<object, int>? EntityRemoved;

    /// <summary>
    /// The record carries the traverse body state from GetSettableSubState, the same kind of state
    /// GetTraverseBodyState returns.
    /// </summary>
    private void TraverseAdded(ITrackableSetItem<DipsAPI.OrientationDataSet> newItem, int ind)
    {
        dipsEngine.AddTraverse(newItem, ind);
        var info = new TraverseInfo(newItem, traverse.GetSettableSubState(newItem));
        AddTraverseToAllViews(info, ind);
    }

    /// <summary>
    /// Unlike the other kinds, the engine drops the traverse before the views are told.
    /// </summary>
    private void TraverseRemoved(ITrackableSetItem<DipsAPI.OrientationDataSet> oldItem, int ind)
    {
        dipsEngine.RemoveTraverse(oldItem, ind);
        RemoveTraverseFromAllViews(ind);
    }

    private void AddTraverseToAllViews(TraverseInfo traverseInfo, int ind)
    {
        index2TraverseInfo.Insert(ind, traverseInfo);
        this.EntityAdded?.Invoke(traverseInfo, ind);
    }

    /// <summary>
    /// Same null broadcast and event-before-RemoveAt order as the other removal helpers.
    /// </summary>
    private void RemoveTraverseFromAllViews(int ind)
    {
        WeakReferenceMessenger.Default.Send(new LORRAVIA.CommonCode.ActivePropertiesViewModelChangedMessage(null));

        // Finally, and most importantly, fire the entity removed.
        this.EntityRemoved?.Invoke(this.index2TraverseInfo[ind], ind);
        index2TraverseInfo.RemoveAt(ind);
    }

    /// <summary>
    /// Holds a color, ID, pole window and statistics settings as plain values, with no tracked item
    /// or undo state.
    /// </summary>
    public record TempSetWindowInfo(Color Color, string ID, DipsData.FeatureAnalysis.IPoleWindow SetWindow, DipsAPI.SetStatisticsSettings Settings);
    /// <summary>
    /// The first color state reads the set window's color; the second reads the mean set plane's
    /// color.
    /// </summary>
    public record SetInfo(ITrackableSetItem<DipsAPI.SetEntityInfo> TrackedSetItem, SettableState<Color> SetWindowColorCV, SettableState<Color> MeanSetPlaneColorCV);

    public record TempFoldWindowInfo(Color Color, string ID, DipsData.FeatureAnalysis.IPoleWindow FoldWindow);
    /// <summary>
    /// The field order matches the constructor call in FoldWindowAdded: window color first,
    /// best-fit plane color second.
    /// </summary>
    public record FoldInfo(ITrackableSetItem<DipsAPI.FoldEntityInfo> TrackedSetItem, SettableState<Color> FoldWindowColorDV, SettableState<Color> BestFitFoldPlaneColorDV);

    public record TempUserPlaneInfo(Color Color, string ID, DipsData.FeatureAnalysis.Plane Plane);
    /// <summary>
    /// Wraps the tracked user plane with the single color state from userPlaneColor.
    /// </summary>
    public record UserPlaneInfo(ITrackableSetItem<DipsAPI.PlaneEntityInfo> TrackedSetItem, SettableState<Color> ColorDV);

    /// <summary>
    /// The body state snapshots the whole traverse through protobuf deep copies on each read.
    /// </summary>
    public record TraverseInfo(ITrackableSetItem<DipsAPI.OrientationDataSet> TrackedSetItem, SettableState<DipsAPI.OrientationDataSet> TraverseDV);
}
