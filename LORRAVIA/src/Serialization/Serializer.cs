/*
 * Routes JSON reads and writes to Utf8Json and binary reads and writes to MessagePack, for both
 * blocking and async calls. The JSON overloads without options use the library-wide default
 * resolver that the static constructor installs before any member runs. The overloads with options
 * pick one of four resolvers per call and leave that default untouched. Binary calls hand their
 * options straight to MessagePack.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using MessagePack;
using MessagePack.Formatters;

using Utf8Json;
using Utf8Json.Resolvers;

namespace LORRAVIA.Serialization
{
    /// <summary>
    /// Utf8Json's default resolver is global to the library, so another call to
    /// JsonSerializer.SetDefaultResolver elsewhere also changes what the option-less JSON overloads
    /// here use.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Maps the two flags onto one of four shared resolvers. Input matching no pattern yields a
        /// null resolver.
        /// </summary>
        static IJsonFormatterResolver GetJsonResolver(SerializerOptions.Json opts) => opts switch
        {
            /// <summary>
            /// True -> StandardResolver.AllowPrivateExcludeNull
            ///   False  -> StandardResolver.AllowPrivate
            /// False -> True -> StandardResolver.ExcludeNull
            ///   False  -> StandardResolver.Default
            /// </summary>
            { AllowPrivate: true, ExcludeNull: true } => StandardResolver.AllowPrivateExcludeNull,
            { AllowPrivate: true, ExcludeNull: false } => StandardResolver.AllowPrivate,
            { AllowPrivate: false, ExcludeNull: true } => StandardResolver.ExcludeNull,
            { AllowPrivate: false, ExcludeNull: false } => StandardResolver.Default,
            _ => null
        };

        /// <summary>
        /// Runs once before the first use of Serializer and installs the default resolver. The
        /// overloads without options rely on it.
        /// </summary>
        static Serializer() => JsonSerializer.SetDefaultResolver(GetJsonResolver(SerializerOptions.Json.Default));

        /// <summary>
        /// Reads with whatever default resolver Utf8Json holds at the moment of the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T DeserializeJson<T>(Stream stream) => JsonSerializer.Deserialize<T>(stream);

        /// <summary>
        /// The resolver is chosen from opts on every call and applies to this call only; the global
        /// default is not changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T DeserializeJson<T>(Stream stream, SerializerOptions.Json opts) => JsonSerializer.Deserialize<T>(stream, GetJsonResolver(opts));

        /// <summary>
        /// The Task from Utf8Json is wrapped in a ValueTask, so callers await it like
        /// DeserializeBinaryAsync, though the underlying Task is still allocated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ValueTask<T> DeserializeJsonAsync<T>(Stream stream) => new ValueTask<T>(JsonSerializer.DeserializeAsync<T>(stream));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ValueTask<T> DeserializeJsonAsync<T>(Stream stream, SerializerOptions.Json opts) => new ValueTask<T>(JsonSerializer.DeserializeAsync<T>(stream, GetJsonResolver(opts)));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SerializeJson<T>(Stream stream, T value) => JsonSerializer.Serialize(stream, value);

        /// <summary>
        /// Uses the same flag mapping as the options-based read, so passing the same opts to both
        /// keeps private-member and null handling matched between writing and reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SerializeJson<T>(Stream stream, T value, SerializerOptions.Json opts) => JsonSerializer.Serialize(stream, value, GetJsonResolver(opts));

        /// <summary>
        /// Returns the library's Task directly, unlike the JSON async reads, which return
        /// ValueTask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task SerializeJsonAsync<T>(Stream stream, T value) => JsonSerializer.SerializeAsync(stream, value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task SerializeJsonAsync<T>(Stream stream, T value, SerializerOptions.Json opts) => JsonSerializer.SerializeAsync(stream, value, GetJsonResolver(opts));


        /// <summary>
        /// Null options fall back to MessagePackSerializer.DefaultOptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T DeserializeBinary<T>(Stream stream, MessagePackSerializerOptions opts = null) => MessagePackSerializer.Deserialize<T>(stream, opts);

        /// <summary>
        /// Passes MessagePack's ValueTask through without wrapping, unlike the JSON async read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ValueTask<T> DeserializeBinaryAsync<T>(Stream stream, MessagePackSerializerOptions opts = null) => MessagePackSerializer.DeserializeAsync<T>(stream, opts);

        /// <summary>
        /// Binary options are independent of the JSON resolver flags, so the two formats share no
        /// settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SerializeBinary<T>(Stream stream, T value, MessagePackSerializerOptions opts = null) => MessagePackSerializer.Serialize<T>(stream, value, opts);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task SerializeBinaryAsync<T>(Stream stream, T value, MessagePackSerializerOptions opts = null) => MessagePackSerializer.SerializeAsync<T>(stream, value, opts);
    }
}
