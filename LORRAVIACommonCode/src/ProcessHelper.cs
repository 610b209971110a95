/*
 * Opens a URI or path with the shell's "open" verb, so the system's default handler for it is
 * used. An empty string is ignored, and any exception from starting the process is caught and
 * dropped, so callers never see a failure.
 */
using System;
using System.Diagnostics;


namespace LORRAVIA.CommonCode
{
    public static class ProcessHelper
    {
        public static void StartProcess(Uri URI)
        {
           StartProcess(URI.AbsoluteUri);
        }
        public static void StartProcess(string stringURI)
        {
            if (!String.IsNullOrEmpty(stringURI))
            {
                ProcessStartInfo procInfo = new ProcessStartInfo(stringURI);
                procInfo.UseShellExecute = true;
                procInfo.Verb = "open";

                try
                {
                    Process.Start(procInfo);
                }
                catch (Exception exc)
                {
                }
            }
        }
    }
}
