using System.Collections.Specialized;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using CircularWindow = DipsData.FeatureAnalysis.CircularWindow;
using CurvedWindow = DipsData.FeatureAnalysis.CurvedWindow;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;
using Plane = DipsData.FeatureAnalysis.Plane;
using eVectorMode = DipsData.BearingData.eVectorMode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Vector2D = DipsStereonet.Vector2D;

namespace DipsApp.Views;

/// <summary>
/// The 2D stereonet document's previews, without WPF: the mouse places and edits the active
/// preview (the Temp* entity a command or dialog put in Add or Edit mode) as its GraphicallyEdited
/// expects, and each preview takes the text edits of its open dialog (its SourceEdited). A press
/// sets a one-point preview (a user plane's pole, a pitch grid's pole, a trend line's trend, a
/// text's anchor, a cone's centre or, when its centre is fixed, its angle), the first point of a
/// two-point one (a circular window's centre, a curved window's first corner, a line's, an
/// arrow's, a rectangle's or an ellipse's first point, the first pole of the angle and
/// intersection tools), and adds a corner to a freehand window, polyline or polygon or a centre to
/// the manual cluster analysis; a drag moves the point last set, or the second point of a
/// two-point preview (a circular window's cone angle). In Edit mode a press takes the nearest
/// corner of a freehand window, polyline or polygon instead, and the drag moves it. A text is
/// placed where the button is released. The rosette's tools are placed the same way on its net.
/// </summary>
public class Stereonet2DPreview
{
   private readonly ITempEntityTracker tracker;
   private readonly IEnumerable<IVisibilityObject> entities;
   private readonly Func<eVectorMode> vectorMode;
   private readonly Action changed;
   private readonly HashSet<object> joined = new(ReferenceEqualityComparer.Instance);
   private bool pressed;
   private bool placing;
   // The corner the press set or took, which the drag moves.
   private int corner;

   /// <summary>changed redraws the view after a preview that raises no change of its own is edited.</summary>
   public Stereonet2DPreview(DipsStereonet2DUCViewModel vm, Action changed) : this(vm.TempEntityTracker, vm.FlatEntityList, () => vm.DipsDataVectorMode, changed)
   {
   }

   /// <summary>The rosette's tool previews, placed on its net (which has no dip vector mode).</summary>
   public Stereonet2DPreview(DipsRosetteUCViewModel vm, Action changed) : this(vm.TempEntityTracker, vm.RosetteFlatEntityList, () => eVectorMode.Pole, changed)
   {
   }

   private Stereonet2DPreview(ITempEntityTracker tracker, IEnumerable<IVisibilityObject> entities, Func<eVectorMode> vectorMode, Action changed)
   {
      this.tracker = tracker;
      this.entities = entities;
      this.vectorMode = vectorMode;
      this.changed = changed;
      Join();
      if (entities is INotifyCollectionChanged list)
         list.CollectionChanged += OnEntitiesChanged;
   }

   /// <summary>Stops following the view model's entities, when the view shows another.</summary>
   public void Detach()
   {
      if (entities is INotifyCollectionChanged list)
         list.CollectionChanged -= OnEntitiesChanged;
   }

   private void OnEntitiesChanged(object? sender, NotifyCollectionChangedEventArgs e) => Join();

   /// <summary>The preview being placed or edited, if any.</summary>
   public IGraphicallyEditableObject? Active =>
      tracker.ActiveTempEntity is IGraphicallyEditableObject { EntityMode: eEntityMode.Add or eEntityMode.Edit } e ? e : null;

   /// <summary>What the active preview offers in its context menu (Done and Cancel).</summary>
   public IContextMenuProvider? Menu => Active as IContextMenuProvider;

   /// <summary>Has each preview in the view take its dialog's text edits, as the previews come.</summary>
   private void Join()
   {
      joined.IntersectWith(entities);
      foreach (var entity in entities.OfType<IGraphicallyEditableObject>().Where(joined.Add).ToList())
      {
         switch (entity)
         {
            case TempWindowEntity w:
               w.SourceEdited += window => w.Window = window;
               // Drawing a freehand window again starts a new polygon.
               w.PropertyChanged += (_, e) =>
               {
                  if (e.PropertyName == nameof(w.EntityMode) && w.EntityMode == eEntityMode.Add && w.Window is FreehandWindow { Polygon.Count: > 0 } f)
                     w.Window = new FreehandWindow([], f.IsWrapped);
               };
               break;
            case TempPlaneEntity p: p.SourceEdited += plane => p.Plane = plane; break;
            case TempTrendLineToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempConeToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempPitchGridToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempMeasureAngleToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempPlaneIntersectionCalculatorToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempLineIntersectionCalculatorToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempTextToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempArrowToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempLineToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempRectangleToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempEllipseToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempPolylineToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
            case TempPolygonToolEntity t: t.SourceEdited += info => Copy(info, t.Model); break;
         }
      }
   }

