/*
 * Draws only a layer's entities, in DrawingLayer order, wrapping each in the stereonet clip when
 * it asks for clipping, then marks the layer clean. It adds no background or grid and calls no
 * highlight or selection actions, so whatever the canvas already holds stays beneath the entities.
 */
using SkiaSharp;
using StereonetRender.BaseRender;
using StereonetRender.SKRender.SKEntities;

namespace StereonetRender.SKRender
{
    public class SKStereonetEntityLayer : EntLayer<SKRenderContext, IDrawableEntity<SKRenderContext>>
    {

        public SKStereonetEntityLayer(Action<IDrawableEntity<SKRenderContext>, SKRenderContext> drawAction,
                                      Func<IDrawableEntity<SKRenderContext>, DirtyState> getEntDirtyState)
            : base(drawAction, getEntDirtyState, false)
        {
        }

        public override void DoDraw(SKRenderContext context)
        {
            DrawEntities(context);


            dirtyDriver.MakeClean();
        }


        void DrawEntities(SKRenderContext context)
        {
            foreach (var ent in Ents.OrderBy((x) => x.DrawingLayer))
            {
                bool needsStereonetClip = ent?.NeedsClipping == true;

                if (needsStereonetClip) { context.PushStereonetClip(); }
                drawAction(ent, context);
                if (needsStereonetClip) { context.PopStereonetClip(); }
            }
        }
    }
}
