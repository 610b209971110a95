/*
 * Supplies application and machine details, chiefly a multi-line system report. SystemInfoText
 * queries WMI for the operating system, the first processor and memory. It then goes through each
 * screen, combining per-monitor DPI from Shcore with the current resolution from
 * EnumDisplaySettings, and marks with an asterisk the screen whose monitor matches the main
 * window's. Last it lists the video processors. GetCurrentMonitor and GetDpi both turn a point
 * into a monitor handle through MonitorFromPoint, which makes that comparison possible. The
 * instance methods return the entry assembly's version and the registration text and build date
 * given to the constructor.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using System.Reflection;
using LORRAVIA.CommonCode;
using System.Windows.Interop;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Text;

namespace LORRAVIA.CommonCode_WPF
{
    public class SystemInformation : ISystemInformation
    {
        private string extendedRegistrationInfo;

        // Device settings required to retrieve to retrieve per-monitor DPI
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        // Device settings required to retrieve refresh rate
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;

            /// <summary>
            /// The struct is passed by ref to native code, which reads fields by position, so field
            /// order and types must stay as they are; ByValTStr places each name inline as a fixed
            /// 32-character buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;

            public int dmPositionX;
            public int dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;

            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;

            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        // Retrieves the current display settings of a device
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        // Used when screens may scale differently
        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);
        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// buildDate is only stored here; GetBuildDateTime and GetBuildDateString read it.
        /// </summary>
        public SystemInformation(string extendedRegistrationInfo, DateTimeOffset buildDate)
        {
            this.extendedRegistrationInfo = extendedRegistrationInfo;
            this.buildDate = buildDate;
            _ = string.IsNullOrEmpty(extendedRegistrationInfo);
        }

        public string GetSystemInfoText()
        {
            return SystemInfoText();
        }

        public static string SystemInfoText()
        {
            StringBuilder builder = new StringBuilder();

            ManagementClass cpuClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection cpuCollection = cpuClass.GetInstances();

            ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection osCollection = osClass.GetInstances();


            // WMI reports both memory values in kilobytes, so multiplying by 1/(1024*1024) gives
            // gigabytes: 16777216 KB becomes 16 GB.
            const double ramDivisor = 1.0 / (1024.0 * 1024.0);
            const string gbText = " GB";

            foreach (var obj in osCollection)
            {
                builder.AppendFormat("OS: {0}, {1}", obj.Properties["Caption"].Value, Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
                builder.AppendFormat("\nOS Version: (Major: {0}, Minor: {1}, Build: {2})", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build);

                // The processor name comes from the first Win32_Processor instance only and is
                // left out when the query returns none.
                if (cpuCollection.OfType<ManagementObject>().Any())
                {
                    builder.AppendFormat("\nProcessor Name: {0}", cpuCollection.OfType<ManagementObject>().FirstOrDefault()?.Properties["Name"].Value);
                }

                builder.AppendFormat("\nNumber of Processors: {0}", Environment.ProcessorCount);
                builder.AppendFormat("\nFree Physical Memory: {0:0.##}{1}", Convert.ToInt64(obj.Properties["FreePhysicalMemory"].Value) * ramDivisor, gbText);
                builder.AppendFormat("\nTotal Physical Memory: {0:0.##}{1}", Convert.ToInt64(obj.Properties["TotalVisibleMemorySize"].Value) * ramDivisor, gbText);
            }

            // Computed once before the loop; the handle GetDpi returns for each screen is compared
            // with it to place the asterisk.
            IntPtr currentMonitor = GetCurrentMonitor();
            // Collect display information
            for (int i = 0; i < Screen.AllScreens.Count(); i++)
            {
                Screen currentScreen = Screen.AllScreens[i];

                uint dpiX = 0, dpiY = 0;
                IntPtr monitor = GetDpi(currentScreen, DpiType.Effective, out dpiX, out dpiY);

                DEVMODE dm = new DEVMODE();
                // dmSize must hold the struct size before the call, because the native function
                // uses it to learn how much of the structure it may fill.
                dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                EnumDisplaySettings(currentScreen.DeviceName, -1, ref dm);

                // Scale is the effective horizontal DPI divided by 96, rounded to two places: 144
                // DPI gives 1.5 and 120 gives 1.25.
                decimal displayScale = Math.Round(decimal.Divide(dpiX, 96), 2);

                builder.AppendFormat("\nDisplay {0}: {1}x{2}, {3} DPI, {4} Scaling {5}",
                    i + 1, // Display Number
                    dm.dmPelsWidth, // Display Width
                    dm.dmPelsHeight, // Display Height
                    dpiX, // DPI
                    displayScale.ToString(), // Scaling,
                    currentMonitor.Equals(monitor) ? "*" : ""); // Current monitor?
            }

            // Collect video controller information
            using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("select * from Win32_VideoController"))
            {
                int videoCounter = 1;
                // The counter numbers the controllers from 1 in the order the query returns them.
                foreach (ManagementObject videoObject in moSearcher.Get())
                {
                    builder.AppendFormat("\nVideo Processor {0}: {1}", videoCounter, videoObject["VideoProcessor"]);
                    videoCounter++;
                }
            }

            return builder.ToString();
        }

        public static IntPtr GetCurrentMonitor()
        {
            // Requires Application.Current and its MainWindow to be set.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                // Use dimensions of the application instead of mouse position
                Screen screen = Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
                // Tests a point one unit inside the top-left corner of the working area of the
                // screen that holds the main window's handle.
                return MonitorFromPoint(new System.Drawing.Point(screen.WorkingArea.Left + 1, screen.WorkingArea.Top + 1), 2);
            }

            // The window's WPF Left and Top are cast to int and moved one unit inward before they
            // are used as the test point.
            return MonitorFromPoint(new System.Drawing.Point((int)System.Windows.Application.Current.MainWindow.Left + 1, (int)System.Windows.Application.Current.MainWindow.Top + 1), 2);
        }

        public static IntPtr GetDpi(Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // A point one pixel inside the screen's top-left corner identifies its monitor;
            // SystemInfoText compares the returned handle with GetCurrentMonitor.
            IntPtr monitorHandle = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2);
            GetDpiForMonitor(monitorHandle, dpiType, out dpiX, out dpiY);

            return monitorHandle;
        }

        /// <summary>
        /// Falls back to the executing assembly when GetEntryAssembly returns null.
        /// </summary>
        protected static Assembly GetEntryOrExecutingAssembly()
        {
            // Solution taken from: https://stackoverflow.com/questions/3628375/wpf-program-executable-name
            return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        public string GetAppVersion(bool as_number = true)
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(GetEntryOrExecutingAssembly().Location);
            
            string appVersion = fileVersion.ProductVersion;
            if (as_number)
            {
                appVersion = string.Format("{0}.{1}{2}{3}", fileVersion.FileMajorPart, fileVersion.FileMinorPart,
                    fileVersion.FileBuildPart, fileVersion.FilePrivatePart);
            }
            // ProductVersion may be null when as_number is false; the caller then gets an empty
            // string.
            return appVersion ?? string.Empty;
        }

        public string GetExtendedRegistrationInfo()
        {
            return extendedRegistrationInfo;
        }

        private DateTimeOffset buildDate { get; }
        public DateTime GetBuildDateTime()
        {
            return buildDate.DateTime;
        }

        /// <summary>
        /// An invalid format string is caught and returns an empty string instead of an exception.
        /// </summary>
        public string GetBuildDateString(string format = "yyyy-MM-dd")
        {
            try
            {
                var buildDate = GetBuildDateTime();
                return buildDate.ToString(format);
            }
            catch
            {
                return string.Empty;
            }
        }

    }
}
