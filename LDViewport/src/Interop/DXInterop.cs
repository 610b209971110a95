// STAND-IN: this file stands in for the Direct3D 9 COM interface layer (the device and surface that
// share a GL framebuffer with WPF's D3DImage). These machines have no Direct3D device, so only the
// members the viewport calls are declared; nothing here talks to a driver.
using System;

namespace LDViewport.Interop;

/// <summary>
/// Direct3D 9 surface and device interfaces used by DXGLRenderer (stand-in, see the top of the file).
/// </summary>
internal static class DXInterop
{
    /// <summary>
    /// A render-target surface; Handle is the native surface pointer handed to D3DImage and to
    /// WGL_NV_DX_interop.
    /// </summary>
    internal interface IDirect3DSurface9
    {
        IntPtr Handle { get; }

        /// <summary>
        /// Drops the reference on the native surface.
        /// </summary>
        void Release();
    }

    /// <summary>
    /// The Direct3D 9Ex device that owns the shared surfaces.
    /// </summary>
    internal interface IDirect3DDevice9Ex
    {
        /// <summary>
        /// Creates a render target of the given size and format; sharedHandle receives the handle
        /// under which GL can open the surface.
        /// </summary>
        void CreateRenderTarget(int width, int height, Format format, MultisampleType multisample,
            int multisampleQuality, bool lockable, out IDirect3DSurface9 surface, ref IntPtr sharedHandle);
    }
}
