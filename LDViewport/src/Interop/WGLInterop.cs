/*
 * Binds the native Windows calls for window device contexts, pixel formats and WGL contexts, and
 * holds delegate types and static properties for the WGL_NV_DX_interop, extensions-string and
 * swap-interval extension functions, which start out null and are filled from outside the shown
 * members. HasDXInteropSupport reads the extension string through the bound ARB function. The
 * pixel-format struct and the Direct3D 9 enums and presentation struct mirror native layouts, so
 * their field order and numeric values must stay as they are.
 */
using System;
using System.Runtime.InteropServices;

namespace LDViewport.Interop;

/// <summary>
/// WGL extension functions for DirectX/OpenGL interoperability (WGL_NV_DX_interop).
/// This is an NVIDIA OpenGL extension that allows OpenGL contexts to share resources with Direct3D devices.
/// </summary>
internal static class WGLInterop
{
    #region P/Invoke Declarations

    /// <summary>
    /// Returns zero when the module cannot be loaded; CharSet.Ansi marshals the name as an ANSI
    /// string.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
    public static extern IntPtr LoadLibrary(string lpFileName);

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

    [DllImport("user32.dll")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("gdi32.dll")]
    public static extern int ChoosePixelFormat(IntPtr hdc, ref PIXELFORMATDESCRIPTOR ppfd);

    [DllImport("gdi32.dll")]
    public static extern int SetPixelFormat(IntPtr hdc, int format, ref PIXELFORMATDESCRIPTOR ppfd);

    [DllImport("gdi32.dll")]
    public static extern bool SwapBuffers(IntPtr hdc);

    [DllImport("opengl32.dll")]
    public static extern IntPtr wglCreateContext(IntPtr hdc);

    [DllImport("opengl32.dll")]
    public static extern bool wglDeleteContext(IntPtr hglrc);

    [DllImport("opengl32.dll")]
    public static extern bool wglMakeCurrent(IntPtr hdc, IntPtr hglrc);

    /// <summary>
    /// Extension entry points come from here rather than GetProcAddress, and a WGL context must be
    /// current for the lookup to return them.
    /// </summary>
    [DllImport("opengl32.dll")]
    public static extern IntPtr wglGetProcAddress(string name);

    [DllImport("opengl32.dll")]
    public static extern IntPtr wglGetCurrentContext();

    #endregion

    #region WGL Constants

    // wglDXRegisterObjectNV access constants
    public const uint WGL_ACCESS_READ_ONLY_NV = 0x0000;
    /// <summary>
    /// These values go in the access argument of DXRegisterObjectNV.
    /// </summary>
    public const uint WGL_ACCESS_READ_WRITE_NV = 0x0001;
    public const uint WGL_ACCESS_WRITE_DISCARD_NV = 0x0002;

    #endregion

    #region WGL_NV_DX_interop Extension Functions

    /// <summary>
    /// Lazily filled by OpenGL32Handle and zero until its first read.
    /// </summary>
    private static IntPtr _opengl32Handle;
    private static bool _loaded;

    /// <summary>
    /// Gets the opengl32.dll module handle.
    /// </summary>
    public static IntPtr OpenGL32Handle
    {
        get
        {
            // If LoadLibrary fails the field stays zero, so the next read tries again.
            if (_opengl32Handle == IntPtr.Zero)
            {
                _opengl32Handle = LoadLibrary("opengl32.dll");
            }
            return _opengl32Handle;
        }
    }

    /// <summary>
    /// Winapi means stdcall on 32-bit Windows and the platform default on 64-bit, matching how the
    /// driver exports these functions.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglDXSetResourceShareHandleNV(IntPtr dxObject, IntPtr shareHandle);

    /// <summary>
    /// Each of these properties is null until assigned, so invoking one earlier throws a
    /// NullReferenceException.
    /// </summary>
    public static WglDXSetResourceShareHandleNV DXSetResourceShareHandleNV { get; internal set; } = null!;

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr WglDXOpenDeviceNV(IntPtr dxDevice);

    public static WglDXOpenDeviceNV DXOpenDeviceNV { get; private set; } = null!;

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglDXCloseDeviceNV(IntPtr hDevice);

    public static WglDXCloseDeviceNV DXCloseDeviceNV { get; private set; } = null!;

    /// <summary>
    /// Takes the GL object name, its GL target type and one of the access constants, and returns
    /// the handle that the lock, unlock and unregister calls use.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr WglDXRegisterObjectNV(IntPtr hDevice, IntPtr dxObject, uint name, uint type, uint access);

    public static WglDXRegisterObjectNV DXRegisterObjectNV { get; internal set; } = null!;

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglDXUnregisterObjectNV(IntPtr hDevice, IntPtr hObject);

    public static WglDXUnregisterObjectNV DXUnregisterObjectNV { get; internal set; } = null!;

