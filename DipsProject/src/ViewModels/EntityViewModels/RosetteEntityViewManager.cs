/*
 * Keeps, for every rosette view, one visibility record per user plane and eight lists of
 * annotation tools, all held on the view object. One ViewEntityStateTrackedSetHelper pairs the
 * rosette views with entityManager.UserPlanes, using lambdas that read, replace, append and remove
 * PlaneEntityVisibility entries matched by plane reference. Eight
 * ViewToToolEntityStateTrackedSetHelper instances each get a set name, a lambda returning one list
 * under the view's AnnotativeTools, and the tool's Name as the state name. All nine helpers share
 * the view set and the undo/redo manager and copy states with protobuf-net DeepClone.
 * AddRosetteView registers a view with all nine; RemoveRosetteView passes it only to the user
 * plane helper.
 */
using System.Linq;
using AppAPI;
using LORRAVIA.CommonCode;
using DipsAPI;
using ProtoBuf;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// Updates tools / annotations / plane visibilities across all rosette views
/// </summary>
public class RosetteEntityViewManager
{
    /// <summary>
    /// Visibility of each user plane in entityManager.UserPlanes, kept separately for every rosette
    /// view.
    /// </summary>
    public readonly ViewEntityStateTrackedSetHelper<RosetteView, PlaneEntityInfo, PlaneEntityVisibility> RosetteViewUserPlaneEntityVisibilities;
    /// <summary>
    /// The eight tool helpers differ only in tool type, set name and which AnnotativeTools list
    /// holds their states.
    /// </summary>
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, TextToolEntityInfo> RosetteViewTextTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, ArrowToolEntityInfo> RosetteViewArrowTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, LineToolEntityInfo> RosetteViewLineTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, PolylineToolEntityInfo> RosetteViewPolylineTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, PolygonToolEntityInfo> RosetteViewPolygonTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, RectangleToolEntityInfo> RosetteViewRectangleTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, EllipseToolEntityInfo> RosetteViewEllipseTools;
    public readonly ViewToToolEntityStateTrackedSetHelper<RosetteView, TrendLineToolEntityInfo> RosetteViewTrendLineTools;


