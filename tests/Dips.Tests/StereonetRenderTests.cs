using System.Drawing;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.BinningStrategy;
using DipsData.PoleData;
using DipsStereonet;
using DipsStereonet.Drawing;
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using Xunit;
using Method = DipsStereonet.Drawing.StereographicProjection2D.eProjectionMethod;

namespace Dips.Tests;

/// <summary>
/// The 2D stereonet drawn off-screen with SkiaSharp: a 200 px image whose net has a radius of
/// 90 px around pixel (100, 100), north up.
/// </summary>
public class StereonetRenderTests
{
    private const int Size = 200;
    private const float Ratio = 0.9f;
    private const double Radius = Size / 2 * Ratio;

    private static double Rad(double degrees) => degrees * Math.PI / 180;

    /// <summary>
    /// Where a lower-hemisphere direction lands in the image, worked out here from the textbook
    /// formulas rather than through the product's projection.
    /// </summary>
    private static (double X, double Y) Pixel(Method method, double trend, double plunge)
    {
        var half = (Math.PI / 2 - plunge) / 2;
        var r = method == Method.EQUAL_ANGLE ? Math.Tan(half) : Math.Sqrt(2) * Math.Sin(half);
        return (Size / 2 + Radius * r * Math.Sin(trend), Size / 2 - Radius * r * Math.Cos(trend));
    }

    private static Func<TrendPlunge, Vector2D> Projection(Method method) =>
        new LogicalToBearing(method, StereographicProjection2D.eProjectionHemisphere.LOWER_HEMISPHERE).T2ToT1;

    /// <summary>
    /// Builds the layer the way the control does: a resolved layer redraws as soon as the added
    /// entities make the layer dirty.
    /// </summary>
    private static SKBitmap Draw(Method method, Func<Action<IDrawableEntity<SKRenderContext>, SKRenderContext>,
        Func<IDrawableEntity<SKRenderContext>, DirtyState>, IDrawLayer<SKRenderContext>> makeLayer,
        Action<IDrawLayer<SKRenderContext>> fill)
    {
        var bitmap = new SKBitmap(new SKImageInfo(Size, Size, SKColorType.Bgra8888, SKAlphaType.Premul));
        var builder = new SKDrawContextBuilder(Size, Size, Ratio, bitmap.GetPixels(), Projection(method), eVectorMode.Pole);
        var layer = makeLayer((ent, context) => ent.DrawEnt(context), ent => ent.DrawableIsDirty);
        using (new ResolvedDrawLayer<SKRenderContext>(builder, layer))
        {
            fill(layer);
        }
        builder.Dispose();
        return bitmap;
    }

    private static bool Near(SKBitmap bitmap, (double X, double Y) p, Func<SKColor, bool> test, int reach = 1)
    {
        for (var dx = -reach; dx <= reach; dx++)
            for (var dy = -reach; dy <= reach; dy++)
                if (test(bitmap.GetPixel((int)p.X + dx, (int)p.Y + dy)))
                    return true;
        return false;
    }

    private static bool IsRed(SKColor c) => c.Alpha > 200 && c.Red > 200 && c.Green < 60 && c.Blue < 60;
    private static bool IsBlue(SKColor c) => c.Alpha > 200 && c.Blue > 200 && c.Red < 60 && c.Green < 60;
    private static bool IsGreen(SKColor c) => c.Alpha > 200 && c.Green > 200 && c.Red < 60 && c.Blue < 60;

    /// <summary>
    /// Lower-hemisphere points of a plane's great circle, from its pole vector (x east, y north,
    /// z down).
    /// </summary>
    private static IEnumerable<(double Trend, double Plunge)> GreatCircle(double poleTrend, double polePlunge)
    {
        double[] n = [Math.Cos(polePlunge) * Math.Sin(poleTrend), Math.Cos(polePlunge) * Math.Cos(poleTrend), Math.Sin(polePlunge)];
        var h = Math.Sqrt(n[0] * n[0] + n[1] * n[1]);
        double[] u = [n[1] / h, -n[0] / h, 0];
        double[] v = [n[1] * u[2] - n[2] * u[1], n[2] * u[0] - n[0] * u[2], n[0] * u[1] - n[1] * u[0]];
        for (var i = 0; i <= 720; i++)
        {
            var a = Math.PI * i / 720;
            double[] d = [Math.Cos(a) * u[0] + Math.Sin(a) * v[0], Math.Cos(a) * u[1] + Math.Sin(a) * v[1], Math.Cos(a) * u[2] + Math.Sin(a) * v[2]];
            if (d[2] < 0) d = [-d[0], -d[1], -d[2]];
            yield return (Math.Atan2(d[0], d[1]), Math.Asin(Math.Min(1, d[2])));
        }
    }

