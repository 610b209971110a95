using System.Drawing;
using System.IO;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.PoleData;
using DipsProject;
using DipsProject.ViewModels;
using DipsStereonet.Drawing;
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using Cone = DipsData.FeatureAnalysis.Cone;
using FillFormat = StereonetRender.SKRender.SKEntities.FillFormat;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;
using FreehandWindowWrapped = DipsData.FeatureAnalysis.FreehandWindowWrapped;
using LineFormat = StereonetRender.SKRender.SKEntities.LineFormat;
using Plane = DipsData.FeatureAnalysis.Plane;
using Planar = DipsData.BearingData.Planar;
using TextFormat = StereonetRender.SKRender.SKEntities.TextFormat;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Vector2D = DipsStereonet.Vector2D;

namespace DipsApp.Views;

/// <summary>
/// What the 2D stereonet document draws, without WPF: the projection of the view model's
/// projection mode, the SK entities made from its entities (visible contours, poles in the symbols
/// of the view's pole mode, intersections in theirs, set windows and mean set planes, fold windows and best
/// fit fold planes, user, global and traverse planes (user and global ones in their colours, each
/// great circle as its Show Plane asks) with their poles, ticks, daylight envelopes
/// and labels, the sets' confidence and variability cones, the kinematic analysis overlay, the
/// stereonet overlay grid and the annotation tools, and the previews of what is being placed or
/// edited), and the view
/// drawn off-screen to an image, as the export-image and copy commands ask for it.
/// </summary>
public static class Stereonet2DDrawing
{
   /// <summary>How much of the image's width and height the net takes in an image.</summary>
   private const float ImageStereonetRatio = 0.9f;

   /// <summary>
   /// A pole as the vector mode shows it: itself, or in dip vector mode its dip vector (and the pole
   /// of a dip vector so shown, the turn being its own inverse).
   /// </summary>
   public static TrendPlunge Vector(TrendPlunge pole, bool dip) =>
      dip ? TrendPlunge.EnsureBearingValidRange(new TrendPlunge(pole.Trend - Math.PI, Math.PI / 2 - pole.Plunge), false) : pole;

   /// <summary>
   /// The orientation under the mouse for the status bar: the bearing there turned as the view's
   /// vector mode turns it, the pole that a press there places.
   /// </summary>
   public static Maybe<TrendPlunge> Orientation(DipsStereonet2DUCViewModel vm, Maybe<TrendPlunge> at) =>
      at.Map(p => Vector(p, vm.DipsDataVectorMode == DipsData.BearingData.eVectorMode.Dip));

   public static LogicalToBearing Projection(DipsStereonet2DUCViewModel vm)
   {
      StereonetProjectionMode mode = vm.ProjectionModeValue;
      var method = mode?.ProjectionMethodDrawOption == eProjectionMethodDrawOption.EqualAngle
         ? StereographicProjection2D.eProjectionMethod.EQUAL_ANGLE
         : StereographicProjection2D.eProjectionMethod.EQUAL_AREA;
      var hemisphere = mode?.HemisphereDrawOption == eHemisphereDrawOption.Upper
         ? StereographicProjection2D.eProjectionHemisphere.UPPER_HEMISPHERE
         : StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE;
      return new LogicalToBearing(method, hemisphere);
   }

   /// <summary>
   /// The net as the view's display options draw it: the background and the net's fill, the
   /// perimeter and its ticks in the outer grid line, the crosshairs and centre cross in the inner
   /// one, and the trend labels in the labels' font, colour and size.
   /// </summary>
   public static StereonetRender.SKRender.StereonetOverlaySettings Overlay(DipsStereonet2DUCViewModel vm) => vm.DisplayOptions is not { } o ? new() : new()
   {
      backgroundColor = o.BackgroundColor, stereonetColor = o.StereonetColor,
      outerGridColor = o.OuterGridLine?.LineColor ?? Color.Black, outerGridThickness = o.OuterGridLine?.LineWidth ?? 3,
      innerGridColor = o.InnerGridLine?.LineColor ?? Color.Black, innerGridThickness = o.InnerGridLine?.LineWidth ?? 1,
      showOuterCircle = o.ShowPerimeterCircle, showOuterTicks = o.ShowExteriorTicks, showCrosshairs = o.ShowCrosshairs, showCenterCross = o.ShowCenterCross,
      numberOfTickDivisions = TickDivisions(o.OuterTickSpacingInDegrees),
      NSEWLabels = o.TrendLabelMode == eStereonetTrendLabelMode.NSEW, NLabels = o.TrendLabelMode == eStereonetTrendLabelMode.North,
      DegreeLabels = o.TrendLabelMode == eStereonetTrendLabelMode.Degrees,
      LabelsFontName = o.LabelsFont?.FontName ?? "Arial", LabelsFontColor = o.LabelsFont?.TextColor ?? Color.Black,
      LabelsFontSize = LabelsFontSize(o.LabelsFont),
   };

