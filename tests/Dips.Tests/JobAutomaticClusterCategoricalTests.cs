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
        // At a free port that the service takes itself, so that no other program can take it first.
        await using var service = EmbeddingService.EmbeddingServiceHost.Start(0);
        var before = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", service.Urls.Single());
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

    [Fact]
    public async Task ATextInTwoCategoryColumnsGetsOneEmbedding()
    {
        await using var service = EmbeddingService.EmbeddingServiceHost.Start(0);
        var before = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", service.Urls.Single());
        Environment.SetEnvironmentVariable("OPENAI_API_KEY", "local");
        try
        {
            // Infill and wall coating both use "clay gouge".
            var rows = new List<string[]> { new[] { "clay gouge", "none" }, new[] { "calcite vein", "clay gouge" } };

            var embeddings = VectorEmbeddings.GetEmbeddingDictionary(rows);

            Assert.Equal(3, embeddings.Count);
        }
        finally
        {
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", before);
            Environment.SetEnvironmentVariable("OPENAI_API_KEY", null);
        }
    }
}
