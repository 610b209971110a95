/*
 * Probes once whether a WPF OpenGL 4.0 control can start on this machine, and caches the verdict
 * with a readable message. The probe runs on the first read of IsSupported or ErrorDetails, on the
 * reading thread, and both properties return parts of that same cached tuple. Any exception is
 * turned into a false result and a message, so callers read properties instead of catching.
 */
using OpenTK.Wpf;

namespace Stereonet3D
{
    public static class OpenGLCapabilityChecker
    {
        /// <summary>
        /// Lazy with its default mode runs the factory at most once, even if several threads read
        /// first at the same time. Every later read returns the stored tuple without probing again.
        /// </summary>
        private static readonly Lazy<(bool IsSupported, string ErrorDetails)> _result 
            = new Lazy<(bool, string)>(() => {
                try
                {
                    // Try to create a temporary GLWpfControl to test OpenGL 4.0 support
                    var testControl = new GLWpfControl();
                    // Version 4.0 is requested here, so a context below 4.0 is expected to make
                    // Start throw.
                    var settings = new GLWpfControlSettings
                    {
                        MajorVersion = 4,
                        MinorVersion = 0,
                        RenderContinuously = false
                    };

                    // This will throw if OpenGL 4.0 is not supported
                    testControl.Start(settings);
                    testControl.Dispose();

                    // ErrorDetails is null when the probe succeeds.
                    return (true, null);
                }
                catch (PlatformNotSupportedException ex) when (ex.Message.Contains("NV_DX_interop"))
                {
                    // The filtered catch comes before the general PlatformNotSupportedException
                    // catch. A message naming the DX interop extension gets this specific text,
                    // and any other platform error falls through to the next clause.
                    return (false, "DirectX/OpenGL interoperability extension (WGL_NV_DX_interop) is not available.\n\nThis typically occurs when:\n• Running in a virtual machine without GPU passthrough\n• Graphics drivers are outdated or missing\n• Using Remote Desktop connection\n\nSolutions:\n• Update graphics drivers from your GPU manufacturer's website\n• If using a VM, run on the host system instead");
                }
                catch (PlatformNotSupportedException ex)
                {
                    return (false, $"3D rendering is not supported on this system.\n\nError: {ex.Message}\n\nThis may indicate:\n• Graphics driver compatibility issue\n• Insufficient GPU capabilities\n\nPlease update your graphics drivers and try again.");
                }
                catch (Exception ex)
                {
                    // Last resort for any other exception; its message is embedded so the cause is
                    // still visible.
                    return (false, $"3D rendering initialization failed.\n\nError: {ex.Message}\n\nThis may indicate:\n• OpenGL version not supported (requires 4.0+)\n• Graphics driver compatibility issue\n• Insufficient GPU capabilities\n\nPlease update your graphics drivers and try again.");
                }
            });

        public static bool IsSupported => _result.Value.IsSupported;
        public static string ErrorDetails => _result.Value.ErrorDetails;
    }
}
