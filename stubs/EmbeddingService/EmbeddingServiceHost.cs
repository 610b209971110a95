// Stand-in for the hosted text-embedding service the OpenAI client calls (POST {endpoint}/embeddings).
// It runs on 127.0.0.1 and computes each vector from the text itself: hashed character trigrams,
// counted into the requested number of dimensions and normalised to unit length.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EmbeddingService;

public static class EmbeddingServiceHost
{
    public static WebApplication Start(int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.MapPost("/embeddings", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            int dims = body?["dimensions"]?.GetValue<int>() ?? 256;
            var input = body?["input"];
            var texts = input is JsonArray arr ? arr.Select(x => x!.GetValue<string>()).ToList() : [input!.GetValue<string>()];
            bool base64 = body?["encoding_format"]?.GetValue<string>() == "base64";
            var data = texts.Select((t, i) => new
            {
                @object = "embedding",
                index = i,
                embedding = base64 ? (object)Convert.ToBase64String(System.Runtime.InteropServices.MemoryMarshal.AsBytes(Embed(t, dims).AsSpan()).ToArray()) : Embed(t, dims),
            }).ToList();
            // Usage is always zero here, whereas the OpenAI service reports the tokens the input
            // used.
            return Results.Json(new { @object = "list", data, model = body?["model"]?.GetValue<string>(), usage = new { prompt_tokens = 0, total_tokens = 0 } });
        });
        app.Start();
        return app;
    }

    static float[] Embed(string text, int dims)
    {
        var v = new float[dims];
        string padded = $"  {text} ";
        for (int i = 0; i + 3 <= padded.Length; i++)
        {
            uint h = 2166136261;
            foreach (char c in padded.AsSpan(i, 3)) h = (h ^ c) * 16777619;
            v[h % (uint)dims] += 1f;
        }
        float norm = MathF.Sqrt(v.Sum(x => x * x));
        return norm == 0 ? v : v.Select(x => x / norm).ToArray();
    }
}
