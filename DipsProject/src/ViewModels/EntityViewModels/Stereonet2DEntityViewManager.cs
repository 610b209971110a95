/*
 * Keeps, for each 2D stereonet view, one record per plane, set, traverse or fold entity, plus the
 * view's annotation tool lists, through helper objects that share one undo/redo manager. The
 * constructor builds six visibility helpers. Each gets the view set, an entity collection from the
 * entity manager, a label builder and lambdas that read, replace, add and remove one record in the
 * matching list on the view. Thirteen tool helpers each get a label, the view set, a selector for
 * one tool list on the view's AnnotativeTools, a deep clone and a name selector.
 * AddStereonet2DView registers a view with all nineteen helpers, and RemoveStereonet2DView calls
 * RemoveView on the six visibility helpers.
 */
using System;
using System.Linq;
using DipsAPI;

namespace DipsProject.ViewModels.EntityViewModels
{
    /// <summary>
    /// Every helper is a readonly field built once in the constructor from the same view set and
    /// undo/redo manager, so a view has to be passed to AddStereonet2DView before the helpers act
    /// on it.
    /// </summary>
    public class Stereonet2DEntityViewManager
    {
        /// <summary>
        /// Pairs each view with each user plane; the record is found in the view's
        /// UserPlaneEntityVisibilities list by matching PlaneEntityReference.
        /// </summary>
        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, PlaneEntityInfo, PlaneEntityVisibility>
            Stereonet2DViewUserPlaneEntityVisibilities;

        /// <summary>
        /// Uses the same set collection as the mean set plane helper below but a separate list on
        /// the view, so a set's window and its mean plane keep separate visibility records.
        /// </summary>
        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, SetEntityInfo, SetWindowEntityVisibility>
            Stereonet2DViewSetWindowEntityVisibilities;

        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, SetEntityInfo, SetEntityVisibility>
            Stereonet2DViewMeanSetPlaneEntityVisibilities;

        /// <summary>
        /// The entity side here is the orientation data sets themselves, matched through
        /// TraverseEntityReference in TraverseEntityVisibilities.
        /// </summary>
        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, OrientationDataSet, TraverseEntityVisibility>
            Stereonet2DViewTraversesEntityVisibilities;

        /// <summary>
        /// Both fold helpers track entityManager.Folds; window records live in
        /// FoldWindowEntityVisibilities and analysis records in FoldEntityVisibilities.
        /// </summary>
        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, FoldEntityInfo, FoldWindowEntityVisibility>
            Stereonet2DViewFoldWindowEntityVisibilities;

        public readonly ViewEntityStateTrackedSetHelper<Stereonet2DView, FoldEntityInfo, FoldEntityVisibility>
            Stereonet2DViewFoldEntityVisibilities;

        /// <summary>
        /// Tool helpers take no entity collection and no add or remove lambdas; each tracks the
        /// tool entities already held in one list under the view's AnnotativeTools.
        /// </summary>
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, TextToolEntityInfo>
            Stereonet2DViewTextTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, ArrowToolEntityInfo>
            Stereonet2DViewArrowTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, LineToolEntityInfo>
            Stereonet2DViewLineTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, PolylineToolEntityInfo>
            Stereonet2DViewPolylineTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, PolygonToolEntityInfo>
            Stereonet2DViewPolygonTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, RectangleToolEntityInfo>
            Stereonet2DViewRectangleTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, EllipseToolEntityInfo>
            Stereonet2DViewEllipseTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, TrendLineToolEntityInfo>
            Stereonet2DViewTrendLineTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, ConeToolEntityInfo> 
            Stereonet2DViewConeTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, PitchGridToolEntityInfo>
            Stereonet2DViewPitchGridTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, MeasureAngleToolEntityInfo>
            Stereonet2DViewMeasureAngleTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, PlaneIntersectionCalculatorToolEntityInfo>
            Stereonet2DViewPlaneIntersectionCalculatorTools;
        public readonly ViewToToolEntityStateTrackedSetHelper<Stereonet2DView, LineIntersectionCalculatorToolEntityInfo>
            Stereonet2DViewLineIntersectionCalculatorTools;

