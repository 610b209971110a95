using SkiaSharp;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;

namespace StereonetRender.BaseRender.Context
{
    /// <summary>
    /// Paint helpers read off the render context, so an entity can ask its context for a paint
    /// sized for the context's current zoom.
    /// </summary>
    public static class SKRenderContextExtensions
    {
        /// <summary>
        /// A stroke paint whose width and dashes stay the same on screen at any zoom.
        /// </summary>
        public static SKPaint GetLinePaint(this SKRenderContext context, LineFormat lineFormat)
        {
            return SKPaintHelper.GetLinePaint(context, lineFormat);
        }
    }
}
