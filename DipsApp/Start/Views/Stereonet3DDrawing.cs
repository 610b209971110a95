using System.Drawing;
using DipsAPI;
using DipsProject;
using DipsProject.ViewModels;
using DipsStereonet.Drawing;
using Stereonet3D;
using Stereonet3D.GL3DEntities;
using Cone = DipsData.FeatureAnalysis.Cone;
using FreehandWindowWrapped = DipsData.FeatureAnalysis.FreehandWindowWrapped;
using IPoleWindow = DipsData.FeatureAnalysis.IPoleWindow;
using Planar = DipsData.BearingData.Planar;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Vector3 = OpenTK.Mathematics.Vector3;

namespace DipsApp.Views;

/// <summary>
/// What the 3D stereonet document draws, without WPF: the scene of the view model (Build) and the
/// Stereonet3D GL entities made from it (Entities). The scene holds the visible contours (as the
/// 2D view draws them: the lower hemisphere textured with the fill of each level in its colour,
/// and the levels' outlines, as the contour mode asks), the poles (in their
/// symbols' colours, at their dip vectors in dip vector mode, with their vector lines and planes as
/// the pole options ask), intersections in their symbols' colours, traverse planes, the outlines of
/// the set and fold windows, the user and global planes, the sets' mean planes and the folds' best
/// fit planes, each in its colour with its great circle, pole, marker ticks, daylight envelope and
/// labels as its options ask (as the 2D view draws them), the sets' confidence and variability
/// cones, the stereonet overlay grid, and what the display options show: the background colour, the
/// axes, the centre cross and the directional arrows.
/// </summary>
public static class Stereonet3DDrawing
{
   /// <summary>The width and height in texels of a contour level's texture.</summary>
   public const int ContourTextureSize = 512;

   /// <summary>The directions the directional arrows point to (X east, Y north), with their labels.</summary>
   private static readonly (string Label, Vector3 Direction)[] Directions =
      [("N", new Vector3(0, 1, 0)), ("E", new Vector3(1, 0, 0)), ("S", new Vector3(0, -1, 0)), ("W", new Vector3(-1, 0, 0))];

   /// <summary>The hemisphere each contour level is drawn on, made once.</summary>
   private static readonly Lazy<HemisphereMesh> Hemisphere = new(() => new HemisphereMesh());

   /// <summary>The view's scene: what its GL entities are made from.</summary>
   public class Scene
   {
      public Color Background = Color.White;
      public bool Axes, CenterCross, DirectionalArrows;

      /// <summary>
      /// Each filled contour level's RGBA texture over the lower-hemisphere equal-angle net as
      /// ContourMesh3D lays it out, lowest level first.
      /// </summary>
      public readonly List<byte[]> ContourLevels = new();
      public readonly List<(List<TrendPlunge> Poles, Color Color)> Poles = new();
      public readonly List<TrendPlunge> PoleVectors = new();
      public readonly List<(List<Planar> Planes, Color Color)> Planes = new();

      /// <summary>The pieces of the windows' outlines, each in its window's colour.</summary>
      public readonly List<(IList<TrendPlunge> Points, Color Color)> Outlines = new();

      /// <summary>The contour levels' outlines, the sets' cones and the planes' marker ticks and daylight envelopes, each in its colour.</summary>
      public readonly List<(IList<TrendPlunge> Points, Color Color)> Lines = new();

      /// <summary>The planes' names at their poles or dip vectors, each in its plane's colour.</summary>
      public readonly List<(string Text, TrendPlunge At, Color Color)> Labels = new();
      public (List<IList<TrendPlunge>> Curves, Color Color)? Overlay;
   }