    public RosetteEntityViewManager(EntityManager entityManager,  
        LORRAVIA.CommonCode.DefaultFactory defaultFactory, 
        IUndoRedoManager undoRedoManager, 
        StateTrackedSet<RosetteView> rosetteViews)
    {
        // Unlike the rock mass helpers, getState has no fallback here: First needs an entry for
        // the plane in the view and throws InvalidOperationException when there is none, so
        // entries are expected to come from addState first.
        RosetteViewUserPlaneEntityVisibilities = new ViewEntityStateTrackedSetHelper<RosetteView, PlaneEntityInfo, PlaneEntityVisibility>
        (rosetteViews,
                entityManager.UserPlanes,
                stateNameBuilder: (RosetteView a, PlaneEntityInfo b) => $"{a.ViewName} User Plane Visibility Options",
                getState: (ProtoReference<RosetteView> protoRefA, ProtoReference<PlaneEntityInfo> protoRefB) =>
                    protoRefA.Value().UserPlaneEntityVisibilities.First(v => v.PlaneEntityReference.Equals(protoRefB)),
                setState: (ProtoReference<RosetteView> protoRefA, ProtoReference<PlaneEntityInfo> protoRefB, PlaneEntityVisibility vis) =>
                {
                    // Replacement needs an existing entry, because a -1 index from FindIndex makes
                    // the indexer throw.
                    var visList = protoRefA.Value().UserPlaneEntityVisibilities;
                    var index = visList.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                    visList[index] = vis;
                },
                addState: (ProtoReference<RosetteView> protoRefA, ProtoReference<PlaneEntityInfo> protoRefB) =>
                {
                    // A new plane entry starts visible with the factory's default
                    // UserPlaneEntityOptions.
                    var vis = new PlaneEntityVisibility()
                    {
                        IsVisible = true,
                        Options = defaultFactory.GetDefault<UserPlaneEntityOptions>(),
                        PlaneEntityReference = protoRefB,
                    };
                    protoRefA.Value().UserPlaneEntityVisibilities.Add(vis);
                },
                removeState: (ProtoReference<RosetteView> protoRefA, ProtoReference<PlaneEntityInfo> protoRefB) =>
                {
                    // No index check here: removing a plane the view has no entry for calls
                    // RemoveAt(-1), which throws ArgumentOutOfRangeException.
                    var visList = protoRefA.Value().UserPlaneEntityVisibilities;
                    int index = visList.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                    visList.RemoveAt(index);
                }, 
                cloneState: (x) => Serializer.DeepClone(x),
                undoRedoManager,
                null);

        // Given a view reference, the lambda returns that view's TextToolEntities list, and the
        // helper keeps its states in that list; each state is named by the tool's own Name.
        RosetteViewTextTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, TextToolEntityInfo>(
            nameOfSet: "Text Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.TextToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Arrow tools use the same setup, storing their states in
        // AnnotativeTools.ArrowToolEntities.
        RosetteViewArrowTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, ArrowToolEntityInfo>(
            nameOfSet: "Arrow Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.ArrowToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Line tools store their states in AnnotativeTools.LineToolEntities.
        RosetteViewLineTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, LineToolEntityInfo>(
            nameOfSet: "Line Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.LineToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Polyline tools store their states in AnnotativeTools.PolylineToolEntities.
        RosetteViewPolylineTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, PolylineToolEntityInfo>(
            nameOfSet: "Polyline Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.PolylineToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Polygon tools store their states in AnnotativeTools.PolygonToolEntities.
        RosetteViewPolygonTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, PolygonToolEntityInfo>(
            nameOfSet: "Polygon Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.PolygonToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Rectangle tools store their states in AnnotativeTools.RectangleToolEntities.
        RosetteViewRectangleTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, RectangleToolEntityInfo>(
            nameOfSet: "Rectangle Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.RectangleToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Ellipse tools store their states in AnnotativeTools.EllipseToolEntities.
        RosetteViewEllipseTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, EllipseToolEntityInfo>(
            nameOfSet: "Ellipse Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.EllipseToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);

        // Trend line tools store their states in AnnotativeTools.TrendLineToolEntities, completing
        // the eight tool helpers.
        RosetteViewTrendLineTools = new ViewToToolEntityStateTrackedSetHelper<RosetteView, TrendLineToolEntityInfo>(
            nameOfSet: "Trend Line Tools",
            rosetteViews,
            getListOfEntityStates: (ProtoReference<RosetteView> protoRefView) => protoRefView.Value().AnnotativeTools.TrendLineToolEntities,
            cloneState: (x) => Serializer.DeepClone(x),
            stateNameBuilder: (x) => x.Name,
            undoRedoManager,
            null);
    }

    /// <summary>
    /// Registers the view with the user plane helper first, then with each tool helper in the order
    /// the fields are declared.
    /// </summary>
    public void AddRosetteView(ITrackableSetItem<RosetteView> view)
    {
        RosetteViewUserPlaneEntityVisibilities.AddView(view);
        RosetteViewTextTools.AddView(view);
        RosetteViewArrowTools.AddView(view);
        RosetteViewLineTools.AddView(view);
        RosetteViewPolylineTools.AddView(view);
        RosetteViewPolygonTools.AddView(view);
        RosetteViewRectangleTools.AddView(view);
        RosetteViewEllipseTools.AddView(view);
        RosetteViewTrendLineTools.AddView(view);
    }

    /// <summary>
    /// Only the user plane helper is given the view here; none of the eight tool helpers is called.
    /// </summary>
    public void RemoveRosetteView(ITrackableSetItem<RosetteView> view)
    {
        RosetteViewUserPlaneEntityVisibilities.RemoveView(view);
    }
}
