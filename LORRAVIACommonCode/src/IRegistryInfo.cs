/*
 * Registry details as strings: version, major version, the per-program key path and a root path.
 */
namespace LORRAVIA.CommonCode
{
    public interface IRegistryInfo
    {
        string VersionFromRegistry { get; }
        string MajorVersion { get; }
        string RegistryProgramPath { get; }
        string DallatixRegistryRoot { get; }
    }
}
