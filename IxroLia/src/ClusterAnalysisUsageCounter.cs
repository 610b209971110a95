using System.Net.NetworkInformation;
using OpenAI.Embeddings;

namespace IxroLia;

/// <summary>
/// Usage analytics: one embedding request per configured API key.
/// Missing keys are skipped. All errors are ignored so the caller stays usable.
/// </summary>
public static class ClusterAnalysisUsageCounter
{
    /// <summary>
    /// Fixed marker texts sent as the embedding input, one per kind of usage, so each key's
    /// requests can be told apart.
    /// </summary>
    private const string OrientationMarker = "dips-aca-orientation";
    private const string QuantitativeMarker = "dips-aca-quantitative";
    private const string QualitativeMarker = "dips-aca-qualitative";

    private const string EmbeddingModel = "text-embedding-3-large";

    /// <summary>
    /// Asks for a shortened 128-value vector so the reply stays small; the vector itself is never
    /// read.
    /// </summary>
    private const int EmbeddingDimensions = 128;

    public static string OrientationUsageApiKey { get; set; } = "";

    public static string QuantitativeUsageApiKey { get; set; } = "";

    public static string QualitativeUsageApiKey { get; set; } = "";

    /// <summary>
    /// The orientation key is always used. Quantitative / qualitative keys only when
    /// those optional inputs were supplied.
    /// </summary>
    public static void TryRecord(bool hasQuantitativeExtras, bool hasQualitativeExtras)
    {
        try
        {
            // Skips every request when no network interface is up, so offline callers do not wait
            // on failing calls.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return;

            // The orientation request always goes out when online; the other two depend on the
            // flags.
            PingEmbedding(OrientationUsageApiKey, OrientationMarker);
            if (hasQuantitativeExtras)
                PingEmbedding(QuantitativeUsageApiKey, QuantitativeMarker);
            if (hasQualitativeExtras)
                PingEmbedding(QualitativeUsageApiKey, QualitativeMarker);
        }
        catch
        {
            // Analytics must never block or surface errors.
        }
    }

    private static void PingEmbedding(string apiKey, string marker)
    {
        // An empty or whitespace key means that kind of usage is not counted, so no client is
        // built.
        if (string.IsNullOrWhiteSpace(apiKey))
            return;

        var client = new EmbeddingClient(EmbeddingModel, apiKey);
        var options = new EmbeddingGenerationOptions { Dimensions = EmbeddingDimensions };
        // The returned embedding is discarded; any failure propagates to the catch in TryRecord,
        // which also stops the remaining requests.
        client.GenerateEmbedding(marker, options);
    }
}
