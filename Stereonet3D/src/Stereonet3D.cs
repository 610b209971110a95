using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OpenTK.Mathematics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Wpf;
using System.Runtime.InteropServices;

namespace Stereonet3D
{
    public partial class Stereonet3D : UserControl
    {
        // Uniform buffer for camera matrices at binding 0
        private int _cameraUbo = 0;
        /// <summary>
        /// Multiplying the camera distance by 0.8 moves it closer. ZoomOut uses 1.25, which is
        /// 1/0.8, so one notch in and one notch out return to the same distance: 3.0 becomes 2.4,
        /// then back to 3.0.
        /// </summary>
        private const float ZoomFactorStep = 0.8f; // one wheel notch dolly factor

        // Camera default distance captured at init for "Zoom All"
        private float _defaultCameraDistance = 3.0f;

        // --- Interaction state ---
        private bool _isRotateMode = false;
        private bool _isPanMode = false;

        /// <summary>
        /// Rotation, pan and zoom all change this camera through tBalls. The UBO reads its
        /// ViewMatrix each frame in UpdateCameraUbo.
        /// </summary>
        Camera3D camera = new Camera3D();

        // OpenGL Context Management
        private IOpenGLContext _openGLContext;
        public IOpenGLContext OpenGLContext => _openGLContext;

        // Selection Manager
        private SelectionManager _selectionManager;
        public SelectionManager SelectionManager => _selectionManager;

        // Background color configuration - default white
        private float _bgColorR = 1.0f;
        private float _bgColorG = 1.0f;
        private float _bgColorB = 1.0f;

        /// <summary>
        /// This is assigned only in OnRenderSizeChanged. Until the first size change it stays the
        /// default Matrix4, and the UBO uploads that as the projection.
        /// </summary>
        Matrix4 projectionMatrix;
        internal readonly GL3DLayer _mainLayer;

        private TrackBallControls tBalls;
        private bool _openGLInitialized = false;
        private string _openGLErrorMessage;

        // New for thesis: Track OpenGL initialization status
        public bool IsOpenGLAvailable => _openGLInitialized;

        // Off-screen FBO to avoid WPF back-buffer contention
        private int _fbo = 0;
        private int _colorTex = 0;
        private int _depthRbo = 0;
        private int _fboWidth = 0;
        private int _fboHeight = 0;

        /// <summary>
        /// This is 0 when no off-screen target exists, and callers then fall back to the default
        /// framebuffer.
        /// </summary>
        internal int RenderFboId => _fbo;

        /// <summary>
        /// This returns the FBO size while an FBO exists. Otherwise it returns the control's
        /// current device pixel size, and the two can differ between a resize and the next render.
        /// </summary>
        internal (int width, int height) GetRenderTargetSize()
        {
            if (_fbo != 0)
            {
                return (_fboWidth, _fboHeight);
            }
            return GetDevicePixelSize();
        }

        /// <summary>
        /// Returns both device pixel dimensions and raw DPI scale factors.
        /// This is needed for proper equatorial dot sizing independent of DPI.
        /// </summary>
        internal (int deviceWidth, int deviceHeight, double dpiScaleX, double dpiScaleY) GetDevicePixelInfo()
        {
            // The DPI scale turns WPF logical units into device pixels. At 150% scaling, 400
            // logical units become 600 pixels.
            var dpi = VisualTreeHelper.GetDpi(OpenTkControl);
            // Prefer using RenderSize, which is the actual size of the control in logical units.
            var logicalWidth = RenderSize.Width > 0 ? RenderSize.Width : OpenTkControl.ActualWidth;
            var logicalHeight = RenderSize.Height > 0 ? RenderSize.Height : OpenTkControl.ActualHeight;
            // This is clamped to at least 1, so a collapsed or unmeasured control never yields a
            // zero or negative size for the GL calls.
            int pixelWidth  = Math.Max(1, (int)Math.Round(logicalWidth  * dpi.DpiScaleX));
            int pixelHeight = Math.Max(1, (int)Math.Round(logicalHeight * dpi.DpiScaleY));
            return (pixelWidth, pixelHeight, dpi.DpiScaleX, dpi.DpiScaleY);
        }

