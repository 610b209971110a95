/*
 * Carries the shared canvas and an optional stereonet clip path alongside the projection data kept
 * by BaseRenderContext. Entities clip to the stereonet by wrapping their drawing in
 * PushStereonetClip and PopStereonetClip.
 */
using BearingData = DipsData.BearingData;
using DipsStereonet;
using SkiaSharp;
using StereonetRender.BaseRender;
using System;

namespace StereonetRender.SKRender
{
    public class SKRenderContext : BaseRenderContext
    {
        public readonly SKCanvas canvas;
        readonly SKPath stereonetClipPath;
        public SKRenderContext(Func<BearingData.TrendPlunge, Vector2D> projectionFunction, 
                               BearingData.eVectorMode vectorMode, 
                               SKCanvas canvas,
                               SKPath stereonetClipPath = null) : base(projectionFunction, vectorMode)
        {
            this.canvas = canvas;
            this.stereonetClipPath = stereonetClipPath;
        }

        public override void PushStereonetClip()
        {
            // Push and pop test the same readonly field. With no path both are no-ops, so the
            // canvas save stack stays balanced either way.
            if (stereonetClipPath != null)
            {
                canvas.Save();
                canvas.ClipPath(stereonetClipPath);
            }
        }

        public override void PopStereonetClip()
        {
            if (stereonetClipPath != null)
            {
                canvas.Restore();
            }
        }
    }
}
