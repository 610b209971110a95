/*
 * Tests whether drawing lands inside a small pixel window of a stereonet layer, and builds
 * canvases for summary icons. PointSelectionDrawContextBuilder wraps a caller-supplied
 * one-byte-per-pixel buffer the size of the window in an SKSurface. SetPosition places the window
 * over the layer, BuildContext hands out an SKRenderContext drawing into it, and IsSelected then
 * scans the buffer for any nonzero coverage byte. SKSummaryIconContextBuilder wraps a square
 * four-byte-per-pixel buffer with a centred, y-up canvas.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using DipsData.BearingData;

namespace StereonetRender.SKRender
{
    /// <summary>
    /// The surface draws straight into the memory at bufferPointer, so the caller must keep that
    /// buffer alive and unmoved until Dispose.
    /// </summary>
    public class PointSelectionDrawContextBuilder : ISelectionDrawContextBuilder<SKRenderContext>
    {
        /// <summary>
        /// Fraction of half the layer size that one stereonet unit spans; SetPosition uses it to
        /// build the scale.
        /// </summary>
        float ratio;
        int layerWidth;
        int layerHeight;

        /// <summary>
        /// Window size in pixels, which is also the width and height of the Alpha8 buffer.
        /// </summary>
        int selectionWidth;
        int selectionHight;
        int xPos;
        int yPos;

        Func<TrendPlunge, DipsStereonet.Vector2D> projectionFunction;
        eVectorMode vectorMode;
        readonly SKColor clearColor = new SKColor(0, 0, 0, 0);
        SKCanvas canvas;
        SKSurface surface;


        public PointSelectionDrawContextBuilder(int layerWidth,
                                                int layerHeight,
                                                float StereoNetSizeAsRatioOfImageSize,
                                                IntPtr bufferPointer,
                                                Func<TrendPlunge,
                                                DipsStereonet.Vector2D> projectionFunction,
                                                eVectorMode vectorMode,
                                                int selectionX,
                                                int selectiony,
                                                int selectionWidth,
                                                int selectionHight)
        {
            this.projectionFunction = projectionFunction;
            this.vectorMode = vectorMode;

            var imageInfo = new SKImageInfo
            {
                Width = selectionWidth,
                Height = selectionHight,
                ColorType = SKColorType.Alpha8,
                AlphaType = SKAlphaType.Premul,
            };

            // Alpha8 is one byte per pixel, so the row stride is selectionWidth bytes and the
            // buffer needs selectionWidth × selectionHight bytes.
            int bytesPerPixel = imageInfo.BytesPerPixel;

            // Create an SKSurface that uses the unmanaged memory
            surface = SKSurface.Create(imageInfo, bufferPointer, selectionWidth * bytesPerPixel);
            canvas = surface.Canvas;

            // These must be stored before SetPosition runs, because it reads them to build the
            // transform.
            this.layerHeight = layerHeight;
            this.layerWidth = layerWidth;
            this.selectionWidth = selectionWidth;
            this.selectionHight = selectionHight;
            this.ratio = StereoNetSizeAsRatioOfImageSize;

            SetPosition(selectionX, selectiony);

            // clear the canvas
            canvas.Clear(clearColor);
        }

        public int XPos => xPos;
        public int YPos => yPos;
        public int Width => selectionWidth;

        /// <summary>
        /// Clearing before each build means IsSelected sees only what was drawn through the new
        /// context. No clip path is passed, so PushStereonetClip does nothing on this context.
        /// </summary>
        public SKRenderContext BuildContext()
        {
            canvas.Clear(clearColor);
            return new SKRenderContext(projectionFunction, vectorMode, canvas);
        }

        public void Dispose()
        {
            canvas.Dispose();
            surface.Dispose();
        }

        public void TearDownContext(SKRenderContext context)
        {
            return;
        }

        /// <summary>
        /// Any nonzero alpha byte means some drawing covered a window pixel. The result is false
        /// when nothing was drawn since the last clear.
        /// </summary>
        public bool IsSelected()
        {
            ReadOnlySpan<byte> pixelSpan = surface.PeekPixels().GetPixelSpan();

            foreach (byte supDataPoint in pixelSpan)
            {
                if (supDataPoint != 0) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Uses the same scale and y flip as the full layer, then shifts so layer column P lands at
        /// window column P − x + selectionWidth. That places layer columns x − selectionWidth
        /// through x − 1 in the buffer, and rows follow the same rule with y and selectionHight.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            xPos = x;
            yPos = y;

            // ResetMatrix drops the previous position, so repeated calls replace the transform
            // instead of stacking translations.
            canvas.ResetMatrix();
            // layerWidth / 2 and layerHeight / 2 are integer divisions, so a width of 801 gives
            // 400.
            canvas.Translate((layerWidth / 2) - x + selectionWidth, (layerHeight / 2) - y + selectionHight);
            canvas.Scale((layerWidth / 2) * ratio, (layerHeight / 2) * ratio * -1);
        }
    }


    public class SKSummaryIconContextBuilder
    {
        readonly SKColor clearColor = new SKColor(0, 0, 0, 0);
        /// <summary>
        /// Uses a size × size Bgra8888 buffer of size × size × 4 bytes, with the origin at the
        /// centre and y pointing up. No scale is applied, so one unit is one pixel.
        /// </summary>
        public SKSummaryIconContext Build(int size, IntPtr bufferPointer)
        {
            var imageInfo = new SKImageInfo
            {
                Width = size,
                Height = size,
                ColorType = SKColorType.Bgra8888,
                AlphaType = SKAlphaType.Premul,
            };

            int bytesPerPixel = imageInfo.BytesPerPixel;

            // Create an SKSurface that uses the unmanaged memory
            SKSurface surface = SKSurface.Create(imageInfo, bufferPointer, size * bytesPerPixel);
            SKCanvas canvas = surface.Canvas;

            // translate and scale for base coordinates
            canvas.Translate(size / 2, size / 2);
            canvas.Scale(1, -1);

            // clear the canvas
            canvas.Clear(clearColor);

            return new SKSummaryIconContext(canvas, size);
        }
    }
}
