/*
 * Pairs a canvas with the icon's pixel size, as produced by SKSummaryIconContextBuilder.Build.
 */
using SkiaSharp;
using StereonetRender.SKRender.SKEntities;

namespace StereonetRender.SKRender
{
    public class SKSummaryIconContext
    {
        public readonly SKCanvas canvas;
        public readonly float size;

        public SKSummaryIconContext(SKCanvas canvas, float size)
        {
            this.canvas = canvas;
            this.size = size;
        }
    }
}
