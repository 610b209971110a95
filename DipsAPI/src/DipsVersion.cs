/*
 * Compile-time constants for the API version: major, minor and patch.
 */
namespace DipsAPI;

public static class DipsVersion
{
    public const uint Major = 9;
    public const uint Minor = 9;
    public const uint Patch = 0;
}
