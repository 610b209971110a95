/*
 * Builds registry and folder paths from the application's name and major version. The program key
 * is the fixed root followed by the name, a space and the version, so name "App" with version "5"
 * gives the root plus "App 5". VersionFromRegistry reads the "Version" value under that key in the
 * local machine hive and returns an empty string when the key or value is missing.
 */
using System;
using Microsoft.Win32;


namespace LORRAVIA.CommonCode
{
    public class RegistryInfo : IRegistryInfo
    {
        IAppInformation appInformation;
        public RegistryInfo(IAppInformation appInformation)
        {
            this.appInformation = appInformation;
        }

        public string DallatixRegistryRoot => @"Software\Dallatix\";
        public string RegistryProgramPath => $"{DallatixRegistryRoot}{ProgramName} {MajorVersion}";
        public string ProgramName => appInformation.ProgramName;
        public string MajorVersion => appInformation.MajorVersion;
        public string VersionFromRegistry
        {
            get
            {
                string version = "";
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryProgramPath);
                if (regKey != null)
                    version = regKey.GetValue("Version")?.ToString() ?? string.Empty;
                return version;
            }
        }
        public string LocalAppDataPath
        {
            get
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Rocscience\" + ProgramName;
            }
        }
    }
}