   public static Scene Build(DipsStereonet3DUCViewModel vm)
   {
      var scene = new Scene();
      if (vm.DisplayOptions is { } options)
      {
         scene.Background = options.BackgroundColor;
         scene.Axes = options.ShowAxes;
         scene.CenterCross = options.ShowCenterCross;
         scene.DirectionalArrows = options.ShowDirectionalArrows;
      }

      if (vm.contourEntity.IsVisible && vm.contourEntity.ContourResults.strategy is { } strategy)
      {
         var (values, levels, color, fill, lines) = Stereonet2DDrawing.ContourLevels(vm.contourEntity);
         var bins = strategy.GetAllBins().ToDictionary(bin => bin, bin => values.TryGetValue(bin, out double v) ? v : 0);
         var drawn = levels.Select(level => (Level: level, Polygons: strategy.GenerateContourPolygons(level, bins), Color: color(level))).ToList();
         for (int i = 0; i < drawn.Count; i++)
         {
            var (level, polygons, levelColor) = drawn[i];
            // A clear level above is cut out of the level's texture, as the 2D view cuts it out of the fill.
            var clear = drawn.Skip(i + 1).FirstOrDefault(l => l.Color.A == 0).Polygons ?? [];
            if (fill && levelColor.A > 0)
               scene.ContourLevels.Add(ContourTexture(level, [.. polygons, .. clear], levelColor));
            // Over the fill the outlines are black, as the 2D view draws them.
            if (lines && (fill || levelColor.A > 0))
               scene.Lines.AddRange(polygons.Select(p => (p, fill ? Color.Black : levelColor)));
         }
      }

      bool dip = vm.VectorMode.Value == eVectorMode.Dip;
      if (vm.poleEntity.IsVisible)
      {
         var poles = vm.poleEntity.GetAllPoles().ToList();
         foreach (var group in poles.GroupBy(p => Stereonet2DDrawing.Symbol(vm.poleEntity, p).BorderColor))
            scene.Poles.Add((group.Select(p => Stereonet2DDrawing.Vector(p, dip)).ToList(), group.Key));
         if (vm.poleEntity.ShowPoleVectorLines)
            scene.PoleVectors.AddRange(poles.Select(p => Stereonet2DDrawing.Vector(p, dip)));
         if (vm.poleEntity.ShowPolePlanes)
            scene.Planes.Add((poles.Select(p => new Planar(p)).ToList(), Color.Gray));
      }
      if (vm.intersectionEntity.IsVisible)
      {
         foreach (var group in vm.intersectionEntity.Intersections.Cast<TrendPlunge>().GroupBy(i => vm.intersectionEntity.GetSymbolDisplaySetting(i).BorderColor))
            scene.Poles.Add((group.ToList(), group.Key));
      }
      scene.Planes.Add((vm.FlatEntityList.OfType<TraverseEntity>().Where(Stereonet2DDrawing.Shown).SelectMany(t => t.TraverseOrientationPoles).Select(p => new Planar(p)).ToList(), Color.DimGray));

      // The windows of the visible groups; a wrapped freehand window is outlined by both halves.
      var windows = vm.setWindowGroupEntity.ChildEntities.Where(Stereonet2DDrawing.Shown).Cast<object>()
         .Concat(vm.foldWindowGroupEntity.ChildEntities.Where(Stereonet2DDrawing.Shown));
      foreach (var (window, color) in windows.Select(Window))
      {
         var outlines = window is FreehandWindowWrapped wrapped
            ? new[] { wrapped.PrimaryWindow, wrapped.SecondaryWindow }.Where(w => w.Polygon.Count > 0).Cast<IPoleWindow>()
            : window != null ? [window] : [];
         foreach (var outline in outlines)
            scene.Outlines.AddRange(WindowDrawing3D.BuildPolylinesForWindow(outline, 100).Select(piece => ((IList<TrendPlunge>)piece, color)));
      }

      // The user and global planes, a set's mean plane with its confidence and variability cones
      // about its shown pole, and a fold's best fit plane (the last eigen plane, as the 2D view
      // takes it), each as its options ask.
      foreach (var plane in vm.FlatEntityList.OfType<PlaneEntity>().Where(p => Stereonet2DDrawing.Shown(p) && p.UserPlane?.Pole != null))
         AddPlane(scene, plane.Plane, plane.Color, plane.Name, plane.ShowPlane, plane.ShowPole, plane.ShowMarkerTicks, plane.ShowDaylightEnvelope, plane.ShowPoleLabel, plane.ShowPlaneLabel, dip);
      foreach (var global in vm.FlatEntityList.OfType<GlobalPlaneEntity>().Where(g => g.IsVisible && g.Plane.HasValue))
         AddPlane(scene, global.Plane.Value, global.Color, global.Name, global.ShowPlane, global.ShowPole, global.ShowMarkerTicks, global.ShowDaylightEnvelope, global.ShowPoleLabel, global.ShowPlaneLabel, dip);
      foreach (var set in vm.setGroupEntity.ChildEntities.Where(s => Stereonet2DDrawing.Shown(s) && s.SetResults.HasValue && s.SetResults.Value.MeanSetPlane.HasValue))
      {
         var results = set.SetResults.Value;
         var pole = AddPlane(scene, results.MeanSetPlane.Value, set.Color, set.Name, set.ShowPlane, set.ShowPole, set.ShowMarkerTicks, set.ShowDaylightEnvelope, set.ShowPoleLabel, set.ShowPlaneLabel, dip);
         foreach (var angles in results.SetStatistics.HasValue ? results.SetStatistics.Value.VariabilityConfidenceAngles : [])
         {
            if (set.ShowConfidenceCones)
               scene.Lines.Add((Curve(ConeDrawing.GetConeSphericalPoint(new Cone(pole, angles.ConfidenceAngle)), 1), set.ConfidenceConeColor));
            if (set.ShowVariabilityCones)
               scene.Lines.Add((Curve(ConeDrawing.GetConeSphericalPoint(new Cone(pole, angles.VariabilityAngle)), 1), set.VariabilityConeColor));
         }
      }
      foreach (var fold in vm.bestFitFoldPlaneGroupEntity.ChildEntities.Where(Stereonet2DDrawing.Shown))
      {
         var eigenPlanes = fold.FoldResults.Results.EigenPlanes;
         if (eigenPlanes.HasValue && eigenPlanes.Value.Last().HasValue)
            AddPlane(scene, eigenPlanes.Value.Last().Value, fold.Color, fold.Name, fold.ShowPlane, fold.ShowPole, fold.ShowMarkerTicks, false, fold.ShowPoleLabel, fold.ShowPlaneLabel, dip);
      }

      // The 2D view's overlay net, its great and small circles drawn whole on the sphere.
      if (vm.stereonetOverlayEntity.IsVisible && vm.stereonetOverlayEntity.StereonetOverlaySettings is { } overlay)
      {
         var (planes, cones) = Stereonet2DDrawing.OverlayGrid(overlay);
         scene.Overlay = (planes.Select(p => Curve(PlaneDrawing.GetGreatCircleSphericalPoint(p), 2))
            .Concat(cones.Select(c => Curve(ConeDrawing.GetConeSphericalPoint(c), 1))).ToList(), overlay.Color);
      }
      return scene;
   }

