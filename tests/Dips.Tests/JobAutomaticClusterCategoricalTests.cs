using System.Net;
using System.Net.Sockets;
using IxroLia;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// The categorical path of the clustering asks an embedding service for vectors of the category
/// texts; here the local stand-in (stubs/EmbeddingService) answers, found through OPENAI_BASE_URL,
/// with the key that OPENAI_API_KEY gives.
/// </summary>
[Collection("Workspace")]
public class JobAutomaticClusterCategoricalTests
{
    [Fact]
    public async Task CategoriesSplitPolesOfOneOrientation()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        await using var service = EmbeddingService.EmbeddingServiceHost.Start(port);
        var before = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", $"http://127.0.0.1:{port}");
        Environment.SetEnvironmentVariable("OPENAI_API_KEY", "local");
        try
        {
            var infill = Enumerable.Range(0, 10).Select(i => new[] { i % 2 == 0 ? "calcite vein" : "clay gouge" }).ToList();
            var poles = infill.Select(_ => new[] { 0.0, 0.0, 1.0 }).ToList();
            var result = FuzzyClustering.Run(2, 2.0, 3, 1e-5, 100, 1, poles.Select(_ => 1.0).ToList(), 0, null, poles, null, null, null, infill);

            var labels = result.AllLabels;
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(labels[i % 2], labels[i]));
            Assert.NotEqual(labels[0], labels[1]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", before);
            Environment.SetEnvironmentVariable("OPENAI_API_KEY", null);
        }
    }
}
