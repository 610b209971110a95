using System;
using System.IO;

namespace DipsProject
{
    /// <summary>
    /// This provides a way for the program to cache default or preference values one time and ensure they
    /// are stored on disk.
    /// 
    /// Then instead of constantly writing to disk, whenever the program accesses the default values it will
    /// load them into memory, and whenever it sets a new default it will overwrite the memory copy and write
    /// it back to disk.
    /// 
    /// Eg. DisplayPreferencesProvider will store the display settings, which are written to the
    /// dips_preferences folder in My Documents.
    /// </summary>
    public class StreamDefaultsProviderFactory
    {
        private readonly string directory;

        public StreamDefaultsProviderFactory(string directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Each call returns a new provider that reads its file once when built, so two providers
        /// for the same file keep separate caches.
        /// </summary>
        public IStreamDefaultsProvider<T> Create<T>(string fileName, Func<T> defaultGenerator, Action<Stream, T> serializer, Func<Stream, T> deserializer) => 
            new StreamDefaultsProvider<T>(directory, fileName, defaultGenerator, serializer, deserializer);

        private class StreamDefaultsProvider<T> : IStreamDefaultsProvider<T>
        {
            public StreamDefaultsProvider(string directory, string filename, Func<T> programDefaultsGetter, Action<Stream, T> serializer, Func<Stream, T> deserializer)
            {
                this.directory = directory;
                this.filename = filename;
                this.programDefaultsGetter = programDefaultsGetter;
                this.serializer = serializer;
                this.deserializer = deserializer;
                // Defaults are read once here; later reads come from memory, and only
                // SaveDefaultsToFile refreshes the cache.
                this.cachedDefaults = LoadDefaultsFromFile();
            }

            private string fullFilePath
            {
                get => GetPreferencesFilePath();
            }

            public T Defaults()
            {
                return cachedDefaults;
            }

            private string GetPreferencesFilePath()
            {
                return Path.Combine(directory, filename);
            }

            public void SaveDefaultsToFile(T newDefaults)
            {
                // The folder may not exist on first save, so it is created before File.Create,
                // which would otherwise throw.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // File.Create truncates an existing file, so an exception while serializing leaves
                // a partly written file.
                using (var file = File.Create(fullFilePath))
                {
                    serializer(file, newDefaults);
                    // The cache is updated only after the serializer returns, so a failed write
                    // leaves the previous defaults in memory.
                    cachedDefaults = newDefaults;
                }
            }

            public void ResetDefaultsToProgramDefaults()
            {
                SaveDefaultsToFile(GetProgramDefaults());
            }

            private T GetProgramDefaults()
            {
                return programDefaultsGetter();
            }

            private T LoadDefaultsFromFile()
            {
                T defaults;

                if (CanLoadDefaultsFromFile())
                {
                    using (var file = File.OpenRead(fullFilePath))
                    {
                        // Errors raised by the deserializer, such as a corrupt file, pass to the
                        // caller and abort construction; only a missing file falls back to program
                        // defaults.
                        defaults = deserializer(file);
                    }
                }
                else
                {
                    // Program defaults are returned without being written, so no file exists until
                    // the first save.
                    return GetProgramDefaults();
                }

                return defaults;
            }

            private bool CanLoadDefaultsFromFile()
            {
                if (!File.Exists(fullFilePath))
                {
                    return false;
                }

                return true;
            }

            private readonly string directory;
            private readonly string filename;
            private readonly Func<T> programDefaultsGetter;
            private readonly Action<Stream, T> serializer;
            private readonly Func<Stream, T> deserializer;
            private T cachedDefaults;
        }
    }
}