    [Theory]
    [InlineData(Method.EQUAL_ANGLE)]
    [InlineData(Method.EQUAL_AREA)]
    public void PolesPlaneAndContourInkOnlyWhereTheyProject(Method method)
    {
        (double T, double P)[] poles = [(Rad(200), Rad(20)), (Rad(320), Rad(35)), (Rad(45), Rad(10))];
        // Dip 40 towards east: the pole plunges 50 towards west.
        var plane = new Planar(new DipDipDirection(Rad(40), Rad(90)));
        // Bins whose centre plunges 60 or more are 1, so the 0.5 contour rings the steep middle.
        var binning = new PolarBinningStrategy(0, 36, 9);

        var bitmap = Draw(method, (draw, dirty) => new SKStereonetEntityLayer(draw, dirty), layer =>
        {
            var ents = (EntLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>)layer;
            ents.AddEntities(poles.Select(p => (IDrawableEntity<SKRenderContext>)new SKPoleEntity(new TrendPlunge(p.T, p.P), eDrawingLayer.Poles)
            {
                Icon = SKPoleEntity.SKPoleIcon.OIcon, Color = Color.Red, ColorFill = Color.Red, Size = 3
            }).Append(new SKPlaneEntity(plane, new LineFormat(Color.Blue, 2), eDrawingLayer.SetPlanes))
              .Append(new SKBinningEntity<int>(binning, bin => binning.GetBinCenter(bin).Plunge >= Rad(59) ? 1 : 0,
                  _ => Color.Lime, [0.5], drawLines: false, drawFill: true)));
        });

        var polePixels = poles.Select(p => Pixel(method, p.T, p.P)).ToArray();
        var planePixels = GreatCircle(Rad(270), Rad(50)).Select(p => Pixel(method, p.Trend, p.Plunge)).ToArray();
        // The contour follows the 10 degree bins, so it may stray one bin outside plunge 60.
        var contourReach = Size / 2 - Pixel(method, 0, Rad(48)).Y;

        foreach (var p in polePixels) Assert.True(Near(bitmap, p, IsRed), $"no pole at {p}");
        Assert.True(Near(bitmap, Pixel(method, Rad(90), Rad(40)), IsBlue), "no plane at its dip");
        Assert.True(Near(bitmap, (Size / 2, Size / 2), IsGreen), "no contour fill in the middle");

        for (var x = 0; x < Size; x++)
            for (var y = 0; y < Size; y++)
            {
                if (bitmap.GetPixel(x, y).Alpha == 0) continue;
                double Dist((double X, double Y) p) => Math.Sqrt((x + 0.5 - p.X) * (x + 0.5 - p.X) + (y + 0.5 - p.Y) * (y + 0.5 - p.Y));
                var expected = polePixels.Any(p => Dist(p) <= 5) || planePixels.Any(p => Dist(p) <= 3)
                               || Dist((Size / 2, Size / 2)) <= contourReach;
                Assert.True(expected, $"ink at ({x}, {y}) where nothing projects");
            }
    }

    [Fact]
    public void OverlayGridAndRosetteDraw()
    {
        var overlay = Draw(Method.EQUAL_AREA,
            (draw, dirty) => new SKStereonetOverlayLayer(new StereonetOverlaySettings { backgroundColor = Color.Gray, NSEWLabels = true }, draw, dirty),
            layer => ((EntLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>)layer).AddEntity(
                new SKStereonetOverlayGridEntity([new DipsData.FeatureAnalysis.Plane(new DipDipDirection(Rad(60), Rad(60)))], [], new LineFormat(Color.Blue, 2))));

        Assert.Equal(new SKColor(128, 128, 128), overlay.GetPixel(3, 3));               // background outside the net
        Assert.True(Near(overlay, (Size / 2 + Radius, Size / 2), c => c.Red < 60 && c.Alpha > 200)); // primitive circle
        Assert.True(Near(overlay, (Size / 2, Size / 2), c => c.Red < 160));                        // centre cross
        Assert.True(Near(overlay, Pixel(Method.EQUAL_AREA, Rad(60), Rad(60)), IsBlue));  // the grid's plane at its dip
        Assert.Equal(SKColors.White, overlay.GetPixel(Size / 2 + 40, Size / 2 + 25));    // empty net stays white
        // The N label sits above the rim, clear of the rim's ticks.
        Assert.Contains(Enumerable.Range(0, 7 * 20), i => overlay.GetPixel(Size / 2 - 10 + i % 20, i / 20).Red < 100);

        var rosette = Draw(Method.EQUAL_AREA,
            (draw, dirty) => new SKRosetteOverlayLayer(new RosetteStereonetOverlaySettings(), draw, dirty,
                (e, c) => ((IHighlightableEnt<SKRenderContext>)e).DrawHighlight(c), e => ((IHighlightableEnt<SKRenderContext>)e).HighlightIsDirty,
                (_, _) => { }, dirty),
            layer => ((IEntDrawLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>)layer).AddEntity(
                new SKRosetteLeafEntity(0.8f, Rad(30), Rad(20), SKColors.Blue)));

        (double, double) At(double trend, double r) => (Size / 2 + Radius * r * Math.Sin(trend), Size / 2 - Radius * r * Math.Cos(trend));
        Assert.True(IsBlue(rosette.GetPixel((int)At(Rad(40), 0.5).Item1, (int)At(Rad(40), 0.5).Item2)));   // inside the leaf
        Assert.False(IsBlue(rosette.GetPixel((int)At(Rad(40), 0.9).Item1, (int)At(Rad(40), 0.9).Item2)));  // past its length
        Assert.False(IsBlue(rosette.GetPixel((int)At(Rad(20), 0.5).Item1, (int)At(Rad(20), 0.5).Item2)));  // before its start
        Assert.False(IsBlue(rosette.GetPixel((int)At(Rad(220), 0.5).Item1, (int)At(Rad(220), 0.5).Item2))); // opposite side
        Assert.True(Near(rosette, At(Rad(200), 0.6), c => c.Red < 60 && c.Alpha > 200));                    // inner ring at 0.6
    }

