using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Silk.NET.OpenGL;
using LDViewport.Interop;

namespace LDViewport;

/// <summary>
/// An embeddable OpenGL viewport control for WPF applications.
/// Initial render occurs on Loaded event (like a Canvas).
/// </summary>
[DesignTimeVisible(false)]
public class ViewportControl : FrameworkElement, IDisposable
{
    // Shared OpenGL context - all viewports share textures/buffers
    private static DXGLContext? _sharedContext;
    /// <summary>
    /// Number of started viewports sharing _sharedContext. Start adds one, Dispose removes one, and
    /// the context is disposed when the count reaches zero.
    /// </summary>
    private static int _contextRefCount;
    /// <summary>
    /// Guards both the lazy creation of the shared context and the count, so the two always change
    /// together.
    /// </summary>
    private static readonly object _contextLock = new();

    private DXGLRenderer? _renderer;
    private Drawer? _drawer;
    private bool _isStarted;
    private bool _isDisposed;
    private bool _holdsContextRef;
    private TimeSpan? _lastRenderTime;
    private int _lastWidth;
    private int _lastHeight;
    /// <summary>
    /// Input is a struct, so the mouse handlers write its fields in place. OnGLRender takes a copy
    /// before clearing the scroll delta.
    /// </summary>
    private Input _input;
    /// <summary>
    /// Set on every size change and cleared by _resizeEndTimer's tick. While true, OnGLRender skips
    /// flushing the message queue.
    /// </summary>
    private bool _isResizing;
    private System.Windows.Threading.DispatcherTimer? _resizeEndTimer;
    private readonly FPSTracker _renderFpsTracker = new();

    // Win32 message pump constants and imports
    private const uint PM_REMOVE = 0x0001;
    /// <summary>
    /// These filter ranges restrict the flush to mouse and keyboard messages. All other messages
    /// stay queued for the normal dispatcher.
    /// </summary>
    private const uint WM_MOUSEFIRST = 0x0200;  // 512
    private const uint WM_MOUSELAST = 0x020E;   // 526
    private const uint WM_KEYFIRST = 0x0100;    // 256
    private const uint WM_KEYLAST = 0x0109;     // 265

    [DllImport("user32.dll")]
    private static extern bool PeekMessage(out MSG msg, IntPtr hwnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

    [DllImport("user32.dll")]
    private static extern bool TranslateMessage(ref MSG msg);

    [DllImport("user32.dll")]
    private static extern IntPtr DispatchMessage(ref MSG msg);

    [StructLayout(LayoutKind.Sequential)]
    private struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public System.Drawing.Point pt;
    }

    /// <summary>
    /// Controls whether the viewport renders continuously at display refresh rate.
    /// Default is true (render when visible). Set to false to render only on demand.
    /// </summary>
    public bool RenderContinuously { get; set; } = true;

    /// <summary>
    /// Gets the current frames per second measurement.
    /// </summary>
    public double FPS => _renderFpsTracker.FPS;

    /// <summary>
    /// Tracks FPS using a rolling window of durations.
    /// </summary>
    private class FPSTracker
    {
        public double TotalTime;
        public double FPS;
        public readonly Stopwatch Stopwatch = Stopwatch.StartNew();
        public readonly Queue<double> Durations = new Queue<double>();
    }

    // FPS calculation constants
    private const double _fpsWindowSeconds = 1.0;

    /// <summary>
    /// Called each frame during OpenGL rendering.
    /// Passes the Drawer (for rendering geometry) and elapsed seconds since last frame (DeltaTime).
    /// </summary>
    public event Action<Drawer, float>? Render;

    /// <summary>
    /// Called when OpenGL initialization is complete and the viewport is ready for rendering.
    /// Use this to load textures, build meshes, and perform other OpenGL operations.
    /// </summary>
    public event Action? Ready;

    /// <summary>
    /// Called when the viewport framebuffer has been resized due to layout changes.
    /// Use this to resize render textures or other resources that need to match the viewport size.
    /// </summary>
    public event Action<int, int>? Resized;

    // Static constructor to enable keyboard focus
    static ViewportControl()
    {
        // Focusable must be true, or the Focus() call in OnMouseEnter could not give this control
        // keyboard focus.
        FocusableProperty.OverrideMetadata(typeof(ViewportControl),
            new FrameworkPropertyMetadata(true));
    }

