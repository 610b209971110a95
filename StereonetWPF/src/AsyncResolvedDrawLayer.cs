/*
 * Collapses repeated dirty notifications from a drawer into background-priority draws on the WPF
 * dispatcher. The drawer's BecameDirty event calls Draw. Draw queues PerformDraw unless a pass is
 * already queued or running; in that case it only records that another pass is needed. PerformDraw
 * builds a context, draws either directly or through the progress runner, tears the context down,
 * and queues itself again if more notifications arrived. Dispose sets a flag that both methods
 * check and detaches from the event.
 */
using StereonetRender.BaseRender;
using System;
using System.ComponentModel;
using System.Windows;

namespace StereonetWPF;

public class AsyncResolvedDrawLayer<TDrawContext> : IResolvedDrawLayer, IDisposable where TDrawContext : BaseRenderContext
{
    public delegate void RunWithProgressDelegate(string message, DoWorkEventHandler doWork);

    public readonly IDrawContextBuilder<TDrawContext> contextProvider;
    public readonly IAsyncDrawLayer<TDrawContext> drawer;
    private readonly RunWithProgressDelegate runWithProgress;
    /// <summary>
    /// True from the moment a draw is queued until a pass ends with no further request, so at most
    /// one PerformDraw is queued at a time.
    /// </summary>
    private bool drawPending = false;
    private bool _disposed = false;
    /// <summary>
    /// Set by Draw calls that arrive while a pass is pending.
    /// </summary>
    private bool redrawNeeded;

    public AsyncResolvedDrawLayer(IDrawContextBuilder<TDrawContext> drawContextBuilder, IAsyncDrawLayer<TDrawContext> drawer, RunWithProgressDelegate runWithProgress)
    {
        this.contextProvider = drawContextBuilder;
        this.drawer = drawer;
        this.runWithProgress = runWithProgress;
        drawer.LayerDirtyState.BecameDirty += Draw;
    }

    public void Draw()
    {
        if (_disposed)
            return;

        if (drawPending)
        {
            redrawNeeded = true;
            return;
        }

        drawPending = true;
        // Background priority lets input and layout work run ahead of the draw.
        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, PerformDraw);
    }

    private void PerformDraw()
    {
        if (_disposed)
        {
            drawPending = false;
            return;
        }

        try
        {
            // Cleared before the context is built, so a notification raised during this pass
            // schedules one more pass.
            redrawNeeded = false;
            TDrawContext? context;

            context = contextProvider.BuildContext();

            // A null context skips drawing and teardown, but the finally block still clears or
            // requeues.
            if (context is null)
                return;

            if (drawer.ShouldShowProgressDialog())
            {
                runWithProgress(drawer.AsyncProgressMessage, (sender, args) =>
                {
                    drawer.DoDraw(context);
                });
            }
            else
            {
                drawer.DoDraw(context);
            }

            contextProvider.TearDownContext(context);
        }
        finally
        {
            if (_disposed)
            {
                drawPending = false;
            }
            else if (redrawNeeded)
            {
                // drawPending stays true here, so further Draw calls only set redrawNeeded instead
                // of queuing a second pass.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, PerformDraw);
            }
            else
            {
                drawPending = false;
            }
        }
    }

    public void Dispose()
    {
        _disposed = true;
        drawer.LayerDirtyState.BecameDirty -= Draw; // only way to avoid additional data member access is to unsubscribe
        if (contextProvider is IDisposable disposableContextProvider)
        {
            disposableContextProvider.Dispose();
        }
    }
}
