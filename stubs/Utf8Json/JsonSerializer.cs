// Stand-in for the Utf8Json library (no package registry here serves it): written from the
// callers in this product, not from the library's source; it reads and writes JSON through
// System.Text.Json.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Utf8Json
{
    /// <summary>
    /// Decides how objects map to JSON; the serializer reads and writes through its options.
    /// </summary>
    public interface IJsonFormatterResolver
    {
        System.Text.Json.JsonSerializerOptions Options { get; }
    }

    /// <summary>
    /// JSON reading and writing of objects (public fields as well as properties) over streams,
    /// through System.Text.Json. Calls without a resolver, or with a null one, use the default
    /// resolver.
    /// </summary>
    public static class JsonSerializer
    {
        private static IJsonFormatterResolver _defaultResolver = Resolvers.StandardResolver.Default;

        public static void SetDefaultResolver(IJsonFormatterResolver resolver)
        {
            _defaultResolver = resolver ?? Resolvers.StandardResolver.Default;
        }

        private static System.Text.Json.JsonSerializerOptions OptionsOf(IJsonFormatterResolver resolver) => (resolver ?? _defaultResolver).Options;

        public static void Serialize<T>(Stream stream, T value) => Serialize(stream, value, null);

        public static void Serialize<T>(Stream stream, T value, IJsonFormatterResolver resolver) =>
            System.Text.Json.JsonSerializer.Serialize(stream, value, OptionsOf(resolver));

        public static Task SerializeAsync<T>(Stream stream, T value) => SerializeAsync(stream, value, null);

        public static Task SerializeAsync<T>(Stream stream, T value, IJsonFormatterResolver resolver) =>
            System.Text.Json.JsonSerializer.SerializeAsync(stream, value, OptionsOf(resolver));

        public static T Deserialize<T>(Stream stream) => Deserialize<T>(stream, null);

        public static T Deserialize<T>(Stream stream, IJsonFormatterResolver resolver) =>
            System.Text.Json.JsonSerializer.Deserialize<T>(stream, OptionsOf(resolver));

        public static Task<T> DeserializeAsync<T>(Stream stream) => DeserializeAsync<T>(stream, null);

        public static async Task<T> DeserializeAsync<T>(Stream stream, IJsonFormatterResolver resolver) =>
            await System.Text.Json.JsonSerializer.DeserializeAsync<T>(stream, OptionsOf(resolver));
    }
}