    /// <summary>
    /// Gets the OpenGL context for direct OpenGL calls.
    /// </summary>
    public GL? GL => _renderer?.GL;

    /// <summary>
    /// Gets the drawer for immediate-mode style rendering.
    /// </summary>
    public Drawer? Drawer => _drawer;

    /// <summary>
    /// Gets the framebuffer handle.
    /// </summary>
    public int Framebuffer => _renderer?.GLFramebufferHandle ?? 0;

    /// <summary>
    /// Gets the framebuffer width in pixels.
    /// </summary>
    public int FrameBufferWidth => _renderer?.FramebufferWidth ?? 0;

    /// <summary>
    /// Gets the framebuffer height in pixels.
    /// </summary>
    public int FrameBufferHeight => _renderer?.FramebufferHeight ?? 0;

    /// <summary>
    /// Gets the viewport width in pixels.
    /// </summary>
    public int Width => _lastWidth;

    /// <summary>
    /// Gets the viewport height in pixels.
    /// </summary>
    public int Height => _lastHeight;

    public ViewportControl()
    {
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;

        _resizeEndTimer = new System.Windows.Threading.DispatcherTimer();
        // The timer fires about 100 ms after Start and then stops itself in Tick, so it acts as a
        // one-shot.
        _resizeEndTimer.Interval = TimeSpan.FromMilliseconds(100);
        _resizeEndTimer.Tick += (s, e) =>
        {
            _resizeEndTimer.Stop();
            _isResizing = false;
        };
    }

    /// <summary>
    /// Starts rendering if not already started.
    /// </summary>
    public bool Start()
    {
        // A repeated Start returns early, so the shared context count is not raised twice for one
        // control.
        if (_isStarted) return true;

        try
        {
            // Create or reuse shared context
            lock (_contextLock)
            {
                // Create the context inside the lock so concurrent starts still produce only one
                // shared context.
                _sharedContext ??= new DXGLContext();
                if (!_holdsContextRef)
                {
                    _contextRefCount++;
                    _holdsContextRef = true;
                }
            }

            // The context must be current before the renderer is built and any GL state is set, or
            // those calls go to no context.
            _sharedContext.MakeCurrent();
            _renderer = new DXGLRenderer(_sharedContext);
            _renderer.OnRender += OnGLRender;

            var gl = _renderer.GL;
            // ActualWidth and ActualHeight can be 0 before layout, so the drawer gets at least
            // 1x1. The real size arrives later through UpdateViewportSize in OnRender.
            _drawer = Drawer.Create(gl,
                Math.Max(1, (int)ActualWidth),
                Math.Max(1, (int)ActualHeight));

            // Configure blending for anti-aliased shape rendering
            // Use standard alpha blending for UI/primitive shapes (rectangles, lines)
            gl.Enable(EnableCap.Blend);
            // Result = src * srcAlpha + dst * (1 - srcAlpha). For example, alpha 0.25 keeps 25% of
            // the source and 75% of the destination.
            gl.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

            // Disable back-face culling by default
            gl.Disable(EnableCap.CullFace);

            // Mark the control as started before raising Ready, so handlers see a usable control.
            // InvalidateVisual then triggers the first OnRender.
            _isStarted = true;
            Ready?.Invoke();
            InvalidateVisual();
            return true;
        }
        catch (Exception)
        {
            // Any failure is swallowed and reported only as false. The control stays unstarted and
            // OnRender draws nothing.
            return false;
        }
    }

    /// <summary>
    /// Makes the viewport's GL context current, for GL work outside its render (another GL view
    /// on the thread may have made its own current); nothing before Start.
    /// </summary>
    public void MakeCurrent()
    {
        if (_isStarted)
            _sharedContext?.MakeCurrent();
    }

    /// <summary>
    /// Pauses continuous rendering. Rendering only occurs when InvalidateVisual is called.
    /// </summary>
    public void Pause()
    {
        RenderContinuously = false;
    }

    /// <summary>
    /// Resumes continuous rendering at display refresh rate.
    /// </summary>
    public void Resume()
    {
        RenderContinuously = true;
        InvalidateVisual();
    }

    /// <summary>
    /// Requests a single redraw.
    /// </summary>
    public void RequestRedraw()
    {
        InvalidateVisual();
    }

