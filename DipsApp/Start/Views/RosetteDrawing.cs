using System.Drawing;
using System.IO;
using DipsData.BearingData;
using DipsProject;
using DipsProject.ViewModels;
using DipsStereonet.Drawing;
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using eStereonetTrendLabelMode = DipsAPI.eStereonetTrendLabelMode;

namespace DipsApp.Views;

/// <summary>
/// What the rosette document draws, without WPF: a rosette overlay layer, its net drawn as the
/// view model's rosette display options say, holding one
/// SKRosetteLeafEntity for each leaf of the view model's rosette entity, scaled as the rosette's
/// circle increment and automatic scaling say, filled with the display options' fill colour, and
/// the shown annotation tools and the previews of those being placed, drawn as the 2D stereonet
/// draws them; and the view drawn off-screen to an image, as the export-image and copy commands
/// ask for it.
/// </summary>
public static class RosetteDrawing
{
   /// <summary>How much of the image's width and height the rosette takes in an image.</summary>
   private const float ImageRosetteRatio = 0.9f;

   /// <summary>The rosette is drawn from north, clockwise, as a lower-hemisphere net.</summary>
   public static LogicalToBearing Projection() =>
      new(StereographicProjection2D.eProjectionMethod.EQUAL_AREA, StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE);

   public static SKRosetteOverlayLayer NewLayer() =>
      new(new RosetteStereonetOverlaySettings(), (e, c) => e.DrawEnt(c), e => e.DrawableIsDirty,
         (e, c) => ((IHighlightableEnt<SKRenderContext>)e).DrawHighlight(c), e => ((IHighlightableEnt<SKRenderContext>)e).HighlightIsDirty,
         (_, _) => { }, e => e.DrawableIsDirty);

   /// <summary>
   /// The rosette's net as its display options draw it, as Stereonet2DDrawing.Overlay draws the 2D
   /// net's: the background and the net's fill, the perimeter and its ticks in the outer grid line,
   /// the inner grid line, and the trend labels in the labels' font, colour and size.
   /// </summary>
   public static RosetteStereonetOverlaySettings Overlay(DipsRosetteUCViewModel? vm) => vm?.RosetteDisplayOptions is not { } o ? new() : new()
   {
      fillColor = o.FillColor, backgroundColor = o.BackgroundColor, stereonetColor = o.StereonetColor,
      outerGridColor = o.OuterGridLine?.LineColor ?? Color.Black, outerGridThickness = o.OuterGridLine?.LineWidth ?? 3,
      innerGridColor = o.InnerGridLine?.LineColor ?? Color.Black, innerGridThickness = o.InnerGridLine?.LineWidth ?? 1,
      showOuterTicks = o.ShowExteriorTicks, numberOfTickDivisions = Stereonet2DDrawing.TickDivisions(o.OuterTickSpacingInDegrees),
      NSEWLabels = o.TrendLabelMode == eStereonetTrendLabelMode.NSEW, NLabels = o.TrendLabelMode == eStereonetTrendLabelMode.North,
      DegreeLabels = o.TrendLabelMode == eStereonetTrendLabelMode.Degrees,
      LabelsFontName = o.LabelsFont?.FontName ?? "Arial", LabelsFontColor = o.LabelsFont?.TextColor ?? Color.Black,
      LabelsFontSize = Stereonet2DDrawing.LabelsFontSize(o.LabelsFont),
   };

   /// <summary>The rosette entity the view model shows, if any.</summary>
   public static RosetteEntity? Rosette(DipsRosetteUCViewModel? vm) => vm?.RosetteFlatEntityList.OfType<RosetteEntity>().FirstOrDefault();

   /// <summary>
   /// Refills the layer with the leaves of the view model's visible rosette and its tools (drawn over
   /// the leaves), on the net of its display options.
   /// </summary>
   public static void Fill(DipsRosetteUCViewModel? vm, SKRosetteOverlayLayer leaves)
   {
      leaves.Settings = Overlay(vm);
      var ents = (IEntDrawLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>)leaves;
      foreach (var ent in ents.Ents.ToList())
         ents.RemoveEntity(ent);
      foreach (var tool in vm?.RosetteFlatEntityList.Where(Stereonet2DDrawing.Shown) ?? [])
         ents.AddEntities(Stereonet2DDrawing.Tool(tool));
      var rosette = Rosette(vm);
      if (rosette == null || !rosette.IsVisible || rosette.LeafData.Count == 0)
         return;

      // The leaves are bins of equal width about their centre angles.
      var centres = rosette.LeafData.Select(l => l.CenterAngle).OrderBy(a => a).ToList();
      double sweep = centres.Count > 1 ? centres.Zip(centres.Skip(1), (a, b) => b - a).Where(d => d > 0).DefaultIfEmpty(2 * Math.PI).Min() : 2 * Math.PI;
      double max = rosette.LeafData.Max(l => l.Count);
      var fill = vm?.RosetteDisplayOptions?.FillColor.ToSKColor() ?? SKColors.SteelBlue;
      foreach (var leaf in rosette.LeafData.Where(l => l.Count > 0))
      {
         float radius = RosetteDrawingUtils.CalculateRadiusOfRosetteLeaf(leaf.Count, rosette.NumPlanesPerCircleIncrement, rosette.AutomaticScaling, max);
         ents.AddEntity(new SKRosetteLeafEntity(radius, leaf.CenterAngle - sweep / 2, sweep, fill));
      }
   }

   /// <summary>Draws the rosette off-screen and writes it to the stream as a PNG image.</summary>
   public static bool WriteImage(DipsRosetteUCViewModel vm, Stream stream, int width, int height)
   {
      var leaves = NewLayer();
      Fill(vm, leaves);

      var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
      using var image = new SKBitmap(info);
      using (var drawn = new ResolvedDrawLayer<SKRenderContext>(new SKDrawContextBuilder(width, height, ImageRosetteRatio, image.GetPixels(), Projection().T2ToT1, eVectorMode.Pole), leaves))
         drawn.Draw();
      using var data = image.Encode(SKEncodedImageFormat.Png, 100);
      if (data == null)
         return false;
      data.SaveTo(stream);
      return true;
   }
}