   /// <summary>
   /// A tool's preview keeps its settings object: the edited settings are copied into it. The
   /// edits its dialog sends back while the mouse places the preview are drawn once, after it.
   /// </summary>
   private void Copy<T>(T source, T model)
   {
      foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
         property.SetValue(model, property.GetValue(source));
      if (!placing)
         changed();
   }

   /// <summary>The button pressed at a bearing of the net and its logical point.</summary>
   public void Press(TrendPlunge at, Vector2D logical)
   {
      if (Active is not { } active)
         return;
      pressed = true;
      Place(active, at, logical, true);
   }

   /// <summary>The mouse moved with the button down.</summary>
   public void Drag(TrendPlunge at, Vector2D logical)
   {
      if (pressed && Active is { } active)
         Place(active, at, logical, false);
   }

   /// <summary>The button released: a text placed in Add mode is finished.</summary>
   public void Release(TrendPlunge at, Vector2D logical)
   {
      Drag(at, logical);
      pressed = false;
      if (Active is TempTextToolEntity { EntityMode: eEntityMode.Add } text)
      {
         text.EntityMode = eEntityMode.Idle;
         text.Added?.Invoke(true);
      }
   }

   private void Place(IGraphicallyEditableObject active, TrendPlunge at, Vector2D logical, bool first)
   {
      placing = true;
      try { PlaceActive(active, at, logical, first); }
      finally { placing = false; }
   }

