/*
 * Carries to draw code a function that projects a trend and plunge to a 2D point, plus a vector
 * mode; the stereonet clip hooks do nothing unless a subclass overrides them.
 */
using DipsData.BearingData;
using DipsStereonet;

namespace StereonetRender.BaseRender
{
    public class BaseRenderContext
    {
        public readonly Func<TrendPlunge, Vector2D> projectionFunction;
        public readonly eVectorMode vectorMode;

        public BaseRenderContext(Func<TrendPlunge, Vector2D> projectionFunction, eVectorMode vectorMode)
        {
            this.projectionFunction = projectionFunction;
            this.vectorMode = vectorMode;
        }

        public virtual void PushStereonetClip() { }
        public virtual void PopStereonetClip() { }
    }
}