   /// <summary>The perimeter's ticks at a spacing in whole degrees (every 10 degrees for none).</summary>
   public static int TickDivisions(int spacingInDegrees) => spacingInDegrees > 0 ? 360 / spacingInDegrees : 36;

   /// <summary>A labels' font size in the net's units, the default 10 pt being 0.05 of its radius.</summary>
   public static float LabelsFontSize(DipsAPI.TextFormat? font) => (float)(font?.FontSize ?? 10) * 0.005f;

   /// <summary>
   /// Whether an entity is drawn: it is visible and, if it sits in a group, its group (and every
   /// group above that) is visible too.
   /// </summary>
   public static bool Shown(LORRAVIA.CommonCode.IVisibilityObject entity) =>
      entity.IsVisible && (entity is not IGroupableVisibilityObject groupable || groupable.IsParentVisible);

   /// <summary>
   /// Refills the entity layer with the view model's visible entities. The contours are drawn at
   /// the levels of the contour entity's options, filled, outlined or both as its mode asks.
   /// </summary>
   public static void Fill(DipsStereonet2DUCViewModel vm, SKStereonetEntityLayer entities)
   {
      entities.Clear();
      if (vm.contourEntity.IsVisible && vm.contourEntity.ContourResults.strategy is { } strategy)
      {
         var (values, levels, color, fill, lines) = ContourLevels(vm.contourEntity);
         if (levels.Count > 0)
            entities.AddEntity(new SKBinningEntity<int>(strategy, bin => values.TryGetValue(bin, out double v) ? v : 0, color, levels, drawLines: lines, drawFill: fill));
      }
      if (vm.intersectionEntity.IsVisible)
      {
         // One entity per symbol of the intersections' symbol settings.
         foreach (var group in vm.intersectionEntity.Intersections.Cast<TrendPlunge>().GroupBy(i => Key(vm.intersectionEntity.GetSymbolDisplaySetting(i))))
         {
            var (style, border, fill, scale) = group.Key;
            entities.AddEntity(new SKMultiPoleEntity(group.ToList(), eDrawingLayer.Intersections) { Icon = Icon(style), Color = border, ColorFill = fill, Size = scale });
         }
      }
      foreach (var global in vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.ShowPlane && g.Plane.HasValue))
         entities.AddEntity(new SKPlaneEntity(global.Plane.Value, new LineFormat(global.Color, 2), eDrawingLayer.GlobalPlanes));
      foreach (var traverse in vm.FlatEntityList.OfType<TraverseEntity>().Where(Shown))
      {
         foreach (var pole in traverse.TraverseOrientationPoles)
            entities.AddEntity(new SKPlaneEntity(new Planar(pole), new LineFormat(Color.DimGray, 1, Dash: true), eDrawingLayer.Traverses));
      }
      if (vm.poleEntity.IsVisible)
      {
         // One entity per symbol of the view's pole mode; critical poles take the critical
         // vector symbol while the kinematic analysis marks them.
         var poles = vm.poleEntity;
         foreach (var group in poles.GetAllPoles().GroupBy(p => Key(Symbol(poles, p))))
         {
            var (style, border, fill, scale) = group.Key;
            var critical = poles.CriticalVectorSettings;
            entities.AddEntity(new SKConditionalStyleMultiPoleEntity(group.ToList(), poles.IsPoleInCriticalZone, eDrawingLayer.Poles)
            {
               Icon = Icon(style), Color = border, ColorFill = fill, Size = scale,
               HighlightCriticalVectors = poles.ShouldVisuallyIndicateCriticalPoles, CriticalIcon = Icon(critical.SymbolStyle),
               CriticalColor = critical.BorderColor, CriticalColorFill = Key(critical).Fill, CriticalSize = (float)critical.SymbolScale,
            });
         }
      }
      foreach (var plane in vm.FlatEntityList.OfType<PlaneEntity>().Where(p => Shown(p) && p.ShowPlane && p.UserPlane?.Pole != null))
      {
         var pole = new TrendPlunge(plane.UserPlane.Pole.Trend.AngleRadians, plane.UserPlane.Pole.Plunge.AngleRadians);
         entities.AddEntity(new SKPlaneEntity(new Planar(pole), new LineFormat(plane.color.Value, 2), eDrawingLayer.UserPlanes));
      }

      // Set windows: the outline of each window's pole region. A cluster window holds its poles'
      // bearings only, no region, so it has no outline.
      foreach (var window in vm.FlatEntityList.OfType<SetWindowEntity>().Where(Shown))
      {
         var outlines = window.Window is FreehandWindowWrapped wrapped
            ? new[] { wrapped.PrimaryWindow, wrapped.SecondaryWindow }.Where(w => w.Polygon.Count > 0).Cast<DipsData.FeatureAnalysis.IPoleWindow>()
            : new[] { window.Window };
         foreach (var outline in outlines)
         {
            WindowDrawing.GetWindowGeneric(outline, 100, out IList<TrendPlunge> curve);
            if (curve.Count > 0)
               entities.AddEntity(new SKPolygonEntity(curve, new LineFormat(window.Color, 2), eDrawingLayer.SetWindows));
         }
      }
      foreach (var set in vm.FlatEntityList.OfType<SetEntity>().Where(s => Shown(s) && s.ShowPlane))
      {
         if (set.SetResults.HasValue && set.SetResults.Value.MeanSetPlane.HasValue)
            entities.AddEntity(new SKPlaneEntity(set.SetResults.Value.MeanSetPlane.Value, new LineFormat(set.Color, 2), eDrawingLayer.SetPlanes));
      }

