/*
 * Redraws a layer every time its dirty state raises BecameDirty, because the constructor
 * subscribes Draw to that event. Draw builds a context, has the layer draw into it, then tears the
 * context down, in that order. Dispose unsubscribes and disposes the context builder only when it
 * implements IDisposable.
 */
using System;

namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Binds a draw layer to its draw context builder and redraws the layer
    /// whenever it becomes dirty.
    /// </summary>
    public class ResolvedDrawLayer<TDrawContext> : IResolvedDrawLayer where TDrawContext : BaseRenderContext
    {
        public ResolvedDrawLayer(IDrawContextBuilder<TDrawContext> drawContextBuilder,
                                     IDrawLayer<TDrawContext> drawer)
        {
            contextProvider = drawContextBuilder;
            this.drawer = drawer;
            drawer.LayerDirtyState.BecameDirty += Draw;
        }

        public readonly IDrawContextBuilder<TDrawContext> contextProvider;

        public readonly IDrawLayer<TDrawContext> drawer;
        
        public void Draw()
        {
            var c = contextProvider.BuildContext();
            drawer.DoDraw(c);
            contextProvider.TearDownContext(c);
        }

        public event Action<long>? FrameDrawEventWithTimeInMilliSeconds;

        public void Dispose()
        {    
            // Unsubscribing stops further redraws after disposal; the drawer itself is not
            // disposed here.
            drawer.LayerDirtyState.BecameDirty -= Draw;
            if (contextProvider is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
