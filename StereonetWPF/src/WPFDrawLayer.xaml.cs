/*
 * Shows one render layer as an Image backed by a Pbgra32 WriteableBitmap that an
 * SKDrawContextBuilder draws into through the bitmap's back buffer. BuildContext locks the bitmap.
 * TearDownContext marks the whole bitmap dirty and unlocks it, so each BuildContext call must be
 * paired with one TearDownContext call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DipsData;
using DipsData.BearingData;
using DipsStereonet;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;

namespace StereonetWPF;
///
/// ASSUMPTION:  This whole construct only works on the donkey STA thread
/// because everything (currently) calls into things surrounding
/// writeableBitmap on one STA thread.
/// DO NOT CALL BUILD CONTEXT ON ANY OTHER THREAD!!!!
///
public partial class WPFDrawLayer
    : UserControl, IDrawContextBuilder<SKRenderContext>, IDisposable
{
    private readonly IDrawContextBuilder<SKRenderContext> core;
    private readonly WriteableBitmap writeableBitmap;
    private bool _disposed;

    public WPFDrawLayer(
        int width,
        int height,
        float StereoNetSizeAsRatioOfImageSize,
        Func<TrendPlunge, Vector2D> projectionFunction,
        eVectorMode vectorMode)
    {
        InitializeComponent();

        writeableBitmap =
            new WriteableBitmap(
                width,
                height,
                96,
                96,
                PixelFormats.Pbgra32,
                null);

        // The Image shows the bitmap directly, so each Unlock after drawing updates what is on
        // screen.
        ImageControl.Source = writeableBitmap;

        core =
            new SKDrawContextBuilder(
                width,
                height,
                StereoNetSizeAsRatioOfImageSize,
                writeableBitmap.BackBuffer,
                projectionFunction,
                vectorMode);
    }

    public SKRenderContext BuildContext()
    {
        writeableBitmap.Lock();

        return core.BuildContext();
    }

    public void TearDownContext(
        SKRenderContext context)
    {
        // The builder is torn down first, so its drawing is in the back buffer before the dirty
        // rectangle and Unlock publish it.
        core.TearDownContext(context);
        var w = (int)writeableBitmap.Width;
        var h = (int)writeableBitmap.Height;
        writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, w, h));
        writeableBitmap.Unlock();
    }
    /// <summary>
    /// A second call does nothing. The first detaches the bitmap from the Image and disposes the
    /// builder only if it implements IDisposable.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        ImageControl.Source = null!;
        (core as IDisposable)?.Dispose();
    }
}
