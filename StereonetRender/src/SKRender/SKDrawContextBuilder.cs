/*
 * Wraps a caller-owned Bgra8888 buffer in an SKSurface whose canvas maps the stereonet unit disk
 * into the layer. It hands out SKRenderContexts that share that canvas and a stereonet clip path.
 * The transform and clip path are fixed at construction, each BuildContext only clears the pixels,
 * and Dispose releases the path, canvas and surface.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using DipsData.BearingData;

namespace StereonetRender.SKRender
{
    public class SKDrawContextBuilder : IDrawContextBuilder<SKRenderContext>
    {
        Func<TrendPlunge, DipsStereonet.Vector2D> projectionFunction;
        eVectorMode vectorMode;
        readonly SKColor clearColor = new SKColor(0, 0, 0, 0);
        SKCanvas canvas;
        SKSurface surface;
        SKPath stereonetClipPath;

        const float clipOffset = 0.005f; // a little bigger than the grid to allow for Markers rings

        public SKDrawContextBuilder(int layerWidth, int layerHeight, float StereoNetSizeAsRatioOfImageSize, IntPtr bufferPointer, Func<TrendPlunge, DipsStereonet.Vector2D> projectionFunction,
            eVectorMode vectorMode)
        {
            this.projectionFunction = projectionFunction;
            this.vectorMode = vectorMode;

            var imageInfo = new SKImageInfo
            {
                Width = layerWidth,
                Height = layerHeight,
                ColorType = SKColorType.Bgra8888,
                AlphaType = SKAlphaType.Premul,
            };

            int bytesPerPixel = imageInfo.BytesPerPixel;

            // Create an SKSurface that uses the unmanaged memory
            surface = SKSurface.Create(imageInfo, bufferPointer, layerWidth * bytesPerPixel);
            canvas = surface.Canvas;

            // translate and scale for [-1, 1] base coordinates
            canvas.Translate(layerWidth / 2, layerHeight / 2);
            // Example: an 800-pixel-wide layer with ratio 0.9 gives a scale of 400 × 0.9 = 360, so
            // x = 1 lands 360 pixels right of centre. The negative y scale makes positive y point
            // up.
            canvas.Scale((layerWidth / 2) * StereoNetSizeAsRatioOfImageSize, (layerHeight / 2) * StereoNetSizeAsRatioOfImageSize * -1);

            // create Stereonet clip path (currently used only in tehe main Stereonet context
            stereonetClipPath = new SKPath();
            // With clipOffset 0.005 the rectangle spans −1.005 to 1.005 on both axes, and the
            // corner radius of 1 rounds its corners.
            var clipRect = new SKRect(-1 - clipOffset, 1 + clipOffset, 1 + clipOffset, -1 - clipOffset);
            stereonetClipPath.AddRoundRect(new SKRoundRect(clipRect, 1), SKPathDirection.Clockwise);

            // clear the canvas
            canvas.Clear(clearColor);
        }

        public SKRenderContext BuildContext()
        {
            // Clearing to transparent wipes the previous frame, so each built context starts from
            // an empty layer.
            canvas.Clear(clearColor);
            return new SKRenderContext(projectionFunction, vectorMode, canvas, stereonetClipPath);
        }

        public void Dispose()
        {
            stereonetClipPath.Dispose();
            canvas.Dispose();
            surface.Dispose();
        }

        public void TearDownContext(SKRenderContext context)
        {
            return;
        }

       
    }
}