    /// <summary>
    /// Rolling window over the last second of frame durations. With 0.016 s frames, the 63rd frame
    /// makes the total 1.008 s, so the oldest is dropped: 62 frames over 0.992 s gives 62.5 FPS. A
    /// single frame longer than 1 s empties the queue and reports 0.
    /// </summary>
    private void UpdateFPS(FPSTracker tracker, double newDuration)
    {
        tracker.Durations.Enqueue(newDuration);
        tracker.TotalTime += newDuration;

        // Keep removing oldest entries until we're under the window threshold
        while (tracker.TotalTime > _fpsWindowSeconds && tracker.Durations.Count > 0)
        {
            tracker.TotalTime -= tracker.Durations.Dequeue();
        }

        // Guards the division when the queue is empty or all durations are zero.
        if (tracker.Durations.Count > 0 && tracker.TotalTime > 0)
        {
            double averageDuration = tracker.TotalTime / tracker.Durations.Count;
            tracker.FPS = 1.0 / averageDuration;
        }
        else
        {
            tracker.FPS = 0;
        }
    }

    /// <summary>
    /// Flushes the Windows message queue for the current window to unblock
    /// SetWindowPos / DefWindowProcW during resize operations.
    /// </summary>
    private void FlushWindowsMessageQueue()
    {
        var window = Window.GetWindow(this);
        var hwnd = new WindowInteropHelper(window).Handle;

        // PM_REMOVE takes each message off the queue before dispatching it. Mouse messages are
        // drained first, then keyboard messages.
        while (PeekMessage(out MSG msg, hwnd, WM_MOUSEFIRST, WM_MOUSELAST, PM_REMOVE))
        {
            TranslateMessage(ref msg);
            DispatchMessage(ref msg);
        }

        while (PeekMessage(out MSG msg, hwnd, WM_KEYFIRST, WM_KEYLAST, PM_REMOVE))
        {
            TranslateMessage(ref msg);
            DispatchMessage(ref msg);
        }
    }

