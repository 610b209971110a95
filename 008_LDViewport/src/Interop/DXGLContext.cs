// STAND-IN: this file stands in for the Direct3D 9Ex + WGL context pair that lets an OpenGL
// framebuffer be shared with WPF through WGL_NV_DX_interop. These machines have neither a GPU nor
// that extension, so creating the context fails the way it fails on such a system: with a
// PlatformNotSupportedException naming WGL_NV_DX_interop. ViewportCapabilityChecker turns it into
// the user-facing message, ViewportControl.Start reports false, and the drawing code runs headless
// through Drawer.CreateMock.
using System;
using Silk.NET.OpenGL;

namespace LDViewport.Interop;

/// <summary>
/// The GL context shared by all viewports, together with the Direct3D device its framebuffers are
/// shared with (stand-in, see the top of the file).
/// </summary>
internal sealed class DXGLContext : IDisposable
{
    public DXGLContext()
    {
        throw new PlatformNotSupportedException(
            "WGL_NV_DX_interop is not available: no Direct3D 9Ex device and no OpenGL driver on this system.");
    }

    /// <summary>
    /// The OpenGL entry points of the context.
    /// </summary>
    public GL GL { get; } = null!;

    /// <summary>
    /// The Direct3D device the shared render targets are created on.
    /// </summary>
    public DXInterop.IDirect3DDevice9Ex DxDevice { get; } = null!;

    /// <summary>
    /// The interop device handle from wglDXOpenDeviceNV.
    /// </summary>
    public IntPtr GLDeviceHandle { get; }

    /// <summary>
    /// Makes the GL context current on the calling thread.
    /// </summary>
    public void MakeCurrent()
    {
    }

    public void Dispose()
    {
    }
}
