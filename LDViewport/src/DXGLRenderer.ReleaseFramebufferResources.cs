using LDViewport.Interop;

namespace LDViewport;

internal sealed partial class DXGLRenderer
{
    /// <summary>
    /// Frees the shared surface and its GL framebuffer, texture and depth buffer, and drops the
    /// D3DImage, so the next ReallocateFramebufferIfNeeded builds them again. The shared context
    /// itself stays alive. Calling it with nothing allocated does nothing.
    /// </summary>
    public void ReleaseFramebufferResources()
    {
        if (D3dImage is null && _dxRenderTarget is null)
            return;

        // GL names belong to the context, so it must be current before they are deleted.
        _context.MakeCurrent();

        if (_dxInteropRegisteredHandle != 0)
        {
            // The texture is unregistered from the interop before either side deletes its object.
            WGLInterop.DXUnregisterObjectNV.Invoke(_context.GLDeviceHandle, _dxInteropRegisteredHandle);
            _dxInteropRegisteredHandle = 0;
        }

        if (_glSharedFramebuffer != 0)
        {
            GL.DeleteFramebuffer(_glSharedFramebuffer);
            _glSharedFramebuffer = 0;
            GLFramebufferHandle = 0;
        }

        if (_glSharedTexture != 0)
        {
            GL.DeleteTexture(_glSharedTexture);
            _glSharedTexture = 0;
        }

        if (_glDepthRenderbuffer != 0)
        {
            GL.DeleteRenderbuffer(_glDepthRenderbuffer);
            _glDepthRenderbuffer = 0;
        }

        _dxRenderTarget?.Release();
        _dxRenderTarget = null;
        D3dImage = null;
    }
}
