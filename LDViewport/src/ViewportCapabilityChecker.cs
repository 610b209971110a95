/*
 * Probes once, on first use, whether a DXGLContext can be created and disposed, and turns the
 * outcome into a flag and a message for the user. Both properties read the same cached result, so
 * the first read of either runs the probe and later reads reuse it.
 */
using System;
using System.ComponentModel;
using LDViewport.Interop;

namespace LDViewport;

public static class ViewportCapabilityChecker
{
    public static bool IsSupported => _result.Value.IsSupported;
    /// <summary>
    /// Null when the probe succeeded.
    /// </summary>
    public static string ErrorDetails => _result.Value.Error;

    /// <summary>
    /// Lazy's default thread-safe mode runs the factory only once even if several threads read
    /// concurrently.
    /// </summary>
    static readonly Lazy<(bool IsSupported, string? Error)> _result = new(() =>
    {
        try
        {
            var ctx = new DXGLContext();
            ctx.Dispose();
            return (true, null);
        }
        catch (PlatformNotSupportedException ex) when (ex.Message.Contains("NV_DX_interop"))
        {
            return (false,
                "DirectX/OpenGL interoperability extension (WGL_NV_DX_interop) is not available.\n\n" +
                "This typically occurs when:\n" +
                "• Running in a virtual machine without GPU passthrough\n" +
                "• Graphics drivers are outdated or missing\n" +
                "• Using Remote Desktop connection\n\n" +
                "Solutions:\n" +
                "• Update graphics drivers from your GPU manufacturer's website\n" +
                "• If using a VM, run on the host system instead");
        }
        catch (PlatformNotSupportedException ex)
        {
            return (false,
                $"3D viewport is not supported on this system.\n\n" +
                $"Error: {ex.Message}\n\n" +
                $"This may indicate a graphics driver compatibility issue. Please update your graphics drivers.");
        }
        catch (Win32Exception ex)
        {
            return (false,
                $"3D viewport initialization failed.\n\n" +
                $"Error: {ex.Message} (code 0x{ex.NativeErrorCode:X8})\n\n" +
                $"Please ensure your graphics drivers are up to date.");
        }
        catch (Exception ex)
        {
            return (false,
                $"3D viewport initialization failed.\n\n" +
                $"Error: {ex.Message}\n\n" +
                $"Please ensure your graphics drivers are up to date.");
        }
    });
}