        /// <summary>
        /// Every lambda receives the view reference first and the entity reference second, and
        /// calls Value() on the view reference to reach the live Stereonet2DView whose lists are
        /// read or changed.
        /// </summary>
        public Stereonet2DEntityViewManager(EntityManager entityManager, LORRAVIA.CommonCode.DefaultFactory defaultFactory, LORRAVIA.CommonCode.IUndoRedoManager undoRedoManager, LORRAVIA.CommonCode.StateTrackedSet<Stereonet2DView> stereonet2DViews)
        {
            // Lambda order: label, get, replace, add, remove, clone. The label ignores the entity,
            // so a view named "North" gives "North User Plane Visibility Options". The getter uses
            // First, which throws InvalidOperationException when no record matches the plane
            // reference.
            Stereonet2DViewUserPlaneEntityVisibilities = new(stereonet2DViews,
            entityManager.UserPlanes,
            (a, b) => a.ViewName + " User Plane Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().UserPlaneEntityVisibilities.First(v => v.PlaneEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                // FindIndex matches on PlaneEntityReference, the same key the getter and the
                // remove lambda use, so all three reach the same record.
                var list = protoRefA.Value().UserPlaneEntityVisibilities;
                int index = list.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().UserPlaneEntityVisibilities.Add(new PlaneEntityVisibility() { IsVisible = true, Options = defaultFactory.GetDefault<UserPlaneEntityOptions>(), PlaneEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().UserPlaneEntityVisibilities;
                int index = list.FindIndex(x => x.PlaneEntityReference.Equals(protoRefB));
                // RemoveAt uses the index from FindIndex without checking it, so the remove lambda
                // relies on a record for this plane already being in the list.
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // Same shape as the user plane helper, but the list is SetWindowEntityVisibilities and
            // records are matched on SetEntityReference.
            Stereonet2DViewSetWindowEntityVisibilities = new(stereonet2DViews,
            entityManager.Sets,
            (a, b) => a.ViewName + " Set Window Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().SetWindowEntityVisibilities.First(v => v.SetEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().SetWindowEntityVisibilities;
                int index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().SetWindowEntityVisibilities.Add(new SetWindowEntityVisibility() { IsVisible = true, SetEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().SetWindowEntityVisibilities;
                int index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // Shares entityManager.Sets with the set window helper. Adding a set therefore gets a
            // record in both lists, each through its own add lambda.
            Stereonet2DViewMeanSetPlaneEntityVisibilities = new(stereonet2DViews,
            entityManager.Sets,
            (a, b) => a.ViewName + " Mean Set Plane Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().MeanSetPlaneEntityVisibilities.First(v => v.SetEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().MeanSetPlaneEntityVisibilities;
                int index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().MeanSetPlaneEntityVisibilities.Add(new SetEntityVisibility() { IsVisible = true, Options = defaultFactory.GetDefault<SetEntityOptions>(), SetEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().MeanSetPlaneEntityVisibilities;
                int index = list.FindIndex(x => x.SetEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // Traverse records are keyed on the orientation data set through
            // TraverseEntityReference; get, replace and remove all match on that field.
            Stereonet2DViewTraversesEntityVisibilities = new(stereonet2DViews,
            entityManager.OrientationDataSets,
            (a, b) => a.ViewName + " Traverse Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().TraverseEntityVisibilities.First(v => v.TraverseEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().TraverseEntityVisibilities;
                int index = list.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().TraverseEntityVisibilities.Add(new TraverseEntityVisibility() { IsVisible = true, Options = defaultFactory.GetDefault<TraverseEntityOptions>(), TraverseEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().TraverseEntityVisibilities;
                int index = list.FindIndex(x => x.TraverseEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // Fold window records are matched on FoldEntityReference in
            // FoldWindowEntityVisibilities, a list kept apart from the fold analysis list below.
            Stereonet2DViewFoldWindowEntityVisibilities = new(stereonet2DViews,
            entityManager.Folds,
            (a, b) => a.ViewName + " Fold Window Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().FoldWindowEntityVisibilities.First(v => v.FoldEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().FoldWindowEntityVisibilities;
                int index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().FoldWindowEntityVisibilities.Add(new FoldWindowEntityVisibility() { IsVisible = true, FoldEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().FoldWindowEntityVisibilities;
                int index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // The label suffix "Fold Analysis Visibility Options" tells this helper apart from the
            // fold window helper, since both track the same fold collection.
            Stereonet2DViewFoldEntityVisibilities = new(stereonet2DViews,
            entityManager.Folds,
            (a, b) => a.ViewName + " Fold Analysis Visibility Options",
            (protoRefA, protoRefB) => protoRefA.Value().FoldEntityVisibilities.First(v => v.FoldEntityReference.Equals(protoRefB)),
            (protoRefA, protoRefB, vis) =>
            {
                var list = protoRefA.Value().FoldEntityVisibilities;
                int index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list[index] = vis; // Replace the entire visibility object to trigger EntityVisibility property setter
            },
            (protoRefA, protoRefB) => { protoRefA.Value().FoldEntityVisibilities.Add(new FoldEntityVisibility() { IsVisible = true, Options = defaultFactory.GetDefault<FoldEntityOptions>(), FoldEntityReference = protoRefB }); },
            (protoRefA, protoRefB) =>
            {
                var list = protoRefA.Value().FoldEntityVisibilities;
                int index = list.FindIndex(x => x.FoldEntityReference.Equals(protoRefB));
                list.RemoveAt(index);
            },
            (x) => ProtoBuf.Serializer.DeepClone(x), undoRedoManager);
            // Argument order for tool helpers: label, view set, selector for the view's tool list,
            // deep clone, then x.Name as each tool's name.
            Stereonet2DViewTextTools = new("Text Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.TextToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewArrowTools = new("Arrow Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.ArrowToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewLineTools = new("Line Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.LineToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewPolylineTools = new("Polyline Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.PolylineToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewPolygonTools = new("Polygon Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.PolygonToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewRectangleTools = new("Rectangle Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.RectangleToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewEllipseTools = new("Ellipse Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.EllipseToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewTrendLineTools = new("Trend Line Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.TrendLineToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            // The cone, pitch grid, measure angle and intersection calculator tools are wired the
            // same way as the drawing tools above; only the label and the AnnotativeTools list
            // differ.
            Stereonet2DViewConeTools = new("Cone Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.ConeToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewPitchGridTools = new("Pitch Grid Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.PitchGridToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewMeasureAngleTools = new("Measure Angle Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.MeasureAngleToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewPlaneIntersectionCalculatorTools = new("Plane Intersection Calculator Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.PlaneIntersectionCalculatorToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
            Stereonet2DViewLineIntersectionCalculatorTools = new("Line Intersection Calculator Tools", stereonet2DViews, protoRefView => protoRefView.Value().AnnotativeTools.LineIntersectionCalculatorToolEntities, x => ProtoBuf.Serializer.DeepClone(x), x => x.Name, undoRedoManager);
        }

        /// <summary>
        /// Calls AddView on the six visibility helpers first and then on the thirteen tool helpers.
        /// A new helper field needs its own call here, or it will not act on views added later.
        /// </summary>
        public void AddStereonet2DView(LORRAVIA.CommonCode.ITrackableSetItem<Stereonet2DView> view)
        {
            Stereonet2DViewUserPlaneEntityVisibilities.AddView(view);
            Stereonet2DViewSetWindowEntityVisibilities.AddView(view);
            Stereonet2DViewMeanSetPlaneEntityVisibilities.AddView(view);
            Stereonet2DViewTraversesEntityVisibilities.AddView(view);
            Stereonet2DViewFoldWindowEntityVisibilities.AddView(view);
            Stereonet2DViewFoldEntityVisibilities.AddView(view);
            Stereonet2DViewTextTools.AddView(view);
            Stereonet2DViewArrowTools.AddView(view);
            Stereonet2DViewLineTools.AddView(view);
            Stereonet2DViewPolylineTools.AddView(view);
            Stereonet2DViewPolygonTools.AddView(view);
            Stereonet2DViewRectangleTools.AddView(view);
            Stereonet2DViewEllipseTools.AddView(view);
            Stereonet2DViewTrendLineTools.AddView(view);
            Stereonet2DViewConeTools.AddView(view);
            Stereonet2DViewPitchGridTools.AddView(view);
            Stereonet2DViewMeasureAngleTools.AddView(view);
            Stereonet2DViewPlaneIntersectionCalculatorTools.AddView(view);
            Stereonet2DViewLineIntersectionCalculatorTools.AddView(view);
        }

        /// <summary>
        /// Calls RemoveView on the six visibility helpers in the order they were declared; the tool
        /// helpers get no call here.
        /// </summary>
        public void RemoveStereonet2DView(LORRAVIA.CommonCode.ITrackableSetItem<Stereonet2DView> view)
        {
            Stereonet2DViewUserPlaneEntityVisibilities.RemoveView(view);
            Stereonet2DViewSetWindowEntityVisibilities.RemoveView(view);
            Stereonet2DViewMeanSetPlaneEntityVisibilities.RemoveView(view);
            Stereonet2DViewTraversesEntityVisibilities.RemoveView(view);
            Stereonet2DViewFoldWindowEntityVisibilities.RemoveView(view);
            Stereonet2DViewFoldEntityVisibilities.RemoveView(view);
        }
    }
}