   private void PlaceActive(IGraphicallyEditableObject active, TrendPlunge at, Vector2D logical, bool first)
   {
      // A pole is drawn where the view's vector mode puts it: at its dip vector in dip mode.
      var pole = Stereonet2DDrawing.Vector(at, vectorMode() == eVectorMode.Dip);
      var apiPole = DipsAPI.TrendPlunge.FromRadianTrendPlunge(pole.Trend, pole.Plunge);
      var point = new DipsAPI.Vector2D { X = logical.X, Y = logical.Y };
      // A press adds a corner in Add mode and takes the nearest one in Edit mode; a drag moves it.
      List<T> Corners<T>(IEnumerable<T>? corners, T here, Func<T, T, double> distance)
      {
         var list = corners?.ToList() ?? [];
         if (first)
            corner = active.EntityMode == eEntityMode.Edit && list.Count > 0 ? Enumerable.Range(0, list.Count).MinBy(i => distance(list[i], here)) : list.Count;
         if (corner < list.Count)
            list[corner] = here;
         else
            list.Add(here);
         return list;
      }
      // A two-point preview: a press sets both points, a drag the second; the dialog is told.
      (T, T) Two<T>(T firstPoint, T here, Action<(T, T)>? edited)
      {
         var two = (first ? here : firstPoint, here);
         edited?.Invoke(two);
         return two;
      }
      switch (active)
      {
         case TempWindowEntity w:
         {
            IPoleWindow window = w.Window switch
            {
               CircularWindow c when first => new CircularWindow(at, c.ConeAngle),
               CircularWindow c => new CircularWindow(c.Center, Angle(c.Center, at) is var a && a > 1e-6 ? a : c.ConeAngle),
               CurvedWindow c => new CurvedWindow(first ? at : c.FirstCorner, at),
               FreehandWindow f => new FreehandWindow(Corners(f.Polygon, at, Angle), f.IsWrapped),
               var other => other,
            };
            w.Window = window;
            w.GraphicallyEdited?.Invoke(window);
            return;
         }
         case TempClusterCentersPlacementEntity c:
            c.ClusterCenters = Corners(c.ClusterCenters, pole, Angle);
            c.FinishPlacementCommand.NotifyCanExecuteChanged();
            return;
         case TempPlaneEntity p:
            p.Plane = new Plane(pole);
            p.GraphicallyEdited?.Invoke(p.Plane);
            return;
         case TempTrendLineToolEntity t:
            t.Model.Trend = AngleData.FromRadians(at.Trend);
            t.GraphicallyEdited?.Invoke(t.Model.Trend);
            break;
         case TempPitchGridToolEntity t:
            t.Model.Pole = apiPole;
            t.GraphicallyEdited?.Invoke(apiPole);
            break;
         case TempConeToolEntity t:
         {
            var center = t.Model.Cone.Center.ToData();
            var cone = t.GraphicallyDefine == TempConeToolEntity.eConeGraphicallyDefine.Angle
               ? new CircularWindow(center, Angle(center, at))
               : new CircularWindow(at, t.Model.Cone.ConeAngle.AngleRadians);
            t.Model.Cone = new DipsAPI.Cone { Center = DipsAPI.TrendPlunge.FromRadianTrendPlunge(cone.Center.Trend, cone.Center.Plunge), ConeAngle = AngleData.FromRadians(cone.ConeAngle) };
            t.GraphicallyEdited?.Invoke(cone);
            break;
         }
         case TempMeasureAngleToolEntity t:
            t.GetIsReadyToComplete ??= () => true;
            (t.Model.Pole1, t.Model.Pole2) = Two(t.Model.Pole1, apiPole, t.GraphicallyEdited);
            t.DoneCommand.NotifyCanExecuteChanged();
            break;
         case TempPlaneIntersectionCalculatorToolEntity t:
            t.GetIsReadyToComplete ??= () => true;
            (t.Model.Pole1, t.Model.Pole2) = Two(t.Model.Pole1, apiPole, t.GraphicallyEdited);
            t.DoneCommand.NotifyCanExecuteChanged();
            break;
         case TempLineIntersectionCalculatorToolEntity t:
            t.GetIsReadyToComplete ??= () => true;
            (t.Model.Pole1, t.Model.Pole2) = Two(t.Model.Pole1, apiPole, t.GraphicallyEdited);
            t.DoneCommand.NotifyCanExecuteChanged();
            break;
         case TempTextToolEntity t:
            t.Model.AnchorPoint = Anchor(t.Model.AnchorPoint, at, point);
            t.GraphicallyEdited?.Invoke(t.Model.AnchorPoint);
            break;
         case TempArrowToolEntity t:
            (t.Model.AnchorPoint, t.Model.AnchorPointSecondary) = Two(t.Model.AnchorPoint, Anchor(t.Model.AnchorPoint, at, point), t.GraphicallyEdited);
            break;
         case TempLineToolEntity t:
            (t.Model.AnchorPoint, t.Model.AnchorPointSecondary) = Two(t.Model.AnchorPoint, Anchor(t.Model.AnchorPoint, at, point), t.GraphicallyEdited);
            break;
         case TempRectangleToolEntity t:
            (t.Model.FirstCorner, t.Model.SecondCorner) = Two(t.Model.FirstCorner, point, t.GraphicallyEdited);
            break;
         case TempEllipseToolEntity t:
            (t.Model.FirstCorner, t.Model.SecondCorner) = Two(t.Model.FirstCorner, point, t.GraphicallyEdited);
            break;
         case TempPolylineToolEntity t:
            t.Model.Points = Corners(t.Model.Points, point, Distance);
            t.GraphicallyEdited?.Invoke([.. t.Model.Points]);
            break;
         case TempPolygonToolEntity t:
            t.Model.Points = Corners(t.Model.Points, point, Distance);
            t.GetVertexCount ??= () => t.Model.Points.Count;
            t.GraphicallyEdited?.Invoke([.. t.Model.Points]);
            t.DoneCommand.NotifyCanExecuteChanged();
            break;
      }
      changed();
   }

   /// <summary>The angle between two bearings, in radians.</summary>
   private static double Angle(TrendPlunge a, TrendPlunge b) =>
      Vector3D.MeasureAngle(TrendPlunge.GetVector3DFromTrendPlunge(a.Trend, a.Plunge), TrendPlunge.GetVector3DFromTrendPlunge(b.Trend, b.Plunge));

   /// <summary>The squared distance between two logical points, as far as nearness goes.</summary>
   private static double Distance(DipsAPI.Vector2D a, DipsAPI.Vector2D b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);

   /// <summary>An anchor at the mouse, in the coordinates the anchor it replaces uses.</summary>
   private static AnchorPoint Anchor(AnchorPoint? like, TrendPlunge at, DipsAPI.Vector2D point) => new()
   {
      CoordinateOption = like?.CoordinateOption ?? eAnchorCoordinateOption.Logical, LogicalPoint = point,
      SphericalPoint = DipsAPI.TrendPlunge.FromRadianTrendPlunge(at.Trend, at.Plunge),
   };
}