   /// <summary>
   /// The GL entities of the scene (the OpenGL context must be current): a contour entity for each
   /// filled level, then the poles, pole vector lines, planes, window outlines, contour outlines,
   /// cones, ticks and daylight envelopes, the planes' labels just outside the sphere, overlay,
   /// axes, centre cross, and an arrow and a label for each direction, in black or white as the
   /// background is light or dark.
   /// </summary>
   public static List<I3DEntity> Entities(Scene scene)
   {
      var entities = new List<I3DEntity>();
      foreach (var texture in scene.ContourLevels)
      {
         var level = new GL3DContourEntity(Hemisphere.Value);
         level.SetColorTexture(texture, ContourTextureSize, ContourTextureSize);
         entities.Add(level);
      }
      foreach (var (poles, color) in scene.Poles.Where(p => p.Poles.Count > 0))
         entities.Add(new GL3DPoleEntity(poles) { Color = color });
      if (scene.PoleVectors.Count > 0)
         entities.Add(new GL3DPoleVectorLinesEntity(scene.PoleVectors));
      foreach (var (planes, color) in scene.Planes.Where(p => p.Planes.Count > 0))
         entities.Add(new GL3DPlaneEntity(planes, color));
      if (scene.Outlines.Count > 0)
         entities.Add(new GL3DPolylinesEntity(scene.Outlines, 2f));
      if (scene.Lines.Count > 0)
         entities.Add(new GL3DPolylinesEntity(scene.Lines, 2f));
      foreach (var (text, at, color) in scene.Labels)
      {
         var point = at.GetVector3D();
         entities.Add(new GL3DTextLabelEntity(text, new Vector3((float)point.X, (float)point.Y, (float)point.Z) * 1.05f, textColor: color));
      }
      if (scene.Overlay is { } overlay)
         entities.Add(new GL3DOverlayEntity(overlay.Curves, overlay.Color));
      if (scene.Axes)
         entities.Add(new GL3DAxesEntity());
      if (scene.CenterCross)
         entities.Add(new GL3DCenterCrossEntity());
      if (scene.DirectionalArrows)
      {
         var text = scene.Background.GetBrightness() < 0.5f ? Color.White : Color.Black;
         foreach (var (label, direction) in Directions)
         {
            entities.Add(new GL3DArrow3DEntity(direction * 1.05f, direction, 0.3f, Color.DimGray));
            entities.Add(new GL3DTextLabelEntity(label, direction * 1.5f, textColor: text));
         }
      }
      return entities;
   }