        /// <summary>
        /// This uses the same rounding and clamp as GetDevicePixelInfo, so both report identical
        /// pixel sizes.
        /// </summary>
        private (int width, int height) GetDevicePixelSize()
        {
            var dpi = VisualTreeHelper.GetDpi(OpenTkControl);
            // Prefer using RenderSize, which is the actual size of the control in logical units.
            var logicalWidth = RenderSize.Width > 0 ? RenderSize.Width : OpenTkControl.ActualWidth;
            var logicalHeight = RenderSize.Height > 0 ? RenderSize.Height : OpenTkControl.ActualHeight;
            int pixelWidth  = Math.Max(1, (int)Math.Round(logicalWidth  * dpi.DpiScaleX));
            int pixelHeight = Math.Max(1, (int)Math.Round(logicalHeight * dpi.DpiScaleY));
            return (pixelWidth, pixelHeight);
        }

        /// <summary>
        /// The order matters here. The layer and selection manager are created before the GL
        /// attempt, so they are non-null even when OpenGL fails. Camera defaults are set before
        /// _defaultCameraDistance is captured.
        /// </summary>
        public Stereonet3D()
        {
            InitializeComponent();

            // Initialize main layer
            _mainLayer = new GL3DLayer();
        
            // Initialize selection manager
            _selectionManager = new SelectionManager(this);

            // Request invalidate when renderable bounds/planes changed in main layer
            _mainLayer.SetInvalidateCallback(() => CustomInvalidateVisual(true));

            // Setup camera defaults
            camera.Pos = new OpenTK.Mathematics.Vector3(3f, 0, 0);
            camera.Up = new OpenTK.Mathematics.Vector3(0, 0, 1);
            camera.LookAt(new OpenTK.Mathematics.Vector3(0, 0, 0));
            // This is 3.0 for the position (3,0,0). ZoomAll returns to this distance.
            _defaultCameraDistance = camera.Pos.Length;

            // Try to initialize OpenGL early, but don't Start() yet
            // Start() is now called in TryInitializeOpenGL() and throws on 
            // failure before OpenTK can throw another exception if we call it here
            if (!TryInitializeOpenGL())
            {
                // Show friendly UI immediately instead of OpenTK exceptions
                ShowOpenGLErrorUI();
                // On failure tBalls stays null. All zoom and mode methods check for null and do
                // nothing in that case.
                return; // Exit constructor entirely if OpenGL failed
            }

            // Only setup controls if OpenGL worked
            SetupInteractionControls();

            // Initial full redraw after present (helps ensure first frame shows)
            this.Loaded += (_, __) => CustomInvalidateVisual(true);
        }