    private void OnGLRender(GL gl, TimeSpan deltaTime)
    {
        // The measured span ends in OnRender after _renderer.Render returns, so FPS reflects time
        // spent on this frame, not the interval between frames.
        _renderFpsTracker.Stopwatch.Restart();

        // Flush Windows message queue BEFORE rendering to process pending window resize
        // This unblocks SetWindowPos / DefWindowProcW that may be doing resize work
        // Only do this when not actively resizing to avoid recursion
        if (!_isResizing)
        {
            FlushWindowsMessageQueue();
        }

        // Copy the input before resetting ScrollDelta, so the drawer sees this frame's scroll and
        // each wheel step is consumed once.
        var panState = _input;

        _input.ScrollDelta = 0;

        if (_drawer != null)
        {
            _drawer.InputManager.UpdateInput(panState);

            // Invoke application render callback
            Render?.Invoke(_drawer, (float)deltaTime.TotalSeconds);
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // Nothing is drawn until Start has succeeded.
        if (_renderer == null || !_isStarted) return;

        // Check for DPI changes by querying the composition target
        var source = PresentationSource.FromVisual(this);
        if (source?.CompositionTarget != null)
        {
            var matrix = source.CompositionTarget.TransformToDevice;
            // M11 and M22 are device pixels per DIP. For example, 150% display scaling gives 1.5.
            // The same factors scale mouse positions.
            _dpiScaleX = matrix.M11;
            _dpiScaleY = matrix.M22;
        }

        // Update framebuffer size
        _renderer.ReallocateFramebufferIfNeeded(RenderSize.Width, RenderSize.Height, _dpiScaleX, _dpiScaleY);

        var fbWidth = _renderer.FramebufferWidth;
        var fbHeight = _renderer.FramebufferHeight;

        // Resized fires only when the framebuffer size actually changes, not on every frame.
        if (fbWidth != _lastWidth || fbHeight != _lastHeight)
        {
            _lastWidth = fbWidth;
            _lastHeight = fbHeight;
            _drawer?.UpdateViewportSize(_lastWidth, _lastHeight);
            Resized?.Invoke(_lastWidth, _lastHeight);
        }

        // Render OpenGL and blit result to WPF
        _renderer.Render(drawingContext);

        // Measure FPS
        _renderFpsTracker.Stopwatch.Stop();
        double duration = _renderFpsTracker.Stopwatch.Elapsed.TotalSeconds;
        UpdateFPS(_renderFpsTracker, duration);

        // Update the Drawer's FPS property with the measured value
        if (_drawer != null)
        {
            _drawer.CurrentFPS = _renderFpsTracker.FPS;
        }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo info)
    {
        base.OnRenderSizeChanged(info);

        // Re-render whenever the control size changes
        if (info.NewSize.Width > 0 && info.NewSize.Height > 0 &&
            (info.WidthChanged || info.HeightChanged))
        {
            // Request resize for all renderers immediately
            _isResizing = true;
            // The timer keeps _isResizing true until it ticks.
            _resizeEndTimer!.Start();
            InvalidateVisual();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Start();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Release only the viewport framebuffer resources, not the shared context/textures/meshes
        _renderer?.ReleaseFramebufferResources();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            // Per-frame invalidation is hooked only while the control is visible, so a hidden
            // viewport stops requesting redraws.
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }
        else
        {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }
    }

    private void OnCompositionTargetRendering(object? sender, EventArgs e)
    {
        var renderingArgs = e as RenderingEventArgs;
        // Rendering can be raised more than once with the same RenderingTime. Duplicates are
        // skipped, so a frame is invalidated only once.
        if (renderingArgs?.RenderingTime == _lastRenderTime) return;
        _lastRenderTime = renderingArgs?.RenderingTime;

        // Only invalidate visual if RenderContinuously is enabled
        // When disabled, rendering only occurs via explicit RequestRedraw() or InvalidateVisual() calls
        if (RenderContinuously)
        {
            InvalidateVisual();
        }
    }

    public void Dispose()
    {
        // Dispose is idempotent. The flag prevents a second decrement of the shared context count.
        if (_isDisposed) return;
        _isDisposed = true;

        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
        IsVisibleChanged -= OnIsVisibleChanged;
        // CompositionTarget.Rendering is a static event. Its subscription would keep this control
        // reachable until it is removed.
        CompositionTarget.Rendering -= OnCompositionTargetRendering;

        _renderer?.Dispose();
        _renderer = null;

        lock (_contextLock)
        {
            // When the last viewport is disposed, the shared context goes with it. A later Start
            // creates a fresh context.
            if (!_holdsContextRef) return;
            _holdsContextRef = false;
            _contextRefCount--;
            if (_contextRefCount == 0)
            {
                _sharedContext?.Dispose();
                _sharedContext = null;
            }
        }
    }

    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        Focus(); // Give keyboard focus when mouse enters
    }

    private double _dpiScaleX = 1.0;
    private double _dpiScaleY = 1.0;

    protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);

        if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            _input.MouseButtonsDown |= MouseButton.Left;
        else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
            _input.MouseButtonsDown |= MouseButton.Middle;
        else if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            _input.MouseButtonsDown |= MouseButton.Right;

        // Capturing the mouse lets the matching button-up arrive even when the pointer is released
        // outside the control.
        CaptureMouse();
        // In on-demand mode, input changes trigger a redraw so the drawer sees them.
        if (!RenderContinuously) InvalidateVisual();
    }

    protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);

        if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            _input.MouseButtonsDown &= ~MouseButton.Left;
        else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
            _input.MouseButtonsDown &= ~MouseButton.Middle;
        else if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            _input.MouseButtonsDown &= ~MouseButton.Right;

        ReleaseMouseCapture();
        if (!RenderContinuously) InvalidateVisual();
    }

    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseMove(e);

        var pos = e.GetPosition(this);
        // Positions are converted from DIPs to device pixels to match the framebuffer. For
        // example, 100 DIP at a scale of 1.5 becomes 150.
        _input.MousePosition = new System.Numerics.Vector2((float)(pos.X * _dpiScaleX), (float)(pos.Y * _dpiScaleY));
        if (!RenderContinuously) InvalidateVisual();
    }

    protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);

        // One wheel notch is 120 units, so a Delta of -240 gives -2. The value is assigned, not
        // added, so only the last wheel event before a frame counts.
        _input.ScrollDelta = e.Delta / 120f;
        if (!RenderContinuously) InvalidateVisual();
    }
}
