// STAND-IN for OpenTK's GLWpfControl (OpenTK.Wpf) and the context and GLFW exception types it
// exposes: a renderer's plain stand-in. Start makes the control "started" with a context whose
// MakeCurrent does nothing; each WPF render pass of a started control raises Render with the time
// since the previous pass, so the 3D view's drawing code runs against the GL stand-in.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace OpenTK.Windowing.Common
{
    /// <summary>
    /// A GL context that can be made current on the calling thread.
    /// </summary>
    public interface IGraphicsContext
    {
        void MakeCurrent();
    }
}

namespace OpenTK.Windowing.GraphicsLibraryFramework
{
    /// <summary>
    /// Raised when the windowing layer cannot create a GL context.
    /// </summary>
    public class GLFWException : Exception
    {
        public GLFWException(string message) : base(message)
        {
        }
    }
}

namespace OpenTK.Wpf
{
    using OpenTK.Windowing.Common;

    /// <summary>
    /// Settings for GLWpfControl.Start.
    /// </summary>
    public sealed class GLWpfControlSettings
    {
        public int MajorVersion { get; set; } = 3;
        public int MinorVersion { get; set; } = 3;
        /// <summary>
        /// When false, the control renders only when its visual is invalidated.
        /// </summary>
        public bool RenderContinuously { get; set; } = true;
    }

    /// <summary>
    /// A WPF element that hosts GL rendering (stand-in, see the top of the file).
    /// </summary>
    public class GLWpfControl : FrameworkElement, IDisposable
    {
        private sealed class StandInContext : IGraphicsContext
        {
            public void MakeCurrent()
            {
            }
        }

        private readonly Stopwatch _stopwatch = new();
        private TimeSpan _lastFrame;

        /// <summary>
        /// Raised once per render pass with the time since the previous pass.
        /// </summary>
        public event Action<TimeSpan>? Render;

        /// <summary>
        /// The control's GL context; null until Start and after Dispose.
        /// </summary>
        public IGraphicsContext? Context { get; private set; }

        public void Start(GLWpfControlSettings settings)
        {
            ArgumentNullException.ThrowIfNull(settings);
            Context = new StandInContext();
            _stopwatch.Restart();
            _lastFrame = TimeSpan.Zero;
            if (settings.RenderContinuously)
                CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object? sender, EventArgs e) => InvalidateVisual();

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Context == null)
                return;
            var now = _stopwatch.Elapsed;
            var delta = now - _lastFrame;
            _lastFrame = now;
            Render?.Invoke(delta);
        }

        public void Dispose()
        {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            Context = null;
        }
    }
}
