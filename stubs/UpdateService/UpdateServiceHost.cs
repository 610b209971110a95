// Stand-in for the maker's web update service that Check for Updates asks
// (GET {WebURL.CHECK_FOR_UPDATE_URL}{program}_{version}_). It runs on 127.0.0.1 and compares the
// version in the request with the latest version it is started with: YES_UPDATE when that is
// newer, NO_UPDATE when not, NOT_FOUND when the request names no version.
namespace UpdateService;

public static class UpdateServiceHost
{
    /// <summary>dotnet run --project stubs/UpdateService -- port latest-version</summary>
    public static void Main(string[] args) => Start(int.Parse(args[0]), args[1]).WaitForShutdown();

    /// <summary>Starts the service at the port (0: a free one, which the app's Urls then name).</summary>
    public static WebApplication Start(int port, string latestVersion)
    {
        var latest = Full(Version.Parse(latestVersion));
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.MapGet("/checkforupdate/{query?}", (string? query) =>
            query?.Split('_') is [_, var sent, ..] && Version.TryParse(sent, out var version)
                ? latest > Full(version) ? "YES_UPDATE" : "NO_UPDATE"
                : "NOT_FOUND");
        app.Start();
        return app;
    }

    /// <summary>The version with its missing parts as 0, so that 9.0 and 9.0.0 compare equal.</summary>
    static Version Full(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
}
