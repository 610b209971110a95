// STAND-IN: this file stands in for the Direct3D 9Ex + WGL context pair that lets an OpenGL
// framebuffer be shared with WPF through WGL_NV_DX_interop, the way a device's stand-in lets the
// project's code run: creating the context succeeds as on a system with that extension, so
// ViewportCapabilityChecker reports the viewport supported and ViewportControl starts. Nothing
// here talks to a driver: the device's render targets have no native surface (a zero handle), the
// interop entry points report success, and the context's GL is Silk.NET's GL over entry points
// that draw nothing. Those hand out object names (glGen*, glCreateShader, glCreateProgram), report
// shaders compiled and programs linked and framebuffers complete, and answer 0 for every other
// call (no error, location 0, nothing read back). The one "answer 0" entry point serves calls of
// any argument list, which the x64 and Arm64 calling conventions allow (the caller owns the
// arguments).
using System;
using System.Runtime.InteropServices;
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
        GL = GL.GetApi(StandInGL.ProcAddress);
        WGLInterop.DXSetResourceShareHandleNV = (_, _) => true;
        WGLInterop.DXRegisterObjectNV = (_, _, name, _, _) => (IntPtr)name;
        WGLInterop.DXUnregisterObjectNV = (_, _) => true;
        WGLInterop.DXLockObjectsNV = (_, _, _) => true;
        WGLInterop.DXUnlockObjectsNV = (_, _, _) => true;
    }

    /// <summary>
    /// The OpenGL entry points of the context.
    /// </summary>
    public GL GL { get; }

    /// <summary>
    /// The Direct3D device the shared render targets are created on.
    /// </summary>
    public DXInterop.IDirect3DDevice9Ex DxDevice { get; } = new StandInDevice();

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

    private sealed class StandInDevice : DXInterop.IDirect3DDevice9Ex
    {
        public void CreateRenderTarget(int width, int height, Format format, MultisampleType multisample,
            int multisampleQuality, bool lockable, out DXInterop.IDirect3DSurface9 surface, ref IntPtr sharedHandle) =>
            surface = new StandInSurface();
    }

    private sealed class StandInSurface : DXInterop.IDirect3DSurface9
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Release()
        {
        }
    }

    private static unsafe class StandInGL
    {
        private const int FramebufferComplete = 0x8CD5;
        private static uint _lastName;

        public static IntPtr ProcAddress(string name) => name switch
        {
            "glGenTextures" or "glGenBuffers" or "glGenVertexArrays" or "glGenFramebuffers" or "glGenRenderbuffers" =>
                (IntPtr)(delegate* unmanaged<int, uint*, void>)&Gen,
            "glCreateShader" or "glCreateProgram" => (IntPtr)(delegate* unmanaged<uint>)&Create,
            "glGetShaderiv" or "glGetProgramiv" => (IntPtr)(delegate* unmanaged<uint, int, int*, void>)&Succeeded,
            "glCheckFramebufferStatus" => (IntPtr)(delegate* unmanaged<int, int>)&Complete,
            _ => (IntPtr)(delegate* unmanaged<IntPtr>)&Zero
        };

        [UnmanagedCallersOnly]
        private static void Gen(int count, uint* names)
        {
            for (int i = 0; i < count; i++)
                names[i] = ++_lastName;
        }

        [UnmanagedCallersOnly]
        private static uint Create() => ++_lastName;

        /// <summary>Compile and link status (and any other value asked of a shader or program): 1.</summary>
        [UnmanagedCallersOnly]
        private static void Succeeded(uint id, int name, int* value) => *value = 1;

        [UnmanagedCallersOnly]
        private static int Complete(int target) => FramebufferComplete;

        [UnmanagedCallersOnly]
        private static IntPtr Zero() => IntPtr.Zero;
    }
}