      // Freehand set and fold windows: the wrapper holds both halves of the window.
      foreach (var window in vm.FlatEntityList.OfType<FreehandSetWindowEntity>().Where(Shown))
         entities.AddEntities(Outlines(window.Window, window.Color, eDrawingLayer.SetWindows));
      foreach (var window in vm.FlatEntityList.OfType<FreehandFoldWindowEntity>().Where(Shown))
         entities.AddEntities(Outlines(window.Window, window.Color, eDrawingLayer.FoldWindows));

      // The previews of set and fold windows, cluster centres and user planes being placed or edited:
      // a window's outline (a freehand window's corners until it has three), the centres, and a
      // plane's great circle and pole.
      foreach (var window in vm.FlatEntityList.OfType<TempWindowEntity>().Where(w => w.IsVisible))
      {
         if (window.Window is not FreehandWindow { Polygon.Count: < 3 } open)
            entities.AddEntities(Outlines(window.Window, window.Color, eDrawingLayer.SetWindows));
         else if (open.Polygon.Count > 0)
            entities.AddEntity(Poles(window.Color, open.Polygon.ToArray()));
      }
      foreach (var clusters in vm.FlatEntityList.OfType<TempClusterCentersPlacementEntity>().Where(c => c.IsVisible && c.ClusterCenters.Count > 0))
         entities.AddEntity(Poles(clusters.Options.EntityColor, clusters.ClusterCenters.ToArray()));
      foreach (var plane in vm.FlatEntityList.OfType<TempPlaneEntity>().Where(p => p.IsVisible))
      {
         entities.AddEntity(new SKPlaneEntity(plane.Plane, new LineFormat(plane.Color, 2), eDrawingLayer.UserPlanes));
         entities.AddEntities(PlaneMarks(plane.Plane, plane.Color, plane.Name, true, false, false, false, false, eDrawingLayer.UserPlanes, null));
      }