   /// <summary>
   /// A contour level's texture: the level's colour where ContourMesh3D's mask of its polygons
   /// covers the net, clear elsewhere.
   /// </summary>
   private static byte[] ContourTexture(double level, IList<IList<TrendPlunge>> polygons, Color color)
   {
      var mask = ContourMesh3D.GenerateContourLevelTexture(level, polygons, ContourTextureSize, ContourTextureSize);
      var texture = new byte[mask.Length * 4];
      for (int i = 0; i < mask.Length; i++)
      {
         texture[4 * i] = color.R;
         texture[4 * i + 1] = color.G;
         texture[4 * i + 2] = color.B;
         texture[4 * i + 3] = mask[i];
      }
      return texture;
   }

   /// <summary>
   /// A plane in its colour as its options ask, as the 2D view draws it: its great circle, its pole
   /// (at its dip vector in dip vector mode), marker ticks, daylight envelope, and its name at its
   /// pole and at its dip vector; the pole as shown is returned.
   /// </summary>
   private static TrendPlunge AddPlane(Scene scene, Planar plane, Color color, string name, bool showPlane, bool showPole, bool ticks, bool daylight, bool poleLabel, bool planeLabel, bool dip)
   {
      var pole = Stereonet2DDrawing.Vector(plane.GetPoleBearing(), dip);
      if (showPlane)
         scene.Planes.Add(([plane], color));
      if (showPole)
         scene.Poles.Add(([pole], color));
      if (ticks)
         scene.Lines.AddRange(PlaneDrawing.GetMarkerTicks(plane).Select(t => ((IList<TrendPlunge>)[t.Item1, t.Item2], color)));
      if (daylight)
         scene.Lines.Add((Curve(PlaneDrawing.GetDaylightEnvelopeSphericalPoint(plane), 1), color));
      if (poleLabel)
         scene.Labels.Add((name, pole, color));
      if (planeLabel)
         scene.Labels.Add((name, plane.GetDipBearing(), color));
      return pole;
   }

   /// <summary>The window of a set or fold window entity and its colour; none for another entity.</summary>
   private static (IPoleWindow? Window, Color Color) Window(object entity) => entity switch
   {
      SetWindowEntity s => (s.Window, s.Color),
      FreehandSetWindowEntity f => (f.Window, f.Color),
      FoldWindowEntity f => (f.Window, f.Color),
      FreehandFoldWindowEntity f => (f.Window, f.Color),
      _ => (null, Color.Empty),
   };

   /// <summary>A curve sampled at 91 points of its parameter from 0 to end.</summary>
   private static IList<TrendPlunge> Curve(Func<double, TrendPlunge> point, double end) =>
      Enumerable.Range(0, 91).Select(i => point(end * i / 90)).ToList();
}
