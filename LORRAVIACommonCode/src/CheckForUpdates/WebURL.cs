namespace LORRAVIA.CommonCode.CheckForUpdates
{
    /// <summary>
    /// Where the update check asks for a newer version and where a new version is downloaded; the
    /// program name and version are appended. The service's address is not part of these sources,
    /// so both point at this machine until the application sets them.
    /// </summary>
    public static class WebURL
    {
        public static string CHECK_FOR_UPDATE_URL { get; set; } = "http://127.0.0.1/checkforupdate/";

        public static string CHECK_FOR_UPDATE_DOWNLOAD_URL { get; set; } = "http://127.0.0.1/downloadupdate/";
    }
}
