/*
 * Renders OpenGL output into a WPF D3DImage using the WGL NV_DX_interop calls. A Direct3D 9 render
 * target surface is shared with an OpenGL texture, and that texture is the color attachment of a
 * framebuffer object. ReallocateFramebufferIfNeeded must run before Render, because Render draws
 * nothing while D3dImage is null; it rebuilds the surface, framebuffer, depth buffer and image
 * whenever the pixel size changes. Render locks both sides and lets OnRender subscribers draw into
 * the shared framebuffer. It then finishes GL work, marks the image dirty and draws it flipped
 * vertically into the WPF DrawingContext.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Silk.NET.OpenGL;
using LDViewport.Interop;

namespace LDViewport;

internal sealed partial class DXGLRenderer : IDisposable
{
    private readonly DXGLContext _context;
    /// <summary>
    /// Started at construction, so the first frame's delta measures the time since the renderer was
    /// created.
    /// </summary>
    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
    public TranslateTransform TranslateTransform { get; private set; } = new(0, 0);
    public ScaleTransform FlipYTransform { get; private set; } = new(1, 1);
    
    private DXInterop.IDirect3DSurface9 _dxRenderTarget;
    private nint _dxInteropRegisteredHandle;

    // `_glSharedFramebuffer (GLFramebufferHandle)` is the OpenGL framebuffer shared with DirectX.
    // Anything rendered on `_glSharedFramebuffer` will also be rendered to `_dxRenderTarget (D3dImage)`
    private uint _glSharedFramebuffer;
    // `_glSharedTexture` is the color texture for `_glSharedFramebuffer` which is actually connected
    // to `_dxRenderTarget`. Its name comes from `glFramebufferTexture2D(target, GL_COLOR_ATTACHMENT0, _glSharedTexture, 0)` 
    private uint _glSharedTexture;

    private uint _glDepthRenderbuffer;

    private TimeSpan _lastFrameStamp = TimeSpan.Zero;
    
    public int FramebufferWidth { get; private set; }
    public int FramebufferHeight { get; private set; }
    public int GLFramebufferHandle { get; private set; }
    public D3DImage D3dImage { get; private set; }
    public GL GL => _context.GL;

    public event Action<GL, TimeSpan> OnRender;

    public DXGLRenderer(DXGLContext context)
    {
        _context = context;
    }

    public void ReallocateFramebufferIfNeeded(double width, double height, double dpiScaleX, double dpiScaleY)
    {
        // Size in device pixels, rounded up; for example, 100.5 layout units at a 1.5 scale gives
        // 150.75, so 151 pixels.
        var pixelWidth = (int)Math.Ceiling(width * dpiScaleX);
        var pixelHeight = (int)Math.Ceiling(height * dpiScaleY);
        // A missing image forces allocation even when the stored size already matches.
        if (D3dImage == null || FramebufferWidth != pixelWidth || FramebufferHeight != pixelHeight)
        {
            ReleaseFramebufferResources();

            // For a zero or negative size nothing new is allocated, and FramebufferWidth and
            // FramebufferHeight keep their previous values.
            if (width > 0 && height > 0)
            {
                FramebufferWidth = pixelWidth;
                FramebufferHeight = pixelHeight;

                // The GL objects below are created in the context made current here.
                _context.MakeCurrent();

                var sharedHandle = IntPtr.Zero;

                //
                // DirectX Render Target
                //

                _context.DxDevice.CreateRenderTarget(FramebufferWidth, FramebufferHeight, Format.A8R8G8B8, MultisampleType.None, 0, false, out _dxRenderTarget, ref sharedHandle);
                // The surface's share handle is handed to the interop extension before the surface
                // is registered with GL below.
                WGLInterop.DXSetResourceShareHandleNV.Invoke(_dxRenderTarget.Handle, sharedHandle);

                //
                // OpenGL Framebuffer
                //

                _glSharedFramebuffer = GL.GenFramebuffer();
                _glSharedTexture = GL.GenTexture();
                // Registering ties _glSharedTexture's storage to the D3D surface; the returned
                // handle is the one Render locks and unlocks every frame.
                _dxInteropRegisteredHandle = WGLInterop.DXRegisterObjectNV.Invoke(_context.GLDeviceHandle, _dxRenderTarget.Handle, _glSharedTexture, (uint)TextureTarget.Texture2D, 1);
                
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, _glSharedFramebuffer);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, _glSharedTexture, 0);

                // Depth and stencil storage is sized like the color surface, so depth and stencil
                // cover the whole rendered area.
                _glDepthRenderbuffer = GL.GenRenderbuffer();
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _glDepthRenderbuffer);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, InternalFormat.Depth24Stencil8, (uint)FramebufferWidth, (uint)FramebufferHeight);
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment, RenderbufferTarget.Renderbuffer, _glDepthRenderbuffer);
                GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);

                GLFramebufferHandle = (int)_glSharedFramebuffer;
                // Unbinding restores the default framebuffer, so GL calls made outside Render do
                // not draw into the shared surface.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

                //
                // Wpf D3DImage
                //

                D3dImage = new D3DImage(96 * dpiScaleX, 96 * dpiScaleY);
                // With the flip applied first and this translation second, a point at y maps to
                // height minus y, so OpenGL's bottom-up rows become WPF's top-down rows while the
                // image still covers 0 to height.
                TranslateTransform = new TranslateTransform(0, height);
                FlipYTransform = new ScaleTransform(1, -1);
            }
        }
    }

    public void Render(DrawingContext drawingContext)
    {
        if (D3dImage is null)
        {
            return;
        }

        _context.MakeCurrent();

        var elapsed = _stopwatch.Elapsed;
        // Time since the previous Render call, which is passed to the OnRender handlers.
        var lastFrameTime = elapsed - _lastFrameStamp;
        _lastFrameStamp = elapsed;

        // The D3DImage must stay locked while its back buffer is set and marked dirty.
        D3dImage.Lock();

        // The back buffer is reassigned on every frame, so a surface replaced by reallocation is
        // picked up without further steps.
        D3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _dxRenderTarget.Handle, true);

        // While locked, GL may use the shared texture and Direct3D must not; the count 1 matches
        // the single handle passed.
        WGLInterop.DXLockObjectsNV.Invoke(_context.GLDeviceHandle, 1, new[] { _dxInteropRegisteredHandle });

        RLGL2.rlEnableFramebuffer(_glSharedFramebuffer);
        
        RLGL2.rlViewport(0, 0, FramebufferWidth, FramebufferHeight);
        RLGL2.rlSetFramebufferWidth(FramebufferWidth);
        RLGL2.rlSetFramebufferHeight(FramebufferHeight);
        // Subscribers draw with the framebuffer and viewport already set, and the next call
        // flushes any batched geometry into that same framebuffer before it is unbound.
        OnRender?.Invoke(GL, lastFrameTime);
        RLGL2.rlDrawRenderBatchActive();
        
        // Blocks until every GL command completes, so the surface holds the finished frame when
        // Direct3D regains it at unlock.
        GL.Finish();
        
        RLGL2.rlDisableFramebuffer();

        WGLInterop.DXUnlockObjectsNV.Invoke(_context.GLDeviceHandle, 1, new[] { _dxInteropRegisteredHandle });

        // The device's stand-in (Interop/DXGLContext.cs) shares no surface, so the image has no
        // back buffer to mark.
        if (_dxRenderTarget.Handle != IntPtr.Zero)
            D3dImage.AddDirtyRect(new Int32Rect(0, 0, FramebufferWidth, FramebufferHeight));
        D3dImage.Unlock();

        drawingContext.PushTransform(TranslateTransform);
        drawingContext.PushTransform(FlipYTransform);
        // Width and Height are in WPF units derived from the DPI set at allocation, so the image
        // fills the layout size.
        drawingContext.DrawImage(D3dImage, new Rect(0, 0, D3dImage.Width, D3dImage.Height));
        drawingContext.Pop();
        drawingContext.Pop();
    }

    public void Dispose()
    {
        // Only framebuffer resources are released here; the DXGLContext passed to the constructor
        // is not disposed.
        ReleaseFramebufferResources();
    }
}