        /// <summary>
        /// This is called once from the constructor. It returns false and stores a message in
        /// _openGLErrorMessage on any exception. The more specific GLFW catch clauses must stay
        /// above the general Exception one.
        /// </summary>
        private bool TryInitializeOpenGL()
        {
            try
            {
                // Configure GL version BEFORE Start() to target OpenGL 4.0+
                var gpuSettings = new GLWpfControlSettings
                {
                    MajorVersion = 4,  // OpenGL 4.0+
                    MinorVersion = 0,
                    RenderContinuously = false,
                };
                
                // Start GL control here with configured version
                OpenTkControl.Start(gpuSettings);
                
                // Store GL context wrapper for future abstraction
                _openGLContext = new OpenTKWpfContext(OpenTkControl);

                // Initialize shaders (GL context is current at this point)
                ShaderRegistry.InitializeShaders();

                // Set up basic OpenGL state
                OpenTK.Graphics.OpenGL.GL.ClearColor(_bgColorR, _bgColorG, _bgColorB, 1.0f);
                // The UBO is 192 bytes, which holds three 64-byte mat4 values (model, view,
                // projection) in std140 order. It is bound to binding point 0, which shaders must
                // declare to match.
                OpenTK.Graphics.OpenGL.GL.ClearDepth(1.0);

                // Create uniform buffer for camera matrices (std140: 3 * mat4 = 192 bytes)
                _cameraUbo = OpenTK.Graphics.OpenGL.GL.GenBuffer();
                OpenTK.Graphics.OpenGL.GL.BindBuffer(BufferTarget.UniformBuffer, _cameraUbo);
                OpenTK.Graphics.OpenGL.GL.BufferData(BufferTarget.UniformBuffer, 192, IntPtr.Zero, BufferUsageHint.DynamicDraw);
                OpenTK.Graphics.OpenGL.GL.BindBufferBase(BufferRangeTarget.UniformBuffer, 0, _cameraUbo);

                // Lequal lets geometry at exactly the same depth as earlier geometry still draw,
                // where Less would reject it.
                OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.DepthTest);
                OpenTK.Graphics.OpenGL.GL.DepthMask(true); // Ensure depth writing is enabled
                OpenTK.Graphics.OpenGL.GL.DepthFunc(DepthFunction.Lequal);
                OpenTK.Graphics.OpenGL.GL.DepthRange(0.0, 1.0);

                // Mark OpenGL as successfully initialized
                _openGLInitialized = true;
                // This flag is set only after every step above succeeds. Nearly every public
                // method returns early while it is false.
                return true;
            }
            catch (OpenTK.Windowing.GraphicsLibraryFramework.GLFWException ex) when (ex.Message.Contains("does not appear to support OpenGL"))
            {
                // The filter depends on the wording of GLFW's message text. If that wording
                // changes, this case falls through to the general GLFW handler below.
                _openGLErrorMessage = "OpenGL is not supported on this system.\n\nThis typically occurs when Graphics drivers are outdated or missing\n" +
                     "Technical details: " + ex.Message;
                
                CleanupOpenTKControl();
                return false;
            }
            catch (OpenTK.Windowing.GraphicsLibraryFramework.GLFWException ex)
            {
                _openGLErrorMessage = "Failed to initialize graphics system.\n\n" +
                                    "Error: " + ex.Message + "\n\n" +
                                    "Please ensure your graphics drivers are up to date.";
                
                CleanupOpenTKControl();
                return false;
            }
            catch (Exception ex)
            {
                _openGLErrorMessage = "3D rendering initialization failed.\n\n" +
                                    "Error: " + ex.Message + "\n\n" +
                                    "Please contact support if this problem persists.";
                
                CleanupOpenTKControl();
                return false;
            }
        }

        /// <summary>
        /// This needs a started GL control and is called only after TryInitializeOpenGL succeeds.
        /// </summary>
        private void SetupInteractionControls()
        {
            tBalls = new TrackBallControls(camera, this);
            // Ensure camera state changes request an OpenGL redraw inside WPF loop.
            tBalls.TballStateChange += this.OpenTkControl.InvalidateVisual;
            UpdateInteractionMode();
        }
        
        /// <summary>
        /// Exceptions from disposal are swallowed because Start may have failed partway through.
        /// </summary>
        private void CleanupOpenTKControl()
        {
            try
            {
                // Dispose of the OpenTK control to release any GPU resources
                if (OpenTkControl != null)
                {
                    OpenTkControl.Dispose();
                }
            }
            catch
            {
                // Ignore disposal errors - the control might not have been initialized yet
            }
        }
        
