using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Per-user settings kept in a file of the user's application-data folder, under the
    /// program's name and version. Subclasses mark what is saved with DataMember and copy it over
    /// in copyProperties when the file is read.
    /// </summary>
    [DataContract]
    public abstract class Preferences<T> where T : Preferences<T>
    {
        private readonly string filePath;

        protected Preferences(ISystemInformation systemInformation, string fileName)
        {
            string program = Assembly.GetEntryAssembly()?.GetName().Name ?? "Application";
            string version = systemInformation?.GetAppVersion() ?? string.Empty;
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), program, version, fileName);
        }

        protected abstract void copyProperties(T other);

        public bool PreferencesExist() => File.Exists(filePath);

        /// <summary>
        /// Reads the saved values into this object; a file that cannot be read leaves the values
        /// as they are.
        /// </summary>
        public void LoadPreferences()
        {
            try
            {
                using var stream = File.OpenRead(filePath);
                copyProperties((T)new DataContractSerializer(typeof(T)).ReadObject(stream));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or SerializationException)
            {
            }
        }

        /// <summary>
        /// Writes the values, creating the folder when needed; a failed write leaves the old file.
        /// </summary>
        public void SavePreferences()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
                string temporary = filePath + ".tmp";
                using (var stream = File.Create(temporary))
                {
                    new DataContractSerializer(typeof(T)).WriteObject(stream, this);
                }
                File.Move(temporary, filePath, true);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