    /// <summary>
    /// count must equal the number of handles in hObjects; GL may only use the registered objects
    /// between this call and DXUnlockObjectsNV.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglDXLockObjectsNV(IntPtr hDevice, int count, IntPtr[] hObjects);

    public static WglDXLockObjectsNV DXLockObjectsNV { get; internal set; } = null!;

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglDXUnlockObjectsNV(IntPtr hDevice, int count, IntPtr[] hObjects);

    public static WglDXUnlockObjectsNV DXUnlockObjectsNV { get; internal set; } = null!;

    #endregion

    #region WGL_ARB Extension Functions

    /// <summary>
    /// Returns a pointer to a space-separated ANSI list of extension names, or zero on failure.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr WglGetExtensionsStringARB(IntPtr hdc);

    public static WglGetExtensionsStringARB GetExtensionsStringARB { get; private set; } = null!;

    /// <summary>
    /// An interval of 0 presents without waiting for vertical sync; 1 waits for each refresh.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate bool WglSwapIntervalEXT(int interval);

    public static WglSwapIntervalEXT SwapIntervalEXT { get; private set; } = null!;

    #endregion

    /// <summary>
    /// Checks if the WGL_NV_DX_interop extension is supported.
    /// </summary>
    public static bool HasDXInteropSupport(IntPtr hdc)
    {
        // Reports false when the ARB function has not been bound, instead of throwing.
        if (GetExtensionsStringARB == null) return false;

        var extensions = GetExtensionsStringARB(hdc);
        if (extensions == IntPtr.Zero) return false;

        var extStr = Marshal.PtrToStringAnsi(extensions) ?? "";
        // A plain substring test, so any extension name containing this text also matches.
        return extStr.Contains("WGL_NV_DX_interop");
    }
}

#region PIXELFORMATDESCRIPTOR

/// <summary>
/// Sequential layout must match the Win32 struct exactly; callers set nSize to the struct size and
/// nVersion to 1 before ChoosePixelFormat.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PIXELFORMATDESCRIPTOR
{
    public ushort nSize;
    public ushort nVersion;
    public uint dwFlags;
    public byte iPixelType;
    public byte cColorBits;
    public byte cRedBits;
    public byte cRedShift;
    public byte cGreenBits;
    public byte cGreenShift;
    public byte cBlueBits;
    public byte cBlueShift;
    public byte cAlphaBits;
    public byte cAlphaShift;
    public byte cAccumBits;
    public byte cAccumRedBits;
    public byte cAccumGreenBits;
    public byte cAccumBlueBits;
    public byte cAccumAlphaBits;
    public byte cDepthBits;
    public byte cStencilBits;
    public byte cAuxBuffers;
    public byte iLayerType;
    public byte bReserved;
    public uint dwLayerMask;
    public uint dwVisibleMask;
    public uint dwDamageMask;

    /// <summary>
    /// Flag values are ORed into dwFlags.
    /// </summary>
    public const uint PFD_DRAW_TO_WINDOW = 0x00000004;
    public const uint PFD_SUPPORT_OPENGL = 0x00000020;
    public const uint PFD_DOUBLEBUFFER = 0x00000001;
    public const byte PFD_TYPE_RGBA = 0;
    public const byte PFD_MAIN_PLANE = 0;
}

#endregion

#region Direct3D 9 Interop

/// <summary>
/// Direct3D 9 interop structures and enums.
/// </summary>
internal enum DeviceType : int
{
    HAL = 1
}

/// <summary>
/// Values are the Direct3D 9 format codes; X8R8G8B8 ignores the top byte while A8R8G8B8 keeps it as
/// alpha.
/// </summary>
internal enum Format : int
{
    Unknown = 0,
    X8R8G8B8 = 22,
    A8R8G8B8 = 21,
}

internal enum MultisampleType : int
{
    None = 0
}

internal enum SwapEffect : int
{
    Discard = 1
}

/// <summary>
/// Flags is set so several creation options can be combined with |.
/// </summary>
[Flags]
internal enum CreateFlags : uint
{
    HardwareVertexProcessing = 0x00000040,
    Multithreaded = 0x00000004,
    FpuPreserve = 0x00000002,
    PureDevice = 0x00000010
}

/// <summary>
/// Mirrors the Direct3D 9 presentation parameters in field order; Windowed and
/// EnableAutoDepthStencil are Win32 BOOLs, nonzero meaning true.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PresentationParameters
{
    public int BackBufferWidth;
    public int BackBufferHeight;
    public Format BackBufferFormat;
    public uint BackBufferCount;
    public MultisampleType MultiSampleType;
    public int MultiSampleQuality;
    public SwapEffect SwapEffect;
    public IntPtr DeviceWindowHandle;
    public int Windowed;
    public int EnableAutoDepthStencil;
    public Format AutoDepthStencilFormat;
    public int Flags;
    public int FullScreen_RefreshRateInHz;
    public int PresentationInterval;
}

#endregion