        /// <summary>
        /// The message box is deferred to Loaded priority, so the constructor returns and the
        /// window can finish appearing before the modal dialog blocks.
        /// </summary>
        private void ShowOpenGLErrorUI()
        {
            // Collapse the OpenTK control so OpenGL calls don't fail
            OpenTkControl.Visibility = Visibility.Collapsed;

            // Show friendly error message immediately as the parent callback completes
            // This ensures the UI is ready before the main window displays
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                MessageBox.Show(_openGLErrorMessage ?? 
                    "Unable to initialize 3D view. Please ensure your graphics drivers are up to date.",
                    "3D Stereonet Unavailable",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }));
        }

        #region Initialization

        /// <summary>
        /// This requires a current GL context. Any existing FBO, texture and renderbuffer are
        /// deleted before the new ones are created. If the status check fails or an exception is
        /// thrown, _fbo ends up 0 and rendering falls back to the default framebuffer.
        /// </summary>
        private void InitFramebuffer(int width, int height)
        {
            if (!_openGLInitialized)
            {
                return;
            }

            if (width <= 0 || height <= 0) 
            {
                return;
            }

            if (_fbo != 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(_fbo);
                OpenTK.Graphics.OpenGL.GL.DeleteTexture(_colorTex);
                OpenTK.Graphics.OpenGL.GL.DeleteRenderbuffer(_depthRbo);
            }

            // The width and height are recorded before creation, so EnsureFramebufferAtCurrentSize
            // compares against this size even if creation then fails.
            _fboWidth = width;
            _fboHeight = height;

            try
            {
                // Generate and bind framebuffer
                _fbo = OpenTK.Graphics.OpenGL.GL.GenFramebuffer();
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, _fbo);

                // Color attachment (RGBA8)
                _colorTex = OpenTK.Graphics.OpenGL.GL.GenTexture();
                OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, _colorTex);
                OpenTK.Graphics.OpenGL.GL.TexImage2D(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba8, width, height, 0,
                    OpenTK.Graphics.OpenGL.PixelFormat.Rgba, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, IntPtr.Zero);
                OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.OpenGL.TextureMinFilter.Linear);
                OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.OpenGL.TextureMagFilter.Linear);
                OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge);
                OpenTK.Graphics.OpenGL.GL.TexParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, OpenTK.Graphics.OpenGL.TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge);
                OpenTK.Graphics.OpenGL.GL.FramebufferTexture2D(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, OpenTK.Graphics.OpenGL.FramebufferAttachment.ColorAttachment0, OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, _colorTex, 0);

                // Depth attachment (d24)
                _depthRbo = OpenTK.Graphics.OpenGL.GL.GenRenderbuffer();
                OpenTK.Graphics.OpenGL.GL.BindRenderbuffer(OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, _depthRbo);
                OpenTK.Graphics.OpenGL.GL.RenderbufferStorage(OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, OpenTK.Graphics.OpenGL.RenderbufferStorage.DepthComponent24, width, height);
                OpenTK.Graphics.OpenGL.GL.FramebufferRenderbuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, OpenTK.Graphics.OpenGL.FramebufferAttachment.DepthAttachment, OpenTK.Graphics.OpenGL.RenderbufferTarget.Renderbuffer, _depthRbo);

                // Set drawbuffers and readbuffer
                OpenTK.Graphics.OpenGL.GL.DrawBuffer(OpenTK.Graphics.OpenGL.DrawBufferMode.ColorAttachment0);
                OpenTK.Graphics.OpenGL.GL.ReadBuffer(OpenTK.Graphics.OpenGL.ReadBufferMode.ColorAttachment0);
                var drawBuffers = new[] { OpenTK.Graphics.OpenGL.DrawBuffersEnum.ColorAttachment0 };
                OpenTK.Graphics.OpenGL.GL.DrawBuffers(1, drawBuffers);

                var status = OpenTK.Graphics.OpenGL.GL.CheckFramebufferStatus(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer);
                
                // An incomplete FBO is discarded rather than kept. The next render sees _fbo == 0
                // and tries again.
                if (status != OpenTK.Graphics.OpenGL.FramebufferErrorCode.FramebufferComplete)
                {
                    // Clean up failed framebuffer
                    OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(_fbo);
                    OpenTK.Graphics.OpenGL.GL.DeleteTexture(_colorTex);
                    OpenTK.Graphics.OpenGL.GL.DeleteRenderbuffer(_depthRbo);
                    _fbo = 0;
                    OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, 0);
                    return;
                }

                // Unbind to control buffer
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, 0);
            }
            catch (Exception)
            {
                // Clean up on exception
                if (_fbo != 0) OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(_fbo);
                if (_colorTex != 0) OpenTK.Graphics.OpenGL.GL.DeleteTexture(_colorTex);
                if (_depthRbo != 0) OpenTK.Graphics.OpenGL.GL.DeleteRenderbuffer(_depthRbo);
                // Only _fbo is reset here. _colorTex and _depthRbo keep their deleted names until
                // the next successful creation.
                _fbo = 0;
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, 0);
            }
        }

        #endregion

        #region Mode Control
        /// <summary>
        /// Rotate and pan are mutually exclusive. Enabling one clears the other, and disabling one
        /// leaves the other as it was.
        /// </summary>
        public void SetRotateMode(bool enabled)
        {
            if (enabled)
            {
                _isRotateMode = true;
                _isPanMode = false;
            }
            else
            {
                _isRotateMode = false;
            }
            UpdateInteractionMode();
        }

        public void SetPanMode(bool enabled)
        {
            if (enabled)
            {
                _isPanMode = true;
                _isRotateMode = false;
            }
            else
            {
                _isPanMode = false;
            }
            UpdateInteractionMode();
        }

        /// <summary>
        /// Pan takes precedence when both flags are set. With neither set, the trackball runs in
        /// its unforced default mode with an arrow cursor.
        /// </summary>
        private void UpdateInteractionMode()
        {
            if (tBalls == null) return;
            if (_isPanMode)
            {
                tBalls.NoRotate = false;
                tBalls.NoPan = false;
                tBalls.ForcePan = true;
                tBalls.ForceRotate = false;
                this.Cursor = Cursors.ScrollAll;
                return;
            }
            if (_isRotateMode)
            {
                tBalls.NoRotate = false;
                tBalls.NoPan = true;
                tBalls.ForcePan = false;
                tBalls.ForceRotate = true;
                this.Cursor = Cursors.Hand;
                return;
            }

            tBalls.NoRotate = false;
            tBalls.NoPan = false;
            tBalls.ForcePan = false;
            tBalls.ForceRotate = false;
            this.Cursor = Cursors.Arrow;
        }
        #endregion
        #region Zoom Capability
        /// <summary>
        /// The target is reset to the origin and the distance to the one captured at construction,
        /// whatever the current pan or zoom.
        /// </summary>
        public void ZoomAll()
        {
            if (tBalls == null) return;

            // Always reset to origin for consistent overview experience
            tBalls.RecenterTarget(new OpenTK.Mathematics.Vector3(0, 0, 0));

            // Reset distance to the original camera distance captured at startup
            tBalls.SetDistance(_defaultCameraDistance);

            CustomInvalidateVisual(true);
        }

        public void ZoomIn()
        {
            if (tBalls == null) return;
            tBalls.ZoomByFactor(ZoomFactorStep);
            CustomInvalidateVisual(true);
        }

        /// <summary>
        /// 1.25 is the inverse of ZoomFactorStep and undoes one ZoomIn.
        /// </summary>
        public void ZoomOut()
        {
            if (tBalls == null) return;
            tBalls.ZoomByFactor(1.25f);
            CustomInvalidateVisual(true);
        }

        #endregion

        /// <summary>
        /// Determines if selection operations should be allowed based on current interaction mode.
        /// Selection should be disabled when in panning or rotation mode.
        /// </summary>
        /// <returns>True if selection is allowed</returns>
        public bool IsSelectionAllowed()
        {
            // Selection is disabled when in panning or rotation mode
            return !_isPanMode && !_isRotateMode;
        }

        // Simplified invalidate: always redraw GL surface and optionally once more after layout
        // Optionally draw twice to defer the first visible frame until a subsequent layout pass.
        // This helps avoid showing an intermediate pane-sized surface before a resize event.
        /// <summary>
        /// Triggers a redraw of the 3D view.
        /// </summary>
        /// <param name="invalidateTwice">If true, schedules a second redraw after layout completes.</param>
        private void CustomInvalidateVisual(bool invalidateTwice)
        {
            // This does nothing before OpenGL is ready, or after it has failed, because the GL
            // control may be collapsed or disposed.
            if (!_openGLInitialized) return;
            OpenTkControl.InvalidateVisual();
            if (invalidateTwice)
            {
                // The second invalidate runs at Render priority, after the current layout pass.
                // That way a frame also draws at the settled size.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => OpenTkControl.InvalidateVisual()));
            }
        }

        /// <summary>
        /// This rebuilds the projection from the device pixel aspect ratio. For example, 800x600
        /// gives an aspect of about 1.333 with a 45° field of view and near and far planes of 0.1
        /// and 100. The height is never 0 because GetDevicePixelSize clamps it.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (!_openGLInitialized) return;

            var (width, height) = GetDevicePixelSize();
            float aspectRatio = (float)width / height;
            projectionMatrix = Matrix4.CreatePerspectiveFieldOfView(
                MathHelper.DegreesToRadians(45f), aspectRatio, 0.1f, 100.0f);

            // Schedule a redraw on the next render pass to apply the updated projection
            // matrix to the latest stable size.
            CustomInvalidateVisual(true);
        }



        #region Render


        /// <summary>
        /// Main render callback invoked by OpenTK WPF control.
        /// Draws the scene to an offscreen framebuffer then blits to the WPF framebuffer.
        /// </summary>
        /// <param name="delta">Time elapsed since last frame (unused, but required by callback signature).</param>
        private void OpenTkControl_OnRender(TimeSpan delta)
        {
            // The FBO size check runs before anything is bound, so a resize reallocates the target
            // before this frame draws into it.
            if (!_openGLInitialized) return;

            // Keep offscreen target matched to the current device pixel size
            EnsureFramebufferAtCurrentSize();

            // These record the framebuffer bindings that GLWpfControl made, which are restored
            // after the blit. Binding 0 instead would draw outside the surface WPF presents.
            OpenTK.Graphics.OpenGL.GL.GetInteger(OpenTK.Graphics.OpenGL.GetPName.DrawFramebufferBinding, out int prevDrawFbo);
            OpenTK.Graphics.OpenGL.GL.GetInteger(OpenTK.Graphics.OpenGL.GetPName.ReadFramebufferBinding, out int prevReadFbo);

            if (_fbo != 0)
            {
                // Render into offscreen FBO
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, _fbo);
                OpenTK.Graphics.OpenGL.GL.DrawBuffer(OpenTK.Graphics.OpenGL.DrawBufferMode.ColorAttachment0);
                OpenTK.Graphics.OpenGL.GL.ReadBuffer(OpenTK.Graphics.OpenGL.ReadBufferMode.ColorAttachment0);
                var drawBuffers = new[] { OpenTK.Graphics.OpenGL.DrawBuffersEnum.ColorAttachment0 };
                OpenTK.Graphics.OpenGL.GL.DrawBuffers(1, drawBuffers);

                // Use the framebuffer's own dimensions for the viewport (no DPI math needed)
                OpenTK.Graphics.OpenGL.GL.Viewport(0, 0, _fboWidth, _fboHeight);
                OpenTK.Graphics.OpenGL.GL.ClearColor(_bgColorR, _bgColorG, _bgColorB, 1.0f);
                OpenTK.Graphics.OpenGL.GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

                // tBalls.Update must run before UpdateCameraUbo, so this frame's camera motion
                // reaches the shaders.
                tBalls.Update();
                UpdateCameraUbo();
                RenderAllEntities();

                // Blit FBO -> back buffer with linear filtering (handles DPI/size mismatch)
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.ReadFramebuffer, _fbo);
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.DrawFramebuffer, prevDrawFbo);
                // The destination is cleared first because the blit may cover only part of it when
                // the destination size differs from the FBO.
                OpenTK.Graphics.OpenGL.GL.ClearColor(_bgColorR, _bgColorG, _bgColorB, 1.0f);
                OpenTK.Graphics.OpenGL.GL.Clear(ClearBufferMask.ColorBufferBit);

                // Compute current target window size in device pixels
                var dest = GetDevicePixelSize();
                int destW = dest.width;
                int destH = dest.height;

                // The source is the FBO's size and the destination is the live control size. When
                // they differ, linear filtering stretches the image instead of cropping it.
                OpenTK.Graphics.OpenGL.GL.BlitFramebuffer(
                    0, 0, _fboWidth, _fboHeight,
                    0, 0, destW, destH,
                    ClearBufferMask.ColorBufferBit,
                    BlitFramebufferFilter.Linear);

                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.ReadFramebuffer, prevReadFbo);
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.DrawFramebuffer, prevDrawFbo);
            }
            else
            {
                // Fallback: render directly to default framebuffer
                OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, prevDrawFbo);
                OpenTK.Graphics.OpenGL.GL.ClearColor(_bgColorR, _bgColorG, _bgColorB, 1.0f);
                OpenTK.Graphics.OpenGL.GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

                tBalls.Update();
                UpdateCameraUbo();
                RenderAllEntities();
            }
        }

        /// <summary>
        /// Guarantees that the offscreen framebuffer matches the current device pixel size of the control.
        /// </summary>
        private void EnsureFramebufferAtCurrentSize()
        {
            if (!_openGLInitialized) return;

            var (targetW, targetH) = GetDevicePixelSize();

            if (targetW <= 0 || targetH <= 0) 
            {
                return;
            }

            // The FBO is reallocated only when it is missing or its pixel size has changed, not
            // every frame.
            if (_fbo == 0 || targetW != _fboWidth || targetH != _fboHeight)
            {
                InitFramebuffer(targetW, targetH);
            }
        }

        /// <summary>
        /// Updates the uniform buffer object (UBO) containing camera matrices.
        /// Model, View, and Projection matrices are packed in std140 layout order.
        /// </summary>
        internal void UpdateCameraUbo()
        {
            if (!_openGLInitialized) return;
            Matrix4 model = Matrix4.Identity;
            Matrix4 view = camera.ViewMatrix;
            Matrix4 proj = projectionMatrix;

            // Transpose matrices for correct interpretation in GLSL (column-major order)
            var m = Matrix4.Transpose(model);
            var v = Matrix4.Transpose(view);
            var p = Matrix4.Transpose(proj);

            OpenTK.Graphics.OpenGL.GL.BindBuffer(BufferTarget.UniformBuffer, _cameraUbo);
            OpenTK.Graphics.OpenGL.GL.BufferSubData(BufferTarget.UniformBuffer, (IntPtr)0, Marshal.SizeOf<Matrix4>(), ref m);
            OpenTK.Graphics.OpenGL.GL.BufferSubData(BufferTarget.UniformBuffer, (IntPtr)Marshal.SizeOf<Matrix4>(), Marshal.SizeOf<Matrix4>(), ref v);
            OpenTK.Graphics.OpenGL.GL.BufferSubData(BufferTarget.UniformBuffer, (IntPtr)(2 * Marshal.SizeOf<Matrix4>()), Marshal.SizeOf<Matrix4>(), ref p);
        }

        private void RenderAllEntities()
        {
            // Use layer's drawing method with proper shader selection
            _mainLayer.DrawWithShaderSelection();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Adds an entity to the main rendering layer.
        /// </summary>
        /// <param name="entity">The 3D entity to add.</param>
        public void AddEntity(I3DEntity entity)
        {
            // Before OpenGL is available, entities are silently dropped rather than queued, so
            // they must be added again after a successful start.
            if (!_openGLInitialized) return;
            _mainLayer.AddEntity(entity);
        }
        /// <summary>
        /// Removes an entity from the main rendering layer.
        /// </summary>
        public void RemoveEntity(I3DEntity entity)
        {
            if (!_openGLInitialized) return;
            _mainLayer.RemoveEntity(entity);
        }

        /// <summary>
        /// Makes the OpenGL context current (required for OpenGL operations)
        /// </summary>
        public void MakeCurrent()
        {
            if (!_openGLInitialized || _openGLContext == null) return;
            _openGLContext.MakeCurrent();
        }

        /// <summary>
        /// Explicitly ensures OpenGL context is active after returning from modal operations.
        /// This should be called after operations that might switch OpenGL context or disturb the rendering pipeline,
        /// such as keyboard input, MessageBox dialogs, focus changes, or window management events.
        /// </summary>
        public void EnsureContextAfterModalOperation()
        {
            if (!_openGLInitialized || _openGLContext == null) return;
            _openGLContext.ForceMakeCurrent();
        }

        /// <summary>
        /// Sets the background color of the 3D view
        /// </summary>
        /// <param name="color">The color to set as the background</param>
        public void SetBackgroundColor(System.Drawing.Color color)
        {
            // Store color components normalized to 0-1 range
            _bgColorR = color.R / 255f;
            _bgColorG = color.G / 255f;
            _bgColorB = color.B / 255f;

            // Redraw immediately so new color appears without requiring renderer recreation
            CustomInvalidateVisual(false);
        }
        /// <summary>
        /// Releases GPU resources (GL objects) previously allocated.
        /// Called when the control is being removed or disposed.
        /// </summary>
        public void Cleanup()
        {
            // Only the FBO objects are released here. The caller must make the context current
            // first, because GL deletions apply to the current context.
            if (!_openGLInitialized) return;
            if (_fbo != 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(_fbo);
                OpenTK.Graphics.OpenGL.GL.DeleteTexture(_colorTex);
                OpenTK.Graphics.OpenGL.GL.DeleteRenderbuffer(_depthRbo);
                _fbo = 0;
            }
        }
        /// <summary>
        /// Checks if the camera is currently being dragged (rotation, pan, or zoom operation in progress).
        /// Useful for thesis profiling to avoid updates during camera manipulation.
        /// </summary>
        /// <returns>True if camera is being manipulated, false otherwise</returns>
        public bool IsDragging => tBalls?.IsDragging ?? false;

        #region Tooltip System
        /// <summary>
        /// Shows a tooltip near the current mouse position.
        /// </summary>
        /// <param name="text">The text to display in the tooltip.</param>
        public void ShowToolTip(string text)
        {
            floatingTip.IsOpen = true;
            TipText.Text = text;
        }

        /// <summary>
        /// Hides the currently displayed tooltip.
        /// </summary>
        public void HideToolTip()
        {
            floatingTip.IsOpen = false;
        }
        #endregion

        #endregion

        #region Event Handlers
        /// <summary>
        /// Handle mouse movement for tooltip positioning
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Update tooltip position if tooltip is visible
            if (floatingTip.IsOpen)
            {
                var mousePos = e.GetPosition(this);
                // If the popup child is not a FrameworkElement, the offset becomes 0. Otherwise
                // the tip sits one tip-width to the right of the cursor.
                floatingTip.HorizontalOffset = (mousePos.X + (floatingTip.Child as FrameworkElement)?.ActualWidth) ?? 0;
                // The tip is placed 0.6 of the cursor height below the pointer so the cursor does
                // not cover it.
                floatingTip.VerticalOffset = mousePos.Y + SystemParameters.CursorHeight * 0.6; // Account for cursor size
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Clear hover state when leaving 3D window
            SelectionManager?.ClearHoverState();
        }
        #endregion

    }
}
