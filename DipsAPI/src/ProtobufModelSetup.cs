using System.Runtime.CompilerServices;

namespace DipsAPI;

/// <summary>
/// Color has no ProtoContract of its own; it crosses the API and goes into the files through
/// ColorSurrogate. Building the API definition when this assembly loads takes that surrogate into
/// the default protobuf model before any file is written or read.
/// </summary>
internal static class ProtobufModelSetup
{
    [ModuleInitializer]
    internal static void Initialize() => APIDef.GetDef();
}