    /// <summary>
    /// The pick region the WPF control hands out: the entity is drawn into a small window at the
    /// point; the window ends at the position it is given, so the centre plus half is passed.
    /// </summary>
    private sealed class PickRegion(Method method, int x, int y, int size = 8)
        : IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, object?>
    {
        public PointRegion GetRegion() => new() { X = x, Y = y, PointSize = size };
        public object? GetContext() => null;

        public bool IsEntityInRegion(IDrawableEntity<SKRenderContext> toCheck)
        {
            using var window = new SKBitmap(new SKImageInfo(size, size, SKColorType.Alpha8));
            var builder = new PointSelectionDrawContextBuilder(Size, Size, Ratio, window.GetPixels(), Projection(method),
                eVectorMode.Pole, x + size / 2, y + size / 2, size, size);
            var hit = builder.IsEntitySelected(toCheck);
            builder.Dispose();
            return hit;
        }
    }

    [Theory]
    [InlineData(Method.EQUAL_ANGLE)]
    [InlineData(Method.EQUAL_AREA)]
    public void PointPickedAtAPoleSelectsItThroughTheSelectionManager(Method method)
    {
        var tps = new[] { (T: Rad(60), P: Rad(30)), (T: Rad(250), P: Rad(15)) };
        var poles = tps.Select(t => new Pole(new TrendPlunge(t.T, t.P), 1, 1, Maybe<Vector3D>.None, Maybe<double>.None)).ToArray();
        var mapping = poles.ToDictionary(p => p, p => (new SKPoleEntity(p, eDrawingLayer.Poles)
            { Icon = SKPoleEntity.SKPoleIcon.SquareIcon, Color = Color.Red, ColorFill = Color.Red, Size = 3 },
            new SKPlaneEntity(p, new LineFormat(Color.Red), eDrawingLayer.SetPlanes)));

        var mouse = (X: 0, Y: 0);
        var layer = new SKStereonetEntityLayer((e, c) => e.DrawEnt(c), e => e.DrawableIsDirty);
        var view = new PoleCollectionSelectionView(mapping,
            () => new Vector2D((mouse.X + 0.5 - Size / 2) / Radius, (Size / 2 - mouse.Y - 0.5) / Radius), Projection(method), layer.LayerDirtyState);
        using var manager = new SelectionManager2D(_ => 0);
        manager.RegisterSelectableCollectionView(view, layer);
        IReadOnlyList<object>? announced = null;
        manager.SelectionChanged = s => announced = s;

        // What the control does on a click: the topmost view under the point takes the selection.
        void Click(int x, int y, bool multi = false)
        {
            mouse = (x, y);
            var region = new PickRegion(method, x, y);
            foreach (var (_, v) in manager.GetEntitiesForHitTesting())
            {
                var (business, drawable) = ((ISelectableCollectionView2D)v).HitTest(region);
                if (business is null) continue;
                Assert.True(region.IsEntityInRegion(drawable!));   // the drawn pole is under the point too
                manager.HandleEntitySelection(v, multi, business, drawable);
                return;
            }
            manager.ClearAllSelections();
        }

        var at = tps.Select(t => Pixel(method, t.T, t.P)).Select(p => ((int)p.X, (int)p.Y)).ToArray();

        Click(at[0].Item1 + 2, at[0].Item2 - 1);
        Assert.Equal(new object[] { poles[0] }, announced!);
        Assert.True(mapping[poles[0]].Item1.IsSelected);

        Click(at[1].Item1, at[1].Item2);                 // a plain click moves the selection
        Assert.Equal(new object[] { poles[1] }, announced!);
        Assert.False(mapping[poles[0]].Item1.IsSelected);

        Click(at[0].Item1, at[0].Item2, multi: true);    // an additive click keeps both
        Assert.True(announced!.ToHashSet().SetEquals(poles));

        Click(Size / 2, Size / 2);                       // nothing there: the selection clears
        Assert.Empty(announced!);
        Assert.False(new PickRegion(method, Size / 2, Size / 2).IsEntityInRegion(mapping[poles[0]].Item1));
    }
}