      // The mean pole, ticks, daylight envelope and labels of each plane, the confidence and
      // variability cones about a set's mean pole, and a fold's best fit plane (the last eigen
      // plane, as the global best fit plane takes it) with its pole (the fold axis).
      var font = vm.DisplayOptions?.LabelsFont;
      foreach (var set in vm.FlatEntityList.OfType<SetEntity>().Where(s => Shown(s) && s.SetResults.HasValue && s.SetResults.Value.MeanSetPlane.HasValue))
      {
         var results = set.SetResults.Value;
         var mean = results.MeanSetPlane.Value;
         entities.AddEntities(PlaneMarks(mean, set.Color, set.Name, set.ShowPole, set.ShowMarkerTicks, set.ShowDaylightEnvelope, set.ShowPoleLabel, set.ShowPlaneLabel, eDrawingLayer.SetPlanes, font));
         foreach (var angles in results.SetStatistics.HasValue ? results.SetStatistics.Value.VariabilityConfidenceAngles : [])
         {
            if (set.ShowConfidenceCones)
               entities.AddEntity(new SKConeEntity(new Cone(mean, angles.ConfidenceAngle), new LineFormat(set.ConfidenceConeColor, 1), eDrawingLayer.SetCones));
            if (set.ShowVariabilityCones)
               entities.AddEntity(new SKConeEntity(new Cone(mean, angles.VariabilityAngle), new LineFormat(set.VariabilityConeColor, 1), eDrawingLayer.SetCones));
         }
      }
      foreach (var fold in vm.FlatEntityList.OfType<FoldEntity>().Where(Shown))
      {
         var eigenPlanes = fold.FoldResults.Results.EigenPlanes;
         if (!eigenPlanes.HasValue || !eigenPlanes.Value.Last().HasValue)
            continue;
         var plane = eigenPlanes.Value.Last().Value;
         if (fold.ShowPlane)
            entities.AddEntity(new SKPlaneEntity(plane, new LineFormat(fold.Color, 2), eDrawingLayer.FoldPlanes));
         entities.AddEntities(PlaneMarks(plane, fold.Color, fold.Name, fold.ShowPole, fold.ShowMarkerTicks, false, fold.ShowPoleLabel, fold.ShowPlaneLabel, eDrawingLayer.FoldPlanes, font));
      }
      foreach (var plane in vm.FlatEntityList.OfType<PlaneEntity>().Where(p => Shown(p) && p.UserPlane?.Pole != null))
         entities.AddEntities(PlaneMarks(plane.Plane, plane.Color, plane.Name, plane.ShowPole, plane.ShowMarkerTicks, plane.ShowDaylightEnvelope, plane.ShowPoleLabel, plane.ShowPlaneLabel, eDrawingLayer.UserPlanes, font));
      foreach (var global in vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.Plane.HasValue))
         entities.AddEntities(PlaneMarks(global.Plane.Value, global.Color, global.Name, global.ShowPole, global.ShowMarkerTicks, global.ShowDaylightEnvelope, global.ShowPoleLabel, global.ShowPlaneLabel, eDrawingLayer.GlobalPlanes, font));

      if (vm.kinematicAnalysisEntity.IsVisible)
         entities.AddEntity(Kinematic(vm.kinematicAnalysisEntity.settings.Value, vm.kinematicAnalysisEntity.displayOptions.Value));
      // The settings being edited in the kinematic analysis dialog.
      foreach (var preview in vm.FlatEntityList.OfType<TempKinematicAnalysisEntity>().Where(k => k.IsVisible))
         entities.AddEntity(Kinematic(preview.GetSettings(), vm.kinematicAnalysisEntity.displayOptions.Value));

      if (vm.stereonetOverlayEntity.IsVisible && vm.stereonetOverlayEntity.StereonetOverlaySettings is { } overlay)
      {
         var (planes, cones) = OverlayGrid(overlay);
         entities.AddEntity(new SKStereonetOverlayGridEntity(planes, cones, new LineFormat(overlay.Color, 1)));
      }

      foreach (var tool in vm.FlatEntityList.Where(Shown))
         entities.AddEntities(Tool(tool));
   }

   /// <summary>
   /// The selectable views of what Fill draws, their SK entities put in the selection layer (which
   /// draws them only as selected): the visible poles as one collection, hit at the logical mouse
   /// position, each shown user plane, global plane, set's mean plane and fold's best fit plane
   /// by its great circle, each shown set and freehand fold window by its outline, and each shown
   /// annotation tool by its selectable shapes.
   /// </summary>
   public static List<ISelectableEntity2DView> SelectionViews(DipsStereonet2DUCViewModel vm, SKStereonetEntityLayer selected, Func<Maybe<Vector2D>> mouse)
   {
      selected.Clear();
      var views = new List<ISelectableEntity2DView>();
      if (vm.poleEntity.IsVisible)
      {
         var poles = new Dictionary<Pole, (SKPoleEntity, SKPlaneEntity)>();
         foreach (var pole in vm.poleEntity.GetAllPoles().OfType<Pole>())
            poles.TryAdd(pole, (new SKPoleEntity(pole, eDrawingLayer.Poles) { Size = (float)Symbol(vm.poleEntity, pole).SymbolScale }, null!));
         selected.AddEntities(poles.Values.Select(p => (IDrawableEntity<SKRenderContext>)p.Item1));
         views.Add(new PoleCollectionSelectionView(poles, mouse, Projection(vm).T2ToT1));
      }
      void Plane(object entity, Planar plane, Color color, eDrawingLayer layer)
      {
         var circle = new SKPlaneEntity(plane, new LineFormat(color, 2), layer);
         selected.AddEntity(circle);
         views.Add(new EntitySelectionView2D(entity, [circle]));
      }
      foreach (var plane in vm.FlatEntityList.OfType<PlaneEntity>().Where(p => Shown(p) && p.ShowPlane && p.UserPlane?.Pole != null))
         Plane(plane, plane.Plane, plane.Color, eDrawingLayer.UserPlanes);
      foreach (var global in vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.ShowPlane && g.Plane.HasValue))
         Plane(global, global.Plane.Value, global.Color, eDrawingLayer.GlobalPlanes);
      foreach (var set in vm.FlatEntityList.OfType<SetEntity>().Where(s => Shown(s) && s.ShowPlane && s.SetResults.HasValue && s.SetResults.Value.MeanSetPlane.HasValue))
         Plane(set, set.SetResults.Value.MeanSetPlane.Value, set.Color, eDrawingLayer.SetPlanes);
      foreach (var fold in vm.FlatEntityList.OfType<FoldEntity>().Where(f => Shown(f) && f.ShowPlane))
      {
         var eigenPlanes = fold.FoldResults.Results.EigenPlanes;
         if (eigenPlanes.HasValue && eigenPlanes.Value.Last().HasValue)
            Plane(fold, eigenPlanes.Value.Last().Value, fold.Color, eDrawingLayer.FoldPlanes);
      }
      void Window(object entity, DipsData.FeatureAnalysis.IPoleWindow window, Color color, eDrawingLayer layer)
      {
         var outlines = Outlines(window, color, layer).ToList();
         selected.AddEntities(outlines);
         if (outlines.Count > 0)
            views.Add(new EntitySelectionView2D(entity, outlines));
      }
      foreach (var window in vm.FlatEntityList.OfType<SetWindowEntity>().Where(Shown))
         Window(window, window.Window, window.Color, eDrawingLayer.SetWindows);
      foreach (var window in vm.FlatEntityList.OfType<FreehandSetWindowEntity>().Where(Shown))
         Window(window, window.Window, window.Color, eDrawingLayer.SetWindows);
      foreach (var window in vm.FlatEntityList.OfType<FreehandFoldWindowEntity>().Where(Shown))
         Window(window, window.Window, window.Color, eDrawingLayer.FoldWindows);
      foreach (var tool in vm.FlatEntityList.Where(e => Shown(e) && e is not DipsProject.ViewModels.EntityViewModels.IGraphicallyEditableObject && ToolInfo(e) != null))
      {
         var drawn = Tool(tool).Where(e => e is ISelectableEnt<SKRenderContext>).ToList();
         selected.AddEntities(drawn);
         views.Add(new EntitySelectionView2D(tool, drawn));
      }
      return views;
   }

   /// <summary>
   /// The symbol the view's pole mode gives a pole: the vector mode's symbol, the symbolic
   /// (qualitative or quantitative) symbol of the pole's value, or the symbol of the pole's set.
   /// </summary>
   public static SymbolDisplaySetting Symbol(PoleEntity poles, TrendPlunge pole) => (poles.PoleMode, pole) switch
   {
      (ePoleMode.Symbolic, PoleWithExtraData p) when poles.SymbolicMode != null => poles.SymbolicMode(p),
      (ePoleMode.SymbolicBySet, PoleWithExtraData p) when poles.SymbolicBySetMode != null => poles.SymbolicBySetMode(p),
      _ => poles.VectorModeSettings,
   };

   /// <summary>A symbol's look, by value: its icon, border, fill (none unless filled) and size.</summary>
   private static (eSymbolStyle Style, Color Border, Color Fill, float Scale) Key(SymbolDisplaySetting s) =>
      (s.SymbolStyle, s.BorderColor, s.IsFill ? s.FillColor : Color.Transparent, (float)s.SymbolScale);

   private static SKPoleEntity.SKPoleIcon Icon(eSymbolStyle style) => style switch
   {
      eSymbolStyle.Square => SKPoleEntity.SKPoleIcon.SquareIcon,
      eSymbolStyle.Diamond => SKPoleEntity.SKPoleIcon.DiamondIcon,
      eSymbolStyle.TriangleUp => SKPoleEntity.SKPoleIcon.TriangleUpIcon,
      eSymbolStyle.TriangleDown => SKPoleEntity.SKPoleIcon.TriangleDownIcon,
      eSymbolStyle.TriangleLeft => SKPoleEntity.SKPoleIcon.TriangleLeftIcon,
      eSymbolStyle.TriangleRight => SKPoleEntity.SKPoleIcon.TriangleRightIcon,
      eSymbolStyle.CrossVertical => SKPoleEntity.SKPoleIcon.CrossVerticalIcon,
      eSymbolStyle.CrossDiagonal => SKPoleEntity.SKPoleIcon.CrossDiagonalIcon,
      eSymbolStyle.Asterisk => SKPoleEntity.SKPoleIcon.AsteriskIcon,
      eSymbolStyle.Circle => SKPoleEntity.SKPoleIcon.OIcon,
      _ => SKPoleEntity.SKPoleIcon.NoneIcon,
   };

   /// <summary>The outline of a window's pole region; both halves of a wrapped freehand window.</summary>
   private static IEnumerable<IDrawableEntity<SKRenderContext>> Outlines(DipsData.FeatureAnalysis.IPoleWindow window, Color color, eDrawingLayer layer)
   {
      var outlines = window is FreehandWindowWrapped wrapped
         ? new[] { wrapped.PrimaryWindow, wrapped.SecondaryWindow }.Where(w => w.Polygon.Count > 0).Cast<DipsData.FeatureAnalysis.IPoleWindow>()
         : new[] { window };
      foreach (var outline in outlines)
      {
         WindowDrawing.GetWindowGeneric(outline, 100, out IList<TrendPlunge> curve);
         if (curve.Count > 0)
            yield return new SKPolygonEntity(curve, new LineFormat(color, 2), layer);
      }
   }

   /// <summary>
   /// What a plane shows besides its great circle, as its options ask: its pole, marker ticks,
   /// daylight envelope, and its name at its pole and at its dip vector (on the great circle), in
   /// the font of the view's labels.
   /// </summary>
   private static IEnumerable<IDrawableEntity<SKRenderContext>> PlaneMarks(Planar plane, Color color, string name, bool pole, bool ticks, bool daylight, bool poleLabel, bool planeLabel, eDrawingLayer layer, DipsAPI.TextFormat? font)
   {
      if (pole)
         yield return new SKMultiPoleEntity(new[] { plane.GetPoleBearing() }, layer) { Icon = SKPoleEntity.SKPoleIcon.SquareIcon, Color = color, ColorFill = color, Size = 4 };
      if (ticks)
         yield return new SKPlaneMarkerTicksEntity(plane, new LineFormat(color, 2), layer);
      if (daylight)
         yield return new SKDaylightEnvelopeEntity(plane, new LineFormat(color, 1, Dash: true), eDrawingLayer.DaylightEnvelope);
      var format = new TextFormat(eTextAlignment.Left, color, font?.FontName ?? "Arial", (float)(font?.FontSize ?? 10));
      if (poleLabel)
         yield return new SKLabelEntity(name, format, new ProjectionAwarePosition(plane.GetPoleBearing()), layer);
      if (planeLabel)
         yield return new SKLabelEntity(name, format, new ProjectionAwarePosition(plane.GetDipBearing()), layer);
   }

   /// <summary>
   /// The overlay of the failure mode of the kinematic analysis settings, styled by the kinematic
   /// display options; the critical zone is filled with the option's colours, made transparent by
   /// its transparency percentage. Planar sliding without limits has lateral limits of 90 degrees,
   /// as the analysis takes it.
   /// </summary>
   private static SKKinematicAnalysisEntity Kinematic(KinematicAnalysisSettings s, KinematicAnalysisDisplayOptions d)
   {
      LineFormat slope = Line(d.SlopePlaneLine), construction = Line(d.ConstructionLine), zone = Line(d.CriticalZoneLine);
      double dip = s.SlopeDip.AngleRadians, direction = s.SlopeDipDirection.AngleRadians, friction = s.FrictionAngle.AngleRadians, limits = s.LateralLimits.AngleRadians;
      SKKinematicAnalysisEntity ent = s.FailureModeOption switch
      {
         eFailureModeOption.PlanarSliding => new SKPlanarSlidingOverlayEntity(dip, direction, friction, limits, slope, construction, zone),
         eFailureModeOption.PlanarSlidingNoLimits => new SKPlanarSlidingOverlayEntity(dip, direction, friction, Math.PI / 2, slope, construction, zone),
         eFailureModeOption.WedgeSliding => new SKWedgeSlidingOverlayEntity(dip, direction, friction, slope, construction, zone),
         eFailureModeOption.FlexuralToppling => new SKFlexuralTopplingOverlayEntity(dip, direction, friction, limits, slope, construction, zone),
         _ => new SKDirectTopplingOverlayEntity(dip, direction, friction, limits, slope, construction, zone),
      };
      int alpha = (int)Math.Round(255 * Math.Clamp(1 - d.CriticalZoneTransparencyPercentage / 100, 0, 1));
      ent.ShowSlopePlane = d.ShowSlopePlaneLine;
      ent.ShowConstructionLines = d.ShowConstructionLines;
      ent.ShowCriticalZoneOutline = d.ShowCriticalZoneOutline;
      ent.ShowCriticalZoneHighlight = d.ShowCriticalZoneFill;
      ent.HighlightPrimaryColor = Color.FromArgb(alpha, d.CriticalZonePrimaryColor);
      ent.HighlightSecondaryColor = Color.FromArgb(alpha, d.CriticalZoneSecondaryColor);
      return ent;
   }

   /// <summary>
   /// A net about an axis: the great circles through the axis every 10 degrees and the small
   /// circles about it every 10 degrees. The polar net's axis is vertical, the equatorial net's
   /// horizontal north-south, a custom net's the custom orientation.
   /// </summary>
   public static (List<Plane> Planes, List<Cone> Cones) OverlayGrid(DipsAPI.StereonetOverlaySettings overlay)
   {
      TrendPlunge axis = overlay.Option switch
      {
         eStereonetOverlayOption.Equatorial => new TrendPlunge(0, 0),
         eStereonetOverlayOption.CustomOverlay when overlay.CustomOrientation != null => overlay.CustomOrientation.ToData(),
         _ => new TrendPlunge(0, Math.PI / 2),
      };
      var a = TrendPlunge.GetVector3DFromTrendPlunge(axis.Trend, axis.Plunge);
      var u = Math.Abs(a.Z) > 0.999 ? new Vector3D(0, 1, 0) : a.Cross(new Vector3D(0, 0, 1)).Normalize();
      var planes = new List<Plane>();
      for (int k = 0; k < 18; k++)
      {
         var pole = Vector3D.Rotate(a, k * Math.PI / 18, u);
         planes.Add(new Plane(TrendPlunge.GetTrendPlungeFromVector3D(pole.Z > 0 ? -pole : pole)!));
      }
      var cones = Enumerable.Range(1, 8).Select(k => new Cone(axis, k * Math.PI / 18)).ToList();
      return (planes, cones);
   }

   /// <summary>
   /// The contour entity's values by bin in display values (densities times BIN_SCALING_VALUE,
   /// quantitative values as they are; a NaN bin stays NaN, outside every level), the levels of its
   /// active options (none while no value is above zero, as the legend shows no key then), the
   /// colour of a level as the legend's key gives the range from it (the options' interpolator
   /// between the levels' colour bounds; clear outside them where the options fill nothing), and
   /// whether the mode fills the levels and outlines them.
   /// </summary>
   public static (Dictionary<int, double> Values, List<double> Levels, Func<double, Color> Color, bool Fill, bool Lines) ContourLevels(ContourEntity contour)
   {
      double scale = contour.IsQuantitative ? 1 : ContourEntity.BIN_SCALING_VALUE;
      var values = contour.ContourResults.values.ToDictionary(v => v.Item1, v => v.Item2 * scale);
      var (levels, options) = (contour.ContourLevels, contour.ActiveContourOptions);
      var color = ContourInterpolatorFactory.BuildInterpolator(options, levels.minColorInterpolationValue, levels.maxColorInterpolationValue, Color.Transparent);
      return (values, levels.levelValues is { } l && values.Values.Any(v => v > 0) ? l : [], color.GetColor,
         options.ContourMode != eContourMode.Lines, options.ContourMode != eContourMode.Filled);
   }

   /// <summary>
   /// The settings of a stored annotation tool or of the preview of one (a Temp* entity being
   /// placed or edited); none for an entity that is not a tool.
   /// </summary>
   private static object? ToolInfo(object entity) => entity switch
   {
      TrendLineToolEntity t => t.Tool, TempTrendLineToolEntity t => t.Model,
      ConeToolEntity c => c.Tool, TempConeToolEntity c => c.Model,
      PitchGridToolEntity p => p.Tool, TempPitchGridToolEntity p => p.Model,
      MeasureAngleToolEntity m => m.Tool, TempMeasureAngleToolEntity m => m.Model,
      PlaneIntersectionCalculatorToolEntity pi => pi.Tool, TempPlaneIntersectionCalculatorToolEntity pi => pi.Model,
      LineIntersectionCalculatorToolEntity li => li.Tool, TempLineIntersectionCalculatorToolEntity li => li.Model,
      TextToolEntity t => t.Tool, TempTextToolEntity t => t.Model,
      ArrowToolEntity a => a.Tool, TempArrowToolEntity a => a.Model,
      LineToolEntity l => l.Tool, TempLineToolEntity l => l.Model,
      RectangleToolEntity r => r.Tool, TempRectangleToolEntity r => r.Model,
      EllipseToolEntity e => e.Tool, TempEllipseToolEntity e => e.Model,
      PolylineToolEntity pl => pl.Tool, TempPolylineToolEntity pl => pl.Model,
      PolygonToolEntity pg => pg.Tool, TempPolygonToolEntity pg => pg.Model,
      _ => null,
   };

   /// <summary>The SK entities of an annotation tool or its preview, none for an entity that is not a tool.</summary>
   public static IEnumerable<IDrawableEntity<SKRenderContext>> Tool(object entity)
   {
      switch (ToolInfo(entity))
      {
         case TrendLineToolEntityInfo t:
            yield return new SKTrendLineEntity(t.Trend.AngleRadians, new LineFormat(t.Color, 2), eDrawingLayer.TrendLines);
            break;
         case ConeToolEntityInfo c:
            yield return new SKConeEntity(new Cone(c.Cone.Center.ToData(), c.Cone.ConeAngle.AngleRadians), new LineFormat(c.Color, 2), eDrawingLayer.Cones);
            break;
         case PitchGridToolEntityInfo tool:
            yield return new SKPitchGridEntity(new Planar(tool.Pole.ToData()), new LineFormat(tool.Color, 1), eDrawingLayer.PitchGrids);
            break;
         case MeasureAngleToolEntityInfo m:
            yield return Poles(m.Color, m.Pole1.ToData(), m.Pole2.ToData());
            break;
         case PlaneIntersectionCalculatorToolEntityInfo pi:
         {
            yield return Poles(pi.Color, pi.Pole1.ToData(), pi.Pole2.ToData());
            var plane = PlaneIntersectionCalculatorToolEntity.ComputePlane(pi.Pole1.ToData(), pi.Pole2.ToData());
            if (plane.HasValue)
               yield return new SKPlaneEntity(plane.Value, new LineFormat(pi.Color, 2), eDrawingLayer.Tools);
            break;
         }
         case LineIntersectionCalculatorToolEntityInfo li:
         {
            yield return new SKPlaneEntity(new Planar(li.Pole1.ToData()), new LineFormat(li.Color, 2), eDrawingLayer.Tools);
            yield return new SKPlaneEntity(new Planar(li.Pole2.ToData()), new LineFormat(li.Color, 2), eDrawingLayer.Tools);
            var intersection = LineIntersectionCalculatorToolEntity.ComputeIntersection(li.Pole1.ToData(), li.Pole2.ToData());
            if (intersection.HasValue)
               yield return Poles(li.Color, intersection.Value);
            break;
         }
         case TextToolEntityInfo tool:
         {
            var f = tool.TextFormat;
            var alignment = f?.TextHorizontalAlignment switch
            {
               eTextHorizontalAlignment.Left => eTextAlignment.Left,
               eTextHorizontalAlignment.Right => eTextAlignment.Right,
               _ => eTextAlignment.Center,
            };
            var format = f == null ? new TextFormat(alignment, Color.Black) : new TextFormat(alignment, f.TextColor, f.FontName ?? "Arial", (float)f.FontSize);
            yield return new SKTextToolEntity(Position(tool.AnchorPoint), new TextTool(Line(tool.LineFormat), Fill(tool.FillFormat), format, tool.Text ?? string.Empty), eDrawingLayer.Tools);
            break;
         }
         case ArrowToolEntityInfo tool:
            yield return new SKLineToolEntity(Position(tool.AnchorPoint), Position(tool.AnchorPointSecondary), new LineTool(Line(tool.LineFormat), tool.ShowArrow, tool.ShowArrowSecondary), eDrawingLayer.Tools);
            break;
         case LineToolEntityInfo tool:
            yield return new SKLineToolEntity(Position(tool.AnchorPoint), Position(tool.AnchorPointSecondary), new LineTool(Line(tool.LineFormat), false, false), eDrawingLayer.Tools);
            break;
         case RectangleToolEntityInfo tool:
            yield return new SKRectangleToolEntity(Logical(tool.FirstCorner), Logical(tool.SecondCorner), new RectangleTool(Line(tool.LineFormat), Fill(tool.FillFormat)), eDrawingLayer.Tools);
            break;
         case EllipseToolEntityInfo tool:
            yield return new SKEllipseToolEntity(Logical(tool.FirstCorner), Logical(tool.SecondCorner), new EllipseTool(Line(tool.LineFormat), Fill(tool.FillFormat)), eDrawingLayer.Tools);
            break;
         case PolylineToolEntityInfo tool:
            yield return new SKPolylineToolEntity((tool.Points ?? []).Select(Logical).ToArray(), new PolylineTool(Line(tool.LineFormat)), eDrawingLayer.Tools);
            break;
         case PolygonToolEntityInfo tool:
            yield return new SKPolygonToolEntity((tool.Points ?? []).Select(Logical).ToArray(), new PolygonTool(Line(tool.LineFormat), Fill(tool.FillFormat)), true, eDrawingLayer.Tools);
            break;
      }
   }

   private static SKMultiPoleEntity Poles(Color color, params TrendPlunge[] poles) =>
      new(poles, eDrawingLayer.Tools) { Icon = SKPoleEntity.SKPoleIcon.OIcon, Color = color, ColorFill = color, Size = 4 };

   private static LineFormat Line(DipsAPI.LineFormat? format) =>
      format == null ? new LineFormat(Color.Black, 1) : new LineFormat(format.LineColor, format.LineWidth);

   private static FillFormat Fill(DipsAPI.FillFormat? format) =>
      format == null ? new FillFormat(false, Color.Transparent) : new FillFormat(format.ApplyFill, format.FillColor);

   private static IStereonetPosition<SKRenderContext, SKPoint> Logical(DipsAPI.Vector2D point) =>
      new ProjectionUnawarePosition(new Vector2D(point.X, point.Y));

   /// <summary>A tool's anchor: a logical point of the view, or a trend and plunge that is projected.</summary>
   private static IStereonetPosition<SKRenderContext, SKPoint> Position(AnchorPoint anchor) =>
      anchor.CoordinateOption == eAnchorCoordinateOption.Spherical
         ? new ProjectionAwarePosition(anchor.SphericalPoint.ToData())
         : Logical(anchor.LogicalPoint);

   /// <summary>
   /// Draws the view off-screen, the net's overlay in the view's display options under the
   /// entities, and writes it to the stream as a PNG image.
   /// </summary>
   public static bool WriteImage(DipsStereonet2DUCViewModel vm, Stream stream, int width, int height)
   {
      var projection = Projection(vm);
      var overlay = new SKStereonetOverlayLayer(Overlay(vm), (e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
      var entities = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
      Fill(vm, entities);

      var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
      using var image = new SKBitmap(info);
      using (var canvas = new SKCanvas(image))
      {
         canvas.Clear(overlay.Settings.backgroundColor.ToSKColor());
         foreach (IDrawLayer<SKRenderContext> layer in new IDrawLayer<SKRenderContext>[] { overlay, entities })
         {
            using var bitmap = new SKBitmap(info);
            using (var drawn = new ResolvedDrawLayer<SKRenderContext>(new SKDrawContextBuilder(width, height, ImageStereonetRatio, bitmap.GetPixels(), projection.T2ToT1, vm.DipsDataVectorMode), layer))
               drawn.Draw();
            canvas.DrawBitmap(bitmap, 0, 0);
         }
      }
      using var data = image.Encode(SKEncodedImageFormat.Png, 100);
      if (data == null)
         return false;
      data.SaveTo(stream);
      return true;
   }
}
