/*
 * Renders an entity's summary icon into a new square WriteableBitmap with twice the requested
 * pixel size, at 192 DPI. At that DPI the bitmap keeps the requested size in layout units while
 * carrying double the pixel detail.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;

namespace StereonetWPF;

public class SummaryIconHelper
{
    private readonly int iconSize;

    private readonly SKSummaryIconContextBuilder skSummaryContextBuilder = new();

    public SummaryIconHelper(
        int iconSize)
    {
        this.iconSize = iconSize;
    }

    public ImageSource BuildImageSource(
        IEntitySummaryIcon<SKSummaryIconContext> itemToDraw)
    {
        const double factor = 2.0;
        const double dpi = 96.0 * factor;

        // For example, iconSize 16 gives a 32x32 bitmap at 192 DPI, which still lays out as 16x16
        // units.
        var pixelWidth = (int)(this.iconSize * factor);
        var pixelHeight = (int)(this.iconSize * factor);

        var bitmap = new WriteableBitmap(
            pixelWidth,
            pixelHeight,
            dpi,
            dpi,
            PixelFormats.Bgra32,
            null);

        bitmap.Lock();

        var softwareIconContext =
            skSummaryContextBuilder
                .Build(pixelWidth,
                    bitmap.BackBuffer);

        itemToDraw.DrawEntitySummaryIcon(softwareIconContext);

        bitmap.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
        bitmap.Unlock();

        return bitmap;
    }
}
